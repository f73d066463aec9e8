namespace CashRegisterApp.Common.ThirdPackage
{
    /// <summary>
    /// Reply to an activation call; data holds the approval payload and the result code and message
    /// describe the outcome.
    /// </summary>
    public class ActivateResult
    {
        /// <summary>
        /// 审核通过后返回的数据
        /// </summary>
        public ActivateResultData data { get; set; }
        /// <summary>
        /// 返回码
        /// </summary>
        public string resultCode { get; set; }
        /// <summary>
        /// 返回码描述
        /// </summary>
        public string resultMsg { get; set; }
    }

    /// <summary>
    /// Payload returned once activation is approved, holding company identity and key fields.
    /// </summary>
    public class ActivateResultData
    {
        /// <summary>
        /// 公司名称
        /// </summary>
        public string companyName { get; set; }
        /// <summary>
        /// 社会代码
        /// </summary>
        public string socialCode { get; set; }
        /// <summary>
        /// 社会代码密钥
        /// </summary>
        public string socialKey { get; set; }
        /// <summary>
        /// 授权码
        /// </summary>
        public string cdKey { get; set; }
    }

}
