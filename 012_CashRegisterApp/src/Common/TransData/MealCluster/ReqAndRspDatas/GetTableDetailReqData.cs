/*
 * Request for one table's detail; the constructor sets action to getTableDetail, and data holds
 * the TableDetail to look up.
 */
using CashRegisterApp.Common.TransData.MealCluster.Models;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案获取台桌状态明细请求
    public class GetTableDetailReqData : ReqBase
    {
        public GetTableDetailReqData()
        {
            action = "getTableDetail";
        }

        /// <summary>
        /// 待获取详情台桌
        /// </summary>
        public TableDetail data { get; set; }
    }
}
