/*
 * Hosts a WCF operation that takes raw request text. Send reads the request stream as UTF-8 and
 * answers the probe text connection with success. Any other text goes to the handlers on the
 * static OnExecMessage event, and their string comes back as a UTF-8 stream.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;

namespace CashRegisterApp.Common.NetWork
{
    /// <summary>
    /// 基础支持，非业务逻辑
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Contract : IContracts
    {
        private OperationContext context;

        /// <summary>
        /// Initializes a new instance of the <see cref="Contract"/> class.
        /// </summary>
        public Contract()
        {
            context = OperationContext.Current;
        }

        #region 服务器终端（如果当前WCF服务不是由终端创建的，则事件是没有要处理的委托的）

        /// <summary>
        /// Static, so one handler set serves every session's instance; with
        /// ConcurrencyMode.Multiple, handlers may run on several calls at once. With no handler
        /// attached, Send returns an empty body.
        /// </summary>
        public static event ExecMessageHandler OnExecMessage;

        /// <summary>
        /// 后台服务器接收业务处理
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public Stream Send(Stream stream)
        {
            string _Message = String.Empty;
            
                string data = new StreamReader(stream, Encoding.UTF8).   ReadToEnd();
            if (data == "connection")
            {
                // The probe is answered without calling OnExecMessage, so connectivity checks
                // succeed even when no handler is attached.
                return new MemoryStream(Encoding.UTF8.GetBytes("success"));
            }
                if (OnExecMessage != null)
                    _Message = OnExecMessage(data);
            
            return new MemoryStream(Encoding.UTF8.GetBytes(_Message));
        }
        #endregion
    }
}
