/*
 * Holds one element of a print layout (a text, line or image, with its position, font and flags)
 * and converts between millimetres and hundredths of an inch, the two units PrintJob moves
 * between.
 */
using System.Drawing;

namespace CashRegisterApp.Common.Drivers
{
    public class PrintInfo
    {
        public PrintType printType { get; set; }

        public Bitmap image { get; set; }

        public Point Start { get; set; }

        public PointF StartF { get; set; }

        public Point End { get; set; }

        public int Size { get; set; }

        public bool Bold { get; set; }

        public string Content { get; set; }

        public bool DHeight { get; set; }

        public FontType FontType { get; set; }

        /// <summary>
        /// 毫米转换成英寸
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static int MM2Inch(int mm)
        {
            // Gives hundredths of an inch, truncated: 25.4 mm gives 100, and 10 mm gives 39 (39.37
            // cut down).
            return (int)(mm * 100.0f / 25.4f);
        }

        public static int MM2Inch(float mm)
        {
            // Same conversion for fractional millimetres; the fraction is kept until the final
            // truncation.
            return (int)(mm * 100.0f / 25.4f);
        }

        /// <summary>
        /// 英寸转换成毫米
        /// </summary>
        /// <param name="inch"></param>
        /// <returns></returns>
        public static int Inch2MM(int inch)
        {
            // Takes hundredths of an inch back to whole millimetres, truncating: 100 gives 25, so
            // a round trip from 10 mm (39) returns 9 mm.
            return (int)(inch * 25.4f / 100f);
        }

        public bool IsCmd { get; set; }

        public bool IsColor { get; set; }

        public string Id { get; set; }

        public bool Landscape { get; set; }

        /// <summary>
        /// 对齐：0 左，1 居中，2 居右
        /// </summary>
        public int Align { get; set; }

        /// <summary>
        /// 图片类型：0 图片，1 二维码，2 条码，3xxxx 表格
        /// </summary>
        public int ImageType { get; set; }

        /// <summary>
        /// 图片按 8 倍大小生成，绘制时缩回原大小
        /// </summary>
        public bool ScalingImage { get; set; }
    }
}
