/*
 * Plain settable model of the text fields printed on an invoice-request slip, all held as strings,
 * including an invoice link and the print time.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
    public class DrawInvoicePrintData
    {
        public string title { get; set; }
        public string shopName { get; set; }
        public string orderNo { get; set; }
        public string crtTm { get; set; }
        public string payTm { get; set; }
        public string applyForTm { get; set; }
        public string orderAmt { get; set; }
        public string drawInvoiceUrl { get; set; }
        public string address{ get; set; }
        public string phone { get; set; }
        public string printTm { get; set; }
    }
}
