/*
 * Carries two settable string values, a pay type and a transaction id.
 */
using System.Xml.Serialization;

namespace CashRegisterApp.Common.Entity.OtherPay
{
    public class BBPayResult
    {
        public string payType { get; set; }
        public string transactionId { get; set; }
    }
}
