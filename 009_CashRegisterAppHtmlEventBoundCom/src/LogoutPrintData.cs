using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Shift-handover receipt data; all amounts, counts and rates are text, so no arithmetic is
    /// done here.
    /// </summary>
    public class LogoutPrintData
    {
        /// <summary>
        /// 是否拥有查看所有门店的权限，0-没有  1-有
        /// </summary>
        public string hasShopRight { get; set; }
        /// <summary>
        /// 是否打印交班指标，Y-是 N-否
        /// </summary>
        public string printShiftInfo { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string shopName { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string cashierId { get; set; }
        /// <summary>
        /// 销售金额(含赠送，商品销售总额 - 优惠金额（含打折优惠等）- 尾数优惠)
        /// </summary>
        public string totalAmt { get; set; }
        /// <summary>
        /// 笔数(服务项目个数)
        /// </summary>
        public string totalCount { get; set; }
        /// <summary>
        /// 客单价(服务项目均价)
        ///  销售金额/笔数
        /// </summary>
        public string avgAmt { get; set; }
        /// <summary>
        /// 客人均价
        /// </summary>
        public string avgGuestsAmt { get; set; }
        /// <summary>
        /// 客人总人数
        /// </summary>
        public string totalGuestsCount { get; set; }
        /// <summary>
        /// 交款笔数
        /// </summary>
        public string payCount { get; set; }
        /// <summary>
        /// 登录时间 yyyyMMddHHmmss
        /// </summary>
        public string loginTimeStr { get; set; }
        /// <summary>
        /// 退出时间 yyyyMMddHHmmss
        /// </summary>
        public string logoutTimeStr { get; set; }
        /// <summary>
        /// 销售占比
        /// </summary>
        public string totalRate { get; set; }
        /// <summary>
        /// 退货笔数
        /// </summary>
        public string refundCount { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public string refundAmt { get; set; }
        /// <summary>
        /// 现金支付笔数
        /// </summary>
        public string cashCount { get; set; }
        /// <summary>
        /// 现金支付金额
        /// </summary>
        public string cashAmt { get; set; }
        /// <summary>
        /// 现金支付金额占比
        /// </summary>
        public string cashRate { get; set; }
        /// <summary>
        /// 储值卡笔数
        /// </summary>
        public string yfkCount { get; set; }
        /// <summary>
        /// 储值卡支付金额
        /// </summary>
        public string yfkAmt { get; set; }
        /// <summary>
        /// 储值卡占比
        /// </summary>
        public string yfkRate { get; set; }
        /// <summary>
        /// 银行卡笔数
        /// </summary>
        public string yhkCount { get; set; }
        /// <summary>
        /// 银行卡支付金额
        /// </summary>
        public string yhkAmt { get; set; }
        /// <summary>
        /// 银行卡占比
        /// </summary>
        public string yhkRate { get; set; }
        /// <summary>
        /// 微信支付笔数
        /// </summary>
        public string wechatCount { get; set; }
        /// <summary>
        /// 微信支付金额
        /// </summary>
        public string wechatAmt { get; set; }
        /// <summary>
        /// 微信支付金额占比
        /// </summary>
        public string wechatRate { get; set; }
        /// <summary>
        /// 支付宝支付笔数
        /// </summary>
        public string alipayCount { get; set; }
        /// <summary>
        /// 支付宝支付金额
        /// </summary>
        public string alipayAmt { get; set; }
        /// <summary>
        /// 支付宝支付金额占比
        /// </summary>
        public string alipayRate { get; set; }
        /// <summary>
        ///  其他支付支付笔数
        /// </summary>
        public string otherPayCount { get; set; }
        /// <summary>
        ///  其他支付支付金额
        /// </summary>
        public string otherPayAmt { get; set; }
        /// <summary>
        ///  其他支付支付金额占比
        /// </summary>
        public string otherPayRate { get; set; }
        /// <summary>
        /// 营业折扣金额合计
        /// </summary>
        public string totalOrderDisAmt { get; set; }
        /// <summary>
        /// 实收金额合计
        /// </summary>
        public string totalYhAmt { get; set; }
        /// <summary>
        /// 毛利
        /// </summary>
        public string grossProfit { get; set; }
        /// <summary>
        /// 优惠明细
        /// </summary>
        public LogoutDisPrintInfo[] disList { get; set; }
        /// <summary>
        /// 充值金额
        /// </summary>
        public string rechargeTotalAmt { get; set; }

        /// <summary>
        /// 充值笔数
        /// </summary>
        public string rechargeTotalCount { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public string giftTotalAmt { get; set; }
        /// <summary>
        /// 充值押金
        /// </summary>
        public string rechargeTotalCashPledge { get; set; }
        /// <summary>
        /// 充值押金明细
        /// </summary>
        public RechargeStatis[] cashPledgeList { get; set; }
        /// <summary>
        /// 商品销售数量合计
        /// </summary>
        public string goodsListTotalNumber { get; set; }
        /// <summary>
        /// 商品销售金额合计
        /// </summary>
        public string goodsListTtotalSaleAmt { get; set; }
        /// <summary>
        ///  充值明细
        /// </summary>
        public RechargeStatis[] rechargeStatisList { get; set; }
        /// <summary>
        /// 支付明细
        /// </summary>
        public PayTypeInfo[] paylst { get; set; }
        /// <summary>
        /// 商品销售明细
        /// </summary>
        public GoodsTypeInfo[] goodsTypeList { get; set; }
        /// <summary>
        /// 分时销售交班指标
        /// </summary>
        public ShiftHourInfo[] shiftHourInfoList { get; set; }

        /// <summary>
        /// 储值卡消费统计 null时为空
        /// </summary>
        public TimesCardInfo[] timesCardConsumeList { get; set; }
        /// <summary>
        /// 储值卡开卡统计 null时为空
        /// </summary>
        public TimesCardInfo[] timesCardBuyList { get; set; }
        /// <summary>
        /// 挂账笔数   (存单支取笔数)
        /// </summary>
        public string accountCount { get; set; }
        /// <summary>
        /// 挂账金额    (存单支取金额)
        /// </summary>
        public string accountAmt { get; set; }
        /// <summary>
        /// 实际缴款金额  实收营业款
        /// </summary>
        public string inputCashAmt { get; set; }
        /// <summary>
        /// 项目充值
        /// </summary>
        public string timesCardTotalAmt { get; set; }
        /// <summary>
        /// 油卡充值
        /// </summary>
        public string oilCardTotalAmt { get; set; }
        /// <summary>
        /// 会员等级充值
        /// </summary>
        public string memberLevelTotalAmt { get; set; }
        /// <summary>
        /// 会员收费活动充值次数
        /// </summary>
        public string memberLevelTotalCount { get; set; }

        /// <summary>
        /// 数据来源
        /// no_jiebao:无捷报的门店的结算数据
        /// </summary>
        public string dataChannel { get; set; }
        /// <summary>
        /// 营业折扣
        /// </summary>
        public string chargeOffDisAmt { get; set; }
        /// <summary>
        /// 带入押金
        /// </summary>
        public string totalCashPledgeAmt { get; set; }
        /// <summary>
        /// 应收押金
        /// </summary>
        public string allCashPledgeAmt { get; set; }
        /// <summary>
        /// 实收押金
        /// </summary>
        public string payCashAmt { get; set; }
        /// <summary>
        /// 备用金
        /// </summary>
        public string imprestAmt { get; set; }
        /// <summary>
        /// 现金差异
        /// </summary>
        public string cashAmtError { get; set; }
        /// <summary>
        /// 打印时间
        /// </summary>
        public string printTm { get; set; }
        /// <summary>
        /// 提示信息
        /// </summary>
        public string tips { get; set; }
        /// <summary>
        /// 营销活动券
        /// </summary>
        public List<CouponData> couponData { get; set; }

        /// <summary>
        /// 赠品/优惠金额+可退余额(不含余额赠送)
        /// </summary>
        public string freeRechargeTotalAmt { get; set; }
        /// <summary>
        /// 赠品/优惠数量 + 可退余额充值笔数(不含余额赠送)
        /// </summary>
        public string freeRechargeTotalCount { get; set; }
        
        /// <summary>
        /// 其他入账费用
        /// </summary>
        public List<ExtraFeeIncludeIncomeItem> extraFeeIncludeIncomeList { get; set; }
        
        /// <summary>
        /// 其他费用
        /// </summary>
        public List<ExtraFeeIncludeIncomeItem> extraFeeExcludeIncomeList { get; set; }
        
        /// <summary>
        /// 入账费用金额
        /// </summary>
        public string extraFeeIncludeIncomeTotalAmt { get; set; }
        
        /// <summary>
        /// 不入账费用金额
        /// </summary>
        public string extraFeeExcludeIncomeTotalAmt { get; set; }
    }

    /// <summary>
    /// One discount line: name, count and amount as text.
    /// </summary>
    public class LogoutDisPrintInfo
    {
        /// <summary>
        /// 优惠名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 优惠数量
        /// </summary>
        public string count { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public string val { get; set; }
    }
    
    /// <summary>
    /// 营销活动优惠券
    /// </summary>
    public class CouponData
    {
        /// <summary>
        /// 总优惠金额
        /// </summary>
        public string totalDisAmt { get; set; }
        /// <summary>
        /// 优惠券数量
        /// </summary>
        public string couponCount { get; set; }
        /// <summary>
        /// 优惠券名称
        /// </summary>
        public string couponName { get; set; }
    }
    
    public class ExtraFeeIncludeIncomeItem
    {
        /// <summary>
        /// 费用名称
        /// </summary>
        public string name { get; set; }
        
        /// <summary>
        /// 金额
        /// </summary>
        public string amt { get; set; }
    }

    /// <summary>
    /// One recharge or deposit row, grouped by pay name.
    /// </summary>
    public class RechargeStatis
    {
        public string payName { get; set; }
        public string totalCount { get; set; }
        public string totalAmt { get; set; }
    }

    public class PayTypeInfo
    {
        public string name { get; set; }
        public string count { get; set; }
        public string amt { get; set; }
    }

    public class GoodsTypeInfo
    {
        public string typeName { get; set; }
        public string totalCount { get; set; }
        public string totalAmt { get; set; }

    }

    /// <summary>
    /// Per-card-item trade count and amount; lists may be null and then print as empty.
    /// </summary>
    public class TimesCardInfo
    {
        /// <summary>
        /// 服务项目名称
        /// </summary>
        public string cardName { get; set; }
        /// <summary>
        /// 成交笔数
        /// </summary>
        public string tradeCount { get; set; }
        /// <summary>
        /// 成交金额
        /// </summary>
        public string tradeAmt { get; set; }
    }
}
