using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Filter options for goods searches and exports. Every member is optional, so a default
    /// instance applies no extra filtering.
    /// </summary>
    public class MoreParams
    {
        /// <summary>
        /// 是否为套餐
        /// </summary>
        public bool pkgSellOnly
        {
            set;
            get;
        }

        /// <summary>
        /// (查询商品 标准品)排除 食品/菜式类型
        /// </summary>
        public List<string> typefilterList
        {
            // Starts as an empty list rather than null, so callers can add to it or iterate
            // without a null check. A setter can still replace it with null.
            set;
            get;
        } = new List<string>() { };

        /// <summary>
        /// 查询商品时是否过滤服务类商品
        /// </summary>
        public bool filterService
        {
            set;
            get;
        }

        /// <summary>
        /// Kept as one string, so any list of ids must be packed into it by the caller.
        /// </summary>
        public string standardGoodsIds
        {
            set;
            get;
        }

        /// <summary>
        /// 搜索时是否匹配关联貨號
        /// </summary>
        public bool matchRelateGoodsId
        {
            set;
            get;
        }
        

        /// <summary>
        /// 直撥匹配至標籤时，扣減库存 倉庫ID
        /// </summary>
        public long warehouseId
        {
            set;
            get;
        }

        /// <summary>
        /// 是否过滤库存为零的商品
        /// </summary>
        public bool filterStock
        {
            set;
            get;
        }

        /// <summary>
        /// 只查询特殊商品类型；享餐商品；套餐商品；物料；打包盒；服务类商品
        /// </summary>
        public bool specialGoodsType
        {
            get;
            set;
        }

        /// <summary>
        /// 加载变价配置时不导出商品售价,而导出成本价
        /// </summary>
        public bool onlyExportMainSpec { get; set; }

        /// <summary>
        /// 列繼外籤.等過濾 排除列表
        /// </summary>
        public List<string> searchGoodsExcludeType
        {
            // Like the other lists, it starts empty, which excludes nothing.
            set;
            get;
        } = new List<string>() { };

        /// <summary>
        /// 商品查询时需要排除的部址
        /// </summary>
        public List<string> partGoodsHideList
        {
            set;
            get;
        } = new List<string>() { };

        /// <summary>
        /// 导出程序商品款式
        /// </summary>
        public int? hotLevel { get; set; }
    }
}
