/*
 * Starts the meal, table and KDS services in-process through the MealServiceHost fixture, then
 * exercises them over HTTP on fixed local ports, over a WebSocket for KDS notifications, directly
 * through the caches and through the device window. The fixture writes the config files and seeds
 * the login cache and an empty devices/main-IP cache before Init runs. All tests share this
 * service state, so each uses fresh table ids and order numbers, and any test that changes the
 * login or DeviceMng settings puts them back. Every table write carries a checkSign, and a write
 * made with an outdated sign is refused.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.MealService.Components;
using CashRegisterAppMealService;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MealService.Tests
{
    /// <summary>
    /// The services as the main program starts them (MainAppServiceManger.Init) on a register that
    /// is signed in and has no main register set (so it is the main one), with its ports taken from
    /// saas_bak.dat and the cloud address (saas_url.dat) on 127.0.0.1.
    /// </summary>
    public class MealServiceHost : IDisposable
    {
        public const int HttpPort = 19528;
        public const int KdsPort = 26868;
        public const int NotifyPort = 9691;
        public static readonly string SendUrl = "http://127.0.0.1:" + HttpPort + "/Foundation/SendMessage/";
        public static readonly string KdsUrl = "http://127.0.0.1:" + KdsPort + "/";
        /// <summary>
        /// The signed-in cashier stored under cache_login. WritesWaitForTheMainRegisterToBeSignedIn
        /// clears it and then restores this exact value.
        /// </summary>
        public const string Login = "{\"cashierId\":\"C01\",\"shopId\":\"S01\",\"mchntCd\":\"M01\"}";

        /// <summary>
        /// Filled by MainAppServiceManger.OnOrder on whatever thread raises it. BlockingCollection
        /// lets a test wait for an order with TryTake and a timeout.
        /// </summary>
        public readonly BlockingCollection<string> Orders = new BlockingCollection<string>();

        public MealServiceHost()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(dir, "skin"));
            // These files are written before Config.appSn's static load and before Init, which are
            // the two steps below that start the settings and services.
            File.WriteAllText(Path.Combine(dir, "saas_cfg.ini"), "[SAAS]\nRelease=0\ntermKey=0123456789ABCDEF\n");
            File.WriteAllText(Path.Combine(dir, "skin", "skin.ini"), "[config]\nappname=测试收银\n");
            string urls = "{\"SAAS_URL_TEST\":\"http://127.0.0.1:1/test/\",\"SAAS_URL\":\"http://127.0.0.1:1/prod/\"}";
            File.WriteAllText(Path.Combine(dir, "saas_url.dat"), Convert.ToBase64String(Encoding.Default.GetBytes(urls)));
            var bak = new IniHelper(dir + "\\saas_bak.dat");
            bak.WriteIniFile("saas", "httpport", HttpPort.ToString());
            bak.WriteIniFile("saas", "kdsport", KdsPort.ToString());

            // The three stores are initialised before the cache writes that follow; empty devices
            // and mainip leave no main register configured.
            SqliteAccess.Init();
            SqliteAccessMeal.Init();
            SqliteAccessMealCache.Init();
            CommCacheData.setItem("cache_login", Login);
            MealCacheData.SetItem("devices", "");
            MealCacheData.SetItem("mainip", "");
            MealCacheData.SetItemCache("tableJsonData", "");

            Assert.NotNull(Config.appSn); // the settings' static load (about 10 s under Mono) before the services
            // The main program's windows have the X display open before a KDS slip is laid out
            // (under Mono the first open can fail).
            for (int i = 0; i < 10; i++)
            {
                // Graphics.FromHwnd(IntPtr.Zero) opens a screen graphics object. The loop makes up
                // to 10 tries, 100 ms apart, and after the last failure goes on without an error.
                try { Graphics.FromHwnd(IntPtr.Zero).Dispose(); break; } catch (NotSupportedException) { Thread.Sleep(100); }
            }

            // Subscribed before Init so an order raised during start-up is not missed. Orders.Add
            // makes a new delegate each time, but delegates with the same target and method
            // compare equal, so the -= in Dispose removes this one.
            MainAppServiceManger.OnOrder += Orders.Add;
            MainAppServiceManger.Init();

            // Init puts the KDS notify socket on the first address Dns gives for this host name (under
            // Mono an interface address, not loopback); the test moves it to 127.0.0.1, same port.
            KdsBusiness.StartKDSNotifyService("ws://127.0.0.1:" + NotifyPort);
        }

        public void Dispose()
        {
            MainAppServiceManger.OnOrder -= Orders.Add;
            MainAppServiceManger.StopHttpService();
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit create one MealServiceHost for all tests in this class and dispose
    /// it after the last test.
    /// </summary>
    public class MealServiceTests : IClassFixture<MealServiceHost>
    {
        private readonly MealServiceHost host;

        public MealServiceTests(MealServiceHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Posts the raw body to the SendMessage endpoint with a 10 s timeout and returns the reply
        /// text unparsed, because some replies are plain text rather than JSON.
        /// </summary>
        private static string Send(string request)
        {
            return HttpClientHelper.PostMessage(MealServiceHost.SendUrl, request, 10000);
        }

        /// <summary>
        /// detailJson is sent as a JSON string, not as a nested object, and statusJson is fixed.
        /// The default checkSign 000000 works for the first write of a new table. Later writes must
        /// pass the sign returned by the previous write or read, as
        /// StaleWriteIsRefusedAndKeepsTheTable shows.
        /// </summary>
        private static string SetTable(string tableId, string detailJson, string checkSign = "000000")
        {
            var req = new JObject
            {
                ["action"] = "setTableDetail",
                ["data"] = new JObject
                {
                    ["tableId"] = tableId,
                    ["statusJson"] = "{\"seatStatus\":\"03\"}",
                    ["detailJson"] = detailJson,
                    ["checkSign"] = checkSign,
                },
                ["log"] = new JObject { ["tableId"] = tableId, ["title"] = "测试", ["cxt"] = "set " + tableId },
            };
            return Send(req.ToString());
        }

        private static JObject GetTable(string tableId)
        {
            // tableId is pasted into the JSON unescaped, so ids must not contain quotes; ids from
            // NewId meet that.
            return JObject.Parse(Send("{\"action\":\"getTableDetail\",\"data\":{\"tableId\":\"" + tableId + "\"}}"));
        }

        private static string NewId()
        {
            // T followed by the first 8 hex digits of a new Guid, for example T3f9a0c12, so each
            // test works on its own table in the shared store.
            return "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private static JObject Kds(string action, string request)
        {
            return JObject.Parse(HttpClientHelper.PostAsync(MealServiceHost.KdsUrl + action + ".action", request, 10000).Result);
        }

        /// <summary>A finished sale as the register syncs it to the KDS store; returns its number.</summary>
        private static string SeedOrder(string details)
        {
            // The order number is 9 followed by Ticks mod 10^11, padded to 11 digits: Ticks ending
            // in 123456789012 gives 923456789012. Each # in details is replaced by that number, so
            // detail numbers such as a923456789012 are unique to the order.
            string no = "9" + (DateTime.Now.Ticks % 100000000000).ToString("D11"), now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The sale goes straight into the KDS store, not over HTTP.
            KdsCacheData.SaveSyncOrders(new List<FinishOrder> { new FinishOrder { orderNo = no, orderState = "03", src = "1", ver = "1", orderTm = now,
                orderCxt = "{\"orderNo\":\"" + no + "\",\"orderAmt\":\"0\",\"orderDisAmt\":\"0\",\"payAmt\":\"0\",\"isMealOrder\":\"0\",\"finshTm\":\"" + now + "\",\"detailList\":[" + details.Replace("#", no) + "]}" } });
            return no;
        }

        [Fact]
        public void DishesMovedToATableKeepTheirKdsCountsOnce()
        {
            // 2 of 4 made, 2 waiting transfer; 2 of 5 made, 1 waiting transfer, 2 waiting to be made
            string no = SeedOrder("{\"thirdDetailNo\":\"a#\",\"goodsNumber\":\"4\"},{\"thirdDetailNo\":\"b#\",\"goodsNumber\":\"5\"}");
            // Line a: complete 2 + waiting transfer 2 = 4. Line b: complete 2 + waiting transfer 1
            // + waiting make 2 = 5. Each line's counts therefore add up to its goodsNumber.
            Kds("updateKDSDishFinishState", "{\"appSn\":\"KDS01\",\"orderNo\":\"" + no + "\",\"dishOperateList\":[{\"thirdDetailNo\":\"a" + no + "\",\"dishCompleteCount\":2,\"dishWaitTranferCount\":2},"
                + "{\"thirdDetailNo\":\"b" + no + "\",\"dishCompleteCount\":2,\"dishWaitTranferCount\":1,\"dishWaitMakeCount\":2}]}");
            // 3 and 4 of them move to a table
            string id = NewId();
            // sendThirdDetailNo ties each table dish to the sale line it came from. The table's
            // order number is T plus the sale's number, which is the number the lookup below uses.
            SetTable(id, "{\"tableId\":\"" + id + "\",\"thirdOrderNo\":\"T" + no + "\",\"mealCode\":\"0000\",\"statusInfo\":{\"seatStatus\":\"03\"},\"orderlist\":["
                + "{\"thirdDetailNo\":\"x" + no + "\",\"goodsId\":\"1\",\"goodsPrice\":\"0\",\"goodsNumber\":\"3\",\"sendThirdDetailNo\":\"a" + no + "\"},"
                + "{\"thirdDetailNo\":\"y" + no + "\",\"goodsId\":\"2\",\"goodsPrice\":\"0\",\"goodsNumber\":\"4\",\"sendThirdDetailNo\":\"b" + no + "\"}]}");

            // the screen's refresh stores the moved dishes' progress under the table's order
            Kds("getKDSOrderList", "{\"appSn\":\"KDS01\"}");
            // KdsDetail2 in res1 of the T order holds the moved dishes. Each dish's four counts
            // must add up to the moved quantity, 3 and 4, and not to the source lines' 4 and 5 or
            // to a doubled amount.
            var kept = JObject.Parse(KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo("", "T" + no).res1)["KdsDetail2"];
            Assert.Equal(new[] { 3.0, 4.0 }, kept.Select(d => (double)d["dishCompleteCount"] + (double)d["dishWaitTranferCount"] + (double)d["dishWaitMakeCount"] + (double)d["dishPeiCount"]));
        }

        [Fact]
        public void SetMealItemsOnACompletionSlipPrintOnce()
        {
            // a KDS older than 2.0.0, printing to a network printer
            CommCacheData.setItem("kitchenPrint_KDS02", "{\"_deviceType\":\"1\",\"_deviceIp\":\"127.0.0.2\",\"_deviceName\":\"\",\"_beepTimes\":\"\",\"_paperWidth\":\"80\"}");
            // The KDS02 screen asks for its list once, after its printer setting is stored and
            // before the order is seeded.
            Kds("getKDSOrderList", "{\"appSn\":\"KDS02\"}");
            string no = SeedOrder("{\"detailNo\":\"1\",\"thirdDetailNo\":\"p#\",\"goodsName\":\"套餐\",\"isPackageGoods\":\"1\",\"packageDetailList\":[{\"detailNo\":\"2\",\"thirdDetailNo\":\"c#\",\"goodsName\":\"鸡腿\",\"goodsNumber\":\"2\"}]},"
                + "{\"detailNo\":\"3\",\"thirdDetailNo\":\"n#\",\"goodsName\":\"面\",\"goodsNumber\":\"3\"}");
            // the KDS finishes the order, set meal included; each later count change prints a slip
            // again, and the set meal's item, printed in full once, has nothing more to print
            Kds("completeKDSOrder", "{\"appSn\":\"KDS02\",\"orderNo\":\"" + no + "\"}");
            PrinterCacheData.ClearPrinterJobByIp("127.0.0.2");
            for (int made = 1; made <= 2; made++)
            {
                Kds("updateKDSDishFinishState", "{\"appSn\":\"KDS02\",\"orderNo\":\"" + no + "\",\"dishOperateList\":[{\"thirdDetailNo\":\"n" + no + "\",\"dishCompleteCount\":" + made + "}]}");
                string jobs = string.Join("\n", PrinterCacheData.ReadPrinterJobByIp("127.0.0.2"));
                PrinterCacheData.ClearPrinterJobByIp("127.0.0.2");
                // Round 1 (one noodle made) must still print the set meal's chicken item; round 2
                // (two made) must not. Joining all jobs with newlines lets one Contains check
                // every job.
                Assert.Equal(made == 1, jobs.Contains("鸡腿"));
            }
        }

        [Fact]
        public void DishesTheKdsMarksNotToPrintAreLeftOffTheSlip()
        {
            // a KDS of 2.0.0 printing on its own printer, a slip per dish ("01") or per order
            CommCacheData.setItem("kitchenPrint_KDS03", "{\"_deviceType\":\"3\",\"_deviceIp\":\"\",\"_deviceName\":\"\",\"_beepTimes\":\"\",\"_paperWidth\":\"80\"}");
            Kds("getKDSOrderList", "{\"appSn\":\"KDS03\",\"version\":\"2.0.0\"}");
            // The same check runs for both print types, each round with a freshly seeded order so
            // the first round's state does not carry over.
            foreach (string printType in new[] { "01", "00" })
            {
                string no = SeedOrder("{\"thirdDetailNo\":\"a#\",\"goodsName\":\"Noodles\"},{\"thirdDetailNo\":\"b#\",\"goodsName\":\"Rice\"}");
                var rsp = Kds("updateKDSDishFinishState", "{\"appSn\":\"KDS03\",\"orderNo\":\"" + no + "\",\"printType\":\"" + printType + "\",\"dishOperateList\":["
                    + "{\"thirdDetailNo\":\"a" + no + "\",\"dishCompleteCount\":1,\"canPrint\":\"1\"},{\"thirdDetailNo\":\"b" + no + "\",\"dishCompleteCount\":1,\"canPrint\":\"0\"}]}");
                // The slip is read from data.printJson in the reply. Only the dish marked canPrint
                // 1 may appear on it.
                string slip = (string)rsp["data"]["printJson"];
                Assert.Contains("Noodles", slip);
                Assert.DoesNotContain("Rice", slip);
            }
        }

        [Fact]
        public void DishFinishedOnTheKdsIsMarkedDoneOnTheTable()
        {
            // a dish of the order open on a table is finished on the KDS
            string id = NewId(), no = "T" + NewId();
            SetTable(id, "{\"tableId\":\"" + id + "\",\"thirdOrderNo\":\"" + no + "\",\"mealCode\":\"0000\",\"statusInfo\":{\"seatStatus\":\"03\"},\"orderlist\":["
                + "{\"thirdDetailNo\":\"d" + no + "\",\"goodsId\":\"1\",\"goodsName\":\"面\",\"goodsPrice\":\"0\",\"goodsNumber\":\"1\"}]}");

            // The dish is named in finishThirdDetailList and in dishOperateList, and thirdOrderNo
            // and tableEvmemexId point at the table. The result is read back through
            // getTableDetail, where _goodsok and dishFinishTm must be set.
            Kds("updateKDSDishFinishState", "{\"appSn\":\"KDS04\",\"thirdOrderNo\":\"" + no + "\",\"tableEvmemexId\":\"" + id + "\",\"finishThirdDetailList\":[\"d" + no + "\"],"
                + "\"dishOperateList\":[{\"thirdDetailNo\":\"d" + no + "\",\"dishCompleteCount\":1}]}");

            var dish = JObject.Parse((string)GetTable(id)["data"]["detailJson"])["orderlist"][0];
            Assert.True((bool)dish["_goodsok"]);
            Assert.NotNull(dish["dishFinishTm"]);
        }

        [Fact]
        public void DishFinishedAfterAnEarlierUpdateGetsTheTimeItWasFinished()
        {
            string id = NewId(), no = "T" + NewId();
            SetTable(id, "{\"tableId\":\"" + id + "\",\"thirdOrderNo\":\"" + no + "\",\"mealCode\":\"0000\",\"statusInfo\":{\"seatStatus\":\"03\"},\"orderlist\":["
                + "{\"thirdDetailNo\":\"d" + no + "\",\"goodsId\":\"1\",\"goodsName\":\"面\",\"goodsPrice\":\"0\",\"goodsNumber\":\"2\"}]}");
            // finished is either empty or the finishThirdDetailList member with its trailing
            // comma, placed just before dishOperateList.
            Func<string, int, string> update = (finished, made) => "{\"appSn\":\"KDS04\",\"thirdOrderNo\":\"" + no + "\",\"tableEvmemexId\":\"" + id + "\"," + finished
                + "\"dishOperateList\":[{\"thirdDetailNo\":\"d" + no + "\",\"dishCompleteCount\":" + made + "}]}";

            // one of two made (saved unfinished), then, a second later, the dish is finished
            Kds("updateKDSDishFinishState", update("", 1));
            // Times are stored to the second, so sleeping 1.1 s puts the second update in a later
            // second than the first; a finish time taken from the first update would then sort
            // before finishing.
            Thread.Sleep(1100);
            string finishing = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Kds("updateKDSDishFinishState", update("\"finishThirdDetailList\":[\"d" + no + "\"],", 2));

            var dish = JObject.Parse(KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo("", no).detailCxt)["KdsDetail"][0];
            Assert.Equal("1", (string)dish["dishHasFinish"]);
            // An ordinal comparison is valid here because yyyy-MM-dd HH:mm:ss is fixed-width with
            // the largest unit first.
            Assert.True(string.CompareOrdinal((string)dish["dishFinishTm"], finishing) >= 0);
        }

        [Fact]
        public void TableSetOverHttpIsReturnedByDetailAndAllStatus()
        {
            string id = NewId();
            string detail = "{\"tableId\":\"" + id + "\",\"tableNm\":\"A1\",\"orderlist\":[{\"thirdDetailNo\":\"d1\",\"goodsName\":\"面\"}]}";

            // A first write with the default sign returns 0000 and a new non-empty checkSign.
            // getTableDetail must then return that same sign and the detailJson exactly as
            // written.
            var set = JObject.Parse(SetTable(id, detail));
            Assert.Equal("0000", (string)set["resultCode"]);
            Assert.False(string.IsNullOrEmpty((string)set["checkSign"]));

            var got = GetTable(id);
            Assert.Equal("0000", (string)got["resultCode"]);
            Assert.Equal(detail, (string)got["data"]["detailJson"]);
            Assert.Equal((string)set["checkSign"], (string)got["data"]["checkSign"]);

            var all = JObject.Parse(Send("{\"action\":\"getAllTableStatus\"}"));
            // Single also fails if the table id is listed twice.
            var status = all["data"].Single(t => (string)t["tableId"] == id);
            Assert.Equal("{\"seatStatus\":\"03\"}", (string)status["statusJson"]);
        }

        [Fact]
        public void PageRequestInProcessSeesTheTablesSetOverHttp()
        {
            string id = NewId();
            SetTable(id, "{\"tableId\":\"" + id + "\"}");

            // MainAppRequestAsync takes the same request body in-process without HTTP, and it must
            // see the table stored through the HTTP service.
            var got = JObject.Parse(MainAppServiceManger.MainAppRequestAsync("{\"action\":\"getTableDetail\",\"data\":{\"tableId\":\"" + id + "\"}}"));
            Assert.Equal("{\"tableId\":\"" + id + "\"}", (string)got["data"]["detailJson"]);
        }

        [Fact]
        public void KdsServiceAnswersPingAndOrderList()
        {
            var ping = JObject.Parse(HttpClientHelper.Get(MealServiceHost.KdsUrl + "ping", 10000));
            // The KDS endpoints report success as 000000 (six digits), unlike the table actions'
            // 0000.
            Assert.Equal("000000", (string)ping["resultCode"]);

            var list = JObject.Parse(HttpClientHelper.PostAsync(MealServiceHost.KdsUrl + "getKDSOrderList.action", "{\"appSn\":\"KDS01\"}", 10000).Result);
            Assert.Equal("000000", (string)list["resultCode"]);
            Assert.Equal(JTokenType.Array, list["data"].Type);
        }

        [Fact]
        public void KdsScreenIsToldToRefreshWhenATablesOrdersChange()
        {
            string id = NewId();
            var buffer = new byte[4096];
            using (var ws = new ClientWebSocket())
            {
                // Wait(10000) returns false on a timeout, so the assert fails instead of the test
                // hanging.
                Assert.True(ws.ConnectAsync(new Uri("ws://127.0.0.1:" + MealServiceHost.NotifyPort), CancellationToken.None).Wait(10000));
                var got = ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                Assert.True(got.Wait(10000)); // a new screen loads at once
                Assert.Equal("{type:1}", Encoding.UTF8.GetString(buffer, 0, got.Result.Count));

                // The receive is started before the write and awaited after it.
                got = ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                SetTable(id, "{\"tableId\":\"" + id + "\",\"orderlist\":[{\"thirdDetailNo\":\"d1\"}]}");
                Assert.True(got.Wait(10000));
                Assert.Equal("{type:1}", Encoding.UTF8.GetString(buffer, 0, got.Result.Count));

                // Only the dishes (orderlist) count: another change of the table is not pushed
                got = ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                // A later write to the table must pass the checkSign read back from
                // getTableDetail, or it is refused as stale.
                string sign = (string)GetTable(id)["data"]["checkSign"];
                SetTable(id, "{\"tableId\":\"" + id + "\",\"tableNm\":\"B2\",\"orderlist\":[{\"thirdDetailNo\":\"d1\"}]}", sign);
                // False means no message arrived within 1.5 s. The same pending receive is then
                // reused for the next change, because ClientWebSocket allows only one receive at a
                // time.
                Assert.False(got.Wait(1500));

                sign = (string)GetTable(id)["data"]["checkSign"];
                // Adding d2 changes orderlist, so this write must push {type:1}.
                SetTable(id, "{\"tableId\":\"" + id + "\",\"tableNm\":\"B2\",\"orderlist\":[{\"thirdDetailNo\":\"d1\"},{\"thirdDetailNo\":\"d2\"}]}", sign);
                Assert.True(got.Wait(10000));
                Assert.Equal("{type:1}", Encoding.UTF8.GetString(buffer, 0, got.Result.Count));
            }
        }

        [Fact]
        public void OrderPushedToTheKdsServiceReachesTheMainProgram()
        {
            // The json member is itself a JSON string, which is why it is escaped twice; its inner
            // value has orderNo P100, orderState 02 and shopId S01.
            string req = "{\"json\":\"{\\\"orderNo\\\":\\\"P100\\\",\\\"orderState\\\":\\\"02\\\",\\\"shopId\\\":\\\"S01\\\"}\"}";
            var rsp = JObject.Parse(HttpClientHelper.PostAsync(MealServiceHost.KdsUrl + "pushOrderInfo.action", req, 10000).Result);
            Assert.Equal("000000", (string)rsp["resultCode"]);

            string order;
            // Orders receives what OnOrder raises. The message the main program gets uses orderSt
            // rather than orderState and carries toObject 00.
            Assert.True(host.Orders.TryTake(out order, 10000));
            var msg = JObject.Parse(order);
            Assert.Equal("P100", (string)msg["orderNo"]);
            Assert.Equal("02", (string)msg["orderSt"]);
            Assert.Equal("00", (string)msg["toObject"]);
        }

        [Fact]
        public void StaleWriteIsRefusedAndKeepsTheTable()
        {
            string id = NewId();
            string first = "{\"tableId\":\"" + id + "\",\"orderlist\":[{\"thirdDetailNo\":\"a\"}]}";
            string sign = (string)JObject.Parse(SetTable(id, first))["checkSign"];

            // another register writes first
            var second = JObject.Parse(SetTable(id, "{\"tableId\":\"" + id + "\",\"orderlist\":[{\"thirdDetailNo\":\"b\"}]}", sign));
            Assert.Equal("0000", (string)second["resultCode"]);

            // a write based on the old copy is refused
            var stale = JObject.Parse(SetTable(id, "{\"tableId\":\"" + id + "\",\"orderlist\":[]}", sign));
            Assert.Equal("0001", (string)stale["resultCode"]);
            Assert.Contains("\"b\"", (string)GetTable(id)["data"]["detailJson"]);

            // A write to table id 0 is answered with 0002.
            Assert.Equal("0002", (string)JObject.Parse(SetTable("0", "{}"))["resultCode"]);
        }

        [Fact]
        public void TableSyncCheckReportsAFailedUpload()
        {
            // The table's detail has no statusInfo, so its upload fails inside the sync.
            string id = NewId();
            SetTable(id, "{\"tableId\":\"" + id + "\",\"orderlist\":[{\"thirdDetailNo\":\"d1\"}]}");
            // With mainFlag true and the table id, the sync check reports the failed upload as
            // 9998.
            var rsp = JObject.Parse(Send("{\"action\":\"checkTableSync\",\"mainFlag\":true,\"data\":{\"tableId\":\"" + id + "\"}}"));
            Assert.Equal("9998", (string)rsp["resultCode"]);
        }

        /// <summary>
        /// This register, as a secondary one, pulls from its main (a stand-in on another port) and
        /// takes the main's tables, logs and detail numbers from the reply.
        /// </summary>
        [Fact]
        public void SecondaryTakesTheTablesLogsAndDetailNumbersTheMainSends()
        {
            string id = NewId();
            var tables = JObject.Parse(MealCacheData.TableJsonData ?? "{}");
            tables[id] = new JObject { ["tableId"] = id, ["statusJson"] = "{\"seatStatus\":\"03\"}", ["detailJson"] = "{\"tableId\":\"" + id + "\"}" };
            byte[] reply = Encoding.UTF8.GetBytes(new JObject
            {
                ["resultCode"] = "0000",
                ["jsondata"] = tables.ToString(),
                ["logs"] = new JArray(new JObject { ["tableId"] = id, ["title"] = "测试", ["cxt"] = "main " + id }),
                ["detailNos"] = new JArray(new JObject { ["thirdNo"] = "N" + id, ["detailNo"] = "7", ["orderNo"] = "O" + id }),
            }.ToString());
            var main = new HttpListener();
            main.Prefixes.Add("http://127.0.0.1:" + (MealServiceHost.HttpPort + 1) + "/Foundation/SendMessage/");
            main.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var ctx = main.GetContext();
                        ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { } // the stand-in is stopped
            }) { IsBackground = true }.Start();
            // DeviceMng.devices and http_port are static and shared with the other tests, so they
            // are saved and put back in finally even if the sync throws.
            var devices = DeviceMng.devices;
            try
            {
                DeviceMng.http_port = MealServiceHost.HttpPort + 1;
                DeviceMng.devices = new CashRegisterApp.Common.TransData.MealCluster.Models.DeviceStatus { mainip = "127.0.0.1" };
                Assert.True(DeviceMng.SyncMainTableData());
            }
            finally
            {
                DeviceMng.devices = devices;
                DeviceMng.http_port = MealServiceHost.HttpPort;
                main.Stop();
            }

            Assert.Equal("{\"tableId\":\"" + id + "\"}", (string)GetTable(id)["data"]["detailJson"]);
            // The 2000–2100 date range takes in the log line whatever the current date.
            Assert.Contains(MealCacheData.QueryLog(id, "2000-01-01", "2100-01-01"), l => l.EndsWith("main " + id));
            Assert.Equal("7", MealCacheData.GetDetailNo("N" + id).detailNo);
        }

        [Fact]
        public void WritesWaitForTheMainRegisterToBeSignedIn()
        {
            string id = NewId();
            // With cache_login empty, writes are answered FFFF. The login is restored in finally
            // so later tests keep the signed-in state.
            CommCacheData.setItem("cache_login", "");
            try
            {
                Assert.Equal("FFFF", (string)JObject.Parse(SetTable(id, "{\"tableId\":\"" + id + "\"}"))["resultCode"]);
            }
            finally
            {
                CommCacheData.setItem("cache_login", MealServiceHost.Login);
            }
            // data is null because the refused write stored nothing for the table.
            Assert.Equal(JTokenType.Null, GetTable(id)["data"].Type);
        }

        /// <summary>
        /// The meal program's device window, clicked through its own buttons and dialogs, with the
        /// pointer entering it between the steps: both added registers show, the one set as main is
        /// stored and shown, a deleted one goes, and the operations tab lists the change.
        /// </summary>
        [Fact]
        public void DeviceWindowAddsSetsMainDeletesAndListsOperations()
        {
            // self is the first address Dns gives for the host name, and other is a second
            // loopback address. Rows are looked up by these texts.
            string self = Dns.GetHostAddresses(Dns.GetHostName())[0].ToString(), other = "127.0.0.2";
            CommCacheData.setItem("mealtables", "[{\"tableId\":\"T1\",\"tableNm\":\"A1\"}]");
            string[] added = null, left = null;
            string main = null, label = null, log = null;
            Exception error = null;
            Thread ui = new Thread(() =>
            {
                // Every step runs in a single BeginInvoke after Shown, so the controls are used on
                // the thread that owns them.
                var frm = new CashRegisterAppMealService.CashRegisterAppMealService(false);
                frm.Shown += (s, e) => frm.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Answer starts its timer before the click that opens the dialog, because
                        // PerformClick does not return while the modal dialog is open; the timer's
                        // ticks still run in the dialog's message loop and close it.
                        Answer(self);
                        Click(frm, "btn_Add_Device");
                        Enter(frm);
                        Answer(other);
                        Click(Row(frm, self), "btn_Ctrl_Add");
                        Enter(frm);
                        added = Ips(frm);
                        // Answer(null) only confirms the next dialog, without typing an IP.
                        Answer(null);
                        Click(Row(frm, self), "btn_Show");
                        main = MealCacheData.GetItem("mainip");
                        label = Row(frm, self).Controls.Find("lab_main", true)[0].Text;
                        Click(Row(frm, other), "btn_Ctrl_Del");
                        left = Ips(frm);
                        Click(Row(frm, self), "btn_Ctrl_Del"); // back to no registers
                        Click(frm, "btn_Log");
                        log = frm.Controls.Find("txt_record", true)[0].Text;
                    }
                    catch (Exception ex) { error = ex; }
                    // Reached after an error too, so Application.Run returns and the thread ends;
                    // a failure shows up through error.
                    frm.Close();
                }));
                Application.Run(frm);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(TimeSpan.FromMinutes(1)));
            Assert.Null(error);
            // The list shows other before self.
            Assert.Equal(new[] { other, self }, added);
            Assert.Equal(self, main);
            Assert.Equal("主机", label);
            Assert.Equal(new[] { self }, left);
            Assert.Contains("[" + self + "]被设置为主机", log);
        }

        /// <summary>The next dialog is answered as a user does: the IP typed in (if any), then 确定.</summary>
        private static void Answer(string ip)
        {
            // Checks every 100 ms on the UI thread for the first modal open form. The timer is
            // disposed at once so it answers one dialog only. The dialog must have a txt_ip
            // control and an AcceptButton.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dlg == null) return;
                timer.Dispose();
                if (ip != null) dlg.Controls["txt_ip"].Text = ip;
                ((Button)dlg.AcceptButton).PerformClick();
            };
            timer.Start();
        }

        private static void Click(Control parent, string button)
        {
            ((Button)parent.Controls.Find(button, true)[0]).PerformClick();
        }

        private static Control Row(Form frm, string ip)
        {
            // Goes up three parents from the lab_Text label showing the IP to reach the row that
            // holds its buttons. First throws if no row shows that IP.
            return frm.Controls.Find("lab_Text", true).First(l => l.Text == ip).Parent.Parent.Parent;
        }

        private static string[] Ips(Form frm)
        {
            // Texts of every lab_Text in Controls.Find order, which is the row order the asserts
            // compare.
            return frm.Controls.Find("lab_Text", true).Select(l => l.Text).ToArray();
        }

        /// <summary>The pointer leaves the window and comes back in.</summary>
        private static void Enter(Form frm)
        {
            // Puts the real cursor 20 px outside the bottom-right corner, then at (100, 150) from
            // the window's top-left. After each move it pumps messages ten times, 30 ms apart, so
            // the form handles the pointer leaving and coming back.
            foreach (Point p in new[] { new Point(frm.Right + 20, frm.Bottom + 20), new Point(frm.Left + 100, frm.Top + 150) })
            {
                Cursor.Position = p;
                for (int i = 0; i < 10; i++) { Thread.Sleep(30); Application.DoEvents(); }
            }
        }

        [Fact]
        public void BadRequestsGetAnAnswerAndTheServiceGoesOn()
        {
            // The body "connection" gets success and an unknown action gets "undefine action",
            // both as plain text.
            Assert.Equal("success", Send("connection"));
            Assert.Equal("undefine action", Send("{\"action\":\"noSuchAction\"}"));
            string bad = Send("not json");
            Assert.False(string.IsNullOrEmpty(bad));
            // A body that is not JSON still gets a non-empty reply that is not JSON either. The
            // last request then checks that table actions still work.
            Assert.Throws<Newtonsoft.Json.JsonReaderException>(() => JObject.Parse(bad));
            Assert.Equal("0000", (string)JObject.Parse(Send("{\"action\":\"getAllTableStatus\"}"))["resultCode"]);
        }
    }
}
