/*
 * Runs a WebSocket server for kitchen display clients and sends each connected client a bare
 * {type:1} message when a table's order list changes; the message carries no order data.
 * Connections live in a static list guarded by _socketLocker, with one per non-empty client IP,
 * and are pruned on close, on error, on a failed send or when CheckAndRestartWsServer finds them
 * unavailable. StartKDSNotifyService must run first, because the restart path reuses the address
 * it stores. Completing an order separately posts a signed request and writes the order number
 * into a local queue folder capped at 100 files.
 */
using System;
using System.Collections.Generic;
using Fleck;
using Newtonsoft.Json;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.Printer;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using Newtonsoft.Json.Linq;
using System.Text;

namespace CashRegisterAppMealService
{
    /// <summary>
    /// Holds an order together with the appSn and orderNo it belongs to; the static needPrints list
    /// holds instances of it.
    /// </summary>
    public class KDSOrderNeedPrint {
        public string appSn { get; set; }
        public string orderNo { get; set; }

        public KDSOrder order { get; set; }
    }
    public partial class KdsBusiness
    {
        #region 变量定义
        /// <summary>
        /// 打印队列
        /// </summary>
        private static List<KDSOrderNeedPrint> needPrints = new List<KDSOrderNeedPrint>();
        /// <summary>
        /// 打印锁
        /// </summary>
        private static object _locker = new object();
        /// <summary>
        /// 是否已经开启
        /// </summary>
        private static bool _started = false;

        /// <summary>
        /// 上次打印时间
        /// </summary>
        private static DateTime _printTm = new DateTime();
        
        /// <summary>
        /// 正在扫描中的桌台
        /// </summary>
        private static List<KdsOnLine> kdsList = new List<KdsOnLine>();


        /// <summary>
        /// Static, so all KdsBusiness instances share it. Socket callbacks and notify calls both
        /// read and change it, so every access in this code locks _socketLocker.
        /// </summary>
        private static List<IWebSocketConnection> Sockets = new List<IWebSocketConnection>();
        private static object _socketLocker = new object();

