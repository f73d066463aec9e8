namespace CashRegisterApp.Common.Entity.OtherPay
{
    /// <summary>
    /// POS 机支付的调用结果数据
    /// </summary>
    public class PosPayResult
    {
        /// <summary>
        /// payType is a string code set by the caller.
        /// </summary>
        public string payType { get; set; }

        /// <summary>
        /// 银行流水号，微信也有类似的属性
        /// </summary>
        public string transactionId { get; set; }
    }
}
