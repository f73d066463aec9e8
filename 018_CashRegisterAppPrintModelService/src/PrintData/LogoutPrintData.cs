/*
 * Print models for a shift handover report, plus AddPriceInfo, a description and price pair used
 * by kitchen goods lines. LogoutPrintData holds sales, refund, payment-channel, recharge, tax and
 * goods totals as strings, with many detail lists that start out as empty lists. Its one computed
 * member, extraFeeList, merges the included-income and excluded-income extra-fee lists into a
 * single list for printing, adding a header row, indented detail rows and separator rows, then an
 * optional grand-total row.
 */
using System;
using System.Collections.Generic;

namespace CashRegisterApp.PrintModelService.Components.PrintData
{
    /// <summary>
    /// One add-on price line: a description and its price, both strings.
    /// </summary>
    public class AddPriceInfo
    {
        public string detailDesc { get; set; }
        public string price { get; set; }
    }
    /// <summary>
    /// Shift handover report data. Amounts, counts and rates arrive pre-formatted as strings, and
    /// the report lists are arrays or lists of per-channel, per-category or per-hour rows.
    /// </summary>
    public class LogoutPrintData
    {
        public string title { get; set; }

        public string shopName { get; set; }

        public string cashierId { get; set; }
        /// <summary>
        /// 交班销售额
        /// </summary>
        public string totalAmt { get; set; }
        /// <summary>
        /// 交班笔数
        /// </summary>
        public string totalCount { get; set; }
        /// <summary>
        /// 交班人均
        /// </summary>
        public string avgAmt { get; set; }
        /// <summary>
        /// 人均客单价 = 订单实收(即未退款的真实收的钱)/订单总人数
        /// </summary>
        public string avgGuestsAmt { get; set; }
        /// <summary>
        /// 交班总人数
        /// </summary>
        public string totalGuestsCount { get; set; }
        /// <summary>
        /// 交班已收笔
        /// </summary>
        public string payCount { get; set; }

        public string loginTimeStr { get; set; }

        public string logoutTimeStr { get; set; }

        public string totalRate { get; set; }

        /// <summary>
        /// 退款笔
        /// </summary>
        public string refundCount { get; set; }

        /// <summary>
        /// 退款额
        /// </summary>
        public string refundAmt { get; set; }

        /// <summary>
        /// 现金笔
        /// </summary>
        public string cashCount { get; set; }

        /// <summary>
        /// 现金额
        /// </summary>
        public string cashAmt { get; set; }

        /// <summary>
        /// 备用金
        /// </summary>
        public string imprestAmt { get; set; }

        /// <summary>
        /// 各种渠道包含的备用金总额
        /// </summary>
        public string totalWithdrawAmt { get; set; }

        /// <summary>
        /// 应缴款
        /// </summary>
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

        //实收支付方式汇总
        public LogoutDisPrintInfo[] allPayAmtList { get; set; }

        //实收支付方式汇总
        public LogoutDisPrintInfo[] realPayAmtList { get; set; }

        public GroupPayTypeInfo[] groupPayTypeList { get; set; }

        public LogoutDisPrintGroup[] disListGroup { get; set; }
        public string rechargeTotalAmt { get; set; }
        public string rechargeTotalCount { get; set; }
        public string giftTotalAmt { get; set; }
        public string rechargeTotalCashPledge { get; set; }
        /// <summary>
        /// 包含 0 充值押金 ; 1 购卡手续费;2 购盲盒手续费
        /// </summary>
        public RechargeStatis[] cashPledgeList { get; set; }

        public string historyRefundChargeAmt { get; set; }
        public string goodsListTtotalSaleAmt { get; set; }
        public string goodsListTotalNumber { get; set; }
        public RechargeStatis[] rechargeStatisList { get; set; }

