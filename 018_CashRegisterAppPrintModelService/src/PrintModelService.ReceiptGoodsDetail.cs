/*
 * Turns a receipt's goods lines into display rows, driven by show/hide switches in the receipt
 * print template. ReceiptGoodsDetailTrans reads the switches from the "detailList" template entry
 * and returns most of them through out parameters. It then builds one of three layouts: a flat
 * list, a list grouped under goods-type headers with optional subtotals, or a list grouped by
 * basket (with optional type grouping inside each basket). Each row is built by
 * ReceiptGoodsDetailAddGoodsCheckSpecText, which places spec text and remarks and asks GetPkgPrice
 * for a package member's extra-price suffix. Package member lines are folded under their parent
 * line by ReceiptGoodsDetailCreatePkgDetail before either grouped layout is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.PrintModelService.Components.PrintData;
using ZXing;
using CashRegisterApp.PrintModelService.Components;
using System.Drawing.Imaging;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {


        /// <summary>
        /// Returns the rows to print and reports the template switches through the out parameters.
        /// Several switches (basket, type, type subtotal, index, gift tag, gift sorting) stay local
        /// and only steer which layout is built. The input GoodPrintInfo items are modified in
        /// place: their mainGoodsName gets the gift tag added or removed.
        /// </summary>
        private List<GoodsDetail> ReceiptGoodsDetailTrans(List<GoodPrintInfo> details, List<PrintModel> printModels,string orderType,
            out bool stockZhUnit,out bool goodsNameALine,
            out bool goodsSpecTypeALine,
            out bool showGoodsRemark,out bool specSmTypeALine, out bool specSmTypePrice, out bool showDishCashierName, out bool specTextShow, out bool showLine,out bool showSubName,out bool pkgShowExPrice,out bool showPackTag,out bool showPriceUnit)
        {
            // Every switch gets a default first, so a template with no "detailList" entry, or one
            // with no sub-models, still yields a full set of values. showPackTag and showSubName
            // default to true; all the others default to false.
            bool goodsBasketFlage = false;
            bool goodsTypeFlage = false;
            bool goodsTypePriceShow = false;
            bool goodsIdxFlag = false;
            bool showGiftTag = false;
            showPackTag = true;
            showPriceUnit = false;
            bool gifGoodsSort = false;
            pkgShowExPrice = false;
            stockZhUnit = false;
            goodsNameALine = false;
            goodsSpecTypeALine = false;
            specSmTypeALine = false;
            showGoodsRemark = false;
            specSmTypePrice = false;
            showDishCashierName = false;
            specTextShow = false;
            showLine = false;
            showSubName = true;
            // Only the first model whose Id is "detailList" is read, because both exits from its
            // branch break out of the loop. Sub-model Ids not listed below are ignored. If an Id
            // appears twice, the later Show value wins. For example, a "detailList.showPackTag"
            // sub-model with Show false turns off the default-true pack tag.
            foreach (PrintModel printModel in printModels)
            {
                if (printModel.Id == "detailList")
                {
                    if (printModel.SubModels == null || printModel.SubModels.Count <= 0)
                    {
                        break;
                    }
                    for (int i = 0; i < printModel.SubModels.Count; i++)
                    {
                        if (printModel.SubModels[i].Id == "detailList.goodsBasket")
                        {
                            goodsBasketFlage = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.goodsType")
                        {
                            goodsTypeFlage = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.goodsTypePrice")
                        {
                            goodsTypePriceShow = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.specText")
                        {
                            specTextShow = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.specTypeText")
                        {
                            goodsSpecTypeALine = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.specSmTypeALine")
                        {
                            specSmTypeALine = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.goodsIdx")
                        {
                            goodsIdxFlag = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.stockZhUnit")
                        {
                            stockZhUnit = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.goodsNameALine")
                        {
                            goodsNameALine = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.showGoodsRemark")
                        {
                            showGoodsRemark = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.specSmTypePrice")
                        {
                            specSmTypePrice = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.showGiftTag")
                        {
                            showGiftTag = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.showPackTag")
                        {
                            showPackTag = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.showPriceUnit")
                        {
                            showPriceUnit = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.showDishCashierName")
                        {
                            showDishCashierName = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.showLine")
                        {
                            showLine = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.showSubName")
                        {
                            showSubName = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.gifGoodsSort")
                        {
                            gifGoodsSort = printModel.SubModels[i].Show;
                        }
                        if (printModel.SubModels[i].Id == "detailList.pkgShowExPrice")
                        {
                            pkgShowExPrice = printModel.SubModels[i].Show;
                        }
                    }
                    break;
                }
            }
            // Showing the small-spec price only makes sense with the small spec on its own line,
            // so that layout is forced on.
            if (specSmTypePrice && !specSmTypeALine)
            {
                specSmTypeALine = true;
            }
            // Type grouping is kept only if at least one line has type info whose tId is not "-1".
            // Otherwise there would be no header to group under.
            if (goodsTypeFlage)
            {
                goodsTypeFlage = details.Where(o => o.typeInfo != null && o.typeInfo.tId != "-1").Count() > 0;
            }
            // Basket grouping is decided from the first line alone: it is turned off when there
            // are no lines, or when the first line's basket is empty or "-1".
            if (details.Count == 0 || string.IsNullOrEmpty(details[0].goodsBasket) || details[0].goodsBasket == "-1")
            {
                goodsBasketFlage = false;
            }
            List<GoodsDetail> goodsDetailList = new List<GoodsDetail>();
            // Flat layout. Package member lines are not folded under a parent here, so each one
            // becomes its own row with numbering turned off.
            if (!goodsBasketFlage && !goodsTypeFlage)
            {
                for (int i = 0; i < details.Count; i++)
                {
                    GoodPrintInfo item = details[i];
                    // Any existing "(赠)" prefix is stripped before it may be added again, so
                    // calling this more than once on the same items never stacks the tag. A line
                    // gets the tag when its cashier discount price is "0", its original price is
                    // not "0", and it is not an extra-price line.
                    item.mainGoodsName = item.mainGoodsName.Replace("(赠)", "");
                    if (showGiftTag && item.cashierDisPrice == "0" && item.originalPrice != "0"&&!item.ExtraPrice)
                    {
                        item.mainGoodsName = "(赠)" + item.mainGoodsName;
                    }
                    // Spec text is given its own line when any of the three spec switches is on.
                    // priceAndCashierDis joins the two unit prices with a slash, so unit 12 and
                    // cashier 10 give "12/10".
                    goodsDetailList.AddRange(ReceiptGoodsDetailAddGoodsCheckSpecText(new GoodsDetail()
                    {
                        goodsBasket = "",
                        goodsType = "",
                        mainGoodsName = item.mainGoodsName,
                        subGoodsName = item.subGoodsName,
                        goodsRemark = item.goodsRemark,
                        cashierDisPrice = item.cashierDisPrice,
                        goodsMemberDisAmt = item.goodsMemberDisAmt,
                        goodsNumber = item.goodsNumber,
                        originalPrice = item.originalPrice,
                        goodsPrice = item.goodsPrice,
                        goodsPayAmt = item.goodsPayAmt,
                        stockZhUnit = item.stockZhUnit,
                        goodsExtraDesc = item.goodsExtraDesc,
                        mainGoodsExtraDesc=item.mainGoodsExtraDesc,
                        subGoodsExtraDesc=item.subGoodsExtraDesc,
                        goodsExtraDescEx = item.goodsExtraDescEx,
                        mainGoodsExtraDescEx=item.mainGoodsExtraDescEx,
                        subGoodsExtraDescEx=item.subGoodsExtraDescEx,
                        goodsExtraDisPrice = item.goodsExtraDisPrice,
                        _goodsExtraDisPrice = item._goodsExtraDisPrice,
                        specText = item.specText,
                        goodsSpecList = item.goodsSpecList,
                        idxFlag = item.pkgFlag == "1" ? false : goodsIdxFlag,
                        goodsPracticeList = item.goodsPracticeList,
                        priceAndCashierDis = item.unitPrice + "/" + item.cashierDisUnitPrice,
                        unitPrice = item.unitPrice,
                        goodsMemberPrice = item.goodsMemberPrice,
                        cashierDisUnitPrice = item.cashierDisUnitPrice,
                        barCode = item.barCode,
                        pkgFlag = item.pkgFlag == "1",
                        dishHasPackage = item.dishHasPackage,
                        dishCashierName = item.dishCashierName
                    }, specTextShow || goodsSpecTypeALine || specSmTypeALine, showGoodsRemark, pkgShowExPrice));
                }
                // OrderBy on a boolean puts false before true, so free lines (cashier price "0"
                // with a non-zero original price) move to the end. LINQ OrderBy is stable, so
                // lines keep their relative order inside each of the two sets.
                if (gifGoodsSort)
                {
                    goodsDetailList = goodsDetailList.OrderBy(d => d.cashierDisPrice == "0" && d.originalPrice != "0").ToList();
                }
                return goodsDetailList;
            }
            // Both grouped layouts need package members attached to their parent line, so the list
            // is rebuilt with member lines moved into the preceding line's pkgDetailList.
            details = ReceiptGoodsDetailCreatePkgDetail(details, pkgShowExPrice);
            // Reaching here means type grouping is on, so the whole list is grouped by type with
            // no basket headers.
            if (!goodsBasketFlage)
            {
                return ReceiptGoodsDetailTransGroup(details,orderType, specTextShow || goodsSpecTypeALine || specSmTypeALine, goodsIdxFlag, goodsTypePriceShow, showGoodsRemark, gifGoodsSort, pkgShowExPrice);
            }
            
            // LINQ group-by yields groups in the order their basket keys first appear, and keeps
            // line order inside each group. Each group is built on its own, then appended to the
            // result.
            foreach (IGrouping<string, GoodPrintInfo> grouping in
            from o in details
            group o by o.goodsBasket)
            {
                List<GoodPrintInfo> groupingDetails = new List<GoodPrintInfo>();
                List<GoodsDetail> basketDetailList = new List<GoodsDetail>();
                for (int i = 0; i < grouping.Count(); i++)
                {
                    GoodPrintInfo item = grouping.ToList()[i];
                    item.mainGoodsName = item.mainGoodsName.Replace("(赠)", "");
                    // The basket path tags a line as a gift on the cashier discount price "0"
                    // alone, without the original-price and extra-price checks used in the flat
                    // path.
                    if (showGiftTag && item.cashierDisPrice == "0")
                    {
                        item.mainGoodsName = "(赠)" + item.mainGoodsName;
                    }
                    // With type grouping on, the basket's lines are only collected here and are
                    // turned into rows after the loop. That way type headers and subtotals restart
                    // in each basket.
                    if (goodsTypeFlage)
                    {
                        groupingDetails.Add(item);
                    }
                    else
                    {
                        basketDetailList.AddRange(ReceiptGoodsDetailAddGoodsCheckSpecText(new GoodsDetail()
                        {
                            goodsBasket = "",
                            goodsType = "",
                            mainGoodsName = item.mainGoodsName,
                            subGoodsName = item.subGoodsName,
                            cashierDisPrice = item.cashierDisPrice,
                            goodsMemberDisAmt = item.goodsMemberDisAmt,
                            goodsNumber = item.goodsNumber,
                            originalPrice = item.originalPrice,
                            goodsPrice = item.goodsPrice,
                            goodsPayAmt = item.goodsPayAmt,
                            stockZhUnit = item.stockZhUnit,
                            goodsExtraDesc = item.goodsExtraDesc,
                            goodsExtraDescEx = item.goodsExtraDescEx,
                            subGoodsExtraDescEx=item.subGoodsExtraDescEx,
                            subGoodsExtraDesc=item.subGoodsExtraDesc,
                            mainGoodsExtraDescEx=item.mainGoodsExtraDescEx,
                            mainGoodsExtraDesc=item.mainGoodsExtraDesc,
                            goodsName=item.goodsName,
                            goodsExtraDisPrice = item.goodsExtraDisPrice,
                            _goodsExtraDisPrice = item._goodsExtraDisPrice,
                            goodsRemark = item.goodsRemark,
                            specText = item.specText,
                            goodsSpecList = item.goodsSpecList,
                            idxFlag = item.pkgFlag == "1" ? false : goodsIdxFlag,
                            goodsPracticeList = item.goodsPracticeList,
                            priceAndCashierDis = item.unitPrice + "/" + item.cashierDisUnitPrice,
                            cashierDisUnitPrice = item.cashierDisUnitPrice,
                            unitPrice = item.unitPrice,
                            goodsMemberPrice = item.goodsMemberPrice,
                            barCode = item.barCode,
                            pkgFlag = item.pkgFlag == "1",
                            dishHasPackage = item.dishHasPackage,
                            dishCashierName=item.dishCashierName

                        }, specTextShow || goodsSpecTypeALine || specSmTypeALine, showGoodsRemark, pkgShowExPrice));
                        // Package members follow their parent row directly. In the type-grouped
                        // case, ReceiptGoodsDetailTransGroup appends them the same way.
                        if (item.pkgDetailList != null && item.pkgDetailList.Count > 0)
                        {
                            basketDetailList.AddRange(item.pkgDetailList);
                        }
                    }
                }
                if (goodsTypeFlage)
                {
                    basketDetailList = ReceiptGoodsDetailTransGroup(groupingDetails, orderType, specTextShow, goodsIdxFlag, goodsTypePriceShow, showGoodsRemark, gifGoodsSort, pkgShowExPrice);
                }
                // Only the basket's first row carries the basket label. An empty key or "0" gets
                // "默认篮子"; any other key is followed by "号篮子", so key "3" becomes "3号篮子".
                basketDetailList[0].goodsBasket = string.IsNullOrEmpty(grouping.Key) || grouping.Key == "0" ? "默认篮子" : grouping.Key + "号篮子";
                goodsDetailList.AddRange(basketDetailList);
            }
            return goodsDetailList;
        }

        /// <summary>
        /// A line whose pkgFlag is "1" is treated as a member of the nearest earlier line that is
        /// not a member, and is attached to that line's pkgDetailList instead of being kept. For
        /// input A, m1, m2, B, the result is A (with members m1, m2) and B. The method assumes the
        /// first line is not a member, because a member line needs an earlier entry in newDetails.
        /// </summary>
        private List<GoodPrintInfo> ReceiptGoodsDetailCreatePkgDetail(List<GoodPrintInfo> details, bool pkgShowExPrice)
        {
            List<GoodPrintInfo> newDetails = new List<GoodPrintInfo>();
            for (int i = 0; i < details.Count; i++)
            {
                if ("1" == details[i].pkgFlag)
                {
                    if (newDetails[newDetails.Count - 1].pkgDetailList == null)
                    {
                        // The parent's member list is created lazily. Lines without members keep a
                        // null pkgDetailList, and the row builders check for that.
                        newDetails[newDetails.Count - 1].pkgDetailList = new List<GoodsDetail>();
                    }
                    GoodsDetail goodsDetail = new GoodsDetail();
                    goodsDetail.mainGoodsName = details[i].mainGoodsName;
                    goodsDetail.subGoodsName = details[i].subGoodsName;
                    goodsDetail.goodsPrice = details[i].goodsPrice;
                    goodsDetail.goodsNumber = details[i].goodsNumber;
                    goodsDetail.specText = details[i].specText;
                    goodsDetail.goodsSpecList = details[i].goodsSpecList;
                    goodsDetail.pkgFlag = true;
                    // pkgFlag is set before GetPkgPrice is called, because GetPkgPrice returns an
                    // empty string for rows that are not package members.
                    goodsDetail.pkgExPrice = GetPkgPrice(goodsDetail,pkgShowExPrice);
                    newDetails[newDetails.Count - 1].pkgDetailList.Add(goodsDetail);
                    continue;
                }
                newDetails.Add(details[i]);
            }
            return newDetails;
        }

        /// <summary>
        /// Sorts the lines by type, then emits rows with a header on the first row of each main
        /// type. When goodsTypePriceShow is on, each header also gets the sum of goodsPrice for
        /// that type. Package member rows are appended right after their parent row.
        /// </summary>
        private List<GoodsDetail> ReceiptGoodsDetailTransGroup(List<GoodPrintInfo> details, string orderType, bool specTextFlag, bool goodsIdxFlag, bool goodsTypePriceShow, bool showGoodsRemark, bool gifGoodsSort,bool pkgShowExPrice)
        {
            List<GoodsDetail> list = new List<GoodsDetail>();
            // Both values come from CacheData. kitChenPrintByOrder turns off the goods-number and
            // goods-id tie-break inside a type. A non-empty takeoutSortList together with order
            // type "02" skips sorting completely, so those lines keep the order they arrived in.
            bool kitChenPrintByOrder = CacheData.getItem("kitChenPrintByOrder") == "1";
            string takeoutSortList = CacheData.getItem("takeoutSortList");
            if ((orderType == "02" && !string.IsNullOrEmpty(takeoutSortList)) == false)
            {
                details.Sort(delegate (GoodPrintInfo a, GoodPrintInfo b)
                {
                    // Lines without type info go after lines that have it.
                    if (a.typeInfo == null)
                    {
                        return 1;
                    }
                    if (b.typeInfo == null)
                    {
                        return -1;
                    }
                    // An empty sort id stays -1 and becomes int.MaxValue, so it sorts last. A
                    // non-numeric sort id makes TryParse return 0, so it sorts first. For example,
                    // sId "2" against an empty sId gives 2 minus int.MaxValue, which is negative,
                    // so the "2" line comes first. All values are 0 or more here, so the
                    // subtraction cannot overflow.
                    int sortIdA = -1;
                    if (!string.IsNullOrEmpty(a.typeInfo.sId))
                    {
                        int.TryParse(a.typeInfo.sId, out sortIdA);
                    }
                    if (sortIdA < 0)
                    {
                        sortIdA = int.MaxValue;
                    }
                    int sortIdB = -1;
                    if (!string.IsNullOrEmpty(b.typeInfo.sId))
                    {
                        int.TryParse(b.typeInfo.sId, out sortIdB);
                    }
                    if (sortIdB < 0)
                    {
                        sortIdB = int.MaxValue;
                    }
                    // For equal sort ids, the type id decides, using the same parsing and the same
                    // int.MaxValue rule.
                    if (sortIdA == sortIdB)
                    {
                        int typeIdA = -1;
                        if (!string.IsNullOrEmpty(a.typeInfo.tId))
                        {
                            int.TryParse(a.typeInfo.tId, out typeIdA);
                        }
                        if (typeIdA < 0)
                        {
                            typeIdA = int.MaxValue;
                        }
                        int typeIdB = -1;
                        if (!string.IsNullOrEmpty(b.typeInfo.tId))
                        {
                            int.TryParse(b.typeInfo.tId, out typeIdB);
                        }
                        if (typeIdB < 0)
                        {
                            typeIdB = int.MaxValue;
                        }
                        // Within a type, lines are ordered by goodsSn read as a float, then by
                        // goodsId read as an integer; a null or unparsable value counts as 0. When
                        // kitChenPrintByOrder is set, lines of the same type compare as equal, and
                        // List.Sort does not promise to keep their original order.
                        if (typeIdA == typeIdB && !kitChenPrintByOrder)
                        {
                            float goodsSnA = 0.0f;
                            float.TryParse((a.goodsSn ?? "0"), out goodsSnA);
                            float goodsSnB = 0.0f;
                            float.TryParse((b.goodsSn ?? "0"), out goodsSnB);
                            int result = goodsSnA.CompareTo(goodsSnB);
                            if (result != 0)
                            {
                                return result;
                            }
                            int goodsIdA = 0;
                            int.TryParse((a.goodsId ?? "0"), out goodsIdA);
                            int goodsIdB = 0;
                            int.TryParse((b.goodsId ?? "0"), out goodsIdB);
                            return goodsIdA - goodsIdB;
                        }
                        return typeIdA - typeIdB;
                    }
                    return sortIdA - sortIdB;
                });
            }
            // This runs after the type sort, so free lines end up after all paid lines, across
            // every type.
            if (gifGoodsSort)
            {
                details = details.OrderBy(d => d.cashierDisPrice == "0" && d.originalPrice != "0").ToList();
            }
            // lastMainTypeName starts from the first line. Together with the i == 0 check below,
            // this makes the first typed row carry a header. It expects at least one line.
            string lastMainTypeName = (details[0].typeInfo == null) ? "" : details[0].typeInfo.mainTName;
            // Running total for the current main type. It sums goodsPrice as parsed by
            // NumberConver, not goodsPayAmt.
            float nGoodMainTypeTotalPayAmt = 0;
            for (int i = 0; i < details.Count; i++)
            {
                string headerType = "";
                string headerSubType = "";
                float price = NumberConver.GetFloat(details[i].goodsPrice);
                // A new header starts when the main type name differs from the previous header's.
                // Lines without type info never start a header; their price is added to the
                // current total.
                if (details[i].typeInfo != null && (i == 0 || details[i].typeInfo.mainTName != lastMainTypeName))
                {
                    if (i > 0 && i < details.Count)
                    {
                        // Closes the previous type: walks back to the nearest row that has a main
                        // header, or else a sub header, and appends the finished total. A main
                        // header gets " 小计:" plus the amount; a sub header gets two spaces plus
                        // the amount. Example: type A rows priced 10 and 5.5 give A's header "
                        // 小计:" with 15.5 rounded to 2 places, just before B's first row is added.
                        for (int k = list.Count - 1; k > -1; k--)
                        {
                            if (!string.IsNullOrEmpty(list[k].goodsType))
                            {
                                if (!goodsTypePriceShow)
                                {
                                    break;
                                }
                                list[k].goodsType += (" 小计:" + NumberConver.GetFormatString(Math.Round(nGoodMainTypeTotalPayAmt, 2)));
                                break;
                            }
                            if (!string.IsNullOrEmpty(list[k].goodsSubType))
                            {
                                if (!goodsTypePriceShow)
                                {
                                    break;
                                }
                                list[k].goodsSubType += ("  " + NumberConver.GetFormatString(Math.Round(nGoodMainTypeTotalPayAmt, 2)));
                                break;
                            }
                        }
                    }
                    headerType = details[i].typeInfo.mainTName;
                    headerSubType = details[i].typeInfo.subTName;
                    lastMainTypeName = details[i].typeInfo.mainTName;
                    // The total restarts at the current row's price, because this row opens the
                    // new type.
                    nGoodMainTypeTotalPayAmt = price;
                }
                else
                {
                    nGoodMainTypeTotalPayAmt += price;
                }
                // Only the header row carries goodsType and goodsSubType; the later rows of the
                // same type leave them empty. The backward search above relies on this. This row
                // copies fewer fields than the flat and basket builders: no barcode, cashier unit
                // price or dish fields.
                list.AddRange(ReceiptGoodsDetailAddGoodsCheckSpecText(new GoodsDetail
                {
                    goodsType = headerType,
                    goodsSubType = headerSubType,
                    mainGoodsName = details[i].mainGoodsName,
                    subGoodsName = details[i].subGoodsName,
                    cashierDisPrice = details[i].cashierDisPrice,
                    goodsMemberDisAmt = details[i].goodsMemberDisAmt,
                    goodsNumber = details[i].goodsNumber,
                    originalPrice = details[i].originalPrice,
                    goodsPrice = details[i].goodsPrice,
                    goodsPayAmt = details[i].goodsPayAmt,
                    stockZhUnit = details[i].stockZhUnit,
                    goodsExtraDesc = details[i].goodsExtraDesc,
                    goodsExtraDescEx = details[i].goodsExtraDescEx,
                    goodsExtraDisPrice = details[i].goodsExtraDisPrice,
                    _goodsExtraDisPrice = details[i]._goodsExtraDisPrice,
                    goodsRemark = details[i].goodsRemark,
                    specText = details[i].specText,
                    goodsSpecList = details[i].goodsSpecList,
                    idxFlag = details[i].pkgFlag == "1" ? false : goodsIdxFlag,
                    pkgFlag = details[i].pkgFlag == "1",
                    goodsPracticeList = details[i].goodsPracticeList,
                    unitPrice = details[i].unitPrice,
                    goodsMemberPrice = details[i].goodsMemberPrice
                }, specTextFlag,showGoodsRemark,pkgShowExPrice));
                if (details[i].pkgDetailList!=null&& details[i].pkgDetailList.Count > 0)
                {
                    list.AddRange(details[i].pkgDetailList);
                }
                // After the last row, the total of the last type is added. This pass only looks at
                // main headers, not sub headers.
                if (i == details.Count - 1)
                {
                    for (int k = list.Count - 1; k > -1; k--)
                    {
                        if (!string.IsNullOrEmpty(list[k].goodsType))
                        {
                            if (!goodsTypePriceShow)
                            {
                                break;
                            }
                            list[k].goodsType += (" 小计:" + NumberConver.GetFormatString(Math.Round(nGoodMainTypeTotalPayAmt, 2)));
                            break;
                        }
                    }
                }
            }
            return list;
        }




        /// <summary>
        /// Builds exactly one display row from the given detail and returns it in a list. The
        /// detail's name, spec text and remark are rearranged depending on whether spec text gets
        /// its own line.
        /// </summary>
        private List<GoodsDetail> ReceiptGoodsDetailAddGoodsCheckSpecText(GoodsDetail detail, bool specTextFlag,bool showGoodsRemark,bool pkgShowExPrice)
        {
            List<GoodsDetail> list = new List<GoodsDetail>();
            // Spec-on-own-line mode: the spec text is removed from the name, so "Tea(L)" with spec
            // "(L)" prints as "Tea", with "-(L)" on the next line.
            if (specTextFlag)
            {
                string mainGoodsName = detail.mainGoodsName;
                if (!string.IsNullOrEmpty(detail.specText))
                {
                    mainGoodsName = mainGoodsName.Replace(detail.specText, "");
                }
                // A name that starts with the full-width space and asterisk gets a deeper prefix.
                // This keeps its spec and remark lines lined up under it.
                string linePrefix = mainGoodsName.StartsWith("　*") ? "　 -" : "-";
                // With remarks shown, the remark is added to the detail's spec list as a labelled
                // entry, and then cleared. Clearing it keeps the remark from also appearing as a
                // separate bracketed line below. The spec list must not be null on this path.
                if (showGoodsRemark && !string.IsNullOrEmpty(detail.goodsRemark))
                {
                    detail.goodsSpecList.Add(new goodsSpec() {
                        specName="-备注：",
                        specDesc= detail.goodsRemark
                    });
                    detail.goodsRemark = "";
                }
                list.Add(new GoodsDetail
                {
                    goodsBasket = detail.goodsBasket,
                    goodsType = detail.goodsType,
                    goodsSubType = detail.goodsSubType,
                    mainGoodsName = mainGoodsName,
                    subGoodsName = detail.subGoodsName,
                    cashierDisPrice = detail.cashierDisPrice,
                    goodsMemberDisAmt = detail.goodsMemberDisAmt,
                    goodsNumber = detail.goodsNumber,
                    originalPrice = detail.originalPrice,
                    goodsPrice = detail.goodsPrice,
                    goodsPayAmt = detail.goodsPayAmt,
                    stockZhUnit = detail.stockZhUnit,
                    goodsExtraDesc = detail.goodsExtraDesc,
                    goodsExtraDescEx = detail.goodsExtraDescEx,
                    goodsExtraDisPrice = detail.goodsExtraDisPrice,
                    _goodsExtraDisPrice = detail._goodsExtraDisPrice,
                    specText = ((!string.IsNullOrEmpty(detail.specText)) ? (linePrefix + detail.specText) : ""),
                    goodsSpecList = detail.goodsSpecList,
                    goodsRemark = ((!string.IsNullOrEmpty(detail.goodsRemark)) ? (linePrefix + "[备注：" + detail.goodsRemark + "]") : ""),
                    idxFlag = detail.idxFlag,
                    goodsPracticeList = detail.goodsPracticeList,
                    priceAndCashierDis = detail.priceAndCashierDis,
                    unitPrice = detail.unitPrice,
                    goodsMemberPrice = detail.goodsMemberPrice,
                    cashierDisUnitPrice = detail.cashierDisUnitPrice,
                    barCode = detail.barCode,
                    pkgFlag = detail.pkgFlag,
                    dishHasPackage=detail.dishHasPackage,
                    dishCashierName=detail.dishCashierName,
                    mainGoodsExtraDesc=detail.mainGoodsExtraDesc,
                    mainGoodsExtraDescEx=detail.mainGoodsExtraDescEx,
                    subGoodsExtraDesc=detail.subGoodsExtraDesc,
                    subGoodsExtraDescEx=detail.subGoodsExtraDescEx,
                    pkgExPrice = GetPkgPrice(detail,pkgShowExPrice)
                });
            }
            else
            {
                // Inline mode: the spec text is left as it is. With remarks shown, the remark is
                // added to the name in 【】 brackets and is also kept in goodsRemark.
                string mainGoodsName = detail.mainGoodsName;
                if (showGoodsRemark&&!string.IsNullOrEmpty(detail.goodsRemark))
                {
                    mainGoodsName = detail.mainGoodsName + "【" + detail.goodsRemark + "】";
                }
                list.Add(new GoodsDetail
                {
                    goodsBasket = detail.goodsBasket,
                    goodsType = detail.goodsType,
                    goodsSubType = detail.goodsSubType,
                    mainGoodsName = mainGoodsName,
                    subGoodsName = detail.subGoodsName,
                    cashierDisPrice = detail.cashierDisPrice,
                    goodsMemberDisAmt = detail.goodsMemberDisAmt,
                    goodsNumber = detail.goodsNumber,
                    originalPrice = detail.originalPrice,
                    goodsPrice = detail.goodsPrice,
                    goodsPayAmt = detail.goodsPayAmt,
                    stockZhUnit = detail.stockZhUnit,
                    goodsExtraDesc = detail.goodsExtraDesc,
                    goodsExtraDescEx = detail.goodsExtraDescEx,
                    goodsExtraDisPrice = detail.goodsExtraDisPrice,
                    _goodsExtraDisPrice = detail._goodsExtraDisPrice,
                    idxFlag = detail.idxFlag,
                    goodsPracticeList = detail.goodsPracticeList,
                    priceAndCashierDis = detail.priceAndCashierDis,
                    unitPrice = detail.unitPrice,
                    goodsMemberPrice = detail.goodsMemberPrice,
                    cashierDisUnitPrice = detail.cashierDisUnitPrice,
                    barCode = detail.barCode,
                    pkgFlag = detail.pkgFlag,
                    goodsSpecList = detail.goodsSpecList,
                    dishHasPackage =detail.dishHasPackage,
                    dishCashierName=detail.dishCashierName,
                    subGoodsExtraDescEx=detail.subGoodsExtraDescEx,
                    subGoodsExtraDesc=detail.subGoodsExtraDesc,
                    mainGoodsExtraDescEx=detail.mainGoodsExtraDescEx,
                    mainGoodsExtraDesc=detail.mainGoodsExtraDesc,
                    goodsRemark=detail.goodsRemark,
                    specText = detail.specText,
                    pkgExPrice = GetPkgPrice(detail,pkgShowExPrice)
                });
            }
            return list;
        }



        /// <summary>
        /// Builds the suffix showing a package member's extra charge. It returns an empty string
        /// for rows that are not members, when the switch is off, or when the extras add up to 0.
        /// </summary>
        private string GetPkgPrice(GoodsDetail detail,bool pkgShowExPrice)
        {
            if (!detail.pkgFlag)
            {
                return "";
            }
            if (!pkgShowExPrice)
            {
                return "";
            }
            double exPrice = 0;
            // Every spec item's detailExtraPrice is parsed with the invariant culture, so "." is
            // always the decimal point. An unparsable value adds 0. Extras "1.5" and "2" add up to
            // 3.5, which gives " +" plus the formatted 3.5 plus "￥".
            foreach (goodsSpec spec in detail.goodsSpecList)
            {
                foreach (SpecListItem item in spec.specList)
                {
                    double ex;
                        double.TryParse(item.detailExtraPrice, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ex);
                    exPrice += ex;
                }
            }
            if (exPrice == 0)
            {
                return "";
            }
            return " +" + NumberConver.GetFormatString(Math.Round(exPrice, 2)) + "￥";
        }

        /// <summary>
        /// Reformats a price string with NumberConver's standard formatting. Null or empty input is
        /// returned as is.
        /// </summary>
        private static string TrimPriceTailZero(string price)
        {
            if (string.IsNullOrEmpty(price))
            {
                return price;
            }
            decimal amount = NumberConver.GetDecimal(price);
            // A zero result from text that has characters other than 0, '.', ',' or spaces is
            // taken as a failed parse, so the original text is kept. For example, "abc" comes back
            // as "abc", while "0.00" is reformatted.
            if (amount == decimal.Zero && price.Trim().Trim('0', '.', ',', ' ') != "")
            {
                return price;
            }
            return NumberConver.GetFormatString(amount);
        }

        /// <summary>
        /// Formats a price with exactly two decimals in the configured separator style. Null or
        /// empty input, or input that cannot be parsed, is returned unchanged.
        /// </summary>
        private static string FormatPriceFixedTwo(string price)
        {
            if (string.IsNullOrEmpty(price))
            {
                return price;
            }
            decimal value;
            if (!NumberConver.TryGetDecimal(price, out value))
            {
                return price;
            }
            string thousandSepMode = NumberConver.GetThousandSepMode();
            // The "#,###" mode is formatted as is, without forcing decimals.
            if (thousandSepMode == "#,###")
            {
                return NumberConver.GetFormatString(value);
            }
            // The value is rounded to 2 places, with halves away from zero. The two modes named
            // here use a comma as the decimal mark; every other mode uses a dot.
            string formatString = NumberConver.GetFormatString(Math.Round(value, 2, MidpointRounding.AwayFromZero));
            string decimalMark = (thousandSepMode == "#.###,##" || thousandSepMode == "####,##") ? "," : ".";
            // LastIndexOf finds the decimal mark, not an earlier thousands separator. With no mark
            // present, "00" is added after a new mark. Otherwise the string is padded to two
            // digits after the mark, so "12.5" becomes "12.50". PadRight never shortens a longer
            // string.
            int markIndex = formatString.LastIndexOf(decimalMark);
            if (markIndex < 0)
            {
                return formatString + decimalMark + "00";
            }
            return formatString.PadRight(markIndex + 3, '0');
        }
    }
}
