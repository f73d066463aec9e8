/*
 * Settings for an external payment device; TerminalBaseUrl builds the device's HTTP address from
 * payDeviceIp.
 */
namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 其他支付的设备配置信息
    /// </summary>
    public class OtherPayConfig
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        public string payDeviceName { get; set; }

        /// <summary>
        /// 支付机IP
        /// </summary>
        public string payDeviceIp { get; set; }

        /// <summary>
        /// Combines payDeviceIp with the fixed port 5000 over plain http; with no IP set it returns
        /// an empty string instead of a URL.
        /// </summary>
        public string TerminalBaseUrl
        {
            get
            {
                if (!string.IsNullOrEmpty(payDeviceIp))
                {
                    return $"http://{payDeviceIp}:5000";
                }
                return "";
            }
        }

        /// <summary>
        /// 内置SSID
        /// </summary>
        public string payDeviceAccount { get; set; }

        /// <summary>
        /// 内置密钥
        /// </summary>
        public string payDevicePassword { get; set; }

        /// <summary>
        /// 通讯密钥
        /// </summary>
        public string payDeviceApiKey { get; set; }

        /// <summary>
        /// Defaults to a USB path string rather than a port number.
        /// </summary>
        public string port { get; set; } = "/usb/ocrl";
    }
}
