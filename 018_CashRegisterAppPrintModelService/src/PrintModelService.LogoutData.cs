/*
 * Converts a shift-end summary (LogoutPrintData) into a LogoutPrintDataEx whose fields a print
 * template reads by key. Scalar figures are copied across. Some go through ConvertZeroToEmpty or a
 * positive-value check first, so that blank or zero lines can be hidden. Nearly every detail list
 * becomes one string of rows: each cell is a template key, U+001F, the value and U+001E, and each
 * row ends with U+001D. The printer width width_p goes to GetLineStr for full-width headings and
 * dividers. printModelList supplies column titles through GetTilteFromModels, and several source
 * lists receive a header row in place before they are serialized.
 */
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.PrintModelService.Components.PrintData;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {
        /// <summary>
        /// 交班数据转换为打印数据
        /// </summary>
        /// <param name="width_p">打印机的字节数，每行打印时最大的字节数</param>
        public LogoutPrintDataEx LogoutDataTrans(LogoutPrintData data, int width_p, List<PrintModel> printModelList)
        {
            // Builds the encoded shift-end print model. The order of the appended cells and rows
            // inside each block is the order the template prints them in. Several source lists get
            // a header row inserted at index 0, which mutates the caller's data, so calling this
            // twice on the same object prints the header twice.
            LogoutPrintDataEx ex = new LogoutPrintDataEx();
            // These values are copied unchanged, so any formatting of amounts, counts and rates is
            // whatever the caller already put into data. A zero here reaches the template as
            // given.
            ex.title = data.title;
            ex.alipayAmt = data.alipayAmt;
            ex.alipayCount = data.alipayCount;
            ex.alipayRate = data.alipayRate;
            ex.avgAmt = data.avgAmt;
            ex.avgGuestsAmt = data.avgGuestsAmt;
            ex.totalGuestsCount = data.totalGuestsCount;
            ex.cashAmt = data.cashAmt;
            ex.cashCount = data.cashCount;
            ex.cashierId = data.cashierId;
            ex.cashRate = data.cashRate;
            ex.imprestAmt = data.imprestAmt;

            // More direct copies with no zero or sign check. They differ from the fields further
            // down that pass through ConvertZeroToEmpty or a float comparison before they are
            // assigned.
            ex.totalWithdrawAmt = data.totalWithdrawAmt;
            ex.payCashAmt = data.payCashAmt;
            ex.allPayAmt = data.allPayAmt;
            ex.realPayAmt = data.realPayAmt;
            ex.totalRefundAmt = data.totalRefundAmt;
            ex.tips = data.tips;
            ex.printTm = data.printTm;
            ex.originalTaxAmt = data.originalTaxAmt;
            ex.totalTaxRefundAmt = data.totalTaxRefundAmt;
            ex.totalTaxAmt = data.totalTaxAmt;
            ex.freeRechargeTotalCount = data.freeRechargeTotalCount;
            ex.freeRechargeTotalAmt = data.freeRechargeTotalAmt;
            // 营业汇总
            if (data.sumOfBusiness.Any())
            {
                // The block starts from an empty string and appends one two-cell row per item. For
                // example, name 现金 and val 100.00 give "sumOfBusiness.name", U+001F, "现金", U+001E,
                // then "sumOfBusiness.val", U+001F, "100.00", U+001E, then U+001D. The condition
                // calls Any() without a null check, so data.sumOfBusiness must be non-null here.
                ex.sumOfBusiness = "";
                foreach (var item in data.sumOfBusiness)
                {
                    // The name and value are concatenated as they are, with no escaping. A name
                    // that itself contained U+001E or U+001D would split the row when the template
                    // parses it.
                    ex.sumOfBusiness = ex.sumOfBusiness + "sumOfBusiness.name" + "\u001f" + item.name + '\u001e';
                    ex.sumOfBusiness = ex.sumOfBusiness + "sumOfBusiness.val" + "\u001f" + item.val + '\u001e';
                    // U+001D ends the row. Without it, the next item's cells would run into this
                    // row.
                    ex.sumOfBusiness = ex.sumOfBusiness + '\u001d';
                }
            }
            // Grouped discounts take priority. The flat disList below is used only when
            // disListGroup is null or empty, so the two are never both printed.
            if (data.disListGroup != null && data.disListGroup.Length > 0)
            {
                // 优惠详细
                ex.disList = "";
                // Groups are written in array order. A group whose disList is null is skipped
                // entirely, including its heading, even when it has a groupName.
                foreach (var group in data.disListGroup)
                {
                    if (group.disList != null)
                    {
                        // 不是固定折扣
                        if (!"1".Equals(group.isFixed) && !String.IsNullOrEmpty(group.groupName))
                        {
                            // The heading is laid out to the full printer width by GetLineStr, for
                            // example "（会员 优惠：12.00）".
                            ex.disList = ex.disList + "disList.groupName" + "\u001f" + GetLineStr("（" + group.groupName + " 优惠：" + group.groupDisAmt + "）", width_p) + '\u001e';
                            // The group heading occupies a row of its own, so the discount items
                            // below start on a fresh row.
                            ex.disList = ex.disList + '\u001d';
                        }
                        // Items under a group use the same three keys as the flat list below, so
                        // one template layout serves both paths.
                        foreach (var item in group.disList)
                        {
                            // The name cell is always written, even when item.name is empty, so
                            // every item produces a row.
                            ex.disList = ex.disList + "disList.name" + "\u001f" + item.name + '\u001e';
                            // The count cell is omitted, not written empty, so the template can
                            // lay out a name/value row without a count column.
                            if (!String.IsNullOrEmpty(item.count))
                            {
                                ex.disList = ex.disList + "disList.count" + "\u001f" + item.count + '\u001e';
                            }
                            // The value cell is always written, whether or not the count cell was
                            // added above.
                            ex.disList = ex.disList + "disList.val" + "\u001f" + item.val + '\u001e';
                            ex.disList = ex.disList + '\u001d';

                            // 当是优惠券优惠时，需要把优惠券的具体优惠金额进行打印
                            if (item.name == "优惠券优惠" && data.couponData != null)
                            {
                                // The coupon breakdown follows the 优惠券优惠 row as indented
                                // name/value rows. For example, couponName 满减券 with couponCount 2
                                // prints "  满减券（x2）" beside its totalDisAmt. data.couponData is
                                // shared by all groups, so if several groups each hold a 优惠券优惠
                                // item, the full coupon list repeats under each of them.
                                foreach (CouponData itemCouponData in data.couponData)
                                {
                                    ex.disList = ex.disList + "disList.name" + "\u001f" + "  " + itemCouponData.couponName + "（x" + itemCouponData.couponCount + "）" + '\u001e';
                                    ex.disList = ex.disList + "disList.val" + "\u001f" + itemCouponData.totalDisAmt + '\u001e';
                                    ex.disList = ex.disList + '\u001d';
                                }
                            }
                        }
                    }
                }
            }
            else if (data.disList != null && data.disList.Length > 0)
            {
                // 优惠详细
                ex.disList = "";
                // Flat path: the rows are the same as in the grouped path, but with no group
                // headings. It is reached only when disListGroup has no entries.
                foreach (var item in data.disList)
                {
                    ex.disList = ex.disList + "disList.name" + "\u001f" + item.name + '\u001e';
                    if (!String.IsNullOrEmpty(item.count))
                    {
                        ex.disList = ex.disList + "disList.count" + "\u001f" + item.count + '\u001e';
                    }
                    ex.disList = ex.disList + "disList.val" + "\u001f" + item.val + '\u001e';
                    ex.disList = ex.disList + '\u001d';

                    // 当是优惠券优惠时，需要把优惠券的具体优惠金额进行打印
                    if (item.name == "优惠券优惠" && data.couponData != null)
                    {
                        // Same coupon rows as in the grouped path, again taken from all of
                        // data.couponData.
                        foreach (CouponData itemCouponData in data.couponData)
                        {
                            ex.disList = ex.disList + "disList.name" + "\u001f" + "  " + itemCouponData.couponName + "（x" + itemCouponData.couponCount + "）" + '\u001e';
                            ex.disList = ex.disList + "disList.val" + "\u001f" + itemCouponData.totalDisAmt + '\u001e';
                            ex.disList = ex.disList + '\u001d';
                        }
                    }
                }
            }

            //包含劳务费的额外项
            if (data.extraFeeList != null && data.extraFeeList.Count > 0)
            {
                // One row per fee entry. A separator entry produces an extra row after its dash
                // line, as its rows are closed twice.
                ex.extraFeeIncludeIncome = "";
                foreach (var item in data.extraFeeList)
                {
                    ex.extraFeeIncludeIncome = ex.extraFeeIncludeIncome + "extraFeeIncludeIncome.name" + "\u001f" + item.name + '\u001e';
                    // A name of a single space marks a separator: it gets a dash line at printer
                    // width and an extra row end. The two U+001D marks give an empty row after the
                    // line.
                    if (item.name == " ")
                    {
                        ex.extraFeeIncludeIncome = ex.extraFeeIncludeIncome + "extraFeeIncludeIncome.line" + "\u001f" + GetLineStr("-", width_p) + '\u001e';
                        ex.extraFeeIncludeIncome = ex.extraFeeIncludeIncome + '\u001d';
                    }
                    else
                    {
                        // Ordinary fee rows carry an amount cell. Separator rows never do, so the
                        // dash line takes the place of the amount.
                        ex.extraFeeIncludeIncome = ex.extraFeeIncludeIncome + "extraFeeIncludeIncome.amt" + "\u001f" + item.amt + '\u001e';
                    }
                    // This closes the row for every entry, separators included. For a separator it
                    // is the second U+001D, which gives the empty row.
                    ex.extraFeeIncludeIncome = ex.extraFeeIncludeIncome + '\u001d';
                }
            }

            // 付款方式详细
            if (data.allPayAmtList != null && data.allPayAmtList.Length > 0)
            {
                // One name/value row per payment method, in array order, with no count cell and no
                // header row.
                ex.allPayAmtList = "";
                foreach (var item in data.allPayAmtList)
                {
                    ex.allPayAmtList = ex.allPayAmtList + "allPayAmtList.name" + "\u001f" + item.name + '\u001e';
                    ex.allPayAmtList = ex.allPayAmtList + "allPayAmtList.val" + "\u001f" + item.val + '\u001e';
                    ex.allPayAmtList = ex.allPayAmtList + '\u001d';
                }
            }

            // 实收
            if (data.realPayAmtList != null && data.realPayAmtList.Length > 0)
            {
                // Same two-cell layout as the payment method list, under the realPayAmtList keys.
                ex.realPayAmtList = "";
                foreach (LogoutDisPrintInfo item in data.realPayAmtList)
                {
                    ex.realPayAmtList = ex.realPayAmtList + "realPayAmtList.name" + "\u001f" + item.name + '\u001e';
                    ex.realPayAmtList = ex.realPayAmtList + "realPayAmtList.val" + "\u001f" + item.val + '\u001e';
                    ex.realPayAmtList = ex.realPayAmtList + '\u001d';
                }
            }

            // 赠送金额详细
            if (data.freeGoodsList != null)
            {
                // Inserts a header row ("商品名称/数量/金额") ahead of the goods.
                data.freeGoodsList.Insert(0, new SaleGoodsInfo()
                {
                    goodsName = "商品名称",
                    freeGoodsNumber = "数量",
                    freeGoodsPrice = "金额"
                });
                // This block checks only for null, not for emptiness. An empty freeGoodsList still
                // receives the header, so the section prints a title row with no goods under it.
                ex.freeGoodsList = "";
                foreach (var item in data.freeGoodsList)
                {
                    // The source fields freeGoodsNumber and freeGoodsPrice are written under the
                    // keys goodsNumber and totalGoodsPrice. The template reads them by those key
                    // names.
                    ex.freeGoodsList = ex.freeGoodsList + "freeGoodsList.goodsName" + "\u001f" + item.goodsName + '\u001e';
                    ex.freeGoodsList = ex.freeGoodsList + "freeGoodsList.goodsNumber" + "\u001f" + item.freeGoodsNumber + '\u001e';
                    ex.freeGoodsList = ex.freeGoodsList + "freeGoodsList.totalGoodsPrice" + "\u001f" + item.freeGoodsPrice + '\u001e';
                    ex.freeGoodsList = ex.freeGoodsList + '\u001d';
                }
            }

            //退单详细
            if (data.backGoodsList != null)
            {
                // Same header insertion as for free goods.
                data.backGoodsList.Insert(0, new SaleGoodsInfo()
                {
                    goodsName = "商品名称",
                    backGoodsNumber = "数量",
                    backGoodsPrice = "金额"
                });
                // As with free goods, an empty but non-null backGoodsList still prints its header
                // row alone. The back-goods number and price go under the generic goodsNumber and
                // totalGoodsPrice keys.
                ex.backGoodsList = "";
                foreach (SaleGoodsInfo item in data.backGoodsList)
                {
                    ex.backGoodsList = ex.backGoodsList + "backGoodsList.goodsName" + "\u001f" + item.goodsName + '\u001e';
                    ex.backGoodsList = ex.backGoodsList + "backGoodsList.goodsNumber" + "\u001f" + item.backGoodsNumber + '\u001e';
                    ex.backGoodsList = ex.backGoodsList + "backGoodsList.totalGoodsPrice" + "\u001f" + item.backGoodsPrice + '\u001e';
                    ex.backGoodsList = ex.backGoodsList + '\u001d';
                }
            }

            // 分组支付方式列表
            //1) 按分组显示
            // 微信支付
            // 详细

            // 支付宝支付
            // 详细
            // 2) 分页支付时才显示支付方式合计
            // 支付方式合计
            if (data.groupPayTypeList != null && data.groupPayTypeList.Length > 0)
            {
                // Groups print in array order. Each group is a heading row, an optional total row
                // with a spacer row after it, then one row per detail.
                ex.groupPayTypeList = "";
                foreach (var item in data.groupPayTypeList)
                {
                    // Each pay group opens with a full-width heading row such as "（微信）".
                    ex.groupPayTypeList = ex.groupPayTypeList + "groupPayTypeList.groupPayTypeName" + "\u001f" + GetLineStr("（" + item.groupPayTypeName + "）", width_p) + '\u001e';
                    ex.groupPayTypeList = ex.groupPayTypeList + '\u001d';
                    // The total rows need a non-empty count or amount and more than one detail.
                    // For example, a group 微信 with details 扫码 and 小程序 gets a "微信合计" row before
                    // them, while a group with only 扫码 goes straight to its detail.
                    // groupPayDetailList must be non-null, because its Length is read here and it
                    // is enumerated below.
                    if (!String.IsNullOrEmpty(item.totalCount) || !String.IsNullOrEmpty(item.totalAmt))
                    {
                        // 仅当支付方式为两项或两项以上时才显示合计
                        if (item.groupPayDetailList.Length > 1)
                        {
                            // The empty groupPayTypeName cell keeps the column layout the same as
                            // the heading row, so the name/count/amount line up under it.
                            ex.groupPayTypeList = ex.groupPayTypeList + "groupPayTypeList.groupPayTypeName" + "\u001f" + '\u001e';
                            // The total row's label is built from the group name plus 合计, and it
                            // sits in the same groupPayName column as the detail names.
                            ex.groupPayTypeList = ex.groupPayTypeList + "groupPayTypeList.groupPayName" + "\u001f" + item.groupPayTypeName + "合计" + '\u001e';
                            ex.groupPayTypeList = ex.groupPayTypeList + "groupPayTypeList.totalDisNum" + "\u001f" + item.totalCount + '\u001e';
                            ex.groupPayTypeList = ex.groupPayTypeList + "groupPayTypeList.totalActualAmt" + "\u001f" + item.totalAmt + '\u001e';
                            ex.groupPayTypeList = ex.groupPayTypeList + '\u001d';

                            // A spacer row, built from GetLineStr of an empty string at printer
                            // width, sits between the total row and the detail rows.
                            ex.groupPayTypeList = ex.groupPayTypeList + "groupPayTypeList.groupPayTypeName" + "\u001f" + GetLineStr("", width_p) + '\u001e';
                            ex.groupPayTypeList = ex.groupPayTypeList + '\u001d';
                        }
                    }
                    // Each detail row starts with an empty groupPayTypeName cell, then name, count
                    // and amount. All four cells are written even when a value is empty.
                    foreach (var item1 in item.groupPayDetailList)
                    {
                        ex.groupPayTypeList = ex.groupPayTypeList + "groupPayTypeList.groupPayTypeName" + "\u001f" + '\u001e';
                        ex.groupPayTypeList = ex.groupPayTypeList + "groupPayTypeList.groupPayName" + "\u001f" + item1.groupPayName + '\u001e';
                        ex.groupPayTypeList = ex.groupPayTypeList + "groupPayTypeList.totalDisNum" + "\u001f" + item1.totalDisNum + '\u001e';
                        ex.groupPayTypeList = ex.groupPayTypeList + "groupPayTypeList.totalActualAmt" + "\u001f" + item1.totalActualAmt + '\u001e';
                        ex.groupPayTypeList = ex.groupPayTypeList + '\u001d';
                    }
                }
            }

            // These three amounts are set only when positive, so zero or negative values leave the
            // field null and the template hides the line. float.Parse uses the current culture and
            // throws on text that isn't a number.
            if (!String.IsNullOrEmpty(data.giftTotalAmt) && float.Parse(data.giftTotalAmt) > 0f)
            {
                // The original text is kept as given, not a reformatted parse result. For example,
                // "12.50" prints as "12.50".
                ex.giftTotalAmt = data.giftTotalAmt;
            }
            if (!String.IsNullOrEmpty(data.rechargeTotalCashPledge) && float.Parse(data.rechargeTotalCashPledge) > 0f)
            {
                ex.rechargeTotalCashPledge = data.rechargeTotalCashPledge;
            }
            if (!String.IsNullOrEmpty(data.historyRefundChargeAmt) && float.Parse(data.historyRefundChargeAmt) > 0f)
            {
                ex.historyRefundChargeAmt = data.historyRefundChargeAmt;
            }
            // grossProfit is copied without the positive check used just above, so a zero or
            // negative profit still reaches the template.
            ex.grossProfit = data.grossProfit;

            // The login and logout times are copied unchanged. No formatting or parsing happens
            // here.
            ex.loginTimeStr = data.loginTimeStr;
            ex.logoutTimeStr = data.logoutTimeStr;
            ex.otherPayAmt = data.otherPayAmt;



            // The other-payment count and rate and the total payment count are copied without zero
            // handling.
            ex.otherPayCount = data.otherPayCount;
            ex.otherPayRate = data.otherPayRate;
            ex.payCount = data.payCount;

            // 支付统计详细
            if (data.paylst != null && data.paylst.Length > 0)
            {
                // Each payment line has an optional count cell. Up to two remark rows follow it,
                // each on its own row, so one payment can span one to three rows.
                ex.paylst = "";
                foreach (var item in data.paylst)
                {
                    ex.paylst = ex.paylst + "paylst.name" + "\u001f" + item.name + '\u001e';
                    if (!String.IsNullOrEmpty(item.count))
                    {
                        ex.paylst = ex.paylst + "paylst.count" + "\u001f" + item.count + '\u001e';
                    }
                    ex.paylst = ex.paylst + "paylst.amt" + "\u001f" + item.amt + '\u001e';
                    ex.paylst = ex.paylst + '\u001d';
                    // The remark lines are separate rows under the payment line, and appear only
                    // when present.
                    if (!String.IsNullOrEmpty(item.rmk1))
                    {
                        // A remark row has only the rmk1 cell. The template therefore lays it out
                        // by that key alone, not in the name/count/amount columns.
                        ex.paylst = ex.paylst + "paylst.rmk1" + "\u001f" + item.rmk1 + '\u001e';
                        ex.paylst = ex.paylst + '\u001d';
                    }
                    if (!String.IsNullOrEmpty(item.rmk2))
                    {
                        ex.paylst = ex.paylst + "paylst.rmk2" + "\u001f" + item.rmk2 + '\u001e';
                        ex.paylst = ex.paylst + '\u001d';
                    }
                }
            }

            // 充值统计详细
            if (data.rechargeStatisList != null && data.rechargeStatisList.Length > 0)
            {
                // Each row holds the payment name, an optional count and the amount. There is no
                // header row, unlike the sale-card lists further down.
                ex.rechargeStatisList = "";
                foreach (var item in data.rechargeStatisList)
                {
                    ex.rechargeStatisList = ex.rechargeStatisList + "rechargeStatisList.payName" + "\u001f" + item.payName + '\u001e';
                    if (!String.IsNullOrEmpty(item.totalCount))
                    {
                        ex.rechargeStatisList = ex.rechargeStatisList + "rechargeStatisList.totalCount" + "\u001f" + item.totalCount + '\u001e';
                    }
                    ex.rechargeStatisList = ex.rechargeStatisList + "rechargeStatisList.totalAmt" + "\u001f" + item.totalAmt + '\u001e';
                    ex.rechargeStatisList = ex.rechargeStatisList + '\u001d';
                }
            }

            // 挂账统计
            if (data.chargeOffPayTypeList != null && data.chargeOffPayTypeList.Length > 0)
            {
                // The first row is a divider at printer width built from the template's title for
                // the line key. The second row holds column titles, and data rows follow. The
                // title row always has a count cell, while a data row has one only when its
                // totalCount is non-empty.
                ex.chargeOffPayTypeList = "";
                // This block and the refund block below start with a divider and a column-title
                // row. Both take their labels from the template models through GetTilteFromModels,
                // not from fixed text.
                ex.chargeOffPayTypeList = ex.chargeOffPayTypeList + "chargeOffPayTypeList.line" + "\u001F" + GetLineStr(GetTilteFromModels(printModelList, "chargeOffPayTypeList.line", "chargeOffPayTypeList"), width_p) + '\u001e';
                ex.chargeOffPayTypeList = ex.chargeOffPayTypeList + '\u001d';
                ex.chargeOffPayTypeList = ex.chargeOffPayTypeList + "chargeOffPayTypeList.payName" + "\u001f" + GetTilteFromModels(printModelList, "chargeOffPayTypeList.payName", "chargeOffPayTypeList") + '\u001e';
                ex.chargeOffPayTypeList = ex.chargeOffPayTypeList + "chargeOffPayTypeList.totalCount" + "\u001f" + GetTilteFromModels(printModelList, "chargeOffPayTypeList.totalCount", "chargeOffPayTypeList") + '\u001e';
                ex.chargeOffPayTypeList = ex.chargeOffPayTypeList + "chargeOffPayTypeList.totalAmt" + "\u001f" + GetTilteFromModels(printModelList, "chargeOffPayTypeList.totalAmt", "chargeOffPayTypeList") + '\u001e';

                ex.chargeOffPayTypeList = ex.chargeOffPayTypeList + '\u001d';
                // The data rows use the same keys as the title row, so each value lands under its
                // column title. An empty count cell is left out, not written as empty.
                foreach (var item in data.chargeOffPayTypeList)
                {
                    ex.chargeOffPayTypeList = ex.chargeOffPayTypeList + "chargeOffPayTypeList.payName" + "\u001f" + item.payName + '\u001e';
                    if (!String.IsNullOrEmpty(item.totalCount))
                    {
                        ex.chargeOffPayTypeList = ex.chargeOffPayTypeList + "chargeOffPayTypeList.totalCount" + "\u001f" + item.totalCount + '\u001e';
                    }
                    ex.chargeOffPayTypeList = ex.chargeOffPayTypeList + "chargeOffPayTypeList.totalAmt" + "\u001f" + item.totalAmt + '\u001e';
                    ex.chargeOffPayTypeList = ex.chargeOffPayTypeList + '\u001d';
                }

            }

            //退单统计
            if (data.refundDetailList != null && data.refundDetailList.Length > 0)
            {
                // Same layout as the charge-off block: a divider row, a title row from the
                // template, then data rows under the refundDetailList keys.
                ex.refundDetailList = "";
                ex.refundDetailList = ex.refundDetailList + "refundDetailList.line" + "\u001F" + GetLineStr(GetTilteFromModels(printModelList, "refundDetailList.line", "refundDetailList"), width_p) + '\u001e';
                ex.refundDetailList = ex.refundDetailList + '\u001d';
                ex.refundDetailList = ex.refundDetailList + "refundDetailList.payName" + "\u001f" + GetTilteFromModels(printModelList, "refundDetailList.payName", "refundDetailList") + '\u001e';
                ex.refundDetailList = ex.refundDetailList + "refundDetailList.totalCount" + "\u001f" + GetTilteFromModels(printModelList, "refundDetailList.totalCount", "refundDetailList") + '\u001e';
                ex.refundDetailList = ex.refundDetailList + "refundDetailList.totalAmt" + "\u001f" + GetTilteFromModels(printModelList, "refundDetailList.totalAmt", "refundDetailList") + '\u001e';
                ex.refundDetailList = ex.refundDetailList + '\u001d';
                foreach (var item in data.refundDetailList)
                {
                    // The count cell is skipped when totalCount is empty, so such a row prints
                    // only the name and amount.
                    ex.refundDetailList = ex.refundDetailList + "refundDetailList.payName" + "\u001f" + item.payName + '\u001e';
                    if (!String.IsNullOrEmpty(item.totalCount))
                    {
                        ex.refundDetailList = ex.refundDetailList + "refundDetailList.totalCount" + "\u001f" + item.totalCount + '\u001e';
                    }
                    ex.refundDetailList = ex.refundDetailList + "refundDetailList.totalAmt" + "\u001f" + item.totalAmt + '\u001e';
                    ex.refundDetailList = ex.refundDetailList + '\u001d';
                }
            }

            // 会员统计（会员等级售卡）
            if (data.memberLevelBuyList != null && data.memberLevelBuyList.Count > 0)
            {
                // The header row is inserted into the caller's list. Its totalCount "笔数" is
                // non-empty, so the count column title always prints.
                data.memberLevelBuyList.Insert(0, new RechargeStatis() { payName = "支付方式", totalAmt = "金额", totalCount = "笔数" });

                // Serialization starts after the header insert, so the header is the first row.
                // The loop is the same one used by the other sale-card lists.
                ex.memberLevelBuyList = "";
                foreach (var item in data.memberLevelBuyList)
                {
                    ex.memberLevelBuyList = ex.memberLevelBuyList + "memberLevelBuyList.payName" + "\u001f" + item.payName + '\u001e';
                    if (!String.IsNullOrEmpty(item.totalCount))
                    {
                        ex.memberLevelBuyList = ex.memberLevelBuyList + "memberLevelBuyList.totalCount" + "\u001f" + item.totalCount + '\u001e';
                    }
                    ex.memberLevelBuyList = ex.memberLevelBuyList + "memberLevelBuyList.totalAmt" + "\u001f" + item.totalAmt + '\u001e';
                    ex.memberLevelBuyList = ex.memberLevelBuyList + '\u001d';
                }
            }

            // 会员统计（优惠券售卡）
            if (data.couponBuyList != null && data.couponBuyList.Count > 0)
            {
                // The header goes into the caller's couponBuyList. A second call on the same data
                // would insert and print it again.
                data.couponBuyList.Insert(0, new RechargeStatis() { payName = "支付方式", totalAmt = "金额", totalCount = "笔数" });

                // Each row holds the payment name, an optional count and the amount. The header's
                // count 笔数 keeps the count column titled.
                ex.couponBuyList = "";
                foreach (var item in data.couponBuyList)
                {
                    ex.couponBuyList = ex.couponBuyList + "couponBuyList.payName" + "\u001f" + item.payName + '\u001e';
                    if (!String.IsNullOrEmpty(item.totalCount))
                    {
                        ex.couponBuyList = ex.couponBuyList + "couponBuyList.totalCount" + "\u001f" + item.totalCount + '\u001e';
                    }
                    ex.couponBuyList = ex.couponBuyList + "couponBuyList.totalAmt" + "\u001f" + item.totalAmt + '\u001e';
                    ex.couponBuyList = ex.couponBuyList + '\u001d';
                }
            }

            // 会员统计（盲盒售卡）
            if (data.blindBoxBuyList != null && data.blindBoxBuyList.Count > 0)
            {
                // Same in-place header insert for blind-box sales. It runs only when the list has
                // at least one entry.
                data.blindBoxBuyList.Insert(0, new RechargeStatis() { payName = "支付方式", totalAmt = "金额", totalCount = "笔数" });

                // Rows are serialized exactly as for the other sale-card lists, under the
                // blindBoxBuyList keys.
                ex.blindBoxBuyList = "";
                foreach (var item in data.blindBoxBuyList)
                {
                    ex.blindBoxBuyList = ex.blindBoxBuyList + "blindBoxBuyList.payName" + "\u001f" + item.payName + '\u001e';
                    if (!String.IsNullOrEmpty(item.totalCount))
                    {
                        ex.blindBoxBuyList = ex.blindBoxBuyList + "blindBoxBuyList.totalCount" + "\u001f" + item.totalCount + '\u001e';
                    }
                    ex.blindBoxBuyList = ex.blindBoxBuyList + "blindBoxBuyList.totalAmt" + "\u001f" + item.totalAmt + '\u001e';
                    ex.blindBoxBuyList = ex.blindBoxBuyList + '\u001d';
                }
            }

            // 会员统计（会员卡售卡）
            if (data.membershipCardBuyList != null && data.membershipCardBuyList.Count > 0)
            {
                // Same in-place header insert for membership-card sales.
                data.membershipCardBuyList.Insert(0, new RechargeStatis() { payName = "支付方式", totalAmt = "金额", totalCount = "笔数" });

                // Serialized with the shared payName/totalCount/totalAmt layout under the
                // membershipCardBuyList keys.
                ex.membershipCardBuyList = "";
                foreach (var item in data.membershipCardBuyList)
                {
                    ex.membershipCardBuyList = ex.membershipCardBuyList + "membershipCardBuyList.payName" + "\u001f" + item.payName + '\u001e';
                    if (!String.IsNullOrEmpty(item.totalCount))
                    {
                        ex.membershipCardBuyList = ex.membershipCardBuyList + "membershipCardBuyList.totalCount" + "\u001f" + item.totalCount + '\u001e';
                    }
                    ex.membershipCardBuyList = ex.membershipCardBuyList + "membershipCardBuyList.totalAmt" + "\u001f" + item.totalAmt + '\u001e';
                    ex.membershipCardBuyList = ex.membershipCardBuyList + '\u001d';
                }
            }

            // 会员统计（礼品卡售卡）
            if (data.giftCardBuyList != null && data.giftCardBuyList.Count > 0)
            {
                // Same in-place header insert for gift-card sales.
                data.giftCardBuyList.Insert(0, new RechargeStatis() { payName = "支付方式", totalAmt = "金额", totalCount = "笔数" });

                // Serialized with the same three-key layout under the giftCardBuyList keys.
                ex.giftCardBuyList = "";
                foreach (var item in data.giftCardBuyList)
                {
                    ex.giftCardBuyList = ex.giftCardBuyList + "giftCardBuyList.payName" + "\u001f" + item.payName + '\u001e';
                    if (!String.IsNullOrEmpty(item.totalCount))
                    {
                        ex.giftCardBuyList = ex.giftCardBuyList + "giftCardBuyList.totalCount" + "\u001f" + item.totalCount + '\u001e';
                    }
                    ex.giftCardBuyList = ex.giftCardBuyList + "giftCardBuyList.totalAmt" + "\u001f" + item.totalAmt + '\u001e';
                    ex.giftCardBuyList = ex.giftCardBuyList + '\u001d';
                }
            }

            // 或有押金统计
            if (data.cashPledgeList != null && data.cashPledgeList.Length > 0)
            {
                // Deposit rows use the three-key layout with an optional count. Because this is an
                // array with no header row, data is not modified here.
                ex.cashPledgeList = "";
                // Unlike the sale lists above, there is no header row here.
                foreach(var item in data.cashPledgeList)
                {
                    ex.cashPledgeList = ex.cashPledgeList + "cashPledgeList.payName" + "\u001f" + item.payName + '\u001e';
                    if (!String.IsNullOrEmpty(item.totalCount))
                    {
                        ex.cashPledgeList = ex.cashPledgeList + "cashPledgeList.totalCount" + "\u001f" + item.totalCount + '\u001e';
                    }
                    ex.cashPledgeList = ex.cashPledgeList + "cashPledgeList.totalAmt" + "\u001f" + item.totalAmt + '\u001e';
                    ex.cashPledgeList = ex.cashPledgeList + '\u001d';
                }
            }

            // 菜品统计列表
            if (data.goodsTypeList != null && data.goodsTypeList.Length > 0)
            {
                // The totals are set only when goodsTypeList has entries, even if the goods or
                // category lists are what end up printed.
                ex.goodsListTtotalSaleAmt = data.goodsListTtotalSaleAmt;
                ex.goodsListTotalNumber = data.goodsListTotalNumber;
                // One of three layouts fills goodsTypeList, chosen in order. saleGoodsTypeList is
                // used if it has entries, otherwise goodsList if it has entries, otherwise
                // goodsTypeList itself. Both saleGoodsTypeList and goodsList are tested with
                // Any(), so both must be non-null whenever goodsTypeList has entries.
                ex.goodsTypeList = "";

                //分类销售
                if (data.saleGoodsTypeList.Any())
                {
                    // Category-with-goods mode: each category row, for example "【饮品】", is followed
                    // by its goods rows.
                    foreach (var item in data.saleGoodsTypeList)
                    {
                        ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.typeName" + "\u001f" + "【" + item.typeName + "】" + '\u001e';
                        ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.totalCount" + "\u001f" + item.totalCount + '\u001e';
                        // The original and received amount cells both carry totalAmt, so the two
                        // columns print the same value in this mode.
                        ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.totalOriginalAmt" + "\u001f" + item.totalAmt + '\u001e';
                        ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.totalAmt" + "\u001f" + item.totalAmt + '\u001e';
                        ex.goodsTypeList = ex.goodsTypeList + '\u001d';

                        // Each category's goodsDataList is enumerated without a null check, so it
                        // must be non-null for every category.
                        foreach (var itemData in item.goodsDataList)
                        {
                            // The eight-space prefix indents goods under their 【category】 row.
                            ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.typeName" + "\u001f" + "        " + itemData.goodsName + '\u001e';
                            // The goods rows reuse the category row's keys, so the goods name sits
                            // in the typeName column under the category.
                            ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.totalCount" + "\u001f" + itemData.goodsNumber + '\u001e';
                            ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.totalOriginalAmt" + "\u001f" + itemData.totalGoodsPrice + '\u001e';
                            ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.totalAmt" + "\u001f" + itemData.totalGoodsPrice + '\u001e';
                            ex.goodsTypeList = ex.goodsTypeList + '\u001d';
                        }
                    }
                }
                //菜品销售
                else if (data.goodsList.Any())
                {
                    // Goods-only mode writes the name under goodsTypeList.goodsName, not typeName,
                    // so the template's goodsName cell shows it. The original and received cells
                    // both carry totalGoodsPrice.
                    foreach (var item in data.goodsList)
                    {
                        ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.goodsName" + "\u001f" + item.goodsName + '\u001e';
                        ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.totalCount" + "\u001f" + item.goodsNumber + '\u001e';
                        ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.totalOriginalAmt" + "\u001f" + item.totalGoodsPrice + '\u001e';
                        ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.totalAmt" + "\u001f" + item.totalGoodsPrice + '\u001e';
                        ex.goodsTypeList = ex.goodsTypeList + '\u001d';
                    }
                }
                //菜品分类销售
                else
                {
                    // Plain category mode. It is the only one of the three that writes a separate
                    // totalOriginalAmt, so only here can the two amount columns differ.
                    foreach (var item in data.goodsTypeList)
                    {
                        ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.typeName" + "\u001f" + item.typeName + '\u001e';
                        ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.totalCount" + "\u001f" + item.totalCount + '\u001e';
                        ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.totalOriginalAmt" + "\u001f" + item.totalOriginalAmt + '\u001e';
                        ex.goodsTypeList = ex.goodsTypeList + "goodsTypeList.totalAmt" + "\u001f" + item.totalAmt + '\u001e';
                        ex.goodsTypeList = ex.goodsTypeList + '\u001d';
                    }
                }
            }

            // 单据操作列表

            if (data.orderOperInfoList != null && data.orderOperInfoList.Length > 0)
            {
                // Every operation row always has all three cells: name, count and amount. There is
                // no optional count here.
                ex.orderOperInfoList = "";
                foreach (var item in data.orderOperInfoList)
                {
                    ex.orderOperInfoList = ex.orderOperInfoList + "orderOperInfoList.operName" + "\u001f" + item.operName + '\u001e';
                    ex.orderOperInfoList = ex.orderOperInfoList + "orderOperInfoList.count" + "\u001f" + item.count + '\u001e';
                    ex.orderOperInfoList = ex.orderOperInfoList + "orderOperInfoList.totalAmt" + "\u001f" + item.totalAmt + '\u001e';
                    ex.orderOperInfoList = ex.orderOperInfoList + '\u001d';
                }
            }

            //市别时段列表
            if (data.shiftHourInfoList != null && data.shiftHourInfoList.Length > 0)
            {
                // Each time-slot row has four cells: the hour label, count, number and amount, all
                // always written.
                ex.shiftHourInfoList = "";
                foreach (var item in data.shiftHourInfoList)
                {
                    ex.shiftHourInfoList = ex.shiftHourInfoList + "shiftHourInfoList.hourString" + "\u001f" + item.hourString + '\u001e';
                    ex.shiftHourInfoList = ex.shiftHourInfoList + "shiftHourInfoList.totalCount" + "\u001f" + item.totalCount + '\u001e';
                    ex.shiftHourInfoList = ex.shiftHourInfoList + "shiftHourInfoList.totalNumber" + "\u001f" + item.totalNumber + '\u001e';
                    ex.shiftHourInfoList = ex.shiftHourInfoList + "shiftHourInfoList.totalAmt" + "\u001f" + item.totalAmt + '\u001e';
                    ex.shiftHourInfoList = ex.shiftHourInfoList + '\u001d';
                }
            }

            // 消费计时卡
            if (data.timesCardConsumeList != null && data.timesCardConsumeList.Length > 0)
            {
                // One row per card with name, trade count and amount. All cells are written even
                // when empty.
                ex.timesCardConsumeList = "";
                foreach (var item in data.timesCardConsumeList)
                {
                    ex.timesCardConsumeList = ex.timesCardConsumeList + "timesCardConsumeList.cardName" + "\u001f" + item.cardName + '\u001e';
                    ex.timesCardConsumeList = ex.timesCardConsumeList + "timesCardConsumeList.tradeCount" + "\u001f" + item.tradeCount + '\u001e';
                    ex.timesCardConsumeList = ex.timesCardConsumeList + "timesCardConsumeList.tradeAmt" + "\u001f" + item.tradeAmt + '\u001e';
                    ex.timesCardConsumeList = ex.timesCardConsumeList + '\u001d';
                }
            }

            // 计时卡购买

            if (data.timesCardBuyList != null && data.timesCardBuyList.Length > 0)
            {
                // Same three-cell layout for card purchases, under the timesCardBuyList keys.
                ex.timesCardBuyList = "";
                foreach (var item in data.timesCardBuyList)
                {
                    ex.timesCardBuyList = ex.timesCardBuyList + "timesCardBuyList.cardName" + "\u001f" + item.cardName + '\u001e';
                    ex.timesCardBuyList = ex.timesCardBuyList + "timesCardBuyList.tradeCount" + "\u001f" + item.tradeCount + '\u001e';
                    ex.timesCardBuyList = ex.timesCardBuyList + "timesCardBuyList.tradeAmt" + "\u001f" + item.tradeAmt + '\u001e';
                    ex.timesCardBuyList = ex.timesCardBuyList + '\u001d';
                }
            }

            //菜品名称计数
            if (data.goodsDataList != null && data.goodsDataList.Length > 0)
            {
                // One row per goods entry with name, number and total price. There is no header
                // row or indentation here.
                ex.goodsDataList = "";
                foreach (var item in data.goodsDataList)
                {
                    ex.goodsDataList = ex.goodsDataList + "goodsDataList.goodsName" + "\u001f" + item.goodsName + '\u001e';
                    ex.goodsDataList = ex.goodsDataList + "goodsDataList.goodsNumber" + "\u001f" + item.goodsNumber + '\u001e';
                    ex.goodsDataList = ex.goodsDataList + "goodsDataList.totalGoodsPrice" + "\u001f" + item.totalGoodsPrice + '\u001e';
                    ex.goodsDataList = ex.goodsDataList + '\u001d';
                }
            }

            //税费信息列表
            if (data.taxInfoList != null && data.taxInfoList.Count > 0)
            {
                // The reset comes before the insert, and the loop then writes the header as the
                // first row. Every row, header included, has all three cells.
                ex.taxInfoList = "";
                // A header row goes in first. The caller's list keeps it afterwards.
                data.taxInfoList.Insert(0, new TaxInfoItem() { taxTypeName = "税费名称", taxCount = "数量", totalTaxAmount = "税费" });
                foreach (var item in data.taxInfoList)
                {
                    ex.taxInfoList = ex.taxInfoList + "taxInfoList.taxTypeName" + "\u001f" + item.taxTypeName + '\u001e';
                    ex.taxInfoList = ex.taxInfoList + "taxInfoList.taxCount" + "\u001f" + item.taxCount + '\u001e';
                    ex.taxInfoList = ex.taxInfoList + "taxInfoList.totalTaxAmount" + "\u001f" + item.totalTaxAmount + '\u001e';
                    ex.taxInfoList = ex.taxInfoList + '\u001d';
                }
            }
            // Count and amount are shown or hidden together. If either is nonzero, both raw values
            // are restored, so "0" can print beside a nonzero partner. Both zero leaves both
            // blank.
            ex.rechargeTotalCount = LogoutPrintDataEx.ConvertZeroToEmpty(data.rechargeTotalCount);
            ex.rechargeTotalAmt = LogoutPrintDataEx.ConvertZeroToEmpty(data.rechargeTotalAmt);
            // The test uses the converted values, while the branch restores the raw ones. For
            // example, count "0" with amount "50.00" gives empty and "50.00", the test passes, and
            // both raw values are restored.
            if (ex.rechargeTotalCount != "" || ex.rechargeTotalAmt != "")
            {
                ex.rechargeTotalAmt = data.rechargeTotalAmt;
                ex.rechargeTotalCount = data.rechargeTotalCount;
            }
            // Same paired rule for refunds.
            ex.refundCount = LogoutPrintDataEx.ConvertZeroToEmpty(data.refundCount);
            ex.refundAmt = LogoutPrintDataEx.ConvertZeroToEmpty(data.refundAmt);

            if (ex.refundCount != "" || ex.refundAmt != "")
            {
                ex.refundAmt = data.refundAmt;
                ex.refundCount = data.refundCount;
            }
            // The shop name, totals and the WeChat, prepaid and account figures below are copied
            // unchanged, with no zero handling.
            ex.shopName = data.shopName;
            ex.totalAmt = data.totalAmt;
            ex.totalCount = data.totalCount;
            ex.totalOrderDisAmt = data.totalOrderDisAmt;
            ex.totalRate = data.totalRate;
            // Unlike the paired fields above, totalYhAmt has no partner to restore it, so it stays
            // converted whatever the other totals hold.
            ex.totalYhAmt = LogoutPrintDataEx.ConvertZeroToEmpty(data.totalYhAmt);
            ex.wechatAmt = data.wechatAmt;
            ex.wechatCount = data.wechatCount;
            ex.wechatRate = data.wechatRate;
            ex.yfkAmt = data.yfkAmt;
            ex.yfkCount = data.yfkCount;
            ex.yfkRate = data.yfkRate;
            ex.accountAmt = data.accountAmt;
            ex.accountCount = data.accountCount;
            // These four free-goods and back-goods values are copied as given, separately from the
            // header rows added to the goods lists.
            ex.printFreeGoodsNumber = data.printFreeGoodsNumber;
            ex.printFreeGoodsPrice = data.printFreeGoodsPrice;
            ex.printBackGoodsNumber = data.printBackGoodsNumber;
            ex.printBackGoodsPrice = data.printBackGoodsPrice;
            ex.oilCardTotalAmt = data.oilCardTotalAmt;
            // timesCardTotalAmt is converted alone, like totalYhAmt.
            ex.timesCardTotalAmt = LogoutPrintDataEx.ConvertZeroToEmpty(data.timesCardTotalAmt);
            // The conversion happens before the count suffix below, so the emptiness check there
            // sees the converted value, not the raw one.
            ex.memberLevelTotalAmt = LogoutPrintDataEx.ConvertZeroToEmpty(data.memberLevelTotalAmt);
            // Appends the count, for example "120.00(3笔)". This is skipped when the amount is
            // blank or zero.
            if (!String.IsNullOrEmpty(ex.memberLevelTotalAmt))
            {
                ex.memberLevelTotalAmt = ex.memberLevelTotalAmt + "(" + data.memberLevelTotalCount + "笔)";
            }
            // Packs two values into one field, for example "POS|1". The template splits them on
            // "|".
            ex.dataChannel = data.dataChannel + "|" + data.queryTimeType;
            // These charge-off and deposit totals are copied unchanged. The positive-only rule
            // applied to rechargeTotalCashPledge does not apply to them.
            ex.chargeOffDisAmt = data.chargeOffDisAmt;
            ex.totalCashPledgeAmt = data.totalCashPledgeAmt;
            ex.allCashPledgeAmt = data.allCashPledgeAmt;

            // 收银统计接口返回）：两个零售渠道、门店电商、外卖聚合、三方外卖等六个渠道
            if (data.orderChannelList != null && data.orderChannelList.Length > 0)
            {
                // Channels print in array order, and channels of other types add nothing. If none
                // qualify, takeOutList stays an empty string, not unset.
                ex.takeOutList = "";
                foreach (OrderChannelInfo item in data.orderChannelList)
                {
                    // Only channels whose type starts with "TAKEOUT_" are listed. Ones with
                    // totalCount exactly "0" are skipped, and a null channelType throws.
                    if (item.channelType.StartsWith("TAKEOUT_"))
                    {
                        // Only the exact text "0" is skipped. Values such as "" or "0.0" still
                        // produce a channel block.
                        if (item.totalCount == "0") continue;
                        // The intermediate item only renames fields: avgOrderAmt becomes avgAmt,
                        // totalDiscountAmt becomes totalYhAmt and totalReceivedAmt becomes
                        // totalAmt. Its values then feed the rows below.
                        TakeOutItem tito = new TakeOutItem
                        {
                            avgAmt = item.avgOrderAmt,
                            totalYhAmt = item.totalDiscountAmt,
                            totalCount = item.totalCount,
                            totalOrderDisAmt = item.totalOrderDisAmt,
                            totalAmt = item.totalReceivedAmt,

                            name = item.channelName
                        };
                        // Each cell here ends with U+001D and has no U+001E, so every figure is
                        // its own row holding "title：value". The name cell gets a second U+001D,
                        // which leaves an empty row after the channel heading.
                        ex.takeOutList = ex.takeOutList + "takeOutList.name" + "\u001f" + GetLineStr(tito.name, width_p) + '\u001e' + '\u001d';
                        ex.takeOutList = ex.takeOutList + '\u001d';
                        // The labels come from the template's title for each key, joined with a
                        // full-width colon.
                        String title0 = GetTilteFromModels(printModelList, "takeOutList.totalOrderDisAmt", "takeOutList");
                        // For example, a template title 订单优惠 and a value 5.00 give the cell
                        // "订单优惠：5.00". The full-width colon is a char appended to the string.
                        ex.takeOutList = ex.takeOutList + "takeOutList.totalOrderDisAmt" + "\u001f" + title0 + '：' + tito.totalOrderDisAmt + '\u001d';
                        title0 = GetTilteFromModels(printModelList, "takeOutList.totalYhAmt", "takeOutList");
                        ex.takeOutList = ex.takeOutList + "takeOutList.totalYhAmt" + "\u001f" + title0 + '：' + tito.totalYhAmt + '\u001d';
                        title0 = GetTilteFromModels(printModelList, "takeOutList.totalAmt", "takeOutList");
                        // The rows follow this order: order discount, discount, received amount,
                        // average, then count. Changing the order of these statements changes the
                        // printed order.
                        ex.takeOutList = ex.takeOutList + "takeOutList.totalAmt" + "\u001f" + title0 + '：' + tito.totalAmt + '\u001d';
                        title0 = GetTilteFromModels(printModelList, "takeOutList.avgAmt", "takeOutList");
                        ex.takeOutList = ex.takeOutList + "takeOutList.avgAmt" + "\u001f" + title0 + '：' + tito.avgAmt + '\u001d';
                        title0 = GetTilteFromModels(printModelList, "takeOutList.totalCount", "takeOutList");
                        ex.takeOutList = ex.takeOutList + "takeOutList.totalCount" + "\u001f" + title0 + '：' + tito.totalCount + '\u001d';
                    }
                }
            }

            // Fields for sections whose source was null or empty were never assigned here, so they
            // keep whatever LogoutPrintDataEx gives them by default.
            return ex;
        }

    }
}
