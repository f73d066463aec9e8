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
            // The SYSTEMTIME fields are declared in the order Kernel32 expects, and that order
            // sets the struct's layout.
            SYSTEMTIME st = new SYSTEMTIME();
            st.FromDateTime(dt);
            // Returns false when the OS refuses the change, for example when the process lacks the
            // right to set the clock.
            bool bo = SetLocalTime(ref st);
            return bo;
        }
    }

    /// <summary>系统时间结构</summary>
    public struct SYSTEMTIME
    {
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
            // The DateTime is taken as given. Its Kind is not checked, so a UTC value would be set
            // as local time.
            wYear = (ushort)time.Year;
            wMonth = (ushort)time.Month;
            // DayOfWeek counts from Sunday = 0, which matches the wDayOfWeek numbering.
            wDayOfWeek = (ushort)time.DayOfWeek;
            wDay = (ushort)time.Day;
            wHour = (ushort)time.Hour;
            wMinute = (ushort)time.Minute;
            wSecond = (ushort)time.Second;
            wMilliseconds = (ushort)time.Millisecond;
        }
    }
}
