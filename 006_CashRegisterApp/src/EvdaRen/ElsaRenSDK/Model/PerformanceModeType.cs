namespace EvdaRen.ElsaRenSDK.Model
{
    /// <summary>
    /// 性能模式
    /// </summary>
    public enum PerformanceModeType
    {
        /// <summary>
        /// 均衡模式（默认）
        /// </summary>
        BalancedMode,

        /// <summary>
        /// 高效模式
        /// </summary>
        EfficientMode
    }
}
