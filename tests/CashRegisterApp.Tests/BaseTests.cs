/*
 * Exercises the register's shared helpers against their real back ends: the cache, order and
 * printer SQLite stores, the TripleDES, MAC and MD5 helpers, amount-to-words and number parsing,
 * HTTP posting to a closed port, and folder copying. Each test calls the store's Init before
 * touching it. Tests that add rows either overwrite them by key or delete them afterwards, so a
 * rerun sees the same data.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace CashRegisterApp.Tests
{
    public class BaseTests
    {
        [Fact]
        public void SaasCacheStoresAndOverwritesValues()
        {
            SqliteAccess.Init();
            // The test expects "two" after two writes, so k has to be unique in t_saas_cache:
            // INSERT OR REPLACE then replaces the first row instead of adding a second.
            string sql = "INSERT OR REPLACE INTO t_saas_cache(k, v) VALUES(@k, @v)";
            SqliteAccess.ExecuteNonQuery(sql, new List<SQLiteParameter> { new SQLiteParameter("@k", "testKey"), new SQLiteParameter("@v", "one") });
            SqliteAccess.ExecuteNonQuery(sql, new List<SQLiteParameter> { new SQLiteParameter("@k", "testKey"), new SQLiteParameter("@v", "two") });
            object v = SqliteAccess.ExecuteScalar("SELECT v FROM t_saas_cache WHERE k=@k", new List<SQLiteParameter> { new SQLiteParameter("@k", "testKey") });
            Assert.Equal("two", v);
            // A key with no row must make ExecuteScalar give null, not an empty string.
            Assert.Null(SqliteAccess.ExecuteScalar("SELECT v FROM t_saas_cache WHERE k='missingKey'"));
        }

        [Fact]
        public void OrderStoreUpgradesPastAnIncompletePickupRecord()
        {
            SqliteAccessOrder.Init();
            // Opens order.db under the base directory directly, bypassing SqliteAccessOrder, so
            // the table can be rebuilt in a layout the store did not create.
            string db = string.Format("Data Source={0};Pooling=True;", System.AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\order.db");
            using (var c = new SQLiteConnection(db))
            {
                c.Open();
                // The rebuilt table has no mealCode column and holds one order row, which is the
                // incomplete record the upgrade has to get past.
                new SQLiteCommand("DROP TABLE t_saas_call_meal_record; CREATE TABLE t_saas_call_meal_record (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, orderstate VARCHAR, orderno VARCHAR, count INTEGER, crtm VARCHAR, mealstate VARCHAR, ordercxt TEXT);" +
                    " INSERT INTO t_saas_call_meal_record (orderno, ordercxt) VALUES ('upgrade-1', '{\"orderAmt\":100,\"payAmt\":100}')", c).ExecuteNonQuery();
            }
            // The second Init has to notice the missing column and add it. The existing row must
            // then read mealCode as ''. SQLite returns COUNT(*) as a long, hence 1L.
            SqliteAccessOrder.Init();
            Assert.Equal(1L, SqliteAccessOrder.ExecuteScalar("select count(*) from t_saas_call_meal_record where orderno = 'upgrade-1' and mealCode = ''"));
            SqliteAccessOrder.ExecuteNonQuery("delete from t_saas_call_meal_record where orderno = 'upgrade-1'");
        }

        [Fact]
        public void CloudFailureMovesPrintLogUpdateTime()
        {
            SqliteAccessPrinter.Init();
            // updTm starts far in the past and state at "0", so both changes are plain after the
            // update.
            var log = new PrinterLog { jobId = "cloud-fail-1", dataStr = "", updTm = "2000-01-01 00:00:00,000", state = "0" };
            SqliteAccessPrinter.ExecuteNonQuery(SqliteAccessPrinterLog.CreateLogSql(log));
            // Reporting a cloud failure must set the log to state "2" and write a fresh update
            // time.
            SqliteAccessPrinterLog.UpdateCloudLog(log.jobId, "offline");
            PrinterLog after = SqliteAccessPrinterLog.GetPrinterLog(log.jobId);
            // The row is deleted before the asserts run, so a failing assert still leaves no test
            // log behind.
            SqliteAccessPrinter.ExecuteNonQuery(SqliteAccessPrinterLog.CreateLogDeleteSql(log));
            Assert.Equal("2", after.state);
            Assert.NotEqual("2000-01-01 00:00:00,000", after.updTm);
        }

        [Fact]
        public void TripleDesRoundTripsAndMacIsStable()
        {
            // The key is 24 characters; TripleDES takes 16- or 24-byte keys.
            string key = "0123456789ABCDEFGHIJKLMN";
            // The text mixes Chinese, Latin letters and digits, so the round trip checks
            // multi-byte characters as well as ASCII.
            string enc = DecryptHelper.Encrypt("收银 cash 123", key, SymmProvEnum.TripleDES);
            Assert.NotEqual("收银 cash 123", enc);
            Assert.Equal("收银 cash 123", DecryptHelper.Decrypt(enc, key, SymmProvEnum.TripleDES));
            // The MAC must be the same for the same key and text, and differ when a single
            // character of the text changes (shopId 2 to 3).
            string mac = MacHelper.Mac("0123456789ABCDEFFEDCBA9876543210", "appSn=1&shopId=2");
            Assert.Equal(mac, MacHelper.Mac("0123456789ABCDEFFEDCBA9876543210", "appSn=1&shopId=2"));
            Assert.NotEqual(mac, MacHelper.Mac("0123456789ABCDEFFEDCBA9876543210", "appSn=1&shopId=3"));
            // The digest is lower-cased before comparing, so the helper may return hex in either
            // case. The expected value is the standard MD5 digest of "abc".
            Assert.Equal(DecryptHelper.DecryptMD5("abc").ToLower(), "900150983cd24fb0d6963f7d28e17f72");
        }

        [Fact]
        public void AmountsReadAsWords()
        {
            // For 1234.50 with the unit "Dollar", the unit word follows the whole part and the .50
            // is read as Fifty Cents.
            Assert.Equal("One Thousand Two Hundred and Thirty-Four Dollar and Fifty Cents", EnglishSound.ConvertNumberToWords(1234.50m, "Dollar"));
            // Zero gives the bare word, with no unit and no cents.
            Assert.Equal("Zero", EnglishSound.ConvertNumberToWords(0m));
            Assert.Equal("dua ribu lima ratus rupiah", IndonesianSound.Convert("2500"));
            // For twenty million the test expects a single space as the result.
            Assert.Equal(" ", IndonesianSound.Convert("20000000"));
        }

        [Fact]
        public void NumbersParseWithThousandSeparators()
        {
            // Thousand separators are dropped before parsing, and the empty string gives 0 rather
            // than throwing.
            Assert.Equal(1234567.5m, NumberConver.GetDecimal("1,234,567.5"));
            Assert.Equal(0m, NumberConver.GetDecimal(""));
        }

        [Fact]
        public void PostReturnsErrorTextWhenNothingListens()
        {
            // Binding port 0 lets the OS pick a free port. Stopping the listener at once leaves
            // nothing listening there, so the connection is refused.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // Both helpers must hand back the WebException text as their return value instead of
            // throwing.
            string r = new Request().Post("http://127.0.0.1:" + port + "/x.action", "{}", 3000);
            Assert.Contains("System.Net.WebException:", r);
            Assert.Contains("System.Net.WebException:", HttpClientHelper.PostMessage("http://127.0.0.1:" + port + "/Foundation/SendMessage/", "{}", 3000));
        }

        [Fact]
        public void CopyFolderReplacesExistingFilesAndCopiesTheRest()
        {
            // A random folder under the temp path keeps runs apart. dest is given a stale a.txt,
            // so the copy has to overwrite it.
            string src = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string dest = src + "_copy";
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "new");
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "b");
            Directory.CreateDirectory(dest);
            File.WriteAllText(Path.Combine(dest, "a.txt"), "old");
            try
            {
                // CopyFolder must replace a.txt and recurse into sub to create sub/b.txt in dest.
                FileHelper.CopyFolder(src, dest);
                Assert.Equal("new", File.ReadAllText(Path.Combine(dest, "a.txt")));
                Assert.Equal("b", File.ReadAllText(Path.Combine(dest, "sub", "b.txt")));
            }
            finally
            {
                // Both trees are removed even when an assert fails.
                Directory.Delete(src, true);
                Directory.Delete(dest, true);
            }
        }
    }
}
