namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 大小台机器切换的Http请求
    /// </summary>
    public class UpdateMechanicInfoDto : BaseRequestInput
    {
        /// <summary>
        /// mechanicId is a long, matching MechanicId in updateMechanicInfoRquestInfo.
        /// </summary>
        public long mechanicId { get; set; }

        /// <summary>
        /// 0 空闲 1 使用中
        /// </summary>
        public string assistantStatus { get; set; }

        /// <summary>
        /// 大小台机器套台后的版本号
        /// </summary>
        public long? versionNo { get; set; }
    }
}
