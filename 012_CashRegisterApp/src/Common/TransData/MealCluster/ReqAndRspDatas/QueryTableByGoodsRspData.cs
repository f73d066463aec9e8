/*
 * Extends RspBase with a list of TableByGoodsData entries; data stays null until assigned.
 */
using CashRegisterApp.Common.TransData.MealCluster.Models;
using System.Collections.Generic;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    public class QueryTableByGoodsRspData : RspBase
    {
        public List<TableByGoodsData> data { set; get; }
    }
}
