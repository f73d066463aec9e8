using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HtmlEventBound.Tests
{
    /// <summary>
    /// A network printer on 127.0.0.1:9100: answers the status queries (DLE EOT n) as online and
    /// keeps all it is sent, one connection after another.
    /// </summary>
    sealed class NetPrinter : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 9100);
        private readonly MemoryStream received = new MemoryStream();

        public NetPrinter()
        {
            listener.Start();
            new Thread(() =>
            {
                byte[] online = { 0x16, 0x12, 0x12, 0x12 };
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            NetworkStream stream = client.GetStream();
                            int b, last = -1, before = -1;
                            while ((b = stream.ReadByte()) >= 0)
                            {
                                lock (received) received.WriteByte((byte)b);
                                if (before == 0x10 && last == 0x04) stream.WriteByte(online[b - 1]);
                                before = last;
                                last = b;
                            }
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>What arrived so far, as GBK text</summary>
        public string Text
        {
            get { lock (received) return Encoding.GetEncoding(936).GetString(received.ToArray()); }
        }

        /// <summary>How often part arrived</summary>
        public int Count(string part)
        {
            return Text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
        }

        /// <summary>Waits up to 30 s for done to hold</summary>
        public static bool Eventually(Func<bool> done)
        {
            for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
