// Stand-in for the Mwrf contactless card reader SDK (the reader's native library is not here).
// No reader is attached: reads find no card (""), writes fail with a message, the read loop does
// not start and OnMwrf never fires. The read type is kept in memory.
namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 磁条读写器
    /// </summary>
    public class Mwrf
    {
        private static string _readType = "";

        public delegate void MwrfHandler(string str);
        /// <summary>
        /// 循环读卡读到的卡数据
        /// </summary>
        public static event MwrfHandler OnMwrf;

        /// <summary>
        /// 读卡，无卡或读卡器未连接返回空
        /// </summary>
        public static string Read(string vendor, bool beep)
        {
            return "";
        }

        /// <summary>
        /// 写卡，读卡器未连接返回失败信息
        /// </summary>
        public static string Write(string vendor, string str)
        {
            return "写卡失败：读卡器未连接";
        }

        public static string GetReadType(string vendor)
        {
            return _readType;
        }

        public static void SetReadType(string vendor, string type)
        {
            _readType = type ?? "";
        }

        /// <summary>
        /// 循环读卡：读卡器打不开，不启动
        /// </summary>
        public static void ReadForLoop(string vendor)
        {
        }

        public static void Beep(string vendor)
        {
        }

        public static void StopMwrfRead()
        {
        }
    }
}
