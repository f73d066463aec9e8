/*
 * Declares the goods data shapes used by this component. GoodsInfo is the per-item record. Goods
 * is a parallel record that turns several string flags into bool or int fields and adds search and
 * typing fields. GoodsInfoZip extends GoodsInfo with an info string, RelataGoodsInfo is the
 * related-item entry both records list, and GoodsEx holds only a parent ID. The classes hold no
 * logic and no conversion between one another.
 */
using System.Collections.Generic;
using System.IO.Compression;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CefSharp;
using Newtonsoft.Json;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Flags such as isPackageGoods, isSellOut and hasFormula are strings here, so they are
    /// compared as text rather than as bools, and this class does not limit what values they take.
    /// </summary>
    public class GoodsInfo
    {
        public long goodsId
        {
            get;
            set;
        }
        public long parentGoodsId
        {
            get;
            set;
        }
        public int goodsSn
        {
            get;
            set;
        }
        public string goodsName
        {
            get;
            set;
        }
        public long discountPrice
        {
            get;
            set;
        }
        public string typeId
        {
            get;
            set;
        }
        public string barCode
        {
            get;
            set;
        }
        /// <summary>
        /// barCode holds one code and barCodeList holds an array; nothing here keeps the two
        /// consistent, and the array is null unless set.
        /// </summary>
        public string[] barCodeList
        {
            get;
            set;
        }
        public string stockUnit
        {
            get;
            set;
        }
        public string goodsNameEn
        {
            get;
            set;
        }
        public string goodsNameFullEn
        {
            get;
            set;
        }
        public string isPackageGoods
        {
            get;
            set;
        }
        public string confSpecGoods
        {
            get;
            set;
        }
        public string isFirstOrder
        {
            get;
            set;
        }
        public string hasFormula
        {
            get;
            set;
        }
        public string hasSplitFormula
        {
            get;
            set;
        }
        public string isFormulaGoods
        {
            get;
            set;
        }
        public string specialGoodsType
        {
            get;
            set;
        }
        public string isSellGoods
        {
            get;
            set;
        }
        public string isSellOut
        {
            get;
            set;
        }
        public string sellState
        {
            get;
            set;
        }

        public string tempGoods
        {
            get;
            set;
        }
        public string goodsPicTiny {
            get;
            set;
        }

        public bool hasSpecRelate
        {
            get;
            set;
        }
        public string overSold
        {
            get;
            set;
        }
        /// <summary>
        /// goodsCount is a double, so it can hold fractional quantities.
        /// </summary>
        public double goodsCount
        {
            get;
            set;
        }
        /// <summary>
        /// This is null unless assigned, so readers have to handle a missing list as well as an
        /// empty one.
        /// </summary>
        public List<RelataGoodsInfo> relataStandardGoodsList
        {
            get;
            set;
        }

        public string relateGoodsId
        {
            get;
            set;
        }


        /// <summary>
        /// 限购数量，默认-1，表示没有限制
        /// </summary>
        public double? saleCopiesLimit { get; set; } = -1;
    }


    /// <summary>
    /// Mirrors GoodsInfo, but isPkgGoods and isFormulaGoods are bool and goodsType is int. It adds
    /// typeIds, _Pinyin, _FirstLetter, sellOutSort and info, and it lacks the English names,
    /// picture, count, over-sell and temp fields.
    /// </summary>
    public class Goods
    {
        public long goodsId
        {
            get;
            set;
        }
        public long parentGoodsId
        {
            get;
            set;
        }
        public int goodsSn
        {
            get;
            set;
        }
        public string goodsName
        {
            get;
            set;
        }
        public long discountPrice
        {
            get;
            set;
        }
        public string typeId
        {
            get;
            set;
        }
        /// <summary>
        /// typeIds lets one item carry several type IDs alongside the single typeId.
        /// </summary>
        public string[] typeIds
        {
            get;
            set;
        }
        public string barCode
        {
            get;
            set;
        }
        public string[] barCodeList
        {
            get;
            set;
        }
        public string stockUnit
        {
            get;
            set;
        }
        public string _Pinyin
        {
            get;
            set;
        }

        public string _FirstLetter
        {
            get;
            set;
        }

        public bool isPkgGoods
        {
            get;
            set;
        }

        public int goodsType
        {
            get;
            set;
        }
        public string isFirstOrder
        {
            get;
            set;
        }
        public string hasFormula 
        {
            get;
            set;
        }
        public string hasSplitFormula
        {
            get;
            set;
        }
        public bool isFormulaGoods
        {
            get;
            set;
        }
        public string specialGoodsType
        {
            get;
            set;
        }
        public string isSellGoods
        {
            get;
            set;
        }
        public string isSellOut
        {
            get;
            set;
        }
        public string sellState
        {
            get;
            set;
        }
        public string sellOutSort
        {
            get;
            set;
        }
        public List<RelataGoodsInfo> relataStandardGoodsList
        {
            get;
            set;
        }

        public string relateGoodsId {
            get;
            set;
        }

        /// <summary>
        /// This has the same name and type as GoodsInfoZip.info.
        /// </summary>
        public string info
        {
            get;
            set;
        }
        /// <summary>
        /// 限购数量，默认-1，表示没有限制
        /// </summary>
        public double? saleCopiesLimit { get; set; } =-1;
    }

    /// <summary>
    /// Carries only parentGoodsId and inherits from neither goods record.
    /// </summary>
    public class GoodsEx
    {
        /// <summary>
        /// 长ID：(套餐子商品类型4)对应的父商品ID
        /// </summary>
        public long parentGoodsId { get; set; }
    }

    /// <summary>
    /// One shape serves both package and non-package relations. Only some fields apply in each
    /// case, and the others keep their defaults of 0 or null.
    /// </summary>
    public class RelataGoodsInfo
    {
        /// <summary>
        /// 【套餐商品时】需要设置的选中商品ID
        /// </summary>
        public long dwGoodsId
        {
            get;
            set;
        }
        /// <summary>
        /// 【非套餐商品时】关联的商品Id
        /// </summary>
        public long goodsId
        {
            get;
            set;
        }
        /// <summary>
        /// 【非套餐商品时】关联的商品数量
        /// </summary>
        public double goodsNumber
        {
            get;
            set;
        }
        /// <summary>
        /// 【套餐商品时】需要设置的选中商品的类型：1-标准；2-定调价（没用，选中需要的数量即为定调价）
        /// </summary>
        public string goodsType
        {
            get;
            set;
        }
        /// <summary>
        /// 【套餐商品时】标准商品是第几个加菜
        /// </summary>
        public long goodsIndex
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Adds info on top of every GoodsInfo field, so a GoodsInfoZip can be passed wherever a
    /// GoodsInfo is expected.
    /// </summary>
    public class GoodsInfoZip : GoodsInfo
    {
        public string info
        {
            get;
            set;
        }
    }
}
