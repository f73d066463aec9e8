/*
 * Discovers printers of one kind by UDP broadcast and sends them new IP settings. GetPrinters
 * binds a UdpClient to localIp on port 9000 and broadcasts the single-character probe.
 * ReceiveResponses then opens a second client bound to localIp on port 8999 and reads replies
 * there, while the first client stays open until GetPrinters returns. Each kept reply yields a
 * PrinterModel whose macByte and sn hold the same twelve bytes. ChangeIp sends sn back inside the
 * settings frame, so it needs a model obtained from discovery.
 */
using CashRegisterApp.Common.Drivers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 兼容 巨隆
    /// </summary>
    public class JlPrinter : BasePrintIpManager, IPrintIpManager
    {
        /// <summary>
        /// Port for the probe broadcast and for the settings frame; replies are read on port 8999
        /// instead.
        /// </summary>
        private const int XP_PORT = 9000;
        private const string XP_FIND_CMD = "X";

        public List<PrinterModel> GetPrinters(string localIp)
        {
            using (var client = new UdpClient())
            {
                client.EnableBroadcast = true;
                byte[] data = Encoding.UTF8.GetBytes(XP_FIND_CMD);
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Broadcast, XP_PORT);

                try
                {
                    IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Parse(localIp), XP_PORT);
                    client.Client.Bind(iPEndPoint);
                    client.Send(data, data.Length, endPoint);
                }
                catch (Exception ex)
                {
                    LogManager.Log.Write(LogManager.LogType.Debug, "发送查找命令", ex.ToString());
                }

                // Only localIp is passed, so replies are read on a new socket, not on the one that
                // sent the probe.
                return ReceiveResponses(localIp);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="printerModel"></param>
        /// <param name="localIp"></param>
        public bool ChangeIp(PrinterModel printerModel, string localIp)
        {
            try
            {
                List<byte> dataByteList = new List<byte>();
                byte[] newByteIp = new byte[4];
                byte[] newByteMask = new byte[4];
                byte[] newByteGateway = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    // newIp must split into at least four dot-separated integers, or the index or
                    // int.Parse throws and the method returns false. An octet above 255 is cut to
                    // its low byte by the cast, so 300 becomes 44.
                    int intMask = int.Parse(printerModel.newIp.Split('.')[i]);
                    newByteIp[i] = (byte)intMask;
                    newByteMask[i] = (byte)intMask;
                    newByteGateway[i] = 255;

                }

                newByteGateway[3] = Convert.ToByte(0);
                newByteMask[3] = Convert.ToByte(1);
                byte[] xp_save_commond = Encoding.UTF8.GetBytes("Z");
                dataByteList.AddRange(xp_save_commond);
                dataByteList.AddRange(newByteIp);
                dataByteList.AddRange(newByteGateway);
                dataByteList.AddRange(new byte[6]);
                dataByteList.AddRange(newByteMask);
                // A null sn makes AddRange throw ArgumentNullException, which the catch turns into
                // false before anything is sent.
                dataByteList.AddRange(printerModel.sn);
                SendCommandToPrinter(dataByteList.ToArray(), localIp, XP_PORT);
                // true only means SendCommandToPrinter returned without throwing; no
                // acknowledgement is read.
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Log.Write(LogManager.LogType.Debug, "修改打印机ip", ex.ToString());
                return false;
            }
        }

        private static List<PrinterModel> ReceiveResponses(string localIp)
        {
            List<PrinterModel> printerModels = new List<PrinterModel>();

            try
            {
                using (var client = new UdpClient())
                {
                    client.EnableBroadcast = true;

                    IPEndPoint broadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, 8999);
                    try
                    {
                        // Binding to port 8999 on the local address lets this socket receive
                        // replies sent to that port. If parsing or binding fails, the inner catch
                        // logs it and an empty list is returned.
                        IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Parse(localIp), 8999);
                        client.Client.Bind(iPEndPoint);

                        // A receive that waits 1.5 s with nothing arriving ends the scan.
                        client.Client.ReceiveTimeout = 1500;
                        int t = 0;
                        while (true)
                        {
                            try
                            {
                                IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                                byte[] receiveBytes = client.Receive(ref RemoteIpEndPoint);
                                string value = Encoding.UTF8.GetString(receiveBytes);
                                // Every path that handles a datagram ends in continue, so t only
                                // counts socket errors other than timeouts, and four of them end
                                // the loop.
                                if (localIp == RemoteIpEndPoint.Address.ToString())
                                {
                                    continue;
                                }
                                // Replies shorter than 26 bytes are ignored; the rest supply bytes
                                // 2 to 13 as the device identity.
                                if (receiveBytes.Length < 26)
                                {
                                    continue;
                                }

                                PrinterModel printerModel = new PrinterModel();
                                printerModel.macByte = new byte[4];
                                // The placeholder is replaced at once by the twelve bytes that
                                // follow the first two.
                                printerModel.macByte = receiveBytes.Skip(2).Take(12).ToArray();
                                printerModel.sn = receiveBytes.Skip(2).Take(12).ToArray();
                                // A reply is dropped when its sender IP or its MacAddress matches
                                // an entry already listed.
                                if (printerModels.Any(x => x.ipAddress == RemoteIpEndPoint.Address.ToString() || x.MacAddress == printerModel.MacAddress))
                                {
                                    continue;
                                }
                                // ipAddress is the datagram's source address, not a value read
                                // from the payload.
                                printerModel.ipAddress = RemoteIpEndPoint.Address.ToString();
                                printerModel.model = "巨隆";
                                printerModel.PrintType = ChangePrintType.Jl;
                                printerModels.Add(printerModel);
                                continue;
                            }
                            catch (SocketException socketEx)
                            {
                                if (socketEx.SocketErrorCode == SocketError.TimedOut)
                                {
                                    break;
                                }
                            }
                            t++;
                            if (t > 3)
                            {
                                break;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        LogManager.Log.Write(LogManager.LogType.Debug, "发送查找命令", ex.ToString());
                    }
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
