/*
 * Cashier and shop identity read from the cache_login JSON; GetBasePar copies these into signed
 * cloud requests.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class LoginCache
    {
        public string cashierId { get; set; }
        public string mchntCd { get; set; }
        public string shopId { get; set; }
        public string shopName { get; set; }
        public string cashierName { get; set; }
        public string country { get; set; }
    }
}
