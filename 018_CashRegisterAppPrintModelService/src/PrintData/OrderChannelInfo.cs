/*
 * Per-channel order totals: type and name, order count, discount and received amounts, and average
 * order amount, all strings.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class OrderChannelInfo
	{
		public string channelType { get; set; }

		public string channelName { get; set; }

		public string totalCount { get; set; }

		public string totalOrderDisAmt { get; set; }

		public string totalReceivedAmt { get; set; }

		public string avgOrderAmt { get; set; }

		public string totalDiscountAmt { get; set; }
	}
}
