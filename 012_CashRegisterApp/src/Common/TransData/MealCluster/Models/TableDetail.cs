using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.Models
{
    //台桌明细信息
    public class TableDetail
    {
        /// <summary>
        /// 台桌号
        /// </summary>
        public string tableId { get; set; }

        /// <summary>
        /// 状态信息
        /// </summary>
        public string statusJson { get; set; }

        /// <summary>
        /// 明细信息
        /// </summary>
        public string detailJson { get; set; }

        /// <summary>
        /// 校验码
        /// </summary>
        public string checkSign { get; set; }

        /// <summary>
        /// updateTm is a long here but a string in ThirdDetailNoInfo; convert when moving between
        /// them.
        /// </summary>
        public long updateTm { get; set; }

        /// <summary>
        /// 是否解除合台
        /// </summary>
        public bool unMerge { get; set; }

        /// <summary>
        /// 其他参数
        /// </summary>
        public TableDetailOtherParams otherParams { get; set; } = new TableDetailOtherParams();
    }

    /// <summary>
    /// cashPledgeOrderNo defaults to an empty string, so an unset value is sent as "" rather than
    /// null.
    /// </summary>
    public class TableDetailOtherParams
    {
        /// <summary>
        /// 备用金单号
        /// </summary>
        public string cashPledgeOrderNo { get; set; } = "";
    }
}
