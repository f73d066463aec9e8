namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 支付宝店的参数
    /// </summary>
    public class AliPayInitParamStoreInfo
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string storeCode { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string storeName { get; set; }

        /// <summary>
        /// 收银机编号
        /// </summary>
        public string cashRegisterCode { get; set; }
    }
}
