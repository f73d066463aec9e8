namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 价签模板项（内置价签及云端缓存的价签，用于补建本地类型 "3" 模板）
    /// </summary>
    public class TemplateDto
    {
        public string templateName { get; set; }
        /// <summary>
        /// 宽*高，单位 mm，如 "95*38"
        /// </summary>
        public string h_width { get; set; }
        /// <summary>
        /// 价签模板键，如 "priceModel_Sys1"
        /// </summary>
        public string extraContent { get; set; }
    }
}
