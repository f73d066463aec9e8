namespace CashRegisterApp.Common.Entity.OtherPay
{
    /// <summary>
    /// 八达通接口交易结果
    /// </summary>
    public interface IOctTransactionInfo
    {
        /// <summary>
        /// 交易id
        /// </summary>
        string transactionId { get; set; }

        /// <summary>
        /// 是否交易成功
        /// </summary>
        string result { get; set; }

    }
}
