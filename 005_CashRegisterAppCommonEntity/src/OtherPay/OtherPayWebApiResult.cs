using System.Xml.Serialization;

namespace CashRegisterApp.Common.Entity.OtherPay
{
    /// <summary>
    /// 银联POS机WebAPI返回的XML格式数据
    /// </summary>
    [XmlRoot(ElementName = "WAPIResult")]
    public class OtherPayWebApiResult
    {
        /// <summary>
        /// 请求状态（SUCCESS， FAIL）
        /// </summary>
        [XmlElement(ElementName = "status")]
        public string Status { get; set; }

        /// <summary>
        /// 请求结果 (0-操作成功 , 1-操作失败)
        /// </summary>
        [XmlElement(ElementName = "resultCode")]
        public string ResultCode { get; set; }

        /// <summary>
        /// 请求类型
        /// </summary>
        [XmlElement(ElementName = "requestType")]
        public string RequestType { get; set; }

        /// <summary>
        /// 交易状态(0-交易失败, 1-交易成功 2-交易中, 3-交易不明 4-交易被终止)
        /// </summary>
        [XmlElement(ElementName = "state")]
        public string State { get; set; }

        /// <summary>
        /// 银行响应码
        /// </summary>
        [XmlElement(ElementName = "responseCode")]
        public string ResponseCode { get; set; }

        /// <summary>
        /// 回执单数据
        /// </summary>
        [XmlElement(ElementName = "receiptData")]
        public ReceiptData ReceiptData { get; set; }

        /// <summary>
        /// 卡数据
        /// </summary>
        [XmlElement(ElementName = "cardData")]
        public CardData CardData { get; set; }
    }

    /// <summary>
    /// Amounts are parsed from the XML as decimal, so an element that is not a number fails
    /// deserialization.
    /// </summary>
    public class AmountDetails
    {
        /// <summary>
        /// 交易总金额
        /// </summary>
        [XmlElement(ElementName = "Amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// 是小费
        /// </summary>
        [XmlElement(ElementName = "Tip")]
        public decimal Tip { get; set; }
    }

    /// <summary>
    /// A missing dccEnabled element leaves the value at false.
    /// </summary>
    public class DccData
    {
        /// <summary>
        /// 是否支付货币转换
        /// </summary>
        [XmlElement(ElementName = "dccEnabled")]
        public bool DccEnabled { get; set; }
    }

    /// <summary>
    /// Only txnid is mapped from receiptData, and other elements are ignored.
    /// </summary>
    public class ReceiptData
    {
        /// <summary>
        /// 交易隧道号
        /// </summary>
        [XmlElement(ElementName = "txnid")]
        public string Txnid { get; set; }

        /// <summary>
        /// 交易流水号
        /// </summary>
        [XmlElement(ElementName = "stan")]
        public string Stan { get; set; }
    }

    /// <summary>
    /// Only cardType is mapped from cardData.
    /// </summary>
    public class CardData
    {
        /// <summary>
        /// 卡类型
        /// </summary>
        [XmlElement(ElementName = "cardType")]
        public string CardType { get; set; }
    }

    /// <summary>
    /// Terminal system info. Every field is read from an XML element with the name given.
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// 终端软件版本号
        /// </summary>
        [XmlElement(ElementName = "appVersion")]
        public string AppVersion { get; set; }

        /// <summary>
        /// 终端操作系统版本号
        /// </summary>
        [XmlElement(ElementName = "OSVersion")]
        public string OSVersion { get; set; }

        /// <summary>
        /// 终端以太网 IP地址
        /// </summary>
        [XmlElement(ElementName = "ip")]
        public string Ip { get; set; }

        /// <summary>
        /// 终端 Mac 地址
        /// </summary>
        [XmlElement(ElementName = "mac")]
        public string Mac { get; set; }

        /// <summary>
        /// 终端出厂序列号
        /// </summary>
        [XmlElement(ElementName = "serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// 终端固件版本号
        /// </summary>
        [XmlElement(ElementName = "firmware")]
        public string Firmware { get; set; }

        /// <summary>
        /// 终端硬件版本号
        /// </summary>
        [XmlElement(ElementName = "hardware")]
        public string Hardware { get; set; }

        /// <summary>
        /// 终端配置文件版本号
        /// </summary>
        [XmlElement(ElementName = "terminalConfig")]
        public string TerminalConfig { get; set; }

        /// <summary>
        /// TPK Key Check Value
        /// </summary>
        [XmlElement(ElementName = "key")]
        public string Key { get; set; }

        /// <summary>
        /// 终端BootLoader版本
        /// </summary>
        [XmlElement(ElementName = "bootloader")]
        public string Bootloader { get; set; }
    }
}
