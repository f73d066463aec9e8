/*
 * Turns an order's payment data into the pay-info text block of a receipt, and keeps the saved
 * receipt layout up to date. It also has small helpers that read column titles from the layout,
 * format minutes as hours and minutes, and turn fen into yuan. The main method fills a
 * `ReceiptPrintDataEx` in place. It builds a list of `PayInfo` rows, then joins them into one
 * delimited string. Some rows also add card or wallet detail lines, taken from the `busiJson` text
 * or from a cached result found by pay serial number. The layout check changes the `PrintModel`
 * list in place. It saves the list only when a missing sub-model had to be added.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;

using CashRegisterApp.PrintModelService.Components;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Drivers;

using Newtonsoft.Json;
using ZXing;
using ZXing.Common;
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;
using CashRegisterApp.Common.Entity;
using QRCodeProvider.Library;
using CashRegisterApp.PrintModelService.Components.PrintData;
using CashRegisterApp.Common.Entity.OtherPay;
using static CashRegisterApp.Common.DataAccess.LocalProfileManager;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {

        /// <summary>
        /// Fills `result` from `data`: copied fields, masked phone and account text, and the
        /// delimited `payInfoList` string. `width_p` sets the width of the section headers built
        /// with `GetLineStr`. `data.orderState` must not be null, because its first use calls
        /// `Equals` on it. Nothing is returned; all output goes into `result`.
        /// </summary>
        private void ReceiptPrintSetPayInfoListNew(ReceiptPrintData data,
            int width_p, List<PrintModel> printModels, ReceiptPrintDataEx result)
        {
            // Every row label and the currency mark go through
            // `ReceiptPrintGetContextBySetModels`, using the sub-models found here. The printed
            // wording therefore depends on the layout passed in, not only on the source strings.
            var setModels = ReceiptPrintGetPayInfoSetModels(printModels);
            var rmb = ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("￥"));
            List<PayInfo> payInfoList = new List<PayInfo>();
            // These two fields are copied whatever the order state, unlike the member and balance
            // fields further down, which are set only outside the "01" branch.
            if (!string.IsNullOrEmpty(data.platHongBao))
            {
                result.platHongBao = data.platHongBao;
            }
            if (!string.IsNullOrEmpty(data.orderDisAmt))
            {
                result.orderDisAmt = data.orderDisAmt;
            }
            // There are two ways through here: state "01" (marked as a reservation order by the
            // comment below), and every other state. A state of "99" then adds refund rows after
            // either way.
            if (data.orderState.Equals("01"))
            {
                //预约单取支付金额
                if (!string.IsNullOrEmpty(data.payTypeExtraName))
                {
                    // When an extra pay type name is present, it gives a single row and
                    // `orderPayList` is skipped. Otherwise each entry in the list becomes its own
                    // row, carrying its `busiJson`, `paySsn` and `busiType`, which the joining
                    // loop uses later.
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(
                        setModels, data.payTypeExtraName),
                        value = rmb + data.payAmtExtra
                    });
                }
                else if (data.orderPayList != null && data.orderPayList.Length > 0)
                {

                    foreach (var payInfo in data.orderPayList)
                    {
                        payInfoList.Add(new PayInfo()
                        {
                            name = ReceiptPrintGetContextBySetModels(setModels, payInfo.payName),
                            value = rmb + payInfo.payAmt,
                            busiJson = payInfo.busiJson,
                            paySsn = payInfo.paySsn,
                            busiType = payInfo.busiType
                        });
                    }
                }

                // The sign of `payAmt` picks the label. For example "-3.50" gives the change-due
                // row, while "12.00" gives the amount-payable row. Only the amount-payable row is
                // flagged `TxtToImage`.
                if (NumberConver.GetFloat(data.payAmt) < 0)
                {
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("待找零金额")),
                        value = rmb + data.payAmt
                    });
                }
                else
                {
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("应付金额")),
                        value = rmb + data.payAmt
                    });
                    payInfoList[payInfoList.Count - 1].TxtToImage = true;
                }
            }
            else
            {
                // The cash layout is used only when there is no extra pay type and a received cash
                // amount is given. It gives three rows: amount due, cash received, and, if a
                // give-back amount is present, the change.
                if (string.IsNullOrEmpty(data.payTypeExtraName) && !string.IsNullOrEmpty(data.cashReceivedAmt))
                {
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("应收金额")),
                        value = rmb + data.orderAmt
                    });
                    payInfoList[payInfoList.Count - 1].TxtToImage = true;
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("现金实收")),
                        value = rmb + data.cashReceivedAmt
                    });
                    if (!string.IsNullOrEmpty(data.cashGiveBackAmt))
                    {
                        payInfoList.Add(new PayInfo()
                        {
                            name = ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("找零金额")),
                            value = rmb + data.cashGiveBackAmt
                        });
                    }
                }
                else
                {
                    // The label is chosen by state: "00" prints "amount due" and any other state
                    // prints "amount received". In both cases the value is `orderAmt`.
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(setModels, data.orderState.Equals("00") ? RenriTecConfig.zh("应收金额") : RenriTecConfig.zh("实收金额")),
                        value = rmb + data.orderAmt
                    });
                    payInfoList[payInfoList.Count - 1].TxtToImage = true;
                }

                // A combined payment prints a header row with a single space as its value, then
                // the two parts: `cashType` with `payAmt`, and the extra pay type with
                // `payAmtExtra`.
                if (!string.IsNullOrEmpty(data.payTypeExtraName))
                {
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("支付方式")) + "：" + ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("组合支付")),
                        value = " "
                    });
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(setModels, data.cashType),
                        value = rmb + data.payAmt
                    });
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(setModels, data.payTypeExtraName),
                        value = rmb + data.payAmtExtra
                    });
                }
                else if (data.orderPayList != null && data.orderPayList.Length > 1)
                {
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("支付方式")) + "：" + ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("多次支付")),
                        value = " "
                    });
                    foreach (var payInfo in data.orderPayList)
                    {
                        payInfoList.Add(new PayInfo()
                        {
                            name = ReceiptPrintGetContextBySetModels(setModels, payInfo.payName),
                            value = rmb + payInfo.payAmt
                        });
                        // A detail row follows a payment only when that payment has `busiJson` or
                        // a `paySsn`. Its label is `preAmtDesc` and its value is empty. It carries
                        // the busi fields so the joining loop can add the card or wallet block
                        // right after it.
                        if (!string.IsNullOrEmpty(payInfo.busiJson) || !string.IsNullOrEmpty(payInfo.paySsn))
                        {
                            payInfoList.Add(new PayInfo()
                            {
                                name = payInfo.preAmtDesc,
                                value = "",
                                busiJson = payInfo.busiJson,
                                paySsn = payInfo.paySsn,
                                busiType = payInfo.busiType
                            });
                        }
                    }
                }
                else if (!data.orderState.Equals("00"))
                {
                    // These start empty so that the row built below never carries null busi
                    // fields. With one pay entry they are taken from that entry; with no list,
                    // only `paySsn` is taken from `data`.
                    string busiJson = "";
                    string busiType = "";
                    string paySsn = "";
                    if (data.orderPayList != null && data.orderPayList.Length == 1)
                    {
                        busiJson = data.orderPayList[0].busiJson;
                        busiType = data.orderPayList[0].busiType;
                        paySsn = data.orderPayList[0].paySsn;
                    }
                    if (data.orderPayList != null && data.orderPayList.Length == 1)
                    {
                        busiJson = data.orderPayList[0].busiJson;
                        paySsn = data.orderPayList[0].paySsn;
                    }
                    if (data.orderPayList == null)
                    {
                        paySsn = data.paySsn;
                    }
                    // The pay method name is joined into the label with a full-width colon, and
                    // the value is a single space, so the row prints as one line of text.
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("支付方式")) + "：" + ReceiptPrintGetContextBySetModels(setModels, data.cashType),
                        value = " ",
                        busiJson = busiJson,
                        paySsn = paySsn,
                        busiType = busiType
                    });
                    // The `preAmtDesc` follow-up row is added only for exactly one entry that has
                    // a description. Unlike the multi-payment case, it carries no busi fields.
                    if (data.orderPayList != null && data.orderPayList.Length == 1 && !string.IsNullOrEmpty(data.orderPayList[0].preAmtDesc))
                    {
                        payInfoList.Add(new PayInfo()
                        {
                            name = data.orderPayList[0].preAmtDesc,
                            value = ""
                        });

                    }
                }

                /*终端付款 或 其他支付回传的账户余额，会员储值余额，会员名称*/
                if (!string.IsNullOrEmpty(data.giftAmt))
                {
                    // Joins both balances into one line, for example "主账户：￥80 赠送账户：￥20", using
                    // `rmb` as the currency mark. `mainAccountAmt` is used even if it is empty,
                    // because only `giftAmt` is checked.
                    result.giftAmt = RenriTecConfig.zh("主账户：") + rmb + data.mainAccountAmt + RenriTecConfig.zh(" 赠送账户：") + rmb + data.giftAmt;
                }
                if (!string.IsNullOrEmpty(data.memberName))
                {
                    result.memberName = data.memberName;
                }
                if (!string.IsNullOrEmpty(data.memberPhoneEx))
                {
                    result.memberPhone = data.memberPhoneEx;
                    // The phone is masked only if it has more than 7 characters and the
                    // "memberPhone" model has `PhoneHide` set to 1. Characters 4 to 7 become
                    // "****", so "12345678901" becomes "123****8901".
                    if (result.memberPhone.Length > 7 && printModels.Where(e => e.Id == "memberPhone" && e.PhoneHide == 1).Count() > 0)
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
                if (!string.IsNullOrEmpty(data.accountMemo))
                {
                    // `accountMemo` is a list of "name-number" items separated by '|'. The names
                    // are collected into `accountMemo0` and the numbers into `accountMemo1`, each
                    // joined by commas. For example "A-12345678|B-99" gives "A,B" and
                    // "123****8,99" when the "accountMemo1" model hides phones. An item with no
                    // '-' adds only to `accountMemo0`.
                    if (data.accountMemo.Contains("|"))
                    {
                        string[] arr = data.accountMemo.Split('|');
                        foreach (var item in arr)
                        {
                            // `+=` appends to whatever `result.accountMemo0` already holds. A null
                            // value counts as empty in C# string joining, so the first item starts
                            // the list.
                            result.accountMemo0 += item.Split('-')[0] + ",";
                            if (item.Split('-').Length > 1)
                            {
                                var s = item.Split('-')[1];
                                if (s.Length > 7)
                                {
                                    if (printModels.Where(e => e.Id == "accountMemo1" && e.PhoneHide == 1).Count() > 0)
                                    {
                                        s = s.Substring(0, 3) + "****" + s.Substring(7);
                                    }
                                }
                                result.accountMemo1 += s + ",";
                            }
                        }
                        // Removes the trailing comma left by the loop. Without this step the
                        // printed lists would end in ','.
                        result.accountMemo0 = result.accountMemo0.TrimEnd(',');
                        result.accountMemo1 = result.accountMemo1.TrimEnd(',');
                    }
                    else
                    {
                        // A single item with no '|' is split once. The text before the first '-'
                        // is the name and the text after it is the number, which gets the same
                        // more-than-7-character mask rule.
                        result.accountMemo0 = data.accountMemo.Split('-')[0];
                        if (data.accountMemo.Split('-').Length > 1)
                        {
                            result.accountMemo1 = data.accountMemo.Split('-')[1];
                            if (result.accountMemo1.Length > 7)
                            {
                                if (printModels.Where(e => e.Id == "accountMemo1" && e.PhoneHide == 1).Count() > 0)
                                {
                                    result.accountMemo1 = result.accountMemo1.Substring(0, 3) + "****" + result.accountMemo1.Substring(7);
                                }
                            }
                        }
                    }
                }
            }

            // For state "99", refund rows are added after the payment rows. If `curFundAmt` is
            // present, both this refund and the running total `reFundAmt` are printed; otherwise
            // only `reFundAmt` is printed.
            if (data.orderState.Equals("99"))
            {
                if (!string.IsNullOrEmpty(data.curFundAmt))
                {
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("本次退款金额")),
                        value = rmb + data.curFundAmt
                    });
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("累计退款金额")),
                        value = rmb + data.reFundAmt
                    });
                }
                else
                {
                    payInfoList.Add(new PayInfo()
                    {
                        name = ReceiptPrintGetContextBySetModels(setModels, RenriTecConfig.zh("退款金额")),
                        value = rmb + data.reFundAmt
                    });
                }

            }
            // Joins the rows into one string. Each field is written as key, U+001F, value, U+001E,
            // and each row ends with U+001D. For example one row reads
            // "payInfoList.name␟应付金额␞payInfoList.value␟￥12.00␞␝", where the marks stand for those
            // three control characters.
            if (payInfoList != null && payInfoList.Count > 0)
            {
                // `isFirst` starts as false and is not changed in this loop, so the `TxtToImage`
                // field is written only if that condition becomes true.
                bool isFirst = false;
                result.payInfoList = "";

                foreach (var payInfo in payInfoList)
                {
                    result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + payInfo.name + "\u001E";
                    result.payInfoList = result.payInfoList + "payInfoList.value\u001F" + payInfo.value + "\u001E";
                    if (isFirst && payInfo.TxtToImage)
                    {
                        result.payInfoList += "TxtToImage\u001F1\u001E";
                    }
                    result.payInfoList += "\u001D";
                    // The login cache is read and parsed again for each row. `loginInfo` stays
                    // null when the cache is empty, which turns off the shop-id line and the "mot"
                    // block below.
                    string cache_login = CacheData.getItem("cache_login");
                    CacheLoginInfo loginInfo = null;
                    if (!string.IsNullOrEmpty(cache_login))
                    {
                        loginInfo = JsonConvert.DeserializeObject<CacheLoginInfo>(cache_login);
                    }
                    // For rows with `busiType` "01" and `busiJson` set, the JSON is parsed into
                    // `TransactionData` and one line is added per field, under a header padded by
                    // `GetLineStr` to `width_p`. These lines have a name field only, and each ends
                    // its own row.
                    if (!string.IsNullOrEmpty(payInfo.busiJson) && payInfo.busiType == "01")
                    {
                        string temp = GetLineStr(RenriTecConfig.zh("八达通支付信息"), width_p);
                        var transactionData = JsonConvert.DeserializeObject<TransactionData>(payInfo.busiJson);
                        result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + temp + "\u001E";
                        result.payInfoList += "\u001D";
                        if (loginInfo != null)
                        {
                            result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("门店号:") + loginInfo.shopId + "\u001E";
                            result.payInfoList += "\u001D";
                        }
                        result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("机身号码:") + transactionData.deviceId + "\u001E";//DeviceId
                        result.payInfoList += "\u001D";
                        result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("八达通号码:") + transactionData.cardId.ToString() + "\u001E";//CardId
                        result.payInfoList += "\u001D";
                        result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("交易号码:") + transactionData.transactionId + "\u001E";//TransactionId
                        result.payInfoList += "\u001D";
                        result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("交易时间:") + transactionData.date + " " + transactionData.time + "\u001E";//Date,Time
                        result.payInfoList += "\u001D";
                        // The raw integer values are divided by 10 and rounded to 2 places before
                        // formatting. For example a `transactionValue` of 125 prints as 12.5, in
                        // the form `GetFormatString` gives.
                        result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("扣除金额:") + NumberConver.GetFormatString(Math.Round(((decimal)transactionData.transactionValue / (decimal)10), 2)) + "\u001E";//TransactionValue
                        result.payInfoList += "\u001D";
                        result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("余额:") + NumberConver.GetFormatString(Math.Round(((decimal)transactionData.remainingValue / (decimal)10), 2)) + "\u001E";//RemainingValue
                        result.payInfoList += "\u001D";
                        // The discount line is printed only when a scheme id is present. Its label
                        // is the scheme name, and its amount uses the same divide-by-10 rule.
                        if (!string.IsNullOrEmpty(transactionData.schemeId))
                        {
                            result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + transactionData.schemeNameStr + ":" + NumberConver.GetFormatString(Math.Round(((decimal)transactionData.discountAmount / (decimal)10), 2)) + "\u001E";//DiscountAmount
                            result.payInfoList += "\u001D";
                        }
                        if (!string.IsNullOrEmpty(transactionData.lastAddValueDate))
                        {
                            // This text is not passed through RenriTecConfig.zh, unlike the other
                            // labels, so it prints as written whatever the language setting.
                            string addBalanceDesc = "上次与" + transactionData.lastAddValueDate + transactionData.lastAddValueTypeStr + "充值";
                            result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + addBalanceDesc + "\u001E";
                            result.payInfoList += "\u001D";
                        }
                    }
                    //澳门通需要应签单
                    if (loginInfo != null && loginInfo.merType == "mot" && !string.IsNullOrEmpty(payInfo.paySsn))
                    {
                        // For merchants of type "mot", each row with a `paySsn` blocks the thread
                        // for one second. It then reads the cached result stored under
                        // "aomentong_" plus the serial number. With many such rows the delay adds
                        // up, one second per row.
                        Thread.Sleep(1000);
                        string amt_result = CacheData.getItem("aomentong_" + payInfo.paySsn);
                        // If no cached result is found, the row is printed without the detail
                        // block and no error is raised.
                        if (!string.IsNullOrEmpty(amt_result))
                        {
                            var amtResultDto = JsonConvert.DeserializeObject<AoMengTongDto>(amt_result);
                            result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + GetLineStr(RenriTecConfig.zh("欢迎使用澳门通支付平台"), width_p) + "\u001E";
                            result.payInfoList += "\u001D";
                            result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("交易时间:") + amtResultDto.payTime + "\u001E";//交易时间
                            result.payInfoList += "\u001D";
                            result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("交易类型:") + amtResultDto.type + "\u001E";//交易类型
                            result.payInfoList += "\u001D";
                            // Both amounts go through `NumberConver.FormatRawAmount`, not the
                            // divide-by-10 rule used in the "01" block. The two blocks therefore
                            // format their values in different ways.
                            result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("应付金额:") + NumberConver.FormatRawAmount(amtResultDto.payAmt) + "\u001E";//应付金额
                            result.payInfoList += "\u001D";
                            result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("实际消费:") + NumberConver.FormatRawAmount(amtResultDto.userPayAmount) + "\u001E";//实际消费
                            result.payInfoList += "\u001D";
                            result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("账户类型:") + amtResultDto.payChannelType + "\u001E";//账户类型
                            result.payInfoList += "\u001D";
                            result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("交易账户:") + amtResultDto.buyerLoginId + "\u001E";//交易账户
                            result.payInfoList += "\u001D";
                            result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("商户交易号:") + amtResultDto.outTransId + "\u001E";//商户交易号
                            result.payInfoList += "\u001D";
                            result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("交易结算号:") + amtResultDto.transId + "\u001E";//交易结算号
                            result.payInfoList += "\u001D";
                            result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + RenriTecConfig.zh("参考号:") + amtResultDto.tradeNo + "\u001E";//参考号
                            result.payInfoList += "\u001D";
                        }
                    }
                }
            }
        }

        /*根据时间费实体提取相应格式化后的标题*/
        private string GetTilteFromModels(List<PrintModel> printModels, string timeFeeKey, string modelName = "timeFeeList")
        {
            if (printModels == null || printModels.Count == 0)
            {
                return " ";
            }
            foreach (var item in printModels)
            {
                if (item.Id == modelName)
                {
                    // `break` rather than `continue`: once the named model is found, later models
                    // with the same Id are never looked at, even if this one has no sub-models.
                    if (item.SubModels == null || item.SubModels.Count <= 0)
                    {
                        break;
                    }
                    foreach (var submodel in item.SubModels)
                    {
                        if (submodel.Id == timeFeeKey)
                        {
                            return submodel.ShowTxt.Replace("[", "")
                                        .Replace("]", "");

                        }
                    }
                    break;
                }
            }

            return " ";
        }

        /*根据项目商品模型提取相应格式化后的标题*/
        private string GetServicesGoodsTilteFromModels(List<PrintModel> printModels, string key)
        {
            if (printModels == null || printModels.Count == 0)
            {
                return " ";
            }
            foreach (var item in printModels)
            {
                if (item.Id == "servicesGoodsList")
                {
                    if (item.SubModels == null || item.SubModels.Count <= 0)
                    {
                        break;
                    }
                    foreach (var submodel in item.SubModels)
                    {
                        if (submodel.Id == key)
                        {
                            return submodel.ShowTxt.Replace("[", "")
                                        .Replace("]", "");
                        }
                    }
                    break;
                }
            }

            return " ";
        }

        /*根据总分钟格式化时长*/
        private string GetTimeFeeDescFromMins(long mins)
        {
            // Uses integer division and remainder. For example 135 minutes gives 2 and 15, printed
            // as "2小时15分钟" after `zh`. A negative input keeps the sign on both parts, so -75 gives
            // -1 and -15.
            long h = mins / 60;
            long m = mins % 60;
            return h.ToString() + RenriTecConfig.zh("小时") + m.ToString() + RenriTecConfig.zh("分钟");
        }

        /*分转元*/
        private string FenToYuan(long fen)
        {
            // Divides by 100 in decimal, so there is no rounding drift from floating point. For
            // example 1234 fen gives 12.34 and then goes through `GetFormatString`; -5 gives
            // -0.05.
            return NumberConver.GetFormatString(Math.Round(((decimal)fen / 100), 2));
        }

        /// <summary>
        /// Makes sure the first "detailList" layout model has a "detailList.goodsPractice"
        /// sub-model. If one has to be added, the whole list is saved. Nothing is done when
        /// `srcValue` is empty or the list is empty.
        /// </summary>
        private void PrintModelsReCheckOldModels(List<PrintModel> printModels, int width_p, string srcValue)
        {
            if (string.IsNullOrEmpty(srcValue) || printModels == null || printModels.Count == 0)
            {
                return;
            }
            for (int i = 0; i < printModels.Count; i++)
            {
                var item = printModels[i];
                if (item.Id != "detailList")
                {
                    continue;
                }
                else
                {
                    bool isHas = false;
                    // A detail list with null or empty sub-models is left as it is and nothing is
                    // saved. Only a list that already has sub-models gets the new column.
                    if (item.SubModels != null && item.SubModels.Count > 0)
                    {
                        for (int q = 0; q < item.SubModels.Count; q++)
                        {
                            if (item.SubModels[q].Id == "detailList.goodsPractice")
                            {
                                isHas = true;
                                break;
                            }
                        }
                        if (!isHas)
                        {
                            item.SubModels.Add(new PrintModel
                            {
                                MaxWidth = width_p == 80 ? 299 : 204,
                                Id = "detailList.goodsPractice",
                                Show = true,
                                X = 0,
                                Y = 0,
                                ShowTxt = RenriTecConfig.zh("[自定义做法]"),
                                FontSize = 8,
                                TextAlign = PrintTextAlign.Left
                            });
                            // Saving happens only when the sub-model was just added. A layout that
                            // already has it is not saved again, so each layout is saved only once
                            // by this check.
                            SaveGoodsPracticeToPrintModel(printModels, width_p, srcValue);
                        }
                    }
                    // Returns after the first "detailList" model, whether or not anything changed.
                    // Later models with the same Id are never checked.
                    return;
                }
            }
        }

        private void SaveGoodsPracticeToPrintModel(List<PrintModel> printModels, int width_p, string srcValue)
        {
            string modelType;
            // The saved model type is picked by `srcValue` and width. "1" with width 80 gives "1",
            // "1" with any other width gives "2", any other source with width 80 gives "6", and
            // the rest give "7".
            if (srcValue == "1")
            {
                modelType = width_p == 80 ? "1" : "2";
            }
            else
            {
                modelType = width_p == 80 ? "6" : "7";
            }
            // Stores the already changed list under the chosen type through
            // `CacheData.SavePrintModel`, passing an empty string and false as its other
            // arguments.
            CacheData.SavePrintModel(modelType, "", printModels, false);
        }
    }
}
