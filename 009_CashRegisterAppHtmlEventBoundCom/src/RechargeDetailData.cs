/*
 * Holds one recharge detail record: shop, cashier, creation time, phone and offlineCardNo, plus an
 * array of RechargeInfo rows. Every amount, time and description in those rows is kept as a string
 * rather than a parsed number.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class RechargeDetailData
    {
        public string shopName { get; set; }

        public string cashierId { get; set; }

        public string createTm { get; set; }

        public string phone { get; set; }

        public string offlineCardNo { get; set; }

        public RechargeInfo[] list { get; set; }
    }

    public class RechargeInfo
    {
        public string _amtDesc { get; set; }

        public string amtDescEx { get; set; }

        public string _payTypeDesc { get; set; }

        public string payTimeStr { get; set; }

        public string freeAmt { get; set; }

        public string orderAmt { get; set; }

        public string balanceAmt { get; set; }
    }
}
