/*
 * A type heading with count and amount totals over its goodsDataList rows; the array starts null.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class SaleGoodsInfoTypes
	{
		public string typeName { get; set; }

		public string totalCount { get; set; }

		public string totalAmt { get; set; }

		public SaleGoodsInfo[] goodsDataList { get; set; }
	}
}
