/*
 * Carries one print log entry as four strings: job id, template id, template type and content.
 */
namespace CashRegisterApp.HtmlEventBound.Components {
    public class PrintLogsBaseReqData {
        public string jobId { get; set; }
        public string templateId { get; set; }
        public string content { get; set; }
        public string templateType { get; set; }
    }
}
