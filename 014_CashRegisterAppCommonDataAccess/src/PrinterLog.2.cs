/*
 * Two plain data holders made only of string properties. PrinterLog carries the fields of one
 * print job: its printer, order numbers, pts size and fn values, dates, content and state.
 * PTSModelInfo links a ptsId and appSn to a model string.
 */
namespace CashRegisterApp.Common.DataAccess
{
    public class PrinterLog
    {
        public string jobId { get; set; }
        public string printer { get; set; }
        public string net { get; set; }
        public string tmNameCn { get; set; }
        public string appSn { get; set; }
        public string orderNo { get; set; }
        public string thirdNo { get; set; }
        public string tableDesc { get; set; }
        public string ptsId { get; set; }
        public string ptsType { get; set; }
        public string ptsWidth { get; set; }
        public string ptsHeight { get; set; }
        public string ptsFn { get; set; }
        public string goodsNm { get; set; }
        public string crtDate { get; set; }
        public string crtTm { get; set; }
        public string updTm { get; set; }
        public string dataStr { get; set; }
        public string ptsFnP1 { get; set; }
        public string ptsFnP2 { get; set; }

        /// <summary>
        /// New PrinterLog instances start with closed set to "0" until a caller assigns another
        /// value; every other property starts as null.
        /// </summary>
        public string closed { get; set; } = "0";

        public string rePrint { get; set; }

        public string state { get; set; }
        public string errorMsg { get; set; }
        public string synced { get; set; }
    }

    public class PTSModelInfo
    {
        public string ptsId { get; set; }
        public string modelStr { get; set; }
        public string appSn { get; set; }
    }
}
