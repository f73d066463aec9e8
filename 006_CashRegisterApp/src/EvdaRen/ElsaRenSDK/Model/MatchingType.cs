namespace EvdaRen.ElsaRenSDK.Model
{
    /// <summary>
    ///     识别类型
    /// </summary>
    public enum MatchingType
    {
        /// <summary>
        ///     非强制
        /// </summary>
        Auto,

        /// <summary>
        ///     强制重新识别
        /// </summary>
        Forcibly
    }
}
