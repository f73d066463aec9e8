/*
 * Reads and writes string values in one INI file through the Windows profile functions in
 * kernel32, with the file path fixed per instance.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace CashRegisterApp.Common.NetWork
{
    class IniHelper
    {
        private string _strFilePath;

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);


        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern long GetPrivateProfileString(string section, string key,
               string def, StringBuilder retVal, int size, string filePath);

        public IniHelper(string strFilePath)
        {
            _strFilePath = strFilePath;
            // The folder is created up front so that a later write has a directory to create the
            // file in.
            string sDirectoryPath = Path.GetDirectoryName(_strFilePath);
            if (!Directory.Exists(sDirectoryPath))
            {
                Directory.CreateDirectory(sDirectoryPath);
            }
        }

       


        /// <summary>
        /// 读出INI文件的值
        /// </summary>
        /// <param name="section">小节名</param>
        /// <param name="key">项目名</param>
        /// <returns>读不到时返回空字符串</returns>
        public string ReadIniFile(string section, string key)
        {
            StringBuilder sb = new StringBuilder(500);
            // The buffer holds 500 characters including the terminator, so longer values come back
            // cut to 499; a missing section or key yields the default, an empty string.
            GetPrivateProfileString(section, key, "", sb, 500, _strFilePath);
            return sb.ToString();
        }

        /// <summary>
        /// 写入INI文件
        /// </summary>
        /// <param name="section">小节名</param>
        /// <param name="key">项目名</param>
        /// <param name="val">值</param>
        public void WriteIniFile(string section, string key, string val)
        {
            // Under the Windows profile API, a null val deletes the key and a null key deletes the
            // whole section.
            WritePrivateProfileString(section, key, val, _strFilePath);
        }
    }
}
