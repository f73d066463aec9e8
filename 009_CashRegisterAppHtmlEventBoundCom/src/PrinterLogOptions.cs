/*
 * Holds three string lists, ptsTypes, appSns and tmNameCns, matching fields of the print-log page
 * request.
 */
namespace CashRegisterApp.HtmlEventBound.Components {
    using System.Collections.Generic;

    public class PrinterLogOptions {
        public List<string> ptsTypes { get; set; }
        public List<string> appSns { get; set; }
        public List<string> tmNameCns { get; set; }
    }
}
