namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 货币类型
    /// </summary>
    public class Currency
    {
        /// <summary>
        /// Currency record. currencyUnit is a string code, 1 or 2, and is not a numeric scale
        /// factor.
        /// </summary>
        public long id { get; set; }

        /// <summary>
        /// 货币编码
        /// </summary>
        public string currencyCode { get; set; }

        /// <summary>
        /// 货币名称
        /// </summary>
        public string currencyName { get; set; }

        /// <summary>
        /// 货币符号
        /// </summary>
        public string currencySign { get; set; }

        /// <summary>
        /// 货币单位，1百位2千位
        /// </summary>
        public string currencyUnit { get; set; }
    }
}
