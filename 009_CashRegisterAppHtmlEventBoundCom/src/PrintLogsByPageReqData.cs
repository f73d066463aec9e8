/*
 * Holds one print-log page query as strings only: the filters appSn, tmNameCn, ptsType, order
 * number and date range, plus the paging values.
 */
namespace CashRegisterApp.HtmlEventBound.Components {
    public class PrintLogsByPageReqData {
        public string appSn { get; set; }
        public string tmNameCn { get; set; }
        public string ptsType { get; set; }
        public string orderNo { get; set; }
        public string dateStart { get; set; }
        public string dateEnd { get; set; }
        /// <summary>
        /// Page index and size are strings here, not numbers.
        /// </summary>
        public string pageIdx { get; set; }
        public string pageSize { get; set; }
    }
}
