/*
 * Writes one table's detail: the constructor sets action to setTableDetail, data carries the
 * TableDetail, and log an operation record to add.
 */
using CashRegisterApp.Common.TransData.MealCluster.Models;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案设置台桌明细请求
    public class SetTableDetailReqData : ReqBase
    {
        public SetTableDetailReqData()
        {
            action = "setTableDetail";
        }

        /// <summary>
        /// 待设置台桌详情
        /// </summary>
        public TableDetail data { get; set; }

        /// <summary>
        /// 需要增加的操作记录；该字段判断上行null  长度为0
        /// </summary>
        public OptRecord log { get; set; }
    }
}
