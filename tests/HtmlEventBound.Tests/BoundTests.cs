using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.HtmlMqttNotify.Components.TransData;
using CashRegisterApp.PrintModelService.Components;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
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
        /// A stock push for a main spec item with stock conversion (4 to 1): the page is told to
        /// refresh the spec child with the child's count.
        /// </summary>
        [Fact]
        public void SetGoodsCountRefreshesTheSpecChild()
        {
            string goods = "{{\"goodsId\":{0},\"parentGoodsId\":1700,\"typeId\":\"T1\",\"isMainSpecGoods\":\"{1}\",\"confSpecGoods\":\"0\",\"hasSpecStockConvert\":1,\"specStockConvert\":4,\"warehouse\":[]}}";
            bound.goodsDataCacheSet(1701, 0, "T1", "", "", "", "", false, false, 0, "0", string.Format(goods, 1701, 1));
            bound.goodsDataCacheSet(1702, 0, "T1", "", "", "", "", false, false, 0, "0", string.Format(goods, 1702, 0));
            var refresh = bound.setGoodsCount(new List<GoodsCountItem> { new GoodsCountItem { goodsId = 1701, goodsCount = 10 } });
            Assert.Contains(refresh, r => r.goodsId == 1702 && r.goodsCount == 2.5 && r.parentGoodsId == 1700);
        }

        /// <summary>
        /// The price tag last chosen (priceModelName) is the template row in use after the next
        /// start's template step.
        /// </summary>
        [Fact]
        public void PriceTagTemplateInUseSurvivesARestart()
        {
            new IniHelper(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "saas_cfg.ini")).WriteIniFile("saas", "termKey", "0123456789ABCDEFFEDCBA9876543210");
            bound.setItem("cache_login", "{\"cashierId\":\"C01\",\"shopId\":\"S01\",\"mchntCd\":\"M01\"}");
            PrintTemplateManager.Init();
            bound.usePriceModel("priceModel_Sys1");
            bound.setItem("priceModelName", "priceModel_Sys2");
            PrintTemplateManager.Init();
            Assert.Equal("priceModel_Sys2", LocalPrintTemplate.Get(bound.getItem("currentTp_3"))?.extraContent);
        }

        /// <summary>
        /// A group order's receipt on a template without an address item, whose goods-name
        /// heading names its field (as the template editor saves it): each guest's items, last
        /// cell included, under that guest's heading.
        /// </summary>
        [Fact]
        public void GroupReceiptHoldsEveryGuestsItems()
        {
            var models = JsonConvert.DeserializeObject<List<PrintModel>>(CacheData.GetModelJSON("1"));
            models.First(m => m.ShowTxt == "品名").Id = "detailList.goodsName";
            CacheData.SavePrintModel("1", "", models);
            try
            {
                var guests = new[] { new[] { "珍珠奶茶", "2", "11.00" }, new[] { "芒果布丁", "3", "12.00" }, new[] { "椰果", "4", "13.00" } };
                Func<string[], string> order = g => "{\"orderNo\":\"G1\",\"orderType\":\"01\",\"orderState\":\"02\",\"goodsNumbers\":\"1\",\"cashierDis\":[],\"detailList\":[{\"goodsName\":\""
                    + g[0] + "\",\"goodsNumber\":\"" + g[1] + "\",\"cashierDisPrice\":\"" + g[2] + "\"}]";
                string receipt = order(guests[0]) + ",\"subData\":[" + order(guests[1]) + "}," + order(guests[2]) + "}]}";
                var lines = new PrintJobsCreate().receiptPrint("p", "1", 80, receipt, 1)[0].printInfos.Select(p => p.Content).ToList();
                var heads = new[] { "1号拼友", "2号拼友", "3号拼友", "合计数量" }.Select(h => lines.FindIndex(l => l.Contains(h))).ToList();
                for (int i = 0; i < 3; i++)
                {
                    foreach (string cell in guests[i]) Assert.InRange(lines.IndexOf(cell), heads[i], heads[i + 1]);
                }
            }
            finally
            {
                CacheData.removeItem("printModelJSON_Receipt80");
            }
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
