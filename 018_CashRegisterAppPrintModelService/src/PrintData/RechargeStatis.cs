/*
 * One row keyed by pay name, with its count and amount.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class RechargeStatis
	{
		public string payName { get; set; }

		public string totalCount { get; set; }

		public string totalAmt { get; set; }
	}
}
