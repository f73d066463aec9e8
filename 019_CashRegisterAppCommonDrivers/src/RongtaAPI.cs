using System.Runtime.InteropServices;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 容大条码秤SDK
    /// </summary>
    internal class RongtaAPI
    {
        private const string LibraryName = "RongtaAPI.dll";

        /// <summary>
        /// 加载秤配置文件
        /// </summary>
        [DllImport(LibraryName, CharSet = CharSet.Ansi)]
        public static extern int rtscaleLoadIniFile(string fileName);

        /// <summary>
        /// 连接条码秤，返回值小于0为失败
        /// </summary>
        [DllImport(LibraryName, CharSet = CharSet.Ansi)]
        public static extern int rtscaleConnect(string ip, int port, ref int connid);

        /// <summary>
        /// 下发一批PLU（JSON数组），返回0为成功
        /// </summary>
        [DllImport(LibraryName, CharSet = CharSet.Ansi)]
        public static extern int rtscaleDownLoadPLU(int connid, string pluJson, int index);
    }
}
