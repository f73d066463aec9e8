/*
 * Hosts the main REST service for the Contract type on a given port, retrying the open up to three
 * times. After a successful open it hooks Contract's message event to Contract_OnExecMessage. That
 * method reads the action field of each JSON request and hands the raw request to the matching
 * manager, falling back to MealBusiness. The host, the started flag and the status event are
 * static and shared by the start, stop and event-handler methods.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using CashRegisterApp.MealService.Components;
using CashRegisterAppMealService;
using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Description;
using System.Dynamic;

namespace CashRegisterAppMealService
{
    public class MainAppService
    {
        public delegate void HostStatusHandler(bool hostStatus);
        /// <summary>
        /// Raised with true when the host opens and with false when it closes, faults or finally
        /// fails to start.
        /// </summary>
        public static event HostStatusHandler OnHostStatusChange;

        static ServiceHost host;
        static bool _Started = false;
        private const int MAX_RETRY = 3;
        private const int RETRY_DELAY_MS = 3000;

        /// <summary>
        /// 打开重餐主机服务
        /// </summary>
        public static void StartHost(int port)
        {
            // Returns without raising the status event when the host is already marked started.
            if (_Started)
            {
                return;
            }
            string uri = "http://127.0.0.1:" + port + "/";
            for (int retry = 1; retry <= MAX_RETRY; retry++)
            {
                try
                {
                    Log.Write(LogType.Message, "收银机管理", "正在开启重餐主机服务，监听地址=[" + uri + "]"
                        + (retry > 1 ? "，第" + retry + "次重试" : ""));

                    // Each attempt builds a new ServiceHost, because a faulted or closed WCF host
                    // cannot be reopened.
                    host = new ServiceHost(typeof(CashRegisterApp.Common.NetWork.Contract), new Uri(uri));
                    WebHttpBinding WebHttpBinding = new WebHttpBinding();
                    // All size and reader limits are raised to int.MaxValue so large request
                    // bodies pass the binding.
                    WebHttpBinding.MaxBufferSize = int.MaxValue;
                    WebHttpBinding.MaxBufferPoolSize = int.MaxValue;
                    WebHttpBinding.MaxReceivedMessageSize = int.MaxValue;
                    WebHttpBinding.ReaderQuotas.MaxDepth = int.MaxValue;
                    WebHttpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                    WebHttpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                    WebHttpBinding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
                    // An empty relative address exposes the endpoint at the base URI itself.
                    ServiceEndpoint se = host.AddServiceEndpoint(typeof(IContracts), WebHttpBinding, "");
                    se.Contract.SessionMode = SessionMode.Allowed;
                    IEndpointBehavior behavior = new WebHttpBehavior();
                    se.Behaviors.Add(behavior);

                    // These must be attached before Open so that opening raises host_Opened and
                    // sets _Started.
                    host.Opened += new EventHandler(host_Opened);
                    host.Closed += host_Closed;
                    host.Faulted += host_Faulted;

                    // Open throws on failure, so the message handler below is attached only when
                    // the host is listening.
                    host.Open();
                    // The message handler is attached only after Open succeeds; it is detached
                    // first so a restart after StopHost keeps a single subscription.
                    CashRegisterApp.Common.NetWork.Contract.OnExecMessage -= Contract_OnExecMessage;
                    CashRegisterApp.Common.NetWork.Contract.OnExecMessage += Contract_OnExecMessage;
                    break; // 成功，退出重试循环
                }
                catch (Exception e)
                {
                    // Clears the failed host so the next attempt starts from a null host.
                    TryDisposeHost();
                    if (retry < MAX_RETRY)
                    {
                        Log.Write(LogType.Message, "收银机管理", "开启重餐主机服务失败，异常=[" + e.Message + "]，" + (RETRY_DELAY_MS / 1000) + "秒后重试...");
                        System.Threading.Thread.Sleep(RETRY_DELAY_MS);
                    }
                    else
                    {
                        Log.Write(LogType.Message, "收银机管理", "开启重餐主机服务失败，已重试" + MAX_RETRY + "次仍失败，异常=[" + e.Message + "]");
                        // After the last failed attempt, listeners receive the current flag,
                        // false, so a failed start is reported as well.
                        OnHostStatusChange?.Invoke(_Started);
                    }
                }
            }
        }

        /// <summary>
        /// Nulls host before closing the old one. A faulted host is aborted, since Close would
        /// throw. Any error is swallowed and host is left null.
        /// </summary>
        private static void TryDisposeHost()
        {
            try
            {
                var oldHost = host;
                host = null;
                if (oldHost != null)
                {
                    if (oldHost.State == CommunicationState.Faulted)
                        oldHost.Abort();
                    else
                        oldHost.Close();
                }
            }
            catch { host = null; }
        }

        /// <summary>
        /// 关闭重餐主机服务
        /// </summary>
        public static void StopHost()
        {
            try
            {
                // A host that is already closed or closing is skipped; a faulted one is aborted
                // instead of closed.
                if (host != null && host.State != CommunicationState.Closed && host.State != CommunicationState.Closing)
                {
                    Log.Write(LogType.Message, "收银机管理", "正在关闭重餐主机服务...");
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
                Log.Write(LogType.Message, "收银机管理", "关闭重餐主机服务异常=[" + e.Message + "]");
            }
            finally
            {
                // Cleared even when closing threw, so a later StartHost is not blocked by
                // _Started.
                host = null;
                _Started = false;
            }
        }
        /// <summary>
        /// Unlike the KDS host, these handlers do not check the sender. Events from any host this
        /// class created therefore update _Started, including one closed by TryDisposeHost.
        /// </summary>
        static void host_Faulted(object sender, EventArgs e)
        {
            Log.Write(LogType.Message, "收银机管理", "重餐主机服务进入Faulted状态");
            _Started = false;
            OnHostStatusChange?.Invoke(false);
        }
        static void host_Closed(object sender, EventArgs e)
        {
            _Started = false;

            OnHostStatusChange?.Invoke(_Started);
        }
        static void host_Opened(object sender, EventArgs e)
        {
            Log.Write(LogType.Message, "收银机管理", "开启重餐主机服务成功！");
            _Started = true;
            OnHostStatusChange?.Invoke(_Started);
        }


        /// <summary>
        /// Any exception, whether from bad JSON or from a manager, becomes the response string as
        /// its message. A request of the JSON literal null gives a null base_, and the message of
        /// the resulting exception is returned.
        /// </summary>
        internal static string Contract_OnExecMessage(string request)
        {
            string retValue = "success!";
            try
            {
                ReqBase base_ = JsonConvert.DeserializeObject<ReqBase>(request);
                switch (base_.action)
                {
                    case "deviceStatusNotify":
                        {
                            retValue = DeviceMng.ExecNotifyOthers(request);
                            break;
                        }
                    case "syncMainTableData":
                        {
                            retValue = DeviceMng.ExecSyncMainTableData(request);
                            break;
                        }
                    // These three actions return the manager's result directly instead of going
                    // through retValue.
                    case "syncPrintLogs":
                        return PrintLogsManager.SyncPrintLogs(request);
                    case "syncPrintActs":
                        return PrintLogsActManager.SyncPrintActs(request);
                    case "tempData":
                        return TempDataManger.SetTempData(request);
                    default:
                        {
                            // Every other action, including a missing one, since a null string
                            // matches no case, goes to MealBusiness with the raw request.
                            retValue = new MealBusiness().Exec(base_.action, request);
                            break;
                        }
                }

                return retValue;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }
}
