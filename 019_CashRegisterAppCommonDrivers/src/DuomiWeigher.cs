/*
 * Parses a Duomi scale's CR LF text stream into a kilogram weight, returning -1 when no usable
 * reading is present. Chunks are joined with a static leftover buffer across calls. Only the data
 * up to the last CR LF is parsed, and the newest line is read as the class comment describes.
 */
using System;
using System.Text;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 多米电子秤解析：按回车换行分行，取最后一行中"KG"之前、最后一个逗号之后的重量（公斤）
    /// </summary>
    public class DuomiWeigher
    {
        static byte[] cacheBytes = new byte[0];
        /// <summary>
        /// 电子秤返回数据解析
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns>重量（单位KG），无完整数据时为 -1</returns>
        public static double analysisWeigher(byte[] bytes)
        {
            try
            {
                if (bytes == null || bytes.Length == 0) return -1;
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
                // A buffer over 1024 bytes is dropped entirely, which bounds its growth when CR LF
                // never arrives.
                if (data.Length > 1024)
                {
                    cacheBytes = new byte[0];
                    return -1;
                }
                int lastCrlf = -1;
                // Scanning from the end finds the last CR LF, so the newest complete line is
                // parsed and the bytes after it are cached.
                for (int i = data.Length - 1; i >= 1; i--)
                {
                    if (data[i] == 10 && data[i - 1] == 13)
                    {
                        lastCrlf = i;
                        break;
                    }
                }
                if (lastCrlf < 0)
                {
                    cacheBytes = data;
                    return -1;
                }
                string str = Encoding.ASCII.GetString(data, 0, lastCrlf + 1);
                int remainStart = lastCrlf + 1;
                if (remainStart < data.Length)
                {
                    cacheBytes = new byte[data.Length - remainStart];
                    Buffer.BlockCopy(data, remainStart, cacheBytes, 0, cacheBytes.Length);
                }
                else
                {
                    cacheBytes = new byte[0];
                }
                string[] lines = str.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length == 0) return -1;
                string line = lines[lines.Length - 1].Trim();
                // kgIdx must be above 0, because a line that starts with KG has no weight in front
                // of it.
                int kgIdx = line.LastIndexOf("KG", StringComparison.OrdinalIgnoreCase);
                if (kgIdx <= 0) return -1;
                string body = line.Substring(0, kgIdx);
                // Example: the line "A,B,1.250KG" gives body "A,B,1.250", the last comma at index
                // 3, weightStr "1.250" and a result of 1.25.
                int comma = body.LastIndexOf(',');
                // No comma, or a comma at the very end of body, means there is no weight field.
                if (comma < 0 || comma + 1 >= body.Length) return -1;
                string weightStr = body.Substring(comma + 1).Trim();
                if (string.IsNullOrEmpty(weightStr)) return -1;
                if (!double.TryParse(weightStr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double weight))
                    return -1;
                return weight;
            }
            catch (Exception error)
            {
                Common.LogManager.Log.Write(Common.LogManager.LogType.ERROR, "duomi电子秤解析异常", error.Message);
                return -1;
            }
        }
    }
}
