/*
 * Common request fields for goods queries: device, cashier, merchant and shop identifiers, signing
 * and client details, and last-update markers. The paged zip and spec requests inherit them.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class GoodsUpdateReq
    {
        public string appSn { get; set; }
        public string cashierId { get; set; }
        public string mchntCd { get; set; }
        public string shopId { get; set; }
        public string channelType { get; set; }
        public string version { get; set; }
        public string sign { get; set; }
        public string systemType { get; set; }
        public string appType { get; set; }
        public string businessModel { get; set; }
        public string lastUpdTimeStr { get; set; }
        public string stockLastUpdTimeStr { get; set; }
        public string goodsUpdateVer { get; set; }
        /// <summary>
        /// Defaults to "1"; every other field stays null until it is set.
        /// </summary>
        public string queryGoodsMark { get; set; } = "1";
    }
}
