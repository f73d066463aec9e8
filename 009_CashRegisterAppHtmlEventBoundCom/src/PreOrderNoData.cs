namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Pre-order receipt data; orderAmt and createTm are text and printed as given.
    /// </summary>
    public class PreOrderNoData
    {
        /// <summary>
        /// 门店名称
        /// </summary>
        public string shopName { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string cashierId { get; set; }
        /// <summary>
        /// 预订单号
        /// </summary>
        public string preOrderNo { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public string context { get; set; }
        /// <summary>
        /// 服务项目
        /// </summary>
        public string serviceName { get; set; }
        /// <summary>
        /// 预约金额
        /// </summary>
        public string orderAmt { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createTm { get; set; }
        /// <summary>
        /// 备注信息
        /// </summary>
        public string remark { get; set; }

    }
}
