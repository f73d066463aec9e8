/*
 * A named group of report rows with its group amount and isFixed flag text; disList starts null.
 */
using System.Collections.Generic;

namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class LogoutDisPrintGroup
	{
		public string groupName { get; set; }

		public string isFixed { get; set; }

		public string groupDisAmt { get; set; }

		public List<LogoutDisPrintInfo> disList { get; set; }
	}
}
