namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// Reprint state for an order. printCountDesc uses "0" and "1" strings, while cloudPrintCount
    /// is a real count.
    /// </summary>
    public class CloudReprintDto
    {
        /// <summary>
        /// 订单Id
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 是否允许二次打印(默认为0,不允许) 0 不允许 ，1 允许
        /// </summary>
        public string printCountDesc { get; set; }

        /// <summary>
        /// 打印次数
        /// </summary>
        public int cloudPrintCount { get; set; }

        /// <summary>
        /// rePrint is a string whose values are set by the other side of the exchange.
        /// </summary>
        public string rePrint { get; set; }

    }
}
