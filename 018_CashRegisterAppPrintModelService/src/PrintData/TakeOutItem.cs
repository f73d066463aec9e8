/*
 * One named row with count, total and average amounts plus totalOrderDisAmt and totalYhAmt, all
 * held as strings.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class TakeOutItem
	{
		public string name { get; set; }

		public string totalOrderDisAmt { get; set; }

		public string totalYhAmt { get; set; }

		public string totalAmt { get; set; }

		public string totalCount { get; set; }

		public string avgAmt { get; set; }
	}
}
