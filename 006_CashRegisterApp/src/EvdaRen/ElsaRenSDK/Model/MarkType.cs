namespace EvdaRen.ElsaRenSDK.Model
{
    /// <summary>
    ///     标记动作码
    /// </summary>
    public enum MarkType
    {
        /// <summary>
        ///     无动作
        /// </summary>
        NoAction,

        /// <summary>
        ///     收银确认
        /// </summary>
        MatchOut = 2,

        /// <summary>
        ///     搜索确认
        /// </summary>
        Search = 4,

        /// <summary>
        ///     学习模式新增商品
        /// </summary>
        StudyMode = 9
    }
}
