/*
 * Runs a bundled sdk.exe from the app's sdk\Unknown folder, hidden and blocking until it exits,
 * but only when the folder C:\opt\ant-abcp is absent; any failure is logged rather than thrown to
 * the caller.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.Diagnostics;
using System.IO;

namespace CashRegisterApp.Common.ThirdPackage
{
    /// <summary>
    /// NFC支付辅助类
    /// </summary>
    public class NfcPayHelper
    {
        /// <summary>
        /// 初始化SDK
        /// </summary>
        public static void InitSDK()
        {
            try
            {
                string ressul = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "Unknown", "sdk.exe");
                string dir = @"C:\opt\ant-abcp";
                // An existing folder is treated as the SDK already being set up, so nothing is
                // started.
                bool isAlipayOSInstalled = Directory.Exists(dir);
                if (isAlipayOSInstalled)
                {
                    return;
                }

                else
                {
                    // A missing exe is skipped silently, with nothing logged.
                    if (File.Exists(ressul))
                    {
                        Process p = new Process();
                        p.StartInfo.FileName = ressul;
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.CreateNoWindow = true;
                        p.Start();
                        // Blocks the calling thread until the process exits, with no timeout.
                        p.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "NFC支付初始化", $@"初始化NFC支付SDK异常：{ex.Message}");
            }
        }
    }
}
