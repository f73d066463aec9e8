namespace EvdaRen.ElsaRenSDK.Model
{
    /// <summary>
    ///     计价单位
    /// </summary>
    public enum PriceUnitType
    {
        /// <summary>
        ///     计重
        /// </summary>
        Weight,

        /// <summary>
        ///     计个
        /// </summary>
        Number
    }
}
