namespace CashRegisterApp.Common.Drivers
{
    /// <summary>
    /// 打印元素类型。各处用不同的名字写同一种元素，同义的名字取同一个值。
    /// </summary>
    public enum PrintType
    {
        /// <summary>
        /// 文本（未指定类型的元素也按文本打印）
        /// </summary>
        TEXT = 0,
        PrintText = TEXT,
        Print = TEXT,
        PrintNomal = TEXT,
        str = TEXT,

        /// <summary>
        /// 分割线：有内容时按文本打印，否则画线
        /// </summary>
        LINE = 1,
        Line = LINE,
        line = LINE,
        分隔线 = LINE,

        /// <summary>
        /// 图片（二维码、条码、Logo）
        /// </summary>
        IMAGE = 2,
        Image = IMAGE,
        PrintImage = IMAGE,

        /// <summary>
        /// 空行
        /// </summary>
        NONE = 3,
        newLine = NONE,
        NOTENTERROW = NONE,
        PrintSplit = NONE,

        /// <summary>
        /// 切纸
        /// </summary>
        PAPERCUT = 4,
        Cut = PAPERCUT,
        CutPaper = PAPERCUT,
        end = PAPERCUT,

        /// <summary>
        /// 两栏文本
        /// </summary>
        PrintTextByTwoCln = 5,

        /// <summary>
        /// 蜂鸣器响一次（指令打印）
        /// </summary>
        蜂鸣器 = 6,
    }
}
