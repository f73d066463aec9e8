namespace EvdaRen.ElsaRenSDK.Model
{
    /// <summary>
    /// 新建及组合图片模式
    /// </summary>
    public enum SetStudyModeType
    {
        /// <summary>
        /// 合并原有库
        /// </summary>
        Merger = 0,

        /// <summary>
        /// 替换原有库
        /// </summary>
        Replace = 1
    }
}
