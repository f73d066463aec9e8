/*
 * Reads a weight in grams from serial chunks and returns it in kilograms. A frame starts with LF
 * CR and is followed by either five characters or a space and four. analysisWeigher01 looks for a
 * frame in the current chunk alone. If none is found, analysisWeigher02 joins the previous chunk
 * with this one to catch a frame split across two reads. The static cacheBytes keeps just the last
 * chunk, so calls must follow the port's order.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using System;
using System.IO.Ports;
using System.Text;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 大华磅秤串口解析
    /// </summary>
    internal class DahuaWeigher
    {
        /// <summary>
        /// Holds only the most recent chunk, not an accumulating stream. It is replaced on every
        /// path except when no LF CR is found in the joined bytes.
        /// </summary>
        private static byte[] cacheBytes = new byte[0];
        /// <summary>
        /// 解析磅秤数据
        /// </summary>
        /// <param name="bytes">串口读取的数据</param>
        /// <returns>重量（千克），解析失败返回-1</returns>
        public static double analysisWeigher(byte[] bytes)
        {
            double weigh = analysisWeigher01(bytes);
            if (weigh == -1)
            {
                weigh = analysisWeigher02(bytes);
            }
            else
            {
                cacheBytes = bytes;
            }
            return weigh;
        }

        private static double analysisWeigher01(byte[] bytes)
        {
            if (bytes.Length < 7)
            {
                return -1;
            }

            for (int i = 0; i < bytes.Length; i++)
            {
                // Requires i + 6 to be in range so a full seven-byte frame fits. Example: 0A 0D 20
                // '1' '2' '3' '4' reads "1234" and returns 1.234.
                if (bytes[i] == 0x0a && bytes.Length > i + 6 && bytes[i + 1] == 0x0d)
                {
                    string str = "";
                    if (bytes[i + 2] == 0x20)
                    {
                        str = Encoding.Default.GetString(bytes, i + 3, 4);
                    }
                    else
                    {
                        str = Encoding.Default.GetString(bytes, i + 2, 5);
                    }

                    double w = -1;
                    double.TryParse(str, out w);
                    //克转换为千克
                    return w / 1000;
                }
            }
            return -1;
        }

        private static double analysisWeigher02(byte[] bytes)
        {
            if (cacheBytes.Length != 0)
            {
                byte[] buff = new byte[cacheBytes.Length + bytes.Length];
                cacheBytes.CopyTo(buff, 0);
                bytes.CopyTo(buff, cacheBytes.Length);

                // The seven bytes starting at the LF are copied out and re-parsed by
                // analysisWeigher01, which sees them as one complete frame.
                byte[] buffer = new byte[7];
                int codeLen = _indexOf(buff);
                if (codeLen < 0)
                {
                    return -1;
                }

                // The frame is still incomplete even with both chunks joined.
                if (buff.Length < codeLen + 7)
                {
                    cacheBytes = bytes;
                    return -1;
                }
                for (int i = 0; i < 7; i++)
                {
                    buffer[i] = buff[codeLen + i];
                }
                cacheBytes = bytes;

                return analysisWeigher01(buffer);
            }
            else
            {
                cacheBytes = bytes;
                return -1;
            }
        }

        private static int _indexOf(byte[] bs)
        {
            for (int i = 1; i < bs.Length; i++)
            {
                if (bs[i - 1] == 0x0a && bs[i] == 0x0d)
                {
                    return i - 1;
                }
            }
            return -1;
        }
    }
}
