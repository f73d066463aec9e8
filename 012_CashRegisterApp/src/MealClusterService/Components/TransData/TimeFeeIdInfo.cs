/*
 * Groups TableOrder's three timing ids with the line's thirdDetailNo; the ids default to 0.
 */
namespace CashRegisterApp.MealClusterService.Components.TransData
{
    public class TimeFeeIdInfo
    {
        public string thirdDetailNo { set; get; }
        public long detailDurationId { set; get; }
        public long detailServeId { set; get; }
        public long serviceFeeBillingId { set; get; }
    }
}
