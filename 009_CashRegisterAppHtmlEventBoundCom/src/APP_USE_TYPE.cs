namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// KDS 使用方式（CommCacheData.GetAppVersionType 的取值），只列出用到的值。
    /// The tree holds no values for these members. Those below equal none of the version types
    /// used elsewhere (0, 1, 2, 3-6, 9, 12), so checks against them never match an existing type.
    /// </summary>
    public enum APP_USE_TYPE
    {
        KDS主机用于寻找 = 201,
        KDS通过主机离线模式 = 202,
        KDS只有KDS展示功能 = 203,
        KDS通过局域网主机局域网订餐 = 204,
        KDS通过KDS主机模式 = 205,
        KDS主机用于发布离线数据 = 206,
    }
}
