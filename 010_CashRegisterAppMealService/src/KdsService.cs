/*
 * Starts a local WCF web-HTTP host for the KDS contract, then a websocket notification service on
 * this machine's IPv4 address. StartHost builds the host at the given port, raises the binding
 * quotas to Int32.MaxValue and opens it. The Opened and Closed handlers keep _Started current and
 * raise OnHostStatusChange. A failure in either startup step is logged and does not stop the
 * other.
 */
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.AppConfig;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using CashRegisterApp.Common.Tools;

namespace CashRegisterAppMealService
{
    class KdsService
    {
        public delegate void HostStatusHandler(bool hostStatus);
        public static event HostStatusHandler OnHostStatusChange;

        static ServiceHost host;

        static bool _Started = false;

        public static void StartHost(int port)
        {
            // _Started is set only by host_Opened, so if Open throws it stays false and a later
            // call tries again.
            if (_Started) return;

            try
            {
                string ip = "http://127.0.0.1:" + port + "/";

                Log.Write(LogType.INFO, "收银机管理", string.Format("正在开启KDS服务，监听地址=[{0}]", ip));

                host = new ServiceHost(typeof(KdsContract), new Uri[] { new Uri(ip) });

                WebHttpBinding httpBinding = new WebHttpBinding();
                // Every size and reader quota is raised to Int32.MaxValue so that large request
                // bodies are not rejected by the default limits.
                httpBinding.MaxBufferSize = Int32.MaxValue;
                httpBinding.MaxBufferPoolSize = Int32.MaxValue;
                httpBinding.MaxReceivedMessageSize = Int32.MaxValue;  //  接收客户端的数据大小
                httpBinding.ReaderQuotas.MaxDepth = Int32.MaxValue;//  内容结构的最大嵌套深度
                httpBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;  //  字符串的长度
                httpBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;  //  数组长度
                httpBinding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;  //  一次访问返回数据的字节数

                ServiceEndpoint httpEndpoint = host.AddServiceEndpoint(typeof(IkdsContracts), httpBinding, "");
                httpEndpoint.Contract.SessionMode = SessionMode.Allowed;
                IEndpointBehavior httpBehavior = new WebHttpBehavior();

                httpBehavior.AddBindingParameters(httpEndpoint, new BindingParameterCollection() { new ServiceMetadataBehavior() { HttpGetEnabled = true } });
                httpEndpoint.Behaviors.Add(httpBehavior);

                // Handlers are attached before Open because the Opened event is raised during Open
                // and is what sets _Started.
                host.Opened += host_Opened;
                host.Closed += host_Closed;

                host.Open();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.INFO, "收银机管理", string.Format("开启KDS服务失败，异常=[{0}]", ex.Message));
            }

            //启动KDS通知连接服务
            try
            {
                // This step runs even when the HTTP host failed to open. It uses the LAN IPv4
                // address on fixed port 9691, not loopback.
                string websocketUrl = "ws://" + GetLocalIp() + ":9691";
                KdsBusiness.StartKDSNotifyService(websocketUrl);
                Log.Write(LogType.INFO, "收银机管理", string.Format("开启KDS通知服务成功，地址=[{0}]", websocketUrl));

            }
            catch (Exception ex)
            {
                Log.Write(LogType.INFO, "收银机管理", string.Format("开启KDS通知服务失败，异常=[{0}]", ex.Message));
            }
        }

        /// <summary>
        /// Clears _Started so the next StartHost call builds a new host. Subscribers are notified
        /// only if any are attached.
        /// </summary>
        static void host_Closed(object sender, EventArgs e)
        {
            _Started = false;
            if (OnHostStatusChange != null) OnHostStatusChange(false);
        }

        static void host_Opened(object sender, EventArgs e)
        {
            Log.Write(LogType.INFO, "收银机管理", "开启KDS服务成功！");
            _Started = true;
            if (OnHostStatusChange != null) OnHostStatusChange(true);
        }

        /// <summary>
        /// 获取本机IP(适用于双网卡)
        /// </summary>
        /// <returns></returns>
        static string GetLocalIp()
        {
            // Takes the first IPv4 entry in the DNS address list, so on a machine with two network
            // cards the list order decides which card is used. Returns an empty string if there is
            // no IPv4 entry.
            IPAddress ipValue = Dns.GetHostEntry(Dns.GetHostName()).AddressList.
            FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
            if (ipValue != null)
                return ipValue.ToString();
            return "";
        }
    }
}
