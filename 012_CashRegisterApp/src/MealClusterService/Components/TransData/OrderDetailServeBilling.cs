/*
 * Billing record with a long id; ruleId, the start time and the estimated minutes are all strings.
 */
namespace CashRegisterApp.MealClusterService.Components.TransData
{
    public class OrderDetailServeBilling
    {
        public long id { set; get; }
        public string ruleId { set; get; }
        public string startBillingTime { set; get; }
        public string estimatedConsumptionDurationMinutes { set; get; }
    }
}
