/*
 * Reads Windows print queues and printer states through WMI and System.Printing, and restarts
 * receipt jobs that appear stuck. GetPrintJobs lists queued jobs whose status is not OK, and
 * PrintDeviceState reports error details for named printers. RestartPrintTask walks every
 * installed printer, skips those disabled in the SQLite cache or with Epson or XP-76 drivers, and
 * restarts at most one old job per printer per call. Static state persists between calls:
 * printNames marks printers with a restarted job, and listCount and listLastJobId keep each
 * queue's last snapshot, so that a queue that is still changing is left alone.
 */
namespace CashRegisterApp.Common.Drivers
{
    using CashRegisterApp.Common.DataAccess;
    using CashRegisterApp.Common.LogManager;
    using System;
    using System.Collections.Generic;
    using System.Drawing.Printing;
    using System.Linq;
    using System.Management;
    using System.Printing;


    /// <summary>
    /// 打印队列
    /// </summary>
    public class PrintQueue
    {
        /// <summary>
        /// Returns stuck jobs across all printers, but returns an empty list rather than a partial
        /// one when more than 100 jobs are queued or WMI fails.
        /// </summary>
        public static List<PrintJobItem> GetPrintJobs()
        {
            List<PrintJobItem> printJobItems = new List<PrintJobItem>();
            try
            {
                ManagementObjectSearcher jobQuery = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob");
                IEnumerable<ManagementObject> jobs = jobQuery.Get().Cast<ManagementObject>();
                if (jobs.Count() > 100)
                {
                    return printJobItems;
                }
                foreach (ManagementObject job in jobs)
                {
                    DateTime timeSubmitted = ManagementDateTimeConverter.ToDateTime(job["TimeSubmitted"].ToString());
                    // JobId is filled from the job's Document name, not from a numeric job id.
                    string jobId = job["Document"].ToString();
                    string status = job["Status"].ToString();
                    // Only jobs whose Status text is anything other than exactly "OK" are
                    // returned.
                    if (status != "OK")
                    {
                        printJobItems.Add(new PrintJobItem
                        {
                            CreateTime = timeSubmitted,
                            JobId = jobId
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(LogType.Error, "获取当前打印队列", e.Message);
            }
            return printJobItems;
        }

        /// <summary>
        /// Scans every printer through WMI and keeps those whose Name appears exactly in
        /// printerNames; a name with no installed printer gets no entry. An exception stops the
        /// scan and returns whatever was gathered up to that point.
        /// </summary>
        public static List<PrintDeviceInfo> PrintDeviceState(List<string> printerNames)
        {
            List<PrintDeviceInfo> printDeviceInfos = new List<PrintDeviceInfo>();
            try
            {
                var printDeviceInfo = new PrintDeviceInfo();
                string queryString = string.Format("SELECT * from Win32_Printer ");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(queryString);
                foreach (var viewColum in searcher.Get())
                {
                    var driverName = viewColum.Properties["DriverName"].Value.ToString();
                    var deviceName = viewColum.Properties["Name"].Value.ToString();
                    var deviceId = viewColum["DeviceID"].ToString();
                    if (printerNames.Contains(deviceName))
                    {
                        // The WMI numbers are cast straight onto the enums, so a value with no
                        // named member is kept as a plain number.
                        int detectedErrorState = Convert.ToInt32(viewColum.Properties["DetectedErrorState"].Value);
                        printDeviceInfo = new PrintDeviceInfo()
                        {
                            DetectedErrorState = (DetectedErrorState)detectedErrorState,
                            ExtendedDetectedErrorState = (ExtendedDetectedErrorState)Convert.ToInt32(viewColum.Properties["ExtendedDetectedErrorState"].Value),
                            ExtendedPrinterStatus = (ExtendedPrinterStatus)Convert.ToInt32(viewColum.Properties["ExtendedPrinterStatus"].Value),
                            PrinterStatus = (PrinterStatus)Convert.ToInt32(viewColum.Properties["PrinterStatus"].Value),
                            Status = viewColum.Properties["Status"].Value.ToString(),
                            WorkOffline = Convert.ToBoolean(viewColum.Properties["WorkOffline"].Value),
                            Printer = deviceName
                        };
                        printDeviceInfos.Add(printDeviceInfo);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(LogType.Error, "获取当前打印队列", e.Message);
            }
            return printDeviceInfos;
        }

        /// <summary>
        /// Looks for jobs submitted in the last 30 minutes, on queues left unchanged since the
        /// previous call, whose name stamp is more than 30 seconds old, and restarts the oldest
        /// such job on each printer.
        /// </summary>
        public static void RestartPrintTask(string appSn)
        {
            try
            {
                var newPrintJobs = new List<PrintSystemJobInfo>();
                string queryString = string.Format("SELECT * from Win32_Printer ");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(queryString);
                var list = searcher.Get();
                DateTime sysDate = DateTime.Now;
                //补打任务的起始时间为当前时间往前30分钟
                sysDate = sysDate.ToLocalTime();
                // Jobs submitted more than 30 minutes ago are never considered.
                var time = sysDate.AddMinutes(-30);
                foreach (var viewColum in list)
                {
                    var driverName = viewColum.Properties["DriverName"].Value.ToString();
                    // A cached value of "0" under "AutoRePrint" plus the driver name turns
                    // reprinting off for that driver; a missing key returns "" and leaves it on.
                    if (GetItem("AutoRePrint"+ driverName) == "0")
                    {
                        continue;
                    }
                    // The driver-name checks ignore case: any name starting with EPSON is skipped,
                    // and XP-76 is skipped only on an exact match.
                    if (driverName.ToUpper().StartsWith("EPSON"))
                    {
                        Log.Write(LogType.Error, "重启打印任务", "EPSON品牌的跳过超时补打");
                    }
                    else if(driverName.ToUpper().Equals("XP-76"))
                    {
                        Log.Write(LogType.Error, "重启打印任务", "XP-76跳过超时补打");
                    }
                    else
                    {
                        var deviceName = viewColum.Properties["Name"].Value.ToString();
                        LocalPrintServer printServer = new LocalPrintServer();

                        List<string> sPrinterlist = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
                        PrintJobInfoCollection printJobs = printServer.GetPrintQueue(deviceName).GetPrintJobInfoCollection();
                        List<PrintSystemJobInfo> list_PrintSystemJobInfo = new List<PrintSystemJobInfo>();
                        // An empty queue clears the printer's restarted mark, so a later stuck job
                        // there can be restarted again.
                        if (!printJobs.Any())
                        {
                            printNames.RemoveAll(x => x == deviceName);
                        }
                        else
                        {
                            list_PrintSystemJobInfo = printJobs.Where(x => x.TimeJobSubmitted.ToLocalTime() > time).ToList();
                        }
                        // IsChange is true when the queue has no unprinted job or its count or
                        // newest job differs from the last call, so only a queue that stays the
                        // same between two calls is treated as stuck.
                        if (IsChange(list_PrintSystemJobInfo, deviceName))
                        {
                            continue;
                        }

                        // A candidate must not already be restarted or printed and must pass
                        // CheckDate; the earliest submitted candidate is taken.
                        var item = list_PrintSystemJobInfo.Where(x =>
                        {
                            return !x.JobStatus.ToString().Contains("Restarted") &&
                             !x.JobStatus.ToString().Contains("Printed") &&
                             CheckDate(x.Name, appSn, deviceName);
                        }).OrderBy(x => x.TimeJobSubmitted).FirstOrDefault();
                        if (item != null)
                        {
                            // A job with no printer log entry, or whose log state is "1", is
                            // skipped and not restarted.
                            var printerLog = SqliteAccessPrinterLog.GetPrinterLog(item.Name);
                            if (printerLog == null)
                            {
                                Log.Write(LogType.Error, "跳过重启打印任务", "当前任务：" + item.Name + "不存在打印任务日志");
                                continue;
                            }
                            else if (printerLog != null && printerLog.state == "1")
                            {
                                Log.Write(LogType.Error, "跳过重启打印任务", "当前任务：" + printerLog.jobId + printerLog.dataStr);
                                continue;
                            }
                            // Marking the printer makes CheckDate reject its jobs until the queue
                            // is next seen empty, so each printer gets one restart at a time.
                            printNames.Add(deviceName);
                            // The job is paused, restarted and then resumed, in that order.
                            item.Pause();
                            item.Restart();
                            item.Resume();
                            Log.Write(LogType.Error, "重启打印任务", "当前任务队列数：" + list_PrintSystemJobInfo.Count);
                            Log.Write(LogType.Error, "重启打印任务", item.JobName + item.Name + deviceName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(LogType.Error, "重启打印任务", e.Message);
            }
        }
        /// <summary>
        /// Names of printers that have a restarted job; an entry is removed only when that
        /// printer's queue is found empty.
        /// </summary>
        static List<string> printNames = new List<string>();
        /// <summary>
        /// Treats the first 12 characters left after removing every appSn from the job name as a
        /// yyMMddHHmmss stamp. Fixed-width digits compare like times, so a job stamped 31 seconds
        /// ago passes and one stamped 10 seconds ago does not. Names with fewer than 12 characters
        /// left, or on a marked printer, are rejected.
        /// </summary>
        private static bool CheckDate(string jobId, string appSn, string deviceName)
        {
            var str = jobId.Replace(appSn, "");
            if (str.Length < 12)
            {
                return false;
            }
            str = str.Substring(0, 12);
            string time;
            DateTime sysDate = DateTime.Now;
            sysDate = sysDate.AddSeconds(-30);
            time = sysDate.ToString("yyMMddHHmmss");
            return str.CompareTo(time) < 0 && !printNames.Contains(deviceName);
        }
        /// <summary>
        /// Snapshots of each device's queue from the previous call, keyed by printer name.
        /// </summary>
        static Dictionary<string, int> listCount = new Dictionary<string, int>();
        static Dictionary<string, string> listLastJobId = new Dictionary<string, string>();
        /// <summary>
        /// Compares the current queue of not-yet-printed jobs with the stored snapshot. On the
        /// first call for a device it stores the snapshot and returns false, so that same call may
        /// already restart a job.
        /// </summary>
        private static bool IsChange(List<PrintSystemJobInfo> printJobs, string deviceName)
        {
            // The newest job not yet printed, by submit time, is the marker used to detect a
            // changed queue.
            var lastJobId = printJobs.Where(x => !x.JobStatus.ToString().Contains("Printed")).OrderByDescending(x => x.TimeJobSubmitted).FirstOrDefault()?.Name;
            if (string.IsNullOrEmpty(lastJobId))
            {
                return true;
            }
            bool changeFirstJobId = false;
            var count = printJobs.Where(x => !x.JobStatus.ToString().Contains("Printed")).Count();
            if (!listLastJobId.ContainsKey(deviceName))
            {
                listLastJobId.Add(deviceName, lastJobId);
            }
            else
            {
                if (listLastJobId[deviceName] != lastJobId)
                {
                    listLastJobId[deviceName] = lastJobId;
                    changeFirstJobId = true;
                }
            }
            if (!listCount.ContainsKey(deviceName))
            {
                listCount.Add(deviceName, count);
            }
            else
            {
                if (listCount[deviceName] != count)
                {
                    listCount[deviceName] = count;
                    return true;
                }
                else if (listCount[deviceName] == count && changeFirstJobId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads one value from the SQLite key/value cache table, doubling single quotes so they
        /// stay inside the SQL literal; returns "" when no row matches.
        /// </summary>
        private static string GetItem(string key)
        {
            var safeKey = key == null ? key : key.Replace("'", "''");
            var val = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = '" + safeKey + "'");
            if (val != null)
            {
                return val.ToString();
            }
            return "";
        }
    }

    /// <summary>
    /// 打印任务
    /// </summary>
    public class PrintJobItem
    {
        /// <summary>
        /// 任务id
        /// </summary>
        public string JobId { get; set; }

        /// <summary>
        /// 任务创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
    }


    /// <summary>
    /// 打印机设备状态
    /// </summary>
    public class PrintDeviceInfo
    {
        public DetectedErrorState DetectedErrorState { get; set; }
        public ExtendedDetectedErrorState ExtendedDetectedErrorState { get; set; }
        public ExtendedPrinterStatus ExtendedPrinterStatus { get; set; }
        public PrinterStatus PrinterStatus { get; set; }
        public string Status { get; set; }
        public bool WorkOffline { get; set; }

        public string Printer { get; set; }

        /// <summary>
        /// True only when the extended error state is 缺纸 and the WMI Status text is exactly
        /// "Error".
        /// </summary>
        public bool NoPaper { get
            {
                if(ExtendedDetectedErrorState == ExtendedDetectedErrorState.缺纸 && Status == "Error")
                {
                    return true;
                }
                return false;
            } }

        /// <summary>
        /// Checks in a fixed order: out of paper first, then offline, then a generic message, so
        /// paper wins when both apply.
        /// </summary>
        public string GetMsg()
        {
            if (ExtendedDetectedErrorState == ExtendedDetectedErrorState.缺纸 && Status == "Error")
            {
                return "打印机缺纸，请检查打印机";
            }
            if (WorkOffline)
            {
                return "打印机离线，请检查打印机";
            }
            return "打印异常，请检查打印机";
        }
    }
}
