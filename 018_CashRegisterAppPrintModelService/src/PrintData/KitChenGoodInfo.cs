/*
 * One goods line for a kitchen ticket: name, number, unit, prices, package and extra descriptions,
 * all as strings, with add-price and practice entries and a spec list nested inside.
 */
using System.Collections.Generic;

namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class KitChenGoodInfo
	{
		/// <summary>
		/// Starts as an empty string rather than null.
		/// </summary>
		public string _remarks { get; set; } = "";

		public string goodsPkgName { get; set; }

		public string goodsName { get; set; }

		public string goodsNumber { get; set; }

		public string goodsUnit { get; set; }

		public string goodsPrice { get; set; }

		public string cashierDisPrice { get; set; }

		public string totalPrice { get; set; }

		public string goodsExtraDisPrice { get; set; }

		public string _goodsExtraDisPrice { get; set; }

		public string goodsExtraDesc { get; set; }

		public string goodsExtraDescEx { get; set; }

		public string pkgFlag { get; set; }

		public AddPriceInfo[] _addPriceList { get; set; }

		public GoodsPracticeDesc[] goodsPracticeList { get; set; }

		public string detailType { get; set; }

		/// <summary>
		/// Starts as an empty list so specs can be added without a null check, while the two arrays
		/// above start null.
		/// </summary>
		public List<goodsSpec> goodsSpecList { get; set; } = new List<goodsSpec>();

		public string dishCashierName { get; set; }
	}
}
