/*
 * Builds the payment-summary section of a receipt. It collects name/value rows from the receipt
 * data, choosing them by order state and payment mix, then flattens the rows into one delimited
 * string on the result object. If the template models include one with Id "accountMemo0", member
 * and account-memo details go into separate result fields, with phone masking controlled by the
 * PhoneHide flags on template models. Otherwise those details become plain text rows in the same
 * list. Refund rows for state "99" are added last, and the method writes only to result.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.PrintModelService.Components.PrintData;
using QRCodeProvider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using ZXing;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {
        /// <summary>
        /// Fills result.payInfoList, and in the template-driven member case several member fields,
        /// from data. printModels is only searched by Id and PhoneHide, never changed. width_p is
        /// used only for the times-card header row.
        /// </summary>
        private void ReceiptPrintSetPayInfoList(CashRegisterApp.PrintModelService.Components.PrintData.ReceiptPrintData data, int width_p, List<PrintModel> printModels, CashRegisterApp.PrintModelService.Components.PrintData.ReceiptPrintDataEx result)
        {
            // Rows are collected in display order, and that order becomes the print order once
            // they are serialized at the end.
            List<CashRegisterApp.PrintModelService.Components.PrintData.PayInfo> source = new List<CashRegisterApp.PrintModelService.Components.PrintData.PayInfo>();
            // The optional leading rows come first, before the state-specific amount rows. An
            // empty or null string skips the row, so only fields that are present get printed.
            bool flag = !string.IsNullOrEmpty(data.platHongBao);
            if (flag)
            {
                source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                {
                    name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("红包金额"),
                    value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.platHongBao
                });
            }
            bool flag2 = !string.IsNullOrEmpty(data.orderDisAmt);
            if (flag2)
            {
                source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                {
                    name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("原订单金额"),
                    value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.orderDisAmt
                });
            }
            // orderState is dereferenced directly, so it must be non-null. "01" takes this branch;
            // every other value, including "00" and "99", goes to the else branch.
            bool flag3 = data.orderState.Equals("01");
            if (flag3)
            {
                // A named extra payment type takes priority, and then the per-payment list is not
                // printed at all.
                bool flag4 = !string.IsNullOrEmpty(data.payTypeExtraName);
                if (flag4)
                {
                    source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                    {
                        name = data.payTypeExtraName,
                        value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.payAmtExtra
                    });
                }
                else
                {
                    // Each payment entry becomes its own row. A null or empty array adds nothing
                    // here.
                    bool flag5 = data.orderPayList != null && data.orderPayList.Length != 0;
                    if (flag5)
                    {
                        foreach (CashRegisterApp.PrintModelService.Components.PrintData.OrderPayList orderPayList in data.orderPayList)
                        {
                            source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                            {
                                name = orderPayList.payName,
                                value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + orderPayList.payAmt
                            });
                        }
                    }
                }
                // The sign of payAmt, parsed by GetFloat, picks the label. Below zero gives the
                // change-due label; zero or above gives the payable label. The raw string is
                // printed either way, so "-3.50" shows as "￥-3.50".
                bool flag6 = Common.AppConfig.NumberConver.GetFloat(data.payAmt) < 0f;
                if (flag6)
                {
                    source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                    {
                        name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("待找零金额"),
                        value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.payAmt
                    });
                }
                else
                {
                    source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                    {
                        name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("应付金额"),
                        value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.payAmt
                    });
                    // Marks the row just added; the serialization loop below reads this flag.
                    source[source.Count - 1].TxtToImage = true;
                }
            }
            else
            {
                // Cash handling applies only when there is no extra payment type and a
                // cash-received amount is present. It prints the receivable amount, the cash
                // received and, if present, the change.
                bool flag7 = string.IsNullOrEmpty(data.payTypeExtraName) && !string.IsNullOrEmpty(data.cashReceivedAmt);
                if (flag7)
                {
                    source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                    {
                        name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("应收金额"),
                        value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.orderAmt
                    });
                    // Index Count - 1 is the receivable row just added, so only that row carries
                    // the flag, not the cash rows after it.
                    source[source.Count - 1].TxtToImage = true;
                    source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                    {
                        name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("现金实收"),
                        value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.cashReceivedAmt
                    });
                    // The change row is optional even when cash was received.
                    bool flag8 = !string.IsNullOrEmpty(data.cashGiveBackAmt);
                    if (flag8)
                    {
                        source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                        {
                            name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("找零金额"),
                            value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.cashGiveBackAmt
                        });
                    }
                }
                else
                {
                    // The same orderAmt is printed under one of two labels: "00" uses the
                    // receivable label, and any other state uses the received label.
                    source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                    {
                        name = (data.orderState.Equals("00") ? CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("应收金额") : CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("实收金额")),
                        value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.orderAmt
                    });
                    source[source.Count - 1].TxtToImage = true;
                }
                // The payment-method section follows. A named extra type means a combined payment:
                // a header row with a blank value, then cashType with payAmt, then the extra type
                // with payAmtExtra.
                bool flag9 = !string.IsNullOrEmpty(data.payTypeExtraName);
                if (flag9)
                {
                    source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                    {
                        name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("支付方式：") + CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("组合支付"),
                        value = " "
                    });
                    source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                    {
                        name = data.cashType,
                        value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.payAmt
                    });
                    source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                    {
                        name = data.payTypeExtraName,
                        value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.payAmtExtra
                    });
                }
                else
                {
                    // More than one payment entry lists every payment under a header. Exactly one
                    // entry falls through to the single-method line below, using cashType rather
                    // than the entry's payName.
                    bool flag10 = data.orderPayList != null && data.orderPayList.Length > 1;
                    if (flag10)
                    {
                        source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                        {
                            name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("支付方式：") + CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("多次支付"),
                            value = " "
                        });
                        // A payment's preAmtDesc, when present, is printed right under that
                        // payment as a row with an empty value.
                        foreach (CashRegisterApp.PrintModelService.Components.PrintData.OrderPayList orderPayList2 in data.orderPayList)
                        {
                            source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                            {
                                name = orderPayList2.payName,
                                value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + orderPayList2.payAmt
                            });
                            bool flag11 = !string.IsNullOrEmpty(orderPayList2.preAmtDesc);
                            if (flag11)
                            {
                                source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                                {
                                    name = orderPayList2.preAmtDesc,
                                    value = ""
                                });
                            }
                        }
                    }
                    else
                    {
                        // State "00" prints no payment-method line in this fallback. Other states
                        // print cashType, plus the single entry's preAmtDesc if there is exactly
                        // one entry and it has one.
                        bool flag12 = !data.orderState.Equals("00");
                        if (flag12)
                        {
                            source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                            {
                                name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("支付方式：") + data.cashType,
                                value = " "
                            });
                            // The Length == 1 check also protects the [0] index, because an empty
                            // array fails it before any indexing.
                            bool flag13 = data.orderPayList != null && data.orderPayList.Length == 1 && !string.IsNullOrEmpty(data.orderPayList[0].preAmtDesc);
                            if (flag13)
                            {
                                source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                                {
                                    name = data.orderPayList[0].preAmtDesc,
                                    value = ""
                                });
                            }
                        }
                    }
                }
                // A template model with Id "accountMemo0" switches the member and memo details to
                // separate result fields, which the template places itself. Without it, the else
                // branch appends them as text rows.
                bool flag14 = printModels.Where((PrintModel e) => e.Id == "accountMemo0").Count<PrintModel>() > 0;
                if (flag14)
                {
                    bool flag15 = !string.IsNullOrEmpty(data.giftAmt);
                    if (flag15)
                    {
                        // Main and gift account amounts are combined into one string, but only
                        // when giftAmt is present. mainAccountAmt is printed even if empty.
                        result.giftAmt = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("主账户：￥") + data.mainAccountAmt + CashRegisterApp.Common.AppConfig.RenriTecConfig.zh(" 赠送账户：￥") + data.giftAmt;
                    }
                    bool flag16 = !string.IsNullOrEmpty(data.memberName);
                    if (flag16)
                    {
                        result.memberName = data.memberName;
                    }
                    // This branch reads memberPhoneEx, while the row-based branch below reads
                    // memberPhone.
                    bool flag17 = !string.IsNullOrEmpty(data.memberPhoneEx);
                    if (flag17)
                    {
                        result.memberPhone = data.memberPhoneEx;
                        // Masking needs more than 7 characters and a "memberPhone" template model
                        // with PhoneHide == 1. The length check keeps Substring(7) in range.
                        bool flag18 = result.memberPhone.Length > 7 && printModels.Where((PrintModel e) => e.Id == "memberPhone" && e.PhoneHide == 1).Count<PrintModel>() > 0;
                        if (flag18)
                        {
                            // Keeps the first three characters, replaces characters 3 to 6 with
                            // four asterisks, and keeps the rest. For example, "12345678901"
                            // becomes "123****8901".
                            result.memberPhone = result.memberPhone.Substring(0, 3) + "****" + result.memberPhone.Substring(7);
                        }
                    }
                    // Each remaining field below is copied only when non-empty, so any value
                    // result already holds is kept when the data field is missing.
                    bool flag19 = !string.IsNullOrEmpty(data.entityCardNumber);
                    if (flag19)
                    {
                        result.entityCardNumber = data.entityCardNumber;
                    }
                    bool flag20 = !string.IsNullOrEmpty(data.yfkBalance);
                    if (flag20)
                    {
                        result.yfkBalance = data.yfkBalance;
                    }
                    bool flag21 = !string.IsNullOrEmpty(data.totalBalance);
                    if (flag21)
                    {
                        result.totalBalance = data.totalBalance;
                    }
                    bool flag22 = !string.IsNullOrEmpty(data.trBalance);
                    if (flag22)
                    {
                        result.trBalance = data.trBalance;
                    }
                    bool flag23 = !string.IsNullOrEmpty(data.giveBalance);
                    if (flag23)
                    {
                        result.giveBalance = data.giveBalance;
                    }
                    bool flag24 = !string.IsNullOrEmpty(data.addPoint);
                    if (flag24)
                    {
                        result.addPoint = data.addPoint;
                    }
                    bool flag25 = !string.IsNullOrEmpty(data.totalPoint);
                    if (flag25)
                    {
                        result.totalPoint = data.totalPoint;
                    }
                    bool flag26 = !string.IsNullOrEmpty(data.orderDisPoint);
                    if (flag26)
                    {
                        result.orderDisPoint = data.orderDisPoint;
                    }
                    bool flag27 = !string.IsNullOrEmpty(data.timesCardInfo);
                    if (flag27)
                    {
                        result.timesCardInfo = data.timesCardInfo;
                    }
                    // accountMemo holds one or more name-phone pairs. Pairs are separated by '|',
                    // and within each pair the name comes before the first '-'.
                    bool flag28 = !string.IsNullOrEmpty(data.accountMemo);
                    if (flag28)
                    {
                        // The multi-entry form builds comma-joined lists: names go into
                        // accountMemo0 and phones into accountMemo1.
                        bool flag29 = data.accountMemo.Contains('|');
                        if (flag29)
                        {
                            string[] memoParts = data.accountMemo.Split(new char[]
                            {
                                '|'
                            });
                            // Traced example: "A-111|B-222" gives accountMemo0 "A,B" and
                            // accountMemo1 "111,222" after the trailing commas are trimmed.
                            for (int k = 0; k < memoParts.Length; k++)
                            {
                                string memoPart = memoParts[k];
                                // Appends to whatever accountMemo0 already holds, and in C# a null
                                // start simply concatenates as empty. An entry with no '-' still
                                // contributes its whole text as the name.
                                result.accountMemo0 = result.accountMemo0 + memoPart.Split(new char[]
                                {
                                    '-'
                                })[0] + ",";
                                // Only entries with a '-' add a phone. An entry without one adds a
                                // name but no phone, so the two lists can differ in length.
                                bool flag30 = memoPart.Split(new char[]
                                {
                                    '-'
                                }).Length > 1;
                                if (flag30)
                                {
                                    string memoPhone = memoPart.Split(new char[]
                                    {
                                        '-'
                                    })[1];
                                    // The length check keeps Substring(7) in range. Shorter phones
                                    // are printed unmasked.
                                    bool flag31 = memoPhone.Length > 7;
                                    if (flag31)
                                    {
                                        // Masking of memo phones is controlled by the
                                        // "accountMemo1" template model's PhoneHide, separately
                                        // from the member phone.
                                        bool flag32 = printModels.Where((PrintModel e) => e.Id == "accountMemo1" && e.PhoneHide == 1).Count<PrintModel>() > 0;
                                        if (flag32)
                                        {
                                            memoPhone = memoPhone.Substring(0, 3) + "****" + memoPhone.Substring(7);
                                        }
                                    }
                                    result.accountMemo1 = result.accountMemo1 + memoPhone + ",";
                                }
                            }
                            // Each entry appended a trailing comma, and trimming removes the last
                            // one.
                            result.accountMemo0 = result.accountMemo0.TrimEnd(new char[]
                            {
                                ','
                            });
                            result.accountMemo1 = result.accountMemo1.TrimEnd(new char[]
                            {
                                ','
                            });
                        }
                        else
                        {
                            // The single-entry form splits once on '-'. The name is index 0, and
                            // the phone, if any, is index 1. For "A-111", accountMemo0 is "A" and
                            // accountMemo1 is "111".
                            result.accountMemo0 = data.accountMemo.Split(new char[]
                            {
                                '-'
                            })[0];
                            bool flag33 = data.accountMemo.Split(new char[]
                            {
                                '-'
                            }).Length > 1;
                            if (flag33)
                            {
                                // Only the second segment is kept, so any text after a second '-'
                                // is dropped.
                                result.accountMemo1 = data.accountMemo.Split(new char[]
                                {
                                    '-'
                                })[1];
                                // Same masking rule as the list form: more than 7 characters, and
                                // PhoneHide == 1 on the "accountMemo1" model.
                                bool flag34 = result.accountMemo1.Length > 7;
                                if (flag34)
                                {
                                    bool flag35 = printModels.Where((PrintModel e) => e.Id == "accountMemo1" && e.PhoneHide == 1).Count<PrintModel>() > 0;
                                    if (flag35)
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
                    // Row-based fallback for member details. Each field becomes a text row whose
                    // label and value are joined in name, and whose value is a single space.
                    bool flag36 = !string.IsNullOrEmpty(data.giftAmt);
                    if (flag36)
                    {
                        source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                        {
                            name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("主账户：￥") + data.mainAccountAmt + CashRegisterApp.Common.AppConfig.RenriTecConfig.zh(" 赠送账户：￥") + data.giftAmt,
                            value = " "
                        });
                    }
                    bool flag37 = !string.IsNullOrEmpty(data.memberName);
                    if (flag37)
                    {
                        source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                        {
                            name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("会员名称：") + data.memberName,
                            value = " "
                        });
                    }
                    // Unlike the field-based branch, this prints memberPhone, not memberPhoneEx,
                    // and never masks it.
                    bool flag38 = !string.IsNullOrEmpty(data.memberPhone);
                    if (flag38)
                    {
                        source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                        {
                            name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("会员手机号：") + data.memberPhone,
                            value = " "
                        });
                    }
                    bool flag39 = !string.IsNullOrEmpty(data.entityCardNumber);
                    if (flag39)
                    {
                        source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                        {
                            name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("会员卡号：") + data.entityCardNumber,
                            value = " "
                        });
                    }
                    bool flag40 = !string.IsNullOrEmpty(data.yfkBalance);
                    if (flag40)
                    {
                        source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                        {
                            name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("当日可用余额：￥") + data.yfkBalance,
                            value = " "
                        });
                    }
                    bool flag41 = !string.IsNullOrEmpty(data.totalBalance);
                    if (flag41)
                    {
                        source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                        {
                            name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("会员卡余额：￥") + data.totalBalance,
                            value = " "
                        });
                    }
                    bool flag42 = !string.IsNullOrEmpty(data.addPoint);
                    if (flag42)
                    {
                        source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                        {
                            name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("本次增加积分：") + data.addPoint,
                            value = " "
                        });
                    }
                    bool flag43 = !string.IsNullOrEmpty(data.totalPoint);
                    if (flag43)
                    {
                        source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                        {
                            name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("当前剩余积分：") + data.totalPoint,
                            value = " "
                        });
                    }
                    // The times-card section gets a header row built by GetLineStr from the label
                    // and width_p, followed by the card info as its own row.
                    bool flag44 = !string.IsNullOrEmpty(data.timesCardInfo);
                    if (flag44)
                    {
                        source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                        {
                            name = GetLineStr(CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("会员次卡"), width_p),
                            value = " "
                        });
                        source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                        {
                            name = data.timesCardInfo,
                            value = " "
                        });
                    }
                    // Only the first '-' split is used: the name is printed as one row and, if
                    // present, the second segment as a phone row. A '|'-separated memo is not
                    // split here, so its text lands in the name row as it stands.
                    bool flag45 = !string.IsNullOrEmpty(data.accountMemo);
                    if (flag45)
                    {
                        source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                        {
                            name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("挂账人：") + data.accountMemo.Split(new char[]
                            {
                                '-'
                            })[0],
                            value = " "
                        });
                        bool flag46 = data.accountMemo.Split(new char[]
                        {
                            '-'
                        }).Length > 1;
                        if (flag46)
                        {
                            source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                            {
                                name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("挂账人手机：") + data.accountMemo.Split(new char[]
                                {
                                    '-'
                                })[1],
                                value = " "
                            });
                        }
                    }
                }
            }
            // Refund rows are added after all other rows. A "99" order has already passed through
            // the else branch above, so these follow its amount and payment rows.
            bool flag47 = data.orderState.Equals("99");
            if (flag47)
            {
                // When curFundAmt is present, it prints both this refund and the cumulative
                // refund. Otherwise only the cumulative reFundAmt is printed, under a plain refund
                // label.
                bool flag48 = !string.IsNullOrEmpty(data.curFundAmt);
                if (flag48)
                {
                    source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                    {
                        name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("本次退款金额"),
                        value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.curFundAmt
                    });
                    source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                    {
                        name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("累计退款金额"),
                        value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.reFundAmt
                    });
                }
                else
                {
                    source.Add(new CashRegisterApp.PrintModelService.Components.PrintData.PayInfo
                    {
                        name = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("退款金额"),
                        value = CashRegisterApp.Common.AppConfig.RenriTecConfig.zh("￥") + data.reFundAmt
                    });
                }
            }
            // Serialization runs only when rows exist. With no rows, payInfoList would keep
            // whatever it held before.
            bool flag49 = source != null && source.Count > 0;
            if (flag49)
            {
                bool printTxtToImage = false;
                // Resetting to "" first means rows from an earlier value of payInfoList are not
                // carried over.
                result.payInfoList = "";
                foreach (CashRegisterApp.PrintModelService.Components.PrintData.PayInfo payInfo in source)
                {
                    // Each field is written as key, ASCII unit separator (0x1F), value, ASCII
                    // record separator (0x1E). For the row name "X", value "￥5", this gives
                    // "payInfoList.name␟X␞payInfoList.value␟￥5␞".
                    result.payInfoList = result.payInfoList + "payInfoList.name\u001F" + payInfo.name + "\u001E";
                    result.payInfoList = result.payInfoList + "payInfoList.value\u001F" + payInfo.value + "\u001E";
                    bool flag51 = printTxtToImage && payInfo.TxtToImage;
                    if (flag51)
                    {
                        result.payInfoList += "TxtToImage\u001F1\u001E";
                    }
                    // The ASCII group separator (0x1D) ends each row, so a reader can split the
                    // string into rows on 0x1D, fields on 0x1E, and key from value on 0x1F.
                    result.payInfoList += "\u001D";
                }
            }
        }
    }
}
