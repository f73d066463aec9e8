/*
 * Two plain data carriers with all values as strings: an order header with shop, customer, amount
 * and date fields, and line items with goods name, barcode, count, amount and price.
 */
using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class WholesalePrintData
    {

        public string shopName { get; set; }

        public string orderNo { get; set; }

        public string custName { get; set; }

        public string custAddress { get; set; }
        public string custMobile { get; set; }
        public string orderDate { get; set; }

        public string remark { get; set; }
        /// <summary>
        /// Amounts are kept as text, so no arithmetic or formatting happens here.
        /// </summary>
        public string orderAmt { get; set; }

        public string freeAmt { get; set; }
        public string paidAmt { get; set; }

        /// <summary>
        /// Starts as an empty list, so items can be added without a null check unless a caller
        /// assigns null.
        /// </summary>
        public List<WholesalePrintDataItem> detailList { get; set; } = new List<WholesalePrintDataItem>();

        public string shopAddress { get; set; }
        public string shopPhone { get; set; }

    }
    /// <summary>
    /// One line item of the detailList above.
    /// </summary>
    public class WholesalePrintDataItem
    {
        public string goodsName { get; set; }

        public string barCode { get; set; }

        public string cfmCount { get; set; }
        public string goodsAmt { get; set; }
        public string wholesalePrice { get; set; }
    }

}
