/*
 * Plain data holders with no logic: an order header with shop, cashier, creation time and an
 * integer total, plus an array of item name and number pairs.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class GoodsMakeData
    {
        public string shopName { get; set; }
        public string cashierId { get; set; }
        public string createTm { get; set; }
        public int totalCount { get; set; }
        public GoodsMakeInfo[] goods { get; set; }
    }

    public class GoodsMakeInfo
    {
        public string goodsName { get; set; }

        public string goodsNumber { get; set; }
    }
}
