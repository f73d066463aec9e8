namespace CashRegisterApp.PrintModelService.Components.PrintData
{
    /// <summary>
    /// 开票单打印数据
    /// </summary>
    public class DrawInvoicePrintData
    {

        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 商户名称
        /// </summary>
        public string shopName { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 下单时间
        /// </summary>
        public string crtTm { get; set; }

        /// <summary>
        /// 支付时间
        /// </summary>
        public string payTm { get; set; }

        /// <summary> 
        /// 提交时间
        /// </summary>
        public string applyForTm { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        public string orderAmt { get; set; }

        /// <summary>
        /// 开票链接
        /// </summary>
        public string drawInvoiceUrl { get; set; }

        /// <summary>
        /// 门店地址
        /// </summary>
        public string address { get; set; }

        /// <summary>
        /// 联系方式
        /// </summary>
        public string phone { get; set; }

        /// <summary>
        /// 打印时间
        /// </summary>
        public string printTm { get; set; }

    }
}
