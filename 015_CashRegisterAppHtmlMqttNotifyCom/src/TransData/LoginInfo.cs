/*
 * Login record deserialized from the cached login JSON; UploadLogs sends its mchntCd, shopId,
 * cashierId and ticket with the log upload.
 */
namespace CashRegisterApp.HtmlMqttNotify.Components.TransData
{
    public class LoginInfo
    {
        public string appSn { get; set; }

        /// <summary>
        /// 员工id
        /// </summary>
        public string cashierId { get; set; }

        public string mchntCd { get; set; }

        public string shopId { get; set; }
        public string termId { get; set; }
        public string ticket { get; set; }
    }
}
