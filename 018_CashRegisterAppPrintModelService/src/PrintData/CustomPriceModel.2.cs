namespace CashRegisterApp.PrintModelService.Components.PrintData
{

    /// <summary>
    /// 顾客自选模式 价格筛子模型
    /// </summary>
    public class CustomPriceModel
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string desc { get; set; }
        /// <summary>
        /// 宽度
        /// </summary>
        public int width { get; set; }
        /// <summary>
        /// 高度
        /// </summary>
        public int height { get; set; }
    }
}
