using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using CashRegisterApp.Common.AppConfig;

using Newtonsoft.Json;

using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace CashRegisterAppMealService {
	/// <summary>
	/// 重餐主机服务，供各个瘦终端调用。此类速度越快越好，不需要做响应性能
	/// 如查询菜品/添加菜品/KDS需要做出响应的，另外有业务类处理
	/// </summary>
	public class MainAppService {
		public delegate void HostStatusHandler(bool hostStatus);

		public static event HostStatusHandler OnHostStatusChange;

		private static ServiceHost host;

		private static bool _Started = false;

		public static void StartHost(int port) {
			if (_Started) return;

			try {
				var ip = "http://127.0.0.1:" + port + "/";

				Log.Write(LogType.INFO, "收银机管理", string.Format("正在开启重餐主机服务，监听地址=[{0}]", ip));

				host = new ServiceHost(typeof(Contract), new Uri[] { new Uri(ip) });

				var httpBinding = new WebHttpBinding {
					MaxBufferSize = Int32.MaxValue,
					MaxBufferPoolSize = Int32.MaxValue,
					MaxReceivedMessageSize = Int32.MaxValue,  //  接收客户端的数据大小
				};
				httpBinding.ReaderQuotas.MaxDepth = Int32.MaxValue;//  内容结构的最大嵌套深度
				httpBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;  //  字符串的长度
				httpBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;  //  数组长度
				httpBinding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;  //  一次访问返回数据的字节数

				var httpEndpoint = host.AddServiceEndpoint(typeof(IContracts), httpBinding, "");
				httpEndpoint.Contract.SessionMode = SessionMode.Allowed;
				IEndpointBehavior httpBehavior = new WebHttpBehavior();

				httpEndpoint.Behaviors.Add(httpBehavior);

				host.Opened += host_Opened;
				host.Closed += host_Closed;

				host.Open();

				// Subscribed only after Open succeeds, detached first so a restart keeps a single
				// subscription.
				Contract.OnExecMessage -= Contract_OnExecMessage;
				Contract.OnExecMessage += Contract_OnExecMessage;

			}
			catch (Exception ex) {
				Log.Write(LogType.INFO, "收银机管理", string.Format("开启重餐主机服务失败，异常=[{0}]", ex.Message));
				// Reports the current _Started value after a failed start, so listeners learn the
				// host is not running.
				OnHostStatusChange(_Started);
			}
		}

		private static void host_Closed(object sender, EventArgs e) {
			_Started = false;
			OnHostStatusChange(_Started);
		}

		private static void host_Opened(object sender, EventArgs e) {
			Log.Write(LogType.INFO, "收银机管理", "开启重餐主机服务成功！");
			_Started = true;
			OnHostStatusChange(_Started);
		}

		/// <summary>
		/// Returns the handler's reply as the response text. If parsing or handling throws, it
		/// returns the exception message as the reply instead.
		/// </summary>
		private static string Contract_OnExecMessage(string request) {
			Log.Write(LogType.MESSAGE, "message", request);

			string response = "success!";

			try {
				var reqTran = JsonConvert.DeserializeObject<ReqBase>(request);

				// The raw request string, not reqTran, is passed on, so each handler reads the
				// full request in its own type.
				switch (reqTran.action) {
				case "deviceStatusNotify":
					response = DeviceMng.ExecNotifyOthers(request);
					break;
				case "syncMainTableData":
					response = DeviceMng.ExecSyncMainTableData(request);
					break;
				default:
					// A new MealBusiness is created for each message, and Exec uses the action
					// name to pick the operation.
					response = new MealBusiness().Exec(reqTran.action, request);
					break;
				}

				Log.Write(LogType.MESSAGE, "result", response);

				return response;
			}
			catch (Exception ex) {
				return ex.Message;
			}
		}
	}
}
