/*
 * One pay type row: name, count and amount, with rmk1 and rmk2 as extra text.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class PayTypeInfo
	{
		public string name { get; set; }

		public string count { get; set; }

		public string amt { get; set; }

		public string rmk1 { get; set; }

		public string rmk2 { get; set; }
	}
}
