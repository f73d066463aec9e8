/*
 * Label data for one goods item, all strings apart from the goodsDescList array. mainGoodsName and
 * mainGoodsAttr fall back to goodsName and goodsAttr while their own values are unset, so a caller
 * that fills only goodsName and goodsAttr still gets main values.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class MarkGoodsPrintData
	{
		private string _mainGoodsName;

		private string _mainGoodsAttr;

		public string shopName { get; set; }

		public string goodsName { get; set; }

		/// <summary>
		/// Returns goodsName while the stored value is null or empty; example: with goodsName "Tea"
		/// and nothing set here, this reads "Tea", and setting "" later restores that fallback.
		/// </summary>
		public string mainGoodsName
		{
			get
			{
				if (string.IsNullOrEmpty(_mainGoodsName))
				{
					return goodsName;
				}
				return _mainGoodsName;
			}
			set
			{
				_mainGoodsName = value;
			}
		}

		public string subGoodsName { get; set; }

		/// <summary>
		/// Same fallback as mainGoodsName, reading goodsAttr while the stored value is null or
		/// empty.
		/// </summary>
		public string mainGoodsAttr
		{
			get
			{
				if (string.IsNullOrEmpty(_mainGoodsAttr))
				{
					return goodsAttr;
				}
				return _mainGoodsAttr;
			}
			set
			{
				_mainGoodsAttr = value;
			}
		}

		public string goodsAttr { get; set; }

		public string subGoodsAttr { get; set; }

		public string goodsSpec { get; set; }

		public string orderNo { get; set; }

		public string mealCode { get; set; }

		public string index { get; set; }

		public string time { get; set; }

		public string cashierDisPrice { get; set; }

		public string goodsPrice { get; set; }

		public string goodsMemberPrice { get; set; }

		public string orderSrc { get; set; }

		public string goodsWeight { get; set; }

		public string stockZhUnit { get; set; }

		public string remark { get; set; }

		public string tableName { get; set; }

		public string phone { get; set; }

		public string memberName { get; set; }

		public string reserveDesc { get; set; }

		public string formulaSpec { get; set; }

		public string goodsDesc { get; set; }

		public string makeQRtxt { get; set; }

		public string barCode62 { get; set; }

		public string goodsPkgName { get; set; }

		public string[] goodsDescList { get; set; }

		public string descList { get; set; }

		public string attrList { get; set; }

		public string mealTmEx { get; set; }

		public string address { get; set; }

		public string userPhone { get; set; }
	}
}
