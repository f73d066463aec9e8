/*
 * Reads and writes one INI file through the Windows private-profile API, and offers static helpers
 * that store values as Base64 of UTF-8. The constructor fixes the path and creates its folder.
 * Reads and writes go straight to the API with no caching. NeedsEncoding flags values with
 * non-ASCII or INI-special characters, EncodeToBase64 wraps them, and DecodeFromBase64 unwraps
 * only strings that pass a Base64 check, returning anything else unchanged.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace CashRegisterApp.Common.Tools
{
    /// <summary>
    /// INI文件操作类(GBK编码)，支持base64编码的配置值
    /// </summary>
    public class IniHelper
    {
        private string _strFilePath;

        /// <summary>
        /// Strings go through the ANSI code page, so text outside it does not survive a round trip
        /// unless it is first wrapped with EncodeToBase64.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi)]  // 明确指定ANSI编码
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]  // 明确指定ANSI编码
        private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public IniHelper(string strFilePath)
        {
            this._strFilePath = strFilePath;

            // 确保目录存在
            string directory = Path.GetDirectoryName(_strFilePath);
            // A bare file name has an empty directory part, and then nothing is created.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// 读取INI文件指定项目的值
        /// </summary>
        /// <param name="section">节点名称</param>
        /// <param name="key">键</param>
        /// <returns>返回键对应的值</returns>
        public string ReadIniFile(string section, string key)
        {
            // The API truncates values longer than the 500-character buffer. A missing section or
            // key returns the empty default.
            StringBuilder sb = new StringBuilder(500);

            GetPrivateProfileString(section, key, "", sb, 500, _strFilePath);

            return sb.ToString();
        }

        /// <summary>
        /// 在INI文件中写入指定项目的值
        /// </summary>
        /// <param name="section">节点名称</param>
        /// <param name="key">键</param>
        /// <param name="val">值</param>
        public void WriteIniFile(string section, string key, string val)
        {
            // With val set to null, the Windows API deletes the key instead of writing it.
            WritePrivateProfileString(section, key, val, _strFilePath);
        }

        /// <summary>
        /// 将值进行 Base64 编码
        /// </summary>
        /// <param name="text">原始文本</param>
        /// <returns>Base64编码后的文本</returns>
        public static string EncodeToBase64(string text)
        {
            // Null and empty strings are returned as they are, so they stay distinguishable from
            // encoded values.
            if (string.IsNullOrEmpty(text))
                return text;

            return Convert.ToBase64String(
                Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// 将 Base64 编码的文本解码为原始文本
        /// </summary>
        /// <param name="base64Text">Base64编码的文本</param>
        /// <returns>解码后的原始文本</returns>
        public static string DecodeFromBase64(string base64Text)
        {
            // Plain stored text that happens to be valid Base64, such as "abcd", passes the check
            // and is decoded too.
            if (string.IsNullOrEmpty(base64Text))
                return base64Text;

            try
            {
                // 检查是否是有效的 Base64 字符串
                if (IsBase64String(base64Text))
                {
                    byte[] data = Convert.FromBase64String(base64Text);
                    return Encoding.UTF8.GetString(data);
                }
                return base64Text;
            }
            catch
            {
                return base64Text; // 解码失败返回原始文本
            }
        }

        /// <summary>
        /// 检查字符串是否是有效的 Base64 字符串
        /// </summary>
        private static bool IsBase64String(string text)
        {
            // A length that is not a multiple of 4 is rejected first. char.IsLetterOrDigit also
            // accepts non-ASCII letters, but those are then rejected when the trial decode throws.
            if (string.IsNullOrEmpty(text) || text.Length % 4 != 0)
                return false;

            try
            {
                // 检查字符是否在 Base64 范围内
                foreach (char c in text)
                {
                    if (!char.IsLetterOrDigit(c) && c != '+' && c != '/' && c != '=')
                        return false;
                }

                // 尝试解码
                Convert.FromBase64String(text);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 判断是否需要进行 Base64 编码
        /// </summary>
        /// <param name="text">要检查的文本</param>
        /// <returns>是否需要编码</returns>
        public static bool NeedsEncoding(string text)
        {
            // For example, "a=b" or any text with a character above 127 returns true, while "abc"
            // returns false.
            if (string.IsNullOrEmpty(text))
                return false;

            foreach (char c in text)
            {
                // 如果包含非ASCII字符或INI特殊字符，则需要编码
                if (c > 127 || c == '[' || c == ']' || c == '=' || c == ';' || c == '#')
                    return true;
            }
            return false;
        }
    }
}
