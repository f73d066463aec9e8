/*
 * Reads weights from a serial stream in which each frame starts with byte 0x02. Chunks are
 * buffered until 8 bytes are available from the marker. The 6 characters starting two bytes after
 * the marker are taken as digits, a decimal point is inserted after the third digit, and the frame
 * is dropped from the buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// RongtaWeight
    /// </summary>
    class RongtaWeigher
    {
        private static byte[] cacheBytes = new byte[0];

        public static double analysisWeigher(byte[] bytes)
        {

            if (cacheBytes.Length != 0)
            {
                byte[] rs = new byte[cacheBytes.Length + bytes.Length];
                cacheBytes.CopyTo(rs, 0);
                bytes.CopyTo(rs, cacheBytes.Length);
                cacheBytes = rs;
            }
            else
            {
                cacheBytes = bytes;
            }

            var startIndex = _indexOf(cacheBytes);
            if (startIndex < 0)
            {
                return -1;
            }

            //获取信息(前面有一位状态位)
            if (cacheBytes.Length < startIndex + 8)
            {
                return -1;
            }
            // For example, the characters "001234" become "001.234", which is returned as 1.234.
            var strWeight = Encoding.Default.GetString(cacheBytes, startIndex + 2, 6);
            if (cacheBytes.Length > startIndex + 8)
            {
                // Only bytes after the 8-byte frame are kept; anything before the marker is
                // discarded with it.
                cacheBytes = cacheBytes.Skip(startIndex + 8).ToArray();
            }
            else
            {
                cacheBytes = new byte[0];
            }

            return _analysisWeigher(strWeight);
        }

        private static int _indexOf(byte[] bs)
        {
            for (int i = 0; i < bs.Length; i++)
            {
                if (bs[i] == 0x02)
                {
                    return i;
                }
            }
            return -1;
        }

        //解析称重串得称重信息
        private static double _analysisWeigher(string str)
        {
            // The decimal point always goes after the third character, so the scale must send
            // exactly three integer digits.
            str = str.Insert(3, ".");
            double wig = -1;
            if (double.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out wig))
            {
                return wig;
            }
            else
            {
                return -1;
            }
        }
    }
}
