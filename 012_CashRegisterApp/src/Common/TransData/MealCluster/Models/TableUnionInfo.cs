using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.Models
{
    //合台台桌信息
    public class TableUnionInfo
    {
        /// <summary>
        /// 台桌ID
        /// </summary>
        public string tableId { get; set; }

        /// <summary>
        /// 主台桌ID
        /// </summary>
        public string mainTableId { get; set; }

        /// <summary>
        /// 合台后的台桌名称 （由用户输入或者选择台桌组合而成）
        /// </summary>
        public string unionTableName { get; set; }

    }
}
