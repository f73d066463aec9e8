/*
 * Offline transfer request; the constructor sets action to offLineOrder, and orderInfo carries the
 * order as one string.
 */
namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //离线传输接口
    public class OffLineOrderReqData : ReqBase
    {
        public OffLineOrderReqData()
        {
            action = "offLineOrder";
        }

        /// <summary>
        /// 订单信息
        /// </summary>
        public string orderInfo { get; set; }

    }
}
