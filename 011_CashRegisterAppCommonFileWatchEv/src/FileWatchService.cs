/*
 * Polls printer state every 15 seconds on a background thread and raises OnFileWatchEvent with a
 * JSON ErrorModel of printer log errors and network printers. The printer list is built from the
 * local cache table: a receipt printer when receiptPrintType is "1", plus kitchen printers of
 * deviceType "01" from kitchenPrintCfg. Each kitchen printer is labelled by the digits in newType
 * and dropped when its own settings disable it. pings keeps one entry per printer IP; UpdatePing
 * refreshes the entries asynchronously, so new values show up in the following cycle. InitData
 * builds the same JSON at once for a first display.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CashRegisterApp.Common.FileWatchEvent
{
    public class FileWatchService
    {
        public delegate void FileWatchHandler(string args);
        public static event FileWatchHandler OnFileWatchEvent;
        private static List<KitchenPrint> prints = new List<KitchenPrint>();
        private static List<PingVInfo> pings = new List<PingVInfo>();
        private static Thread ThreadReadFile = null;

        public static void Initialize()
        {
            ThreadReadFile = new Thread(ThreadReadFileHandler);
            ThreadReadFile.IsBackground = true;
            ThreadReadFile.Priority = ThreadPriority.Lowest;
            ThreadReadFile.Start();
        }

        /// <summary>
        /// Each cycle publishes before refreshing prints, so the event carries the list gathered in
        /// the previous cycle; on the first pass that list is empty unless InitData has run. Any
        /// exception skips the rest of that cycle, and the loop continues.
        /// </summary>
        private static void ThreadReadFileHandler()
        {
            while (true)
            {
                try
                {
                ErrorModel eModel = new ErrorModel();
                SqliteAccessPrinterLog.UpdateNetLog();
                var errors = SqliteAccessPrinterLog.GetErrorList();
                if (errors.Any())
                {
                    eModel.ErrorList = errors;
                }
                eModel.NetPrintList = prints;
                string json = JsonConvert.SerializeObject(eModel);
                OnFileWatchEvent?.Invoke(json);

                prints = GetNetPrinters();
                foreach (var item in prints)
                {
                    if (pings.Find(e => e.ip == item.printIp) == null && item.printIp != "0.0.0.0")
                    {
                        pings.Add(new PingVInfo { ip = item.printIp, value = 0 });
                    }
                }
                UpdatePing();
                }
                catch (Exception)
                {
                }

                Thread.Sleep(15000);
            }
        }

        /// <summary>
        /// Printers are read before pings is reset, so the returned ping values come from the old
        /// entries. pings is then rebuilt at 0 for the current IPs, which drops IPs no longer
        /// listed. UpdatePing is not awaited, so the JSON is serialized without waiting for the new
        /// results.
        /// </summary>
        public static string InitData()
        {
            prints = GetNetPrinters();

            pings.Clear();
            foreach (var item in prints)
            {
                if (pings.Find(e => e.ip == item.printIp) == null && item.printIp != "0.0.0.0")
                {
                    pings.Add(new PingVInfo { ip = item.printIp, value = 0 });
                }
            }

            ErrorModel eModel = new ErrorModel();
            SqliteAccessPrinterLog.UpdateNetLog();
            var errors = SqliteAccessPrinterLog.GetErrorList();
            if (errors.Any())
            {
                eModel.ErrorList = errors;
            }
            eModel.NetPrintList = prints;
            UpdatePing();
            return JsonConvert.SerializeObject(eModel);
        }

        /// <summary>
        /// Pings each IP in turn and stores each result as it arrives; callers cannot wait for it
        /// to finish.
        /// </summary>
        private static async void UpdatePing()
        {
            for (int i = 0; i < pings.Count; i++)
            {
                var item = pings[i];
                var value = await CheckNetwork.PingAsync(pings[i].ip);
                item.value = value;
            }
        }

        /// <summary>
        /// newType digits choose the label: only '0' or '2' gives "后厨单", only '1', '3' or '4' gives
        /// "桌台单", and both groups or a null newType keep the combined label. Example: "02" gives
        /// "后厨单", "13" gives "桌台单", "01" keeps "后厨单、桌台单".
        /// </summary>
        private static List<KitchenPrint> GetNetPrinters()
        {
            string receiptPrintType = GetCacheData("receiptPrintType");
            string receiptPrinter = GetCacheData("receiptPrinter");
            List<KitchenPrint> printerDatas = new List<KitchenPrint>();
            if (receiptPrintType == "1" && !string.IsNullOrEmpty(receiptPrinter))
            {
                printerDatas.Add(new KitchenPrint
                {
                    tmNameCn = "小票打印机",
                    printIp = receiptPrinter,
                    deviceType = "01",
                    desc = "小票单"
                });
                var item = pings.Find(e => e.ip == printerDatas[printerDatas.Count - 1].printIp);
                if (item != null)
                {
                    printerDatas[printerDatas.Count - 1].ping = item.value;
                }
            }

            // An empty cache value deserializes to null, and then only the receipt printer, if
            // any, is returned.
            List<KitchenPrint> prints = JsonConvert.DeserializeObject<List<KitchenPrint>>(GetCacheData("kitchenPrintCfg"));
            if (prints == null)
            {
                return printerDatas;
            }
            prints = prints.Where(x => x.deviceType == "01").ToList();
            List<string> removeList = new List<string>();
            foreach (var printer in prints)
            {
                printer.desc = "后厨单、桌台单";
                if (printer.newType != null && (printer.newType.IndexOf('0') != -1 || printer.newType.IndexOf('2') != -1))
                {
                    if (printer.newType.IndexOf('1') == -1 && printer.newType.IndexOf('3') == -1 && printer.newType.IndexOf('4') == -1)
                        printer.desc = "后厨单";
                }
                if (printer.newType != null && printer.newType.IndexOf('0') == -1 && printer.newType.IndexOf('2') == -1)
                {
                    if (printer.newType.IndexOf('1') != -1 || printer.newType.IndexOf('3') != -1 || printer.newType.IndexOf('4') != -1)
                        printer.desc = "桌台单";
                }

                string pStr = GetCacheData($"kitchenPrint_{printer.tmSerialNo}");
                var pModel = JsonConvert.DeserializeObject<KitchenPrintDto>(pStr);
                if (pModel != null)
                {
                    if (pModel._deviceType == "0" || string.IsNullOrEmpty(pModel._deviceIp) || pModel._deviceIp == "0.0.0.0")
                    {
                        removeList.Add(printer.printIp);
                        continue;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(printer.printIp)) removeList.Add(printer.printIp);
                }

                var item = pings.Find(e => e.ip == printer.printIp);
                if (item != null)
                {
                    printer.ping = item.value;
                }
            }
            // Removal matches by IP, so any other printer sharing a removed IP is dropped as well,
            // both here and in the static list.
            prints.RemoveAll(x => removeList.Contains(x.printIp));
            FileWatchService.prints.RemoveAll(x => removeList.Contains(x.printIp));
            printerDatas.AddRange(prints);
            return printerDatas;
        }


        private static string GetCacheData(string key)
        {
            string k = key.Replace("'", "''");
            var obj = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = '" + k + "'");
            if (obj != null)
            {
                return obj.ToString();
            }
            return "";
        }


    }

    public class NetPrinterInfo
    {
        public string curIp { get; set; }

        public string ipDesc { get; set; }

        public string bakIp { get; set; }

        public long ping { get; set; }
    }

    public class KitchenPrint
    {
        public string printIp { get; set; }

        public string deviceType { get; set; }

        public string tmNameCn { get; set; }
        public string desc { get; set; }
        public long ping { get; set; }

        public string tmSerialNo { get; set; }

        public string newType { get; set; }

    }

    public class KitchenPrintDto
    {
        public string _deviceType { get; set; }

        public string _deviceName { get; set; }

        public string _deviceIp { get; set; }

        public string _paperWidth { get; set; }
    }

    /// <summary>
    /// Both lists start empty, so the JSON holds [] rather than null when there are no errors or
    /// printers.
    /// </summary>
    public class ErrorModel
    {
        public List<PrinterLog> ErrorList { get; set; } = new List<PrinterLog>();

        public List<KitchenPrint> NetPrintList { get; set; } = new List<KitchenPrint>();
    }

    public class PingVInfo
    {
        public string ip { get; set; }
        /// <summary>
        /// Starts at 0 and is overwritten by UpdatePing as each ping result arrives.
        /// </summary>
        public long value { get; set; }
    }
}
