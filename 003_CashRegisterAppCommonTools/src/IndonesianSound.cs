/*
 * Spells a whole rupiah amount as Indonesian words. Convert parses the text, splits the number
 * into millions, thousands and a remainder below one thousand, words each group through
 * ConvertLessThanOneThousand and ConvertLessThanOneHundred, and appends "rupiah". The two
 * dictionaries supply the words for 0 to 19 and for the round tens 20 to 90.
 */
using System;
using System.Collections.Generic;
/// <summary>
/// 金额数字转换成印尼语音工具类
/// </summary>
namespace CashRegisterApp.Common.Tools
{
    public class IndonesianSound
    {
        /// <summary>
        /// Text that fails to parse becomes 0 and returns "nol" without "rupiah", and values below
        /// 0 or above 10,000,000 return a single space. For example, 2150021 splits into 2, 150 and
        /// 21 and gives "dua juta seratus lima puluh ribu dua puluh satu rupiah".
        /// </summary>
        public static string Convert(string numberStr)
        {

            // 检查输入数字是否在合理范围
            long.TryParse(numberStr, out long number);
            if (number < 0 || number > 10000000)
            {
                return " ";
            }


            if (number == 0)
                return _basicNumbers[0];

            var words = new List<string>();

            long millions = number / 1000000;
            number = number % 1000000;
            if (millions > 0)
            {
                // A count of one uses fixed words, "satu juta" and "seribu", instead of going
                // through the group converter.
                if (millions == 1)
                {
                    words.Add("satu juta");
                }
                else
                {
                    words.Add(ConvertLessThanOneThousand((int)millions) + " juta");
                }
            }

            long thousands = number / 1000;
            long remainingHundreds = number % 1000;
            if (thousands > 0)
            {
                if (thousands == 1)
                {
                    words.Add("seribu");
                }
                else
                {
                    words.Add(ConvertLessThanOneThousand((int)thousands) + " ribu");
                }
            }

            if (remainingHundreds > 0)
            {
                words.Add(ConvertLessThanOneThousand((int)remainingHundreds));
            }
            words.Add("rupiah");
            return string.Join(" ", words);

        }

        /// <summary>
        /// Words a group from 1 to 999, e.g. 150 becomes "seratus" + "lima puluh", and 300 becomes
        /// "tiga ratus". It returns "nol" only for 0, which Convert never passes because every
        /// group is checked to be above zero first.
        /// </summary>
        private static string ConvertLessThanOneThousand(int number)
        {
            var words = new List<string>();

            int hundreds = number / 100;
            int tens = number % 100;

            if (hundreds > 0)
            {
                if (hundreds == 1)
                {
                    words.Add("seratus");
                }
                else
                {
                    words.Add(_basicNumbers[hundreds] + " ratus");
                }
            }

            if (tens > 0)
            {
                words.Add(ConvertLessThanOneHundred(tens));
            }

            return words.Count == 0 ? _basicNumbers[0] : string.Join(" ", words);
        }

        /// <summary>
        /// 0 to 19 come straight from the table. Larger values combine a tens word with a digit,
        /// e.g. 47 becomes "empat puluh" + "tujuh". Only values 0 to 99 have entries.
        /// </summary>
        private static string ConvertLessThanOneHundred(int number)
        {
            if (_basicNumbers.ContainsKey(number))
                return _basicNumbers[number];

            var tensValue = (number / 10) * 10;  // 获取十位值
            var unitsValue = number % 10;       // 获取个位值

            if (unitsValue == 0)
                return _tens[tensValue];

            return _tens[tensValue] + " " + _basicNumbers[unitsValue];
        }

        private static readonly Dictionary<int, string> _basicNumbers = new Dictionary<int, string>
    {
        { 0, "nol" },
        { 1, "satu" },
        { 2, "dua" },
        { 3, "tiga" },
        { 4, "empat" },
        { 5, "lima" },
        { 6, "enam" },
        { 7, "tujuh" },
        { 8, "delapan" },
        { 9, "sembilan" },
        { 10, "sepuluh" },
        { 11, "sebelas" },
        { 12, "dua belas" },
        { 13, "tiga belas" },
        { 14, "empat belas" },
        { 15, "lima belas" },
        { 16, "enam belas" },
        { 17, "tujuh belas" },
        { 18, "delapan belas" },
        { 19, "sembilan belas" }
    };

        private static readonly Dictionary<int, string> _tens = new Dictionary<int, string>
    {
        { 20, "dua puluh" },
        { 30, "tiga puluh" },
        { 40, "empat puluh" },
        { 50, "lima puluh" },
        { 60, "enam puluh" },
        { 70, "tujuh puluh" },
        { 80, "delapan puluh" },
        { 90, "sembilan puluh" }
    };
    }
}
