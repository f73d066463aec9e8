/*
 * Sets the inherited action to "checkTableSync" in the constructor, so every new instance carries
 * it unasked; the caller then fills mainFlag and the TableDetail payload.
 */
using CashRegisterApp.Common.TransData.MealCluster.Models;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    public class CheckTableSyncReqData : ReqBase
    {
        public CheckTableSyncReqData()
        {
            action = "checkTableSync";
        }

        /// <summary>
        /// 是否为订单主机
        /// </summary>
        public bool mainFlag { set; get; }
        /// <summary>
        /// 桌台订单信息
        /// </summary>
        public TableDetail data { set; get; }
    }
}
