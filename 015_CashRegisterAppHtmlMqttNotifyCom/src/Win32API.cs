/*
 * Wraps a few Win32 calls: setting the local clock from a DateTime through a SYSTEMTIME struct,
 * reading and writing window styles, and moving and clicking the mouse. ScreenTtile_Click aims at
 * the top-centre of the area described by Config's screen fields and sends a left press and
 * release there.
 */
using CashRegisterApp.Common.AppConfig;
using System;
using System.Runtime.InteropServices;

namespace CashRegisterApp.HtmlMqttNotify.Components
{
    /// <summary>
    /// Win32API , 包括了对 使用计算机 的API
    /// </summary>
    public class Win32API
    {
        // 设置本地时间
        [DllImport("Kernel32.dll", EntryPoint = "SetLocalTime")]
        public static extern bool SetLocalTime(ref SYSTEMTIME Time);

        /// <summary>设置系统时间</summary>
        /// <param name="dt">系统时间</param>
        public static bool SetLocalTime(DateTime dt)
        {
            SYSTEMTIME st = new SYSTEMTIME();
            st.FromDateTime(dt);
            // Returns the API's success flag unchanged; a false result means the clock was not
            // set.
            bool bo = SetLocalTime(ref st);
            return bo;
        }

        // 取窗口样式
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong(HandleRef hWnd, int nIndex);

        // 设置窗口样式
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

        // 设置鼠标位置
        [DllImport("user32.dll", EntryPoint = "SetCursorPos")]
        public static extern bool SetCursorPos(int x, int y);

        // 模拟鼠标动作
        [DllImport("user32.dll", EntryPoint = "mouse_event")]
        public static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, int dwExtraInfo);

        /// <summary>
        /// These flags are combined in one mouse_event call so a single call produces a complete
        /// click.
        /// </summary>
        private const int MOUSEEVENTF_LEFTDOWN = 0x0002;
        private const int MOUSEEVENTF_LEFTUP = 0x0004;

        /// <summary>在软件窗口标题处(顶部居中)点击一次鼠标左键</summary>
        public static void ScreenTtile_Click()
        {
            // For example, ScreenLeft 100, SrceenWidth 800 and ScreenTop 50 place the cursor at
            // (500, 60), 10 pixels below the top edge.
            SetCursorPos(Config.ScreenLeft + Config.SrceenWidth / 2, Config.ScreenTop + 10);
            // With no absolute-move flag, dx and dy of 0 mean the click happens exactly where
            // SetCursorPos left the cursor.
            mouse_event(MOUSEEVENTF_LEFTDOWN | MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
        }
    }

    /// <summary>系统时间结构</summary>
    public struct SYSTEMTIME
    {
        /// <summary>
        /// The field order must match the Win32 SYSTEMTIME layout of eight 16-bit values, because
        /// the struct is passed by reference to SetLocalTime.
        /// </summary>
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;

        /// <summary>从DateTime对象中得到系统时间</summary>
        /// <param name="time">系统时间</param>
        public void FromDateTime(DateTime time)
        {
            wYear = (ushort)time.Year;
            wMonth = (ushort)time.Month;
            // The DayOfWeek enum numbers Sunday as 0, which is the same numbering the Win32
            // structure uses.
            wDayOfWeek = (ushort)time.DayOfWeek;
            wDay = (ushort)time.Day;
            wHour = (ushort)time.Hour;
            wMinute = (ushort)time.Minute;
            wSecond = (ushort)time.Second;
            wMilliseconds = (ushort)time.Millisecond;
        }
    }
}
