using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.Models
{
    //账单data信息
    public class ThirdDetailNoInfo
    {
        /// <summary>
        /// 账单序列号
        /// </summary>
        public string thirdNo { get; set; }

        /// <summary>
        /// 账单数据
        /// </summary>
        public string detailNo { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 订单更新时间
        /// </summary>
        public string updateTm { get; set; }
    }
}
