/*
 * Serves a pickup-number display over TCP. It keeps an in-memory list of orders, turns it into one
 * JSON snapshot with a waiting list and a pickup list, and writes that snapshot to every connected
 * client. Initialize stores display settings; only its first call starts an accept thread, an
 * 8-second resend thread and a watcher on the kds_complete_queue folder. CallMealMessage replaces
 * or merges orders into allList. A .dat file dropped into the queue folder names an order number;
 * that order is moved to status "05" and pushed with a voice-call payload through SendVoicecall.
 * _locker guards allList and _sendLocker guards the client list and the shared orderBean;
 * SetCallMealMessage takes _locker while its callers hold _sendLocker, so locks are always taken
 * in that order.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CashRegisterApp.Common.FileWatchEvent
{
    public class CallMealCodeService
    {
        private static Socket serverSocket;
        /// <summary>
        /// Set by the first Initialize call so the threads and the folder watcher are started once;
        /// later calls still replace the settings.
        /// </summary>
        private static bool _Inited = false;
        /// <summary>
        /// Accepted client sockets, read and changed under _sendLocker; entries whose Connected
        /// turns false are closed and removed during the next push.
        /// </summary>
        private static List<Socket> clientSocketList = new List<Socket>();
        private static Thread ThreadSocketService = null;
        private static Thread ThreadSendMessage = null;

        /// <summary>
        /// The single snapshot object reused for every push; SetCallMealMessage clears and refills
        /// its lists in place and returns this same instance.
        /// </summary>
        private static NotifyOrderBean orderBean = null;
        /// <summary>
        /// Current orders shared by CallMealMessage, SetCallMealMessage and ProcessQueueFile,
        /// guarded by _locker.
        /// </summary>
        private static List<NotifyOrderInfo> allList = new List<NotifyOrderInfo>();
        /// <summary>
        /// Multiplied by the total item count of waiting orders to give waitTime in each snapshot.
        /// </summary>
        private static int _productTimePerOrder = 1;
        /// <summary>
        /// Display settings parsed from the JSON given to Initialize; stays null when none were
        /// given, and then snapshots keep their title and advert fields unchanged.
        /// </summary>
        private static NotifyOrderBean _params = null;
        private static readonly object _locker = new object();
        private static readonly object _sendLocker = new object();

        public static readonly string KdsCompleteQueueDir = AppDomain.CurrentDomain.BaseDirectory + "kds_complete_queue";

        /// <summary>
        /// Can be called repeatedly: the production time and settings are replaced each time and
        /// show up in the next snapshot, but threads and the watcher start only on the first call.
        /// </summary>
        public static void Initialize(int productTimePerOrder, string paramsStr = "")
        {
            _productTimePerOrder = productTimePerOrder;
            if (!string.IsNullOrEmpty(paramsStr))
            {
                _params = JsonConvert.DeserializeObject<NotifyOrderBean>(paramsStr);
                string advertUrlStr = _params.advertUrlList != null && _params.advertUrlList.Count > 0 ? string.Join(",", _params.advertUrlList) : "";
                Log.Write(LogType.INFO, "叫号宝", $"单品制作时间[{productTimePerOrder}]，等待中标题[{_params.workListTitle}]，请取餐标题[{_params.getListTitle}]，广告图[{advertUrlStr}]，完成单超时时间[{_params.expireTime}]");
                if (_params.jhbAdvertList != null && _params.jhbAdvertList.Count > 0)
                {
                    Log.Write(LogType.INFO, "叫号宝广告配置", JsonConvert.SerializeObject(_params.jhbAdvertList));
                }
            }
            else
            {
                Log.Write(LogType.INFO, "叫号宝", "单品制作时间[" + productTimePerOrder + "]");
            }
            // Settings are stored before this check, so a second call only changes what later
            // pushes contain.
            if (_Inited) return;
            _Inited = true;

            ThreadSocketService = new Thread(ThreadSocketServiceHandler);
            ThreadSocketService.IsBackground = true;
            ThreadSocketService.Priority = ThreadPriority.Lowest;
            ThreadSocketService.Start();

            ThreadSendMessage = new Thread(ThreadSendMessageHandler);
            ThreadSendMessage.IsBackground = true;
            ThreadSendMessage.Priority = ThreadPriority.Lowest;
            ThreadSendMessage.Start();

            StartWatch();
        }

        /// <summary>
        /// The message is a JSON array of orders. A single-element array is an upsert by orderNo;
        /// any other length, including an empty array, replaces allList entirely. Example: allList
        /// holds A and B; [B'] replaces B in place, [C] appends C, [A, C] leaves exactly A and C.
        /// Nothing is sent from here; the change reaches clients on the next push from the resend
        /// thread, a new connection or a queue file. A JSON parse error is thrown before the try
        /// block, so it reaches the caller.
        /// </summary>
        public static void CallMealMessage(string message)
        {
            Log.Write(LogType.INFO, "叫号宝", "CallMealMessage:" + message);

            List<NotifyOrderInfo> paramList = JsonConvert.DeserializeObject<List<NotifyOrderInfo>>(message);

            try
            {
                lock (_locker)
                {
                    if (paramList.Count != 1)
                    {
                        allList = paramList;
                    }
                    else
                    {
                        bool flag = false;
                        for (int i = 0; i < allList.Count; i++)
                        {
                            if (allList[i].orderNo == paramList[0].orderNo)
                            {
                                allList[i] = paramList[0];
                                flag = true;
                                break;
                            }
                        }
                        if (!flag)
                        {
                            allList.Add(paramList[0]);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(LogType.INFO, "叫号宝", "CallMealMessageError:" + ex.Message);
            }
        }

        /// <summary>
        /// Binds a TCP listener on all interfaces at the cmcsPort value from saas_cfg.ini,
        /// defaulting to 46969, with a backlog of 10. Each accepted client is added to the list and
        /// triggers an immediate push. Any exception, such as a port already in use or a
        /// non-numeric port, is logged and ends this thread, after which no new clients are
        /// accepted.
        /// </summary>
        private static void ThreadSocketServiceHandler()
        {
            try
            {
                string ip = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini").ReadIniFile("saas", "cmcsIp");
                if (string.IsNullOrEmpty(ip))
                {
                    GetLocalIp();
                }
                string port = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini").ReadIniFile("saas", "cmcsPort");
                if (string.IsNullOrEmpty(port))
                {
                    port = "46969";
                }
                IPEndPoint iep = new IPEndPoint(IPAddress.Any, Convert.ToInt32(port));
                serverSocket = new Socket(iep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                serverSocket.Bind(iep);
                serverSocket.Listen(10);

                while (true)
                {
                    Socket client = serverSocket.Accept();
                    lock (_sendLocker)
                    {
                        if (!clientSocketList.Contains(client))
                        {
                            clientSocketList.Add(client);
                        }
                    }
                    IPEndPoint remoteendpoint = (IPEndPoint)client.RemoteEndPoint;
                    Log.Write(LogType.INFO, "叫号宝", "[" + remoteendpoint.Address.ToString() + "] Connected");
                    // Pushes the current snapshot to every client, not just the one that
                    // connected, so the new screen gets data without waiting up to 8 seconds.
                    SendExec();
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "叫号宝", ex.Message);
            }
        }

        /// <summary>
        /// Resends the snapshot every 8 seconds so screens pick up changes made by CallMealMessage,
        /// which never sends by itself.
        /// </summary>
        private static void ThreadSendMessageHandler()
        {
            while (true)
            {
                SendExec();
                Thread.Sleep(8000);
            }
        }

        /// <summary>
        /// Rebuilds the snapshot and writes it as UTF-8 JSON to each client. The loop runs
        /// backwards so RemoveAt does not skip the next entry. A socket that reports not connected
        /// is shut down and removed. A failed Send is only logged and the socket stays until
        /// Connected turns false.
        /// </summary>
        private static void SendExec()
        {
            if (clientSocketList == null || clientSocketList.Count == 0)
            {
                return;
            }
            lock (_sendLocker)
            {
                // Created with empty lists the first time only, because SetCallMealMessage calls
                // Clear on these lists and fills them instead of creating new ones.
                if (orderBean == null)
                {
                    orderBean = new NotifyOrderBean
                    {
                        workList = new List<NotifyOrderInfoBean>(),
                        getList = new List<NotifyOrderInfoBean>(),
                        jhbAdvertList = new List<AdvertInfo>(),
                    };
                }
                orderBean = SetCallMealMessage();
                // SendVoicecall sets voiceCallInfo on the same shared object; clearing it here
                // stops periodic pushes from repeating the last voice call.
                orderBean.voiceCallInfo = null;
                string message = JsonConvert.SerializeObject(orderBean);

                for (int i = clientSocketList.Count - 1; i > -1; i--)
                {
                    try
                    {
                        if (!clientSocketList[i].Connected)
                        {
                            clientSocketList[i].Shutdown(SocketShutdown.Both);
                            clientSocketList[i].Close();
                            clientSocketList[i].Dispose();
                            clientSocketList.RemoveAt(i);
                            continue;
                        }
                        Log.Write(LogType.INFO, "_CallMealMessage", message);
                        if (string.IsNullOrEmpty(message)) continue;
                        // UTF-8 keeps non-ASCII text in titles or meal codes. Messages
                        // have no delimiter, so screens must split the JSON stream themselves.
                        byte[] data = Encoding.UTF8.GetBytes(message);
                        clientSocketList[i].Send(data, data.Length, SocketFlags.None);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(LogType.INFO, "Exception", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the snapshot from allList. Orders with status "03" become workList and orders
        /// with status "05" become getList, both sorted newest updateTm first. updateTm is compared
        /// as a string, which orders by time only because of the "yyyy-MM-dd HH:mm:ss" layout.
        /// Example: productTimePerOrder 2 and two waiting orders with totalNumber 3 and 1 give
        /// workUnitCount 4, workOrderCount 2 and waitTime 8.
        /// </summary>
        private static NotifyOrderBean SetCallMealMessage()
        {
            lock (_locker)
            {
                var list1 = allList.Where(e => e.status == "03").ToList();
                list1.Sort(new Comparison<NotifyOrderInfo>((a, b) => { return b.updateTm.CompareTo(a.updateTm); }));

                var list2 = allList.Where(e => e.status == "05").ToList();
                // An expireTime of "0" or text that int.Parse rejects leaves expireMinute at 0,
                // and then no expiry filter is applied.
                if (_params != null && !string.IsNullOrEmpty(_params.expireTime) && _params.expireTime.CompareTo("0") > 0)
                {
                    int expireMinute = 0;
                    try
                    {
                        expireMinute = int.Parse(_params.expireTime);
                    }
                    catch (Exception ex) { }
                    if (expireMinute > 0)
                    {
                        DateTime dt = DateTime.Now;
                        dt = dt.AddMinutes(0 - expireMinute);
                        string sCompareTime = dt.ToString("yyyy-MM-dd HH:mm:ss");
                        // Keeps only pickup orders updated strictly after the cutoff. Example:
                        // expireTime "30" at 12:40:00 gives a cutoff of 12:10:00, so 12:09:59 and
                        // 12:10:00 are dropped and 12:10:01 is kept.
                        list2 = list2.Where(e => sCompareTime.CompareTo(e.updateTm) < 0).ToList();
                    }
                }
                list2.Sort(new Comparison<NotifyOrderInfo>((a, b) => { return b.updateTm.CompareTo(a.updateTm); }));
                // getList is already sorted newest first, so the cap keeps the 20 most recent
                // pickup orders.
                if (list2.Count > 20)
                {
                    list2 = list2.Take(20).ToList();
                }

                orderBean.workList.Clear();
                orderBean.workUnitCount = 0;
                for (int i = 0; i < list1.Count; i++)
                {
                    orderBean.workUnitCount += list1[i].totalNumber;
                    // Only workList entries carry isTakeOut; getList entries leave it at its
                    // default.
                    orderBean.workList.Add(new NotifyOrderInfoBean
                    {
                        channelType = list1[i].channelType,
                        mealCode = list1[i].mealCode,
                        orderNo = list1[i].orderNo,
                        status = list1[i].status,
                        isTakeOut = list1[i].isTakeOut,
                    });
                }
                orderBean.workOrderCount = orderBean.workList.Count;
                orderBean.waitTime = _productTimePerOrder * orderBean.workUnitCount;

                orderBean.getList.Clear();
                for (int i = 0; i < list2.Count; i++)
                {
                    orderBean.getList.Add(new NotifyOrderInfoBean
                    {
                        channelType = list2[i].channelType,
                        mealCode = list2[i].mealCode,
                        orderNo = list2[i].orderNo,
                        status = list2[i].status
                    });
                }
            }
            // This block runs outside _locker; callers hold _sendLocker, which covers the shared
            // orderBean.
            if (_params != null)
            {
                orderBean.workListTitle = _params.workListTitle;
                orderBean.getListTitle = _params.getListTitle;
                orderBean.advertUrlList = _params.advertUrlList;
                orderBean.jhbAdvertList = _params.jhbAdvertList ?? new List<AdvertInfo>();
                orderBean.callVoiceType = _params.callVoiceType;
                orderBean.autoCallMsg = _params.autoCallMsg;
                // palyAudioNum comes from the local cache table. A missing or non-numeric value
                // leaves the previous value, which starts at 1.
                string palyAudioNumStr = GetCacheData("palyAudioNum");
                if (!string.IsNullOrEmpty(palyAudioNumStr))
                {
                    int num = 1;
                    if (int.TryParse(palyAudioNumStr, out num))
                    {
                        orderBean.palyAudioNum = num;
                    }
                }
            }
            return orderBean;
        }

        private static string GetLocalIp()
        {
            try
            {
                IPAddress[] addrs = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
                return addrs.Length > 0 ? addrs[0].ToString() : "127.0.0.1";
            }
            catch (Exception ex)
            {
                Log.Write(LogType.INFO, "Exception", ex.Message);
                return "";
            }
        }

        /// <summary>
        /// The message is one NotifyOrderInfoBean in JSON. A matching order whose status is neither
        /// "05" nor "00" takes the incoming status, and then a full snapshot is pushed with
        /// voiceCallInfo set to this order. The voice type and auto-call values read from the cache
        /// table replace the ones copied from _params. With no client connected it returns before
        /// touching allList, so the status change is not applied. ProcessQueueFile calls this after
        /// it has already set the order to "05", so the lookup here then finds nothing to change.
        /// </summary>
        public static void SendVoicecall(string message)
        {
            if (clientSocketList == null || clientSocketList.Count == 0)
            {
                return;
            }

            Log.Write(LogType.INFO, "叫号宝", "VoiceMessage:" + message);
            NotifyOrderInfoBean order = JsonConvert.DeserializeObject<NotifyOrderInfoBean>(message);
            var existOrder = allList.FirstOrDefault(x => x.orderNo == order.orderNo && x.status != "05" && x.status != "00");
            if (existOrder != null)
            {
                existOrder.status = order.status;
            }

            lock (_sendLocker)
            {
                orderBean = SetCallMealMessage();
                orderBean.autoCallMsg = SetAutoCallMsg();
                orderBean.callVoiceType = SetCallVoiceType();
                string palyAudioNumStr = GetCacheData("palyAudioNum");
                if (!string.IsNullOrEmpty(palyAudioNumStr))
                {
                    int num = 1;
                    if (int.TryParse(palyAudioNumStr, out num))
                    {
                        orderBean.palyAudioNum = num;
                    }
                }
                orderBean.voiceCallInfo = order;
                string message2 = JsonConvert.SerializeObject(orderBean);

                for (int i = clientSocketList.Count - 1; i > -1; i--)
                {
                    try
                    {
                        if (!clientSocketList[i].Connected)
                        {
                            clientSocketList[i].Shutdown(SocketShutdown.Both);
                            clientSocketList[i].Close();
                            clientSocketList[i].Dispose();
                            clientSocketList.RemoveAt(i);
                            continue;
                        }
                        if (string.IsNullOrEmpty(message2)) continue;
                        byte[] data = Encoding.UTF8.GetBytes(message2);
                        Log.Write(LogType.INFO, "呼叫取餐", "推送呼叫取餐：" + message2);
                        clientSocketList[i].Send(data, data.Length, SocketFlags.None);
                        Log.Write(LogType.INFO, "呼叫取餐", "已推送呼叫取餐：" + order.mealCode);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(LogType.INFO, "呼叫取餐", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reads column v for key k from t_saas_cache in SQLite. Single quotes in the key are
        /// doubled so the key stays one SQL string literal. Returns an empty string when no row is
        /// found.
        /// </summary>
        private static string GetCacheData(string key)
        {
            string k = key.Replace("'", "''");
            var obj = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = '" + k + "'");
            if (obj != null)
            {
                return obj.ToString();
            }
            return "";
        }

        /// <summary>
        /// Maps the cached soundIdx setting to a voice name; a missing value or any index not
        /// listed gives an empty string.
        /// </summary>
        private static string SetCallVoiceType()
        {
            string soundIdx = GetCacheData("soundIdx");
            string callVoiceType = "";
            if (!string.IsNullOrEmpty(soundIdx))
            {
                switch (soundIdx)
                {
                    case "1":
                        callVoiceType = "chengdou_sound"; break;
                    case "2":
                        callVoiceType = "shanxi_sound"; break;
                    case "3":
                        callVoiceType = "shanghai_sound"; break;
                    case "4":
                        callVoiceType = "yueyu_sound"; break;
                    case "5":
                        callVoiceType = "dongbei_sound"; break;
                    case "100":
                        callVoiceType = "en_sound"; break;
                    case "101":
                        callVoiceType = "id_sound"; break;
                }
            }
            return callVoiceType;
        }

        /// <summary>
        /// Converts the cached voiceType to the client's auto-call code: "0" to "3", "1" to "0",
        /// "2" to "1", "3" to "2" and "4" to "4". Any other non-blank value becomes "0". An empty
        /// or blank value is returned unchanged, so " " stays " ".
        /// </summary>
        private static string SetAutoCallMsg()
        {
            string voiceType = GetCacheData("voiceType");
            if (!string.IsNullOrWhiteSpace(voiceType))
            {
                string autoCallMsg = "0";
                switch (voiceType)
                {
                    case "0":
                        autoCallMsg = "3"; break;
                    case "1":
                        autoCallMsg = "0"; break;
                    case "2":
                        autoCallMsg = "1"; break;
                    case "3":
                        autoCallMsg = "2"; break;
                    case "4":
                        autoCallMsg = "4"; break;
                }
                voiceType = autoCallMsg;
            }
            return voiceType ?? "0";
        }

        /// <summary>
        /// Prepares the queue folder and starts watching it for new .dat files. When more than 100
        /// files remain from before, the oldest by creation time are deleted down to 100; for
        /// example, 130 files lose their 30 oldest. Files already in the folder are never
        /// processed, because the watcher reacts only to Created events.
        /// </summary>
        private static void StartWatch()
        {
            try
            {
                System.IO.File.Delete(AppDomain.CurrentDomain.BaseDirectory + "\\saas_kds_05.dat");
            }
            catch { }

            // 确保队列目录存在，并清理过多的队列文件
            try
            {
                // If this fails the error is only logged, but assigning watch.Path below then
                // throws for a missing folder, and that exception reaches Initialize.
                if (!System.IO.Directory.Exists(KdsCompleteQueueDir))
                {
                    System.IO.Directory.CreateDirectory(KdsCompleteQueueDir);
                }
                var files = System.IO.Directory.GetFiles(KdsCompleteQueueDir, "*.dat");
                if (files.Length > 100)
                {
                    var sortedFiles = files.Select(f => new System.IO.FileInfo(f)).OrderBy(fi => fi.CreationTime).ToArray();
                    int deleteCount = sortedFiles.Length - 100;
                    for (int i = 0; i < deleteCount; i++)
                    {
                        try { sortedFiles[i].Delete(); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.INFO, "叫号宝", "InitQueueDirError:" + ex.Message);
            }

            // 监听队列目录
            System.IO.FileSystemWatcher watch = new System.IO.FileSystemWatcher();
            watch.Path = KdsCompleteQueueDir;
            watch.Filter = "*.dat";
            watch.NotifyFilter = System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.LastWrite;
            watch.IncludeSubdirectories = false;
            watch.Created += new System.IO.FileSystemEventHandler(watch_QueueCreated);
            watch.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Work is moved to the thread pool so the retry sleeps in ProcessQueueFile do not hold up
        /// the watcher's event thread.
        /// </summary>
        private static void watch_QueueCreated(object sender, System.IO.FileSystemEventArgs e)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(_ => ProcessQueueFile(e.FullPath));
        }

        /// <summary>
        /// The trimmed file content is an order number. The file is deleted whether or not it could
        /// be read. A matching order in allList is set to status "05" with updateTm set to now and
        /// pushed as a voice call. An unknown order number only triggers a plain snapshot push.
        /// </summary>
        private static void ProcessQueueFile(string filePath)
        {
            string content = null;
            // The writer may still hold the file. IOException or empty content is retried up to
            // 5 times, 50 ms apart; any other error stops retrying.
            for (int retry = 0; retry < 5; retry++)
            {
                try
                {
                    if (!System.IO.File.Exists(filePath))
                    {
                        return;
                    }
                    // FileShare.ReadWrite lets the read succeed while the writing process still
                    // has the file open.
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader sr = new StreamReader(fs, System.Text.Encoding.UTF8))
                        {
                            content = sr.ReadToEnd();
                        }
                    }
                    if (content != null)
                    {
                        content = content.Trim();
                    }
                    if (string.IsNullOrEmpty(content))
                    {
                        Thread.Sleep(50);
                        continue;
                    }
                }
                catch (IOException)
                {
                    Thread.Sleep(50);
                    continue;
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.INFO, "叫号宝", "ReadQueueError:" + ex.Message);
                }
                // Reached after a non-empty read, or after a non-IO error, in which case content
                // may still be null and processing stops below.
                break;
            }
            // Deleting even unread files keeps the folder from filling up; a failed delete is
            // ignored.
            try { System.IO.File.Delete(filePath); } catch { }

            if (string.IsNullOrEmpty(content)) return;

            try
            {
                NotifyOrderInfoBean updateOrder = null;
                lock (_locker)
                {
                    for (int i = 0; i < allList.Count; i++)
                    {
                        if (allList[i].orderNo == content)
                        {
                            allList[i].status = "05";
                            // Stamping now makes the order sort first in getList and starts its
                            // expireTime window from this moment.
                            allList[i].updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            updateOrder = new NotifyOrderInfoBean
                            {
                                channelType = allList[i].channelType,
                                mealCode = allList[i].mealCode,
                                orderNo = allList[i].orderNo,
                                status = "05"
                            };
                            break;
                        }
                    }
                }
                // The notification is built inside the lock but sent after it is released, because
                // SendVoicecall takes _sendLocker and then _locker, and holding _locker here would
                // reverse that order.
                if (updateOrder != null)
                {
                    SendVoicecall(JsonConvert.SerializeObject(updateOrder));
                }
                else
                {
                    SendExec();
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.INFO, "叫号宝", "CallMealMessageError:" + ex.Message);
            }
        }
    }

    /// <summary>
    /// Serves both as the settings object parsed in Initialize and as the snapshot sent to clients;
    /// expireTime is read only from the settings. Json.NET writes the public fields as well as the
    /// properties.
    /// </summary>
    public class NotifyOrderBean
    {
        public string expireTime { get; set; }
        public int workOrderCount;
        public int workUnitCount;
        public double waitTime;
        public List<NotifyOrderInfoBean> workList { get; set; }
        public List<NotifyOrderInfoBean> getList { get; set; }
        public string workListTitle { get; set; }
        public string getListTitle { get; set; }
        public List<string> advertUrlList { get; set; }
        public List<AdvertInfo> jhbAdvertList { get; set; }
        public NotifyOrderInfoBean voiceCallInfo { get; set; }
        public string callVoiceType { get; set; }
        public string autoCallMsg { get; set; }
        /// <summary>
        /// Default used until a numeric palyAudioNum is found in the cache table.
        /// </summary>
        public int palyAudioNum { get; set; } = 1;
    }

    /// <summary>
    /// One order as it appears in the pushed lists and in voiceCallInfo.
    /// </summary>
    public class NotifyOrderInfoBean
    {
        public string channelType { get; set; }
        public string mealCode { get; set; }
        public string orderNo { get; set; }
        public string status { get; set; }
        public bool isTakeOut { get; set; }
    }

    /// <summary>
    /// One order as received by CallMealMessage. updateTm must use the "yyyy-MM-dd HH:mm:ss" layout
    /// for the string sorting and expiry checks to follow time order. totalNumber adds to
    /// workUnitCount while the order is in status "03".
    /// </summary>
    public class NotifyOrderInfo
    {
        public string channelType { get; set; }
        public string mealCode { get; set; }
        public string orderNo { get; set; }
        public string status { get; set; }
        public string updateTm { get; set; }
        public int totalNumber { get; set; }
        public bool isTakeOut { get; set; }
    }

    /// <summary>
    /// Advert entries are copied unchanged from the settings into every snapshot.
    /// </summary>
    public class AdvertInfo
    {
        public string advertType { get; set; }
        public string advertPicture { get; set; }
        public string advertDesc { get; set; }
        public string deviceType { get; set; }
        public string advertMediaType { get; set; }
        public string advertVideo { get; set; }
        public int sort { get; set; }
    }
}
