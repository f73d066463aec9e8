using CashRegisterApp.Common.TransData.MealCluster.Models;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案获取所有台桌状态响应
    public class GetAllTableStatusRspData : RspBase
    {
        /// <summary>
        /// 状态对象集
        /// </summary>
        public List<TableStatus> data { get; set; }

        /// <summary>
        /// 订单号列表
        /// </summary>
        public List<string> orderNos { get; set; }

        /// <summary>
        /// 是否首次
        /// </summary>
        public bool first { get; set; }

        /// <summary>
        /// 需支付总金额
        /// </summary>
        public string payAmt { get; set; } = "0";

        /// <summary>
        /// 订单总金额
        /// </summary>
        public string orderAmt { get; set; } = "0";
    }
}
