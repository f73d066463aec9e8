using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Print data for a merged-table receipt; srcTableNm holds every table merged into tableNm.
    /// </summary>
    public class MealUnionTableData
    {
        /// <summary>
        /// 来源桌名列表（合并多桌时）
        /// </summary>
        public List<string> srcTableNm { get; set; }

        /// <summary>
        /// 目标桌名
        /// </summary>
        public string tableNm { get; set; }

        /// <summary>
        /// 拼合标识
        /// </summary>
        public string unionTm { get; set; }

        /// <summary>
        /// 操作人员姓名
        /// </summary>
        public string cashierName { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string tmNameCn { get; set; }

        /// <summary>
        /// 打印时间
        /// </summary>
        public string printTm { get; set; }
    }
}
