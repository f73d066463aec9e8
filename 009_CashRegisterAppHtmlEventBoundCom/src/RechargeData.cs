/*
 * Holds the data for two recharge prints: RechargeData and RechargeTimesCardData. Both are flat
 * records sharing shop, cashier, member and payment fields. Every field is a string apart from
 * isRePrint.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    using CashRegisterApp.Common.DataAccess;

    /// <summary>
    /// Stored-value recharge print data; balances, points and amounts are strings.
    /// </summary>
    public class RechargeData
    {
        public string shopName { get; set; }
        public string title { get; set; }
        public string cashierId { get; set; }
        public string createTm { get; set; }
        public string lockAmt { get; set; }

        public string printTm { get; set; }
        
        public string preCardNo { get; set; }
        public string phone { get; set; }
        public string userName { get; set; }
        public string payType { get; set; }
        public string payAmt { get; set; }
        public string free { get; set; }
        public string freePoint { get; set; }
        public string freeVouchers { get; set; }
        public string oldBalance { get; set; }
        public string balance { get; set; }
        public string realBal { get; set; }
        public string totalPoint { get; set; }
        public string depositAmt { get; set; }
        public string promoterName { get; set; }
        public string refundType { get; set; }
        public string rechargeRemark { get; set; }
        public string drawInvoiceUrl { get; set; }
        public string mchntOrderNo { get; set; }
        public string channelType { get; set; }
        /// <summary>
        /// A bool, so it reads false when not set.
        /// </summary>
        public bool isRePrint { get; set; }
    }

    /// <summary>
    /// Print data for a times-card recharge, with card name, total times and usable shop and goods.
    /// </summary>
    public class RechargeTimesCardData
    {
        public string shopName { get; set; }
        public string cashierId { get; set; }
        public string createTm { get; set; }
        public string orderNo { get; set; }
        public string payTm { get; set; }
        public string preCardNo { get; set; }
        public string phone { get; set; }
        public string userName { get; set; }
        public string payType { get; set; }
        public string payAmt { get; set; }
        public string cardName { get; set; }
        public string totalTimes { get; set; }
        /// <summary>
        /// The leading underscore is part of these public property names, so anything that binds by
        /// name must include it.
        /// </summary>
        public string _expDesc { get; set; }
        public string _weekLimitDesc { get; set; }
        public string _disLimitCycleDesc { get; set; }
        public string usableShopName { get; set; }
        public string usableGoodsName { get; set; }
        public string promoterName { get; set; }
    }
}
