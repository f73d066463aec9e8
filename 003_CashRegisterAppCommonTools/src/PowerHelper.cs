/*
 * Keeps Windows from sleeping or blanking the display by calling kernel32's
 * SetThreadExecutionState, and later lifts that request. Failures in PreventSleep are only logged.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.Runtime.InteropServices;

namespace CashRegisterApp.Common.Tools
{
    public class PowerHelper
    {
        [Flags]
        private enum ExecutionStateFlags : uint
        {
            ES_AWAYMODE_REQUIRED = 0x00000040,
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_SYSTEM_REQUIRED = 0x00000001
        }

        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState")]
        private static extern uint SetThreadExecutionState(ExecutionStateFlags flags);

        //阻止电脑睡着
        public static void PreventSleep()
        {
            try
            {
                // ES_CONTINUOUS keeps the display and system requests in force until another call
                // changes them, instead of only resetting the idle timer once; the return value is
                // ignored.
                SetThreadExecutionState(ExecutionStateFlags.ES_CONTINUOUS | ExecutionStateFlags.ES_DISPLAY_REQUIRED | ExecutionStateFlags.ES_SYSTEM_REQUIRED);
                Log.Write(LogType.Debug, "阻止系统休眠", "已阻止系统休眠");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "阻止系统休眠", ex.Message);
            }
        }
        //恢复休眠
        public static void RestoreSleep()
        {
            // Passing ES_CONTINUOUS alone clears the requests made in PreventSleep. The call
            // should run on the same thread that made them.
            SetThreadExecutionState(ExecutionStateFlags.ES_CONTINUOUS);
        }
    }
}
