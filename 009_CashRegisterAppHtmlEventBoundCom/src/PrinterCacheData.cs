/*
 * Runs one background worker per printer IP that drains a SQLite queue of network print tasks,
 * oldest first, and records each task's outcome in the printer log. StartPrinterExec stores the IP
 * and its settings in static fields, then starts one thread running either the plain loop (Exec)
 * or the retry loop (AutoReprintExec). It also starts a watcher that reloads kitchen printer
 * settings. Tasks enter via SetItem, are read by ReadItem and deleted by RemoveItem. A row moved
 * to a backup IP leaves this queue and joins that IP's queue, served by a separately started
 * printer process.
 */
using AForge.Video.DirectShow;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Drivers.打印机;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.FileWatchEvent;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.ThirdPackage;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.PrintModelService.Components;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using IniHelper = CashRegisterApp.Common.Tools.IniHelper;

namespace CashRegisterApp.HtmlEventBound.Components
{    
    public class PrinterCacheData
    {
        /// <summary>
        /// Created on the first StartPrinterExec call with a usable IP and never replaced, so the
        /// loop kind (retry or plain) is fixed by the autoRePrint value seen at that first call.
        /// </summary>
        private static Thread ThreadExec = null;

        /// <summary>
        /// Queue key for this worker; both loops do nothing while it is empty.
        /// </summary>
        private static string netPrintIp = string.Empty;
        /// <summary>
        /// null means not yet resolved, while "" means no backup list is configured. A non-null
        /// value stops GetBakPrintIp from looking again. Exec overwrites it when printByMac reports
        /// a new address.
        /// </summary>
        private static string bakPrintIp = null;
        /// <summary>
        /// Holds the result of the last GetPrintBySerialNo call and is read right after it by
        /// CheckUsbPrinter and the driver-print branch of Exec.
        /// </summary>
        private static KitchenPrint kitchenPrint = null;

        /// <summary>
        /// Read from the custom config on every StartPrinterExec call; "1" enables the IP-change
        /// check in Exec and the NetPrintManager.Add call after a successful open.
        /// </summary>
        private static bool printByMac = false;
        /// <summary>
        /// Chooses the retry loop at thread start. It is also passed to every PrintDriverEx.Print
        /// call.
        /// </summary>
        private static bool autoRePrint = false;

        /// <summary>
        /// When set, both loops turn each job into one bitmap through ConvertJobsToImage before
        /// sending.
        /// </summary>
        private static bool imagePrint = false;

        /// <summary>
        /// Replaced only when a non-empty kitchenPrintCfg value is found, so an empty setting keeps
        /// the previous list. It is written by the watcher callback and read by the worker thread.
        /// </summary>
        private static List<KitchenPrintItem> kitchenPrintItems = new List<KitchenPrintItem>();

        public static void StartPrinterExec(string ip)
        {
            #region 实时监听打印模板变化
            // Called before the blank check, so even a blank IP reaches Log.OpenIp.
            Log.OpenIp(ip);

            if (string.IsNullOrWhiteSpace(ip))
            {
                return;
            }
            netPrintIp = ip;

            // Also reloads the kitchen printer list on every call, even when the backup IP is
            // already cached.
            GetBakPrintIp(ip);

            printByMac = RenriTecConfig.getCustomConfig("printByMac", "") == "1";

            var autoReprint = CommCacheData.getItem("AutoReprint" + ip);
            autoRePrint = autoReprint == "1";

            //图片打印
            var imagePrintConfig = CommCacheData.getItem("ImagePrint" + ip);
            imagePrint = imagePrintConfig == "1";

            // Repeated calls refresh the flags above but never start a second thread or watcher.
            if (ThreadExec == null)
            {
                if (autoRePrint)
                {
                    Log.Write(LogType.MessageLog, "自动重试打印", "自动重试打印已开启");
                    ThreadExec = new Thread(AutoReprintHandler);
                }
                else
                {
                    ThreadExec = new Thread(ThreadExecHandler);
                }

                ThreadExec.IsBackground = true;
                ThreadExec.Priority = ThreadPriority.Lowest;
                ThreadExec.Start();

                //监听打印模板变化
                var watch = new System.IO.FileSystemWatcher { Path = AppDomain.CurrentDomain.BaseDirectory, Filter = "changefile.dat", NotifyFilter = System.IO.NotifyFilters.LastWrite };
                // The watcher is a new instance here, so removing the handler first only keeps the
                // subscription single.
                watch.Changed -= Watch_Changed;
                watch.Changed += new System.IO.FileSystemEventHandler(Watch_Changed);
                watch.EnableRaisingEvents = true;
            }
            #endregion
        }

        /// <summary>
        /// Polls once a second; AutoReprintExec returns only when the queue for netPrintIp is
        /// empty.
        /// </summary>
        private static void AutoReprintHandler()
        {
            while (true)
            {
                AutoReprintExec();
                Thread.Sleep(1000);
            }
        }

