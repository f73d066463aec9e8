/*
 * Paged goods-list request that adds a forced re-zip flag to the update-request fields.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class GoodsInfoListByZipReq : GoodsUpdateReq
    {
        public bool forceReZip { get; set; }
        public int pageNum { get; set; }
        public int pageSize { get; set; }
    }
}
