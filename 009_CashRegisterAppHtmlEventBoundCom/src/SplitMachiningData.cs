/*
 * Holds one record with title, shop name, cashier, total count and creation time as strings, plus
 * an array of goods, each pairing a goods name with a quantity string.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class SplitMachiningData
    {
        public string title { get; set; }

        public string shopName { get; set; }

        public string cashierId { get; set; }

        public string totalCount { get; set; }

        public string createTm { get; set; }

        public SplitMachiningGoodsInfo[] goods { get; set; }
    }

    public class SplitMachiningGoodsInfo
    {
        public string goodsName { get; set; }

        public string goodsNumber { get; set; }
    }
}
