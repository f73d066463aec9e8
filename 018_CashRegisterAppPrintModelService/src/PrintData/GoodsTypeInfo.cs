/*
 * Per-type sales totals for a report: count, amount and original amount as strings, plus a goods
 * name.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class GoodsTypeInfo
	{
		public string typeName { get; set; }

		public string totalCount { get; set; }

		public string totalAmt { get; set; }

		public string totalOriginalAmt { get; set; }

		public string goodsName { get; set; }
	}
}
