/*
 * Returns one page of PrinterLog rows from the data-access layer, with a page count.
 */
namespace CashRegisterApp.HtmlEventBound.Components {
    using System.Collections.Generic;
    using CashRegisterApp.Common.DataAccess;
   

    public class PrintLogsByPageRspData {
        public List<PrinterLog> data { get; set; }
        public int pageCount { get; set; }
    }
}