        /// <summary>
        /// 0.充值，1.购全年卡，2.购次卡，3.次卡消费，4.刷卡消费，5.购优惠券、6、充油卡，7.购盲盒
        /// </summary>
        public RechargeStatis[] chargeOffPayTypeList { get; set; }
        public RechargeStatis[] refundDetailList { get; set; }
        public PayTypeInfo[] paylst { get; set; }
        public OrderChannelInfo[] orderChannelList { get; set; }
        public GoodsTypeInfo[] goodsTypeList { get; set; }
        public SaleGoodsInfo[] goodsDataList { get; set; }
        public ShiftHourInfo[] shiftHourInfoList { get; set; }
        public OrderOperInfo[] orderOperInfoList { get; set; }
        /// <summary>
        /// 次卡核销后剩余余额
        /// </summary>
        public TimesCardInfo[] timesCardConsumeList { get; set; }
        /// <summary>
        /// 次卡购买后剩余余额
        /// </summary>
        public TimesCardInfo[] timesCardBuyList { get; set; }
        public string accountCount { get; set; }
        public string accountAmt { get; set; }
        public string printFreeGoodsNumber { get; set; }
        public string printFreeGoodsPrice { get; set; }

        public string printBackGoodsNumber { get; set; }
        public string printBackGoodsPrice { get; set; }
        public string timesCardTotalAmt { get; set; }
        public string oilCardTotalAmt { get; set; }
        public string memberLevelTotalAmt { get; set; }
        public string memberLevelTotalCount { get; set; }
        public string dataChannel { get; set; }
        /// <summary>
        /// String is the same type as string; the capitalised spelling changes nothing.
        /// </summary>
        public String chargeOffDisAmt { get; set; }
        public String totalCashPledgeAmt { get; set; }
        public String allCashPledgeAmt { get; set; }
        public String tips { get; set; }
        public string queryTimeType { get; set; }
        public string allPayAmt { get; set; }
        public string realPayAmt { get; set; }
        public string printTm { get; set; }

        public string originalTaxAmt { get; set; }
        public string totalTaxRefundAmt { get; set; }
        public string totalTaxAmt { get; set; }

        /// <summary>
        /// Starts empty so callers can add tax rows without a null check.
        /// </summary>
        public List<TaxInfoItem> taxInfoList { get; set; } = new List<TaxInfoItem>();
        /// <summary>
        /// 免费充值笔数
        /// </summary>
        public string freeRechargeTotalCount { get; set; }
        /// <summary>
        /// 免费充值金额
        /// </summary>
        public string freeRechargeTotalAmt { get; set; }

        /// <summary>
        /// 附加费总额
        /// </summary>
        public List<ExtraFeeIncludeIncomeItem> extraFeeList
        {
            // Reads Count on both source lists, so it needs them to be non-null; they start as
            // empty lists. The source items are renamed in place, and the list itself is built
            // fresh on each read.
            get
            {
                List<ExtraFeeIncludeIncomeItem> result = new List<ExtraFeeIncludeIncomeItem>();

                // 计实收附加费
                if (this.extraFeeIncludeIncomeList.Count > 0)
                {
                    // 在详情前加两个空字符，用来区分
                    foreach(ExtraFeeIncludeIncomeItem item in this.extraFeeIncludeIncomeList)
                    {
                        // Prefixes the stored item's own name, which changes the object held in
                        // extraFeeIncludeIncomeList, not a copy.
                        item.name = "  " + item.name;
                    }

                    // Header, details and separator for the included-income block are built here;
                    // when this list is empty the whole block is skipped and nothing is added.
                    result.AddRange(this.extraFeeIncludeIncomeList);

                    // 在这个列表的开头插入分类
                    result.Insert(0, new ExtraFeeIncludeIncomeItem { amt = this.extraFeeIncludeIncomeTotalAmt, name = "附加费(计实收)" } );

                    // 在结尾加个防伪字符，避免与下一分类的内容重合
                    result.Add(new ExtraFeeIncludeIncomeItem { amt = "0", name = " " });
                }

                // 不计实收附加费
                if (this.extraFeeExcludeIncomeList.Count > 0)
                {
                    // 在详情前加两个空字符，用来区分
                    foreach (ExtraFeeIncludeIncomeItem item in this.extraFeeExcludeIncomeList)
                    {
                        // Same in-place two-space prefix, applied to the excluded-income items.
                        item.name = "  " + item.name;
                    }
                    // The header index is computed after this AddRange. Example: the
                    // included-income block gives header, A, B and a blank row, so Count is 4;
                    // adding C makes it 5, and the header goes in at 5 - 1 = 4, just before C.
                    // With no included-income block it goes in at 0.
                    result.AddRange(this.extraFeeExcludeIncomeList);

                    // 在这个列表的开头插入分类
                    result.Insert(result.Count - this.extraFeeExcludeIncomeList.Count, new ExtraFeeIncludeIncomeItem { amt = this.extraFeeExcludeIncomeTotalAmt, name = "附加费(不计实收)" });

                    // 在结尾加个防伪字符，避免与下一分类的内容重合
                    result.Add(new ExtraFeeIncludeIncomeItem { amt = "0", name = " " });
                }
                
                // 合计
                if(result.Count > 0 && !string.IsNullOrEmpty(this.extraFeeTotalAmt))
                {
                    // The total row is added only when at least one block produced rows and
                    // extraFeeTotalAmt is non-empty. With both blocks present the result runs:
                    // included header, indented items, blank row, excluded header, indented items,
                    // blank row, total.
                    result.Add(new ExtraFeeIncludeIncomeItem { name = "附加费合计", amt = this.extraFeeTotalAmt });
                }

                return result;
            }
        }

