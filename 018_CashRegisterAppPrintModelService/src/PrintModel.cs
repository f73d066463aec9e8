/*
 * Lays out one print-template element as a list of PrintInfo draw commands and moves a running
 * vertical offset. Exec is the entry point: it sends image elements to ExecImage, elements with
 * child rows to ExecSubModels, and wraps plain text itself. Every path takes the offset h by ref,
 * so each later element is placed below the space used by earlier ones. Template positions (X, Y,
 * MaxWidth, Height) are in hundredths of an inch and become millimetres through Inch2MM or
 * Inch2MM_F, while StrWidth and StrIndex measure and split text. The static bitmap helpers build
 * pictures, QR codes, barcodes and grids, and TxtToImage can collapse a run of text entries into
 * one image.
 */
namespace CashRegisterApp.PrintModelService.Components
{
    using CashRegisterApp.Common.AppConfig;
    using CashRegisterApp.Common.DataAccess;
    using CashRegisterApp.Common.Drivers;
    using CashRegisterApp.Common.LogManager;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Each instance is one template element. Child elements in SubModels act as the columns of a
    /// repeated row, and SubModelsContexts supplies one array of key/value pairs per row.
    /// </summary>
    public class PrintModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Elements that are not custom text give their line back in Exec when their text is empty;
        /// custom-text elements keep it.
        /// </summary>
        public bool IsCustomTxt { get; set; }

        /// <summary>
        /// When true, printed positions use Y plus only the element's own line offsets, dropping
        /// the offset that was accumulated before Exec was called.
        /// </summary>
        public bool IsFixed { get; set; }

        /// <summary>
        /// When true, Exec restores h after printing, so the text takes no vertical space.
        /// ExecImage then neither gives back the reserved height nor, unless UnEdit is set, adds h
        /// to a picture's position.
        /// </summary>
        public bool WrapH0 { get; set; }

        /// <summary>
        /// Only read for sub models: ExecSubModels skips columns whose Show is false.
        /// </summary>
        public bool Show { get; set; }

        /// <summary>
        /// For sub models, the part before any '[' becomes a prefix of the value. For grid images
        /// it is the title text, and on each sub model it is that cell's text.
        /// </summary>
        public string ShowTxt { get; set; }

        public string DispalyTxt { get; set; }

        public int TabIndex { get; set; }

        /// <summary>
        /// When true, a picture is padded to its full box and placed with the running offset even
        /// when WrapH0 is set.
        /// </summary>
        public bool UnEdit { get; set; }

        public int UnEditState { get; set; }

        // UnEditState 0 (Hide) locks nothing: the template editor lets the text be changed.
        public static class UnEditStateType { public const int Hide = 0; }

        public bool IsImage { get; set; }

        /// <summary>
        /// Chooses the image kind in ExecImage: 0 is a picture, 1 a QR code, any value whose
        /// decimal digits start with 3 a grid, and anything else a barcode.
        /// </summary>
        public int ImageType { get; set; }

        /// <summary>
        /// Reserved height in hundredths of an inch; the image paths give the unused part of it
        /// back to h.
        /// </summary>
        public int Height { get; set; }

        public string UnitName { get; set; }

        /// <summary>
        /// Left edge in hundredths of an inch; for grid sub models it is a column index instead.
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Top edge in hundredths of an inch. For sub models it is added to the parent's Y, and for
        /// grid sub models it is a row index.
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// The text to print, or for images the picture path or URL, the QR or barcode content, or
        /// the text printed under a grid.
        /// </summary>
        public string Context { get; set; }

        public int FontSize { get; set; }

        /// <summary>
        /// Width used for wrapping and alignment, in the same units as X and as StrWidth's result.
        /// </summary>
        public int MaxWidth { get; set; }

        public PrintTextAlign TextAlign { get; set; }

        /// <summary>
        /// Sub models print with the parent's FontType and Bold, not their own.
        /// </summary>
        public FontType FontType { get; set; }

        public bool Bold { get; set; }

        /// <summary>
        /// Copied to PrintInfo.DHeight; TxtToImage doubles the image height when the first
        /// rasterized entry has it set.
        /// </summary>
        public bool DoubleHeight { get; set; }

        public int PhoneHide { get; set; }

        public List<PrintModel> SubModels { get; set; }

        public List<SubModelData[]> SubModelsContexts { get; set; }

        public bool IsProps { get; set; }

        /// <summary>
        /// Returns the left edge in millimetres for text aligned inside left to left + maxWidth, in
        /// hundredths of an inch, and measures the text with the element's FontType. The centre
        /// offset uses integer division before conversion: left 0, maxWidth 280 and text width 100
        /// give 180 / 2 = 90, or 22.86 mm. Right alignment with the same numbers gives
        /// Inch2MM_F(180) - 4 = 41.72 mm.
        /// </summary>
        private float getStartX(PrintTextAlign align, int left, int maxWidth, string context, int fontSize)
        {
            float startX;
            int textWidth = StrWidth(context, fontSize, this.FontType);
            switch (align)
            {
                case PrintTextAlign.Left:
                    startX = Inch2MM_F(left);
                    break;

                case PrintTextAlign.Center:
                    startX = Inch2MM_F(((maxWidth - textWidth) / 2) + left);
                    // A centred start below 1 mm is clamped to 0. This includes the negative start
                    // produced by text wider than maxWidth.
                    if (startX < 1f)
                    {
                        startX = 0f;
                    }
                    break;

                case PrintTextAlign.Right:
                    startX = (Inch2MM_F((left + maxWidth) - textWidth) - 4f);
                    break;

                default:
                    startX = Inch2MM_F(left);
                    break;
            }
            return startX;
        }

