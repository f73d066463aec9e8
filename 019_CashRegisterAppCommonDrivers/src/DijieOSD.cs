/*
 * Drives a networked on-screen text display over one long-lived TCP connection to port 6605, held
 * in static fields and guarded by a single lock. Init must succeed first: it opens the socket,
 * asks the device to authenticate, checks the device's MD5 over device id, random value and
 * private key, answers with an MD5 of the random value and key, and then marks the session
 * authenticated. SetText refuses to run until that flag is set; for each string it resends the
 * position and line settings, wraps the text into GBK lines, sends it and reads the reply without
 * using it. Close blanks the display with a space and drops the connection. Every packet is a
 * packed six-byte header plus an optional body, built and parsed by marshalling helpers.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.Drivers
{
    public class DijieOSD
    {
        #region 协议类型
        /// <summary>
        /// Protocol type codes written into NETDATA.type; OSD_AUTH starts the handshake and
        /// OSD_AUTH_BACK carries the host's answer.
        /// </summary>
        private const byte SET_OSD_PARAM = 0xA1;
        private const byte SET_OSD2 = 0xA5;
        private const byte OSD_AUTH = 0xA6;
        private const byte OSD_AUTH_BACK = 0xA7;
        #endregion

        #region 配置参数
        private static string _ip = string.Empty;
        private static string _privateKey = string.Empty;
        private static int _startX = 0x00;
        private static int _startY = 0x00;
        /// <summary>
        /// Init and SetSetting clamp this to 1..16 before it is stored; SendOSDParam then keeps
        /// only its low 6 bits.
        /// </summary>
        private static int _lines = 0x04;
        private const int OSD_PORT = 6605;
        private const int CONNECT_TIMEOUT_MS = 3000;
        private const int RECV_TIMEOUT_MS = 3000;
        /// <summary>
        /// SplitTextSafe wraps at one byte less than this, 39 GBK bytes per display line.
        /// </summary>
        private const int MAX_BYTES_PER_LINE = 40;
        private const string PRIVATE_KEY = "YOUR_PRIVATE_KEY";
        #endregion
        #region 通信状态
        private static TcpClient _client;
        private static NetworkStream _stream;
        private static readonly object _locker = new object();
        /// <summary>
        /// Becomes true only at the end of a complete handshake in Init; it is cleared when Init
        /// starts, by Close, and when SetText hits an exception outside its reply read.
        /// </summary>
        private static bool _authenticated = false;
        #endregion
        #region 协议结构体

        /// <summary>
        /// 96 bytes when packed: three fixed 32-byte fields. The device's auth body must be at
        /// least this long, and the host sends the same layout back with a zeroed device id.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct AUTH_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] szDevId;   // 设备id

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] szRandom;  // 随机数

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] szMd5Info; // md5鉴权（PC端结合随机数和私钥计算）
        }

        /// <summary>
        /// 16 bytes when packed. SendOSDParam zeroes every display flag and sets only the line
        /// count and the start position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct OSD_PARAM
        {
            /// <summary>
            /// 这里所有取值均可以不改变请求值
            /// </summary>
            public byte enable;          // 显示开关(可不用设置，请求时也可以不用设置)
            public byte size;            // 显示尺寸(可不用设置，请求时也可以不用设置)
            public byte vertical;        // 是否垂直显示，请求时也可以不用设置。不推荐提示行和业务叫号共用同一个位置，都是英语单词时会看不清
            public byte color_inverse;   // 反色设置(可不设置，请求时也可以不用设置)
            public ushort color;         // 颜色 (可不设置，请求时也可以不用设置)
            /// <summary>
            /// The code puts the line count into the low 6 bits of this value, written in native
            /// byte order by the marshaller.
            /// </summary>
            public ushort linesAndReserved; // 前6bit：行数(可不设置，请求时也可以不用设置) 后10bit：保留
            public int start_x;          // 起始位置X(可不设置，请求时也可以不用设置)
            public int start_y;          // 起始位置Y(可不设置，请求时也可以不用设置)
        }

        /// <summary>
        /// 6 bytes when packed. len counts the header plus the body, so a header-only packet has
        /// len 6.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct NETDATA
        {
            public byte type;      // 协议类型
            public byte operate;   // 0为请求
            public ushort id;      // 序列ID（暂时可为0）
            public ushort len;     // 数据长度（协议头 + 数据）
        }

        #endregion

        #region ================= 对外主入口方法 =================
        
        /// <summary>
        /// Changes only the stored values and does not take the lock; because SetText resends the
        /// parameter packet for every entry, the new values apply from the next entry it sends.
        /// Example: lines=20 is stored as 16, lines=0 as 1.
        /// </summary>
        public static void SetSetting(int startX = 0x00, int startY = 0x00, int lines = 4)
        {
            _startX = startX;
            _startY = startY;
            _lines = Math.Max(1, Math.Min(0x10, lines));
        }


        /// <summary>
        /// 初始化：建立长连接 + 鉴权（只调用一次）
        /// </summary>
        public static bool Init(string ip,int startX = 0x00, int startY = 0x00, int lines = 4)
        {
            // The same lock is taken by SetText and Close, so a handshake never interleaves with
            // text packets on the shared stream.
            lock (_locker)
            {
                _ip = ip;
                _privateKey = PRIVATE_KEY;
                _startX = startX;
                _startY = startY;
                _lines = Math.Max(1, Math.Min(0x10, lines));
                // Cleared before any network work, so a failed re-initialisation leaves SetText
                // returning false.
                _authenticated = false;
                try
                {
                    // 建立 TCP 连接（带超时）
                    CloseConnection();
                    _client = new TcpClient();
                    // A malformed ip makes IPAddress.Parse throw; a refused connection surfaces as
                    // an exception from Wait. The outer catch handles both by closing and
                    // returning false.
                    var connectTask = _client.ConnectAsync(System.Net.IPAddress.Parse(ip), OSD_PORT);
                    // Wait returns false once 3000 ms pass without the connect task finishing.
                    if (!connectTask.Wait(CONNECT_TIMEOUT_MS))
                    {
                        Log.Write(LogType.error, "DijieOSD.Init",
                                  "TCP连接超时 ip=" + ip + " port=" + OSD_PORT);
                        CloseConnection();
                        return false;
                    }
                    _stream = _client.GetStream();
                    // With a read timeout set, a silent device makes RecvFullPacket's reads throw
                    // after 3 s instead of blocking forever.
                    _stream.ReadTimeout = RECV_TIMEOUT_MS;
                    Log.Write(LogType.debug, "DijieOSD",
                              "TCP连接成功 ip=" + ip);

                    // 发送鉴权请求
                    SendRaw(BuildPacket(OSD_AUTH, null));

                    // 接收设备回应（完整包）
                    var recvData = RecvFullPacket();
                    // recvData is only the body, without the header. A null (stream closed or bad
                    // len) or a body shorter than 96 bytes ends the handshake.
                    if (recvData == null || recvData.Length < Marshal.SizeOf(typeof(AUTH_INFO)))
                    {
                        Log.Write(LogType.error, "DijieOSD.Init",
                                  "接收鉴权回应失败或数据长度不足");
                        CloseConnection();
                        return false;
                    }

                    // 解析设备发来的鉴权信息
                    var authInfo = ByteArrayToStruct<AUTH_INFO>(recvData, 0);
                    // Each field is read up to its first zero byte, or as all 32 bytes when it has
                    // none.
                    string devId = GetNullTermString(authInfo.szDevId);
                    string random = GetNullTermString(authInfo.szRandom);
                    string md5Recv = GetNullTermString(authInfo.szMd5Info);

                    // 验证设备 MD5: MD5(devId + random + PrivateKey)
                    string expected = ComputeMD5(devId + random + _privateKey);
                    // Case is ignored because ComputeMD5 produces lowercase hex and the device's
                    // hex may use either case.
                    if (!string.Equals(expected, md5Recv, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Write(LogType.error, "DijieOSD.Init",
                                  "设备鉴权失败，MD5不匹配");
                        CloseConnection();
                        return false;
                    }
                    Log.Write(LogType.debug, "DijieOSD",
                              "设备鉴权通过");

                    // 发送认证后的鉴权回包: SendData = MD5(random + PrivateKey)
                    var replyData = new AUTH_INFO();
                    // All three arrays are allocated at exactly 32 bytes to match the ByValArray
                    // size used when marshalling; szDevId stays all zeros.
                    replyData.szDevId = new byte[32];
                    replyData.szRandom = new byte[32];
                    replyData.szMd5Info = new byte[32];
                    // The random field is echoed as all 32 raw bytes, including any bytes after
                    // its terminator.
                    Array.Copy(authInfo.szRandom, replyData.szRandom, 32);
                    // The 32 lowercase hex characters fill szMd5Info completely, leaving no
                    // terminator.
                    Encoding.ASCII.GetBytes(ComputeMD5(random + _privateKey)).CopyTo(replyData.szMd5Info, 0);

                    byte[] authBack = StructToByteArray(replyData);
                    SendRaw(BuildPacket(OSD_AUTH_BACK, authBack));
                    // No reply to the answer packet is read; the session counts as authenticated
                    // once the packet is written.
                    _authenticated = true;

                    Log.Write(LogType.debug, "DijieOSD",
                              "初始化完成 ip=" + ip +
                              " startX=" + startX + " startY=" + startY +
                              " lines=" + lines);
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.error, "DijieOSD.Init", ex.Message);
                    CloseConnection();
                    return false;
                }
            }
        }

        /// <summary>
        /// 更改显示文本
        /// </summary>
        public static bool SetText(List<string> text)
        {
            lock (_locker)
            {
                // Without a completed handshake, or after an earlier SetText failure, nothing is
                // sent and false is returned; only Init sets the flag again.
                if (!_authenticated || _stream == null)
                    return false;
                try
                {
                    // Each entry goes out as its own SET_OSD2 packet, in list order. An empty list
                    // sends nothing and returns true.
                    foreach (var txt in text)
                    {
                        var txtc = txt;
                        // The parameter packet is resent before every entry and carries the line
                        // count set by SetSetting or Init; its own reply is never
                        // read.
                        SendOSDParam(_startX, _startY, _lines);
                    
                        // A null entry is sent as an empty text body.
                        if (txtc == null) txtc = "";
                        string textFinal = SplitTextSafe(txtc);
                        byte[] textBytes = Encoding.GetEncoding("GBK").GetBytes(textFinal);
                        SendRaw(BuildPacket(SET_OSD2, textBytes));
                        // A failed or timed-out reply read is only logged, so a silent device adds
                        // up to 3 s per entry but does not stop the rest.
                        try { RecvFullPacket(); }
                        catch (Exception ex)
                        {
                            Log.Write(LogType.error, "DijieOSD.SetText",
                                      "接收回包异常(可忽略): " + ex.Message);
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Reached when a write or encoding step throws; the flag is cleared so later
                    // calls return false until Init runs again.
                    Log.Write(LogType.error, "DijieOSD.SetText", ex.Message);
                    _authenticated = false;
                    return false;
                }
            }
        }

        public static void Close()
        {
            lock (_locker)
            {
                try
                {
                    // The blanking packet is attempted only on an authenticated session, and any
                    // error from it or from its reply is swallowed.
                    if (_authenticated && _stream != null)
                    {
                        try
                        {
                            // 发送空格（Encoding.GetEncoding("GBK").GetBytes(" ")）
                            byte[] spaceBytes = Encoding.GetEncoding("GBK").GetBytes(" ");
                            SendRaw(BuildPacket(SET_OSD2, spaceBytes));
                            try { RecvFullPacket(); } catch { /* 忽略回包异常 */ }
                        }
                        catch {}
                    }
                }
                finally
                {
                    // Runs whether or not the blanking step succeeded, so the socket is always
                    // released and the session always marked unauthenticated.
                    CloseConnection();
                    _authenticated = false;
                    Log.Write(LogType.debug, "DijieOSD", "Close");
                }
            }
        }

        #endregion

        #region ================= 内部实现方法 =================

        /// <summary>
        /// 构造数据包：协议头 + 可选数据体
        /// </summary>
        private static byte[] BuildPacket(byte type, byte[] data)
        {
            // The header is 6 bytes. Example: a 16-byte OSD_PARAM body gives a total len of 22. A
            // total above 65535 wraps when cast to the ushort len field.
            int hdrLen = Marshal.SizeOf(typeof(NETDATA));
            int dataLen = data != null ? data.Length : 0;
            int totalLen = hdrLen + dataLen;

            byte[] packet = new byte[totalLen];

            var netData = new NETDATA
            {
                type = type,
                operate = 0,
                id = 0,
                len = (ushort)totalLen
            };
            byte[] hdrBytes = StructToByteArray(netData);
            Array.Copy(hdrBytes, 0, packet, 0, hdrLen);

            if (data != null && dataLen > 0)
            {
                Array.Copy(data, 0, packet, hdrLen, dataLen);
            }
            return packet;
        }

        /// <summary>
        /// Sends one SET_OSD_PARAM packet and reads no reply, so any reply from the device is left
        /// unread on the stream.
        /// </summary>
        private static void SendOSDParam(int x, int y, int lines)
        {
            var p = new OSD_PARAM
            {
                enable = 0,
                size = 0,
                vertical = 0,
                color_inverse = 0,
                color = 0,
                linesAndReserved = (ushort)(lines & 0x3F),
                start_x = x,
                start_y = y
            };

            byte[] body = StructToByteArray(p);
            SendRaw(BuildPacket(SET_OSD_PARAM, body));
        }

        /// <summary>
        /// 发送数据（完整写入，带 flush）
        /// </summary>
        private static void SendRaw(byte[] data)
        {
            // No write timeout is set; a failed write throws to the caller, and SetText treats
            // that as the session being lost.
            _stream.Write(data, 0, data.Length);
            _stream.Flush();
        }

        /// <summary>
        /// 按 GBK 字节数拆分文本：每行不超过 39 字节，且不截断 GBK 双字节字符。
        /// </summary>
        private static string SplitTextSafe(string text)
        {
            // Turns \r\n and lone \r into \n, splits on \n, cuts each piece into chunks of at most
            // 39 GBK bytes joined by \n, and drops the final \n. Example: 25 Chinese characters
            // (50 bytes) give 19 characters (38 bytes), because 20 would be 40, followed by the
            // remaining 6.
            var gbk = Encoding.GetEncoding("GBK");
            int limit = MAX_BYTES_PER_LINE - 1;        // 39，保留 1 字节缓冲防止边界字符溢出

            var sb = new StringBuilder();
            var lines = (text ?? string.Empty).Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');

            foreach (var line in lines)
            {
                var buf = line;
                while (gbk.GetByteCount(buf) > limit)
                {
                    // 逐字符找最后能塞下的长度
                    int cut = buf.Length;
                    // Shrinks the prefix one character at a time from the full length, so a chunk
                    // never ends halfway through a two-byte GBK character.
                    while (cut > 0 && gbk.GetByteCount(buf.Substring(0, cut)) > limit)
                        cut--;

                    sb.Append(buf, 0, cut).Append('\n');
                    buf = buf.Substring(cut);
                }
                // Empty source lines are kept as empty chunks, so blank lines in the input stay
                // blank.
                sb.Append(buf).Append('\n');
            }

            // Removes only the separator added after the last piece; an empty input gives an empty
            // string.
            if (sb.Length > 0 && sb[sb.Length - 1] == '\n') sb.Length -= 1;
            return sb.ToString();
        }

        /// <summary>
        /// MD5 计算（ASCII 编码）
        /// </summary>
        private static string ComputeMD5(string input)
        {
            // Characters outside ASCII become '?' before hashing, so device id, random value and
            // key must be ASCII for both sides to agree. The result is always 32 lowercase hex
            // characters.
            using (var md5 = MD5.Create())
            {
                byte[] bytes = Encoding.ASCII.GetBytes(input);
                byte[] hash = md5.ComputeHash(bytes);
                var sb = new StringBuilder();
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
        #endregion
        #region 接收长连接信息验证

        /// <summary>
        /// 接收完整 SDK 包（NETDATA header + body）：先读 header，再按 header.len 继续读 data
        /// </summary>
        private static byte[] RecvFullPacket()
        {
            // Returns only the body. It returns null if the peer closes during the header or body
            // or if len is below 6, and an empty array for a header-only packet. Read timeouts
            // throw to the caller, and the packet type is not checked.
            int hdrLen = Marshal.SizeOf(typeof(NETDATA));
            byte[] hdrBuf = new byte[hdrLen];
            int hdrRead = 0;
            while (hdrRead < hdrLen)
            {
                int n = _stream.Read(hdrBuf, hdrRead, hdrLen - hdrRead);
                if (n <= 0) return null;
                hdrRead += n;
            }

            var hdr = ByteArrayToStruct<NETDATA>(hdrBuf, 0);
            // A len below the header size cannot describe a valid packet, so nothing more is read.
            if (hdr.len < hdrLen)
            {
                Log.Write(LogType.error, "DijieOSD.RecvFullPacket",
                          "len字段异常: " + hdr.len + " < " + hdrLen);
                return null;
            }
            int dataLen = hdr.len - hdrLen;
            if (dataLen <= 0) return new byte[0];

            byte[] dataBuf = new byte[dataLen];
            int dataRead = 0;
            while (dataRead < dataLen)
            {
                int n = _stream.Read(dataBuf, dataRead, dataLen - dataRead);
                if (n <= 0) return null;
                dataRead += n;
            }
            return dataBuf;
        }

        /// <summary>
        /// 彻底关闭连接
        /// </summary>
        private static void CloseConnection()
        {
            // Each Close is wrapped separately so one failure does not skip the other. The fields
            // are nulled, so a second call does nothing and SetText sees no stream.
            try { if (_stream != null) _stream.Close(); } catch { }
            try { if (_client != null) _client.Close(); } catch { }
            _stream = null;
            _client = null;
        }
        #endregion
        #region ================= 工具方法 =================

        /// <summary>
        /// Example: {0x41,0x42,0x00,0x43} gives "AB"; with no zero byte, the whole array is
        /// decoded.
        /// </summary>
        private static string GetNullTermString(byte[] bytes)
        {
            int end = Array.IndexOf(bytes, (byte)0x00);
            if (end < 0) end = bytes.Length;
            return Encoding.ASCII.GetString(bytes, 0, end);
        }

        /// <summary>
        /// Copies through an unmanaged buffer so the bytes follow the packed sequential layout
        /// declared on the struct, not the managed layout.
        /// </summary>
        private static byte[] StructToByteArray<T>(T obj) where T : struct
        {
            int len = Marshal.SizeOf(typeof(T));
            byte[] arr = new byte[len];
            IntPtr ptr = Marshal.AllocHGlobal(len);
            try
            {
                Marshal.StructureToPtr(obj, ptr, false);
                Marshal.Copy(ptr, arr, 0, len);
            }
            finally { Marshal.FreeHGlobal(ptr); }
            return arr;
        }

        /// <summary>
        /// Needs at least sizeof(T) bytes from offset onward, or Marshal.Copy throws; the unmanaged
        /// buffer is freed even then.
        /// </summary>
        private static T ByteArrayToStruct<T>(byte[] bytes, int offset) where T : struct
        {
            int len = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(len);
            try
            {
                Marshal.Copy(bytes, offset, ptr, len);
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally { Marshal.FreeHGlobal(ptr); }
        }
        #endregion
    }
}
