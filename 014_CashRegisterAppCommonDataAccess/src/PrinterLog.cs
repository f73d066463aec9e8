/*
 * Carries one print-job log entry as string properties covering order numbers, template
 * dimensions, timestamps and job state. It does no validation or conversion of its own, so
 * numeric-looking values such as ptsWidth stay text.
 */
using System.Data.SQLite;
using Newtonsoft.Json;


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

        public string rePrint { get; set; }
        
        public string state { get; set; }

        public string errorMsg { get; set; }

        public string synced { get; set; }
        /// <summary>
        /// closed is the only property with an initializer, so a fresh instance reports "0" here
        /// while every other property starts as null.
        /// </summary>
        public string closed { get; set; } = "0";
    }
}
