/*
 * Polls a Dibao scale over a serial port and turns its CR-terminated text frames into signed
 * kilogram weights. StartDibaoSender starts a single background thread that writes a one-byte
 * request to the given port every 150 ms. analysisWeigher is fed the received bytes and joins them
 * with a static leftover buffer under cacheLock. It then parses every complete frame and returns
 * the last valid one, or NaN. Incomplete trailing bytes are kept for the next call.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 迪宝电子秤解析
    /// </summary>
    public class DibaoWeigher
    {
        static byte[] cacheBytes = new byte[0];
        /// <summary>
        /// Cap on buffered bytes; beyond it only the newest 4096 bytes are kept.
        /// </summary>
        const int MaxCacheLength = 4096;
        const int SendIntervalMs = 150;

        static Thread ThreadDibaoSender = null;
        static System.IO.Ports.SerialPort _serialPort = null;
        static readonly byte[] SendBytes = new byte[] { (byte)0x24 };

        static readonly object cacheLock = new object();

        /// <summary>
        /// 迪宝电子秤的定时发送线程
        /// 每150ms向串口发送一次发送命令
        /// </summary>
        public static void StartDibaoSender(System.IO.Ports.SerialPort serialPort)
        {
            if (ThreadDibaoSender == null)
            {
                _serialPort = serialPort;
                ThreadDibaoSender = new Thread(ThreadDibaoSenderHandler);
                ThreadDibaoSender.IsBackground = true;
                ThreadDibaoSender.Priority = ThreadPriority.Lowest;
                ThreadDibaoSender.Start();
            }
        }

        private static void ThreadDibaoSenderHandler()
        {
            // Runs for the life of the process. Write errors are swallowed so the thread never
            // exits.
            while (true)
            {
                try
                {
                    if (_serialPort != null && _serialPort.IsOpen)
                    {
                        _serialPort.Write(SendBytes, 0, SendBytes.Length);
                    }
                }
                catch { }
                Thread.Sleep(SendIntervalMs);
            }
        }

        /// <summary>
        /// 迪宝重量数据解析
        /// </summary>
        /// <returns>KG重量（含负号），本批无有效帧时 double.NaN</returns>
        public static double analysisWeigher(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return double.NaN;

            lock (cacheLock)
            {
                try
                {
                    byte[] data;
                    if (cacheBytes.Length != 0)
                    {
                        data = new byte[cacheBytes.Length + bytes.Length];
                        Buffer.BlockCopy(cacheBytes, 0, data, 0, cacheBytes.Length);
                        Buffer.BlockCopy(bytes, 0, data, cacheBytes.Length, bytes.Length);
                    }
                    else
                    {
                        data = bytes;
                    }

                    if (data.Length > MaxCacheLength)
                    {
                        // 保留尾部，避免丢最末一帧
                        byte[] tail = new byte[MaxCacheLength];
                        // The cut can split a frame at the front. That fragment then fails
                        // ParseFrame and is skipped.
                        Buffer.BlockCopy(data, data.Length - MaxCacheLength, tail, 0, MaxCacheLength);
                        data = tail;
                    }

                    double lastWeight = double.NaN;
                    int crIdx;
                    // Each pass consumes one frame up to its CR and copies the remainder into a
                    // new array. Example: "1.2" CR "0.5-" CR "0.3" yields 1.2 and then -0.5,
                    // returns -0.5 and caches "0.3".
                    while ((crIdx = IndexOfCr(data)) >= 0)
                    {
                        string frame = Encoding.ASCII.GetString(data, 0, crIdx);
                        int rest = crIdx + 1;
                        if (rest < data.Length)
                        {
                            byte[] next = new byte[data.Length - rest];
                            Buffer.BlockCopy(data, rest, next, 0, next.Length);
                            data = next;
                        }
                        else
                        {
                            data = new byte[0];
                        }

                        // An unparsable frame keeps the earlier valid weight, so one bad frame
                        // does not hide a good reading from the same batch.
                        double parsed = ParseFrame(frame);
                        if (!double.IsNaN(parsed))
                        {
                            lastWeight = parsed;
                        }
                    }

                    // Whatever follows the last CR becomes the cache, even when it is empty.
                    cacheBytes = data;
                    return lastWeight;
                }
                catch (Exception error)
                {
                    Common.LogManager.Log.Write(Common.LogManager.LogType.ERROR, "迪宝电子秤解析异常", error.Message);
                    // After an exception the cache is cleared so the same bad bytes are not parsed
                    // again.
                    cacheBytes = new byte[0];
                    return double.NaN;
                }
            }
        }

        private static int IndexOfCr(byte[] bs)
        {
            for (int i = 0; i < bs.Length; i++)
            {
                if (bs[i] == 13) return i;
            }
            return -1;
        }

        /// <summary>
        /// 解析单帧如 "2.134-"、"0.001"、"1.238-"；负号可在数字左侧(符号位)或尾部
        /// </summary>
        private static double ParseFrame(string frame)
        {
            if (string.IsNullOrEmpty(frame)) return double.NaN;
            string s = frame.Trim();
            if (s.Length == 0) return double.NaN;

            bool neg = false;
            if (s.EndsWith("-"))
            {
                neg = true;
                s = s.Substring(0, s.Length - 1).Trim();
            }
            else if (s.StartsWith("-"))
            {
                neg = true;
                s = s.Substring(1).Trim();
            }
            else if (s.StartsWith("+"))
            {
                s = s.Substring(1).Trim();
            }
            if (s.Length == 0) return double.NaN;
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double mag))
            {
                // Only frames that still fail after the sign is removed are logged as warnings.
                // Empty frames return NaN without a log.
                Common.LogManager.Log.Write(Common.LogManager.LogType.WARN, "迪宝电子秤解析失败", "frame=[" + frame + "]");
                return double.NaN;
            }
            return neg ? -mag : mag;
        }
    }
}
