using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
            using (var printer = new NetPrinter())
            {
                bound.kitchenPrint("127.0.0.1", "1", 0, "00", 80, order);
                PrinterCacheData.StartPrinterExec("127.0.0.1");
                Assert.True(NetPrinter.Eventually(() => Regex.IsMatch(printer.Text, "鱼香肉丝 +2")));
                Assert.Equal(1, printer.Count("宫保鸡丁"));
            }
        }

        /// <summary>
        /// A kitchen ticket with a pickup time and no title, on the built-in kitchen template,
        /// which has no pickup time item: the ticket is laid out with the pickup time.
        /// </summary>
        [Fact]
        public void KitchenTicketWithPickupTimeAndNoTitle()
        {
            string order = "{\"mealTm\":\"12:30\",\"orderNo\":\"K20261213002\",\"goodsTypes\":[{\"typeName\":\"热菜\",\"goods\":[{\"goodsName\":\"宫保鸡丁\",\"goodsNumber\":\"1\"}]}]}";
            var lines = new PrintJobsCreate().kitchenPrint("p", "1", 0, "00", 80, order)[0].printInfos.Select(i => i.Content).ToList();
            Assert.Contains("自取时间：12:30", lines);
            Assert.Contains(lines, l => l != null && l.Contains("宫保鸡丁"));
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
            Assert.True(NetPrinter.Eventually(() => bound.getItem("preview_1") != ""));
            string template = "[{\"Id\":\"shopName\",\"ShowTxt\":\"[门店名称]\",\"Show\":true,\"MaxWidth\":299,\"FontSize\":12,\"TextAlign\":1}]";
            string image = bound.getPrintTemplateImage(JsonConvert.SerializeObject(new { templateType = "1", content = template }));
            using (var bmp = new Bitmap(new MemoryStream(Convert.FromBase64String(image))))
            {
                Assert.True(bmp.Width > 0 && bmp.Height > 0);
            }
        }
    }
}
