using CashRegisterApp.Common.Drivers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using Xunit;

namespace Drivers.Tests
{
    public class PrintJobPageTests
    {
        static PrintJob Job() => new PrintJob
        {
            FontName = "宋体",
            printInfos = new List<PrintInfo>
            {
                new PrintInfo { printType = PrintType.TEXT, Content = "一", Start = new Point(0, 10), Size = 8 },
                new PrintInfo { printType = PrintType.LINE, Start = new Point(0, 110), End = new Point(50, 110) },
                new PrintInfo { printType = PrintType.TEXT, Content = "二", Start = new Point(0, 120), Size = 8 },
            }
        };

        static byte[] Png(Bitmap b)
        {
            var ms = new MemoryStream();
            b.Save(ms, ImageFormat.Png);
            return ms.ToArray();
        }

        /// <summary>
        /// A job over two 100 mm pages, printed page by page as PrintDocument calls the job's
        /// PrintPage handler (Mono gives no printable area, so the page height is set here): the
        /// line of page 2 lands 10 mm down that page. GetBitmap afterwards draws the job as one
        /// that never printed.
        /// </summary>
        [Fact]
        public void SecondPageTakesThePageOffsetAndGetBitmapDrawsTheWholeJob()
        {
            PrintJob job = Job();
            typeof(PrintJob).GetField("PageBoundsHeight", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(job, 100);
            var printPage = (PrintPageEventHandler)Delegate.CreateDelegate(typeof(PrintPageEventHandler), job, "Doc_PrintPage");
            var pages = new List<Bitmap>();
            PrintPageEventArgs e;
            do
            {
                pages.Add(new Bitmap(200, 400));
                e = new PrintPageEventArgs(Graphics.FromImage(pages[pages.Count - 1]), Rectangle.Empty, Rectangle.Empty, null);
                printPage(null, e);
            } while (e.HasMorePages);
            Assert.Equal(2, pages.Count);
            // 96 dpi: 10 mm is row 37 or 38
            Assert.True(pages[1].GetPixel(20, 37).R < 128 || pages[1].GetPixel(20, 38).R < 128, "page 2: the line at 10 mm");
            Assert.Equal(Png(Job().GetBitmap(70)), Png(job.GetBitmap(70)));
        }
    }
}
