/*
 * Purchase-order data holders with no behaviour: a header with shop, cashier, store, counts,
 * amounts, times, remark, type and state text, plus an array of line items.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class GoodsPurchaseData
    {
        public string orderNoText { get; set; }
        public string shopName { get; set; }
        public string cashierId { get; set; }
        public string storeName { get; set; }
        /// <summary>
        /// Counts and amounts are strings, so arithmetic needs parsing first, and nothing here
        /// checks totals against the goods array.
        /// </summary>
        public string orderCount { get; set; }
        public string totalCount { get; set; }
        public string totalAmt { get; set; }
        public string prePayAmt { get; set; }
        public string createTm { get; set; }
        public string finishTm { get; set; }
        public string remark { get; set; }
        public string type { get; set; }
        public string orderStateText { get; set; }
        public GoodsPurchaseInfo[] goods { get; set; }
        public string printTm { get; set; }
    }

    public class GoodsPurchaseInfo
    {
        public string goodsName { get; set; }

        public string goodsNumber { get; set; }

        public string goodsPrice { get; set; }

        /// <summary>
        /// The class stores this value as given; it does not compute it from goodsNumber and
        /// goodsPrice.
        /// </summary>
        public string subtotal { get; set; }
    }
}
