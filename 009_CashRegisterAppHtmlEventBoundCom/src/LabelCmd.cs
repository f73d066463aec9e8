/*
 * Builds command data for a TSPL-style label printer through chained calls that return this. The
 * constructor writes a header of size, gap, speed, density and direction. The text, barcode and
 * line methods then append commands at a vertical cursor, printY, which each call advances in
 * dots. Text width is measured in print units: ASCII characters count 1 and other characters count
 * 2. This allows wrapping, centring and multi-column rows within _maxTextLengthRow. ApplyBitmap
 * and ApplyWholeBitmap instead produce a finished byte array and switch to image mode. After that,
 * GetCmdBytes returns those bytes rather than encoding the text buffer. EndPrint closes a text
 * label with a PRINT count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using CashRegisterApp.Common.Entity;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// TSPL标签热敏打印机指令，生成工具类
    /// </summary>
    public class LabelCmd
    {
        /// <summary>
        /// This font name is written into every TEXT command. Layout math treats a half-width
        /// character as TEXT_SIZE / 2 = 12 dots wide.
        /// </summary>
        private const string TEXT_FONT = "TSS24.BF2";  //打印文本字体
        /// <summary>
        /// This is the barcode height in dots. ApplyBarcode also adds it to printY so the next
        /// element starts below the bars.
        /// </summary>
        private const int BARCODE_HEIGHT = 45;         //打印条形码高度
        public const int TEXT_SIZE = 24;               //文本字号
        public static readonly string LINE_END = "\r\n";  //指令行尾标识
        /// <summary>
        /// The leading CRLF ends the binary BITMAP data line before the fixed PRINT 1,1, so image
        /// labels always print one copy regardless of _printCount.
        /// </summary>
        public static readonly string IMAGE_PRINT_END = "\r\nPRINT 1,1\r\n"; //图片打印结尾
        public const int PRINT_TYPE_TEXT = 0;          //纯文本打印模式，CMD类型
        public const int PRINT_TYPE_IMAGE = 1;         //图片打印模式， Base64 Img类型
        /// <summary>
        /// This is the millimetre-to-dot factor used throughout. For example, a 40 mm label is 320
        /// dots wide.
        /// </summary>
        public const int PRINT_UNIT_BIT = 8;           //1mm = 8 bit

        /// <summary>
        /// LabelWidth, LabelHeight and LabelGap are fixed at construction and were already written
        /// into the header by InitLabel. Only ApplyBitmap writes a different header.
        /// </summary>
        public int LabelWidth { get; private set; }
        public int LabelHeight { get; private set; }
        public double LabelGap { get; private set; }

        /// <summary>
        /// PointX is the left X used by text and barcodes. Changing Direction, Density or Speed
        /// after construction does not alter the header that was already written.
        /// </summary>
        public int PointX { get; set; }
        public int Direction { get; set; }
        public int Density { get; set; }
        public int Speed { get; set; }

        /// <summary>
        /// 打印指令字节
        /// </summary>
        public byte[] CmdBytes
        {
            // When set directly, these bytes are what CloudPrintHelper reads. GetCmdBytes returns
            // them only while PrintType is image mode.
            get { return _cmdBytes; }
            set { _cmdBytes = value; }
        }

        /// <summary>
        /// 打印模式
        /// </summary>
        public int PrintType
        {
            // PrintType is text mode (0) until a bitmap method sets it to image mode (1). No
            // member shown resets it.
            get { return _printType; }
        }

        /// <summary>
        /// 标签位图
        /// </summary>
        public System.Drawing.Bitmap LabelBitmap
        {
            get { return _labelBitmap; }
            set { _labelBitmap = value; }
        }

        private const int BARCODE_VAL_HEIGHT = 22;     //条形码下方字符高度
        /// <summary>
        /// This is the line and box thickness in dots, used by AddBox, AddLineVertical and
        /// AddLineHorizontal.
        /// </summary>
        private int barLine = 2;
        /// <summary>
        /// This is the vertical cursor in dots where the next element is placed. Each layout method
        /// adds its own height plus (int)LabelGap.
        /// </summary>
        private int printY;
        private StringBuilder labelStr = new StringBuilder();
        private byte[] _cmdBytes;
        private int _printType;
        /// <summary>
        /// This is how many half-width characters fit on one row at normal size. InitLabel computes
        /// it from the label width.
        /// </summary>
        private int _maxTextLengthRow;
        private System.Drawing.Bitmap _labelBitmap;
        private int _printCount = 1;
        /// <summary>
        /// The default is true, so ApplyBitmap compresses image data unless SetCloud(false) is
        /// called before it.
        /// </summary>
        private bool _isCloud = true; //是否开启云打印
        private bool _isPriceLabel;
        /// <summary>
        /// 初始化标签打印对象实例
        /// </summary>
        /// <param name="labelWidth">标签纸宽度 单位mm</param>
        /// <param name="labelHeight">标签纸高度 单位mm</param>
        /// <param name="gap">标签纸纸间距 单位mm</param>
        /// <param name="pointX">横轴起点坐标起始X坐标</param>
        /// <param name="pointY">起始横轴Y坐标</param>
        /// <param name="direction">方向，默认为0</param>
        public LabelCmd(int labelWidth = 40, int labelHeight = 30, double gap = 2, int pointX = 10, int pointY = 0, int direction = 0)
        {
            // pointY becomes the initial printY, which lets CopyLabelCmd resume layout where the
            // source stopped.
            PointX = pointX;
            printY = pointY;
            LabelWidth = labelWidth;
            LabelHeight = labelHeight;
            LabelGap = gap;
            Direction = direction;
            Density = 6;
            Speed = 5;
            _printCount = 1;
            // The header is written here using the default Density 6 and Speed 5. Any later change
            // to those properties is not reflected in it.
            InitLabel();
        }

        /// <summary>
        /// 初始化标签打印对象实例
        /// </summary>
        /// <param name="printCount">打印数量</param>
        /// <param name="labelWidth">标签纸宽度 单位mm</param>
        /// <param name="labelHeight">标签纸高度 单位mm</param>
        /// <param name="gap">标签纸纸间距 单位mm</param>
        /// <param name="pointX">横轴起点坐标起始X坐标</param>
        /// <param name="pointY">起始横轴Y坐标</param>
        /// <param name="direction">方向，默认为0</param>
        public LabelCmd(int printCount, int labelWidth = 40, int labelHeight = 30, double gap = 2, int pointX = 10, int pointY = 0, int direction = 0) : this(labelWidth, labelHeight, gap, pointX, pointY, direction)
        {
            // The two-argument chain runs first, so InitLabel has already built the header.
            // _printCount affects only the PRINT line that ApplyPrintCount writes later.
            _printCount = printCount;
        }

        public LabelCmd(int printCount, bool isPriceLabel, int labelWidth = 40, int labelHeight = 30, double gap = 2)
            : this(printCount, labelWidth, labelHeight, gap, 10, 0, 0)
        {
            // This overload pins the start point to X 10, Y 0 and direction 0.
            _isPriceLabel = isPriceLabel;
        }
        /// <summary>
        /// 初始化打印宽等基本信息
        /// </summary>
        private void InitLabel()
        {
            // Clearing first makes this safe to rerun, but any commands appended earlier are lost.
            labelStr.Clear();
            labelStr.Append("SIZE ").Append(LabelWidth).Append(" mm,").Append(LabelHeight).Append(" mm").Append(LINE_END);
            labelStr.Append("GAP ").Append(LabelGap).Append(" mm,0 mm").Append(LINE_END);
            labelStr.Append("SPEED ").Append(Speed).Append(LINE_END);
            labelStr.Append("DENSITY ").Append(Density).Append(LINE_END);
            labelStr.Append("DIRECTION ").Append(Direction).Append(LINE_END);
            labelStr.Append("CLS").Append(LINE_END);
            // Worked example for a 40 mm label: 40 * 8 = 320 dots, 320 / 12 = 26 by integer
            // division, minus 2 gives 24 units per row.
            _maxTextLengthRow = (LabelWidth * PRINT_UNIT_BIT) / (TEXT_SIZE / 2) - 2;
        }

        /// <summary>
        /// 添加打印文本到缓冲打印对象中 (单数字符，如：a、2、#等)
        /// </summary>
        /// <param name="text">打印文本内容 字母和数字占1位长度</param>
        /// <param name="fontSize">打印字体大小</param>
        /// <param name="singleLine">强制单行打印</param>
        public LabelCmd ApplyText(string text, int fontSize = TEXT_SIZE, bool singleLine = false)
        {
            if (string.IsNullOrEmpty(text))
            {
                return this;
            }
            // Empty or null text returns above without moving printY. Other text may wrap onto
            // several rows, with each row advancing the cursor.
            TypesettingText(text, singleLine, fontSize);
            return this;
        }

        /// <summary>
        /// 添加居中打印文本(单行)
        /// </summary>
        /// <param name="text">打印文本内容</param>
        /// <param name="fontSize">打印字体大小</param>
        public LabelCmd ApplyTextCenter(string text, int fontSize = TEXT_SIZE)
        {
            if (string.IsNullOrEmpty(text))
            {
                return this;
            }
            // The text is centred by padding it with spaces inside a full-row string, measured in
            // print units rather than characters.
            int textLength = GetStringLength(text);
            int spaceCount = _maxTextLengthRow - textLength; //一行中剩余的空白长度
            StringBuilder centerStr = new StringBuilder();
            // Example with a 24-unit row and text 10 units long: spaceCount is 14 and textIndex is
            // 6. The loop emits 6 spaces, the text, then 7 spaces.
            int textIndex = spaceCount / 2 - 1; //文本插入的位置
            // This happens when spaceCount is below 2, meaning the text fills or overflows the
            // row. It then falls back to normal wrapping without centring.
            if (textIndex < 0)
            {
                return ApplyText(text, fontSize); //无空余位置居中时按普通文本打印
            }
            for (int i = 0; i < spaceCount; i++)
            {
                if (i == textIndex)
                {
                    centerStr.Append(text);
                }
                else
                {
                    centerStr.Append(" ");
                }
            }
            // singleLine keeps the padded string on one TEXT command, so the padding is never
            // split across rows.
            return ApplyText(centerStr.ToString(), fontSize, true);
        }

        /// <summary>
        /// 添加无边框的名值文本框到打印对象中, 适用于添加如  名称：  数量：
        /// </summary>
        /// <param name="text">名称 占位置依据汉字 2个字符长度</param>
        /// <param name="value">实际数据</param>
        /// <param name="valueX">数据值起始位置</param>
        public LabelCmd AddTextValue(string text, string value, int valueX)
        {
            // Label and value share one Y. valueX is an absolute dot position, so the value column
            // lines up across calls only if the same valueX is passed each time.
            labelStr.Append("TEXT ").Append(PointX).Append(",").Append(printY).Append(",")
                .Append("\"").Append(TEXT_FONT).Append("\"").Append(",").Append("0,1,1,")
                .Append("\"").Append(text).Append("\"").Append(LINE_END);

            labelStr.Append("TEXT ").Append(valueX).Append(",").Append(printY).Append(",")
                .Append("\"").Append(TEXT_FONT).Append("\"").Append(",").Append("0,1,1,")
                .Append("\"").Append(value).Append("\"").Append(LINE_END);

            // This always advances one normal-size row, 24 dots plus the integer part of LabelGap.
            printY += (TEXT_SIZE + (int)LabelGap);
            return this;
        }

        /// <summary>
        /// 组合多个字段为一行,主要应用于 商品名称、数量单价、数量、价格 这种
        /// </summary>
        /// <param name="txts">字段集合</param>
        /// <param name="aligns">每个字段的对齐方式，与字符集合对应</param>
        /// <param name="weights">每个字段的显示权重，独字段的宽度占总宽度的比例</param>
        public LabelCmd AddTexts(string[] txts, TextAlign[] aligns, int[] weights, int fontSize = TEXT_SIZE)
        {
            // Mismatched array lengths or any null array make the call do nothing, without an
            // error.
            if (txts == null || aligns == null || weights == null
                || txts.Length != aligns.Length || aligns.Length != weights.Length)
            {
                return this; //验证参数失败
            }

            // Any font larger than 24 doubles the TEXT scale factors and halves the units
            // available per row.
            int mul = fontSize > TEXT_SIZE ? 2 : 1;  //文本放大倍数

            //读取总权限值
            int allWeight = 0;
            foreach (int w in weights)
            {
                allWeight += w;
            }

            string[] lastSubStrs = new string[txts.Length]; //上一行时最后已使用到的text[i]字符串
            int[] rowLengths = new int[txts.Length]; //每一组每一行应有的字符数量
            int maxRowNum = 0;  //最大行数
            for (int i = 0; i < txts.Length; i++)
            {
                lastSubStrs[i] = "";
                //每一行可以打印的长度 _maxTextLengthRow/((float)权限值/总权限数)
                rowLengths[i] = (int)Math.Floor((double)(_maxTextLengthRow / mul) * (double)((float)weights[i] / (float)allWeight));
                // The row count is the tallest column after wrapping. Shorter columns return empty
                // pieces on later rows and are padded to keep the columns aligned.
                int alen = GetRowNum(txts[i], rowLengths[i]);
                if (maxRowNum < alen)
                {
                    maxRowNum = alen;
                }
            }

            for (int row = 0; row < maxRowNum; row++)
            {
                StringBuilder rowBuffer = new StringBuilder(); //用于打印的行缓冲区
                for (int i = 0; i < txts.Length; i++)
                {
                    //取待截取文本串中剩余的文本，计算可以在当前行打印的文本
                    string curRowRemainder = GetSubString(txts[i], lastSubStrs[i], rowLengths[i]);
                    // Appending the piece just taken keeps the consumed prefix's length equal to
                    // the number of characters already printed for this column.
                    lastSubStrs[i] += curRowRemainder; //记录下一行的起点子字符串已截取到的地方
                    //对已经取得的子字符串，根据当前字符串对应的对齐方式进行对齐排列
                    switch (aligns[i])
                    {
                        case TextAlign.CENTER:
                            curRowRemainder = GetCenterAlignString(curRowRemainder, rowLengths[i]);
                            break;
                        case TextAlign.RIGHT:
                            curRowRemainder = GetRightAlignString(curRowRemainder, rowLengths[i]);
                            break;
                        default:
                            curRowRemainder = GetLeftAlignString(curRowRemainder, rowLengths[i]);
                            break;
                    }
                    rowBuffer.Append(curRowRemainder);
                }

                // Every row of all columns is written as one TEXT command, so column alignment
                // relies on padding with spaces.
                labelStr.Append("TEXT ").Append(PointX).Append(",").Append(printY).Append(",")
                    .Append("\"").Append(TEXT_FONT).Append("\"").Append(",").Append("0,")
                    .Append(mul).Append(",").Append(mul).Append(",")
                    .Append("\"").Append(rowBuffer).Append("\"").Append(LINE_END);

                printY += (TEXT_SIZE * mul + (int)LabelGap);
            }
            return this;
        }

        /// <summary>
        /// 增加空白行
        /// </summary>
        public LabelCmd AddEmptyLine()
        {
            // A blank line adds a fixed 12 dots, half a normal text row, and emits no command.
            printY += 12;
            return this;
        }

        /// <summary>
        /// 生成条码打印缓冲对象
        /// </summary>
        /// <param name="barcode">条码内容</param>
        /// <param name="showValue">是否需要在打印时在条码下方显示条码内容</param>
        public LabelCmd ApplyBarcode(string barcode, bool showValue = true)
        {
            if (string.IsNullOrEmpty(barcode))
            {
                return this;
            }
            // This writes a Code 128 barcode at the cursor with a fixed 45-dot height. The
            // showValue flag controls whether the human-readable line is printed.
            labelStr.Append("BARCODE ").Append(PointX).Append(",").Append(printY).Append(",")
                .Append("\"").Append("128\",\"").Append(BARCODE_HEIGHT).Append("\",")
                .Append(showValue ? "1" : "0").Append(",").Append("0,2,3,")
                .Append("\"").Append(barcode).Append("\"").Append(LINE_END);
            // The cursor skips the bar height and gap, plus 22 more dots when the value text is
            // printed under the bars.
            printY += BARCODE_HEIGHT + (int)LabelGap + (showValue ? BARCODE_VAL_HEIGHT : 0);
            return this;
        }

        /// <summary>
        /// 缩放并应用位图到标签对象中
        /// </summary>
        /// <param name="pageWidth">打印页宽度 mm</param>
        /// <param name="pageHeight">打印页高度 mm</param>
        /// <param name="srcBitmap">原始位图</param>
        /// <param name="direction">打印方向</param>
        public LabelCmd ApplyBitmap(int pageWidth, int pageHeight, System.Drawing.Bitmap srcBitmap, int direction = 0)
        {
            if (srcBitmap == null)
            {
                return this;
            }
            // Direction 1 rotates 180 degrees, 2 rotates 270 and 3 rotates 90. Any other value
            // leaves the image unrotated.
            switch (direction)
            {
                case 1:
                    srcBitmap = RotateBitmap(srcBitmap, 180);
                    break;
                case 2:
                    srcBitmap = RotateBitmap(srcBitmap, 270);
                    break;
                case 3:
                    srcBitmap = RotateBitmap(srcBitmap, 90);
                    break;
            }

            // Everything built so far is discarded, including the constructor header, because an
            // image label gets its own header below.
            labelStr.Clear();
            // Rotating by 90 or 270 degrees turns the image sideways, so page width and height are
            // swapped to match.
            if (direction == 2 || direction == 3) //如果是侧转纸，需要修改宽高
            {
                int tmp = pageWidth;
                pageWidth = pageHeight;
                pageHeight = tmp;
            }

            // The target width in dots comes from the page width. For example, 40 mm gives 320
            // dots, and the image is scaled to that width.
            int nWidthDot = pageWidth * PRINT_UNIT_BIT;
            labelStr.Append("SIZE ").Append(pageWidth).Append(" mm,").Append(pageHeight).Append(" mm\r\n");
            labelStr.Append("GAP ").Append(LabelGap).Append(" mm,0 mm\r\n");
            // Speed, density and direction are fixed here, ignoring the Speed, Density and
            // Direction properties.
            labelStr.Append("SPEED 5\r\n");
            labelStr.Append("DENSITY 10\r\n");
            labelStr.Append("DIRECTION 0\r\n");
            labelStr.Append("CLS\r\n");

            HandleBitmapData(nWidthDot, srcBitmap);
            return this;
        }

        /// <summary>
        /// 将整张位图转为打印指令字节
        /// </summary>
        /// <param name="bitmap">待打印位图</param>
        /// <param name="paperMaxWidth">打印纸最大宽度点数</param>
        /// <returns></returns>
        public LabelCmd ApplyWholeBitmap(System.Drawing.Bitmap bitmap, int paperMaxWidth = 448)
        {
            if (bitmap == null)
            {
                return this;
            }

            // PointX and printY are multiplied by 8 here, as if they were millimetres, whereas the
            // text methods use them directly as dots.
            int x = PointX * PRINT_UNIT_BIT;
            int y = printY * PRINT_UNIT_BIT;

            if (x == 0)
            {
                x = 2; //偏移2位，避免位图贴边，有些机型转换时，可能会溢出到下一行
            }
            int width = bitmap.Width;
            int height = bitmap.Height;
            int paddingLen = paperMaxWidth - width;
            if (paddingLen < 0)
            {
                paddingLen = 0;
            }
            // Pads the left side by half the width the bitmap leaves unused on the paper, which
            // centres it. An image wider than paperMaxWidth gets no padding.
            int xLen = paddingLen / 2 + x;
            // Example with paperMaxWidth 448, a 384-wide bitmap and PointX 10: x is 80, padding is
            // 64, and xLen is 32 + 80 = 112. ll becomes 0 and lH becomes 112.
            int ll = xLen / 256;
            int lH = xLen % 256;
            int bytesPerRow = (width + 7) / 8; //每行所需的字节数
            // The offset, the low byte of y, the bytes per row and the height are written into
            // this header as byte pairs. This output does not use labelStr.
            byte[] headCmd = new byte[] { 0x1D, 0x4C, (byte)lH, (byte)ll,
                                          0x00, 0x00, 0x00, 0x1B, 0x4A, (byte)(y%256),
                                          0x1D, 0x76, 0x30, 0x00, (byte)(bytesPerRow%256), (byte)(bytesPerRow/256),
                                          (byte)(height%256), (byte)(height/256) };
            byte[] mainCmd = BitmapToMonoBytes(bitmap, width, height, bytesPerRow);
            byte[] endCmd = new byte[] { 0x1D, 0x0C };


            // The finished bytes are the header, the 1-bit image rows and the trailer in that
            // order. Once stored here, GetCmdBytes returns them and ignores any text added later.
            _cmdBytes = new byte[headCmd.Length + mainCmd.Length + endCmd.Length];     //创建数组总长度
            headCmd.CopyTo(_cmdBytes, 0);                       //复制头部指令到字节数组       
            mainCmd.CopyTo(_cmdBytes, headCmd.Length);          //复制图片字节数组到最终数组后面            
            endCmd.CopyTo(_cmdBytes, headCmd.Length + mainCmd.Length); //复制尾部指令到字节数组
            _printType = PRINT_TYPE_IMAGE;
            return this;
        }

        private void HandleBitmapData(int nWidthDot, System.Drawing.Bitmap srcBitmap)
        {
            // GetBitmapData appends the "BITMAP x,y,bytesPerRow,height," prefix to labelStr, with
            // x set to TEXT_SIZE (24) and y set to 0. It also returns the inverted 1-bit rows.
            byte[] bitmapData = GetBitmapData(TEXT_SIZE, 0, nWidthDot, srcBitmap);
            byte[] outBytes;
            // In cloud mode the data is zlib-compressed and preceded by mode 3 and its byte
            // length. Otherwise mode 0 is followed by the raw rows.
            if (_isCloud)
            {
                outBytes = ZlibCompress(bitmapData);
                labelStr.Append("3,").Append(outBytes.Length).Append(",");
            }
            else
            {
                outBytes = bitmapData;
                labelStr.Append("0,");
            }

            Encoding encoding;
            // If the GB18030 code page is not available in the runtime, GetEncoding throws and
            // UTF-8 is used instead. The same fallback appears in GetCmdBytes.
            try
            {
                encoding = Encoding.GetEncoding("GB18030");
            }
            catch
            {
                encoding = Encoding.UTF8;
            }
            byte[] headCmdData = encoding.GetBytes(labelStr.ToString());
            byte[] endCmdData = encoding.GetBytes(IMAGE_PRINT_END);
            // The text header, binary image and PRINT trailer are joined into one array, so the
            // image bytes are never passed through a text encoding.
            _cmdBytes = new byte[headCmdData.Length + outBytes.Length + endCmdData.Length];
            headCmdData.CopyTo(_cmdBytes, 0);
            outBytes.CopyTo(_cmdBytes, headCmdData.Length);
            endCmdData.CopyTo(_cmdBytes, headCmdData.Length + outBytes.Length);
            _printType = PRINT_TYPE_IMAGE; //图片打印模式
        }

        private byte[] GetBitmapData(int x, int y, int nWidthDot, System.Drawing.Bitmap srcBitmap)
        {
            //宽度对齐到8的倍数
            int width = (nWidthDot + 7) / 8 * 8;
            // The height is scaled to keep the aspect ratio. For example, a 640x480 source at
            // width 320 gets height 240.
            int height = (srcBitmap.Height * width) / srcBitmap.Width;
            Bitmap bitmap = ResizeBitmap(srcBitmap, width, height);
            int nWidth = bitmap.Width;
            int nHeight = bitmap.Height;
            int nBytesPerLine = (nWidth + 7) / 8; //每行字节数=bit/8取整

            labelStr.Append("BITMAP ").Append(x).Append(",").Append(y).Append(",").Append(nBytesPerLine).Append(",").Append(nHeight).Append(",");

            byte[] data = BitmapToMonoBytes(bitmap, nWidth, nHeight, nBytesPerLine);
            for (int i = 0; i < data.Length; i++)
            {
                // BitmapToMonoBytes sets a 1 bit for each dark pixel, and this inversion flips
                // that, so dark pixels become 0 and light pixels become 1.
                data[i] = (byte)~data[i];
            }

            //如果宽度不是8的整数倍，需要将数组中最后一个字节的补全8位
            int subDot = nWidth % 8;
            if (subDot != 0)
            {
                for (int i = 0; i < data.Length; i += nBytesPerLine)
                {
                    data[i + nBytesPerLine - 1] |= (byte)(0xff >> subDot);
                }
            }

            // The resized, unrotated-back bitmap is kept so callers can preview exactly what was
            // converted.
            _labelBitmap = bitmap;
            return data;
        }

        /// <summary>
        /// 添加一个横轴方向的矩形
        /// </summary>
        /// <param name="startX">横轴 起始值X</param>
        /// <param name="startY">横轴 起始值Y</param>
        /// <param name="endX">横轴 结束值X</param>
        /// <param name="endY">横轴 结束值Y</param>
        public LabelCmd AddBox(int startX, int startY, int endX, int endY)
        {
            // The box is drawn with the barLine thickness, and the cursor then moves to 5 dots
            // below the box's bottom edge.
            labelStr.Append(string.Format("BOX {0},{1},{2},{3},{4}", startX, startY, endX, endY, barLine)).Append(LINE_END);
            printY = endY + (3 + barLine);
            return this;
        }

        /// <summary>
        /// 根据开始值和结束值添加垂直竖线
        /// </summary>
        /// <param name="startX">起始横坐标</param>
        /// <param name="startY">起始纵坐标</param>
        /// <param name="endY">结束纵坐标</param>
        public LabelCmd AddLineVertical(int startX, int startY, int endY)
        {
            // This draws a bar barLine dots wide running from startY to endY. printY is not
            // changed, so the next element is placed as if the line were absent.
            int rh = endY - startY;
            labelStr.Append(string.Format("BAR {0},{1},{2},{3}", startX, startY, barLine, rh)).Append(LINE_END);
            return this;
        }

        /// <summary>
        /// 添加水平方向分割线
        /// </summary>
        /// <param name="maxWidthDot">需要打印的最大点数 1mm=8dot</param>
        public LabelCmd AddLineHorizontal(int maxWidthDot = 0)
        {
            printY += 5;
            int lineX = 10; //线x起始位置
            //若为0，表示未指定需要打印的最大点数，则使用默认的标签宽度进行打印
            int rw = maxWidthDot > 0 ? maxWidthDot - 4 : LabelWidth * PRINT_UNIT_BIT - 4;
            labelStr.Append(string.Format("BAR {0},{1},{2},{3}", lineX, printY, rw, barLine)).Append(LINE_END);
            // In total the line takes 5 dots above, its 2-dot thickness and 5 dots below, so
            // printY advances by 12.
            printY += 5 + barLine;
            return this;
        }

        /// <summary>
        /// 添加2条记录之前的分割线，统一处理破折号
        /// </summary>
        public LabelCmd AddRowLine()
        {
            StringBuilder lineStr = new StringBuilder();
            // One dash is added per row unit. Each is non-ASCII, so GetStringLength counts it as
            // 2, and singleLine stops it from being wrapped.
            for (int i = 0; i < _maxTextLengthRow; i++)
            {
                lineStr.Append("—"); //一横表示2个字符宽度
            }
            ApplyText(lineStr.ToString(), TEXT_SIZE, singleLine: true);
            return this;
        }

        /// <summary>
        /// 设置打印份数
        /// </summary>
        public LabelCmd ApplyPrintCount()
        {
            // This writes one set printed _printCount times. It is not part of image output, which
            // carries its own PRINT 1,1.
            labelStr.Append("PRINT 1,").Append(_printCount).Append(LINE_END);
            return this;
        }

        public LabelCmd End()
        {
            // "end" is appended without a line ending, so it must be the last thing written.
            labelStr.Append("end");
            return this;
        }

        /// <summary>
        /// 设置打印份数同时结束指令
        /// </summary>
        public LabelCmd EndPrint()
        {
            ApplyPrintCount().End();
            return this;
        }

        /// <summary>
        /// 获取打印字节数据
        /// </summary>
        public byte[] GetCmdBytes()
        {
            // Image mode with stored bytes takes priority. In every other case the current text
            // buffer is encoded on each call.
            if (_cmdBytes != null && _printType == PRINT_TYPE_IMAGE)
            {
                return _cmdBytes;
            }
            Encoding encoding;
            try
            {
                encoding = Encoding.GetEncoding("GB18030");
            }
            catch
            {
                encoding = Encoding.UTF8;
            }
            return encoding.GetBytes(labelStr.ToString());
        }

        /// <summary>
        /// 获取打印数据的Base64字符串
        /// </summary>
        public string GetBase64()
        {
            byte[] buffer = GetCmdBytes();
            if (buffer == null)
            {
                return "";
            }
            return Convert.ToBase64String(buffer);
        }

        /// <summary>
        /// 获取打印指令字符串(不包含图片)
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return labelStr.ToString();
        }

        /// <summary>
        /// 获取当前打印纸打印页的高度
        /// </summary>
        /// <returns></returns>
        public int GetPrintY()
        {
            return printY;
        }

        /// <summary>
        /// 获取打印份数
        /// </summary>
        public int GetPrintCount()
        {
            return _printCount;
        }

        /// <summary>
        /// 设置打印份数
        /// </summary>
        public void SetPrintCount(int count)
        {
            _printCount = count;
        }

        /// <summary>
        /// 获取标签宽度
        /// </summary>
        public int GetMaxWidth()
        {
            return LabelWidth * PRINT_UNIT_BIT;
        }

        /// <summary>
        /// 获取xy轴线的起始x值
        /// </summary>
        public int GetLineX()
        {
            const int LINE_X = 10;
            return LINE_X;
        }

        public bool IsCloud
        {
            get { return _isCloud; }
        }

        /// <summary>
        /// 设置是否开启云打印
        /// </summary>
        public void SetCloud(bool cloud)
        {
            _isCloud = cloud;
        }

        /// <summary>
        /// 复制一个新的LabelCmd，保留排版和已有打印内容，便于多条打印时复用
        /// </summary>
        public LabelCmd CopyLabelCmd()
        {
            // The constructor writes a fresh header, which is then replaced by a copy of the
            // source buffer. printY carries over through the pointY argument.
            LabelCmd newCmd = new LabelCmd(LabelWidth, LabelHeight, LabelGap, PointX, printY, Direction);
            newCmd.labelStr = new StringBuilder(this.labelStr.ToString());
            // Only the buffer, cursor, count, density and speed are copied. The cloud flag, print
            // mode, stored bytes and bitmap start at their defaults in the copy.
            newCmd._printCount = this._printCount;
            newCmd.Density = this.Density;
            newCmd.Speed = this.Speed;
            return newCmd;
        }

        private void TypesettingText(string text, bool singleLine, int fontSize)
        {
            // Text is split by print units, not by character count. For example, 30 units on a
            // 24-unit row gives 2 rows covering 0–24 and 24–48.
            int textLength = GetStringLength(text);
            int textMul = fontSize > TEXT_SIZE ? 2 : 1;  //文本放大倍数
            // At double size, a 24-unit row holds 12 units. A zero result is raised to 1 below.
            int lenPerRow = _maxTextLengthRow / textMul; //放大后一行可以打印的文本长度
            if (lenPerRow <= 0)
            {
                lenPerRow = 1; //文字大时可能超长，兜底避免计算除零异常
            }
            // Rows are computed by ceiling division. With singleLine set, the whole text goes on
            // one row however long it is.
            int printRow = singleLine ? 1 : (textLength % lenPerRow == 0 ? textLength / lenPerRow : (textLength / lenPerRow) + 1);
            for (int row = 0; row < printRow; row++)
            {
                //强制单行时整段文本打印
                string rowTxt = singleLine ? text : GetSubStringByLength(text, row * lenPerRow, (row + 1) * lenPerRow);
                //偏移Y坐标进行打印

                labelStr.Append("TEXT ").Append(PointX).Append(",").Append(printY).Append(",")
                    .Append("\"").Append(TEXT_FONT).Append("\"").Append(",").Append("0,")
                    .Append(textMul).Append(",").Append(textMul).Append(",")
                    .Append("\"").Append(rowTxt).Append("\"").Append(LINE_END);

                // Each row advances the cursor by the scaled font height plus the gap. At normal
                // size with a 2 mm gap, that is 24 + 2 = 26 dots.
                printY += (TEXT_SIZE * textMul + (int)LabelGap);
            }
        }

        private static string GetCenterAlignString(string text, int rowLength)
        {
            // Equal padding goes on both sides. An odd difference leaves the result one unit
            // short; for example, 3 units in 6 gets 1 space each side, totalling 5.
            int tl = GetStringLength(text);
            if (tl < rowLength)
            {
                StringBuilder setStr = new StringBuilder(text);
                for (int i = 0; i < (rowLength - tl) / 2; i++)
                {
                    setStr.Insert(0, " ");
                    setStr.Append(" ");
                }
                return setStr.ToString();
            }
            return text;
        }

        private static string GetRightAlignString(string text, int rowLength)
        {
            int tl = GetStringLength(text);
            StringBuilder setStr = new StringBuilder();
            // Text at or over the column width is returned unpadded, so an overlong value pushes
            // the following columns to the right.
            if (tl < rowLength)
            {
                for (int i = 0; i < rowLength - tl; i++)
                {
                    setStr.Append(" ");
                }
                setStr.Append(text);
            }
            else
            {
                setStr.Append(text);
            }
            return setStr.ToString();
        }

        private static string GetLeftAlignString(string text, int rowLength)
        {
            int tl = GetStringLength(text);
            StringBuilder setStr = new StringBuilder(text);
            // Left alignment pads on the right up to rowLength. It never truncates.
            if (tl < rowLength)
            {
                for (int i = 0; i < rowLength - tl; i++)
                {
                    setStr.Append(" ");
                }
            }
            return setStr.ToString();
        }

        /// <summary>
        /// 获取字符串的打印长度（非ASCII字符占2位）
        /// </summary>
        /// <param name="text">必须为纯英文或者汉字</param>
        public static int GetStringLength(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            int len = 0;
            foreach (char ch in text)
            {
                // Every char above 127 counts 2, so each half of a surrogate pair counts
                // separately, giving 4 for one such symbol.
                len += ch > 127 ? 2 : 1;
            }
            return len;
        }

        private static string GetSubStringByLength(string text, int startLen, int endLen)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            StringBuilder buff = new StringBuilder();
            int subLen = 0;
            foreach (char ch in text)
            {
                int len = ch > 127 ? 2 : 1;
                // The end check runs before the start check, so a character beginning exactly at
                // endLen belongs to the next row.
                if (subLen >= endLen)
                {
                    break;
                }
                if (subLen >= startLen)
                {
                    buff.Append(ch);
                }
                subLen += len;
            }
            return buff.ToString();
        }

        /// <summary>
        /// Empty text still counts as one row, so in AddTexts a blank column does not reduce the
        /// row count below 1.
        /// </summary>
        private static int GetRowNum(string text, int charsPerRow)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 1;
            }
            int len = GetStringLength(text);
            if (charsPerRow <= 0)
            {
                return 1;//避免除数为零异常
            }
            // This is ceiling division. For example, 13 units in 6-unit rows gives 3 rows.
            if ((len % charsPerRow) != 0)
            {
                return len / charsPerRow + 1;
            }
            return len / charsPerRow;
        }

        public static string GetSubString(string text, string lastSubString, int textLengthColumn)
        {
            // Only the prefix length is used to find the resume point, and the prefix's content is
            // not compared. An exhausted column returns "".
            if ((text == lastSubString) || text.Length <= lastSubString.Length)
            {
                return "";
            }
            string valText = text.Substring(lastSubString.Length);
            StringBuilder buff = new StringBuilder();
            int buffLength = 0;
            foreach (var ch in valText)
            {
                int splen = ch > 127 ? 2 : 1;
                // Example with a 5-unit column and remaining "ab中文c": a, b and 中 bring the total
                // to 4. 文 would make it 6, so "ab中" is returned.
                if (buffLength < textLengthColumn && buffLength + splen == textLengthColumn)
                {
                    //刚刚好
                    buff.Append(ch);
                    return buff.ToString();
                }
                else if (buffLength < textLengthColumn && buffLength + splen > textLengthColumn)
                {
                    //超长
                    return buff.ToString();
                }
                else
                {
                    buff.Append(ch);
                    buffLength += splen;
                }
            }
            return buff.ToString();
        }

        /// <summary>
        /// 调整位图高度以适应打印宽度
        /// </summary>
        private static Bitmap ResizeBitmap(Bitmap src, int width, int height)
        {
            // The target is always 32bpp ARGB, which matches the format BitmapToMonoBytes locks
            // and reads.
            Bitmap destBitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            destBitmap.SetResolution(src.HorizontalResolution, src.VerticalResolution);

            using (Graphics g = Graphics.FromImage(destBitmap))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(src, 0, 0, width, height);
            }
            return destBitmap;
        }

        /// <summary>
        /// 旋转位图
        /// </summary>
        /// <param name="src">原始位图</param>
        /// <param name="angle">旋转角度</param>
        private static Bitmap RotateBitmap(Bitmap src, float angle)
        {
            bool swap = angle == 90 || angle == 270;
            int destWidth = swap ? src.Height : src.Width;
            int destHeight = swap ? src.Width : src.Height;
            // The destination keeps the source pixel format. Graphics.FromImage throws for indexed
            // formats, so the source must be non-indexed.
            Bitmap dest = new Bitmap(destWidth, destHeight, src.PixelFormat);
            dest.SetResolution(src.HorizontalResolution, src.VerticalResolution);

            using (Graphics g = Graphics.FromImage(dest))
            {
                g.TranslateTransform(destWidth / 2f, destHeight / 2f);
                g.RotateTransform(angle);
                g.TranslateTransform(-src.Width / 2f, -src.Height / 2f);
                // Rotation is about the centre. For 90 or 270 degrees the canvas swaps width and
                // height, so the whole image fits.
                g.DrawImage(src, 0, 0);
            }
            return dest;
        }

        /// <summary>
        /// Bitmap转为单色 byte[] (一次按32位读取位图，逐字节操作)
        /// </summary>
        private static byte[] BitmapToMonoBytes(Bitmap bitmap, int width, int height, int bytesPerRow)
        {
            // 使用 LockBits 批量读取图片数据
            int[] rawPixels = new int[width * height];
            // Locking as Format32bppArgb converts any source format into 4 bytes per pixel. The
            // requested width and height must fit within the bitmap.
            var bitmapData = bitmap.LockBits(
                new System.Drawing.Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format32bppArgb);
            // Stride can exceed width * 4, so each row's start is found with Stride rather than
            // with the width.
            byte[] bitmapBytes = new byte[bitmapData.Stride * height];
            Marshal.Copy(bitmapData.Scan0, bitmapBytes, 0, bitmapBytes.Length);
            bitmap.UnlockBits(bitmapData);

            // 将图片数据转为 rawPixels 数组
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    int offset = row * bitmapData.Stride + col * 4;
                    // In memory, Format32bppArgb stores blue, green, red and alpha in that order.
                    // Alpha is ignored, so transparent pixels are judged by their colour values
                    // alone.
                    int b = bitmapBytes[offset];
                    int g = bitmapBytes[offset + 1];
                    int r = bitmapBytes[offset + 2];
                    rawPixels[row * width + col] = (r << 16) | (g << 8) | b;
                }
            }

            // 计算 data[] 并进行单色化处理
            byte[] data = new byte[bytesPerRow * height]; // 每行 bytesPerRow 字节
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    int pixel = rawPixels[row * width + col];
                    int r = (pixel >> 16) & 0xff;
                    int g = (pixel >> 8) & 0xff;
                    int b = pixel & 0xff;

                    // This is integer luminance with 30/59/11 weights, rounded by adding 50. For
                    // example, grey 100,100,100 gives 100, which is below 128, so its bit is set.
                    if (((30 * r + 59 * g + 11 * b + 50) / 100) < 128)
                    {
                        // The most significant bit comes first. Column 10 goes into byte 1 of its
                        // row with mask 0x80 >> 2 = 0x20.
                        data[row * bytesPerRow + (col / 8)] |= (byte)(0x80 >> (col % 8));
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// 使用 Zlib 格式进行数据压缩
        /// </summary>
        private static byte[] ZlibCompress(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // 添加 Zlib 头（CMF + FLG）
                ms.WriteByte(0x78); // CMF（压缩方法，32KB窗口，DEFLATE）
                ms.WriteByte(0x9C); // FLG（默认压缩级别）

                // 进行 DEFLATE 压缩
                using (DeflateStream deflate = new DeflateStream(ms, CompressionMode.Compress, leaveOpen: true))
                {
                    deflate.Write(data, 0, data.Length);
                }

                // 计算并写入 Adler-32 校验和（Zlib 要求的尾部校验）
                uint adler = Adler32(data);
                ms.WriteByte((byte)((adler >> 24) & 0xFF));
                ms.WriteByte((byte)((adler >> 16) & 0xFF));
                ms.WriteByte((byte)((adler >> 8) & 0xFF));
                ms.WriteByte((byte)(adler & 0xFF));

                return ms.ToArray();
            }
        }

        /// <summary>
        /// 计算 Adler-32 校验和（Zlib 需要）
        /// </summary>
        private static uint Adler32(byte[] data)
        {
            // a starts at 1, so empty input yields 1. Both sums are reduced modulo 65521 on every
            // byte, which keeps them within 16 bits.
            uint a = 1, b = 0;
            foreach (byte c in data)
            {
                a = (a + c) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }
    }
}
