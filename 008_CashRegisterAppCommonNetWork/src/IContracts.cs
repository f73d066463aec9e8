/*
 * Declares the WCF web contract: one POST operation at Foundation/SendMessage/ that takes and
 * returns a raw Stream, plus a string-to-string handler delegate.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace CashRegisterApp.Common.NetWork
{
    /// <summary>
    /// 后台消息处理
    /// </summary>
    public delegate string ExecMessageHandler(string message);

    /// <summary>
    /// 基础通讯契约
    /// </summary>
    [ServiceContract]
    public interface IContracts
    {
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Foundation/SendMessage/")]
        Stream Send(Stream stream);
    }
}
