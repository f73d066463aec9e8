using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.Models
{
    //台桌状态信息
    public class TableStatusInfo
    {
        /// <summary>
        /// 餐位状态
        ///A可用、B预定、C占用
        /// </summary>
        public string seatStatus { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        public string orderAmt { get; set; }

        /// <summary>
        /// 就餐人数
        /// </summary>
        public string guestsCount { get; set; }
    }
}
