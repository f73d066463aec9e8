/*
 * Draws labelled, lightly tinted rectangles over a copy of an image and returns the copy, leaving
 * the source bitmap unchanged. Each MarkInfo supplies a rectangle in absolute pixels, the label
 * text and the colour. Drawing errors are logged, and in that case the original bitmap is returned
 * instead.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CashRegisterApp.Common.ThirdPackage
{
    /// <summary>
    /// 多目标标记工具类（在同一张图片上标记多个目标矩形框）。
    /// </summary>
    public class MultiMarker
    {
        /// <summary>
        /// 标记信息
        /// </summary>
        public class MarkInfo
        {
            /// <summary>目标矩形区域（绝对像素坐标）</summary>
            public Rectangle Rectangle { get; set; }
            /// <summary>标签名称</summary>
            public string Label { get; set; }
            /// <summary>标记颜色</summary>
            public Color Color { get; set; }
        }

        /// <summary>
        /// 在一张图片上同时绘制多个目标矩形框（多目标标记）。
        /// 每个标记可自定义颜色和标签，适合一次性在底片/截图上标注多个对象区域。
        /// </summary>
        /// <param name="sourceImage">原始图片</param>
        /// <param name="markers">
        /// 多个标记信息，每个标记包含绝对坐标矩形、标签名称和颜色。
        /// 例如：[{Rectangle(100,50,300,150), Label("张三"), Color(0,255,0)},
        ///          {Rectangle(400,200,200,100), Label("李四"), Color(255,0,0)}]
        /// </param>
        /// <returns>带多个标记矩形框的图片</returns>
        public static Bitmap DrawMultipleMarkers(Bitmap sourceImage, List<MarkInfo> markers)
        {
            // Returns the same reference, possibly null, without copying it, so the caller may get
            // back the very object it passed in.
            if (sourceImage == null || sourceImage.Width <= 0 || sourceImage.Height <= 0)
                return sourceImage;

            Bitmap resultImage = null;

            try
            {
                // The copy is 24-bit, so any alpha channel in the source is not kept. The caller
                // owns the returned bitmap and must dispose it when it differs from sourceImage.
                resultImage = new Bitmap(sourceImage.Width, sourceImage.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                using (Graphics g = Graphics.FromImage(resultImage))
                {
                    g.DrawImage(sourceImage, 0, 0, sourceImage.Width, sourceImage.Height);
                    g.SmoothingMode = SmoothingMode.AntiAlias;

                    // A null markers list throws here and ends in the catch, which returns
                    // sourceImage. Markers are drawn in list order, so later ones paint over
                    // earlier ones.
                    foreach (var marker in markers)
                    {
                        using (Pen pen = new Pen(marker.Color, 2))
                        {
                            // Alpha 30 out of 255 gives a light tint of the marker colour inside
                            // the box; the 2-pixel outline is drawn after the fill so it stays
                            // fully opaque on top.
                            using (Brush brush = new SolidBrush(Color.FromArgb(30, marker.Color)))
                            {
                                g.FillRectangle(brush, marker.Rectangle);
                                g.DrawRectangle(pen, marker.Rectangle);

                                if (!string.IsNullOrEmpty(marker.Label))
                                {
                                    using (Font font = new Font("Arial", 18, FontStyle.Bold))
                                    using (Brush textBrush = new SolidBrush(Color.Black))
                                    using (Brush markerBrush = new SolidBrush(marker.Color))
                                    {
                                        // The label starts 8 pixels left of and 28 pixels above
                                        // the box's top-left corner, so a box at (100,50) gets its
                                        // label at (92,22). Near the top or left edge, the text is
                                        // partly clipped.
                                        float labelX = marker.Rectangle.X - 8;
                                        float labelY = marker.Rectangle.Y - 28;
                                        // A black copy offset by one pixel is drawn first as a
                                        // shadow, so the coloured text drawn over it stays
                                        // readable on light backgrounds.
                                        g.DrawString(marker.Label, font, textBrush, labelX + 1, labelY + 1);
                                        g.DrawString(marker.Label, font, markerBrush, labelX, labelY);
                                    }
                                }
                            }
                        }
                    }
                }

                return resultImage;
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "MultiMarker.DrawMultipleMarkers", "绘制多标记异常：" + ex.Message + ex.StackTrace);
                // The partial copy is disposed because the caller receives sourceImage instead.
                resultImage?.Dispose();
                return sourceImage;
            }
        }
    }
}
