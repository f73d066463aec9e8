/*
 * Declares bindings to a native receipt-printer library loaded from the "toledo" folder. Every
 * entry uses the ANSI character set and the stdcall convention and returns an int status from the
 * native side, with no managed logic between caller and library.
 */
using System.Runtime.InteropServices;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// POS好命佳
    /// </summary>
    class DrareVexPrinter
    {
        [DllImport("toledo\\pos_ad_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int OpenPrinter_stdcall();
        [DllImport("toledo\\pos_ad_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int ClosePrinterEx_stdcall();
        [DllImport("toledo\\pos_ad_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int PrintText_stdcall(string str, int FontSize);
        [DllImport("toledo\\pos_ad_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int PrintBitmapFile_stdcall(string BmpFileName, int LabelAngle);
        [DllImport("toledo\\pos_ad_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int BeginPrint_stdcall(int PrintType);
    }
}
