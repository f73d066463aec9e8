/*
 * Turns raw serial chunks from a scale into a weight in kilograms. analysisWeigher accepts chunks
 * of 20 to 64 bytes and parses a chunk starting with '=' directly. Any other chunk is joined with
 * a single cached chunk to find a frame running from '=' to a line feed. GetWeightValue then reads
 * the number between ",+" and "kg". A result of -1 means no reading, and the cache is static,
 * shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO.Ports;

namespace CashRegisterApp.Common.Drivers
{
    public class QiHuaWeigher
    {
        /// <summary>
        /// Holds the chunk, or the tail from the last line feed onward, that is waiting to be
        /// joined with the next chunk.
        /// </summary>
        static byte[] cacheBytes = new byte[0];
        /// <summary>
        /// 解析返回电子称重数据，构成完整数据包的提取出数据
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static double analysisWeigher(byte[] bytes)
        {
            // Chunks shorter than 20 or longer than 64 bytes are rejected without touching the
            // cache.
            if (bytes.Length < 20)
            {
                return -1;
            }
            if (bytes.Length > 64)
            {
                return -1;
            }
            // A chunk that starts with '=' is parsed on its own, and the cache is left unchanged.
            if (bytes[0] == 0x3D)
            {
                //---读数据包头
                return GetWeightValue(bytes);
            }
            if (cacheBytes.Length != 0)
            {
                //---读取数据，缺缓存数据
                byte[] tmpBytes = new byte[cacheBytes.Length + bytes.Length];
                cacheBytes.CopyTo(tmpBytes, 0);
                bytes.CopyTo(tmpBytes, cacheBytes.Length);
                // The frame runs from the first '=' to the last line feed. The cache keeps
                // everything from that line feed onward, the line feed included.
                int f1 = tmpBytes.ToList().IndexOf(0x3D);
                int f2 = tmpBytes.ToList().LastIndexOf(0x0A);
                if (f1 != -1 && f2 != -1 && f1 < f2)
                {
                    List<byte> aaa = tmpBytes.ToList().GetRange(f1, f2 - f1 + 1);
                    cacheBytes = tmpBytes.ToList().GetRange(f2, tmpBytes.Length - f2).ToArray();
                    return GetWeightValue(aaa.ToArray());
                }
                else
                {
                    // When no frame is found, the older cache is dropped and only the newest chunk
                    // is kept.
                    cacheBytes = bytes;
                    return -1;
                }
            }
            else
            {
                cacheBytes = bytes;
                return -1;
            }
        }
        /// <summary>
        /// 获取重量值
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private static double GetWeightValue(byte[] bytes)
        {
            // The bytes are decoded with Encoding.Default. Each check below returns -1 when the
            // text lacks the leading '=', ",+" or "kg".
            string strData = Encoding.Default.GetString(bytes);
            if (string.IsNullOrEmpty(strData))
            {
                return -1;
            }
            if (!strData.StartsWith("="))
            {
                return -1;
            }
            if (!strData.Contains(",+"))
            {
                return -1;
            }
            if (!strData.Contains("kg"))
            {
                return -1;
            }
            int index1 = strData.IndexOf(",+");
            int index2 = strData.IndexOf("kg", index1 + 2);
            if (index1 < 0 || index2 < 0)
            {
                return -1;
            }
            // The weight is the trimmed text between the first ",+" and the next "kg", so "=,+
            // 1.250kg" gives 1.25. A reading with ",-" returns -1, text that does not parse
            // returns 0, and parsing uses the invariant culture.
            string wight = strData.Substring(index1 + 2, index2 - index1 - 2).Trim();
            double sd;
            double.TryParse(wight, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out sd);
            return sd;
        }
    }
}
