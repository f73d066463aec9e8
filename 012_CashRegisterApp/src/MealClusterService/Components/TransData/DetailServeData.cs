/*
 * Id-only reference used by OrderDetail where CreateOrderDetail uses OrderDetailServeData.
 */
namespace CashRegisterApp.MealClusterService.Components.TransData
{
    public class DetailServeData
    {
        ///<summary>
        ///序列号
        ///</summary>
        public long id { set; get; }
    }
}
