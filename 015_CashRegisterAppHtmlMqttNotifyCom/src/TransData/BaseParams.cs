/*
 * Holds the common request fields inherited by QueryWaitReplyParams. Every field is a string with
 * a public setter and no validation, so any field left unset stays null.
 */
namespace CashRegisterApp.HtmlMqttNotify.Components.TransData
{
    public class BaseParams
    {
        public string appSn { get; set; }

        public string cashierId { get; set; }

        public string mchntCd { get; set; }

        public string shopId { get; set; }

        /// <summary>
        /// 通道类型
        /// </summary>
        public string channelType { get; set; }

        public string sign { get; set; }

        /// <summary>
        /// 系统类型
        /// </summary>
        public string systemType { get; set; }

        /// <summary>
        /// 应用类型
        /// </summary>
        public string appType { get; set; }

        public string version { get; set; }
    }
}
