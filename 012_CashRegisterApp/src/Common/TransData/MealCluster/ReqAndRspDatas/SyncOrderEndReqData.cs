/*
 * Announces a finished order to other terminals; the constructor sets action to syncOrderEnd, and
 * orderNo names the order.
 */
namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //同步订单完成状态至其他终端（如餐厅机）
    public class SyncOrderEndReqData : ReqBase
    {
        public SyncOrderEndReqData()
        {
            action = "syncOrderEnd";
        }

        /// <summary>
        /// 订单信息
        /// </summary>
        public string orderNo { get; set; }

    }
}
