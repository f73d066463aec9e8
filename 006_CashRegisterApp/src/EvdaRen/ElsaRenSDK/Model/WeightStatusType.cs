namespace EvdaRen.ElsaRenSDK.Model
{
    /// <summary>
    /// 状态类型
    /// </summary>
    public enum WeightStatusType
    {
        /// <summary>
        /// 不稳定
        /// </summary>
        Unstable = 0,

        /// <summary>
        /// 稳定
        /// </summary>
        Stable,

        /// <summary>
        /// 读取失败
        /// </summary>
        Error,

        /// <summary>
        /// 过载
        /// </summary>
        Overload,

        /// <summary>
        /// 欠载
        /// </summary>
        Underload
    }
}
