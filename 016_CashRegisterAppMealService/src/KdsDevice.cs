using System;
namespace CashRegisterAppMealService
{

    /// <summary>
    /// Carries only the register serial number; no other device data is kept here.
    /// </summary>
    public class KdsDevice
    {
        /// <summary>
        /// 收银机唯一序列号
        /// </summary>
        public string tmSerialNo { get; set; }

    }

    /// <summary>
    /// Online record for one KDS device, keyed by its serial number in kdsSn.
    /// </summary>
    public class KdsOnLine
    {
        /// <summary>
        /// 最后上线时间
        /// </summary>
        public DateTime updateTm { get; set; }

        public string ip { get; set; }

        public bool onLine { get; set; }

        /// <summary>
        /// 链接已经同步一次数据
        /// </summary>
        public bool syncFlag { get; set; }

        /// <summary>
        /// 设备序列号
        /// </summary>
        public string kdsSn { get; set; }

    }

}
