/*
 * One merged table: its ids and third order number as strings, and orderDisAmt as Int64, used in
 * mergeTableList.
 */
using System;

namespace CashRegisterApp.MealClusterService.Components.TransData
{
    public class MergeTable
    {
        public string tableEvmemexId { set; get; }
        public string tableTermName { set; get; }
        public string thirdOrderNo { set; get; }
        public Int64 orderDisAmt { set; get; }
    }
}
