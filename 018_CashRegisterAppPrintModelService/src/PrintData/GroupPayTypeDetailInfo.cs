/*
 * One detail row under a group-pay type, with its discount count, discount amount and actual
 * amount.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class GroupPayTypeDetailInfo
	{
		public string groupPayName { get; set; }

		public string totalDisNum { get; set; }

		public string totalDisAmt { get; set; }

		public string totalActualAmt { get; set; }
	}
}
