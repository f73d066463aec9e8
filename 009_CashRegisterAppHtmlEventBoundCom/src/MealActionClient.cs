/*
 * Routes the cash register's table, order, print and meal-call requests either to an in-process
 * main service or over HTTP to the main machine whose address is cached under "mainip". GetMainUri
 * builds every HTTP target. It also recomputes the shared static state (mainFlag, mainIp,
 * localIps) as a side effect, so calling it changes whether later calls go local or remote. Exec
 * posts asynchronously to the main machine, MainExec invokes the in-process handler events, and
 * the print methods choose between the two by mainFlag. CheckMain decides whether this machine is
 * main and starts, once per process, a background thread that pushes pending local print logs and
 * print actions to the main machine every 15 seconds.
 */
using System;
using System.Threading;
using CashRegisterApp.Common.TransData.MealCluster;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Data;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.Common.TransData.Main.ReqAndRspDatas;
using System.Linq;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// All routing state is static, so every instance and the background sync thread share one view
    /// of which machine is main.
    /// </summary>
    public class MealActionClient
    {
        /// <summary>
        /// Handlers attached by the hosting main service receive a serialized request and return
        /// the serialized reply; MainExec invokes this one synchronously and uses its string result
        /// directly.
        /// </summary>
        public delegate string MainServiceMessageAsyncHandler(string request);
        public static event MainServiceMessageAsyncHandler OnMainServiceRequestAsync;
        public delegate string MainServiceMessageHandler(string request);
        /// <summary>
        /// Used by the print methods when this machine is main; invoking either event with no
        /// handler attached throws a NullReferenceException.
        /// </summary>
        public static event MainServiceMessageHandler OnMainServiceRequest;

        /// <summary>
        /// Addresses resolved from DNS for this host name; null means they must be resolved again.
        /// CheckMultipleDevs also overwrites this.
        /// </summary>
        static IPAddress[] localIps = null;

        /// <summary>
        /// Starts true, so until GetMainUri first runs, ExecNetPrint and ExecNetPrintLst take the
        /// in-process path.
        /// </summary>
        static bool mainFlag = true;
        /// <summary>
        /// Empty until GetMainUri runs; the methods that build hostPort URLs read it as last set.
        /// </summary>
        static string mainIp = "";

        /// <summary>
        /// Counts CheckMain calls so that a machine that is not main re-checks its role only
        /// periodically.
        /// </summary>
        static int checkCount = 0;
        public static bool CheckMain()
        {
            // With the default flags (subMachineDecided true, defaultMainDecided false), a missing
            // "mainip" makes this machine a non-main one straight away, without touching any other
            // state.
            if (subMachineDecided && !defaultMainDecided && string.IsNullOrEmpty(MealCacheData.GetItem("mainip")))
            {
                return false;
            }

            // Full refresh path. While not main it runs once the count exceeds 5: after a reset
            // the count becomes 1, calls at 1 to 5 skip, and the call at 6 refreshes, so the
            // refresh runs every sixth call. It also runs whenever no local addresses are cached.
            if ((mainFlag == false && checkCount > 5) || localIps == null)
            {
                checkCount = 0;
                localIps = null;
                GetMainUri();
            }
            else if (mainFlag == true && localIps != null && localIps.Length != 0)
            {
                // While main, only the cached "mainip" is compared again. The local address list
                // is not re-resolved here, so an address change on this host goes unnoticed until
                // mainFlag turns false.
                string mainip = MealCacheData.GetItem("mainip");
                if (!string.IsNullOrEmpty(mainip))
                {
                    mainFlag = (from k in localIps where k.ToString().Equals(mainip) select k).ToArray().Length != 0;
                }
            }

            checkCount++;
            // Every call, whatever the result, also makes sure the print-log sync thread is
            // running.
            SyncPrintLog();
            return mainFlag;
        }
        /// <summary>
        /// Returns the main machine's SendMessage URL and, as a side effect, sets mainIp and
        /// mainFlag and may fill localIps.
        /// </summary>
        private static string GetMainUri()
        {
            string mainip = MealCacheData.GetItem("mainip");
            if (string.IsNullOrEmpty(mainip))
            {
                // With no configured main, requests go to this host and this machine counts as
                // main.
                mainip = "localhost";
                mainFlag = true;
            }
            else
            {
                if (localIps == null || localIps.Length == 0)
                {
                    // Resolves only when nothing is cached; CheckMain clears the cache first when
                    // it wants a fresh lookup.
                    localIps = Dns.GetHostEntry(Dns.GetHostName()).AddressList.ToArray();
                }
                // This machine is main only if one of its address strings exactly equals the
                // configured IP text.
                mainFlag = (from k in localIps where k.ToString().Equals(mainip) select k).ToArray().Length != 0;
            }

            mainIp = mainip;
            string httpport = MealCacheData.GetItem("httpport");
            if (string.IsNullOrEmpty(httpport))
            {
                httpport = "9528";
            }

            return "http://" + mainip + ":" + httpport + "/Foundation/SendMessage/";
        }

        /// <summary>
        /// True when no main is configured, or when the cached device list holds exactly one IP and
        /// that IP belongs to this host; false otherwise.
        /// </summary>
        public static bool CheckMultipleDevs()
        {
            if (string.IsNullOrEmpty(MealCacheData.GetItem("mainip")))
            {
                return true;
            }

            string devices = MealCacheData.GetItem("devices");
            DeviceStatus devstatus = new DeviceStatus();
            if (!string.IsNullOrEmpty(devices))
            {
                // An empty or missing "devices" item leaves the default DeviceStatus in place.
                devstatus = JsonConvert.DeserializeObject<DeviceStatus>(devices);
            }

            // Two or more listed devices, or none, give false even if this host is among them.
            if(devstatus.ips.Count == 1)
            {
                // Refreshes the shared localIps as a side effect, which CheckMain and GetMainUri
                // then reuse.
                localIps = Dns.GetHostEntry(Dns.GetHostName()).AddressList.ToArray();
                if((from k in localIps where k.ToString().Equals(devstatus.ips[0]) select k).ToArray().Length != 0)
                {
                    return true;
                }
            }

            return false;
        } 

        /// <summary>
        /// Asynchronous entry point that posts the named action to the main machine over HTTP and
        /// returns the reply JSON as a task.
        /// </summary>
        public System.Threading.Tasks.Task<string> Exec(string action, string paramStr, string logStr)
        {
            // Unlike CheckMain, this check ignores defaultMainDecided: with no main configured,
            // every action fails here even when CheckMain would carry on.
            if(subMachineDecided && string.IsNullOrEmpty(MealCacheData.GetItem("mainip")))
            {
                // This error uses the fields code and message, not resultCode and resultMsg, so
                // callers must recognise both shapes.
                return System.Threading.Tasks.Task.FromResult(JsonConvert.SerializeObject(new { code = "FFFFFF", message = RenriTecConfig.zh("主机网络错误，请检查主机是否启动") }));
            }

            try
            {
                switch (action)
                {
                    case "getAllTableStatus":
                        return GetAllTableStatus();
                    case "getTableDetail":
                        return GetTableDetail(paramStr);
                    case "setTableDetail":
                        return SetTableDetail(paramStr, logStr);
                    case "checkTableSync":
                        return CheckTableSync(paramStr);
                    case "syncOrderEnd":
                        return SyncOrderEnd(paramStr);
                    case "offLineOrder":
                        return OffLineOrder(paramStr);
                    case "setPrintCxt":
                        return SetPrintCxt(paramStr);
                    case "queryTableByGoods":
                        return QueryTableByGoods(paramStr);
                    case "tempData":
                        return SetTempData(paramStr);
                    default:
                        // An unknown action yields this plain text, not JSON.
                        return System.Threading.Tasks.Task.FromResult<string>("undefine action");
                }
            }
            catch (Exception ex)
            {
                // Only exceptions thrown while building the request, such as bad JSON in paramStr
                // or a DNS failure, are caught here; failures inside the returned task surface
                // through the task.
                return System.Threading.Tasks.Task.FromResult<string>(
                    JsonConvert.SerializeObject(
                        new RspBase
                        {
                            resultCode = "9999",
                            resultMsg = ex.Message,
                        }));
            }
        }

        /// <summary>
        /// Synchronous counterpart of Exec for use on the main machine itself: it builds the same
        /// request objects but hands them to the in-process handler instead of HTTP.
        /// </summary>
        public string MainExec(string action, string paramStr, string logStr)
        {
            try
            {
                switch (action)
                {
                    case "getAllTableStatus":
                        return MealActionClient.OnMainServiceRequestAsync(JsonConvert.SerializeObject(new GetAllTableStatusReqData()));
                    case "getTableDetail":
                        return MealActionClient.OnMainServiceRequestAsync(JsonConvert.SerializeObject(new GetTableDetailReqData
                        {
                            data = JsonConvert.DeserializeObject<TableDetail>(paramStr)
                        }));
                    case "setTableDetail":
                        return MealActionClient.OnMainServiceRequestAsync(JsonConvert.SerializeObject(new SetTableDetailReqData
                        {
                            data = JsonConvert.DeserializeObject<TableDetail>(paramStr),
                            log = JsonConvert.DeserializeObject<OptRecord>(logStr)
                        }));
                    case "checkTableSync":
                        // The request is handled by the main machine itself, so mainFlag is fixed
                        // to true rather than computed by CheckMain.
                        return MealActionClient.OnMainServiceRequestAsync(JsonConvert.SerializeObject(new CheckTableSyncReqData
                        {
                            data = JsonConvert.DeserializeObject<TableDetail>(paramStr),
                            mainFlag = true
                        }));
                    case "syncOrderEnd":
                        return MealActionClient.OnMainServiceRequestAsync(JsonConvert.SerializeObject(new SyncOrderEndReqData
                        {
                            orderNo = paramStr
                        }));
                    case "offLineOrder":
                        return MealActionClient.OnMainServiceRequestAsync(JsonConvert.SerializeObject(new OffLineOrderReqData
                        {
                            orderInfo = paramStr
                        }));
                    case "setPrintCxt":
                        return MealActionClient.OnMainServiceRequestAsync(JsonConvert.SerializeObject(new SetPrintCxtReqData
                        {
                            printcxtData = JsonConvert.DeserializeObject<PrintCxtData>(paramStr)
                        }));
                    case "queryTableByGoods":
                        return MealActionClient.OnMainServiceRequestAsync(JsonConvert.SerializeObject(new QueryTableByGoodsReqData
                        {
                            queryData = JsonConvert.DeserializeObject<QueryTableByGoodsData>(paramStr)
                        }));
                    case "tempData":
                        return MealActionClient.OnMainServiceRequestAsync(JsonConvert.SerializeObject(new TempDataReqData
                        {
                            data = JsonConvert.DeserializeObject<TempDataInfo>(paramStr)
                        }));
                    default:
                        return "undefine action";
                }
            }
            catch (Exception e)
            {
                // Deserialization errors and a missing handler both end here as resultCode 9999.
                return JsonConvert.SerializeObject(
                        new RspBase
                        {
                            resultCode = "9999",
                            resultMsg = e.Message,
                        });
            }
        }

        /// <summary>
        /// Sends one network print job through the main machine and returns its reply, or a 9999
        /// error JSON on any exception.
        /// </summary>
        public string ExecNetPrint(string printFn, string pName, string netPrint, int beepTimes, string printType, int width_p, string dataStr, int printCounts)
        {
            try
            {
                string reqStr = JsonConvert.SerializeObject(new NetPrintDataReqData
                {
                    printFn = printFn,
                    pName = pName,
                    printType = printType,
                    netPrint = netPrint,
                    beepTimes = beepTimes,
                    width_p = width_p,
                    dataStr = dataStr,
                    printCounts = printCounts
                });

                // Reads mainFlag as last computed. It is not refreshed first, so the choice
                // reflects the most recent GetMainUri or CheckMain call.
                if (mainFlag)
                {
                    return MealActionClient.OnMainServiceRequest(reqStr);
                }

                // GetMainUri recomputes mainFlag while building the URL, so the next call may take
                // the other branch.
                return HttpClientHelper.PostMessage(GetMainUri(), reqStr, 5000);
            }
            catch (Exception e)
            {
                return JsonConvert.SerializeObject(
                        new RspBase
                        {
                            resultCode = "9999",
                            resultMsg = e.Message,
                        });
            }
        }

        /// <summary>
        /// Queues a print job on this machine only: the serialized job is stored under its printer
        /// name before that printer is started, so the printer finds the job when it starts.
        /// </summary>
        public void ExecNetPrintLocal(string printFn, string pName, string netPrint, int beepTimes, string printType, int width_p, string dataStr, int printCounts)
        {
            NetPrintDataReqData printData = new NetPrintDataReqData
            {
                printFn = printFn,
                pName = pName,
                printType = printType,
                netPrint = netPrint,
                beepTimes = beepTimes,
                width_p = width_p,
                    dataStr = dataStr,
                printCounts = printCounts
            };

            string printDataStr = JsonConvert.SerializeObject(printData);
            PrinterCacheData.SetItem(printData.pName, printDataStr);
            PrinterCacheData.StartPrinter(printData.pName);
        }

        /// <summary>
        /// Sends several print jobs in one request. Each job is serialized on its own and paired
        /// with its printer name, so the receiver can dispatch per printer.
        /// </summary>
        public void ExecNetPrintLst(System.Collections.Generic.List<NetPrintDataReqData> printLst)
        {
            NetPrintLstDataReqData printLstData = new NetPrintLstDataReqData();
            printLstData.printLst = new System.Collections.Generic.List<PrintTrans>();
            foreach(NetPrintDataReqData printData in printLst)
            {
                printLstData.printLst.Add(new PrintTrans
                {
                    pName = printData.pName,
                    request = JsonConvert.SerializeObject(printData)
                });
            }

            string reqStr = JsonConvert.SerializeObject(printLstData);

            if (mainFlag)
            {
                // The in-process reply is not used and nothing is logged on this path.
                MealActionClient.OnMainServiceRequest(reqStr);
            }
            else
            {
                // The reply is parsed once, only to log the result message next to each job's
                // printer name and content; a reply that cannot be parsed is logged as it is.
                string rspStr = HttpClientHelper.PostMessage(GetMainUri(), reqStr, 5000);
                string rspMsg;
                try { rspMsg = JsonConvert.DeserializeObject<RspBase>(rspStr).resultMsg; }
                catch (Exception) { rspMsg = rspStr; }
                foreach (NetPrintDataReqData printData in printLst)
                {
                    Log.Write(LogType.Info, RenriTecConfig.zh("重餐后厨打印，转发") + rspMsg, RenriTecConfig.zh("【") + printData.pName + "】" + printData.dataStr);
                }
            }
        }

        /// <summary>
        /// The private senders below each serialize one request and post it to GetMainUri
        /// asynchronously. Timeouts are 3 s for lookups and order end, 5 s for writes, temp data
        /// and goods queries, and 10 s for table sync.
        /// </summary>
        private System.Threading.Tasks.Task<string> GetAllTableStatus()
        {
            string reqStr = JsonConvert.SerializeObject(new GetAllTableStatusReqData());
            return HttpClientHelper.PostMessageAsync(GetMainUri(), reqStr, 3000);
        }

        private System.Threading.Tasks.Task<string> GetTableDetail(string paramStr)
        {
            string reqStr = JsonConvert.SerializeObject(new GetTableDetailReqData
            {
                data = JsonConvert.DeserializeObject<TableDetail>(paramStr)
            });
            return HttpClientHelper.PostMessageAsync(GetMainUri(), reqStr, 3000);
        }

        private System.Threading.Tasks.Task<string> SetTableDetail(string paramStr, string logStr)
        {
            string reqStr = JsonConvert.SerializeObject(new SetTableDetailReqData
            {
                data = JsonConvert.DeserializeObject<TableDetail>(paramStr),
                log = JsonConvert.DeserializeObject<OptRecord>(logStr)
            });
            return HttpClientHelper.PostMessageAsync(GetMainUri(), reqStr,5000);
        }

        private System.Threading.Tasks.Task<string> CheckTableSync(string paramStr)
        {
            string reqStr = JsonConvert.SerializeObject(new CheckTableSyncReqData
            {
                data = JsonConvert.DeserializeObject<TableDetail>(paramStr),
                mainFlag = CheckMain()
            });
            return HttpClientHelper.PostMessageAsync(GetMainUri(), reqStr, 10000);
        }

        private System.Threading.Tasks.Task<string> SyncOrderEnd(string paramStr)
        {
            string reqStr = JsonConvert.SerializeObject(new SyncOrderEndReqData
            {
                orderNo = paramStr
            });
            return HttpClientHelper.PostMessageAsync(GetMainUri(), reqStr, 3000);
        }

        private System.Threading.Tasks.Task<string> OffLineOrder(string paramStr)
        {
            string reqStr = JsonConvert.SerializeObject(new OffLineOrderReqData
            {
                orderInfo = paramStr
            });
            return HttpClientHelper.PostMessageAsync(GetMainUri(), reqStr, 3000);
        }

        private System.Threading.Tasks.Task<string> SetPrintCxt(string paramStr)
        {
            string reqStr = JsonConvert.SerializeObject(new SetPrintCxtReqData
            {
                printcxtData = JsonConvert.DeserializeObject<PrintCxtData>(paramStr)
            });
            return HttpClientHelper.PostMessageAsync(GetMainUri(), reqStr, 3000);
        }

        private System.Threading.Tasks.Task<string> QueryTableByGoods(string paramStr)
        {
            string reqStr = JsonConvert.SerializeObject(new QueryTableByGoodsReqData
            {
                queryData = JsonConvert.DeserializeObject<QueryTableByGoodsData>(paramStr)
            });
            return HttpClientHelper.PostMessageAsync(GetMainUri(), reqStr, 5000);
        }

        private System.Threading.Tasks.Task<string> SetTempData(string paramStr)
        {
            string reqStr = JsonConvert.SerializeObject(new TempDataReqData
            {
                data = JsonConvert.DeserializeObject<TempDataInfo>(paramStr)
            });
            return HttpClientHelper.PostMessageAsync(GetMainUri(), reqStr, 5000);
        }
        /// <summary>
        /// Returns the first IPv4 unicast address of an up, non-loopback interface, or an empty
        /// string when no network is available.
        /// </summary>
        public static string GetCurrentIp()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                return string.Empty;

            // Gives null rather than an empty string when interfaces exist but none has a matching
            // IPv4 address.
            return (from x in NetworkInterface.GetAllNetworkInterfaces()
                    where x.OperationalStatus == OperationalStatus.Up
                    where x.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    from x2 in x.GetIPProperties().UnicastAddresses
                    where x2.Address.AddressFamily == AddressFamily.InterNetwork
                    select x2.Address).FirstOrDefault()?.ToString();
        }

        /// <summary>
        /// Guards creation so that concurrent callers of SyncPrintLog start at most one thread.
        /// </summary>
        private static readonly object _syncInitLock = new object();
        /// <summary>
        /// Never set back to null, so once started the thread is reused for the life of the
        /// process.
        /// </summary>
        private static Thread ThreadSyncPrintExec = null;
        /// <summary>
        /// 异步启动同步线程，
        /// 如果线程存在，不启
        /// 如果线程不存在则启动
        /// </summary>
        public static void SyncPrintLog()
        {
            int appVersionType = CommCacheData.GetAppVersionType();
            // These app types never start print-log syncing.
            if ((new int[] { (int)AppType.MxBilliardTableAndFoodApp, (int)AppType.MxBilliardTableApp, (int)AppType.MxBoxVideoApp, (int)AppType.MxCanteenApp, (int)AppType.MxCanteenFJApp, (int)AppType.MxCanteenSchoolApp }).Contains(appVersionType))
            {
                return;
            }
            lock (_syncInitLock)
            {
                if (ThreadSyncPrintExec != null)
                {
                    return;
                }
                ThreadSyncPrintExec = new Thread(ThreadSyncPrintExecHandler);
                // Background, so the endless loop does not keep the process alive at shutdown.
                ThreadSyncPrintExec.IsBackground = true;
                ThreadSyncPrintExec.Priority = ThreadPriority.AboveNormal;
                ThreadSyncPrintExec.Start();
            }
        }
        /// <summary>
        /// Runs two one-time cleanups and then loops forever, pushing log data first and print
        /// actions second on each 15-second round.
        /// </summary>
        private static void ThreadSyncPrintExecHandler()
        {
            try
            {
                //删除老数据
                PrintLogsManager.DeleteLogsByDate();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "ThreadSyncPrintExec", "DeleteLogsByDate " + ex.Message);
            }
            // Kept in its own try so that a failed log cleanup does not skip the action cleanup.
            try
            {
                PrintLogsActManager.DeleteActByData();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "ThreadSyncPrintExec", "DeleteActByData " + ex.Message);
            }
            while (true)
            {
                try
                {
                    SyncLocalPrintLogNeedSync();
                    SyncLocalPrintLogAct();
                }
                catch (Exception ex)
                {
                    // A failed round is only logged; the loop goes on with the next round.
                    Log.Write(LogType.Error, "ThreadSyncPrintExec", ex.Message);
                }
                Thread.Sleep(15 * 1000);
            }

        }
        /// <summary>
        /// Pushes pending print logs in two steps: the log content is sent with ptsFlag "0", then
        /// the records the reply asks for are sent with ptsFlag "1". All exceptions are swallowed
        /// here, so the loop's catch never sees them.
        /// </summary>
        private static void SyncLocalPrintLogNeedSync()
        {
            try
            {
                string sMaxUpdateTime;
                // sMaxUpdateTime receives the newest update time in the batch and becomes the sync
                // watermark only after a successful reply.
                string sCxt = PrintLogsManager.GetLocalPrintLogNeedSync(out sMaxUpdateTime);
                if (string.IsNullOrEmpty(sCxt))
                {
                    return;
                }
               string sReqLog = JsonConvert.SerializeObject(
                  new SyncLocalPrintLogsReqData
                  {
                      data = sCxt,
                      ptsFlag = "0",
                      appSn = Config.appSn
                  });

                string sRspLog = HttpClientHelper.PostMessage(GetMainUri(), sReqLog, 8 * 1000);

                // A reply text carrying these exception names counts as a network failure. The
                // watermark is then left unchanged, so the same logs are sent again next round.
                if (sRspLog.IndexOf("System.Net.WebException:") != -1 || sRspLog.IndexOf("System.Net.Sockets.SocketException:") != -1)
                {
                    return;
                }

                SyncLocalPrintLogsRspData sRsp = JsonConvert.DeserializeObject<SyncLocalPrintLogsRspData>(sRspLog);
                // Advances the watermark before the reply data is stored locally.
                PrintLogsManager.SetLocalPrintLogNeedUptTime(sMaxUpdateTime);
                if(sRsp.data != null && sRsp.data.Count > 0)
                {
                    PrintLogsManager.SetLocalPrintLogThirdOrderNos(sRsp.data);
                }

                // The ptsIds from the reply decide which local records are sent in the second
                // request.
                var ptsLst = PrintLogsManager.GetLocalPrintPtsNeedSync(Config.appSn, sRsp.ptsIds);
                if (ptsLst.Count > 0)
                {
                    sReqLog = JsonConvert.SerializeObject(
                    new SyncLocalPrintLogsReqData
                    {
                        data = JsonConvert.SerializeObject(ptsLst),
                        ptsFlag = "1"
                    });
                    // Sent without waiting for the result, so its outcome is never checked and the
                    // round goes on at once.
                    HttpClientHelper.PostMessageAsync(GetMainUri(), sReqLog, 8 * 1000);
                }
            }
            catch (Exception ) { }
        }
        /// <summary>
        /// Sends at most one pending print action per round, taking the first row. Ten queued
        /// actions therefore take about ten 15-second rounds.
        /// </summary>
        private static void SyncLocalPrintLogAct()
        {
             string sLocalActId;
             DataTable sDt = PrintLogsActManager.GetLocalPrintActNeedSync();
             if (sDt == null || sDt.Rows.Count == 0)
             {
                 return;
             }
             string sCxt = sDt.Rows[0]["cxt"].ToString();
            sLocalActId = sDt.Rows[0]["actId"].ToString();
            SyncLocalPrintActsReqData sReq = new SyncLocalPrintActsReqData();
            sReq.data = sCxt;
            string sReqLog = JsonConvert.SerializeObject(sReq);

            string sRspLog = HttpClientHelper.PostMessage(GetMainUri(), sReqLog, 8 * 1000);

			// On a network failure the row stays queued and is retried next round.
			if (sRspLog.IndexOf("System.Net.WebException:") != -1 || sRspLog.IndexOf("System.Net.Sockets.SocketException:") != -1)
			{
				return;
			}

			// Any reply without those exception names deletes the row; its content is not
			// inspected.
			PrintLogsActManager.DeleteActForSync(sLocalActId);
        } 

        /// <summary>
        /// On the main machine, reads the key from the local cache and wraps it in BaseRspMainData.
        /// Otherwise it asks the main machine on hostPort, using mainIp as refreshed by the
        /// CheckMain call just made.
        /// </summary>
        public static string _QuerySaasCache(string key)
        {
            if (CheckMain() == true)
            {
                return JsonConvert.SerializeObject(
                    new BaseRspMainData<string>
                    {
                        data = CommCacheData.getItem(key)
                    });
            }

            QuerySaasCacheReqData queryReq = new QuerySaasCacheReqData();
            queryReq.appSn = Config.appSn;
            queryReq.key = key;
            // Blocks the calling thread for up to 8 seconds on .Result.
            string sRspCxt = HttpClientHelper.PostAsync(
                "http://" + mainIp + ":" + KdsActionClient.hostPort.ToString() + "/_querySaasCache.action",
                JsonConvert.SerializeObject(queryReq),
                8000).Result;
            // Network failures are replaced with the FFFFFF error; any other reply is returned
            // unchanged.
            if (sRspCxt.IndexOf("System.Net.WebException:") != -1 || sRspCxt.IndexOf("System.Net.Sockets.SocketException") != -1)
            {
                return JsonConvert.SerializeObject(
                new BaseRspMainData<string>
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("主机网络错误，请检查主机是否启动")
                });
            }
            return sRspCxt;
        }

        /// <summary>
        /// Fire-and-forget: the task is not awaited, so the caller never sees whether the table
        /// lamp change reached the main machine.
        /// </summary>
        public static void _Dev_TableLampChange(string tableId, int openState, bool execNow)
        {
            DevTableLimpChangeReqData changeReq = new DevTableLimpChangeReqData();
            changeReq.appSn = Config.appSn;
            changeReq.tableId = tableId;
            changeReq.openState = openState;
            changeReq.execNow = execNow;
            HttpClientHelper.PostAsync(
                "http://" + mainIp + ":" + KdsActionClient.hostPort.ToString() + "/_devTableLimpChange.action",
                JsonConvert.SerializeObject(changeReq),
                8000);
        }

        /// <summary>
        /// Same fire-and-forget pattern as _Dev_TableLampChange, addressed by channel or to all
        /// lamps.
        /// </summary>
        public static void _Dev_LampChange(int channel, int openState, bool all)
        {
            DevLimpChangeReqData changeReq = new DevLimpChangeReqData();
            changeReq.appSn = Config.appSn;
            changeReq.channel = channel;
            changeReq.openState = openState;
            changeReq.all = all;
            HttpClientHelper.PostAsync(
                "http://" + mainIp + ":" + KdsActionClient.hostPort.ToString() + "/_devLimpChange.action",
                JsonConvert.SerializeObject(changeReq),
                8000);
        }

        /// <summary>
        /// 获取订单牌记录
        /// </summary>
        /// <param name="tab"></param>
        /// <param name="beginTime"></param>
        /// <param name="sortType"></param>
        /// <returns></returns>
        public static string GetCallMealRecord(string tab, string beginTime, string sortType)
        {
            GetCallMealRecordReqData record = new GetCallMealRecordReqData
            {
                appSn = Config.appSn,
                BeginTime = beginTime,
                SortType = sortType,
                Tab = tab
            };

            // Blocks on .Result and returns the reply text as it is, with no network-error
            // translation, unlike _QuerySaasCache.
            return HttpClientHelper.PostAsync(
                "http://" + mainIp + ":" + KdsActionClient.hostPort.ToString() + "/getCallMealRecord.action",
                JsonConvert.SerializeObject(record), 8000).Result;           
        } 

        /// <summary>
        /// 通过取餐号获取订单牌记录
        /// </summary>
        /// <param name="barCode"></param>
        /// <returns></returns>
        public static string getCallMealByBarCode(string barCode)
        {
            CallMealRecordReqData record = new CallMealRecordReqData
            {
                appSn = Config.appSn,
                OrderNo = barCode
            };

            // Blocking call like GetCallMealRecord, looking up a single record by its order
            // number.
            return HttpClientHelper.PostAsync(
                "http://" + mainIp + ":" + KdsActionClient.hostPort.ToString() + "/getCallMealByBarCode.action",
                JsonConvert.SerializeObject(record), 8000).Result;
        }

        /// <summary>
        /// 添加订单牌叫牌记录
        /// </summary>
        /// <param name="orderNo"></param>
        public static void callMeal(string orderNo)
        {
            CallMealRecordReqData record = new CallMealRecordReqData
            {
                appSn = Config.appSn,
                OrderNo = orderNo
            };

            // Not awaited, so a failed call is not reported back here.
            HttpClientHelper.PostAsync(
                "http://" + mainIp + ":" + KdsActionClient.hostPort.ToString() + "/callMeal.action", 
                JsonConvert.SerializeObject(record), 8000);
        }

        /// <summary>
        /// 添加订单牌取餐记录
        /// </summary>
        /// <param name="orderNo"></param>
        public static void pickMeal(string orderNo)
        {
            CallMealRecordReqData record = new CallMealRecordReqData
            {
                appSn = Config.appSn,
                OrderNo = orderNo
            };

            // Not awaited, same as callMeal.
            HttpClientHelper.PostAsync(
                "http://" + mainIp + ":" + KdsActionClient.hostPort.ToString() + "/pickMeal.action",
                JsonConvert.SerializeObject(record), 8000);
        }

        /// <summary>
        /// With this true and no "mainip" cached, Exec refuses every action and CheckMain returns
        /// false, unless defaultMainDecided is also set.
        /// </summary>
        public static bool subMachineDecided = true;
        /// <summary>
        /// Setting this true lets CheckMain go on without "mainip", so GetMainUri falls back to
        /// localhost and treats this machine as main.
        /// </summary>
        public static bool defaultMainDecided = false;

    }
}
