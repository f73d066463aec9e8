/*
 * Shift report data kept as strings, from shop and login and logout times through payment totals,
 * recharge, card and goods sections to tax totals. Sections such as disList, paylst and
 * goodsDataList are each a single text field, not a collection; couponData is the only collection,
 * a list of CouponData rows that starts empty. The title starts with a fixed heading run through
 * zh, and ConvertZeroToEmpty is a static helper that turns a zero figure into an empty string.
 */
using CashRegisterApp.Common.AppConfig;
using System.Collections.Generic;

namespace CashRegisterApp.PrintModelService.Components.PrintData
{
	public class LogoutPrintDataEx
	{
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

		public string payCashAmt { get; set; }

		public string imprestAmt { get; set; }

		public string totalWithdrawAmt { get; set; }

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

		public string disList { get; set; }

		public string groupPayTypeList { get; set; }

		public string rechargeTotalAmt { get; set; }

		public string rechargeTotalCount { get; set; }

		public string giftTotalAmt { get; set; }

		public string rechargeTotalCashPledge { get; set; }

		public string cashPledgeList { get; set; }

		public string historyRefundChargeAmt { get; set; }

		public string rechargeStatisList { get; set; }

		public string paylst { get; set; }

		public string takeOutList { get; set; }

		public string goodsListTtotalSaleAmt { get; set; }

		public string goodsListTotalNumber { get; set; }

		public string goodsTypeList { get; set; }

		public string orderOperInfoList { get; set; }

		public string shiftHourInfoList { get; set; }

		public string accountCount { get; set; }

		public string accountAmt { get; set; }

		public string couponBuyList { get; set; }

		public string printFreeGoodsNumber { get; set; }

		public string printFreeGoodsPrice { get; set; }

		public string printBackGoodsNumber { get; set; }

		public string printBackGoodsPrice { get; set; }

		public string timesCardTotalAmt { get; set; }

		public string oilCardTotalAmt { get; set; }

		public string memberLevelTotalAmt { get; set; }

		public string timesCardConsumeList { get; set; }

		public string timesCardBuyList { get; set; }

		public string giftCardBuyList { get; set; }

		public string membershipCardBuyList { get; set; }

		public string blindBoxBuyList { get; set; }

		public string goodsDataList { get; set; }

		public string dataChannel { get; set; }

		public string chargeOffDisAmt { get; set; }

		public string totalCashPledgeAmt { get; set; }

		public string allCashPledgeAmt { get; set; }

		public string tips { get; set; }

		public string memberLevelBuyList { get; set; }

		public string allPayAmt { get; set; }

		public string realPayAmt { get; set; }

		public string allPayAmtList { get; set; }

		public string realPayAmtList { get; set; }

		public string backGoodsList { get; set; }

		public string freeGoodsList { get; set; }

		public string printTm { get; set; }

		public string taxInfoList { get; set; }

		/// <summary>
		/// Null or empty input comes back unchanged; otherwise the text is parsed as a float with
		/// the current culture, and a result equal to zero gives string.Empty while anything else
		/// returns the original text. Examples: "0.00" gives "", "12.5" stays "12.5".
		/// </summary>
		public static string ConvertZeroToEmpty(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			// A failed parse leaves result at 0, so text that is not a number, such as "abc", also
			// comes back empty; the outcome rests on result alone.
			float.TryParse(value, out float result);
			if (result == 0f)
			{
				return string.Empty;
			}
			return value;
		}

		public string originalTaxAmt { get; set; }

		public string totalTaxRefundAmt { get; set; }

		public string totalTaxAmt { get; set; }

		public string freeRechargeTotalAmt { get; set; }

		public string freeRechargeTotalCount { get; set; }

		public string extraFeeIncludeIncome { get; set; }

		public string sumOfBusiness { get; set; }

		/// <summary>
		/// Defaults to a fixed heading from zh, so a caller sets title only to replace it.
		/// </summary>
		public string title { get; set; } = RenriTecConfig.zh("交班报表");

		/// <summary>
		/// Starts as an empty list so coupon rows can be added directly and an unset section reads
		/// as empty rather than null.
		/// </summary>
		public List<CouponData> couponData { get; set; } = new List<CouponData>();
	}
}
