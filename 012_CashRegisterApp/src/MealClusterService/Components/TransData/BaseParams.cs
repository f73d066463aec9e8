/*
 * Common string fields, from appSn and cashierId to mchntCd, shopId, sign and appType, inherited
 * by CreateOrderModel and QueryOrderByNoParams; each starts null.
 */
namespace CashRegisterApp.MealClusterService.Components.TransData
{
    public class BaseParams
    {
        public string appSn { set; get; }
        public string cashierId { set; get; }
        public string mchntCd { get; set; }
        public string shopId { get; set; }
        public string channelType { set; get; }
        public string version { set; get; }
        public string sign { set; get; }
        public string systemType { set; get; }
        public string appType { set; get; }
    }
}
