namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// A titled description of an order source.
    /// </summary>
    public class OrderSourceConfig
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string desc { get; set; }
    }
}
