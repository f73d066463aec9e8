using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.HtmlEventBound.Components;
using System;
using System.Drawing;
using System.IO;
using System.Threading;

namespace CashRegisterAppNetPrinter
{
    static class Program
    {
        private static FileStream workerLock;

        /// <summary>
        /// 网络打印机进程：IP 取自参数，或取自程序名 CashRegisterAppNP_&lt;ip&gt;.exe
        /// </summary>
        static void Main(string[] args)
        {
            string name = Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);
            string ip = args.Length > 0 ? args[0] : name.Substring(name.IndexOf('_') + 1);
            // One worker per printer: StartPrinter's process-name check cannot see this program under
            // Mono, so the worker holds a lock on a file of its ip and a second one for that ip ends here
            workerLock = new FileStream(AppDomain.CurrentDomain.BaseDirectory + "\\CashRegisterAppNP_" + ip + ".lock", FileMode.OpenOrCreate);
            try { workerLock.Lock(0, 1); } catch (IOException) { return; }
            // The print layout measures text on the X display; under Mono the first open of it can fail
            for (int i = 0; i < 10; i++)
            {
                try { Graphics.FromHwnd(IntPtr.Zero).Dispose(); break; } catch (NotSupportedException) { Thread.Sleep(100); }
            }
            //初始化数据库（打印队列、打印日志、缓存）
            SqliteAccess.Init();
            SqliteAccessPrinter.Init();
            PrinterCacheData.StartPrinterExec(ip);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
