/*
 * Carries one order's number, states, amounts, times and flag as plain strings, with no parsing or
 * validation of any value.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class TodayOrderItem
    {
        public string orderno { set; get; }

        public string orderstate { set; get; }

        public string mealstate { set; get; }

        /// <summary>
        /// Both amounts stay strings, so any sum or comparison needs parsing first.
        /// </summary>
        public string payamt { set; get; }

        public string orderAmt { set; get; }

        public string payTm { set; get; }

        public string finshTm { set; get; }

        public string isMealOrder { set; get; }
    }

}
