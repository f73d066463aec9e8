/*
 * Header fields of a kitchen completion print, every one a string, covering shop, order, table,
 * time and channel details; the goods come as a single goodsList string rather than as objects.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class KitChenGoodsComplatePrintDataEx
	{
		public string title { get; set; }

		public string shopName { get; set; }

		public string mealCode { get; set; }

		public string tableName { get; set; }

		public string orderNo { get; set; }

		public string thirdOrderNo { get; set; }

		public string appSn { get; set; }

		public string printTm { get; set; }

		public string userMemo { get; set; }

		public string orderType { get; set; }

		public string channelType { get; set; }

		public string goodsList { get; set; }

		public string orderSource { get; set; }
	}
}
