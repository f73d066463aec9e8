// The button images the form designer refers to (Properties.Resources); the PNG files beside this
// file are plain placeholders embedded in the exe.
using System.Drawing;
using System.Reflection;

namespace CashRegisterApp.Common.Camera.Properties
{
    internal class Resources
    {
        internal static Bitmap 取消 { get { return GetBitmap("取消.png"); } }
        internal static Bitmap 确定 { get { return GetBitmap("确定.png"); } }
        internal static Bitmap 相机 { get { return GetBitmap("相机.png"); } }

        private static Bitmap GetBitmap(string name)
        {
            return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(name));
        }
    }
}
