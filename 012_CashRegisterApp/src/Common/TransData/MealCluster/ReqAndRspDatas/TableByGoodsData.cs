using CashRegisterApp.Common.TransData.MealCluster.Models;
using System.Collections.Generic;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    /// <summary>
    /// Carries one table together with the dish names matched for it, so a dish search can show
    /// which tables hold which dishes.
    /// </summary>
    public class TableByGoodsData
    {
        /// <summary>
        /// 台桌号
        /// </summary>
        public string tableId { get; set; }

        /// <summary>
        /// 台桌名称
        /// </summary>
        public string tableNm { get; set; }

        /// <summary>
        /// 台桌序列
        /// </summary>
        public string tableSn { get; set; }

        /// <summary>
        /// 堂食机终端号
        /// </summary>
        public string parentTermId { get; set; }

        /// <summary>
        /// 餐位状态
        /// A可用、B预定、C占用
        /// </summary>
        public string seatStatus { get; set; }

        /// <summary>
        /// 需支付金额
        /// </summary>
        public string needPayAmt { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        public string orderAmt { get; set; }

        /// <summary>
        /// 是否需支付
        /// </summary>
        public bool needPayFlag { get; set; }

        /// <summary>
        /// Unlike needPayFlag, this flag has no comment of its own; use it as it stands.
        /// </summary>
        public bool searchTableName { get; set; }

        /// <summary>
        /// 菜名
        /// </summary>
        public List<TableByGoodsNameData> goodsNames { get; set; }
    }

    /// <summary>
    /// One dish name on a table, with its query flag and a progress note used as a hurry-up hint.
    /// </summary>
    public class TableByGoodsNameData
    {

        /// <summary>
        /// 菜名
        /// </summary>
        public string goodsName { get; set; }

        /// <summary>
        /// 查询标记
        /// </summary>
        public string queryFlag { get; set; }

        /// <summary>
        /// 当前菜品出单进度（催菜提示）
        /// </summary>
        public string dishComplateDesc { get; set; }
    }
}
