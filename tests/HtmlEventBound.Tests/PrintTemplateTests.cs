using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace HtmlEventBound.Tests
{
    public partial class BoundTests
    {
        /// <summary>
        /// A kitchen ticket with two dishes, laid out on the built-in kitchen template by the
        /// network printer worker.
        /// </summary>
        [Fact]
        public void NetworkKitchenTicketHoldsTheDishes()
        {
            string order = "{\"title\":\"厨房单\",\"termName\":\"A3\",\"cashierName\":\"小王\",\"orderNo\":\"K20261213001\",\"goodsTypes\":[{\"typeName\":\"热菜\",\"goods\":["
                + "{\"goodsName\":\"宫保鸡丁\",\"goodsNumber\":\"1\"},{\"goodsName\":\"鱼香肉丝\",\"goodsNumber\":\"2\"}]}]}";
            string text = PrinterAt9100Receives(() => bound.kitchenPrint("127.0.0.1", "1", 0, "00", 80, order));
            Assert.Contains("宫保鸡丁", text);
            Assert.Matches("鱼香肉丝 +2", text);
        }

        /// <summary>
        /// The template preview: initTemplate caches the samples of pts/preview.json, and a receipt
        /// template is laid out on its sample as an image.
        /// </summary>
        [Fact]
        public void ReceiptTemplatePreviewIsAnImage()
        {
            bound.setItem("preview_1", "");
            bound.initTemplate();
            for (int i = 0; i < 300 && bound.getItem("preview_1") == ""; i++) Thread.Sleep(100);
            string template = "[{\"Id\":\"shopName\",\"ShowTxt\":\"[门店名称]\",\"Show\":true,\"MaxWidth\":299,\"FontSize\":12,\"TextAlign\":1}]";
            string image = bound.getPrintTemplateImage(JsonConvert.SerializeObject(new { templateType = "1", content = template }));
            using (var bmp = new Bitmap(new MemoryStream(Convert.FromBase64String(image))))
            {
                Assert.True(bmp.Width > 0 && bmp.Height > 0);
            }
        }

        /// <summary>
        /// Runs the print, then the worker, against a printer on 127.0.0.1:9100 that answers the
        /// status queries (DLE EOT n) as online; returns what it was sent until the port closed.
        /// </summary>
        private static string PrinterAt9100Receives(System.Action print)
        {
            var printer = new TcpListener(IPAddress.Loopback, 9100);
            printer.Start();
            try
            {
                print();
                PrinterCacheData.StartPrinterExec("127.0.0.1");
                var accept = printer.AcceptTcpClientAsync();
                Assert.True(accept.Wait(30000), "no connection from the network printer worker");
                var received = new MemoryStream();
                using (TcpClient client = accept.Result)
                {
                    client.ReceiveTimeout = 30000;
                    NetworkStream stream = client.GetStream();
                    byte[] online = { 0x16, 0x12, 0x12, 0x12 };
                    int b;
                    try
                    {
                        while ((b = stream.ReadByte()) >= 0)
                        {
                            received.WriteByte((byte)b);
                            long n = received.Length;
                            if (n >= 3 && received.GetBuffer()[n - 3] == 0x10 && received.GetBuffer()[n - 2] == 0x04) stream.WriteByte(online[b - 1]);
                        }
                    }
                    catch (IOException) { }
                }
                return Encoding.GetEncoding(936).GetString(received.ToArray());
            }
            finally
            {
                printer.Stop();
            }
        }
    }
}
