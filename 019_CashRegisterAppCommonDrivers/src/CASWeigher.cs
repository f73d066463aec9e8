/*
 * Parses the continuous text stream of a CAS scale into a weight in kilograms, returning -1
 * whenever no complete reading is available. Serial chunks are joined with a static leftover
 * buffer until a CR LF arrives. Everything up to the last CR LF is parsed and the rest is kept for
 * the next call, so all callers share that buffer.
 */
using System;
using System.Text;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// CAS 电子秤连续发送协议
    /// <c>2.534kg</c>
    /// </summary>
    public class CasWeigher
    {
        /// <summary>
        /// Holds the unparsed tail of earlier chunks; it is empty once every byte has been
        /// consumed.
        /// </summary>
        static byte[] cacheBytes = new byte[0];
        /// <summary>
        /// CAS重量数据解析
        /// </summary>
        /// <param name="bytes">CAS串口数据流</param>
        /// <returns>KG重量</returns>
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
                // More than 1024 bytes without a parse drops everything, so a stream that never
                // sends CR LF cannot grow the buffer without bound.
                if (data.Length > 1024)
                {
                    cacheBytes = new byte[0];
                    return -1;
                }
                int lastCrlf = -1;
                // Searches from the end for the last CR LF pair. The loop stops at i = 1 so that
                // data[i - 1] stays in range.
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
                // Example: for data "1.20kg" CR LF "2.5", the part "1.20kg" CR LF is parsed and
                // "2.5" stays cached for the next chunk.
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
                // Only the newest complete line counts; earlier readings in the same batch are
                // skipped.
                string line = lines[lines.Length - 1].Trim();
                // The line must end in kg in any letter case, so "2.534kg" gives 2.534 and a line
                // with another unit gives -1.
                if (line.EndsWith("kg", StringComparison.OrdinalIgnoreCase))
                {
                    line = line.Substring(0, line.Length - 2).Trim();
                }
                else
                {
                    return -1;
                }
                if (string.IsNullOrEmpty(line)) return -1;
                // Invariant culture makes the dot the decimal separator on any system locale.
                if (!double.TryParse(line, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double weight))
                    return -1;
                return weight;
            }
            catch (Exception error)
            {
                Common.LogManager.Log.Write(Common.LogManager.LogType.ERROR, "CAS电子秤解析异常", error.Message);
                return -1;
            }
        }
    }
}
