using System.Drawing;

namespace CashRegisterApp.PrintModelService.Components
{
    /// <summary>
    /// Code 128 bar code image, the bars encoded by ZXing.Net. Each module is Magnify + 1 pixels
    /// wide and Height pixels tall; with ValueFont set, the text is written centred under the bars.
    /// </summary>
    public class BarCode128
    {
        public uint Height { get; set; } = 40;

        public byte Magnify { get; set; }

        public Font ValueFont { get; set; }

        public Bitmap GetCodeImage(string text)
        {
            ZXing.Common.BitMatrix bars = new ZXing.MultiFormatWriter().encode(text, ZXing.BarcodeFormat.CODE_128, 0, 1);
            int module = Magnify + 1;
            int textHeight = ValueFont == null ? 0 : ValueFont.Height;
            Bitmap image = new Bitmap(bars.Width * module, (int)Height + textHeight);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.White);
                for (int x = 0; x < bars.Width; x++)
                {
                    if (bars[x, 0])
                    {
                        graphics.FillRectangle(Brushes.Black, x * module, 0, module, (int)Height);
                    }
                }
                if (ValueFont != null)
                {
                    SizeF size = graphics.MeasureString(text, ValueFont);
                    graphics.DrawString(text, ValueFont, Brushes.Black, (image.Width - size.Width) / 2, Height);
                }
            }
            return image;
        }
    }
}
