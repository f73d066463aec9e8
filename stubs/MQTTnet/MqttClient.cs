// Stand-in for the MQTTnet 2.x client, written from its callers (015 MqttNotify).
// MQTT 3.1.1 over plain TCP: CONNECT/CONNACK, SUBSCRIBE/SUBACK, PUBLISH in (QoS 0 and 1, PUBACK
// sent), PINGREQ every keep-alive period.
// As in 2.x: Disconnected is raised when the connection drops and when a connect attempt fails
// (ClientWasConnected false); Dispose raises nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Protocol;

namespace MQTTnet.Client
{
    public class MqttClient : IDisposable
    {
        private const int TimeoutMs = 10000;   // TCP connect, CONNACK, SUBACK, PUBACK

        private readonly object _sync = new object();        // guards the fields below
        private readonly object _writeLock = new object();   // one packet at a time on the stream
        private readonly Dictionary<ushort, TaskCompletionSource<byte[]>> _pending = new Dictionary<ushort, TaskCompletionSource<byte[]>>();
        private TcpClient _tcp;          // set from connect start until the connection ends
        private NetworkStream _stream;   // set while connected
        private Timer _pingTimer;
        private ushort _lastPacketId;
        private bool _disposed;
        private volatile bool _connected;
        private long _lastReadTicks;
        private long _keepAliveTicks;

        public event EventHandler<MqttClientConnectedEventArgs> Connected;
        public event EventHandler<MqttClientDisconnectedEventArgs> Disconnected;
        public event EventHandler<MqttApplicationMessageReceivedEventArgs> ApplicationMessageReceived;

        public bool IsConnected => _connected;

        public Task ConnectAsync(IMqttClientOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            return Task.Run(() => Connect(options));
        }

        public async Task SubscribeAsync(params TopicFilter[] topicFilters)
        {
            if (topicFilters == null || topicFilters.Length == 0) throw new ArgumentException("No topic filter.", nameof(topicFilters));
            byte[] ack = await Request(0x82, id =>
            {
                var body = new List<byte> { (byte)(id >> 8), (byte)id };
                foreach (var f in topicFilters)
                {
                    AddString(body, f.Topic);
                    body.Add((byte)f.QualityOfServiceLevel);
                }
                return body;
            });
            for (int i = 2; i < ack.Length; i++)
                if (ack[i] == 0x80) throw new IOException("Broker refused subscription to '" + topicFilters[i - 2].Topic + "'.");
        }

        public void Dispose()
        {
            TcpClient tcp;
            lock (_sync)
            {
                _disposed = true;
                tcp = _tcp;
            }
            bool wasConnected;
            if (tcp != null) Drop(tcp, out wasConnected);
        }

        private void Connect(IMqttClientOptions options)
        {
            var channel = options.ChannelOptions ?? throw new ArgumentException("ChannelOptions is not set.");
            var tcp = new TcpClient { NoDelay = true };
            lock (_sync)
            {
                if (_disposed) throw new ObjectDisposedException(nameof(MqttClient));
                if (_tcp != null) throw new InvalidOperationException("The client is already connected or connecting.");
                _tcp = tcp;
            }

            NetworkStream stream;
            try
            {
                var connecting = tcp.ConnectAsync(channel.Server, channel.Port ?? 1883);
                if (!connecting.Wait(TimeoutMs)) throw new TimeoutException("TCP connect to " + channel.Server + " timed out.");
                stream = tcp.GetStream();
                stream.ReadTimeout = TimeoutMs;

                int keepAlive = (int)Math.Min(Math.Max(options.KeepAlivePeriod.TotalSeconds, 0), ushort.MaxValue);
                string user = options.Credentials?.Username;
                string password = user == null ? null : options.Credentials.Password;
                var body = new List<byte>();
                AddString(body, "MQTT");
                body.Add(4);   // protocol level 3.1.1
                body.Add((byte)((user != null ? 0x80 : 0) | (password != null ? 0x40 : 0) | (options.CleanSession ? 0x02 : 0)));
                body.Add((byte)(keepAlive >> 8));
                body.Add((byte)keepAlive);
                AddString(body, options.ClientId ?? "");
                if (user != null) AddString(body, user);
                if (password != null) AddString(body, password);
                byte[] connect = Packet(0x10, body);
                stream.Write(connect, 0, connect.Length);

                int type, flags;
                byte[] ack = ReadPacket(stream, out type, out flags);
                if (type != 2 || ack.Length != 2) throw new IOException("Expected CONNACK, got packet type " + type + ".");
                if (ack[1] != 0) throw new IOException("Broker refused the connection: " + ConnackReason(ack[1]) + " (return code " + ack[1] + ").");
                stream.ReadTimeout = Timeout.Infinite;

                lock (_sync)
                {
                    if (_tcp != tcp) throw new ObjectDisposedException(nameof(MqttClient));
                    _stream = stream;
                    _connected = true;
                    Interlocked.Exchange(ref _lastReadTicks, DateTime.UtcNow.Ticks);
                    _keepAliveTicks = TimeSpan.TicksPerSecond * keepAlive;
                    if (keepAlive > 0)
                        _pingTimer = new Timer(Ping, tcp, keepAlive * 1000, keepAlive * 1000);
                }
            }
            catch (Exception ex)
            {
                var error = ex is AggregateException ? ex.GetBaseException() : ex;
                bool wasConnected;
                if (Drop(tcp, out wasConnected))
                    Raise(Disconnected, new MqttClientDisconnectedEventArgs(false, error));
                ExceptionDispatchInfo.Capture(error).Throw();
                throw;
            }

            new Thread(() => ReadLoop(tcp, stream)) { IsBackground = true, Name = "MQTT reader" }.Start();
            Raise(Connected, new MqttClientConnectedEventArgs());
        }

