/*
 * Plain data carrier made only of string properties for shop, queue, guest count, QR code, URL and
 * print time, with no logic or defaults.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class LineUpData
    {

        public string shopName { get; set; }

        public string queueSetName { get; set; }

        public string queueNum { get; set; }

        public string qrCode { get; set; }

        public string guestsNum { get; set; }

        public string ydCodeUrl { get; set; }

        public string queueCd { get; set; }

        public string printTm { get; set; }

    }
}
