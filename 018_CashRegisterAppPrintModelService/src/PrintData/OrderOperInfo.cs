/*
 * One operation row: its name, count and total amount.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class OrderOperInfo
	{
		public string operName { get; set; }

		public string count { get; set; }

		public string totalAmt { get; set; }
	}
}
