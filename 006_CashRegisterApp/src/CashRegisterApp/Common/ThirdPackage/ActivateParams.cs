namespace CashRegisterApp.Common.ThirdPackage
{
    /// <summary>
    /// 激活参数
    /// </summary>
    public class ActivateParams
    {
        /// <summary>
        /// 设备sn号
        /// </summary>
        public string appSn { get; set; }
        /// <summary>
        /// 收银员ID
        /// </summary>
        public string cashierId { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string mchntCd { get; set; }
        /// <summary>
        /// 门店ID
        /// </summary>
        public string shopId { get; set; }
        /// <summary>
        /// 渠道类型
        /// </summary>
        public string channelType { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set;}
        /// <summary>
        /// 系统类型
        /// </summary>
        public string systemType { get; set; }
        /// <summary>
        /// 应用类型
        /// </summary>
        public string appType { get; set; }
        public string version { get; set; }
        /// <summary>
        /// 企业类型
        /// </summary>
        public string companyType { get; set; }
    }
}
