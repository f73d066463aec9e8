/*
 * Turns a list of PrintInfo layout elements into output by one of three routes: a command printer
 * opened through a native wrapper when a line spacing is given, a GDI+ PrintDocument paged in
 * millimetres, or a second native printer fed padded text lines and bitmap files; GetBitmap
 * renders the same elements into an image instead. Elements flagged IsCmd serve the native routes
 * and the others the drawn ones; whenever both kinds exist, each route replaces printInfos with
 * its own kind, which narrows the list for later calls on the same instance. The paged route keeps
 * its progress in index, row and PageBoundsHeight between page events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 打印任务
    /// </summary>
    public partial class PrintJob
    {
        /// <summary>
        /// Number of pages already emitted; every drawn Y is shifted up by index page heights.
        /// </summary>
        private int index;
        /// <summary>
        /// Position in printInfos of the first element not yet finished; Doc_PrintPage skips every
        /// element before it.
        /// </summary>
        private int row;
        /// <summary>
        /// Printable page height in millimetres, set by Exec before printing starts.
        /// </summary>
        private int PageBoundsHeight;

        public PrintJob()
        {
            // Paper cutting is on unless a caller turns it off; only ExecDrareVex reads it.
            cutPape = true;
        }

        public string JobId { get; set; }

        public string ModelStr { get; set; }

        public string DataStr { get; set; }

        public int ModelWidth { get; set; }

        public int ModelHeight { get; set; }

        /// <summary>
        /// Layout elements with positions in millimetres; Exec, GetHeight and GetBitmap index into
        /// it directly, so it must not be empty.
        /// </summary>
        public List<PrintInfo> printInfos { get; set; }
        /// <summary>
        /// 打印机名称
        /// </summary>
        public string PrinterName { get; set; }

        public int beepTimes { get; set; }

        public bool netPrint { get; set; }

        public bool cutPape { get; set; }

        public string FontName { get; set; }
        /// <summary>
        /// 执行指令
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="lineSpace">行距</param>
        /// <param name="endLines">走纸行数</param>
        /// <param name="isDocumentCut">是否有小票切纸后流出部分</param>
        public void Exec(PrintDocument doc, int lineSpace, int endLines, bool isDocumentCut, string fontName)
        {
            FontName = fontName;

            // A positive line spacing selects the command printer; if it cannot be opened, control
            // falls through to the GDI+ route below.
            if (lineSpace > 0)
            {
                // 指令打印机
                BeiYangOPOS api = new BeiYangOPOS();
                api.PrinterName = PrinterName;
                if (api.OpenPrinter(PrinterName))
                {
                    // Keeps only command elements when there are any; otherwise the whole list is
                    // passed on.
                    if (printInfos.Where(x => x.IsCmd).Any())
                    {
                        printInfos = printInfos.Where(x => x.IsCmd).ToList();
                    }

                    BeiYangOPOS.POS_StartDoc();
                    BeiYangOPOS.POS_SetMotionUnit(180, 180);
                    Exec(api, (uint)lineSpace, endLines, true, "2");
                    BeiYangOPOS.POS_EndDoc();
                    api.ClosePrinterPort();
                    Log.Write(LogType.DEVICE, PrinterName, "打印完成!");
                    SqliteAccessPrinterLog.UpdateLog(new PrinterLog { jobId = JobId, errorMsg = "打印完成", state = "1" });
                    return;
                }
            }

            PrintDocument Doc = doc ?? new PrintDocument();
            Doc.PrintController = new StandardPrintController();
            // Doc_PrintPage draws each page during Doc.Print below, after PageBoundsHeight has
            // been set.
            Doc.PrintPage += Doc_PrintPage;
            Doc.PrinterSettings.PrinterName = PrinterName;//设置打印机名称
            // Orientation follows the first element only.
            Doc.DefaultPageSettings.Landscape = printInfos[0].Landscape;
            Doc.DocumentName = JobId;

            // Layouts taller than 250 mm (GetHeight works in millimetres) select a paper source by
            // raw kind, but only when the caller asks for the cut-document output.
            if (GetHeight() > 250 && isDocumentCut)
            {
                // 设置被出部分
                PaperSource ps = new PaperSource();
                ps.SourceName = "Document[Cut]";
                ps.RawKind = 268;
                Doc.DefaultPageSettings.PaperSource = ps;
            }

            // PrintableArea is in hundredths of an inch; this gives the page height in
            // millimetres, which is the unit every Y offset below uses. Mono leaves PrintableArea
            // empty (a zero height never ends the pages); there the paper height stands in.
            PageBoundsHeight = PrintInfo.Inch2MM(Doc.DefaultPageSettings.PrintableArea.Height > 0 ? (int)Doc.DefaultPageSettings.PrintableArea.Height : Doc.DefaultPageSettings.PaperSize.Height);
            Doc.Print();
            SqliteAccessPrinterLog.UpdateLog(new PrinterLog { jobId = JobId, errorMsg = "打印完成", state = "1" });
        }

        /// <summary>
        /// Called once per page. row (items already drawn) and index (pages already emitted) are
        /// kept on the instance, so each call resumes where the previous page stopped. Both are
        /// reset after the last page, so the instance can print again.
        /// </summary>
        private void Doc_PrintPage(object sender, PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Color.White);
            g.PageScale = 1.0f;
            g.PageUnit = GraphicsUnit.Millimeter;
            Pen pen = new Pen(Color.Black, 0.2f);
            pen.DashStyle = DashStyle.Solid;
            Brush brush = new SolidBrush(Color.Black);

            int i = -1;
            Font font = null;

            // Drawn output uses the non-command elements whenever any exist.
            if (printInfos.Where(x => !x.IsCmd).Any())
            {
                printInfos = printInfos.Where(x => !x.IsCmd).ToList();
            }

            if (printInfos != null && printInfos.Count > 0)
            {             
                foreach (PrintInfo p in printInfos)
                {
                    i++;
                    // Elements finished on earlier pages are skipped; the page test at the end of
                    // the loop decides what counts as finished.
                    if (i < row) continue;

                    switch (p.printType)
                    {
                        case PrintType.TEXT:
                            // A YAHEI element under the 宋体 base font is drawn in 微软雅黑; every text
                            // element is bold and defaults to size 8.
                            if (p.FontType == FontType.YAHEI && FontName == "宋体")
                            {
                                font = new Font("微软雅黑", p.Size > 0 ? p.Size : 8, FontStyle.Bold);
                            }
                            else
                            {
                                font = new Font(FontName, p.Size > 0 ? p.Size : 8, FontStyle.Bold);
                            }

                            // Text is placed by StartF; when it was left at (0,0), the integer
                            // Start is copied in, which also changes the element for later calls.
                            if (p.StartF != null)
                            {
                                if (p.StartF.X == 0)
                                {
                                    if (p.StartF.Y == 0)
                                    {
                                        p.StartF = new PointF(p.Start.X, p.Start.Y);
                                    }
                                }
                            }

                            Brush brush2 = new SolidBrush(Color.Black);
                            // IsColor elements are drawn in red, the rest in black.
                            if (p.IsColor)
                            {
                                brush2 = new SolidBrush(Color.Red);
                            }

                            g.DrawString(p.Content, font, brush2, p.StartF.X, p.StartF.Y - index * PageBoundsHeight);
                            break;
                        case PrintType.LINE:
                            // A LINE element with content is drawn as regular-weight text; without
                            // content it becomes a 0.2 mm rule from Start to End.
                            if (!string.IsNullOrEmpty(p.Content))
                            {
                                font = new Font(FontName, p.Size > 0 ? p.Size : 8, FontStyle.Regular);
                                g.DrawString(p.Content, font, brush, p.Start.X, p.Start.Y - index * PageBoundsHeight);
                            }
                            else
                            {
                                g.DrawLine(pen, p.Start.X, p.Start.Y - index * PageBoundsHeight, p.End.X, p.End.Y - index * PageBoundsHeight);
                            }
                            break;
                        case PrintType.IMAGE:
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            // Image pixels are treated as hundredths of an inch and turned into
                            // millimetres; with ScalingImage the pixel size is first divided by 8,
                            // so an 800-pixel width gives 100 and then 25 mm.
                            g.DrawImage(p.image, p.Start.X, p.Start.Y - index * PageBoundsHeight, PrintInfo.Inch2MM(p.image.Width / (p.ScalingImage ? 8 : 1)), PrintInfo.Inch2MM(p.image.Height / (p.ScalingImage ? 8 : 1)));
                            break;
                        default:
                            break;
                    }

                    // The test uses Start.Y even for text placed by StartF. An element whose
                    // shifted Y still lies on the page counts as done. Otherwise it has just been
                    // drawn past the page edge, is not counted, and is drawn again on the next
                    // page: with a 200 mm page, an element at Y 210 is drawn at 210 on page 0 and
                    // at 10 on page 1.
                    if (p.Start.Y - index * PageBoundsHeight < PageBoundsHeight)
                    {
                        row++;                       
                    }
                    else
                    {
                        index++;
                        e.HasMorePages = true;
                        return;
                    }
                }
                // GetBitmap relies on index being back at 0 once a document has finished.
                e.HasMorePages = false;
                index = 0;
                row = 0;
            }

            // Reached only on the final page, since earlier pages return from inside the loop.
            Log.Write(LogType.DEVICE, PrinterName, "打印完成！共打印元素[" + (printInfos == null ? 0 : printInfos.Count).ToString() + "]项");
        }

        /// <summary>
        /// Joins elements that share one printed line into a single string, sorting the passed list
        /// by Start.X in place. The first element is padded from the left margin. Each later one is
        /// padded by the distance from the previous element's X, less the bytes the previous
        /// content already takes up.
        /// </summary>
        private string getCxtByMutiLine(List<PrintInfo> lst)
        {
            lst.Sort(delegate (PrintInfo a, PrintInfo b) { return a.Start.X - b.Start.X; });
            fillStartF(lst[0]);
            var cxt = getSpaceByInt("", lst[0].StartF.X, lst[0].Size, lst[0].Content) + lst[0].Content;
            for (int i = 1; i < lst.Count; i++)
            {
                fillStartF(lst[i - 1]);
                fillStartF(lst[i]);
                cxt = cxt + getSpaceByInt(lst[i - 1].Content, lst[i].StartF.X - lst[i - 1].StartF.X, lst[i - 1].Size, lst[i].Content) + lst[i].Content;
            }
            return cxt;
        }

        /// <summary>
        /// Returns padding spaces for an X offset in millimetres. With preceding text cxt, the
        /// count is (x + 1) * 2/3 * 8 / fontsize minus cxt's byte length in the system default
        /// encoding: x 29, size 8 and 2 bytes of cxt give 20 - 2 = 18 spaces. A negative count
        /// gives an empty string.
        /// </summary>
        private string getSpaceByInt(string cxt, float x, int fontsize, string cxt1 = "")
        {
            int i = System.Text.Encoding.Default.GetByteCount(cxt);
            int s = (int)((x + 1) * 2.0f / 3.0f * 8 / fontsize) - i;
            // With no preceding text, the size scaling is dropped. Sizes above 8 that are not a
            // multiple of 8 add spaces based on the byte length of the following text cxt1: size
            // 12 with 4 bytes gives (48 / 8 - 4) / 2 + 1 = 2 more.
            if (i == 0)
            {
                s = (int)((x + 1) * 2.0f / 3.0f);
                if (fontsize > 8 && fontsize % 8 > 0 && !string.IsNullOrEmpty(cxt1))
                {
                    var i1 = System.Text.Encoding.Default.GetByteCount(cxt1);
                    var si = (fontsize * i1 / (fontsize - fontsize % 8) - i1) / 2 + 1;
                    s = s + si;
                }
            }
            string str = "";
            while (s > 0)
            {
                str = str + " ";
                s--;
            }
            return str;
        }

        /// <summary>
        /// Copies Start into StartF only when StartF is exactly (0,0), so an explicitly set StartF
        /// is kept.
        /// </summary>
        private void fillStartF(PrintInfo p)
        {
            if (p.StartF.X == 0)
            {
                if (p.StartF.Y == 0)
                {
                    p.StartF = new PointF(p.Start.X, p.Start.Y);
                }
            }
        }

        /// <summary>
        /// Trailing spaces are removed first. For size 8 only, a line of exactly 47 bytes in the
        /// default encoding gets one more space inserted before its last space, making 48 bytes; if
        /// its only space is at the start, the line is left as is.
        /// </summary>
        private string checkSpaceCxt(string c, int fontsize)
        {
            var str= c.TrimEnd(' ');
            if (fontsize == 8)
            {
                if (System.Text.Encoding.Default.GetByteCount(str) == 47)
                {
                    var index = str.LastIndexOf(" ");
                    if (index > 0)
                    {
                        str = str.Insert(index, " ");
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Packs a colour as blue &lt;&lt; 16 | green &lt;&lt; 8 | red, so the low byte is the red
        /// channel.
        /// </summary>
        private int ParseRGB(Color color)
        {
            return (color.B << 16) | ((ushort)((color.G << 8) | color.R));
        }

        /// <summary>
        /// Builds a one-bit raster image: an 8-byte header followed by one bit per pixel, with rows
        /// padded to whole bytes. Width is capped at 2048 pixels; a 100-pixel width pads to 104 and
        /// gives 13 bytes per row.
        /// </summary>
        private byte[] genBitmapCode(Bitmap bm, bool doubleWidth, bool doubleHeight)
        {
            int width = bm.Width; 
            int height = bm.Height;
            if (width > 2048)
                width = 2048;
            int n3 = (width + 7) / 8 * 8;
            int n4 = height;
            int num5 = n3 / 8;
            // align_8的命令前缀
            byte[] arr = new byte[] { 29, 118, 48, 0, (byte)(num5 & 0xff), (byte)(num5 >> 8 & 0xff), (byte)(n4 & 0xff), (byte)(n4 >> 8 & 0xff) };
            byte[] arr2 = new byte[n4 * num5];
            // The header's fourth byte takes flag bits, 1 for double width and 2 for double
            // height; its last four bytes hold bytes per row and row count, low byte first.
            if (doubleWidth) { arr[3] |= 0x1; }
            if (doubleHeight) { arr[3] |= 0x2; }
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    // A pixel whose red value is below 128 counts as black. Pixel j sets bit 128
                    // >> (j % 8) of byte j / 8, so the leftmost pixel is the high bit, and padding
                    // bits stay 0.
                    if ((ParseRGB(bm.GetPixel(j, i)) & 0xff) < 128)
                    {
                        arr2[i * num5 + j / 8] |= (byte)(128 >> j % 8);
                    }
                }
            }
            byte[] destinationArray = new byte[arr.Length + arr2.Length];
            arr.CopyTo(destinationArray, 0);
            arr2.CopyTo(destinationArray, arr.Length);
            return destinationArray;
        }

        /// <summary>
        /// Sends the elements to a second native printer as text lines and bitmap files, opening
        /// the printer first and closing it at the end. Text positions become leading spaces
        /// computed by getSpaceByInt.
        /// </summary>
        public void ExecDrareVex()
        {
            DrareVexPrinter.OpenPrinter_stdcall();
            if (printInfos.Where(x => x.IsCmd).Any())
            {
                printInfos = printInfos.Where(x => x.IsCmd).ToList();
            }

            int cout = printInfos.Count;
            for (int i = 0; i < cout; i++)
            {
                var item = printInfos[i];
                string cxt = item.Content;
                // A zero size becomes 8 on the element itself. fontsize is the size divided by 8
                // with a floor of 1, so size 12 gives 1 and size 16 gives 2.
                if (item.Size == 0) item.Size = 8;
                uint fontsize = (uint)(item.Size / 8);
                fontsize = fontsize == 0 ? 1 : fontsize;
                switch (item.printType)
                {
                    case PrintType.TEXT:
                        {
                            if (i < cout - 1)
                            {
                                var y = item.Start.Y;
                                var size = item.Size;
                                // When the next element shares this Y and size, every element in
                                // the list with that Y and size is merged into one line. The loop
                                // then skips the merged count less one, which assumes those
                                // elements sit next to each other.
                                if (item.Start.Y == printInfos[i + 1].Start.Y && item.Size == printInfos[i + 1].Size)
                                {
                                    var pl = printInfos.FindAll(c => c.Start.Y == y && c.Size == size);
                                    cxt = getCxtByMutiLine(pl);
                                    i = i + pl.Count - 1;
                                }
                                else
                                {
                                    fillStartF(item);
                                    // A single element is padded by StartF.X divided by the size
                                    // multiple.
                                    cxt = getSpaceByInt("", item.StartF.X / fontsize, item.Size, cxt) + cxt;
                                }
                            }
                            else
                            {
                                fillStartF(item);
                                cxt = getSpaceByInt("", item.StartF.X / fontsize, item.Size, cxt) + cxt;
                            }
                            // Trailing spaces are trimmed and 47-byte size-8 lines are widened,
                            // then the line is printed at three times the element size.
                            cxt = checkSpaceCxt(cxt, item.Size);
                            DrareVexPrinter.PrintText_stdcall(cxt, item.Size * 3);
                            break;
                        }
                    case PrintType.LINE:
                        {
                            // A LINE element is padded only when its Start.X is positive; its
                            // Content, possibly empty, is printed as text.
                            if (item.Start.X > 0)
                            {
                                fillStartF(item);
                                cxt = getSpaceByInt("", item.StartF.X / fontsize, item.Size, cxt) + cxt;
                            }
                            DrareVexPrinter.PrintText_stdcall(cxt, item.Size * 3);
                            break;
                        }
                    case PrintType.NONE:
                        {
                            // NONE prints a blank line at the element's size.
                            DrareVexPrinter.PrintText_stdcall("  \r\n", item.Size * 3);
                            break;
                        }
                    case PrintType.IMAGE:
                        {
                            DrareVexPrinter.BeginPrint_stdcall(0);
                            //打印图片
                            string path = Environment.CurrentDirectory + "\\toledo\\freshwaypic_" + i + ".bmp";
                            using (Bitmap bitmap = new Bitmap((int)(item.image.Width * 1.8), (int)(item.image.Height * 1.8), PixelFormat.Format24bppRgb))
                            {
                                Graphics.FromImage(bitmap).DrawImage(item.image, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                                bitmap.Save(path, ImageFormat.Bmp);
                            }

                            DrareVexPrinter.PrintBitmapFile_stdcall(path, 0);
                            DrareVexPrinter.BeginPrint_stdcall(7);
                            break;
                        }
                }
            }

            // Closing codes follow the elements; code 8 is sent only when cutPape is set.
            DrareVexPrinter.BeginPrint_stdcall(0);
            DrareVexPrinter.BeginPrint_stdcall(4);
            if (cutPape)
            {
                DrareVexPrinter.BeginPrint_stdcall(8);
            }
            DrareVexPrinter.ClosePrinterEx_stdcall();
        }

        /// <summary>
        /// Returns the largest Start.Y among all elements plus 6, in the layout's millimetres; Exec
        /// compares it with 250 and GetBitmap sizes its image by it. Seeding with the last element
        /// requires a non-empty list.
        /// </summary>
        public int GetHeight()
        {
            int height = printInfos[printInfos.Count - 1].Start.Y;
            for (int i = 0; i < printInfos.Count; i++)
            {
                if (printInfos[i].Start.Y > height)
                {
                    height = printInfos[i].Start.Y;
                }
            }

            return height + 6;
        }

        // 1英寸= 25.4毫米
        public Bitmap GetBitmap(int maxWidth)
        {
            // Renders the layout into a white image instead of printing it, with maxWidth in
            // millimetres. Pixel sizes are hundredths of an inch scaled by 203/96, and the
            // resolution is set to 203 dpi, so millimetre drawing lands close to real size:
            // maxWidth 80 gives 169, then 665 pixels, about 83 mm at 203 dpi.
            const int dpi = 203;  // 为了是放大写字便于辩认
            const float ratio = (float)dpi / 96;  // 文字需要计算比率
            // Height is taken before command elements are filtered out, so it also covers them.
            var height = GetHeight();

            var bit = new Bitmap(PrintInfo.MM2Inch((int)(maxWidth * ratio)), PrintInfo.MM2Inch((int)(height * ratio)), PixelFormat.Format32bppArgb);
            bit.SetResolution(96 * ratio,96 * ratio);
            Graphics g = Graphics.FromImage(bit);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.Clear(Color.White);
            g.PageScale = 1.0f;
            g.PageUnit = GraphicsUnit.Millimeter;
            Brush brush = new SolidBrush(Color.Black);
            Pen pen = new Pen(Color.Black, 0.2f);
            pen.DashStyle = DashStyle.Solid;
            
            Font font = null;

            // As in the page handler, only non-command elements are drawn whenever any exist.
            if (printInfos.Where(x => !x.IsCmd).Any())
            {
                printInfos = printInfos.Where(x => !x.IsCmd).ToList();
            }

            if (printInfos != null && printInfos.Count > 0)
            {
                foreach (PrintInfo p in printInfos)
                {
                    switch (p.printType)
                    {
                        case PrintType.TEXT:
                            {
                                font = new Font(FontName, p.Size > 0 ? p.Size : 8, FontStyle.Bold);
                                // Text is bold in FontName; a YAHEI element switches to 宋体, and is
                                // bold only when its Bold flag is set.
                                if (p.FontType == FontType.YAHEI)
                                {
                                    font = new Font("宋体", p.Size > 0 ? p.Size : 8, p.Bold ? FontStyle.Bold : FontStyle.Regular);
                                }

                                if (p.StartF != null)
                                {
                                    if (p.StartF.X == 0)
                                    {
                                        if (p.StartF.Y == 0)
                                        {
                                            p.StartF = new PointF(p.Start.X, p.Start.Y);
                                        }
                                    }
                                }

                                // index is 0 here: it is reset after a printed document's
                                // last page.
                                g.DrawString(p.Content, font, brush, p.StartF.X, p.StartF.Y - index * PageBoundsHeight);
                            }

                            break;
                        case PrintType.LINE:
                            if (!string.IsNullOrEmpty(p.Content))
                            {
                                font = new Font(FontName, p.Size > 0 ? p.Size : 8, FontStyle.Regular);
                                if (p.FontType == FontType.YAHEI)
                                {
                                    font = new Font("宋体", p.Size > 0 ? p.Size : 8, p.Bold ? FontStyle.Bold : FontStyle.Regular);
                                }

                                g.DrawString(p.Content, font, brush, p.Start.X, p.Start.Y - index * PageBoundsHeight);
                            }
                            else
                            {
                                // Rules go straight from Start to End, with no page offset.
                                g.DrawLine(pen, p.Start, p.End);
                            }
                            break;
                        case PrintType.IMAGE:
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            // Images are sized as on paper but placed with no page offset.
                            g.DrawImage(p.image, p.Start.X, p.Start.Y, PrintInfo.Inch2MM(p.image.Width / (p.ScalingImage ? 8 : 1)), PrintInfo.Inch2MM(p.image.Height / (p.ScalingImage ? 8 : 1)));
                            break;
                        default:
                            break;
                    }
                }
            }

            // The Graphics is released here; the returned bitmap belongs to the caller.
            g.Dispose();
            return bit;
        }
    }
}
