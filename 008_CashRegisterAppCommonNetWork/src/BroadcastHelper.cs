/*
 * Discovers other machines on the local network over UDP. SendBroadcasMsg finds this machine's
 * IPv4 addresses, opens one socket on all interfaces and sends a text request to the limited
 * broadcast address on BROADCAST_PORT. It then hands that same socket to ReceiveResponses, which
 * listens for about three seconds and keeps replies whose type number matches the request. Replies
 * from the preferred local address, from loopback or from a sender already seen are skipped. The
 * static address helpers rank interface addresses by private range, and BroadcastResponder also
 * uses them on the answering side.
 */
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace CashRegisterApp.Common.NetWork
{
    /// <summary>
    /// 设备广播寻找帮助类
    /// </summary>
    public class BroadcastHelper
    {
        /// <summary>
        /// 广播端口（BroadcastResponder 监听此端口）
        /// </summary>
        public const int BROADCAST_PORT = 16160;

        /// <summary>
        /// 发送广播之后等待响应的时间
        /// </summary>
        private const int RECEIVE_TIMEOUT_MS = 3000;

        /// <summary>
        /// 等待响应的每次接收调用的超时间隔
        /// </summary>
        private const int RECEIVE_PER_PACKET_TIMEOUT_MS = 800;

        /// <summary>
        /// 帮助客户端寻找钱道设备的广播消息前缀
        /// </summary>
        public const string MSG_PREFIX = "BroadcasType_";

        /// <summary>
        /// 请求询问局域网下面所有设备
        /// 1) 绑定 0.0.0.0，让收发都走本机所有网卡
        /// 2) 对每一个本机 IPv4 地址各发送一次全局广播
        /// 3) 接收时主动过滤本机 IP，防止自己响应自己
        /// </summary>
        /// <param name="type"></param>
        /// <param name="sendData"></param>
        /// <returns></returns>
        public List<BroadcasMsg> SendBroadcasMsg(BroadcasType type, string sendData = "")
        {
            // The first ranked address labels the log entries and is later the one address whose
            // replies are treated as this machine's own.
            string localIp = GetLocalIPAddress();
            Log.Write(LogType.Info, "SendBroadcasMsg", string.Format("type={0} localIp={1}", type, localIp));

            // 收集所有可用的本机 IPv4 地址（含优先级排序后的完整列表）
            List<string> localIpList = GetAllLocalIPv4();
            // Adding the fallback address keeps the send loop below running at least once when no
            // interface address was found.
            if (localIpList.Count == 0) localIpList.Add(localIp);

            // The using block closes the socket only after ReceiveResponses returns, because
            // replies come back to the port this socket was given.
            using (UdpClient client = new UdpClient())
            {
                try
                {
                    // 绑定到 0.0.0.0:0，由系统分配端口
                    client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    client.EnableBroadcast = true;
                    // Port 0 lets the system choose a free port; responders answer to the packet's
                    // source port, so their replies land on this socket.
                    client.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "绑定广播端口失败", ex.ToString());
                    // A socket that cannot be set up yields an empty list rather than an
                    // exception, which looks the same to callers as a network with no devices.
                    return new List<BroadcasMsg>();
                }

                // 数据
                byte[] bytes = Encoding.UTF8.GetBytes(MSG_PREFIX + (int)type + (string.IsNullOrEmpty(sendData) ? "" : "|" + sendData));

                // 全局广播地址
                IPEndPoint globalBroadcast = new IPEndPoint(IPAddress.Broadcast, BROADCAST_PORT);

                // 按本机 IPv4 地址数量发送全局广播
                bool sentOnce = false;
                // Every iteration sends the identical packet through the same socket; ip only
                // labels the log entry, so a machine with three addresses sends three copies of
                // the request.
                foreach (string ip in localIpList)
                {
                    try
                    {
                        client.Send(bytes, bytes.Length, globalBroadcast);
                        // One successful send is enough to go on to listening; a failure for one
                        // entry is logged and the loop moves on.
                        sentOnce = true;
                        Log.Write(LogType.Info, "发送广播", string.Format("from {0} -> 255.255.255.255:{1}", ip, BROADCAST_PORT));
                    }
                    catch (Exception ex)
                    {
                        Log.Write(LogType.Error, "发送查找命令", string.Format("ip={0} {1}", ip, ex));
                    }
                }

                // If every send threw, there is nothing to wait for and an empty list returns
                // straight away.
                if (!sentOnce) return new List<BroadcasMsg>();

                // ---- 同步收集足够多的应答 ----
                return ReceiveResponses(client, localIp, type);
            }
        }

        /// <summary>
        /// 阻塞接收指定时间窗口内收到的所有有效应答
        /// </summary>
        private static List<BroadcasMsg> ReceiveResponses(UdpClient client, string localIp, BroadcasType expectType)
        {
            // Replies are kept in arrival order; seen holds source addresses already handled, so
            // one device yields at most one entry.
            List<BroadcasMsg> receiveDevice = new List<BroadcasMsg>();
            HashSet<string> seen = new HashSet<string>();

            try
            {
                // 短超时：让 Receive 不会永久阻塞，便于自然结束
                client.Client.ReceiveTimeout = RECEIVE_PER_PACKET_TIMEOUT_MS;

                // Environment.TickCount wraps after about 24.9 days of uptime; the elapsed time is
                // taken as a wrapping difference, so the window stays the same across the wrap.
                int start = Environment.TickCount;
                // Each Receive waits up to 800 ms, so the loop can run past the 3000 ms window: a
                // call started at 2900 ms that gets nothing returns near 3700 ms, and only then is
                // the window checked again.
                while (unchecked(Environment.TickCount - start) < RECEIVE_TIMEOUT_MS)
                {
                    // Receive overwrites sender with the datagram's source address and port.
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data;
                    try
                    {
                        data = client.Receive(ref sender);
                    }
                    catch (SocketException sex) when (sex.SocketErrorCode == SocketError.TimedOut)
                    {
                        // 超时后继续下一轮等待，直到 deadline 到达
                        continue;
                    }
                    catch (SocketException ex)
                    {
                        Log.Write(LogType.Info, "接收异常", ex.Message + ex.StackTrace);
                        // Any other socket error ends collection early, keeping the replies
                        // gathered so far.
                        break;
                    }

                    string recvStr = Encoding.UTF8.GetString(data);
                    Log.Write(LogType.Info, "ReceiveResponses", string.Format("{0} -> {1}", sender.Address, recvStr));

                    // 格式: BroadcasType_<intType>|<应答数据>
                    if (recvStr.StartsWith(MSG_PREFIX))
                    {
                        string innerStr = recvStr.Substring(MSG_PREFIX.Length);
                        // 响应里可能追加了 |应答数据，先截掉以取真实事件类型
                        int pipePos = innerStr.IndexOf('|');
                        // For a reply BroadcasType_7|anything, innerStr becomes 7 and the text
                        // after the pipe is not read here; text that fails to parse or carries
                        // another type number is dropped without a log.
                        if (pipePos > -1) innerStr = innerStr.Substring(0, pipePos);

                        int eventVal;
                        if (!int.TryParse(innerStr, out eventVal)) continue;

                        BroadcasType recvType = (BroadcasType)eventVal;
                        if (recvType != expectType) continue;

                        // 客户端始终以 sender.Address 作为设备 IP（即 UDP 源地址）
                        string remoteIp = sender.Address.ToString();

                        // 过滤本机发出的包
                        if (remoteIp == localIp || IPAddress.IsLoopback(sender.Address))
                        {
                            // Only the single preferred address from GetLocalIPAddress and
                            // loopback are matched here; a reply from another of this machine's
                            // own addresses passes the check.
                            Log.Write(LogType.Info, "自己机器", "跳过执行");
                            continue;
                        }

                        // 去重：有些系统同一台设备可能从多张网卡发来响应
                        if (!seen.Add(remoteIp)) continue;

                        // The address is already in seen, so a device whose reply is not added
                        // below, for example when packaging fails, is not taken again in this
                        // call. appSn comes from ComputerHelper.GetAppSn on this machine, not from
                        // the reply.
                        BroadcasMsg msg = new BroadcasMsg
                        {
                            ip = remoteIp,
                            appSn = ComputerHelper.GetAppSn(),
                            BroadcasType = recvType,
                        };

                        switch (recvType)
                        {
                            case BroadcasType.GetSyncAiDataFile:
                                string saveZipFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "CyraTro", "matching.zip");
                                Log.Write(LogType.Info, "ai同步文件", saveZipFile.ToString());

                                try
                                {
                                    // Each accepted reply of this type rebuilds matching.zip from
                                    // the local matching folder; the old archive is deleted first
                                    // because ZipFile.CreateFromDirectory throws when the
                                    // destination file exists.
                                    if (File.Exists(saveZipFile)) File.Delete(saveZipFile);

                                    string sourceFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "CyraTro", "matching");
                                    Log.Write(LogType.Info, "ai同步文件", sourceFolderPath.ToString());

                                    if (Directory.Exists(sourceFolderPath))
                                    {
                                        string tempFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "CyraTro", "matching_temp");
                                        // The archive is built from the matching_temp copy made by
                                        // FileHelper.CopyFolder rather than from the source
                                        // folder; with includeBaseDirectory false, entries are
                                        // stored relative to that folder.
                                        FileHelper.CopyFolder(sourceFolderPath, tempFolder);

                                        Log.Write(LogType.Info, "ai同步文件tempFolder", tempFolder.ToString());

                                        System.IO.Compression.ZipFile.CreateFromDirectory(tempFolder, saveZipFile, System.IO.Compression.CompressionLevel.Fastest, false);

                                        Log.Write(LogType.Info, "ai同步文件CreateFromDirectory", tempFolder.ToString());

                                        FileInfo fi = new FileInfo(saveZipFile);
                                        if (fi.Exists)
                                        {
                                            // Size is shown in kilobytes with two decimals: a
                                            // 2048-byte archive gives 2.00kb. The device is added
                                            // only when the archive exists, so a missing source
                                            // folder leaves it out.
                                            msg.data = string.Format("{0:F2}kb", fi.Length / 1024.0);
                                            receiveDevice.Add(msg);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Packaging errors are logged at Info level and end handling
                                    // of this one reply; the receive loop keeps going.
                                    Log.Write(LogType.Info, "打包同步文件失败", ex.ToString());
                                }
                                break;
                            // 钱道设备收到查找命令以后立即响应
                            case BroadcasType.FindQdMachine:
                                // Discovery replies need no extra work: the message carrying the
                                // sender's address is returned as is.
                                receiveDevice.Add(msg);
                                break;
                            // 其它终端收到请求以后立即响应
                            case BroadcasType.NotifyUpdate:
                                receiveDevice.Add(msg);
                                break;
                            default:
                                // Matching replies of any other type are received but not
                                // returned.
                                break;
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // client 已被外部释放，自然结束
            }
            catch (Exception ex)
            {
                // Any exception that escapes the loop ends collection; the partial list is still
                // returned and no exception reaches the caller.
                Log.Write(LogType.Error, "接收响应时发生未知错误", ex.ToString());
            }

            Log.Write(LogType.Info, "广播应答收集结束", string.Format("count={0}", receiveDevice.Count));
            return receiveDevice;
        }

        // ------------------- 本机 IP 工具 -------------------

        /// <summary>
        /// 拿到一个可发送 UDP 进出口的本地 IPv4，用来做应答显示/过滤。
        /// 不依赖过时的 Dns.GetHostAddresses 行为。
        /// </summary>
        public static string GetLocalIPAddress()
        {
            var list = GetAllLocalIPv4();
            return list.Count > 0 ? list[0] : "127.0.0.1";
        }

        /// <summary>
        /// 枚举所有可用且非回环的 IPv4 地址（网线 + 无线都算），按优先级排序：
        ///   1) 192.168.x.x 网段优先
        ///   2) 其次 10.x.x.x
        ///   3) 再次 172.x.x.x
        /// </summary>
        public static List<string> GetAllLocalIPv4()
        {
            List<string> result = new List<string>();
            // Only interfaces that are up and are neither loopback nor tunnel are read; Distinct
            // removes an address listed twice, and IsPrivateOrUsableIPv4 drops 169.254 addresses.
            try
            {
                result = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up
                                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork
                                && !IPAddress.IsLoopback(u.Address))
                    .Select(u => u.Address.ToString())
                    .Distinct()
                    .Where(IsPrivateOrUsableIPv4)
                    .OrderByDescending(ip => ip.StartsWith("192.168."))   // 优先 192.168 子网
                    .ThenByDescending(ip => ip.StartsWith("10."))
                    .ThenByDescending(ip => ip.StartsWith("172."))
                    .ToList();
            }
            catch (Exception ex)
            {
                // A failure leaves result empty, which triggers the DNS fallback below.
                Log.Write(LogType.Error, "GetAllLocalIPv4", ex.ToString());
            }

            // 兜底：万一本机 NetworkInterface 枚举失败，用 Dns.GetHostEntry
            if (result.Count == 0)
            {
                try
                {
                    // This fallback neither drops 169.254 addresses nor applies the prefix
                    // ranking; if it also fails, the list stays empty.
                    result = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                        .Where(x => x.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(x))
                        .Select(x => x.ToString())
                        .ToList();
                }
                catch { }
            }

            return result;
        }

        /// <summary>
        /// 判断 IPv4 是否可用（非空且不是 169.254.x.x 这种自动私有地址）
        /// </summary>
        private static bool IsPrivateOrUsableIPv4(string ip)
        {
            // Only null, empty and 169.254.x.x addresses are rejected; any other string is
            // accepted, public ranges included.
            if (string.IsNullOrEmpty(ip)) return false;
            if (ip.StartsWith("169.254.")) return false;   // 典型的"网卡亮了但没拿到真实 IP"
            return true;
        }
    }

 }
