/*
 * Runs a TCP server that accepts connections from weighing scales, splits each scale's byte stream
 * into frames ending in 0D 0A 03, and republishes weighing text through a static event. Initialize
 * starts one background listener thread. For every accepted client, that thread creates a
 * MySession and a dedicated receive thread, both stored under the remote "ip:port" key. Each
 * session sends a connect command, answers the scale's connect reply with a start command carrying
 * the device id, and acknowledges each weighing frame before raising its own event. The service
 * logs that event and forwards it. CloseServer tears down sessions and threads, then stops the
 * accept loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CashRegisterApp.Common.DataAccess;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;

namespace CashRegisterApp.Common.FileWatchEvent
{
    public class WeigherService
    {
        public static void Initialize()
        {
            // Guards against starting a second listener; Inited is reset to false only when the
            // listening socket cannot be opened, so a later call can retry.
            if (Inited == true) return;
            Inited = true;
             
            ThreadSocketService = new Thread(new ThreadStart(ThreadSocketServiceHandler));
            ThreadSocketService.IsBackground = true;
            ThreadSocketService.Priority = ThreadPriority.Lowest;
            //启动Socket服务监听线程
            ThreadSocketService.Start();
        }
        /// <summary>
        /// 电子秤通信事件
        /// </summary>
        /// <param name="pluInfo"></param>
        public delegate void RecivePluHandler(String pluInfo);
        /// <summary>
        /// 电子秤通信事件
        /// </summary>
        public static event RecivePluHandler OnRecivePlu;
        public static bool Inited = false;
        /// <summary>
        /// Socket服务监听线程
        /// </summary>
        private static Thread ThreadSocketService = null;
        /// <summary>
        /// 服务端套接字
        /// </summary>
        private static Socket ServerSocket = null;
        /// <summary>
        /// 客户端套接字
        /// </summary>
        private static Dictionary<string, MySession> dic_ClientSocket = new Dictionary<string, MySession>();//客户端套接字
        /// <summary>
        /// 工作线程
        /// </summary>
        private static Dictionary<string, Thread> dic_ClientThread = new Dictionary<string, Thread>();//工作线程

        /// <summary>
        /// 监听连接线程
        /// </summary>
        private static bool Flag_Listen = true;//监听连接线程
        /// <summary>
        /// Socket服务监听线程方法
        /// </summary>
        private static void ThreadSocketServiceHandler()
        {
            // Reads key weigherPort from section saas of saas_cfg.ini in the application base
            // directory; an empty result falls back to port 4002.
            String port = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini").ReadIniFile("saas", "weigherPort");
            if (string.IsNullOrEmpty(port))
            {
                port = "4002";
            }
            Log.Write(LogType.FILE, "电子秤服务", "大华电子秤服务已开启，port=[" + port + "]");
            //建立Socket通信
            try
            {
                // A non-numeric port makes Convert.ToInt32 throw inside this try, so it is logged
                // as a startup failure like a bind error.
                IPEndPoint ip = new IPEndPoint(IPAddress.Any, Convert.ToInt32(port));
                ServerSocket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                ServerSocket.Bind(ip);
                ServerSocket.Listen(10);//允许排队请求的最大长度
            }
            catch (Exception ex)
            {
                Log.Write(LogType.FILE, "电子秤服务", "电子秤服务启动失败，port=[" + port + "]，" + ex.Message);
                if (ServerSocket != null)
                    ServerSocket.Close();
                ServerSocket = null;
                Inited = false;
                return;
            }

            // Runs until CloseServer clears Flag_Listen. Closing ServerSocket there makes the
            // blocking Accept throw, which the empty catch absorbs before the flag is checked
            // again.
            while (Flag_Listen)
            {
                try
                {
                    // Blocks until a scale connects; the remote "ip:port" string becomes the key
                    // in both dictionaries and is the address SendData expects.
                    Socket clientSocket = ServerSocket.Accept();
                    string ipPort = clientSocket.RemoteEndPoint.ToString();
                    MySession mySession = new MySession();
                    mySession.TcpSocket = clientSocket;

                    //链接之后开启线程
                    Thread thr = new Thread(new ParameterizedThreadStart(ReceiveData));
                    thr.IsBackground = true;
                    thr.Start(mySession);

                    dic_ClientThread.Add(ipPort, thr);
                    dic_ClientSocket.Add(ipPort, mySession);

                    //设置电子秤接受消息通知
                    mySession.OnRecivePlu += new MySession.RecivePluHandler(MyTcpClient_OnRecivePlu);
                    // The session's handler is attached before the connect command is sent, so
                    // replies parsed on the already running receive thread reach
                    // MyTcpClient_OnRecivePlu.
                    mySession.ExecConnect();
                }
                catch (Exception ex)
                {

                }

                //防止死循环
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// 电子秤回调函数
        /// </summary>
        /// <param name="pluInfo"></param>
        private static void MyTcpClient_OnRecivePlu(String pluInfo)
        {
            Log.Write(LogType.FILE, "OnRecivePlu", pluInfo);
            // Subscribers run on the calling client's receive thread, not on the thread that
            // called Initialize.
            OnRecivePlu?.Invoke(pluInfo);
        }

        /// <summary>
        /// 接收客户端数据并解析协议
        /// </summary>
        /// <param name="sokConnectionparn"></param>
        private static void ReceiveData(object sokConnectionparn)
        {
            MySession mySession = sokConnectionparn as MySession;
            Socket myClientsocket = mySession.TcpSocket;
            bool breakFlag = true;
            while (breakFlag)
            {
                try
                {
                    byte[] recBytes = new byte[1024 * 10];
                    int recvLen = -1;
                    try
                    {
                        // Receive blocks. A return of 0 means the peer closed the connection; it
                        // is turned into an exception so the same catch handles both a close and a
                        // socket error.
                        recvLen = myClientsocket.Receive(recBytes);
                        if (recvLen == 0)
                        {
                            throw new SocketException((int)SocketError.ConnectionReset);
                        }
                    }
                    catch
                    {
                        // Removes this client from both dictionaries. The thread stored under
                        // ipPort is the one executing this loop, so the Abort call targets the
                        // current thread.
                        breakFlag = false;
                        //客户端退出若
                        String ipPort = myClientsocket.RemoteEndPoint.ToString();
                        //移除客户端
                        dic_ClientSocket.Remove(ipPort);
                        dic_ClientThread[ipPort].Abort();
                        dic_ClientThread.Remove(ipPort);
                        mySession = null;
                        myClientsocket = null;
                        break;
                    }

                    //解析协议
                    byte[] rByte = new byte[recvLen];
                    Array.Copy(recBytes, rByte, recvLen);
                    List<byte[]> frames = new List<byte[]>();
                    // Locks the session buffer while appending and cutting frames, so one chunk
                    // may yield several frames and a partial frame stays for the next Receive. For
                    // example, a buffer of five bytes x y 0D 0A 03 gives eofIndex 2 and a
                    // five-byte frame.
                    lock (mySession.m_Buffer)
                    {
                        mySession.AddQueue(rByte); 
                        var eofIndex = mySession.ReadBuf();
                        while (eofIndex > -1)
                        {
                            frames.Add(mySession.GetBuffer(0, eofIndex + 3));
                            eofIndex = mySession.ReadBuf();
                        }
                        // The buffer is discarded only when no terminator was found and more than
                        // 10240 bytes have piled up.
                        if (frames.Count == 0 && mySession.m_Buffer.Count > recBytes.Length)
                        {
                            //未找到终止符且超过接收缓冲区长度，丢弃
                            mySession.ClearQueue();
                        }
                    }
                    //相关协议处理
                    foreach (var analysisByte in frames)
                    {
                        // A frame of three bytes or fewer is only the terminator (or less) and
                        // carries no command bytes.
                        if (analysisByte != null && analysisByte.Length > 3)
                        {
                            mySession.AnalysisBytes(analysisByte);
                        }
                    }

                }
                catch (Exception ex)
                {
                    
                }

                //防止死循环
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="_endPoint">发送对象地址</param>
        /// <param name="_buf">发送数据</param>
        public static bool SendData(string _endPoint, byte[] _buf)
        {
            // The new instance is overwritten by TryGetValue, which sets mySession to null when
            // the key is missing.
            MySession mySession = new MySession();
            if (dic_ClientSocket.TryGetValue(_endPoint, out mySession))
            {
                mySession.Send(_buf);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 关闭服务端服务
        /// </summary>
        public static void CloseServer()
        {
            // Each session socket is shut down before the threads are aborted and before the
            // listener stops accepting.
            lock (dic_ClientSocket)
            {
                foreach (var item in dic_ClientSocket)
                {
                    item.Value.Close();
                }
                dic_ClientSocket.Clear();
            }

            lock (dic_ClientThread)
            {
                foreach (var item in dic_ClientThread)
                {
                    item.Value.Abort();
                }
                dic_ClientThread.Clear();
            }

            Flag_Listen = false;
            if (ServerSocket != null)
                ServerSocket.Close();
        }

        /// <summary>
        /// 获取本地ip地址
        /// </summary>
        /// <returns></returns>
        private static string GetLocalIp()
        {
            // Returns the first address the resolver lists for this host, or loopback when it
            // lists none.
            IPAddress[] ipcips = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            if (ipcips.Length == 0)
            {
                return "127.0.0.1";
            }
            else
            {
                return ipcips[0].ToString();
            }
        }
    }
    public class MySession
    {
        public Socket TcpSocket;
        /// <summary>
        /// Accumulates raw bytes across Receive calls until ReadBuf finds a terminator; ReceiveData
        /// locks on this list.
        /// </summary>
        public List<byte> m_Buffer = new List<byte>();

        #region 事件触发（订阅者发布消息）

        /// <summary>
        /// 电子秤接受消息
        /// </summary>
        /// <param name="pluInfo"></param>
        public delegate void RecivePluHandler(String pluInfo);
        /// <summary>
        /// 电子秤接受消息
        /// </summary>
        public event RecivePluHandler OnRecivePlu;
        #endregion

        /// <summary>
        /// 电子秤设备号
        /// </summary>
        public string deviceId = string.Empty;
        /// <summary>
        /// 记录上一包数据
        /// </summary>
        private String lastPluStr = string.Empty;
        public MySession()
        {

        }

        /// <summary>
        /// socket发送数据
        /// </summary>
        /// <param name="buf"></param>
        public void Send(byte[] buf)
        {
            if (buf != null)
            {
                // Each outgoing packet is logged as space-separated hex before sending.
                Log.Write(LogType.FILE, "TcpSocketSend", byteToHexStr(buf));
                TcpSocket.Send(buf);
            }
        }
        public  string GetIp()
        {
            // Returns only the address, without the port used as the dictionary key.
            return ((IPEndPoint)TcpSocket.RemoteEndPoint).Address.ToString();
        }

        public void Close()
        {
            TcpSocket.Shutdown(SocketShutdown.Both);
        }
        public byte[] GetBuffer(int startIndex, int size)
        {
            // Copies size bytes from startIndex, then removes everything from 0 through
            // startIndex+size-1, not just the copied range. With startIndex 0 this removes exactly
            // one frame, terminator included.
            byte[] result = new byte[size];
            m_Buffer.CopyTo(startIndex, result, 0, size);
            m_Buffer.RemoveRange(0, startIndex + size);

            return result;
        }
        public void AddQueue(byte[] buffer)
        {
            m_Buffer.AddRange(buffer);
        }
        public void ClearQueue()
        {
            m_Buffer.Clear();
        }

        /// <summary>
        /// 读取Buff，以0d0a03终止符为结束
        /// </summary>
        public int ReadBuf()
        {
            // Fewer than three bytes cannot hold the terminator.
            if (m_Buffer.Count == 0 || m_Buffer.Count < 3)
            {
                return -1;
            }
            // Stops at Count-3, so i+2 stays in range; returns the index of the 0D, not of the
            // byte after the 03.
            for (int i = 0; i < m_Buffer.Count - 2; i++)
            {
                //存在终止符，退出循环
                if (m_Buffer[i] == 0x0d && m_Buffer[i + 1] == 0x0a && m_Buffer[i + 2] == 0x03)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// 解析socket数据
        /// </summary>
        /// <param name="bytes"></param>
        public void AnalysisBytes(byte[] bytes)
        {
            if (bytes.Length < 2)
            {
                return;
            }
            //连接指令
            if (bytes[0] == 0x30 && bytes[1] == 0x6D)
            {
                // The device id is always the six bytes after the two command bytes. A frame
                // shorter than eight bytes throws here, and that exception is swallowed by
                // ReceiveData's catch.
                deviceId = Encoding.Default.GetString(bytes, 2, 6);
                //开始称重
                ExecStartWeigher();
                return;
            }
            if (bytes[0] == 0x30)
            {
                switch (bytes[1])
                {
                    //称重信息
                    case 0x6A:
                    // Both command bytes take the same path; the text passed on starts after the
                    // two command bytes and still ends with the terminator bytes.
                    case 0x65:
                        ExecOnPluInfo(Encoding.Default.GetString(bytes, 2, bytes.Length - 2));
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 连接
        /// </summary>
        public void ExecConnect()
        {
            // Fixed seven-byte command whose last three bytes are the frame terminator.
            this.Send(new byte[] { 0x21, 0x30, 0x4D, 0x41, 0x0D, 0x0A, 0x03 });
        }
        /// <summary>
        /// 开始称重
        /// </summary>
        public void ExecStartWeigher()
        {
            var hexDeviceId = Encoding.Default.GetBytes(deviceId);
            // Layout is three header bytes, the id bytes, then four trailing bytes. With a
            // six-byte id, buf is 13 bytes: id at 3..8 and trailer at 9..12.
            byte[] buf = new byte[hexDeviceId.Length + 7];
            buf[0] = 0x21;
            buf[1] = 0x30;
            buf[2] = 0x6D;
            hexDeviceId.CopyTo(buf, 3);
            buf[buf.Length - 4] = 0x41;
            buf[buf.Length - 3] = 0x0D;
            buf[buf.Length - 2] = 0x0A;
            buf[buf.Length - 1] = 0x03;
            this.Send(buf);
        }

        /// <summary>
        /// 收到数据
        /// </summary>
        /// <param name="sn"></param>
        public void ExecRevicedPlu(string sn)
        {
            var hexSn = Encoding.Default.GetBytes(sn);
            // Same layout as the start command, with the serial text in place of the device id.
            byte[] buf = new byte[hexSn.Length + 7];
            buf[0] = 0x21;
            buf[1] = 0x30;
            buf[2] = 0x4A;//J
            hexSn.CopyTo(buf, 3);
            buf[buf.Length - 4] = 0x41;
            buf[buf.Length - 3] = 0x0D;
            buf[buf.Length - 2] = 0x0A;
            buf[buf.Length - 1] = 0x03;
            this.Send(buf);
        }

        /// <summary>
        /// 收到称重信息
        /// </summary>
        /// <param name="pluStr"></param>
        public void ExecOnPluInfo(string pluStr)
        {
            String strPlu = pluStr;
            // Text before the first "a" is the serial number that is acknowledged. A frame without
            // "a" is neither acknowledged nor raised.
            var index = strPlu.IndexOf("a");
            if (index < 0)
            {
                return;
            }
            String strSN = strPlu.Substring(0, index);
            // The acknowledgement is sent for every frame with an "a", including repeats that the
            // duplicate check below suppresses.
            this.ExecRevicedPlu(strSN);

            // Cuts at the first "B", then keeps what follows the "a". For "12a3456B7", the serial
            // is "12", the cut leaves "12a3456", and "3456" is raised. Without a "B", everything
            // after the "a" up to the frame end is kept.
            var index2 = strPlu.IndexOf("B");
            if (index2 > -1)
            {
                strPlu = strPlu.Substring(0, index2);
            }
            strPlu = strPlu.Substring(index + 1);


            //相同消息排重
            if (!pluStr.Equals(lastPluStr))
                OnRecivePlu?.Invoke(strPlu);
            lastPluStr = pluStr;
        }
        private string byteToHexStr(byte[] bytes)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes two uppercase hex digits plus a space, so {0x0D, 0x0A}
                    // becomes "0D 0A " with a trailing space.
                    returnStr += bytes[i].ToString("X2") + " ";
                }
            }
            return returnStr;
        }
    }
}
