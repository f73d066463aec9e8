/*
 * Plain data holder with four settable string properties about a print template, without
 * validation or behavior.
 */
namespace CashRegisterApp.HtmlMqttNotify.Components.TransData
{
    public class PrintTemplateMessage
    {
        public string templateId { get; set; }
        public string templateType { get; set; }
        public string toObject { get; set; }
        public string delStatus { get; set; }
    }
}
