/*
 * One report row: a name, a count and a value, all strings.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class LogoutDisPrintInfo
	{
		public string name { get; set; }

		public string count { get; set; }

		public string val { get; set; }
	}
}
