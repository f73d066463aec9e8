using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.Models
{
    //台桌状态
    public class TableStatus
    {
        /// <summary>
        /// 台桌号
        /// </summary>
        public string tableId { get; set; }

        /// <summary>
        /// 状态信息（3个字段，2个分隔符，以|分隔，左对齐）
        /// </summary>
        public string statusJson { get; set; }

        /// <summary>
        /// 台桌名称
        /// </summary>
        public string tableNm { get; set; }

        /// <summary>
        /// 台桌序列
        /// </summary>
        public string tableSn { get; set; }

        /// <summary>
        /// 订单号
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 堂食机终端号
        /// </summary>
        public string parentTermId { get; set; }

        /// <summary>
        /// 其他参数
        /// </summary>
        public TableDetailOtherParams otherParams { get; set; } = new TableDetailOtherParams();
    }
}
