/*
 * Converts a ReceiptPrintData order into a ReceiptPrintDataEx whose fields a receipt template
 * fills, using the list of PrintModel template entries to decide what is shown, hidden, relabelled
 * or masked. Most list fields are built as flat strings in which "\x1F" separates a field key from
 * its value, "\x1E" ends a field and "\x1D" ends a row. The method also changes the passed data in
 * place: it trims detailList, recomputes goodsNumbers, and rewrites takeOutMark, drawInvoiceUrl,
 * orderDisAmt and tax item texts. Calling it twice on the same data object therefore does not give
 * the same result. Steps that read detailList, such as the box-fee lookup, must stay ahead of the
 * steps that remove rows from it.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using Newtonsoft.Json;
using CashRegisterApp.PrintModelService.Components.PrintData;
using System.Windows.Forms;
using ZXing.Common;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Entity;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {
        #region 打印模板格式化

        /// <summary>
        /// 小票打印模板格式化
        /// </summary>
        public ReceiptPrintDataEx ReceiptDataTrans(ReceiptPrintData data, int width_p, List<PrintModel> printModels, string srcValue = "")
        {
            // Plain header fields are copied first; later steps may overwrite titleDesc,
            // thirdOrderNo, mealCode and lunchBoxFee on the result.
            ReceiptPrintDataEx printData = new ReceiptPrintDataEx();
            printData.receiptLogo = data.receiptLogo;
            printData.thirdOrderNo = data.thirdOrderNo;
            printData.shopName = data.shopName;
            printData.email = data.email;
            printData.titleDesc = data.titleDesc;
            printData.printCountDesc = data.printCountDesc;

            // An empty or null title falls back to the fixed default title literal, so the title
            // field is never left empty.
            if (string.IsNullOrEmpty(printData.titleDesc))
            {
                printData.titleDesc = "结账单";
            }

            // The order-number image field takes the raw orderNo; the text orderNo is set
            // separately further down.
            printData.orderNoImage = data.orderNo;
            printData.mealCode = data.mealCode;
            printData.termName = data.termName;
            if (!string.IsNullOrEmpty(data.areaName))
            {
                printData.areaName = data.areaName;
            }

            // The extended meal code is shown when a "mealCodeEx" model exists with Show set, or
            // when no such model exists in a non-empty template list. With a null or empty
            // template list the flag stays false.
            var isShowMealCodeExModel = false;
            if (printModels != null && printModels.Count > 0)
            {
                var mealCodeExModel = printModels.Find(o => o.Id == "mealCodeEx");
                if (mealCodeExModel != null && mealCodeExModel.Show)
                {
                    isShowMealCodeExModel = true;
                }

                if (mealCodeExModel == null)
                {
                    isShowMealCodeExModel = true;
                }
            }
            // When the extended meal code is not shown and a terminal name is present, the meal
            // code is blanked. This also blanks the mealCode02 value copied near the end for
            // takeout orders.
            if (!isShowMealCodeExModel && !string.IsNullOrEmpty(data.termName))
            {
                printData.mealCode = "";
            }
            if (!string.IsNullOrEmpty(data.takeOutNoDesc))
            {
                // A takeout number description, with its label prefix removed, takes precedence
                // over the thirdOrderNo copied above.
                printData.thirdOrderNo = data.takeOutNoDesc.Replace("外卖订单号：", "");
            }

            if (!string.IsNullOrEmpty(printData.thirdOrderNo))
            {
                // The third-party order image is filled only when a third-party number exists,
                // from either source.
                printData.thirdOrderNoImage = printData.thirdOrderNo;
            }

            // This lookup, unlike the one at the top, has no null check on printModels, so the
            // method needs a non-null template list from here on.
            var lunchBoxFeeModel = printModels.FirstOrDefault(x => x.Id == "lunchBoxFee");
            //外卖订单，小票餐盒为空时，将餐盒金额带入
            if (data.orderType == "02" && string.IsNullOrEmpty(data.lunchBoxFee))
            {
                // For takeout orders ("02") with no box fee given, the price of the first box-fee
                // row (normal or refund-prefixed name) becomes the box fee. This must run before
                // the rows are removed below. A later step only overwrites it when
                // data.lunchBoxFee is non-empty, so the value survives.
                var lunchBoxFee = data.detailList.FirstOrDefault(x => x.mainGoodsName == "餐盒费" || x.mainGoodsName == "(退)餐盒费");
                if (lunchBoxFee != null)
                {
                    printData.lunchBoxFee = lunchBoxFee.cashierDisPrice;
                }
            }

            //设定不打印餐盒模块或外卖订单时，从明细及数量中去除餐盒费
            if ((lunchBoxFeeModel != null && lunchBoxFeeModel.Show == false) || data.orderType == "02")

            {
                // Box-fee rows are removed from the detail list when the template hides the box
                // fee or the order is takeout. Their quantities are subtracted from the overall
                // item count.
                var tmplist = data.detailList.ToList();
                // Row quantities that fail to parse as float count as 0. Example: two box-fee rows
                // with goodsNumber "1" and "2" give delSum 3.
                var delSum = tmplist.Where(x => x.mainGoodsName == "餐盒费" || x.mainGoodsName == "(退)餐盒费").Sum(x => { float fTmp = 0.0f; if (float.TryParse(x.goodsNumber, out fTmp)) return fTmp; return 0.0f; });
                tmplist.RemoveAll(x => x.mainGoodsName == "餐盒费" || x.mainGoodsName == "(退)餐盒费");
                data.detailList = tmplist.ToArray();

                float fDataSum = 0.0f;
                // An unparsable goodsNumbers is treated as 0. Continuing the example, "5" minus 3
                // gives 2, stored back as the string "2".
                float.TryParse(data.goodsNumbers, out fDataSum);

                fDataSum -= delSum;

                data.goodsNumbers = fDataSum.ToString();
            }

            var takeOutMarkModel = printModels.FirstOrDefault(x => x.Id == "takeOutMark");
            //外卖订单，备注模块标题含"["时，去除整单备注前缀
            if (data.orderType == "02" && takeOutMarkModel != null && takeOutMarkModel.ShowTxt.Contains("[")
                && takeOutMarkModel.ShowTxt.IndexOf('[') > 0 && !string.IsNullOrEmpty(data.takeOutMark))
            {
                // For takeout orders, the whole-order remark prefix is stripped only when the
                // "takeOutMark" model title contains '[' at some position after its first
                // character.
                data.takeOutMark = data.takeOutMark.Replace("整单备注:", "");
            }

            printData.orderNo = data.orderNo;
            printData.cashierId = data.cashierId;
            printData.sellerName = data.sellerName;
            printData.openerName = data.openerName;
            printData.payCashierName = data.payCashierName;
            // A guest count of zero or less prints as a single space rather than a number.
            printData.guestsCount = data.guestsCount <= 0 ? " " : data.guestsCount.ToString();
            printData.goodsNumbers = data.goodsNumbers.ToString();
            // The pay time is printed when the caller forces it with showPayTm, or when the order
            // state is none of "00", "01", "88" and "99".
            if (data.showPayTm || !(new string[] { "00", "01", "88", "99" }).Contains(data.orderState))
            {
                printData.payTm = data.payTm;
            }
            printData.crtTm = data.crtTm;
            if (!string.IsNullOrEmpty(data.refundTm))
            {
                // State "00" selects the cancellation label and any other state the refund label;
                // the same rule picks the reason label below.
                printData.refundTm = (data.orderState.Equals("00") ? "取消时间：" : "退款时间：") + data.refundTm;
            }
            if (!string.IsNullOrEmpty(data.orderCancelReason))
            {
                printData.orderCancelReason = (data.orderState.Equals("00") ? "取消原因：" : "退款原因：") + data.orderCancelReason;
            }
            // The meal-time text is chosen by precedence: mealTm with a label (takeout "02" gets
            // the delivery label, other types the pickup label), overridden by deliverTm, then by
            // mealTmEx. Example: with mealTm and mealTmEx both set, mealTmEx is printed
            // unlabelled.
            string mealTmStr = string.Empty;
            if (!string.IsNullOrEmpty(data.mealTm))
            {
                mealTmStr = (data.orderType == "02" ? "期望送达：" : "自取时间：") + data.mealTm;
            }
            if (!string.IsNullOrEmpty(data.deliverTm))
            {
                mealTmStr = data.deliverTm;
            }

            //若取餐结束时间存在则以取餐结束为准
            if (!string.IsNullOrEmpty(data.mealTmEx))
            {
                mealTmStr = data.mealTmEx;
            }

            //会员卡支付时，不打印发票连接
            if (data.cashType == "会员卡支付")
            {
                // Clearing the invoice link on the input data matters because drawInvoiceUrl is
                // copied from data to the result near the end.
                data.drawInvoiceUrl = "";
            }

            if (!string.IsNullOrEmpty(mealTmStr))
            {
                printData.mealTm = mealTmStr;
            }

            if (!string.IsNullOrEmpty(data.takeOutMark))
            {
                printData.takeOutMark = data.takeOutMark;
            }
            if (!string.IsNullOrEmpty(data.mergeTableMemo))
            {
                printData.mergeTableMemo = data.mergeTableMemo;
            }
            
            // Surcharge-type rows (packing, service and generic surcharge) are moved out of the
            // detail list into pList. pList is rendered later as the separate surcharge block, so
            // these rows never appear among the goods.
            List<PayInfo> pList = new List<PayInfo>();
            var surchargeType = new List<string> { "CUS_PACKING_FEE", "CUS_SERVICE_FEE", "CUS_SURCHARGE" };
            if (data.detailList != null && data.detailList.Length > 0)
            {
                var surchargeInfo = data.detailList.Where(x => surchargeType.Contains(x.detailType));
                if (surchargeInfo != null)
                {
                    foreach (var item in surchargeInfo)
                    {
                        PayInfo info = new PayInfo();
                        info.name = item.mainGoodsName;
                        info.value = item.cashierDisPrice;
                        pList.Add(info);
                    }
                    data.detailList = data.detailList.Where(x => !surchargeType.Contains(x.detailType)).ToArray();
                }

                // RefundSort is skipped for state "99"; every other state passes the data through
                // it before the detail text is built.
                if (data.orderState != "99")
                {
                    RefundSort(data);
                }

                // When the service-fee text is non-empty, CUS_SERFEE rows are dropped so the
                // detail text built below does not contain them. An empty result leaves those rows
                // in place.
                printData.cusSerFee = GetSerFeeBuDetailList(printModels, data.detailList).Trim();
                if (!string.IsNullOrEmpty(printData.cusSerFee))
                {
                    var tmplist = data.detailList.ToList();
                    tmplist.RemoveAll(x => x.detailType == "CUS_SERFEE");
                    data.detailList = tmplist.ToArray();
                }

                // Taxes follow the same rule: a non-empty tax text removes CUS_TAXFEE rows from
                // the detail list.
                printData.taxes = GetTaxesDetailList(printModels, data.detailList).Trim();
                if (!string.IsNullOrEmpty(printData.taxes))
                {
                    var tmplist = data.detailList.ToList();
                    tmplist.RemoveAll(x => x.detailType == "CUS_TAXFEE");
                    data.detailList = tmplist.ToArray();
                }

                // Both template and price adjustments run before GetDetailListPrintList, so the
                // detail text is built from the adjusted models and data.
                PrintModelsReCheckOldModels(printModels, width_p, srcValue);
                FixOriginalPrice(data, printModels);

                // printData.detailList is only set when the order has detail rows. Otherwise it
                // stays unset and may only receive the summary rows appended in the time-fee
                // sections below.
                printData.detailList = GetDetailListPrintList(data.detailList, width_p, printModels, data.orderType);
            }
            {
                // 根据模板调整
                // 税金
                PrintModel taxListModel = printModels.FirstOrDefault(x => x.Id == "taxList");
                // showTaxList becomes true only if at least one tax row is actually written.
                // Merely enabling the template model is not enough.
                bool showTaxList = false;
                if (taxListModel != null && taxListModel.Show)
                {
                    // 含税及不含税金额模块
                    {
                        // Each sub-option counts as on only when its sub-model exists and its Show
                        // is true; a missing sub-model yields null and is treated as off.
                        bool? showTaxIncludedLst = taxListModel.SubModels.FirstOrDefault(x => x.Id == "taxList.showTaxIncludedLst")?.Show;
                        bool? showTaxRate = taxListModel.SubModels.FirstOrDefault(x => x.Id == "taxList.showTaxRate")?.Show;
                        bool? showInTag = taxListModel.SubModels.FirstOrDefault(x => x.Id == "taxList.showInTag")?.Show;
                        if (showTaxIncludedLst.HasValue && showTaxIncludedLst.Value)
                        {
                            foreach (TaxItem taxItem in data.taxIncludedLst)
                            {
                                if (showTaxRate.HasValue && showTaxRate.Value && !string.IsNullOrEmpty(taxItem.taxRate))
                                {
                                    // The tax item objects from data are modified in place.
                                    // Example: name "VAT" with rate "6" becomes "VAT(6%)".
                                    taxItem.taxTypeName = taxItem.taxTypeName + "(" + taxItem.taxRate + "%)";
                                }
                                if (showInTag.HasValue && showInTag.Value)
                                {
                                    // Only tax-included amounts get the "*" marker; the excluded
                                    // list below never does.
                                    taxItem.taxAmount = "*" + taxItem.taxAmount;
                                }
                                printData.taxList += "taxList.name\x1F" + taxItem.taxTypeName + "\x1E";
                                printData.taxList += "taxList.value\x1F" + taxItem.taxAmount + "\x1E";
                                printData.taxList += "\x1D";
                                showTaxList = true;
                            }
                        }

                        bool? showTaxExcludedLst = taxListModel.SubModels.FirstOrDefault(x => x.Id == "taxList.showTaxExcludedLst")?.Show;
                        if (showTaxExcludedLst.HasValue && showTaxExcludedLst.Value)
                        {
                            foreach (TaxItem taxItem in data.taxExcludedLst)
                            {
                                if (showTaxRate.HasValue && showTaxRate.Value && !string.IsNullOrEmpty(taxItem.taxRate))
                                {
                                    taxItem.taxTypeName = taxItem.taxTypeName + "(" + taxItem.taxRate + "%)";
                                }
                                printData.taxList += "taxList.name\x1F" + taxItem.taxTypeName + "\x1E";
                                printData.taxList += "taxList.value\x1F" + taxItem.taxAmount + "\x1E";
                                printData.taxList += "\x1D";
                                showTaxList = true;
                            }
                        }
                    }
                }

                // Each surcharge collected earlier becomes one name/value row; an empty pList
                // leaves printData.surcharge unset.
                foreach (PayInfo p in pList)
                {
                    printData.surcharge += "surcharge.name\x1F" + p.name + "\x1E";
                    printData.surcharge += "surcharge.value\x1F" + p.value + "\x1E";
                    printData.surcharge += "\x1D";
                }

                // Service goods are rendered one labelled line per row, each ending "\x1E\x1D".
                // Totals of cashierDisAmt and totalAmt are summed over the duration and serve
                // parts of every item.
                if (data.servicesGoodsList != null && data.servicesGoodsList.Length > 0)
                {
                    long cashierDisTotalAmt = 0;
                    long totalAmt = 0;
                    foreach (TimeFeeInfo item in data.servicesGoodsList)
                    {
                        if (item.detailDurationData != null)
                        {
                            printData.servicesGoodsList += "servicesGoodsList.ruleName\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.ruleName") + "：" + item.detailDurationData.ruleName + "\x1E\x1D";
                            // Begin and end times keep only their first 16 characters, so each
                            // must be at least 16 characters long or Substring throws.
                            printData.servicesGoodsList += "servicesGoodsList.beginTime\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.beginTime") + "：" + item.detailDurationData.beginTime.Substring(0, 16) + "\x1E\x1D";
                            printData.servicesGoodsList += "servicesGoodsList.endTime\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.endTime") + "：" + item.detailDurationData.endTime.Substring(0, 16) + "\x1E\x1D";
                            printData.servicesGoodsList += "servicesGoodsList.totalMins\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.totalMins") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.totalMins) + "\x1E\x1D";
                            if (item.detailDurationData.pauseMins > 0)
                            {
                                printData.servicesGoodsList += "servicesGoodsList.pauseMins\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.pauseMins") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.pauseMins) + "\x1E\x1D";
                                printData.servicesGoodsList += "servicesGoodsList.actualMins\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.actualMins") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.actualMins) + "\x1E\x1D";
                            }
                            // Overtime lines appear only when the charge type is not "01" and
                            // overAmt is positive; the same test guards the actual and over amount
                            // lines below.
                            if (item.detailDurationData.chargeType != "01" && item.detailDurationData.overAmt > 0)
                            {
                                printData.servicesGoodsList += "servicesGoodsList.overMins\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.overMins") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.overMins) + "\x1E\x1D";
                            }
                            printData.servicesGoodsList += "servicesGoodsList.totalAmt\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.totalAmt") + "：" + FenToYuan(Convert.ToInt64(item.detailDurationData.totalAmt)) + "\x1E\x1D";
                            if (item.detailDurationData.chargeType != "01" && item.detailDurationData.overAmt > 0)
                            {
                                // The actual amount is totalAmt minus overAmt. Example: 1000 and
                                // 200 give 800 before FenToYuan formatting.
                                printData.servicesGoodsList += "servicesGoodsList.actualAmt\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.actualAmt") + "：" + FenToYuan((item.detailDurationData.totalAmt - item.detailDurationData.overAmt)) + "\x1E\x1D";
                                printData.servicesGoodsList += "servicesGoodsList.overAmt\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.overAmt") + "：" + FenToYuan(item.detailDurationData.overAmt) + "\x1E\x1D";
                            }
                            // A positive difference between the total and the cashier-discounted
                            // amount prints as a negative discount plus the discounted amount.
                            // Example: 1000 and 850 print FenToYuan(-150) and FenToYuan(850). A
                            // zero or negative difference prints neither line.
                            long discountAmt = item.detailDurationData.totalAmt - item.detailDurationData.cashierDisAmt;
                            if (discountAmt > 0)
                            {
                                printData.servicesGoodsList += "servicesGoodsList.discountAmt\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.discountAmt") + "：" + FenToYuan(-discountAmt) + "\x1E\x1D";
                                printData.servicesGoodsList += "servicesGoodsList.cashierDisAmt\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.cashierDisAmt") + "：" + FenToYuan(item.detailDurationData.cashierDisAmt) + "\x1E\x1D";
                            }
                            cashierDisTotalAmt += item.detailDurationData.cashierDisAmt;
                            totalAmt += item.detailDurationData.totalAmt;
                        }
                        if (item.detailServeData != null)
                        {
                            // Serve data contributes lines and totals only when actualMins is
                            // positive.
                            if (item.detailServeData.actualMins > 0)
                            {
                                printData.servicesGoodsList += "servicesGoodsList.serviceActualMins\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.serviceActualMins") + "：" + GetTimeFeeDescFromMins(item.detailServeData.actualMins) + "\x1E\x1D";
                                printData.servicesGoodsList += "servicesGoodsList.serviceTotalAmt\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.serviceTotalAmt") + "：" + FenToYuan(item.detailServeData.serviceAmt) + "\x1E\x1D";
                                long discountAmt = item.detailServeData.serviceAmt - item.detailServeData.cashierDisAmt;
                                if (discountAmt > 0)
                                {
                                    printData.servicesGoodsList += "servicesGoodsList.serviceDiscountAmt\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.serviceDiscountAmt") + "：" + FenToYuan(-discountAmt) + "\x1E\x1D";
                                    printData.servicesGoodsList += "servicesGoodsList.serviceCashierDisAmt\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.serviceCashierDisAmt") + "：" + FenToYuan(item.detailServeData.cashierDisAmt) + "\x1E\x1D";
                                }

                                cashierDisTotalAmt += item.detailServeData.cashierDisAmt;
                                totalAmt += item.detailServeData.serviceAmt;
                            }
                        }
                        if (!string.IsNullOrEmpty(item.dishCashierName))
                        {
                            printData.servicesGoodsList += "servicesGoodsList.dishCashierName\x1F" + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.dishCashierName") + "：" + item.dishCashierName + "\x1E\x1D";
                        }
                    }
                    // The services total is the sum of discounted amounts from both duration and
                    // serve parts.
                    printData.servicesGoodsAmt = FenToYuan(cashierDisTotalAmt);
                    // Without a "servicesGoodsList" template model, the totals are appended to the
                    // detail text as one summary row, using the detail list's keys.
                    if (printModels.Where(e => e.Id == "servicesGoodsList").Count() == 0)
                    {
                        printData.detailList += "detailList.goodsName\x1F计费金额\x1E";
                        printData.detailList += "detailList.goodsPrice\x1F" + FenToYuan(totalAmt) + "\x1E";
                        printData.detailList += "detailList.cashierDisPrice\x1F" + FenToYuan(cashierDisTotalAmt) + "\x1E";
                        printData.detailList += "\x1D";
                    }
                }

                // Time fees repeat the service-goods layout, with labels looked up under the
                // "timeFeeList" parent and an extra minimum-consumption line when that text is
                // non-empty.
                if (data.timeFeeList != null && data.timeFeeList.Length > 0)
                {
                    long cashierDisTotalAmt = 0;
                    long totalAmt = 0;
                    foreach (TimeFeeInfo item in data.timeFeeList)
                    {
                        if (item.detailDurationData != null)
                        {
                            printData.timeFeeList += "timeFeeList.ruleName\x1F" + GetTilteFromModels(printModels, "timeFeeList.ruleName", "timeFeeList") + "：" + item.detailDurationData.ruleName + "\x1E\x1D";
                            // As above, begin and end times must be at least 16 characters long
                            // for the Substring call.
                            printData.timeFeeList += "timeFeeList.beginTime\x1F" + GetTilteFromModels(printModels, "timeFeeList.beginTime", "timeFeeList") + "：" + item.detailDurationData.beginTime.Substring(0, 16) + "\x1E\x1D";
                            printData.timeFeeList += "timeFeeList.endTime\x1F" + GetTilteFromModels(printModels, "timeFeeList.endTime", "timeFeeList") + "：" + item.detailDurationData.endTime.Substring(0, 16) + "\x1E\x1D";
                            printData.timeFeeList += "timeFeeList.totalMins\x1F" + GetTilteFromModels(printModels, "timeFeeList.totalMins", "timeFeeList") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.totalMins) + "\x1E\x1D";
                            if (!string.IsNullOrEmpty(item.detailDurationData.MinimumConsumption))
                            {
                                printData.timeFeeList += "timeFeeList.minimumConsumption\x1F" + GetTilteFromModels(printModels, "timeFeeList.minimumConsumption", "timeFeeList") + "：" + item.detailDurationData.MinimumConsumption + "\x1E\x1D";
                            }

                            if (item.detailDurationData.pauseMins > 0)
                            {
                                printData.timeFeeList += "timeFeeList.pauseMins\x1F" + GetTilteFromModels(printModels, "timeFeeList.pauseMins", "timeFeeList") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.pauseMins) + "\x1E\x1D";
                                printData.timeFeeList += "timeFeeList.actualMins\x1F" + GetTilteFromModels(printModels, "timeFeeList.actualMins", "timeFeeList") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.actualMins) + "\x1E\x1D";
                            }

                            if (item.detailDurationData.chargeType != "01" && item.detailDurationData.overAmt > 0)
                            {
                                printData.timeFeeList += "timeFeeList.overMins\x1F" + GetTilteFromModels(printModels, "timeFeeList.overMins", "timeFeeList") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.overMins) + "\x1E\x1D";
                            }

                            printData.timeFeeList += "timeFeeList.totalAmt\x1F" + GetTilteFromModels(printModels, "timeFeeList.totalAmt", "timeFeeList") + "：" + FenToYuan(item.detailDurationData.totalAmt) + "\x1E\x1D";
                            if (item.detailDurationData.chargeType != "01" && item.detailDurationData.overAmt > 0)
                            {
                                printData.timeFeeList += "timeFeeList.actualAmt\x1F" + GetTilteFromModels(printModels, "timeFeeList.actualAmt", "timeFeeList") + "：" + FenToYuan(item.detailDurationData.totalAmt - item.detailDurationData.overAmt) + "\x1E\x1D";
                                printData.timeFeeList += "timeFeeList.overAmt\x1F" + GetTilteFromModels(printModels, "timeFeeList.overAmt", "timeFeeList") + "：" + FenToYuan(item.detailDurationData.overAmt) + "\x1E\x1D";
                            }
                            // Same discount rule as for service goods: only a positive total minus
                            // discounted amount prints the negative discount and the discounted
                            // amount.
                            long discountAmt = item.detailDurationData.totalAmt - item.detailDurationData.cashierDisAmt;
                            if (discountAmt > 0)
                            {
                                printData.timeFeeList += "timeFeeList.discountAmt\x1F" + GetTilteFromModels(printModels, "timeFeeList.discountAmt", "timeFeeList") + "：" + FenToYuan(-discountAmt) + "\x1E\x1D";
                                printData.timeFeeList += "timeFeeList.cashierDisAmt\x1F" + GetTilteFromModels(printModels, "timeFeeList.cashierDisAmt", "timeFeeList") + "：" + FenToYuan(item.detailDurationData.cashierDisAmt) + "\x1E\x1D";
                            }

                            cashierDisTotalAmt += item.detailDurationData.cashierDisAmt;
                            totalAmt += item.detailDurationData.totalAmt;
                        }
                        if (item.detailServeData != null)
                        {
                            if (item.detailServeData.actualMins > 0)
                            {
                                printData.timeFeeList += "timeFeeList.serviceActualMins\x1F" + GetTilteFromModels(printModels, "timeFeeList.serviceActualMins", "timeFeeList") + "：" + GetTimeFeeDescFromMins(item.detailServeData.actualMins) + "\x1E\x1D";
                                printData.timeFeeList += "timeFeeList.serviceTotalAmt\x1F" + GetTilteFromModels(printModels, "timeFeeList.serviceTotalAmt", "timeFeeList") + "：" + FenToYuan(item.detailServeData.serviceAmt) + "\x1E\x1D";
                                long discountAmt = item.detailServeData.serviceAmt - item.detailServeData.cashierDisAmt;
                                if (discountAmt > 0)
                                {
                                    printData.timeFeeList += "timeFeeList.serviceDiscountAmt\x1F" + GetTilteFromModels(printModels, "timeFeeList.serviceDiscountAmt", "timeFeeList") + "：" + FenToYuan(-discountAmt) + "\x1E\x1D";
                                    printData.timeFeeList += "timeFeeList.serviceCashierDisAmt\x1F" + GetTilteFromModels(printModels, "timeFeeList.serviceCashierDisAmt", "timeFeeList") + "：" + FenToYuan(item.detailServeData.cashierDisAmt) + "\x1E\x1D";
                                }
                                cashierDisTotalAmt += item.detailServeData.cashierDisAmt;
                                totalAmt += item.detailServeData.serviceAmt;
                            }
                        }

                    }
                    // The time-fee total sums the discounted amounts of duration and serve parts,
                    // like the services total.
                    printData.timeFeeAmt = FenToYuan(cashierDisTotalAmt);
                    // Without a "timeFeeList" model, the time-fee totals go into the detail text
                    // as a summary row. When both sections lack their models, two summary rows are
                    // appended.
                    if (printModels.Where(e => e.Id == "timeFeeList").Count() == 0)
                    {
                        printData.detailList += "detailList.goodsName\x1F计费金额\x1E";
                        printData.detailList += "detailList.goodsPrice\x1F" + FenToYuan(totalAmt) + "\x1E";
                        printData.detailList += "detailList.cashierDisPrice\x1F" + FenToYuan(cashierDisTotalAmt) + "\x1E";
                        printData.detailList += "\x1D";
                    }
                }

                if (!string.IsNullOrEmpty(data.takeOutPayAmt))
                {
                    printData.takeOutPayAmt = data.takeOutPayAmt;
                }

                // Only a non-empty input box fee replaces the value taken from the detail rows for
                // takeout orders.
                if (!string.IsNullOrEmpty(data.lunchBoxFee))
                {
                    printData.lunchBoxFee = data.lunchBoxFee;
                }

                if (!string.IsNullOrEmpty(data.macauTakeoutTipAmt))
                {
                    printData.macauTakeoutTipAmt = data.macauTakeoutTipAmt;
                }

                if (data.cashierDis != null && data.cashierDis.Length > 0)
                {

                    // Resetting to empty means that a non-empty discount array always yields a
                    // non-null field, even before any rows are appended.
                    printData.cashierDis = string.Empty;

                    var cashierDisAmtLst = data.cashierDis;

                    bool cashierDisShowList = false;
                    PrintModel dsAmtListModel = printModels.FirstOrDefault(x => x.Id == "cashierDisShowList");
                    if (dsAmtListModel != null && dsAmtListModel.Show)
                    {
                        cashierDisShowList = true;
                    }

                    foreach (var item in cashierDisAmtLst)
                    {
                        // With the "cashierDisShowList" model shown, a discount that has child
                        // entries is printed as its children instead of its own name and amount.
                        // Discounts without children, or all discounts when the model is off,
                        // print a single row.
                        if (cashierDisShowList && item.detailList != null && item.detailList.Count > 0)
                        {
                            foreach (var child in item.detailList)
                            {
                                printData.cashierDis += "cashierDis.name\x1F" + child.cashierDisName + "\x1E";
                                printData.cashierDis += "cashierDis.value\x1F" + child.cashierDisAmt + "\x1E";
                                printData.cashierDis += "\x1D";
                            }
                        }
                        else
                        {
                            printData.cashierDis += "cashierDis.name\x1F" + item.cashierDisName + "\x1E";
                            printData.cashierDis += "cashierDis.value\x1F" + item.cashierDisAmt + "\x1E";
                            printData.cashierDis += "\x1D";
                        }
                    }
                }

                if (showTaxList)
                {
                    // Once a tax list has been written, the order discount amount is blanked on
                    // the input data before the pay-info builders below read it.
                    data.orderDisAmt = "";
                }

                // The presence of any "orderDisAmt" model, shown or not, selects the newer
                // pay-info builder; otherwise the older one fills printData.
                if (printModels.Any(e => e.Id == "orderDisAmt"))
                {
                    ReceiptPrintSetPayInfoListNew(data, width_p, printModels, printData);
                }
                else
                {
                    ReceiptPrintSetPayInfoList(data, width_p, printModels, printData);
                }


                printData.takeOutAddress = data.takeOutAddress;
                printData.takeOutUserInfo = data.takeOutUserInfo;

                // For orders of type "01" with PhoneHide set to 1 on the "takeOutUserInfo" model,
                // the user info is replaced by the masked contact mobile. The first three
                // characters are kept, then "****", then everything from index 7. Example:
                // "ABCDEFGHIJK" becomes "ABC****HIJK". Both strings must be longer than seven
                // characters.
                if (!string.IsNullOrEmpty(data.contactMobile) && data.contactMobile.Length > 7 && data.orderType == "01" && !string.IsNullOrEmpty(printData.takeOutUserInfo) && printData.takeOutUserInfo.Length > 7)
                {
                    if (printModels.Where(e => e.Id == "takeOutUserInfo" && e.PhoneHide == 1).Count() > 0)
                    {
                        printData.takeOutUserInfo = data.contactMobile.Substring(0, 3) + "****" + data.contactMobile.Substring(7);
                    }
                }

                // Takeout masking works on the user info text itself rather than on contactMobile.
                if (data.orderType == "02" && !string.IsNullOrEmpty(printData.takeOutUserInfo))
                {
                    if (printModels.Where(e => e.Id == "takeOutUserInfo" && e.PhoneHide == 1).Count() > 0)
                    {
                        // Only the last space-separated token is treated as the phone and masked.
                        // The rebuilt text keeps just the first token, when there is more than
                        // one, and that phone.
                        string[] takeInfo = printData.takeOutUserInfo.Split(' ');
                        string phoneNo = takeInfo.LastOrDefault();
                        if (!string.IsNullOrEmpty(phoneNo) && phoneNo.Length > 7)
                        {
                            phoneNo = phoneNo.Substring(0, 3) + "****" + phoneNo.Substring(7);
                        }

                        // Middle tokens are dropped. Example: "Name Street ABCDEFGHIJK" becomes
                        // "Name ABC****HIJK".
                        printData.takeOutUserInfo = takeInfo.Length > 1 ? takeInfo[0] + " " + phoneNo : phoneNo;
                    }
                }

                #region 等外部调整字段
                printData.goodsAmt = data.goodsAmt;
                printData.goodsOriginalPrice = data.goodsOriginalPrice;
                printData.orderSelfDeliveryPoint = data.orderSelfDeliveryPoint;
                printData.address = data.address;
                printData.phone = data.phone;
                printData.drawInvoiceUrl = data.drawInvoiceUrl;
                printData.addUserPointUrl = data.addUserPointUrl;
                // A non-empty Context on the "qrcodeUrlNew" model replaces the order's own QR code
                // URL.
                var qrcodeUrlNewModel = printModels.FirstOrDefault(x => x.Id == "qrcodeUrlNew");
                if (qrcodeUrlNewModel != null && !string.IsNullOrEmpty(qrcodeUrlNewModel.Context))
                {
                    printData.qrcodeUrl = qrcodeUrlNewModel.Context;
                }
                else
                {
                    printData.qrcodeUrl = data.qrcodeUrl;
                }
                printData.payUrl = data.payUrl;
                // The print time defaults to the current local time in "yyyy-MM-dd HH:mm:ss" form,
                // unless the data supplies its own.
                printData.printTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                if (!string.IsNullOrEmpty(data.printTm))
                {
                    printData.printTm = data.printTm;
                }
                // orderType02 is "1" for takeout and empty otherwise, so the template can treat it
                // as a flag.
                printData.orderType02 = "02".Equals(data.orderType) ? "1" : "";
                // mealCode02 is filled only when the count of shown "mealCode" and "mealCode02"
                // models is not exactly two. For takeout it receives the meal code, possibly
                // already blanked above; for other order types it is empty.
                var mealCode02Cnt = printModels.Where(x => (x.Id == "mealCode" || x.Id == "mealCode02") && x.Show).Count();
                if (mealCode02Cnt != 2)
                {
                    printData.mealCode02 = "02".Equals(data.orderType) ? data.mealCode : "";
                }
                if (!string.IsNullOrEmpty(data.mealSerNo))
                {
                    printData.mealSerNo = data.mealSerNo;
                }
                printData.memberPriceDisAmt = data.memberPriceDisAmt;
                printData.fixedAmt = data.fixedAmt;
                printData.unFixedAmt = data.unFixedAmt;
                printData.takeOutNo = data.takeOutNo;
                printData.tableRemarks = data.tableRemarks;
                #endregion
            }
            // The result holds only the fields set above; anything skipped because its source was
            // empty keeps the default of a new ReceiptPrintDataEx.
            return printData;
        }
        #endregion
    }
}
