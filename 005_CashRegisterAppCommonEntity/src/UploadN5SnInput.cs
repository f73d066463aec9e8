namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 上传n5的sn输入参数
    /// </summary>
    public class UploadN5SnInput : BaseRequestInput
    {
        /// <summary>
        /// 支付宝的sn
        /// </summary>
        public string alipaySn { get; set; }

        /// <summary>
        /// 支付宝版本
        /// </summary>
        public string alipayVersion { get; set; }

        /// <summary>
        /// 支付宝型号
        /// </summary>
        public string alipayModel { get; set; } = "N5";

        /// <summary>
        /// 操作类型(01扫ALIPAY码8位; 02扫ALIPAYHK码; 03扫ALIPAYCN码; 99未知类型)
        /// </summary>
        public string aliPayOperationType { get; set; } = "02";
    }

    /// <summary>
    /// Request body that asks for NFC device information. It uses the same executor name as
    /// PaymentServiceParams.
    /// </summary>
    public class GetNFCDeviceInfoInput
    {
        /// <summary>
        /// 这个值无法更改
        /// </summary>
        public string bpaasExecutor { get; set; } = "nfc";

        /// <summary>
        /// This defaults to an empty string rather than null, so the field is still sent when
        /// nothing else is set.
        /// </summary>
        public string @params { get; set; } = "";
    }
}
