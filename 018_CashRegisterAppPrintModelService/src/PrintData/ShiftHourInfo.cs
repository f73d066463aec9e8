/*
 * One hourly row: the hour text with its count, number and amount.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class ShiftHourInfo
	{
		public string hourString { get; set; }

		public string totalCount { get; set; }

		public string totalNumber { get; set; }

		public string totalAmt { get; set; }
	}
}
