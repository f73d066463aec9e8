/*
 * Sends one raw command as a UDP broadcast datagram to the given port. The socket is first bound
 * to the caller's local IPv4 address on that same port, so the packet leaves from that interface.
 * Any failure, including binding or parsing the address, is logged and swallowed rather than
 * thrown to the caller.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.Net;
using System.Net.Sockets;

namespace CashRegisterApp.Common.Drivers
{
    public class BasePrintIpManager
    {
        public void SendCommandToPrinter (byte[] command,string localIp,int port)
        {
            using (UdpClient receivingUdpClient = new UdpClient())
            {
                receivingUdpClient.EnableBroadcast = true; // 允许接收广播

                IPEndPoint endPoint = new IPEndPoint(IPAddress.Broadcast, port);
                
                try
                {
                    // 绑定到本机的IP地址，监听特定的端口
                    IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(localIp), port);
                    // The bind throws if localIp does not parse or the port is already taken on
                    // that address; the catch below then logs it and nothing is sent.
                    receivingUdpClient.Client.Bind(localEndPoint);
                    Log.Write(LogType.Recept, "发送命令", BitConverter.ToString(command));
                    // 发送消息
                    receivingUdpClient.Send(command, command.Length, endPoint);
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "发送查找命令时出错", ex.ToString());
                }
            }
        }
    }
}
