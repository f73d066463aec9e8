// Stand-in for ViewFaceCore's face detector (not served; the real one runs the native SeetaFace
// models), written from its callers (017 Face, 007 FrmFace). It finds faces as skin-coloured
// regions: pixels sampled on a grid are tested in YCbCr (Cb 77-127, Cr 133-173), neighbouring skin
// cells are joined, and each joined region of at least FaceSize pixels across, no more than twice as
// tall as wide or wide as tall, and at least 40% skin, is reported with its bounding box.
using System;
using System.Collections.Generic;
using System.Drawing;
using ViewFaceCore.Configs;
using ViewFaceCore.Model;

namespace ViewFaceCore.Configs
{
    public class FaceDetectConfig
    {
    }
}

namespace ViewFaceCore.Model
{
    public struct FaceRect
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public struct FaceInfo
    {
        public FaceRect Location { get; set; }
    }
}

namespace ViewFaceCore.Core
{
    public class FaceDetector : IDisposable
    {
        private const int Step = 4;

        /// <summary>
        /// Smallest face reported, in pixels.
        /// </summary>
        private const int FaceSize = 20;

        public FaceDetector(FaceDetectConfig config = null)
        {
        }

        public FaceInfo[] Detect(Bitmap image)
        {
            int cols = image.Width / Step, rows = image.Height / Step;
            var skin = new bool[cols, rows];
            for (int y = 0; y < rows; y++)
                for (int x = 0; x < cols; x++)
                {
                    Color c = image.GetPixel(x * Step, y * Step);
                    double cb = 128 - 0.168736 * c.R - 0.331264 * c.G + 0.5 * c.B;
                    double cr = 128 + 0.5 * c.R - 0.418688 * c.G - 0.081312 * c.B;
                    skin[x, y] = cb >= 77 && cb <= 127 && cr >= 133 && cr <= 173;
                }

            var faces = new List<FaceInfo>();
            var seen = new bool[cols, rows];
            var stack = new Stack<Point>();
            for (int y0 = 0; y0 < rows; y0++)
                for (int x0 = 0; x0 < cols; x0++)
                {
                    if (!skin[x0, y0] || seen[x0, y0]) continue;
                    int minX = x0, maxX = x0, minY = y0, maxY = y0, count = 0;
                    seen[x0, y0] = true;
                    stack.Push(new Point(x0, y0));
                    while (stack.Count > 0)
                    {
                        Point p = stack.Pop();
                        count++;
                        minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X);
                        minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
                        foreach (var n in new[] { new Point(p.X - 1, p.Y), new Point(p.X + 1, p.Y), new Point(p.X, p.Y - 1), new Point(p.X, p.Y + 1) })
                        {
                            if (n.X < 0 || n.Y < 0 || n.X >= cols || n.Y >= rows || !skin[n.X, n.Y] || seen[n.X, n.Y]) continue;
                            seen[n.X, n.Y] = true;
                            stack.Push(n);
                        }
                    }
                    int w = maxX - minX + 1, h = maxY - minY + 1;
                    float fill = (float)count / (w * h);
                    if (w * Step < FaceSize || h * Step < FaceSize) continue;
                    if (w > 2 * h || h > 2 * w || fill < 0.4f) continue;
                    faces.Add(new FaceInfo
                    {
                        Location = new FaceRect { X = minX * Step, Y = minY * Step, Width = w * Step, Height = h * Step }
                    });
                }
            return faces.ToArray();
        }

        public void Dispose()
        {
        }
    }
}
