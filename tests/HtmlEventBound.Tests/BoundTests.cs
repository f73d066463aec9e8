using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.HtmlMqttNotify.Components.TransData;
using CashRegisterApp.PrintModelService.Components;
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZXing;

namespace HtmlEventBound.Tests
{
    /// <summary>
    /// Calls the page's bound object as the page does, after the databases MainFrm opens at start.
    /// </summary>
    public partial class BoundTests
    {
        const string Cloud = "http://127.0.0.1:18480/";

        static BoundTests()
        {
            // The cloud (saas_url.dat) on a local listener, in place before the settings first load.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText(Path.Combine(dir, "saas_cfg.ini"), "[SAAS]\nRelease=0\ntermKey=0123456789ABCDEFFEDCBA9876543210\n");
            string urls = "{\"SAAS_URL_TEST\":\"" + Cloud + "\",\"SAAS_URL\":\"" + Cloud + "\"}";
            File.WriteAllText(Path.Combine(dir, "saas_url.dat"), Convert.ToBase64String(Encoding.Default.GetBytes(urls)));
            // As the network printer program does at start: open the X display (under Mono the first
            // open can fail) before the worker lays out a job.
            for (int i = 0; i < 10; i++)
            {
                try { Graphics.FromHwnd(IntPtr.Zero).Dispose(); break; } catch (NotSupportedException) { System.Threading.Thread.Sleep(100); }
            }
            SqliteAccess.Init();
            SqliteAccessMeal.Init();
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
        /// A product removed, or cleared, and then set again is stored again; a removed collision
        /// product's row goes.
        /// </summary>
        [Fact]
        public void GoodsRemovedOrClearedAreStoredWhenSetAgain()
        {
            Action<long, string> set = (id, type) => bound.goodsDataCacheSet(id, 0, "T1", "", "", "", "", false, false, 0, "0",
                "{\"goodsId\":" + id + ",\"goodsName\":\"g\",\"typeId\":\"T1\",\"specialGoodsType\":\"" + type + "\"}");
            Func<long, long> rows = id => (long)SqliteAccess.ExecuteScalar("select count(*) from t_saas_goods where k = '" + id + "'");
            GoodsDataCache.Add(false, "{\"goodsId\":1731,\"goodsName\":\"g\",\"typeId\":\"T1\"}");
            GoodsDataCache.Add(false, "{\"goodsId\":1732,\"goodsName\":\"g\",\"typeId\":\"T1\"}");
            GoodsDataCache.SaveToDB();
            bound.goodsDataCache_RemoveById(1731);
            set(1731, "");
            set(1733, "08");
            Assert.True(NetPrinter.Eventually(() => rows(1731) == 1 && rows(1733) == 1));
            bound.goodsDataCache_RemoveById(1733);
            Assert.Equal(0L, rows(1733));
            bound.goodsDataCacheClear();
            set(1732, "");
            Assert.True(NetPrinter.Eventually(() => rows(1732) == 1));
        }

        /// <summary>
        /// A stock push without a warehouse list for a product without warehouses still sets the count.
        /// </summary>
        [Fact]
        public void SetGoodsCountWithoutWarehouses()
        {
            bound.goodsDataCacheSet(1711, 0, "T1", "", "", "", "", false, false, 0, "0", "{\"goodsId\":1711,\"typeId\":\"T1\",\"isMainSpecGoods\":\"0\",\"confSpecGoods\":\"0\",\"parentGoodsId\":0,\"hasSpecStockConvert\":0}");
            Assert.Contains(bound.setGoodsCount(new List<GoodsCountItem> { new GoodsCountItem { goodsId = 1711, goodsCount = 3, warehouse = null } }), r => r.goodsId == 1711);
            Assert.Equal(3, (double)JObject.Parse(bound.goodsDataCache_GetById(1711).Single())["goodsCount"]);
        }

        /// <summary>
        /// In-house barcodes 2200002 and 2200003 in use, with no gap: the new code is 2200004.
        /// </summary>
        [Fact]
        public void NewBarCodeFollowsAnUnbrokenRun()
        {
            foreach (int i in new[] { 2, 3 })
                bound.goodsDataCacheSet(1720 + i, 0, "T1", "", "", "", "", false, false, 0, "0", "{\"goodsId\":" + (1720 + i) + ",\"goodsName\":\"g\",\"typeId\":\"T1\",\"barCode\":\"220000" + i + "\"}");
            Assert.Equal("2200004", bound.getNewBarCode());
        }

        /// <summary>
        /// After a restart, the stored translations answer before new language data arrives (here
        /// when the kitchen display asks for them); spec names are looked up by template id; a new
        /// record without spec name or stock unit is stored.
        /// </summary>
        [Fact]
        public void TranslatedNamesFromStoredRowsAndNewData()
        {
            SqliteAccessGoods.ExecuteNonQuery(new List<string> {
                "insert or replace into t_saas_goods(id,goodsId,lang,goodsName,specName,goodsDesc,stockUnit) values(9741,1741,'en','Milk tea','','','cup')",
                "insert or replace into t_saas_goods_spec(id,specTempId,detailTempId,lang,specName,detailName) values(9742,51,52,'en','Size','Large')" });
            GoodsDataManager.GetLanguageInfoForKds();
            Assert.Equal("Milk tea", bound.getLangName("en", 1741));
            Assert.Equal("cup", bound.getLangStockUnit("en", 1741));
            Assert.Equal("Size", bound.getLangSpecName("en", 51));
            Assert.Equal("Large", bound.getLangDetailName("en", 52));
            GoodsDataCache.SaveGoodsLangToCache(new List<GoodsLangInfo> { new GoodsLangInfo { id = 9743, goodsId = 1743, lang = "en", goodsName = "Coffee", goodsDesc = "" } });
            Assert.Equal("Coffee", SqliteAccessGoods.ExecuteScalar("select goodsName from t_saas_goods where id = 9743"));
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

        /// <summary>
        /// The 4G lamp cloud (https://iot-api.heclouds.com/..., one URL, lamps told apart by
        /// device_name) served by a listener on 127.0.0.1.
        /// </summary>
        class LampCloud : IWebRequestCreate
        {
            public WebRequest Create(Uri uri) => WebRequest.CreateDefault(new Uri("http://127.0.0.1:18931" + uri.PathAndQuery));
        }

        /// <summary>
        /// Controller 1 on 4G lamp A (T1 on line 1), controller 2 on lamp B (T2 on line 12): each
        /// table reaches its own lamp once, and closing one controller leaves the other working.
        /// </summary>
        [Fact]
        public void TwoLampControllersKeepTheirOwnLamp()
        {
            var cloud = new HttpListener();
            cloud.Prefixes.Add("http://127.0.0.1:18931/");
            cloud.Start();
            WebRequest.RegisterPrefix("https://iot-api.heclouds.com/", new LampCloud());
            var got = new List<string>();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext c = cloud.GetContext();
                    JObject body = JObject.Parse(new StreamReader(c.Request.InputStream).ReadToEnd());
                    lock (got) got.Add(body["device_name"] + ":" + body["params"].ToString(Formatting.None));
                    c.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{}"), 0, 2);
                    c.Response.Close();
                }
            });
            // This register is the shop's main one (as the meal auto-link decides), so the page's
            // table switch runs here.
            MealActionClient.defaultMainDecided = true;
            try
            {
                bound.setItem("selectedLampName", "A");
                bound.setItem("tableLampCfg", "[{\"id\":\"T1\",\"lineValue\":\"1\"}]");
                bound.setItem("selectedLamp2Name", "B");
                bound.setItem("tableLamp2Cfg", "[{\"id\":\"T2\",\"lineValue\":\"12\"}]");
                Assert.True(bound.initLamp("evmemex4g", ""));
                Assert.True(bound.initLamp2("evmemex4g", ""));
                bound.tableLampChange("T1", 1, true);
                bound.tableLampChange("T2", 1, true);
                bound.initLamp("", "");
                bound.tableLampChange("T1", 0, true);
                bound.tableLampChange("T2", 0, true);
                Assert.True(bound.initLamp("evmemex4g", ""));
                bound.initLamp2("", "");
                bound.tableLampChange("T2", 1, true);
                bound.tableLampChange("T1", 0, true);
                lock (got) Assert.Equal(new[] { "A:{\"sw01a\":1}", "B:{\"sw12a\":1}", "B:{\"sw12a\":0}", "A:{\"sw01a\":0}" }, got);
            }
            finally
            {
                MealActionClient.defaultMainDecided = false;
                cloud.Close();
            }
        }

