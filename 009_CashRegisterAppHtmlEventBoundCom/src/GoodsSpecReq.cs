/*
 * Adds a goods ID list to the shared update-request fields.
 */
using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class GoodsSpecReq : GoodsUpdateReq
    {
        public List<long> goodsIdList { get; set; }
    }
}
