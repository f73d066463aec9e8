/*
 * Generic response envelopes for the KDS interfaces, each carrying a result code, message, version
 * and a typed data payload; both constructors preset a success result, so a new instance reports
 * success until a caller overwrites resultCode and resultMsg.
 */
using CashRegisterApp.Common.TransData.KDS.Models;
using System.Runtime.Serialization;

namespace CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas
{
    /// <summary>
    /// 所有接口公共响应返回值
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DataContract]
    public class BaseRspData<T>
    {
        public BaseRspData()
        {
            resultCode = "000000";
            resultMsg = "成功";
            // Only BaseRspData stamps systemType as win; BaseRspMainData has no systemType,
            // saasUrl or enableOffline.
            systemType = "win";
        }

        [DataMember]
        public string resultCode { get; set; }
        [DataMember]
        public string resultMsg { get; set; }

        [DataMember]
        public string version { get; set; }

        [DataMember]
        public string systemType { get; set; }

        [DataMember]
        public string saasUrl { get; set; }

        [DataMember]
        public bool enableOffline { get; set; }

        /// <summary>
        /// Stays default(T), null for reference types, until assigned.
        /// </summary>
        [DataMember]
        public T data { get; set; }
    }

    [DataContract]
    public class BaseRspMainData<T>
    {
        public BaseRspMainData()
        {
            resultCode = "000000";
            resultMsg = "成功";
        }

        [DataMember]
        public string resultCode { get; set; }
        [DataMember]
        public string resultMsg { get; set; }

        [DataMember]
        public string version { get; set; }
        
        [DataMember]
        public T data { get; set; }
    }
}
