/*
 * Runs the MQTT notifier's private static members against a real mosquitto broker and the local
 * SQLite cache, setting its broker fields through reflection. The first test starts a broker on a
 * free loopback port and points the notifier at it. It waits for the connect event, then publishes
 * notices with mosquitto_pub, checking that an ordinary notice reaches OnMessage and that a
 * toObject 35 notice is stored under an aomentong_ key in t_saas_cache. The second test feeds
 * mqttExec directly and checks which timestamped notices it passes on. Because the notifier's
 * events and fields are static, each test detaches its handlers in finally.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.HtmlMqttNotify.Components.TransData;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;
using Notifier = CashRegisterApp.HtmlMqttNotify.Components.MqttNotify;

namespace MqttNotify.Tests
{
    public class MqttNotifyTests
    {
        /// <summary>
        /// Every helper below reaches private static members on this type with a null target, so
        /// the settings, session and client they touch are shared by all tests in the process.
        /// </summary>
        private static readonly Type Notify = typeof(Notifier);

        /// <summary>
        /// Runs once before any test in the class; if the version setting is null the type
        /// initializer fails, and every test here fails with it.
        /// </summary>
        static MqttNotifyTests()
        {
            // The program has read its settings before the cloud notices start.
            Assert.NotNull(CashRegisterApp.Common.AppConfig.Config.version);
        }

        // The broker settings and the signed-in session that GetMqttAuthParams/PackageQueryParmas
        // would set from the cloud (behind the licence gate): the test puts its own in place.
        private static void Set(string field, object value)
        {
            // GetField returns null for a misspelled name, so a wrong field name shows up here as
            // a NullReferenceException rather than a silent no-op.
            Notify.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        private static object Call(string method, params object[] args)
        {
            // Returns the method's result; an exception thrown inside it arrives wrapped in
            // TargetInvocationException.
            return Notify.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        private static long Ms(DateTime t)
        {
            // Unix epoch milliseconds, the form mqttSendTime carries; local times are shifted to
            // UTC first so the value does not depend on the time zone. For example, 1970-01-01
            // 00:00:01 UTC gives 1000.
            return (long)(t.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        [Fact]
        public void BrokerNoticesAreDispatchedByToObject()
        {
            // Opens the local database; the final assertions read the cached notice back from it.
            SqliteAccess.Init();
            // Binding to port 0 lets the OS pick a free loopback port; the listener is stopped at
            // once so the broker can bind that same port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string conf = Path.GetTempFileName();
            // Minimal broker config: listen on that port on loopback only, accept clients without
            // credentials, and write no log.
            File.WriteAllText(conf, "listener " + port + " 127.0.0.1\nallow_anonymous true\nlog_dest none\n");
            // Uses the absolute path when it exists and otherwise relies on a PATH lookup; with
            // UseShellExecute false the executable is started directly.
            var broker = Process.Start(new ProcessStartInfo(File.Exists("/usr/sbin/mosquitto") ? "/usr/sbin/mosquitto" : "mosquitto", "-c " + conf) { UseShellExecute = false });
            var got = new BlockingCollection<string>();
            // The handlers run on the client's threads, so they hand results to a
            // BlockingCollection and an event that the test thread can wait on with timeouts.
            Notifier.MqttNotifyMessageHandler onMessage = m => got.Add(m);
            var connected = new ManualResetEventSlim();
            // Only a true state sets the event; disconnect notifications are ignored.
            Notifier.MqttNotifyConnectHandler onState = c => { if (c) connected.Set(); };
            try
            {
                // A random topic keeps messages from other runs on the same broker out of this
                // test.
                string topic = "saas/notify/" + Guid.NewGuid().ToString("N");
                // Ticks make the client id and the outTransId values unique per run, so the cache
                // key checked below cannot match a row left by an earlier run.
                string id = DateTime.Now.Ticks.ToString();
                Set("_host", "127.0.0.1");
                Set("_port", port);
                Set("_clientId", "cashier" + id);
                Set("_userName", "term");
                Set("_passWord", "secret");
                Set("_topicName", topic);
                Set("_queryParmas", new QueryWaitReplyParams());
                // Both handlers are attached before the client starts, so the first connect event
                // is not missed.
                Notifier.OnMessage += onMessage;
                Notifier.OnConnectStateChange += onState;
                // Polls for up to 5 s (50 × 100 ms) until the broker accepts TCP connections,
                // because mosquitto starts asynchronously.
                for (int i = 0; i < 50 && !CanConnect(port); i++) Thread.Sleep(100);

                Call("InitEvmemexMqtt");
                // Allows up to 10 s for OnConnectStateChange to report true.
                Assert.True(connected.Wait(10000));

                string ordinary = "{\"toObject\":\"01\",\"outTransId\":\"o" + id + "\"}";
                string aomentong = "{\"toObject\":\"35\",\"outTransId\":\"a" + id + "\"}";
                string seen = "";
                // The subscription goes out from the Connected handler: publish until it is in place.
                for (int i = 0; i < 10 && !seen.Contains(ordinary); i++)
                {
                    // Each round publishes once and then drains messages until a 1 s wait comes
                    // back empty, for up to 10 rounds; copies from earlier rounds just append to
                    // seen.
                    Publish(port, topic, ordinary);
                    while (got.TryTake(out string m, 1000)) seen += m;
                }
                Assert.Contains(ordinary, seen);
                // The toObject 35 notice is checked only through the cache, not through OnMessage.
                Publish(port, topic, aomentong);
                // Allows up to 2 s for the row keyed aomentong_ plus the outTransId to appear,
                // then requires its value to be the raw notice text.
                for (int i = 0; i < 20 && SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = 'aomentong_a" + id + "'") == null; i++) Thread.Sleep(100);
                Assert.Equal(aomentong, SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = 'aomentong_a" + id + "'"));
            }
            finally
            {
                Notifier.OnMessage -= onMessage;
                Notifier.OnConnectStateChange -= onState;
                // The client is disposed and the field cleared, so a later InitEvmemexMqtt in the
                // same process starts with no client.
                var client = Notify.GetField("mqttClient", BindingFlags.NonPublic | BindingFlags.Static);
                ((IDisposable)client.GetValue(null))?.Dispose();
                client.SetValue(null, null);
                // The broker is killed and waited for, which frees the port before the temporary
                // config is deleted.
                broker.Kill();
                broker.WaitForExit();
                File.Delete(conf);
            }
        }

        /// <summary>
        /// The cloud's side: Debian's mosquitto_pub sends the notice at QoS 1.
        /// </summary>
        private static void Publish(int port, string topic, string message)
        {
            // The message goes in a temporary file passed with -f, so its quotes and braces need
            // no escaping on the command line.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, message);
            using (Process p = Process.Start(new ProcessStartInfo("mosquitto_pub", "-h 127.0.0.1 -p " + port + " -q 1 -t " + topic + " -f " + file) { UseShellExecute = false }))
            {
                // Allows up to 10 s for the publish before the file is removed.
                p.WaitForExit(10000);
            }
            File.Delete(file);
        }

        private static bool CanConnect(int port)
        {
            // A successful TCP connect means the broker is listening, and the connection is closed
            // at once; a refused connection raises SocketException and reads as not ready.
            try { using (var c = new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        [Fact]
        public void ExpiredPaymentAndSelfOpenTableNoticesAreDropped()
        {
            SqliteAccess.Init();
            // mqttExec is called directly with no broker, so only the session field needs setting.
            Set("_queryParmas", new QueryWaitReplyParams());
            var got = new ConcurrentQueue<string>();
            Notifier.MqttNotifyMessageHandler onMessage = m => got.Enqueue(m);
            Notifier.OnMessage += onMessage;
            try
            {
                // Builds a notice whose mqttSendTime is the given time in epoch milliseconds; a
                // time 10 minutes ago gives a value 600000 below now.
                string Msg(string toObject, DateTime sent, string openCashierId = "") =>
                    "{\"toObject\":\"" + toObject + "\",\"openCashierId\":\"" + openCashierId + "\",\"mqttSendTime\":" + Ms(sent) + "}";
                // The test expects toObject 06 notices to be dropped at 10 minutes old and kept at
                // 1 minute. It expects 05 notices with this openCashierId to be dropped at 20
                // minutes and kept at 5.
                string paidOld = Msg("06", DateTime.Now.AddMinutes(-10)), paidNew = Msg("06", DateTime.Now.AddMinutes(-1));
                string openOld = Msg("05", DateTime.Now.AddMinutes(-20), "顾客自助开台"), openNew = Msg("05", DateTime.Now.AddMinutes(-5), "顾客自助开台");
                // A 05 notice with any other openCashierId is kept even at 20 minutes, so the age
                // limit for 05 depends on that field.
                string cashierOpenOld = Msg("05", DateTime.Now.AddMinutes(-20), "收银员");
                // Every notice is passed with true as the second argument.
                foreach (var m in new[] { paidOld, paidNew, openOld, openNew, cashierOpenOld })
                    Call("mqttExec", m, true);
                // The comparison is ordered and made with no wait, so the kept notices must be
                // raised synchronously and in the order they were passed.
                Assert.Equal(new[] { paidNew, openNew, cashierOpenOld }, got.ToArray());
            }
            finally
            {
                Notifier.OnMessage -= onMessage;
            }
        }
    }
}
