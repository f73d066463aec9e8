/*
 * Turns a receipt's goods lines into the tagged text that drives printing, and looks up smaller
 * values from the print template settings. GetDetailListPrintList takes the goods list and layout
 * flags from ReceiptGoodsDetailTrans. It then writes rows of fields in the form "id" + U+001F +
 * value + U+001E, and ends each row with U+001D. Rows whose fields are all blank act as spacers
 * for the other template columns. FixOriginalPrice and RefundSort change the ReceiptPrintData they
 * are given in place. The other helpers read the service-fee and tax detail lines, find the
 * payment-info setting models, and map display text through the models' ShowTxt and Context pairs.
 */
using CashRegisterApp.PrintModelService.Components.PrintData;
using System;
using System.Collections.Generic;
using System.Linq;
namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {
        /// <summary>
        /// Drops the cashier discount entries named "单品折扣" from data.cashierDis, but only when
        /// neither the original-price column nor the order discount amount is shown. The list is
        /// rebuilt and written back as a new array.
        /// </summary>
        private void FixOriginalPrice(ReceiptPrintData data, List<PrintModel> printModels)
        {
            // 原价显示时，不取消折扣
            if (printModels.Any(x => x.Id == "detailList.originalPrice" && x.Show))
            {
                return;
            }

            // Reached only when the original-price model is absent or hidden. Showing the order
            // discount amount also keeps the discount entries.
            if (printModels.Any(x => x.Id == "orderDisAmt" && x.Show))
            {
                return;
            }

            var cashierDisList = data.cashierDis.ToList();

            // RemoveAll removes every entry with that exact name, not only the first one.
            cashierDisList.RemoveAll(x => x.cashierDisName == "单品折扣");

            data.cashierDis = cashierDisList.ToArray();
        }

        // 如果unit开头为0-9之间的数字时，则在外面包装一层中文括号
        public static string WrapDigitStartUnit(string unit)
        {
            // A null or empty unit is returned unchanged, so the index check below never runs on
            // an empty string.
            if (string.IsNullOrEmpty(unit))
            {
                return unit;
            }

            // Only the ASCII digits 0 to 9 count. For example, "500g" becomes "（500g）" with
            // full-width brackets, while "kg" is returned as is.
            if (unit[0] >= '0' && unit[0] <= '9')
            {
                return "（" + unit + "）";
            }

            return unit;
        }

        /// <summary>
        /// Builds the whole detail-list block as one string, item by item. For each item it may
        /// write these rows in order: a basket header, a sub-type header and a type header. Then
        /// come the name rows, an extra-description row, the spec rows, one row per practice, a
        /// remark row and a divider. width_p is passed only to GetLineStr for full-width lines.
        /// </summary>
        private string GetDetailListPrintList(GoodPrintInfo[] dataDetailList, int width_p, List<PrintModel> printModels, string orderType)
        {
            bool shopCartSortShow;
            bool specTextShow;
            bool goodsSpecTypeALine; // (套菜及单品)菜谱自定义属性
            bool goodsSpecTypeExALine; // (加料加价)菜谱自定义属性
            bool specSmTypeALine; // 规格加料单独占行
            bool specSmTypeExALine; // 规格加价单独占行
            bool cashierNameShow; // 店长开单店员显示
            bool practiceLogShow; // 口味 做法
            bool disInFlag; // 折后单价/折前单价切换标志
            bool packageFlagSwitch; // 包含规格标注
            bool stockUnitFlag; // 显示计价单位
            bool goodsSubTypeShow; // 子商品一级分类名称显示
            bool showLineShow; // 菜品之间显示分割线
            // The converter returns the item list and sets every layout flag through out
            // parameters. All later branches depend on these flags, so the call has to come before
            // the loop.
            var list = ReceiptGoodsDetailTrans(dataDetailList.ToList(), printModels
                , orderType
                , out stockUnitFlag // 显示计价单位
                , out shopCartSortShow // 点菜小票顺序支持
                , out goodsSpecTypeALine // 菜谱规格自定义属性单独占一行
                , out goodsSpecTypeExALine // 菜谱规格加价自定义属性单独占一行
                , out specSmTypeALine // 点菜小票规格加料单独占行
                , out practiceLogShow // 口味 做法
                , out cashierNameShow // 店长开单员显示
                , out specTextShow
                , out showLineShow // 菜品之间显示分割线
                , out goodsSubTypeShow // 子商品一级分类名称显示
                , out specSmTypeExALine // 点菜小票规格加价单独占行
                , out packageFlagSwitch // 包含规格标注
                , out disInFlag /* 折后单价/折前单价切换标志*/);

            // The result grows by string concatenation across all rows of all items.
            var result = "";
            // goodsIdx is the running item number printed before names. It counts only items whose
            // idxFlag is set, so the numbers stay consecutive among flagged items.
            int goodsIdx = 0;
            foreach (var item in list)
            {
                // "(包)" is put in front of the item name when package marking is on and the item's
                // dishHasPackage is exactly "1".
                string pkgSrt = packageFlagSwitch && item.dishHasPackage == "1" ? "(包)" : "";
                string stockZhUnit = stockUnitFlag && !string.IsNullOrEmpty(item.stockZhUnit) ? item.stockZhUnit : "";
                // A unit that starts with a digit gets "份/" in front of it. For example,
                // goodsNumber "2" with unit "500g" prints as "2份/500g".
                if (stockZhUnit.Length > 0 && stockZhUnit[0] >= '0' && stockZhUnit[0] <= '9')
                {
                    stockZhUnit = "份/" + stockZhUnit;
                }
                // This uses the raw item.stockZhUnit, not the prefixed value above. It is only
                // added to the unit prices below when disInFlag is set, giving for example
                // "12.00/kg".
                string stockZhUnitStr = disInFlag && !string.IsNullOrEmpty(item.stockZhUnit) ? "/" + item.stockZhUnit : ""; // 显示计价单位/(kg)

                // Empty or null prices stay as they are, so a missing price never prints as just
                // "/kg".
                string unitPrice = string.IsNullOrEmpty(item.unitPrice) ? item.unitPrice : item.unitPrice + stockZhUnitStr;
                string cashierDisUnitPrice = string.IsNullOrEmpty(item.cashierDisUnitPrice) ? item.cashierDisUnitPrice : item.cashierDisUnitPrice + stockZhUnitStr;

                // This changes the item's mainGoodsName in place. GetGoodsName reads that field
                // later, so the sales-clerk note ends up in the printed name.
                if (cashierNameShow && !string.IsNullOrEmpty(item.dishCashierName))
                {
                    item.mainGoodsName = item.mainGoodsName + "（导购员：" + item.dishCashierName + "）";
                }

                // Basket header row: only the goodsBasket field has text, wrapped as "<<<name>>>"
                // through GetLineStr. All the other columns are written empty.
                if (!string.IsNullOrEmpty(item.goodsBasket))
                {
                    result += "detailList.goodsBasket\u001F" + GetLineStr("<<<" + item.goodsBasket + ">>>", width_p) + "\u001E";
                    result += "detailList.goodsType\u001F\u001E";
                    result += "detailList.goodsName\u001F\u001E";
                    result += "detailList.goodsNumber\u001F\u001E";
                    result += "detailList.originalPrice\u001F\u001E";
                    result += "detailList.goodsPrice\u001F\u001E";
                    result += "detailList.goodsMemberDisAmt\u001F\u001E";
                    result += "detailList.cashierDisPrice\u001F\u001E";
                    result += "detailList.specText\u001F\u001E";
                    result += "detailList.goodsPayAmt\u001F\u001E";
                    result += "\u001D";
                }

                // The sub-type header is written only when sub-goods display is on. Its value is
                // wrapped in full-width brackets.
                if (goodsSubTypeShow && !string.IsNullOrEmpty(item.goodsSubType))
                {
                    result += "detailList.goodsBasket\u001F\u001E";
                    result += "detailList.goodsType\u001F" + GetLineStr("（" + item.goodsSubType + "）", width_p) + "\u001E";
                    result += "detailList.goodsName\u001F\u001E";
                    result += "detailList.goodsNumber\u001F\u001E";
                    result += "detailList.originalPrice\u001F\u001E";
                    result += "detailList.goodsPrice\u001F\u001E";
                    result += "detailList.goodsMemberDisAmt\u001F\u001E";
                    result += "detailList.cashierDisPrice\u001F\u001E";
                    result += "detailList.specText\u001F\u001E";
                    result += "detailList.goodsPayAmt\u001F\u001E";
                    result += "\u001D";
                }

                // The type header is written whenever goodsType is present, with no flag check.
                if (!string.IsNullOrEmpty(item.goodsType))
                {
                    result += "detailList.goodsBasket\u001F\u001E";
                    result += "detailList.goodsType\u001F" + GetLineStr("（" + item.goodsType + "）", width_p) + "\u001E";
                    result += "detailList.goodsName\u001F\u001E";
                    result += "detailList.goodsNumber\u001F\u001E";
                    result += "detailList.originalPrice\u001F\u001E";
                    result += "detailList.goodsPrice\u001F\u001E";
                    result += "detailList.goodsMemberDisAmt\u001F\u001E";
                    result += "detailList.cashierDisPrice\u001F\u001E";
                    result += "detailList.specText\u001F\u001E";
                    result += "detailList.goodsPayAmt\u001F\u001E";
                    result += "\u001D";
                }

                // With cart-order display on, the name is printed on its own row and the quantity
                // and prices on a second row. In the else branch, the name and prices share one
                // row.
                if (shopCartSortShow)
                {
                    if (goodsSubTypeShow && !string.IsNullOrEmpty(item.subGoodsName))
                    {
                        // The index goes up exactly once per flagged item, whichever branch runs.
                        // So the sub-goods row and the main name row print the same number.
                        if (item.idxFlag)
                        {
                            goodsIdx++;
                        }

                        // Sub-goods name row: only the goodsName field is written, with the number
                        // prefix and the package mark.
                        result += "detailList.goodsName\u001F" + (item.idxFlag ? goodsIdx + "." : "") + pkgSrt + item.subGoodsName + "\u001E";
                        result += "\u001D";
                    }
                    else if (item.idxFlag)
                    {
                        goodsIdx++;
                    }

                    result += "detailList.goodsBasket\u001F\u001E";
                    result += "detailList.goodsType\u001F\u001E";
                    // GetGoodsName adds the number prefix, the package mark and, depending on the
                    // flags, spec text or brackets.
                    result += "detailList.goodsName\u001F" + GetGoodsName(item, specSmTypeALine, goodsSpecTypeALine, specTextShow, pkgSrt, goodsIdx) + "\u001E";
                    result += "detailList.goodsNumber\u001F\u001E";
                    result += "detailList.originalPrice\u001F\u001E";
                    result += "detailList.goodsPrice\u001F\u001E";
                    result += "detailList.goodsMemberDisAmt\u001F\u001E";
                    result += "detailList.cashierDisPrice\u001F\u001E";
                    result += "detailList.specText\u001F\u001E";
                    result += "detailList.goodsPayAmt\u001F\u001E";
                    result += "\u001D";

                    // Quantity and price row that goes with the name-only row above. Its goodsName
                    // field is left empty.
                    result += "detailList.goodsBasket\u001F\u001E";
                    result += "detailList.goodsType\u001F\u001E";
                    result += "detailList.goodsName\u001F\u001E";
                    result += "detailList.goodsNumber\u001F" + item.goodsNumber + stockZhUnit + "\u001E";
                    result += "detailList.originalPrice\u001F" + item.originalPrice + "\u001E";
                    result += "detailList.goodsPrice\u001F" + item.goodsPrice + "\u001E";
                    result += "detailList.goodsMemberDisAmt\u001F" + item.goodsMemberDisAmt + "\u001E";
                    result += "detailList.cashierDisPrice\u001F" + item.cashierDisPrice + "\u001E";
                    result += "detailList.priceAndCashierDis\u001F" + item.priceAndCashierDis + "\u001E";
                    result += "detailList.goodsMemberPrice\u001F" + item.goodsMemberPrice + "\u001E";
                    result += "detailList.unitPrice\u001F" + unitPrice + "\u001E";// 标准单价
                    result += "detailList.cashierDisUnitPrice\u001F" + cashierDisUnitPrice + "\u001E";// 折后单价
                    result += "detailList.barCode\u001F" + item.barCode + "\u001E";
                    result += "detailList.specText\u001F\u001E";
                    result += "detailList.goodsPayAmt\u001F" + item.goodsPayAmt + "\u001E";
                    result += "\u001D";
                }
                else
                {
                    if (goodsSubTypeShow && !string.IsNullOrEmpty(item.subGoodsName))
                    {
                        if (item.idxFlag)
                        {
                            goodsIdx++;
                        }
                        // 显示子商品规格
                        if (!specSmTypeALine && !goodsSpecTypeALine && !specTextShow)
                        {
                            // Spec text is added to the sub-goods name only when no spec mode
                            // prints specs on their own lines. This avoids showing the specs
                            // twice.
                            item.subGoodsName += goodsSpec.GetSubSpecText(item.goodsSpecList);
                        }
                        // Same sub-goods row format as in the cart-order branch. The item's
                        // subGoodsName was already changed above.
                        result += "detailList.goodsName\u001F" + (item.idxFlag ? goodsIdx + "." : "") + pkgSrt + item.subGoodsName + "\u001E";
                        result += "\u001D";
                    }
                    else if (item.idxFlag)
                    {
                        goodsIdx++;
                    }

                    // One combined row holds the name, quantity, all price fields, the bar code
                    // and the pay amount.
                    result += "detailList.goodsBasket\u001F\u001E";
                    result += "detailList.goodsType\u001F\u001E";
                    result += "detailList.goodsName\u001F" + GetGoodsName(item, specSmTypeALine, goodsSpecTypeALine, specTextShow, pkgSrt, goodsIdx) + "\u001E";
                    result += "detailList.goodsNumber\u001F" + item.goodsNumber + stockZhUnit + "\u001E";
                    result += "detailList.originalPrice\u001F" + item.originalPrice + "\u001E";
                    result += "detailList.goodsPrice\u001F" + item.goodsPrice + "\u001E";
                    result += "detailList.goodsMemberDisAmt\u001F" + item.goodsMemberDisAmt + "\u001E";
                    result += "detailList.cashierDisPrice\u001F" + item.cashierDisPrice + "\u001E";
                    result += "detailList.priceAndCashierDis\u001F" + item.priceAndCashierDis + "\u001E";
                    result += "detailList.goodsMemberPrice\u001F" + item.goodsMemberPrice + "\u001E";
                    result += "detailList.unitPrice\u001F" + unitPrice + "\u001E";// 标准单价
                    result += "detailList.cashierDisUnitPrice\u001F" + cashierDisUnitPrice + "\u001E";// 折后单价
                    result += "detailList.barCode\u001F" + item.barCode + "\u001E";
                    result += "detailList.specText\u001F\u001E";
                    result += "detailList.goodsPayAmt\u001F" + item.goodsPayAmt + "\u001E";
                    result += "\u001D";
                }

                // The check is on goodsExtraDesc, but the row prints the main or sub description
                // chosen by practiceLogShow.
                if (!string.IsNullOrEmpty(item.goodsExtraDesc))
                {
                    // The sub-goods description gets its own row before the main description row,
                    // and only when sub-goods display is on.
                    if (goodsSubTypeShow && !string.IsNullOrEmpty(item.subGoodsExtraDesc))
                    {
                        result += "detailList.goodsPractice\u001F" + (practiceLogShow ? item.subGoodsExtraDesc : item.subGoodsExtraDescEx) + "\u001E";
                        result += "\u001D";
                    }
                    result += "detailList.goodsBasket\u001F\u001E";
                    result += "detailList.goodsType\u001F\u001E";
                    result += "detailList.goodsName\u001F\u001E";
                    result += "detailList.goodsNumber\u001F\u001E";
                    result += "detailList.originalPrice\u001F\u001E";
                    result += "detailList.goodsPrice\u001F\u001E";
                    result += "detailList.goodsMemberDisAmt\u001F\u001E";
                    result += "detailList.cashierDisPrice\u001F\u001E";
                    // practiceLogShow chooses between the mainGoodsExtraDesc and
                    // mainGoodsExtraDescEx versions of the description.
                    result += "detailList.goodsPractice\u001F" + (practiceLogShow ? item.mainGoodsExtraDesc : item.mainGoodsExtraDescEx) + "\u001E";
                    result += "detailList.specText\u001F\u001E";
                    result += "detailList.goodsPayAmt\u001F\u001E";
                    result += "\u001D";
                }

                // Spec rows of package items are indented by two spaces.
                string pkgExStr = item.pkgFlag ? "  " : "";
                // Only one spec layout runs, in this priority order: small-type lines first, then
                // spec-type lines, then one combined spec-text row.
                if (specSmTypeALine)
                {
                    var specInfo = goodsSpec.GetSpecInfoList(item.goodsSpecList, practiceLogShow);
                    foreach (var l in specInfo)
                    {
                        if (!string.IsNullOrEmpty(l.mainSpecDetailDesc))
                        {
                            if (goodsSubTypeShow && !string.IsNullOrEmpty(l.subSpecDetailDesc))
                            {
                                // Leading dashes are trimmed and a single "-" is added back, so
                                // "--辣" prints as "-辣". With the indent it becomes "  -辣".
                                result += "detailList.specSmTypeALine\u001F" + pkgExStr + "-" +
                                          l.subSpecDetailDesc.TrimStart('-') + "\u001E";
                                result += "\u001D";
                            }
                            result += "detailList.goodsBasket\u001F\u001E";
                            result += "detailList.goodsType\u001F\u001E";
                            result += "detailList.goodsName\u001F\u001E";
                            result += "detailList.goodsNumber\u001F\u001E";
                            result += "detailList.originalPrice\u001F\u001E";
                            result += "detailList.goodsPrice\u001F\u001E";
                            result += "detailList.goodsMemberDisAmt\u001F\u001E";
                            result += "detailList.cashierDisPrice\u001F\u001E";
                            // Entries with an empty main description are skipped entirely, along
                            // with their sub description.
                            result += "detailList.specSmTypeALine\u001F" + pkgExStr + "-" +
                                      l.mainSpecDetailDesc.TrimStart('-') + "\u001E";
                            result += "detailList.goodsPayAmt\u001F\u001E";
                            result += "\u001D";
                        }
                    }
                }
                else if (goodsSpecTypeALine)
                {
                    // Every spec writes a FullSpec row, even when FullSpec is empty. FullSubSpec
                    // adds a row before it only when it is non-empty.
                    foreach (var l in item.goodsSpecList)
                    {
                        if (!string.IsNullOrEmpty(l.FullSubSpec()))
                        {
                            result += "detailList.specTypeText\u001F" + pkgExStr + l.FullSubSpec() + "\u001E";
                            result += "\u001D";
                        }
                        result += "detailList.goodsBasket\u001F\u001E";
                        result += "detailList.goodsType\u001F\u001E";
                        result += "detailList.goodsName\u001F\u001E";
                        result += "detailList.goodsNumber\u001F\u001E";
                        result += "detailList.originalPrice\u001F\u001E";
                        result += "detailList.goodsPrice\u001F\u001E";
                        result += "detailList.goodsMemberDisAmt\u001F\u001E";
                        result += "detailList.cashierDisPrice\u001F\u001E";
                        result += "detailList.specTypeText\u001F" + pkgExStr + l.FullSpec() + "\u001E";
                        result += "detailList.goodsPayAmt\u001F\u001E";
                        result += "\u001D";
                    }
                }
                else
                {
                    // specText is rebuilt here, after the name row has already been written. So
                    // GetGoodsName saw whatever specText the item had before this point.
                    item.specText = "";
                    foreach (var l in item.goodsSpecList)
                    {
                        // Specs are joined with a full-width comma, and the trailing one is
                        // trimmed. For example, "大" and "辣" give "大，辣". An empty spec list gives
                        // "".
                        item.specText = item.specText + l.FullSpec() + "，";
                    }
                    item.specText = item.specText.TrimEnd('，');

                    // The sub-spec line gets its own specText row, only with sub-goods display on.
                    // Its leading dashes are trimmed.
                    var subSpecLine = goodsSpec.GetSubSpecTextLine(item.goodsSpecList);
                    if (goodsSubTypeShow && !string.IsNullOrEmpty(subSpecLine))
                    {
                        result += "detailList.specText\u001F" + pkgExStr + subSpecLine.Trim().TrimStart('-') + "\u001E";
                        result += "\u001D";
                    }

                    // No row is written when the item has no specs.
                    if (!string.IsNullOrEmpty(item.specText))
                    {
                        result += "detailList.goodsBasket\u001F\u001E";
                        result += "detailList.goodsType\u001F\u001E";
                        result += "detailList.goodsName\u001F\u001E";
                        result += "detailList.goodsNumber\u001F\u001E";
                        result += "detailList.originalPrice\u001F\u001E";
                        result += "detailList.goodsPrice\u001F\u001E";
                        result += "detailList.goodsMemberDisAmt\u001F\u001E";
                        result += "detailList.cashierDisPrice\u001F\u001E";
                        result += "detailList.specText\u001F" + pkgExStr + item.specText.Trim().TrimStart('-').Trim(',') + "\u001E";
                        result += "detailList.goodsPayAmt\u001F\u001E";
                        result += "\u001D";
                    }
                }

                // A null or empty practice list writes nothing. Otherwise each practice gets one
                // row with its practiceDesc.
                if (item.goodsPracticeList != null && item.goodsPracticeList.Count > 0)
                {
                    foreach (var l in item.goodsPracticeList)
                    {
                        result += "detailList.goodsBasket\u001F\u001E";
                        result += "detailList.goodsType\u001F\u001E";
                        result += "detailList.goodsName\u001F\u001E";
                        result += "detailList.goodsNumber\u001F\u001E";
                        result += "detailList.originalPrice\u001F\u001E";
                        result += "detailList.goodsPrice\u001F\u001E";
                        result += "detailList.goodsMemberDisAmt\u001F\u001E";
                        result += "detailList.cashierDisPrice\u001F\u001E";
                        result += "detailList.goodsPractice\u001F" + l.practiceDesc + "\u001E";
                        result += "detailList.specText\u001F\u001E";
                        result += "detailList.goodsPayAmt\u001F\u001E";
                        result += "\u001D";
                    }
                }

                // The remark is printed in the specText column of its own row.
                if (!string.IsNullOrEmpty(item.goodsRemark))
                {
                    result += "detailList.goodsBasket\u001F\u001E";
                    result += "detailList.goodsType\u001F\u001E";
                    result += "detailList.goodsName\u001F\u001E";
                    result += "detailList.goodsNumber\u001F\u001E";
                    result += "detailList.originalPrice\u001F\u001E";
                    result += "detailList.goodsPrice\u001F\u001E";
                    result += "detailList.goodsMemberDisAmt\u001F\u001E";
                    result += "detailList.cashierDisPrice\u001F\u001E";
                    result += "detailList.specText\u001F" + item.goodsRemark + "\u001E";
                    result += "detailList.goodsPayAmt\u001F\u001E";
                    result += "\u001D";
                }

                // The divider row comes last for each item, drawn with GetLineStr("-", width_p).
                if (showLineShow)
                {
                    result += "detailList.showLine\u001F" + GetLineStr("-", width_p) + "\u001E";
                    result += "\u001D";
                }
            }

            // An empty item list returns "".
            return result;
        }
        /// <summary>
        /// 处理小菜单品和子商品的规格/做法的，归属于哪个商品
        /// </summary>
        /// <param name="item"></param>
        /// <param name="specSmTypeALine"></param>
        /// <param name="goodsSpecTypeALine"></param>
        /// <param name="specTextShow"></param>
        private static string GetGoodsName(GoodsDetail item, bool specSmTypeALine, bool goodsSpecTypeALine, bool specTextShow, string pkgSrt, int goodsIdx)
        {
            // 如果有按照编号排序商品(打包出菜乱序问题), 需要打印出序号，对应 的是 goodsIdx 字段

            var goodsName = (item.idxFlag ? goodsIdx + "." : "") + pkgSrt + item.mainGoodsName;
            // Non-short-circuit | gives the same result as || here. The spec text is added only
            // when no spec layout prints it separately.
            if (!string.IsNullOrEmpty(item.specText) && !(specSmTypeALine | goodsSpecTypeALine | specTextShow))
            {
                // Every occurrence of specText is removed from the name and added once at the end.
                // For example, "1.大份鸡翅" with specText "大份" becomes "1.鸡翅大份".
                goodsName = goodsName.Replace(item.specText, "");
                goodsName = goodsName + item.specText;
            }

            // Without spec text, each spec is bracketed onto the name instead, for example
            // "[大][辣]", but only when item.goodsName is non-empty.
            if (!(specSmTypeALine | goodsSpecTypeALine | specTextShow) && string.IsNullOrEmpty(item.specText) && !string.IsNullOrEmpty(item.goodsName))
            {
                foreach (var l in item.goodsSpecList)
                {
                    goodsName = goodsName + "[" + l.FullSpec() + "]";
                }
            }
            // pkgExPrice is always added last, after any spec text or brackets.
            return goodsName + item.pkgExPrice;
        }

        /// <summary>
        /// 转单排序 退菜显示在末尾
        /// </summary>
        /// <param name="data"></param>
        private static void RefundSort(ReceiptPrintData data)
        {
            // The working list is a copy, and the loop walks the original array. This lets items
            // be moved while looping without breaking the enumeration.
            var detailList1 = data.detailList.ToList();
            foreach (var detail in data.detailList)
            {
                // The match is on the ASCII-bracket "(退)" anywhere in mainGoodsName. The order of
                // the other items is kept.
                if (detail.mainGoodsName.Contains("(退)"))
                {
                    // Each matching item is removed and added again at the end, so refunded items
                    // keep their own order. For example, [A, B(退), C] becomes [A, C, B(退)].
                    detailList1.Remove(detail);
                    detailList1.Add(detail);
                }
            }
            // The reordered array replaces data.detailList in place.
            data.detailList = detailList1.ToArray();
        }

        /// <summary>
        /// Returns the customer service-fee amount as text, or "" when it does not apply.
        /// </summary>
        private string GetSerFeeBuDetailList(List<PrintModel> printModels, GoodPrintInfo[] detailList)
        {
            // 顾客支付服务费开关
            var serFeeBuModels = printModels.Where(e => e.Id == "cusSerFee");
            // Only the presence of a "cusSerFee" model is checked, not its Show flag.
            if (serFeeBuModels.Count() == 0)
            {
                return "";
            }

            // The first detail line of type "CUS_SERFEE" is used. Its cashierDisPrice string is
            // returned as the fee.
            var serFee = detailList.FirstOrDefault(x => x.detailType == "CUS_SERFEE");
            if (serFee == null)
            {
                return "";
            }

            return serFee.cashierDisPrice;
        }

        private string GetTaxesDetailList(List<PrintModel> printModels, GoodPrintInfo[] detailList)
        {
            // Unlike the service fee, no print model is checked. The first "CUS_TAXFEE" line's
            // cashierDisPrice is returned, or "" when there is none.
            var serFee = detailList.FirstOrDefault(x => x.detailType == "CUS_TAXFEE");
            if (serFee == null)
            {
                return "";
            }

            return serFee.cashierDisPrice;
        }

        /// <summary>
        /// Walks the template tree from payInfoList to payInfoList.set and returns that node's
        /// sub-models. It returns null as soon as any level is missing.
        /// </summary>
        private List<PrintModel> ReceiptPrintGetPayInfoSetModels(List<PrintModel> printModels)
        {
            // Only the first matching model is used at each level.
            List<PrintModel> payInfoModels = printModels.Where(e => e.Id == "payInfoList").ToList();
            if (payInfoModels.Count == 0)
            {
                return null;
            }

            // 支付信息的set
            if (payInfoModels[0].SubModels == null)
            {
                return null;
            }

            // SubModels was already checked for null above, so this filter can run safely.
            List<PrintModel> payInfoSetModels = payInfoModels[0].SubModels.Where(e => e.Id == "payInfoList.set").ToList();
            if (payInfoSetModels.Count == 0)
            {
                return null;
            }

            // This may still be null when the set node has no sub-models. Callers have to handle
            // null either way.
            return payInfoSetModels[0].SubModels;
        }

        /// <summary>
        /// Maps a display key to its configured text. Keys ending in "（押金）" with full-width
        /// brackets are translated in two parts.
        /// </summary>
        private string ReceiptPrintGetContextBySetModels(List<PrintModel> printModels, string key)
        {
            // 特殊处理代码，将cns中的 9777（押金） 至 押金
            if (key.EndsWith("（押金）"))
            {
                // Replace removes every "（押金）" in the key, not just the one at the end.
                string keyReplace = key.Replace("（押金）", "");
                string valuePre = ReceiptPrintGetContextByKey(printModels, keyReplace);
                // If the base part maps back to itself, the original key is returned unchanged.
                // This happens when it is not found or maps to the same text.
                if (valuePre == keyReplace)
                {
                    return key;
                }

                // Otherwise the result is the base text plus the translated "押金" in full-width
                // brackets. For example, "X（押金）" with X mapped to "Y" and 押金 mapped to "Z" gives
                // "Y（Z）".
                string value = ReceiptPrintGetContextByKey(printModels, "押金");
                return valuePre + "（" + value + "）";
            }

            return ReceiptPrintGetContextByKey(printModels, key);
        }

        /// <summary>
        /// Linear search over the top-level models only. Sub-models are not searched.
        /// </summary>
        private string ReceiptPrintGetContextByKey(List<PrintModel> printModels, string key)
        {

            // A null or empty model list returns the key itself as the text.
            if (printModels == null || printModels.Count == 0)
            {
                return key;
            }

            // The first model whose ShowTxt equals the key exactly wins. Its Context is returned
            // as is.
            foreach (var model in printModels)
            {
                if (model.ShowTxt == key)
                {
                    return model.Context;
                }
            }

            // No match falls back to the key, so callers always get display text back.
            return key;
        }
    }
}
