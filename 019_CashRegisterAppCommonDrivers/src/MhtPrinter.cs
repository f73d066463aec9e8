/*
 * Discovers printers of one kind by UDP broadcast on port 5678 and sends them new IP settings.
 * GetPrinters binds a UdpClient to localIp on that port, broadcasts the probe text and passes the
 * same client to ReceiveResponses. ReceiveResponses builds a PrinterModel from each reply's source
 * address and six bytes of its payload. ChangeIp writes that six-byte macByte into the settings
 * frame, so it expects a model obtained from discovery.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Net.Sockets;
using System.Net;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 美恒通
    /// </summary>
    public class MhtPrinter : BasePrintIpManager, IPrintIpManager
    {
        private readonly static int MHT_PORT = 5678;

        private readonly static string MHT_SEND_DATA = "MHTFOUN";
        private readonly static string MHT_RECEIVE_PRE = "MHTIPFOUNDN";

        /// <summary>
        /// Leading text of the settings frame, sent as seven UTF-8 bytes.
        /// </summary>
        private readonly static string MHT_SAVE_CMD = "MHTSAVE";

        public List<PrinterModel> GetPrinters(string localIp)
        {
            using (var client = new UdpClient())
            {
                client.EnableBroadcast = true;
                byte[] data = Encoding.UTF8.GetBytes(MHT_SEND_DATA);
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Broadcast, MHT_PORT);
                try
                {
                    IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Parse(localIp), MHT_PORT);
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
                    int intMask = int.Parse(printerModel.newIp.Split('.')[i]);
                    newByteIp[i] = (byte)intMask;
                    newByteMask[i] = (byte)intMask;
                    newByteGateway[i] = 255;
                }

                newByteGateway[3] = Convert.ToByte(0);
                newByteMask[3] = Convert.ToByte(1);
                byte[] xp_save_commond = Encoding.UTF8.GetBytes(MHT_SAVE_CMD);
                // Frame order is the save text, the six MAC bytes, two fixed bytes, the IP,
                // newByteGateway, newByteMask, then six fixed bytes, 33 bytes in all.
                dataByteList.AddRange(xp_save_commond);
                dataByteList.AddRange(printerModel.macByte);
                dataByteList.AddRange(new byte[]{
                0x0f, 0x00,  }
                );
                dataByteList.AddRange(newByteIp);
                dataByteList.AddRange(newByteGateway);
                dataByteList.AddRange(newByteMask);
                dataByteList.AddRange(new byte[] { 0x00, 0x03, 0x00, 0x00, 0x00, 0x00 });
                SendCommandToPrinter(dataByteList.ToArray(), localIp, MHT_PORT);
                // true only means the send returned without throwing; no reply is awaited.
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
                //设置超时时间为1.5秒
                int t = 0;
                // Each Receive waits up to 1.5 s; a timeout ends the scan.
                client.Client.ReceiveTimeout = 1500;
                while (true)
                {
                    try
                    {
                        IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Any, MHT_PORT);
                        byte[] receiveBytes = client.Receive(ref iPEndPoint);
                        string value = Encoding.UTF8.GetString(receiveBytes);
                        // Datagrams sent from the local address itself are skipped.
                        if (localIp == iPEndPoint.Address.ToString())
                        {
                            continue;
                        }
                        PrinterModel printerModel = new PrinterModel();
                        printerModel.macByte = new byte[4];
                        int receiveBytesLength = Encoding.UTF8.GetBytes(MHT_RECEIVE_PRE).Length;
                        printerModel.ipAddress = iPEndPoint.Address.ToString();
                        // Skipping 11 bytes passes over a span as long as MHT_RECEIVE_PRE, which
                        // has eleven characters; the span's text itself is not checked. A reply
                        // shorter than 17 bytes yields fewer than six MAC bytes.
                        printerModel.macByte = receiveBytes.Skip(11).Take(6).ToArray();
                        // A reply is dropped when its sender IP or its MacAddress is already
                        // listed.
                        if (printerModels.Any(x => x.ipAddress == iPEndPoint.Address.ToString() || x.MacAddress == printerModel.MacAddress))
                        {
                            continue;
                        }
                        printerModel.model = "美恒通";
                        printerModel.PrintType = ChangePrintType.Mht;
                        printerModels.Add(printerModel);
                        // Every handled datagram ends in continue, so t counts only socket errors
                        // other than timeouts, and four of those end the loop.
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
