/*
 * Builds the payment section of a receipt. It reads a ReceiptPrintData, chooses label and amount
 * rows by orderState and by which payment fields are filled, and copies member, balance and point
 * fields onto the ReceiptPrintDataEx. It then flattens the rows into one
 * control-character-delimited string in result.payInfoList. Payment entries carrying busiJson or
 * paySsn are expanded there into extra detail rows read from that JSON or from CacheData. Smaller
 * helpers read column titles from PrintModel sub-models, format minutes and fen amounts, and add a
 * missing detailList.goodsPractice sub-model to a layout before saving it back through CacheData.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.Entity.OtherPay;
using CashRegisterApp.PrintModelService.Components.PrintData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {
        /// <summary>
        /// Fills result from data in two passes. First it builds a PayInfo list whose shape depends
        /// on orderState: "01" has its own branch, every other value shares the else branch, and
        /// "99" additionally gets refund rows. Then it serialises that list into
        /// result.payInfoList. width_p is passed only to GetLineStr for the detail headers.
        /// printModels is scanned for PhoneHide flags and for the pay-info set models used to
        /// resolve every label.
        /// </summary>
        private void ReceiptPrintSetPayInfoListNew(ReceiptPrintData data, int width_p, List<PrintModel> printModels, ReceiptPrintDataEx result)
        {
            // Every label below and the currency symbol go through
            // ReceiptPrintGetContextBySetModels with these set models, so a row's printed name
            // comes from that lookup rather than straight from the literal.
            List<PrintModel> payInfoSetModels = ReceiptPrintGetPayInfoSetModels(printModels);
            string priceSymbol = "￥";
            var symbolStr = ReceiptPrintGetContextBySetModels(payInfoSetModels, priceSymbol);
            List<PayInfo> payInfoList = new List<PayInfo>();
            // platHongBao and orderDisAmt are copied for every orderState, before the state
            // branches.
            if (!string.IsNullOrEmpty(data.platHongBao))
            {
                result.platHongBao = data.platHongBao;
            }
            if (!string.IsNullOrEmpty(data.orderDisAmt))
            {
                result.orderDisAmt = data.orderDisAmt;
            }
            // In this branch a filled payTypeExtraName wins over orderPayList, so only one of the
            // two sources produces payment rows.
            if (data.orderState.Equals("01"))
            {
                if (!string.IsNullOrEmpty(data.payTypeExtraName))
                {
                    payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, data.payTypeExtraName), value = symbolStr + data.payAmtExtra });
                }
                else if (data.orderPayList != null && data.orderPayList.Length > 0)
                {
                    foreach (var payInfo in data.orderPayList)
                    {
                        // busiJson, paySsn and busiType are carried on each row so the
                        // serialisation loop can append that payment's detail block right after
                        // it.
                        payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, payInfo.payName), value = symbolStr + payInfo.payAmt, busiJson = payInfo.busiJson, paySsn = payInfo.paySsn, busiType = payInfo.busiType });
                    }
                }

                // A negative parsed payAmt selects the "待找零金额" label; zero or positive selects
                // "应付金额", and that row is flagged TxtToImage.
                var change_f = NumberConver.GetFloat(data.payAmt);
                if (change_f < 0)
                {
                    payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, "待找零金额"), value = symbolStr + data.payAmt });
                }
                else
                {
                    payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, "应付金额"), value = symbolStr + data.payAmt });
                    payInfoList[payInfoList.Count - 1].TxtToImage = true;
                }

                if (!string.IsNullOrEmpty(data.memberName))
                {
                    result.memberName = data.memberName;
                }
                if (!string.IsNullOrEmpty(data.memberPhoneEx))
                {
                    result.memberPhone = data.memberPhoneEx;
                    // Masking applies when any print model with Id "memberPhone" has PhoneHide set
                    // to 1. It keeps the first three characters and everything from index 7, so
                    // "12345678901" prints as "123****8901".
                    int phoneHide = printModels.Where(e => e.Id == "memberPhone" && e.PhoneHide == 1).Count();
                    if (phoneHide > 0)
                    {
                        result.memberPhone = result.memberPhone.Substring(0, 3) + "****" + result.memberPhone.Substring(7);
                    }
                }
                if (!string.IsNullOrEmpty(data.entityCardNumber))
                {
                    result.entityCardNumber = data.entityCardNumber;
                }
                if (!string.IsNullOrEmpty(data.yfkBalance))
                {
                    result.yfkBalance = data.yfkBalance;
                }
                if (!string.IsNullOrEmpty(data.totalBalance))
                {
                    result.totalBalance = data.totalBalance;
                }
                if (!string.IsNullOrEmpty(data.trBalance))
                {
                    result.trBalance = data.trBalance;
                }
                if (!string.IsNullOrEmpty(data.giveBalance))
                {
                    result.giveBalance = data.giveBalance;
                }
                if (!string.IsNullOrEmpty(data.totalPoint))
                {
                    result.totalPoint = data.totalPoint;
                }
            }
            else
            {
                // The three-row cash layout is used only when there is no extra pay type and a
                // cash-received amount exists. The change row is added only when cashGiveBackAmt
                // is filled.
                if (string.IsNullOrEmpty(data.payTypeExtraName) && !string.IsNullOrEmpty(data.cashReceivedAmt))
                {
                    payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, "应收金额"), value = symbolStr + data.orderAmt });
                    payInfoList[payInfoList.Count - 1].TxtToImage = true;

                    payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, "现金实收"), value = symbolStr + data.cashReceivedAmt });
                    if (!string.IsNullOrEmpty(data.cashGiveBackAmt))
                    {
                        payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, "找零金额"), value = symbolStr + data.cashGiveBackAmt });
                    }
                }
                else
                {
                    // Any non-"01" state other than "00" labels orderAmt with "实收金额"; "00" labels
                    // it with "应收金额".
                    payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, data.orderState.Equals("00") ? "应收金额" : "实收金额"), value = symbolStr + data.orderAmt });
                    payInfoList[payInfoList.Count - 1].TxtToImage = true;
                }

                // For a combined payment a header row is written first with value " ", followed by
                // one row for cashType with payAmt and one row for payTypeExtraName with
                // payAmtExtra.
                if (!string.IsNullOrEmpty(data.payTypeExtraName))
                {
                    payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, "支付方式") + "：" + ReceiptPrintGetContextBySetModels(payInfoSetModels, "组合支付"), value = " " });
                    payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, data.cashType), value = symbolStr + data.payAmt });
                    payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, data.payTypeExtraName), value = symbolStr + data.payAmtExtra });
                }
                else if (data.orderPayList != null && data.orderPayList.Length > 1)
                {
                    payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, "支付方式") + "：" + ReceiptPrintGetContextBySetModels(payInfoSetModels, "多次支付"), value = " " });
                    foreach (var payInfo in data.orderPayList)
                    {
                        payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, payInfo.payName), value = symbolStr + payInfo.payAmt });
                        // In this branch the amount row carries no busiJson; the follow-up row
                        // named by preAmtDesc carries it. Any detail block therefore prints after
                        // that follow-up row, with an empty value.
                        if (!string.IsNullOrEmpty(payInfo.busiJson) || !string.IsNullOrEmpty(payInfo.paySsn))
                        {
                            payInfoList.Add(new PayInfo() { name = payInfo.preAmtDesc, value = "", busiJson = payInfo.busiJson, paySsn = payInfo.paySsn, busiType = payInfo.busiType });
                        }
                    }
                }
                else
                {
                    // For a single payment or no payment list, state "00" writes no payment-method
                    // row at all. Other states write one header row naming cashType, and that row
                    // carries the payment's detail keys.
                    if (!(data.orderState.Equals("00")))
                    {
                        string payBusiJson = "";
                        string busiType_b = "";
                        string ssnStr = "";
                        if (data.orderPayList != null && data.orderPayList.Length == 1)
                        {
                            payBusiJson = data.orderPayList[0].busiJson;
                            busiType_b = data.orderPayList[0].busiType;
                            ssnStr = data.orderPayList[0].paySsn;
                        }
                        if (data.orderPayList != null && data.orderPayList.Length == 1)
                        {
                            payBusiJson = data.orderPayList[0].busiJson;
                            ssnStr = data.orderPayList[0].paySsn;
                        }
                        // Without a payment list, paySsn falls back to the order-level
                        // data.paySsn, and busiJson and busiType stay empty. The header row can
                        // still trigger the cache lookup further down, but never the busiJson
                        // block.
                        if (data.orderPayList == null)
                        {
                            ssnStr = data.paySsn;
                        }
                        string title_b = ReceiptPrintGetContextBySetModels(payInfoSetModels, "支付方式") + "：" + ReceiptPrintGetContextBySetModels(payInfoSetModels, data.cashType);
                        payInfoList.Add(new PayInfo() { name = (title_b), value = " ", busiJson = payBusiJson, paySsn = ssnStr, busiType = busiType_b });
                        if (data.orderPayList != null && data.orderPayList.Length == 1 && !string.IsNullOrEmpty(data.orderPayList[0].preAmtDesc))
                        {
                            payInfoList.Add(new PayInfo() { name = (data.orderPayList[0].preAmtDesc), value = "" });
                        }
                    }
                }

                // giftAmt is printed as one combined string together with mainAccountAmt, for
                // example "主账户：￥10 赠送账户：￥5".
                if (!string.IsNullOrEmpty(data.giftAmt))
                {
                    result.giftAmt = "主账户：" + symbolStr + data.mainAccountAmt + " 赠送账户：" + symbolStr + data.giftAmt;
                }
                if (!string.IsNullOrEmpty(data.memberName))
                {
                    result.memberName = data.memberName;
                }
                if (!string.IsNullOrEmpty(data.memberPhoneEx))
                {
                    result.memberPhone = data.memberPhoneEx;
                    int phoneHide = printModels.Where(e => e.Id == "memberPhone" && e.PhoneHide == 1).Count();
                    if (phoneHide > 0)
                    {
                        result.memberPhone = result.memberPhone.Substring(0, 3) + "****" + result.memberPhone.Substring(7);
                    }
                }
                if (!string.IsNullOrEmpty(data.entityCardNumber))
                {
                    result.entityCardNumber = data.entityCardNumber;
                }
                if (!string.IsNullOrEmpty(data.yfkBalance))
                {
                    result.yfkBalance = data.yfkBalance;
                }
                if (!string.IsNullOrEmpty(data.giveBalance))
                {
                    result.giveBalance = data.giveBalance;
                }
                if (!string.IsNullOrEmpty(data.trBalance))
                {
                    result.trBalance = data.trBalance;
                }
                if (!string.IsNullOrEmpty(data.addPoint))
                {
                    result.addPoint = data.addPoint;
                }
                if (!string.IsNullOrEmpty(data.totalPoint))
                {
                    result.totalPoint = data.totalPoint;
                }
                if (!string.IsNullOrEmpty(data.totalBalance))
                {
                    result.totalBalance = data.totalBalance;
                }
                if (!string.IsNullOrEmpty(data.orderDisPoint))
                {
                    result.orderDisPoint = data.orderDisPoint;
                }
                if (!string.IsNullOrEmpty(data.timesCardInfo))
                {
                    result.timesCardInfo = data.timesCardInfo;
                }
                // accountMemo holds entries of the form name-phone, separated by '|'. Names are
                // gathered into accountMemo0 and phones into accountMemo1, both comma-joined.
                if (!string.IsNullOrEmpty(data.accountMemo))
                {
                    if (data.accountMemo.Contains('|'))
                    {
                        string[] strs = data.accountMemo.Split('|');
                        foreach (string s in strs)
                        {
                            // An entry without '-' still contributes its whole text as a name but
                            // adds nothing to accountMemo1. For "A-12345678901|B", accountMemo0
                            // gets "A,B" while accountMemo1 gets only the first phone.
                            result.accountMemo0 = result.accountMemo0 + s.Split('-')[0] + ",";
                            if (s.Split('-').Length > 1)
                            {
                                string phone = s.Split('-')[1];
                                // Only phones longer than seven characters are masked, and only
                                // when a print model with Id "accountMemo1" has PhoneHide set to
                                // 1.
                                if (phone.Length > 7)
                                {
                                    int phoneHide = printModels.Where(e => e.Id == "accountMemo1" && e.PhoneHide == 1).Count();
                                    if (phoneHide > 0)
                                    {
                                        phone = phone.Substring(0, 3) + "****" + phone.Substring(7);
                                    }
                                }
                                result.accountMemo1 = result.accountMemo1 + phone + ",";
                            }
                        }
                        // Each piece is appended with a trailing comma, and the last one is
                        // trimmed here.
                        result.accountMemo0 = result.accountMemo0.TrimEnd(',');
                        result.accountMemo1 = result.accountMemo1.TrimEnd(',');
                    }
                    else
                    {
                        // The single-entry form applies the same split and the same masking rule
                        // as the loop above, without adding commas.
                        result.accountMemo0 = data.accountMemo.Split('-')[0];
                        if (data.accountMemo.Split('-').Length > 1)
                        {
                            result.accountMemo1 = data.accountMemo.Split('-')[1];
                            if (result.accountMemo1.Length > 7)
                            {
                                int phoneHide = printModels.Where(e => e.Id == "accountMemo1" && e.PhoneHide == 1).Count();
                                if (phoneHide > 0)
                                {
                                    result.accountMemo1 = result.accountMemo1.Substring(0, 3) + "****" + result.accountMemo1.Substring(7);
                                }
                            }
                        }
                    }
                }
            }

            // Refund rows are appended after the rows of the else branch, because "99" is not
            // "01". The split into current and cumulative refund amounts happens only when
            // curFundAmt is filled.
            if (data.orderState.Equals("99"))
            {
                if (!string.IsNullOrEmpty(data.curFundAmt))
                {
                    payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, "本次退款金额"), value = symbolStr + data.curFundAmt });
                    payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, "累计退款金额"), value = symbolStr + data.reFundAmt });
                }
                else
                {
                    payInfoList.Add(new PayInfo() { name = ReceiptPrintGetContextBySetModels(payInfoSetModels, "退款金额"), value = symbolStr + data.reFundAmt });
                }
            }
            

            // Each row is written as key, unit separator (U+001F), text and record separator
            // (U+001E), once for name and once for value. The row ends with a group separator
            // (U+001D). Detail lines use only the name key.
            if (payInfoList != null && payInfoList.Count > 0)
            {
                var value1 = false;

                result.payInfoList = "";
                foreach (var p in payInfoList)
                {
                    result.payInfoList += "payInfoList.name" + "\u001F" + p.name + "\u001E";
                    result.payInfoList += "payInfoList.value" + "\u001F" + p.value + "\u001E";
                    if (value1)
                    {
                        if (p.TxtToImage)
                        {
                            result.payInfoList += "TxtToImage" + "\u001F" + "1" + "\u001E";
                        }
                    }
                    result.payInfoList += "\u001D";

                    // The login cache is read and deserialised once per row. When the cache entry
                    // is empty, entityCacheLogin stays null, which drops the shop-id line and the
                    // merType check below.
                    var entityCacheDataStr = CacheData.getItem("cache_login");
                    CacheLoginInfo entityCacheLogin = null;
                    if (!string.IsNullOrEmpty(entityCacheDataStr))
                    {
                        entityCacheLogin = JsonConvert.DeserializeObject<CacheLoginInfo>(entityCacheDataStr);
                    }

                    // This block runs only for a row that has busiJson and busiType "01". busiJson
                    // is deserialised as TransactionData, so malformed JSON fails the whole method
                    // here.
                    if (!string.IsNullOrEmpty(p.busiJson) && p.busiType=="01")
                    {
                        string descStr = GetLineStr("八达通支付信息", width_p);
                        TransactionData transactionData = JsonConvert.DeserializeObject<TransactionData>(p.busiJson);
                        result.payInfoList += "payInfoList.name" + "\u001F" + descStr + "\u001E";
                        result.payInfoList += "\u001D";

                        if (entityCacheLogin != null)
                        {
                            result.payInfoList += "payInfoList.name" + "\u001F" + "门店号:" + entityCacheLogin.shopId + "\u001E";
                            result.payInfoList += "\u001D";
                        }

                        result.payInfoList += "payInfoList.name" + "\u001F" + "机身号码:" + transactionData.deviceId + "\u001E";
                        result.payInfoList += "\u001D";
                        result.payInfoList += "payInfoList.name" + "\u001F" + "八达通号码:" + (transactionData.cardId.ToString()) + "\u001E";
                        result.payInfoList += "\u001D";
                        result.payInfoList += "payInfoList.name" + "\u001F" + "交易号码:" + transactionData.transactionId + "\u001E";
                        result.payInfoList += "\u001D";
                        result.payInfoList += "payInfoList.name" + "\u001F" + "交易时间:" + transactionData.date + " " + transactionData.time + "\u001E";
                        result.payInfoList += "\u001D";

                        // The transaction, remaining and discount values are each divided by 10
                        // and rounded to two places before NumberConver.GetFormatString formats
                        // them.
                        result.payInfoList += "payInfoList.name" + "\u001F" + "扣除金额:" + NumberConver.GetFormatString(Math.Round(transactionData.transactionValue / 10, 2)) + "\u001E";
                        result.payInfoList += "\u001D";
                        result.payInfoList += "payInfoList.name" + "\u001F" + "余额:" + NumberConver.GetFormatString(Math.Round(transactionData.remainingValue / 10, 2)) + "\u001E";
                        result.payInfoList += "\u001D";

                        // The discount line appears only when the transaction has a schemeId, and
                        // it is labelled with schemeNameStr.
                        if (!string.IsNullOrEmpty(transactionData.schemeId))
                        {
                            result.payInfoList += "payInfoList.name" + "\u001F" + transactionData.schemeNameStr + ":" + NumberConver.GetFormatString(Math.Round(transactionData.discountAmount / 10, 2)) + "\u001E";
                            result.payInfoList += "\u001D";
                        }


                        // The last top-up line is built from lastAddValueDate and
                        // lastAddValueTypeStr, and is skipped when that date is empty.
                        if (!string.IsNullOrEmpty(transactionData.lastAddValueDate))
                        {
                            string lastAddValueStr = "上次与" + transactionData.lastAddValueDate + transactionData.lastAddValueTypeStr + "充值";
                            result.payInfoList += "payInfoList.name" + "\u001F" + lastAddValueStr + "\u001E";
                            result.payInfoList += "\u001D";
                        }
                    }

                    // This block needs a login whose merType is "mot" and a row with paySsn. The
                    // details are read from the cache key "aomentong_" plus paySsn, and nothing is
                    // printed when that entry is empty. The one-second sleep runs for every
                    // qualifying row, even when the cache entry turns out to be missing.
                    if (entityCacheLogin != null && entityCacheLogin.merType == "mot" && !string.IsNullOrEmpty(p.paySsn))
                    {
                        System.Threading.Thread.Sleep(1000);

                        var strModeCacheData = CacheData.getItem("aomentong_" + p.paySsn);
                        if (!string.IsNullOrEmpty(strModeCacheData))
                        {
                            AoMengTongDto model = JsonConvert.DeserializeObject<AoMengTongDto>(strModeCacheData);
                            result.payInfoList += "payInfoList.name" + "\u001F" + GetLineStr("欢迎使用澳门通支付平台", width_p) + "\u001E";
                            result.payInfoList += "\u001D";
                            result.payInfoList += "payInfoList.name" + "\u001F" + "交易时间:" + model.payTime + "" + "\u001E";
                            result.payInfoList += "\u001D";
                            result.payInfoList += "payInfoList.name" + "\u001F" + "交易类型:" + model.type + "\u001E";
                            result.payInfoList += "\u001D";
                            // Both amounts go through NumberConver.FormatRawAmount instead of the
                            // division by 10 used in the block above.
                            result.payInfoList += "payInfoList.name" + "\u001F" + "应付金额:" + NumberConver.FormatRawAmount(model.payAmt) + "\u001E";
                            result.payInfoList += "\u001D";
                            result.payInfoList += "payInfoList.name" + "\u001F" + "实际消费:" + NumberConver.FormatRawAmount(model.userPayAmount) + "\u001E";
                            result.payInfoList += "\u001D";
                            result.payInfoList += "payInfoList.name" + "\u001F" + "账户类型:" + model.payChannelType + "\u001E";
                            result.payInfoList += "\u001D";
                            result.payInfoList += "payInfoList.name" + "\u001F" + "交易账户:" + model.buyerLoginId + "\u001E";
                            result.payInfoList += "\u001D";
                            result.payInfoList += "payInfoList.name" + "\u001F" + "商户交易号:" + model.outTransId + "\u001E";
                            result.payInfoList += "\u001D";

                            result.payInfoList += "payInfoList.name" + "\u001F" + "交易结算号:" + model.transId + "\u001E";
                            result.payInfoList += "\u001D";

                            result.payInfoList += "payInfoList.name" + "\u001F" + "参考号:" + model.tradeNo + "\u001E";
                            result.payInfoList += "\u001D";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks for the first PrintModel whose Id equals modelName, which defaults to
        /// "timeFeeList", and returns the ShowTxt of its sub-model matching timeFeeKey with every
        /// '[' and ']' removed, so "[abc]" becomes "abc". A single space is returned on no models,
        /// no such model, no sub-models or no match. Later models with the same Id are never
        /// examined, because of the breaks.
        /// </summary>
        private string GetTilteFromModels(List<PrintModel> printModels, string timeFeeKey , string modelName= "timeFeeList") {
            if (printModels == null || printModels.Count == 0) {
                return " ";
            }
            foreach (var m in printModels) {
                if (m.Id == modelName) {
                    if (m.SubModels == null || m.SubModels.Count <= 0) {
                        break;
                    }
                    foreach (var sub in m.SubModels) {
                        if (sub.Id == timeFeeKey) {
                            return sub.ShowTxt.Replace("[", "").Replace("]", "");
                        }
                    }
                    break;
                }
            }
            return " ";
        }

        /// <summary>
        /// Same lookup as GetTilteFromModels, fixed to the "servicesGoodsList" model. It returns a
        /// single space when nothing matches.
        /// </summary>
        private string GetServicesGoodsTilteFromModels(List<PrintModel> printModels, string key)
        {
            if (printModels == null || printModels.Count == 0)
            {
                return " ";
            }
            foreach (var m in printModels)
            {
                if (m.Id == "servicesGoodsList")
                {
                    if (m.SubModels == null || m.SubModels.Count <= 0)
                    {
                        break;
                    }
                    foreach (var sub in m.SubModels)
                    {
                        if (sub.Id == key)
                        {
                            return sub.ShowTxt.Replace("[", "").Replace("]", "");
                        }
                    }
                    break;
                }
            }
            return " ";
        }

        /// <summary>
        /// Splits minutes into whole hours and remaining minutes, so 135 gives "2小时15分钟". Negative
        /// input gives negative parts, because C# division and remainder truncate toward zero: -75
        /// gives -1 and -15.
        /// </summary>
        private string GetTimeFeeDescFromMins(long mins) {
            long h = mins / 60;
            long m = mins % 60;
            return h + "小时" + m + "分钟";
        }

        /// <summary>
        /// The cast to decimal keeps the fraction, so 1234 fen becomes 12.34 before formatting.
        /// Without it, integer division would drop the fraction.
        /// </summary>
        private string FenToYuan(long fen) {
            return NumberConver.GetFormatString(Math.Round((decimal)fen / 100, 2));
        }

        /// <summary>
        /// Does nothing when srcValue is empty or there are no models. Only the first "detailList"
        /// model is checked. A goodsPractice sub-model is added only when the sub-model list
        /// already has entries and none of them has that Id. A null or empty list is left
        /// unchanged, so the layout is saved only when something was actually added.
        /// </summary>
        private void PrintModelsReCheckOldModels(List<PrintModel> printModels,int width_p, string srcValue) {
            if (string.IsNullOrEmpty(srcValue) || printModels == null || printModels.Count == 0)
            {
                return;
            }
            for (int i = 0; i < printModels.Count; i++)
            {
                var m = printModels[i];
                if (m.Id == "detailList")
                {
                    bool hasSub = false;
                    if (m.SubModels != null && m.SubModels.Count > 0)
                    {
                        for (int j = 0; j < m.SubModels.Count; j++)
                        {
                            var subM = m.SubModels[j];
                            if (subM.Id == "detailList.goodsPractice")
                            {
                                hasSub = true;
                                break;
                            }
                        }
                        if (!hasSub)
                        {
                            // The new sub-model is 299 wide for an 80 paper width and 204 for any
                            // other width. It is appended after the existing sub-models.
                            m.SubModels.Add(new PrintModel { MaxWidth = width_p == 80 ? 299 : 204, Id = "detailList.goodsPractice", Show = true, X = 0, Y = 0, ShowTxt = "[自定义做法]", FontSize = 8, TextAlign = PrintTextAlign.Left });
                            SaveGoodsPracticeToPrintModel(printModels, width_p, srcValue);
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Chooses the storage id from srcValue and the paper width: "1" with width 80 gives "1",
        /// and "1" with another width gives "2". Any other srcValue gives "6" for width 80 and "7"
        /// otherwise. The whole printModels list is then saved under that id.
        /// </summary>
        private void SaveGoodsPracticeToPrintModel(List<PrintModel> printModels, int width_p, string srcValue) {
            string tmpId;
            if (srcValue == "1")
            {
                tmpId = width_p == 80 ? "1" : "2";
            }
            else
            {
                tmpId = width_p == 80 ? "6" : "7";
            }
            CacheData.SavePrintModel(tmpId, "", printModels, false);
        }
    }
}
