namespace CashRegisterApp.MealClusterService.Components.TransData
{
    /// <summary>
    /// Timed-fee data for one dish. Minutes and amounts are mixed: some are strings, some longs.
    /// </summary>
    public class OrderDetailDuration
    {
        ///<summary>
        ///序列号（服务费编号）
        ///</summary>
        public long id { set; get; }
        ///<summary>
        ///规则ID
        ///</summary>
        public string ruleId { set; get; }
        ///<summary>
        ///规则名称
        ///</summary>
        public string ruleName { set; get; }
        ///<summary>
        ///开始时间
        ///</summary>
        public string beginTime { set; get; }
        ///<summary>
        ///结束时间
        ///</summary>
        public string endTime { set; get; }
        ///<summary>
        ///占用总分钟数
        ///</summary>
        public string totalMins { set; get; }
        ///<summary>
        ///占用时段列表
        ///</summary>
        public string timeSlotList { set; get; }
        ///<summary>
        ///计时暂停分钟
        ///</summary>
        public long pauseMins { set; get; }
        ///<summary>
        ///计时暂停时段列表
        ///</summary>
        public string pauseTmList { set; get; }
        ///<summary>
        ///实际应收计时分钟
        ///</summary>
        public long actualMins { set; get; }
        ///<summary>
        ///计时金额
        ///</summary>
        public long timeAmt { set; get; }
        ///<summary>
        ///计时总费用
        ///</summary>
        public long totalAmt { set; get; }
        ///<summary>
        ///点餐员折扣
        ///</summary>
        public string cashierDiscount { set; get; }
        ///<summary>
        ///折扣优惠金额
        ///</summary>
        public long discountAmt { set; get; }
        ///<summary>
        ///点餐员折扣后金额
        ///</summary>
        public long cashierDisAmt { set; get; }
        ///<summary>
        ///提成：金额 /百分比(带%符号)
        ///</summary>
        public string commission { set; get; }
        ///<summary>
        ///封顶优惠费用
        ///</summary>
        public long cappingFee { set; get; }
        ///<summary>
        ///超时分钟
        ///</summary>
        public long overMins { set; get; }
        ///<summary>
        ///超时金额
        ///</summary>
        public long overAmt { set; get; }
        ///<summary>
        ///超时设定金额变化列表
        ///</summary>
        public string overTimeList { set; get; }
        ///<summary>
        ///超时费用备注
        ///</summary>
        public string overMemo { set; get; }
        ///<summary>
        ///计时费用备注备注信息
        ///</summary>
        public string ruleMemo { set; get; }
        ///<summary>
        ///未整点计时费用
        ///</summary>
        public long unTimeAmt { set; get; }
        ///<summary>
        ///未整点计时分钟
        ///</summary>
        public long unTimeMins { set; get; }
        ///<summary>
        ///未整点计时设定金额变化列表
        ///</summary>
        public string unTimeList { set; get; }
        ///<summary>
        ///最低计时小时数
        ///</summary>
        public string minChargeTime { set; get; }
        ///<summary>
        ///计时费用是否正在计算中
        ///</summary>
        public string isDoingTime { set; get; }
        ///<summary>
        ///是否手动续时
        ///</summary>
        public string manualRenewal { set; get; }
        ///<summary>
        ///计费方式
        ///</summary>
        public string chargeType { set; get; }
        ///<summary>
        ///预计消耗时长
        ///</summary>
        public string durationConsumption { set; get; }
        /// <summary>
        /// 是否计时折扣
        /// </summary>
        public string isCashierDis { set; get; }
        /// <summary>
        /// 执行的计时阶梯费用规则的源规则ID（用于企业版计时折扣违规校验）
        /// </summary>
        public string originRuleId { set; get; }
    }
}
