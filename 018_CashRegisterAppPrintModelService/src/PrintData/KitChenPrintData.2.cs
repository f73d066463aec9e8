/*
 * Kitchen ticket data: shop, order, amount and timing fields as strings, with the goods either as
 * type groups in goodsTypes, each holding its own goods array, or as a single line in goodsInfo.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class KitChenPrintData
	{
		public string shopName { get; set; }

		public string title { get; set; }

		public string mealCode { get; set; }

		public string orderAmt { get; set; }

		public string orderTotalAmt { get; set; }

		public string orderTm { get; set; }

		public string orderTmDesc { get; set; }

		public string cashierName { get; set; }

		public string orderNo { get; set; }

		public string thirdOrderNo { get; set; }

		public string guestsCount { get; set; }

		public string goodsTotalNumber { get; set; }

		public string userMemo { get; set; }

		public string rePrint { get; set; }

		public string mealTm { get; set; }

		public string termName { get; set; }

		public string transName { get; set; }

		public string exceptionMessage { get; set; }

		public string qrCodeUrl { get; set; }

		/// <summary>
		/// Neither goods field is initialized, so either one is null until a caller sets it.
		/// </summary>
		public KitChenGoodType[] goodsTypes { get; set; }

		public KitChenGoodInfo goodsInfo { get; set; }

		public string printTm { get; set; }

		public string depositRemarks { get; set; }

		public string buffetTimeLimit { get; set; }
	}
}
