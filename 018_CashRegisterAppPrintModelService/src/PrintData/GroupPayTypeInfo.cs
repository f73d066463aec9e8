/*
 * A group-pay type with its count and amount totals; its detail rows sit in groupPayDetailList,
 * which starts null.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class GroupPayTypeInfo
	{
		public string groupPayTypeName { get; set; }

		public string totalCount { get; set; }

		public string totalAmt { get; set; }

		public GroupPayTypeDetailInfo[] groupPayDetailList { get; set; }
	}
}
