// Stand-in for the YedPay payment terminal SDK (the terminal and its library are not here).
// No terminal answers: pay, refund and cancel answer Code 400 (device offline); nothing is paid.
using CashRegisterApp.Common.Entity;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// YedPay支付设备
    /// </summary>
    public class YedPay
    {
        private static OtherPayResult Offline()
        {
            return new OtherPayResult { Code = 400, Message = "设备离线，请检查设备网络状态" };
        }

        public static OtherPayResult Pay(string amount, string payType, OtherPayConfig config)
        {
            return Offline();
        }

        public static OtherPayResult Refund(string transactionId, OtherPayConfig config)
        {
            return Offline();
        }

        public static OtherPayResult CancelTransaction(OtherPayConfig config)
        {
            return Offline();
        }
    }
}
