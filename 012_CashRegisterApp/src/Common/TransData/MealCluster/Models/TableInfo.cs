using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.Models
{
    //台桌信息
    public class TableInfo
    {
        /// <summary>
        /// 台桌ID
        /// </summary>
        public string tableId { get; set; }

        /// <summary>
        /// 台桌名称
        /// </summary>
        public string tableNm { get; set; }

    }
}
