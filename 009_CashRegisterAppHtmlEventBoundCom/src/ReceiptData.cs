/*
 * Holds the data of one printed receipt. ReceiptPrintData carries order, shop, member, payment,
 * takeout and totals fields, mostly as strings. Its arrays hold GoodPrintInfo lines,
 * CashierDisPrintInfo discounts, OrderPayList payments and TimeFeeInfo time-based charges.
 * GoodPrintInfo is the only type with logic, a name fallback.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    using CashRegisterApp.Common.DataAccess;
    using System;

    public class ReceiptPrintData
    {
        //会员折扣描述
        public bool showMemberDis { get; set; }
        public string memberName { get; set; }
        public string yfkBalance { get; set; }
        public string orderDisPoint { get; set; }
        public string addPoint { get; set; }
        public string totalPoint { get; set; }
        public string memberPhone { get; set; }
        public string entityCardNumber { get; set; }
        public string payAmt { get; set; }
        public string payTypeExtraName { get; set; }
        public string payAmtExtra { get; set; }
        public string orderState { get; set; }
        public string orderType { get; set; }
        public string refundTm { get; set; }
        public string orderCancelReason { get; set; }
        public string reFundAmt { get; set; }
        public string curFundAmt { get; set; }  
        public string takeOutNoDesc { get; set; }
        public string mergeTableMemo { get; set; }
        public string takeOutMark { get; set; }
        public string takeOutAddress { get; set; }
        public string takeOutUserInfo { get; set; }
        public string orderSelfDeliveryPoint { get; set; }
        public string deliverTm { get; set; }
        public string takeOutPayAmt { get; set; }
        /// <summary>
        /// Each entry pairs a duration part with a service part of a time-based charge.
        /// </summary>
        public TimeFeeInfo[] timeFeeList { get; set; }
        public string lunchBoxFee { get; set; }

        public string titleDesc { get; set; }
        public string receiptLogo { get; set; }
        public string shopName { get; set; }
        public string mealCode { get; set; }
        public string termName { get; set; }
        public string mealTm { get; set; }
        public string mealTmEx { get; set; }
        public string orderNo { get; set; }
        /// <summary>
        /// An int, unlike most fields here, so it reads 0 when not set.
        /// </summary>
        public int guestsCount { get; set; }
        public string cashType { get; set; }
        public string goodsNumbers { get; set; }
        public string crtTm { get; set; }
        public string payTm { get; set; }
        public string orderAmt { get; set; }
        public string cashReceivedAmt { get; set; }
        public string cashGiveBackAmt { get; set; }
        public string address { get; set; }
        public string phone { get; set; }
        public string cashierId { get; set; }
        public string qrcodeUrl { get; set; }
        public string drawInvoiceUrl { get; set; }
        public string platHongBao { get; set; }
        public string orderDisAmt { get; set; }
        public string accountMemo { get; set; }
        public string printCountDesc { get; set; }
        public GoodPrintInfo[] detailList { get; set; }
        public CashierDisPrintInfo[] cashierDis { get; set; }
        public OrderPayList[] orderPayList { get; set; }
        public string printTm { get; set; }
        public string applyForTm { get; set; }
        public string thirdOrderNo { get; set; }
        public string channelType { get; set; }
        /// <summary>
        /// A bool, while isAccountOrder and isMembership below are strings.
        /// </summary>
        public bool isQuickPayOrder { get; set; }
        public string isAccountOrder { get; set; }
        public string isMembership { get; set; }
        public string tmNameCn { get; set; }
    }

    /// <summary>
    /// One printed line item; prices and quantities are strings, not numbers.
    /// </summary>
    public class GoodPrintInfo
    {       
        public string goodsName { get; set; }
        private string _mainGoodsName;
        /// <summary>
        /// Falls back to goodsName when nothing or an empty string was set. Example: goodsName
        /// "Tea" with mainGoodsName unset or "" reads "Tea"; set to "Tea Set" it reads "Tea Set".
        /// </summary>
        public string mainGoodsName {
            get
            {
                if (!string.IsNullOrEmpty(_mainGoodsName))
                {
                    return _mainGoodsName;
                }
                return goodsName;
            }
            set
            {
                _mainGoodsName = value;
            }
        }
        public string subGoodsName { get; set; }
        public string goodsTotalPrice { get; set; }
        public string goodsNumber { get; set; }
        public string goodsPrice { get; set; }
        public string goodsRemark { get; set; }
        public string goodsDisType { get; set; }
        public string goodsMemberDisAmt { get; set; }
        public string cashierDisPrice { get; set; }
        public string goodsBasket { get; set; }
        public string goodsExtraDesc { get; set; }
        public string goodsExtraDisPrice { get; set; }
        /// <summary>
        /// Uses GoodsPracticeDesc from the data-access namespace.
        /// </summary>
        public GoodsPracticeDesc[] goodsPracticeList { get; set; }
        public string mainGoodsExtraDesc { get; set; }
        public string subGoodsExtraDesc { get; set; }
        public string mainGoodsExtraDescEx { get; set; }
        public string subGoodsExtraDescEx { get; set; }
    }

    public class CashierDisPrintInfo
    {
        public string cashierDisName { get; set; }
        public string cashierDisAmt { get; set; }
    }

    public class OrderPayList
    {
        public string payName { get; set; }
        public string payAmt { get; set; }

        public string preAmtDesc { get; set; }
    }

    /// <summary>
    /// Either part may be left null.
    /// </summary>
    public class TimeFeeInfo
    {
        public DetailDurationData detailDurationData { get; set; }
        public DetailServeData detailServeData { get; set; }
    }
    /// <summary>
    /// Minutes and amounts here are Int64, unlike the string amounts of the receipt. totalMins,
    /// pauseMins and actualMins are separate values, not computed from each other.
    /// </summary>
    public class DetailDurationData
    {
        public string ruleName { get; set; }
        public string beginTime { get; set; }
        public string endTime { get; set; }
        public Int64 totalMins { get; set; }
        public Int64 pauseMins { get; set; }
        public Int64 actualMins { get; set; }
        public Int64 totalAmt { get; set; }
        public Int64 cashierDisAmt { get; set; }
    }
    /// <summary>
    /// Service part of a time charge, with its own minutes and discount, all Int64.
    /// </summary>
    public class DetailServeData
    {
        public Int64 serviceAmt { get; set; }
        public Int64 cashierDisAmt { get; set; }
        public Int64 totalMins { get; set; }
        public Int64 actualMins { get; set; }
    }
}
