using CashRegisterApp.Common.AppConfig;
using System.Collections.Generic;

namespace CashRegisterApp.PrintModelService.Components.PrintData
{
#if false // older copy of LogoutPrintData (LogoutPrintData.cs is fuller and built); TaxInfoItem and CouponData below stand only here
	/// <summary>
	/// Structured data for the cashier's shift handover report, with the lists still as objects.
	/// </summary>
	public class LogoutPrintData
	{
		public string title { get; set; }

		public string shopName { get; set; }

		public string cashierId { get; set; }

		public string totalAmt { get; set; }

		public string totalCount { get; set; }

		public string avgAmt { get; set; }

		public string avgGuestsAmt { get; set; }

		public string totalGuestsCount { get; set; }

		public string payCount { get; set; }

		public string loginTimeStr { get; set; }

		public string logoutTimeStr { get; set; }

		public string totalRate { get; set; }

		public string refundCount { get; set; }

		public string refundAmt { get; set; }

		public string cashCount { get; set; }

		public string cashAmt { get; set; }

		public string imprestAmt { get; set; }

		public string totalWithdrawAmt { get; set; }

		public string payCashAmt { get; set; }

		public string cashRate { get; set; }

		public string yfkCount { get; set; }

		public string yfkAmt { get; set; }

		public string yfkRate { get; set; }

		public string yhkCount { get; set; }

		public string yhkAmt { get; set; }

		public string yhkRate { get; set; }

		public string wechatCount { get; set; }

		public string wechatAmt { get; set; }

		public string wechatRate { get; set; }

		public string alipayCount { get; set; }

		public string alipayAmt { get; set; }

		public string alipayRate { get; set; }

		public string otherPayCount { get; set; }

		public string otherPayAmt { get; set; }

		public string otherPayRate { get; set; }

		public string totalOrderDisAmt { get; set; }

		public string totalYhAmt { get; set; }

		public string totalRefundAmt { get; set; }

		public string grossProfit { get; set; }

		public LogoutDisPrintInfo[] disList { get; set; }

		public LogoutDisPrintInfo[] allPayAmtList { get; set; }

		public LogoutDisPrintInfo[] realPayAmtList { get; set; }

		public GroupPayTypeInfo[] groupPayTypeList { get; set; }

		public LogoutDisPrintGroup[] disListGroup { get; set; }

		public string rechargeTotalAmt { get; set; }

		public string rechargeTotalCount { get; set; }

		public string giftTotalAmt { get; set; }

		public string rechargeTotalCashPledge { get; set; }

		public RechargeStatis[] cashPledgeList { get; set; }

		public string historyRefundChargeAmt { get; set; }

		public string goodsListTtotalSaleAmt { get; set; }

		public string goodsListTotalNumber { get; set; }

		public RechargeStatis[] rechargeStatisList { get; set; }

		public PayTypeInfo[] paylst { get; set; }

		public OrderChannelInfo[] orderChannelList { get; set; }

		public GoodsTypeInfo[] goodsTypeList { get; set; }

		public SaleGoodsInfo[] goodsDataList { get; set; }

		public ShiftHourInfo[] shiftHourInfoList { get; set; }

		public OrderOperInfo[] orderOperInfoList { get; set; }

		public TimesCardInfo[] timesCardConsumeList { get; set; }

		public TimesCardInfo[] timesCardBuyList { get; set; }

		public string accountCount { get; set; }

		public string accountAmt { get; set; }

		/// <summary>
		/// Collection properties start empty so the report can be built even when a section has no
		/// data.
		/// </summary>
		public List<RechargeStatis> couponBuyList { get; set; } = new List<RechargeStatis>();

		public List<RechargeStatis> giftCardBuyList { get; set; } = new List<RechargeStatis>();

		public List<RechargeStatis> membershipCardBuyList { get; set; } = new List<RechargeStatis>();

		public List<RechargeStatis> blindBoxBuyList { get; set; } = new List<RechargeStatis>();

		public List<RechargeStatis> memberLevelBuyList { get; set; } = new List<RechargeStatis>();

		public string printFreeGoodsNumber { get; set; }

		public string printFreeGoodsPrice { get; set; }

		public string printBackGoodsNumber { get; set; }

		public string printBackGoodsPrice { get; set; }

		public string timesCardTotalAmt { get; set; }

		public string oilCardTotalAmt { get; set; }

		public string memberLevelTotalAmt { get; set; }

		public string memberLevelTotalCount { get; set; }

		public string dataChannel { get; set; }

		public string chargeOffDisAmt { get; set; }

		public string totalCashPledgeAmt { get; set; }

		public string allCashPledgeAmt { get; set; }

		public string tips { get; set; }

		public List<CouponData> couponData { get; set; } = new List<CouponData>();

		public string queryTimeType { get; set; }

		public string allPayAmt { get; set; }

		public string realPayAmt { get; set; }

		public string printTm { get; set; }

		public string originalTaxAmt { get; set; }

		public string totalTaxRefundAmt { get; set; }

		public string totalTaxAmt { get; set; }

		public string freeRechargeTotalCount { get; set; }

