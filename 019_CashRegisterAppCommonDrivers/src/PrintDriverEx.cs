/*
 * Prints receipts on a network printer through one shared BeiYangOPOS object and checks the
 * printer's status first. Open connects by IP, retrying once after a second, and can turn the
 * status byte into readable error messages. Print can open the port itself, runs the job with a
 * per-printer line space and end-line count, and closes the port again. Those two values come from
 * saas_bak.dat and are cached per printer. A file watcher on changefile.dat empties both caches
 * when a print-driver change is announced. Per-printer switches come from the SQLite cache table
 * through GetItem.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Threading;

namespace CashRegisterApp.Common.Drivers
{
    public class PrintDriverEx
    {
        /// <summary>
        /// One object shared by all calls, so Open, Print and Close act on whichever printer Open
        /// connected last; each Open overwrites PrinterName.
        /// </summary>
        private static BeiYangOPOS opos = null;      //打印服务对象
        /// <summary>
        /// Line-space values keyed by printer name, filled lazily by GetDriverLineSpace and
        /// replaced with an empty dictionary by Watch_Changed.
        /// </summary>
        private static Dictionary<string, int> driverNoDoc = new Dictionary<string, int>();
        /// <summary>
        /// End-line counts keyed by printer name, filled lazily by GetDriverEndLines and replaced
        /// with an empty dictionary by Watch_Changed.
        /// </summary>
        private static Dictionary<string, int> driverEndLines = new Dictionary<string, int>();

        /// <summary>
        /// Runs once before the class is first used; it creates the shared printer object and
        /// starts watching the application's base directory for writes to changefile.dat.
        /// </summary>
        static PrintDriverEx()
        {
            opos = new BeiYangOPOS();

            FileSystemWatcher watch = new FileSystemWatcher
            {
                Path = AppDomain.CurrentDomain.BaseDirectory,
                Filter = "changefile.dat",
                NotifyFilter = NotifyFilters.LastWrite
            };
            watch.Changed += new System.IO.FileSystemEventHandler(Watch_Changed);
            //　　　　监视器使能
            watch.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Reads JSON from key data in section info of changefile.dat, and only a PrintDriver
        /// notice resets the caches. A missing file or bad JSON is logged, and the caches stay as
        /// they are.
        /// </summary>
        private static void Watch_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
            var config = new IniHelper(Environment.CurrentDirectory + "\\changefile.dat");
            var data = config.ReadIniFile("info", "data");
            var fileWatch = JsonConvert.DeserializeObject<FileWatchInfo>(data);
            if(fileWatch != null && fileWatch.Type == FileWatchNoticeType.PrintDriver)
            {
                // New dictionaries instead of Clear, so the next lookup for each printer misses
                // the cache and rereads saas_bak.dat.
                driverNoDoc = new Dictionary<string, int>();
                driverEndLines = new Dictionary<string, int>();
            }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.小票, "ERROR", "changefile.dat读取失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 打开打印机
        /// </summary>
        /// <returns></returns>
        public static bool Open(string Ip, string tmNameCn, bool netState, ref string errorMsg)
        {
            // Wraps the display name in 【】 for use in messages, and stays empty when no name is
            // given.
            var tmName = String.IsNullOrEmpty(tmNameCn) ? "" : "【" + tmNameCn + "】";
            opos.PrinterName = Ip;
            // One retry after a one-second pause before the connection is reported as failed.
            if (!opos.OpenNetPort(opos.PrinterName))
            {
                Thread.Sleep(1000);
                if(!opos.OpenNetPort(opos.PrinterName))
                {
                    errorMsg = "【" + opos.PrinterName + "】" + tmName + "连接失败!";
                    Log.Write(LogType.小票, "ERROR", errorMsg);
                    return false;
                }
            }

            // Status is checked only when netState is true; otherwise a port that opened counts as
            // success.
            if (netState)
            {
                //以太网打印机连接后，检查打印机是否运行正常
                byte netState1 = 0;
                BeiYangOPOS.POS_NETQueryStatus(opos.PrinterName, out netState1);
                //打印机出错
                StringBuilder errorStr = new StringBuilder();
                // Each set bit adds one line, so faults are reported together; for example status
                // 0x82 gives both the offline and the out-of-paper lines.
                if ((netState1 & 0x10) == 0x10)
                {
                    errorStr.AppendLine("打印机出错！");
                }
                //打印机脱机
                if ((netState1 & 0x02) == 0x02)
                {
                    errorStr.AppendLine("打印机脱机！");
                }
                //上盖打开
                if ((netState1 & 0x04) == 0x04)
                {
                    errorStr.AppendLine("上盖打开！");

                }
                //切刀出错
                if ((netState1 & 0x20) == 0x20)
                {
                    errorStr.AppendLine("切刀出错！");
                }
                //纸将尽
                if ((netState1 & 0x40) == 0x40)
                {
                    errorStr.AppendLine("纸将尽！");

                }
                //缺纸
                if ((netState1 & 0x80) == 0x80)
                {
                    errorStr.AppendLine("缺纸！");
                }

                if (errorStr.Length > 0)
                {
                   
                    errorMsg = String.Format("【{0}】{1}打印机处于非正常状态：{2}。请检测打印机配置。", opos.PrinterName, tmName, errorStr.ToString());
                    Log.Write(LogType.小票, "ERROR", errorMsg);
                    return false;
                }
            }
            // errorMsg is set on success as well, so callers always receive text.
            errorMsg = "连接成功";
            return true;
        }

        /// <summary>
        /// 打印小票，返回 zh("打印成功") 或失败原因。autoRePrint 时每个任务自己连接、检查打印机状态并关闭端口，
        /// 失败的任务由调用方重打。
        /// </summary>
        public static string Print(PrintJob model, bool autoRePrint, int size)
        {
            string errorMsg = "";
            // With autoRePrint each job opens its own connection with the status check; on failure
            // the port is closed and the message from Open is returned.
            if (autoRePrint && !Open(model.PrinterName, "", true, ref errorMsg))
            {
                Close();
                return errorMsg;
            }
            //同一款机型的打印机光标起始位置在设计模式时会有不同的值，如st2b打印机：非文档模式137，文档模式91，st2a打印机：非文档模式137，文档模式73。其他机型也存在设备厂家和机型相同，起始位置不同，以上数据是实际测量的数据
            uint lineSpace = (uint)GetDriverLineSpace(model.PrinterName);
            var printBuzzerType = GetItem("printBuzzerType" + model.PrinterName);
            if(String.IsNullOrEmpty(printBuzzerType))
            {
                // Buzzer type "2" is used when the cache holds no value for this printer.
                printBuzzerType = "2";
            }
            bool sent;
            // In instruction mode the job uses the stored line space and end lines with buzzer
            // type "2"; otherwise it uses a fixed 60, 0 end lines and the stored buzzer type.
            if (lineSpace > 0)
            {
                sent = model.Exec(opos, lineSpace , GetDriverEndLines(model.PrinterName), false, "2");
            }
            else
            {
                sent = model.Exec(opos, 60, 0, false, printBuzzerType);
            }
            // Bitmaps are released whether or not sending worked.
            model.DisposeImagePrintBitmaps();
            // Closes only a port that Print opened itself; without autoRePrint the caller owns the
            // connection.
            if (autoRePrint)
            {
                Close();
            }
            if (!sent)
            {
                errorMsg = "【" + opos.PrinterName + "】打印数据发送失败!";
                Log.Write(LogType.小票, "ERROR", errorMsg);
                return errorMsg;
            }

            Log.Write(LogType.小票, "SUCCESS", "【" + opos.PrinterName + "】打印完成!");
            return RenriTecConfig.zh("打印成功");
        }

        /// <summary>
        /// 关闭打印机端口
        /// </summary>
        public static void Close()
        {
            opos.ClosePrinterPort();
        }

        /// <summary>
        /// Returns 0 unless instructionModeEnable plus the printer name is "1". Otherwise it
        /// returns the cached value or the DriverNoDoc entry in saas_bak.dat. A missing entry gives
        /// 30 for names starting with the prefix tested below, in any case, and 0 for other names.
        /// A non-numeric entry makes int.Parse throw before anything is cached.
        /// </summary>
        private static int GetDriverLineSpace(string PrinterName)
        {                 
            var isInstructionMode = GetItem("instructionModeEnable" + PrinterName);
            if (String.IsNullOrEmpty(PrinterName) || isInstructionMode != "1")
            {
                return 0;
            }
            if(driverNoDoc.ContainsKey(PrinterName))
            {
                return driverNoDoc[PrinterName];
            }
            var config = new IniHelper(Environment.CurrentDirectory + "\\saas_bak.dat");
            var result = 0;
            var data = config.ReadIniFile("DriverNoDoc", PrinterName);
            if(String.IsNullOrEmpty(data))
            {
                if (PrinterName.ToUpper().StartsWith("EPSON"))
                {
                    result = 30;
                }
            }
            else
            {
                result = int.Parse(data);
            }
            driverNoDoc.Add(PrinterName, result);
            return result;            
        }

        /// <summary>
        /// Same gating and caching as GetDriverLineSpace but reads DriverEndLines, and a missing
        /// entry gives 0 with no name-based default.
        /// </summary>
        private static int GetDriverEndLines(string PrinterName)
        {
            var isInstructionMode = GetItem("instructionModeEnable" + PrinterName);
            if (String.IsNullOrEmpty(PrinterName) || isInstructionMode != "1")
            {
                return 0;
            }
            if (driverEndLines.ContainsKey(PrinterName))
            {
                return driverEndLines[PrinterName];
            }
            var config = new IniHelper(Environment.CurrentDirectory + "\\saas_bak.dat");
            var result = 0;
            var data = config.ReadIniFile("DriverEndLines", PrinterName);
            if (!String.IsNullOrEmpty(data))
            {
                result = int.Parse(data);
            }
            driverEndLines.Add(PrinterName, result);
            return result;
        }

        /// <summary>
        /// Reads one value from t_saas_cache by key, with single quotes doubled so the key stays
        /// inside the SQL literal; a missing row gives an empty string.
        /// </summary>
        private static string GetItem(string key)
        {
            var data = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = '" + key.Replace("'", "''") + "'");
            if (data != null)
            {
                return data.ToString();
            }
            return "";
        }
    }    
}
