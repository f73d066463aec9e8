namespace CashRegisterApp.MealClusterService.Components.TransData
{
    /// <summary>
    /// Service-fee data for one dish. The flag fields are "1" or "0" strings, not bools.
    /// </summary>
    public class OrderDetailServeData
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
        public long totalMins { set; get; }
        ///<summary>
        ///计时暂停分钟
        ///</summary>
        public long pauseMins { set; get; }
        ///<summary>
        ///占用时段列表
        ///</summary>
        public string serviceSlotList { set; get; }
        ///<summary>
        ///计时暂停时段列表
        ///</summary>
        public string pauseTmList { set; get; }
        ///<summary>
        ///实际应收计时分钟
        ///</summary>
        public long actualMins { set; get; }
        ///<summary>
        ///服务费金额
        ///</summary>
        public long serviceAmt { set; get; }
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
        ///服务费备注
        ///</summary>
        public string serviceMemo { get; set; }
        /// <summary>
        /// 整单服务费：1-启用 0-不启用
        /// </summary>
        public string isServiceFee { set; get; }
        ///<summary>
        ///是否计收服务费:1-是0-否
        ///</summary>
        public string isCollServiceFee { get; set; }
        ///<summary>
        ///超时计收服务费:1-是0-否
        ///</summary>
        public string isCollServiceFeeOver { get; set; }
        ///<summary>
        ///暂停计收服务费:1-是0-否
        ///</summary>
        public string isCollServiceFeePause { get; set; }
        ///<summary>
        ///提成类型:1-金额2-百分比
        ///</summary>
        public string commissionType { get; set; }
        ///<summary>
        ///提成金额
        ///</summary>
        public string commissionAmt { get; set; }
        ///<summary>
        ///超出阈值收费（分钟）
        ///</summary>
        public string serCommissionThreshold { get; set; }
    }
}
