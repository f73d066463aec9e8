/*
 * Request whose only content is the action name getAllTableStatus, set by its constructor.
 */
namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案获取所有台桌状态请求
    public class GetAllTableStatusReqData : ReqBase
    {
        public GetAllTableStatusReqData()
        {
            action = "getAllTableStatus";
        }

    }
}
