using CashRegisterApp.Common.TransData.MealCluster.Models;
using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案设置台桌状态响应
    public class SetTableDetailRspData : RspBase
    {
        /// <summary>
        /// 台桌ID、账单的UID
        /// </summary>
        public string checkSign { get; set; }

        /// <summary>
        /// 堂食店订单编号
        /// </summary>
        public string mealCode { get; set; }
    }
}
