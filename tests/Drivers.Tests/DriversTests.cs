/*
 * Exercises the cash-register drivers against in-process fakes. A loopback TCP listener stands in
 * for a network printer: it records every byte the print driver sends, and the tests compare that
 * record with ESC/POS sequences built by Bytes. Printer sets the static BeiYangOPOS.NetPort before
 * each print, so the listener must be created and accepting before Print runs, and the tests in
 * this class run one at a time. Other tests feed raw reads to scale parsers through reflection and
 * drive the face-pay parser and the lamp's private static state. The last test checks the network
 * printer MAC table in SQLite.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Drivers.打印机;
using CashRegisterApp.Common.Entity.Device;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Drivers.Tests
{
    /// <summary>
    /// One class: the tests share the SDK's single printer port and must not run at once.
    /// </summary>
    public class DriversTests
    {
        /// <summary>
        /// Replies to DLE EOT 1 through 4, indexed by n - 1; the set used when the printer should
        /// count as ready.
        /// </summary>
        static readonly byte[] Online = { 0x16, 0x12, 0x12, 0x12 };

        /// <summary>
        /// A network printer on 127.0.0.1: takes one connection, answers DLE EOT n with status[n - 1]
        /// and returns every byte received until the connection closes.
        /// </summary>
        static Task<byte[]> Printer(byte[] status = null)
        {
            // Port 0 lets the OS pick a free port, which the driver then uses through the static
            // NetPort.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BeiYangOPOS.NetPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            return Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    client.ReceiveTimeout = 10000;
                    var stream = client.GetStream();
                    var all = new List<byte>();
                    int b;
                    // ReadByte returns -1 only when the driver closes the connection, so the
                    // task's Result waits for that. After 10 s of silence the read throws instead
                    // and the task faults.
                    while ((b = stream.ReadByte()) >= 0)
                    {
                        all.Add((byte)b);
                        int n = all.Count;
                        // Watches the last three bytes for DLE EOT n and answers status[n - 1];
                        // for example, n = 1 gets status[0]. An n of 0 or above status.Length
                        // throws and faults the task.
                        if (status != null && n >= 3 && all[n - 3] == 0x10 && all[n - 2] == 0x04)
                            stream.WriteByte(status[all[n - 1] - 1]);
                    }
                    listener.Stop();
                    return all.ToArray();
                }
            });
        }

        /// <summary>
        /// Places an item at (x, y). With cmd false it is not a command item, and command printing
        /// drops it, as "画" and "不要" show below.
        /// </summary>
        static PrintInfo Text(string s, int x, int y, bool cmd = true) => new PrintInfo { printType = PrintType.Print, Content = s, Start = new Point(x, y), Size = 8, IsCmd = cmd };

        /// <summary>
        /// Joins code page 936 bytes of each string with each byte array as given. Any other part
        /// type fails the cast.
        /// </summary>
        static byte[] Bytes(params object[] parts) => parts.SelectMany(p => p is string s ? Encoding.GetEncoding(936).GetBytes(s) : (byte[])p).ToArray();

        /// <summary>
        /// ESC @ then ESC 3 60: reset, then a line spacing of 60, used when no model settings are
        /// stored.
        /// </summary>
        static readonly byte[] Init60 = { 0x1B, 0x40, 0x1B, 0x33, 60 };
        /// <summary>
        /// GS ! 0 and ESC E 0: normal size with bold off, sent before each row of text.
        /// </summary>
        static readonly byte[] Normal = { 0x1D, 0x21, 0, 0x1B, 0x45, 0 };
        static readonly byte[] Cut = { 0x1D, 0x56, 66, 0 };
        static readonly byte[] LF = { 0x0A };

        /// <summary>
        /// With autoRePrint the driver opens its own connection, so the queries below come before
        /// the job. Without it, Open and Close here bracket the print, and Close ends the
        /// listener's read loop.
        /// </summary>
        static string Print(PrintJob job, bool autoRePrint = false)
        {
            string error = "";
            if (!autoRePrint)
                Assert.True(PrintDriverEx.Open("127.0.0.1", "前台", false, ref error), error);
            var res = PrintDriverEx.Print(job, autoRePrint, autoRePrint ? 100 : 0);
            if (!autoRePrint)
                PrintDriverEx.Close();
            return res;
        }

        [Fact]
        public void CommandItemsAreMergedByRowAndCutsCollapse()
        {
            SqliteAccess.Init();
            var printer = Printer();
            var job = new PrintJob
            {
                PrinterName = "127.0.0.1",
                printInfos = new List<PrintInfo>
                {
                    Text("画", 0, 5, false),
                    Text("A", 0, 5), Text("B", 15, 5),
                    new PrintInfo { Content = "C", Start = new Point(0, 10), Size = 16, Bold = true, IsCmd = true },
                    new PrintInfo { printType = PrintType.Cut, IsCmd = true }, new PrintInfo { printType = PrintType.CutPaper, IsCmd = true },
                    Text("D", 0, 20),
                }
            };
            Print(job);
            // "A" at x 0 and "B" at x 15 share row 5 and merge into one line, with B ten
            // characters in. Size 16 bold gives GS ! 0x11 and ESC E 1. The adjacent Cut and
            // CutPaper items yield one cut, and the job ends with one more cut.
            Assert.Equal(Bytes(Init60, Normal, "A         B", LF, new byte[] { 0x1D, 0x21, 0x11, 0x1B, 0x45, 1 }, "C", LF, Cut, Normal, "D", LF, Cut), printer.Result);
        }

        [Fact]
        public void AutoRePrintChecksPrinterStateAndReportsFailures()
        {
            SqliteAccess.Init();
            var job = new PrintJob { PrinterName = "127.0.0.1", printInfos = new List<PrintInfo> { Text("1", 0, 0) } };
            // One DLE EOT query for each of the four status kinds, sent before any job bytes.
            var queries = new byte[] { 0x10, 0x04, 1, 0x10, 0x04, 2, 0x10, 0x04, 3, 0x10, 0x04, 4 };

            var printer = Printer(Online);
            Assert.Equal(RenriTecConfig.zh("打印成功"), Print(job, true));
            Assert.Equal(Bytes(queries, Init60, Normal, "1", LF, Cut), printer.Result);

            // Only the fourth reply differs. The driver reports "缺纸" (out of paper) and sends
            // nothing after the queries.
            printer = Printer(new byte[] { 0x16, 0x12, 0x12, 0x72 });
            Assert.Contains("缺纸", Print(job, true));
            Assert.Equal(queries, printer.Result);

            // Started and stopped at once: the port is known, but no one listens, so connecting
            // fails.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            BeiYangOPOS.NetPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.Contains("连接失败", Print(job, true));
        }

        [Fact]
        public void PrinterModelSettingsDrivePrintDriverEx()
        {
            SqliteAccess.Init();
            string dir = Environment.CurrentDirectory;
            // The settings are written while a fresh temporary directory is the current one; the
            // finally block resets the model and restores and deletes the directory.
            string tmp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "drivers-tests-" + Guid.NewGuid())).FullName;
            Environment.CurrentDirectory = tmp;
            try
            {
                PrintDriver.SetPrinterModel("127.0.0.1", 1, 45, 3);
                Assert.Equal(new[] { 1, 45, 3 }, new[] { PrintDriver.GetPrinterModel("127.0.0.1"), PrintDriver.GetPrinterLineSpace("127.0.0.1"), PrintDriver.GetPrinterEndSpace("127.0.0.1") });
                // A printer with nothing stored reads a line space of 30.
                Assert.Equal(30, PrintDriver.GetPrinterLineSpace("EPSON TM-T82"));

                var printer = Printer();
                Print(new PrintJob { PrinterName = "127.0.0.1", printInfos = new List<PrintInfo> { Text("1", 0, 0) } });
                // Line space 45 replaces the 60 in ESC 3, and end space 3 becomes ESC d 3, a feed
                // of three lines before the cut.
                Assert.Equal(Bytes(new byte[] { 0x1B, 0x40, 0x1B, 0x33, 45 }, Normal, "1", LF, new byte[] { 0x1B, 0x64, 3 }, Cut), printer.Result);
            }
            finally
            {
                PrintDriver.SetPrinterModel("127.0.0.1", 0, 0, 0);
                Environment.CurrentDirectory = dir;
                Directory.Delete(tmp, true);
            }
        }

        [Fact]
        public void CashDriverKicksDrawerOfNetworkPrinter()
        {
            var printer = Printer();
            CashDriver.Open("127.0.0.1", true);
            // ESC p 0 100 80, the drawer pulse, is all that reaches the listener.
            Assert.Equal(new byte[] { 0x1B, 0x70, 0, 100, 80 }, printer.Result);
            // Drawcash.dll is absent: logged, not thrown (Open runs on the thread pool).
            CashDriver.Open("POS-80", false);
        }

        [Fact]
        public void CloudPrintContentFromCommandItems()
        {
            var job = new PrintJob
            {
                printInfos = new List<PrintInfo>
                {
                    Text("不要", 0, 0, false),
                    new PrintInfo { Content = "划菜单", Size = 16, Align = 1, IsCmd = true },
                    Text("A", 0, 5), Text("B", 15, 5),
                    new PrintInfo { printType = PrintType.Line, Content = "-----", IsCmd = true },
                    new PrintInfo { printType = PrintType.newLine, IsCmd = true },
                    new PrintInfo { printType = PrintType.PrintImage, ImageType = 1, Content = "qr-text", IsCmd = true },
                    new PrintInfo { printType = PrintType.PAPERCUT, IsCmd = true },
                }
            };
            var items = job.GetPrintContent(true).Select(x => $"{x.dataType}|{x.align}|{x.fontSize}|{x.data}");
            // Size 16 with Align 1 maps to align 2 and fontSize 1, while size 8 maps to 0. Line,
            // newLine and PrintImage become data types 1, 2 and 3. PAPERCUT and the non-command
            // item yield no entry.
            Assert.Equal(new[] { "0|2|1|划菜单", "0|0|0|A         B", "1|0|0|-----", "2|0|0|", "3|0|0|qr-text" }, items);
        }

        [Fact]
        public void CasWeigherJoinsSplitLinesAndNeedsKg()
        {
            // The parser keeps the unfinished read between calls. "  2.5" has no line end, so it
            // returns -1, and the next read completes "  2.534kg" as 2.534.
            Assert.Equal(-1, CasWeigher.analysisWeigher(Encoding.ASCII.GetBytes("ST,GS\r\n")));
            Assert.Equal(-1, CasWeigher.analysisWeigher(Encoding.ASCII.GetBytes("  2.5")));
            Assert.Equal(2.534, CasWeigher.analysisWeigher(Encoding.ASCII.GetBytes("34kg\r\n")));
        }

        /// <summary>Hands each read in turn to the serial parser of one scale brand.</summary>
        static double[] Weigh(string parser, params string[] reads)
        {
            // GetType returns null for an unknown parser name, and the call on it then throws.
            var analyse = typeof(CasWeigher).Assembly.GetType("CashRegisterApp.Common.Drivers." + parser).GetMethod("analysisWeigher");
            return reads.Select(r => (double)analyse.Invoke(null, new object[] { Encoding.ASCII.GetBytes(r) })).ToArray();
        }

        [Fact]
        public void AclasWeigherReadsZeroAndBlankWeight()
        {
            Assert.Equal(new[] { 0.0, 0.0 }, Weigh("AclasWeigher", "\u0001\u0002S      0kg\r\n\u0003\u0004", "\u0001\u0002S       kg\r\n\u0003\u0004"));
        }

        [Fact]
        public void DahuaWeigherJoinsOnlyAdjacentReads()
        {
            // "\n\r 1000" reads as 1.0. The later "34" is not joined to the "12" from two reads
            // earlier, so the result stays 1.0.
            Assert.Equal(new[] { -1, 1.0, 1.0 }, Weigh("DahuaWeigher", "\n\r 12", "\n\r 1000", "34"));
        }

        [Fact]
        public void FacePayResultReadsAmountAndOrderNumberBigEndian()
        {
            var lsf910 = typeof(CasWeigher).Assembly.GetType("CashRegisterApp.Common.Drivers.LSF910");
            lsf910.GetField("PayId").SetValue(null, 7);
            // Payment result 0x52, success: user id, amount 100 fen, order number 12345, serial.
            var frame = new byte[34];
            new byte[] { 0x5A, 0, 7, 1, 0x52, 0, 26, 0 }.CopyTo(frame, 0);
            // Big-endian at offset 18: amount 0,0,0,100 is 100, and order number 0x30,0x39 is
            // 0x3039 = 12345.
            new byte[] { 0, 0, 0, 100, 0, 0, 0x30, 0x39 }.CopyTo(frame, 18);
            // Calls the private parser directly, with no serial port involved.
            lsf910.GetMethod("AnalysisDataReceived", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { frame });
            var result = ((string)lsf910.GetField("ResultMsg", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Split('|');
            Assert.Equal(new[] { "100", "12345" }, result.Skip(1).Take(2));
        }

        [Fact]
        public void LampBlinkDoesNotRelightALampSwitchedOff()
        {
            // The 4G lamp needs no serial port; its cloud calls fail at once without a network.
            Assert.True(Lamp.InitLamp("evmemex4g", "", "lamp", new List<TableLampInfo>()));
            Lamp.LampBlink(5);
            Lamp.LampChange(5, 0, false, "", "");
            // Past the blink's first relight, which would record channel 5 as on again.
            Thread.Sleep(3000);
            // The channel map is read before LampClose, which runs before the assertion.
            int state = ((Dictionary<int, int>)typeof(Lamp).GetField("keyValues", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[5];
            Lamp.LampClose();
            Assert.Equal(0, state);
        }

        [Fact]
        public void NetPrinterMacRowsSurviveRepeatedPollsAndANewIp()
        {
            SqliteAccessPrinter.Init();
            // Emptied first so that rows from earlier runs cannot break the Single check.
            NetPrintManager.ClearPrintMacList();
            Assert.True(NetPrintManager.Add("192.168.1.100"));
            NetPrintManager.Update("192.168.1.100", "AABBCCDDEEFF");
            NetPrintManager.Update("192.168.1.100", "AABBCCDDEEFF");
            Assert.Single(NetPrintManager.GetPrinterMACRecords());
            // createtime has whole seconds: the new address must be the newer row
            Thread.Sleep(1100);
            // The same MAC reported from a new address adds a newer row, and GetPrintNewIp maps
            // the old address to it.
            NetPrintManager.Update("192.168.1.200", "AABBCCDDEEFF");
            Assert.Equal("192.168.1.200", NetPrintManager.GetPrintNewIp("192.168.1.100"));
        }
    }
}
