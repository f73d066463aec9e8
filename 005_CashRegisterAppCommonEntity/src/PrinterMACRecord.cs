namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// Record linking a printer's MAC address to its IP. newIp keeps an address that was set by
    /// push, separately from ip.
    /// </summary>
    public class PrinterMACRecord
    {
        /// <summary>
        /// IP
        /// </summary>
        public string ip { get; set; }
        /// <summary>
        /// MAC
        /// </summary>
        public string mac { get; set; }
        /// <summary>
        /// 记录通过推送设置的Ip地址
        /// </summary>
        public string newIp { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string createtime { get; set; }

        /// <summary>
        /// 主键自动增长
        /// </summary>
        public long id { get; set; }
    }
}
