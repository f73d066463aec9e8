/*
 * Generic response envelope: an untyped data payload plus a result code and message.
 */
namespace CashRegisterApp.Common.Entity
{
    public class BaseRequestOutput
    {
        public object  data { get; set; }
        public string resultCode { get; set; }

        public string resultMsg { get; set; }

    }
}
