namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// Signed request to update a table's status. It inherits the sign fields from
    /// BaseRequestInput.
    /// </summary>
    public class UpdateShopTableInfoDto : BaseRequestInput
    {
        public long tableId { get; set; }

        /// <summary>
        /// 助手状态
        /// </summary>
        public string assistantStatus { get; set; }

        /// <summary>
        /// 桌台状态Y桌台类型N自助机
        /// </summary>
        public string deskStatus { get; set; }

        /// <summary>
        /// 活台绑定的款台设备
        /// </summary>
        public string termId { get; set; }

        /// <summary>
        /// 关联灯的开关
        /// </summary>
        public string lightStatus { get; set; }
    }
}
