/*
 * Builds member-related receipts from a JSON string: times-card refund, recharge history,
 * consumption history, coupon redemption, level purchase, level-purchase refund and coupon-package
 * purchase. Each public method deserializes dataStr into its own data type and returns an empty
 * list when that yields null. It then appends PrintInfo entries top to bottom through AddPrintInfo
 * helpers, which share one local running height passed by ref, so the order of calls is the order
 * on paper. Each method returns a one-job list; when netPrint is exactly "0" it first hands
 * PrintDriver.InitPrintSetting the final height plus 20. No state is shared between the methods.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public partial class PrintJobsCreate
    {
        /// <summary>
        /// 次卡退款小票
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> refundCardRefundPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // The JSON literal null makes this null and takes the early return; malformed text
            // throws from JsonConvert instead of reaching the check.
            var printForm = JsonConvert.DeserializeObject<RechargeTimesCardData>(dataStr);
            if (printForm == null)
            {
                // An empty list rather than null lets callers loop over the result unchecked;
                // nothing is printed and InitPrintSetting is not called.
                return new List<PrintJob>();
            }

            // Running vertical position, starting at 1; each helper receives it by ref and its
            // final value becomes the content height used to size a local page.
            int pageHeigth = 1;

            // p stays at the origin; it is the anchor for the helpers, and its X, which is zero,
            // is also passed as the last two InitPrintSetting arguments.
            Point p = new Point(0, 0);
            PrintJob userPrint = new PrintJob();
            userPrint.PrinterName = pName;
            // Any value other than "0", null included, flags the job as net printed; the page
            // setup at the end runs only for exactly "0", so the two branches never both apply.
            userPrint.netPrint = netPrint != "0";

            userPrint.printInfos = new List<PrintInfo>();

            // GetCenterPrintEx returns a sequence, and every entry it yields is appended in order,
            // not just the first.
            foreach (var item in AddPrintInfo.GetCenterPrintEx(p, width_p, printForm.shopName, 8, false, ref pageHeigth))
            {
                userPrint.printInfos.Add(item);
            }
            // GetCenterPrint takes no anchor point, unlike the Ex form used for the shop name
            // above.
            userPrint.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("次卡退款"), 8, false, ref pageHeigth));

            // Indexing [0] keeps the first PrintInfo that GetLeftPrint returns for this row; the
            // height passed by ref still advances in the call.
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("收银员：") + printForm.cashierId, 8, false, ref pageHeigth)[0]);
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("购买时间：") + printForm.payTm, 8, false, ref pageHeigth)[0]);
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("退款时间：") + printForm.createTm, 8, false, ref pageHeigth)[0]);

            // Store and goods rows are dropped entirely when their text is null or empty, so no
            // bare label is printed and the page is that much shorter.
            if (!string.IsNullOrEmpty(printForm.usableShopName))
            {
                // AddRange keeps every entry GetLeftPrint returns for this row.
                userPrint.printInfos.AddRange(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("适用门店：") + printForm.usableShopName, 8, false, ref pageHeigth));
            }
            if (!string.IsNullOrEmpty(printForm.usableGoodsName))
            {
                userPrint.printInfos.AddRange(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("适用商品：") + printForm.usableGoodsName, 8, false, ref pageHeigth));
            }
            // GetLine with empty text adds a separator between the header block and the member
            // block.
            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref pageHeigth));

            // Member name, phone and card number each appear only when present; a walk-in refund
            // with none of them goes straight from the separator to the card name.
            if (!string.IsNullOrEmpty(printForm.userName))
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("会员名称：") + printForm.userName, 8, false, ref pageHeigth)[0]);
            }

            if (!string.IsNullOrEmpty(printForm.phone))
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("会员手机：") + printForm.phone, 8, false, ref pageHeigth)[0]);
            }

            if (!string.IsNullOrEmpty(printForm.preCardNo))
            {
                foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("会员卡号：") + printForm.preCardNo, 8, false, ref pageHeigth))
                {
                    userPrint.printInfos.Add(item);
                }
            }

            // Printed without a check; a null cardName concatenates as empty, leaving the label
            // alone on the row.
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("次卡名称：") + printForm.cardName, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref pageHeigth));
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("退款金额：") + printForm.payAmt, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("退款方式：") + printForm.payType, 8, false, ref pageHeigth)[0]);

            // The extra 4 units come after the last text row, so they only enlarge the height
            // later given to InitPrintSetting.
            pageHeigth += 4;

            // The end-type entry closes this job's list; of the methods here, only this one
            // appends it.
            userPrint.printInfos.Add(new PrintInfo() { printType = PrintType.end });

            if (netPrint == "0")
            {
               // Page height is the content height plus 20; for example, rows ending at 176 become
               // 180 after the +4 above, and 200 is passed.
               PrintDriver.InitPrintSetting(pName, width_p, pageHeigth + 20, p.X, p.X);
            }

            return new List<PrintJob>() { userPrint };
        }

        /// <summary>
        /// 充值记录
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> rechargeDetailPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Parsed into RechargeDetailData, whose list array supplies one block per recharge.
            var printForm = JsonConvert.DeserializeObject<RechargeDetailData>(dataStr);
            if (printForm == null)
            {
                return new List<PrintJob>();
            }

            int pageHeigth = 1;
            // Scratch copy of the height for cells that must share a row with a later cell without
            // moving the real position.
            int tempPageHeight = pageHeigth;

            Point p = new Point(0, 0);
            PrintJob userPrint = new PrintJob();
            userPrint.PrinterName = pName;
            userPrint.netPrint = netPrint != "0";

            userPrint.printInfos = new List<PrintInfo>();

            // The shop-name header here is built with 16 where the times-card refund header uses
            // 8.
            foreach (var item in AddPrintInfo.GetCenterPrintEx(p, width_p, printForm.shopName, 16, false, ref pageHeigth))
            {
                userPrint.printInfos.Add(item);
            }
            // The title goes through GetCenterLine, with 35 and 10 passed as given, instead of the
            // plain centred call.
            userPrint.printInfos.Add(AddPrintInfo.GetCenterLine(p, width_p, 35, RenriTecConfig.zh("充值记录"), 10, false, ref pageHeigth));

            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref pageHeigth));
            // Card number and phone rows appear only when present; printer and time rows always
            // print.
            if (!string.IsNullOrEmpty(printForm.offlineCardNo))
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("会员卡号：") + printForm.offlineCardNo, 8, false, ref pageHeigth)[0]);
            }
            if (!string.IsNullOrEmpty(printForm.phone))
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("手机号：") + printForm.phone, 8, false, ref pageHeigth)[0]);
            }
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("打印人：") + printForm.cashierId, 8, false, ref pageHeigth)[0]);
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("打印时间：") + printForm.createTm, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref pageHeigth));

            // The three column headings share one row. The first two are given a fresh copy of
            // pageHeigth, so their advances are thrown away, and only the third call moves
            // pageHeigth. For example, at 60 all three start from 60, and the next row starts
            // where the third call leaves it.
            tempPageHeight = pageHeigth;
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("充值金额"), 8, false, ref tempPageHeight)[0]);
            tempPageHeight = pageHeigth;
            // Right-aligning against width_p - 25 puts this heading's right edge 25 units in from
            // the full width, forming a middle column left of the payment heading.
            userPrint.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p - 25, RenriTecConfig.zh("赠送金额"), 8, false, ref tempPageHeight));

            userPrint.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p, RenriTecConfig.zh("支付方式"), 8, false, ref pageHeigth));
            // Each list entry adds a separator, a time row and a row of amounts; an empty array
            // leaves only the headings under the member block.
            for (int i = 0; i < printForm.list.Length; i++)
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref pageHeigth));
                foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("时间：") + printForm.list[i].payTimeStr, 8, false, ref pageHeigth))
                {
                    userPrint.printInfos.Add(item);
                }

                // Reset before each right-hand cell so the free amount and payment type land on
                // the same row the order amount is about to use.
                tempPageHeight = pageHeigth;
                // The free amount is right-aligned against width_p - 28, placing it in the middle
                // column.
                userPrint.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p - 28, printForm.list[i].freeAmt, 8, false, ref tempPageHeight));

                tempPageHeight = pageHeigth;
                userPrint.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p, printForm.list[i]._payTypeDesc, 8, false, ref tempPageHeight));

                // The order amount is drawn last on the left with the real height, so this call is
                // the one that moves the position past the row.
                foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, printForm.list[i].orderAmt, 8, false, ref pageHeigth))
                {
                    userPrint.printInfos.Add(item);
                }
            }

            // Same local page setup as the other methods, sized from the height after the last
            // list entry.
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, pageHeigth + 20, p.X, p.X);
            }

            return new List<PrintJob>() { userPrint };
        }

        /// <summary>
        /// 会员消费明细打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> userTradeListPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Logs the printer name and raw JSON before parsing, so input that deserializes to
            // null is still recorded.
            Log.Write(LogType.APP_OP, "会员消费明细打印", "【" + pName + "】" + dataStr);
            // Reuses RechargeDetailData; list entries supply balanceAmt and _amtDesc here rather
            // than freeAmt and orderAmt.
            var printForm = JsonConvert.DeserializeObject<RechargeDetailData>(dataStr);
            if (printForm == null)
            {
                return new List<PrintJob>();
            }

            int pageHeigth = 1;
            // Scratch height for the cells that share a row, used as in the recharge history
            // above.
            int tempPageHeight = pageHeigth;

            Point p = new Point(0, 0);
            PrintJob userPrint = new PrintJob();
            userPrint.PrinterName = pName;
            userPrint.netPrint = netPrint != "0";

            userPrint.printInfos = new List<PrintInfo>();

            foreach (var item in AddPrintInfo.GetCenterPrintEx(p, width_p, printForm.shopName, 16, false, ref pageHeigth))
            {
                userPrint.printInfos.Add(item);
            }

            // The title is drawn by GetCenterLine with the same arguments as the recharge history
            // title, only the text differs.
            userPrint.printInfos.Add(AddPrintInfo.GetCenterLine(p, width_p, 35, RenriTecConfig.zh("消费记录"), 10, false, ref pageHeigth));


            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref pageHeigth));
            if (!string.IsNullOrEmpty(printForm.offlineCardNo))
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("会员卡号：") + printForm.offlineCardNo, 8, false, ref pageHeigth)[0]);
            }
            if (!string.IsNullOrEmpty(printForm.phone))
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("手机号：") + printForm.phone, 8, false, ref pageHeigth)[0]);
            }
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("打印人：") + printForm.cashierId, 8, false, ref pageHeigth)[0]);
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("打印时间：") + printForm.createTm, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref pageHeigth));

            // The amount, balance-after and payment headings share one row; the first two get
            // copies of the height, and only the third advances pageHeigth.
            tempPageHeight = pageHeigth;
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("消费金额"), 8, false, ref tempPageHeight)[0]);
            tempPageHeight = pageHeigth;
            userPrint.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p - 25, RenriTecConfig.zh("消费后余额"), 8, false, ref tempPageHeight));

            userPrint.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p, RenriTecConfig.zh("支付方式"), 8, false, ref pageHeigth));
            // Per entry: a separator, a time row, then one row holding the trimmed amount, the
            // balance and the payment type.
            for (int i = 0; i < printForm.list.Length; i++)
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref pageHeigth));
                foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("时间：") + printForm.list[i].payTimeStr, 8, false, ref pageHeigth))
                {
                    userPrint.printInfos.Add(item);
                }

                // Searches for the full-width opening bracket '（', not the ASCII '('.
                var index = printForm.list[i]._amtDesc.IndexOf('（');
                // Text before the bracket is kept only when the bracket sits past position 0; for
                // example "12.50（…）" prints as "12.50". A missing bracket (-1) or one at position
                // 0 prints the whole _amtDesc.
                var disAmtInfo = index > 0 ? printForm.list[i]._amtDesc.Substring(0, index) : printForm.list[i]._amtDesc;

                tempPageHeight = pageHeigth;
                // The balance goes in the middle column, right-aligned against width_p - 28, on
                // the row the amount is about to take.
                userPrint.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p - 28, printForm.list[i].balanceAmt, 8, false, ref tempPageHeight));

                tempPageHeight = pageHeigth;
                // The payment type is right-aligned to the full width, on the same shared row.
                userPrint.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p, printForm.list[i]._payTypeDesc, 8, false, ref tempPageHeight));



                // The trimmed amount is drawn last with the real height, so this call moves the
                // position to the next entry.
                foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, disAmtInfo, 8, false, ref pageHeigth))
                {
                    userPrint.printInfos.Add(item);
                }

            }

            // Local page setup from the final height; when netPrint is not "0" the job keeps its
            // net flag and InitPrintSetting is not called.
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, pageHeigth + 20, p.X, p.X);
            }

            return new List<PrintJob>() { userPrint };
        }

        /// <summary>
        /// 优惠券核销小票
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> userCheckedCouponPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Parsed into UserCheckedCouponData; the header text comes from its title field, not
            // the shop name.
            var printForm = JsonConvert.DeserializeObject<UserCheckedCouponData>(dataStr);
            if (printForm == null)
            {
                return new List<PrintJob>();
            }

            int pageHeigth = 1;

            Point p = new Point(0, 0);
            PrintJob userPrint = new PrintJob();
            userPrint.PrinterName = pName;
            userPrint.netPrint = netPrint != "0";

            userPrint.printInfos = new List<PrintInfo>();

            // Centred title; every entry GetCenterPrintEx yields is appended.
            foreach (var item in AddPrintInfo.GetCenterPrintEx(p, width_p, printForm.title, 8, false, ref pageHeigth))
            {
                userPrint.printInfos.Add(item);
            }
            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p,"", 8, false, ref pageHeigth));

            // The shop name is a labelled body row here, with cashier and redemption time under
            // it.
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("门店名称：") + printForm.shopName, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("收银员：") + printForm.cashierId, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("核销时间：") + printForm.createTm, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p,"", 8, false, ref pageHeigth));

            // Member name always prints, a bare label if empty; phone and card number appear only
            // when present.
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("会员名称：") + printForm.userName, 8, false, ref pageHeigth)[0]);

            if (!string.IsNullOrEmpty(printForm.phone))
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("手机号：") + printForm.phone, 8, false, ref pageHeigth)[0]);
            }

            if (!string.IsNullOrEmpty(printForm.preCardNo))
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("会员卡号：") + printForm.preCardNo, 8, false, ref pageHeigth)[0]);
            }

            // Coupon name, count and deduction amount close the receipt, each unconditional.
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("优惠券名称：") + printForm.couponName, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("核销数量：") + printForm.couponNum, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("抵扣金额：") + printForm.couponFee, 8, false, ref pageHeigth)[0]);

            // No end entry and no extra 4 units are added here, so the page height is just the
            // content height plus 20.
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, pageHeigth + 20, p.X, p.X);
            }

            return new List<PrintJob>() { userPrint };
        }

        /// <summary>
        /// 会员等级升级 小票
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> userLevelUpPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Parsed into UserLevelUpData; afterLevelName supplies the level bought.
            var printForm = JsonConvert.DeserializeObject<UserLevelUpData>(dataStr);
            if (printForm == null)
            {
                return new List<PrintJob>();
            }

            int pageHeigth = 1;

            Point p = new Point(0, 0);
            PrintJob userPrint = new PrintJob();
            userPrint.PrinterName = pName;
            userPrint.netPrint = netPrint != "0";

            userPrint.printInfos = new List<PrintInfo>();

            // A fixed heading is used instead of a shop-name header; the shop appears as the first
            // body row.
            foreach (var item in AddPrintInfo.GetCenterPrintEx(p, width_p, RenriTecConfig.zh("会员等级购买"), 8, false, ref pageHeigth))
            {
                userPrint.printInfos.Add(item);
            }

            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p,"", 8, false, ref pageHeigth));

            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("门店名称：") + printForm.shopName, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("购买时间：") + printForm.payTime, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p,"", 8, false, ref pageHeigth));

            // Member name always prints; phone and card number rows depend on their values being
            // non-empty.
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("会员名称：") + printForm.userName, 8, false, ref pageHeigth)[0]);

            if (!string.IsNullOrEmpty(printForm.phone))
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("手机号：") + printForm.phone, 8, false, ref pageHeigth)[0]);
            }

            if (!string.IsNullOrEmpty(printForm.preCardNo))
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("会员卡号：") + printForm.preCardNo, 8, false, ref pageHeigth)[0]);
            }

            // The level shown is afterLevelName, followed by the amount paid.
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("购买等级：") + printForm.afterLevelName, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("支付金额：") + printForm.payAmt, 8, false, ref pageHeigth)[0]);

            // The payment status row appears only when payStatus has text.
            if (!string.IsNullOrEmpty(printForm.payStatus))
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("支付状态：") + printForm.payStatus, 8, false, ref pageHeigth)[0]);
            }

            // Local page setup, sized from the position after the last row printed, optional rows
            // included.
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, pageHeigth + 20, p.X, p.X);
            }

            return new List<PrintJob>() { userPrint };
        }

        /// <summary>
        /// 购买等级-退款
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> goBuyCardGradeRefundPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Parsed into UserCardGradeRefundData, which supplies the serial number, the Chinese
            // payment type and the refunded level name.
            var printForm = JsonConvert.DeserializeObject<UserCardGradeRefundData>(dataStr);
            if (printForm == null)
            {
                return new List<PrintJob>();
            }

            int pageHeigth = 1;

            Point p = new Point(0, 0);
            PrintJob userPrint = new PrintJob();
            userPrint.PrinterName = pName;
            userPrint.netPrint = netPrint != "0";

            userPrint.printInfos = new List<PrintInfo>();
            // A single centred title from GetCenterPrint, with no shop header; the shop shows up
            // later as the refund store row.
            userPrint.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("会员等级购买-退款单"), 8, false, ref pageHeigth));

            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref pageHeigth));
            // The serial number row comes from changeOrderNo and leads the member block.
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("流水号：") + printForm.changeOrderNo, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("会员名称：") + printForm.userName, 8, false, ref pageHeigth)[0]);

            // Phone and card number are optional; the member name above always prints.
            if (!string.IsNullOrEmpty(printForm.phone))
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("手机号：") + printForm.phone, 8, false, ref pageHeigth)[0]);
            }
            if (!string.IsNullOrEmpty(printForm.preCardNo))
            {
                userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("会员卡号：") + printForm.preCardNo, 8, false, ref pageHeigth)[0]);
            }

            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref pageHeigth));

            // Store, amount and method of the refund; the method text is payTypeZh as received.
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("退款门店：") + printForm.shopName, 8, false, ref pageHeigth)[0]);
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("退款金额：") + printForm.payAmt, 8, false, ref pageHeigth)[0]);
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("退款方式：") + printForm.payTypeZh, 8, false, ref pageHeigth)[0]);

            // Purchase time, refund time and refunded level always print, a bare label when empty.
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("购买时间：") + printForm.payTime, 8, false, ref pageHeigth)[0]);
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("退款时间：") + printForm.createTm, 8, false, ref pageHeigth)[0]);
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("退款等级：") + printForm.refundLevelName, 8, false, ref pageHeigth)[0]);

            // Local page setup from the final position after the refunded level row.
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, pageHeigth + 20, p.X, p.X);
            }

            return new List<PrintJob>() { userPrint };
        }

        /// <summary>
        /// 买券小票打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> buyCouponListItemPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Parsed into BuyCouponPrintData; both shopName and title feed the centred header.
            var printForm = JsonConvert.DeserializeObject<BuyCouponPrintData>(dataStr);
            if (printForm == null)
            {
                return new List<PrintJob>();
            }

            int pageHeigth = 1;

            Point p = new Point(0, 0);
            PrintJob userPrint = new PrintJob();
            userPrint.PrinterName = pName;
            userPrint.netPrint = netPrint != "0";

            userPrint.printInfos = new List<PrintInfo>();

            // Shop name first, then title, each possibly several entries, all appended through
            // AddRange.
            userPrint.printInfos.AddRange(AddPrintInfo.GetCenterPrintEx(p, width_p, printForm.shopName, 8, false, ref pageHeigth));
            userPrint.printInfos.AddRange(AddPrintInfo.GetCenterPrintEx(p, width_p, printForm.title, 8, false, ref pageHeigth));

            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p,"", 8, false, ref pageHeigth));

            // Most rows in this method use AddRange, so every entry GetLeftPrint returns is kept.
            userPrint.printInfos.AddRange(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("收银员：") + printForm.cashierId, 8, false, ref pageHeigth));

            // The purchase time row is filled from refundTm.
            userPrint.printInfos.AddRange(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("购买时间：") + printForm.refundTm, 8, false, ref pageHeigth));

            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p,"", 8, false, ref pageHeigth));

            // Member name, phone and card number print without an emptiness check, unlike the
            // other receipts, so a missing value leaves its label alone.
            userPrint.printInfos.AddRange(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("会员名称：") + printForm.userName, 8, false, ref pageHeigth));

            userPrint.printInfos.AddRange(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("手机号：") + printForm.phone, 8, false, ref pageHeigth));

            userPrint.printInfos.AddRange(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("会员卡号：") + printForm.offlineCardNo, 8, false, ref pageHeigth));

            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p,"", 8, false, ref pageHeigth));

            userPrint.printInfos.AddRange(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("礼包名称：") + printForm.packagesName, 8, false, ref pageHeigth));

            // Package details print only when packagesNameInfo has text; the package name always
            // prints.
            if (!string.IsNullOrEmpty(printForm.packagesNameInfo))
            {
                userPrint.printInfos.AddRange(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("礼包详情：") + printForm.packagesNameInfo, 8, false, ref pageHeigth));
            }

            userPrint.printInfos.Add(AddPrintInfo.GetLine(p, width_p,"", 8, false, ref pageHeigth));

            // Amount and method of payment take only entry [0] of GetLeftPrint's result, unlike
            // the rows above.
            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("支付金额：") + printForm.payPrice, 8, false, ref pageHeigth)[0]);

            userPrint.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("支付方式：") + printForm.payName, 8, false, ref pageHeigth)[0]);

            // Local page setup from the final height; the returned list holds this one job either
            // way.
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, pageHeigth + 20, p.X, p.X);
            }

            return new List<PrintJob>() { userPrint };
        }


    }
}
