/*
 * Turns prepared receipt data into one long tagged string that the print routine fills into a
 * receipt template. Each field is written as an id, a U+001F, the value and a U+001E, and a U+001D
 * closes each printed row. GetDetailListPrintList is the main path: it runs
 * ReceiptGoodsDetailTrans to get the detail items and layout flags, then writes each item's rows
 * in a fixed order (group headers, name and prices, practices, specs, remark, separator), using
 * GetGoodsName for the name text. The smaller helpers adjust or read the receipt data: dropping a
 * discount entry, moving refunded lines last, looking up fee amounts, and mapping payment labels
 * through the payment settings sub-models. Several steps change the detail items in place (names,
 * sub-names, specText), so the objects come out different from how they went in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CashRegisterApp.PrintModelService.Components.PrintData;
using CashRegisterApp.Common.Drivers.Printer;
using Newtonsoft.Json;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.DataAccess.NetBaseDal;
using CashRegisterApp.Common.AppConfig.Config;
using System.Data;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess.BaseS.Sys;
using System.Data.SQLite;
using QRCodeProvider;
using DataAccess = CashRegisterApp.PrintModelService.Components.AppBLL.DataAccess;
using CashRegisterApp.PrintModelService.Components.AppBLL.DataAccess;
using CashRegisterApp.Common.App.AppBLL;
using CashRegisterApp.Common.Utils;
using ZXing.QrCode;
using System.Windows.Forms;

namespace CashRegisterApp.PrintModelService.Components
{
    /// <summary>
    /// pos电脑同小票打印参考此类用法，由此类把制定好的打印model转为超长字符，由打印函数插入，进行打印
    /// </summary>
    public partial class PrintModelService
    {
        /// <summary>
        /// Leaves the data untouched when the per-line original price column or the order discount
        /// amount column has an entry with Show set. Otherwise it removes every cashier discount
        /// entry whose name equals the localized item discount label.
        /// </summary>
        private void FixOriginalPrice(PrintData.ReceiptPrintData data, List<PrintModel> printModels)
        {
            //如果原价(含折扣)打印
            if (printModels.Any(x => x.Id == "detailList.originalPrice" && x.Show))
                return;
            //如果合计含原价则打印
            if (printModels.Any(x => x.Id == "orderDisAmt" && x.Show))
                return;

            // Arrays cannot shrink, so the entries are copied to a list, filtered, and written
            // back as a new array; data.cashierDis must not be null here, because ToList throws on
            // a null source.
            List<PrintData.CashierDisPrintInfo> cashierDisList = data.cashierDis.ToList();
            cashierDisList.RemoveAll(x => x.cashierDisName == RenriTecConfig.zh("单品折扣"));
            data.cashierDis = cashierDisList.ToArray();
        }

        /// <summary>
        /// Builds the goods detail section of the receipt as tagged rows for printers that are
        /// width_p wide. Most rows repeat the same set of column ids with empty values, so every
        /// column slot is present even when only one field carries text. Which optional rows appear
        /// depends on the flags that ReceiptGoodsDetailTrans derives from printModels and
        /// orderType.
        /// </summary>
        private string GetDetailListPrintList(GoodPrintInfo[] dataDetailList, int width_p, List<PrintModel> printModels, string orderType)
        {
            // These start values never reach the loop, because the call below passes every flag as
            // an out argument and the callee must assign each one before it returns.
            bool stockZhUnitShow = false, nameFullLine = false, goodsSpecTypeALine = false;
            bool specSmTypeALine = false, posPrintGoodsDesSecType = false, showLabel = false;
            bool specTextShow = false, showEndLine = false, practiceShow = true;
            bool goodsPriceShow, priceShow, showUnitPrice;
            bool zeroShow = false;


            // From here on, the loop works on the converted items this call returns, not on
            // dataDetailList directly.
            var detailList = ReceiptGoodsDetailTrans(dataDetailList.ToList(), printModels,
                orderType,
                out stockZhUnitShow, out nameFullLine, out goodsSpecTypeALine, out goodsPriceShow,
                out specSmTypeALine, out posPrintGoodsDesSecType, out showLabel,
                out specTextShow, out showEndLine, out practiceShow, out priceShow, out zeroShow, out showUnitPrice);

            string strDetailList = "";
            // Running line number, advanced only for items with idxFlag set. For items that are
            // flagged, unflagged, flagged, the names get "1.", no prefix, and "2.".
            int index = 0;
            foreach (var item in detailList)
            {
                // The package marker is added only when zeroShow is on and the item's
                // dishHasPackage is exactly "1".
                string dishHasPackage = zeroShow && item.dishHasPackage == "1" ? RenriTecConfig.zh("(包)") : "";
                string stockZhUnit = stockZhUnitShow && !string.IsNullOrEmpty(item.stockZhUnit) ? item.stockZhUnit : "";

                // A unit that starts with an ASCII digit gets the localized portion label and "/"
                // in front of it, so a unit such as "500g" prints as that label followed by
                // "/500g".
                if (stockZhUnit.Length > 0 && stockZhUnit[0] >= '0' && stockZhUnit[0] <= '9')
                    stockZhUnit = RenriTecConfig.zh("份/") + stockZhUnit;


                // This suffix uses the raw stockZhUnit. It depends on showUnitPrice, not on
                // stockZhUnitShow, and never gets the digit prefix added above.
                string stockZhUnitPrice = showUnitPrice && !string.IsNullOrEmpty(item.stockZhUnit) ? "/" + item.stockZhUnit : "";

                // A null or empty price is passed through unchanged, so no lone "/unit" is
                // printed. A price of "12.00" with unit "kg" becomes "12.00/kg".
                string unitPrice = string.IsNullOrEmpty(item.unitPrice) ? item.unitPrice : item.unitPrice + stockZhUnitPrice;
                string cashierDisUnitPrice = string.IsNullOrEmpty(item.cashierDisUnitPrice) ? item.cashierDisUnitPrice : item.cashierDisUnitPrice + stockZhUnitPrice;

                if (showLabel && !string.IsNullOrEmpty(item.dishCashierName))
                {
                    // This changes the item's mainGoodsName in place, so the salesperson note is
                    // carried into GetGoodsName and any later use of the same object.
                    item.mainGoodsName = item.mainGoodsName + RenriTecConfig.zh("（导购员：") + item.dishCashierName + "）";
                }

                //套餐组名
                if (!string.IsNullOrEmpty(item.goodsBasket))
                {
                    // The group header row carries text only in goodsBasket. The other ids are
                    // written empty so the template still sees every column for this row.
                    strDetailList += "detailList.goodsBasket\u001F" + GetLineStr("<<<" + item.goodsBasket + ">>>", width_p) + "\u001E";//打印"
                    strDetailList += "detailList.goodsType\u001F" + "" + "\u001E";
                    strDetailList += "detailList.goodsName\u001F" + "" + "\u001E";//打印品名全称

                    strDetailList += "detailList.goodsNumber\u001F" + "" + "\u001E";//打印数量
                    strDetailList += "detailList.originalPrice\u001F" + "" + "\u001E";//打印金额 原价
                    strDetailList += "detailList.goodsPrice\u001F" + "" + "\u001E";//打印金额 折扣前价
                    strDetailList += "detailList.goodsMemberDisAmt\u001F" + "" + "\u001E";//打印金额
                    strDetailList += "detailList.cashierDisPrice\u001F" + "" + "\u001E";//打印金额 折扣后价

                    strDetailList += "detailList.specText\u001F" + "" + "\u001E";

                    strDetailList += "detailList.goodsPayAmt\u001F" + "" + "\u001E";
                    strDetailList += "\u001D";
                }

                //子类型
                if (practiceShow && !string.IsNullOrEmpty(item.goodsSubType))
                {
                    strDetailList += "detailList.goodsBasket\u001F" + "" + "\u001E";//打印"
                    // The sub-type header is written only when practiceShow is on. The type header
                    // below needs only a non-empty goodsType.
                    strDetailList += "detailList.goodsType\u001F" + GetLineStr("（" + item.goodsSubType + "）", width_p) + "\u001E";
                    strDetailList += "detailList.goodsName\u001F" + "" + "\u001E";//打印品名全称

                    strDetailList += "detailList.goodsNumber\u001F" + "" + "\u001E";//打印数量
                    strDetailList += "detailList.originalPrice\u001F" + "" + "\u001E";//打印金额 原价
                    strDetailList += "detailList.goodsPrice\u001F" + "" + "\u001E";//打印金额 折扣前价
                    strDetailList += "detailList.goodsMemberDisAmt\u001F" + "" + "\u001E";//打印金额
                    strDetailList += "detailList.cashierDisPrice\u001F" + "" + "\u001E";//打印金额 折扣后价

                    strDetailList += "detailList.specText\u001F" + "" + "\u001E";

                    strDetailList += "detailList.goodsPayAmt\u001F" + "" + "\u001E";
                    strDetailList += "\u001D";
                }
                //类型
                if (!string.IsNullOrEmpty(item.goodsType))
                {
                    strDetailList += "detailList.goodsBasket\u001F" + "" + "\u001E";//打印"
                    strDetailList += "detailList.goodsType\u001F" + GetLineStr("（" + item.goodsType + "）", width_p) + "\u001E";
                    strDetailList += "detailList.goodsName\u001F" + "" + "\u001E";//打印品名全称

                    strDetailList += "detailList.goodsNumber\u001F" + "" + "\u001E";//打印数量
                    strDetailList += "detailList.originalPrice\u001F" + "" + "\u001E";//打印金额 原价
                    strDetailList += "detailList.goodsPrice\u001F" + "" + "\u001E";//打印金额 折扣前价
                    strDetailList += "detailList.goodsMemberDisAmt\u001F" + "" + "\u001E";//打印金额
                    strDetailList += "detailList.cashierDisPrice\u001F" + "" + "\u001E";//打印金额 折扣后价

                    strDetailList += "detailList.specText\u001F" + "" + "\u001E";

                    strDetailList += "detailList.goodsPayAmt\u001F" + "" + "\u001E";
                    strDetailList += "\u001D";
                }

                //处理内容有多行的情况
                if (nameFullLine)
                {
                    //是否显示子方案名
                    if (practiceShow && !string.IsNullOrEmpty(item.subGoodsName))
                    {
                        // The number is advanced before the sub-name row, so the sub-name row and
                        // the main name built by GetGoodsName show the same number.
                        if (item.idxFlag)
                            index++;

                        strDetailList += "detailList.goodsName\u001F" + (item.idxFlag ? index.ToString()+"." : "") + dishHasPackage + item.subGoodsName + "\u001E";
                        strDetailList += "\u001D";
                    }
                    else if (item.idxFlag)
                        index++;

                    strDetailList += "detailList.goodsBasket\u001F" + "" + "\u001E";//打印"
                    strDetailList += "detailList.goodsType\u001F" + "" + "\u001E";

                    // GetGoodsName must run after index is updated for this item. It reads
                    // specText as it is at this point, before the spec section below rebuilds it.
                    var nameStrt = GetGoodsName(item, specSmTypeALine, goodsSpecTypeALine, specTextShow, dishHasPackage, index);
                    strDetailList += "detailList.goodsName\u001F" + nameStrt + "\u001E";//打印品名全称

                    strDetailList += "detailList.goodsNumber\u001F" + "" + "\u001E";//打印数量
                    strDetailList += "detailList.originalPrice\u001F" + "" + "\u001E";//打印金额 原价
                    strDetailList += "detailList.goodsPrice\u001F" + "" + "\u001E";//打印金额 折扣前价
                    strDetailList += "detailList.goodsMemberDisAmt\u001F" + "" + "\u001E";//打印金额
                    strDetailList += "detailList.cashierDisPrice\u001F" + "" + "\u001E";//打印金额 折扣后价

                    strDetailList += "detailList.specText\u001F" + "" + "\u001E";

                    strDetailList += "detailList.goodsPayAmt\u001F" + "" + "\u001E";
                    strDetailList += "\u001D";

                    //打印价格
                    strDetailList += "detailList.goodsBasket\u001F" + "" + "\u001E";//打印"
                    strDetailList += "detailList.goodsType\u001F" + "" + "\u001E";//打印"
                    strDetailList += "detailList.goodsName\u001F" + "" + "\u001E";//打印品名全称

                    // The quantity is followed by the unit text prepared at the top of the loop,
                    // which is empty when stockZhUnitShow is off.
                    strDetailList += "detailList.goodsNumber\u001F" + item.goodsNumber + stockZhUnit + "\u001E";//打印数量
                    strDetailList += "detailList.originalPrice\u001F" + item.originalPrice + "\u001E";//打印金额 无单品折扣的原价
                    strDetailList += "detailList.goodsPrice\u001F" + item.goodsPrice + "\u001E";//打印金额 折扣前价
                    strDetailList += "detailList.goodsMemberDisAmt\u001F" + item.goodsMemberDisAmt + "\u001E";//打印金额
                    strDetailList += "detailList.cashierDisPrice\u001F" + item.cashierDisPrice + "\u001E";//打印金额 有单品折扣的折扣后价
                    strDetailList += "detailList.priceAndCashierDis\u001F" + item.priceAndCashierDis + "\u001E";//打印金额 折扣前价或有折扣后的折扣价

                    strDetailList += "detailList.unitPrice\u001F" + unitPrice + "\u001E";//打印金额
                    strDetailList += "detailList.cashierDisUnitPrice\u001F" + cashierDisUnitPrice + "\u001E";//打印金额
                    strDetailList += "detailList.barCode\u001F" + item.barCode + "\u001E";//条形码

                    strDetailList += "detailList.specText\u001F" + "" + "\u001E";

                    strDetailList += "detailList.goodsPayAmt\u001F" + item.goodsPayAmt + "\u001E";
                    strDetailList += "\u001D";
                }
                else
                {
                    //是否显示子方案名
                    if (practiceShow && !string.IsNullOrEmpty(item.subGoodsName))
                    {
                        if (item.idxFlag)
                            index++;

                        // The sub-spec text is folded into the item's subGoodsName, in place, only
                        // when none of the three spec layout flags is set.
                        if (!specSmTypeALine && !goodsSpecTypeALine && !specTextShow)
                        {
                            item.subGoodsName += PrintData.goodsSpec.GetSubSpecText(item.goodsSpecList);
                        }

                        strDetailList += "detailList.goodsName\u001F" + (item.idxFlag ? index.ToString() + "." : "") + dishHasPackage +
                            item.subGoodsName + "\u001E";
                        strDetailList += "\u001D";
                    }
                    else if (item.idxFlag)
                        index++;

                    //另外一行显示
                    strDetailList += "detailList.goodsBasket\u001F" + "" + "\u001E";//打印"
                    strDetailList += "detailList.goodsType\u001F" + "" + "\u001E";

                    var nameStrt = GetGoodsName(item, specSmTypeALine, goodsSpecTypeALine, specTextShow, dishHasPackage, index);
                    strDetailList += "detailList.goodsName\u001F" + nameStrt + "\u001E";//打印品名全称

                    strDetailList += "detailList.goodsNumber\u001F" + item.goodsNumber + stockZhUnit + "\u001E";//打印数量
                    strDetailList += "detailList.originalPrice\u001F" + item.originalPrice + "\u001E";//打印金额 原价
                    strDetailList += "detailList.goodsPrice\u001F" + item.goodsPrice + "\u001E";//打印金额 折扣前价
                    strDetailList += "detailList.goodsMemberDisAmt\u001F" + item.goodsMemberDisAmt + "\u001E";//打印金额
                    strDetailList += "detailList.cashierDisPrice\u001F" + item.cashierDisPrice + "\u001E";//打印金额 折扣后价
                    strDetailList += "detailList.priceAndCashierDis\u001F" + item.priceAndCashierDis + "\u001E";//打印金额 折扣前价或有折扣后的折扣价

                    strDetailList += "detailList.unitPrice\u001F" + unitPrice + "\u001E";//打印金额
                    strDetailList += "detailList.cashierDisUnitPrice\u001F" + cashierDisUnitPrice + "\u001E";//打印金额
                    strDetailList += "detailList.barCode\u001F" + item.barCode + "\u001E";//条形码

                    strDetailList += "detailList.specText\u001F" + "" + "\u001E";

                    strDetailList += "detailList.goodsPayAmt\u001F" + item.goodsPayAmt + "\u001E";
                    strDetailList += "\u001D";
                }

                //菜品做法显示
                if (!string.IsNullOrEmpty(item.goodsExtraDesc))
                {
                    // The sub description row comes first, and only with practiceShow.
                    // posPrintGoodsDesSecType picks the ...ExtraDesc text over the ...ExtraDescEx
                    // text for both rows.
                    if (practiceShow && !string.IsNullOrEmpty(item.subGoodsExtraDesc))
                    {
                        strDetailList += "detailList.goodsPractice\u001F" + (posPrintGoodsDesSecType ? item.subGoodsExtraDesc : item.subGoodsExtraDescEx) + "\u001E";
                        strDetailList += "\u001D";
                    }
                    strDetailList += "detailList.goodsBasket\u001F" + "" + "\u001E";//打印"
                    strDetailList += "detailList.goodsType\u001F" + "" + "\u001E";//打印"
                    strDetailList += "detailList.goodsName\u001F" + "" + "\u001E";//打印品名全称

                    strDetailList += "detailList.goodsNumber\u001F" + "" + "\u001E";//打印数量
                    strDetailList += "detailList.originalPrice\u001F" + "" + "\u001E";//打印金额 原价
                    strDetailList += "detailList.goodsPrice\u001F" + "" + "\u001E";//打印金额 折扣前价
                    strDetailList += "detailList.goodsMemberDisAmt\u001F" + "" + "\u001E";//打印金额
                    strDetailList += "detailList.cashierDisPrice\u001F" + "" + "\u001E";//打印金额 折扣后价

                    strDetailList += "detailList.goodsPractice\u001F" + (posPrintGoodsDesSecType ? item.mainGoodsExtraDesc : item.mainGoodsExtraDescEx) + "\u001E";

                    strDetailList += "detailList.specText\u001F" + "" + "\u001E";

                    strDetailList += "detailList.goodsPayAmt\u001F" + "" + "\u001E";
                    strDetailList += "\u001D";
                }
                // Items with pkgFlag set get their spec rows indented by two spaces.
                string dishON_SPEC_TYPE = item.pkgFlag ? "  " : "";
                // The spec layouts are tried in order: specSmTypeALine first, then
                // goodsSpecTypeALine, then the comma-joined specText as the fallback.
                if (specSmTypeALine)
                {
                    var specDesc = PrintData.goodsSpec.GetSpecInfoList(item.goodsSpecList, posPrintGoodsDesSecType);
                    foreach (var spec in specDesc)
                    {
                        // An entry with an empty main description is skipped entirely, even if it
                        // has a sub description.
                        if (!string.IsNullOrEmpty(spec.mainSpecDetailDesc))
                        {
                            if (practiceShow && !string.IsNullOrEmpty(spec.subSpecDetailDesc))
                            {
                                // Leading dashes are stripped and exactly one is put back, so
                                // "--hot" prints as "-hot", or as "  -hot" for a package item.
                                strDetailList += "detailList.specSmTypeALine\u001F" + dishON_SPEC_TYPE + "-" + spec.subSpecDetailDesc.TrimStart('-') + "\u001E";
                                strDetailList += "\u001D";
                            }
                            strDetailList += "detailList.goodsBasket\u001F" + "" + "\u001E";//打印"
                            strDetailList += "detailList.goodsType\u001F" + "" + "\u001E";//打印"
                            strDetailList += "detailList.goodsName\u001F" + "" + "\u001E";//打印品名全称

                            strDetailList += "detailList.goodsNumber\u001F" + "" + "\u001E";//打印数量
                            strDetailList += "detailList.originalPrice\u001F" + "" + "\u001E";//打印金额 原价
                            strDetailList += "detailList.goodsPrice\u001F" + "" + "\u001E";//打印金额 折扣前价
                            strDetailList += "detailList.goodsMemberDisAmt\u001F" + "" + "\u001E";//打印金额
                            strDetailList += "detailList.cashierDisPrice\u001F" + "" + "\u001E";//打印金额 折扣后价
                            strDetailList += "detailList.specSmTypeALine\u001F" + dishON_SPEC_TYPE + "-" + spec.mainSpecDetailDesc.TrimStart('-') + "\u001E";

                            strDetailList += "detailList.goodsPayAmt\u001F" + "" + "\u001E";
                            strDetailList += "\u001D";
                        }
                    }
                }
                else if (goodsSpecTypeALine)
                {
                    foreach (var goodsSpec in item.goodsSpecList)
                    {
                        // For each spec there is an optional row with FullSubSpec, followed by a
                        // row with FullSpec.
                        if (!string.IsNullOrEmpty(goodsSpec.FullSubSpec()))
                        {
                            strDetailList += "detailList.specTypeText\u001F" + dishON_SPEC_TYPE + goodsSpec.FullSubSpec() + "\u001E";
                            strDetailList += "\u001D";
                        }
                        strDetailList += "detailList.goodsBasket\u001F" + "" + "\u001E";//打印"
                        strDetailList += "detailList.goodsType\u001F" + "" + "\u001E";//打印"
                        strDetailList += "detailList.goodsName\u001F" + "" + "\u001E";//打印品名全称

                        strDetailList += "detailList.goodsNumber\u001F" + "" + "\u001E";//打印数量
                        strDetailList += "detailList.originalPrice\u001F" + "" + "\u001E";//打印金额 原价
                        strDetailList += "detailList.goodsPrice\u001F" + "" + "\u001E";//打印金额 折扣前价
                        strDetailList += "detailList.goodsMemberDisAmt\u001F" + "" + "\u001E";//打印金额
                        strDetailList += "detailList.cashierDisPrice\u001F" + "" + "\u001E";//打印金额 折扣后价

                        strDetailList += "detailList.specTypeText\u001F" + dishON_SPEC_TYPE + goodsSpec.FullSpec() + "\u001E";

                        strDetailList += "detailList.goodsPayAmt\u001F" + "" + "\u001E";
                        strDetailList += "\u001D";
                    }
                }
                else
                {
                    // specText is rebuilt from scratch. Each FullSpec is joined by a full-width
                    // comma and the trailing one is trimmed, so two specs A and B give "A，B", and
                    // an empty list gives "". The name row above was already built from the older
                    // value.
                    item.specText = "";
                    foreach (var goodsSpec in item.goodsSpecList)
                    {
                        item.specText += goodsSpec.FullSpec() + "，";
                    }

                    item.specText = item.specText.TrimEnd('，');
                    // The sub-spec line goes on its own row before the main spec row, and only
                    // when practiceShow is on.
                    var specLine = PrintData.goodsSpec.GetSubSpecTextLine(item.goodsSpecList);
                    //是否显示子方案名
                    if (practiceShow && !string.IsNullOrEmpty(specLine))
                    {
                        strDetailList += "detailList.specText\u001F" + dishON_SPEC_TYPE + specLine.Trim().TrimStart('-') + "\u001E";
                        strDetailList += "\u001D";
                    }
                    // No spec row is written when the item has no specs.
                    if (!string.IsNullOrEmpty(item.specText))
                    {

                        strDetailList += "detailList.goodsBasket\u001F" + "" + "\u001E";//打印"
                        strDetailList += "detailList.goodsType\u001F" + "" + "\u001E";//打印"
                        strDetailList += "detailList.goodsName\u001F" + "" + "\u001E";//打印品名全称

                        strDetailList += "detailList.goodsNumber\u001F" + "" + "\u001E";//打印数量
                        strDetailList += "detailList.originalPrice\u001F" + "" + "\u001E";//打印金额 原价
                        strDetailList += "detailList.goodsPrice\u001F" + "" + "\u001E";//打印金额 折扣前价
                        strDetailList += "detailList.goodsMemberDisAmt\u001F" + "" + "\u001E";//打印金额
                        strDetailList += "detailList.cashierDisPrice\u001F" + "" + "\u001E";//打印金额 折扣后价

                        strDetailList += "detailList.specText\u001F" + dishON_SPEC_TYPE + item.specText.Trim().TrimStart('-').Trim(',') + "\u001E";

                        strDetailList += "detailList.goodsPayAmt\u001F" + "" + "\u001E";
                        strDetailList += "\u001D";
                    }


                }
                // Each practice gets its own row with the text in goodsPractice. A null or empty
                // list adds nothing.
                if (item.goodsPracticeList != null && item.goodsPracticeList.Count > 0)
                {
                    foreach (var practice in item.goodsPracticeList)
                    {
                        strDetailList += "detailList.goodsBasket\u001F" + "" + "\u001E";//打印"
                        strDetailList += "detailList.goodsType\u001F" + "" + "\u001E";//打印"
                        strDetailList += "detailList.goodsName\u001F" + "" + "\u001E";//打印品名全称

                        strDetailList += "detailList.goodsNumber\u001F" + "" + "\u001E";//打印数量
                        strDetailList += "detailList.originalPrice\u001F" + "" + "\u001E";//打印金额 原价
                        strDetailList += "detailList.goodsPrice\u001F" + "" + "\u001E";//打印金额 折扣前价
                        strDetailList += "detailList.goodsMemberDisAmt\u001F" + "" + "\u001E";//打印金额
                        strDetailList += "detailList.cashierDisPrice\u001F" + "" + "\u001E";//打印金额 折扣后价

                        strDetailList += "detailList.goodsPractice\u001F" + practice.practiceDesc + "\u001E";

                        strDetailList += "detailList.specText\u001F" + "" + "\u001E";

                        strDetailList += "detailList.goodsPayAmt\u001F" + "" + "\u001E";
                        strDetailList += "\u001D";
                    }
                }

                if (!string.IsNullOrEmpty(item.goodsRemark))
                {
                    strDetailList += "detailList.goodsBasket\u001F" + "" + "\u001E";//打印"
                    strDetailList += "detailList.goodsType\u001F" + "" + "\u001E";//打印"
                    strDetailList += "detailList.goodsName\u001F" + "" + "\u001E";//打印品名全称

                    strDetailList += "detailList.goodsNumber\u001F" + "" + "\u001E";//打印数量
                    strDetailList += "detailList.originalPrice\u001F" + "" + "\u001E";//打印金额 原价
                    strDetailList += "detailList.goodsPrice\u001F" + "" + "\u001E";//打印金额 折扣前价
                    strDetailList += "detailList.goodsMemberDisAmt\u001F" + "" + "\u001E";//打印金额
                    strDetailList += "detailList.cashierDisPrice\u001F" + "" + "\u001E";//打印金额 折扣后价

                    // The remark is placed in the specText column, so it prints where the spec
                    // text does.
                    strDetailList += "detailList.specText\u001F" + item.goodsRemark + "\u001E";

                    strDetailList += "detailList.goodsPayAmt\u001F" + "" + "\u001E";
                    strDetailList += "\u001D";
                }

                // showEndLine adds a dash separator after every item, including the last one.
                if (showEndLine)
                {
                    strDetailList += "detailList.showLine\u001F" + GetLineStr("-", width_p) + "\u001E";
                    strDetailList += "\u001D";
                }
            }
            // The result is an empty string when there are no detail items.
            return strDetailList;
        }


        //获取菜品显示名
        static string GetGoodsName(GoodsDetail item, bool specSmTypeALine, bool goodsSpecTypeALine, bool specTextShow, string pkgSrt, int goodsIdx)
        {
            string mainGoodsName = (item.idxFlag ? goodsIdx.ToString() + "." : "") + pkgSrt + item.mainGoodsName;

            // When no spec layout flag is set, every occurrence of specText is removed and
            // specText is appended once at the end. For example, "Large Tea" with specText "Large"
            // becomes " TeaLarge".
            if (!string.IsNullOrEmpty(item.specText) && !(specSmTypeALine || goodsSpecTypeALine || specTextShow))
            {
                mainGoodsName = mainGoodsName.Replace(item.specText, "");
                mainGoodsName += item.specText;
            }

            // Bracketed specs are added only when no separate spec row mode is active, no specText
            // was appended above and the item has a goodsName.
            if (!(specSmTypeALine || goodsSpecTypeALine || specTextShow) && string.IsNullOrEmpty(item.specText) && !string.IsNullOrEmpty(item.goodsName))
            {
                // Each spec is appended in brackets, so two specs give "Tea[Large][Hot]".
                foreach (var goodsSpec in item.goodsSpecList)
                {
                    mainGoodsName += "[" + goodsSpec.FullSpec() + "]";
                }
            }

            // pkgExPrice always comes last, after any spec text or bracketed specs.
            mainGoodsName += item.pkgExPrice;
            return mainGoodsName;
        }

        //退菜排序
        static void RefundSort(ReceiptPrintData data)
        {
            List<GoodPrintInfo> list = data.detailList.ToList();
            foreach (var item in data.detailList)
            {
                //如果是退菜
                if (item.mainGoodsName.Contains(RenriTecConfig.zh("(退)")))
                {
                    list.Remove(item);
                    list.Add(item);
                }
            }
            data.detailList = list.ToArray();
        }
        /// <summary>
        /// Returns the cashierDisPrice of the first CUS_SERFEE detail, but only if printModels has
        /// a "cusSerFee" entry; whether that entry's Show is set is not checked. If either is
        /// missing, it returns an empty string.
        /// </summary>
        private string GetSerFeeBuDetailList(List<PrintModel> printModels, GoodPrintInfo[] detailList)
        {
            var modelCllist = printModels.Where(e => e.Id == "cusSerFee");
            if (modelCllist.Count() == 0)
            {
                return "";
            }
            var detail = detailList.FirstOrDefault(x => x.detailType == "CUS_SERFEE");
            if (detail == null)
                return "";
            return detail.cashierDisPrice;
        }

        private string GetTaxesDetailList(List<PrintModel> printModels, GoodPrintInfo[] detailList)
        {
            // Unlike the service fee lookup, the tax amount does not depend on any print model
            // entry. Only a CUS_TAXFEE detail is needed, and without one the result is an empty
            // string.
            var detail = detailList.FirstOrDefault(x => x.detailType == "CUS_TAXFEE");
            if (detail == null)
                return "";
            return detail.cashierDisPrice;
        }
        /// <summary>
        /// Walks payInfoList, then its "payInfoList.set" sub-model, and returns that sub-model's
        /// own SubModels. Only the first match is used at each level. It returns null when any
        /// level is missing, and ReceiptPrintGetContextByKey treats a null list as "no mapping".
        /// </summary>
        private List<PrintModel> ReceiptPrintGetPayInfoSetModels(List<PrintModel> printModels)
        {
            var cols = printModels.Where(e => e.Id == "payInfoList").ToList();
            if (cols.Count == 0)
            {
                return null;
            }

            if (cols[0].SubModels == null)
            {
                return null;
            }

            var setCols = cols[0].SubModels.Where(e => e.Id == "payInfoList.set").ToList();
            if (setCols.Count == 0)
            {
                return null;
            }

            return setCols[0].SubModels;
        }

        /// <summary>
        /// 获取修改字典有特殊规则的字符串
        /// </summary>
        /// <param name="printModels"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private string ReceiptPrintGetContextBySetModels(List<PrintModel> printModels, string key)
        {
            // A key ending in the localized deposit suffix is mapped in two parts. If the base "X"
            // maps to "Y" and the deposit label maps to "Z", the result is "Y（Z）".
            if (key.EndsWith(RenriTecConfig.zh("（押金）")))
            {
                // Replace removes every occurrence of the suffix, not only the one at the end.
                string nModel = key.Replace(RenriTecConfig.zh("（押金）"), "");
                string nKey = ReceiptPrintGetContextByKey(printModels, nModel);
                // If the base comes back unchanged, it counts as unmapped and the original key is
                // returned as is. This includes a model whose Context equals its own ShowTxt.
                if (nKey == nModel)
                {
                    return key;
                }

                string nTime = ReceiptPrintGetContextByKey(printModels, RenriTecConfig.zh("押金"));
                return nKey + "（" + nTime + "）";

            }

            return ReceiptPrintGetContextByKey(printModels, key);
        }

        /// <summary>
        /// 获取小票支付信息字典显示的字符串
        /// </summary>
        /// <param name="printModels"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private string ReceiptPrintGetContextByKey(List<PrintModel> printModels, string key)
        {
            // Returns the Context of the first model whose ShowTxt equals key exactly. A null or
            // empty list, or no match, returns key itself, so callers cannot tell an unmapped key
            // from one mapped to the same text.
            if (printModels == null || printModels.Count == 0)
            {
                return key;
            }

            foreach (var e in printModels)
            {
                if (e.ShowTxt == key)
                {
                    return e.Context;
                }
            }

            return key;
        }
    }
}
