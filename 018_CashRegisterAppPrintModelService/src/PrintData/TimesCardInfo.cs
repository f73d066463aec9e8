/*
 * One card row: card name, trade count and trade amount.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class TimesCardInfo
	{
		public string cardName { get; set; }

		public string tradeCount { get; set; }

		public string tradeAmt { get; set; }
	}
}
