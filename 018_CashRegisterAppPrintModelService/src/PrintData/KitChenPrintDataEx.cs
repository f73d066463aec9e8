/*
 * Kitchen ticket data held entirely as strings: besides the shop, order, amount and timing fields
 * it carries taxes and cusSerFee, and the goods as one goodsList string instead of typed objects.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class KitChenPrintDataEx
	{
		public string shopName { get; set; }

		public string title { get; set; }

		public string mealCode { get; set; }

		public string termName { get; set; }

		public string guestsCount { get; set; }

		public string cashierName { get; set; }

		public string orderNo { get; set; }

		public string crtTm { get; set; }

		public string printTm { get; set; }

		public string userMemo { get; set; }

		public string goodsList { get; set; }

		public string orderAmt { get; set; }

		public string orderTotalAmt { get; set; }

		public string goodsTotalNumber { get; set; }

		public string qrCodeUrl { get; set; }

		public string taxes { get; set; }

		public string cusSerFee { get; set; }

		public string depositRemarks { get; set; }

		public string buffetTimeLimit { get; set; }
	}
}
