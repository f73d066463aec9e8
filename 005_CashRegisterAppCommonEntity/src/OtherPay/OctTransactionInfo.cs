using System;
using System.Collections.Generic;
using System.Linq;
namespace CashRegisterApp.Common.Entity.OtherPay
{
    /// <summary>
    /// 配合八达通SDK的数据桥接类
    /// </summary>
    public class OctTransactionInfo:IOctTransactionInfo
    {
        /// <summary>
        /// 请求方法
        /// </summary>
        public string command { get; set; }

        /// <summary>
        /// 请求结果
        /// </summary>
        public string result { get; set; }

        /// <summary>
        /// 返回的错误信息
        /// </summary>
        public List<string> errorMessage { get; set; } = new List<string>();

        /// <summary>
        /// 返回的错误信息，空格隔开
        /// </summary>
        public string errorMessageStr { get { return String.Join(" ", errorMessage); } }

        /// <summary>
        /// 支付方式，03代表八达通
        /// </summary>
        public string payWay { get; set; } = "03";


        /// <summary>
        /// 交易id
        /// </summary>
        public string transactionId { get; set; }

        /// <summary>
        /// 交易数据集合，键值对
        /// </summary>
        public TransactionData transactionData { get; set; }

        /// <summary>
        /// 交易信息
        /// </summary>
        public List<TransactionLog> transactionLogs { get; set; }

        /// <summary>
        /// 补助数据集合，键值对
        /// </summary>
        public SubsidyData subsidyData { get; set; }

        /// <summary>
        /// 结算数据集合，键值对
        /// </summary>
        public SettlementData settlementData { get; set; }

        /// <summary>
        /// 打印输出数据集合
        /// </summary>
        public List<PrintData> printData { get; set; }

        /// <summary>
        /// 屏幕显示数据集合
        /// </summary>
        public List<PrintData> displayData { get; set; }

        /// <summary>
        /// 屏幕显示数据结果
        /// </summary>
        public bool? displayResult { get; set; }

        /// <summary>
        /// 会员价值被限制数量
        /// </summary>
        public bool? spBlock { get; set; }

        /// <summary>
        /// 交易记录条数
        /// </summary>
        public int? recordCount { get; set; }

        /// <summary>
        /// 终端版本更新结果（需重启版本）
        /// </summary>
        public string upgrade { get; set; }

        /// <summary>
        /// 使用非强制方法刷卡出现卡片移动超时，用于标识是否重试
        /// </summary>
        public bool? retry { get; set; }

    }

    /// <summary>
    /// 交易数据
    /// </summary>
    public class TransactionData
    {
        /// <summary>
        ///Sale/Refund/ValueAdd/ValueAddAndPurchase/ValuePurchase/ValueReversal/ValueRead
        ///ValueTypeAdd/ValueTypePurchase/ValueTypePurchaseReversal/ValueTypeRead
        ///ValueAutoAdd/ValueAutoAddAndPurchase/ValueAutoAddPurchaseReversal/ValueAutoAddSetting/ValueAutoAddRead
        ///AAVSAdd/AAVSPurchase/AAVSAddAndPurchase/AAVSAdd(AUTOADD)/AAVSLeafLevelSale/AAVSReadOctAA/AAVSReadNonOctAA
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// 储值交易金额
        /// </summary>
        public decimal transactionValue { get; set; }

        /// <summary>
        /// 储值余额，格式化后的字符串
        /// </summary>
        public string remaining { get { return (remainingValue / 10M).ToString("0.00"); } }

        /// <summary>
        /// 储值余额
        /// </summary>
        public decimal remainingValue { get; set; }

        /// <summary>
        /// 自动增值金额
        /// </summary>
        public decimal? autoAddValue { get; set; }

        /// <summary>
        /// 日期(YYYYMMDD)
        /// </summary>
        public string date { get; set; }

        /// <summary>
        /// 时间(HHMMSS)
        /// </summary>
        public string time { get; set; }

