namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// osd 的输入参数
    /// </summary>
    public class OsdInput
    {
        /// <summary>
        /// 操作人
        /// </summary>
        public string cashierName { get; set; }

        /// <summary>
        /// 操作类型，sale不处理，deposit
        /// </summary>
        public string operationType { get; set; }

        /// <summary>
        ///  需要操作金额，单位分
        /// </summary>
        public string amount { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
    }
}