        /// <summary>
        /// Strips every CR and LF so each PrintInfo prints as a single line. The entry is appended
        /// even when p is null.
        /// </summary>
        private static void AddPrintInfo(List<PrintInfo> printInfos, PrintInfo p)
        {
            if ((p != null) && !string.IsNullOrEmpty(p.Content))
            {
                p.Content = p.Content.Replace("\r\n", "").Replace("\n", "").Replace("\r", "");
            }
            printInfos.Add(p);
        }

        /// <summary>
        /// Returns the draw commands for this element and moves h by the height it used. The text
        /// is split on line breaks, and each line wider than MaxWidth is cut into pieces by
        /// StrIndex. Every piece but the last is drawn at the unaligned X, and the last is aligned
        /// by getStartX. isCmd only matters for pictures.
        /// </summary>
        public List<PrintInfo> Exec(ref int h, bool isCmd)
        {
            // Text longer than 200 characters that contains this element's Id followed by a dot
            // yields nothing, unless the element has sub models.
            if (((this.Context != null) && (this.Context.Length > 200)) && ((this.SubModels == null) || (this.SubModels.Count == 0)))
            {
                if (this.Context.Contains(this.Id + "."))
                {
                    return new List<PrintInfo>();
                }
            }
            GetDpiZoomRatio();
            if (this.IsImage)
            {
                return this.ExecImage(ref h, isCmd);
            }
            if ((this.SubModels != null) && (this.SubModels.Count > 0))
            {
                return this.ExecSubModels(ref h);
            }
            List<PrintInfo> collection = new List<PrintInfo>();
            // An empty non-custom element removes one line height from h. The cache holds only the
            // last Y handled here, because it is cleared before each add. So a second empty
            // element in a row at the same Y subtracts nothing more, while one at a different Y
            // subtracts again.
            if (string.IsNullOrEmpty(this.Context))
            {
                if (!this.IsCustomTxt && !CacheData.MinsedTabIndexs.Contains(this.Y))
                {
                    CacheData.MinsedTabIndexs.Clear();
                    int lineHeight = GetLineHeight(this.FontSize, true);
                    h -= lineHeight;
                    CacheData.MinsedTabIndexs.Add(this.Y);
                }
                return new List<PrintInfo>();
            }
            // startH keeps the offset on entry. IsFixed positions subtract it, and WrapH0 restores
            // h to it at the end.
            int startH = h;
            string[] lines = this.Context.Replace("\r\n", "\n").Replace("\r", "\n").Split(new char[] { '\n' });
            for (int j = 0; j < lines.Length; j++)
            {
                // Each line after the first moves down by one line height without extra spacing.
                if (j > 0)
                {
                    h += GetLineHeight(this.FontSize, false);
                }
                int width = StrWidth(lines[j], this.FontSize, this.FontType);
                float startX = Inch2MM_F(this.X);
                string content = lines[j];
                // Only lines wider than MaxWidth are split. The loop stops once the remainder
                // fits, and h advances after a piece only if text is left.
                while (this.MaxWidth < width)
                {
                    int index = StrIndex(content, this.FontSize, this.MaxWidth, this.FontType);
                    string part = content.Substring(0, index);
                    content = content.Substring(index, content.Length - index);
                    width = StrWidth(content, this.FontSize, this.FontType);
                    AddPrintInfo(collection, new PrintInfo
                    {
                        Content = part,
                        printType = PrintType.PrintText,
                        Size = this.FontSize,
                        Start = new Point((int)startX, (Inch2MM(this.Y) + h) - (this.IsFixed ? startH : 0)),
                        StartF = new PointF(startX, Inch2MM_F(this.Y) + h - (this.IsFixed ? startH : 0)),
                        DHeight = this.DoubleHeight,
                        FontType = this.FontType,
                        Bold = this.Bold,
                        Id = this.Id,
                        Align = ((int)this.TextAlign)
                    });
                    if (content.Length > 0)
                    {
                        int lineHeight = GetLineHeight(this.FontSize, false);
                        h += lineHeight;
                    }
                }
                // The last or only piece is aligned. If StrIndex took the whole remainder, content
                // is empty and nothing more is added.
                if (content.Length > 0)
                {
                    startX = getStartX(this.TextAlign, this.X, this.MaxWidth, content, this.FontSize);
                    AddPrintInfo(collection, new PrintInfo
                    {
                        Content = content,
                        printType = PrintType.PrintText,
                        Size = this.FontSize,
                        Start = new Point((int)startX, (Inch2MM(this.Y) + h) - (this.IsFixed ? startH : 0)),
                        StartF = new PointF(startX, Inch2MM_F(this.Y) + h - (this.IsFixed ? startH : 0)),
                        DHeight = this.DoubleHeight,
                        FontType = this.FontType,
                        Bold = this.Bold,
                        Id = this.Id,
                        Align = ((int)this.TextAlign)
                    });
                }
            }
            if (this.WrapH0)
            {
                h = startH;
            }
            return collection;
        }

        /// <summary>
        /// Returns the value of the first pair whose key matches, or a single space when none
        /// matches. Callers treat that space as blank, so a missing key prints nothing and never
        /// equals "1".
        /// </summary>
        private string GetContextFromSubModelDatas(SubModelData[] data, string key)
        {
            foreach (SubModelData item in data)
            {
                if (item.key.Equals(key))
                {
                    return item.value;
                }
            }
            return " ";
        }

