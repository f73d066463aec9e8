namespace CashRegisterApp.PrintModelService.Components.PrintData
{
    /// <summary>
    /// Flat print model for the shift-end receipt. Scalar figures are copied as text. The list
    /// fields hold encoded blocks: each cell is "key" + U+001F + value + U+001E, and each printed
    /// row ends with U+001D. A field left null means that block has no data.
    /// </summary>
    public class LogoutPrintDataEx
    {
        /// <summary>
        /// 抬头
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string shopName { get; set; }

        /// <summary>
        /// 毛利 
        /// </summary>
        public string grossProfit { get; set; }

        /// <summary>
        /// 充值实收金额
        /// </summary>
        public string rechargeTotalAmt { get; set; }

        /// <summary>
        /// 充值实收笔数
        /// </summary>
        public string rechargeTotalCount { get; set; }

        /// <summary>
        /// 充值押金
        /// </summary>
        public string rechargeTotalCashPledge { get; set; }

        /// <summary>
        /// 充值赠送金额
        /// </summary>
        public string giftTotalAmt { get; set; }

        /// <summary>
        /// 实际退款金额
        /// </summary>
        public string refundAmt { get; set; }

        /// <summary>
        /// 实际退款笔数
        /// </summary>
        public string refundCount { get; set; }

        /// <summary>
        /// 退款充值笔数
        /// </summary>
        public string historyRefundChargeAmt { get; set; }

        /// <summary>
        /// 应收款总额
        /// </summary>
        public string totalAmt { get; set; }

        /// <summary>
        /// 销售毛利率
        /// </summary>
        public string totalRate { get; set; }

        /// <summary>
        /// 优惠总额
        /// </summary>
        public string totalYhAmt { get; set; }

        /// <summary>
        /// 整单优惠金额
        /// </summary>
        public string totalOrderDisAmt { get; set; }

        /// <summary>
        /// 登录时间
        /// </summary>
        public string loginTimeStr { get; set; }

        /// <summary>
        /// 退出时间
        /// </summary>
        public string logoutTimeStr { get; set; }

        /// <summary>
        /// 打印时间
        /// </summary>
        public string printTm { get; set; }

        /// <summary>
        /// 其它支付总额
        /// </summary>
        public string otherPayAmt { get; set; }

        /// <summary>
        /// 其它支付笔数
        /// </summary>
        public string otherPayCount { get; set; }

        /// <summary>
        /// 其它支付毛利率
        /// </summary>
        public string otherPayRate { get; set; }

        /// <summary>
        /// 交易笔数
        /// </summary>
        public string totalCount { get; set; }

        /// <summary>
        /// 微信买单总额
        /// </summary>
        public string wechatAmt { get; set; }

        /// <summary>
        /// 微信买单笔数
        /// </summary>
        public string wechatCount { get; set; }

        /// <summary>
        /// 微信买单毛利率
        /// </summary>
        public string wechatRate { get; set; }

        /// <summary>
        /// 余付卡总额
        /// </summary>
        public string yfkAmt { get; set; }

        /// <summary>
        /// Count that goes with yfkAmt. It is copied straight from the source data with no zero
        /// handling.
        /// </summary>
        public string yfkCount { get; set; }

        /// <summary>
        /// 余付卡毛利率
        /// </summary>
        public string yfkRate { get; set; }

        /// <summary>
        /// 支付宝买单总额
        /// </summary>
        public string alipayAmt { get; set; }

        /// <summary>
        /// 支付宝买单笔数
        /// </summary>
        public string alipayCount { get; set; }

        /// <summary>
        /// 支付宝买单毛利率
        /// </summary>
        public string alipayRate { get; set; }

        /// <summary>
        /// 账户实收总额
        /// </summary>
        public string accountAmt { get; set; }

        /// <summary>
        /// 账户实收笔数
        /// </summary>
        public string accountCount { get; set; }

        /// <summary>
        /// 现金实收总额
        /// </summary>
        public string cashAmt { get; set; }

        /// <summary>
        /// 现金实收笔数
        /// </summary>
        public string cashCount { get; set; }

        /// <summary>
        /// 现金毛利率
        /// </summary>
        public string cashRate { get; set; }

        /// <summary>
        /// 备用金
        /// </summary>
        public string imprestAmt { get; set; }

        /// <summary>
        /// 收银员
        /// </summary>
        public string cashierId { get; set; }

        /// <summary>
        /// 提现总金额
        /// </summary>
        public string totalWithdrawAmt { get; set; }

        /// <summary>
        /// 现金支付金额
        /// </summary>
        public string payCashAmt { get; set; }

        /// <summary>
        /// 支付方式总金额
        /// </summary>
        public string allPayAmt { get; set; }

        /// <summary>
        /// 支付方式里的实收金额
        /// </summary>
        public string realPayAmt { get; set; }

        /// <summary>
        /// 退款金额
        /// </summary>
        public string totalRefundAmt { get; set; }

        /// <summary>
        /// 总客流
        /// </summary>
        public string totalGuestsCount { get; set; }

        /// <summary>
        /// 人均消费金额
        /// </summary>
        public string avgGuestsAmt { get; set; }

        /// <summary>
        /// 客单价
        /// </summary>
        public string avgAmt { get; set; }

        /// <summary>
        /// 小费
        /// </summary>
        public string tips { get; set; }

        /// <summary>
        /// 支付笔数
        /// </summary>
        public string payCount { get; set; }

        /// <summary>
        /// 储值消费
        /// </summary>
        public string rechargeConsumeAmt { get; set; }

        /// <summary>
        /// 会员储值总金额
        /// </summary>
        public string rechargeConsumeTotalAmt { get; set; }

        /// <summary>
        /// 会员储值总笔数
        /// </summary>
        public string rechargeConsumeTotalCount { get; set; }

        /// <summary>
        /// 充值-会员基础充值笔数
        /// </summary>
        public string memberBasicRechargeTotalCount { get; set; }

        /// <summary>
        /// 会员充值-会员基础充值总金额
        /// </summary>
        public string memberBasicRechargeTotalAmt { get; set; }

        /// <summary>
        /// 会员充值-会员等级充值笔数
        /// </summary>
        public string memberLevelRechargeTotalCount { get; set; }

        /// <summary>
        /// 会员充值-会员等级充值总金额
        /// </summary>
        public string memberLevelRechargeTotalAmt { get; set; }

        /// <summary>
        /// 会员等级售卡总金额
        /// </summary>
        public string memberLevelTotalAmt { get; set; }

        /// <summary>
        /// 计时卡消费总额
        /// </summary>
        public string timesCardTotalAmt { get; set; }

        /// <summary>
        /// 计时卡充值笔数
        /// </summary>
        public string timesCardRechargeTotalCount { get; set; }

        /// <summary>
        /// 计时卡充值金额
        /// </summary>
        public string timesCardRechargeTotalAmt { get; set; }

        /// <summary>
        /// 或有释放总金额
        /// </summary>
        public string totalCashPledgeAmt { get; set; }

        /// <summary>
        /// 预约金总金额
        /// </summary>
        public string allCashPledgeAmt { get; set; }

        /// <summary>
        /// 总金额（对象有list外卖 list包装袋等1项目）
        /// </summary>
        public string originalTaxAmt { get; set; }

        /// <summary>
        /// 总金额（对象有list外卖 list包装袋等2项目）
        /// </summary>
        public string totalTaxRefundAmt { get; set; }

        /// <summary>
        /// 总金额（对象有list外卖 list包装袋等3项目）
        /// </summary>
        public string totalTaxAmt { get; set; }

        /// <summary>
        /// 自由充值总笔数（对象有list外卖 list包装袋等4项目）
        /// </summary>
        public string freeRechargeTotalCount { get; set; }

        /// <summary>
        /// 自由充值总金额（对象有list外卖 list包装袋等5项目）
        /// </summary>
        public string freeRechargeTotalAmt { get; set; }

        /// <summary>
        /// 数据渠道|查询时间类型
        /// </summary>
        public string dataChannel { get; set; }

        #region 折扣统计信息
        /// <summary>
        /// 固定优惠
        /// </summary>
        public string totalDiscountAmt { get; set; }

        /// <summary>
        /// 固定优惠笔数
        /// </summary>
        public string totalDiscountCount { get; set; }

        /// <summary>
        /// 会员储值优惠
        /// </summary>
        public string memberDiscountAmt { get; set; }

        /// <summary>
        /// 会员储值优惠笔数
        /// </summary>
        public string memberDiscountCount { get; set; }

        /// <summary>
        /// 积分优惠总金额
        /// </summary>
        public string pointDisCountTotalAmt { get; set; }

        /// <summary>
        /// 积分优惠总笔数
        /// </summary>
        public string pointDisCountTotalCount { get; set; }

        /// <summary>
        /// 计时卡租用
        /// </summary>
        public string disTimesCardTotalAmt { get; set; }

        /// <summary>
        /// 计时卡笔数
        /// </summary>
        public string disTimesCardTotalCount { get; set; }

        /// <summary>
        /// 账户可用
        /// </summary>
        public string accountTotalAmt { get; set; }

        /// <summary>
        /// 账户可用笔数
        /// </summary>
        public string accountTotalCount { get; set; }

        /// <summary>
        /// 整单折扣
        /// </summary>
        public string totalOrderDis { get; set; }

        /// <summary>
        /// 会员折扣
        /// </summary>
        public string memberTotalDis { get; set; }

        /// <summary>
        /// 抹零
        /// </summary>
        public string clearAmt { get; set; }

        /// <summary>
        /// 固定折扣
        /// </summary>
        public string totalDisAmt { get; set; }

        /// <summary>
        /// 优惠券
        /// </summary>
        public string couponDisAmt { get; set; }

        /// <summary>
        /// 扣外送费
        /// </summary>
        public string totalYhAmt2 { get; set; }

        /// <summary>
        /// 抵用券优惠金额
        /// </summary>
        public string couponDisCountAmt { get; set; }

        /// <summary>
        /// 抵用券优惠数量
        /// </summary>
        public string couponDisCountCount { get; set; }

        /// <summary>
        /// 其它折扣(计算交班数据使用)
        /// </summary>
        public string otherDisAmt { get; set; }

        /// <summary>
        /// 溢价账户
        /// </summary>
        public string overAccountAmt { get; set; }

        /// <summary>
        /// 挂账单金额
        /// </summary>
        public string billDisAmt { get; set; }

        /// <summary>
        /// 检查
        /// </summary>
        public string totalAmt2 { get; set; }

        /// <summary>
        /// 计时卡退款金额
        /// </summary>
        public string refundTimesCardTotalAmt { get; set; }

        /// <summary>
        /// 计时卡退款笔数
        /// </summary>
        public string refundTimesCardTotalCount { get; set; }
        #endregion 

        #region 订单统计

        /// <summary>
        /// 挂账金额
        /// </summary>
        public string chargeOffDisAmt { get; set; }

        #endregion

        /// <summary>
        /// 优惠的具体信息
        /// </summary>
        public string disList { get; set; }

        /// <summary>
        /// 折扣明细列表
        /// </summary>
        public string discountDetailList { get; set; }

        /// <summary>
        /// 赠送金额的具体信息
        /// </summary>
        public string freeGoodsList { get; set; }

        /// <summary>
        /// 退货金额的具体信息
        /// </summary>
        public string backGoodsList { get; set; }

        /// <summary>
        /// 支付方式具体信息List
        /// </summary>
        public string paylst { get; set; }

        /// <summary>
        /// 支付方式分组统计（支付方式分组民+详情）
        /// </summary>
        public string groupPayTypeList { get; set; }


        /// <summary>
        /// 统计信息列表，循环设置 namePayStat countPayStat amtPayStat 名称、笔数、金额
        /// </summary>
        public string dataList { get; set; }

        /// <summary>
        /// 现金付款列表，统计信息列表，循环设置 namePayStat countPayStat amtPayStat 名称、笔数、金额
        /// </summary>
        public string cashPayList { get; set; }

        /// <summary>
        /// 挂账统计
        /// </summary>
        public string chargeOffPayTypeList { get; set; }

        /// <summary>
        /// 退单统计
        /// </summary>
        public string refundDetailList { get; set; }

        /// <summary>
        /// 收银汇总数据列表
        /// </summary>
        public string cashierCollectData { get; set; }

        /// <summary>
        /// 登录人员信息
        /// </summary>
        public string loginPerson { get; set; }

        /// <summary>
        /// 小票数据信息列表
        /// </summary>
        public string dayCollectData { get; set; }

        /// <summary>
        /// Not set by LogoutDataTrans, so it stays null unless another caller fills it.
        /// </summary>
        public string operateMoney { get; set; }

        /// <summary>
        /// Not set by LogoutDataTrans either. A template that reads it gets null from this path.
        /// </summary>
        public string allInMoney { get; set; }

        /// <summary>
        /// 包含劳务费的额外项
        /// </summary>
        public string extraFeeIncludeIncome { get; set; }

        /// <summary>
        /// 所有付款金额的详细信息
        /// </summary>
        public string allPayAmtList { get; set; }

        /// <summary>
        /// 所有实际入账金额的详细信息
        /// </summary>
        public string realPayAmtList { get; set; }

        /// <summary>
        ///  现金账户
        /// </summary>
        public string cashPayType { get; set; }

        /// <summary>
        /// 支付宝收款
        /// </summary>
        public string zfbPayType { get; set; }

        /// <summary>
        /// 微信收款
        /// </summary>
        public string wxPayType { get; set; }

        /// <summary>
        /// 银联卡收款
        /// </summary>
        public string yhkPayType { get; set; }

        /// <summary>
        /// 客户端标识
        /// </summary>
        public string userAgent { get; set; }

        /// <summary>
        /// 随机码
        /// </summary>
        public string randomStr { get; set; }

        /// <summary>
        /// 门店下其他收款账户
        /// </summary>
        public string otherCashPayList { get; set; }


        /// <summary>
        /// 营业汇总信息
        /// </summary>
        public string sumOfBusiness { get; set; }

        /// <summary>
        /// 打印赠送商品数
        /// </summary>
        public string printFreeGoodsNumber { get; set; }

        /// <summary>
        /// 打印赠送商品额
        /// </summary>
        public string printFreeGoodsPrice { get; set; }

        /// <summary>
        /// 打印退货商品数
        /// </summary>
        public string printBackGoodsNumber { get; set; }

        /// <summary>
        /// 打印退货商品额
        /// </summary>
        public string printBackGoodsPrice { get; set; }

        /// <summary>
        /// 油卡充值总额
        /// </summary>
        public string oilCardTotalAmt { get; set; }

        /// <summary>
        /// 外卖列表
        /// </summary>
        public string takeOutList { get; set; }
        /// <summary>
        /// 折扣信息列表
        /// </summary>
        public string discountInfoList { get; set; }

        /// <summary>
        /// 会员充值等级列表充值统计
        /// </summary>
        public string rechargeStatisList { get; set; }

        /// <summary>
        /// 售卡列表
        /// </summary>
        public string cardSellList { get; set; }

        /// <summary>
        /// 会员充值等级列表
        /// </summary>
        public string memberLevelList { get; set; }

        /// <summary>
        /// 会员等级售卡统计
        /// </summary>
        public string memberLevelBuyList { get; set; }

        /// <summary>
        /// 单据操作
        /// </summary>
        public string orderOperInfoList { get; set; }

        /// <summary>
        /// 消费计时卡
        /// </summary>
        public string timesCardConsumeList { get; set; }

        /// <summary>
        /// 计时卡购买
        /// </summary>
        public string timesCardBuyList { get; set; }

        /// <summary>
        /// 菜品名称计数
        /// </summary>
        public string goodsDataList { get; set; }

        /// <summary>
        /// 菜品总数量金额
        /// </summary>
        public string goodsListTotalNumber { get; set; }

        /// <summary>
        /// 菜品总金额
        /// </summary>
        public string goodsListTtotalSaleAmt { get; set; }

        /// <summary>
        /// 菜品分类列表
        /// </summary>
        public string goodsTypeList { get; set; }

        /// <summary>
        /// 时间段信息列表
        /// </summary>
        public string shiftHourInfoList { get; set; }

        /// <summary>
        /// 订单渠道统计列表
        /// </summary>
        public string orderChannelInfoList { get; set; }

        /// <summary>
        /// 优惠券购买统计
        /// </summary>
        public string couponBuyList { get; set; }

        /// <summary>
        /// 盲盒购买统计
        /// </summary>
        public string blindBoxBuyList { get; set; }

        /// <summary>
        /// 会员卡购买统计
        /// </summary>
        public string membershipCardBuyList { get; set; }


        /// <summary>
        /// 礼品卡购买统计
        /// </summary>
        public string giftCardBuyList { get; set; }


        /// <summary>
        /// 或有押金
        /// </summary>
        public string cashPledgeList { get; set; }

        /// <summary>
        /// 税费信息列表
        /// </summary>
        public string taxInfoList { get; set; }

        /// <summary>
        /// 将0转为空串 ""
        /// </summary>
        /// <param name="value">需要转换的数据</param>
        public static string ConvertZeroToEmpty(string value)
        {
            // Only the exact strings "0" and "0.00" are blanked. Forms such as "0.0", " 0" or "-0"
            // pass through unchanged, and null is returned as null.
            return (value == "0" || value == "0.00") ? "" : value;
        }
    }
}