        /// <summary>
        /// 终端设备号
        /// </summary>
        public string deviceId { get; set; }

        /// <summary>
        /// 八达通卡号
        /// </summary>
        public long? cardId { get; set; }

        /// <summary>
        /// 八达通旧卡号，用于卡片交易
        /// </summary>
        public long? oldCardId { get; set; }

        /// <summary>
        /// 八达通卡类型，0：一般卡，1 ：优惠卡，*255：未知卡类型
        /// </summary>
        public int? octopusType { get; set; }

        /// <summary>
        /// 语言指示，1中文，2英语
        /// </summary>
        public int? lang { get; set; }

        /// <summary>
        /// 八达通装置识别号
        /// </summary>
        public string IDm { get; set; }

        /// <summary>
        /// 八达通装置识别号 旧卡用于卡片交易
        /// </summary>
        public string oldIDm { get; set; }

        /// <summary>
        /// 最近增值日期(YYYYMMDD)
        /// </summary>
        public string lastAddValueDate { get; set; }

        /// <summary>
        /// 最近增值类型(1、2现金，4AAVS)
        /// </summary>
        public int lastAddValueType { get; set; }

        /// <summary>
        /// 现金,AAVS
        /// </summary>
        public string lastAddValueTypeStr
        {
            // Maps the add-value type code to a label. Codes 1 and 2 are cash, 4 is AAVS, and any
            // other value gives "".
            get
            {
                if (lastAddValueType == 1 || lastAddValueType == 2)
                {
                    return "现金";
                }
                else if (lastAddValueType == 4)
                {
                    return "AAVS";
                }
                return "";
            }
        }

        /// <summary>
        /// 交易机器编号
        /// </summary>
        public string lastAddValueDevice { get; set; }

        /// <summary>
        /// 最大储值
        /// </summary>
        public decimal? maxAddValueAllow { get; set; }

        /// <summary>
        /// 价值只读模式类别
        /// </summary>
        public string spBlockData { get; set; }

        /// <summary>
        /// 受款人编号
        /// </summary>
        public string receiptNumber { get; set; }

        /// <summary>
        /// 补助金类型，0补助金，1套票
        /// </summary>
        public int? fundType { get; set; }

        /// <summary>
        ///乘客数量
        /// </summary>
        public int? passenger { get; set; }

        /// <summary>
        /// 乘客身份识别(0:School Child 学生 1:Senior 老人)
        /// </summary>
        public int? identity { get; set; }

        /// <summary>
        /// 补助金服务商内部交易编号
        /// </summary>
        public string serviceInfo { get; set; }

        /// <summary>
        /// 发票编号
        /// </summary>
        public string additionalInfo { get; set; }

        /// <summary>
        ///补助金可用金额
        /// </summary>
        public decimal? availableFund { get; set; }

        /// <summary>
        /// 相关交易编号
        /// </summary>
        public string relatedTransactionID { get; set; }

        /// <summary>
        /// 计划编号，2个字节的十六进制
        /// </summary>
        public string schemeId { get; set; }

        /// <summary>
        /// 优惠名称，取最后一级
        /// </summary>
        public string schemeNameStr { get { return schemeName.LastOrDefault(); } }

        /// <summary>
        /// 优惠名称 多级优惠分行
        /// </summary>
        public List<string> schemeName { get; set; } = new List<string>();


        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? optOutAmount { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal discountAmount { get; set; }
        /// <summary>
        /// 优惠金额，格式化后的字符串
        /// </summary>
        public string discountAmountStr { get { return (discountAmount / 10M).ToString("0.00"); } }

        /// <summary>
        /// 优惠金额(优惠计划：[会员支付券]和[会员价值券])
        /// </summary>
        public decimal? spDiscountAmount { get; set; }

        /// <summary>
        /// 优惠金额(优惠计划：[会员支付券]和[会员价值券])
        /// </summary>
        public decimal? oclDiscountAmount { get; set; }

        /// <summary>
        /// 原交易金额
        /// </summary>
        public decimal? origTransactionValue { get; set; }

        /// <summary>
        /// 早鸟优惠计划(按公布时间交易) [是] 或 [否]
        /// </summary>
        public bool? oclScheme { get; set; }

        /// <summary>
        /// 交易id
        /// </summary>
        public string transactionId { get; set; }
    }

