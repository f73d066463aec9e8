/*
 * Turns a JSON shift-handover payload into a list of print jobs for a receipt printer. After
 * deserializing, it first picks a route: an empty list for unusable data, a separate layout for
 * the case the first condition names, a template service when the logoutPrintByModel setting is
 * "1", or a separate version-4 layout. Otherwise it builds one PrintJob itself, appending
 * PrintInfo rows section by section: header, cash, sales, payments, discounts, recharge, card
 * purchases, refunds, goods types, and signatures. A shared row counter, passed by ref to every
 * AddPrintInfo helper, tracks the vertical position. Its final value sets the paper length for
 * local printing.
 */
using System;
using System.Collections.Generic;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Drivers;
using Newtonsoft.Json;
using System.Drawing;
using CashRegisterApp.Common.LogManager;
namespace CashRegisterApp.HtmlEventBound.Components
{
    // <summary>
    // 打印创建器
    // </summary>
    public partial class PrintJobsCreate
    {
        //交班报表
        public List<PrintJob> cashierLogoutPrint(String pName, string netPrint, Int32 width_p, String dataStr, String template = "")
        {
            // The raw payload is logged with the printer name before parsing, so the exact input
            // of any later failure stays in the log.
            Log.Write(LogType.Info, "交班数据打印", "【" + pName + "】" + dataStr);
            LogoutPrintData logoutPrintData = JsonConvert.DeserializeObject<LogoutPrintData>(dataStr);
            // When deserialization yields null, the method returns an empty job list instead of
            // throwing. A caller then simply has nothing to print.
            if (logoutPrintData == null)
            {
                Log.Write(LogType.Info, "交班数据打印", "打印数据错误，无法执行交班报表打印");
                return new List<PrintJob>();
            }
            else
            {
                //来消费没交班
                if ("0" == logoutPrintData.hasShopRight && !"1".Equals(logoutPrintData.printShiftInfo))
                {
                    // Reached when hasShopRight is exactly "0" and printShiftInfo is anything but
                    // "1", including null. With hasShopRight "0" and printShiftInfo "1", execution
                    // falls through to the inline layout below, which then includes the cash
                    // block.
                    return this._cashierLogoutPrint_t4_none(pName, netPrint, width_p, dataStr);
                }
                // Read once and used by both the template branch and the version-4 branch below.
                // Only the exact string "4" counts.
                bool isT4 = getItem("versionType") == "4";
                // The template service is used only when hasShopRight is not "0" and the
                // logoutPrintByModel setting is exactly "1". The optional template argument is
                // passed through unchanged. In every other case control continues to the built-in
                // layouts.
                if ("0" != logoutPrintData.hasShopRight && !string.IsNullOrEmpty(dataStr) && getItem("logoutPrintByModel") == "1")
                {
                    if (isT4)
                    {
                        // Version 4 uses the V4 entry point of the template service. Other
                        // versions use LogOutPrint with the same arguments.
                        return new CashRegisterApp.PrintModelService.Components.PrintModelService().LogOutPrintV4(pName, netPrint, width_p, dataStr, template);
                    }
                    else
                    {
                        return new CashRegisterApp.PrintModelService.Components.PrintModelService().LogOutPrint(pName, netPrint, width_p, dataStr, template);
                    }
                }
                // The version-4 built-in layout takes priority over the inline one, so everything
                // after this line runs only for other version values.
                if (isT4)
                    return this._cashierLogoutPrint_t4(pName, netPrint, width_p, dataStr);
                // line is the running row counter that every left-aligned or centered helper
                // receives by ref. x1 is a scratch copy for right-aligned text. The final value of
                // line also decides the paper length at the end.
                Int32 line = 1;
                Int32 x1 = line;
                // The origin is never moved. All positioning comes from the row counters and the
                // width arguments.
                Point point = new Point(0, 0);
                List<PrintJob> list = new List<PrintJob>();
                PrintJob pjob = new PrintJob();
                pjob.PrinterName = pName;
                // Any value other than "0", including null, marks the job as a network print. Only
                // "0" triggers the local driver setup at the end.
                pjob.netPrint = netPrint != "0";
                pjob.printInfos = new List<PrintInfo>();

                #region 门店名称
                // The shop name is centered over width_p - 2. Every piece the helper returns is
                // added, so a name split across several entries is printed in full.
                List<PrintInfo> list2 = AddPrintInfo.GetCenterPrintEx(point, width_p - 2, logoutPrintData.shopName,16, false, ref line);
                for (int i = 0; i < list2.Count; i++)
                {
                    pjob.printInfos.Add(list2[i]);
                }
                #endregion

                // The report title is centered within a line. The 40 argument is passed to the
                // helper unchanged.
                pjob.printInfos.Add(AddPrintInfo.GetCenterLine(point, width_p, 40, RenriTecConfig.zh("交班报表"),8, false, ref line));
                // For these single header rows only the first PrintInfo returned by GetLeftPrint
                // is kept.
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("收银员：") + logoutPrintData.cashierId, 8, false, ref line)[0]);
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("登入时间：") + logoutPrintData.loginTimeStr, 8, false, ref line)[0]);
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("登出时间：") + logoutPrintData.logoutTimeStr, 8, false, ref line)[0]);
                // If the payload has no print time, the local clock is formatted as yyyy-MM-dd
                // HH:mm:ss instead.
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("打印时间：") + (String.IsNullOrEmpty(logoutPrintData.printTm) ? System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : logoutPrintData.printTm), 8, false, ref line)[0]);

                // The cash reconciliation block is drawn only when hasShopRight is "0". On this
                // path that also means printShiftInfo was "1". The block is framed by separator
                // lines above and below, and each of its rows is skipped when its value is empty.
                if (logoutPrintData.hasShopRight == "0")
                {
                    pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                    if (!String.IsNullOrEmpty(logoutPrintData.inputCashAmt))
                    {
                        // inputCashAmt is printed as given, with no label, and every returned
                        // piece is added.
                        List<PrintInfo> list3 = AddPrintInfo.GetLeftPrint(point, width_p, logoutPrintData.inputCashAmt,12, false, ref line);
                        for (int i = 0; i < list3.Count; i++)
                        {
                            pjob.printInfos.Add(list3[i]);
                        }
                    }
                    if (!String.IsNullOrEmpty(logoutPrintData.cashAmt))
                    {
                        pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("+现金收款：") + logoutPrintData.cashAmt,12, false, ref line)[0]);
                    }
                    if (!String.IsNullOrEmpty(logoutPrintData.imprestAmt))
                    {
                        pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("+备用金：") + logoutPrintData.imprestAmt,12, false, ref line)[0]);
                    }
                    if (!String.IsNullOrEmpty(logoutPrintData.payCashAmt))
                    {
                        pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("=应交现金：") + logoutPrintData.payCashAmt,12, false, ref line)[0]);
                    }
                    // An empty error, or one that GetFloat reads as zero, is omitted. The sign
                    // picks the wording and the minus is stripped. For example, "-5.00" prints the
                    // short wording followed by 5.00, and "3" prints the over wording followed by
                    // 3.
                    if (!String.IsNullOrEmpty(logoutPrintData.cashAmtError) && NumberConver.GetFloat(logoutPrintData.cashAmtError) != 0)
                    {
                        string more = logoutPrintData.cashAmtError.StartsWith("-") ? RenriTecConfig.zh("少") : RenriTecConfig.zh("多");
                        pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("现金误差：") + more + logoutPrintData.cashAmtError.Replace("-", ""),12, false, ref line)[0]);
                    }
                    pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                }
                if (!String.IsNullOrEmpty(logoutPrintData.dataChannel))
                {
                    pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("统计维度：") + logoutPrintData.dataChannel, 8, false, ref line)[0]);
                }
                // The deposit section and its opening separator appear if either deposit total is
                // present. Each of the two rows is then printed only when its own value is
                // non-empty.
                if (!string.IsNullOrEmpty(logoutPrintData.totalCashPledgeAmt) || !string.IsNullOrEmpty(logoutPrintData.allCashPledgeAmt))
                {
                    pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                    if (!string.IsNullOrEmpty(logoutPrintData.allCashPledgeAmt))
                    {
                        pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("总押金金额：￥") + logoutPrintData.allCashPledgeAmt, 8, false, ref line)[0]);
                    }
                    if (!string.IsNullOrEmpty(logoutPrintData.totalCashPledgeAmt))
                    {
                        pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("未下单押金金额：￥") + logoutPrintData.totalCashPledgeAmt, 8, false, ref line)[0]);
                    }
                }
                // These summary rows are always printed and read as a sum: original amount, minus
                // discounts, minus the optional write-off relief, equals the amount actually
                // received.
                pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("+原单金额：￥") + logoutPrintData.totalOrderDisAmt, 8, false, ref line)[0]);
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("-优惠金额：￥") + logoutPrintData.totalYhAmt, 8, false, ref line)[0]);
                if (!String.IsNullOrEmpty(logoutPrintData.chargeOffDisAmt))
                {
                    pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("-销账减免：￥") + logoutPrintData.chargeOffDisAmt, 8, false, ref line)[0]);
                }
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("=实收金额：￥") + logoutPrintData.totalAmt, 8, false, ref line)[0]);
                // The right-aligned call gets a copy of the row counter. Any change it makes is
                // thrown away, so the count lands on the same row as the left-aligned average that
                // follows, and only that call moves line.
                x1 = line;
                pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, RenriTecConfig.zh("单数：") + logoutPrintData.totalCount, 8, false, ref x1));
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("单均价：￥") + logoutPrintData.avgAmt, 8, false, ref line)[0]);
                // The guest count and per-guest average are printed only when avgGuestsAmt is
                // non-empty. totalGuestsCount itself is not checked.
                if (!String.IsNullOrEmpty(logoutPrintData.avgGuestsAmt))
                {
                    x1 = line;
                    pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, RenriTecConfig.zh("人数：") + logoutPrintData.totalGuestsCount, 8, false, ref x1));
                    pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("人均价：￥") + logoutPrintData.avgGuestsAmt, 8, false, ref line)[0]);
                }

                pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                // After each section separator, two rows are added to the counter and a
                // NOTENTERROW entry is appended. This pattern repeats between all later sections,
                // so the counter keeps matching the space the gaps take.
                line = line + 2;
                pjob.printInfos.Add(new PrintInfo() { printType = PrintType.NOTENTERROW });
                x1 = line;
                pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, RenriTecConfig.zh("笔数：") + logoutPrintData.payCount, 8, false, ref x1));
                // The sales label is limited to width_p - 20, which keeps it clear of the count
                // shown on the right.
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p - 20, RenriTecConfig.zh("销售金额：￥") + logoutPrintData.totalAmt, 8, false, ref line)[0]);
                pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));

                x1 = line;
                // The header sets up three columns. Counts end at width_p - 20, amounts end at
                // width_p, and names are limited to width_p - 25. With width_p = 48, counts end at
                // 28, amounts at 48, and names stay within 23.
                pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p - 20, RenriTecConfig.zh("笔数"), 8, false, ref x1));
                x1 = line;
                pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, RenriTecConfig.zh("金额"), 8, false, ref x1));
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p - 25, RenriTecConfig.zh("支付方式"), 8, false, ref line)[0]);

                for (int i = 0; i < logoutPrintData.paylst.Length; i++)
                {
                    // Payment methods whose amount GetFloat reads as zero or negative are skipped,
                    // so a "0.00" entry leaves no row.
                    if (NumberConver.GetFloat(logoutPrintData.paylst[i].amt) <= 0)
                    {
                        continue;
                    }
                    x1 = line;
                    pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p - 20, logoutPrintData.paylst[i].count, 8, false, ref x1));
                    x1 = line;
                    pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, logoutPrintData.paylst[i].amt, 8, false, ref x1));
                    // The payment name may come back as several pieces. All of them are added, and
                    // line moves past every piece.
                    List<PrintInfo> list3 = AddPrintInfo.GetLeftPrint(point, width_p - 25, logoutPrintData.paylst[i].name, 8, false, ref line);
                    for (int j = 0; j < list3.Count; j++)
                    {
                        pjob.printInfos.Add(list3[j]);
                    }
                }
                pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                line = line + 2;
                pjob.printInfos.Add(new PrintInfo() { printType = PrintType.NOTENTERROW });
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("优惠金额：￥") + logoutPrintData.totalYhAmt, 8, false, ref line)[0]);

                // Discount rows appear below their own separator only when the list has entries.
                // The count column is left blank for an entry with an empty count, but its value
                // is always printed.
                if (logoutPrintData.disList.Length > 0)
                {
                    pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                    for (int i = 0; i < logoutPrintData.disList.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(logoutPrintData.disList[i].count))
                        {
                            x1 = line;
                            pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p - 20, logoutPrintData.disList[i].count, 8, false, ref x1));
                        }
                        x1 = line;
                        pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, logoutPrintData.disList[i].val, 8, false, ref x1));
                        pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p - 25, logoutPrintData.disList[i].name, 8, false, ref line)[0]);
                    }
                }
                pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                line = line + 2;
                pjob.printInfos.Add(new PrintInfo() { printType = PrintType.NOTENTERROW });
                x1 = line;
                // The recharge total and its count are always printed, even when the breakdown
                // list below is empty.
                pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, RenriTecConfig.zh("笔数：") + logoutPrintData.rechargeTotalCount, 8, false, ref x1));
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("会员充值：￥") + logoutPrintData.rechargeTotalAmt, 8, false, ref line)[0]);
                // The breakdown reuses the count, amount, and name header of the payment section.
                // Its names are not narrowed to width_p - 25.
                if (logoutPrintData.rechargeStatisList.Length > 0)
                {
                    pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));

                    x1 = line;
                    pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p - 20, RenriTecConfig.zh("笔数"), 8, false, ref x1));
                    x1 = line;
                    pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, RenriTecConfig.zh("金额"), 8, false, ref x1));
                    pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p - 25, RenriTecConfig.zh("支付方式"), 8, false, ref line)[0]);
                    for (int i = 0; i < logoutPrintData.rechargeStatisList.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(logoutPrintData.rechargeStatisList[i].totalCount))
                        {
                            x1 = line;
                            pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p - 20, logoutPrintData.rechargeStatisList[i].totalCount, 8, false, ref x1));
                        }
                        x1 = line;
                        pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, logoutPrintData.rechargeStatisList[i].totalAmt, 8, false, ref x1));
                        pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, logoutPrintData.rechargeStatisList[i].payName, 8, false, ref line)[0]);
                    }
                    // The gift row is printed only when GetFloat reads giftTotalAmt as positive.
                    // It sits inside the breakdown block, so it is not shown when the list is
                    // empty.
                    if (NumberConver.GetFloat(logoutPrintData.giftTotalAmt) > 0)
                    {
                        x1 = line;
                        pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, logoutPrintData.giftTotalAmt, 8, false, ref x1));
                        pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("充值赠送"), 8, false, ref line)[0]);
                    }
                    // Recharge deposits need a non-empty value above zero. The per-method detail
                    // list is printed only if it is non-null and not empty, under a titled
                    // separator line.
                    if (!string.IsNullOrEmpty(logoutPrintData.rechargeTotalCashPledge) && NumberConver.GetFloat(logoutPrintData.rechargeTotalCashPledge) > 0)
                    {
                        x1 = line;
                        pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, logoutPrintData.rechargeTotalCashPledge, 8, false, ref x1));
                        pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("充值押金"), 8, false, ref line)[0]);
                        if (logoutPrintData.cashPledgeList != null && logoutPrintData.cashPledgeList.Length > 0)
                        {
                            pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, RenriTecConfig.zh("充值押金明细"), 8, false, ref line));
                            for (int i = 0; i < logoutPrintData.cashPledgeList.Length; i++)
                            {

                                if (!String.IsNullOrEmpty(logoutPrintData.cashPledgeList[i].totalCount))
                                {
                                    x1 = line;
                                    pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p -20 , logoutPrintData.cashPledgeList[i].totalCount, 8, false, ref x1));
                                }
                                x1 = line;
                                pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, logoutPrintData.cashPledgeList[i].totalAmt, 8, false, ref x1));
                                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, logoutPrintData.cashPledgeList[i].payName, 8, false, ref line)[0]);
                            }
                        }
                    }

                }
                pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                line = line + 2;
                pjob.printInfos.Add(new PrintInfo() { printType = PrintType.NOTENTERROW });

                // The flag records whether any of the three card or level purchase rows below was
                // printed. Then a single closing separator follows them, however many appeared.
                bool haveMemberBuy = false;
                // 会员等级金额统计添加
                if (!String.IsNullOrEmpty(logoutPrintData.memberLevelTotalAmt) && NumberConver.GetFloat(logoutPrintData.memberLevelTotalAmt) > 0)
                {
                    haveMemberBuy = true;
                    pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p,
                         RenriTecConfig.zh("会员等级购买金额：") + RenriTecConfig.zh("￥") + logoutPrintData.memberLevelTotalAmt +
                         (String.IsNullOrEmpty(logoutPrintData.memberLevelTotalCount) ? "" : "(" + logoutPrintData.memberLevelTotalCount + RenriTecConfig.zh("笔)")) ,8, false, ref line)[0]);
                }

                // 添加油卡金额统计
                if (!String.IsNullOrEmpty(logoutPrintData.oilCardTotalAmt) && NumberConver.GetFloat(logoutPrintData.oilCardTotalAmt) > 0)
                {
                    haveMemberBuy = true;
                    pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p,
                        RenriTecConfig.zh("油卡购买金额：") + RenriTecConfig.zh("￥") + logoutPrintData.oilCardTotalAmt, 8, false, ref line)[0]);
                }

                // 添加次卡金额统计
                if (!String.IsNullOrEmpty(logoutPrintData.timesCardTotalAmt) && NumberConver.GetFloat(logoutPrintData.timesCardTotalAmt) > 0)
                {
                    haveMemberBuy = true;
                    pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p,
                        RenriTecConfig.zh("次卡购买金额：") + RenriTecConfig.zh("￥") + logoutPrintData.timesCardTotalAmt, 8, false, ref line)[0]);
                }

                if (haveMemberBuy)
                {
                    // 横线
                    pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                    line = line + 2;
                    pjob.printInfos.Add(new PrintInfo() { printType = PrintType.NOTENTERROW });
                }

                // The refund section, with its count, its amount, and its own separator gap, is
                // printed only when GetFloat reads refundAmt as positive.
                if (!String.IsNullOrEmpty(logoutPrintData.refundAmt) && NumberConver.GetFloat(logoutPrintData.refundAmt) > 0)
                {
                    x1 = line;
                    pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, RenriTecConfig.zh("笔数：") + logoutPrintData.refundCount, 8, false, ref x1));
                    pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("退款金额：") + RenriTecConfig.zh("￥") + logoutPrintData.refundAmt, 8, false, ref line)[0]);
                    pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                    line = line + 2;
                    pjob.printInfos.Add(new PrintInfo() { printType = PrintType.NOTENTERROW });
                }

                // Goods-type statistics require a non-null, non-empty list. The total quantity and
                // total amount head the section, followed by one row per type.
                if (logoutPrintData.goodsTypeList != null && logoutPrintData.goodsTypeList.Length > 0)
                {
                    x1 = line;
                    pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, RenriTecConfig.zh("总数：") + logoutPrintData.goodsListTotalNumber, 8, false, ref x1));
                    pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("商品统计：￥") + logoutPrintData.goodsListTtotalSaleAmt, 8, false, ref line)[0]);
                    pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                    for (int i = 0; i < logoutPrintData.goodsTypeList.Length; i++)
                    {
                        x1 = line;
                        // In this list the count column ends at width_p - 22 instead of width_p -
                        // 20. Type names still get width_p - 25, and all their pieces are added.
                        pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p - 22, logoutPrintData.goodsTypeList[i].totalCount, 8, false, ref x1));
                        x1 = line;
                        pjob.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, logoutPrintData.goodsTypeList[i].totalAmt, 8, false, ref x1));
                        List<PrintInfo> list3 = AddPrintInfo.GetLeftPrint(point, width_p - 25, logoutPrintData.goodsTypeList[i].typeName, 8, false, ref line);
                        for (int j = 0; j < list3.Count; j++)
                        {
                            pjob.printInfos.Add(list3[j]);
                        }
                    }
                }
                // Each signature line for the cashier and the store manager is preceded by a
                // separator and a two-row gap, leaving room to sign by hand.
                pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                line = line + 2;
                pjob.printInfos.Add(new PrintInfo() { printType = PrintType.NOTENTERROW });
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("收银员签字："), 8, false, ref line)[0]);
                pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                line = line + 2;
                pjob.printInfos.Add(new PrintInfo() { printType = PrintType.NOTENTERROW });
                pjob.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("店长签字："), 8, false, ref line)[0]);

                pjob.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref line));
                // The tail adds four rows to the counter and two NOTENTERROW entries after the
                // last separator, which feeds the paper past the final signature line.
                line = line + 4;
                pjob.printInfos.Add(new PrintInfo() { printType = PrintType.NOTENTERROW });
                pjob.printInfos.Add(new PrintInfo() { printType = PrintType.NOTENTERROW });

                // Only local printing ("0") configures the driver. The page length is the final
                // row counter plus 20, and point.X (always 0 here) is passed for both of the last
                // two arguments.
                if (netPrint == "0")
                {
                    PrintDriver.InitPrintSetting(pName, width_p, line + 20, point.X, point.X);
                }
                // The inline layout always returns exactly one job for the named printer.
                list.Add(pjob);
                return list;
            }

        }
    }
}
