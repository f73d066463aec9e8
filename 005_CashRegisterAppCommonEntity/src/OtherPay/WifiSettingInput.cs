namespace CashRegisterApp.Common.Entity.OtherPay
{
    /// <summary>
    /// 设置wifi的输入数据
    /// </summary>
    public class WifiSettingInput
    {
        /// <summary>
        /// wifi的授权码
        /// </summary>
        public string wifi { get; set; } = "";

        /// <summary>
        /// wifi名称
        /// </summary>
        public string ssid { get; set; } = "";
            
        /// <summary>
        /// wifi的密码
        /// </summary>
        public string ssidPin { get; set; } = "";
            
        /// <summary>
        /// 请求指令
        /// </summary>
        public string command { get; set; } = "config.set";
    }
}
