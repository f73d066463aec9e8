/*
 * Decodes weights from a serial scale whose frame format comes from `customize.ini`.
 * `ReadCustomizeCfg` must run first, because `analysisWeigher` and the sender thread both read the
 * static `customizeCfg`. Incoming chunks are appended to a static buffer until a start marker and
 * an end marker are both present. The bytes between them are then decoded as text, as a big-endian
 * 16-bit value or as a little-endian value with a sign byte, chosen by `byteFlag`.
 * `StartCustomizeSender` starts one background thread that keeps writing the configured request
 * bytes to the port.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 自定义秤
    /// </summary>
    class CustomizeWeigher
    {
        /// <summary>
        /// Stays null until `ReadCustomizeCfg` runs; a later call to that method replaces it with a
        /// fresh instance.
        /// </summary>
        public static CustomizeCfg customizeCfg = null;

        /// <summary>
        /// Carries bytes that are not yet consumed from one `analysisWeigher` call to the next, so
        /// a frame split across serial reads can still be decoded.
        /// </summary>
        private static byte[] cacheBytes = new byte[0];

        /// <summary>
        /// Returns the weight of the first complete frame in the buffer, or -1 when no frame is
        /// complete yet or decoding fails. Only one frame is consumed per call, so extra frames
        /// stay buffered for later calls.
        /// </summary>
        public static double analysisWeigher(byte[] bytes)
        {
            if (cacheBytes.Length != 0)
            {
                byte[] rs = new byte[cacheBytes.Length + bytes.Length];
                cacheBytes.CopyTo(rs, 0);
                bytes.CopyTo(rs, cacheBytes.Length);
                cacheBytes = rs;
            }
            else {
                // With an empty buffer, the caller's array is kept by reference, so the caller
                // must not refill that array afterwards.
                cacheBytes = bytes;
            }

            // `startBytes` and `endBytes` must be configured; if either was absent from the INI,
            // `_indexOf` receives a null pattern and throws.
            var startIndex = _indexOf(cacheBytes, customizeCfg.startBytes);
            if (startIndex < 0)
            {
                return -1;
            }
            // The end marker is searched from the start of the buffer, not from after the start
            // marker, which is why the order check below is needed.
            var endIndex = _indexOf(cacheBytes, customizeCfg.endBytes);
            if (endIndex < 0)
            {
                return -1;
            }
            // An end marker before the start marker belongs to a broken frame. For example, with
            // the start at 5 and the end at 2, bytes 0–4 are dropped and the call waits for more
            // data.
            if (endIndex < startIndex)
            {
                cacheBytes = cacheBytes.Skip(startIndex).ToArray();
                return -1;
            }
            double wig = -1;
            // An empty `byteFlag` means a text payload, "1" means big-endian bytes and "2" means
            // little-endian bytes. Any other value leaves the result at -1 but still consumes the
            // frame.
            if (string.IsNullOrWhiteSpace(customizeCfg.byteFlag))
            {
                // The payload starts `startOffset` bytes after the start marker and stops at the
                // end marker. If the offset reaches past the end marker, the computed length is
                // negative and `GetString` throws.
                wig = _analysisWeigher(Encoding.Default.GetString(cacheBytes, startIndex +customizeCfg.startBytes.Length + customizeCfg.startOffset, endIndex - startIndex - customizeCfg.startBytes.Length - customizeCfg.startOffset));
            }
            else if (customizeCfg.byteFlag == "1")
            {
                List<byte> rsb = new List<byte>();
                for (int i = startIndex + customizeCfg.startBytes.Length + customizeCfg.startOffset; i < endIndex; i++)
                {
                    rsb.Add(cacheBytes[i]);
                }
                wig = _analysisWeigherByte(rsb.ToArray());
            }
            else if (customizeCfg.byteFlag == "2")
            {
                List<byte> rsb = new List<byte>();
                for (int i = startIndex + customizeCfg.startBytes.Length + customizeCfg.startOffset; i < endIndex; i++)
                {
                    rsb.Add(cacheBytes[i]);
                }
                wig = _analysisWeigherByte2(rsb.ToArray());
            }
            // Drops everything up to and including the end marker plus `endOffset` further bytes.
            // For example, with the end marker at index 8, an `endBytes` length of 2 and an
            // `endOffset` of 1, the buffer is kept from index 11 onward.
            if (cacheBytes.Length > endIndex + customizeCfg.endBytes.Length + customizeCfg.endOffset)
            {
                cacheBytes = cacheBytes.Skip(endIndex + customizeCfg.endBytes.Length + customizeCfg.endOffset).ToArray();
            }
            else
            {
                cacheBytes = new byte[0];
            }
            return wig;
        }

        /// <summary>
        /// 寻找字节序列首次出现的位置
        /// </summary>
        /// <param name="data"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static int _indexOf(byte[] data, byte[] pattern)
        {
            // Returns the index of the first occurrence of `pattern` in `data`, or -1 if there is
            // none. An empty `data` always gives -1, and an empty `pattern` matches at 0 when
            // `data` is non-empty.
            if (data.Length == 0 || data.Length < pattern.Length) return -1;

            int lengthOfPattern = pattern.Length;
            int index = data.Length - lengthOfPattern;

            bool isMatch = false;

            for (int indexOfData = 0; indexOfData <= index; ++indexOfData)
            {
                var indexOfDataMatching = 0;
                // Compares byte by byte from each candidate position. `isMatch` becomes true only
                // after every pattern byte has matched, and the first mismatch moves on to the
                // next position.
                while (!((isMatch = indexOfDataMatching == lengthOfPattern) || data[indexOfData + indexOfDataMatching] != pattern[indexOfDataMatching]))
                    ++indexOfDataMatching;

                if (isMatch)
                {
                    return indexOfData;
                }
            }
            return -1;
        }

        //解析称重串得称重信息
        private static double _analysisWeigher(string str)
        {
            // Text shorter than 5 characters is rejected before parsing.
            if (str.Length < 5)
            {
                return -1;
            }
            double wig = -1;
            // Invariant culture makes "." the decimal separator whatever the machine's locale, and
            // `NumberStyles.Float` accepts surrounding spaces, a sign and an exponent.
            if (double.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out wig))
            {
                return wig;
            }
            
            return -1;
        }

        //解析称重串得称重信息
        private static double _analysisWeigherByte(byte[] bytes)
        {
            if (bytes.Length < 2)
            {
                return -1;
            }
            // Big-endian: 0x04 0xD2 gives 1234, which is returned as 1.234. Bytes after the first
            // two are ignored.
            return (bytes[0] * 256 + bytes[1]) / 1000f;
            
        }

        //解析称重串得称重信息
        private static double _analysisWeigherByte2(byte[] bytes)
        {
            if (bytes.Length < 2)
            {
                return -1;
            }
            // Little-endian: 0xD2 0x04 gives 1234. A third byte of 0xFF marks the value as
            // negative: 0x2E 0xFB 0xFF gives 64302 - 65536 = -1234, returned as -1.234.
            float wight = (float)(bytes[1] * 256 + bytes[0]);
            if (bytes.Length >= 3 )
            {
                if (bytes[2] == 0xff)
                {
                    wight = wight - 65536;
                }
                
            }
            return wight / 1000;

        }

        /// <summary>
        /// Loads section `cfg` of `customize.ini` from the current working directory into a new
        /// `CustomizeCfg`. The hex keys are trimmed and converted to bytes, and keys left empty
        /// stay null.
        /// </summary>
        public static void ReadCustomizeCfg()
        {
            customizeCfg = new CustomizeCfg();
            IniHelper ih = new IniHelper(Environment.CurrentDirectory + "\\customize.ini");

            var bBaudRate = ih.ReadIniFile("cfg", "baudRate");
            int baudRateInt = 9600;
            int.TryParse(bBaudRate, out baudRateInt);
            customizeCfg.baudRate = baudRateInt;

            var bReceivedBytesThreshold = ih.ReadIniFile("cfg", "receivedBytesThreshold");
            int receivedBytesThresholdInt = 1;
            int.TryParse(bReceivedBytesThreshold, out receivedBytesThresholdInt);
            customizeCfg.receivedBytesThreshold = receivedBytesThresholdInt;

            string sendBytesValue = ih.ReadIniFile("cfg", "sendBytes");
            if (!string.IsNullOrEmpty(sendBytesValue))
            {
                sendBytesValue = sendBytesValue.Trim();
                customizeCfg.sendBytes = HexStringToByte(sendBytesValue);
            }

            string bStartBytes = ih.ReadIniFile("cfg", "startBytes");
            if (!string.IsNullOrEmpty(bStartBytes))
            {
                bStartBytes = bStartBytes.Trim();
                customizeCfg.startBytes = HexStringToByte(bStartBytes);
            }
            var bStartOffset = ih.ReadIniFile("cfg", "startOffset");
            int startOffsetInt = 1;
            int.TryParse(bStartOffset, out startOffsetInt);
            customizeCfg.startOffset = startOffsetInt;

            string bEndBytes = ih.ReadIniFile("cfg", "endBytes");
            if (!string.IsNullOrEmpty(bEndBytes))
            {
                bEndBytes = bEndBytes.Trim();
                customizeCfg.endBytes = HexStringToByte(bEndBytes);
            }
            var bEndOffset = ih.ReadIniFile("cfg", "endOffset");
            int endOffsetInt = 1;
            int.TryParse(bEndOffset, out endOffsetInt);
            customizeCfg.endOffset = endOffsetInt;

            customizeCfg.byteFlag= ih.ReadIniFile("cfg", "byteFlag");

            string bzkBytes = ih.ReadIniFile("cfg", "zkBytes");
            if (!string.IsNullOrEmpty(bzkBytes))
            {
                bzkBytes = bzkBytes.Trim();
                customizeCfg.zkBytes = HexStringToByte(bzkBytes);
            }

            string btkBytes = ih.ReadIniFile("cfg", "tkBytes");
            if (!string.IsNullOrEmpty(btkBytes))
            {
                btkBytes = btkBytes.Trim();
                customizeCfg.tkBytes = HexStringToByte(btkBytes);
            }

            // The timeout defaults to 200 ms when the key is empty; a non-numeric value makes
            // `Convert.ToInt32` throw out of this method.
            customizeCfg.sendTimeOut = 200;
            string bsendTimeOutStr = ih.ReadIniFile("cfg", "timeOut");
            if (!string.IsNullOrEmpty(bsendTimeOutStr))
            {
                bsendTimeOutStr = bsendTimeOutStr.Trim();
                customizeCfg.sendTimeOut = Convert.ToInt32(bsendTimeOutStr);
            }

        }

        #region 循环发送
        private static Thread ThreadCustomizeSender = null;
        private static System.IO.Ports.SerialPort _serialPort = null;
        /// <summary>
        /// Only the first call starts the thread and records the port; later calls, even with a
        /// different port, do nothing.
        /// </summary>
        public static void StartCustomizeSender(System.IO.Ports.SerialPort serialPort)
        {
            if (ThreadCustomizeSender == null)
            {
                _serialPort = serialPort;
                ThreadCustomizeSender = new Thread(ThreadCustomizeSenderHandler);
                ThreadCustomizeSender.IsBackground = true;
                ThreadCustomizeSender.Priority = ThreadPriority.Lowest;
                ThreadCustomizeSender.Start();
            }
            
  
            
        }


        /// <summary>
        /// Loops for the life of the process, writing `sendBytes` whenever the port is open.
        /// Exceptions from the write are swallowed so that one failed write does not end the loop.
        /// </summary>
        private static void ThreadCustomizeSenderHandler()
        {
            while (true)
            {
                try {
                    if (_serialPort.IsOpen)
                    {
                        _serialPort.Write(customizeCfg.sendBytes, 0, customizeCfg.sendBytes.Length);
                    }
                }
                catch
                {

                }
                // Sleeps on every pass, including when the port is closed, so `sendTimeOut` sets
                // the polling interval in milliseconds.
                Thread.Sleep(customizeCfg.sendTimeOut);
            }


        }
        #endregion

        #region 数据转换
        /// <summary>
        /// 字符串转16进制格式 如"ABCDEF"
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        private static byte[] HexStringToByte(string hs)
        {
            // Converts each pair of hex digits into one byte: "1B70" gives {0x1B, 0x70}. A
            // trailing odd character is dropped, and a non-hex pair makes `Convert.ToByte` throw.
            string strd = "";
            byte[] strValue = new byte[hs.Length / 2];
            for (int i = 0; i < (hs.Length / 2); i++)
            {
                strd = hs.Substring(i * 2, 2);
                strValue[i] = System.Convert.ToByte(strd, 16);
            }
            return strValue;
        }

        /// <summary>
        /// 字节转16进制字符串
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static string ByteToHexString(byte[] data)
        {
            // Produces two lowercase hex digits per byte: {0x0A, 0xFF} gives "0aff".
            string temp = "";
            for (int i = 0; i < data.Length; i++)
            {
                //转16进制  
                string c = Convert.ToString(data[i], 16).PadLeft(2, '0');
                temp += c;
            }
            return temp;
        }
        #endregion
    }

    /// <summary>
    /// Holds the values read from `customize.ini`; `CustomizeWeigher` keeps a single shared
    /// instance of it.
    /// </summary>
    internal class CustomizeCfg
    {
        //串口基础设置
        public byte[] sendBytes { get; set; }
        public int baudRate { get; set; }
        public int receivedBytesThreshold { get; set; }

        //截取设置
        public byte[] startBytes { get; set; }
        /// <summary>
        /// Number of bytes skipped after the start marker before the payload begins.
        /// </summary>
        public int startOffset { get; set; }
        public byte[] endBytes { get; set; }
        /// <summary>
        /// Number of extra bytes after the end marker that are discarded together with the frame.
        /// </summary>
        public int endOffset { get; set; }
        /// <summary>
        /// Selects the payload decoder in `analysisWeigher`: empty means text, "1" means big-endian
        /// and "2" means little-endian with a sign byte.
        /// </summary>
        public string byteFlag { get; set; }

        public byte[] zkBytes { get; set; }
        public byte[] tkBytes { get; set; }
        /// <summary>
        /// Pause in milliseconds between writes in the sender loop.
        /// </summary>
        public int sendTimeOut { get; set; }
    }
}