    /// <summary>
    /// 交易数据
    /// </summary>
    public class TransactionLog
    {
        /// <summary>
        /// 交易种类
        /// </summary>
        public long spType { get; set; }

        /// <summary>
        /// 交易名称,使用中文展示
        /// </summary>
        public string spNameStr { get { return String.Join(" ", spName); } }

        /// <summary>
        /// 优惠名称 多级优惠分行
        /// </summary>
        public List<string> spNameLong { get; set; }

        /// <summary>
        /// 交易金额
        /// </summary>
        public long amount { get; set; }

        /// <summary>
        /// 交易金额，格式化后的字符串
        /// </summary>
        public string amountStr { get { return (amount / 10M).ToString("0.00"); } }

        /// <summary>
        /// 交易日期
        /// </summary>
        public string date { get; set; }

        /// <summary>
        /// 交易时间
        /// </summary>
        public string time { get; set; }

        /// <summary>
        /// 交易时间和日期
        /// </summary>
        public string dateTime { get { return date + " " + time; } }


        /// <summary>
        /// 交易机器编号
        /// </summary>
        public string machineId { get; set; }

        /// <summary>
        /// 交易种类，使用中文展示数据集合
        /// </summary>
        public List<string> spName { get; set; } = new List<string>();
    }

    /// <summary>
    /// 补助数据
    /// </summary>
    public class SubsidyData
    {

    }

    /// <summary>
    /// 结算数据
    /// </summary>
    public class SettlementData
    {

    }

    /// <summary>
    /// One block of output from the SDK. values are split up according to format.
    /// </summary>
    public class PrintData
    {
        /// <summary>
        /// Synchronize 网络日志
        ///CDQ 小票
        ///FPS_RECEIPT 放值小票
        ///加值小票
        ///CSL_RECEIPT CAPL 小票
        ///CSL_RECEIPTCAPL小票，和CSL_RECEIPT 一致，只是actionResCode返回值为00代表全额成功，FF代表部分成功01代表全额失败
        /// </summary>
        public string type { get; set; }


        /// <summary>
        /// 输出数据组，根据format进行数据分解
        /// </summary>
        public List<string> values { get; set; }

        /// <summary>
        /// 数据格式，形如：0%%C%%5.3%s\01%%S%%18%%Amount\0，数据格式为 行%%对齐方式%%空格补齐数%%字段说明\格式类型
        /// </summary>
        public string format { get; set; }
    }

    /// <summary>
    /// 选择折扣内点击八达通折扣，返回的折扣数据信息
    /// </summary>
    public class OctopusPayDiscount: IOctTransactionInfo
    {
        /// <summary>
        /// 成功&&失败&&已存在信息&&无可用优惠信息(当Result = "无可用优惠信息"，不会返回备用优惠信息)
        /// </summary>
        public string result { get; set; }
        /// <summary>
        /// 交易id
        /// </summary>
        public string transactionId { get; set; }

        /// <summary>
        ///  优惠额的可用记录
        /// </summary>
        public List<OctopusPayDiscountItem> schemes { get; set; } = new List<OctopusPayDiscountItem>();
    }

    /// <summary>
    /// One available discount. discountName joins schemeDesc with commas.
    /// </summary>
    public class OctopusPayDiscountItem
    {
        /// <summary>
        /// 优惠额的标识
        /// </summary>
        public string schemeId { get; set; }


        /// <summary>
        /// 优惠额的描述信息
        /// </summary>
        public List<string> schemeDesc { get; set; } = new List<string>();

        /// <summary>
        /// 优惠额的描述信息，逗号隔开
        /// </summary>
        public string discountName { get { return String.Join(",", schemeDesc); } }

    }

}
