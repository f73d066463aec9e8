/*
 * Holds the data behind a kitchen print ticket and the layout flags for printing it.
 * KitChenPrintData carries the order header and an array of KitChenGoodType groups, each with a
 * typeName and its KitChenGoodInfo dishes. It also has one separate goodsInfo dish. Prices and
 * amounts are kept as strings and are only turned into numbers when IsDiscount and ExtraPrice are
 * read. PrintConfig holds font sizes and show or hide switches, and combines four of them into
 * singleLine.
 */
using System.Collections.Generic;
using System.Linq;
using CashRegisterApp.PrintModelService.Components.PrintData;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 菜品信息
    /// </summary>
    public class KitChenGoodInfo
    {
        public string goodsPkgName { get; set; }
        public string goodsName { get; set; }
        public string goodsNumber { get; set; }
        public string goodsUnit { get; set; }
        public string goodsPrice { get; set; }
        public string productionDesc { get; set; }
        public string detailImgNo { get; set; }
        public string goodsExtraDesc { get; set; }
        public string goodsExtraDescEx { get; set; }
        public string goodsExtraDisPrice { get; set; }
        public string _goodsExtraDisPrice { get; set; }
        public string mealBarcode{ get; set; }
        public string mealSerNo { get; set; }
        public string barCode { get; set; }
        public string dishHasPackage { get; set; }
        public GoodsPracticeDesc[] goodsPracticeList { get; set; }
        public string goodsTotalPrice { get; set; }
        public string detailType { get; set; }

        public string originalUnitPrice { get; set; }
        public string originalUnitTotalPrice { get; set; }

        /// <summary>
        /// remark and _remarks start as empty strings instead of null, so readers can use them
        /// without a null check.
        /// </summary>
        public string remark { get; set; } = "";
        public string _remarks { get; set; } = "";

        /// <summary>
        /// Starts as an empty list, so the spec sum in ExtraPrice comes to 0 when no specs were
        /// added.
        /// </summary>
        public List<goodsSpec> goodsSpecList { get; set; } = new List<goodsSpec>();

        public bool IsDiscount
        {
            get
            {
                // A value that will not parse leaves the out value at 0, so bad text takes the
                // same path as a zero price.
                float.TryParse(goodsPrice, out float unitPrice);
                float.TryParse(originalUnitPrice, out float unitPriceSrc);
                // A discount is only reported when both prices are positive. For example,
                // goodsPrice "12.5" with originalUnitPrice "15" gives true, while an empty
                // originalUnitPrice gives false.
                if (unitPrice <= 0 || unitPriceSrc <= 0)
                {
                    return false;
                }
                return unitPrice != unitPriceSrc;
            }
        }

        public bool ExtraPrice
        {
            get
            {
                // TryParse turns an unparseable value into 0, and 0 does not count as an extra
                // price.
                float.TryParse(_goodsExtraDisPrice, out float goodsExtraDisPrice);
                float.TryParse(this.goodsExtraDisPrice, out float goodsExtraDisPrice2);
                // A positive value in either goodsExtraDisPrice field is enough, and the spec
                // lists are then not read.
                if (goodsExtraDisPrice > 0 || goodsExtraDisPrice2 > 0)
                {
                    return true;
                }

                // Falls back to adding every non-empty detailExtraPrice across all specs. The test
                // is on the total, so "2" and "-2" add up to 0 and give false. Unlike the fields
                // above, decimal.Parse throws on text that is not a number instead of treating it
                // as 0.
                return goodsSpecList.Sum(x => x.specList.Where(y => !string.IsNullOrEmpty(y.detailExtraPrice))
                    .Sum(y => decimal.Parse(y.detailExtraPrice))) > 0;
            }
        }
    }

    /// <summary>
    /// 菜品分类
    /// </summary>
    public class KitChenGoodType
    {
        public string typeName { get; set; }

        public KitChenGoodInfo[] goods { get; set; }
    }

    /// <summary>
    /// 菜品做法
    /// </summary>
    public class GoodsPracticeDesc
    {
        public string practiceDesc { get; set; }
        public string practicePrice { get; set; }
    }

    /// <summary>
    /// 打印配置
    /// </summary>
    public class PrintConfig
    {
        public string unitTxt { get; set; } = "";
        public bool goodsTypeNameShow { get; set; }
        public int pkgFontSize { get; set; }
        public bool pkgShow { get; set; }
        public bool pkgdHeight { get; set; }
        public int fontSize { get; set; }
        public bool dHeight { get; set; }
        public bool priceShow { get; set; }
        public bool amtShow { get; set; }
        public bool unitShow { get; set; }
        public bool _lineGoods { get; set; }
        public bool _line2Show { get; set; }
        public bool showBarCode { get; set; }
        public bool goodsSpecSingle { get; set; }
        public int specFontSize { get; set; }
        public bool specDHeight { get; set; }
        public bool goodsSpecTypeSingle { get; set; }
        public bool goodsSpecSmTypeSingle { get; set; }
        public bool specSmTypePrice { get; set; }
        public int practiceFontSize { get; set; }
        public bool practiceDHeight { get; set; }
        public bool practiceShow { get; set; }
        public bool goodsPracticeNotifyShow { get; set; }
        public int goodsPracticeNotifyFontSize { get; set; }
        public bool goodsFree { get; set; }
        public string goodsFreeStr { get; set; }
        public bool goodsIdxShow { get; set; }
        public bool isColor { get; set; }
        public bool showUnitPrice { get; set; }
        /// <summary>
        /// True when any one of the four spec or price flags is set. For example, specSmTypePrice
        /// alone makes it true even if all three Single flags are false.
        /// </summary>
        public bool singleLine => goodsSpecSingle || goodsSpecTypeSingle || goodsSpecSmTypeSingle || specSmTypePrice;
        public bool discountTag { get; set; }
    }

    /// <summary>
    /// 厨房打印数据
    /// </summary>
    public class KitChenPrintData
    {
        public string shopName { get; set; }
        public string title { get; set; }
        public string mealCode { get; set; }
        public string isMealOrder { get; set; }
        public string orderAmt { get; set; }
        public string orderTm { get; set; }
        public string orderTmDesc { get; set; }
        public string cashierName { get; set; }
        public string orderNo { get; set; }
        public string thirdOrderNo { get; set; }
        public string guestsCount { get; set; }
        public string userMemo { get; set; }
        public string rePrint { get; set; }
        public string mealTm { get; set; }
        public string mealTmEx { get; set; }
        public string termName { get; set; }
        public string transName { get; set; }
        public string exceptionMessage { get; set; }
        public string tmNameCn { get; set; }
        public string printType { get; set; }
        public string cutType { get; set; }
        public string printNoticeType { get; set; }
        public string printDesc { get; set; }

        public KitChenGoodType[] goodsTypes { get; set; }
        public KitChenGoodInfo goodsInfo { get; set; }
        public string address { get; set; }
        public string userPhone { get; set; }
        public string printTm { get; set; }
        public string mealSerNo { get; set; }
        public string takeOutNo { get; set; }
        public string areaName { get; set; }
        public string depositRemarks { get; set; }
        public string orderSrc { get; set; }
        /// <summary>
        /// Defaults to an empty string, unlike the other header strings, which stay null until they
        /// are set.
        /// </summary>
        public string orderType { get; set; } = "";
    }
}
