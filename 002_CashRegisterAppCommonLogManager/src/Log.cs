/*
 * Buffers log entries in memory and writes them to text files on a background thread, so callers
 * of Write never touch the disk. Write applies two static switches, then appends a LogInfo to a
 * shared list under a lock. The thread started by the static constructor takes entries one at a
 * time from the front of that list and appends each to a per-type, per-day file under logs\yyMM\
 * below the application base directory. The switches and the printer IP are static fields set by
 * OpenStatus, OpenStatusEx and OpenIp and read by later calls. Clear deletes dated files older
 * than a given number of days, then removes month folders left empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace CashRegisterApp.Common.LogManager
{
    /// <summary>
    /// 日志分类
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// The member name, via ToString, becomes the first part of a log file name, so renaming a
        /// member changes which file its entries go to; the numeric values play no part in naming.
        /// </summary>
        NetWork = 0,
        Command = 1,
        HtmlCommand = 2,
        MQTT = 3,
        //收银事件相关
        ScanerEvent = 4,
        Print = 5,
        Weiher = 6,
        //DBHelper
        DBError = 7,
        //系统异常相关
        Exception = 8,
        //默认通用日志
        Default = 9,
        //出餐模块
        MealService = 10,
        WebSocket = 11,
        VIP = 12,
        KDS = 13,
        AiMatching = 14,
        //其他模块使用的分类
        A = 15,
        APP_OP = 16,
        App = 17,
        AppErr = 18,
        C = 19,
        Camera = 21,
        D = 22,
        DEVICE = 24,
        Database = 25,
        Debug = 26,
        DishPrint = 27,
        Draw = 28,
        E = 29,
        ERR = 30,
        ERROR = 31,
        Error = 32,
        ErrorLog = 33,
        Event = 34,
        FILE = 35,
        Face = 36,
        Fatal = 37,
        FileLog = 38,
        FiscalPrinter = 39,
        Format = 40,
        GOODS_DOWNLOAD = 41,
        GOODS_IMG_DOWNLOAD = 42,
        GoodsInfo = 43,
        I = 44,
        INFO = 45,
        Important = 46,
        Info = 47,
        L = 49,
        LOG_FACE = 50,
        LOG_MEAL_ERROR = 51,
        LOG_NET_PRINTER = 52,
        Log = 53,
        MealError = 56,
        MealInfo = 57,
        Message = 58,
        MessageLog = 59,
        Monitor = 60,
        MuchInfo = 61,
        NORMAL = 62,
        Normal = 63,
        OP = 64,
        OSD = 65,
        OperateException = 66,
        Operation = 67,
        Recept = 68,
        Request = 69,
        SQLLOG = 72,
        SYS = 73,
        SYSTEM = 74,
        SaasStart = 75,
        Stdout = 76,
        WARN = 77,
        WHITE = 78,
        Warning = 79,
        debug = 80,
        dev = 82,
        error = 83,
        info = 85,
        warn = 86,
        /// <summary>
        /// Members with non-ASCII names also appear verbatim in file names.
        /// </summary>
        刷脸支付 = 87,
        小票 = 88,
        异常 = 89,
        微信脸 = 90,
        智能餐盘 = 91,
        正常 = 92,
        流程 = 93,
        灯光控制 = 94,
        电子秤 = 95,
        电子秤驱动 = 96,
        网络ERR = 97,
        网络打印 = 98,
        错误 = 99,
    }

    /// <summary>
    /// 日志保存
    /// </summary>
    public class Log
    {
        #region 
        //锁
        private static object _locker = new object();
        //日志信息
        private static List<LogInfo> listLog = null;
        //线程
        private static Thread ThreadLog = null;
        //目录
        private static string dir = string.Empty;
        //是否打印
        private static bool logOpen = false;
        //展开日志  关闭后则不记录kds/出餐模块日志
        private static bool logOpenEx = false;

        /// <summary>
        /// Set through OpenIp; only Print entries use it, as a file-name suffix.
        /// </summary>
        private static string ipAddress = string.Empty;

        /// <summary>
        /// 初始化
        /// </summary>
        static Log()
        {
            // The list is created before the thread starts, so the first readLogList call finds it
            // ready.
            listLog = new List<LogInfo>();

            //创建线程
            ThreadLog = new Thread(LogHandler);
            // As a background thread it does not keep the process alive, so entries still queued
            // at exit are not written.
            ThreadLog.IsBackground = true;
            ThreadLog.Priority = ThreadPriority.Lowest;
            ThreadLog.Start();
        }

        /// <summary>
        /// 日志处理
        /// </summary>
        private static void LogHandler()
        {
            while (true)
            {
                try
                {
                    // Only one entry is taken per pass, so the write rate is bounded by the 5 ms
                    // sleep plus one file append per entry.
                    LogInfo? info = readLogList();

                    if (info != null)
                        FileWrite(info.Value);

                    // Sleeps even when the queue is empty, which keeps the loop from spinning; any
                    // exception is swallowed so the thread keeps running.
                    Thread.Sleep(5);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// 写入日志信息
        /// </summary>
        /// <param name="info">日志信息</param>
        private static void FileWrite(LogInfo info)
        {
            // Entries with null, empty or whitespace-only text are dropped here, after having been
            // queued.
            if (string.IsNullOrWhiteSpace(info.log))
            {
                return;
            }
            // Recomputed for every entry so a new month starts a new folder; GetLogFileName reads
            // the shared dir field, so this must run first.
            dir = AppDomain.CurrentDomain.BaseDirectory + "logs\\" + DateTime.Now.ToString("yyMM") + "\\";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            string FileName = GetLogFileName(info.type);

            // Each entry becomes a blank line followed by "time 【title】text", with the time in the
            // HH:mm:ss,fff form set by Write.
            string logContent = "\r\n" + info.time + " 【" + info.title + "】" + info.log + "\r\n";

            try
            {
                // Append failures, such as a file held open elsewhere, are ignored and that entry
                // is skipped.
                File.AppendAllText(FileName, logContent, Encoding.UTF8);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 获取文件名
        /// </summary>
        /// <param name="type">日志信息</param>
        /// <returns>文件名</returns>
        private static string GetLogFileName(LogType type)
        {
            string ip = "";

            // For Print entries with a printer IP set, dots become underscores, giving each
            // printer its own file.
            if (type == LogType.Print && !string.IsNullOrEmpty(ipAddress))
                ip = "_" + ipAddress.Replace(".", "_");

            // The name is Type[_ip]_yyyy-MM-dd.log; Clear relies on the date being the text after
            // the last underscore.
            return dir + type.ToString() + ip + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
        }

        /// <summary>
        /// 日志信息集合
        /// </summary>
        private static LogInfo? readLogList()
        {
            LogInfo? log = null;
            // Locks on the list itself; writeLogList uses the same object, so producers and the
            // writer thread never change the list at the same time.
            lock (listLog)
            {
                if (listLog != null && listLog.Count > 0)
                {
                    // Taking index 0 keeps entries in the order Write queued them.
                    log = listLog[0];
                    listLog.RemoveAt(0);
                    return log;
                }
            }
            return log;
        }

        /// <summary>
        /// 日志信息集合
        /// </summary>
        private static void writeLogList(LogInfo log)
        {
            lock (listLog)
            {
                listLog.Add(log);
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 日志输出
        /// </summary>
        /// <param name="logType">日志类型</param>
        /// <param name="title">标题</param>
        /// <param name="log">内容</param>
        public static void Write(LogType logType, string title, string log)
        {
            // When logOpen is false, only Exception, Print, Default, MQTT and WebSocket entries
            // are still recorded.
            if (!logOpen
                && logType != LogType.Exception
                && logType != LogType.Print
                && logType != LogType.Default
                && logType != LogType.MQTT
                && logType != LogType.WebSocket)
                return;

            // MealService and KDS entries also need logOpenEx; with logOpen true and logOpenEx
            // false, a KDS entry is dropped.
            if (!logOpenEx)
            {
                if (logType == LogType.MealService || logType == LogType.KDS) return;
            }

            // The timestamp is taken at call time, not write time, so queued entries keep the time
            // they were logged.
            writeLogList(new LogInfo()
            {
                type = logType,
                log = log,
                time = DateTime.Now.ToString("HH:mm:ss,fff"),
                title = title,
            });
        }

        /// <summary>
        /// 日志开关
        /// </summary>
        /// <param name="open">开关状态</param>
        public static void OpenStatus(bool open)
        {
            logOpen = open;
        }

        /// <summary>
        /// 展开日志开关  关闭后则不记录kds/出餐模块日志
        /// </summary>
        /// <param name="openEx">开关状态</param>
        public static void OpenStatusEx(bool openEx)
        {
            logOpenEx = openEx;
        }

        /// <summary>
        /// 日打印机IP
        /// </summary>
        /// <param name="ip">打印机IP</param>
        public static void OpenIp(string ip)
        {
            ipAddress = ip;
        }

        ///<summary>
        ///清除日志
        ///</summary>
        public static void Clear(int day)
        {
            try
            {
                // With day = 7 the cutoff is the date seven days ago, and files dated on or before
                // it are deleted.
                DateTime dt = DateTime.Now;
                dt = dt.AddDays(-day);
                string dtN = dt.ToString("yyyy-MM-dd");

                var arr = Directory.GetDirectories($"{AppDomain.CurrentDomain.BaseDirectory}logs");
                // Visits every subfolder of logs; if logs does not exist, GetDirectories throws
                // and the outer catch ends the method quietly.
                for (int i = arr.Length - 1; i > -1; i--)
                {
                    //删除日志
                    var arrfile = Directory.GetFiles(arr[i]);
                    for (int j = arrfile.Length - 1; j > -1; j--)
                    {
                        // Keeps the part after the last backslash and removes ".log", leaving a
                        // stem that ends in _yyyy-MM-dd.
                        var name = arrfile[j].Substring(arrfile[j].LastIndexOf('\\') + 1).Replace(".log", "");
                        // The yyyy-MM-dd text orders the same way as the dates it stands for, so a
                        // string comparison with the cutoff selects older files.
                        if (name.Substring(name.LastIndexOf('_') + 1).CompareTo(dtN) <= 0)
                            File.Delete(arrfile[j]);
                    }

                    //删除文件夹
                    arrfile = Directory.GetFiles(arr[i]);
                    // The folder is listed again after deletion and removed only when no files
                    // remain in it.
                    if (arrfile.Length == 0)
                        Directory.Delete(arr[i]);
                }
            }
            catch
            {

            }
        }
        #endregion
    }

    /// <summary>
    /// One queued log entry; time holds preformatted HH:mm:ss,fff text rather than a DateTime.
    /// </summary>
    internal struct LogInfo
    {
        public LogType type { get; set; }
        public string time { get; set; }
        public string title { get; set; }
        public string log { get; set; }
    }
}
