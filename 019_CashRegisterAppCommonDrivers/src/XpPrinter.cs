/*
 * Discovers printers of one kind by UDP broadcast on port 9000 and sends them new IP settings.
 * GetPrinters binds a UdpClient to localIp on that port, broadcasts the find text and passes the
 * same client to ReceiveResponses. ReceiveResponses keeps replies whose text starts with "XP" and
 * that are at least 34 bytes long. ChangeIp sends the six bytes stored in macByte back inside a
 * 32-byte settings frame, so it expects a model from discovery.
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
    /// 芯烨
    /// </summary>
    public class XpPrinter : BasePrintIpManager, IPrintIpManager
    {
        /// <summary>
        /// Used for the local bind, the broadcast destination and the settings frame.
        /// </summary>
        private const int XP_PORT = 9000;
        private const string XP_SAVE_CMD = "XP0001SAVE";
        private const string XP_FIND_CMD = "XP0001FIND";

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

                return ReceiveResponses(client, localIp);
            }
        }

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
                    int intMask = int.Parse(printerModel.newIp.Split('.')[i]);
                    newByteIp[i] = (byte)intMask;
                    newByteMask[i] = (byte)intMask;
                    newByteGateway[i] = 255;
                }

                newByteGateway[3] = Convert.ToByte(0);
                newByteMask[3] = Convert.ToByte(1);
                byte[] xp_save_commond = Encoding.UTF8.GetBytes(XP_SAVE_CMD);
                // Frame order is the ten bytes of save text, the MAC, two fixed bytes, the IP,
                // newByteGateway, newByteMask and the two port bytes: 32 bytes in all with a
                // six-byte MAC.
                dataByteList.AddRange(xp_save_commond);
                dataByteList.AddRange(printerModel.macByte);
                dataByteList.AddRange(new byte[] {
                0x22, 0x00,  }
                );
                dataByteList.AddRange(newByteIp);
                dataByteList.AddRange(newByteGateway);
                dataByteList.AddRange(newByteMask);
                // The port is written low byte first: 9100 is
                // 0x238C, so 0x8C is written, then 0x23.
                int tcpPort = 9100;
                dataByteList.Add((byte)tcpPort);
                dataByteList.Add((byte)(tcpPort >> 8));
                SendCommandToPrinter(dataByteList.ToArray(), localIp, XP_PORT);
                // true only means the send returned without throwing.
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Log.Write(LogManager.LogType.Debug, "修改打印机ip", ex.ToString());
                return false;
            }

        }

        private static List<PrinterModel> ReceiveResponses(UdpClient client, string localIp)
        {
            List<PrinterModel> printerModels = new List<PrinterModel>();

            try
            {
                // Each Receive waits up to 900 ms, and a timeout ends the scan.
                client.Client.ReceiveTimeout = 900;
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                client.EnableBroadcast = true;
                int t = 0;
                while (true)
                {
                    try
                    {
                        IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
                        byte[] receiveBytes = client.Receive(ref RemoteIpEndPoint);
                        string value = Encoding.UTF8.GetString(receiveBytes);
                        // Datagrams whose source is localIp are skipped.
                        if (localIp == RemoteIpEndPoint.Address.ToString())
                        {
                            continue;
                        }


                        // A reply that does not start with "XP" adds no printer and leaves t
                        // unchanged, and the loop reads again.
                        if (value.StartsWith("XP"))
                        {
                            if (receiveBytes.Length < 34)
                            {
                                continue;
                            }

                            PrinterModel printerModel = new PrinterModel();
                            printerModel.macByte = new byte[4];
                            // Reply bytes 11 to 16 become macByte; the 34-byte length check above
                            // ensures all six exist.
                            printerModel.macByte = receiveBytes.Skip(11).Take(6).ToArray();
                            // A reply is dropped when its sender IP or its MacAddress is already
                            // listed.
                            if (printerModels.Any(x => x.ipAddress == RemoteIpEndPoint.Address.ToString() || x.MacAddress == printerModel.MacAddress))
                            {
                                continue;
                            }
                            printerModel.ipAddress = RemoteIpEndPoint.Address.ToString();
                            printerModel.model = "芯烨";
                            printerModel.PrintType = ChangePrintType.Xp;
                            printerModels.Add(printerModel);
                        }
                    }
                    catch (SocketException socketEx)
                    {
                        if (socketEx.SocketErrorCode == SocketError.TimedOut)
                        {
                            break;
                        }
                        // t grows only on socket errors other than a timeout, so four such errors
                        // in total end the loop.
                        t++;
                    }
                    if (t > 3)
                    {
                        break;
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
