/*
 * Runs two endless low-priority background loops that start on first use of ThreadMng but stay
 * idle until Init is called. The sync loop, also gated by FrmShow, pulls main-table data on a
 * backup device or notifies others on the main device. The other loop keeps net-printer helper
 * programs running on the main device, or on a backup with no cached main IP and device list. The
 * loops share state only through the static flags and DeviceMng.
 */
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.HtmlEventBound.Components;
using System;
using System.Threading;

namespace CashRegisterAppMealService
{
    public class ThreadMng
    {
        //  线程：主灾备
        static System.Threading.Thread ThreadSync = null;
        static System.Threading.Thread ThreadNetPrinter = null;

        public static bool FrmShow { get; set; }

        /// <summary>
        /// Runs once, on first access to any ThreadMng member such as Init or FrmShow. Background
        /// threads do not keep the process alive after the UI exits.
        /// </summary>
        static ThreadMng()
        {
            //  主灾备
            ThreadSync = new Thread(ThreadSyncHandler);
            ThreadSync.IsBackground = true;
            ThreadSync.Priority = ThreadPriority.Lowest;
            ThreadSync.Start();

            //  网络打印
            ThreadNetPrinter = new Thread(ThreadNetPrinterHandler);
            ThreadNetPrinter.IsBackground = true;
            ThreadNetPrinter.Priority = ThreadPriority.Lowest;
            ThreadNetPrinter.Start();
        }

        static bool InitEd;
        public static void Init()
        {
            InitEd = true;
        }

        #region  同步

        /// <summary>
        /// A backup polls every 5 s, and when SyncMainTableData returns true the extra 10 s sleep
        /// makes that round 15 s. The main device calls NotifyOthers every 5 s.
        /// </summary>
        private static void ThreadSyncHandler()
        {
            while (true)
            {
                if (InitEd && FrmShow)
                {
                    if (!DeviceMng.self_main_flag)
                    {
                        if (DeviceMng.SyncMainTableData())
                        {
                            //  如果发生了变化就延时，尽量减少副机同步获取
                            System.Threading.Thread.Sleep(10000);
                        }
                    }
                    else
                    {
                        //  口令通知其他机器通知
                        DeviceMng.NotifyOthers();
                    }
                }
                System.Threading.Thread.Sleep(5000);
            }
        }

        private static void ThreadNetPrinterHandler()
        {
            while (true)
            {
                if (InitEd)
                {
                    //  主机或无网络时启动，主要解决未联网时主机挂掉，结账打印无服务问题
                    bool link_status = false;

                    if (!DeviceMng.self_main_flag)
                    {
                        // True only when both the cached mainip and devices entries are null or
                        // empty, meaning a backup that knows no main device.
                        link_status = string.IsNullOrEmpty(MealCacheData.GetItem("mainip")) &&
                                  string.IsNullOrEmpty(MealCacheData.GetItem("devices"));
                    }

                    if (DeviceMng.self_main_flag || link_status)
                    {
                        CheckNetPrinterExec();
                    }
                }
                // The check repeats every 30 s, and each pass starts any matching program that is not running.
                System.Threading.Thread.Sleep(30000);
            }
        }

        /// <summary>
        /// Everything sits in one try, so an exception on any file skips the remaining files until
        /// the next pass, and only the message is logged.
        /// </summary>
        private static void CheckNetPrinterExec()
        {
            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory;
                string prefix = "CashRegisterAppNP_";
                // Only the top level of the app folder is searched. Executables that start with the
                // prefix are launched when they are not already running.
                string[] files = System.IO.Directory.GetFiles(path, prefix + "*.exe", System.IO.SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    // Keeps only files whose extension is exactly .exe, in any letter case.
                    if (!string.Equals(System.IO.Path.GetExtension(file), ".exe", StringComparison.OrdinalIgnoreCase))
                        continue;
                    // Matches any running process with the same name, wherever it was started
                    // from.
                    if (System.Diagnostics.Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(file)).Length > 0)
                        continue;
                    System.Diagnostics.Process.Start(file);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.OperateException, "打印服务监测", ex.Message);
            }
        }

        #endregion 
    }
}
