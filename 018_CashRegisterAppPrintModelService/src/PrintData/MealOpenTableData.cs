/*
 * Table-opening data: table, guests, deposit, customer and time fields, with the dining time as an
 * int and the payments as a list of PayItem rows that starts empty.
 */
using System.Collections.Generic;

namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class MealOpenTableData
	{
		public string shopName { get; set; }

		public string tableNm { get; set; }

		public string tableArea { get; set; }

		public string cashierId { get; set; }

		public string openTm { get; set; }

		public string openTmEx { get; set; }

		public string guestsCount { get; set; }

		public string deposit { get; set; }

		public string depositType { get; set; }

		public string depositRemarks { get; set; }

		public int diningTime { get; set; }

		public string userName { get; set; }

		public string phone { get; set; }

		public string orderNo { get; set; }

		public string printTm { get; set; }

		public string rePrint { get; set; }

		public string title { get; set; }

		public string refundTm { get; set; }

		public string seatingNoDesc { get; set; }

		public string buffetTimeLimit { get; set; }

		/// <summary>
		/// Starts empty so payments can be added without creating the list, and an unset section
		/// reads as empty rather than null.
		/// </summary>
		public List<PayItem> payList { get; set; } = new List<PayItem>();
	}
	/// <summary>
	/// One payment line: a pay name and its amount.
	/// </summary>
	public class PayItem
	{

		public string payName { get; set; }
		public string payAmt { get; set; }

	}
}
