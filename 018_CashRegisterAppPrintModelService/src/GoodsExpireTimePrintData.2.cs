namespace CashRegisterApp.PrintModelService.Components
{
    /// <summary>
    /// 制标批打印数据
    /// </summary>
    public class GoodsExpireTimePrintData
    {
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsName { get; set; }
        /// <summary>
        /// 储存条件
        /// </summary>
        public string storeConditions { get; set; }
        /// <summary>
        /// 打印时间
        /// </summary>
        public string printTime { get; set; }
        /// <summary>
        /// 截止日期
        /// </summary>
        public string expirationTime { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public string validity { get; set; }
        /// <summary>
        /// 是否选中打印
        /// </summary>
        public int printIdx { get; set; }
        /// <summary>
        /// 存放地点
        /// </summary>
        public string storageLocation { get; set; }
        /// <summary>
        /// 存放要求
        /// </summary>
        public string storageRequire { get; set; }
    }
}