        /// <summary>
        /// Prints one line group per entry in SubModelsContexts, with each visible sub model as a
        /// column. Returns null rather than an empty list when there are no rows. Exec only calls
        /// it when SubModels has items.
        /// </summary>
        private List<PrintInfo> ExecSubModels(ref int h)
        {
            if ((this.SubModelsContexts == null) || (this.SubModelsContexts.Count == 0))
            {
                return null;
            }
            List<PrintInfo> printInfos = new List<PrintInfo>();
            for (int row = 0; row < this.SubModelsContexts.Count; row++)
            {
                // A row whose TxtToImage value is "1" is first laid out as text and then replaced
                // by one image; startIdx marks where that row's entries begin.
                bool toImage = this.GetContextFromSubModelDatas(this.SubModelsContexts[row], "TxtToImage") == "1";
                int startIdx = printInfos.Count;
                int maxRowHeight = 0;
                int totalHeight = 0;
                for (int k = 0; k < this.SubModels.Count; k++)
                {
                    if (this.SubModels[k].Show)
                    {
                        string text = this.GetContextFromSubModelDatas(this.SubModelsContexts[row], this.SubModels[k].Id);
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            // The label is the part of ShowTxt before any '[', so ShowTxt "Qty[n]"
                            // with the value "2" prints "Qty2".
                            if (!string.IsNullOrEmpty(this.SubModels[k].ShowTxt))
                            {
                                int index = this.SubModels[k].ShowTxt.IndexOf('[');
                                text = ((index > -1) ? this.SubModels[k].ShowTxt.Substring(0, index) : this.SubModels[k].ShowTxt) + text;
                            }
                            // Width is measured on the trimmed text, but splitting works on the
                            // untrimmed text. Size, position, width and alignment come from the
                            // column.
                            int width = StrWidth(text.Trim(), this.SubModels[k].FontSize, this.FontType);
                            float startX = Inch2MM_F(this.SubModels[k].X);
                            // offsetY is the column's own height within the row. Each wrapped
                            // piece adds a plain line height plus 0.6, and the last piece adds a
                            // spaced line height.
                            float offsetY = 0f;
                            while (this.SubModels[k].MaxWidth < width)
                            {
                                int splitIndex = StrIndex(text, this.SubModels[k].FontSize, this.SubModels[k].MaxWidth, this.FontType);
                                string part = text.Substring(0, splitIndex);
                                text = text.Substring(splitIndex, text.Length - splitIndex);
                                width = StrWidth(text, this.SubModels[k].FontSize, this.FontType);
                                AddPrintInfo(printInfos, new PrintInfo
                                {
                                    Content = part,
                                    printType = PrintType.PrintText,
                                    Size = this.SubModels[k].FontSize,
                                    Start = new Point((int)startX, (Inch2MM(this.SubModels[k].Y + this.Y) + h) + ((int)offsetY)),
                                    StartF = new PointF(startX, Inch2MM_F(this.SubModels[k].Y + this.Y) + h + offsetY),
                                    DHeight = this.SubModels[k].DoubleHeight,
                                    FontType = this.FontType,
                                    Bold = this.Bold,
                                    Id = this.Id,
                                    Align = ((int)this.SubModels[k].TextAlign)
                                });
                                offsetY += GetLineHeight(this.SubModels[k].FontSize, false) + 0.6f;
                            }
                            if (text.Length > 0)
                            {
                                float alignedX = getStartX(this.SubModels[k].TextAlign, this.SubModels[k].X, this.SubModels[k].MaxWidth, text, this.SubModels[k].FontSize);
                                AddPrintInfo(printInfos, new PrintInfo
                                {
                                    Content = text,
                                    printType = PrintType.PrintText,
                                    Size = this.SubModels[k].FontSize,
                                    Start = new Point((int)alignedX, (Inch2MM(this.SubModels[k].Y + this.Y) + h) + ((int)offsetY)),
                                    StartF = new PointF(alignedX, Inch2MM_F(this.SubModels[k].Y + this.Y) + h + offsetY),
                                    DHeight = this.SubModels[k].DoubleHeight,
                                    FontType = this.FontType,
                                    Bold = this.Bold,
                                    Id = this.Id,
                                    Align = ((int)this.SubModels[k].TextAlign)
                                });
                                offsetY += GetLineHeight(this.SubModels[k].FontSize, true);
                            }
                            // A column followed by a sub model at a different Y adds its height to
                            // totalHeight. Otherwise it shares a line with its neighbours, and
                            // only the tallest counts. With three columns at Y 0 and heights 10,
                            // 20 and 10, maxRowHeight ends at 20 and h grows by 20. The check
                            // looks at the next sub model even when that one is hidden or empty.
                            if ((this.SubModels.Count > (k + 1)) && (this.SubModels[k + 1].Y != this.SubModels[k].Y))
                            {
                                totalHeight += (int)offsetY;
                            }
                            else if (offsetY > maxRowHeight)
                            {
                                maxRowHeight = (int)offsetY;
                            }
                        }
                    }
                }
                h += totalHeight;
                h += maxRowHeight;
                if (toImage)
                {
                    // Rasterizes this row's entries into one image, passing the width in
                    // millimetres.
                    TxtToImage(Inch2MM(this.MaxWidth), printInfos, startIdx, ref h);
                }
            }
            // After all rows, one spaced line height of the parent's font is taken back.
            h -= GetLineHeight(this.FontSize, true);
            return printInfos;
        }

        /// <summary>
        /// Builds the element's image according to ImageType and adjusts h to the height the image
        /// actually uses. Any exception while building it, such as a failed load or content the
        /// encoder rejects, is logged and handled like an empty image.
        /// </summary>
        private List<PrintInfo> ExecImage(ref int h, bool isCmd)
        {
            List<PrintInfo> printInfos = new List<PrintInfo>();
            // With no content, the reserved Height is given back to h unless WrapH0 is set.
            if (string.IsNullOrWhiteSpace(this.Context))
            {
                if (!this.WrapH0)
                {
                    h -= Inch2MM(this.Height);
                }
                return printInfos;
            }
            try
            {
                // A picture from a file or URL is fitted into MaxWidth by Height; h is not changed
                // on this path.
                if (this.ImageType == 0)
                {
                    PictureBox box = new PictureBox
                    {
                        Size = new Size(Inch2MM(this.MaxWidth), Inch2MM(this.Height)),
                        SizeMode = PictureBoxSizeMode.Zoom
                    };
                    string cxt = this.Context;
                    cxt = CacheNetImage(cxt);
                    // A path starting with a backslash is treated as relative to the application
                    // directory and joined by plain concatenation.
                    if (cxt.StartsWith(@"\"))
                    {
                        cxt = AppDomain.CurrentDomain.BaseDirectory + cxt;
                    }
                    box.Load(cxt);
                    bool scaling = false;
                    int scale = 1;
                    // Outside command mode the bitmap is built 8 times larger and flagged for
                    // scaling, so a 280 by 100 box becomes 2240 by 800 pixels.
                    if (!isCmd)
                    {
                        scale = 8;
                        scaling = true;
                    }
                    Bitmap image = resizeImage(box.Image, new Size(this.MaxWidth * scale, this.Height * scale));
                    // resizeImage keeps the aspect ratio, so the result can be smaller than the
                    // box. UnEdit pads it back to the full box with the picture centred, after
                    // toCenter's trim of a thirteenth for widths of 200 or more.
                    if (this.UnEdit)
                    {
                        image = toCenter(image, this.MaxWidth * scale, this.Height * scale);
                    }

                    // The running offset is left out for fixed elements and for WrapH0 elements
                    // that are not UnEdit.
                    AddPrintInfo(printInfos, new PrintInfo
                    {
                        printType = PrintType.PrintImage,
                        image = image,
                        Start = new Point(Inch2MM(this.X), Inch2MM(this.Y) + ((!this.UnEdit && this.WrapH0) || this.IsFixed ? 0 : h)),
                        ScalingImage = scaling,
                        ImageType = this.ImageType,
                        Align = (int)this.TextAlign,
                        Content = this.Context
                    });
                }
                else if (this.ImageType == 1)
                {
                    // The QR code uses error correction level M and is encoded at Height by
                    // Height. toBitmap then crops its quiet zone.
                    Dictionary<ZXing.EncodeHintType, object> hints = new Dictionary<ZXing.EncodeHintType, object>();
                    hints.Add(ZXing.EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.M);
                    Bitmap image = toBitmap(new ZXing.MultiFormatWriter().encode(this.Context, ZXing.BarcodeFormat.QR_CODE, this.Height, this.Height, hints));
                    // The code is stretched to a square of the smaller of MaxWidth and Height; a
                    // side of zero or less keeps the encoder's size.
                    int side = Math.Min(this.MaxWidth, this.Height);
                    if (side > 0)
                    {
                        if ((image.Width != side) || (image.Height != side))
                        {
                            image = ZoomQRImage(image, side);
                        }
                    }
                    // The code is then centred on a white strip that is MaxWidth wide and as tall
                    // as the code.
                    Bitmap bitmap2 = new Bitmap(this.MaxWidth, image.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    using (Graphics graphics = Graphics.FromImage(bitmap2))
                    {
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        graphics.Clear(Color.White);
                        graphics.DrawImage(image, (this.MaxWidth - image.Width) / 2, 0);
                    }
                    image = bitmap2;
                    AddPrintInfo(printInfos, new PrintInfo
                    {
                        printType = PrintType.PrintImage,
                        image = image,
                        Start = new Point(Inch2MM(this.X), Inch2MM(this.Y) + (this.IsFixed ? 0 : h)),
                        ImageType = this.ImageType,
                        Align = (int)this.TextAlign,
                        Content = this.Context
                    });
                    // The unused reserved height is given back. Height 200 and MaxWidth 150 give a
                    // 150-pixel code, so h drops by Inch2MM(50) = 12.
                    h -= Inch2MM(this.Height - image.Height);
                }
                else if (this.ImageType.ToString().StartsWith("3"))
                {
                    // The decimal form of ImageType carries the grid size. Digits two and three
                    // give the columns and digits four and five the rows, so 30402 means 4 columns
                    // by 2 rows. Fewer than five digits makes Substring throw, which the catch
                    // below handles.
                    int cols = int.Parse(this.ImageType.ToString().Substring(1, 2));
                    int rows = int.Parse(this.ImageType.ToString().Substring(3, 2));
                    // Cells are MaxWidth / cols wide and FontSize * 3.5 tall, and a title row one
                    // cell high is added only when ShowTxt is set. With MaxWidth 280, 4 columns,
                    // FontSize 10, 2 rows and a title, cells are 70 by 35 and the bitmap is 282 by
                    // 107. The extra 2 pixels hold the closing lines.
                    int cellWidth = this.MaxWidth / cols;
                    int cellHeight = (int)(this.FontSize * 3.5);
                    int titleHeight = string.IsNullOrWhiteSpace(this.ShowTxt) ? 0 : cellHeight;
                    int width = cellWidth * cols;
                    int height = cellHeight * rows;
                    Bitmap grid = new Bitmap(width + 2, (height + titleHeight) + 2);
                    Graphics gridGraphics = Graphics.FromImage(grid);
                    gridGraphics.Clear(Color.White);
                    gridGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    Font font = new Font(RenriTecConfig.zh("微软雅黑"), (float)this.FontSize, FontStyle.Bold);
                    if (!string.IsNullOrWhiteSpace(this.ShowTxt))
                    {
                        // The title is centred using its StrWidth and drawn 30% of the way down
                        // the title row.
                        gridGraphics.DrawString(this.ShowTxt, font, new SolidBrush(Color.Black), (float)((width - StrWidth(this.ShowTxt, this.FontSize, this.FontType)) / 2), (float)((int)(0.3 * titleHeight)));
                    }
                    for (int i = 0; i <= rows; i++)
                    {
                        gridGraphics.DrawLine(new System.Drawing.Pen(Color.Black, 1f), 0, (i * cellHeight) + titleHeight, width, (i * cellHeight) + titleHeight);
                    }
                    for (int j = 0; j <= cols; j++)
                    {
                        gridGraphics.DrawLine(new System.Drawing.Pen(Color.Black, 1f), j * cellWidth, titleHeight, j * cellWidth, height + titleHeight);
                    }
                    // Here sub model X and Y are column and row indices. Each non-blank ShowTxt is
                    // drawn a fifth of a cell in from the cell's left and 0.3 of a cell down from
                    // its top.
                    for (int k = 0; k < this.SubModels.Count; k++)
                    {
                        if (!string.IsNullOrWhiteSpace(this.SubModels[k].ShowTxt))
                        {
                            int left = (int)((this.SubModels[k].X + 0.2) * cellWidth);
                            int top = ((int)((this.SubModels[k].Y + 0.3) * cellHeight)) + titleHeight;
                            gridGraphics.DrawString(this.SubModels[k].ShowTxt, font, new SolidBrush(Color.Black), (float)left, (float)top);
                        }
                    }
                    grid.SetResolution(96f, 96f);
                    gridGraphics.Dispose();
                    AddPrintInfo(printInfos, new PrintInfo
                    {
                        printType = PrintType.PrintImage,
                        image = grid,
                        Start = new Point(Inch2MM(this.X), Inch2MM(this.Y) + h),
                        ImageType = this.ImageType
                    });
                    int gridHeight = ((height + titleHeight) + 2);
                    // The element's text is printed below the grid and wrapped as in Exec. Only
                    // the last piece is aligned, and unlike the earlier pieces it carries no
                    // ImageType.
                    if (!string.IsNullOrWhiteSpace(this.Context))
                    {
                        int startX = Inch2MM(this.X);
                        int textWidth = StrWidth(this.Context, this.FontSize, this.FontType);
                        string content = this.Context;
                        while (this.MaxWidth < textWidth)
                        {
                            int index = StrIndex(content, this.FontSize, this.MaxWidth, this.FontType);
                            string part = content.Substring(0, index);
                            content = content.Substring(index, content.Length - index);
                            textWidth = StrWidth(content, this.FontSize, this.FontType);
                            AddPrintInfo(printInfos, new PrintInfo
                            {
                                Content = part,
                                printType = PrintType.PrintText,
                                Size = this.FontSize,
                                Start = new Point(startX, Inch2MM(this.Y + gridHeight) + h),
                                DHeight = this.DoubleHeight,
                                FontType = this.FontType,
                                Bold = this.Bold,
                                ImageType = this.ImageType
                            });
                            if (content.Length > 0)
                            {
                                h += GetLineHeight(this.FontSize, false);
                            }
                        }
                        if (content.Length > 0)
                        {
                            AddPrintInfo(printInfos, new PrintInfo
                            {
                                Content = content,
                                printType = PrintType.PrintText,
                                Size = this.FontSize,
                                Start = new Point((int)this.getStartX(this.TextAlign, this.X, this.MaxWidth, content, this.FontSize), Inch2MM(this.Y + gridHeight) + h),
                                DHeight = this.DoubleHeight,
                                FontType = this.FontType,
                                Bold = this.Bold
                            });
                        }
                    }
                    // h grows by the grid's height beyond the reserved Height, or shrinks when the
                    // grid is shorter.
                    h += Inch2MM(gridHeight - this.Height);
                }
                else
                {
                    Bitmap image = null;
                    // Content of 13 characters that passes the EAN-13 check-digit test is encoded
                    // as EAN-13; anything else goes to BarCode128 at the element's Height.
                    if ((this.Context.Length == 13) && IsEAN13(this.Context))
                    {
                        // The canvas width passes through Inch2MM and back, which truncates:
                        // MaxWidth 280 gives 71 mm, then 279, and toCenter trims that to 258.
                        image = toCenter(toBitmap(new ZXing.MultiFormatWriter().encode(this.Context, ZXing.BarcodeFormat.EAN_13, 20, 256)), MM2Inch(Inch2MM(this.MaxWidth)), this.Height);
                    }
                    else
                    {
                        BarCode128 barcode = new BarCode128
                        {
                            Height = (uint)this.Height,
                            Magnify = 0
                        };
                        image = toCenter(barcode.GetCodeImage(this.Context), MM2Inch(Inch2MM(this.MaxWidth)), this.Height);
                    }
                    AddPrintInfo(printInfos, new PrintInfo
                    {
                        printType = PrintType.PrintImage,
                        image = image,
                        Start = new Point(Inch2MM(this.X), Inch2MM(this.Y) + h),
                        ImageType = this.ImageType,
                        Align = (int)this.TextAlign,
                        Content = this.Context
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure shrinks h by the reserved height unless WrapH0 is set, so a missing
                // image leaves no gap.
                Log.Write(LogType.Error, "图片打印", ex.Message);
                if (!this.WrapH0)
                {
                    h -= Inch2MM(this.Height);
                }
            }
            return printInfos;
        }

        /// <summary>
        /// Shrinks source to fit inside destWidth by destHeight with its aspect ratio kept, and
        /// centres it on a transparent canvas of exactly that size. A source that already fits is
        /// drawn at its own size. A 400 by 100 source in a 200 by 200 box becomes 200 by 50, drawn
        /// at y 75.
        /// </summary>
        public static Bitmap ZoomImage(Bitmap source, int destWidth, int destHeight)
        {
            int width = 0;
            int height = 0;
            if ((source.Height > destHeight) || (source.Width > destWidth))
            {
                if ((source.Width * destHeight) > (source.Height * destWidth))
                {
                    width = destWidth;
                    height = (destWidth * source.Height) / source.Width;
                }
                else
                {
                    height = destHeight;
                    width = (source.Width * destHeight) / source.Height;
                }
            }
            else
            {
                width = source.Width;
                height = source.Height;
            }
            Bitmap image = new Bitmap(destWidth, destHeight);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.Transparent);
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                graphics.DrawImage(source, new Rectangle((destWidth - width) / 2, (destHeight - height) / 2, width, height));
            }
            return image;
        }

        /// <summary>
        /// Replaces an http or https URL with a local copy in the temp folder of the application
        /// directory, named after the text following the last '/'. A file already present under
        /// that name is reused without downloading, so URLs with the same last segment share one
        /// file. Any other string, or any failure after logging, returns the input unchanged.
        /// </summary>
        private static string CacheNetImage(string cxt)
        {
            try
            {
                if (cxt.StartsWith("http://") || cxt.StartsWith("https://"))
                {
                    string fileName = cxt.Substring(cxt.LastIndexOf("/") + 1);
                    string localPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp", fileName);
                    if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(localPath)))
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(localPath));
                    }
                    if (!System.IO.File.Exists(localPath))
                    {
                        using (WebClient client = new WebClient())
                        {
                            client.DownloadFile(cxt, localPath);
                        }
                    }
                    cxt = localPath;
                }
            }
            catch (Exception exception)
            {
                Log.Write(LogType.Error, "缓存网络图片", exception.ToString());
            }
            return cxt;
        }

        /// <summary>
        /// Returns a line height through Inch2MM. The font's pixel height is divided by the DPI
        /// ratio to get a 96 DPI value. The extra space (2 below size 8, plus 3 with addSpace) is
        /// scaled up by the ratio and rounded up. At 96 DPI, a size-10 line with addSpace and a
        /// 16-pixel font height gives Inch2MM(19) = 4.
        /// </summary>
        public static int GetLineHeight(int fontSize, bool addSpace = false)
        {
            float dpiZoomRatio = GetDpiZoomRatio();
            int extra = ((fontSize < 8) ? 2 : 0) + (addSpace ? 3 : 0);
            extra = (int)Math.Ceiling((double)(((float)extra) * dpiZoomRatio));
            return Inch2MM((int)(((float)new Font(RenriTecConfig.zh("黑体"), (float)fontSize).Height / dpiZoomRatio)) + extra);
        }

        /// <summary>
        /// Converts millimetres to hundredths of an inch, truncating: 25 mm gives 98.
        /// </summary>
        public static int MM2Inch(int mm)
        {
            return (int)((((float)mm) * 100f) / 25.4f);
        }

        /// <summary>
        /// Converts hundredths of an inch to whole millimetres, truncating: 100 gives 25 and 50
        /// gives 12.
        /// </summary>
        public static int Inch2MM(int inch)
        {
            return (int)((((float)inch) * 25.4f) / 100f);
        }

        /// <summary>
        /// The same conversion without truncation, so positions keep fractions: 100 gives 25.4.
        /// </summary>
        public static float Inch2MM_F(int inch)
        {
            return ((((float)inch) * 25.4f) / 100f);
        }

        /// <summary>
        /// Returns a text width that callers compare with MaxWidth. The string is measured
        /// typographically with trailing spaces counted, then scaled by 7/6, normalised to 96 DPI
        /// and rounded up. MSYH selects the second font, and every other FontType uses the first.
        /// </summary>
        public static int StrWidth(string str, int size, FontType fontType = FontType.CN)
        {
            string fontName = RenriTecConfig.zh("黑体");
            if (fontType == FontType.MSYH)
            {
                fontName = RenriTecConfig.zh("微软雅黑");
            }
            using (Graphics graphics = Graphics.FromImage(new Bitmap(1, 1)))
            {
                StringFormat format = StringFormat.GenericTypographic;
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                SizeF measured = graphics.MeasureString(str, new Font(fontName, (float)size), PointF.Empty, format);
                return (int)Math.Ceiling((double)((((measured.Width * 7f) / 6f) * 96f) / graphics.DpiX));
            }
        }

        /// <summary>
        /// The ratio of the screen's horizontal DPI to 96, for example 1.25 at 120 DPI.
        /// </summary>
        private static float GetDpiZoomRatio()
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return (graphics.DpiX / 96f);
            }
        }

        /// <summary>
        /// Returns how many leading characters fit within width, shortening one character at a time
        /// from the full length. If the only leftover character is '-' or '=', it is kept on the
        /// line. At least one character is always returned, so the wrapping loops make progress.
        /// For "ABCDE-" where "ABCDE" fits, the whole string is returned.
        /// </summary>
        public static int StrIndex(string str, int size, int width, FontType FontType)
        {
            int length = str.Length;
            while (StrWidth(str.Substring(0, length), size, FontType) > width)
            {
                length--;
            }
            if ((str.Length == (length + 1)) && ((str.Substring(length, 1) == "-") || (str.Substring(length, 1) == "=")))
            {
                length++;
            }
            if (length <= 0)
            {
                length = 1;
            }
            return length;
        }

        /// <summary>
        /// ZXing marks dark modules as true. The first dark pixel, found scanning
        /// column by column, sets a symmetric quiet-zone crop that keeps a 2-pixel margin.
        /// </summary>
        public static Bitmap toBitmap(ZXing.Common.BitMatrix matrix)
        {
            int width = matrix.Width;
            int height = matrix.Height;
            Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Color black = ColorTranslator.FromHtml("0xFF000000");
            Color white = ColorTranslator.FromHtml("0xFFFFFFFF");
            // The scan runs column by column, so firstX is the leftmost column holding a dark
            // module and firstY is the first dark row in that column.
            bool found = false;
            int firstX = 0;
            int firstY = 0;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (matrix[i, j] && !found)
                    {
                        found = true;
                        firstX = i;
                        firstY = j;
                    }
                    bitmap.SetPixel(i, j, matrix[i, j] ? black : white);
                }
            }
            int margin = 2;
            int x = firstX - margin;
            int y = firstY - margin;
            // If the first dark pixel lies within 2 pixels of the left or top edge, the uncropped
            // bitmap is returned.
            if ((x < 0) || (y < 0))
            {
                return bitmap;
            }
            // The crop removes the same amount from both sides: a first dark pixel at 10,10 in a
            // 100 by 100 matrix gives a crop at 8,8 of size 84 by 84.
            int cutWidth = width - (x * 2);
            int cutHeight = height - (y * 2);
            return CutImage(bitmap, new Rectangle(x, y, cutWidth, cutHeight));
        }

        /// <summary>
        /// Copies the rect region of img into a new 32-bit bitmap of the rect's size.
        /// </summary>
        private static Bitmap CutImage(Image img, Rectangle rect)
        {
            System.Drawing.Imaging.PixelFormat format = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            Bitmap image = new Bitmap(rect.Width, rect.Height, format);
            Graphics graphics = Graphics.FromImage(image);
            graphics.DrawImage(img, 0, 0, rect, GraphicsUnit.Pixel);
            graphics.Dispose();
            return image;
        }

        /// <summary>
        /// Stretches source to side by side pixels. Nearest-neighbour sampling keeps module edges
        /// hard instead of blending them to grey.
        /// </summary>
        private static Bitmap ZoomQRImage(Bitmap source, int side)
        {
            System.Drawing.Imaging.PixelFormat format = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            Bitmap image = new Bitmap(side, side, format);
            Graphics graphics = Graphics.FromImage(image);
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            graphics.Clear(Color.White);
            graphics.DrawImage(source, new Rectangle(0, 0, side, side), new Rectangle(0, 0, source.Width, source.Height), GraphicsUnit.Pixel);
            graphics.Dispose();
            return image;
        }

        /// <summary>
        /// Centres bitmap on a white canvas. Widths of 200 or more first lose a thirteenth, so 279
        /// becomes 258. A bitmap larger than the canvas gets a negative offset and is clipped
        /// evenly on both sides.
        /// </summary>
        private static Bitmap toCenter(Bitmap bitmap, int maxWidth, int maxHeight)
        {
            if (maxWidth >= 200)
            {
                maxWidth -= maxWidth / 13;
            }
            Bitmap image = new Bitmap(maxWidth, maxHeight);
            Graphics graphics = Graphics.FromImage(image);
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            graphics.Clear(Color.White);
            graphics.DrawImage(bitmap, new Rectangle((maxWidth - bitmap.Width) / 2, (maxHeight - bitmap.Height) / 2, bitmap.Width, bitmap.Height), new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
            graphics.Dispose();
            return image;
        }

        /// <summary>
        /// Scales by the smaller of the two ratios so the image fits inside size with its aspect
        /// ratio kept, enlarging as well as shrinking. Fitting 800 by 400 into 400 by 400 uses 0.5
        /// and gives 400 by 200.
        /// </summary>
        private static Bitmap resizeImage(Image imgToResize, Size size)
        {
            int width = imgToResize.Width;
            int height = imgToResize.Height;
            float ratio = 0f;
            float ratioW = 0f;
            float ratioH = 0f;
            ratioW = ((float)size.Width) / ((float)width);
            ratioH = ((float)size.Height) / ((float)height);
            if (ratioH < ratioW)
            {
                ratio = ratioH;
            }
            else
            {
                ratio = ratioW;
            }
            int newWidth = (int)(width * ratio);
            int newHeight = (int)(height * ratio);
            Bitmap bitmap = new Bitmap(newWidth, newHeight);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            graphics.DrawImage(imgToResize, 0, 0, newWidth, newHeight);
            graphics.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Checks the EAN-13 check digit. Digits at even indexes 0 to 10 add into evenSum and those
        /// at odd indexes into oddSum, which is weighted 3. The check is 10 minus total mod 10,
        /// with 10 becoming 0, and must equal the last digit. For 4006381333931, evenSum is 20,
        /// oddSum 23, total 89 and check 1, which matches. A non-digit makes Convert throw, which
        /// returns false.
        /// </summary>
        public static bool IsEAN13(string barCode)
        {
            if (barCode.Length != 13)
            {
                return false;
            }
            try
            {
                int oddSum = 0;
                int evenSum = 0;
                for (int i = 0; i < (barCode.Length - 1); i++)
                {
                    if ((i % 2) == 0)
                    {
                        evenSum += Convert.ToInt32(barCode[i].ToString());
                    }
                    else
                    {
                        oddSum += Convert.ToInt32(barCode[i].ToString());
                    }
                }
                int total = (3 * oddSum) + evenSum;
                int check = 10 - (total % 10);
                if (check == 10)
                {
                    check = 0;
                }
                return (check == Convert.ToInt32(barCode[12].ToString()));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces every entry from sIdx to the end with one image drawn from them, placed at x 0
        /// one unit below the first entry's Y, and moves curY down by 2. The image is doubled in
        /// height when the first of those entries has DHeight. Nothing happens when no entries
        /// exist from sIdx on.
        /// </summary>
        public static void TxtToImage(int maxWidth, List<PrintInfo> printInfos, int sIdx, ref int curY)
        {
            if ((printInfos != null) && (printInfos.Count > sIdx))
            {
                Bitmap bitmap = CreateBitmapByPrintInfos(maxWidth, printInfos, sIdx);
                if (printInfos[sIdx].DHeight)
                {
                    bitmap = toDHeight(bitmap);
                }
                bitmap.Tag = "TxtToImage";
                int y = printInfos[sIdx].Start.Y + 1;
                printInfos.RemoveRange(sIdx, printInfos.Count - sIdx);
                AddPrintInfo(printInfos, new PrintInfo
                {
                    printType = PrintType.PrintImage,
                    image = bitmap,
                    Start = new Point(0, y),
                    Bold = false
                });
                curY += 2;
            }
        }

        /// <summary>
        /// Draws the entries from sIdx onward into a 203 DPI bitmap whose drawing unit is the
        /// millimetre. The height spans the first to the last entry's Y plus 6, and every position
        /// is relative to the first entry. Text x is half of Start.X, pulled left by the content's
        /// byte count in the default encoding times fontSizeHeight over 8, and clamped to 0.
        /// </summary>
        private static Bitmap CreateBitmapByPrintInfos(int maxWidth, List<PrintInfo> printInfos, int sIdx)
        {
            int height = (printInfos[printInfos.Count - 1].Start.Y - printInfos[sIdx].Start.Y) + 6;
            Bitmap bitmap = new Bitmap(PrintInfo.MM2Inch(maxWidth), PrintInfo.MM2Inch(height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            bitmap.SetResolution(203f, 203f);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            graphics.Clear(Color.White);
            graphics.PageScale = 1f;
            graphics.PageUnit = GraphicsUnit.Millimeter;
            Brush brush = new SolidBrush(Color.Black);
            for (int i = sIdx; i < printInfos.Count; i++)
            {
                PrintInfo info = printInfos[i];
                switch (info.printType)
                {
                    case PrintType.PrintText:
                        {
                            // With Start.X 40, two bytes of content and Size 10, this is 20 - (2 *
                            // 4) / 8 = 19, all in integer arithmetic.
                            float x = (info.Start.X / 2) - ((Encoding.Default.GetByteCount(info.Content) * fontSizeHeight(info.Size)) / 8);
                            if (x < 0f)
                            {
                                x = 0f;
                            }
                            // The font size is Size / 1.33, or 8 when Size is not positive.
                            graphics.DrawString(info.Content, new System.Drawing.Font(RenriTecConfig.zh("黑体"), (info.Size > 0) ? (info.Size / 1.33f) : 8f, FontStyle.Regular), brush, x, (float)(info.Start.Y - printInfos[sIdx].Start.Y));
                            break;
                        }
                    case PrintType.PrintTextByTwoCln:
                        graphics.DrawString(info.Content, new System.Drawing.Font(RenriTecConfig.zh("宋体"), (info.Size > 0) ? (info.Size / 1.33f) : 8f, FontStyle.Regular), brush, (float)(info.Start.X / 2), (float)(info.Start.Y - printInfos[sIdx].Start.Y));
                        break;

                    case PrintType.PrintImage:
                        // Unlike text, images have their relative y halved as well as their x.
                        graphics.DrawImage(info.image, new PointF((float)(info.Start.X / 2), (float)((info.Start.Y - printInfos[sIdx].Start.Y) / 2)));
                        break;
                }
            }
            graphics.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Maps a font size to the per-byte factor used for text x: below 16 it is size / 2 - 1 (10
        /// gives 4), otherwise size / 3 + 1 (24 gives 9).
        /// </summary>
        private static int fontSizeHeight(int size)
        {
            if (size < 0x10)
            {
                return ((size / 2) - 1);
            }
            return ((size / 3) + 1);
        }

        /// <summary>
        /// Returns a copy twice as tall, stretched vertically with nearest-neighbour sampling so
        /// pixels stay sharp.
        /// </summary>
        private static Bitmap toDHeight(Bitmap bitmap)
        {
            Bitmap image = new Bitmap(bitmap.Width, bitmap.Height * 2);
            Graphics graphics = Graphics.FromImage(image);
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            graphics.Clear(Color.White);
            graphics.DrawImage(bitmap, new Rectangle(0, 0, image.Width, image.Height), new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
            graphics.Dispose();
            return image;
        }
    }
}
