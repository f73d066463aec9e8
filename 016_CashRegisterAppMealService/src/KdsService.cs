/*
 * Hosts the KDS REST service on a given port and then starts a separate WebSocket notification
 * service. StartHost holds _hostLock for the whole start sequence, including up to three open
 * attempts and the sleeps between them. StopHost takes the same lock to tear down both services.
 * The static host, _Started and _starting are shared between these methods and the host event
 * handlers. The handlers set _Started and raise OnHostStatusChange whenever the current host
 * opens, closes or faults.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.ServiceModel.Web;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.AppConfig;

namespace CashRegisterAppMealService
{
    /// <summary>
    /// KDS主机服务
    /// </summary>
    class KdsService
    {
        /// <summary>
        /// Up to three open attempts with a 3000 ms wait between them, so a start that fails every
        /// time waits about 6 s, all while holding _hostLock.
        /// </summary>
        private const int MAX_RETRY = 3;
        private const int RETRY_DELAY_MS = 3000;

        /// <summary>KDS是否已启动</summary>
        public static bool IsStarted => _Started;
        /// <summary>是否正在启动KDS</summary>
        public static bool IsStarting { get { lock (_hostLock) { return _starting; } } }
        /// <summary>KDS主机服务状态变更回调</summary>
        public static event HostStatusHandler OnHostStatusChange;

        private static ServiceHost host = null;
        private static bool _Started = false;
        /// <summary>启停KDS互斥锁</summary>
        private static readonly object _hostLock = new object();
        /// <summary>启动进行中（防止重复启动）</summary>
        private static bool _starting = false;

        /// <summary>
        /// 打开KDS主机服务
        /// </summary>
        public static void StartHost(int port)
        {
            string uri = "http://127.0.0.1:" + port + "/";

            // 整个启动流程持锁，防止并发启停
            bool skipToNotify = false;
            lock (_hostLock)
            {
                // Already running: nothing is reopened, and the notification service is not
                // started again either.
                if (_Started)
                    skipToNotify = true;

                // _Started=false 但 host 实际已 Opened → 修正状态，跳过重复启动
                if (!skipToNotify && host != null && host.State == CommunicationState.Opened)
                {
                    // Brings the flag back in line with a host that is actually open, tells
                    // listeners, and skips the restart.
                    _Started = true;
                    OnHostStatusChange?.Invoke(true);
                    skipToNotify = true;
                }

                if (!skipToNotify)
                {
                    // Clears any leftover closed or faulted host before building a new one.
                    TryDisposeHost();

                    // Reset in the finally below, so the flag cannot stay true if anything escapes
                    // the retry loop.
                    _starting = true;
                    try
                    {
                        for (int retry = 1; retry <= MAX_RETRY; retry++)
                        {
                            try
                            {
                                Log.Write(LogType.Message, "收银机管理", "正在开启KDS服务，监听地址=[" + uri + "]"
                                    + (retry > 1 ? "，第" + retry + "次重试" : ""));

                                // Each attempt builds a new ServiceHost, because a WCF
                                // communication object that has faulted or closed cannot be opened
                                // again.
                                host = new ServiceHost(typeof(KdsContract), new Uri(uri));
                                WebHttpBinding WebHttpBinding = new WebHttpBinding();
                                // Every size and reader quota is raised to int.MaxValue so that
                                // large request bodies are not rejected by the binding's default
                                // limits.
                                WebHttpBinding.MaxBufferSize = int.MaxValue;
                                WebHttpBinding.MaxBufferPoolSize = int.MaxValue;
                                WebHttpBinding.MaxReceivedMessageSize = int.MaxValue;
                                WebHttpBinding.ReaderQuotas.MaxDepth = int.MaxValue;
                                WebHttpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                                WebHttpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                                WebHttpBinding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
                                // An empty relative address puts the endpoint directly at the base
                                // URI.
                                ServiceEndpoint se = host.AddServiceEndpoint(typeof(IkdsContracts), WebHttpBinding, "");
                                se.Contract.SessionMode = SessionMode.Allowed;
                                IEndpointBehavior behavior = new WebHttpBehavior();
                                behavior.AddBindingParameters(se, new BindingParameterCollection() { new ServiceMetadataBehavior { HttpGetEnabled = true } });
                                se.Behaviors.Add(behavior);

                                // These are attached before Open so that Open raises host_Opened,
                                // which sets _Started; they therefore run while _hostLock is held.
                                host.Opened += host_Opened;
                                host.Closed += host_Closed;
                                host.Faulted += host_Faulted;

                                // Open throws if the listener cannot be created, which sends
                                // control to the catch; on success the loop ends at once.
                                host.Open();
                                break;
                            }
                            catch (Exception e)
                            {
                                // Drops the half-built host so the next attempt, or a later
                                // StartHost, starts from a null host.
                                TryDisposeHost();
                                // The wait happens only between attempts; after the third failure
                                // the loop just logs and ends with _Started still false.
                                if (retry < MAX_RETRY)
                                {
                                    Log.Write(LogType.Message, "收银机管理", "开启KDS服务失败，异常=[" + e.Message + "]，" + (RETRY_DELAY_MS / 1000) + "秒后重试...");
                                    System.Threading.Thread.Sleep(RETRY_DELAY_MS);
                                }
                                else
                                {
                                    Log.Write(LogType.Message, "收银机管理", "开启KDS服务失败，已重试" + MAX_RETRY + "次仍失败，异常=[" + e.Message + "]");
                                }
                            }
                        }
                    }
                    finally
                    {
                        _starting = false;
                    }
                }
            }

            if (skipToNotify)
                return;

            // KDS 通知服务（独立端口）
            try
            {
                // Uses the machine's first IPv4 address with a fixed port of its own, separate
                // from the HTTP port.
                string notifyUri = "ws://" + GetLocalIp() + ":9691";
                KdsBusiness.StartKDSNotifyService(notifyUri);
                Log.Write(LogType.Message, "收银机管理", "开启KDS通知服务成功，地址=[" + notifyUri + "]");
            }
            catch (Exception e)
            {
                // A failure here is only logged; the HTTP host keeps whatever state it reached.
                Log.Write(LogType.Message, "收银机管理", "开启KDS通知服务失败，异常=[" + e.Message + "]");
            }
        }

        /// <summary>
        /// 安全释放现有 host（Faulted 状态下用 Abort()）
        /// </summary>
        private static void TryDisposeHost()
        {
            // Callers hold _hostLock. A faulted host is aborted because Close on a faulted object
            // throws. A host that is already closed or closing is left alone. Errors are swallowed
            // and host is always nulled.
            var oldHost = host;
            if (oldHost == null) return;
            try
            {
                if (oldHost.State == CommunicationState.Faulted)
                    oldHost.Abort();
                else if (oldHost.State != CommunicationState.Closed && oldHost.State != CommunicationState.Closing)
                    oldHost.Close();
            }
            catch { }
            finally
            {
                host = null;
            }
        }

        /// <summary>
        /// 关闭KDS主机服务（持锁，防止并发启停竞态）
        /// </summary>
        public static void StopHost()
        {
            // Holds the same lock as StartHost so a stop cannot interleave with a start. The
            // finally clears the state and stops the notification service even when closing
            // throws.
            lock (_hostLock)
            {
                try
                {
                    if (host != null && host.State != CommunicationState.Closed && host.State != CommunicationState.Closing)
                    {
                        Log.Write(LogType.Message, "收银机管理", "正在关闭KDS服务...");
                        if (host.State == CommunicationState.Faulted)
                        {
                            host.Abort();
                        }
                        else
                        {
                            host.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Write(LogType.Message, "收银机管理", "关闭KDS服务异常=[" + e.Message + "]");
                }
                finally
                {
                    host = null;
                    _Started = false;
                    _starting = false;
                    KdsBusiness.StopKDSNotifyService();
                }
            }
        }

        private static void host_Faulted(object sender, EventArgs e)
        {
            // Events from a host that is no longer the current one are ignored, so they cannot
            // overwrite _Started.
            if (!ReferenceEquals(sender, host)) return;
            Log.Write(LogType.Message, "收银机管理", "KDS服务进入Faulted状态");
            _Started = false;
            OnHostStatusChange?.Invoke(false);
        }

        private static void host_Closed(object sender, EventArgs e)
        {
            if (!ReferenceEquals(sender, host)) return;
            _Started = false;
            OnHostStatusChange?.Invoke(false);
        }

        private static void host_Opened(object sender, EventArgs e)
        {
            if (!ReferenceEquals(sender, host)) return;
            Log.Write(LogType.Message, "收银机管理", "开启KDS服务成功！");
            _Started = true;
            OnHostStatusChange?.Invoke(true);
        }


        /// <summary>
        /// Receives true when the host opens and false when it closes or faults.
        /// </summary>
        public delegate void HostStatusHandler(bool hostStatus);

        //获取本机IP
        internal static string GetLocalIp()
        {
            // Takes the first IPv4 entry from the DNS lookup of the local host name, skipping
            // IPv6, and returns an empty string when there is none.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            var localIp = host.AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            if (localIp != null)
            {
                return localIp.ToString();
            }
            return "";
        }
    }
}
