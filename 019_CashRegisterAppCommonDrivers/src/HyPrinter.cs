/*
 * Declares a printer handler whose public methods do no network work: GetPrinters returns a new
 * empty list and ChangeIp returns false. ReceiveResponses reads UDP datagrams from a client
 * supplied by its caller and skips those sent from localIp. It splits each remaining reply into
 * fields by position, until a receive waits three seconds with nothing arriving.
 */
using CashRegisterApp.Common.Drivers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 黄源
    /// </summary>
    class HyPrinter : BasePrintIpManager, IPrintIpManager
    {
        private readonly static int HY_PORT = 3289;

        private readonly static string HY_SEND_DATA = "getval \"printer_message\"";
        private readonly static string HY_RECEIVE_PRE = "ready";

        private readonly static string HY_SAVE_CMD = "";

        public List<PrinterModel> GetPrinters(string localIp)
        {
            List<PrinterModel> printerModels = new List<PrinterModel>();

            return printerModels;
        }

        public bool ChangeIp(PrinterModel printerModel, string localIp)
        {
            return false;
        }

        private static List<PrinterModel> ReceiveResponses(UdpClient client, string localIp)
        {
            List<PrinterModel> printerModels = new List<PrinterModel>();

            try
            {
                //设置超时时间为3秒
                client.Client.ReceiveTimeout = 3000;
                while (true)
                {
                    try
                    {
                        IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Any, HY_PORT);
                        byte[] receiveBytes = client.Receive(ref iPEndPoint);
                        string value = Encoding.UTF8.GetString(receiveBytes);
                        // Datagrams from the local address are skipped; continue also skips the
                        // 100 ms delay at the bottom of the loop.
                        if (localIp == iPEndPoint.Address.ToString())
                        {
                            continue;
                        }
                        // The escaped backslashes make the separator the four-character text
                        // backslash, r, backslash, n, not a CR LF pair.
                        string[] keyValuePairs = value.Split(new string[] { "\\r\\n" }, StringSplitOptions.None);

                        // At least 12 fields are required because the gateway is read from index
                        // 11.
                        if (keyValuePairs.Length < 12)
                        {
                            continue;
                        }

                        PrinterModel deviceManager = new PrinterModel();
                        deviceManager.macByte = new byte[4];
                        // Fields are taken by position: index 0 becomes ipAddress, 4 macStr, 10
                        // maskStr and 11 gatewayStr. The other indexes are not read.
                        deviceManager.ipAddress = keyValuePairs[0];
                        deviceManager.macStr = keyValuePairs[4];
                        deviceManager.maskStr = keyValuePairs[10];
                        deviceManager.gatewayStr = keyValuePairs[11];
                    }
                    catch (SocketException socketEx)
                    {
                        // Only a timeout ends the loop; any other socket error is followed by the
                        // delay and another Receive.
                        if (socketEx.SocketErrorCode == SocketError.TimedOut)
                        {
                            break;
                        }
                    }
                    // Blocks the calling thread for about 100 ms between passes.
                    Task.Delay(100).Wait();
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                LogManager.Log.Write(LogManager.LogType.Debug, "接收响应时发生未知错误", ex.ToString());
            }
            return printerModels;
        }
    }
}
