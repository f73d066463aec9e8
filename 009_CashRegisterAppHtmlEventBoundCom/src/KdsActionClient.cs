/*
 * Keeps this register linked to an order-taking register on the local network and uploads
 * finished-order records to it. Init starts a background loop that pauses 30 seconds after each
 * pass. While no host is known, the loop pings every address in the local last-octet range; a host
 * whose ping data equals shopAppSn becomes hostIp and triggers Exec. Exec hands the upload to a
 * pool thread that posts pending orders to /syncorder. All state is static and shared by the loop,
 * HTTP callbacks and Exec callers, and RefreshShopAppSn must supply shopAppSn before any search
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading.Tasks;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using Newtonsoft.Json;
using System.Threading;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.AppConfig;
using Newtonsoft.Json.Linq;
using CashRegisterApp.Common.Tools;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 连接到接单收银机
    /// </summary>
    public class KdsActionClient
    {
        /// <summary>
        /// Cached IPv4 address of this machine, filled by GetLocalIp and also sent as reqData.ip;
        /// it is empty until found.
        /// </summary>
        private static string localIp = string.Empty;
        /// <summary>
        /// Address of the matched host. While it is empty, the loop keeps searching and Exec does
        /// nothing.
        /// </summary>
        private static string hostIp = string.Empty;
        public static int hostPort = 16868;
        /// <summary>
        /// Counts failed pings since the last drop. It resets only when the host is dropped, so the
        /// failures need not be consecutive.
        /// </summary>
        private static int errCount = 0;
        /// <summary>
        /// The identity a host must return to be accepted; no search runs while this is empty.
        /// </summary>
        private static string shopAppSn = string.Empty;
        /// <summary>
        /// Set by Exec before it queues an upload and cleared after the queued work, so a second
        /// upload is not started while one is pending.
        /// </summary>
        private static bool syncing = false;
        /// <summary>
        /// Non-null once the loop thread exists, which makes later Init calls return early.
        /// </summary>
        private static Thread ThreadSyncKdsOrderData = null;
        /// <summary>
        /// Counts subnet scans; from the 15th scan on, probes switch from parallel async requests
        /// to one-by-one blocking requests.
        /// </summary>
        private static int searchTimes = 0;

        /// <summary>
        /// 初始化：
        /// 1、开启循环监听数据同步
        /// 2、清理超时订单
        /// </summary>
        public static void Init()
        {
            // Returning here stops a later call from starting a second loop, and it also means the
            // timed-out order cleanup runs only on the first call.
            if (ThreadSyncKdsOrderData != null)
            {
                return;
            }

            ThreadSyncKdsOrderData = new Thread(ThreadSyncKdsOrderDataHandler);
            ThreadSyncKdsOrderData.IsBackground = true;
            ThreadSyncKdsOrderData.Priority = ThreadPriority.BelowNormal;
            ThreadSyncKdsOrderData.Start();

            KdsCacheData.DeleteTimeOutOrders();
        }

        public static void RefreshShopAppSn(string appSn)
        {
            shopAppSn = appSn;
        }

        /// <summary>
        /// 只有在获得KDS主机地址以后，同步数据
        /// 看来，只要中间某个环节出了问题，就需要重新查找局域网中的主机地址
        /// UDP广播的方式来查找主机
        /// 只需要执行这个方法就可以：同步数据
        /// 收银机作为KDS主机的客户端，可以对KDS主机进行什么样的操作：
        /// 1、同步接单数据
        /// 2、同步出单数据
        /// </summary>
        public static void Exec()
        {
            // Exec may be the first call, so it starts the loop first; with no host known there is
            // nowhere to send, and it returns.
            Init();
            if (string.IsNullOrEmpty(hostIp))
            {
                return;
            }

            // If an upload is already pending, this call is dropped rather than queued, and a
            // later Exec picks up whatever orders remain.
            if (syncing)
            {
                return;
            }
            syncing = true;

            // 已出餐(待同步到接单收银机的数据)
            int versionType = CommCacheData.GetAppVersionType();

            // App use types for which finished orders are not reported back; any other version
            // type goes on to upload.
            var openVersion = new int[] {
                (int)APP_USE_TYPE.KDS主机用于寻找,
                (int)APP_USE_TYPE.KDS通过主机离线模式,
                (int)APP_USE_TYPE.KDS只有KDS展示功能,
                (int)APP_USE_TYPE.KDS通过局域网主机局域网订餐,
                (int)APP_USE_TYPE.KDS通过KDS主机模式,
                (int)APP_USE_TYPE.KDS主机用于发布离线数据
            };

            if (openVersion.Contains(versionType))
            {
                // KDS主机用于寻找,KDS通过主机离线模式版本，不需要反馈订单给接单机
                return;
            }

            // The upload runs on a pool thread so callers, including the search callbacks, are not
            // blocked. syncing is cleared once the upload returns.
            ThreadPool.QueueUserWorkItem((obj) =>
            {
                SyncKdsOrderDataExec();
                syncing = false;
            }, null);
        }

        private static void SyncKdsOrderDataExec()
        {
            try
            {
                // A null or empty list means no request is made.
                List<FinishOrder> finishOrders = KdsCacheData.GetFinishOrdersNeedSync();
                if (finishOrders == null || finishOrders.Count == 0)
                {
                    return;
                }
                WinFinishOrderReqData reqData = new WinFinishOrderReqData();
                reqData.appSn = Config.appSn;
                reqData.ip = localIp;
                reqData.finishOrders = finishOrders;

                // Blocks the pool thread on .Result for a POST with timeout argument 8000, sending
                // this register's appSn, local IP and the pending orders.
                string rspStr = HttpClientHelper.PostAsync($"http://{hostIp}:{hostPort}/syncorder", JsonConvert.SerializeObject(reqData), 8000).Result;
                // Only a reply that contains "resultCode" and carries code "000000" marks the
                // orders synced by orderNo. Any other reply leaves them pending for the next Exec.
                if (rspStr.IndexOf("resultCode") > -1)
                {
                    BaseRspData<Object> rspData = JsonConvert.DeserializeObject<BaseRspData<Object>>(rspStr);
                    if (rspData.resultCode == "000000")
                    {
                        // 成功同步数据
                        KdsCacheData.UpdateFinishOrdersSynced(finishOrders.Select(x => x.orderNo).ToList());
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, timeout and parse errors end here and are logged by message only, so
                // the orders stay pending.
                Log.Write(LogType.网络ERR, "KDSSync", ex.Message);
            }
        }

        private static void ThreadSyncKdsOrderDataHandler()
        {
            // The counter is incremented before the check, so starting at 1 it reaches 120 on the
            // 119th pass. It is then reset to 1, so the cleanup runs about every 119 × 30 s,
            // roughly an hour plus search time.
            int KdsClearTime = 1;
            while (true)
            {
                KdsClearTime++;
                if (KdsClearTime % 120 == 0)
                {
                    var versionType = CommCacheData.GetAppVersionType();
                    // Cached KDS data is cleared for every version type except 0 and 2; the
                    // counter resets either way.
                    if (versionType != 0 &&
                        versionType != 2)
                        KdsCacheData.ClearData();
                    KdsClearTime = 1;
                }

                FindKdsServiceAddress();

                //delay 30s
                Thread.Sleep(30000);
            }
        }

        private static void FindKdsServiceAddress()
        {
            if (string.IsNullOrEmpty(shopAppSn))
            {
                // shopAppSn不能为空
                return;
            }

            if (string.IsNullOrEmpty(hostIp))
            {
                // 先获取本机的IP地址
                if (string.IsNullOrEmpty(localIp))
                {
                    localIp = GetLocalIp();
                }

                if (string.IsNullOrEmpty(localIp))
                {
                    Log.Write(LogType.网络ERR, "接单收银机", "获取本机IP地址失败，无法进行局域网主机查找！");
                    return;
                }

                searchTimes++;

                // Keeps the text up to the last dot, so the ip values are that prefix plus 2 to
                // 254. The loop does not stop at a match, so every address in the range is probed
                // on each scan.
                string iphead = localIp.Substring(0, localIp.LastIndexOf('.') + 1);
                for (int i = 2; i < 255; i++)
                {
                    Task<string> rsp;
                    string ip = iphead + i;
                    var data = $"http://{ip}:{hostPort}/ping";
                    // During the first 14 scans, all 253 pings start at once with timeout 5000 and
                    // are judged in callbacks, so a match may set hostIp and call Exec after this
                    // method returns. Later scans use blocking pings with timeout 3000, so one
                    // pass can take up to 253 × 3000.
                    if (searchTimes < 15)
                    {
                        rsp = HttpClientHelper.GetAsync(data, 5000);//超时时间不能太长
                        rsp.GetAwaiter().OnCompleted(() =>
                        {
                            var httpRsp = CheckHostShopAppSn(rsp.Result);
                            if (httpRsp == 0)
                            {
                                hostIp = ip;
                                Log.Write(LogType.流程, "接单收银机", $"[{hostIp}]是接单收银机，已连接");
                                Exec();
                            }
                            else if (httpRsp == 1)
                            {
                                Log.Write(LogType.流程, "接单收银机", $"[{ip}]不是接单收银机，已忽略");
                            }
                            rsp.Dispose(); // 释放资源
                        });
                    }
                    else
                    {
                        var httpRsp = CheckHostShopAppSn(HttpClientHelper.Get(data, 3000));
                        if (httpRsp == 0)
                        {
                            hostIp = ip;
                            Log.Write(LogType.流程, "接单收银机", $"[{hostIp}]是接单收银机，已连接");
                            Exec();
                        }
                        else if (httpRsp == 1)
                        {
                            Log.Write(LogType.流程, "接单收银机", $"[{ip}]不是接单收银机，已忽略");
                        }
                    }
                }
                GC.Collect();
            }
            else
            {
                // 已连接，定时检查接单收银机是否在线
                int rspStatus = CheckHostShopAppSn(HttpClientHelper.Get($"http://{hostIp}:{hostPort}/ping", 3000));

                // A reachable register reporting a different shopAppSn is dropped at once, and the
                // next pass searches again.
                if (rspStatus == 1)
                {
                    Log.Write(LogType.流程, "接单收银机", $"[{hostIp}]不是接单收银机，准备重新查找主机");
                    errCount = 0;
                    hostIp = string.Empty;
                }

                // A reply without resultCode counts as a failure; errCount going 1, 2, 3, 4 drops
                // the host on the fourth failure, since 4 > 3.
                if (rspStatus == 2)
                {
                    errCount++;
                    if (errCount > 3)
                    {
                        Log.Write(LogType.流程, "接单收银机", $"[{hostIp}]已断开");
                        errCount = 0;
                        hostIp = string.Empty;
                    }
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Returns 0 when the reply has resultCode and its data equals shopAppSn, 1 when it has
        /// resultCode with another value, and 2 when the text lacks resultCode.
        /// </summary>
        private static int CheckHostShopAppSn(string rspStr)
        {
            if (rspStr.IndexOf("resultCode") > -1)
            {
                BaseRspData<String> rspData = JsonConvert.DeserializeObject<BaseRspData<String>>(rspStr);
                GetShopAppSn();
                if (rspData.data == shopAppSn)
                {
                    // 主机存在
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 2;
            }
        }

        private static void GetShopAppSn()
        {
            // The cached login is read only while shopAppSn is empty, and a missing cache_login
            // entry leaves it empty.
            if (!string.IsNullOrEmpty(shopAppSn))
            {
                return;
            }
            string cashierInfoStr = CommCacheData.getItem("cache_login");
            if (string.IsNullOrEmpty(cashierInfoStr))
            {
                return;
            }
            JObject cashier = JObject.Parse(cashierInfoStr);
            shopAppSn = cashier[("shopAppSn")].ToString();
        }

        /// <summary>
        /// Returns the first IPv4 address resolved for the host name, or an empty string, which
        /// FindKdsServiceAddress treats as failure.
        /// </summary>
        private static string GetLocalIp()
        {
            //获取本地的IP地址
            var localIPAddress = Dns.GetHostEntry(Dns.GetHostName())
                .AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            if (localIPAddress != null)
            {
                return localIPAddress.ToString();
            }
            return "";
        }
    }
}
