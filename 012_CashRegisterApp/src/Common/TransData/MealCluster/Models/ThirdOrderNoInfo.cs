using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.Models
{
    //账单序列信息
    public class ThirdOrderNoInfo
    {
        /// <summary>
        /// 账单序列号
        /// </summary>
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 堂食平台订单ID
        /// </summary>
        public string orderNo { get; set; }
    }
}
