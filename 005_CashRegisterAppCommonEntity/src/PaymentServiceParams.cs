/*
 * Two request shapes for an NFC cashier call: PaymentServiceParams defaults to the cashier page,
 * the show operation and the nfc executor.
 */
namespace CashRegisterApp.Common.Entity
{
    public class PaymentServiceParams
    {
        public string @params { get; set; }

        public string page { get; set; } = "cashier";

        public string operateType { get; set; } = "show";

        public string bpaasExecutor { get; set; } = "nfc";

        public long __bpaas_ipc_timeout__ { get; set; } = 300000;
    }

    /// <summary>
    /// NfcPayParam keeps amount as a string and enables HID sending by default.
    /// </summary>
    public class NfcPayParam
    {
        public string amount { get; set; }

        public string tradeNo { get; set; }

        public bool enableSendHid { get; set; } = true;

        public string cashierType { get; set; } = "cashier";
    }
}
