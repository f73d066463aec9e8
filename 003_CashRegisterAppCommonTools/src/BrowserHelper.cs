/*
 * Opens a URL in Chrome, or through the shell's default handler when Chrome is not requested or
 * fails to start.
 */
using System;
using System.Diagnostics;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.Tools
{
    /// <summary>
    /// 调用系统浏览器打开链接
    /// </summary>
    public class BrowserHelper
    {
        /// <summary>
        /// 用指定浏览器打开链接；该浏览器打不开时用系统默认浏览器打开
        /// </summary>
        /// <param name="url">链接</param>
        /// <param name="browserType">浏览器</param>
        /// <param name="kernelType">浏览器内核（双核浏览器用），Default 为不指定</param>
        public static void OpenBrowserUrl(string url, BrowserType browserType, BrowserKernelType kernelType)
        {
            // Only Chrome gets its own launch; the quotes keep a URL with spaces or '&' as one
            // argument.
            if (browserType == BrowserType.Chrome)
            {
                try
                {
                    // chrome.exe is found through the system's App Paths.
                    Process.Start(new ProcessStartInfo("chrome.exe", "\"" + url + "\"") { UseShellExecute = true });
                    // Returning here keeps the default handler from opening the link again.
                    return;
                }
                catch (Exception e)
                {
                    Log.Write(LogType.Error, "打开浏览器", e.Message);
                }
            }
            // Errors from this fallback are not caught here and reach the caller.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
