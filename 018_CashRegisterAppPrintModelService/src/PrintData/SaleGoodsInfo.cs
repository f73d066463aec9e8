/*
 * One goods row of a sales report: id, name, type, number, and total and original prices, plus
 * back and free number and price pairs, every one a string.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class SaleGoodsInfo
	{
		public string goodsName { get; set; }

		public string goodsNumber { get; set; }

		public string totalGoodsPrice { get; set; }

		public string totalOriginalPrice { get; set; }

		public string detailType { get; set; }

		public string goodsId { get; set; }

		public string backGoodsPrice { get; set; }

		public string backGoodsNumber { get; set; }

		public string freeGoodsPrice { get; set; }

		public string freeGoodsNumber { get; set; }
	}
}
