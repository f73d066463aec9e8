/*
 * Id-only reference used by OrderDetail where CreateOrderDetail uses OrderDetailDuration.
 */
namespace CashRegisterApp.MealClusterService.Components.TransData
{
    public class DetailDurationData
    {
        ///<summary>
        ///序列号
        ///</summary>
        public long id { set; get; }
    }
}
