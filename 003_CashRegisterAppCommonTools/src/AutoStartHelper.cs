/*
 * Registers programs to start at Windows logon by writing a named value under the machine-wide Run
 * key in HKEY_LOCAL_MACHINE, and can also remove that value or read it back. SetAutoStart and
 * AutoStartTodesk both write under the same value name, so whichever ran last decides which
 * executable the entry points to. IsAutoStartEnabled reports true only while the entry points at
 * CashRegisterApp.exe in the application's base directory.
 */
using System;
using CashRegisterApp.Common.LogManager;
using Microsoft.Win32;

namespace CashRegisterApp.Common.Tools
{
    public class AutoStartHelper
    {
        static readonly string RegistryKeyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
        /// <summary>
        /// AppName is the one value name used by every write, delete and read in this class.
        /// </summary>
        static readonly string AppName = "CashRegisterApp";
        //设置应用开机自启
        public static void SetAutoStart(bool enable)
        {
            try
            {
                // Write access is requested here. If it is refused, or the key comes back null and
                // the next call dereferences it, the exception reaches the catch below and is only
                // logged, so callers get no signal.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath, true))
                {
                    if (enable)
                    {
                        string exePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CashRegisterApp.exe");
                        key.SetValue(AppName, exePath);
                        Log.Write(LogType.OP, "设置开机自启", "开启开机自启");
                    }
                    else if (key.GetValue(AppName) != null)
                    {
                        // Deletion runs only when the value exists, because DeleteValue throws for
                        // a missing name.
                        key.DeleteValue(AppName);
                        Log.Write(LogType.OP, "设置开机自启", "关闭开机自启");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERR, "设置开机自启失败：" + ex.Message, ex.StackTrace);
            }
        }

        //检查当前程序是否已经设置开机自启
        public static bool IsAutoStartEnabled()
        {
            // Unlike the setters, this method has no try/catch, so a registry access failure
            // propagates to the caller.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath, false)) // 使用false表示只读
            {
                if (key != null)
                {
                    object registryValue = key.GetValue(AppName);
                    if (registryValue != null)
                    {
                        string exePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CashRegisterApp.exe");
                        // The comparison ignores case, as Windows paths do. An entry written by
                        // AutoStartTodesk points at a different path and yields false.
                        return String.Equals(registryValue.ToString(), exePath, StringComparison.OrdinalIgnoreCase);
                    }
                }
                return false;
            }
        }

        public static void AutoStartTodesk()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath, true))
                {
                    // The path is the base directory joined with a subfolder and an executable
                    // name. It is stored under the same value name as SetAutoStart, so it replaces
                    // that entry.
                    string exePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "todesk", "_MxRemotedWinClient.exe");
                    key.SetValue(AppName, exePath);
                    Log.Write(LogType.OP, "远程工具设置开机自启", "开启开机自启");
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERR, "远程工具设置开机自启失败：" + ex.Message, ex.StackTrace);
            }
        }
    }
}
