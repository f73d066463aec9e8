/*
 * Carries one in-use print template to the page as plain settable string properties, with no
 * parsing or validation of its own.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 使用中的打印模板（每个类型 currentTp_&lt;type&gt; 指向的模板），返回给页面
    /// </summary>
    public class InUseTemplateDto
    {
        public string name { get; set; }
        /// <summary>
        /// 打印类型
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// Held as a string, so the page receives the time in whatever format the producer wrote.
        /// </summary>
        public string createTime { get; set; }
        public string source { get; set; }
        public string content { get; set; }
        /// <summary>
        /// 模板ID（templateId）
        /// </summary>
        public string id { get; set; }
        public string shopName { get; set; }
    }
}
