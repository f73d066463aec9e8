/*
 * Holds the reply of an N5 serial-number query: GetN5SnRes wraps a success flag, sub-code and
 * trace id around a GetN5SnOutput result.
 */
namespace CashRegisterApp.Common.Entity.AliPay
{
    public class GetN5SnOutput
    {
        /// <summary>
        /// 操作类型(01扫ALIPAY码8位; 02扫ALIPAYHK码; 03扫ALIPAYCN码; 99未知类型)
        /// </summary>
        public string aliPayOperationType { get; set; } = "02";

        public string code { get; set; }

        public string smileVersion { get; set; }

        public string sn { get; set; }

        public string NDeviceModel { get; set; }

        /// <summary>
        /// Kept as a string here, while AlipayInitOutput stores the same name as an int.
        /// </summary>
        public string NConnecterStatus { get; set; }

    }

    public class GetN5SnRes
    {
        public GetN5SnOutput result { get; set; }

        public string subCode { get; set; }

        public string traceId { get; set; }

        public bool success { get; set; }
    }
}
