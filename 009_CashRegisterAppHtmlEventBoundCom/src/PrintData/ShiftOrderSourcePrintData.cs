/*
 * Holds a shift summary grouped by order channel: a header with shop, cashier, login and logout
 * times, an int total count and a string amount, then one item per channel with its own count and
 * received amount.
 */
using System.Collections.Generic;

namespace CashRegisterApp.PrintModelService.Components.PrintData
{
    public class ShiftOrderSourcePrintData
    {
        public string shopName { get; set; }
        public string title { get; set; }

        public string cashierId { get; set; }

        public string loginTimeStr { get; set; }

        public string logoutTimeStr { get; set; }

        public int totalCount { get; set; }

        public string totalAmt { get; set; }
        public List<ShiftOrderSourcePrintDataItem> datas { get; set; }
    }

    public class ShiftOrderSourcePrintDataItem
    {
        public string channelName { get; set; }

        public int totalCount { get; set; }

        public string totalReceivedAmt { get; set; }

    }
}
