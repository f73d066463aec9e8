/*
 * Message announcing a master-slave switch: action defaults to MASTER_SLAVE_CHANGE and carries the
 * new app SN, the default terminal id and the server IP.
 */
namespace CashRegisterApp.Common.Entity
{
    public class UpdateShopAppSnMessage
    {
        /// <summary>
        /// 动作类型
        /// </summary>
        public string action { get; set; } = "MASTER_SLAVE_CHANGE";

        public string newAppSn { get; set; }

        public string defaultTermId { get; set; }

        /// <summary>
        /// 服务器IP
        /// </summary>
        public string serverIp { get; set; }
    }
}
