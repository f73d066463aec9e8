namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 接口请求基础类
    /// </summary>
    public class BaseRequestInput
    {
        /// <summary>
        /// 客户端标识
        /// </summary>
        public string appSn { get; set; }

        /// <summary>
        /// 登录用户标识
        /// </summary>
        public string cashierId { get; set; }

        /// <summary>
        /// 商户编码
        /// </summary>
        public string mchntCd { get; set; }

        /// <summary>
        /// 门店标识
        /// </summary>
        public string shopId { get; set; }

        /// <summary>
        /// 系统类型：WINDOWS
        /// </summary>
        public string systemType { get; set; } = "WINDOWS";

        /// <summary>
        /// 应用类型：Casher
        /// </summary>
        public string appType { get; set; } = "Casher";

        /// <summary>
        /// 渠道号：Store(店铺)、FC(快餐)
        /// </summary>
        public string channelType { get; set; }



        /// <summary>
        /// 签名数据
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        /// 需要进行签名的数据
        /// </summary>
        public string SignString
        {
            // The fields are joined in alphabetical order as key=value pairs, and the string is
            // rebuilt on every read. A null field gives an empty value, for example
            // "appSn=&cashierId=7...". The sign value must be computed over exactly this order.
            get
            {
                // systemType and appType are not part of the signed string, so changing them does
                // not alter the signature.
                return $"appSn={this.appSn}&cashierId={this.cashierId}&channelType={channelType}&mchntCd={mchntCd}&shopId={shopId}";
            }
        }
    }
}
