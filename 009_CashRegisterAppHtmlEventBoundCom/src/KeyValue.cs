/*
 * Plain pair of strings, a key k and a value v.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class KeyValue
    {
        public string k { get; set; }
        public string v { get; set; }
    }
}
