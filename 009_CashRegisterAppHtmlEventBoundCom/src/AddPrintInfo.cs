/*
 * Builds positioned print entries (Common.Drivers.PrintInfo) for a receipt: text placed left,
 * centred or right, dashed separator lines, loaded images, QR codes and barcodes. Most builders
 * take the running vertical position startY by ref, place their entry at its current value and
 * then advance it. A caller lays out a receipt by calling them top to bottom with one shared
 * variable. Text width is estimated, not measured, as the byte count under Encoding.Default times
 * fontSizeHeight(size) / 2. Image builders draw bitmaps with System.Drawing and ZXing and return
 * null after logging if anything throws, and TxtToImage can collapse the tail of a job's entries
 * into one rendered bitmap.
 */
using ZXing;
using ZXing.QrCode.Internal;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// All members are static; apart from lineSpace, the only shared state is the image cache
    /// fields below.
    /// </summary>
    class AddPrintInfo
    {
        /// <summary>
        /// Spacing unit added into most startY advances, e.g. GetCenterPrint moves down 4 ×
        /// lineSpace; it is public and mutable, so changing it shifts every later layout.
        /// </summary>
        public static int lineSpace = 1;
        /// <summary>
        /// Cache for GetImage: the prepared bitmap for the url held in imageUrl, reused without
        /// reloading when the same url is requested again.
        /// </summary>
        private static Bitmap image = null;
        private static string imageUrl = string.Empty;
        /// <summary>
        /// Overwritten by GetQRCode on every call; the code is regenerated each time rather than
        /// taken from here.
        /// </summary>
        private static Bitmap qrimage = null;
        private static string qrimageUrl = string.Empty;

        /// <summary>
        /// 设置字体大小对应的一行高度
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static int fontSizeHeight(int size)
        {
            // Maps a font size to the line height used both for vertical advance and as the width
            // of two bytes of text. Sizes under 16 use size/2 − 1, e.g. 12 → 5; larger sizes use
            // size/3 + 1, e.g. 16 → 6 and 24 → 9. Integer division gives 0 for sizes 2 and 3 and
            // −1 for size 1, which is why GetLeftPrint replaces 0 with 1 and GetRightPrintList
            // replaces any value ≤ 0 with 1 before dividing.
            if (size < 16)
            {
                return size / 2 - 1;
            }
            else
            {
                return size / 3 + 1;
            }
        }
        /// <summary>
        /// 获取字符串长度
        /// </summary>
        /// <param name="content">长度字符串</param>
        /// <returns></returns>
        private static int getContentLength(string content)
        {
            // Width is counted in bytes of the system default encoding, so a character that
            // encodes to two bytes counts twice as wide as a one-byte character; every wrapping
            // limit in this class is in these byte units.
            return Encoding.Default.GetByteCount(content);
        }
        /// <summary>
        /// 图片打印指令组
        /// </summary>
        /// <param name="pxWidth"></param>
        /// <param name="url"></param>
        /// <param name="startY"></param>
        /// <returns></returns>
        public static Common.Drivers.PrintInfo GetImage(int pxWidth, string url, ref int startY)
        {
            // Usable width shrinks by one eighth, e.g. 80 becomes 70; the image is scaled to fit
            // pxWidth − 6 by 24, then centred on a canvas pxWidth wide, both sizes passed through
            // PrintInfo.MM2Inch.
            pxWidth = pxWidth - (pxWidth / 8);
            Common.Drivers.PrintInfo printInfo = new Common.Drivers.PrintInfo();
            int maxHeight = 24;
            int newStartY = startY;
            try
            {
                // Loading and resizing run only when the url differs from imageUrl; otherwise the
                // Bitmap from the previous call is returned again, so entries for the same url
                // share one instance.
                if (!url.Equals(imageUrl))
                {
                    PictureBox pictureBox = new PictureBox()
                    {
                        Size = new Size(pxWidth - 6, maxHeight),
                        SizeMode = PictureBoxSizeMode.Zoom,
                    };
                    // PictureBox.Load reads the image synchronously from the given path or URL; a
                    // failure throws and the catch turns it into null.
                    pictureBox.Load(url);
                    imageUrl = url;
                    image = resizeImage(pictureBox.Image, new Size(Common.Drivers.PrintInfo.MM2Inch(pxWidth - 6), Common.Drivers.PrintInfo.MM2Inch(maxHeight)));
                    image = toCenter(image, Common.Drivers.PrintInfo.MM2Inch(pxWidth), image.Height);
                    image.Tag = url;
                }

                int imgWidth = (image.Width * maxHeight / image.Height);

                // The entry keeps the incoming Y while startY moves down by 24 + 3 × lineSpace,
                // i.e. 27 with the default lineSpace of 1.
                startY = startY + (maxHeight + 3 * lineSpace);
                printInfo = new Common.Drivers.PrintInfo()
                {
                    printType = Common.Drivers.PrintType.Image,
                    image = image,
                    Start = new Point(0, newStartY),
                    Bold = false
                };
            }
            catch (Exception ex)
            {
                // Any failure, including a null url at the Equals call, is logged and reported as
                // null instead of rethrown, so callers need to check the result before adding it
                // to a job.
                Common.LogManager.Log.Write(Common.LogManager.LogType.Error, "GetImage", ex.ToString());
                return null;
            }

            return printInfo;
        }

        /// <summary>
        /// 生成二维码打印数据
        /// </summary>
        /// <param name="pxWidth"></param>
        /// <param name="url"></param>
        /// <param name="startY"></param>
        /// <returns></returns>
        public static Common.Drivers.PrintInfo GetQRCode(int pxWidth, string url, ref int startY, int mm = 35)
        {
            // Same one-eighth width reduction. startY is first pulled up by 1 so the code overlaps
            // the previous line slightly, then advanced by mm − 2, a net advance of mm − 3 (32 for
            // the default 35).
            pxWidth = pxWidth - (pxWidth / 8);
            startY = startY - 1;
            int newStartY = startY;
            Common.Drivers.PrintInfo printInfo = new Common.Drivers.PrintInfo();

            try
            {
                Dictionary<EncodeHintType, object> hashtable = new Dictionary<EncodeHintType, object>();
                // Error correction level M is passed through ZXing's hints. The matrix is
                // requested mm × mm after MM2Inch conversion, then centred horizontally on a
                // canvas pxWidth − 5 wide.
                hashtable.Add(EncodeHintType.ERROR_CORRECTION, ErrorCorrectionLevel.M);
                qrimage = toBitmap(new MultiFormatWriter().encode(url, BarcodeFormat.QR_CODE, Common.Drivers.PrintInfo.MM2Inch(mm), Common.Drivers.PrintInfo.MM2Inch(mm), hashtable));
                qrimage = toCenter(qrimage, Common.Drivers.PrintInfo.MM2Inch(pxWidth - 5), Common.Drivers.PrintInfo.MM2Inch(mm));
                qrimage.Tag = url;
                qrimageUrl = url;

                startY = startY + (mm - 2);
                printInfo = new Common.Drivers.PrintInfo()
                {
                    printType = Common.Drivers.PrintType.Image,
                    image = qrimage,
                    Start = new Point(0, newStartY),
                    Bold = false
                };
            }
            catch (Exception ex)
            {
                Common.LogManager.Log.Write(Common.LogManager.LogType.Error, "GetQRCode", ex.ToString());
                return null;
            }
            return printInfo;

        }

        public static Common.Drivers.PrintInfo GetVerticalBarCode(string barCode)
        {
            try
            {

                // EAN-13 is encoded at a requested 20 × 256, turned on its side by toRotateBitmap,
                // and composed by barCodeReset into a 34 × 120 bitmap with the digits beside the
                // bars. Any exception from encoding or drawing is logged and turned into null.
                Bitmap image = barCodeReset(toRotateBitmap(new MultiFormatWriter().encode(barCode, BarcodeFormat.EAN_13, 20, 256)), 20, 120, barCode, 14);

                // Start is fixed at (0, 0) and no startY is taken, so the caller has to position
                // this entry itself.
                return new Common.Drivers.PrintInfo()
                {
                    printType = Common.Drivers.PrintType.Image,
                    image = image,
                    Start = new Point(0, 0),
                    Bold = false
                };
            }
            catch (Exception ex)
            {

                Common.LogManager.Log.Write(Common.LogManager.LogType.Error, "GetVerticalBarCode", ex.ToString());
                return null;
            }
        }



        //13位格式化方法
        /// 把字符串补足12位后根据奇偶位计算校验位，格式化成13位
        public static string FomartBarCodeEAN_13(string orderNo)
        {
            // PadRight only lengthens: shorter input gets trailing zeros up to 12 characters,
            // while input of 12 or more characters is used whole and every character is summed.
            // Each character must be a digit, since Convert.ToInt32 throws on anything else.
            string ean13Temp = orderNo.PadRight(12, '0');//为了各个格式的要求，先12位
            int odd = 0;//奇数
            int even = 0;//偶数
            for (int i = 0; i < ean13Temp.Length; i++)
            {
                // Zero-based even indexes (1st, 3rd, … digit) go into even with weight 1 and odd
                // indexes into odd with weight 3; the check digit lifts the weighted sum to a
                // multiple of 10.
                if (i % 2 == 0)
                    even = even + Convert.ToInt32(ean13Temp[i].ToString());
                else
                    odd = odd + Convert.ToInt32(ean13Temp[i].ToString());
            }
            int valueEven = 3 * odd + even;
            // Example: "12345" pads to "123450000000"; even-index sum 1+3+5 = 9, odd-index sum 2+4
            // = 6, weighted 3×6 + 9 = 27, 10 − 7 = 3, result "1234500000003". A sum already
            // divisible by 10 yields 10 here, which the next check turns into 0.
            int valueEvenMod = 10 - valueEven % 10;
            if (valueEvenMod == 10)
                valueEvenMod = 0;
            return ean13Temp + valueEvenMod.ToString();//返回总共13位的字符串
        }
        /// <summary>
        /// 获取横向条码
        /// </summary>
        /// <param name="pxWidth"></param>
        /// <param name="orderNo"></param>
        /// <param name="startY"></param>
        /// <returns></returns>
        public static Common.Drivers.PrintInfo GetHorizontalBarCode(int pxWidth, string orderNo, ref int startY)
        {
            // startY is pulled up by 1, the entry is placed there, and startY then moves down 6, a
            // net advance of 5.
            pxWidth = pxWidth - (pxWidth / 8);
            startY = startY - 1;
            int newStartY = startY;
            try
            {
                // BarCode128 is configured with Height 80, Magnify 0 and a ValueFont, and its
                // image is centred on a canvas pxWidth wide and 10 high after MM2Inch conversion.
                var codeBmp = new PrintModelService.Components.BarCode128()
                {
                    Height = 80,
                    Magnify = 0,
                    ValueFont = new Font(Common.AppConfig.RenriTecConfig.zh("宋体"), 12)
                }.GetCodeImage(orderNo);

                Bitmap image = toCenter(codeBmp, Common.Drivers.PrintInfo.MM2Inch(pxWidth), Common.Drivers.PrintInfo.MM2Inch(10));

                startY = startY + 6;
                return new Common.Drivers.PrintInfo()
                {
                    printType = Common.Drivers.PrintType.Image,
                    image = image,
                    Start = new Point(0, newStartY),
                    Bold = false
                };
            }
            catch (Exception ex)
            {
                Common.LogManager.Log.Write(Common.LogManager.LogType.Error, "GetHorizontalBarCode", ex.ToString());
                return null;
            }
        }

        public static Common.Drivers.PrintInfo GetHorizontalBarCodeEx(int pxWidth, string barCode, ref int startY)
        {
            // Same placement arithmetic as GetHorizontalBarCode (net advance 5), but the Code 128
            // image comes from ZXing at a requested 20 × 256 through toBitmap, centred on a canvas
            // 6 high after MM2Inch; toCenter crops whatever falls outside that canvas.
            pxWidth = pxWidth - (pxWidth / 8);
            startY = startY - 1;
            int newStartY = startY;
            try
            {
                Bitmap image = toCenter(toBitmap(new MultiFormatWriter().encode(barCode, BarcodeFormat.CODE_128, 20, 256)), Common.Drivers.PrintInfo.MM2Inch(pxWidth), Common.Drivers.PrintInfo.MM2Inch(6));

                startY = startY + 6;
                return new Common.Drivers.PrintInfo()
                {
                    printType = Common.Drivers.PrintType.Image,
                    image = image,
                    Start = new Point(0, newStartY),
                    Bold = false
                };
            }
            catch (Exception ex)
            {
                Common.LogManager.Log.Write(Common.LogManager.LogType.Error, "GetHorizontalBarCodeEx", ex.ToString());
                return null;
            }

        }

        /// <summary>
        /// 生成居中打印指令组
        /// </summary>
        /// <param name="maxWidth"></param>
        /// <param name="cxt"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Common.Drivers.PrintInfo GetCenterPrint(int maxWidth, string cxt, int size, bool bold, ref int startY)
        {
            // Eight units come off the width, and text width is estimated as bytes ×
            // fontSizeHeight / 2. Example: width 80, "TOTAL" at size 12 → 5 × 5 / 2 = 12, x = (72
            // − 12) / 2 = 30. Text wider than the area starts at x = 0 instead of a negative
            // position.
            maxWidth = maxWidth - 8;
            int cxtLength = getContentLength(cxt) * fontSizeHeight(size) / 2;
            int x = (maxWidth - cxtLength) / 2;
            if (x <= 0)
                x = 0;
            int newStartY = startY;
            // The advance is a fixed 4 × lineSpace whatever the font size; GetCenterPrintEx adds a
            // size-dependent gap on top.
            startY = startY + 4 * lineSpace;

            return new Common.Drivers.PrintInfo()
            {
                printType = Common.Drivers.PrintType.Print,
                Size = size,
                Content = cxt,
                Start = new Point(x, newStartY),
                Bold = bold
            };
        }

        /// <summary>
        /// 扩展版居中指令，解决超长截取如超长
        /// </summary>
        /// <param name="mmPoint"></param>
        /// <param name="maxWidth"></param>
        /// <param name="cxt"></param>
        /// <param name="size"></param>
        /// <param name="bold"></param>
        /// <param name="startY"></param>
        /// <returns></returns>
        public static List<Common.Drivers.PrintInfo> GetCenterPrintEx(Point mmPoint, int maxWidth, string cxt, int size, bool bold, ref int startY)
        {
            // Splits text into centred lines of at most MaxCxtLength bytes, each built by
            // GetCenterPrint, which receives the width with the 8 added back because it subtracts
            // 8 itself. Example: width 80, size 12 → 72 / 5 × 2 = 28 bytes per line.
            maxWidth = maxWidth - 8;
            int x = mmPoint.X;
            int y = startY + mmPoint.Y;
            int MaxCxtLength = (maxWidth) / fontSizeHeight(size) * 2;
            int cxtLength = getContentLength(cxt);
            int margeY = GetMarginYForFontSize(size);

            List<Common.Drivers.PrintInfo> printInfos = new List<Common.Drivers.PrintInfo>();

            while (cxtLength > MaxCxtLength)
            {
                int index = getIndexByCxt(cxt, MaxCxtLength);
                // getIndexByCxt returns 0 when even the first character reaches the limit; forcing
                // 1 makes each pass remove at least one character, so the loop always ends.
                if (index == 0)
                {
                    index = 1;
                }
                string str = cxt.Substring(0, index);
                printInfos.Add(GetCenterPrint(maxWidth + 8, str, size, bold, ref startY));
                cxt = cxt.Substring(index);
                cxtLength = getContentLength(cxt);

                y = y + margeY * lineSpace;
                // Each wrapped line advances startY by 4 × lineSpace inside GetCenterPrint plus
                // margeY × lineSpace here, e.g. 6 in total at size 12.
                startY = startY + margeY * lineSpace;

            }
            // The remainder, or the whole text when it fitted, becomes the last line; empty input
            // produces no entries and leaves startY unchanged.
            if (!string.IsNullOrEmpty(cxt))
            {
                printInfos.Add(GetCenterPrint(maxWidth + 8, cxt, size, bold, ref startY));
                startY = startY + margeY * lineSpace;
            }
            return printInfos;
        }

        private static int GetMarginYForFontSize(int size)
        {
            // Extra gap per centred line: 4 above size 20, 3 for sizes 15–20, 2 otherwise,
            // multiplied by lineSpace in the callers.
            if (size > 20)
            {
                return 4;
            }
            else if (size > 14)
            {
                return 3;
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// 生成左侧打印指令
        /// </summary>
        /// <param name="mmPoint"></param>
        /// <param name="maxWidth"></param>
        /// <param name="cxt"></param>
        /// <param name="size"></param>
        /// <param name="bold"></param>
        /// <param name="startY"></param>
        /// <returns></returns>
        public static List<Common.Drivers.PrintInfo> GetLeftPrint(Point mmPoint, int maxWidth, string cxt, int size, bool bold, ref int startY)
        {
            // For 58-wide paper three units are reserved first, then maxWidth / size / 2 more,
            // e.g. 80 at size 12 → 80 − 3 = 77.
            if (maxWidth == 58)
            {
                maxWidth = maxWidth - 3;
            }
            maxWidth = maxWidth - (maxWidth / size / 2);
            int x = mmPoint.X;
            // mmPoint.Y offsets only the printed lines; startY advances from its own value, so the
            // offset does not carry into later entries.
            int y = startY + mmPoint.Y;
            int tempFontH = fontSizeHeight(size);
            if (tempFontH == 0)
                tempFontH = 1;
            // Bytes per line = (available width − mmPoint.X) / line height × 2, e.g. (77 − 0) / 5
            // × 2 = 30.
            int MaxCxtLength = (maxWidth - mmPoint.X) / tempFontH * 2;
            int cxtLength = getContentLength(cxt);

            List<Common.Drivers.PrintInfo> printInfos = new List<Common.Drivers.PrintInfo>();

            while (cxtLength > MaxCxtLength)
            {
                int index = getIndexByCxt(cxt, MaxCxtLength);
                // When not even one character fits, wrapping stops and everything left is emitted
                // as a single final line, however long.
                if (index == 0)
                    break;
                string firstStr = cxt.Substring(0, index);
                Common.Drivers.PrintInfo printInfo = new Common.Drivers.PrintInfo()
                {
                    printType = Common.Drivers.PrintType.Print,
                    Start = new Point(x, y),
                    Content = firstStr,
                    Size = size,
                    Bold = bold
                };
                printInfos.Add(printInfo);
                cxt = cxt.Substring(index);
                cxtLength = getContentLength(cxt);

                y = y + fontSizeHeight(size);
                // Wrapped lines step down one line height with no lineSpace; only the final line
                // adds lineSpace, so three lines at size 12 advance startY by 5 + 5 + 6 = 16.
                startY = startY + fontSizeHeight(size);

            }
            // Empty text produces no entries and leaves startY unchanged.
            if (!string.IsNullOrEmpty(cxt))
            {
                printInfos.Add(new Common.Drivers.PrintInfo()
                {
                    printType = Common.Drivers.PrintType.Print,
                    Start = new Point(x, y),
                    Content = cxt,
                    Size = size,
                    Bold = bold
                });
                startY = startY + fontSizeHeight(size) + lineSpace;
            }
            return printInfos;

        }
        /// <summary>
        /// 生成右侧打印指令组
        /// </summary>
        /// <param name="mmPoint"></param>
        /// <param name="maxWidth"></param>
        /// <param name="cxt"></param>
        /// <param name="size"></param>
        /// <param name="bold"></param>
        /// <param name="startY"></param>
        /// <returns></returns>
        public static Common.Drivers.PrintInfo GetRightPrint(Point mmPoint, int maxWidth, string cxt, int size, bool bold, ref int startY)
        {
            // Paper-specific trims for 80 and 58 come before the general reduction of maxWidth /
            // size, e.g. 80 at size 12 → 79 − 6 = 73, and 58 → 52 − 4 = 48.
            if (maxWidth == 80)
            {
                //80MM宽度末尾对齐会超出，所以减去一个控制
                maxWidth = maxWidth - 1;
            }
            if (maxWidth == 58)
            {
                maxWidth = 58 - 6;
            }
            maxWidth = maxWidth - (maxWidth / size);
            int cxtLength = getContentLength(cxt) * fontSizeHeight(size) / 2;
            // The estimated width is subtracted from the adjusted right edge and mmPoint.X moves
            // the text further left. Example: "TOTAL" at size 12 on 80 → 73 − 12 − 0 = 61. No
            // clamp is applied, so very long text gets a negative x.
            int x = maxWidth - cxtLength - mmPoint.X;
            int newStartY = startY;
            // The advance is one line height plus lineSpace, 6 at size 12; mmPoint.Y plays no part
            // here.
            startY = startY + (fontSizeHeight(size) + lineSpace);

            return new Common.Drivers.PrintInfo()
            {
                printType = Common.Drivers.PrintType.Print,
                Size = size,
                Content = cxt,
                Start = new Point(x, newStartY),
                Bold = bold
            };
        }

        /// <summary>
        /// 生成右侧打印组（溢出换行补偿）
        /// </summary>
        /// <param name="mmPoint"></param>
        /// <param name="maxWidth"></param>
        /// <param name="cxt"></param>
        /// <param name="size"></param>
        /// <param name="bold"></param>
        /// <param name="startY"></param>
        /// <returns></returns>
        public static List<Common.Drivers.PrintInfo> GetRightPrintList(Point mmPoint, int maxWidth, string cxt, int size, bool bold, ref int startY)
        {
            // Width and per-line byte limit are computed exactly as in GetLeftPrint, so both wrap
            // at the same byte count.
            if (maxWidth == 58)
            {
                maxWidth = maxWidth - 3;
            }

            maxWidth = maxWidth - (maxWidth / size / 2);
            int x = mmPoint.X;
            int y = startY + mmPoint.Y;

            int tempFontH = fontSizeHeight(size);
            if (tempFontH <= 0)
                tempFontH = 1;

            int MaxCxtLength = (maxWidth - mmPoint.X) / tempFontH * 2;
            int cxtLength = getContentLength(cxt);

            List<Common.Drivers.PrintInfo> printInfos = new List<Common.Drivers.PrintInfo>();

            // Text strictly under the limit becomes one entry right-aligned to maxWidth at startY;
            // mmPoint is ignored on this path.
            if (cxtLength < MaxCxtLength)
            {
                int rightWidth = getContentLength(cxt) * fontSizeHeight(size) / 2;
                x = maxWidth - rightWidth;
                y = startY;
                printInfos.Add(new Common.Drivers.PrintInfo()
                {
                    printType = Common.Drivers.PrintType.Print,
                    Start = new Point(x, y),
                    Content = cxt,
                    Size = size,
                    Bold = bold
                });
                startY = startY + fontSizeHeight(size) + lineSpace;
                return printInfos;
            }

            while (cxtLength > MaxCxtLength)
            {
                // Each wrapped chunk is right-aligned by its own estimated width, so lines of
                // different byte lengths end at the same edge.
                int index = getIndexByCxt(cxt, MaxCxtLength);
                if (index == 0)
                    break;
                string firstStr = cxt.Substring(0, index);
                int newFirstWidth = getContentLength(firstStr) * fontSizeHeight(size) / 2;
                x = maxWidth - newFirstWidth;
                // y is reset from startY on each pass, so mmPoint.Y does not apply to wrapped
                // lines.
                y = startY;
                Common.Drivers.PrintInfo printInfo = new Common.Drivers.PrintInfo()
                {
                    printType = Common.Drivers.PrintType.Print,
                    Start = new Point(x, y),
                    Content = firstStr,
                    Size = size,
                    Bold = bold
                };
                printInfos.Add(printInfo);
                cxt = cxt.Substring(index);
                cxtLength = getContentLength(cxt);

                y = y + fontSizeHeight(size);
                startY = startY + fontSizeHeight(size);

            }
            // The last piece reuses the x of the last wrapped chunk, so it starts at that chunk's
            // left edge instead of being right-aligned by its own width; if the loop body never
            // ran, it keeps mmPoint.X and startY + mmPoint.Y.
            if (!string.IsNullOrEmpty(cxt))
            {
                printInfos.Add(new Common.Drivers.PrintInfo()
                {
                    printType = Common.Drivers.PrintType.Print,
                    Start = new Point(x, y),
                    Content = cxt,
                    Size = size,
                    Bold = bold
                });
                startY = startY + fontSizeHeight(size) + lineSpace;
            }
            return printInfos;

        }
        /// <summary>
        /// 生成分割线指令组
        /// </summary>
        /// <param name="mmPoint"></param>
        /// <param name="maxWidth"></param>
        /// <param name="cxt"></param>
        /// <param name="size"></param>
        /// <param name="bold"></param>
        /// <param name="startY"></param>
        /// <returns></returns>
        public static Common.Drivers.PrintInfo GetLine(Point mmPoint, int maxWidth, string cxt, int size, bool bold, ref int startY)
        {
            // The Y is read before startY advances by one line height plus lineSpace; the line is
            // placed half a line height below that Y.
            if (maxWidth == 58)
            {
                maxWidth = maxWidth - 3;
            }
            int x = mmPoint.X;
            int y = startY + mmPoint.Y;

            startY = startY + (fontSizeHeight(size) + lineSpace);
            // The dashes fill the same byte budget as wrapped text: width 80, size 12, X 0 → 80 /
            // 5 × 2 = 32. With no text each side gets getLineByLength(16) = 14 dashes; with "END"
            // each side gets getLineByLength(14) = 12, and one extra dash covers the odd length,
            // 28 characters either way.
            int MaxCxtLength = (maxWidth - mmPoint.X) / fontSizeHeight(size) * 2;
            int cxtLength = 0;
            if (!string.IsNullOrEmpty(cxt))
                cxtLength = getContentLength(cxt);

            // Both the dash text and Start/End points are set; CreateBitmapByPrintInfos draws Line
            // entries from Content. Bold is always false whatever is passed in.
            return new Common.Drivers.PrintInfo()
            {
                Bold = false,
                printType = Common.Drivers.PrintType.Line,
                Start = new Point(x, y + (fontSizeHeight(size) / 2)),
                End = new Point(maxWidth - x, y + (fontSizeHeight(size) / 2)),
                Content = getLineByLength((MaxCxtLength - cxtLength) / 2) + cxt + getLineByLength((MaxCxtLength - cxtLength) / 2) + (cxtLength % 2 == 1 ? "-" : ""),
                Size = size
            };
        }
        /// <summary>
        /// 生成padding分割线指令组
        /// </summary>
        /// <param name="mmPoint"></param>
        /// <param name="maxWidth"></param>
        /// <param name="cxt"></param>
        /// <param name="size"></param>
        /// <param name="bold"></param>
        /// <param name="startY"></param>
        /// <returns></returns>
        public static Common.Drivers.PrintInfo GetCenterLine(Point mmPoint, int maxWidth, int cxtWidth, string cxt, int size, bool bold, ref int startY)
        {
            // Builds the dashed text with GetLine at cxtWidth, which also advances startY, then
            // re-centres it within maxWidth − maxWidth / size. Example: maxWidth 80, size 12 → 74;
            // a 28-character line is 28 × 5 / 2 = 70 wide, so it starts at (74 − 70) / 2 = 2. End
            // keeps GetLine's value.
            Common.Drivers.PrintInfo measureInfo = GetLine(mmPoint, cxtWidth, cxt, size, bold, ref startY);
            maxWidth = maxWidth - (maxWidth / size);
            int contextWidth = getContentLength(measureInfo.Content) * fontSizeHeight(size) / 2;

            int leftWidth = (maxWidth - contextWidth) / 2;

            measureInfo.Start = new Point(leftWidth, measureInfo.Start.Y);
            return measureInfo;
        }

        /// <summary>
        /// 获取要打印的行字符的下标
        /// </summary>
        /// <param name="cxt"></param>
        /// <param name="maxCxtLength"></param>
        /// <returns></returns>
        private static int getIndexByCxt(string cxt, int maxCxtLength)
        {
            // Grows a prefix one character at a time until its byte count reaches maxCxtLength,
            // and returns the length of the longest prefix still below it. Example: single-byte
            // text with limit 28 stops at the 28-character prefix and returns 27. The text must be
            // longer than the limit, as the callers' loops ensure, or Substring runs past the end
            // and throws; a first character that alone reaches the limit gives 0.
            int index = 0;
            string str = cxt.Substring(0, index + 1);
            while (getContentLength(str) < maxCxtLength)
            {
                index++;
                str = cxt.Substring(0, index + 1);
            }
            return index;
        }

        /// <summary>
        /// 生成指定长度的“-”分割线
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        private static string getLineByLength(int len)
        {
            // Returns len − 2 dashes, so any len of 2 or less gives an empty string; e.g. 16 → 14
            // dashes.
            int length = len - 2;
            string line = "";
            while (length > 0)
            {
                line += "-";
                length--;
            }
            return line;
        }

        /// <summary>    

        /// 生成缩略图

        /// <param name="imgToResize">原图片</param>

        /// <param name="size">目标大小</param>

        /// <returns></returns>
        private static Bitmap resizeImage(Image imgToResize, Size size)
        {
            // Scales uniformly by the smaller of the width and height ratios, so the result fits
            // inside size with its aspect kept. Example: 400 × 100 into 500 × 150 gives ratios
            // 1.25 and 1.5; 1.25 is used, giving 500 × 125.
            int sourceWidth = imgToResize.Width;

            int sourceHeight = imgToResize.Height;

            float nPercent = 0;

            float nPercentW = 0;

            float nPercentH = 0;

            nPercentW = ((float)size.Width / (float)sourceWidth);

            nPercentH = ((float)size.Height / (float)sourceHeight);

            if (nPercentH < nPercentW)
            {

                nPercent = nPercentH;

            }
            else
            {

                nPercent = nPercentW;

            }

            int destWidth = (int)(sourceWidth * nPercent);

            int destHeight = (int)(sourceHeight * nPercent);

            Bitmap bmhd = new Bitmap(destWidth, destHeight);

            Graphics g = Graphics.FromImage(bmhd);

            // Nearest-neighbour sampling keeps hard black and white edges instead of blending in
            // greys.
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);

            g.Dispose();

            return bmhd;

        }
        /// <summary>
        /// 图片居中
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="maxWidth"></param>
        /// <param name="maxHeight"></param>
        /// <returns></returns>
        private static Bitmap toCenter(Bitmap bitmap, int maxWidth, int maxHeight)
        {
            // Paints a white canvas of the given size and draws the bitmap centred horizontally
            // but only a quarter of the spare height from the top; a source larger than the canvas
            // gets negative offsets and is cropped.
            Bitmap bitmapCover = new Bitmap(maxWidth, maxHeight);
            Graphics g = Graphics.FromImage(bitmapCover);

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.Clear(Color.White);
            g.DrawImage(bitmap,
                new Rectangle((maxWidth - bitmap.Width) / 2, (maxHeight - bitmap.Height) / 4, bitmap.Width, bitmap.Height),
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                GraphicsUnit.Pixel);
            g.Dispose();
            return bitmapCover;
        }
        /// <summary>
        /// 将二维码转换成位图
        /// </summary>
        /// <param name="matrix">二维码对象</param>
        /// <returns></returns>
        private static Bitmap toBitmap(ZXing.Common.BitMatrix matrix)
        {
            int width = matrix.Width;
            int height = matrix.Height;
            // One pixel per matrix cell; false cells are painted black and true cells white, the
            // opposite mapping from toRotateBitmap.
            Bitmap bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    //黑色方块 为 -1 ，（BarcodeWriter 默认黑为0， 黑白反向） SetPixel第三个参数为 颜色color，	获取指定像素的颜色。
                    bmp.SetPixel(x, y, !matrix[x, y] ? ColorTranslator.FromHtml("0xFF000000") : ColorTranslator.FromHtml("0xFFFFFFFF"));
                }

            }
            return bmp;
        }
        /// <summary>
        /// 打印横向条形码
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        private static Bitmap toRotateBitmap(ZXing.Common.BitMatrix matrix)
        {
            int width = matrix.Width;
            int height = matrix.Height;
            // Transposes the matrix: cell (x, y) becomes pixel (y, x), so the output is height
            // wide and width tall and vertical bars become horizontal ones. True cells are black
            // here.
            Bitmap bmp = new Bitmap(height, width, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    //黑色方块 为 -1 ，（BarcodeWriter 默认黑为0， 黑白反向） SetPixel第三个参数为 颜色color，	获取指定像素的颜色。
                    bmp.SetPixel(y, x, matrix[x, y] ? ColorTranslator.FromHtml("0xFF000000") : ColorTranslator.FromHtml("0xFFFFFFFF"));
                }
            }
            return bmp;
        }

        /// <summary>
        /// 条形码重制
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="maxWidth"></param>
        /// <param name="maxHeight"></param>
        /// <param name="barCode"></param>
        /// <param name="barCodeWidth"></param>
        /// <returns></returns>
        private static Bitmap barCodeReset(Bitmap bitmap, int maxWidth, int maxHeight, string barCode, int barCodeWidth)
        {
            // A square of side bitmap.Height receives the code text in a 6-point font, offset
            // (Height − 100) / 2 from the left.
            Bitmap barCodeBitmap = new Bitmap(bitmap.Height, bitmap.Height);
            Graphics grographics = Graphics.FromImage(barCodeBitmap);
            grographics.DrawString(barCode, new Font(Common.AppConfig.RenriTecConfig.zh("宋体"), 6), new SolidBrush(Color.Black), new Point((bitmap.Height - 100) / 2, 0));
            grographics.Dispose();

            // The output is maxWidth + barCodeWidth wide (34 × 120 for GetVerticalBarCode's
            // values); the leftmost maxWidth columns of the bars are drawn vertically centred, and
            // the leftmost barCodeWidth × maxHeight part of the text square fills the strip to
            // their right.
            Bitmap bitmapCover = new Bitmap(maxWidth + barCodeWidth, maxHeight);
            Graphics g = Graphics.FromImage(bitmapCover);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.Clear(Color.White);
            g.DrawImage(bitmap, new Rectangle(0, (maxHeight - bitmap.Height) / 2, maxWidth, bitmap.Height), new Rectangle(0, 0, maxWidth, bitmap.Height), GraphicsUnit.Pixel);
            g.DrawImage(barCodeBitmap, new Rectangle(maxWidth, 0, barCodeWidth, maxHeight), new Rectangle(0, 0, barCodeWidth, maxHeight), GraphicsUnit.Pixel);
            g.Dispose();
            return bitmapCover;
        }
        /// <summary>
        /// 旋转图
        /// </summary>
        /// <param name="b"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        private static Bitmap rotateImg(Bitmap b, int angle)
        {
            // Sizes a canvas to the bounding box of the image rotated by angle degrees, then
            // rotates about the image's centre. Example: at 90°, cos ≈ 0 and sin = 1, so W =
            // height and H = width. The modulo keeps the sign, so negative angles rotate the other
            // way.
            angle = angle % 360;

            double radian = angle * Math.PI / 180.0;
            double cos = Math.Cos(radian);
            double sin = Math.Sin(radian);

            int width = b.Width;
            int height = b.Height;
            int W = (int)(Math.Max(Math.Abs(width * cos - height * sin), Math.Abs(width * cos + height * sin)));
            int H = (int)(Math.Max(Math.Abs(width * sin - height * cos), Math.Abs(width * sin + height * cos)));
            Bitmap bitMap = new Bitmap(W, H);
            Graphics g = Graphics.FromImage(bitMap);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            Point o = new Point((W - width) / 2, (H - height) / 2);
            Rectangle rect = new Rectangle(o.X, o.Y, width, height);

            Point origin = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);

            // Translate to the centre, rotate, translate back; this order makes the rotation pivot
            // on the image centre instead of the top-left corner.
            g.TranslateTransform(origin.X, origin.Y);
            g.RotateTransform(angle);

            g.TranslateTransform(-origin.X, -origin.Y);

            g.DrawImage(b, rect);

            g.ResetTransform();

            g.Save();
            g.Dispose();
            return bitMap;
        }

        /// <summary>
        /// 将从sIdx开始的打印指令绘制成一张图片，并替换成图片打印指令
        /// </summary>
        /// <param name="printJob"></param>
        /// <param name="maxWidth">最大宽度</param>
        public static void TxtToImage(int maxWidth, Common.Drivers.PrintJob printJob, int sIdx, ref int curY)
        {
            // Nothing happens when the list is null or has no entry at sIdx, and curY is then left
            // unchanged.
            if (printJob.printInfos == null || printJob.printInfos.Count <= sIdx)
                return;

            maxWidth = maxWidth - 6;
            //构建位图
            Bitmap image = CreateBitmapByPrintInfos(maxWidth, printJob.printInfos, sIdx);
            image.Tag = "TxtToImage";
            // The replacement image takes the first removed entry's Y plus lineSpace, and curY
            // moves down only 2, not by the image's height.
            var shiftDestance = printJob.printInfos[sIdx].Start.Y + lineSpace;
            printJob.printInfos.RemoveRange(sIdx, printJob.printInfos.Count - sIdx);
            printJob.printInfos.Add(new Common.Drivers.PrintInfo()
            {
                printType = Common.Drivers.PrintType.Image,
                image = image,
                Start = new Point(0, shiftDestance),
                Bold = false
            });
            curY = curY + 2;

        }


        /// <summary>
        /// 绘制位图
        /// </summary>
        /// <param name="maxWidth"></param>
        /// <param name="printInfos"></param>
        /// <returns></returns>
        private static Bitmap CreateBitmapByPrintInfos(int maxWidth, List<Common.Drivers.PrintInfo> printInfos, int sIdx)
        {
            // Height spans from entry sIdx's Y to the last entry's Y plus 6, so the last entry is
            // taken as the lowest; width and height both go through MM2Inch.
            int distance = printInfos[printInfos.Count - 1].Start.Y - printInfos[sIdx].Start.Y + 6;

            Bitmap image = new Bitmap(Common.Drivers.PrintInfo.MM2Inch(maxWidth), Common.Drivers.PrintInfo.MM2Inch(distance), System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            // With 203 dpi and PageUnit in millimetres, drawing coordinates below are millimetres,
            // about 8 pixels each.
            image.SetResolution(203, 203);
            Graphics g = Graphics.FromImage(image);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.Clear(Color.White);
            g.PageScale = 1;
            g.PageUnit = GraphicsUnit.Millimeter;

            Brush brush = new SolidBrush(Color.Black);
            for (int i = sIdx; i < printInfos.Count; i++)
            {
                var printInfo = printInfos[i];
                switch (printInfo.printType)
                {
                    case Common.Drivers.PrintType.Print:

                        // Text x is derived from the stored Start.X: half of it minus a quarter of
                        // the estimated width, clamped at 0. Example: Start.X 30, 5 bytes at size
                        // 12 → 15 − 25 / 8 = 12. Y is the offset from entry sIdx, and the font is
                        // size / 1.33, or 8 when size is not positive.
                        var dx = printInfo.Start.X / 2 - getContentLength(printInfo.Content) * fontSizeHeight(printInfo.Size) / 8;
                        if (dx < 0) dx = 0;

                        g.DrawString(printInfo.Content,
                            new Font(Common.AppConfig.RenriTecConfig.zh("黑体"), printInfo.Size > 0 ? printInfo.Size / 1.33f : 8, FontStyle.Regular),
                            brush, dx,
                            printInfo.Start.Y - printInfos[sIdx].Start.Y); continue;
                    // Line entries are drawn as their dash text at half their Start.X; Start.Y and
                    // End are not used for the drawing position beyond the Y offset.
                    case Common.Drivers.PrintType.Line:
                        {
                            g.DrawString(printInfo.Content,
                                     new Font(Common.AppConfig.RenriTecConfig.zh("宋体"), printInfo.Size > 0 ? printInfo.Size / 1.33f : 8, FontStyle.Regular),
                                     brush, printInfo.Start.X / 2,
                                     printInfo.Start.Y - printInfos[sIdx].Start.Y); continue;
                        }
                    // Images use half of both X and the relative Y, while text uses the relative Y
                    // unchanged; entries of any other printType are skipped.
                    case Common.Drivers.PrintType.Image:
                        {
                            g.DrawImage(printInfo.image,
                                new PointF(printInfo.Start.X / 2, (printInfo.Start.Y - printInfos[sIdx].Start.Y) / 2)); continue;
                        }
                    default: continue;
                }

            }
            g.Dispose();
            return image;

        }
        /// <summary>
        /// 纵向放大
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        private static Bitmap toDHeight(Bitmap bitmap)
        {
            // Stretches the bitmap to twice its height with nearest-neighbour sampling, keeping
            // the width.
            Bitmap bitmapCover = new Bitmap(bitmap.Width, bitmap.Height * 2);
            Graphics g = Graphics.FromImage(bitmapCover);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.Clear(Color.White);
            g.DrawImage(bitmap, new Rectangle(0, 0, bitmapCover.Width, bitmapCover.Height), new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
            g.Dispose();
            return bitmapCover;
        }
    }
}
