using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterAppMealService;
using System;

namespace CashRegisterApp.MealService.Components
{
    /// <summary>
    /// 后台服务管理：收银主程序在本进程内开启重餐主机服务、KDS服务、主副机自动组网和同步线程，
    /// 页面发给本机（主机）的请求直接交给重餐主机服务的消息处理，不走网络。
    /// 端口取自 saas_bak.dat [saas] httpport / kdsport，缺省 9528 / 16868。
    /// </summary>
    public static class MainAppServiceManger
    {
        /// <summary>
        /// KDS推送的订单（KdsContract.OnOrder）
        /// </summary>
        public static event KdsContract.OrderMessageHandler OnOrder
        {
            add { KdsContract.OnOrder += value; }
            remove { KdsContract.OnOrder -= value; }
        }

        /// <summary>
        /// 启动后台服务
        /// </summary>
        public static void Init()
        {
            //初始化数据库
            SqliteAccess.Init();
            SqliteAccessMeal.Init();
            SqliteAccessMealCache.Init();
            SqliteAccessPrinter.Init();
            SqliteAccessPrinterAct.Init();
            SqliteAccessOrder.Init();

            //桌台数据（关闭时由 SaveMealData 保存）
            MealCacheData.InitTableDetailsFromDB();

            //主副机信息
            DeviceMng.ReadFromDB();
            DeviceMng.RefreshLocalIp();

            //重餐主机服务
            int httpPort = ReadPort("httpport", 9528);
            DeviceMng.http_port = httpPort;
            MainAppService.StartHost(httpPort);
            ClearHostTransaction();

            //主机（或未设置主机的单机）开启KDS服务
            if (DeviceMng.self_main_flag || string.IsNullOrEmpty(DeviceMng.devices.mainip))
            {
                StartKdsService();
            }

            //主副机自动组网
            MealDeviceAutoLink.Init();

            //处理线程
            ThreadMng.Init();
            Log.Write(LogType.Event, "设备信息", string.Format("本机IP={0},是否主机={1},组网主机IP={2},HTTP端口={3}",
                DeviceMng.local_ip, DeviceMng.self_main_flag, DeviceMng.devices.mainip, httpPort));
        }

        /// <summary>
        /// 开启KDS服务（含KDS通知websocket）
        /// </summary>
        public static void StartKdsService()
        {
            KdsService.StartHost(ReadPort("kdsport", 16868));
            ClearHostTransaction();
        }

        /// <summary>
        /// 页面请求（本机即主机）
        /// </summary>
        public static string MainAppRequest(string request)
        {
            return MainAppService.Contract_OnExecMessage(request);
        }

        /// <summary>
        /// 页面桌台请求（本机即主机）
        /// </summary>
        public static string MainAppRequestAsync(string request)
        {
            return MainAppService.Contract_OnExecMessage(request);
        }

        /// <summary>
        /// 关闭网络服务监听端口（重餐主机服务和KDS服务）
        /// </summary>
        public static void StopHttpService()
        {
            MainAppService.StopHost();
            KdsService.StopHost();
        }

        /// <summary>
        /// 保存桌台数据
        /// </summary>
        public static void SaveMealData()
        {
            MealCacheData.SaveMealData();
        }

        /// <summary>
        /// Under Mono, opening a ServiceHost leaves the TransactionScope of a transaction channel
        /// listener (which Mono's WCF adds to the host) as the ambient transaction of the opening
        /// thread: SQLite connections opened on that thread afterwards would enlist in it, never
        /// commit, and lock the databases for every other connection.
        /// </summary>
        private static void ClearHostTransaction()
        {
            System.Transactions.Transaction.Current = null;
        }

        private static int ReadPort(string key, int defaultPort)
        {
            int port;
            string portStr = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_bak.dat").ReadIniFile("saas", key);
            if (!int.TryParse(portStr, out port) || port <= 0)
            {
                port = defaultPort;
            }
            return port;
        }
    }
}
