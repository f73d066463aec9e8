namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 下发到条码秤的一条PLU（商品）数据，字段都以文本传递
    /// </summary>
    public class SendPluData
    {
        /// <summary>
        /// PLU号
        /// </summary>
        public string pluCode { get; set; }

        /// <summary>
        /// 7位秤码（部门号+商品码）
        /// </summary>
        public string barCode { get; set; }

        /// <summary>
        /// 单价（分）
        /// </summary>
        public string unitAmt { get; set; }

        /// <summary>
        /// 0=称重，1=计件
        /// </summary>
        public string weigherType { get; set; }

        /// <summary>
        /// 保质期天数
        /// </summary>
        public string saveDay { get; set; }

        /// <summary>
        /// 包装重量
        /// </summary>
        public string pWeigher { get; set; }

        public string goodsName { get; set; }
    }
}
