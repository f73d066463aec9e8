namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// Saves an order receipt. ticketType defaults to "00", which is an ordering receipt.
    /// </summary>
    public class SaveOrderTicketInput : BaseRequestInput
    {
        /// <summary>
        /// 小票类型
        /// </summary>
        public string ticketType { get; set; } = "00";

        /// <summary>
        /// 内部订单Id
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 第三方订单号
        /// </summary>
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 打印组件
        /// </summary>
        public CloudPrintJob receiptTicket { get; set; }

    }
}