        #endregion


        
        /// <summary>
        /// Tells the remote service that an order is complete, then records the order number
        /// locally. With no cached login it returns before either step, so nothing is sent and no
        /// queue file is written.
        /// </summary>
        private void CompleteOrder(KDSOrderReqData req)
        {
            ///小票点击出餐时告知订单中心
            string cacheJson = CommCacheData.getItem("cache_login");
            if (string.IsNullOrEmpty(cacheJson))
            {
                return;
            }
            LoginInfo loginLocal = JsonConvert.DeserializeObject<LoginInfo>(cacheJson);

            KdsBinding item = new KdsBinding()
            {
                appSn = Config.appSn,
                cashierId = loginLocal.cashierId,
                channelType = Config.channelType,
                mchntCd = loginLocal.mchntCd,
                shopId = loginLocal.shopId,
                version = Config.version
            };

            // Keys are joined in alphabetical order and exclude version, systemType and appType.
            // The MAC over this string becomes the sign, so adding or reordering a key changes the
            // signature.
            String strSource = "appSn=" + item.appSn + "&cashierId=" + item.cashierId + "&channelType=" + item.channelType + "&mchntCd=" + item.mchntCd + "&orderNo=" + req.orderNo + "&shopId=" + item.shopId;
            item.orderNo = req.orderNo;
            item.sign = MacHelper.Mac(Config.termKey, strSource);
            item.version = Config.version;
            item.systemType = "WINDOWS";
            item.appType = "Casher";
            // Null fields are left out of the posted JSON, and the call waits at most 8000 ms. The
            // queue-file step below runs only after this call returns.
            new Request().Post(Config.url + "completeOrder.action", JsonConvert.SerializeObject(item,Formatting.None,new JsonSerializerSettings
            {   ///Ignore 忽略空字段
                NullValueHandling = NullValueHandling.Ignore
            }), timeout: 8000);

            // 本地出餐处理：将 orderNo 写入「离线出餐队列」文件
            try
            {
                string completeQueueDir = System.AppDomain.CurrentDomain.BaseDirectory + "kds_complete_queue";
                if (!System.IO.Directory.Exists(completeQueueDir)) System.IO.Directory.CreateDirectory(completeQueueDir);
                // The millisecond timestamp plus a GUID keeps names unique even when two
                // completions land in the same millisecond. A null orderNo is written as an empty
                // file.
                string fileName = System.IO.Path.Combine(completeQueueDir, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N") + ".dat");
                System.IO.File.WriteAllText(fileName, req.orderNo ?? string.Empty, System.Text.Encoding.UTF8);
                // 自动清理超过 100 个文件
                var files = System.IO.Directory.GetFiles(completeQueueDir, "*.dat");
                // Keeps only the newest 100 files by creation time. For example, with 103 files
                // the loop runs for i = 0..2 and deletes the three oldest.
                if (files.Length > 100)
                {
                    var all = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(
                        System.Linq.Enumerable.Select(files, f => new System.IO.FileInfo(f)),
                        fi => fi.CreationTime));
                    for (int i = 0; i < all.Length - 100; i++)
                    {
                        // A file that cannot be deleted is skipped silently, so the folder can
                        // stay above 100 until a later call.
                        try { all[i].Delete(); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                // File-system errors are logged and swallowed, so they never undo or interrupt the
                // completion that was already posted.
                Log.Write(LogType.ERROR, "CompleteOrder", ex.Message);
            }
        }

        #region KDS 指令 WebSocket
        /// <summary>
        /// 开启 KDS 指令 WebSocket 服务
        /// </summary>
        public static void StartKDSNotifyService(string ws)
        {
            _wsAddress = ws;
            // Replaces any earlier _wsServer reference. Each accepted connection gets the handlers
            // below.
            _wsServer = new WebSocketServer(ws, true);
            _wsServer.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    // Registering first drops any older connection from the same IP. The client is
                    // then told to refresh right away.
                    SocketsAdd(socket);
                    socket.Send("{type:1}");
                    Log.Write(LogType.INFO, "KDS已连接", socket.ConnectionInfo.ClientIpAddress);
                };
                socket.OnClose = () =>
                {
                    SocketsRemove(socket);
                    Log.Write(LogType.INFO, "KDS已断开", socket.ConnectionInfo.ClientIpAddress);
                };
                // 处理 WebSocket 连接错误
                socket.OnError = ex =>
                {
                    Log.Write(LogType.ERROR, "KDS_WebSocket_OnError", socket.ConnectionInfo.ClientIpAddress + " " + ex.Message);
                    // 清理失效连接
                    SocketsRemove(socket);
                    // Close may throw on an already broken connection. It is ignored because the
                    // socket has already left the list.
                    try { socket.Close(); } catch { }
                };
                // Incoming messages are ignored, so clients only receive refresh signals.
                socket.OnMessage = msg => { };
            });
        }
        /// <summary>
        /// 检查并重启 WebSocket 服务（防止服务变成"存根"）
        /// </summary>
        public static void CheckAndRestartWsServer()
        {
            try
            {
                // 检查服务是否在运行
                if (_wsServer == null || string.IsNullOrEmpty(_wsAddress))
                {
                    Log.Write(LogType.INFO, "KDS_WS_Check", "WebSocket服务未初始化，尝试重启");
                    if (!string.IsNullOrEmpty(_wsAddress))
                    {
                        StartKDSNotifyService(_wsAddress);
                    }
                    return;
                }
                
                // 清理失效连接
                lock (_socketLocker)
                {
                    // Iterates backwards so RemoveAt does not shift entries that have not been
                    // checked yet.
                    for (int i = Sockets.Count - 1; i >= 0; i--)
                    {
                        if (!Sockets[i].IsAvailable)
                        {
                            Log.Write(LogType.INFO, "KDS_WS_Check", "清理死连接: " + Sockets[i].ConnectionInfo.ClientIpAddress);
                            try { Sockets[i].Close(); } catch { }
                            Sockets.RemoveAt(i);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "KDS_WS_Check", ex.Message);
                // 如果检查失败，尝试重启服务
                try
                {
                    Log.Write(LogType.INFO, "KDS_WS_Check", "尝试重启WebSocket服务");
                    // Any exception during the check leads to a restart on the same stored
                    // address. A failing restart is logged rather than thrown.
                    StartKDSNotifyService(_wsAddress);
                }
                catch (Exception ex2)
                {
                    Log.Write(LogType.ERROR, "KDS_WS_Check_Restart", ex2.Message);
                }
            }
        }

        /// <summary>
        /// 桌台详情数据变化时触发
        /// </summary>
        public static void TableDetailChanged(string oldJson, string newJson)
        {
            try
            {
                if (string.IsNullOrEmpty(newJson))
                {
                    return;
                }

                // Identical JSON strings, including two identical non-empty ones, skip parsing
                // entirely.
                if (oldJson == newJson)
                {
                    return;
                }

                JToken newRoot = JToken.Parse(newJson);
                JToken newOrderList = newRoot["orderlist"];
                // New data without an orderlist never notifies, whatever the old data held.
                if (newOrderList == null)
                {
                    return;
                }

                JToken oldOrderList = null;
                if (!string.IsNullOrEmpty(oldJson))
                {
                    JToken oldRoot = JToken.Parse(oldJson);
                    oldOrderList = oldRoot["orderlist"];
                }

                // 仅 orderlist 中任意订单发生变化时才通知 KDS 刷新
                string oldOrderJson = oldOrderList == null ? "" : oldOrderList.ToString();
                string newOrderJson = newOrderList.ToString();
                if (oldOrderJson != newOrderJson)
                {
                    KDSNotifyBySockets();
                }
            }
            catch (Exception ex)
            {
                // Malformed JSON in either argument ends up here and sends no notification.
                Log.Write(LogType.ERROR, "TableDetailChanged", ex.Message);
            }
        }

        /// <summary>
        /// 发送KDS通知到所有连接的客户端
        /// </summary>
        public static void KDSNotifyBySockets(string skipIp = "")
        {
            List<IWebSocketConnection> wsList;
            lock (_socketLocker)
            {
                if (Sockets.Count == 0)
                {
                    return;
                }
                // Sends go to a snapshot taken under the lock, so slow or failing sends never hold
                // _socketLocker while connections open or close.
                wsList = new List<IWebSocketConnection>(Sockets);
            }

            List<IWebSocketConnection> deadSockets = new List<IWebSocketConnection>();
            
            for (int j = 0; j < wsList.Count; j++)
            {
                try
                {
                    // 检查连接状态
                    if (!wsList[j].IsAvailable)
                    {
                        deadSockets.Add(wsList[j]);
                        continue;
                    }

                    // An empty skipIp notifies every available client. Otherwise clients whose IP
                    // equals skipIp are left out.
                    if (!string.IsNullOrEmpty(skipIp) && skipIp == wsList[j].ConnectionInfo.ClientIpAddress)
                    {
                        continue;
                    }

                    wsList[j].Send("{type:1}");
                    Log.Write(LogType.INFO, "KDSNotify", wsList[j].ConnectionInfo.ClientIpAddress + " >{type:1}");
                }
                catch (Exception ex)
                {
                    // A send that throws marks the connection dead, and the loop continues with
                    // the remaining clients.
                    deadSockets.Add(wsList[j]);
                    Log.Write(LogType.ERROR, "KDSNotifyBySockets", ex.Message);
                }
            }
            
            // 清理死连接
            if (deadSockets.Count > 0)
            {
                lock (_socketLocker)
                {
                    // Removal happens after the loop, under the lock. A connection already removed
                    // by OnClose makes Remove a no-op.
                    foreach (var deadSocket in deadSockets)
                    {
                        try { deadSocket.Close(); } catch { }
                        Sockets.Remove(deadSocket);
                    }
                }
                Log.Write(LogType.INFO, "KDSNotifyBySockets", "清理死连接数=" + deadSockets.Count);
            }
        }

        /// <summary>
        /// Keeps at most one connection per non-empty client IP. A reconnecting client replaces its
        /// older entry, which is closed. Entries with an empty IP are never matched.
        /// </summary>
        private static void SocketsAdd(IWebSocketConnection socket)
        {
            lock (_socketLocker)
            {
                // Walks backwards because entries are removed during the loop.
                for (int i = Sockets.Count - 1; i > -1; i--)
                {
                    if (!string.IsNullOrEmpty(Sockets[i].ConnectionInfo.ClientIpAddress) && Sockets[i].ConnectionInfo.ClientIpAddress == socket.ConnectionInfo.ClientIpAddress)
                    {
                        IWebSocketConnection item = Sockets[i];
                        Sockets.RemoveAt(i);
                        try { item.Close(); } catch { }
                    }
                }

                // Removing before adding keeps a socket from appearing twice if OnOpen fires again
                // for it.
                Sockets.Remove(socket);
                Sockets.Add(socket);
            }
        }

        private static void SocketsRemove(IWebSocketConnection socket)
        {
            lock (_socketLocker)
            {
                // Removing a socket that is not in the list does nothing. This makes it safe for
                // OnClose and OnError to both call it.
                Sockets.Remove(socket);
            }
        }
        #endregion

        /// <summary>
        /// A fixed list of six goods-name strings, kept per instance.
        /// </summary>
        private string[] UnKdsGoodsName = new string[] { "时长费用", "服务费", "餐盒费", "配送费", "包装费", "押金" };

        /// <summary>
        /// A fixed list of six detail-type codes, matched by exact text.
        /// </summary>
        private string[] UnKdsDetailType = new string[] { "CUS_SERPEO", "CUS_SERFEE", "CUS_MINCOST", "CUS_TIMEFEE", "CUS_TAXFEE", "CUS_PLATFORM" };
    }
}
