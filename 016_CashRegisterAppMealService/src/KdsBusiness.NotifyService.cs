/*
 * Runs a Fleck WebSocket server that KDS clients connect to, and keeps a lock-guarded list of live
 * connections with at most one per client IP. It pushes "{type:1}" to prompt clients to re-query
 * when the table header's order list changes, or sends given data to a single IP. It also reports
 * KDS binding and order completion to the backend through MAC-signed HTTP posts, and records each
 * completed order number as a file in a capped local queue folder. StartKDSNotifyService must run
 * before any notification can reach a client, and CheckAndRestartWsServer can be called on a timer
 * to restart the server or prune dead connections. Static state shared across calls: kdsList,
 * Sockets (guarded by _socketLocker) and the _wsServer/_wsStarted/_wsAddress trio.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.MealClusterService.Components.TransData;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Fleck;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.Common.TransData.KDS.Models;

namespace CashRegisterAppMealService
{
    public partial class KdsBusiness
    {
        public static List<CashRegisterApp.Common.Entity.KdsPrintDto> KdsPrintList { get; set; } = new List<CashRegisterApp.Common.Entity.KdsPrintDto>();


        #region 3.0.0 KDS打印改造
        private static List<KDSOrderNeedPrint> needPrints = new List<KDSOrderNeedPrint>();
        private static object _locker = new object();
        private static object _printLocker = new object();

        /// <summary>
        /// 监控KDS连接情况
        /// </summary>
        /// <param name="kdsSn"></param>
        /// <param name="ip"></param>
        public void CheckKdsBindingAction(string kdsSn, string ip)
        {
            // When no synced entry exists for this kdsSn, the whole list is rebuilt from the
            // cached "kdsPrintCfg" device config, with every device marked synced; if that cache
            // is empty the list is left as it was.
            if (kdsList.Where(e => e.kdsSn == kdsSn && e.syncFlag).Count() == 0)
            {
                string temp = CommCacheData.getItem("kdsPrintCfg");
                if (!String.IsNullOrEmpty(temp))
                {
                    List<KdsDevice> list = JsonConvert.DeserializeObject<List<KdsDevice>>(temp);
                    // Rebuilding replaces the old list, so runtime ip and updateTm values on
                    // earlier entries are lost.
                    kdsList = new List<KdsOnLine>();
                    foreach (var item in list)
                    {
                        kdsList.Add(new KdsOnLine() { kdsSn = item.tmSerialNo, syncFlag = true });
                    }
                }
            }

            // Every entry matching kdsSn gets its last-seen time and IP refreshed; the method
            // returns at the first synced match, so the binding request below goes out only for a
            // device that is absent from the list or matched only by unsynced entries.
            for (int i = 0; i < kdsList.Count; i++)
            {
                if (kdsList[i].kdsSn == kdsSn)
                {
                    kdsList[i].updateTm = DateTime.Now;
                    kdsList[i].ip = ip;

                    // 如果已同步，则跳出
                    if (kdsList[i].syncFlag)
                    {
                        return;
                    }
                }
            }

            // Without a cached login there is nothing to sign the request with, so the method
            // returns quietly.
            string loginJson = CommCacheData.getItem("cache_login");
            if (string.IsNullOrEmpty(loginJson))
            {
                return;
            }
            var login = JsonConvert.DeserializeObject<LoginInfo>(loginJson);

            var req = new KdsBinding()
            {
                appSn = Config.appSn,
                cashierId = login.cashierId,
                channelType = Config.channelType,
                mchntCd = login.mchntCd,
                shopId = login.shopId,
                version = Config.version,
            };

            // The signed string covers exactly these five fields in alphabetical key order; kdsSn,
            // ip, the bind flags and the type fields set after the MAC is computed are sent in the
            // body but are outside the signature.
            string signtemp = "appSn=" + req.appSn +
                "&cashierId=" + req.cashierId +
                "&channelType=" + req.channelType +
                "&mchntCd=" + req.mchntCd +
                "&shopId=" + req.shopId;

            req.sign = MacHelper.Mac(Config.termKey, signtemp);

            req.kdsSn = kdsSn;
            req.bindToMer = true;
            req.bindToShop = true;
            req.ipAddrees = ip;
            req.version = Config.version;
            req.systemType = "WINDOWS";
            req.appType = "Casher";
            var rs = new Request();
            // The Post result is discarded, so a failed binding is not reported to the caller;
            // null properties are left out of the JSON body.
            rs.Post(Config.url + "checkKdsBinding.action", JsonConvert.SerializeObject(req, Formatting.None, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            }), 8000, "");
        }

        /// <summary>
        /// 订单完成
        /// </summary>
        /// <param name="req"></param>
        private void CompleteOrder(KDSOrderReqData req)
        {
            // Completion is reported only when a cached login exists; otherwise neither the post
            // nor the queue file below happens.
            string temp = CommCacheData.getItem("cache_login");
            if (string.IsNullOrEmpty(temp))
            {
                return;
            }

            var login = JsonConvert.DeserializeObject<LoginInfo>(temp);
            var reqInfo = new KdsBinding()
            {
                appSn = Config.appSn,
                cashierId = login.cashierId,
                channelType = Config.channelType,
                mchntCd = login.mchntCd,
                shopId = login.shopId,
                version = Config.version,
            };

            // orderNo is placed between mchntCd and shopId, which keeps the signed keys in
            // alphabetical order.
            string signtemp = "appSn=" + reqInfo.appSn +
                "&cashierId=" + reqInfo.cashierId +
                "&channelType=" + reqInfo.channelType +
                "&mchntCd=" + reqInfo.mchntCd +
                "&orderNo=" + req.orderNo +
                "&shopId=" + reqInfo.shopId;

            reqInfo.orderNo = req.orderNo;
            reqInfo.sign = MacHelper.Mac(Config.termKey, signtemp);
            reqInfo.version = Config.version;
            reqInfo.systemType = "WINDOWS";
            reqInfo.appType = "Casher";

            var rs = new Request();
            rs.Post(Config.url + "completeOrder.action", JsonConvert.SerializeObject(reqInfo, Formatting.None, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            }), 8000, "");


            // 订单完成操作记录
            // 将订单号写入本地队列文件
            try
            {
                // Queue files are written only after the post returns, whatever the post's
                // outcome.
                var queueDir = AppDomain.CurrentDomain.BaseDirectory + "kds_complete_queue";
                if (!System.IO.Directory.Exists(queueDir)) System.IO.Directory.CreateDirectory(queueDir);
                // File names start with a millisecond timestamp (yyyyMMddHHmmssfff) and end with a
                // GUID, so two completions in the same millisecond still get separate files.
                var tmpFile = System.IO.Path.Combine(queueDir, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N") + ".dat");
                // A null order number produces an empty file rather than an exception.
                System.IO.File.WriteAllText(tmpFile, req.orderNo ?? string.Empty, System.Text.Encoding.UTF8);
                // 限制最多保留 100 个队列文件，超过自动删除最早的多余文件
                var files = System.IO.Directory.GetFiles(queueDir, "*.dat");
                // The count includes the file just written. For example, with 103 files they are
                // sorted oldest-first by creation time and the first 3 are deleted; a failed
                // delete is swallowed so the rest are still tried.
                if (files.Length > 100)
                {
                    var fis = files.Select(f => new System.IO.FileInfo(f)).OrderBy(fi => fi.CreationTime).ToArray();
                    int toDelete = fis.Length - 100;
                    for (int k = 0; k < toDelete; k++)
                    {
                        try { fis[k].Delete(); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any file-system error is only logged; the completion post above has already been
                // sent.
                CashRegisterApp.Common.LogManager.Log.Write(LogType.Error, "CompleteOrder", ex.Message);
            }
        }
        #endregion

        #region KDS推送到客户端

        private string[] UnKdsGoodsName = new string[] { "时长费用", "服务费", "餐盒费","配送费", "包装费", "押金", "批量销账", "餐具" };
        private string[] UnKdsDetailType = new string[] { "CUS_SERPEO", "CUS_SERFEE", "CUS_MINCOST", "CUS_TIMEFEE", "CUS_TAXFEE", "CUS_PLATFORM", "CUS_NEW_TAXFEE", "WIP_ZERO_GOODS", "STANDARD_GOODS", "CUS_SURCHARGE" , "CUS_PACKING_FEE", "GOODS_SERVICE_TIP", "CUS_SERVICE_FEE" };

        private static List<KdsOnLine> kdsList = new List<KdsOnLine>();
        private static string _lastPrintJsonStr = string.Empty;

        /// <summary>
        /// WebSocketServer：类似于服务端
        /// </summary>
        private static WebSocketServer _wsServer;
        /// <summary>
        /// WebSocketServer参数：websocket通讯地址
        /// </summary>
        private static string _wsAddress;
        /// <summary>
        /// 标记：websocket通讯服务是否启动
        /// </summary>
        private static bool _wsStarted;
        /// <summary>
        /// Disposes any existing server and waits 500 ms before binding the address again. It then
        /// registers connection handlers and marks the service started only after Start returns. If
        /// Start throws, _wsServer stays null and _wsStarted stays false, which lets
        /// CheckAndRestartWsServer retry later.
        /// </summary>
        public static void StartKDSNotifyService(string ws)
        {
            // 确保先停止旧服务（如果正在运行）
            try
            {
                if (_wsServer != null)
                {
                    Log.Write(LogType.KDS, "KDS_WS_Start", "正在清理旧的WebSocket服务实例...");
                    _wsServer.Dispose();
                    Thread.Sleep(500); // 等待端口释放
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "KDS_WS_Start", $"清理旧WebSocket实例异常: {ex.Message}");
            }

            // State is reset before the new server is created, so a failing Start leaves the
            // service recorded as not running.
            _wsServer = null;
            _wsStarted = false;
            _wsAddress = ws;

            Log.Write(LogType.KDS, "KDS_WS_Start", $"正在创建WebSocket服务，地址=[{ws}]");

            var server = new WebSocketServer(ws, true);
            server.Start(socket =>
            {
                // A new client is registered, replacing any earlier connection from the same IP,
                // and is sent "{type:1}" at once so it fetches current data without waiting for a
                // change.
                socket.OnOpen = () =>
                {
                    // kds新连接的话，更新Socket列表
                    SocketsAdd(socket);
                    socket.Send("{type:1}");
                    Log.Write(LogType.KDS, "KDS已连接", $"{socket.ConnectionInfo.ClientIpAddress}");
                };

                socket.OnClose = () =>
                {
                  SocketsRemove(socket);
                  Log.Write(LogType.KDS, "KDS已断开", $"{socket.ConnectionInfo.ClientIpAddress}");
                };

                // Removing and closing a faulted connection keeps later broadcasts from sending to
                // it.
                socket.OnError = (ex) =>
                {
                    // 出错时也更新Socket列表，防止推送到失效连接
                    Log.Write(LogType.Error, "KDS_WebSocket_OnError", $"{socket.ConnectionInfo.ClientIpAddress} {ex.Message}");
                    SocketsRemove(socket);
                    try
                    {
                        socket.Close(); // 确保关闭异常连接
                    }
                    catch { }
                };

                // Messages from clients are ignored; this channel only carries pushes to clients.
                socket.OnMessage = (msg) =>
                {
                };
            });

            // 等待服务器完全启动
            Thread.Sleep(100);
            
            // The server is stored only after Start has returned without throwing.
            _wsServer = server;
            _wsStarted = true;
            Log.Write(LogType.KDS, "KDS_WS_Start", $"WebSocket服务启动成功");
        }

        /// <summary>
        /// 停止KDS服务
        /// </summary>
        public static void StopKDSNotifyService()
        {
            try
            {
                // The finally block nulls the server even if Dispose throws, so a later check
                // always sees the service as stopped and restarts it.
                _wsStarted = false;
                if (_wsServer != null)
                {
                    _wsServer.Dispose();
                }
            }
            catch
            {
                // 忽略停止异常
            }
            finally
            {
                _wsServer = null;
            }
        }

        /// <summary>
        /// 检查并重启WebSocket服务 (可由外部定时调用)
        /// </summary>
        public static void CheckAndRestartWsServer()
        {
            // A restart is attempted when any of the three values shows the service is down;
            // otherwise the running server only has its dead connections pruned.
            if (!_wsStarted || _wsServer == null || string.IsNullOrEmpty(_wsAddress))
            {
                Log.Write(LogType.KDS, "KDS_WS_Check", "WebSocket服务未初始化，尝试重启");
                
                // 若地址为空，尝试获取默认地址
                if (string.IsNullOrEmpty(_wsAddress))
                {
                    try
                    {
                        string ip = KdsService.GetLocalIp();
                        // With no remembered address, the default is port 9691 on the local IP,
                        // falling back to loopback if the IP lookup throws.
                        _wsAddress = "ws://" + ip + ":9691";
                    }
                    catch
                    {
                        _wsAddress = "ws://127.0.0.1:9691";
                    }
                }

                try
                {
                    // A failed start throws into the catch below, which keeps _wsStarted false so
                    // the next timed call tries again.
                    StartKDSNotifyService(_wsAddress);
                    Log.Write(LogType.KDS, "KDS_WS_Check", "WebSocket服务重启成功");
                }
                catch (Exception ex)
                {
                    // 重启失败，保持未启动状态，等待下次重试
                    _wsStarted = false;
                    Log.Write(LogType.Error, "KDS_WS_Check_Restart", $"WebSocket服务重启失败: {ex.Message}");
                }
            }
            else
            {
                // 定期清理死连接
                try
                {
                    lock (_socketLocker)
                    {
                        // Iterating backwards lets RemoveAt drop items without shifting entries
                        // that have not been visited yet.
                        for (int i = Sockets.Count - 1; i >= 0; i--)
                        {
                            if (!Sockets[i].IsAvailable)
                            {
                                Log.Write(LogType.KDS, "KDS_WS_Check", "清理死连接: " + Sockets[i].ConnectionInfo.ClientIpAddress);
                                try
                                {
                                    Sockets[i].Close();
                                }
                                catch { }
                                Sockets.RemoveAt(i);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "KDS_WS_Clean", "死连接清理异常: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// KDS连接集合锁
        /// </summary>
        private static object _socketLocker = new object();

        /// <summary>
        /// Order_页面监控表头变化
        /// </summary>
        /// <param name="oldJson">表头旧数据</param>
        /// <param name="newJson">表头新数据</param>
        public static void TableDetailChanged(string oldJson, string newJson)
        {
            try
            {
                // Empty new data or an identical raw JSON string means nothing to push.
                if(string.IsNullOrEmpty(newJson))
                {
                    return;
                }
                if (oldJson == newJson)
                {
                    return;
                }
                // Only the "orderlist" property decides whether clients are notified; changes
                // elsewhere in the header are ignored, and a header without it triggers nothing.
                var newOrderList = JToken.Parse(newJson)["orderlist"];
                if(newOrderList == null)
                {
                    return;
                }
                // A missing old list compares as "", so any present new list differs. For example,
                // old JSON with no orderlist and new "orderlist": [] gives "" versus "[]", and
                // clients are notified.
                var oldOrderList = string.IsNullOrEmpty(oldJson) ? null : JToken.Parse(oldJson)["orderlist"];
                string oldS = oldOrderList != null ? oldOrderList.ToString() : "";
                string newS = newOrderList.ToString();
                if (oldS == newS)
                {
                    return;
                }
                KDSNotifyBySockets();
            }
            catch (Exception ex)
            {
                // Parse errors are logged and no notification is sent.
                CashRegisterApp.Common.LogManager.Log.Write(LogType.Error, "TableDetailChanged", ex.Message);
            }
        }

        /// <summary>
        /// 通过websocket通知KDS重新查询数据
        /// skipIp：跳过来源KDS
        /// </summary>
        public static void KDSNotifyBySockets(string skipIp = "")
        {
            // 在锁内备份一份连接列表，避免发送时间过长导致堵塞
            List<IWebSocketConnection> sockets;
            // A snapshot is taken under the lock so that slow Send calls do not block SocketsAdd
            // or SocketsRemove.
            lock (_socketLocker)
            {
                if (Sockets.Count == 0)
                    return;
                sockets = new List<IWebSocketConnection>(Sockets);
            }

            var deadSockets = new List<IWebSocketConnection>();

            for (int i = 0; i < sockets.Count; i++)
            {
                try
                {
                    // Unavailable connections are collected for removal instead of being sent to.
                    if (!sockets[i].IsAvailable)
                    {
                        deadSockets.Add(sockets[i]);
                        continue;
                    }
                    // 跳过来源KDS
                    if (!string.IsNullOrEmpty(skipIp) && skipIp == sockets[i].ConnectionInfo.ClientIpAddress)
                    {
                        continue;
                    }
                    // Connections whose IP equals skipIp were skipped above; an empty skipIp sends
                    // to every available connection.
                    sockets[i].Send("{type:1}");
                    Log.Write(LogType.KDS, "KDSNotify", $"{sockets[i].ConnectionInfo.ClientIpAddress} >{{type:1}}");                   
                }
                catch (Exception ex)
                {
                    // A connection whose Send throws is treated as dead and removed after the
                    // loop.
                    deadSockets.Add(sockets[i]);
                    Log.Write(LogType.Error, "KDSNotifyBySockets", $"{ex.Message}");
                }
            }
            
            // 清理发送失败的死连接
            if (deadSockets.Count > 0)
            {
                // Removal is by reference, so a socket that OnClose has already removed is a no-op
                // here.
                lock (_socketLocker)
                {
                    foreach (var deadSocket in deadSockets)
                    {
                        try { deadSocket.Close(); } catch { }
                        Sockets.Remove(deadSocket);
                    }
                }
                Log.Write(LogType.KDS, "KDSNotifyBySockets", $"清理死连接数={deadSockets.Count}");
            }
        }

        /// <summary>
        /// 单点推送
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="data"></param>
        public static void KDSNotifyByPrint(string ip, string data)
        {
            // Sends data to every available connection whose client IP equals ip; unlike the
            // broadcast, send failures are only logged and the connection is kept in the list.
            List<IWebSocketConnection> sockets;
            lock (_socketLocker)
            {
                if (Sockets.Count == 0)
                    return;
                sockets = new List<IWebSocketConnection>(Sockets);
            }

            for (int i = 0; i < sockets.Count; i++)
            {
                try
                {
                    if (ip == sockets[i].ConnectionInfo.ClientIpAddress && sockets[i].IsAvailable)
                    {
                        sockets[i].Send(data);
                        Log.Write(LogType.KDS, "KDSNotify", $"{sockets[i].ConnectionInfo.ClientIpAddress} >{data}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "KDSNotifyByPrint", $"{ex.Message}");
                }
            }
        }

        public static bool CheckVersion1(BaseReqData req)
        {
            // string.CompareTo compares character by character, not numerically: "1.5.0" sets the
            // flag true, while "2.0.0" and "2.1.0" set it false, and a null version compares as
            // greater-than, which also yields true. The flag is static, so the last client checked
            // decides it for all callers.
            KDSVersion1 = "2.0.0".CompareTo(req.version) > 0;
            return KDSVersion1;
        }
        /// <summary>
        /// Returns the value stored by the last CheckVersion1(req) call, which is false until the
        /// first such call.
        /// </summary>
        public static bool CheckVersion1()
        {
            return KDSVersion1;
        }
        /// <summary>
        /// KDS客户端版本是否低于2.0.0
        /// </summary>
        private static bool KDSVersion1 = false;

        /// <summary>
        /// KDS已连接客户端集合
        /// </summary>
        private static List<IWebSocketConnection> Sockets = new List<IWebSocketConnection>();

        /// <summary>
        /// 添加一个kds客户端到集合
        /// </summary>
        /// <param name="socket"></param>
        private static void SocketsAdd(IWebSocketConnection socket)
        {
            // Keeps at most one connection per non-empty client IP; the older connection is
            // removed from the list before it is closed, so the list never holds it after this
            // point.
            lock (_socketLocker)
            {
                // 如果已连接当前IP的客户端，则关闭旧连接
                for (int i = Sockets.Count - 1; i > -1; i--)
                {
                    if (!string.IsNullOrEmpty(Sockets[i].ConnectionInfo.ClientIpAddress) && Sockets[i].ConnectionInfo.ClientIpAddress == socket.ConnectionInfo.ClientIpAddress)
                    {
                        var item = Sockets[i];
                        Sockets.RemoveAt(i);
                        try { item.Close(); } catch { } // 关闭旧的客户端连接
                    }
                }
                // Removing before adding ensures the socket appears once even if it was already in
                // the list.
                Sockets.Remove(socket);
                Sockets.Add(socket);
            }
        }

        /// <summary>
        /// 从集合删除一个kds客户端
        /// </summary>
        /// <param name="socket"></param>
        private static void SocketsRemove(IWebSocketConnection socket)
        {
            lock (_socketLocker)
            {
                Sockets.Remove(socket);
            }
        }
        #endregion
    }


    /// <summary>
    /// Carries an order's print state, with per-detail print flags in operateDetailNos; canPrint is
    /// a string, not a bool.
    /// </summary>
    public class KDSOrderNeedPrint
    {
        public string appSn { get; set; }
        public string orderNo { get; set; }
        /// <summary>
        /// 已经成功打印的明细
        /// </summary>
        public KDSOrder order { get; set; }
        /// <summary>
        /// <para>打印类型：AUTO-自动打印</para>
        /// <para>MANUAL-手动打印; 默认为AUTO</para>
        /// </summary>
        public string printType { get; set; }
        public string canPrint { get; set; }
        public List<KDSOrderPrintOperateDetailNo> operateDetailNos { get; set; }
    }

    /// <summary>
    /// Identifies one order detail by its own number and its third-party number, together with that
    /// detail's print flag.
    /// </summary>
    public class KDSOrderPrintOperateDetailNo
    {
        public string detailNo { get; set; }
        public string thirdDetailNo { get; set; }
        public string canPrint { get; set; }
    }


    /// <summary>
    /// 订单信息通知
    /// </summary>
    public class NotifyOrderInfoBean
    {
        /// <summary>
        /// 订单打印请求接口渠道类型  选填：WARE-POS自研、WL-微邻服务API
        /// </summary>
        public string channelType { get; set; }
        public string mealCode { get; set; }
        public string orderNo { get; set; }
        /// <summary>
        /// <para>订单状态</para>
        /// <para>TO_BE_ORDER-待下单, PAY_SUCC-已支付, COMPLETED-已完成, CANCELLED-已取消, GOODS_CANCELLED-商品撤销, PART_REFUNED-部分退款, ALL_REFUNED-全部退款</para>
        /// </summary>
        public string status { get; set; }
    }
}
