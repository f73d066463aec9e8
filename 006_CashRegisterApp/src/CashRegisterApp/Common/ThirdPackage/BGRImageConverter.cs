/*
 * Copies a 640×480 buffer of packed 3-byte pixels into a new 24-bit Bitmap row by row. The bitmap
 * is returned whether or not the copy succeeds, and a failure is logged instead of thrown.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace CashRegisterApp.Common.ThirdPackage
{
    /// <summary>
    /// BGR 图像数据转换为 Bitmap 图片工具类。
    /// 数据源格式为 BGR，具有固定宽高（WIDTH × HEIGHT）。
    /// </summary>
    public class BGRImageConverter
    {
        /// <summary>
        /// 图像宽度（像素）
        /// </summary>
        public const int WIDTH = 640;

        /// <summary>
        /// 图像高度（像素）
        /// </summary>
        public const int HEIGHT = 480;

        /// <summary>
        /// 将 BGR 数据转换为 Bitmap 图片对象。
        /// </summary>
        /// <param name="bgrData">BGR 图像字节数组，长度应为 WIDTH × HEIGHT × 3</param>
        /// <returns>转换后的 Bitmap 对象，转换异常时返回未填充完整的 Bitmap</returns>
        public static Bitmap ConvertBGRToBitmap(byte[] bgrData)
        {
            Bitmap bmp = new Bitmap(WIDTH, HEIGHT, PixelFormat.Format24bppRgb);
            Rectangle rect = new Rectangle(0, 0, WIDTH, HEIGHT);
            // LockBits must be paired with the UnlockBits in the finally block, otherwise the
            // bitmap stays locked and cannot be drawn or saved.
            BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.WriteOnly, bmp.PixelFormat);

            try
            {
                int stride = bmpData.Stride;
                // Stride can exceed WIDTH × 3 because GDI+ pads each row to a 4-byte boundary, so
                // the staging buffer is sized by stride and any padding bytes stay zero.
                byte[] rgbData = new byte[stride * HEIGHT];

                // 逐行拷贝像素（Format24bppRgb 的内存字节顺序即为 BGR）
                for (int y = 0; y < HEIGHT; y++)
                {
                    // Source rows are tightly packed: row 2 starts at 2 × 640 × 3 = 3840, while
                    // its destination row starts at 2 × stride.
                    int srcRowOffset = y * WIDTH * 3;
                    int dstRowOffset = y * stride;

                    for (int x = 0; x < WIDTH; x++)
                    {
                        rgbData[dstRowOffset + 0] = bgrData[srcRowOffset + 0]; // B → B
                        rgbData[dstRowOffset + 1] = bgrData[srcRowOffset + 1]; // G → G
                        rgbData[dstRowOffset + 2] = bgrData[srcRowOffset + 2]; // R → R
                        srcRowOffset += 3;
                        dstRowOffset += 3;
                    }
                }

                // If bgrData is shorter than WIDTH × HEIGHT × 3, the loop throws before this copy,
                // so the returned bitmap receives none of the source pixels.
                Marshal.Copy(rgbData, 0, bmpData.Scan0, rgbData.Length);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "BGRImageConverter.ConvertBGRToBitmap", "BGR 转 Bitmap 异常：" + ex.Message + ex.StackTrace);
            }
            finally
            {
                bmp.UnlockBits(bmpData);
            }

            return bmp;
        }
    }
}
