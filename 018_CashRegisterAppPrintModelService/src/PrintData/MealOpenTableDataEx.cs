/*
 * Table-opening data with every field as a string: it carries each field of MealOpenTableData plus
 * preOrderNo, and keeps diningTime and payList as text rather than an int and a list of PayItem.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class MealOpenTableDataEx
	{
		public string shopName { get; set; }

		public string title { get; set; }

		public string preOrderNo { get; set; }

		public string tableNm { get; set; }

		public string tableArea { get; set; }

		public string cashierId { get; set; }

		public string openTm { get; set; }

		public string openTmEx { get; set; }

		public string guestsCount { get; set; }

		public string deposit { get; set; }

		public string depositType { get; set; }

		public string depositRemarks { get; set; }

		public string diningTime { get; set; }

		public string userName { get; set; }

		public string phone { get; set; }

		public string orderNo { get; set; }

		public string printTm { get; set; }

		public string rePrint { get; set; }

		public string refundTm { get; set; }

		public string payList { get; set; }

		public string seatingNoDesc { get; set; }

		public string buffetTimeLimit { get; set; }
	}
}
