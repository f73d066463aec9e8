/*
 * Sends byte buffers to a scale over TCP. SendCommand opens a fresh connection with a five-second
 * connect limit, writes one buffer, closes the connection, and reports success. SendCommands sends
 * the first buffer that way. If that succeeds, it queues the whole list on the thread pool, where
 * sendTcpCommandTh writes every entry, index 0 included, over one connection with 300 ms gaps. The
 * static lock and flag are shared by all instances, so queued batches run one at a time.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CashRegisterApp.Common.Drivers
{
    internal class TcpSendHelper
    {
        /// <summary>
        /// Only initial values; the constructor always replaces both.
        /// </summary>
        private string _ip = "127.0.0.1";
        private int _port = 4001;

        public TcpSendHelper(string ip, int port)
        {
            _ip = ip;
            _port = port;
        }

        private void sendTcpCommandTh(object obj)
        {
            List<byte[]> commands = obj as List<byte[]>;
            // A one-item list was already fully sent by SendCommands.
            if (commands.Count <= 1)
            {
                isSending = false;
                return;
            }

            TcpClient myTcpClient = null;
            NetworkStream stream = null;

            // The lock is held until the finally block, so a later batch from any instance waits
            // here.
            Monitor.Enter(sendLock);
            try
            {
                myTcpClient = new TcpClient();
                if (!myTcpClient.ConnectAsync(IPAddress.Parse(_ip), _port).Wait(5000))
                {

                    Log.Write(LogType.网络打印, "条码秤网络连接", "超时退出");
                    myTcpClient.Close();
                    isSending = false;
                    return;
                }

                stream = myTcpClient.GetStream();
                foreach (var item in commands)
                {
                    stream.Write(item, 0, item.Length);
                    Thread.Sleep(300);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.网络打印, "条码秤网络连接", ex.Message);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
                if (myTcpClient != null)
                {
                    myTcpClient.Close();
                }

                isSending = false;
                Monitor.Exit(sendLock);
            }
        }
        private static bool isSending = false;
        private static readonly object sendLock = new object();

        public bool SendCommands(List<byte[]> commandsLst)
        {
            // commandsLst must hold at least one entry, because index 0 is read before any check.
            bool flag = SendCommand(commandsLst[0]);
            if (flag)
            {
                // If another batch is still running, this list is queued and waits for it to finish.
                if (isSending)
                {
                    ThreadPool.QueueUserWorkItem(sendTcpCommandTh, commandsLst);
                    return true;
                }
                else
                {
                    isSending = true;
                    ThreadPool.QueueUserWorkItem(sendTcpCommandTh, commandsLst);
                }
            }

            return flag;
        }

        public bool SendCommand(byte[] commands)
        {
            bool flag = false;
            TcpClient myTcpClient = null;
            NetworkStream stream = null;
            try
            {
                myTcpClient = new TcpClient();
                // An invalid ip makes IPAddress.Parse throw, and the catch turns that into false.
                if (!myTcpClient.ConnectAsync(IPAddress.Parse(_ip), _port).Wait(5000))
                {

                    Log.Write(LogType.网络打印, "条码秤网络连接", "超时退出");
                    myTcpClient.Close();
                    return false;
                }
                stream = myTcpClient.GetStream();
                stream.Write(commands, 0, commands.Length);

                // Set only after Write returns. With a zero-length buffer, true just means the
                // connection was made.
                flag = true;
            }
            catch (Exception ex)
            {
                Log.Write(LogType.网络打印, "条码秤网络连接", ex.Message);
                flag = false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
                if (myTcpClient != null)
                {
                    myTcpClient.Close();
                }
            }
            return flag;
        }
    }
}
