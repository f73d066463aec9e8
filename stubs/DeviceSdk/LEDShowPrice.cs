// Stand-in for the LED customer price display SDK (the vendors' display libraries are not here).
// No display is attached: InitLEDShow cannot open it and returns false; SendPrice and CloseLEDShow
// have nothing open to act on.
namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// LED数字价签
    /// </summary>
    public class LEDShowPrice
    {
        public static bool InitLEDShow(string vendor, string portName)
        {
            return false;
        }

        public static void SendPrice(string price)
        {
        }

        public static void CloseLEDShow()
        {
        }
    }
}
