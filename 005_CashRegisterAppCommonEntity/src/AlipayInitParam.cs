namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 支付宝初始化参数
    /// </summary>
    public class AliPayInitParam
    {
        /// <summary>
        /// 店的信息
        /// </summary>
        public AliPayInitParamStoreInfo storeInfo { get; set; }

        /// <summary>
        /// 支付宝服务的签名标识
        /// </summary>
        public string bpaasSign { get; set; } = "YOUR_BPAAS_SIGN";

        /// <summary>
        /// 整个系统的文件字符集是gb2312的吗？1代表是，0代表不是
        /// </summary>
        public string encode_sys_ansi { get; set; } = "0";
    }
}
