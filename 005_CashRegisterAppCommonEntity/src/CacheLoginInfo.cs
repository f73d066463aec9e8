namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// Login and store details kept after a cashier signs in. shopAppSn and appSn are separate
    /// fields and can hold different devices.
    /// </summary>
    public class CacheLoginInfo
    {
        /// <summary>
        /// 登录人Id
        /// </summary>
        public string cashierId { get; set; }
        /// <summary>
        /// 登录人姓名
        /// </summary>
        public string cashierName { get; set; }

        /// <summary>
        /// 验证账户的应用
        /// </summary>
        public string shopAppSn { get; set; }
        /// <summary>
        /// 终端所属于的款台设备唯一Id 
        /// </summary>
        public string appSn { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string mchntCd { get; set; }
        /// <summary>
        /// 门店Id
        /// </summary>
        public string shopId { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string shopName { get; set; }

        /// <summary>
        /// 货币类型
        /// </summary>
        public Currency currency { get; set; }

        /// <summary>
        /// 堂食起点所在时间
        /// </summary>
        public string eatInOpenTime { get; set; }

        /// <summary>
        /// 门店类型
        /// </summary>
        public string merType { get; set; }

        /// <summary>
        /// 优先使用收银终端对应的终端Id
        /// </summary>
        public string termId { get; set; }
    }
}