        private void ReadLoop(TcpClient tcp, NetworkStream stream)
        {
            Exception error = null;
            try
            {
                while (true)
                {
                    int type, flags;
                    byte[] body = ReadPacket(stream, out type, out flags);
                    Interlocked.Exchange(ref _lastReadTicks, DateTime.UtcNow.Ticks);
                    switch (type)
                    {
                        case 3: Received(flags, body); break;                 // PUBLISH
                        case 4:                                               // PUBACK
                        case 9:                                               // SUBACK
                            if (body.Length < 2) throw new IOException("Short acknowledgement packet.");
                            TaskCompletionSource<byte[]> waiter;
                            lock (_sync)
                            {
                                _pending.TryGetValue((ushort)(body[0] << 8 | body[1]), out waiter);
                            }
                            waiter?.TrySetResult(body);
                            break;
                        case 13: break;                                       // PINGRESP
                        // PUBREC, PUBREL, PUBCOMP and UNSUBACK land here and drop the connection.
                        // MQTTnet handles these packet types.
                        default: throw new IOException("Unexpected packet type " + type + " from broker.");
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            bool wasConnected;
            if (Drop(tcp, out wasConnected))
                Raise(Disconnected, new MqttClientDisconnectedEventArgs(wasConnected, error));
        }

        private void Received(int flags, byte[] body)
        {
            int qos = (flags >> 1) & 3;
            if (body.Length < 2) throw new IOException("Short PUBLISH packet.");
            int topicLength = body[0] << 8 | body[1];
            int pos = 2 + topicLength + (qos > 0 ? 2 : 0);
            if (pos > body.Length) throw new IOException("Short PUBLISH packet.");
            // Only the payload is filled in here. Topic, QualityOfServiceLevel and Retain stay
            // unset, unlike MQTTnet, which takes them from the PUBLISH packet.
            var message = new MqttApplicationMessage
            {
                Payload = new byte[body.Length - pos],
            };
            Buffer.BlockCopy(body, pos, message.Payload, 0, message.Payload.Length);
            Raise(ApplicationMessageReceived, new MqttApplicationMessageReceivedEventArgs(message));
            // A QoS 2 PUBLISH gets no PUBREC here, so its handshake never completes. MQTTnet runs
            // the full QoS 2 exchange.
            if (qos == 1)   // PUBACK with the packet id that follows the topic
                Send(new byte[] { 0x40, 2, body[2 + topicLength], body[3 + topicLength] });
        }

        private void Ping(object state)
        {
            long period;
            lock (_sync)
            {
                if (_tcp != state || _pingTimer == null) return;
                period = _keepAliveTicks;
            }
            try
            {
                // Nothing read (not even the PINGRESP to the last PINGREQ) for 1.5 periods: the connection is dead.
                if (DateTime.UtcNow.Ticks - Interlocked.Read(ref _lastReadTicks) > period * 3 / 2)
                {
                    ((TcpClient)state).Close();   // the reader ends and raises Disconnected
                    return;
                }
                Send(new byte[] { 0xC0, 0 });
            }
            catch (Exception ex)
            {
                Trace.WriteLine("MQTT ping failed: " + ex.Message);
            }
        }

        // Sends a packet that carries a new packet id and waits for the acknowledgement with that id.
        private async Task<byte[]> Request(int header, Func<ushort, List<byte>> buildBody)
        {
            var waiter = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            ushort id;
            lock (_sync)
            {
                do { _lastPacketId++; } while (_lastPacketId == 0 || _pending.ContainsKey(_lastPacketId));
                id = _lastPacketId;
                _pending[id] = waiter;
            }
            try
            {
                Send(Packet(header, buildBody(id)));
                if (await Task.WhenAny(waiter.Task, Task.Delay(TimeoutMs)) != waiter.Task)
                    throw new TimeoutException("No acknowledgement from the broker for packet " + id + ".");
                return await waiter.Task;
            }
            finally
            {
                lock (_sync) _pending.Remove(id);
            }
        }

        private void Send(byte[] packet)
        {
            NetworkStream stream;
            lock (_sync) stream = _stream;
            if (stream == null) throw new InvalidOperationException("The client is not connected.");
            lock (_writeLock) stream.Write(packet, 0, packet.Length);
        }

        // Ends the connection if tcp is still the current one; true if Disconnected should be raised.
        private bool Drop(TcpClient tcp, out bool wasConnected)
        {
            var waiters = new List<TaskCompletionSource<byte[]>>();
            bool current, disposed;
            lock (_sync)
            {
                current = _tcp == tcp;
                disposed = _disposed;
                wasConnected = current && _connected;
                if (current)
                {
                    _tcp = null;
                    _stream = null;
                    _connected = false;
                    _pingTimer?.Dispose();
                    _pingTimer = null;
                    waiters.AddRange(_pending.Values);
                    _pending.Clear();
                }
            }
            try { tcp.Close(); } catch (Exception) { }
            foreach (var w in waiters) w.TrySetException(new IOException("The connection was closed."));
            return current && !disposed;
        }

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            if (handler == null) return;
            try { handler(this, args); }
            catch (Exception ex) { Trace.WriteLine("MQTT event handler failed: " + ex); }
        }

        private static string ConnackReason(byte code)
        {
            switch (code)
            {
                case 1: return "unacceptable protocol version";
                case 2: return "client identifier rejected";
                case 3: return "server unavailable";
                case 4: return "bad user name or password";
                case 5: return "not authorized";
                default: return "unknown reason";
            }
        }

        private static void AddString(List<byte> body, string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s ?? "");
            if (bytes.Length > ushort.MaxValue) throw new ArgumentException("String longer than 65535 bytes.");
            body.Add((byte)(bytes.Length >> 8));
            body.Add((byte)bytes.Length);
            body.AddRange(bytes);
        }

        // Fixed header, remaining length as 1-4 bytes of 7 bits (low group first, high bit = more), body.
        private static byte[] Packet(int header, List<byte> body)
        {
            if (body.Count > 268435455) throw new ArgumentException("Packet too large.");
            var packet = new List<byte>(body.Count + 5) { (byte)header };
            int n = body.Count;
            do
            {
                byte b = (byte)(n % 128);
                n /= 128;
                packet.Add(n > 0 ? (byte)(b | 0x80) : b);
            } while (n > 0);
            packet.AddRange(body);
            return packet.ToArray();
        }

        private static byte[] ReadPacket(Stream stream, out int type, out int flags)
        {
            int header = ReadByte(stream);
            type = header >> 4;
            flags = header & 0x0F;
            int length = 0;
            for (int i = 0, b = 0x80; (b & 0x80) != 0; i++)
            {
                if (i == 4) throw new IOException("Malformed remaining length.");
                b = ReadByte(stream);
                length |= (b & 0x7F) << (7 * i);
            }
            var body = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0) throw new EndOfStreamException("The broker closed the connection.");
                read += n;
            }
            return body;
        }

        private static int ReadByte(Stream stream)
        {
            int b = stream.ReadByte();
            if (b < 0) throw new EndOfStreamException("The broker closed the connection.");
            return b;
        }
    }
}
