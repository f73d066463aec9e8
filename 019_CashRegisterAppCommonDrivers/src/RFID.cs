/*
 * Routes smart-tray RFID reader calls by vendor string; only "ycd" is handled, and it delegates to
 * YcdRFID. InitRFID records the vendor, subscribes to the reader's scan event and opens the port.
 * Scans are then re-raised to this class's own OnRFIDScanTab subscribers. CloseRFID unsubscribes,
 * closes the reader and clears the vendor, so SetRFIDData does nothing until the next InitRFID.
 * Init and close share a lock, but SetRFIDData does not take it.
 */
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 智能餐盘
    /// </summary>
    public class RFID
    {
        private static object _locker = new object();
        //设备类型 ycd=云存道
        private static string _vendor = string.Empty;
        /// <summary>
        /// 扫描信息
        /// </summary>
        /// <param name="message"></param>
        public delegate void RFIDScanTabHandler(string message);
        public static event RFIDScanTabHandler OnRFIDScanTab;

        #region 智能餐盘
        /// <summary>
        /// 连接设备
        /// </summary>
        /// <param name="vendor">生产厂商</param>
        /// <param name="portName">端口名</param>
        /// <returns></returns>
        public static bool InitRFID(string vendor, string portName)
        {
            Log.Write(LogType.智能餐盘, "设置智能餐盘型号与端口", "vendor=" + vendor + " portName=" + portName);
            lock (_locker)
            {
                // The vendor is stored before opening, so SetRFIDData still forwards to YcdRFID
                // even when the open fails.
                _vendor = vendor;
                switch (vendor)
                {
                    case "ycd":
                        // Removing before adding keeps exactly one subscription when InitRFID is
                        // called repeatedly.
                        YcdRFID.OnRFIDScanTab -= new YcdRFID.RFIDScanTabHandler(SendRFIDScanTab);
                        YcdRFID.OnRFIDScanTab += new YcdRFID.RFIDScanTabHandler(SendRFIDScanTab);
                        bool ret = YcdRFID.Init(portName);
                        Log.Write(LogType.智能餐盘, "设置智能餐盘型号与端口", ret ? "打开设备成功" : "打开设备失败");
                        return ret;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// 停止读卡
        /// </summary>
        public static void CloseRFID(bool sendEvent)
        {
            Log.Write(LogType.智能餐盘, "关闭智能餐盘", "sendEvent=" + sendEvent.ToString());
            lock (_locker)
            {
                if (_vendor == "ycd")
                {
                    YcdRFID.OnRFIDScanTab -= new YcdRFID.RFIDScanTabHandler(SendRFIDScanTab);
                    YcdRFID.Close();
                    if (sendEvent)
                    {
                        // Called directly rather than through YcdRFID, so subscribers still get
                        // this empty message after the reader's handler has been removed.
                        SendRFIDScanTab("");
                    }
                }
                _vendor = string.Empty;
            }
        }

        /// <summary>
        /// 设置UID值
        /// </summary>
        /// <param name="uids"></param>
        /// <param name="value">单位：分</param>
        /// <returns></returns>
        public static bool SetRFIDData(System.Collections.Generic.List<string> uids, long value)
        {
            // Any vendor other than "ycd", including none after CloseRFID, returns false without
            // touching a device.
            if (_vendor == "ycd")
            {
                return YcdRFID.SetData(uids, value);
            }
            return false;
        }

        private static void SendRFIDScanTab(string message)
        {
            // With no subscribers the message is dropped and nothing is thrown.
            OnRFIDScanTab?.Invoke(message);
        }
        #endregion
    }
}