        private static void AutoReprintExec()
        {
            // Counter passed to PrintDriverEx.Print as its third argument. It starts at 100 and
            // grows by one per attempted job, whether it succeeds or fails. After 999 it wraps
            // back to 100, e.g. 999 -> 1000 -> 100.
            int printerSize = 100;
            if (!string.IsNullOrEmpty(netPrintIp))
            {
                var dataSet = ReadItem(netPrintIp);
                // The loop re-reads the oldest row after each pass. A failed task that is not
                // removed therefore comes back as the next row and is retried before any newer
                // task.
                while (dataSet != null)
                {
                    string errorMsg = "";
                    string id = dataSet.Rows[0]["id"].ToString();
                    string cxt = dataSet.Rows[0]["cxt"].ToString();
                    string ip = dataSet.Rows[0]["ip"].ToString();
                    try
                    {
                        var postModel = JsonConvert.DeserializeObject<NetPrintDataReqData>(cxt);
                        var postModel1 = JsonConvert.DeserializeObject<PrintDataStr>(postModel.dataStr);
                        var pmtNameCn = postModel1.tmNameCn;
                        var tmSerialNo = postModel1.tmSerialNo;
                        // Tasks whose timestamp id is more than 30 minutes old are dropped with
                        // state "4" instead of being printed.
                        if(!CheckPrinterTiming(id))
                        {
                            RemoveItem(id);
                            errorMsg = RenriTecConfig.zh("打印任务超时，停止打印");
                            UpdatePrinterLogState(id, cxt, "4", errorMsg);

                            Log.Write(LogType.MessageLog, errorMsg, dataSet.Rows[0]["cxt"].ToString());
                            dataSet = ReadItem(netPrintIp); continue;
                        }
                        // Jobs are rebuilt from the stored JSON on every retry. Job i is tied to
                        // log key id + "_" + i, so the same index maps to the same log entry on
                        // each pass.
                        var jobs = PrintJobExec(cxt);
                        if (imagePrint)
                        {
                            ConvertJobsToImage(jobs);
                        }

                        bool jobSuccess = true;
                        for (int i = 0; i < jobs.Count; i++)
                        {
                            //检查任务是否已经成功
                            var log = PrintLogsManager.CheckNetPrintLog(id + "_" + i, cxt);
                            jobs[i].JobId = log.jobId;
                            // A job already logged with state "1" on an earlier pass is skipped so
                            // it is not printed twice. Its image bitmaps are released because this
                            // job object will not be sent.
                            if (log.state == "1")
                            {
                                Log.Write(LogType.MessageLog, "自动重试打印", $"任务【{id}】的第{i + 1}个打印项已成功，跳过重试");
                                try
                                {
                                    jobs[i].DisposeImagePrintBitmaps();
                                }
                                catch { }
                                continue;

                            }
                            string res = "";
                            res = PrintDriverEx.Print(jobs[i], autoRePrint, printerSize);
                            // Success is detected only by an exact match with the localized
                            // success text; any other returned text counts as a failure and is
                            // stored as the log message.
                            var isSuccess = res == RenriTecConfig.zh("打印成功");
                            if (isSuccess)
                            {
                                printerSize++;
                                if (printerSize > 999)
                                {
                                    printerSize = 100;
                                }
                            }
                            else
                            {
                                printerSize++;
                                if (printerSize > 999)
                                {
                                    printerSize = 100;
                                }

                                jobSuccess = false;
                            }
                            // Log state "1" marks a printed job and "3" a failed one.
                            string s = isSuccess ? "1" : "3";

                            SqliteAccessPrinterLog.UpdateLog(new PrinterLog { jobId = jobs[i].JobId, errorMsg = res, crtTm = id, state = s });
                        }
                        // The task is deleted only when every job in it printed or had printed
                        // before.
                        if (jobSuccess)
                        {
                            RemoveItem(id);
                            errorCount = 0;
                        }
                        else
                        {
                            // On failure the worker waits 10 seconds before re-reading. errorCount
                            // is a static shared with Exec and reset only on success or removal.
                            // After the 7th consecutive failed pass (errorCount 7 > 6) the task is
                            // deleted, about 70 seconds of waiting in all.
                            Thread.Sleep(10000);
                            errorCount++;
                            if (errorCount > 6)
                            {
                                RemoveItem(id);
                                errorCount = 0;
                            }
                        }
                        dataSet = ReadItem(netPrintIp);
                    }
                    catch (Exception ex)
                    {
                        // Any parse or print exception discards the task at once and records state
                        // "5". A failure while writing that log entry is only logged, so the loop
                        // keeps running.
                        Log.Write(LogType.ErrorLog, "网络打印机", "【" + ex.Message + "】" + cxt);
                        RemoveItem(id);
                        dataSet = ReadItem(netPrintIp);
                        try
                        {
                            UpdatePrinterLogState(id, cxt, "5", ex.Message);
                        }
                        catch (Exception logEx)
                        {
                            Log.Write(LogType.ErrorLog, "网络打印机", logEx.Message);
                        }
                    }
                    // Short pause between tasks so the loop does not run back to back.
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// 获取备用打印机
        /// </summary>
        private static void GetBakPrintIp(string ip)
        {
            // The kitchen list is refreshed here because GetBakPrintIp runs on every
            // StartPrinterExec call.
            InitKitchenPrintConfig();

            if (bakPrintIp != null)
            {
                return;
            }
            // Expects a JSON array of objects with curIp and bakIp. When no entry matches this IP,
            // bakPrintIp stays null and the lookup runs again on the next call.
            var netIpBaksConfig = CommCacheData.getItem("netIpBaks");
            if (string.IsNullOrEmpty(netIpBaksConfig))
            {
                bakPrintIp = "";
                return;
            }
            var bakPrinters = JsonConvert.DeserializeObject<BakPrinter[]>(netIpBaksConfig);
            foreach (var item in bakPrinters)
            {
                if (ip.Equals(item.curIp))
                {
                    bakPrintIp = item.bakIp;
                    return;
                }
            }
        }

        public static void InitKitchenPrintConfig()
        {
            // Reloaded both at start-up and from the file watcher when a model-version notice
            // arrives.
            var printConfig = CommCacheData.getItem("kitchenPrintCfg");

            if (!string.IsNullOrEmpty(printConfig))
            {
                kitchenPrintItems = JsonConvert.DeserializeObject<List<KitchenPrintItem>>(printConfig);
            }
        }

        #region 文件变化监听、加载打印模板
        /// <summary>
        /// Fires on writes to changefile.dat. The file is read as INI, and the JSON in section
        /// "info", key "data", says what changed. Only a ModelVersion notice reloads the kitchen
        /// printer list; read or parse errors are logged and ignored.
        /// </summary>
        private static void Watch_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            try
            {
                //获取打印模板
                var fileData = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\changefile.dat").ReadIniFile("info", "data");
                var fileWatchInfo = JsonConvert.DeserializeObject<FileWatchInfo>(fileData);
                if (fileWatchInfo.Type == FileWatchNoticeType.ModelVersion)
                {
                    InitKitchenPrintConfig();
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ErrorLog, "网络打印机", "监听打印模板变更异常：" + ex.Message);
            }

        }

        /// <summary>
        /// 根据打印任务的设备唯一编码，获取设备类型、IP
        /// </summary>
        private static void GetPrintBySerialNo(string tmSerialNo)
        {
            // Each device's settings are stored as JSON under "kitchenPrint_" plus its serial
            // number; a missing entry clears kitchenPrint.
            var printConfig = CommCacheData.getItem("kitchenPrint_" + tmSerialNo);
            if(string.IsNullOrEmpty(printConfig))
            {
                kitchenPrint = null; return;
            }
            kitchenPrint = JsonConvert.DeserializeObject<KitchenPrint>(printConfig);
        }
        #endregion

        /// <summary>
        /// Polls once a second; Exec returns when the queue is empty.
        /// </summary>
        private static void ThreadExecHandler()
        {
            while (true)
            {
                Exec();
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Consecutive-failure counter used only by AutoReprintExec, which resets it when a task
        /// succeeds or is dropped.
        /// </summary>
        private static int errorCount = 0;
        private static void Exec()
        {
            // Counts successful sends in this drain; after the 11th (printerSize > 10) the loop
            // pauses 100 ms and restarts the count. Timeouts, dropped tasks and exceptions also
            // reset it.
            int printerSize = 0;
            // One connection is opened for the first printable task and reused until the queue is
            // empty. It is then closed after a one-second delay.
            bool comOpen = false;
            if (!string.IsNullOrEmpty(netPrintIp))
            {
                // Defaults to true when the per-IP CheckNetState setting is absent. When the
                // setting is present, only "1" keeps it true. The value is passed to
                // PrintDriverEx.Open.
                var noCheckNetStateConfig = true;
                var checkNetState = CommCacheData.getItem("CheckNetState" + netPrintIp);
                if (!string.IsNullOrEmpty(checkNetState))
                {
                    noCheckNetStateConfig = checkNetState == "1";
                }

                var dataSet = ReadItem(netPrintIp);
                // Looked up once per drain, so an address change is noticed only when Exec is
                // entered again.
                string newPrintIp = NetPrintManager.GetPrintNewIp(netPrintIp);

                while (dataSet != null)
                {
                    string errorMsg = "";
                    string id = dataSet.Rows[0]["id"].ToString();
                    string cxt = dataSet.Rows[0]["cxt"].ToString();
                    var ip = dataSet.Rows[0]["ip"].ToString();                    
                    try
                    {
                        // With printByMac on and a different, non-empty address reported, each
                        // queued row is moved to that address and a printer process is started for
                        // it. UpdateItemToBak sets bak to '1', so the next ReadItem for netPrintIp
                        // no longer returns the moved row.
                        if (printByMac && newPrintIp != netPrintIp && !string.IsNullOrEmpty(newPrintIp))
                        {
                            Log.Write(LogType.MessageLog, "切换打印机IP", $"从【{netPrintIp}】切换到【{newPrintIp}】");
                            bakPrintIp = newPrintIp;

                            var isBak = "3";
                            UpdateItemToBak(id);
                            StartPrinter(bakPrintIp);
                            errorMsg = $"{RenriTecConfig.zh("【")}{netPrintIp}{RenriTecConfig.zh("】已转移打印任务至【")}{bakPrintIp}{RenriTecConfig.zh("】!")}";
                            Log.Write(LogType.MessageLog, "SUCCESS", errorMsg);
                            isBak = "0";

                            // State "0" is written for this task. CheckOtherPrinterJob then writes
                            // the same state to the other tasks still waiting for this IP that
                            // have no net log yet.
                            UpdatePrinterLogState(id, cxt, isBak, errorMsg, true);
                            CheckOtherPrinterJob(netPrintIp, isBak, errorMsg);
                            dataSet = ReadItem(netPrintIp); continue;
                        }

                        string printerName = "";

                        #region 启用了前置打印
                        try
                        {
                            var postModel = JsonConvert.DeserializeObject<NetPrintDataReqData>(cxt);
                            var postModel1 = JsonConvert.DeserializeObject<PrintDataStr>(postModel.dataStr);
                            printerName = postModel1.tmNameCn;
                            if (CheckUsbPrinter(postModel1.tmSerialNo) && ip == "0.0.0.0")
                            {
                                var printObject = PrintModelService.Components.CacheData.PrintModelJSON_MealKitchen05;

                                var jobs = PrintJobExec(cxt, false, "0");

                                foreach (var job in jobs)
                                {
                                    // A new log is created per job with the device name and parsed
                                    // paper width. It is then updated to success with a name
                                    // showing the network IP was redirected to the driver printer.
                                    var log = PrintLogsManager.Create(postModel.printFn, kitchenPrint._deviceName, "0", int.Parse(kitchenPrint._paperWidth), postModel.dataStr, printObject);
                                    job.JobId = log.jobId;
                                    job.PrinterName = kitchenPrint._deviceName;
                                    job.netPrint = false;
                                    PrintDriver.Print(job);
                                    var log1 = new PrinterLog();
                                    log1.jobId = log.jobId;
                                    log1.errorMsg = RenriTecConfig.zh("打印成功");
                                    log1.state = "1";
                                    log1.tmNameCn = $"{log.tmNameCn}（{netPrintIp}）转{kitchenPrint._deviceName}";
                                    log1.ptsFnP1 = postModel.printType;
                                    SqliteAccessPrinterLog.UpdateLog(log1);
                                    RemoveItem(id);
                                }
                                // RemoveItem already ran inside the loop when there were jobs;
                                // this covers a task that produced no jobs.
                                if (jobs.Count == 0) RemoveItem(id);
                                dataSet = ReadItem(netPrintIp);
                                continue;
                            }
                            else if (ip == "0.0.0.0")
                            {
                                RemoveItem(id);
                                errorMsg =RenriTecConfig.zh( "主机打印机未设置为驱动打印机，停止打印");
                                UpdatePrinterLogState(id, cxt, "4", errorMsg);

                                Log.Write(LogType.MessageLog, errorMsg, dataSet.Rows[0]["cxt"].ToString());
                                dataSet = ReadItem(netPrintIp);
                                printerSize = 0;
                                continue;
                            }
                        }
                        catch(Exception ex)
                        {
                            Log.Write(LogType.ErrorLog, "获取打印任务的打印机别名(tmNameCn)", ex.Message);
                        }
                        #endregion
                        
                        if (!CheckPrinterTiming(id))
                        {
                            RemoveItem(id);
                            errorMsg = RenriTecConfig.zh("打印任务超时，停止打印");
                            UpdatePrinterLogState(id, cxt, "4", errorMsg);

                            Log.Write(LogType.MessageLog, errorMsg, dataSet.Rows[0]["cxt"].ToString());
                            dataSet = ReadItem(netPrintIp);
                            printerSize = 0;
                            continue;
                        }

                        // Open is tried again on each pass while it keeps failing; errorMsg
                        // receives its failure text for the log.
                        if (!comOpen) comOpen = PrintDriverEx.Open(netPrintIp, printerName, noCheckNetStateConfig, ref errorMsg);

                        if (comOpen)
                        {
                            Log.Write(LogType.MessageLog, "网络打印机连接成功", $"IP=[{netPrintIp}] 打印机别名=[{printerName}] 任务ID=[{id}]");
                            // UpdatePrinterLogState builds the jobs and writes state "1" with the
                            // success text for each one before they are sent. The return values of
                            // the Print calls below are not checked.
                            var jobs = UpdatePrinterLogState(id, cxt, "1", RenriTecConfig.zh("打印成功"), false);
                            if (imagePrint)
                            {
                                ConvertJobsToImage(jobs);
                            }

                            for (int i = 0; i < jobs.Count; i++)
                            {
                                PrintDriverEx.Print(jobs[i], autoRePrint, 0);
                            }
                            RemoveItem(id);

                            if (printByMac)
                            {
                                NetPrintManager.Add(netPrintIp);
                            }

                            printerSize++;
                            if (printerSize > 10)
                            {
                                Log.Write(LogType.MessageLog, "打印休眠", "打印休眠");
                                Thread.Sleep(100);
                                printerSize = 0;
                            }
                        }
                        else
                        {
                            // "1" in bak means the row was already moved once, so a failed open on
                            // the backup does not move it again.
                            var type = dataSet.Rows[0]["bak"].ToString();
                            var isBak = "3";
                            if (!string.IsNullOrEmpty(bakPrintIp) && type != "1")
                            {
                                UpdateItemToBak(id);
                                StartPrinter(bakPrintIp);
                                errorMsg = $"{RenriTecConfig.zh("【")}{netPrintIp}{RenriTecConfig.zh("】已转移打印任务至【")}{bakPrintIp}{RenriTecConfig.zh("】!")}";
                                Log.Write(LogType.MessageLog, "SUCCESS", errorMsg);
                                isBak = "0";
                            }
                            // Without a usable backup the task keeps state "3" and the open error.
                            // It stays in the queue and is retried after the 5-second wait.
                            UpdatePrinterLogState(id, cxt, isBak, errorMsg, false);
                            CheckOtherPrinterJob(netPrintIp, isBak, errorMsg);
                            Thread.Sleep(5000);
                        }
                        dataSet = ReadItem(netPrintIp);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions drop the task and record state "5", as in the retry loop.
                        Log.Write(LogType.ErrorLog, "网络打印机", "【" + ex.Message + "】" + cxt);
                        RemoveItem(id);
                        dataSet = ReadItem(netPrintIp);
                        try
                        {
                            UpdatePrinterLogState(id, cxt, "5", ex.Message);
                        }
                        catch (Exception logEx)
                        {
                            Log.Write(LogType.ErrorLog, "网络打印机", logEx.Message);
                        }
                        printerSize = 0;
                    }
                    Thread.Sleep(100);
                }
                if (comOpen)
                {
                    Thread.Sleep(1000);
                    PrintDriverEx.Close();
                    comOpen = false;
                }
            }
        }

        /// <summary>
        /// True only when the serial number is in the kitchen printer list and its stored settings
        /// have device type "0" and a non-empty device name. As a side effect it refreshes
        /// kitchenPrint.
        /// </summary>
        private static bool CheckUsbPrinter(string tmSerialNo)
        {
            var item = kitchenPrintItems.FirstOrDefault(x => x.tmSerialNo == tmSerialNo);
            if (item == null) return false;
            GetPrintBySerialNo(tmSerialNo);
            if (kitchenPrint == null) return false;
            if (kitchenPrint._deviceType == "0" && !string.IsNullOrEmpty(kitchenPrint._deviceName))
            {
                return true;
            }
            return false;
        }

        private static void CheckOtherPrinterJob(string ip, string state, string errorMsg)
        {
            try
            {
                // Selects every task routed to this IP, either originally or after being moved to
                // it, and skips rows whose id already begins a net-print log jobid. Each remaining
                // task gets the given state and message, without writing the "执行网络打印" message log.
                var dataSet = SqliteAccessPrinter.ExecuteDataSet($"select * from t_saas_printer where ((ip = '{EscapeSql(ip)}' and bak is not '1') or(ip2 = '{EscapeSql(ip)}' and bak is '1')) and id not in (select substr(jobid,0,24) from t_saas_printer_log where net = '1')");//查询该ip跟转移打印的ip的id是否存在与t_saas_printer_log表的jobid（过滤掉id已存在t_saas_printer_log表中的打印机任务数据）
                var table = dataSet.Tables[0];

                if (table == null || table.Rows.Count == 0) return;

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    UpdatePrinterLogState(table.Rows[i]["id"].ToString(), table.Rows[i]["cxt"].ToString(), state, errorMsg, true);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ErrorLog, "网络打印机", ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the jobs from the task JSON and writes one log row per job under key id + "_" +
        /// index, with crtTm set to the task id. It returns the jobs so a caller can send the same
        /// objects it has just logged.
        /// </summary>
        private static List<PrintJob> UpdatePrinterLogState(string id, string cxt, string state, string errorMsg,bool disPrintLog = false)
        {
            var jobs = PrintJobExec(cxt,disPrintLog);
            for (int i = 0; i < jobs.Count; i++)
            {
                var log = PrintLogsManager.CheckNetPrintLog(id + "_" + i, cxt);
                jobs[i].JobId = log.jobId;

                SqliteAccessPrinterLog.UpdateLog(new PrinterLog { jobId = jobs[i].JobId, errorMsg = errorMsg, crtTm = id, state = state });
            }
            return jobs;
        }

        /// <summary>
        /// The id is the "yyyy-MM-dd HH:mm:ss,fff" timestamp written by SetItem, so comparing
        /// strings in that fixed format follows time order. Example: at 12:40:00,000 the cutoff is
        /// 12:10:00,000. An id of 12:15:00,000 sorts after it (true, keep), while 12:05:00,000
        /// sorts before it (false, expired). An empty id counts as expired.
        /// </summary>
        private static bool CheckPrinterTiming(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            DateTime now = DateTime.Now;
            now = now.AddMinutes(-30);
            var temp = now.ToString("yyyy-MM-dd HH:mm:ss,fff").CompareTo(id);
            return temp < 0;
        }

        /// <summary>
        /// netPrint is passed through to PrintJobsCreate, "1" for network jobs and "0" for the
        /// driver-print path. disPrintLog suppresses the message log of the task content.
        /// </summary>
        private static List<PrintJob> PrintJobExec(string cxt, bool disPrintLog = false,string netPrint = "1")
        {

            var postModel = JsonConvert.DeserializeObject<NetPrintDataReqData>(cxt);

            
            var printJobsCreate = new PrintJobsCreate();

            var printJobList=new List<PrintJob>();
            if (!disPrintLog)
            {
                Log.Write(LogType.MessageLog, "执行网络打印", "【" + postModel.pName + "】" + postModel.dataStr);
            }

            // An unrecognised printFn matches no case and yields an empty list, so the callers log
            // nothing and print nothing for it.
            switch (postModel.printFn)
            {
                case "kitchenPrint":
                    printJobList = printJobsCreate.kitchenPrint(postModel.pName, netPrint, postModel.beepTimes, postModel.printType, postModel.width_p, postModel.dataStr);
                    break;

                case "receiptPrint":
                    printJobList = printJobsCreate.receiptPrint(postModel.pName, netPrint, postModel.width_p, postModel.dataStr, postModel.printCounts);
                    break;

                case "mealKitchenPrint":
                    printJobList = printJobsCreate.mealKitchenPrint(postModel.pName, netPrint, postModel.beepTimes, postModel.printType, postModel.width_p, postModel.dataStr, "");
                    break;

                case "mealOpenTablePrint":
                    printJobList = printJobsCreate.mealOpenTablePrint(postModel.pName, netPrint, postModel.width_p, postModel.dataStr);
                    break;
                case "mealUnionTablePrint":
                    printJobList = printJobsCreate.mealUnionTablePrint(postModel.pName, netPrint, postModel.width_p, postModel.dataStr);
                    break;

                case "scheduledOrderPrint":
                    printJobList = printJobsCreate.scheduledOrderPrint(postModel.pName, netPrint, postModel.width_p, postModel.dataStr);
                    break;

                case "openTablePrint":
                    printJobList = printJobsCreate.openTablePrint(postModel.pName, netPrint, postModel.width_p, postModel.dataStr);
                    break;

                case "preOrderListPrint":
                    printJobList = printJobsCreate.preOrderListPrint(postModel.pName, netPrint, postModel.width_p, postModel.dataStr);
                    break;

                case "mealGoodsDetailPrint":
                    printJobList = printJobsCreate.mealGoodsDetailPrint(postModel.pName, netPrint, postModel.width_p, postModel.dataStr);
                    break;

                case "mealCustomerLookPrint":
                    printJobList = printJobsCreate.mealCustomerLookPrint(postModel.pName, netPrint, postModel.width_p, postModel.dataStr);
                    break;

                case "mealGoodsTransPrint":
                    printJobList = printJobsCreate.mealGoodsTransPrint(postModel.pName, netPrint, postModel.width_p, postModel.dataStr);
                    break;

                case "mealReceiptPrint":
                    printJobList = printJobsCreate.mealReceiptPrint(postModel.pName, netPrint, postModel.width_p, postModel.dataStr, postModel.printCounts);
                    break;
                case "cashierLogoutPrint":
                    printJobList = printJobsCreate.cashierLogoutPrint(postModel.pName, netPrint, postModel.width_p, postModel.dataStr, "");
                    break;
                case "dishComplatePrint":
                    printJobList = printJobsCreate.dishComplatePrint(postModel.pName, netPrint, postModel.beepTimes, postModel.width_p, postModel.dataStr, 1);
                    break;
            }

            // Jobs whose template left ModelWidth at zero or below take the paper width from the
            // request, which ConvertJobsToImage later relies on.
            foreach (var printJob in printJobList)
            {
                if (printJob != null && printJob.ModelWidth <= 0)
                {
                    printJob.ModelWidth = postModel.width_p;
                }
            }

            return printJobList;
        }


        /// <summary>
        /// 将小票、开台、跑菜等打印任务转为图片打印（autoReprint / imagePrint）
        /// </summary>
        public static void ConvertJobsToImage(List<PrintJob> jobs)
        {
            // Each job is converted on its own. A job that fails to render keeps its original
            // print items, and the error is only logged.
            if (jobs == null || jobs.Count == 0) return;
            foreach (var job in jobs)
            {
                try
                {
                    if (job == null || job.printInfos == null || job.printInfos.Count == 0) continue;
                    // Paper width in millimetres, defaulting to 80. Up to 58 maps to 384 pixels;
                    // anything wider maps to 576, e.g. 80 -> 576.
                    int modelWidth = job.ModelWidth > 0 ? job.ModelWidth : 80;
                    int printWidthPx = modelWidth <= 58 ? 384 : 576;

                    var bitmap = PrintLogsManager.GetBitmapFromPrintJobs(modelWidth.ToString(), new List<PrintJob> { job });
                    if (bitmap == null) continue;

                    var imgBitmap = CropToWidth(bitmap, printWidthPx);
                    // CropToWidth may return the same bitmap; the source is disposed only when a
                    // new one was made.
                    if (imgBitmap != bitmap) bitmap.Dispose();
                    imgBitmap.Tag = "ImagePrint";

                    // All text items are replaced by the single image drawn at the origin without
                    // scaling, and paper cutting is switched on.
                    job.printInfos = new List<PrintInfo> { new PrintInfo { printType = PrintType.Image, image = imgBitmap, Start = new Point(0, 0), ScalingImage = false } };
                    job.cutPape = true;

                    Log.Write(LogType.MessageLog, "图片打印", $"已转图 autoRePrint={autoRePrint}, 尺寸={imgBitmap.Width}x{imgBitmap.Height}, cutPape={job.cutPape}");
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.ErrorLog, "图片打印", ex.Message);
                }
            }
        }

        private static Bitmap CropToWidth(Bitmap src, int targetW)
        {
            // Returns the input unchanged when it is null, has no width or already fits. Otherwise
            // it keeps only the left targetW columns, e.g. a 640-pixel-wide render cropped to 576
            // keeps columns 0-575 at full height on a white background.
            if (src == null || src.Width <= 0 || src.Width <= targetW) return src;
            var dst = new Bitmap(targetW, src.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(dst))
            {
                g.Clear(Color.White);
                g.DrawImage(src, new Rectangle(0, 0, targetW, src.Height), new Rectangle(0, 0, targetW, src.Height), GraphicsUnit.Pixel);
            }
            return dst;
        }

        /// <summary>
        /// Each backup IP gets its own copy of CashRegisterAppNetPrinter.exe named
        /// CashRegisterAppNP_&lt;ip&gt;.exe. The running process can then be found by that name and
        /// is not started twice.
        /// </summary>
        public static void StartPrinter(string ip)
        {
            //检查进程是否存在

            if(System.Diagnostics.Process.GetProcessesByName("CashRegisterAppNP_" + ip).Length > 0)
            {
                return;
            }
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\CashRegisterAppNP_" + ip + ".exe";
            //检查程序文件是否存在，不存在则创建
            if(!System.IO.File.Exists(path))
            {
                System.IO.File.Copy(AppDomain.CurrentDomain.BaseDirectory + "\\CashRegisterAppNetPrinter.exe", path);
            }
            
            System.Diagnostics.Process.Start(path);
            Log.Write(LogType.MessageLog, "启动打印机进程", $"IP=[{ip}]");
        }

        /// <summary>
        /// 在数据库根据ip创建一个id，并保存
        /// </summary>
        public static int SetItem(string ip, string value)
        {
            // Ids come from the millisecond clock. The short sleep spaces successive calls so
            // their ids differ and keep arrival order, which ReadItem and CheckPrinterTiming rely
            // on.
            Thread.Sleep(5);
            try
            {
                if (string.IsNullOrWhiteSpace(ip))
                {
                    return 0;
                }
                if(!string.IsNullOrWhiteSpace(value))
                {
                    value = value.Replace("'", "''");
                }
                string id = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff");
                // Returns the affected row count, or 0 for a blank IP or a failed insert. New rows
                // have no bak or ip2 value and so belong to the original IP.
                return SqliteAccessPrinter.ExecuteNonQuery("insert into t_saas_printer(id,ip,cxt) values('" + id + "','" + EscapeSql(ip) + "','" + value + "')");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ErrorLog, "网络打印机", ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// 根据ip，读取最小id的信息，并返回
        /// </summary>
        public static System.Data.DataTable ReadItem(string ip)
        {
            try
            {
                // A row belongs to an IP's queue if ip matches and it was never moved, or if ip2
                // matches and bak is '1'. Only the oldest such row is returned; null means empty
                // or failed, which ends both worker loops.
                var dataSet = SqliteAccessPrinter.ExecuteDataSet("select * from t_saas_printer where (ip = '" + EscapeSql(ip) + "' and bak is not '1') or (ip2 = '" + EscapeSql(ip) + "' and bak is '1') order by id asc limit 1");
                var table = dataSet.Tables[0];

                if (table == null || table.Rows.Count == 0) return null;

                return table;
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ErrorLog, "网络打印机", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 移除当前已处理的打印数据
        /// </summary>
        public static int RemoveItem(string id)
        {
            try
            {
                // Deletes by the timestamp id; a missing id simply affects zero rows.
                return SqliteAccessPrinter.ExecuteNonQuery("delete from t_saas_printer where id='" + EscapeSql(id) + "'");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ErrorLog, "网络打印机", ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// 读取该打印机待打印的任务数据
        /// </summary>
        public static string[] ReadPrinterJobByIp(string ip)
        {
            try
            {
                // Uses the same queue filter as ReadItem and returns every waiting task's JSON
                // oldest first, or an empty array on no rows or error.
                var dataSet = SqliteAccessPrinter.ExecuteDataSet("select cxt from t_saas_printer where (ip = '" + EscapeSql(ip) + "' and bak is not '1') or (ip2 = '" + EscapeSql(ip) + "' and bak is '1') order by id asc");
                var table = dataSet.Tables[0];

                if (table == null || table.Rows.Count == 0) return new string[0];

                var list = new string[table.Rows.Count];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    list[i] = table.Rows[i]["cxt"].ToString();
                }
                return list;
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ErrorLog, "网络打印机", ex.Message);
                return new string[0];
            }
        }

        /// <summary>
        /// 清除该打印机待打印的任务数据
        /// </summary>
        public static int ClearPrinterJobByIp(string ip)
        {
            try
            {
                // Deletes exactly the rows ReadItem would return for this IP, including tasks
                // moved here from another printer.
                return SqliteAccessPrinter.ExecuteNonQuery("delete from t_saas_printer where (ip = '" + EscapeSql(ip) + "' and bak is not '1') or (ip2 = '" + EscapeSql(ip) + "' and bak is '1')");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ErrorLog, "网络打印机", ex.Message);
                return 0;
            }
        }

        private static void UpdateItemToBak(string id)
        {
            try
            {
                // Uses the current bakPrintIp, so it must be set before the call. Setting bak to
                // '1' moves the row out of this IP's queue into the backup's.
                SqliteAccessPrinter.ExecuteNonQuery("update t_saas_printer set ip2 = '" + EscapeSql(bakPrintIp) + "', bak = '1' where id = '" + EscapeSql(id) + "'");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ErrorLog, "网络打印机", ex.Message);
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes for SQL string literals; null and empty values come back as
            // they are.
            return string.IsNullOrEmpty(value) ? value : value.Replace("'", "''");
        }
    }



    #region 切换备打印
    /// <summary>
    /// Entry of the "netIpBaks" JSON list; curIp is compared with the worker's IP to pick the
    /// backup.
    /// </summary>
    public class BakPrinter
    {
        public string curIp { get; set; }
        public string bakIp { get; set; }
    }
    #endregion

    #region 网络打印机任务解析
    /// <summary>
    /// Read from the dataStr JSON inside a queued task to get the printer name and the serial used
    /// for device lookup.
    /// </summary>
    public class PrintDataStr
    {
        /// <summary>
        /// 打印机别名
        /// </summary>
        public string tmNameCn { get; set; }

        /// <summary>
        /// 设备唯一编码
        /// </summary>
        public string tmSerialNo { get; set; }
    }
    #endregion

    #region 厨房打印配置管理
    /// <summary>
    /// Loaded from "kitchenPrint_" plus a serial number. The driver path needs _deviceType "0" and
    /// a _deviceName, and parses _paperWidth as an integer.
    /// </summary>
    public class KitchenPrint
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string _deviceType { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string _deviceName { get; set; }

        /// <summary>
        /// 设备IP
        /// </summary>
        public string _deviceIp { get; set; }

        /// <summary>
        /// 打印机纸宽
        /// </summary>
        public string _paperWidth { get; set; }

        /// <summary>
        /// 状态是否启用
        /// </summary>
        public long _enable { get; set; }
    }

    /// <summary>
    /// 厨房打印机设置项
    /// </summary>
    public class KitchenPrintItem
    {
        /// <summary>
        /// 打印机IP
        /// </summary>
        public string printIp { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string deviceType { get; set; }

        /// <summary>
        /// 打印机别名
        /// </summary>
        public string tmNameCn { get; set; }

        /// <summary>
        /// 打印机描述
        /// </summary>
        public string desc { get; set; }

        /// <summary>
        /// 设备状态
        /// </summary>
        public long ping { get; set; }

        /// <summary>
        /// 打印机设备唯一标识
        /// </summary>
        public string tmSerialNo { get; set; }

        /// <summary>
        /// 设备新类型
        /// </summary>
        public string newType { get; set; }
    }
    #endregion

    #region 升级数据
    /// <summary>
    /// Flat string fields only; nothing in this class parses or checks them.
    /// </summary>
    public class UserLevelUpData
    {
        public string shopName { get; set; }
        public string title { get; set; }
        public string cashierId { get; set; }
        public string preCardNo { get; set; }
        public string phone { get; set; }
        public string userName { get; set; }
        public string payTime { get; set; }
        public string afterLevelName { get; set; }
        public string payChannel { get; set; }
        public string payAmt { get; set; }
        public string payStatus { get; set; }
    }
    #endregion
}
