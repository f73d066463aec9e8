// Stand-in for Fleck, written from its callers (016/010 KdsBusiness: the KDS notify websocket, :9691).
// A small RFC 6455 server over a plain socket: ws:// only (no wss, no sub-protocols), one background
// thread accepting and one per connection reading. "ws://0.0.0.0:port" with supportDualStack listens
// on [::] in dual mode (IPv4 and IPv6), falling back to IPv4 only; any other host is bound as given.
// Dispose closes the listener and every open connection (each raises OnClose).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Fleck
{
    public class WebSocketServer : IDisposable
    {
        private readonly string _location;
        private readonly bool _supportDualStack;
        private readonly List<WebSocketConnection> _connections = new List<WebSocketConnection>();
        private Socket _listener;
        private volatile bool _disposed;

        public WebSocketServer(string location, bool supportDualStack = true)
        {
            _location = location;
            _supportDualStack = supportDualStack;
        }

        /// <summary>Binds and listens (throws if the port is taken), then accepts in the background;
        /// config is called for each new connection before its handshake, to set the handlers.</summary>
        public void Start(Action<IWebSocketConnection> config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));
            var uri = new Uri(_location);
            if (uri.Scheme != "ws") throw new NotSupportedException("Only ws:// locations are supported: " + _location);
            int port = uri.Port > 0 ? uri.Port : 80;
            IPAddress ip;
            if (!IPAddress.TryParse(uri.DnsSafeHost, out ip))
            {
                var all = Dns.GetHostAddresses(uri.DnsSafeHost);
                ip = all.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? all.First();
            }

            Socket listener = null;
            if (_supportDualStack && ip.Equals(IPAddress.Any) && Socket.OSSupportsIPv6)
            {
                try
                {
                    listener = Listen(IPAddress.IPv6Any, port, true);
                }
                catch (SocketException)
                {
                    listener = null; // no usable IPv6: IPv4 only below
                }
            }
            _listener = listener ?? Listen(ip, port, false);

            var thread = new Thread(() => AcceptLoop(_listener, config)) { IsBackground = true, Name = "Fleck accept " + port };
            thread.Start();
        }

        private static Socket Listen(IPAddress ip, int port, bool dualMode)
        {
            var socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // No ReuseAddress: Mono already sets SO_REUSEADDR on every socket (so a restart binds
                // despite TIME_WAIT), and asking for it adds SO_REUSEPORT, which lets two servers share a port.
                if (dualMode) socket.DualMode = true;
                socket.Bind(new IPEndPoint(ip, port));
                socket.Listen(100);
                return socket;
            }
            catch
            {
                socket.Close();
                throw;
            }
        }

        private void AcceptLoop(Socket listener, Action<IWebSocketConnection> config)
        {
            while (!_disposed)
            {
                Socket client;
                try
                {
                    client = listener.Accept();
                }
                catch (Exception)
                {
                    if (_disposed) return;
                    Thread.Sleep(100);
                    continue;
                }
                try
                {
                    var connection = new WebSocketConnection(client, Forget);
                    lock (_connections)
                    {
                        if (_disposed) { client.Close(); return; }
                        _connections.Add(connection);
                    }
                    new Thread(() => connection.Run(config)) { IsBackground = true, Name = "Fleck connection" }.Start();
                }
                catch (Exception)
                {
                    try { client.Close(); } catch { }
                }
            }
        }

        private void Forget(WebSocketConnection connection)
        {
            lock (_connections) _connections.Remove(connection);
        }

        public void Dispose()
        {
            _disposed = true;
            try { _listener?.Close(); } catch { }
            WebSocketConnection[] open;
            lock (_connections)
            {
                open = _connections.ToArray();
                _connections.Clear();
            }
            foreach (var connection in open) connection.Close();
        }
    }
}
