using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.HtmlEventBound.Components;
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using ZXing;

namespace HtmlEventBound.Tests
{
    /// <summary>
    /// Calls the page's bound object as the page does, after the databases MainFrm opens at start.
    /// </summary>
    public partial class BoundTests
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
        /// netPrint "1": the job is queued for the printer's ip, and the network printer program's
        /// worker (what CashRegisterAppNP_127.0.0.1.exe runs, here in this process) sends it as
        /// ESC/POS to ip:9100.
        /// </summary>
        [Fact]
        public void NetworkReceiptReachesThePrinter()
        {
            var printer = new TcpListener(IPAddress.Loopback, 9100);
            printer.Start();
            try
            {
                string receipt = "{\"shopName\":\"小满奶茶店\",\"orderNo\":\"20261213001\",\"orderType\":\"01\",\"orderState\":\"02\",\"orderAmt\":\"25.00\",\"goodsNumbers\":\"2\","
                    + "\"cashierDis\":[],\"detailList\":[{\"goodsName\":\"珍珠奶茶\",\"goodsNumber\":\"2\",\"goodsPrice\":\"12.50\",\"cashierDisPrice\":\"25.00\"}]}";
                bound.receiptPrint("127.0.0.1", "1", 80, receipt, 1);
                PrinterCacheData.StartPrinterExec("127.0.0.1");
                // A printer that answers the status queries (DLE EOT n) as online, and keeps
                // what it is sent until the worker closes the port.
                var accept = printer.AcceptTcpClientAsync();
                Assert.True(accept.Wait(30000), "no connection from the network printer worker");
                var received = new MemoryStream();
                using (TcpClient client = accept.Result)
                {
                    client.ReceiveTimeout = 30000;
                    NetworkStream stream = client.GetStream();
                    byte[] online = { 0x16, 0x12, 0x12, 0x12 };
                    int b;
                    try
                    {
                        while ((b = stream.ReadByte()) >= 0)
                        {
                            received.WriteByte((byte)b);
                            byte[] all = received.GetBuffer();
                            long n = received.Length;
                            if (n >= 3 && all[n - 3] == 0x10 && all[n - 2] == 0x04) stream.WriteByte(online[b - 1]);
                        }
                    }
                    catch (IOException) { }
                }
                string text = Encoding.GetEncoding(936).GetString(received.ToArray());
                Assert.Contains("小满奶茶店", text);
                Assert.Contains("20261213001", text);
                Assert.Contains("珍珠奶茶", text);
            }
            finally
            {
                printer.Stop();
            }
        }
    }
}
