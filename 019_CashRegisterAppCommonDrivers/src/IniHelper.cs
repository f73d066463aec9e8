using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// Wraps the kernel32 profile APIs for one INI-format file. The file may have any extension,
    /// for example .dat.
    /// </summary>
    public class IniHelper
    {
        public IniHelper(string strFilePath)
        {
            _strFilePath = strFilePath;
            // The folder is created up front because the profile write API does not create missing
            // directories. A bare file name gives an empty directory and Directory.Exists is
            // false, so the path needs a directory part.
            string path = Path.GetDirectoryName(_strFilePath);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        private string _strFilePath;

        /// <summary>
        /// 声明INI文件的写操作函数 WritePrivateProfileString()
        /// </summary>
        /// <param name="section">分割ini文件中信息的一段</param>
        /// <param name="key">要写入的Key</param>
        /// <param name="val">要写入的值</param>
        /// <param name="filePath">ini文件的路径</param>
        /// <returns>如果操作成功，返回true,否则false</returns>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// 声明INI文件的读操作函数 GetPrivateProfileString()
        /// </summary>
        /// <param name="section">ini文件中的段落,其实类似于datagridview里面CellValueChange这个参数是column，row这两个属性的结合体</param>
        /// <param name="key">ini文件中的关键字</param>
        /// <param name="def">默认值</param>
        /// <param name="retVal">返回值的容器</param>
        /// <param name="size">容器的大小</param>
        /// <param name="filePath">ini文件的路径</param>
        [DllImport("kernel32")]
        private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);


        /// <summary>
        /// 读取INI文件
        /// </summary>
        /// <param name="section">分割ini文件中信息的一段</param>
        /// <param name="key">要读取的Key</param>
        /// <returns>key对应的val，如果没有找到返回空值</returns>
        public string ReadIniFile(string section, string key)
        {
            // Values longer than 499 characters are silently cut, because the buffer of 500
            // includes the terminator.
            StringBuilder temp = new StringBuilder(500);
            // If the key or section is missing, the default "" is copied in, so the caller gets an
            // empty string, never null.
            GetPrivateProfileString(section, key, "", temp, 500, _strFilePath);
            return temp.ToString();
        }

        /// <summary>
        /// 写INI文件
        /// </summary>
        /// <param name="section">INI文件中的一段落（APP的名称）</param>
        /// <param name="key">Key名称</param>
        /// <param name="val">Key所对应的值</param>
        public void WriteIniFile(string section, string key, string val)
        {
            WritePrivateProfileString(section, key, val, _strFilePath);
        }
    }
}
