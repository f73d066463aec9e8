/*
 * Keeps the cash register supplied with server messages by combining an MQTT push subscription
 * with a once-a-minute HTTP poll, and hands each accepted payload to OnMessage subscribers. Init
 * starts three background loops. One waits for a cached login, fetches the MQTT settings, syncs
 * the clock and connects. One polls queryWaitReplyList every minute. One advances the server-time
 * estimate every second and periodically re-checks it. Pushed and polled payloads both go through
 * mqttExec, which acknowledges each one to the server, drops expired or already-seen ones by
 * mqttId, buffers early "03" messages into one batch, and routes the rest. The poll also watches
 * push activity and reconnects when pushes fall behind or the server reports a different mqttType.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.HtmlMqttNotify.Components.TransData;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace CashRegisterApp.HtmlMqttNotify.Components
{
    /// <summary>
    /// All state is static, so there is one connection, one poll loop and one set of id lists per
    /// process.
    /// </summary>
    public static class MqttNotify
    {
        /// <summary>
        /// Raised with true from the Connected handler and false from the Disconnected handler;
        /// InitEvmemexMqtt replays the current _connected value when a client already exists.
        /// </summary>
        public delegate void MqttNotifyConnectHandler(bool connected);
        public static event MqttNotifyConnectHandler OnConnectStateChange;

        /// <summary>
        /// Receives either a raw JSON payload or the combined "03" batch that ProcessCountChangeMsg
        /// builds.
        /// </summary>
        public delegate void MqttNotifyMessageHandler(string message);
        public static event MqttNotifyMessageHandler OnMessage;

        /// <summary>
        /// Connection settings filled by GetMqttAuthParams; an empty _host means they must be
        /// fetched again, which is how ReConnectMqtt forces a refetch.
        /// </summary>
        private static string _mqttType = string.Empty;
        private static string _host = string.Empty;
        private static int _port = 0;
        private static string _clientId = string.Empty;
        private static string _userName = string.Empty;
        private static string _passWord = string.Empty;
        private static string _topicName = string.Empty;

        /// <summary>
        /// Starts as true, so a replay in InitEvmemexMqtt before any Disconnected event reports
        /// connected.
        /// </summary>
        private static bool _connected = true;
        /// <summary>
        /// Time of the last push, connect or reconnect; the poll compares it with _queryedTime to
        /// detect a connection that stays open but stops delivering.
        /// </summary>
        private static DateTime _receivedTime = DateTime.Now;
        /// <summary>
        /// Set only on the first successful connect; it opens the two-minute window in which "03"
        /// messages are buffered instead of dispatched.
        /// </summary>
        private static DateTime? initTime = null;
        private static DateTime _queryedTime = DateTime.Now; //最近查询-(服务器收到并mqtt发送)消息时间
        /// <summary>
        /// Counts polls in which messages came by HTTP more than a minute after the last push; a
        /// push, connect or reconnect resets it to 0.
        /// </summary>
        private static int _loseTimes = 0;

        /// <summary>
        /// Each start method checks its own flag or thread field, so a repeated Init does not add a
        /// second poll loop or timer thread.
        /// </summary>
        public static void Init()
        {
            MqttInitThreadInit();
            MqttQueryThreadInit();
            MqttCheckTimeThreadInit();
        }

        /// <summary>
        /// Clearing the parameters makes the next PackageQueryParmas call rebuild them from the
        /// cached login, so a changed login is picked up; while no login is cached, polls and
        /// acknowledgements return early.
        /// </summary>
        public static void Logout()
        {
            _queryParmas = null;
        }

        /// <summary>
        /// 处理MQTT初始化
        /// </summary>
        private static bool _MqttInitThreadInited = false;
        /// <summary>
        /// The flag stops a second init worker while one is running; it is cleared only at the end
        /// of the worker, which lets ReConnectMqtt start a fresh run later.
        /// </summary>
        private static void MqttInitThreadInit()
        {
            if (_MqttInitThreadInited) return;
            _MqttInitThreadInited = true;
            ThreadPool.QueueUserWorkItem((obj) =>
            {
                // Waits in 3-second steps until a login is cached and Config.termKey is set,
                // because every request needs the signed parameters.
                PackageQueryParmas();
                while (_queryParmas == null)
                {
                    Thread.Sleep(3000);
                    PackageQueryParmas();
                }
                // Back-off for fetching settings: i is raised before each sleep and capped at 6,
                // so the waits are 10, 15, 20, 25 and 30 seconds, then 30 seconds on every further
                // retry.
                int i = 1;
                while (!GetMqttAuthParams())
                {
                    i++;
                    if (i > 6) i = 6;
                    Thread.Sleep(5000 * i);
                }
                // The clock is checked before connecting: CheckServiceTime fills
                // SysCurrentTimestamp from a poll so that SetLoaclTimeIfError has a server time to
                // compare with.
                CheckServiceTime();
                Log.Write(LogType.Monitor, "当前服务器时间", GetSystemTime());
                SetLoaclTimeIfError();
                InitEvmemexMqtt();
                _MqttInitThreadInited = false;
            }, null);
        }

        /// <summary>
        /// Returns true when settings are already held, or when the server answers with the success
        /// code, even if the credential decrypts to nothing or does not parse; in those two cases
        /// the fields are left unchanged. Returns false without a login, on network error text or
        /// on any other result code, which makes the init worker retry.
        /// </summary>
        private static bool GetMqttAuthParams()
        {
            if (!string.IsNullOrEmpty(_host))
            {
                return true;
            }

            PackageQueryParmas();
            if (_queryParmas == null)
            {
                return false;
            }

            string api = "getMqttAuthParams.action";
            string url = Config.GetUrl(api) + api;
            string postData = JsonConvert.SerializeObject(_queryParmas);
            Request request = new Request();
            var resultStr = request.Post(url, postData, 10000);
            // Request.Post reports a network failure as returned exception text, so success is
            // judged by searching the string.
            if (resultStr.IndexOf("System.Net.WebException:") != -1)
            {
                return false;
            }
            var json = JsonConvert.DeserializeObject<TransDataResult>(resultStr);
            if (json.resultCode.Equals("000000") && json.data != null && !string.IsNullOrEmpty(json.data.ToString()))
            {
                var mqttConfigData = JsonConvert.DeserializeObject<MqttConfigData>(json.data.ToString());
                Log.Write(LogType.Monitor, "GetMqttAuthParams", "mqttType=" + mqttConfigData.mqttType);

                // The credential field holds the connection settings as a JSON MqttConfig once
                // NativeSec.DecryptCredential has processed it.
                string mqttConfigStr = CashRegisterApp.Common.Tools.NativeSec.DecryptCredential(mqttConfigData.deviceCredential);

                if (string.IsNullOrEmpty(mqttConfigStr)) return true;
                var mqttConfig = JsonConvert.DeserializeObject<MqttConfig>(mqttConfigStr);
                if (mqttConfig == null)
                {
                    Log.Write(LogType.Monitor, "Error", "mqttConfigStr=" + mqttConfigStr);
                    return true;
                }

                _mqttType = mqttConfigData.mqttType;
                _host = mqttConfig.host;
                // The port arrives as a string; Convert.ToInt32 throws on non-numeric text, and
                // nothing in this method catches it.
                _port = Convert.ToInt32(mqttConfig.port);
                _clientId = mqttConfig.clientId;
                _userName = mqttConfig.userName;
                _passWord = mqttConfig.passWord;
                _topicName = mqttConfig.topicName;
                return true;
            }

            return false;
        }

        #region 时间修正
        /// <summary>
        /// 服务器当前时间
        /// </summary>
        private static long SysCurrentTimestamp { get; set; }
        /// <summary>
        /// 取系统时间
        /// </summary>
        /// <returns></returns>
        private static string GetSystemTime()
        {
            // Formats the server-time estimate as local "yyyy-MM-dd HH:mm:ss" by adding it to the
            // local equivalent of the epoch.
            var dt1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return dt1970.AddMilliseconds(SysCurrentTimestamp).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 校验消息是否超时
        /// </summary>
        /// <returns>超时返回false</returns>
        private static bool CheckTimeOut(string playLoadStr)
        {
            try
            {
                if (SysCurrentTimestamp == 0)
                {
                    Log.Write(LogType.Monitor, "消息超时校验", "后台时间读取失败，跳过超时校验");
                    return true;
                }

                var info = JsonConvert.DeserializeObject<MqttIdInfo>(playLoadStr);
                if (info.mqttSendTime == 0)
                {
                    //0消息为兼容讲旧版
                    return true;
                }
                var secnod = (SysCurrentTimestamp - info.mqttSendTime) / 1000;
                if ((secnod > 30 * 60 && info.orderType != "02") || secnod > 24 * 60 * 60)
                {
                    if (info.toObject == "00" && info.isMealOrder != "1")
                    {
                        Log.Write(LogType.Monitor, "消息超时" + secnod + "秒", playLoadStr);
                        return false;
                    }
                }
                if (secnod > 5 * 60 && info.toObject == "39")
                {
                    Log.Write(LogType.Monitor, "消息[" + info.toObject + "]超时" + secnod + "秒", playLoadStr);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "MQTT_CheckTimeOut", ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Makes up to 10 polls, sleeping 3 s after each one that leaves the time unknown, and
        /// stops as soon as a poll sets SysCurrentTimestamp.
        /// </summary>
        private static void CheckServiceTime()
        {
            int i = 10;
            while (SysCurrentTimestamp == 0 && i > 0)
            {
                HttpQueryWaitReplyList();
                i--;
                if (SysCurrentTimestamp == 0)
                {
                    Thread.Sleep(3000);
                }
            }
        }

        /// <summary>
        /// Compares the UTC clock with the server estimate. Only when they differ by more than 30
        /// minutes does it fetch server time again, with up to 3 tries 1 s apart, store it and set
        /// the system clock. Example: a local time of 12:00 against an estimate of 12:45 gives a
        /// 45-minute difference and triggers the update. Returns true whenever a fresh server time
        /// was obtained, even if Win32API.SetLocalTime failed.
        /// </summary>
        private static bool SetLoaclTimeIfError()
        {
            if (SysCurrentTimestamp == 0)
            {
                return false;
            }
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            long timestamp = Convert.ToInt64(ts.TotalMilliseconds);
            long diff = timestamp - SysCurrentTimestamp;
            if (diff < 0) diff = -diff;
            if (diff > 30 * 60 * 1000)
            {
                Log.Write(LogType.Monitor, "校验本地时间", string.Format("{0},时间相差{1}分钟,再次读取服务器时间", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff"), (diff / 60000)));
                var dt1970 = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                int retryTimes = 2;
                long serverTime = HttpQueryWaitReplyListForTime();
                while (serverTime == 0 && retryTimes > 0)
                {
                    System.Threading.Thread.Sleep(1000);
                    serverTime = HttpQueryWaitReplyListForTime();
                    retryTimes--;
                }
                if (serverTime > 0)
                {
                    // Stored before the clock is set, so message expiry checks use server time
                    // even when setting the clock fails.
                    SysCurrentTimestamp = serverTime;// 先计算，用于判断过期消息
                    bool setLocalOk = Win32API.SetLocalTime(dt1970.AddMilliseconds(SysCurrentTimestamp));
                    Log.Write(LogType.Monitor, "修改本地时间", string.Format("服务器时间为{0},修改本地时间{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff"), setLocalOk ? "成功" : "失败"));
                    return true;
                }
                else
                {
                    Log.Write(LogType.Monitor, "修改本地时间", string.Format("读取服务器时间失败，当前时间{0}不更新", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff")));
                }
            }

            return false;
        }

        private static Thread ThreadCheckTime = null;
        /// <summary>
        /// Starts a single background timer thread at lowest priority; its loop has no exit, so it
        /// runs until the process ends.
        /// </summary>
        private static void MqttCheckTimeThreadInit()
        {
            if (ThreadCheckTime != null) return;

            ThreadCheckTime = new Thread(ThreadCheckTimeHandler);
            ThreadCheckTime.IsBackground = true;
            ThreadCheckTime.Priority = ThreadPriority.Lowest;
            ThreadCheckTime.Start();
        }

        /// <summary>
        /// Set by the timer at every 17-tick mark and cleared by each buffered "03" message; the
        /// timer flushes the batch once it finds this true while batching is still open.
        /// </summary>
        private static bool mqttExecNow = false;
        private static void ThreadCheckTimeHandler()
        {
            // i runs from 1 to 60 and then goes back to 0, so the clock check runs once a minute,
            // and the 17-tick marks fall at 17, 34, 51 and at each reset.
            int i = 0;
            while (true)
            {
                Thread.Sleep(1000);
                if (SysCurrentTimestamp > 0)
                {
                    SysCurrentTimestamp += 1000;
                }
                i++;
                if (i > 59)
                {
                    SetLoaclTimeIfError();
                    i = 0;
                }
                // The flush runs only once, because isInitFinished stays true afterwards. If no
                // "03" message is buffered by about the first 17-tick mark, batching ends with an
                // empty flush.
                if (mqttExecNow && !isInitFinished)
                {
                    isInitFinished = true;
                    try
                    {
                        ProcessCountChangeMsg();
                    }
                    catch (Exception ex)
                    {
                        Log.Write(LogType.Error, "ThreadCheckTime_FlushCountMsg", ex.ToString());
                    }
                }
                if (i % 17 == 0)
                {
                    mqttExecNow = true;
                }
            }
        }

        /// <summary>
        /// 校验本地时间与指定时间是否相差超过0.5小时
        /// 并且调本地系统时间
        /// </summary>
        /// <returns>如果系统时间与传入时间差值小于指定1800000毫秒(0.5小时)，则返回""</returns>
        public static string CheckLocalTimeError(long timestamp)
        {
            if (SysCurrentTimestamp == 0)
            {
                return "";
            }
            long diff = SysCurrentTimestamp - timestamp;
            if (diff < 0) diff = -diff;
            if (diff > 30 * 60 * 1000)
            {
                if (SetLoaclTimeIfError())
                {
                    return GetSystemTime();
                }
            }
            return "";
        }
        #endregion

        #region MQTT
        /// <summary>
        /// Created once and disposed by ReConnectMqtt; each handler reads this field, not the event
        /// sender.
        /// </summary>
        private static MqttClient mqttClient = null;
        private static IMqttClientOptions clientOptions = null;

        /// <summary>
        /// Builds the client and attaches its handlers only when none exists; otherwise it just
        /// replays the connection state. Both option paths use a persistent session (CleanSession
        /// false) for the ClientId and a 30-second keep-alive. ConnectAsync is not awaited, so the
        /// catch only sees exceptions thrown before the task starts.
        /// </summary>
        private static void InitEvmemexMqtt()
        {
            if (mqttClient == null)
            {
                mqttClient = new MqttFactory().CreateMqttClient() as MqttClient;
                mqttClient.ApplicationMessageReceived += MqttClient_ApplicationMessageReceived;
                mqttClient.Connected += MqttClient_Connected;
                mqttClient.Disconnected += MqttClient_Disconnected;
            }
            else
            {
                if (OnConnectStateChange != null)
                {
                    OnConnectStateChange(_connected);
                }
                return;
            }

            //MQTT连接方式1
            try
            {
                if (_host.Split('.').Length == 4)//IP地址
                {
                    clientOptions = new MqttClientOptions
                    {
                        ClientId = _clientId,
                        CleanSession = false,
                        ChannelOptions = new MqttClientTcpOptions
                        {
                            Server = _host,
                            Port = _port,
                        },
                        Credentials = new MqttClientCredentials
                        {
                            Username = _userName,
                            Password = _passWord
                        },
                        //keep the connection alive
                        KeepAlivePeriod = new TimeSpan(0, 0, 30)
                    };
                }
                else
                {
                    //MQTT连接方式2
                    clientOptions = new MqttClientOptionsBuilder()
                        .WithTcpServer(_host, _port)
                        .WithClientId(_clientId)
                        .WithCleanSession(false)
                        .WithCredentials(_userName, _passWord)
                        .WithKeepAlivePeriod(new TimeSpan(0, 0, 30))
                        .Build();
                }
                mqttClient.ConnectAsync(clientOptions);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "MQTT>ConnectAsync", ex.ToString());
            }
        }

        /// <summary>
        /// Acts only when a client exists. For the first five reconnects after a reset of
        /// reconnectTimes, it clears _host so the init worker fetches settings again, which may
        /// point to another server, and then reconnects. After that it reconnects with the stored
        /// settings. It also resets the watchdog so the stall check starts over.
        /// </summary>
        private static void ReConnectMqtt()
        {
            _receivedTime = DateTime.Now;
            _loseTimes = 0;
            if (mqttClient != null)
            {
                mqttClient.Dispose();
                mqttClient = null;
                if (reconnectTimes < 5)
                {
                    _host = string.Empty;//启用新MQTT服务器地址
                    MqttInitThreadInit();
                }
                else
                {
                    InitEvmemexMqtt();
                }
                reconnectTimes++;
            }
        }

        /// <summary>
        /// Reset to 0 only when the poll reports a different mqttType.
        /// </summary>
        private static int reconnectTimes = 0;

        /// <summary>
        /// Marks the state disconnected, waits 3 s on the event's thread, and retries with the same
        /// options; this repeats on each Disconnected event.
        /// </summary>
        private static void MqttClient_Disconnected(object sender, MqttClientDisconnectedEventArgs e)
        {
            Log.Write(LogType.Monitor, "Disconnected", "IsConnected = " + mqttClient.IsConnected.ToString() + " ClientWasConnected = " + e.ClientWasConnected.ToString());
            if (OnConnectStateChange != null)
            {
                OnConnectStateChange(false);
            }
            _connected = false;
            Thread.Sleep(3000);
            try
            {
                mqttClient.ConnectAsync(clientOptions);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "MQTT>ReConnectAsync", ex.ToString());
            }
        }

        /// <summary>
        /// Subscribes again on every connect with at-least-once QoS, so the broker can deliver a
        /// payload more than once; the mqttId list in mqttExec absorbs those repeats.
        /// </summary>
        private static void MqttClient_Connected(object sender, MqttClientConnectedEventArgs e)
        {
            Log.Write(LogType.Monitor, "Connected", "IsConnected = " + mqttClient.IsConnected.ToString());
            _receivedTime = DateTime.Now;
            if (initTime == null) initTime = DateTime.Now;
            _loseTimes = 0;
            if (OnConnectStateChange != null)
            {
                OnConnectStateChange(true);
            }
            _connected = true;

            //订阅topic
            mqttClient.SubscribeAsync(new TopicFilterBuilder().WithTopic(_topicName).WithAtLeastOnceQoS().Build());
        }

        /// <summary>
        /// Refreshes the watchdog immediately, then processes the payload on the thread pool so the
        /// client's receive path is not blocked.
        /// </summary>
        private static void MqttClient_ApplicationMessageReceived(object sender, MqttApplicationMessageReceivedEventArgs e)
        {
            Log.Write(LogType.Monitor, "ApplicationMessageReceived", e.ApplicationMessage.ConvertPayloadToString());
            _receivedTime = DateTime.Now;
            _loseTimes = 0;
            ThreadPool.QueueUserWorkItem((playLoadStr) =>
            {
                // Matching is done by substring on the raw JSON, so it depends on the exact text
                // "toObject":"09" with no spaces. For actionType "1", the handler writes install=1
                // into saas_cfg.ini next to the program and skips mqttExec. For actionType "2", it
                // runs UploadLogs.Exec and still continues to mqttExec.
                if (playLoadStr.ToString().IndexOf("\"toObject\":\"09\"") > -1 && playLoadStr.ToString().IndexOf("\"actionType\":\"1\"") > -1)
                {//远程升级
                    string appPath = AppDomain.CurrentDomain.BaseDirectory;
                    string iniFilePath = appPath + "\\saas_cfg.ini";
                    IniHelper iniHelper = new IniHelper(iniFilePath);
                    iniHelper.WriteIniFile("saas", "install", "1");//设置收银台程序升级状态
                    return;
                }
                else if (playLoadStr.ToString().IndexOf("\"toObject\":\"09\"") > -1 && playLoadStr.ToString().IndexOf("\"actionType\":\"2\"") > -1)
                {
                    UploadLogs.Exec();
                }

                mqttExec(playLoadStr.ToString(), true);
            }, e.ApplicationMessage.ConvertPayloadToString());
        }


        #endregion MQTT

        #region 处理短连接消息
        /// <summary>
        /// The flag is never cleared, so only one poll loop exists per process, and it occupies a
        /// thread-pool thread permanently.
        /// </summary>
        private static void MqttQueryThreadInit()
        {
            if (_MqttQueryThreadInited) return;
            _MqttQueryThreadInited = true;
            ThreadPool.QueueUserWorkItem(MqttQueryHandler, null);
        }

        private static bool _MqttQueryThreadInited = false;
        private static void MqttQueryHandler(object obj)
        {
            while (true)
            {
                HttpQueryWaitReplyList();
                Thread.Sleep(60 * 1000);
            }
        }

        /// <summary>
        /// 组装查询参数
        /// </summary>
        private static void PackageQueryParmas()
        {
            if (_queryParmas == null)
            {
                string loginStr = getItem("cache_login");
                if (string.IsNullOrEmpty(loginStr)) return;
                if (string.IsNullOrEmpty(Config.termKey))
                {
                    return;
                }
                var loginResult = JsonConvert.DeserializeObject<LoginInfo>(loginStr);
                _queryParmas = new QueryWaitReplyParams
                {
                    appSn = Config.appSn,
                    cashierId = loginResult.cashierId,
                    channelType = Config.channelType,
                    mchntCd = loginResult.mchntCd,
                    shopId = loginResult.shopId,
                    tmEvmemexId = loginResult.termId,
                };
                string DataCount = "appSn=" + _queryParmas.appSn + "&cashierId=" + _queryParmas.cashierId + "&channelType=" + _queryParmas.channelType + "&mchntCd=" + _queryParmas.mchntCd + "&shopId=" + _queryParmas.shopId;
                _queryParmas.sign = MacHelper.Mac(Config.termKey, DataCount);
            }
            _queryParmas.systemType = "WINDOWS";
            _queryParmas.appType = "Casher";
            _queryParmas.version = Config.version;
        }

        /// <summary>
        /// One shared request object: the poll, the time query and the acknowledgement each
        /// overwrite mqttIdList before serializing it.
        /// </summary>
        private static QueryWaitReplyParams _queryParmas = null;

        /// <summary>
        /// Guards _mqttIds during the check-and-add in mqttExec.
        /// </summary>
        private static object _mqttlstlocker = new object();

        /// <summary>
        /// mqttIds already handled in this process plus the ones loaded from the cache; nothing
        /// here removes entries.
        /// </summary>
        private static List<long> _mqttIds = new List<long>();
        /// <summary>
        /// Ids of messages handled through the poll, persisted under "messagedIds" and trimmed to
        /// the 50 most recent; null until messagedIdsInit loads them.
        /// </summary>
        private static List<long> _messagedIds = null; //已处理消息id列表


        /// <summary>
        /// 查询待处理消息
        /// </summary>
        private static void HttpQueryWaitReplyList()
        {
            PackageQueryParmas();
            if (_queryParmas == null) return;
            _queryParmas.mqttIdList = new long[0];
            string api = "queryWaitReplyList.action";
            string url = Config.GetUrl(api) + api;
            string postData = JsonConvert.SerializeObject(_queryParmas);
            Request request = new Request();
            var task = request.PostAsync(url, postData, 10000);
            // Blocks on the async request, so each poll takes up to the 10-second timeout.
            var resultStr = task.Result;
            if (resultStr.IndexOf("System.Net.WebException:") != -1 || resultStr.IndexOf("System.Net.Sockets.SocketException") != -1)
            {
                return;
            }
            var json = JsonConvert.DeserializeObject<MqttResult>(resultStr);
            // data is a JSON array of payload strings; each one is run through mqttExec as a
            // polled message, and _queryedTime is stamped each time.
            if (json.resultCode.Equals("000000") && json.data != null && !string.IsNullOrEmpty(json.data.ToString()))
            {
                if (json.resultData != null && json.resultData.sysCurrentTimestamp > 0)
                {
                    SysCurrentTimestamp = json.resultData.sysCurrentTimestamp;
                }
                if (json.data.ToString() != "[]")
                {
                    string[] list = JsonConvert.DeserializeObject<string[]>(json.data.ToString());
                    for (int i = 0; i < list.Length; i++)
                    {
                        string playLoadStr = list[i].ToString();
                        Log.Write(LogType.Monitor, "ApplicationMessageQueryed", playLoadStr);
                        mqttExec(playLoadStr, false);
                        _queryedTime = DateTime.Now;
                    }
                }

                // A new mqttType resets the reconnect counter and reconnects so that the new
                // address is fetched.
                if (json.resultData != null && !string.IsNullOrEmpty(json.resultData.mqttType)
                    && !json.resultData.mqttType.Equals(_mqttType))
                {
                    Log.Write(LogType.Monitor, "MQTT地址切换", "原地址[" + _mqttType + "]，新地址[" + json.resultData.mqttType + "]");
                    reconnectTimes = 0;//初始化新MQTT地址
                    ReConnectMqtt();
                }
                else if (_receivedTime.AddMinutes(1) < _queryedTime)
                {
                    _loseTimes++;
                    if (_loseTimes >= 5)
                    {
                        Log.Write(LogType.Monitor, "MQTT连接失效", string.Format("消息查询时间[{0}]，消息推送时间[{1}]", _queryedTime.ToString("yyyy-MM-dd HH:mm:ss"), _receivedTime.ToString("yyyy-MM-dd HH:mm:ss")));
                        ReConnectMqtt();
                    }
                }
            }
        }

        /// <summary>
        /// Same request as the poll, but synchronous with a 5 s timeout. It returns only the server
        /// timestamp, or 0, and leaves any returned messages unprocessed.
        /// </summary>
        private static long HttpQueryWaitReplyListForTime()
        {
            PackageQueryParmas();
            if (_queryParmas == null) return 0;
            _queryParmas.mqttIdList = new long[0];
            string api = "queryWaitReplyList.action";
            string url = Config.GetUrl(api) + api;
            string postData = JsonConvert.SerializeObject(_queryParmas);
            Request request = new Request();
            var resultStr = request.Post(url, postData, 5000);
            if (resultStr.IndexOf("System.Net.WebException:") != -1 || resultStr.IndexOf("System.Net.Sockets.SocketException") != -1)
            {
                return 0;
            }
            var json = JsonConvert.DeserializeObject<MqttResult>(resultStr);
            if (json.resultCode.Equals("000000") && json.data != null && !string.IsNullOrEmpty(json.data.ToString()))
            {
                if (json.resultData != null && json.resultData.sysCurrentTimestamp > 0)
                {
                    return json.resultData.sysCurrentTimestamp;
                }
            }
            return 0;
        }


        /// <summary>
        /// 执行Mqtt消息
        /// </summary>
        /// <param name="playLoadStr"></param>
        /// <param name="messaged">是否为MQTT推送消息</param>
        private static void mqttExec(string playLoadStr, bool messaged)
        {
            // Without login parameters the message is neither acknowledged nor handled.
            if (_queryParmas == null) return;
            messagedIdsInit();
            var info = JsonConvert.DeserializeObject<MqttMessage>(playLoadStr);

            // Acknowledged before any filtering, so expired and duplicate messages are marked
            // replied on the server as well.
            updateReplyState(info);

            // Measured against the local clock, unlike CheckTimeOut, which uses the server
            // estimate.
            if (IsSendTimeExpired(info.mqttSendTime, 5))
            {
                if (info.toObject == "06")
                {
                    Log.Write(LogType.Monitor, "消息过期不处理", playLoadStr);
                    return;//处理5分钟以前的订单，避免切班后，后台过度处理5分钟以前支付成功的订单！
                }
            }
            if (OpenTableExpired(info))
            {
                Log.Write(LogType.Monitor, "顾客自助开台消息15分钟过期不处理", playLoadStr);
                return;//处理15分钟以前的自助开台订单，避免切班后，后台过度处理，15分钟以前支付成功的自助开台订单！
            }

            //非实时商品数量变更消息延迟处理
            if (IsWithinMinutesSince(initTime, 2) && info.toObject == "03" && !isInitFinished)
            {
                sendTime03 = DateTime.Now;
                info.playLoadStr = playLoadStr;
                ExecCountChange(info);
                mqttExecNow = false;
                return;
            }

            // An "03" arriving more than a minute after the last buffered one ends batching. The
            // buffer is flushed first, and this message then carries on through normal handling,
            // so it is delivered after the batch.
            if (IsMoreThanOneMinuteAway(sendTime03) && info.toObject == "03" && !isInitFinished)
            {
                isInitFinished = true;
                ProcessCountChangeMsg();
            }

            //服务器长连接消息
            if (info.mqttId > 0)
            {
                // Only ids above 0 are deduplicated; a payload with mqttId 0 is handled every time
                // it arrives.
                lock (_mqttlstlocker)
                {
                    //短时间会重复推送，已处理的消息不再处理
                    if (_mqttIds.Contains(info.mqttId))
                    {
                        return;
                    }
                    _mqttIds.Add(info.mqttId);
                }
            }

            // "30" and "41" go to their own handlers and skip CheckTimeOut and OnMessage; every
            // other code reaches OnMessage only if CheckTimeOut accepts it.
            if (info.toObject == "30")//局域网传输数据
            {
                LANTransData.Exec(playLoadStr); //局域网传输数据           
            }
            else if (info.toObject == "41")
            {
                SqliteAccessPrinterLog.UpdateCloudLog(info.uuid, info.msg);//把状态更新
            }
            else if (CheckTimeOut(playLoadStr))
            {
                if (OnMessage != null)
                {
                    OnMessage(playLoadStr);
                }
            }

            // Only polled messages are persisted. Example: 53 stored ids lose the first 3, leaving
            // the latest 50, and the list is written back to the cache on every such message.
            if (!messaged && info.mqttId > 0)
            {
                if (_messagedIds != null && !_messagedIds.Contains(info.mqttId))
                {
                    _messagedIds.Add(info.mqttId);
                }
                if (_messagedIds.Count > 50)
                {
                    _messagedIds.RemoveRange(0, _messagedIds.Count - 50);
                }
                setItem("messagedIds", JsonConvert.SerializeObject(_messagedIds));
            }

            // Runs after routing, so the payload is cached even when CheckTimeOut rejected it.
            if (info.toObject == "35")
            {
                setItem("aomentong_" + info.outTransId, playLoadStr);
            }
        }

        /// <summary>
        /// 检查开台消息是否过期
        /// 是否为开台类型的消息，且为顾客自助开台，且消息发送时间是否在15分钟前
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private static bool OpenTableExpired(MqttMessage info)
        {
            var isOpenTable = info.toObject == "05";
            var isCustomerOpenTable = info.openCashierId == "顾客自助开台";
            var within = IsWithinMinutesSince(TimestampToDateTime(info.mqttSendTime), 15);
            if (isOpenTable && isCustomerOpenTable && !within)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检查当前时间是否超过指定时间一定分钟数
        /// </summary>
        /// <param name="targetTime">目标时间</param>
        /// <param name="minutes">分钟数阈值</param>
        /// <returns>如果当前时间减去目标时间大于指定分钟数则返回true，否则返回false</returns>
        public static bool IsMoreThanOneMinuteAway(DateTime targetTime, int minutes = 1)
        {
            // 获取当前时间
            DateTime now = DateTime.Now;

            // 计算当前时间与目标时间的时间差，单位为分钟
            double timeDifferenceInMinutes = Math.Abs((targetTime - now).TotalMinutes);

            // 检查时间差是否大于指定分钟数
            return timeDifferenceInMinutes > minutes;
        }

        /// <summary>
        /// Time the last "03" was buffered; before any buffering, it holds the time the class was
        /// first used.
        /// </summary>
        private static DateTime sendTime03 = DateTime.Now;
        /// <summary>
        /// Nothing here sets it back to false, so batching happens at most once per process.
        /// </summary>
        private static bool isInitFinished = false;

        /// <summary>
        /// 商品数量变更操作
        /// </summary>
        /// <param name="info"></param>
        private static void ExecCountChange(MqttMessage info)
        {
            for (int i = 0; i < info.list.Count; i++)
            {
                GoodsCountItem item = info.list[i];
                item.mqttSendTime = info.mqttSendTime;
                lock (countLock)
                {
                    //已有同一商品更晚的消息时，丢弃较早的消息
                    if (!countMsg.Any(x => x.mqttSendTime > item.mqttSendTime && x.goodsId == item.goodsId))
                    {
                        countMsg.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Only a 13-digit value is read as milliseconds; any other length, including 0, is read as
        /// seconds, so 0 becomes the epoch.
        /// </summary>
        public static DateTime TimestampToDateTime(long timestamp)
        {
            DateTime jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // 检查时间戳是秒级还是毫秒级（通过长度判断）
            if (timestamp.ToString().Length != 13)
            {
                // 秒级时间戳直接转换
                return jan1st1970.AddSeconds(timestamp).ToLocalTime();
            }
            else
            {
                // 毫秒级时间戳转换
                return jan1st1970.AddMilliseconds(timestamp).ToLocalTime();
            }
        }

        /// <summary>
        /// Buffered stock-count items; reads and writes go through countLock because the timer
        /// thread and message threads both touch the list.
        /// </summary>
        private static List<GoodsCountItem> countMsg = new List<GoodsCountItem>();
        private static object countLock = new object();
        /// <summary>
        /// Swaps the buffer out under the lock and raises OnMessage outside it. The combined
        /// message carries the last item's send time and skips CheckTimeOut and deduplication.
        /// </summary>
        private static void ProcessCountChangeMsg()
        {
            List<GoodsCountItem> countMsgClone = null;
            lock (countLock)
            {
                if (countMsg.Count == 0)
                {
                    return;
                }

                countMsgClone = new List<GoodsCountItem>(countMsg);
                countMsg.Clear();
            }

            // 将 list 数组中的 goodsId 和 goodsCount 取出来形成新数组并形成新的列表，发给前端
            MqttMessage msg = new MqttMessage
            {
                toObject = "03",
                list = countMsgClone,
                mqttSendTime = countMsgClone.LastOrDefault()?.mqttSendTime ?? 0,
            };
            string playLoadStrCountChange = JsonConvert.SerializeObject(msg);
            Log.Write(LogType.Monitor, "商品数量变更处理消息", playLoadStrCountChange);
            if (OnMessage != null)
            {
                OnMessage(playLoadStrCountChange);
            }
        }

        /// <summary>
        /// 检查一个时间是否在当前时间前不到指定分钟数
        /// </summary>
        /// <param name="sinceTime">时间</param>
        /// <returns>如果在指定分钟数之内返回true，否则返回false</returns>
        /// <param name="minutes">分钟数</param>
        public static bool IsWithinMinutesSince(DateTime? sinceTime, int minutes = 5)
        {
            if (!sinceTime.HasValue)
            {
                return false;
            }

            // 比较当前时间与过去时间的差值是否小于指定分钟数
            return (DateTime.Now - sinceTime.Value).TotalMinutes < minutes;
        }

        /// <summary>
        /// 检查时间戳对应的时间是否早于当前时间的minutes分钟以前
        /// </summary>
        /// <param name="timestamp">时间戳</param>
        /// <returns>如果时间戳对应的时间早于当前时间的minutes分钟以前返回true，否则返回false</returns>
        public static bool IsSendTimeExpired(long timestamp, int minutes = 5)
        {
            // 参数验证：如果时间戳为0或负数，返回false
            if (timestamp <= 0)
            {
                return false;
            }

            // 将时间戳转换为DateTime对象
            DateTime messageTime = TimestampToDateTime(timestamp);

            // 计算当前时间与消息时间的差值
            var timeDifference = DateTime.Now - messageTime;

            // 检查是否超过指定分钟数
            return timeDifference.TotalMinutes > minutes;
        }

        /// <summary>
        /// 消息ID初始化，从本地加载以处理过的消息ID列表
        /// </summary>
        private static void messagedIdsInit()
        {
            if (_messagedIds == null)
            {
                string messagedIdsStr = getItem("messagedIds");
                _messagedIds = !string.IsNullOrEmpty(messagedIdsStr) ? JsonConvert.DeserializeObject<List<long>>(messagedIdsStr) : new List<long>();
                lock (_mqttIds)
                {
                    _mqttIds.AddRange(_messagedIds);
                }
                Log.Write(LogType.Monitor, "已补偿消息列表", messagedIdsStr);
            }
        }

        /// <summary>
        /// 更新消息状态
        /// </summary>
        /// <param name="info"></param>
        private static void updateReplyState(MqttMessage info)
        {
            PackageQueryParmas();
            if (_queryParmas == null)
            {
                return;
            }
            if (info.mqttId == 0)//兼容旧版
            {
                return;
            }
            _queryParmas.mqttIdList = new long[] { info.mqttId, };

            string api = "updateReplyState.action";
            string url = Config.GetUrl(api) + api;
            string postData = JsonConvert.SerializeObject(_queryParmas);
            Request request = new Request();
            request.Post(url, postData, 10000);
        }

        #endregion 处理短连接消息

        #region 缓存
        /// <summary>
        /// Reads from the k/v table t_saas_cache; single quotes are doubled so the key fits in the
        /// SQL literal, and a missing row returns "".
        /// </summary>
        private static string getItem(string key)
        {
            string newKey = key.Replace("'", "''");
            object obj = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = '" + newKey + "'");
            if (obj != null)
            {
                return obj.ToString();
            }
            return "";
        }

        /// <summary>
        /// Upsert by lookup: inserts when the key has no row or an empty key value, otherwise
        /// updates. A null value is stored as empty text, and the affected-row count is returned as
        /// text.
        /// </summary>
        private static string setItem(string key, string value)
        {
            string newKey = key.Replace("'", "''");
            string newValue = (value ?? "").Replace("'", "''");
            object tmpKey = SqliteAccess.ExecuteScalar("select k from t_saas_cache where k = '" + newKey + "'");
            if (tmpKey == null || string.IsNullOrEmpty(tmpKey.ToString()))
            {
                return SqliteAccess.ExecuteNonQuery("insert into t_saas_cache(k,v) values('" + newKey + "','" + newValue + "')").ToString();
            }
            else
            {
                return SqliteAccess.ExecuteNonQuery("update t_saas_cache set v='" + newValue + "' where k='" + newKey + "'").ToString();
            }
        }
        #endregion
        #region Des3解密
        /// <summary>
        /// The key text is used as UTF-8 bytes: a 16-byte key becomes 24 bytes by repeating its
        /// first 8, and any other length takes its first 24 bytes. The input is zero-padded to a
        /// multiple of 8 bytes, for example 20 bytes become 24. Base64 decoding happens before the
        /// try, so a FormatException escapes; failures inside the try are logged and return null.
        /// </summary>
        private static string Des3DecodeCBC(string keyStr, string inputStr)
        {
            byte[] bkeyStr = System.Text.Encoding.UTF8.GetBytes(keyStr);
            byte[] bInput = Convert.FromBase64String(inputStr);
            try
            {
                byte[] key = new byte[24];
                int len = bInput.Length;
                if (bInput.Length % 8 != 0)
                {
                    len = bInput.Length - bInput.Length % 8 + 8;
                }
                byte[] data = null;
                if (len != 0) data = new byte[len];
                for (int i = 0; i < len; i++)
                {
                    data[i] = 0;
                }
                Array.Copy(bInput, 0, data, 0, bInput.Length);

                if (bkeyStr.Length == 16)
                {
                    Array.Copy(bkeyStr, 0, key, 0, bkeyStr.Length);
                    Array.Copy(bkeyStr, 0, key, 16, 8);
                }
                else
                {
                    Array.Copy(bkeyStr, 0, key, 0, 24);
                }

                return System.Text.Encoding.UTF8.GetString(Des3DecodeCBC(key, data, new byte[] { }));
            }
            catch (Exception e)
            {
                Log.Write(LogType.Monitor, "Des3DecodeCBC", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Decrypts in ECB mode with PKCS7 padding through a CryptoStream. A
        /// CryptographicException, such as invalid padding, is logged and returns null; other
        /// exceptions propagate.
        /// </summary>
        private static byte[] Des3DecodeCBC(byte[] key, byte[] data, byte[] iv)
        {
            try
            {
                MemoryStream mStream = new MemoryStream();
                TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider();
                tdesProvider.Mode = CipherMode.ECB;
                tdesProvider.Padding = PaddingMode.PKCS7;
                CryptoStream cStream = new CryptoStream(mStream,
                    tdesProvider.CreateDecryptor(key, iv),
                    CryptoStreamMode.Write);
                cStream.Write(data, 0, data.Length);
                cStream.FlushFinalBlock();
                byte[] retBytes = mStream.ToArray();

                cStream.Close();
                mStream.Close();
                return retBytes;
            }
            catch (CryptographicException e)
            {
                Log.Write(LogType.Monitor, "CryptographicException", "A Cryptographic error occurred: " + e.Message);
                return null;
            }
        }
        #endregion
    }
}
