/*
 * Drives one weighing scale for the whole process through static state. InitWeighter records the
 * vendor and port, then either configures the shared SerialPort or starts a vendor library that
 * reports weights through its own event. Serial bytes go from SerialPort_DataReceived to the
 * vendor's parser, and library weights arrive in DrareVexWeigher_OnWeigher; both feed
 * sendWeigherEvent. That method throttles repeats, stores the last weight and raises OnWeigher
 * with a three-decimal string. A loop started by the static constructor raises "-1" once after
 * five seconds without a weight, and SetZk and SetTk send zero and tare commands under the same
 * lock as InitWeighter.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;

namespace CashRegisterApp.Common.Drivers
{
    public class Weigher
    {
        /// <summary>
        /// One port object serves every serial vendor. InitWeighter closes and reconfigures it
        /// rather than creating a new one, so the DataReceived subscription made in the static
        /// constructor stays attached.
        /// </summary>
        public static SerialPort serialPort = new SerialPort();

        /// <summary>
        /// Taken by InitWeighter, SetZk and SetTk so a reconfiguration cannot interleave with a
        /// command write. The receive handler and the watchdog loop do not take it.
        /// </summary>
        private static Object _locker = new Object();
        /// <summary>
        /// Empty means no scale is active: the watchdog stays quiet, SetZk and SetTk refuse, and
        /// the receive handler's switch falls to default and ignores data.
        /// </summary>
        private static string _vendor = string.Empty;
        private static string _portName = string.Empty;
        /// <summary>
        /// Set at class load, so a Restart within the first minute after the class is first used is
        /// refused.
        /// </summary>
        private static DateTime _lastRestartTime = System.DateTime.Now;
        /// <summary>
        /// Last weight passed to OnWeigher; -1 until the first reading and again after
        /// CloseWeigher.
        /// </summary>
        private static double _weight = -1.0;
        /// <summary>
        /// DateTime ticks (100 ns each) of the last OnWeigher call. Starting at 0 makes the gap
        /// look huge, so the watchdog reports "-1" on its first check after a vendor is set unless
        /// a weight has arrived by then.
        /// </summary>
        private static long _lastSendTm = 0;
        /// <summary>
        /// True when the last event repeated the weight before it. sendWeigherEvent uses it to let
        /// one repeat through and drop the rest.
        /// </summary>
        private static bool _standFlag = false;
        /// <summary>
        /// Set once the watchdog has reported silence, so it reports only once. sendWeigherEvent
        /// clears it when weights flow again.
        /// </summary>
        private static bool _notifyError = false;
        /// <summary>
        /// Listeners receive the weight formatted "0.000", or "-1" for silence or a closed scale.
        /// </summary>
        public delegate void WeigherHandler(string message);
        public static event WeigherHandler OnWeigher;

        [DllImport("Kernel32.dll")]
        private static extern IntPtr CreateEvent(IntPtr sd, Int32 m, Int32 init, IntPtr name);

        [DllImport("Kernel32.dll")]
        private static extern Int32 CloseHandle(IntPtr sd);

        [DllImport("Kernel32.dll")]
        private static extern Int32 WaitForSingleObject(IntPtr sd, Int32 timeout);

        /// <summary>
        /// Runs once before first use of the class. The watchdog loop never exits and checks every
        /// five seconds, so silence is reported between about five and ten seconds after the last
        /// event.
        /// </summary>
        static Weigher()
        {
            serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
            ThreadPool.QueueUserWorkItem(obj =>
            {
                while (true)
                {
                    // 50,000,000 ticks is five seconds.
                    if ((DateTime.Now.Ticks - _lastSendTm) > 50000000 && !string.IsNullOrEmpty(_vendor) && !_notifyError)
                    {
                        // Here OnWeigher is raised on a thread-pool thread, while weights come
                        // from the serial event thread or a library callback, so handlers are
                        // called from more than one thread.
                        if (OnWeigher != null)
                            OnWeigher("-1");
                        _notifyError = true;
                        Log.Write(LogType.WHITE, "电子秤监听线程", "5s无数据发送");
                    }
                    Thread.Sleep(5000);
                }
            });
        }

        /// <summary>
        /// 初始化电子秤
        /// </summary>
        /// <param name="vendor">电子秤厂商</param>
        /// <param name="portName">电子秤端口号 COM1 COM2 ...</param>
        public static bool InitWeighter(string vendor, string portName)
        {
            // Logged before the lock and before the empty-vendor check, so rejected calls are
            // logged too.
            Log.Write(LogType.WHITE, "设置电子秤型号与端口", "vendor=" + vendor + " portName=" + portName);
            lock (_locker) //加唯一锁
            {
                if (string.IsNullOrEmpty(vendor))
                    return false;
                // Vendor and port are saved before the port is opened, so a failed open still
                // leaves them set. Restart reuses them, and the watchdog starts counting silence.
                _vendor = vendor;
                _portName = portName;
                // The fixed serial cases differ only in baud rate and ReceivedBytesThreshold, the
                // number of buffered bytes needed before DataReceived fires. The aclas value of 16
                // matches the 16-byte minimum that AclasWeigher accepts.
                switch (vendor)
                {
                    case "aclas":
                        // SerialPort rejects a PortName change while the port is open, so each
                        // serial case closes the port before reassigning settings.
                        if (serialPort.IsOpen)
                            serialPort.Close();
                        serialPort.PortName = portName;
                        serialPort.BaudRate = 9600;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;//停止位
                        serialPort.Parity = Parity.None;//校验位
                        serialPort.ReceivedBytesThreshold = 16;
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                        }
                        catch
                        {
                            // An open failure, such as a missing or busy port, returns false with
                            // the port closed and _vendor already set; the same holds in every
                            // serial case below.
                            Log.Write(LogType.WHITE, "设置电子秤型号与端口", "失败");
                            return false;
                        }
                        break;
                    case "qihua":
                        if (serialPort.IsOpen)
                            serialPort.Close();
                        serialPort.PortName = portName;
                        serialPort.BaudRate = 9600;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;//停止位
                        serialPort.Parity = Parity.None;//校验位
                        serialPort.ReceivedBytesThreshold = 16;
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                        }
                        catch
                        {
                            Log.Write(LogType.WHITE, "设置电子秤型号与端口", "失败");
                            return false;
                        }
                        break;
                    case "jianyu":
                        if (serialPort.IsOpen)
                            serialPort.Close();
                        serialPort.PortName = portName;
                        serialPort.BaudRate = 19200;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;//停止位
                        serialPort.Parity = Parity.None;//校验位
                        serialPort.ReceivedBytesThreshold = 16;
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                        }
                        catch
                        {
                            Log.Write(LogType.WHITE, "设置电子秤型号与端口", "失败");
                            return false;
                        }
                        break;
                    // dahua has a 7-byte threshold and no case in SetZk or SetTk, so zero and tare
                    // report it as unsupported.
                    case "dahua":
                        if (serialPort.IsOpen)
                            serialPort.Close();
                        serialPort.PortName = portName;
                        serialPort.BaudRate = 9600;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;//停止位
                        serialPort.Parity = Parity.None;//校验位
                        serialPort.ReceivedBytesThreshold = 7;
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                        }
                        catch
                        {
                            Log.Write(LogType.WHITE, "设置电子秤型号与端口", "失败");
                            return false;
                        }
                        break;
                    case "acss373":
                        if (serialPort.IsOpen)
                            serialPort.Close();
                        serialPort.PortName = portName;
                        serialPort.BaudRate = 9600;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;//停止位
                        serialPort.Parity = Parity.None;//校验位
                        serialPort.ReceivedBytesThreshold = 8;
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                        }
                        catch
                        {
                            Log.Write(LogType.WHITE, "设置电子秤型号与端口", "失败");
                            return false;
                        }
                        break;
                    case "rongta":
                        if (serialPort.IsOpen)
                            serialPort.Close();
                        serialPort.PortName = portName;
                        serialPort.BaudRate = 19200;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;//停止位
                        serialPort.Parity = Parity.None;//校验位
                        serialPort.ReceivedBytesThreshold = 8;
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                        }
                        catch
                        {
                            Log.Write(LogType.WHITE, "设置电子秤型号与端口", "失败");
                            return false;
                        }
                        break;
                    case "drarevex":
                        // Vendor library path: weights arrive via DrareVexWeigher_OnWeigher, not
                        // the serial port, and the read result is only logged, never checked.
                        byte[] info = new byte[65];
                        // The device information is read into a 65-byte buffer and only logged.
                        // The result code is not checked, so this case, like longfei, always ends
                        // in success.
                        int resInfo = DrareVexWeigher.read_baseinfo_stdcall(info);
                        DrareVexWeigher.OnWeigher += DrareVexWeigher_OnWeigher;
                        DrareVexWeigher.StartDrareVexWeigher();
                        Log.Write(LogType.WHITE, "设置电子秤型号与端口", "读取结果=[" + resInfo + "]," + "设备信息[" + System.Text.Encoding.Default.GetString(info) + "]");
                        break;
                    case "longfei":
                        byte[] infoAll = new byte[65];
                        int resInfoAll = LongFeiWeigher.read_baseinfo_stdcall(infoAll);
                        // longfei reuses the same handler as drarevex; both deliver a double
                        // weight.
                        LongFeiWeigher.OnWeigher += DrareVexWeigher_OnWeigher;
                        LongFeiWeigher.StartDrareVexWeigher();
                        Log.Write(LogType.WHITE, "设置电子秤型号与端口", "读取结果=[" + resInfoAll + "]," + "设备信息[" + System.Text.Encoding.Default.GetString(infoAll) + "]");
                        break;
                    case "customize":
                        if (serialPort.IsOpen)
                            serialPort.Close();
                        // The port is closed first and the configuration read before any setting
                        // is applied. Without start and end markers the case returns false and
                        // leaves the port closed.
                        CustomizeWeigher.ReadCustomizeCfg();
                        if (CustomizeWeigher.customizeCfg.startBytes == null || CustomizeWeigher.customizeCfg.startBytes.Length == 0 ||
                            CustomizeWeigher.customizeCfg.endBytes == null || CustomizeWeigher.customizeCfg.endBytes.Length == 0)
                        {
                            Log.Write(LogType.WHITE, "设置电子秤型号与端口", "配置文件错误");
                            return false;
                        }
                        serialPort.PortName = portName;
                        serialPort.BaudRate = CustomizeWeigher.customizeCfg.baudRate;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;//停止位
                        serialPort.Parity = Parity.None;//校验位
                        // Baud rate and threshold both come from the configuration instead of
                        // fixed values.
                        serialPort.ReceivedBytesThreshold = CustomizeWeigher.customizeCfg.receivedBytesThreshold;
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                            // The sender is started only when send bytes are configured, and only
                            // after the port is open. An exception from it is caught like an open
                            // failure.
                            if (CustomizeWeigher.customizeCfg.sendBytes != null && CustomizeWeigher.customizeCfg.sendBytes.Length != 0)
                                CustomizeWeigher.StartCustomizeSender(serialPort);
                        }
                        catch
                        {
                            Log.Write(LogType.WHITE, "设置电子秤型号与端口", "失败");
                            return false;
                        }
                        break;
                    // An unknown vendor is accepted: _vendor keeps the name and the method returns
                    // true. Incoming data is then ignored, and zero or tare return the unsupported
                    // message.
                    default:
                        break;
                }
            }
            Log.Write(LogType.WHITE, "设置电子秤型号与端口", "成功");
            return true;
        }

        /// <summary>
        /// Allows at most one re-initialisation per minute. The timestamp is updated after
        /// InitWeighter whatever it returns, so a failing restart still waits a minute before the
        /// next try. Called from the receive handler's catch on the serial event thread.
        /// </summary>
        private static void Restart()
        {
            if (_lastRestartTime.AddMinutes(1) > DateTime.Now)
            {
                Log.Write(LogType.WHITE, "重启电子秤", "重启电子秤间隔过短");
                return;
            }
            InitWeighter(_vendor, _portName);
            _lastRestartTime = System.DateTime.Now;
        }

        private static void DrareVexWeigher_OnWeigher(double weight)
        {
            // A value of -1 is dropped; any other weight goes through the same throttle as serial
            // data.
            if (weight != -1)
                sendWeigherEvent(weight);
        }

        /// <summary>
        /// 获取当前电子秤重量
        /// </summary>
        public static string GetWeight()
        {
            // Formats with the current culture, so the decimal separator can be a comma. With no
            // reading this returns "-1.000".
            return _weight.ToString("0.000");
        }

        /// <summary>
        /// 关闭电子秤
        /// </summary>
        public static void CloseWeigher(bool sendEvent)
        {
            // Clearing _vendor first stops the watchdog and makes SetZk and SetTk refuse, even if
            // closing the port throws.
            _vendor = string.Empty;
            try
            {
                if (serialPort.IsOpen)
                    serialPort.Close();
                Log.Write(LogType.WHITE, "电子秤关闭", "成功");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.WHITE, "电子秤关闭", ex.Message);
            }
            // With sendEvent false the scale closes quietly; with true, listeners get "-1" just as
            // for silence.
            if (OnWeigher != null && sendEvent)
                OnWeigher("-1");
            _lastSendTm = System.DateTime.Now.Ticks;
            // Resetting to -1 makes the next reading differ from the stored one, so
            // sendWeigherEvent passes it at once.
            _weight = -1;
        }

        /// <summary>
        /// 置零
        /// </summary>
        public static string SetZk()
        {
            // Returns a user-facing message instead of throwing. Only the final return means a
            // command was sent.
            if (string.IsNullOrEmpty(_vendor))
                return "未设置电子秤参数";
            lock (_locker)//加唯一锁
            {
                // Serial vendors reopen the port if needed and write a fixed command, and aclas
                // and jianyu share one command. Any open or write error becomes the failure
                // message; dahua and unknown vendors fall to default.
                switch (_vendor)
                {
                    case "aclas":
                    case "jianyu":
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                            byte[] sendBytes = new byte[] { 0x3C, 0x5A, 0x4B, 0x3E, 0x09 };
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                        }
                        catch
                        {
                            return "操作失败，请检查电子秤参数是否正确";
                        }
                        break;
                    case "rongta":
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                            byte[] sendBytes = new byte[] { 0x02, 0x5A, 0x03, 0x0D };
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                        }
                        catch
                        {
                            return "操作失败，请检查电子秤参数是否正确";
                        }
                        break;
                    case "acss373":
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                            var sendBytes = new byte[] { 0x5A, 0x45, 0x52, 0x4F, 0x0D, 0x0A };
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                        }
                        catch
                        {
                            return "操作失败，请检查电子秤参数是否正确";
                        }
                        break;
                    // The library calls' results are not checked, so these cases always report
                    // success.
                    case "drarevex":
                        DrareVexWeigher.send_zero_stdcall();
                        break;
                    case "longfei":
                        LongFeiWeigher.send_zero_stdcall();
                        break;
                    case "qihua":
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                            byte[] sendBytes = new byte[] { 0x54, 0x33, 0x0d, 0x0a };
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                        }
                        catch
                        {
                            return "操作失败，请检查电子秤参数是否正确";
                        }
                        break;
                    case "customize":
                        // customize needs zero bytes in its configuration; without them the call
                        // fails before touching the port.
                        if (CustomizeWeigher.customizeCfg.zkBytes == null || CustomizeWeigher.customizeCfg.zkBytes.Length == 0)
                            return "操作失败，请检查电子秤参数是否正确";
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                            var zkBytes = CustomizeWeigher.customizeCfg.zkBytes;
                            serialPort.Write(zkBytes, 0, zkBytes.Length);
                        }
                        catch
                        {
                            return "操作失败，请检查电子秤参数是否正确";
                        }
                        break;
                    default:
                        return "操作失败，暂不支持的电子秤型号";
                }
            }
            return "指令发送成功";
        }

        /// <summary>
        /// 去皮
        /// </summary>
        public static string SetTk()
        {
            if (string.IsNullOrEmpty(_vendor))
                return "未设置电子秤参数";
            lock (_locker)//加唯一锁
            {
                // Same structure as SetZk with tare commands. customize uses tkBytes from its
                // configuration, and a missing value fails before the port is used.
                switch (_vendor)
                {
                    case "aclas":
                    case "jianyu":
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                            byte[] sendBytes = new byte[] { 0x3C, 0x54, 0x4B, 0x3E, 0x09 };
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                        }
                        catch
                        {
                            return "操作失败，请检查电子秤参数是否正确";
                        }
                        break;
                    case "rongta":
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                            byte[] sendBytes = new byte[] { 0x02, 0x54, 0x03, 0x0D };
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                        }
                        catch
                        {
                            return "操作失败，请检查电子秤参数是否正确";
                        }
                        break;
                    case "acss373":
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                            var sendBytes = new byte[] { 0x54, 0x41, 0x52, 0x45, 0x0D, 0x0A };
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                        }
                        catch
                        {
                            return "操作失败，请检查电子秤参数是否正确";
                        }
                        break;
                    case "drarevex":
                        // Library tare calls take a 65-byte buffer, and their results are ignored,
                        // so success is always reported.
                        byte[] info = new byte[65];
                        DrareVexWeigher.set_tare_bykey_stdcall(info);
                        break;
                    case "longfei":
                        byte[] infoAll = new byte[65];
                        LongFeiWeigher.clear_tare_stdcall(infoAll);
                        break;
                    case "qihua":
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                            byte[] sendBytes = new byte[] { 0x52, 0x31, 0x0d, 0x0a };
                            serialPort.Write(sendBytes, 0, sendBytes.Length);
                        }
                        catch
                        {
                            return "操作失败，请检查电子秤参数是否正确";
                        }
                        break;
                    case "customize":
                        if (CustomizeWeigher.customizeCfg.tkBytes == null || CustomizeWeigher.customizeCfg.tkBytes.Length == 0)
                            return "操作失败，请检查电子秤参数是否正确";
                        try
                        {
                            if (!serialPort.IsOpen)
                                serialPort.Open();
                            var zkBytes = CustomizeWeigher.customizeCfg.tkBytes;
                            serialPort.Write(zkBytes, 0, zkBytes.Length);
                        }
                        catch
                        {
                            return "操作失败，请检查电子秤参数是否正确";
                        }
                        break;
                    default:
                        return "操作失败，暂不支持的电子秤型号";
                }
            }
            return "指令发送成功";
        }

        /// <summary>
        /// 指定的电子秤型号 是否支持去皮
        /// </summary>
        public static bool GetWeighterTkCan(string vendor)
        {
            // Built-in vendors are answered from a fixed list; dahua and unknown names give false.
            // For customize, the configuration is loaded only if it has not been read yet, and
            // tare counts as supported only when tkBytes is set.
            if (string.IsNullOrEmpty(vendor))
                return false;
            if (new List<string> { "aclas", "jianyu", "rongta", "drarevex", "acss373", "longfei", "qihua" }.Contains(vendor))
                return true;
            else if ("customize".Equals(vendor))
            {
                if (CustomizeWeigher.customizeCfg == null)
                    CustomizeWeigher.ReadCustomizeCfg();
                if (CustomizeWeigher.customizeCfg.tkBytes != null && CustomizeWeigher.customizeCfg.tkBytes.Length > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs on the SerialPort's event thread once the threshold is reached. It reads whatever
        /// is buffered at that moment, which may be more or less than one frame, so parsers receive
        /// chunks of varying length.
        /// </summary>
        private static void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                double w = 0;
                byte[] inputData = new byte[serialPort.BytesToRead];
                serialPort.Read(inputData, 0, inputData.Length);
                // Library vendors and an empty or unknown vendor reach default and leave without
                // an event, because their data does not come through this port.
                switch (_vendor)
                {
                    case "aclas":
                    case "jianyu":
                        w = AclasWeigher.analysisWeigher(inputData);
                        break;
                    case "qihua":
                        w = QiHuaWeigher.analysisWeigher(inputData);
                        break;
                    case "dahua":
                        w = DahuaWeigher.analysisWeigher(inputData);
                        break;
                    case "acss373":
                        w = Acss373Weigher.analysisWeigher(inputData);
                        break;
                    case "rongta":
                        w = RongtaWeigher.analysisWeigher(inputData);
                        break;
                    case "customize":
                        w = CustomizeWeigher.analysisWeigher(inputData);
                        break;
                    default:
                        return;
                }
                // A -1 from a parser is not forwarded; any other value, including 0, is.
                if (w != -1)
                    sendWeigherEvent(w);
            }
            catch (Exception ex)
            {
                // Any exception from reading or parsing is logged and triggers Restart, which
                // re-runs InitWeighter at most once a minute.
                Log.Write(LogType.ERROR, "电子秤接受消息异常", ex.Message);
                Restart();
            }
        }

        /// <summary>
        /// Throttles events. A weight is sent when it differs from the last one, when the last send
        /// was not a repeat, or when more than 6,000,000 ticks (0.6 s) have passed. Trace with
        /// 1.000 stored and readings 1.200, 1.200, 1.200 within 0.6 s: the first differs and is
        /// sent with _standFlag false. The second is sent because _standFlag was false, and it sets
        /// the flag true. The third is dropped. Every send clears _notifyError so a later silence
        /// is reported again.
        /// </summary>
        private static void sendWeigherEvent(double weight)
        {
            if ((DateTime.Now.Ticks - _lastSendTm) > 6000000 || _weight != weight || !_standFlag)
            {
                // Computed before _weight is overwritten, so it compares the new weight with the
                // previous one.
                _standFlag = _weight == weight;
                if (OnWeigher != null)
                    OnWeigher(weight.ToString("0.000"));
                _lastSendTm = DateTime.Now.Ticks;
                _weight = weight;
                _notifyError = false;
            }
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits plus a space, so {0x01, 0xAB} gives "01 AB ".
        /// Null gives an empty string.
        /// </summary>
        private static string byteToHexStr(byte[] bytes)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr += bytes[i].ToString("X2") + " ";
                }
            }
            return returnStr;
        }
    }
}
