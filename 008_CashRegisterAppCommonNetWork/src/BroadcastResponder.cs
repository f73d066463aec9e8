/*
 * Answers the discovery requests that BroadcastHelper sends. Start binds one socket to port 16160
 * on all interfaces and runs Loop on a background thread, and Stop closes that socket. Loop splits
 * each BroadcasType_ datagram into a type number and an optional payload, and drops packets from
 * this machine. It then asks the OnRequest callback for reply text and sends
 * BroadcasType_<type>|<reply> back to the sender's address and port. Start and Stop share _lock,
 * while Loop reads _running and _udpServer without it.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CashRegisterApp.Common.NetWork
{
    /// <summary>
    /// 应答方桥接器 —— 只做一件事：
    /// 将 UDP 广播包（0.0.0.0:16160）接收后，通过回调交给调用方处理，
    /// 再将调用方返回的应答文本按收到的源地址发送回去。
    ///
    /// 使用方式：
    /// 1. 在需要响应广播的一侧调用 Start()
    /// 2. 在 OnRequest 回调里实现业务逻辑
    /// 3. 不再使用时调用 Stop()
    ///
    /// 发起方使用 BroadcastHelper.SendBroadcasMsg 发送广播并接收应答。
    /// </summary>
    public class BroadcastResponder
    {
        /// <summary>
        /// Created by Start and closed by Stop; closing it is what unblocks the Receive call in
        /// Loop.
        /// </summary>
        private UdpClient _udpServer;
        private Thread _thread;
        /// <summary>
        /// volatile so the Loop thread sees the false written by Stop without taking _lock.
        /// </summary>
        private volatile bool _running;

        private BroadcastResponder()
        {
        }

        /// <summary>
        /// Lazy creates the single shared responder on first access to Instance; the private
        /// constructor keeps other instances from being made.
        /// </summary>
        private static readonly Lazy<BroadcastResponder> _instance = new Lazy<BroadcastResponder>(() => new BroadcastResponder());
        public static BroadcastResponder Instance { get { return _instance.Value; } }

        /// <summary>
        /// 收到广播后的回调：(BroadcasType, remoteIp, payload) => 应答字符串
        /// 返回 null 或空串则只发送类型号而不追加数据。
        /// </summary>
        public Func<CashRegisterApp.Common.Entity.BroadcasType, string, string, string> OnRequest { get; set; }

        /// <summary>
        /// Serializes Start and Stop so two callers cannot bind or close the socket at the same
        /// time.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// 监听应答时的 "抑制响应" 标记：
        /// 回调返回此字符串时，应答方不发送 UDP 包，
        /// 由调用方自行处理响应。
        /// </summary>
        public const string SUPPRESS_REPLY = "__SUPPRESS_REPLY__";

        public void Start()
        {
            lock (_lock)
            {
                // A second Start while running is ignored, so the port is bound only once per run.
                if (_running) return;

                try
                {
                    _udpServer = new UdpClient();
                    // ReuseAddress is set before Bind so that the bind can share port 16160 with
                    // another socket that holds it.
                    _udpServer.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    _udpServer.EnableBroadcast = true;
                    _udpServer.Client.Bind(new IPEndPoint(IPAddress.Any, BroadcastHelper.BROADCAST_PORT));
                    // _running becomes true only after Bind succeeded and before the thread
                    // starts, so Loop's first while test passes.
                    _running = true;

                    // A background thread does not keep the process alive, so a missing Stop does
                    // not block shutdown.
                    _thread = new Thread(Loop) { IsBackground = true, Name = "BroadcastResponder" };
                    _thread.Start();

                    Log.Write(LogType.Info, "BroadcastResponder", string.Format("已启动，监听 0.0.0.0:{0}", BroadcastHelper.BROADCAST_PORT));
                }
                catch (Exception ex)
                {
                    // On failure the partly built socket is closed and the responder stays
                    // stopped, so a later Start can try again.
                    _running = false;
                    try { _udpServer?.Close(); } catch { }
                    _udpServer = null;
                    Log.Write(LogType.Error, "BroadcastResponder Start 失败", ex.ToString());
                }
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                // Clearing _running before Close means the exception raised inside a blocked
                // Receive is read as shutdown, and Loop exits instead of logging and retrying.
                _running = false;
                try { _udpServer?.Close(); } catch { }
                _udpServer = null;
                Log.Write(LogType.Info, "BroadcastResponder", "已停止");
            }
        }

        private void Loop()
        {
            // 一次性缓存本机 IPv4 列表，避免每次循环都重新枚举
            System.Collections.Generic.HashSet<string> localIps;
            try
            {
                // Read once per thread start, so addresses gained later count as local only after
                // Stop and a new Start.
                localIps = new System.Collections.Generic.HashSet<string>(BroadcastHelper.GetAllLocalIPv4());
            }
            catch
            {
                localIps = new System.Collections.Generic.HashSet<string>();
            }

            // 阻塞接收循环：每条消息直接同步处理 + 同步发射应答
            while (_running)
            {
                try
                {
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] dataBytes = _udpServer.Receive(ref remote);
                    string recvStr = Encoding.UTF8.GetString(dataBytes ?? new byte[0]);

                    if (string.IsNullOrEmpty(recvStr)) continue;
                    if (!recvStr.StartsWith("BroadcasType_")) continue;

                    // 解析类型与可选数据
                    string inner = recvStr.Substring("BroadcasType_".Length);
                    string payload = "";
                    int pipePos = inner.IndexOf('|');
                    // For BroadcasType_5|abc, payload becomes abc and inner becomes 5; without a
                    // pipe the payload stays empty.
                    if (pipePos > -1)
                    {
                        payload = inner.Substring(pipePos + 1);
                        inner = inner.Substring(0, pipePos);
                    }

                    int eventVal;
                    // A non-numeric type gets no reply; any number is accepted and cast to the
                    // enum, even one that names no member.
                    if (!int.TryParse(inner, out eventVal)) continue;

                    string remoteIp = remote.Address.ToString();

                    // 过滤本机发出的包（SO_REUSEADDR 绑定下，自己发出的广播会被自己收到）
                    if (IPAddress.IsLoopback(remote.Address) || localIps.Contains(remoteIp))
                    {
                        Log.Write(LogType.Info, "BroadcastResponder",
                            string.Format("忽略本机包 {0}:{1}", remoteIp, remote.Port));
                        continue;
                    }

                    CashRegisterApp.Common.Entity.BroadcasType type = (CashRegisterApp.Common.Entity.BroadcasType)eventVal;

                    Log.Write(LogType.Info, "收到广播请求",
                        string.Format("{0}:{1} type={2} payload={3}", remoteIp, remote.Port, type, payload));

                    // 调用业务回调拿应答
                    string reply = null;
                    try
                    {
                        // With no callback set, or when it throws, reply stays null and the sender
                        // still gets a reply holding only the type number.
                        reply = OnRequest?.Invoke(type, remoteIp, payload);
                    }
                    catch (Exception cbEx)
                    {
                        Log.Write(LogType.Error, "BroadcastResponder OnRequest 异常", cbEx.ToString());
                    }

                    // 回调返回特殊标记时，应答方不发送响应
                    // 由调用方自行处理响应发送
                    if (reply == SUPPRESS_REPLY)
                    {
                        Log.Write(LogType.Info, "BroadcastResponder",
                            string.Format("钩子抑制应答 type={0} remote={1}", type, remoteIp));
                        continue;
                    }

                    // 构造响应并原路（源 IP+端口）立即发回
                    string responseBody = "BroadcasType_" + (int)type;
                    // A null or empty reply leaves the body as BroadcasType_<type> alone, which
                    // BroadcastHelper still accepts as a match.
                    if (!string.IsNullOrEmpty(reply))
                    {
                        responseBody += "|" + reply;
                    }

                    byte[] respBytes = Encoding.UTF8.GetBytes(responseBody);
                    try
                    {
                        // Sent from the bound 16160 socket to the requester's own source port,
                        // which is where SendBroadcasMsg is listening.
                        _udpServer.Send(respBytes, respBytes.Length, remote);
                        Log.Write(LogType.Info, "广播应答",
                            string.Format("-> {0}:{1} {2}", remoteIp, remote.Port, responseBody));
                    }
                    catch (Exception sendEx)
                    {
                        Log.Write(LogType.Error, "广播应答发送失败", sendEx.ToString());
                    }
                }
                catch (ObjectDisposedException)
                {
                    // Thrown once Stop has disposed the socket; the thread ends.
                    break;
                }
                catch (SocketException sex)
                {
                    // After Stop, a SocketException means shutdown; otherwise it is logged and the
                    // loop pauses 200 ms so a lasting error does not spin the CPU.
                    if (!_running) break;
                    Log.Write(LogType.Error, "BroadcastResponder Socket 异常", sex.ToString());
                    Thread.Sleep(200);
                }
                catch (Exception ex)
                {
                    // Other exceptions follow the same rule: exit if stopped, else log and pause
                    // 200 ms.
                    if (!_running) break;
                    Log.Write(LogType.Error, "BroadcastResponder Loop 异常", ex.ToString());
                    Thread.Sleep(200);
                }
            }
        }
    }
}
