/*
 * A flat record of ten string fields: shop name, preCardNo, phone, user name, pay and creation
 * times, changeOrderNo, refund level name, pay amount and payTypeZh. None of them is parsed into a
 * number or a date.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class UserCardGradeRefundData
    {
        public string shopName { get; set; }

        public string preCardNo { get; set; }

        public string phone { get; set; }

        public string userName { get; set; }

        public string payTime { get; set; }

        public string changeOrderNo { get; set; }

        public string refundLevelName { get; set; }

        public string createTm { get; set; }

        public string payAmt { get; set; }

        public string payTypeZh { get; set; }
    }
}
