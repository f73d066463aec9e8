/*
 * Discovers printers of one kind by UDP broadcast on port 1460 and sends them new IP settings.
 * GetPrinters binds a UdpClient to localIp on that port, broadcasts the find text and passes the
 * same client to ReceiveResponses. ReceiveResponses keeps one PrinterModel per new sender and
 * takes six payload bytes as its macByte. ChangeIp builds its frame from newIp and that macByte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    ///  容大
    /// </summary>
    public class RdPrinter : BasePrintIpManager, IPrintIpManager
    {
        private readonly static int RD_PORT = 1460;

        private readonly static string RD_SEND_DATA = "MP4200FIND";

        private readonly static string RD_SAVE_CMD = "MP4200SAVE";

        /// <summary>
        /// 容大打印
        /// </summary>
        /// <param name="printerModel"></param>
        /// <param name="localIp"></param>
        public bool ChangeIp(PrinterModel printerModel, string localIp)
        {
            // Nothing is caught here: a malformed newIp or a null macByte throws to the caller
            // instead of returning false.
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


            // Frame order is the ten-byte save text, the MAC bytes, two fixed bytes, the IP,
            // newByteGateway, newByteMask, then three fixed bytes; that is 33 bytes with a
            // six-byte MAC.
            dataByteList.AddRange(Encoding.UTF8.GetBytes(RD_SAVE_CMD));
            dataByteList.AddRange(printerModel.macByte);
            dataByteList.AddRange(new byte[] {
                0x0f, 0x00,  }
            );
            dataByteList.AddRange(newByteIp);
            dataByteList.AddRange(newByteGateway);
            dataByteList.AddRange(newByteMask);
            dataByteList.AddRange(new byte[] { 0x00, 0x03, 0x00, });
            SendCommandToPrinter(dataByteList.ToArray(), localIp, RD_PORT);

            // Returns true once the send call returns; no reply is read.
            return true;
        }

        public List<PrinterModel> GetPrinters(string localIp)
        {
            using (var client = new UdpClient())
            {
                client.EnableBroadcast = true;
                byte[] data = Encoding.UTF8.GetBytes(RD_SEND_DATA);
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Broadcast, RD_PORT);

                try
                {
                    IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Parse(localIp), RD_PORT);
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

        private static List<PrinterModel> ReceiveResponses(UdpClient client, string localIp)
        {
            List<PrinterModel> printerModels = new List<PrinterModel>();

            try
            {
                // A 1.5 s wait with no datagram ends the scan.
                client.Client.ReceiveTimeout = 1500;
                int t = 0;
                while (true)
                {
                    try
                    {
                        IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Any, RD_PORT);
                        byte[] receiveBytes = client.Receive(ref iPEndPoint);
                        string value = Encoding.UTF8.GetString(receiveBytes);

                        // The model is created before the local-address check, so a datagram from
                        // localIp drops it and moves on.
                        PrinterModel printerModel = new PrinterModel();
                        printerModel.macByte = new byte[4];
                        if (localIp == iPEndPoint.Address.ToString())
                        {
                            continue;
                        }
                        // The six bytes after the first eleven become macByte; a reply of 11 bytes
                        // or fewer gives an empty array.
                        printerModel.macByte = receiveBytes.Skip(11).Take(6).ToArray();
                        // A reply is dropped when its sender IP or its MacAddress is already
                        // listed.
                        if (printerModels.Any(x => x.ipAddress == iPEndPoint.Address.ToString() || x.MacAddress == printerModel.MacAddress))
                        {
                            continue;
                        }
                        printerModel.ipAddress = iPEndPoint.Address.ToString();
                        printerModel.model = "容大";
                        printerModel.PrintType = ChangePrintType.Rd;
                        printerModels.Add(printerModel);
                        // Every handled datagram ends in continue, so t only counts socket errors
                        // other than timeouts.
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
