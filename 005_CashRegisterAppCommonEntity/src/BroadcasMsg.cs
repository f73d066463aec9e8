namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// Kinds of broadcast message. The numbers are explicit, so a value keeps its meaning even if
    /// members are reordered.
    /// </summary>
    public enum BroadcasType
    {
        GetIp = 1,
        GetAIData = 2,
        FindMainHost = 3,
        AutoFindMainHost = FindMainHost,
        //同步AI识别数据文件
        GetSyncAiDataFile = 4,
        aiFile = GetSyncAiDataFile,
        //查找钱道设备
        FindQdMachine = 5,
        //通知其它终端更新
        NotifyUpdate = 6
    }

    /// <summary>
    /// 广播消息
    /// </summary>
    public class BroadcasMsg
    {
        /// <summary>
        /// 广播端口的IP
        /// </summary>
        public string ip { get; set; }

        /// <summary>
        /// 传递的具体的数据
        /// </summary>
        public string data { get; set; }

        /// <summary>
        /// 广播消息的类型
        /// </summary>
        public BroadcasType BroadcasType { get; set; }

        /// <summary>
        /// 发送主机的AppSn
        /// </summary>
        public string appSn { get; set; }
    }
}
