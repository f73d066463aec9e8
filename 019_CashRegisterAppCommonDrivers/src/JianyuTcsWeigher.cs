/*
 * Reads a TCS scale buffer in one pass and keeps no partial data between calls. It returns the
 * first '='-separated segment that contains a dot and parses once its characters are reversed, or
 * -1.
 */
using System;
using System.Text;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// TCS 电子秤解析
    /// 数据以'='分隔，每段为倒序的重量字符串
    /// </summary>
    internal class JianyuTcsWeigher
    {
        public static double analysisWeigher(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return -1;

            string str = Encoding.ASCII.GetString(bytes);
            if (string.IsNullOrEmpty(str))
                return -1;

            string[] parts = str.Split(new[] { '=' });
            foreach (string part in parts)
            {
                string seg = part.Trim();
                // Segments without a dot are skipped, so whole numbers are never read as weights.
                if (string.IsNullOrEmpty(seg) || seg.Contains(".") == false)
                    continue;
                char[] chars = seg.ToCharArray();
                Array.Reverse(chars);
                if (double.TryParse(new string(chars), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double segWeight))
                {
                    // Example: the segment "02.1" reverses to "1.20" and returns 1.2. Positive
                    // values under 0.005 are returned as 0.
                    if (segWeight > 0 && segWeight < 0.005)
                        return 0;
                    return segWeight;
                }
            }
            return -1;
        }
    }
}
