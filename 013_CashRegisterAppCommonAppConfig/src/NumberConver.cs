/*
 * Parses and formats numbers according to a thousands-separator mode. The mode is read once from
 * the SQLite cache table and falls back to "####.##". For parsing, NormalizeNumberStr strips the
 * mode's grouping characters and turns a decimal comma into a point, then the value is parsed with
 * the invariant culture. For formatting, the value is first written in invariant form with up to
 * ten decimals. FormatByMode then splits it at the point and rebuilds it with the mode's grouping
 * and decimal separators. The mode sits in static fields, so parsing and formatting always agree
 * for the life of the process.
 */
using System;

namespace CashRegisterApp.Common.AppConfig
{
    public class NumberConver
    {
        /// <summary>
        /// Returns 0 for null, blank or unparseable input. Example in mode "#.###,##": "1.234,5" is
        /// normalized to "1234.5" and returns 1234.5f.
        /// </summary>
        public static float GetFloat(string str)
        {
            str = NormalizeNumberStr(str);

            if (string.IsNullOrEmpty(str))
                return 0f;
            float f = 0;
            // The TryParse result is ignored, so a failed parse leaves f at 0.
            float.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f);
            return f;
        }

        /// <summary>
        /// Returns false, with d = 0, when the input is blank or cannot be parsed after
        /// normalization.
        /// </summary>
        public static bool TryGetDecimal(string str, out decimal d)
        {
            str = NormalizeNumberStr(str);
            d = 0;
            // The short-circuit stops an empty or null normalized string from reaching
            // decimal.TryParse.
            return !string.IsNullOrEmpty(str) && decimal.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d);
        }

        /// <summary>
        /// Decimal counterpart of GetFloat: blank or unparseable input gives 0.0m.
        /// </summary>
        public static decimal GetDecimal(string str)
        {
            str = NormalizeNumberStr(str);

            if (string.IsNullOrEmpty(str))
                return 0.0m;
            decimal d = 0;
            decimal.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d);
            return d;
        }

        /// <summary>
        /// 按千分位格式解析：去掉逗号/空格得到标准数字再解析
        /// </summary>
        private static string NormalizeNumberStr(string str)
        {
            // Returns null for empty or whitespace-only input, so callers' IsNullOrEmpty checks
            // catch both cases.
            if (string.IsNullOrEmpty(str))
                return null;
            str = str.Trim();
            if (string.IsNullOrEmpty(str))
                return null;

            string mode = GetThousandSepMode();
            switch (mode)
            {
                // Dots group digits and the comma is the decimal mark: "1.234,56" becomes
                // "1234.56".
                case "#.###,##":
                    str = str.Replace(".", "").Replace(" ", "").Replace(",", ".");
                    break;
                // No grouping dots here; spaces go and the comma becomes the point: "1 234,5"
                // becomes "1234.5".
                case "####,##":
                    str = str.Replace(" ", "").Replace(",", ".");
                    break;
                // Spaces group digits and the point is the decimal mark, so any commas are dropped
                // as well.
                case "# ###.##":
                    str = str.Replace(" ", "").Replace(",", "");
                    break;
                case "#,###.##":
                case "#,###":
                case "####.##":
                // Commas and spaces are treated as grouping. Under this mode, "1,5" becomes "15".
                default:
                    str = str.Replace(",", "").Replace(" ", "");
                    break;
            }
            return str;
        }

        public static string GetFormatString(float value)
        {
            // Going through the round-trip "R" string keeps the float's shortest decimal form. A
            // direct cast would turn 0.1f into 0.100000001490116…, while this path gives 0.1.
            return GetFormatString(double.Parse(value.ToString("R", System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture));
        }

        public static string GetFormatString(double value)
        {
            // "0.##########" gives invariant text with a point, no grouping and at most ten
            // decimals, without trailing zeros. FormatByMode relies on this shape.
            var str = value.ToString("0.##########", System.Globalization.CultureInfo.InvariantCulture);
            return FormatByMode(str);
        }

        public static string GetFormatString(decimal value)
        {
            var str = value.ToString("0.##########", System.Globalization.CultureInfo.InvariantCulture);
            return FormatByMode(str);
        }

        /// <summary>
        /// 将数字字符串按当前千分位模式格式化，无法解析时原样返回
        /// </summary>
        public static string FormatRawAmount(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
                return raw;
            double d;
            if (double.TryParse(raw.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                return GetFormatString(d);
            return raw;
        }

        private static string FormatByMode(string str)
        {
            // The input always uses '.' as the decimal point, so there are at most two parts. A
            // minus sign stays at the front of intPart.
            var parts = str.Split('.');
            string intPart = parts[0];
            string decPart = parts.Length > 1 ? parts[1] : "";
            string mode = GetThousandSepMode();
            switch (mode)
            {
                case "#.###,##":
                    // The lookahead matches each inner position followed by a multiple of three
                    // digits up to the end: "1234567" becomes "1.234.567". \B prevents a separator
                    // after a leading minus.
                    intPart = System.Text.RegularExpressions.Regex.Replace(intPart, @"\B(?=(\d{3})+(?!\d))", ".");
                    return decPart != "" ? intPart + "," + decPart : intPart;
                case "####,##":
                    return decPart != "" ? intPart + "," + decPart : intPart;
                case "# ###.##":
                    intPart = System.Text.RegularExpressions.Regex.Replace(intPart, @"\B(?=(\d{3})+(?!\d))", " ");
                    return decPart != "" ? intPart + "." + decPart : intPart;
                // Integer-only mode: the value is rounded half away from zero and the decimals are
                // dropped. "1234.5" becomes 1235, then "1,235". If parsing fails, the unrounded
                // integer part is grouped.
                case "#,###":
                    {
                        string valueStr = intPart + (decPart != "" ? "." + decPart : "");
                        decimal d;
                        if (decimal.TryParse(valueStr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                            intPart = Math.Round(d, 0, MidpointRounding.AwayFromZero).ToString("0", System.Globalization.CultureInfo.InvariantCulture);
                        intPart = System.Text.RegularExpressions.Regex.Replace(intPart, @"\B(?=(\d{3})+(?!\d))", ",");
                        return intPart;
                    }
                case "#,###.##":
                    intPart = System.Text.RegularExpressions.Regex.Replace(intPart, @"\B(?=(\d{3})+(?!\d))", ",");
                    return decPart != "" ? intPart + "." + decPart : intPart;
                // No grouping; a point separates the decimals.
                case "####.##":
                default:
                    return decPart != "" ? intPart + "." + decPart : intPart;
            }
        }

        /// <summary>
        /// The flag is set before the query runs. A failing or empty lookup is therefore not
        /// retried, and "####.##" stays in force until the process restarts. Later changes to the
        /// cache row are also not picked up.
        /// </summary>
        private static bool thousandSepModeInit = false;
        private static string thousandSepMode = "####.##";
        public static string GetThousandSepMode()
        {
            if (!thousandSepModeInit)
            {
                thousandSepModeInit = true;
                try
                {
                    // Reads the value column of the thousandSepMode row. A null result or any
                    // exception leaves the default mode in place.
                    object o = DataAccess.SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = 'thousandSepMode'");
                    string v = o == null ? "" : o.ToString();
                    if (!string.IsNullOrEmpty(v))
                        thousandSepMode = v;
                }
                catch { }
            }
            return thousandSepMode;
        }
    }
}
