namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// APP版本类型（CommCacheData.GetAppVersionType 的取值），只列出用到的值。
    /// The tree holds no values for these members. Those below equal none of the version types
    /// used elsewhere (0, 1, 2, 3-6, 9, 12), so checks against them never match an existing type.
    /// </summary>
    public enum AppType
    {
        MxBilliardTableAndFoodApp = 101,
        MxBilliardTableApp = 102,
        MxBoxVideoApp = 103,
        MxCanteenApp = 104,
        MxCanteenFJApp = 105,
        MxCanteenSchoolApp = 106,
    }
}
