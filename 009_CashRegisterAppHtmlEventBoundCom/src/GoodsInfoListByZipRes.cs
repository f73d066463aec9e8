/*
 * Goods-list reply carrying the result code and message, a zip download flag with its URL, a page
 * count, the server time and a string payload.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class GoodsInfoListByZipRes
    {
        public string resultCode { get; set; }
        public string resultMsg { get; set; }
        public bool useZipDownload { get; set; }
        public string zipUrl { get; set; }
        public int totalPages { get; set; }
        public string sysCurTime { get; set; }
        public string res { get; set; }
    }
}
