/*
 * Turns raw serial chunks from a scale into a numeric weight, returning -1 when no reading can be
 * taken. analysisWeigher is the entry point: a chunk that begins with 0x01 0x02 is parsed
 * directly. Any other chunk is joined to the previous chunk kept in cacheBytes, and a 16-byte
 * frame is cut from the first 0x01 0x02 pair. _analysisWeigher then decodes the frame as text and
 * takes the number after a status letter. The cache is static and has no lock, so results depend
 * on the order of calls.
 */
using System.Collections.Generic;
using System.Text;

namespace CashRegisterApp.Common.Drivers
{
    class AclasWeigher
    {
        /// <summary>
        /// Holds only the chunk from the preceding accepted call. Every call that passes the length
        /// check replaces it with the current chunk, so at most two chunks are ever joined.
        /// </summary>
        private static byte[] cacheBytes = new byte[0];

        public static double analysisWeigher(byte[] bytes)
        {
            // Chunks shorter than 16 or longer than 32 bytes are dropped before the cache is
            // touched, so they neither replace nor extend it.
            if (bytes.Length < 16)
                return -1;
            if (bytes.Length > 32)
                return -1;
            if (bytes[0] == 0x1 && bytes[1] == 0x02)
            {
                cacheBytes = bytes;
                return _analysisWeigher(bytes);
            }
            else
            {
                if (cacheBytes.Length != 0)
                {
                    // Example: a cached 20-byte chunk with 0x01 0x02 at index 10, plus a new
                    // 16-byte chunk, gives 36 bytes. 10 + 16 = 26 fits, so the frame is bytes 10
                    // to 25 of the joined array.
                    var allBytes = new byte[cacheBytes.Length + bytes.Length];
                    cacheBytes.CopyTo(allBytes, 0);
                    bytes.CopyTo(allBytes, cacheBytes.Length);
                    var sendBytes = new byte[16];
                    var indexnum = _indexOf(allBytes);
                    // With no start pair, or fewer than 16 bytes after it, the current chunk
                    // becomes the cache. A frame split across it and the next chunk can then still
                    // be found.
                    if (indexnum < 0 || indexnum + 16 > allBytes.Length)
                    {
                        cacheBytes = bytes;
                        return -1;
                    }
                    for (int i = 0; i < 16; i++)
                        sendBytes[i] = allBytes[indexnum + i];
                    cacheBytes = bytes;
                    return _analysisWeigher(sendBytes);
                }
                else
                {
                    cacheBytes = bytes;
                    return -1;
                }
            }
        }

        private static int _indexOf(byte[] bs)
        {
            // Returns the index of the first byte of the first 0x01 0x02 pair, or -1. Starting at
            // 1 keeps bs[i - 1] in range.
            for (int i = 1; i < bs.Length; i++)
                if (bs[i - 1] == 0x1 && bs[i] == 0x2)
                    return i - 1;
            return -1;
        }

        private static double _analysisWeigher(byte[] bytes)
        {
            // Encoding.Default follows the platform code page; from here on the frame is searched
            // as text.
            var weigherStr = Encoding.Default.GetString(bytes);

            // Only one marker letter is used: the first S if any, else the first U, else the first
            // F.
            var weigherIndex = weigherStr.IndexOf("S");
            if (weigherIndex < 0)
                weigherIndex = weigherStr.IndexOf("U");
            if (weigherIndex < 0)
                weigherIndex = weigherStr.IndexOf("F");
            var kgIndex = weigherStr.IndexOf("kg");
            if (kgIndex < 0)
                kgIndex = weigherStr.IndexOf("KG");
            // Example: " S  01.234kg" gives the text between S and kg, "01.234". One leading zero
            // is removed to give "1.234", which parses as 1.234.
            if (weigherIndex > -1 && kgIndex > weigherIndex)
            {
                var w = weigherStr.Substring(weigherIndex + 1, kgIndex - weigherIndex - 1).Trim();
                w = w.Replace(" ", "");
                w = w.Replace(",", ".");
                if (w.Length > 7)
                    return -1;
                if (w.Length > 1 && w.Substring(0, 1) == "0" && w.Substring(1, 1) != ".")
                    w = w.Substring(1, w.Length - 1);
                double num = -1;
                // TryParse sets num to 0 when the text is not a number, so an unparseable field
                // returns 0 rather than -1.
                double.TryParse(w, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out num);
                // Positive readings up to 0.0025 are reported as exactly 0.
                if (num <= 0.0025 && num > 0)
                    return 0;
                else
                    return num;
            }
            var poinIndex = weigherStr.IndexOf(".");
            // Without a unit, the number runs from after the marker to three characters past the
            // first '.'. For "S 1.234" the marker is at 0 and the point at 3, giving " 1.234" and
            // then 1.234.
            if (weigherIndex > -1 && poinIndex > weigherIndex && weigherStr.Length > poinIndex + 3)
            {
                var w = weigherStr.Substring(weigherIndex + 1, poinIndex + 3 - weigherIndex).Trim();
                w = w.Replace(" ", "");
                w = w.Replace(",", ".");
                if (w.Length > 7)
                    return -1;
                if (w.Substring(0, 1) == "0" && w.Substring(1, 1) != ".")
                    w = w.Substring(1, w.Length - 1);
                double num = -1;
                double.TryParse(w, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out num);
                if (num <= 0.0025 && num > 0)
                    return 0;
                else
                    return num;
            }
            return -1;
        }
    }
}
