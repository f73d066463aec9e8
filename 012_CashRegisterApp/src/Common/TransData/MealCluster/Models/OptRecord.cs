using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.Models
{
    //操作信息
    public class OptRecord
    {
        /// <summary>
        /// 台桌号
        /// </summary>
        public string tableId { get; set; }

        /// <summary>
        /// 收银员ID
        /// </summary>
        public string cashierId { get; set; }

        /// <summary>
        /// 操作标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 操作内容
        /// </summary>
        public string cxt { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string createtm { get; set; }
    }
}
