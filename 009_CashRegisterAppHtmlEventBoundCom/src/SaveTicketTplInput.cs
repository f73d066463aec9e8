using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class SaveTicketTplInput
    {
        /// <summary>
        /// 模板列表（按顺序排的）
        /// </summary>
        public List<string> templateIds { get; set; }
        /// <summary>
        /// 保存方式：0-另存为 1-更新
        /// </summary>
        public string saveMode { get; set; }
        /// <summary>
        /// 模板名称
        /// </summary>
        public string tplName { get; set; }
        /// <summary>
        /// 行业类型
        /// </summary>
        public string industryType { get; set; }
        /// <summary>
        /// 是否默认 true/false
        /// </summary>
        public bool setAsDefault { get; set; }

        /// <summary>
        /// Sent together with secCode when a template is saved.
        /// </summary>
        public string account { get; set; }
        /// <summary>
        /// 口令码
        /// </summary>
        public string secCode { get; set; }
        /// <summary>
        /// 覆盖的模板id
        /// </summary>
        public string coverRowId { get; set; }
    }
}
