/*
 * Plain data classes: ZhCache holds a langDesc string and a list of ZhItem string pairs k and v.
 */
using System.Collections.Generic;
namespace CashRegisterAppPrinter
{
    public class ZhCache
    {
        public string langDesc { get; set; }
        public List<ZhItem> zhvs { get; set; }

    }
    public class ZhItem
    {
        public string k { get; set; }
        public string v { get; set; }
    }
}
