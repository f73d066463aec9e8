/*
 * Plain data carrier: a shop name, a title and a list of rows, each holding a label, a value and
 * integer type, alignment and font-size settings.
 */
using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class CommonPrintData
    {
        public string shopName { get; set; }

        public string title { get; set; }
        /// <summary>
        /// Starts as an empty list, so rows can be appended without a null check.
        /// </summary>
        public List<CommonPrintDataItem> datas { get; set; } = new List<CommonPrintDataItem>();
    }

    public class CommonPrintDataItem{

        public string label { get; set; }

        public string value { get; set; }

        public int type { get; set; }

        public int alignType { get; set; }

        /// <summary>
        /// Rows that never set fontSize get 8.
        /// </summary>
        public int fontSize { get; set; } = 8;

    }
}
