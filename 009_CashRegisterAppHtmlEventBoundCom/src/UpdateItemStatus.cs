/*
 * Goods status reply: code and message, plus data holding sysCurTime and a goodsList with each
 * item's ID, goodsSn, price and sell-out flag.
 */
using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class GoodsStatusInfoRes
    {
        public GoodsStatusInfoDataInfo data { get; set; }
        public string resultCode { get; set; }
        public string resultMsg { get; set; }
    }

    public class GoodsStatusInfoDataInfo
    {
        public List<GoodsStatusInfo> goodsList { get; set; }
        public string sysCurTime { get; set; }
    }

    public class GoodsStatusInfo
    {
        public long goodsId { get; set; }
        /// <summary>
        /// goodsSn is a long here but an int in GoodsInfo and Goods.
        /// </summary>
        public long goodsSn { get; set; }
        public long discountPrice { get; set; }
        public string isSellOut { get; set; }
    }
}
