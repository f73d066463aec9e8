/*
 * A named type heading and the kitchen goods lines grouped under it.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class KitChenGoodType
	{
		public string typeName { get; set; }

		public KitChenGoodInfo[] goods { get; set; }
	}
}
