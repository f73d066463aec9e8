/*
 * Turns raw serial chunks from a weighing scale into a weight. Bytes are appended to a static
 * buffer shared by every call until a CR LF pair arrives. The text before that pair is decoded,
 * the consumed bytes are dropped, and _analysisWeigher pulls out the number and parses it. Calls
 * must therefore follow the order in which the port delivered the data.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 埃索计量解析
    /// </summary>
    internal class Acss373Weigher
    {
        /// <summary>
        /// Holds bytes that have arrived but are not yet ended by CR LF. Only the first complete
        /// line is consumed per call, so any later complete lines wait for the next call.
        /// </summary>
        private static byte[] cacheBytes = new byte[0];

        /// <summary>
        /// 解析磅秤数据
        /// </summary>
        /// <param name="bytes">串口读取的数据</param>
        /// <returns>重量，解析失败返回-1</returns>
        public static double analysisWeigher(byte[] bytes)
        {
            if (cacheBytes.Length != 0)
            {
                byte[] buffer = new byte[cacheBytes.Length + bytes.Length];
                cacheBytes.CopyTo(buffer, 0);
                bytes.CopyTo(buffer, cacheBytes.Length);
                cacheBytes = buffer;
            }
            else
            {
                cacheBytes = bytes;
            }

            // codeLen is the index of the CR, which is also the length of the line body.
            int codeLen = _indexOf(cacheBytes);
            if (codeLen < 0)
            {
                return -1;
            }

            string message = Encoding.Default.GetString(cacheBytes, 0, codeLen);
            if (cacheBytes.Length > codeLen + 2)
            {//清理读取完毕的数据 \r\n占2位
                cacheBytes = cacheBytes.Skip(codeLen + 2).ToArray();
            }
            else
            {
                cacheBytes = new byte[0];
            }

            return _analysisWeigher(message);
        }

        private static int _indexOf(byte[] bs)
        {
            for (int i = 1; i < bs.Length; i++)
            {
                if (bs[i - 1] == 0x0d && bs[i] == 0x0a)
                {
                    return i - 1;
                }
            }
            return -1;
        }

        private static double _analysisWeigher(string str)
        {
            // A "P" at index 0 is left alone; only a later one cuts off the tail.
            int index = str.IndexOf("P");
            if (index > 0)
            {
                str = str.Substring(0, index);
            }

            // Example: "  1.250P" is cut to "  1.250", the space at index 0 gives "1.250", and
            // 1.25 is returned. With neither a space nor a '-', the text starts two characters
            // before the dot.
            int s = str.IndexOf(' ');
            if (s < 0)
            {
                s = str.IndexOf("-");
            }
            if (s > -1)
            {
                str = str.Substring(s).Trim();
            }
            else
            {
                s = str.IndexOf(".") - 2;
                if (s > -1)
                {
                    str = str.Substring(s).Trim();
                }
            }

            // Anything shorter than five characters, such as "0.5", is rejected with -1.
            if (str.Length < 5)
            {
                return -1;
            }

            double w = -1;
            if (double.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out w))
            {
                return w;
            }

            return -1;
        }
    }
}
