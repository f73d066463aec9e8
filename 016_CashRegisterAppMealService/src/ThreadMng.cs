/*
 * Runs two endless background polling loops for the meal service that start as soon as the class
 * is first used but do nothing until Init sets a shared flag. The first loop, every 5 seconds,
 * lets a main device restart the KDS service when it is down, notify other devices and check the
 * websocket server. On a secondary device it instead pulls table data from the main device and
 * rechecks promotions. The second loop, every 3 seconds, runs the offline-data sync on a main
 * device or on a device with no cached main IP and device list.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.Threading;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.MealService.Components;

namespace CashRegisterAppMealService
{
    public class ThreadMng
    {
        private static System.Threading.Thread ThreadSync;
        private static Thread ThreadSyncOffLineData;
        private static bool InitEd = false;

        /// <summary>
        /// 设备窗口是否显示（由收银机管理窗口设置）
        /// </summary>
        public static bool FrmShow { get; set; }

        /// <summary>
        /// Runs before the first use of any static member, so both threads start then; as
        /// background threads they do not keep the process alive.
        /// </summary>
        static ThreadMng()
        {
            ThreadSync = new Thread(ThreadSyncHandler);
            ThreadSync.IsBackground = true;
            ThreadSync.Priority = ThreadPriority.Lowest;
            ThreadSync.Start();

            ThreadSyncOffLineData = new Thread(ThreadSyncOffLineDataHandler);
            ThreadSyncOffLineData.IsBackground = true;
            ThreadSyncOffLineData.Priority = ThreadPriority.BelowNormal;
            ThreadSyncOffLineData.Start();
        }

        /// <summary>
        /// Only opens the gate for both loops; the flag is never reset, so repeat calls change
        /// nothing.
        /// </summary>
        public static void Init()
        {
            InitEd = true;
        }

        private static void ThreadSyncHandler()
        {
            while (true)
            {
                try
                {
                    if (InitEd == true)
                    {
                        // Either flag makes this device take the main role.
                        if (DeviceMng.self_main_flag || DeviceMng.default_main_flag)
                        {
                            //主机回写并检查，非主机不需要
                            if (!KdsService.IsStarted && !KdsService.IsStarting)
                            {
                                Log.Write(LogType.Debug, "设备信息", "主机模式下KDS服务未启动，尝试启动...");
                                // This inner catch keeps a failed start from skipping NotifyOthers
                                // and the server check below.
                                try
                                {
                                    MainAppServiceManger.StartKdsService();
                                }
                                catch (Exception ex)
                                {
                                    Log.Write(LogType.Error, "设备信息", "启动KDS服务异常: " + ex.Message);
                                }
                            }
                            DeviceMng.NotifyOthers();
                            
                            KdsBusiness.CheckAndRestartWsServer();
                        }
                        else
                        {
                            //副机从主机拉取数据
                            //菜品信息
                            if (DeviceMng.SyncMainTableData())
                                Thread.Sleep(10000);
                            //促销表
                            DeviceMng.CheckPromotionFromDB();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "ThreadSyncError", ex.Message);
                }
                // Because the outer catch swallows errors, a failing pass still waits here before
                // retrying instead of spinning.
                Thread.Sleep(5000);
            }
        }

        private static void ThreadSyncOffLineDataHandler()
        {
            while (true)
            {
                if (InitEd == true)
                {
                    try
                    {
                        // Stays false on a self-main device, which the main-flag test below
                        // already covers.
                        bool isSyncSingle = false;
                        if (!DeviceMng.self_main_flag)
                        {
                            // A secondary device with neither cached value is treated as
                            // standalone and syncs its own offline data.
                            isSyncSingle = string.IsNullOrEmpty(MealCacheData.GetItem("mainip")) &&
                                 string.IsNullOrEmpty(MealCacheData.GetItem("devices"));
                        }

                        if ((DeviceMng.self_main_flag || DeviceMng.default_main_flag) || isSyncSingle)
                            MealBusiness.SyncOffLineDataExec();
                    }
                    catch (Exception ex)
                    {
                        Log.Write(LogType.Error, "SyncError", ex.Message);
                    }
                }
                // The wait sits outside the Init check, so before Init the loop wakes every 3
                // seconds and does nothing.
                Thread.Sleep(3000);
            }
        }
    }
}
