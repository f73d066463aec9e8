using CashRegisterApp.Common.Interface;
using CashRegisterApp.Common.Entity.OtherModel.PrinterModel;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Entity.DataModel.OrderModel;
using CashRegisterApp.Common.Entity.DataModel.GoodsModel;
using CashRegisterApp.Common.Entity.DataModel;
using CashRegisterApp.Common.Entity.ReportModel;
using CashRegisterApp.PrintModelService.Components.PrintData;
using System;
using System.Linq;
using System.Collections.Generic;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.Drivers.Printer;
using System.Xml.Serialization;
using System.Drawing.Printing;
using CashRegisterApp.Common.LogManager;
using System.Data;
using System.Data.SqlClient;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity.OtherModel;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {
        /// <summary>
        /// Builds a new LogoutPrintDataEx and returns it. width_p is passed only to GetLineStr, for
        /// group headers and separator lines. printModelList is read only in the take-out section,
        /// to look up field titles. Any list section whose source is null or empty is never
        /// assigned here, so it keeps whatever default LogoutPrintDataEx gives it. That lets the
        /// template tell an absent section from an empty one.
        /// </summary>
        public LogoutPrintDataEx LogoutDataTrans(LogoutPrintData data, int width_p, List<PrintModel> printModelList)
        {
            LogoutPrintDataEx printDataEx = new LogoutPrintDataEx();
            // The plain payment figures that follow are copied unchanged, whether or not they are
            // zero or empty. Only some fields further down are filtered through ConvertZeroToEmpty
            // or a greater-than-zero check.
            printDataEx.title = data.title;

            printDataEx.alipayAmt = data.alipayAmt;
            printDataEx.alipayCount = data.alipayCount;
            printDataEx.alipayRate = data.alipayRate;
            printDataEx.avgAmt = data.avgAmt;
            printDataEx.avgGuestsAmt = data.avgGuestsAmt;
            printDataEx.totalGuestsCount = data.totalGuestsCount;
            printDataEx.cashAmt = data.cashAmt;
            printDataEx.cashCount = data.cashCount;
            printDataEx.cashierId = data.cashierId;
            printDataEx.cashRate = data.cashRate;
            printDataEx.imprestAmt = data.imprestAmt;
            printDataEx.totalWithdrawAmt = data.totalWithdrawAmt;
            printDataEx.payCashAmt = data.payCashAmt;
            printDataEx.allPayAmt = data.allPayAmt;
            printDataEx.realPayAmt = data.realPayAmt;

            // Refund, tip, print time and tax totals are copied unchanged as well.
            printDataEx.totalRefundAmt = data.totalRefundAmt;
            printDataEx.tips = data.tips;
            printDataEx.printTm = data.printTm;
            printDataEx.originalTaxAmt = data.originalTaxAmt;
            printDataEx.totalTaxRefundAmt = data.totalTaxRefundAmt;
            printDataEx.totalTaxAmt = data.totalTaxAmt;

            // The free-recharge count and amount are copied as they are, with no zero filtering,
            // unlike the recharge totals near the end.
            printDataEx.freeRechargeTotalCount = data.freeRechargeTotalCount;
            printDataEx.freeRechargeTotalAmt = data.freeRechargeTotalAmt;

            if (data.sumOfBusiness.Any())
            {
                printDataEx.sumOfBusiness = "";
                foreach (var item in data.sumOfBusiness)
                {
                    printDataEx.sumOfBusiness += "sumOfBusiness.name" + "\u001F" + item.name + "\u001E";
                    printDataEx.sumOfBusiness += "sumOfBusiness.val" + "\u001F" + item.val + "\u001E";
                    printDataEx.sumOfBusiness += "\u001D";
                }
            }
            // The grouped discount list takes priority. The flat data.disList below is used only
            // when disListGroup is null or has no elements, so the two are never both written into
            // printDataEx.disList.
            if (data.disListGroup != null && data.disListGroup.Length > 0)
            {
                printDataEx.disList = "";
                foreach (var disItem in data.disListGroup)
                {
                    // A group whose disList is null is skipped entirely, and that includes its
                    // header row.
                    if (disItem.disList != null)
                    {
                        // A header row is written only for a group whose isFixed is not the string
                        // "1" and whose groupName is non-empty. The header puts the name and
                        // groupDisAmt inside full-width brackets and passes the text through
                        // GetLineStr at width_p, as a row of its own.
                        if (!"1".Equals(disItem.isFixed) && !string.IsNullOrEmpty(disItem.groupName))
                        {
                            printDataEx.disList += "disList.groupName" + "\u001F" + GetLineStr("（" + disItem.groupName + RenriTecConfig.zh(" 优惠：") + disItem.groupDisAmt + "）", width_p) + "\u001E";
                            printDataEx.disList += "\u001D";
                        }

                        // Each discount item becomes one row. The count pair is left out when
                        // count is null or empty, so the template must allow rows that have only
                        // name and val.
                        foreach (var item in disItem.disList)
                        {
                            printDataEx.disList += "disList.name" + "\u001F" + item.name + "\u001E";
                            if (!string.IsNullOrEmpty(item.count))
                            {
                                printDataEx.disList += "disList.count" + "\u001F" + item.count + "\u001E";
                            }
                            printDataEx.disList += "disList.val" + "\u001F" + item.val + "\u001E";
                            printDataEx.disList += "\u001D";

                            // When an item's name equals the RenriTecConfig.zh coupon-discount
                            // label and couponData exists, one extra row per coupon follows
                            // directly under that item. Each coupon row holds the coupon name,
                            // "（x" + count + "）" and its totalDisAmt. For example, 2 coupons add 2
                            // rows after the coupon-discount row.
                            if (item.name == RenriTecConfig.zh("优惠券优惠") && data.couponData != null)
                            {
                                foreach (var citem in data.couponData)
                                {
                                    printDataEx.disList += "disList.name" + "\u001F  " + citem.couponName + "（x" + citem.couponCount + "）" + "\u001E";
                                    printDataEx.disList += "disList.val" + "\u001F" + citem.totalDisAmt + "\u001E";
                                    printDataEx.disList += "\u001D";
                                }
                            }
                        }
                    }
                }
            }
            else if (data.disList != null && data.disList.Length > 0)
            {
                // Fallback path for an ungrouped discount list. Rows are built the same way as
                // inside a group, including the optional count and the coupon expansion, but no
                // group header rows are written.
                printDataEx.disList = "";
                foreach (var item in data.disList)
                {

                    printDataEx.disList += "disList.name" + "\u001F" + item.name + "\u001E";
                    if (!string.IsNullOrEmpty(item.count))
                    {
                        printDataEx.disList += "disList.count" + "\u001F" + item.count + "\u001E";
                    }
                    printDataEx.disList += "disList.val" + "\u001F" + item.val + "\u001E";
                    printDataEx.disList += "\u001D";

                    if (item.name == RenriTecConfig.zh("优惠券优惠") && data.couponData != null)
                    {
                        foreach (var citem in data.couponData)
                        {
                            printDataEx.disList += "disList.name" + "\u001F  " + citem.couponName + "（x" + citem.couponCount + "）" + "\u001E";
                            printDataEx.disList += "disList.val" + "\u001F" + citem.totalDisAmt + "\u001E";
                            printDataEx.disList += "\u001D";
                        }
                    }
                }
            }
            if (data.extraFeeList != null && data.extraFeeList.Count > 0)
            {
                printDataEx.extraFeeIncludeIncome = "";
                foreach (var item in data.extraFeeList)
                {
                    printDataEx.extraFeeIncludeIncome += "extraFeeIncludeIncome.name" + "\u001F" + item.name + "\u001E";
                    if (item.name == " ")
                    {
                        printDataEx.extraFeeIncludeIncome += "extraFeeIncludeIncome.line" + "\u001F" + GetLineStr("-", width_p) + "\u001E";
                        printDataEx.extraFeeIncludeIncome += "\u001D";
                    }
                    else
                    {
                        printDataEx.extraFeeIncludeIncome += "extraFeeIncludeIncome.amt" + "\u001F" + item.amt + "\u001E";
                    }
                    printDataEx.extraFeeIncludeIncome += "\u001D";
                }
            }

            // The all-pay and real-pay breakdowns use the same two-field row shape, name and val.
            // Each is built only when its array has elements.
            if (data.allPayAmtList != null && data.allPayAmtList.Length > 0)
            {
                printDataEx.allPayAmtList = "";
                foreach (var item in data.allPayAmtList)
                {
                    printDataEx.allPayAmtList += "allPayAmtList.name" + "\u001F" + item.name + "\u001E";
                    printDataEx.allPayAmtList += "allPayAmtList.val" + "\u001F" + item.val + "\u001E";
                    printDataEx.allPayAmtList += "\u001D";
                }
            }
            if (data.realPayAmtList != null && data.realPayAmtList.Length > 0)
            {
                printDataEx.realPayAmtList = "";
                foreach (var item in data.realPayAmtList)
                {
                    printDataEx.realPayAmtList += "realPayAmtList.name" + "\u001F" + item.name + "\u001E";
                    printDataEx.realPayAmtList += "realPayAmtList.val" + "\u001F" + item.val + "\u001E";
                    printDataEx.realPayAmtList += "\u001D";
                }
            }
            if (data.freeGoodsList != null)
            {
                // A column-header row is inserted at index 0 of the caller's list. Because Insert
                // changes data.freeGoodsList itself, the header stays in the caller's object after
                // the call. The loop reads freeGoodsNumber and freeGoodsPrice, not goodsNumber and
                // totalGoodsPrice. This block runs for any non-null list, so an empty list still
                // produces a header-only section.
                data.freeGoodsList.Insert(0, new SaleGoodsInfo() { goodsName = RenriTecConfig.zh("商品名称"), goodsNumber = RenriTecConfig.zh("数量"), totalGoodsPrice = RenriTecConfig.zh("金额") });
                printDataEx.freeGoodsList = "";
                foreach (var item in data.freeGoodsList)
                {
                    printDataEx.freeGoodsList += "freeGoodsList.goodsName" + "\u001F" + item.goodsName + "\u001E";
                    printDataEx.freeGoodsList += "freeGoodsList.goodsNumber" + "\u001F" + item.freeGoodsNumber + "\u001E";
                    printDataEx.freeGoodsList += "freeGoodsList.totalGoodsPrice" + "\u001F" + item.freeGoodsPrice + "\u001E";
                    printDataEx.freeGoodsList += "\u001D";
                }
            }
            if (data.backGoodsList != null)
            {
                // Same pattern for returned goods. A header row is inserted into the caller's
                // backGoodsList, so even an empty, non-null list prints a header. The loop reads
                // backGoodsNumber and backGoodsPrice.
                data.backGoodsList.Insert(0, new SaleGoodsInfo() { goodsName = RenriTecConfig.zh("商品名称"), goodsNumber = RenriTecConfig.zh("数量"), totalGoodsPrice = RenriTecConfig.zh("金额") });
                printDataEx.backGoodsList = "";
                foreach (var item in data.backGoodsList)
                {
                    printDataEx.backGoodsList += "backGoodsList.goodsName" + "\u001F" + item.goodsName + "\u001E";
                    printDataEx.backGoodsList += "backGoodsList.goodsNumber" + "\u001F" + item.backGoodsNumber + "\u001E";
                    printDataEx.backGoodsList += "backGoodsList.totalGoodsPrice" + "\u001F" + item.backGoodsPrice + "\u001E";
                    printDataEx.backGoodsList += "\u001D";
                }
            }
            // Each group-payment type produces, in order: a bracketed header line fitted with
            // GetLineStr. Then, when a total exists and there is more than one detail, a subtotal
            // row and a blank GetLineStr line. Last comes one row per detail. For example, a type
            // with 3 details and totalAmt "30" gives 1 header, 1 subtotal, 1 blank line and 3
            // detail rows, 6 rows in all. With a single detail, the subtotal and blank line are
            // skipped, because the detail row already equals the total.
            if (data.groupPayTypeList != null && data.groupPayTypeList.Length > 0)
            {
                printDataEx.groupPayTypeList = "";
                foreach (var item in data.groupPayTypeList)
                {
                    printDataEx.groupPayTypeList += "groupPayTypeList.groupPayTypeName" + "\u001F" + GetLineStr("（" + item.groupPayTypeName + "）", width_p) + "\u001E";
                    printDataEx.groupPayTypeList += "\u001D";
                    // A subtotal needs a count or an amount. If both totalCount and totalAmt are
                    // null or empty, no subtotal is written, whatever the number of details.
                    if (!string.IsNullOrEmpty(item.totalCount) || !string.IsNullOrEmpty(item.totalAmt))
                    {
                        if (item.groupPayDetailList.Length > 1)
                        {
                            // The empty groupPayTypeName pair keeps the subtotal row in the same
                            // column layout as the header, with a blank first column.
                            printDataEx.groupPayTypeList += "groupPayTypeList.groupPayTypeName" + "\u001F\u001E";
                            printDataEx.groupPayTypeList += "groupPayTypeList.groupPayName" + "\u001F" + item.groupPayTypeName + RenriTecConfig.zh("合计") + "\u001E";
                            printDataEx.groupPayTypeList += "groupPayTypeList.totalDisNum" + "\u001F" + item.totalCount + "\u001E";
                            printDataEx.groupPayTypeList += "groupPayTypeList.totalActualAmt" + "\u001F" + item.totalAmt + "\u001E";
                            printDataEx.groupPayTypeList += "\u001D";

                            printDataEx.groupPayTypeList += "groupPayTypeList.groupPayTypeName" + "\u001F" + GetLineStr("", width_p) + "\u001E";
                            printDataEx.groupPayTypeList += "\u001D";
                        }
                    }
                    // Detail rows also start with an empty groupPayTypeName pair. The payment name
                    // therefore sits in the groupPayName column, aligned with the subtotal row.
                    foreach (var detnail in item.groupPayDetailList)
                    {
                        printDataEx.groupPayTypeList += "groupPayTypeList.groupPayTypeName" + "\u001F\u001E";
                        printDataEx.groupPayTypeList += "groupPayTypeList.groupPayName" + "\u001F" + detnail.groupPayName + "\u001E";
                        printDataEx.groupPayTypeList += "groupPayTypeList.totalDisNum" + "\u001F" + detnail.totalDisNum + "\u001E";
                        printDataEx.groupPayTypeList += "groupPayTypeList.totalActualAmt" + "\u001F" + detnail.totalActualAmt + "\u001E";
                        printDataEx.groupPayTypeList += "\u001D";
                    }
                }
            }
            // The gift total, recharge deposit and historical refund charge are copied only when
            // non-empty and when NumberConver.GetFloat reads them as greater than zero. Zero,
            // negative or empty values leave the target unassigned. For example, "0.00" is not
            // copied, while "5" is.
            if (!string.IsNullOrEmpty(data.giftTotalAmt) && NumberConver.GetFloat(data.giftTotalAmt) > 0)
            {
                printDataEx.giftTotalAmt = data.giftTotalAmt;
            }
            if (!string.IsNullOrEmpty(data.rechargeTotalCashPledge) && NumberConver.GetFloat(data.rechargeTotalCashPledge) > 0)
            {
                printDataEx.rechargeTotalCashPledge = data.rechargeTotalCashPledge;
            }
            if (!string.IsNullOrEmpty(data.historyRefundChargeAmt) && NumberConver.GetFloat(data.historyRefundChargeAmt) > 0)
            {
                printDataEx.historyRefundChargeAmt = data.historyRefundChargeAmt;
            }

            // Gross profit, login and logout time strings, other-payment figures and the overall
            // pay count are copied without filtering.
            printDataEx.grossProfit = data.grossProfit;
            printDataEx.loginTimeStr = data.loginTimeStr;
            printDataEx.logoutTimeStr = data.logoutTimeStr;
            printDataEx.otherPayAmt = data.otherPayAmt;
            printDataEx.otherPayCount = data.otherPayCount;
            printDataEx.otherPayRate = data.otherPayRate;
            printDataEx.payCount = data.payCount;
            // Each payment-list entry gives a main row of name, an optional count and amt. Then
            // rmk1 and rmk2, when non-empty, each become a separate row of their own. For example,
            // an entry with both remarks produces 3 rows.
            if (data.paylst != null && data.paylst.Length > 0)
            {
                printDataEx.paylst = "";
                foreach (var item in data.paylst)
                {
                    printDataEx.paylst += "paylst.name" + "\u001F" + item.name + "\u001E";
                    if (!string.IsNullOrEmpty(item.count))
                    {
                        printDataEx.paylst += "paylst.count" + "\u001F" + item.count + "\u001E";
                    }
                    printDataEx.paylst += "paylst.amt" + "\u001F" + item.amt + "\u001E";
                    printDataEx.paylst += "\u001D";
                    if (!string.IsNullOrEmpty(item.rmk1))
                    {
                        printDataEx.paylst += "paylst.rmk1" + "\u001F" + item.rmk1 + "\u001E";
                        printDataEx.paylst += "\u001D";
                    }
                    if (!string.IsNullOrEmpty(item.rmk2))
                    {
                        printDataEx.paylst += "paylst.rmk2" + "\u001F" + item.rmk2 + "\u001E";
                        printDataEx.paylst += "\u001D";
                    }
                }
            }

            // Recharge statistics rows are payName, an optional totalCount and totalAmt. No header
            // row is inserted here, unlike the purchase lists that follow.
            if (data.rechargeStatisList != null && data.rechargeStatisList.Length > 0)
            {
                printDataEx.rechargeStatisList = "";
                foreach (var item in data.rechargeStatisList)
                {
                    printDataEx.rechargeStatisList += "rechargeStatisList.payName" + "\u001F" + item.payName + "\u001E";
                    if (!string.IsNullOrEmpty(item.totalCount))
                    {
                        printDataEx.rechargeStatisList += "rechargeStatisList.totalCount" + "\u001F" + item.totalCount + "\u001E";
                    }
                    printDataEx.rechargeStatisList += "rechargeStatisList.totalAmt" + "\u001F" + item.totalAmt + "\u001E";
                    printDataEx.rechargeStatisList += "\u001D";
                }
            }
            // The member-level, coupon, blind-box, membership-card and gift-card purchase lists
            // all share this shape. A header row is inserted at index 0 of the caller's list, and
            // then each entry gives payName, an optional totalCount and totalAmt. The insert
            // happens only after the non-empty check, so an empty list prints nothing. For
            // example, 2 entries produce 3 rows.
            if (data.memberLevelBuyList != null && data.memberLevelBuyList.Count > 0)
            {
                data.memberLevelBuyList.Insert(0, new RechargeStatis() { payName = RenriTecConfig.zh("支付方式"), totalAmt = RenriTecConfig.zh("金额"), totalCount = RenriTecConfig.zh("笔数") });
                printDataEx.memberLevelBuyList = "";
                foreach (var item in data.memberLevelBuyList)
                {
                    printDataEx.memberLevelBuyList += "memberLevelBuyList.payName" + "\u001F" + item.payName + "\u001E";
                    if (!string.IsNullOrEmpty(item.totalCount))
                    {
                        printDataEx.memberLevelBuyList += "memberLevelBuyList.totalCount" + "\u001F" + item.totalCount + "\u001E";
                    }
                    printDataEx.memberLevelBuyList += "memberLevelBuyList.totalAmt" + "\u001F" + item.totalAmt + "\u001E";
                    printDataEx.memberLevelBuyList += "\u001D";
                }
            }
            if (data.couponBuyList != null && data.couponBuyList.Count > 0)
            {
                // Coupon purchases: the header row is inserted into the caller's couponBuyList
                // before the rows are serialized.
                data.couponBuyList.Insert(0, new RechargeStatis() { payName = RenriTecConfig.zh("支付方式"), totalAmt = RenriTecConfig.zh("金额"), totalCount = RenriTecConfig.zh("笔数") });
                printDataEx.couponBuyList = "";
                foreach (var item in data.couponBuyList)
                {
                    printDataEx.couponBuyList += "couponBuyList.payName" + "\u001F" + item.payName + "\u001E";
                    if (!string.IsNullOrEmpty(item.totalCount))
                    {
                        printDataEx.couponBuyList += "couponBuyList.totalCount" + "\u001F" + item.totalCount + "\u001E";
                    }
                    printDataEx.couponBuyList += "couponBuyList.totalAmt" + "\u001F" + item.totalAmt + "\u001E";
                    printDataEx.couponBuyList += "\u001D";
                }
            }
            if (data.blindBoxBuyList != null && data.blindBoxBuyList.Count > 0)
            {
                // Blind-box purchases follow the same pattern, with the header inserted into the
                // caller's list.
                data.blindBoxBuyList.Insert(0, new RechargeStatis() { payName = RenriTecConfig.zh("支付方式"), totalAmt = RenriTecConfig.zh("金额"), totalCount = RenriTecConfig.zh("笔数") });
                printDataEx.blindBoxBuyList = "";
                foreach (var item in data.blindBoxBuyList)
                {
                    printDataEx.blindBoxBuyList += "blindBoxBuyList.payName" + "\u001F" + item.payName + "\u001E";
                    if (!string.IsNullOrEmpty(item.totalCount))
                    {
                        printDataEx.blindBoxBuyList += "blindBoxBuyList.totalCount" + "\u001F" + item.totalCount + "\u001E";
                    }
                    printDataEx.blindBoxBuyList += "blindBoxBuyList.totalAmt" + "\u001F" + item.totalAmt + "\u001E";
                    printDataEx.blindBoxBuyList += "\u001D";
                }
            }
            if (data.membershipCardBuyList != null && data.membershipCardBuyList.Count > 0)
            {
                // Membership-card purchases follow the same pattern, with the header inserted into
                // the caller's list.
                data.membershipCardBuyList.Insert(0, new RechargeStatis() { payName = RenriTecConfig.zh("支付方式"), totalAmt = RenriTecConfig.zh("金额"), totalCount = RenriTecConfig.zh("笔数") });
                printDataEx.membershipCardBuyList = "";
                foreach (var item in data.membershipCardBuyList)
                {
                    printDataEx.membershipCardBuyList += "membershipCardBuyList.payName" + "\u001F" + item.payName + "\u001E";
                    if (!string.IsNullOrEmpty(item.totalCount))
                    {
                        printDataEx.membershipCardBuyList += "membershipCardBuyList.totalCount" + "\u001F" + item.totalCount + "\u001E";
                    }
                    printDataEx.membershipCardBuyList += "membershipCardBuyList.totalAmt" + "\u001F" + item.totalAmt + "\u001E";
                    printDataEx.membershipCardBuyList += "\u001D";
                }
            }
            if (data.giftCardBuyList != null && data.giftCardBuyList.Count > 0)
            {
                // Gift-card purchases follow the same pattern, with the header inserted into the
                // caller's list.
                data.giftCardBuyList.Insert(0, new RechargeStatis() { payName = RenriTecConfig.zh("支付方式"), totalAmt = RenriTecConfig.zh("金额"), totalCount = RenriTecConfig.zh("笔数") });
                printDataEx.giftCardBuyList = "";
                foreach (var item in data.giftCardBuyList)
                {
                    printDataEx.giftCardBuyList += "giftCardBuyList.payName" + "\u001F" + item.payName + "\u001E";
                    if (!string.IsNullOrEmpty(item.totalCount))
                    {
                        printDataEx.giftCardBuyList += "giftCardBuyList.totalCount" + "\u001F" + item.totalCount + "\u001E";
                    }
                    printDataEx.giftCardBuyList += "giftCardBuyList.totalAmt" + "\u001F" + item.totalAmt + "\u001E";
                    printDataEx.giftCardBuyList += "\u001D";
                }
            }
            // Deposit rows use the recharge-statistics shape, but no header row is inserted.
            if (data.cashPledgeList != null && data.cashPledgeList.Length > 0)
            {
                printDataEx.cashPledgeList = "";
                foreach (var item in data.cashPledgeList)
                {
                    printDataEx.cashPledgeList += "cashPledgeList.payName" + "\u001F" + item.payName + "\u001E";
                    if (!string.IsNullOrEmpty(item.totalCount))
                    {
                        printDataEx.cashPledgeList += "cashPledgeList.totalCount" + "\u001F" + item.totalCount + "\u001E";
                    }
                    printDataEx.cashPledgeList += "cashPledgeList.totalAmt" + "\u001F" + item.totalAmt + "\u001E";
                    printDataEx.cashPledgeList += "\u001D";
                }
            }
            // The goods section is entered only when goodsTypeList has elements. Even then, its
            // content comes from the first non-empty source among saleGoodsTypeList, goodsList and
            // goodsTypeList. The two goods-list totals are copied only on this path.
            if (data.goodsTypeList != null && data.goodsTypeList.Length > 0)
            {
                printDataEx.goodsListTtotalSaleAmt = data.goodsListTtotalSaleAmt;
                printDataEx.goodsListTotalNumber = data.goodsListTotalNumber;
                printDataEx.goodsTypeList = "";
                // Category mode. Each category row shows its name inside 【】, followed by one row
                // per goods item, indented by eight spaces. Both amount columns are filled from
                // the same total, item.totalAmt for a category and totalGoodsPrice for goods. The
                // original-amount column therefore repeats the sale amount.
                if (data.saleGoodsTypeList.Any())
                {
                    foreach (var item in data.saleGoodsTypeList)
                    {
                        printDataEx.goodsTypeList += "goodsTypeList.typeName" + "\u001F【" + item.typeName + "】" + "\u001E";
                        printDataEx.goodsTypeList += "goodsTypeList.totalCount" + "\u001F" + item.totalCount + "\u001E";
                        printDataEx.goodsTypeList += "goodsTypeList.totalOriginalAmt" + "\u001F" + item.totalAmt + "\u001E";
                        printDataEx.goodsTypeList += "goodsTypeList.totalAmt" + "\u001F" + item.totalAmt + "\u001E";
                        printDataEx.goodsTypeList += "\u001D";
                        foreach (var single in item.goodsDataList)
                        {
                            printDataEx.goodsTypeList += "goodsTypeList.typeName" + "\u001F        " + single.goodsName + "\u001E";
                            printDataEx.goodsTypeList += "goodsTypeList.totalCount" + "\u001F" + single.goodsNumber + "\u001E";
                            printDataEx.goodsTypeList += "goodsTypeList.totalOriginalAmt" + "\u001F" + single.totalGoodsPrice + "\u001E";
                            printDataEx.goodsTypeList += "goodsTypeList.totalAmt" + "\u001F" + single.totalGoodsPrice + "\u001E";
                            printDataEx.goodsTypeList += "\u001D";
                        }
                    }
                }
                else
                {
                    // Flat goods mode. It uses the key goodsTypeList.goodsName, not typeName, so
                    // the template can show it in a different column from the category names.
                    if (data.goodsList.Any())
                    {
                        foreach (var item in data.goodsList)
                        {
                            printDataEx.goodsTypeList += "goodsTypeList.goodsName" + "\u001F" + item.goodsName + "\u001E";
                            printDataEx.goodsTypeList += "goodsTypeList.totalCount" + "\u001F" + item.goodsNumber + "\u001E";
                            printDataEx.goodsTypeList += "goodsTypeList.totalOriginalAmt" + "\u001F" + item.totalGoodsPrice + "\u001E";
                            printDataEx.goodsTypeList += "goodsTypeList.totalAmt" + "\u001F" + item.totalGoodsPrice + "\u001E";
                            printDataEx.goodsTypeList += "\u001D";
                        }
                    }
                    else
                    {
                        // Plain category mode. Only here are the separate totalOriginalAmt and
                        // totalAmt values from goodsTypeList used.
                        foreach (var item in data.goodsTypeList)
                        {
                            printDataEx.goodsTypeList += "goodsTypeList.typeName" + "\u001F" + item.typeName + "\u001E";
                            printDataEx.goodsTypeList += "goodsTypeList.totalCount" + "\u001F" + item.totalCount + "\u001E";
                            printDataEx.goodsTypeList += "goodsTypeList.totalOriginalAmt" + "\u001F" + item.totalOriginalAmt + "\u001E";
                            printDataEx.goodsTypeList += "goodsTypeList.totalAmt" + "\u001F" + item.totalAmt + "\u001E";
                            printDataEx.goodsTypeList += "\u001D";
                        }
                    }
                }
            }
            // The operator, hourly, times-card consume, times-card buy and goods-data lists each
            // become simple fixed-field rows. There is no optional field and no header row.
            if (data.orderOperInfoList != null && data.orderOperInfoList.Length > 0)
            {
                printDataEx.orderOperInfoList = "";
                foreach (var item in data.orderOperInfoList)
                {
                    printDataEx.orderOperInfoList += "orderOperInfoList.operName" + "\u001F" + item.operName + "\u001E";
                    printDataEx.orderOperInfoList += "orderOperInfoList.count" + "\u001F" + item.count + "\u001E";
                    printDataEx.orderOperInfoList += "orderOperInfoList.totalAmt" + "\u001F" + item.totalAmt + "\u001E";
                    printDataEx.orderOperInfoList += "\u001D";
                }
            }
            if (data.shiftHourInfoList != null && data.shiftHourInfoList.Length > 0)
            {
                printDataEx.shiftHourInfoList = "";
                foreach (var item in data.shiftHourInfoList)
                {
                    printDataEx.shiftHourInfoList += "shiftHourInfoList.hourString" + "\u001F" + item.hourString + "\u001E";
                    printDataEx.shiftHourInfoList += "shiftHourInfoList.totalCount" + "\u001F" + item.totalCount + "\u001E";
                    printDataEx.shiftHourInfoList += "shiftHourInfoList.totalNumber" + "\u001F" + item.totalNumber + "\u001E";
                    printDataEx.shiftHourInfoList += "shiftHourInfoList.totalAmt" + "\u001F" + item.totalAmt + "\u001E";
                    printDataEx.shiftHourInfoList += "\u001D";
                }
            }
            if (data.timesCardConsumeList != null && data.timesCardConsumeList.Length > 0)
            {
                printDataEx.timesCardConsumeList = "";
                foreach (var item in data.timesCardConsumeList)
                {
                    printDataEx.timesCardConsumeList += "timesCardConsumeList.cardName" + "\u001F" + item.cardName + "\u001E";
                    printDataEx.timesCardConsumeList += "timesCardConsumeList.tradeCount" + "\u001F" + item.tradeCount + "\u001E";
                    printDataEx.timesCardConsumeList += "timesCardConsumeList.tradeAmt" + "\u001F" + item.tradeAmt + "\u001E";
                    printDataEx.timesCardConsumeList += "\u001D";
                }
            }
            if (data.timesCardBuyList != null && data.timesCardBuyList.Length > 0)
            {
                printDataEx.timesCardBuyList = "";
                foreach (var item in data.timesCardBuyList)
                {
                    printDataEx.timesCardBuyList += "timesCardBuyList.cardName" + "\u001F" + item.cardName + "\u001E";
                    printDataEx.timesCardBuyList += "timesCardBuyList.tradeCount" + "\u001F" + item.tradeCount + "\u001E";
                    printDataEx.timesCardBuyList += "timesCardBuyList.tradeAmt" + "\u001F" + item.tradeAmt + "\u001E";
                    printDataEx.timesCardBuyList += "\u001D";
                }
            }
            if (data.goodsDataList != null && data.goodsDataList.Length > 0)
            {
                printDataEx.goodsDataList = "";
                foreach (var item in data.goodsDataList)
                {
                    printDataEx.goodsDataList += "goodsDataList.goodsName" + "\u001F" + item.goodsName + "\u001E";
                    printDataEx.goodsDataList += "goodsDataList.goodsNumber" + "\u001F" + item.goodsNumber + "\u001E";
                    printDataEx.goodsDataList += "goodsDataList.totalGoodsPrice" + "\u001F" + item.totalGoodsPrice + "\u001E";
                    printDataEx.goodsDataList += "\u001D";
                }
            }
            // The tax list gets its header row inserted into the caller's taxInfoList before the
            // loop, after the non-empty check. That way the header is the first row serialized.
            if (data.taxInfoList != null && data.taxInfoList.Count > 0)
            {
                printDataEx.taxInfoList = "";
                data.taxInfoList.Insert(0, new TaxInfoItem() { taxTypeName = RenriTecConfig.zh("税费名称"), taxCount = RenriTecConfig.zh("数量"), totalTaxAmount = RenriTecConfig.zh("税费") });
                foreach (var item in data.taxInfoList)
                {
                    printDataEx.taxInfoList += "taxInfoList.taxTypeName" + "\u001F" + item.taxTypeName + "\u001E";
                    printDataEx.taxInfoList += "taxInfoList.taxCount" + "\u001F" + item.taxCount + "\u001E";
                    printDataEx.taxInfoList += "taxInfoList.totalTaxAmount" + "\u001F" + item.totalTaxAmount + "\u001E";
                    printDataEx.taxInfoList += "\u001D";
                }
            }

            // The recharge count and amount are treated as a pair. Both are first passed through
            // ConvertZeroToEmpty. If either result is not "", both raw values are put back, so the
            // printout shows both or neither. For example, if the count converts to "" but the
            // amount does not, the raw count is printed next to the amount.
            printDataEx.rechargeTotalCount = LogoutPrintDataEx.ConvertZeroToEmpty(data.rechargeTotalCount);
            printDataEx.rechargeTotalAmt = LogoutPrintDataEx.ConvertZeroToEmpty(data.rechargeTotalAmt);
            if (printDataEx.rechargeTotalCount != "" || printDataEx.rechargeTotalAmt != "")
            {
                printDataEx.rechargeTotalAmt = data.rechargeTotalAmt;
                printDataEx.rechargeTotalCount = data.rechargeTotalCount;
            }
            // The refund count and amount use the same both-or-neither pairing as the recharge
            // pair above.
            printDataEx.refundCount = LogoutPrintDataEx.ConvertZeroToEmpty(data.refundCount);
            printDataEx.refundAmt = LogoutPrintDataEx.ConvertZeroToEmpty(data.refundAmt);
            if (printDataEx.refundCount != "" || printDataEx.refundAmt != "")
            {
                printDataEx.refundAmt = data.refundAmt;
                printDataEx.refundCount = data.refundCount;
            }

            // The remaining totals are copied as they are, except for totalYhAmt, the times-card
            // total and the member-level total. Those three go through ConvertZeroToEmpty.
            printDataEx.shopName = data.shopName;
            printDataEx.totalAmt = data.totalAmt;
            printDataEx.totalCount = data.totalCount;
            printDataEx.totalOrderDisAmt = data.totalOrderDisAmt;
            printDataEx.totalRate = data.totalRate;
            printDataEx.totalYhAmt = LogoutPrintDataEx.ConvertZeroToEmpty(data.totalYhAmt);
            printDataEx.wechatAmt = data.wechatAmt;
            printDataEx.wechatCount = data.wechatCount;
            printDataEx.wechatRate = data.wechatRate;
            printDataEx.yfkAmt = data.yfkAmt;
            printDataEx.yfkCount = data.yfkCount;
            printDataEx.yfkRate = data.yfkRate;
            printDataEx.accountAmt = data.accountAmt;
            printDataEx.accountCount = data.accountCount;
            printDataEx.printFreeGoodsNumber = data.printFreeGoodsNumber;
            printDataEx.printFreeGoodsPrice = data.printFreeGoodsPrice;
            printDataEx.printBackGoodsNumber = data.printBackGoodsNumber;
            printDataEx.printBackGoodsPrice = data.printBackGoodsPrice;
            printDataEx.oilCardTotalAmt = data.oilCardTotalAmt;
            printDataEx.timesCardTotalAmt = LogoutPrintDataEx.ConvertZeroToEmpty(data.timesCardTotalAmt);
            printDataEx.memberLevelTotalAmt = LogoutPrintDataEx.ConvertZeroToEmpty(data.memberLevelTotalAmt);
            // A non-empty member-level total gets the count appended in brackets, with
            // RenriTecConfig.zh supplying the closing text. For example, amount "50" with count
            // "2" becomes "50(2" followed by that text.
            if (!string.IsNullOrEmpty(printDataEx.memberLevelTotalAmt))
            {
                printDataEx.memberLevelTotalAmt = printDataEx.memberLevelTotalAmt + "(" + data.memberLevelTotalCount + RenriTecConfig.zh("笔)");
            }

            // The channel and the query time type are joined with "|" into one field. For example,
            // "A" and "B" give "A|B". If either is null, that side is simply empty.
            printDataEx.dataChannel = data.dataChannel + "|" + data.queryTimeType;
            printDataEx.chargeOffDisAmt = data.chargeOffDisAmt;
            printDataEx.totalCashPledgeAmt = data.totalCashPledgeAmt;
            printDataEx.allCashPledgeAmt = data.allCashPledgeAmt;

            // Only order channels whose channelType starts with "TAKEOUT_" are printed here. A
            // channel is also skipped when its totalCount is exactly the string "0". This is a
            // string comparison, so a value like "0.0" still passes.
            if (data.orderChannelList != null && data.orderChannelList.Length > 0)
            {
                printDataEx.takeOutList = "";
                foreach (var item in data.orderChannelList)
                {
                    if (item.channelType.StartsWith("TAKEOUT_") && item.totalCount != "0")
                    {
                        // TakeOutItem is only a holder that renames the channel's fields before
                        // they are written. It is not stored on printDataEx.
                        TakeOutItem takeItem = new TakeOutItem();
                        takeItem.avgAmt = item.avgOrderAmt;
                        takeItem.totalYhAmt = item.totalDiscountAmt;
                        takeItem.totalCount = item.totalCount;
                        takeItem.totalOrderDisAmt = item.totalOrderDisAmt;
                        takeItem.totalAmt = item.totalReceivedAmt;
                        takeItem.name = item.channelName;

                        printDataEx.takeOutList += "takeOutList.name" + "\u001F" + GetLineStr(takeItem.name, width_p) + "\u001E\u001D";
                        printDataEx.takeOutList += "\u001D";
                        printDataEx.takeOutList += "takeOutList.totalOrderDisAmt" + "\u001F" + GetTilteFromModels(printModelList, "takeOutList.totalOrderDisAmt", "takeOutList") + "：" + takeItem.totalOrderDisAmt + "\u001D";
                        printDataEx.takeOutList += "takeOutList.totalYhAmt" + "\u001F" + GetTilteFromModels(printModelList, "takeOutList.totalYhAmt", "takeOutList") + "：" + takeItem.totalYhAmt + "\u001D";
                        printDataEx.takeOutList += "takeOutList.totalAmt" + "\u001F" + GetTilteFromModels(printModelList, "takeOutList.totalAmt", "takeOutList") + "：" + takeItem.totalAmt + "\u001D";
                        printDataEx.takeOutList += "takeOutList.avgAmt" + "\u001F" + GetTilteFromModels(printModelList, "takeOutList.avgAmt", "takeOutList") + "：" + takeItem.avgAmt + "\u001D";
                        printDataEx.takeOutList += "takeOutList.totalCount" + "\u001F" + GetTilteFromModels(printModelList, "takeOutList.totalCount", "takeOutList") + "：" + takeItem.totalCount + "\u001D";
                    }
                }
            }

            // Every section has been written by this point. Any section whose source was null or
            // empty, or that was filtered out above, was never assigned and keeps its default.
            return printDataEx;
        }

    }
}
