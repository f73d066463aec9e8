/*
 * Drives the device-facing services over real sockets, HTTP and the SQLite cache. The areas
 * covered are the weigher TCP service on port 4002, printer status built from the cached kitchen
 * print config, the meal-call display pushed on port 46969, the local AI recognition and PLU sync
 * calls, and the WeChat face-pay login check. Small helpers connect with retries, read
 * 0x03-terminated frames and send ASCII, and Serve answers HTTP requests while recording each body
 * by path. Services are started through static Initialize methods and observed through static
 * events and the bytes they send back.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Face;
using CashRegisterApp.Common.FileWatchEvent;
using CashRegisterApp.Common.ThirdPackage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Devices.Tests
{
    public class FileWatchEventTests
    {
        /// <summary>
        /// Retries a refused connection every 100 ms while the service starts. The filter sends the
        /// first 30 failures back to a retry, so the 31st, about three seconds in, is thrown.
        /// </summary>
        static TcpClient Connect(int port)
        {
            for (int i = 0; ; i++)
            {
                try { return new TcpClient("127.0.0.1", port); }
                catch (SocketException) when (i < 30) { Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// Collects bytes up to the 0x03 terminator, which is dropped, or until the stream ends.
        /// The returned text keeps the \r\n that the service puts before 0x03.
        /// </summary>
        static string ReadFrame(NetworkStream s)
        {
            var b = new List<byte>();
            int c;
            while ((c = s.ReadByte()) != -1 && c != 0x03) b.Add((byte)c);
            return Encoding.ASCII.GetString(b.ToArray());
        }

        static void Send(NetworkStream s, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            s.Write(b, 0, b.Length);
        }

        [Fact]
        public void WeigherServiceAcceptsPluPush()
        {
            var plus = new BlockingCollection<string>();
            // Handlers go onto a static event and are never removed, so each test counts only what
            // reaches its own collection.
            WeigherService.OnRecivePlu += p => plus.Add(p);
            WeigherService.Initialize();
            using (var client = Connect(4002))
            {
                var s = client.GetStream();
                s.ReadTimeout = 5000;
                // The first frame after connecting is the service's greeting. Each later send in
                // this test is answered with exactly one acknowledgement frame.
                Assert.Equal("!0MA\r\n", ReadFrame(s));
                // Frames end with \r\n and 0x03. This one is acknowledged by echoing it behind "!"
                // with "A" added.
                Send(s, "0m000001\r\n\x03");
                Assert.Equal("!0m000001A\r\n", ReadFrame(s));
                // A frame split over two packets is joined at its 0D 0A 03 terminator.
                Send(s, "0j12a0001,2.35");
                // The pause makes it likely that the two halves arrive in separate reads, which is
                // the case the join must handle.
                Thread.Sleep(300);
                Send(s, "B9\r\n\x03");
                Assert.Equal("!0J12A\r\n", ReadFrame(s));
                // The same frame again is acknowledged but not raised twice.
                Send(s, "0j12a0001,2.35B9\r\n\x03");
                Assert.Equal("!0J12A\r\n", ReadFrame(s));
                // A weighing with new numbers is raised as usual.
                Send(s, "0j13a0002,1.00B1\r\n\x03");
                Assert.Equal("!0J13A\r\n", ReadFrame(s));
            }
            // The raised PLU text is what lies between the five-character header and the two
            // characters before \r\n. For example, "0j12a0001,2.35B9" gives "0001,2.35".
            Assert.True(plus.TryTake(out string p1, 3000));
            Assert.True(plus.TryTake(out string p2, 3000));
            Assert.Equal("0001,2.35", p1);
            Assert.Equal("0002,1.00", p2);
            // Half a second with nothing more shows that the repeated frame was raised only once.
            Assert.False(plus.TryTake(out _, 500));
        }

        [Fact]
        public void WeigherServiceHandlesEveryFrameOfOneReceive()
        {
            var plus = new BlockingCollection<string>();
            WeigherService.OnRecivePlu += p => plus.Add(p);
            WeigherService.Initialize();
            using (var client = Connect(4002))
            {
                var s = client.GetStream();
                s.ReadTimeout = 5000;
                Assert.Equal("!0MA\r\n", ReadFrame(s));
                // Two weighings arrive in one packet; both are acknowledged and raised.
                Send(s, "0j21a0005,0.50B1\r\n\x03" + "0j22a0006,0.75B2\r\n\x03");
                // The acknowledgements come back in the order the frames were packed.
                Assert.Equal("!0J21A\r\n", ReadFrame(s));
                Assert.Equal("!0J22A\r\n", ReadFrame(s));
            }
            Assert.True(plus.TryTake(out string p1, 3000));
            Assert.True(plus.TryTake(out string p2, 3000));
            Assert.Equal("0005,0.50", p1);
            Assert.Equal("0006,0.75", p2);
        }

        [Fact]
        public void PrinterStatusListsAKitchenPrinterWithoutType()
        {
            SqliteAccess.Init();
            // The cached config gives only device type, IP and name, with no printer type field.
            SqliteAccess.ExecuteNonQuery("INSERT OR REPLACE INTO t_saas_cache(k, v) VALUES('kitchenPrintCfg', '[{\"deviceType\":\"01\",\"printIp\":\"127.0.0.9\",\"tmNameCn\":\"后厨\"}]')");
            var status = JObject.Parse(FileWatchService.InitData());
            // The printer must still appear in NetPrintList, carrying the description the test
            // expects.
            Assert.Equal("后厨单、桌台单", (string)status["NetPrintList"].Single(p => (string)p["printIp"] == "127.0.0.9")["desc"]);
        }

        [Fact]
        public void CallMealCodeServicePushesQueueAndCallsCompletedOrder()
        {
            SqliteAccess.Init();
            // Finished orders show for 5 minutes.
            CallMealCodeService.Initialize(2, "{\"expireTime\":\"5\"}");
            // A4's timestamp is two minutes old, inside the five-minute window, so it still shows.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // As the asserts below show, status "03" orders count as in progress and "05" orders
            // as finished.
            CallMealCodeService.CallMealMessage(JsonConvert.SerializeObject(new[]
            {
                new NotifyOrderInfo { orderNo = "A1", mealCode = "101", status = "03", totalNumber = 3, updateTm = now },
                new NotifyOrderInfo { orderNo = "A2", mealCode = "102", status = "03", totalNumber = 4, updateTm = now },
                new NotifyOrderInfo { orderNo = "A3", mealCode = "103号", status = "05", totalNumber = 1, updateTm = now },
                new NotifyOrderInfo { orderNo = "A4", mealCode = "104", status = "05", totalNumber = 1, updateTm = DateTime.Now.AddMinutes(-2).ToString("yyyy-MM-dd HH:mm:ss") },
            }));
            // The display service sends JSON objects back to back on this port, starting with a
            // snapshot when the client connects.
            using (var client = Connect(46969))
            {
                client.ReceiveTimeout = 15000;
                // SupportMultipleContent lets one reader take consecutive objects from the stream.
                // Each Read moves to the next object's start before JObject.Load.
                var reader = new JsonTextReader(new StreamReader(client.GetStream(), Encoding.UTF8)) { SupportMultipleContent = true };
                reader.Read();
                var snap = JObject.Load(reader);
                Assert.Equal(2, (int)snap["workOrderCount"]);
                // The test pins 14 for two "03" orders of 3 and 4 items, with 2 as Initialize's
                // first argument.
                Assert.Equal(14.0, (double)snap["waitTime"]);
                Assert.Equal(new[] { "103号", "104" }, snap["getList"].Select(o => (string)o["mealCode"]));

                // The kitchen finishing A1 drops its order number in the queue folder.
                File.WriteAllText(Path.Combine(CallMealCodeService.KdsCompleteQueueDir, Guid.NewGuid() + ".dat"), "A1");
                JObject call;
                // Snapshots can arrive ahead of the call, so objects are skipped until one carries
                // a non-null voiceCallInfo. The 15-second ReceiveTimeout bounds the wait.
                do { reader.Read(); call = JObject.Load(reader); } while (call["voiceCallInfo"].Type == JTokenType.Null);
                Assert.Equal("A1", (string)call["voiceCallInfo"]["orderNo"]);
                // Once A1 is called, one order is left in progress and getList holds three
                // entries.
                Assert.Equal(1, (int)call["workOrderCount"]);
                Assert.Equal(3, call["getList"].Count());
            }
        }
    }

    public class ThirdPackageTests
    {
        /// <summary>
        /// The local recognition service on the stand-in SDK's default address: records each
        /// request body by path and answers with the given reply.
        /// </summary>
        static HttpListener Serve(Dictionary<string, string> replies, ConcurrentDictionary<string, string> bodies)
        {
            var l = new HttpListener();
            l.Prefixes.Add(EvdaRen.ElsaRenSDK.AiHttp.DefaultBaseURL + "/");
            l.Start();
            // The loop ends when l.Close makes GetContext throw, or when a path has no reply and
            // the dictionary lookup throws. Either exception is swallowed and the background
            // thread exits.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var ctx = l.GetContext();
                        // Only the last body seen for each path is kept.
                        bodies[ctx.Request.Url.AbsolutePath] = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        byte[] b = Encoding.UTF8.GetBytes(replies[ctx.Request.Url.AbsolutePath]);
                        ctx.Response.ContentLength64 = b.Length;
                        ctx.Response.OutputStream.Write(b, 0, b.Length);
                        ctx.Response.Close();
                    }
                }
                catch { }
            }) { IsBackground = true }.Start();
            return l;
        }

        [Fact]
        public void AiMatchingAsksTheLocalServiceAndReportsFailures()
        {
            var bodies = new ConcurrentDictionary<string, string>();
            var l = Serve(new Dictionary<string, string> { { "/grpc/ai/matching", "{\"Status\":{\"Code\":1,\"Msg\":\"ok\"},\"IdentifyID\":\"id-1\",\"PluList\":[{\"Code\":\"G1\",\"Name\":\"苹果\"}]}" } }, bodies);
            string elsaRen = "{\"deviceType\":\"60\",\"deviceProducer\":\"60\"}";
            // Five in a row on kept-alive connections (the replies carry their length): each call
            // hands its connection back.
            for (int i = 0; i < 5; i++)
            {
                var r = JObject.Parse(ThirdPackageMng.AiMatching(elsaRen, 350));
                Assert.Equal(1, (int)r["Status"]["Code"]);
                Assert.Equal("G1", (string)r["PluList"][0]["Code"]);
            }
            l.Close();
            // The recorded body is the last of the five calls. It must carry the weight passed in
            // and a MaxNum of 5.
            var req = JObject.Parse(bodies["/grpc/ai/matching"]);
            Assert.Equal(350, (int)req["Weight"]);
            Assert.Equal(5, (int)req["MaxNum"]);

            // With the listener closed, the call still returns JSON with Status.Code 0 rather than
            // throwing.
            var down = JObject.Parse(ThirdPackageMng.AiMatching(elsaRen, 350));
            Assert.Equal(0, (int)down["Status"]["Code"]);
            // deviceType 61 with no producer is rejected with the parameter-error message the test
            // expects.
            Assert.Equal("功能包参数错误", (string)JObject.Parse(ThirdPackageMng.AiMatching("{\"deviceType\":\"61\"}", 1))["Status"]["Msg"]);
        }

        [Fact]
        public void PluSyncSendsGoodsWithModeByCountAndShortNames()
        {
            var table = new DataTable();
            table.Columns.Add("v");
            // PluSync reads goods through the static OnGetGoodsTable event, and each row's single
            // column v holds one good as JSON.
            ElsaRen.GetGoodsTableHandler source = () => table;
            ElsaRen.OnGetGoodsTable += source;
            var bodies = new ConcurrentDictionary<string, string>();
            var l = Serve(new Dictionary<string, string> { { "/grpc/plu/sync", "{\"Code\":1,\"Msg\":\"ok\"}" } }, bodies);
            try
            {
                // 501 goods must all be sent, with mode 0.
                for (int i = 0; i < 501; i++)
                    table.Rows.Add(JsonConvert.SerializeObject(new { goodsId = "G" + i, goodsName = "n" + i }));
                ElsaRen.PluSync();
                var big = JObject.Parse(bodies["/grpc/plu/sync"]);
                Assert.Equal(0, (int)big["mode"]);
                Assert.Equal(501, big["PluList"].Count());

                table.Rows.Clear();
                // A single good with a 50-character name must go with mode 2, the name cut to its
                // first 42 characters and IsSale true.
                table.Rows.Add(JsonConvert.SerializeObject(new { goodsId = "G1", goodsName = new string('菜', 50) }));
                ElsaRen.PluSync();
                var small = JObject.Parse(bodies["/grpc/plu/sync"]);
                Assert.Equal(2, (int)small["mode"]);
                Assert.Equal(new string('菜', 42), (string)small["PluList"][0]["Plu"]["Name"]);
                Assert.True((bool)small["PluList"][0]["IsSale"]);
            }
            finally
            {
                l.Close();
                // The handler is removed so the table does not reach other tests.
                ElsaRen.OnGetGoodsTable -= source;
            }
        }
    }

    public class SignInGateTests
    {
        /// <summary>
        /// Runs check with no saved cashier login, then puts back whatever was saved.
        /// </summary>
        static void WithoutLogin(Action check)
        {
            SqliteAccess.Init();
            var k = new List<SQLiteParameter> { new SQLiteParameter("@k", "cache_login") };
            // A missing row comes back as null, and the finally then skips restoring it.
            object saved = SqliteAccess.ExecuteScalar("SELECT v FROM t_saas_cache WHERE k=@k", k);
            SqliteAccess.ExecuteNonQuery("DELETE FROM t_saas_cache WHERE k=@k", new List<SQLiteParameter> { new SQLiteParameter("@k", "cache_login") });
            try { check(); }
            finally
            {
                if (saved != null)
                    SqliteAccess.ExecuteNonQuery("INSERT OR REPLACE INTO t_saas_cache(k, v) VALUES(@k, @v)",
                        new List<SQLiteParameter> { new SQLiteParameter("@k", "cache_login"), new SQLiteParameter("@v", saved) });
            }
        }

        [Fact]
        public void WxFacePayStopsAtMissingLogin()
        {
            // With no cached login, GetFaceCode(100) must return the code "E0001".
            WithoutLogin(() => Assert.Equal("E0001", WxpayFace.GetFaceCode(100)));
        }
    }
}
