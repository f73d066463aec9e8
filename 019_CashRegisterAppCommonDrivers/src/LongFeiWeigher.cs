/*
 * Polls a scale through a native DLL on one background thread and raises the static OnWeigher
 * event with each reading. Every raw reply is written to the log before it is parsed.
 * StartDrareVexWeigher creates the thread only once. Each pass reads a 32-byte buffer and reports
 * the parsed weight for a stable result, or -1 for an unstable one. Any exception is reported as
 * -1, and the loop sleeps 150 ms between polls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.Drivers
{
    class LongFeiWeigher
    {
        public delegate void WeigherHandler(double weight);

        /// <summary>
        /// Handlers are invoked on the polling thread, so UI subscribers must marshal back to their
        /// own thread themselves.
        /// </summary>
        public static event WeigherHandler OnWeigher;

        /// <summary>
        /// Null until StartDrareVexWeigher runs, and the null check there keeps repeated calls from
        /// starting extra threads.
        /// </summary>
        private static Thread ThreadDrareVexWeigher;

        [DllImport("toledo\\lf_pos_dll.dll", EntryPoint = "read_baseinfo_stdcall", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int read_baseinfo_stdcall(byte[] str);
        [DllImport("toledo\\lf_pos_dll.dll", EntryPoint = "send_zero_stdcall", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int send_zero_stdcall();
        [DllImport("toledo\\lf_pos_dll.dll", EntryPoint = "send_tare_stdcall", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int send_tare_stdcall(byte[] str);
        [DllImport("toledo\\lf_pos_dll.dll", EntryPoint = "clear_tare_stdcall", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int clear_tare_stdcall(byte[] str);

        [DllImport("toledo\\lf_pos_dll.dll", EntryPoint = "read_standard_stdcall", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int read_standard_stdcall(byte[] str);

        public static void StartDrareVexWeigher()
        {
            if (ThreadDrareVexWeigher == null)
            {
                ThreadDrareVexWeigher = new Thread(ThreadDrareVexWeigherHandler);
                // Background and lowest priority, so the endless loop neither keeps the process
                // alive nor competes with the UI.
                ThreadDrareVexWeigher.IsBackground = true;
                ThreadDrareVexWeigher.Priority = ThreadPriority.Lowest;
                ThreadDrareVexWeigher.Start();
            }
        }

        private static void ThreadDrareVexWeigherHandler()
        {
            while (true)
            {
                try
                {
                    // A new zeroed buffer on each pass, so a short reply cannot pick up bytes from
                    // the previous one.
                    byte[] buffer = new byte[32];
                    var result = LongFeiWeigher.read_standard_stdcall(buffer);
                    // Decoded from index 1, as in the stable branch below, and logged on every
                    // pass, even with no subscriber or an unstable result.
                    var reply = Encoding.Default.GetString(buffer, 1, buffer.Length - 1);
                    Log.Write(LogType.电子秤, "电子秤返回数据:", reply);

                    if (OnWeigher != null)
                    {
                        var weigherStr = "-1";
                        if (result == 0xf0) //0xf1是不稳定的反馈，0xf0是稳定的反馈
                        {
                            weigherStr = Encoding.Default.GetString(buffer, 1, buffer.Length - 1);  //由于byte数据第一位会自动多出一位，于是减1，以免获取计算错误数据
                            // Only the text before the first 'P' is parsed; for example "0.850P"
                            // gives "0.850".
                            weigherStr = weigherStr.Split('P')[0];
                        }
                        // double.Parse uses the invariant culture, and bytes after the number can
                        // make it throw. That lands in the catch below and reports -1.
                        OnWeigher.Invoke(double.Parse(weigherStr, CultureInfo.InvariantCulture));
                    }
                }
                catch
                {
                    // Also reached when a subscriber's handler throws, so subscribers then receive
                    // an extra -1 right after the failed call.
                    if (OnWeigher != null)
                    {
                        OnWeigher.Invoke(-1);
                    }
                }
                // The pause runs after both outcomes, so a DLL that keeps failing still yields
                // only one -1 about every 150 ms.
                Thread.Sleep(150);
            }
        }
    }
}