        class Callback : IJavascriptCallback
        {
            public readonly TaskCompletionSource<string> Result = new TaskCompletionSource<string>();
            public Task<JavascriptResponse> ExecuteAsync(params object[] parms) { Result.TrySetResult((string)parms[0]); return Task.FromResult(new JavascriptResponse()); }
            public void Dispose() { }
        }

        /// <summary>
        /// The full goods update by zip: the cloud names a zip of info.txt and pages 1.txt, 2.txt;
        /// the goods on sale go into t_saas_goods and the cache, the one off sale does not.
        /// </summary>
        [Fact]
        public void GoodsZipDownloadLoadsGoodsOnSale()
        {
            var zip = new MemoryStream();
            using (var a = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                string g = "{{\"goodsId\":{0},\"goodsName\":\"{1}\",\"barCode\":\"69{0}\",\"typeId\":\"T{2}\",\"sellState\":\"{3}\"}}";
                var pages = new[] { "info", "{\"startTime\":\"2026-01-01 00:00:00\"}",
                    "1", "[" + string.Format(g, 1001, "苹果", 1, "01") + "," + string.Format(g, 1002, "香蕉", 1, "01") + "," + string.Format(g, 1003, "橙子", 2, "01") + "]",
                    "2", "[" + string.Format(g, 1004, "西瓜", 2, "01") + "," + string.Format(g, 1005, "葡萄", 2, "02") + "]" };
                for (int i = 0; i < pages.Length; i += 2)
                    using (var w = new StreamWriter(a.CreateEntry(pages[i] + ".txt").Open())) w.Write(pages[i + 1]);
            }
            var l = new HttpListener();
            l.Prefixes.Add(Cloud);
            l.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var ctx = l.GetContext();
                        byte[] b = ctx.Request.Url.AbsolutePath == "/goods.zip" ? zip.ToArray() : Encoding.UTF8.GetBytes(
                            "{\"resultCode\":\"000000\",\"totalPages\":1,\"data\":{\"useZipDownload\":true,\"zipUrl\":\"" + Cloud + "goods.zip\"}}");
                        ctx.Response.ContentLength64 = b.Length;
                        ctx.Response.OutputStream.Write(b, 0, b.Length);
                        ctx.Response.Close();
                    }
                }
                catch { }
            }) { IsBackground = true }.Start();
            try
            {
                bound.setItem("cache_login", "{\"cashierId\":\"C01\",\"shopId\":\"S01\",\"mchntCd\":\"M01\"}");
                var cb = new Callback();
                bound.updateGoodsAction(cb, true, false);
                Assert.True(cb.Result.Task.Wait(60000));
                Assert.Contains("\"resultCode\":\"000000\"", cb.Result.Task.Result);
            }
            finally
            {
                l.Close();
            }
            Assert.Equal(4L, SqliteAccess.ExecuteScalar("select count(*) from t_saas_goods"));
            Assert.Contains("西瓜", bound.goodsDataCache_GetByCode("691004", "").Single());
            Assert.Empty(bound.goodsDataCache_GetByCode("691005", ""));
            Assert.Equal(2, bound.goodsDataCache_GetByQuery("T1", "", false, false, false, false, false, "").Length);
            Assert.Contains("橙子", bound.goodsDataCache_GetByQuery("-1", "橙", false, false, false, false, false, "").Single());
        }

        /// <summary>
        /// A full goods update by zip whose spec list request fails: the goods are not loaded, so
        /// no sync time is kept and the next update is a full one again.
        /// </summary>
        [Fact]
        public void GoodsZipUpdateWithFailedSpecsKeepsNoSyncTime()
        {
            var zip = new MemoryStream();
            using (var a = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                var pages = new[] { "info", "{\"startTime\":\"2026-02-01 00:00:00\"}",
                    "1", "[{\"goodsId\":1101,\"goodsName\":\"奶茶\",\"typeId\":\"T1\",\"sellState\":\"01\",\"hasSpecRelate\":true}]" };
                for (int i = 0; i < pages.Length; i += 2)
                    using (var w = new StreamWriter(a.CreateEntry(pages[i] + ".txt").Open())) w.Write(pages[i + 1]);
            }
            var l = new HttpListener();
            l.Prefixes.Add(Cloud);
            l.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var ctx = l.GetContext();
                        string path = ctx.Request.Url.AbsolutePath;
                        byte[] b = path == "/goods.zip" ? zip.ToArray() : Encoding.UTF8.GetBytes(path.EndsWith("getGoodsSpecList.action")
                            ? "{\"resultCode\":\"FFFFFF\",\"resultMsg\":\"busy\"}"
                            : "{\"resultCode\":\"000000\",\"totalPages\":1,\"data\":{\"useZipDownload\":true,\"zipUrl\":\"" + Cloud + "goods.zip\"}}");
                        ctx.Response.ContentLength64 = b.Length;
                        ctx.Response.OutputStream.Write(b, 0, b.Length);
                        ctx.Response.Close();
                    }
                }
                catch { }
            }) { IsBackground = true }.Start();
            try
            {
                bound.setItem("cache_login", "{\"cashierId\":\"C01\",\"shopId\":\"S01\",\"mchntCd\":\"M01\"}");
                bound.setItem("lastUpdTimeStr", "");
                var cb = new Callback();
                bound.updateGoodsAction(cb, true, false);
                Assert.True(cb.Result.Task.Wait(60000));
                Assert.Contains("\"resultCode\":\"FFFFFF\"", cb.Result.Task.Result);
            }
            finally
            {
                l.Close();
            }
            Assert.Equal("", bound.getItem("lastUpdTimeStr"));
        }

        /// <summary>
        /// netPrint "0": the job goes to the system print queue, here the CUPS queue POS-80C that
        /// .ci/run sets up; its device keeps the last job it completed in /tmp/POS-80C.ps.
        /// </summary>
        [Fact]
        public void LocalReceiptReachesThePrintQueue()
        {
            File.Delete("/tmp/POS-80C.ps");
            Assert.Contains("POS-80C", bound.getPrinterList());
            bound.receiptPrint("POS-80C", "0", 80, "{\"shopName\":\"小满奶茶店\",\"orderNo\":\"20261213002\",\"orderType\":\"01\",\"orderState\":\"02\",\"orderAmt\":\"12.50\",\"goodsNumbers\":\"1\","
                + "\"cashierDis\":[],\"detailList\":[{\"goodsName\":\"珍珠奶茶\",\"goodsNumber\":\"1\",\"goodsPrice\":\"12.50\",\"cashierDisPrice\":\"12.50\"}]}", 1);
            string job = "";
            for (int i = 0; i < 300 && !job.Contains("%%EOF"); i++, Thread.Sleep(100))
            {
                try { job = File.ReadAllText("/tmp/POS-80C.ps"); } catch (IOException) { }
            }
            Assert.StartsWith("%!PS", job);
            Assert.Contains("\"state\":\"1\"", bound.getPrintLogsByPage("{\"orderNo\":\"20261213002\",\"pageIdx\":\"1\",\"pageSize\":\"1\"}"));
        }
    }
}
