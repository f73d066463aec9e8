/*
 * Finds printers of one kind on the local network by UDP broadcast and rewrites a printer's IP
 * settings. GetPrinters binds a UdpClient to the chosen local address on port 3000, broadcasts a
 * fixed probe and passes the same client to ReceiveResponses. ReceiveResponses parses
 * semicolon-separated key:value replies into PrinterModel objects and drops repeats by MacAddress.
 * ChangeIp sends five separate frames in a fixed order. InitData builds each frame's start as
 * "B[", the raw MAC bytes from GetMacArray, then "]"; a command text follows, and for three frames
 * a value. HexStringToByte turns the reported MAC text into bytes while replies are parsed.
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
    /// 佳博
    /// </summary>
    public class GpPrinter : BasePrintIpManager, IPrintIpManager
    {
        /// <summary>
        /// Used for the local bind, the broadcast destination and every frame ChangeIp passes to
        /// SendCommandToPrinter.
        /// </summary>
        private static readonly int GP_PORT = 3000;

        /// <summary>
        /// The probe goes out as UTF-8 bytes in one broadcast datagram; ReceiveResponses only
        /// accepts replies whose text starts with "ID:".
        /// </summary>
        private static readonly string GP_SEND_DATA = "B[]G";


        /// <summary>
        /// Broadcasts the discovery probe from the given local address and collects replies until a
        /// receive times out or several loop passes run without listing a new printer.
        /// </summary>
        public List<PrinterModel> GetPrinters(string localIp)
        {
            using (var client = new UdpClient())
            {
                // Broadcast must be enabled on the socket, or sending to IPAddress.Broadcast fails
                // with a SocketException.
                client.EnableBroadcast = true;
                byte[] data = Encoding.UTF8.GetBytes(GP_SEND_DATA);
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Broadcast, GP_PORT);


                try
                {
                    IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Parse(localIp), GP_PORT);
                    // Binding to the local address on this same port picks the interface the
                    // broadcast leaves from. It also lets replies sent back to port 3000 on that
                    // address arrive on this socket.
                    client.Client.Bind(iPEndPoint);
                    client.Send(data, data.Length, endPoint);
                }
                catch (Exception ex)
                {
                    // A bad localIp, a bind failure or a send failure is only logged; the method
                    // still goes on to listen and returns whatever ReceiveResponses collects.
                    LogManager.Log.Write(LogManager.LogType.Debug, "发送查找命令", ex.ToString());
                }



                // The client stays open while ReceiveResponses runs and is disposed when the using
                // block ends.
                return ReceiveResponses(client, localIp);
            }
        }

        /// <summary>
        /// 修改ip地址
        /// </summary>
        /// <param name="printerModel">目标设备及新的ip、掩码、网关</param>
        /// <param name="localIp">本机ip</param>
        public bool ChangeIp(PrinterModel printerModel, string localIp)
        {
            try
            {
                // The frames go out one after another in this order: one with no value, then the
                // new IP, the mask and the gateway as text, then the frame named resetCmd. Any
                // exception, such as an odd-length macStr in GetMacArray, skips the remaining
                // frames and returns false. Frames already sent are not undone.
                List<byte> gwCmd = InitData(printerModel);
                gwCmd.AddRange(Encoding.UTF8.GetBytes("YJKE02GPRINTERGPD0"));
                // The log line shows the MAC as text, while the frame itself carries the MAC as
                // raw bytes from GetMacArray.
                LogManager.Log.Write(LogManager.LogType.Info, "发送命令内容", "B[" + printerModel.macStr + "]YJKE02GPRINTERGPD0");
                SendCommandToPrinter(gwCmd.ToArray(), localIp, GP_PORT);

                List<byte> ipCmd = InitData(printerModel);
                ipCmd.AddRange(Encoding.UTF8.GetBytes("YJKE02GPRINTERGPI"));
                ipCmd.AddRange(Encoding.UTF8.GetBytes(printerModel.newIp));
                LogManager.Log.Write(LogManager.LogType.Info, "发送命令内容", "B[" + printerModel.macStr + "]YJKE02GPRINTERGPI");
                SendCommandToPrinter(ipCmd.ToArray(), localIp, GP_PORT);

                List<byte> maskCmd = InitData(printerModel);
                maskCmd.AddRange(Encoding.UTF8.GetBytes("YJKE02GPRINTERGPS"));
                maskCmd.AddRange(Encoding.UTF8.GetBytes(printerModel.maskStr));
                LogManager.Log.Write(LogManager.LogType.Info, "发送命令内容", "B[" + printerModel.macStr + "]YJKE02GPRINTERGPS");
                SendCommandToPrinter(maskCmd.ToArray(), localIp, GP_PORT);

                List<byte> mask1Cmd = InitData(printerModel);
                mask1Cmd.AddRange(Encoding.UTF8.GetBytes("YJKE02GPRINTERGPW"));
                mask1Cmd.AddRange(Encoding.UTF8.GetBytes(printerModel.gatewayStr));
                LogManager.Log.Write(LogManager.LogType.Info, "发送命令内容", "B[" + printerModel.macStr + "]YJKE02GPRINTERGPW");
                SendCommandToPrinter(mask1Cmd.ToArray(), localIp, GP_PORT);

                List<byte> resetCmd = InitData(printerModel);
                resetCmd.AddRange(Encoding.UTF8.GetBytes("EJKE02"));
                LogManager.Log.Write(LogManager.LogType.Info, "发送命令内容", "B[" + printerModel.macStr + "]EJKE02");
                SendCommandToPrinter(resetCmd.ToArray(), localIp, GP_PORT);

                // true only means every send call returned without throwing; no reply from the
                // printer is read.
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Log.Write(LogManager.LogType.Debug, "修改打印机ip", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 初始化修改设备数据
        /// </summary>
        /// <param name="printerModel"></param>
        /// <returns></returns>
        private List<byte> InitData(PrinterModel printerModel)
        {
            // Example: macStr "001122AABBCC" gives 9 bytes: 0x42 0x5B, then 00 11 22 AA BB CC,
            // then 0x5D.
            List<byte> mac1Cmd = new List<byte>();
            mac1Cmd.AddRange(Encoding.UTF8.GetBytes("B["));
            mac1Cmd.AddRange(GetMacArray(printerModel.macStr));
            mac1Cmd.AddRange(Encoding.UTF8.GetBytes("]"));
            return mac1Cmd;
        }

        /// <summary>
        /// Reads the string two characters at a time as hexadecimal, so "001122AABBCC" becomes the
        /// six bytes 0x00 0x11 0x22 0xAA 0xBB 0xCC. The string must hold only hex digits with no
        /// separators. An odd length throws from Substring on the last single character.
        /// </summary>
        public byte[] GetMacArray(string mac)
        {
            byte[] macByte = new byte[mac.Length / 2];
            int index = 0;
            int macIndex = 0;
            while (index < mac.Length)
            {
                string substring = mac.Substring(index, 2);

                int parsedValue = int.Parse(substring, System.Globalization.NumberStyles.HexNumber);

                macByte[macIndex] = (byte)parsedValue;

                index += 2;
                macIndex += 1;
            }
            return macByte;
        }

        /// <summary>
        /// Calls Receive in a loop with a 900 ms timeout, and a timeout ends the scan. The total
        /// run time therefore grows as long as replies keep arriving within 900 ms of each other.
        /// </summary>
        private static List<PrinterModel> ReceiveResponses(UdpClient client, string localIp)
        {
            List<PrinterModel> printerModels = new List<PrinterModel>();

            try
            {
                int t = 0;
                client.Client.ReceiveTimeout = 900;
                while (true)
                {
                    try
                    {
                        // IPAddress.Any only seeds the ref argument; Receive overwrites it with
                        // the sender's address and port.
                        IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, GP_PORT);
                        byte[] receiveBytes = client.Receive(ref ipEndPoint);

                        string value = Encoding.UTF8.GetString(receiveBytes);
                        //检查返回消息是否以"ID"开头
                        if (value.StartsWith("ID:"))
                        {
                            PrinterModel printerModel = new PrinterModel();
                            // A four-byte placeholder that is replaced only when the reply has a
                            // MAC field.
                            printerModel.macByte = new byte[4];
                            string[] keyValuePairs = value.Split(';');
                            
                            foreach (string keyValuePair in keyValuePairs)
                            {
                                if (keyValuePair.StartsWith("IP:"))
                                {
                                    printerModel.ipAddress = keyValuePair.Replace("IP:", "").Trim();
                                }
                                else if (keyValuePair.StartsWith("GATEWAY:"))
                                {
                                    printerModel.gatewayStr = keyValuePair.Replace("GATEWAY:", "").Trim();
                                }
                                else if (keyValuePair.StartsWith("MAC:"))
                                {
                                    // Spaces are removed so the hex pairs sit side by side for
                                    // HexStringToByte.
                                    printerModel.macStr = keyValuePair.Replace("MAC:", "").Replace(" ", "").Trim();
                                    printerModel.macByte = HexStringToByte(printerModel.macStr);
                                }                              
                                else if (keyValuePair.StartsWith("SUBNETWORK:"))
                                {
                                    printerModel.maskStr = keyValuePair.Replace("SUBNETWORK:", "").Replace(" ", "").Trim();
                                    // Convert.ToByte throws on an octet outside 0–255 or on
                                    // non-numeric text. That exception is not a SocketException,
                                    // so it leaves the loop and reaches the outer catch, which
                                    // ends the scan with the printers found so far.
                                    printerModel.maskByte = printerModel.maskStr.Split('.').Select(x => Convert.ToByte(x)).ToArray();
                                }
                                
                            }

                            // Duplicates are skipped before the t counter is touched, so repeats
                            // neither reset nor advance it.
                            if (printerModels.Any(x => x.MacAddress == printerModel.MacAddress))
                            {
                                continue;
                            }

                            // Fields missing from the reply keep their PrinterModel defaults; the
                            // label and PrintType are set only on entries that are kept.
                            printerModel.model = "佳博";
                            printerModel.PrintType = ChangePrintType.Gp;
                            printerModels.Add(printerModel);
                            t = 0;
                        }
                    }
                    catch (SocketException socketEx)
                    {
                        // Only a timeout ends the loop here; other socket errors fall through to
                        // the pass count below.
                        if (socketEx.SocketErrorCode == SocketError.TimedOut)
                        {
                            break;
                        }
                    }
                    t++;
                    // The pass count restarts whenever a new printer is listed, so the scan only
                    // ends early after several passes in a row bring no new printer.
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
                // Any other exception ends the scan, and the list built so far is still returned.
                LogManager.Log.Write(LogManager.LogType.Debug, "接收响应时发生未知错误", ex.ToString());
            }
            return printerModels;
        }

        /// <summary>
        /// Combines each pair of characters into one byte, high digit first: "AB" gives (10
        /// &lt;&lt; 4) | 11 = 0xAB. An odd length above one drops the last character, because len
        /// is hex.Length / 2.
        /// </summary>
        public static byte[] HexStringToByte(string hex)
        {
            int len;
            if (hex.Length == 1)
            {
                len = 1;
            }
            else
            {
                len = hex.Length / 2;
            }

            byte[] bytes = new byte[len];
            char[] chars = hex.ToCharArray();

            for (int i = 0; i < len; i++)
            {
                int pos = i * 2;
                bytes[i] = (byte)(ToByte(chars[pos]) << 4 | ToByte(chars[pos + 1]));
            }

            return bytes;
        }

        private static byte ToByte(char c)
        {
            // A digit's value is its position in this sixteen-character table, so 'A' maps to 10
            // and 'F' to 15.
            return (byte)"0123456789ABCDEF".IndexOf(c);
        }
    }
}
