namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Label print data; every field is text, so numbers and dates come preformatted.
    /// </summary>
    public class PkgGoodsPrintData
    {
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsName { get; set; }
        /// <summary>
        /// 称重单位
        /// </summary>
        public string weighterUnit { get; set; }
        /// <summary>
        /// 计价单位
        /// </summary>
        public string priceUnit { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public string goodsNumber { get; set; }
        /// <summary>
        /// 商品价格（单价）
        /// </summary>
        public string goodsPrice { get; set; }
        /// <summary>
        /// 当前打印时间
        /// </summary>
        public string nowDate { get; set; }
        /// <summary>
        /// 天数
        /// </summary>
        public string specSaveDaysNumber { get; set; }
        /// <summary>
        /// 商品价格（总价）
        /// </summary>
        public string goodsTotalPrice { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string shopName { get; set; }
        /// <summary>
        /// 条码信息
        /// </summary>
        public string barCode { get; set; }
        /// <summary>
        /// 打印份数
        /// </summary>
        public string specPrintCount { get; set; }

    }
}
