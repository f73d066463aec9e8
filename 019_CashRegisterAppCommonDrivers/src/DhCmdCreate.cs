/*
 * Builds the text frames sent to a Dahua-protocol barcode scale. DHSysConfigSet and PLUSet produce
 * commands starting with "!0O" and "!0V". PLUSetBak produces the same PLU fields as a file line
 * prefixed "1P", keeping the product name as text. toCommand turns any of these strings into bytes
 * ending in CR, LF and 0x03. getQuwei encodes the name for PLUSet as digit codes, one group per
 * character.
 */
using System.Linq;
using System.Text;

namespace CashRegisterApp.Common.Drivers
{
    internal class DhCmdCreate
    {
        #region dahua
        /// <summary>
        /// 设置条码格式，5位，6位，7位条码
        /// </summary>
        /// <param name="barCodeType"></param>
        /// <returns></returns>
        public string DHSysConfigSet(string barCodeType)
        {
            // Every field is two characters. barCodeType is inserted without padding, so it must
            // already be two digits, for example "07".
            StringBuilder sb = new StringBuilder();
            sb.Append("!0O");
            sb.Append("01");
            sb.Append("05");
            sb.Append("00");
            sb.Append("01");
            sb.Append(barCodeType);//条码长度5为05 6为06 7为07
            sb.Append("01");
            sb.Append("00");
            sb.Append("01");
            sb.Append("00");
            sb.Append("00");
            sb.Append("01");
            sb.Append("00");
            sb.Append("01");
            sb.Append("00");
            sb.Append("01");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("01");
            sb.Append("01");
            return sb.ToString();
        }

        /// <summary>
        /// 设置单个PLU
        /// 作为备份存储TXT
        /// </summary>
        /// <param name="pluCode"></param>
        /// <param name="barCode"></param>
        /// <param name="unitAmt"></param>
        /// <param name="weigherType"></param>
        /// <param name="saveDay"></param>
        /// <param name="pWeigher"></param>
        /// <param name="goodsName"></param>
        /// <returns></returns>
        public string PLUSetBak(string pluCode, string barCode, string unitAmt, string weigherType, string saveDay, string pWeigher, string goodsName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("1P");
            // PadLeft only widens a value. Anything longer than its field is written in full and
            // shifts every later field.
            sb.Append(pluCode.PadLeft(4, '0'));
            sb.Append("A");
            sb.Append(barCode);//商品编码
            sb.Append(unitAmt.PadLeft(6, '0'));//商品价格
            sb.Append(weigherType);//计价方式
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append(saveDay.PadLeft(3, '0'));//商品保质期
            // Substring(0, 2) needs barCode to have at least two characters, otherwise it throws
            // ArgumentOutOfRangeException.
            sb.Append(barCode.Substring(0, 2));
            sb.Append(barCode.Substring(0, 2));
            sb.Append("0000000000000");
            sb.Append(pWeigher.PadLeft(5, '0'));
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");


            // The name is stored as written between ## markers, unlike PLUSet, which encodes it
            // with getQuwei.
            sb.Append("##");
            sb.Append(goodsName);
            sb.Append("##");
            sb.Append("##");

            return sb.ToString();
        }

        /// <summary>
        /// 设置单个PLU  
        /// 可下发
        /// </summary>
        /// <param name="pluCode"></param>
        /// <param name="barCode"></param>
        /// <param name="unitAmt"></param>
        /// <param name="weigherType"></param>
        /// <param name="saveDay"></param>
        /// <param name="pWeigher"></param>
        /// <param name="goodsName"></param>
        /// <returns></returns>
        public string PLUSet(string pluCode, string barCode, string unitAmt, string weigherType, string saveDay, string pWeigher, string goodsName)
        {
            StringBuilder sb = new StringBuilder();
            // Same field order as PLUSetBak up to the fourteen "00" pairs; only the prefix and the
            // name section differ.
            sb.Append("!0V");
            sb.Append(pluCode.PadLeft(4, '0'));
            sb.Append("A");
            sb.Append(barCode);//商品编码
            sb.Append(unitAmt.PadLeft(6, '0'));//商品价格
            sb.Append(weigherType);//计价方式
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append(saveDay.PadLeft(3, '0'));//商品保质期
            sb.Append(barCode.Substring(0, 2));
            sb.Append(barCode.Substring(0, 2));
            sb.Append("0000000000000");
            sb.Append(pWeigher.PadLeft(5, '0'));
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");
            sb.Append("00");


            sb.Append("B");
            // The name goes between B and C as digit codes, so the frame itself contains only
            // ASCII apart from whatever barCode holds.
            sb.Append(getQuwei(goodsName));
            sb.Append("C");
            sb.Append("D");
            sb.Append("E");
            LogManager.Log.Write(LogManager.LogType.网络打印, goodsName, sb.ToString());
            return sb.ToString();
        }

        public byte[] toCommand(string command)
        {
            // Example: a 3-byte string becomes 6 bytes, the last three being 0D 0A 03.
            byte[] bs = Encoding.UTF8.GetBytes(command);
            byte[] buffer = new byte[bs.Length + 3];
            for (int i = 0; i < bs.Length; i++)
            {
                buffer[i] = bs[i];
            }
            buffer[bs.Length] = 0x0D;
            buffer[bs.Length + 1] = 0x0A;
            buffer[bs.Length + 2] = 0x03;

            return buffer;
        }

        #region 获取商品取位
        public static string getQuwei(string str)
        {
            string res = "";
            for (int i = 0; i < str.Length; i++)
            {
                // Characters above 127 take the GB2312 path; everything else takes the ASCII path.
                if (str[i] > 127)
                {
                    res += _getQuweiCn(str[i].ToString());
                    continue;
                }
                res += _getQuweiEn(str[i]);
            }

            return res;
        }

        private static string _getQuweiCn(string str)
        {
            byte[] bytes = Encoding.GetEncoding("gb2312").GetBytes(str);
            string res = "";

            // Each GB2312 character is two bytes. A character GB2312 cannot encode becomes a
            // single replacement byte, so count is 0 and nothing is emitted.
            int count = bytes.Length / 2;
            for (int i = 0; i < count; i++)
            {
                // Area and position are each the byte value minus 160. Example: 啊 is B0 A1, giving
                // 16 and 1, so the result is 1601.
                int areaPosition = (((bytes[2 * i] - 160) & 0xFF) * 100) + ((bytes[(2 * i) + 1] - 160) & 0xFF);
                res += areaPosition.ToString();
            }
            return res;
        }

        private static string _getQuweiEn(char c)
        {
            if (c == ' ')
            {
                return "0101";
            }
            if (c > ' ')
            {
                // Printable ASCII is shifted by 268 and padded to four digits, so 'A' (65) gives
                // "0333". Control characters produce nothing.
                return (c + 268).ToString().PadLeft(4, '0');
            }
            return "";
        }
        #endregion


        #endregion
    }
}
