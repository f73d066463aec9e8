namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 打印字体
    /// </summary>
    public enum FontType
    {
        /// <summary>
        /// 默认字体（黑体/宋体）
        /// </summary>
        CN = 0,

        /// <summary>
        /// 微软雅黑
        /// </summary>
        YAHEI = 1,
        MSYH = YAHEI,
        Status_Font2 = YAHEI,
    }
}
