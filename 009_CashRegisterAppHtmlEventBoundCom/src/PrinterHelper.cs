/*
 * Lists installed printers and reads the status of one printer. Each method catches and logs its
 * own exceptions and returns a fallback value: an empty list, or "Unknown". The two methods share
 * no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 系统打印机列表及状态
    /// </summary>
    public class PrinterHelper
    {
        /// <summary>
        /// 获取系统已安装的打印机名称
        /// </summary>
        /// <returns></returns>
        public static List<string> GetPrinterList()
        {
            try
            {
                // InstalledPrinters is a non-generic collection of printer names, so Cast<string>
                // is needed before ToList.
                return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            }
            catch (Exception e)
            {
                Log.Write(LogType.Error, "获取打印机列表", e.Message);
                // An empty list can mean either no printers or a failed query, and callers cannot
                // tell these apart.
                return new List<string>();
            }
        }

        /// <summary>
        /// 获取打印机状态（Win32_Printer.Status，如 "OK"、"Error"、"Degraded"）。
        /// 找不到该打印机或无法查询时返回 "Unknown"。
        /// </summary>
        /// <param name="pName"></param>
        /// <returns></returns>
        public static string GetPrinterStatus(string pName)
        {
            try
            {
                // The query takes a list, so the single name is wrapped in one. Only the first
                // result is read, and an empty result gives null.
                PrintDeviceInfo info = PrintQueue.PrintDeviceState(new List<string> { pName }).FirstOrDefault();
                // A missing entry or an empty status falls through to "Unknown", the same as an
                // exception.
                if (info != null && !string.IsNullOrEmpty(info.Status))
                {
                    return info.Status;
                }
            }
            catch (Exception e)
            {
                Log.Write(LogType.Error, "获取打印机状态", e.Message);
            }
            return "Unknown";
        }
    }
}