		public string freeRechargeTotalAmt { get; set; }

		/// <summary>
		/// Builds the printable extra-fee block on every read. Income-counted fees come first under
		/// their heading, then fees not counted in income under theirs, each block closed by a
		/// blank line, then the grand total if one is set.
		/// </summary>
		public List<ExtraFeeIncludeIncomeItem> extraFeeList
		{
			// Reading this property prefixes two spaces to every item name in both source lists
			// each time; reading twice indents them twice, so read it once per print.
			get
			{
				List<ExtraFeeIncludeIncomeItem> list = new List<ExtraFeeIncludeIncomeItem>();
				// An empty income-counted list yields no heading and no blank separator.
				if (extraFeeIncludeIncomeList.Count > 0)
				{
					foreach (ExtraFeeIncludeIncomeItem extraFeeIncludeIncome in extraFeeIncludeIncomeList)
					{
						extraFeeIncludeIncome.name = "  " + extraFeeIncludeIncome.name;
					}
					list.AddRange(extraFeeIncludeIncomeList);
					// The heading goes at index 0, above the indented items, carrying the section
					// total.
					list.Insert(0, new ExtraFeeIncludeIncomeItem
					{
						amt = extraFeeIncludeIncomeTotalAmt,
						name = RenriTecConfig.zh("附加费(计实收)")
					});
					// A blank-name, zero-amount row serves as the gap between sections.
					list.Add(new ExtraFeeIncludeIncomeItem
					{
						amt = "0",
						name = " "
					});
				}
				if (extraFeeExcludeIncomeList.Count > 0)
				{
					foreach (ExtraFeeIncludeIncomeItem extraFeeExcludeIncome in extraFeeExcludeIncomeList)
					{
						extraFeeExcludeIncome.name = "  " + extraFeeExcludeIncome.name;
					}
					// Remembering the count before AddRange puts the second heading right above
					// its own items rather than at the top. Example: 2 included items give
					// heading, 2 items and a blank row, 4 rows, so the second heading goes at
					// index 4.
					int excludeStart = list.Count;
					list.AddRange(extraFeeExcludeIncomeList);
					list.Insert(excludeStart, new ExtraFeeIncludeIncomeItem
					{
						amt = extraFeeExcludeIncomeTotalAmt,
						name = RenriTecConfig.zh("附加费(不计实收)")
					});
					list.Add(new ExtraFeeIncludeIncomeItem
					{
						amt = "0",
						name = " "
					});
				}
				// The total line is only added when some section was printed, so an empty report
				// shows no lone total.
				if (list.Count > 0 && !string.IsNullOrEmpty(extraFeeTotalAmt))
				{
					list.Add(new ExtraFeeIncludeIncomeItem
					{
						name = RenriTecConfig.zh("附加费合计"),
						amt = extraFeeTotalAmt
					});
				}
				return list;
			}
		}

		public string extraFeeIncludeIncomeTotalAmt { get; set; }

		public List<ExtraFeeIncludeIncomeItem> extraFeeIncludeIncomeList { get; set; } = new List<ExtraFeeIncludeIncomeItem>();

		public string extraFeeExcludeIncomeTotalAmt { get; set; }

		public List<ExtraFeeIncludeIncomeItem> extraFeeExcludeIncomeList { get; set; } = new List<ExtraFeeIncludeIncomeItem>();

		public string extraFeeTotalAmt { get; set; }

		public List<LogoutDisPrintInfo> sumOfBusiness { get; set; } = new List<LogoutDisPrintInfo>();

		public List<SaleGoodsInfoTypes> saleGoodsTypeList { get; set; } = new List<SaleGoodsInfoTypes>();

		public List<SaleGoodsInfo> goodsList { get; set; } = new List<SaleGoodsInfo>();

		public List<SaleGoodsInfo> freeGoodsList { get; set; } = new List<SaleGoodsInfo>();

		public List<SaleGoodsInfo> backGoodsList { get; set; } = new List<SaleGoodsInfo>();

		public List<TaxInfoItem> taxInfoList { get; set; } = new List<TaxInfoItem>();
	}
#endif
	/// <summary>
	/// One tax summary line: a type code, a name, the count and the total tax.
	/// </summary>
	public class TaxInfoItem
	{
		private string _taxTypeName;

		public string taxType { get; set; }

		/// <summary>
		/// Code "01" prefixes the inner-tax marker and "02" the outer-tax marker; any other code
		/// shows the stored name alone.
		/// </summary>
		public string taxTypeName
		{
			get
			{
				string text = "";
				if (taxType == "01")
				{
					text = RenriTecConfig.zh("【内】");
				}
				else if (taxType == "02")
				{
					text = RenriTecConfig.zh("【外】");
				}
				return text + _taxTypeName;
			}
			set
			{
				_taxTypeName = value;
			}
		}

		public string taxCount { get; set; }

		public string totalTaxAmount { get; set; }
	}
	public class CouponData
	{
		public string totalDisAmt { get; set; }

		public string couponCount { get; set; }

		public string couponName { get; set; }
	}
}
