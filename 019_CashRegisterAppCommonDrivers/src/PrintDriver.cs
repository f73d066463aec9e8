/*
 * Sends a print job down one of three paths: the name DrareVex runs the job's own handler, network
 * jobs go through PrintDriverEx, and everything else goes through a System.Drawing PrintDocument
 * on the system queue. Paper sizes live only in a static in-memory dictionary, so InitPrintSetting
 * must run before Print and the values are gone after a restart. Instruction mode is stored
 * through NetPrintManager, while line spacing and end lines go to the INI file saas_bak.dat in the
 * current directory.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using CashRegisterApp.Common.Drivers.打印机;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 驱动（系统打印队列）打印机
    /// </summary>
    public static class PrintDriver
    {
        /// <summary>
        /// 每台打印机的纸张设置（毫米）：宽、高、左右边距、上下边距
        /// </summary>
        private static Dictionary<string, int[]> printSettings = new Dictionary<string, int[]>();

        /// <summary>
        /// 设置打印机的纸张大小和边距（毫米），下次打印时使用
        /// </summary>
        public static void InitPrintSetting(string printerName, int width, int height, int marginLR = 0, int marginTB = 0)
        {
            // Print reads the same dictionary, possibly from another thread, and Dictionary is not
            // safe for concurrent access, so both sides take this lock.
            lock (printSettings)
            {
                // A null printer name is stored under the empty key, matching the lookup in Print,
                // and a second call for the same printer replaces the first setting.
                printSettings[printerName ?? ""] = new int[] { width, height, marginLR, marginTB };
            }
        }

        /// <summary>
        /// 打印小票。指令模式（打印机类型 1）按行距和走纸行数发指令，否则按纸张设置绘制。
        /// </summary>
        public static void Print(PrintJob job)
        {
            if (job.PrinterName == "DrareVex")
            {
                job.ExecDrareVex();
                return;
            }
            // 网络打印机：ESC/POS 发送至 ip:9100（打印机名即 IP）
            if (job.netPrint)
            {
                PrintDriverEx.Print(job, true, 0);
                return;
            }

            PrintDocument doc = new PrintDocument();
            doc.PrinterSettings.PrinterName = job.PrinterName;
            int[] setting;
            lock (printSettings)
            {
                // When nothing was registered, setting stays null and the printer's own default
                // paper and margins are used.
                printSettings.TryGetValue(job.PrinterName ?? "", out setting);
            }
            if (setting != null)
            {
                // PaperSize and Margins take hundredths of an inch, so every millimetre value goes
                // through PrintInfo.MM2Inch first.
                doc.DefaultPageSettings.PaperSize = new PaperSize("Custom", PrintInfo.MM2Inch(setting[0]), PrintInfo.MM2Inch(setting[1]));
                // Left and right both use setting[2], and top and bottom both use setting[3].
                doc.DefaultPageSettings.Margins = new Margins(PrintInfo.MM2Inch(setting[2]), PrintInfo.MM2Inch(setting[2]), PrintInfo.MM2Inch(setting[3]), PrintInfo.MM2Inch(setting[3]));
            }

            // Only a stored value of exactly 1 selects instruction mode. In driver mode both
            // spacing arguments are passed as 0.
            bool instructionMode = GetPrinterModel(job.PrinterName) == 1;
            // An empty or null FontName falls back to 宋体.
            job.Exec(doc, instructionMode ? GetPrinterLineSpace(job.PrinterName) : 0, instructionMode ? GetPrinterEndSpace(job.PrinterName) : 0,
                job.cutPape, string.IsNullOrEmpty(job.FontName) ? "宋体" : job.FontName);
        }

        /// <summary>
        /// 打印机类型：0 驱动模式，1 指令模式
        /// </summary>
        public static int GetPrinterModel(string printerName)
        {
            int model;
            // A missing or non-numeric stored value gives 0, which is driver mode.
            return int.TryParse(NetPrintManager.getItem("instructionModeEnable" + printerName), out model) ? model : 0;
        }

        /// <summary>
        /// 保存打印机类型、行距和走纸行数（PrintDriverEx 读取同样的设置）
        /// </summary>
        public static void SetPrinterModel(string printerName, int model, int lineSpace, int endSpace)
        {
            NetPrintManager.setItem("instructionModeEnable" + printerName, model.ToString());
            // The path depends on the working directory at call time, so a changed
            // CurrentDirectory reads and writes a different file.
            var config = new IniHelper(Environment.CurrentDirectory + "\\saas_bak.dat");
            config.WriteIniFile("DriverNoDoc", printerName, lineSpace.ToString());
            config.WriteIniFile("DriverEndLines", printerName, endSpace.ToString());
        }

        /// <summary>
        /// 行距，未设置时 EPSON 打印机为 30，其他为 0
        /// </summary>
        public static int GetPrinterLineSpace(string printerName)
        {
            var data = new IniHelper(Environment.CurrentDirectory + "\\saas_bak.dat").ReadIniFile("DriverNoDoc", printerName);
            int result;
            if (int.TryParse(data, out result))
            {
                return result;
            }
            // The EPSON check ignores case through ToUpper, so a name such as "Epson TM-T82" gets
            // 30. A null name gets 0.
            return printerName != null && printerName.ToUpper().StartsWith("EPSON") ? 30 : 0;
        }

        /// <summary>
        /// 切纸前走纸行数，未设置时为 0
        /// </summary>
        public static int GetPrinterEndSpace(string printerName)
        {
            var data = new IniHelper(Environment.CurrentDirectory + "\\saas_bak.dat").ReadIniFile("DriverEndLines", printerName);
            int result;
            // An unset or non-numeric value gives 0, and AddCut then sends no feed before cutting.
            return int.TryParse(data, out result) ? result : 0;
        }
    }
}
