namespace CashRegisterAppPrinter
{
    /// <summary>
    /// The cached login ("cache_login") as the test prints read it: shop and cashier names and
    /// the shop's receipt details. Fields missing from the cache stay null.
    /// </summary>
    public class LoginInfo
    {
        public string shopName { get; set; }
        public string cashierName { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public string receiptLogo { get; set; }
        public string receiptAdUrl { get; set; }
    }
}
