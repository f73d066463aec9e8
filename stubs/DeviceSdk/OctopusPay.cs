// Stand-in for the Octopus (八达通) card payment device SDK (the reader and its library are not here).
// No reader is attached: every call answers Code 400 (device not connected) and nothing is paid or settled.
using CashRegisterApp.Common.Entity;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 八达通支付
    /// </summary>
    public class OctopusPay
    {
        /// <summary>
        /// 用户取消支付
        /// </summary>
        public static bool userCancel = false;

        private static OtherPayResult NotConnected()
        {
            return new OtherPayResult { Code = 400, Message = "八达通设备未连接" };
        }

        public static OtherPayResult Pay(string amount, OtherPayConfig config, string transactionId)
        {
            return NotConnected();
        }

        public static OtherPayResult GetPayRecord()
        {
            return NotConnected();
        }

        public static OtherPayResult GetDiscount()
        {
            return NotConnected();
        }

        public static OtherPayResult Settle()
        {
            return NotConnected();
        }

        public static OtherPayResult SaveWifiSetting(string data)
        {
            return NotConnected();
        }
    }
}
