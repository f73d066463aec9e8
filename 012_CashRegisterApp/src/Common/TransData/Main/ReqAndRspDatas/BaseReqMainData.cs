using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.Main.ReqAndRspDatas
{
    /// <summary>
    /// Only members marked DataMember are written by the data contract serializer.
    /// </summary>
    [DataContract]
    public class BaseReqMainData
    {
        /// <summary>
        /// 终端序列号 
        /// </summary>
        [DataMember]
        public string appSn { get; set; }

        /// <summary>
        /// 版本 1.0
        /// </summary>
        [DataMember]
        public string version { get; set; }
    }

    /// <summary>
    /// openState is 1 red, 2 orange or 3 green; when all is true the light is reset to steady
    /// green.
    /// </summary>
    [DataContract]
    public class DevLimpChangeReqData : BaseReqMainData
    {
        /// <summary>
        /// 当前虹灯编号
        /// </summary>
        [DataMember]
        public int channel { get; set; }

        /// <summary>
        /// 开启状态
        /// 1红色 2橙色 3绿色
        /// </summary>
        [DataMember]
        public int openState { get; set; }

        /// <summary>
        /// 是否重置为绿色 
        /// true表示把灯色重置为始终亮绿色
        /// </summary>
        [DataMember]
        public bool all { get; set; }
    }

    /// <summary>
    /// Sets the light for one table; openState uses the same 1 to 3 colour codes.
    /// </summary>
    [DataContract]
    public class DevTableLimpChangeReqData : BaseReqMainData
    {
        /// <summary>
        /// 台桌ID
        /// </summary>
        [DataMember]
        public string tableId { get; set; }
        /// <summary>
        /// 开启状态
        /// 1红色 2橙色 3绿色
        /// </summary>
        [DataMember]
        public int openState { get; set; }

        /// <summary>
        /// 是否执行
        /// </summary>
        [DataMember]
        public bool execNow { get; set; }
    }

    /// <summary>
    /// Asks for a cached value by key.
    /// </summary>
    [DataContract]
    public class QuerySaasCacheReqData : BaseReqMainData
    {
        /// <summary>
        /// Key
        /// </summary>
        [DataMember]
        public string key { get; set; }
    }
}
