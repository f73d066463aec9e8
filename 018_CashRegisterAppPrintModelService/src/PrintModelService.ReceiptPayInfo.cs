/*
 * Builds the payment section of a receipt by turning fields of ReceiptPrintData into an ordered
 * list of name/value rows, choosing labels from orderState and from which payment fields are
 * filled in. When the print template list has an element with Id "accountMemo0", member and
 * account details go into separate fields on ReceiptPrintDataEx, with phone masking driven by the
 * template's PhoneHide flags, instead of becoming rows. Refund rows are appended last, and the
 * whole list is then flattened into the single string result.payInfoList using ASCII unit, record
 * and group separator characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.PrintModelService.Components.PrintData;
using ZXing;
using ZXing.Common;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {

        #region 小票打印模板封装 内部方法
        /// <summary>
        /// Fills result.payInfoList, and for templates with an accountMemo0 element also the member
        /// fields of result; printModels is only read, to test for element Ids and PhoneHide, and
        /// width_p is only passed on to GetLineStr.
        /// </summary>
        private void ReceiptPrintSetPayInfoList(ReceiptPrintData data, int width_p, List<PrintModel> printModels, ReceiptPrintDataEx result)
        {
            // Row order here is the print order: optional red-packet and original-amount rows,
            // then the state-specific amount and payment rows, then refund rows.
            List<PayInfo> ls = new List<PayInfo>();
            if (!string.IsNullOrEmpty(data.platHongBao))
            {
                ls.Add(new PayInfo() { name = "红包金额", value = "￥" + data.platHongBao });
            }

            if (!string.IsNullOrEmpty(data.orderDisAmt))
            {
                ls.Add(new PayInfo() { name = "原订单金额", value = "￥" + data.orderDisAmt });
            }

            // orderState is compared with Equals, so a null orderState throws here rather than
            // falling through to the else branch.
            if (data.orderState.Equals("01"))
            {
                // A filled payTypeExtraName shows a single extra-payment row and suppresses the
                // per-payment rows from orderPayList.
                if (!string.IsNullOrEmpty(data.payTypeExtraName))
                {
                    ls.Add(new PayInfo() { name = data.payTypeExtraName, value = "￥" + data.payAmtExtra });
                }
                else if (data.orderPayList != null && data.orderPayList.Length > 0)
                {
                    foreach (var payment in data.orderPayList)
                    {
                        ls.Add(new PayInfo() { name = payment.payName, value = "￥" + payment.payAmt });
                    }
                }
                // A negative payAmt is printed as-is under the change-due label; otherwise it
                // becomes the payable row, the only row in this branch flagged TxtToImage.
                if (NumberConver.GetFloat(data.payAmt) < 0)
                {
                    ls.Add(new PayInfo() { name = "待找零金额", value = "￥" + data.payAmt });
                }
                else
                {
                    ls.Add(new PayInfo() { name = "应付金额", value = "￥" + data.payAmt });
                    ls[ls.Count - 1].TxtToImage = true;
                }
            }
            else
            {
                // Cash-tendered layout is used only for non-combined payments where
                // cashReceivedAmt is present: receivable amount, cash received, and change if any.
                if (string.IsNullOrEmpty(data.payTypeExtraName) && !string.IsNullOrEmpty(data.cashReceivedAmt))
                {
                    ls.Add(new PayInfo() { name = "应收金额", value = "￥" + data.orderAmt });
                    ls[ls.Count - 1].TxtToImage = true;
                    ls.Add(new PayInfo() { name = "现金实收", value = "￥" + data.cashReceivedAmt });

                    if (!string.IsNullOrEmpty(data.cashGiveBackAmt))
                    {
                        ls.Add(new PayInfo() { name = "找零金额", value = "￥" + data.cashGiveBackAmt });
                    }
                }
                else
                {
                    // orderState "00" labels orderAmt as receivable, any other state in this
                    // branch as received.
                    ls.Add(new PayInfo() { name = data.orderState.Equals("00") ? "应收金额" : "实收金额", value = "￥" + data.orderAmt });
                    ls[ls.Count - 1].TxtToImage = true;
                }
                // Combined payment lists the primary method with payAmt and the extra method with
                // payAmtExtra; the single space in value keeps the header row's value field
                // non-empty.
                if (!string.IsNullOrEmpty(data.payTypeExtraName)) //组合支付
                {
                    ls.Add(new PayInfo() { name = "支付方式：组合支付", value = " " });
                    ls.Add(new PayInfo() { name = data.cashType, value = "￥" + data.payAmt });
                    ls.Add(new PayInfo() { name = data.payTypeExtraName, value = "￥" + data.payAmtExtra });
                }
                else if (data.orderPayList != null && data.orderPayList.Length > 1) //多次支付
                {
                    ls.Add(new PayInfo() { name = "支付方式：多次支付", value = " " });
                    foreach (var payment in data.orderPayList)
                    {
                        ls.Add(new PayInfo() { name = payment.payName, value = "￥" + payment.payAmt });
                        if (!string.IsNullOrEmpty(payment.preAmtDesc))
                        {
                            ls.Add(new PayInfo() { name = payment.preAmtDesc, value = "" });
                        }
                    }
                }
                else if (!data.orderState.Equals("00"))
                {
                    ls.Add(new PayInfo() { name = "支付方式：" + data.cashType, value = " " });
                    if (data.orderPayList != null && data.orderPayList.Length == 1 && !string.IsNullOrEmpty(data.orderPayList[0].preAmtDesc))
                    {
                        ls.Add(new PayInfo() { name = data.orderPayList[0].preAmtDesc, value = "" });
                    }
                }


                // Presence of an accountMemo0 template element switches member info to separate
                // result fields; without it, member info is appended as rows below.
                if (printModels.Where(e => e.Id == "accountMemo0").Count() > 0)//独立打印会员信息
                {
                    if (!string.IsNullOrEmpty(data.giftAmt))
                    {
                        // Same text as the inline row at 200, but stored for its own template
                        // element.
                        result.giftAmt = "主账户：￥" + data.mainAccountAmt + " 赠送账户：￥" + data.giftAmt;
                    }
                    if (!string.IsNullOrEmpty(data.memberName))
                    {
                        result.memberName = data.memberName;
                    }
                    if (!string.IsNullOrEmpty(data.memberPhoneEx))
                    {
                        result.memberPhone = data.memberPhoneEx;
                        // Masking needs a memberPhone element with PhoneHide == 1 and more than 7
                        // characters, e.g. "12345678901" becomes "123****8901" (first 3 kept,
                        // characters 3 to 6 replaced, rest from index 7 kept).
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
                    if (!string.IsNullOrEmpty(data.addPoint))
                    {
                        result.addPoint = data.addPoint;
                    }
                    if (!string.IsNullOrEmpty(data.totalPoint))
                    {
                        result.totalPoint = data.totalPoint;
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
                        // accountMemo holds entries separated by '|', each "name-phone"; names
                        // collect into accountMemo0 and phones into accountMemo1, both
                        // comma-joined.
                        if (data.accountMemo.Contains('|'))
                        {
                            foreach (var item in data.accountMemo.Split('|'))
                            {
                                // accountMemo0 starts unset, and string concatenation treats null
                                // as empty, so the first entry adds no leading text; for
                                // "A-111|B-222" this yields "A,B," before trimming.
                                result.accountMemo0 = result.accountMemo0 + item.Split('-')[0] + ",";
                                // Entries without '-' add a name but no phone, so the two comma
                                // lists can differ in length.
                                if (item.Split('-').Length > 1)
                                {
                                    var phone = item.Split('-')[1];
                                    if (phone.Length > 7)
                                    {
                                        // Phone masking here is controlled by the accountMemo1
                                        // element's PhoneHide, not the memberPhone element's.
                                        if (printModels.Where(e => e.Id == "accountMemo1" && e.PhoneHide == 1).Count() > 0)
                                        {
                                            phone = phone.Substring(0, 3) + "****" + phone.Substring(7);
                                        }
                                    }
                                    result.accountMemo1 = result.accountMemo1 + phone + ",";
                                }
                            }
                            // Removes the trailing comma left by the loop, e.g. "A,B," becomes
                            // "A,B".
                            result.accountMemo0 = result.accountMemo0.TrimEnd(',');
                            result.accountMemo1 = result.accountMemo1.TrimEnd(',');
                        }
                        else
                        {
                            // Single-entry memo: text before the first '-' is the name, the second
                            // segment the phone, masked under the same accountMemo1 rule.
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
                else
                {
                    // Inline layout: each member detail becomes a row whose whole text sits in
                    // name and whose value is a single space.
                    if (!string.IsNullOrEmpty(data.giftAmt))
                    {
                        ls.Add(new PayInfo() { name = "主账户：￥" + data.mainAccountAmt + " 赠送账户：￥" + data.giftAmt, value = " " });
                    }
                    if (!string.IsNullOrEmpty(data.memberName))
                    {
                        ls.Add(new PayInfo() { name = "会员名称：" + data.memberName, value = " " });
                    }

                    // This path prints memberPhone unmasked, while the separate-field path uses
                    // memberPhoneEx with optional masking.
                    if (!string.IsNullOrEmpty(data.memberPhone))
                    {
                        ls.Add(new PayInfo() { name = "会员手机号：" + data.memberPhone, value = " " });
                    }
                    if (!string.IsNullOrEmpty(data.entityCardNumber))
                    {
                        ls.Add(new PayInfo() { name = "会员卡号：" + data.entityCardNumber, value = " " });
                    }
                    if (!string.IsNullOrEmpty(data.yfkBalance))
                    {
                        ls.Add(new PayInfo() { name = "当日可用余额：￥" + data.yfkBalance, value = " " });
                    }
                    if (!string.IsNullOrEmpty(data.totalBalance))
                    {
                        ls.Add(new PayInfo() { name = "会员卡余额：￥" + data.totalBalance, value = " " });
                    }
                    if (!string.IsNullOrEmpty(data.addPoint))
                    {
                        ls.Add(new PayInfo() { name = "本次增加积分：" + data.addPoint, value = " " });
                    }
                    if (!string.IsNullOrEmpty(data.totalPoint))
                    {
                        ls.Add(new PayInfo() { name = "当前剩余积分：" + data.totalPoint, value = " " });
                    }
                    if (!string.IsNullOrEmpty(data.timesCardInfo))
                    {
                        // Times-card details get a heading row built by GetLineStr with the paper
                        // width, followed by the raw timesCardInfo row.
                        ls.Add(new PayInfo() { name = GetLineStr("会员次卡", width_p), value = " " });
                        ls.Add(new PayInfo() { name = data.timesCardInfo, value = " " });
                    }
                    if (!string.IsNullOrEmpty(data.accountMemo))
                    {
                        // The memo is split only on '-', so the name is the text before the first
                        // '-' and the phone the second segment, with no masking.
                        ls.Add(new PayInfo() { name = "挂账人：" + data.accountMemo.Split('-')[0], value = " " });
                        if (data.accountMemo.Split('-').Length > 1)
                        {
                            ls.Add(new PayInfo() { name = "挂账人手机：" + data.accountMemo.Split('-')[1], value = " " });
                        }
                    }
                }
            }

            //退款
            if (data.orderState.Equals("99"))
            {
                // When curFundAmt is present, both the current and cumulative refund amounts are
                // shown; otherwise only the reFundAmt total.
                if (!string.IsNullOrEmpty(data.curFundAmt))
                {
                    ls.Add(new PayInfo() { name = "本次退款金额", value = "￥" + data.curFundAmt });
                    ls.Add(new PayInfo() { name = "累计退款金额", value = "￥" + data.reFundAmt });
                }
                else
                {
                    ls.Add(new PayInfo() { name = "退款金额", value = "￥" + data.reFundAmt });
                }
            }

            if (ls != null && ls.Count > 0)
            {
                bool TxtToImage = false;
                // Reset to empty so each item can be appended; if ls is empty the field is left as
                // it was.
                result.payInfoList = "";
                foreach (var item in ls)
                {
                    // Each field is written as key, unit separator (31), text, record separator
                    // (30), e.g. name "X" gives "payInfoList.name", char 31, "X", char 30.
                    result.payInfoList = result.payInfoList + "payInfoList.name" + (char)31 + item.name + (char)30;
                    result.payInfoList = result.payInfoList + "payInfoList.value" + (char)31 + item.value + (char)30;
                    if (TxtToImage && item.TxtToImage)
                    {
                        result.payInfoList += "TxtToImage" + (char)31 + "1" + (char)30;
                    }
                    // The group separator (29) ends one row, so a consumer can split the string on
                    // 29 for rows, on 30 for fields and on 31 for key and text.
                    result.payInfoList += (char)29;
                }
            }
        }
        #endregion
    }
}
