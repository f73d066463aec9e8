// The images the forms refer to (Properties.Resources): price label backgrounds and the sub-item
// icon. The PNG files beside this file are plain placeholders embedded in the exe.
using System.Drawing;
using System.Reflection;

namespace CashRegisterAppPrinter.Properties
{
    internal class Resources
    {
        internal static Bitmap print_bg_1 { get { return GetBitmap("print_bg_1.png"); } }
        internal static Bitmap print_bg_2 { get { return GetBitmap("print_bg_2.png"); } }
        internal static Bitmap print_bg_3 { get { return GetBitmap("print_bg_3.png"); } }
        internal static Bitmap print_bg_4 { get { return GetBitmap("print_bg_4.png"); } }
        internal static Bitmap print_subitem { get { return GetBitmap("print_subitem.png"); } }

        private static Bitmap GetBitmap(string name)
        {
            return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(name));
        }
    }
}
