/*
 * Holds one language entry with its ids, key and display options; fontName starts as an empty
 * string rather than null.
 */
namespace CashRegisterApp.Common.TransData
{
    public class LangConfigItem
    {
        public string k { get; set; }
        public string langId { get; set; }
        public string langKey { get; set; }
        public string v { get; set; }
        public bool cssLang { get; set; }
        public string fontName { get; set; } = "";
        public string flagEmoji { get; set; }
    }
}
