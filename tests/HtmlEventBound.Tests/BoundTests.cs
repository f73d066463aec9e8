using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;
using Xunit;
using ZXing;

namespace HtmlEventBound.Tests
{
    /// <summary>
    /// Calls the page's bound object as the page does, after the databases MainFrm opens at start.
    /// </summary>
    public class BoundTests
    {
        static BoundTests()
        {
            // As the network printer program does at start: open the X display (under Mono the first
            // open can fail) before the worker lays out a job.
            for (int i = 0; i < 10; i++)
            {
                try { Graphics.FromHwnd(IntPtr.Zero).Dispose(); break; } catch (NotSupportedException) { System.Threading.Thread.Sleep(100); }
            }
            SqliteAccess.Init();
            SqliteAccessPrinter.Init();
            SqliteAccessOrder.Init();
        }

        private readonly CashRegisterApp.HtmlEventBound.Components.HtmlEventBound bound = new CashRegisterApp.HtmlEventBound.Components.HtmlEventBound();

        [Fact]
        public void SetItemThenGetItem()
        {
            bound.setItem("boundTestKey", "first");
            Assert.Equal("1", bound.setItem("boundTestKey", "second"));
            Assert.Equal("second", bound.getItem("boundTestKey"));
            Assert.Equal("", bound.getItem("boundTestMissing"));
        }

        [Fact]
        public void QrCodeIsADecodablePng()
        {
            string data = bound.getQrCode("T202612130001");
            Assert.StartsWith("data:image/png;base64,", data);
            using (var bmp = new Bitmap(new MemoryStream(Convert.FromBase64String(data.Substring(data.IndexOf(',') + 1)))))
            {
                Assert.Equal("T202612130001", new BarcodeReader().Decode(bmp).Text);
            }
        }

        [Fact]
        public void OfflineOrderPushThenQuery()
        {
            bound.offLineOrderPush("TO202612130001", "{\"orderAmt\":\"12.50\"}", "0");
            Assert.Equal(new[] { "{\"orderAmt\":\"12.50\"}" }, bound.offLineOrderQuery("TO202612130001"));
            Assert.Equal(new[] { "" }, bound.offLineOrderQuery("TO-missing"));
        }

        /// <summary>
        /// netPrint "1": each receipt is queued for the printer's ip, and the network printer program's
        /// worker (what CashRegisterAppNP_127.0.0.1.exe runs, here in this process) sends it once as
        /// ESC/POS to ip:9100, empties the queue and logs it as printed. A reprint from the print log
        /// (its row given back to receiptPrint, as the page does) arrives once more.
        /// </summary>
        [Fact]
        public void NetworkReceiptsArriveOnceAndAreLogged()
        {
            string no = DateTime.Now.ToString("MMddHHmmssfff");
            using (var printer = new NetPrinter())
            {
                foreach (string n in new[] { no + "1", no + "2" })
                {
                    bound.receiptPrint("127.0.0.1", "1", 80, "{\"shopName\":\"小满奶茶店\",\"orderNo\":\"" + n + "\",\"orderType\":\"01\",\"orderState\":\"02\",\"orderAmt\":\"25.00\",\"goodsNumbers\":\"2\","
                        + "\"cashierDis\":[],\"detailList\":[{\"goodsName\":\"珍珠奶茶\",\"goodsNumber\":\"2\",\"goodsPrice\":\"12.50\",\"cashierDisPrice\":\"25.00\"}]}", 1);
                }
                PrinterCacheData.StartPrinterExec("127.0.0.1");
                Assert.True(NetPrinter.Eventually(() => printer.Text.Contains(no + "2") && bound.readPrintJobs("127.0.0.1").Length == 0));
                Assert.Contains("珍珠奶茶", printer.Text);
                PrinterLog log = null;
                foreach (string n in new[] { no + "1", no + "2" })
                {
                    Assert.Equal(1, printer.Count(n));
                    log = Assert.Single(JsonConvert.DeserializeObject<PrintLogsByPageRspData>(bound.getPrintLogsByPage("{\"orderNo\":\"" + n + "\",\"pageIdx\":\"1\",\"pageSize\":\"9\"}")).data);
                    Assert.Equal("1", log.state);
                }
                bound.receiptPrint(log.printer, log.net, int.Parse(log.ptsWidth), log.dataStr, 1);
                Assert.True(NetPrinter.Eventually(() => printer.Count(no + "2") == 2 && bound.readPrintJobs("127.0.0.1").Length == 0));
                Assert.Equal(2, printer.Count(no + "2"));
            }
        }

        /// <summary>
        /// Jobs the page prints straight away (not queued) to a network printer go as ESC/POS to
        /// ip:9100, once each.
        /// </summary>
        [Fact]
        public void DirectNetworkPrintsArriveOnce()
        {
            string no = DateTime.Now.ToString("MMddHHmmssfff");
            using (var printer = new NetPrinter())
            {
                bound.rechargePrint("127.0.0.1", "1", 80, "{\"shopName\":\"小满奶茶店\",\"mchntOrderNo\":\"R" + no + "\",\"userName\":\"王小满\",\"payAmt\":\"100.00\"}");
                bound.preOrderNoPrint("127.0.0.1", "1", 80, "{\"shopName\":\"小满奶茶店\",\"context\":\"大厅3号桌\",\"preOrderNo\":\"P" + no + "\"}");
                Assert.True(NetPrinter.Eventually(() => printer.Text.Contains("P" + no)));
                Assert.Equal(1, printer.Count("R" + no));
                Assert.Equal(1, printer.Count("P" + no));
                Assert.Contains("王小满", printer.Text);
                Assert.Contains("100.00", printer.Text);
                Assert.Contains("大厅3号桌", printer.Text);
            }
        }
    }
}
