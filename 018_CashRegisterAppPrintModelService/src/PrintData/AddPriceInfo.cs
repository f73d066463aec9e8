/*
 * One add-price line: a description text and its price, both kept as strings.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class AddPriceInfo
	{
		public string detailDesc { get; set; }

		public string price { get; set; }
	}
}
