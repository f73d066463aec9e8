/*
 * Converts one raw receipt record into the print-ready ReceiptPrintDataEx for a receipt template,
 * steered by the template's list of PrintModel settings. Plain fields are copied or given
 * defaults. List sections such as taxes, surcharges, timed-service charges and cashier discounts
 * are flattened into strings: each field is a key, split1_ascii31, the value and split_ascii30,
 * and split_ascii29 closes a row. Line items pass through several helpers in a fixed order before
 * GetDetailListPrintList renders them. The input object is changed along the way, so a caller
 * should not expect its original values afterwards.
 */
using CashRegisterApp.Common.AppConfig;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {
        /// <summary>
        /// Returns a new ReceiptPrintDataEx. width_p is passed to PrintModelsReCheckOldModels,
        /// GetDetailListPrintList and the pay-info helpers, and srcValue only to
        /// PrintModelsReCheckOldModels. The method rewrites data.detailList, data.goodsNumbers,
        /// data.takeOutMark, data.drawInvoiceUrl and data.orderDisAmt. It also adds text to the
        /// taxTypeName and taxAmount of the tax items it prints, so a second call on the same data
        /// adds those marks again.
        /// </summary>
        public PrintData.ReceiptPrintDataEx ReceiptDataTrans(PrintData.ReceiptPrintData data, int width_p, List<PrintModel> printModels, string srcValue = "")
        {
            PrintData.ReceiptPrintDataEx result = new PrintData.ReceiptPrintDataEx();

            result.receiptLogo = data.receiptLogo;
            result.thirdOrderNo = data.thirdOrderNo;

            result.shopName = data.shopName;
            result.email = data.email;

            result.titleDesc = data.titleDesc;
            result.printCountDesc = data.printCountDesc;
            if (string.IsNullOrEmpty(result.titleDesc))
            {
                // An empty or null title falls back to a fixed text passed through
                // RenriTecConfig.zh.
                result.titleDesc = RenriTecConfig.zh("结账单");
            }

            // orderNoImage here and orderNo further down both receive data.orderNo, so the two
            // always match.
            result.orderNoImage = data.orderNo;
            result.mealCode = data.mealCode;
            result.termName = data.termName;
            // areaName is copied only when it is non-empty, so an empty source leaves the result's
            // default value in place.
            if (!(string.IsNullOrEmpty(data.areaName)))
            {
                result.areaName = data.areaName;
            }


            //1.如果 printModel中确定 mealCodeEx 要显示出来，将termName 设置为空；
            //2.如果没有 mealCodeEx配置
            bool isShowMealCodeEx = false;
            // With a null or empty model list the flag stays false. If a "mealCodeEx" model
            // exists, the flag follows its Show. If the list has models but none with that Id, the
            // flag becomes true. The meal code is blanked only when the flag is false and a
            // terminal name exists.
            if (printModels != null && printModels.Count > 0)
            {
                PrintModel m = printModels.Find(o => o.Id == "mealCodeEx");
                if (m != null && m.Show == true)
                {
                    isShowMealCodeEx = true;
                }
                if (m == null)
                {
                    isShowMealCodeEx = true;
                }
            }
            if (isShowMealCodeEx == false && (!(string.IsNullOrEmpty(data.termName))))
            {
                result.mealCode = "";
            }

            // A non-empty takeOutNoDesc takes precedence over thirdOrderNo. Its label text is
            // removed with Replace and the rest becomes the third-party number, so the label
            // followed by "A123" yields "A123". Replace removes every occurrence of the label, not
            // only a leading one.
            if ((!(string.IsNullOrEmpty(data.takeOutNoDesc))))
            {
                result.thirdOrderNo = data.takeOutNoDesc.Replace(RenriTecConfig.zh("外卖订单号："), "");
            }
            // thirdOrderNoImage mirrors the final thirdOrderNo, so it must be set after the
            // takeOutNoDesc override above.
            if (!(string.IsNullOrEmpty(result.thirdOrderNo)))
            {
                result.thirdOrderNoImage = result.thirdOrderNo;
            }

            //餐盒费，详情商品单独列出
            PrintModel printModel = printModels.FirstOrDefault(x => x.Id == "lunchBoxFee");
            // For takeout orders (orderType "02") with no lunchBoxFee supplied, the fee is taken
            // from the cashierDisPrice of the first lunch-box detail row, whether it has the
            // normal or the refunded name. This must run before the removal below deletes those
            // rows. A non-empty data.lunchBoxFee later overwrites this value.
            if (data.orderType == "02" && string.IsNullOrEmpty(data.lunchBoxFee))
            {
                PrintData.GoodPrintInfo gp_ = data.detailList.FirstOrDefault(x => x.mainGoodsName == RenriTecConfig.zh("餐盒费") || x.mainGoodsName == RenriTecConfig.zh("(退)餐盒费"));
                if (gp_ != null)
                {
                    result.lunchBoxFee = gp_.cashierDisPrice;
                }
            }
            // Lunch-box rows leave the item list when the "lunchBoxFee" model exists and is
            // hidden, and always for takeout orders. Because && binds tighter than ||, the takeout
            // case ignores the model. The removed quantities are subtracted from the goods count:
            // goodsNumbers "5" with box rows of quantity "1" and "2" gives boxNum 3 and
            // goodsNumbers "2". Unparsable quantities count as 0, and an unparsable goodsNumbers
            // starts from 0.
            if ((printModel != null && !printModel.Show || data.orderType == "02"))
            {
                List<PrintData.GoodPrintInfo> lst = data.detailList.ToList();
                float boxNum = lst.Where(x => x.mainGoodsName == RenriTecConfig.zh("餐盒费") || x.mainGoodsName == RenriTecConfig.zh("(退)餐盒费")).Sum(x => (float.TryParse(x.goodsNumber, out float i)) ? i : 0);//商品数量也需要统计在内
                lst.RemoveAll(x => x.mainGoodsName == RenriTecConfig.zh("餐盒费") || x.mainGoodsName == RenriTecConfig.zh("(退)餐盒费"));
                data.detailList = lst.ToArray();

                //商品数量也需要统计在内

                float.TryParse(data.goodsNumbers, out float y);
                y -= boxNum;
                data.goodsNumbers = y.ToString();
            }

            //外卖类型的是取消打印。外卖类型的单子，打印备注不需要加上备注
            PrintModel pmTakeOutMark = printModels.FirstOrDefault(x => x.Id == "takeOutMark");
            // The remark prefix is stripped only for takeout orders whose "takeOutMark" model text
            // has '[' at a position after the first character. The replacement removes every
            // occurrence of that prefix text.
            if (data.orderType == "02" && pmTakeOutMark != null && pmTakeOutMark.ShowTxt.Contains("[") && (pmTakeOutMark.ShowTxt.IndexOf('[') > 0) && !string.IsNullOrEmpty(data.takeOutMark))
            {
                data.takeOutMark = data.takeOutMark.Replace(RenriTecConfig.zh("整单备注:"), "");
            }

            result.orderNo = data.orderNo;
            result.cashierId = data.cashierId;

            result.sellerName = data.sellerName;
            result.openerName = data.openerName;
            result.payCashierName = data.payCashierName;

            // Any value below 1, negative ones included, becomes a single space; 3 becomes "3".
            result.guestsCount = data.guestsCount < 1 ? " " : data.guestsCount.ToString();    //就餐人数，如果为0，则赋值为空，避免序列化时忽略该属性

            result.goodsNumbers = data.goodsNumbers.ToString();

            //showPayTm 为真，或订单状态不在 00/01/88/99 中时，打印支付时间
            if (data.showPayTm || (!(new string[] { "00", "01", "88", "99" }.Contains(data.orderState))))
            {
                // Otherwise payTm stays unset on the result.
                result.payTm = data.payTm;
            }

            result.crtTm = data.crtTm;
            if ((!(string.IsNullOrEmpty(data.refundTm))))
            {
                // orderState "00" picks the cancellation labels for both the time and the reason;
                // any other state picks the refund labels. The label is prefixed to the raw value.
                result.refundTm = (data.orderState.Equals("00") ? RenriTecConfig.zh("取消时间：") : RenriTecConfig.zh("退款时间：")) + data.refundTm;
            }
            if ((!(string.IsNullOrEmpty(data.orderCancelReason))))
            {
                result.orderCancelReason = (data.orderState.Equals("00") ? RenriTecConfig.zh("取消原因：") : RenriTecConfig.zh("退款原因：")) + data.orderCancelReason;
            }

            // The meal time follows a precedence: mealTmEx beats deliverTm, which beats mealTm.
            // Only mealTm gets a label, chosen by whether the order is takeout. For example,
            // mealTm "12:30" prints a label plus "12:30", but any non-empty deliverTm replaces
            // that whole text unchanged.
            string str_mealtm = string.Empty;
            if ((!(string.IsNullOrEmpty(data.mealTm))))
            {
                str_mealtm = (data.orderType == "02" ? RenriTecConfig.zh("期望送达：") : RenriTecConfig.zh("自取时间：")) + data.mealTm;
            }
            if ((!(string.IsNullOrEmpty(data.deliverTm))))
            {
                str_mealtm = data.deliverTm;
            }
            if ((!(string.IsNullOrEmpty(data.mealTmEx))))
            {
                str_mealtm = data.mealTmEx;
            }
            // This clears the source field that is copied to result.drawInvoiceUrl further down,
            // so it must stay before that copy.
            if (data.cashType == RenriTecConfig.zh("会员卡支付"))
            {
                data.drawInvoiceUrl = ""; //会员卡支付不打印发票
            }
            // result.mealTm is left untouched when none of the three sources has text.
            if (!string.IsNullOrEmpty(str_mealtm))
            {
                result.mealTm = str_mealtm;
            }

            if ((!(string.IsNullOrEmpty(data.takeOutMark))))
            {
                result.takeOutMark = data.takeOutMark;
            }
            if ((!(string.IsNullOrEmpty(data.mergeTableMemo))))
            {
                result.mergeTableMemo = data.mergeTableMemo;
            }

            // Every detail row whose detailType is one of the three surcharge types gives up its
            // name and discounted price to lst_sc. Those rows are then removed from the item list
            // and emitted later as result.surcharge rows, so they never reach
            // GetDetailListPrintList. This happens only when detailList has rows; otherwise the
            // surcharge section stays empty.
            List<PrintData.PayInfo> lst_sc = new List<PrintData.PayInfo>();
            var surchargeType = new List<string>
            {
                "CUS_PACKING_FEE",
                "CUS_SERVICE_FEE",
                "CUS_SURCHARGE"
            };
            if (data.detailList != null && data.detailList.Length > 0)
            {
                //统计附加费---附加费在dometailst中已经加入所在，下方还需要统一整理，当前先处理（小票上需要渲染的位置就是单品不那一栏里，但是所有逻辑处理都是按照未能显示的总价来做的，所以先操作不显示）

                var models_cus = data.detailList.Where(x => surchargeType.Contains(x.detailType));
                if (models_cus != null)
                {
                    foreach (PrintData.GoodPrintInfo gp_sc in models_cus)
                    {
                        PrintData.PayInfo payInfo_sc = new PrintData.PayInfo();
                        payInfo_sc.name = gp_sc.mainGoodsName;
                        payInfo_sc.value = gp_sc.cashierDisPrice;
                        lst_sc.Add(payInfo_sc);
                    }
                    //移除detailList中的元素
                    data.detailList = data.detailList.Where(x => !surchargeType.Contains(x.detailType)).ToArray();
                }


                //详情退单的特殊数据处理
                if (data.orderState != "99")
                {
                    // RefundSort runs for every state other than "99" and receives data itself, so
                    // any change it makes is seen by the steps below.
                    RefundSort(data);
                }

                //处理商品总价等等
                result.cusSerFee = GetSerFeeBuDetailList(printModels, data.detailList).Trim();
                // Rows with detailType "CUS_SERFEE" are removed from the items only when
                // GetSerFeeBuDetailList returned text that is non-blank after Trim; otherwise they
                // remain ordinary rows. The tax step below follows the same pattern with
                // "CUS_TAXFEE".
                if (!string.IsNullOrEmpty(result.cusSerFee))
                {
                    var lst = data.detailList.ToList();
                    lst.RemoveAll(x => x.detailType == "CUS_SERFEE");
                    data.detailList = lst.ToArray();
                }

                result.taxes = GetTaxesDetailList(printModels, data.detailList).Trim();
                if (!string.IsNullOrEmpty(result.taxes))
                {
                    var lst = data.detailList.ToList();
                    lst.RemoveAll(x => x.detailType == "CUS_TAXFEE");
                    data.detailList = lst.ToArray();
                }

                //数据转换前*，重新校验一次model
                PrintModelsReCheckOldModels(printModels, width_p, srcValue);
                //会在过程中再次检查，避免空指针
                FixOriginalPrice(data, printModels);

                // These steps run in a fixed order on the filtered list:
                // PrintModelsReCheckOldModels with width_p and srcValue, then FixOriginalPrice,
                // then rendering. result.detailList is assigned here, and the charge rows added
                // further down use +=, so those appends must stay after this line.
                result.detailList = GetDetailListPrintList(data.detailList, width_p, printModels, data.orderType);
            }

            #region 非详情数据转换

            // Tax rows are emitted only when the "taxList" model is shown and the matching
            // sub-model is shown. A missing sub-model yields a null Show, which counts as hidden.
            // isOut records whether any tax row was written; when it is true, data.orderDisAmt is
            // cleared before the pay-info step.
            PrintModel printModelTax = printModels.FirstOrDefault(x => x.Id == "taxList");    //税费
            bool isOut = false;
            //税费
            if (printModelTax != null && printModelTax.Show)
            {
                var showTaxIncludedLstShow = printModelTax.SubModels.FirstOrDefault(x => x.Id == "taxList.showTaxIncludedLst")?.Show;
                var showTaxRateShow = printModelTax.SubModels.FirstOrDefault(x => x.Id == "taxList.showTaxRate")?.Show;
                var showInTagShow = printModelTax.SubModels.FirstOrDefault(x => x.Id == "taxList.showInTag")?.Show;
                //服务端传回的已经包含和不包含的税费为列表，客户端遍历打印
                if (showTaxIncludedLstShow != null && (bool)showTaxIncludedLstShow)
                {
                    foreach (var item in data.taxIncludedLst)
                    {
                        if (showTaxRateShow == true && !string.IsNullOrEmpty(item.taxRate))
                        {
                            // The rate is appended to the item's own name, so taxTypeName "VAT"
                            // with taxRate "6" becomes "VAT(6%)". Since the item object itself is
                            // modified, the change stays on the data's tax list after the call.
                            item.taxTypeName += "(" + item.taxRate + "%)";
                        }
                        if (showInTagShow == true)
                        {
                            // The "*" marker is prefixed only to included taxes; the excluded
                            // taxes below never get it.
                            item.taxAmount = "*" + item.taxAmount;
                        }
                        // Each tax produces one row of two fields, taxList.name and taxList.value.
                        result.taxList += "taxList.name" + RenriTecConfig.split1_ascii31 + item.taxTypeName + RenriTecConfig.split_ascii30;
                        result.taxList += "taxList.value" + RenriTecConfig.split1_ascii31 + item.taxAmount + RenriTecConfig.split_ascii30;
                        result.taxList += RenriTecConfig.split_ascii29;
                        isOut = true;
                    }
                }

                //服务端传回的已经包含和不包含的税费为列表，客户端遍历打印
                var showTaxExcludedLstShow = printModelTax.SubModels.FirstOrDefault(x => x.Id == "taxList.showTaxExcludedLst")?.Show;
                if (showTaxExcludedLstShow == true)
                {
                    foreach (var item in data.taxExcludedLst)
                    {
                        if (showTaxRateShow == true && !string.IsNullOrEmpty(item.taxRate))
                        {
                            item.taxTypeName += "(" + item.taxRate + "%)";
                        }
                        result.taxList += "taxList.name" + RenriTecConfig.split1_ascii31 + item.taxTypeName + RenriTecConfig.split_ascii30;
                        result.taxList += "taxList.value" + RenriTecConfig.split1_ascii31 + item.taxAmount + RenriTecConfig.split_ascii30;
                        result.taxList += RenriTecConfig.split_ascii29;
                        isOut = true;
                    }
                }
            }
            // Each gathered surcharge becomes one row in result.surcharge, in detail-list order.
            // With no detail list this loop does nothing.
            foreach (PrintData.PayInfo i_sc in lst_sc)
            {
                result.surcharge += "surcharge.name" + RenriTecConfig.split1_ascii31 + i_sc.name + RenriTecConfig.split_ascii30;
                result.surcharge += "surcharge.value" + RenriTecConfig.split1_ascii31 + i_sc.value + RenriTecConfig.split_ascii30;
                result.surcharge += RenriTecConfig.split_ascii29;
            }

            // An item with duration data emits its rule name, the start and end (first 16
            // characters of each, so shorter strings throw), and total minutes. Pause and actual
            // minutes follow only when pauseMins is positive, and over-time lines only when
            // chargeType is not "01" and overAmt is positive. Then come the total and, when the
            // discounted amount is below the total, a discount pair. Serve data prints only when
            // its actualMins is positive. Titles come from GetServicesGoodsTilteFromModels.
            if (data.servicesGoodsList != null && data.servicesGoodsList.Length > 0)
            {
                // bonusPoint sums the list amounts (totalAmt and serviceAmt) and dataCousumAmount
                // sums the discounted amounts (cashierDisAmt) across all items. Both are long
                // values handed to FenToYuan.
                long bonusPoint = 0;
                long dataCousumAmount = 0;
                foreach (var item in data.servicesGoodsList)
                {
                    if (item.detailDurationData != null)
                    {
                        result.servicesGoodsList += "servicesGoodsList.ruleName" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.ruleName") + "：" + item.detailDurationData.ruleName + RenriTecConfig.split_ascii30;
                        result.servicesGoodsList += RenriTecConfig.split_ascii29;
                        result.servicesGoodsList += "servicesGoodsList.beginTime" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.beginTime") + "：" + item.detailDurationData.beginTime.Substring(0, 16) + RenriTecConfig.split_ascii30;
                        result.servicesGoodsList += RenriTecConfig.split_ascii29;
                        result.servicesGoodsList += "servicesGoodsList.endTime" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.endTime") + "：" + item.detailDurationData.endTime.Substring(0, 16) + RenriTecConfig.split_ascii30;
                        result.servicesGoodsList += RenriTecConfig.split_ascii29;
                        result.servicesGoodsList += "servicesGoodsList.totalMins" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.totalMins") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.totalMins) + RenriTecConfig.split_ascii30;
                        result.servicesGoodsList += RenriTecConfig.split_ascii29;

                        if (item.detailDurationData.pauseMins > 0)
                        {
                            result.servicesGoodsList += "servicesGoodsList.pauseMins" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.pauseMins") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.pauseMins) + RenriTecConfig.split_ascii30;
                            result.servicesGoodsList += RenriTecConfig.split_ascii29;
                            result.servicesGoodsList += "servicesGoodsList.actualMins" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.actualMins") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.actualMins) + RenriTecConfig.split_ascii30;
                            result.servicesGoodsList += RenriTecConfig.split_ascii29;
                        }
                        if (item.detailDurationData.chargeType != "01" && item.detailDurationData.overAmt > 0)
                        {
                            result.servicesGoodsList += "servicesGoodsList.overMins" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.overMins") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.overMins) + RenriTecConfig.split_ascii30;
                            result.servicesGoodsList += RenriTecConfig.split_ascii29;
                        }


                        // The total line prints the list amount totalAmt, as the time-fee section does.
                        result.servicesGoodsList += "servicesGoodsList.totalAmt" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.totalAmt") + "：" + FenToYuan(Convert.ToInt64(item.detailDurationData.totalAmt)) + RenriTecConfig.split_ascii30;
                        // Over-time split example: totalAmt 3000 and overAmt 600 print actualAmt
                        // from 2400 and overAmt from 600.
                        result.servicesGoodsList += RenriTecConfig.split_ascii29;
                        if (item.detailDurationData.chargeType != "01" && item.detailDurationData.overAmt > 0)
                        {
                            result.servicesGoodsList += "servicesGoodsList.actualAmt" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.actualAmt") + "：" + FenToYuan(item.detailDurationData.totalAmt - item.detailDurationData.overAmt) + RenriTecConfig.split_ascii30;
                            result.servicesGoodsList += RenriTecConfig.split_ascii29;
                            result.servicesGoodsList += "servicesGoodsList.overAmt" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.overAmt") + "：" + FenToYuan(item.detailDurationData.overAmt) + RenriTecConfig.split_ascii30;
                            result.servicesGoodsList += RenriTecConfig.split_ascii29;
                        }

                        // Discount example: totalAmt 3000 and cashierDisAmt 2500 give 500, printed
                        // as discountAmt from -500 followed by cashierDisAmt from 2500. A zero or
                        // negative difference prints neither line.
                        var tmp_disamt_leftkm = item.detailDurationData.totalAmt - item.detailDurationData.cashierDisAmt;
                        if (tmp_disamt_leftkm > 0)
                        {
                            result.servicesGoodsList += "servicesGoodsList.discountAmt" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.discountAmt") + "：" + FenToYuan(0 - tmp_disamt_leftkm) + RenriTecConfig.split_ascii30;
                            result.servicesGoodsList += RenriTecConfig.split_ascii29;
                            result.servicesGoodsList += "servicesGoodsList.cashierDisAmt" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.cashierDisAmt") + "：" + FenToYuan(item.detailDurationData.cashierDisAmt) + RenriTecConfig.split_ascii30;
                            result.servicesGoodsList += RenriTecConfig.split_ascii29;
                        }

                        // The consumed total adds cashierDisAmt for both duration and serve data.
                        // bonusPoint adds the list amounts.
                        dataCousumAmount += item.detailDurationData.cashierDisAmt;
                        bonusPoint += item.detailDurationData.totalAmt;
                    }

                    if (item.detailServeData != null && item.detailServeData.actualMins > 0)
                    {
                        result.servicesGoodsList += "servicesGoodsList.serviceActualMins" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.serviceActualMins") + "：" + GetTimeFeeDescFromMins(item.detailServeData.actualMins) + RenriTecConfig.split_ascii30;
                        result.servicesGoodsList += RenriTecConfig.split_ascii29;
                        result.servicesGoodsList += "servicesGoodsList.serviceTotalAmt" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.serviceTotalAmt") + "：" + FenToYuan(item.detailServeData.serviceAmt) + RenriTecConfig.split_ascii30;
                        result.servicesGoodsList += RenriTecConfig.split_ascii29;

                        var tmp_disamt_leftkm = item.detailServeData.serviceAmt - item.detailServeData.cashierDisAmt;
                        if (tmp_disamt_leftkm > 0)
                        {
                            result.servicesGoodsList += "servicesGoodsList.serviceDiscountAmt" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.serviceDiscountAmt") + "：" + FenToYuan(0 - tmp_disamt_leftkm) + RenriTecConfig.split_ascii30;
                            result.servicesGoodsList += RenriTecConfig.split_ascii29;
                            result.servicesGoodsList += "servicesGoodsList.serviceCashierDisAmt" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.serviceCashierDisAmt") + "：" + FenToYuan(item.detailServeData.cashierDisAmt) + RenriTecConfig.split_ascii30;
                            result.servicesGoodsList += RenriTecConfig.split_ascii29;
                        }

                        dataCousumAmount += item.detailServeData.cashierDisAmt;
                        bonusPoint += item.detailServeData.serviceAmt;
                    }

                    if (!string.IsNullOrEmpty(item.dishCashierName))
                    {
                        result.servicesGoodsList += "servicesGoodsList.dishCashierName" + RenriTecConfig.split1_ascii31 + GetServicesGoodsTilteFromModels(printModels, "servicesGoodsList.dishCashierName") + "：" + item.dishCashierName + RenriTecConfig.split_ascii30;
                        result.servicesGoodsList += RenriTecConfig.split_ascii29;
                    }
                }
                // servicesGoodsAmt holds the discounted total of all service items.
                result.servicesGoodsAmt = FenToYuan(dataCousumAmount);

                //计费金额显示到商品列表中
                if (printModels.Where(e => e.Id == "servicesGoodsList").Count() == 0)
                {
                    // When no model has the Id "servicesGoodsList" at all, whatever its Show, the
                    // service charges are folded into the item list as one extra row with the
                    // summed list and discounted amounts. The row is appended after the rendered
                    // items, and a null result.detailList is treated as empty by string
                    // concatenation.
                    result.detailList += "detailList.goodsName" + RenriTecConfig.split1_ascii31 + RenriTecConfig.zh("计费金额") + RenriTecConfig.split_ascii30;
                    result.detailList += "detailList.goodsPrice" + RenriTecConfig.split1_ascii31 + FenToYuan(bonusPoint) + RenriTecConfig.split_ascii30;
                    result.detailList += "detailList.cashierDisPrice" + RenriTecConfig.split1_ascii31 + FenToYuan(dataCousumAmount) + RenriTecConfig.split_ascii30;
                    result.detailList += RenriTecConfig.split_ascii29;
                }
            }

            // Time-fee items follow the same layout as service items but use the "timeFeeList."
            // keys and take titles from GetTilteFromModels with the "timeFeeList" parent Id. They
            // also print MinimumConsumption when it has text. The two sections keep separate
            // accumulators, so each can add its own charge row.
            if (data.timeFeeList != null && data.timeFeeList.Length > 0)
            {
                long bonusPoint = 0;
                long cousumAmount = 0;
                foreach (var item in data.timeFeeList)
                {
                    if (item.detailDurationData != null)
                    {
                        result.timeFeeList += "timeFeeList.ruleName" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.ruleName", "timeFeeList") + "：" + item.detailDurationData.ruleName + RenriTecConfig.split_ascii30;
                        result.timeFeeList += RenriTecConfig.split_ascii29;
                        result.timeFeeList += "timeFeeList.beginTime" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.beginTime", "timeFeeList") + "：" + item.detailDurationData.beginTime.Substring(0, 16) + RenriTecConfig.split_ascii30;
                        result.timeFeeList += RenriTecConfig.split_ascii29;
                        result.timeFeeList += "timeFeeList.endTime" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.endTime", "timeFeeList") + "：" + item.detailDurationData.endTime.Substring(0, 16) + RenriTecConfig.split_ascii30;
                        result.timeFeeList += RenriTecConfig.split_ascii29;
                        result.timeFeeList += "timeFeeList.totalMins" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.totalMins", "timeFeeList") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.totalMins) + RenriTecConfig.split_ascii30;
                        result.timeFeeList += RenriTecConfig.split_ascii29;
                        if (!string.IsNullOrEmpty(item.detailDurationData.MinimumConsumption))
                        {
                            result.timeFeeList += "timeFeeList.minimumConsumption" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.minimumConsumption", "timeFeeList") + "：" + item.detailDurationData.MinimumConsumption + RenriTecConfig.split_ascii30;
                            result.timeFeeList += RenriTecConfig.split_ascii29;
                        }
                        if (item.detailDurationData.pauseMins > 0)
                        {
                            result.timeFeeList += "timeFeeList.pauseMins" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.pauseMins", "timeFeeList") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.pauseMins) + RenriTecConfig.split_ascii30;
                            result.timeFeeList += RenriTecConfig.split_ascii29;
                            result.timeFeeList += "timeFeeList.actualMins" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.actualMins", "timeFeeList") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.actualMins) + RenriTecConfig.split_ascii30;
                            result.timeFeeList += RenriTecConfig.split_ascii29;
                        }
                        if (item.detailDurationData.chargeType != "01" && item.detailDurationData.overAmt > 0)
                        {
                            result.timeFeeList += "timeFeeList.overMins" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.overMins", "timeFeeList") + "：" + GetTimeFeeDescFromMins(item.detailDurationData.overMins) + RenriTecConfig.split_ascii30;
                            result.timeFeeList += RenriTecConfig.split_ascii29;
                        }

                        // totalAmt here goes straight to FenToYuan, whereas the service section
                        // converts it with Convert.ToInt64 first.
                        result.timeFeeList += "timeFeeList.totalAmt" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.totalAmt", "timeFeeList") + "：" + FenToYuan(item.detailDurationData.totalAmt) + RenriTecConfig.split_ascii30;
                        result.timeFeeList += RenriTecConfig.split_ascii29;
                        if (item.detailDurationData.chargeType != "01" && item.detailDurationData.overAmt > 0)
                        {
                            result.timeFeeList += "timeFeeList.actualAmt" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.actualAmt", "timeFeeList") + "：" + FenToYuan(item.detailDurationData.totalAmt - item.detailDurationData.overAmt) + RenriTecConfig.split_ascii30;
                            result.timeFeeList += RenriTecConfig.split_ascii29;
                            result.timeFeeList += "timeFeeList.overAmt" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.overAmt", "timeFeeList") + "：" + FenToYuan(item.detailDurationData.overAmt) + RenriTecConfig.split_ascii30;
                            result.timeFeeList += RenriTecConfig.split_ascii29;
                        }

                        var tmp_disamt_leftkm = item.detailDurationData.totalAmt - item.detailDurationData.cashierDisAmt;
                        if (tmp_disamt_leftkm > 0)
                        {
                            result.timeFeeList += "timeFeeList.discountAmt" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.discountAmt", "timeFeeList") + "：" + FenToYuan(0 - tmp_disamt_leftkm) + RenriTecConfig.split_ascii30;
                            result.timeFeeList += RenriTecConfig.split_ascii29;
                            result.timeFeeList += "timeFeeList.cashierDisAmt" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.cashierDisAmt", "timeFeeList") + "：" + FenToYuan(item.detailDurationData.cashierDisAmt) + RenriTecConfig.split_ascii30;
                            result.timeFeeList += RenriTecConfig.split_ascii29;
                        }

                        cousumAmount += item.detailDurationData.cashierDisAmt;
                        bonusPoint += item.detailDurationData.totalAmt;
                    }

                    if (item.detailServeData != null && item.detailServeData.actualMins > 0)
                    {
                        result.timeFeeList += "timeFeeList.serviceActualMins" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.serviceActualMins", "timeFeeList") + "：" + GetTimeFeeDescFromMins(item.detailServeData.actualMins) + RenriTecConfig.split_ascii30;
                        result.timeFeeList += RenriTecConfig.split_ascii29;
                        result.timeFeeList += "timeFeeList.serviceTotalAmt" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.serviceTotalAmt", "timeFeeList") + "：" + FenToYuan(item.detailServeData.serviceAmt) + RenriTecConfig.split_ascii30;
                        result.timeFeeList += RenriTecConfig.split_ascii29;

                        var tmp_disamt_leftkm = item.detailServeData.serviceAmt - item.detailServeData.cashierDisAmt;
                        if (tmp_disamt_leftkm > 0)
                        {
                            result.timeFeeList += "timeFeeList.serviceDiscountAmt" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.serviceDiscountAmt", "timeFeeList") + "：" + FenToYuan(0 - tmp_disamt_leftkm) + RenriTecConfig.split_ascii30;
                            result.timeFeeList += RenriTecConfig.split_ascii29;
                            result.timeFeeList += "timeFeeList.serviceCashierDisAmt" + RenriTecConfig.split1_ascii31 + GetTilteFromModels(printModels, "timeFeeList.serviceCashierDisAmt", "timeFeeList") + "：" + FenToYuan(item.detailServeData.cashierDisAmt) + RenriTecConfig.split_ascii30;
                            result.timeFeeList += RenriTecConfig.split_ascii29;
                        }

                        cousumAmount += item.detailServeData.cashierDisAmt;
                        bonusPoint += item.detailServeData.serviceAmt;
                    }
                }
                // timeFeeAmt holds the discounted total of the time-fee items, as servicesGoodsAmt
                // does for services.
                result.timeFeeAmt = FenToYuan(cousumAmount);

                // Same fallback as for services, keyed on the absence of a "timeFeeList" model.
                // When both sections apply, two charge rows are appended.
                if (printModels.Where(e => e.Id == "timeFeeList").Count() == 0)
                {
                    result.detailList += "detailList.goodsName" + RenriTecConfig.split1_ascii31 + RenriTecConfig.zh("计费金额") + RenriTecConfig.split_ascii30;
                    result.detailList += "detailList.goodsPrice" + RenriTecConfig.split1_ascii31 + FenToYuan(bonusPoint) + RenriTecConfig.split_ascii30;
                    result.detailList += "detailList.cashierDisPrice" + RenriTecConfig.split1_ascii31 + FenToYuan(cousumAmount) + RenriTecConfig.split_ascii30;
                    result.detailList += RenriTecConfig.split_ascii29;
                }
            }

            // These source amounts are copied only when non-empty. lunchBoxFee here overrides any
            // value derived from a lunch-box row above.
            if (!string.IsNullOrEmpty(data.takeOutPayAmt))
            {
                result.takeOutPayAmt = data.takeOutPayAmt;
            }
            if (!string.IsNullOrEmpty(data.lunchBoxFee))
            {
                result.lunchBoxFee = data.lunchBoxFee;
            }
            #region 澳门外卖小费
            if (!string.IsNullOrEmpty(data.macauTakeoutTipAmt))
            {
                result.macauTakeoutTipAmt = data.macauTakeoutTipAmt;
            }
            #endregion

            // Each cashier discount prints one name/value row. When the "cashierDisShowList" model
            // is shown and the discount has sub-entries, it prints one row per sub-entry instead.
            // Discounts without sub-entries still print their own row.
            if (data.cashierDis != null && data.cashierDis.Length > 0)
            {
                result.cashierDis = "";
                //根据设置判断使用哪种打印格式
                bool isDetailShow = false;
                PrintModel cdsl = printModels.FirstOrDefault(x => x.Id == "cashierDisShowList");
                if (cdsl != null && cdsl.Show)
                {
                    isDetailShow = true;
                }
                foreach (PrintData.CashierDisPrintInfo cdp in data.cashierDis)
                {
                    //新版详情显示
                    if (isDetailShow && cdp.detailList != null && cdp.detailList.Count > 0)
                    {
                        foreach (var list in cdp.detailList)
                        {
                            result.cashierDis += "cashierDis.name" + RenriTecConfig.split1_ascii31 + list.cashierDisName + RenriTecConfig.split_ascii30;
                            result.cashierDis += "cashierDis.value" + RenriTecConfig.split1_ascii31 + list.cashierDisAmt + RenriTecConfig.split_ascii30;
                            result.cashierDis += RenriTecConfig.split_ascii29;
                        }
                    }
                    else
                    {
                        result.cashierDis += "cashierDis.name" + RenriTecConfig.split1_ascii31 + cdp.cashierDisName + RenriTecConfig.split_ascii30;
                        result.cashierDis += "cashierDis.value" + RenriTecConfig.split1_ascii31 + cdp.cashierDisAmt + RenriTecConfig.split_ascii30;
                        result.cashierDis += RenriTecConfig.split_ascii29;
                    }
                }
            }
            // Clearing orderDisAmt must happen before the pay-info helpers below read data. It
            // happens whenever at least one tax row was printed.
            if (isOut)
            {
                data.orderDisAmt = "";
            }

            // Any "orderDisAmt" model, shown or not, selects ReceiptPrintSetPayInfoListNew;
            // otherwise ReceiptPrintSetPayInfoList runs. Both receive result directly.
            if (printModels.Where(e => e.Id == "orderDisAmt").Count() > 0)
            {
                //整单优惠
                ReceiptPrintSetPayInfoListNew(data, width_p, printModels, result);
            }
            else
            {
                //原逻辑
                ReceiptPrintSetPayInfoList(data, width_p, printModels, result);
            }

            //非详情数据转换
            result.takeOutAddress = data.takeOutAddress;
            result.takeOutUserInfo = data.takeOutUserInfo;
            // This applies to orderType "01" when takeOutUserInfo and contactMobile are both
            // longer than 7 characters and a "takeOutUserInfo" model has PhoneHide 1. The whole
            // user info is then replaced by the masked contact number: the first 3 characters,
            // "****", then everything from index 7, so "12345678901" becomes "123****8901".
            if (!string.IsNullOrEmpty(data.contactMobile) && data.contactMobile.Length > 7 && data.orderType == "01" && !string.IsNullOrEmpty(result.takeOutUserInfo) && result.takeOutUserInfo.Length > 7)
            {
                if (printModels.Where(e => e.Id == "takeOutUserInfo" && e.PhoneHide == 1).Count() > 0)
                {
                    result.takeOutUserInfo = data.contactMobile.Substring(0, 3) + "****" + data.contactMobile.Substring(7);
                }
            }

            // For takeout orders the user info is split on spaces, and its last token is masked
            // the same way if it is longer than 7 characters. Only the first token and the masked
            // last one are kept, so "Name Extra 12345678901" becomes "Name 123****8901". A single
            // token is just masked.
            if (data.orderType == "02" && !string.IsNullOrEmpty(result.takeOutUserInfo))
            {
                if (printModels.Where(e => e.Id == "takeOutUserInfo" && e.PhoneHide == 1).Count() > 0)
                {
                    var takeOutUserInfoDetail = result.takeOutUserInfo.Split(' ');
                    var mobile = takeOutUserInfoDetail.LastOrDefault();
                    if (!string.IsNullOrEmpty(mobile) && mobile.Length > 7)
                    {
                        mobile = mobile.Substring(0, 3) + "****" + mobile.Substring(7);
                    }
                    result.takeOutUserInfo = takeOutUserInfoDetail.Length > 1 ? takeOutUserInfoDetail[0] + " " + mobile : mobile;
                }
            }

            result.goodsAmt = data.goodsAmt;
            result.goodsOriginalPrice = data.goodsOriginalPrice;

            result.orderSelfDeliveryPoint = data.orderSelfDeliveryPoint;
            result.address = data.address;
            result.phone = data.phone;
            result.drawInvoiceUrl = data.drawInvoiceUrl;
            result.addUserPointUrl = data.addUserPointUrl;

            // A "qrcodeUrlNew" model with non-empty Context replaces the order's own QR code URL.
            PrintModel qrcodeUrlNewModel = printModels.FirstOrDefault(x => x.Id == "qrcodeUrlNew");
            if (qrcodeUrlNewModel != null && !string.IsNullOrEmpty(qrcodeUrlNewModel.Context))
            {
                result.qrcodeUrl = qrcodeUrlNewModel.Context;
            }
            else
            {
                result.qrcodeUrl = data.qrcodeUrl;
            }

            result.payUrl = data.payUrl;

            // Print time defaults to the local clock at conversion, in 24-hour format; a supplied
            // data.printTm takes its place.
            result.printTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            if (!string.IsNullOrEmpty(data.printTm))
            {
                result.printTm = data.printTm;
            }

            //是否是外卖类型
            result.orderType02 = "02".Equals(data.orderType) ? "1" : "";

            // mealCode02 is filled unless exactly two models with Id "mealCode" or "mealCode02"
            // are shown. It uses data.mealCode, not result.mealCode, so the blanking for a
            // terminal name above does not affect it. For non-takeout orders it becomes "".
            if (printModels.Where(x => (x.Id == "mealCode" || x.Id == "mealCode02") && x.Show).Count() != 2)//此条件表示，控制台自定义格式 没有 叫号配置  操作主屏的 小票打印模板自定义   配置了叫号
            {
                result.mealCode02 = "02".Equals(data.orderType) ? data.mealCode : "";//取餐号
            }
            #region 新增打印字段列表
            // mealSerNo is copied only when non-empty; the fields below are copied as they are,
            // null included.
            if (!string.IsNullOrEmpty(data.mealSerNo))
            {
                result.mealSerNo = data.mealSerNo;//取餐号
            }
            result.memberPriceDisAmt = data.memberPriceDisAmt;//会员价
            result.fixedAmt = data.fixedAmt;//固定金额
            result.unFixedAmt = data.unFixedAmt;//不固定金额

            result.takeOutNo = data.takeOutNo;               //外卖取货码
            result.tableRemarks = data.tableRemarks;     //桌台备注
            #endregion
            #endregion
            return result;
        }
    }
}
