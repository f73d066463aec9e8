/*
 * Request to find tables by dish: the constructor sets action to queryTableByGoods, and queryData
 * wraps goods IDs plus a name key.
 */
namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案菜品查询台桌请求
    public class QueryTableByGoodsReqData : ReqBase
    {
        public QueryTableByGoodsReqData()
        {
            action = "queryTableByGoods";
        }

        /// <summary>
        /// The constructor sets only action, so queryData stays null until assigned.
        /// </summary>
        public QueryTableByGoodsData queryData { get; set; }
    }

    public class QueryTableByGoodsData
    {
        /// <summary>
        /// 商品ID列表
        /// </summary>
        public string[] goodsIds { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string key { get; set; }
    }
}
