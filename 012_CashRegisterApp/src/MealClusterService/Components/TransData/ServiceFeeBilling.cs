/*
 * Id-only reference used by OrderDetail where CreateOrderDetail uses OrderDetailServeBilling.
 */
namespace CashRegisterApp.MealClusterService.Components.TransData
{
    public class ServiceFeeBilling
    {
        ///<summary>
        ///序列号
        ///</summary>
        public long id { set; get; }
    }
}