        /// <summary>
        /// 附加费(计实收)总额
        /// </summary>
        public string extraFeeIncludeIncomeTotalAmt { get; set; }

        /// <summary>
        /// 附加费(不计实收)总额
        /// </summary>
        public string extraFeeExcludeIncomeTotalAmt { get; set; }

        /// <summary>
        /// 附加费总额
        /// </summary>
        public string extraFeeTotalAmt { get; set; }

        /// <summary>
        /// 附加费(计实收)
        /// </summary>
        public List<ExtraFeeIncludeIncomeItem> extraFeeIncludeIncomeList { get; set; } = new List<ExtraFeeIncludeIncomeItem>();

        /// <summary>
        /// 附加费(不计实收)
        /// </summary>
        public List<ExtraFeeIncludeIncomeItem> extraFeeExcludeIncomeList { get; set; } = new List<ExtraFeeIncludeIncomeItem>();

        /// <summary>
        /// 汇总的-所有的
        /// </summary>
        public List<RechargeStatis> couponBuyList { get; set; } = new List<RechargeStatis>();
        /// <summary>
        /// 汇总的-所有的
        /// </summary>
        public List<RechargeStatis> giftCardBuyList { get; set; } = new List<RechargeStatis>();
        /// <summary>
        /// 汇总的-所有的
        /// </summary>
        public List<RechargeStatis> membershipCardBuyList { get; set; } = new List<RechargeStatis>();
        /// <summary>
        /// 汇总的-所有的
        /// </summary>
        public List<RechargeStatis> blindBoxBuyList { get; set; } = new List<RechargeStatis>();
        /// <summary>
        /// 会员升级卡购买金额
        /// </summary>
        public List<RechargeStatis> memberLevelBuyList { get; set; } = new List<RechargeStatis>();
        /// <summary>
        /// 汇总的-2.13版本等
        /// </summary>
        public List<CouponData> couponData { get; set; } = new List<CouponData>();

        /// <summary>
        /// 赠送商品
        /// </summary>
        public List<SaleGoodsInfo> freeGoodsList { get; set; } = new List<SaleGoodsInfo>();
        /// <summary>
        /// 已退商品
        /// </summary>
        public List<SaleGoodsInfo> backGoodsList { get; set; } = new List<SaleGoodsInfo>();
        /// <summary>
        /// 经营情况汇总-第二版
        /// </summary>
        public List<LogoutDisPrintInfo> sumOfBusiness { get; set; } = new List<LogoutDisPrintInfo>();
        /// <summary>
        /// 分类统计信息
        /// </summary>
        public List<SaleGoodsInfoTypes> saleGoodsTypeList { get; set; } = new List<SaleGoodsInfoTypes>();
        /// <summary>
        /// 按菜单
        /// </summary>
        public List<SaleGoodsInfo> goodsList { get; set; } = new List<SaleGoodsInfo>();
    }
}
