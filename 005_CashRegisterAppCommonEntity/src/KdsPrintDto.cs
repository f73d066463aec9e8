namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// KDS的打印参数消息类
    /// </summary>
    public class KdsPrintDto
    {
        /// <summary>
        /// 打印类型默认2表示客户端
        /// </summary>
        public int type { get; set; } = 2;

        /// <summary>
        /// 打印消息的json
        /// </summary>
        public string printJson { get; set; }

        /// <summary>
        ///ticketType: 0点餐小票 1 thermalTag标签 2热敏标签 4 外卖小票 11 内部小票 12 外卖内部小票 14 堂食内部小票
        /// </summary>
        public int ticketType { get; set; }

        /// <summary>
        /// KDSSn编号
        /// </summary>
        public string kdsSn { get; set; }

        /// <summary>
        /// Kds的打印机编号
        /// </summary>
        public string msgId { get; set; }

        /// <summary>
        /// KDS的设置属性，和打印任务适配
        /// </summary>
        public long time { get; set; }
    }

    /// <summary>
    /// KDS打印设置参数
    /// </summary>
    public class KdsPrintSettingDto
    {
        /// <summary>
        /// 打印机类型
        /// </summary>
        public string _deviceType { get; set; }

        /// <summary>
        /// 蜂鸣次数
        /// </summary>
        public string _beepTimes { get; set; }

        /// <summary>
        /// 设备名称，标识编号
        /// </summary>
        public string _deviceName { get; set; }

        /// <summary>
        /// 设备Ip
        /// </summary>
        public string _deviceIp { get; set; }

        /// <summary>
        /// 打印纸张宽度
        /// </summary>
        public int _paperWidth { get; set; }

        /// <summary>
        /// 打印多少份
        /// </summary>
        public int _printCount { get; set; }
    }
}
