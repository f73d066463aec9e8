/*
 * Spells a decimal amount in English words. ConvertNumberToWords splits the value into a whole
 * part and a two-digit fractional part, and either part can be followed by a unit word.
 * ConvertIntegerToWords breaks the whole part into three-digit groups starting from the lowest. It
 * names each group with ConvertThreeDigitGroup plus its Thousands scale word and puts it in front
 * of the text built so far. The string overload parses its input with the invariant culture and
 * then calls the decimal version.
 */
using System;
using System.Text;

namespace CashRegisterApp.Common.Tools
{
    public class EnglishSound
    {
        // 基础单位数组
        private static readonly string[] Units = {
        "", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten",
        "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen"
    };

        // 十位数组
        private static readonly string[] Tens = {
        "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety"
    };

        // 千分位单位数组
        private static readonly string[] Thousands = { "", "Thousand", "Million", "Billion", "Trillion" };

        /// <summary>
        /// 将数字转换为英文单词表示
        /// </summary>
        /// <param name="number">要转换的数字</param>
        /// <param name="currencyUnit">货币单位（默认不添加）</param>
        /// <param name="fractionalUnit">小数单位（默认"Cent"）</param>
        /// <returns>数字的英文单词表示</returns>
        public static string ConvertNumberToWords(decimal number, string currencyUnit = "", string fractionalUnit = "Cent")
        {
            // Zero is handled here because both branches below skip a zero part and would
            // otherwise produce nothing.
            if (number == 0)
                return "Zero" + (currencyUnit != "" ? " " + currencyUnit : "");

            StringBuilder words = new StringBuilder();

            // 处理负数
            if (number < 0)
            {
                words.Append("Minus ");
                number = Math.Abs(number);
            }

            // 分离整数和小数部分
            long integerPart = (long)Math.Floor(number);
            // The fraction is truncated to whole cents, so 12.345 gives 34 and 12.999 gives 99;
            // nothing rounds up. The cast to long above throws OverflowException for whole parts
            // beyond long's range.
            int decimalPart = (int)((number - integerPart) * 100);

            // 处理整数部分
            if (integerPart > 0)
            {
                words.Append(ConvertIntegerToWords(integerPart));
                if (!string.IsNullOrEmpty(currencyUnit))
                {
                    // The currency unit is appended exactly as given and never pluralized, unlike
                    // the fractional unit.
                    words.Append(" " + currencyUnit);
                }

                // 如果有小数部分，添加"and"
                if (decimalPart > 0)
                {
                    words.Append(" and ");
                }
            }

            // 处理小数部分
            if (decimalPart > 0)
            {
                // Example: 1234.5 with currency "Dollar" gives "One Thousand Two Hundred and
                // Thirty-Four Dollar and Fifty Cents".
                words.Append(ConvertIntegerToWords(decimalPart));
                if (!string.IsNullOrEmpty(fractionalUnit))
                {
                    words.Append(" " + fractionalUnit);
                    // 如果数量大于1，添加复数s
                    if (decimalPart != 1)
                    {
                        // Only a single cent stays singular. For example, 0.01 gives "One Cent"
                        // and 0.02 gives "Two Cents".
                        words.Append("s");
                    }
                }
            }

            return words.ToString();
        }

        /// <summary>
        /// 将整数转换为英文单词
        /// </summary>
        private static string ConvertIntegerToWords(long number)
        {
            if (number == 0)
                return "Zero";

            if (number < 0)
                return "Minus " + ConvertIntegerToWords(Math.Abs(number));

            // 按千分位分组处理
            int groupIndex = 0;
            string result = "";

            while (number > 0)
            {
                // 取出当前组的三位数
                int groupValue = (int)(number % 1000);

                // Zero groups are skipped so that no scale word appears for them. For example,
                // 1,000,005 gives "One Million Five".
                if (groupValue != 0)
                {
                    string groupWords = ConvertThreeDigitGroup(groupValue);
                    if (!string.IsNullOrEmpty(groupWords))
                    {
                        // Each group goes in front of the lower groups already built. Thousands
                        // names group indices 0 to 4, so whole parts up to 999,999,999,999,999 are
                        // covered.
                        result = groupWords +
                            (groupIndex > 0 ? " " + Thousands[groupIndex] : "") +
                            (!string.IsNullOrEmpty(result) ? " " + result : "");
                    }
                }

                number /= 1000;
                groupIndex++;
            }

            return result.Trim();
        }

        /// <summary>
        /// 将三位数的组转换为英文单词
        /// </summary>
        private static string ConvertThreeDigitGroup(int number)
        {
            StringBuilder words = new StringBuilder();

            // 处理百位
            int hundreds = number / 100;
            int remainder = number % 100;

            if (hundreds > 0)
            {
                words.Append(Units[hundreds] + " Hundred");
                if (remainder > 0)
                {
                    // Puts "and" between the hundreds and the remainder, so 105 gives "One Hundred
                    // and Five". Exact hundreds such as 300 give just "Three Hundred".
                    words.Append(" and ");
                }
            }

            // 处理十位和个位
            if (remainder > 0)
            {
                // Values from 1 to 19 have their own words in Units. From 20 up, the tens word is
                // joined to the unit word with a hyphen, so 42 gives "Forty-Two" and 40 gives
                // "Forty".
                if (remainder < 20)
                {
                    words.Append(Units[remainder]);
                }
                else
                {
                    int tensDigit = remainder / 10;
                    int unitsDigit = remainder % 10;
                    words.Append(Tens[tensDigit]);
                    if (unitsDigit > 0)
                    {
                        words.Append("-" + Units[unitsDigit]);
                    }
                }
            }

            return words.ToString();
        }

        /// <summary>
        /// 重载方法：支持字符串输入的数字
        /// </summary>
        public static string ConvertNumberToWords(string numberString, string currencyUnit = "", string fractionalUnit = "Cent")
        {
            decimal number;
            // NumberStyles.Any with the invariant culture accepts forms such as "1,234.50" and "
            // -3 ", using "." as the decimal separator.
            if (decimal.TryParse(numberString, System.Globalization.NumberStyles.Any,
                               System.Globalization.CultureInfo.InvariantCulture, out number))
            {
                return ConvertNumberToWords(number, currencyUnit, fractionalUnit);
            }
            else
            {
                // Text that cannot be parsed throws instead of producing words.
                throw new ArgumentException("Invalid number format");
            }
        }
    }
}
