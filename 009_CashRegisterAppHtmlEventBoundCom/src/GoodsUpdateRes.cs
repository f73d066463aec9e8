/*
 * Result of a goods update check: code and message, an updateAll flag, and two goods ID lists.
 */
using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class GoodsUpdateRes
    {
        public string resultCode { get; set; }
        public string resultMsg { get; set; }
        public bool updateAll { get; set; }
        public List<long> needPluGoodsIds { get; set; }
        public List<long> goodsList { get; set; }
    }
}
