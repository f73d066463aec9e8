/*
 * Polls a weighing scale through a native DLL on one background thread and passes each reading to
 * the static OnWeigher event. StartDrareVexWeigher starts the thread once. Every 150 ms the loop
 * fills a 32-byte buffer with read_standard_stdcall and parses a stable reading into a double. It
 * raises OnWeigher with that value, or with -1 for an unstable reading or any failure.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;

namespace CashRegisterApp.Common.Drivers
{
    class DrareVexWeigher
    {
        public delegate void WeigherHandler(double weight);

        /// <summary>
        /// Static, so all subscribers share one stream of readings, and handlers run on the polling
        /// thread rather than the subscriber's thread.
        /// </summary>
        public static event WeigherHandler OnWeigher;

        /// <summary>
        /// Stays null until the first start, and StartDrareVexWeigher checks it so that a second
        /// call does not create another polling thread.
        /// </summary>
        private static Thread ThreadDrareVexWeigher;

        [DllImport("toledo\\pos_ad_dll.dll", EntryPoint = "read_baseinfo_stdcall", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int read_baseinfo_stdcall(byte[] str);
        [DllImport("toledo\\pos_ad_dll.dll", EntryPoint = "send_zero_stdcall", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int send_zero_stdcall();
        [DllImport("toledo\\pos_ad_dll.dll", EntryPoint = "send_tare_stdcall", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int send_tare_stdcall(byte[] str);
        [DllImport("toledo\\pos_ad_dll.dll", EntryPoint = "set_tare_bykey_stdcall", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int set_tare_bykey_stdcall(byte[] str);

        [DllImport("toledo\\pos_ad_dll.dll", EntryPoint = "read_standard_stdcall", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int read_standard_stdcall(byte[] str);

        public static void StartDrareVexWeigher()
        {
            if (ThreadDrareVexWeigher == null)
            {
                ThreadDrareVexWeigher = new Thread(ThreadDrareVexWeigherHandler);
                // A background thread, so this endless loop does not keep the process alive once
                // the foreground threads end.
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
                    // A fresh buffer on each pass, so bytes from an earlier reading cannot carry
                    // into this one.
                    byte[] bbb = new byte[32];
                    var result = DrareVexWeigher.read_standard_stdcall(bbb);
                    if (OnWeigher != null)
                    {
                        // -1 is sent for an unstable reading, the same value the catch sends on
                        // failure, so subscribers get one signal for "no usable weight".
                        var weigherStr = "-1";
                        if (result == 0xf0) //0xf1是不稳定的反馈，0xf0是稳定的反馈
                        {
                            weigherStr = Encoding.Default.GetString(bbb, 1, bbb.Length - 1);  //由于byte数据第一位会自动多出一位，于是减1，以免获取计算错误数据
                            // Keeps only the text before the first 'P'; for example "1.234P"
                            // becomes "1.234", and text with no 'P' stays whole.
                            weigherStr = weigherStr.Split('P')[0];
                        }
                        // InvariantCulture makes '.' the decimal separator whatever the Windows
                        // locale is.
                        OnWeigher.Invoke(double.Parse(weigherStr, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                catch
                {
                    if (OnWeigher != null)
                    {
                        OnWeigher.Invoke(-1);
                    }
                }
                // Runs after both success and failure, which gives about six or seven polls a
                // second even when every read throws.
                Thread.Sleep(150);
            }
        }
    }
}
