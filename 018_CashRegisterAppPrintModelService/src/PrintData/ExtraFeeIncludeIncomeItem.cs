/*
 * One fee row holding a display name and an amount, both as strings.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class ExtraFeeIncludeIncomeItem
	{
		public string name { get; set; }

		public string amt { get; set; }
	}
}
