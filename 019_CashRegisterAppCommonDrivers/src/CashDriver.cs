/*
 * Opens a cash drawer through the receipt printer in one of two ways. It either calls the local
 * Drawcash.dll driver with the printer name, or, for a network printer, opens a BeiYangOPOS
 * network port, sends the kick command and closes the port.
 */
using System.Runtime.InteropServices;
using System.IO.Ports;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.Drivers
{
    public class CashDriver
    {
        #region [DllImport Functions]
        [DllImport("Drawcash.dll")]
        private static extern bool OpenDriverCash2(int code1, int code2, int code3, int code4,int code5, string printerName);
        #endregion

        /// <summary>
        /// Neither path reports success to the caller: the driver's bool result is discarded, and a
        /// failed network connection is only logged.
        /// </summary>
        public static void Open(string printerName, bool netPrint)
        {
            if (!netPrint)
            {
                // These five values are the drawer-kick sequence passed to the local printer
                // driver: ESC p, drawer 0, then two pulse timings.
                // Open runs on the thread pool, where an uncaught exception ends the program, so a
                // missing Drawcash.dll is only logged.
                try
                {
                    OpenDriverCash2(0x1B, 0x70, 0x00, 0x80, 0x80, printerName);
                }
                catch (System.DllNotFoundException e)
                {
                    Log.Write(LogType.ERROR, "ERROR", "【" + printerName + "】打开钱箱->" + e.Message);
                }
                return;
            }
            var p = new BeiYangOPOS();
            if (!p.OpenNetPort(printerName))
            {
                Log.Write(LogType.ERROR, "ERROR", "【" + printerName + "】打开钱箱->连接打印机失败!");
                return;
            }
            // The port is closed right after the kick, so each call makes its own connection.
            BeiYangOPOS.POS_KickOutDrawer(0,100,80);
            p.ClosePrinterPort();
        }
        private static void OpenJBCashBox(string a_strNetIP, string a_strPort)
        {
            // IPAddress.Parse and int.Parse throw on malformed input before any socket exists.
            // Once the socket is created, the finally block closes it even if Connect or Send
            // throws.
            System.Net.IPEndPoint endpoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(a_strNetIP), int.Parse(a_strPort));
            System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            try
            {
                socket.Connect(endpoint);
                byte[] bCashBoxData = { 0x1B, 0x70, 0x00, 0x80, 0xFF };
                socket.Send(bCashBoxData);
            }
            finally
            {
                socket.Close();
            }
        }
    }
}
