/*
 * Discovers network printers for every printer type and passes an IP change on to the printer that
 * was found. GetPrinters clears the shared static list and asks one manager per ChangePrintType
 * value, in parallel, to search from the local IPv4 address. Results are merged under a lock and
 * returned as JSON. ChangeIp only looks in that list, so a discovery must run before an IP change
 * can find its printer.
 */
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace CashRegisterApp.Common.Drivers
{
    public static class ChangePrintIpManager
    {
        public static List<PrinterModel> printerModels = new List<PrinterModel> ();
        public static string GetPrinters()
        {
            var ip = GetLocalIPAddress();
            // Each discovery starts from an empty list, so printers found by an earlier call are
            // dropped.
            printerModels.Clear();
            
            var typeList = Enum.GetValues(typeof(ChangePrintType));
            List<ChangePrintType> typeAllList = new List<ChangePrintType>(); 
            foreach (ChangePrintType type in typeList)
            {
                typeAllList.Add(type);
            }
            // The managers run concurrently, and List is not thread-safe, so AddRange is
            // serialized by locking the shared list itself.
            Parallel.ForEach(typeAllList, (x) =>
            {
                var manager = IPrintIpManagerFactory.GetPrintIpManager(x);
                if (manager != null) 
                { 
                    var printers = manager.GetPrinters(ip);
                    lock (printerModels)
                    {
                        printerModels.AddRange(printers);
                    }
                }
            });
            return JsonConvert.SerializeObject(printerModels);
            
        }

        

        /// <summary>
        /// 查找网络打印机，返回本次找到的打印机
        /// </summary>
        public static List<PrinterModel> GetPrinterModels()
        {
            GetPrinters();
            lock (printerModels)
            {
                // Returns a copy, so the caller's list is not emptied when the next discovery
                // clears the shared one.
                return printerModels.ToList();
            }
        }

        public static void ChangeIp(string oldIp,string newIp)
        {
            var localIpv4 = GetLocalIPAddress();
            // Matches the address recorded at discovery; if oldIp was not found, the method does
            // nothing.
            var printerModel = printerModels.FirstOrDefault(x => x.ipAddress == oldIp);
            if (printerModel!=null)
            {
                IPrintIpManager IPrintIpManager = IPrintIpManagerFactory.GetPrintIpManager(printerModel.PrintType);
                // The target address travels to the manager on the model itself, together with the
                // local address to send from.
                printerModel.newIp = newIp;
                IPrintIpManager.ChangeIp(printerModel,localIpv4);
            }
        }


        

        public static string GetLocalIPAddress()
        {
            
            // Keeps only the host's IPv4 addresses and picks the one with the largest numeric
            // Address value; with none, it falls back to the loopback address.
            IPAddress[] addresses = Dns.GetHostEntry(Dns.GetHostName()).AddressList
            .Where(x => x.AddressFamily == AddressFamily.InterNetwork)
            .OrderByDescending(x => x.Address)
            .ToArray();
            if (addresses.Length == 0)
            {
                return "127.0.0.1";
            }
            return addresses[0].ToString();
        }
    }
}
