namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// Cloud print request. content holds printer data encoded as base64.
    /// </summary>
    public class CloudPrintRequestInput : BaseRequestInput
    {
        /// <summary>
        /// 打印内容，其中内容为打印机数据的base64字符串
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 小票唯一标识
        /// </summary>
        public string uuid { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo { get; set; }
    }
}
