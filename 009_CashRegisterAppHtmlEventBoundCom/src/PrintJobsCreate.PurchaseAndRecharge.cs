/*
 * Builds receipt print jobs for stock documents and for member top-ups, top-up refunds and
 * times-card purchases. Each public method deserializes its JSON payload into a data object and
 * returns an empty list when that object is null. It then lays out lines from top to bottom with a
 * running currentHeight that every AddPrintInfo call receives by reference. The collected
 * PrintInfo items go into one PrintJob whose printer name and netPrint flag come from the
 * arguments. When netPrint is "0", the method also passes the final height plus 20 to
 * PrintDriver.InitPrintSetting before it returns the one-job list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Drawing.Printing;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.PrintModelService.Components;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.DataAccess;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 打印方法
    /// </summary>
    public partial class PrintJobsCreate
    {
        /// <summary>
        /// 商品采购单据打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint">是否直连打印机</param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        public List<PrintJob> goodsPurchasePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // If Newtonsoft reads the payload as the JSON literal null, the method stops here with
            // an empty list, so callers must accept zero jobs. Malformed JSON throws from
            // DeserializeObject instead.
            GoodsPurchaseData printData = JsonConvert.DeserializeObject<GoodsPurchaseData>(dataStr);//解析json
            if (printData == null) return new List<PrintJob>();

            // Vertical cursor for the whole slip, starting one unit below the top. Each layout
            // call below receives it by ref and the method reads it back afterward, so the order
            // of the calls is the order of the lines on paper.
            int currentHeight = 1;

            // Scratch copy of the cursor for columns that share a row. A call given this copy
            // leaves currentHeight untouched, so only the last column of a row moves the real
            // cursor down.
            int currentHeight_left = currentHeight;


            Point oriPoint = new Point(0, 0);       //起始位置 
            PrintJob printJob = new PrintJob();     //本条打印任务
            printJob.PrinterName = pName;
            // Any value other than the exact string "0", including null or empty, marks the job as
            // direct printing. The same "0" test decides whether InitPrintSetting runs at the end.
            printJob.netPrint = (netPrint != "0") ? true : false;
            printJob.printInfos = new List<PrintInfo>();

            // The shop name comes back as a list, so every wrapped line is kept. It is the only
            // line in this method printed at size 16.
            foreach (PrintInfo item in AddPrintInfo.GetCenterPrintEx(oriPoint, width_p, printData.shopName, 16, false, ref currentHeight))
            {
                printJob.printInfos.Add(item);
            }

            // The type code picks the title. "02", "03", "05" and "07" each replace it, while "01"
            // or any unknown code keeps the purchase-receipt title. The checks are separate ifs,
            // but the codes differ, so at most one matches.
            string titleName = RenriTecConfig.zh("进货单");
            if (printData.type == "02")
            {
                titleName = RenriTecConfig.zh("退货单");
            }
            if (printData.type == "03")
            {
                titleName = RenriTecConfig.zh("调货单");
            }
            if (printData.type == "05")
            {
                titleName = RenriTecConfig.zh("订货单");
            }
            if (printData.type == "07")
            {
                titleName = RenriTecConfig.zh("出货单");
            }
            printJob.printInfos.Add(AddPrintInfo.GetCenterLine(oriPoint, width_p, 35, titleName, 10, false, ref currentHeight));
            // An empty-text GetLine, used the same way around each section in this file, separates
            // the title from the detail lines.
            printJob.printInfos.Add(AddPrintInfo.GetLine(oriPoint, width_p, "", 8, false, ref currentHeight));
            if (!string.IsNullOrEmpty(printData.orderNoText))
            {
                // Single-line fields take [0]: only the first PrintInfo that GetLeftPrint returns
                // is kept, so a value long enough to wrap shows only its first line. Fields that
                // may run long loop over the whole list instead.
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, printData.orderNoText, 8, false, ref currentHeight)[0]);
            }

            // Type "07" labels the person as operator rather than applicant. cashierId follows
            // either label.
            string person = RenriTecConfig.zh("申请人：");
            if (printData.type == "07")
            {
                person = RenriTecConfig.zh("操作人：");
            }

            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, person + printData.cashierId, 8, false, ref currentHeight)[0]);
            // For "05" and "07" the shop name is repeated, as requesting store or shipping party.
            // Other types show it only in the header.
            if (printData.type == "05")
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("申请门店：") + printData.shopName, 8, false, ref currentHeight)[0]);
            }
            if (printData.type == "07")
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("出货方：") + printData.shopName, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.storeName))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, printData.storeName, 8, false, ref currentHeight)[0]);
            }
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("订单总数：") + printData.orderCount, 8, false, ref currentHeight)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("实收总数：") + printData.totalCount, 8, false, ref currentHeight)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("总　价：") + printData.totalAmt, 8, false, ref currentHeight)[0]);
            // The prepaid amount appears only on type "01" slips.
            if (printData.type == "01")
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("预付金额：") + printData.prePayAmt, 8, false, ref currentHeight)[0]);
            }
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("申请时间：") + printData.createTm, 8, false, ref currentHeight)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("完成时间：") + printData.finishTm, 8, false, ref currentHeight)[0]);
            // An empty or missing printTm falls back to the local clock in yyyy-MM-dd HH:mm:ss
            // form. A supplied time is printed as given.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("打印时间：") + (string.IsNullOrEmpty(printData.printTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : printData.printTm), 8, false, ref currentHeight)[0]);

            // This check uses IsNullOrWhiteSpace, unlike its neighbours, so a state text made only
            // of spaces is skipped.
            if (!string.IsNullOrWhiteSpace(printData.orderStateText))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, printData.orderStateText, 8, false, ref currentHeight)[0]);

            }


            printJob.printInfos.Add(AddPrintInfo.GetLine(oriPoint, width_p, "", 8, false, ref currentHeight));



            // Table header row: four labels share one row, and each label except the last is
            // placed from a reset copy of the cursor.
            currentHeight_left = currentHeight;

            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("商品名"), 8, false, ref currentHeight_left)[0]);

            // Column labels depend on the type. "01", "03" and "05" show received quantity and
            // "02" shows returned quantity, each with its own unit-price label. "07" and unknown
            // codes keep the generic price and quantity labels.
            string UnitPriceText = RenriTecConfig.zh("单价");
            string QuantityText = RenriTecConfig.zh("数量");
            if (printData.type == "01")
            {
                UnitPriceText = RenriTecConfig.zh("进货单价");
                QuantityText = RenriTecConfig.zh("实收");
            }
            if (printData.type == "02")
            {
                UnitPriceText = RenriTecConfig.zh("退货单价");
                QuantityText = RenriTecConfig.zh("实退");
            }
            if (printData.type == "03")
            {
                UnitPriceText = RenriTecConfig.zh("调货单价");
                QuantityText = RenriTecConfig.zh("实收");
            }
            if (printData.type == "05")
            {
                UnitPriceText = RenriTecConfig.zh("订货单价");
                QuantityText = RenriTecConfig.zh("实收");
            }
            currentHeight_left = currentHeight;
            // A right edge at width_p - 30 puts the quantity label left of the price and subtotal
            // labels. For example, at width 58 it ends at 28.
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(oriPoint, width_p - 30, QuantityText, 8, false, ref currentHeight_left));

            currentHeight_left = currentHeight;

            // The price label's right edge grows with the label length. At width 58 with a
            // two-character label it is 58 - 22 + 4 = 40; at width 80 with a four-character label
            // it is 80 - 19 + 8 = 69. Widths below 72 use the -22 base, and 72 and up use -19.
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(oriPoint, width_p < 72 ? width_p - 22 + UnitPriceText.Length * 2 : width_p - 19 + UnitPriceText.Length * 2, UnitPriceText, 8, false, ref currentHeight_left));
            // Subtotal is the last column and receives currentHeight itself, so this call moves
            // the cursor below the header row.
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(oriPoint, width_p, RenriTecConfig.zh("小计"), 8, false, ref currentHeight));


            // goods is indexed without a null check, so the payload must carry the array. Each
            // item gets its own row, with the layout split at width 72.
            for (int i = 0; i < printData.goods.Length; i++)
            {
                // Narrow paper: the name is printed first across the full width, and the numbers
                // are placed after it.
                if (width_p < 72)
                {
                    foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(oriPoint, width_p, printData.goods[i].goodsName, 8, false, ref currentHeight))
                    {
                        printJob.printInfos.Add(item);
                    }
                    // Short names are pulled back so the numbers share their row. The byte count
                    // under the system default encoding, times 1.5, must be under 20, which means
                    // at most 13 bytes. A 10-byte name gives 15 < 20, so the cursor moves up one
                    // size-8 line plus line spacing; a 14-byte name gives 21, so the numbers print
                    // on the next row.
                    if ((float)System.Text.Encoding.Default.GetByteCount(printData.goods[i].goodsName) * 1.5f < 20f)//如果实际商品名称长度小于某值，则不换行
                    {
                        currentHeight -= AddPrintInfo.fontSizeHeight(8) + AddPrintInfo.lineSpace;
                    }

                    currentHeight_left = currentHeight;
                    // Item columns use offsets of -33 for quantity and -19 for price, which differ
                    // from the header offsets. Moving one column means checking the header and
                    // item rows together.
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(oriPoint, width_p - 33, printData.goods[i].goodsNumber, 8, false, ref currentHeight_left));

                    currentHeight_left = currentHeight;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(oriPoint, width_p - 19, printData.goods[i].goodsPrice, 8, false, ref currentHeight_left));
                    // The subtotal passes the real cursor and so completes the row.
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(oriPoint, width_p, printData.goods[i].subtotal, 8, false, ref currentHeight));

                }
                else
                {
                    // Wide paper: the three number columns come first, all from the same row
                    // position, and none of them moves the cursor.
                    currentHeight_left = currentHeight;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(oriPoint, width_p - 34, printData.goods[i].goodsNumber, 8, false, ref currentHeight_left));
                    currentHeight_left = currentHeight;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(oriPoint, width_p - 16, printData.goods[i].goodsPrice, 8, false, ref currentHeight_left));
                    currentHeight_left = currentHeight;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(oriPoint, width_p, printData.goods[i].subtotal, 8, false, ref currentHeight_left));

                    // The name comes last, in a column narrowed to width_p - 40 so it stays left
                    // of the numbers. Only this call moves currentHeight, so a name that wraps
                    // pushes the next item down by as many lines as it takes.
                    foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(oriPoint, width_p - 40, printData.goods[i].goodsName, 8, false, ref currentHeight))
                    {
                        printJob.printInfos.Add(item);
                    }

                }
            }
            printJob.printInfos.Add(AddPrintInfo.GetLine(oriPoint, width_p, "", 8, false, ref currentHeight));
            // The remark keeps every wrapped line.
            if (!string.IsNullOrEmpty(printData.remark))
            {
                foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("备注：") + printData.remark, 8, false, ref currentHeight))
                {
                    printJob.printInfos.Add(item);
                }
            }

            // Only when netPrint is "0" is the driver set up, with a page height of the final
            // cursor plus 20 and both margins taken from oriPoint.X, which is 0. This call must
            // come after all layout so the height is final.
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, currentHeight + 20, oriPoint.X, oriPoint.X);
            }

            return new List<PrintJob>() { printJob };
        }

        /// <summary>
        /// 会员充值打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> rechargePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Records the printer name and the raw JSON before parsing, so the payload is logged
            // even when deserialization throws or yields null.
            Log.Write(LogType.LOG_FACE, "会员充值打印", "【" + pName + "】" + dataStr);
            RechargeData printData = JsonConvert.DeserializeObject<RechargeData>(dataStr);//解析json
            if (printData == null) return new List<PrintJob>();

            int currentHeight = 1;

            Point oriPoint = new Point(0, 0);       //起始位置 
            PrintJob printJob = new PrintJob();     //本条打印任务
            printJob.PrinterName = pName;
            printJob.netPrint = (netPrint != "0") ? true : false;
            printJob.printInfos = new List<PrintInfo>();

            // Same header scheme as the purchase slip, but the shop name here is at size 8.
            foreach (PrintInfo item in AddPrintInfo.GetCenterPrintEx(oriPoint, width_p, printData.shopName, 8, false, ref currentHeight))
            {
                printJob.printInfos.Add(item);
            }

            string title = RenriTecConfig.zh("会员充值");
            // The reprint flag appends a reprint marker to the centred title.
            if (printData.isRePrint)
            {
                title += RenriTecConfig.zh("（补打）");
            }

            printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, title, 8, false, ref currentHeight));
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("收银员：") + printData.cashierId, 8, false, ref currentHeight)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("充值时间：") + printData.createTm, 8, false, ref currentHeight)[0]);
            // Payment order numbers can be long, so all wrapped lines are kept.
            if (!string.IsNullOrEmpty(printData.mchntOrderNo))
            {
                foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("支付订单号：") + printData.mchntOrderNo, 8, false, ref currentHeight))
                {
                    printJob.printInfos.Add(item);
                }
            }
            if (!string.IsNullOrEmpty(printData.channelType))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("充值渠道：") + printData.channelType, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.lockAmt))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("押金：") + printData.lockAmt, 8, false, ref currentHeight)[0]);
            }

            printJob.printInfos.Add(AddPrintInfo.GetLine(oriPoint, width_p, "", 8, false, ref currentHeight));
            // Member block: each field prints only when present, and the card number keeps its
            // wrapped lines.
            if (!string.IsNullOrEmpty(printData.userName))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("会员名称：") + printData.userName, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.phone))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("会员手机：") + printData.phone, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.preCardNo))
            {
                foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("会员卡号：") + printData.preCardNo, 8, false, ref currentHeight))
                {
                    printJob.printInfos.Add(item);
                }
            }

            printJob.printInfos.Add(AddPrintInfo.GetLine(oriPoint, width_p, "", 8, false, ref currentHeight));

            // The top-up amount and payment method always print, even when empty. Bonus amount,
            // bonus points and vouchers are optional, and vouchers keep all wrapped lines.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("本次充值金额：") + printData.payAmt, 8, false, ref currentHeight)[0]);
            if (!string.IsNullOrEmpty(printData.free))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("本次赠送金额：") + printData.free, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.freePoint))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("本次赠送积分：") + printData.freePoint, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.freeVouchers))
            {
                foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("本次充值送券：") + printData.freeVouchers, 8, false, ref currentHeight))
                {
                    printJob.printInfos.Add(item);
                }
            }
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("支付方式：") + printData.payType, 8, false, ref currentHeight)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLine(oriPoint, width_p, "", 8, false, ref currentHeight));

            // Balance section: the prior balance is optional, and the post-top-up balance always
            // prints.
            if (!string.IsNullOrEmpty(printData.oldBalance))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("充值前余额：") + printData.oldBalance, 8, false, ref currentHeight)[0]);
            }
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("充值后余额：") + printData.realBal, 8, false, ref currentHeight)[0]);
            // Deposit and available balance go together: the available balance prints only when a
            // deposit amount is present.
            if (!string.IsNullOrEmpty(printData.depositAmt))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("保底余额（不可用）：") + printData.depositAmt, 8, false, ref currentHeight)[0]);
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("可用余额：") + printData.balance, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.totalPoint))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("持有积分：") + printData.totalPoint, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.promoterName))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("推广员：") + printData.promoterName, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.rechargeRemark))
            {
                foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("备注：") + printData.rechargeRemark, 8, false, ref currentHeight))
                {
                    printJob.printInfos.Add(item);
                }
            }

            // Invoice QR block: GetQRCode receives the URL, the cursor and the value 50. When it
            // returns null, neither the code nor its caption is added.
            if (!string.IsNullOrEmpty(printData.drawInvoiceUrl))
            {
                PrintInfo qrCodePrint = AddPrintInfo.GetQRCode(width_p, printData.drawInvoiceUrl, ref currentHeight, 50);

                if (qrCodePrint != null)
                {
                    printJob.printInfos.Add(qrCodePrint);
                    printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("扫一扫开发票"), 8, false, ref currentHeight));
                }
            }


            // Adds 4 units below the last line. With the +20 below, a cursor of 300 gives a page
            // height of 324.
            currentHeight += 4;

            // The paper-cut entry carries only its type, with no text or position. It is added
            // last so the cut follows all content.
            printJob.printInfos.Add(new PrintInfo { printType = PrintType.PAPERCUT });

            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, currentHeight + 20, oriPoint.X, oriPoint.X);
            }

            return new List<PrintJob>() { printJob };
        }
        /// <summary>
        /// 会员充值退款打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> rechargeRefundPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // The refund slip reuses RechargeData. Unlike rechargePrint, nothing is logged before
            // parsing.
            RechargeData printData = JsonConvert.DeserializeObject<RechargeData>(dataStr);//解析json
            if (printData == null) return new List<PrintJob>();

            int currentHeight = 1;

            Point oriPoint = new Point(0, 0);       //起始位置 
            PrintJob printJob = new PrintJob();     //本条打印任务
            printJob.PrinterName = pName;
            printJob.netPrint = (netPrint != "0") ? true : false;
            printJob.printInfos = new List<PrintInfo>();

            foreach (PrintInfo item in AddPrintInfo.GetCenterPrintEx(oriPoint, width_p, printData.shopName, 8, false, ref currentHeight))
            {
                printJob.printInfos.Add(item);
            }
            // A non-empty title from the payload replaces the default refund title.
            printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, string.IsNullOrEmpty(printData.title) ? RenriTecConfig.zh("会员充值退款") : printData.title, 8, false, ref currentHeight));


            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("收银员：") + printData.cashierId, 8, false, ref currentHeight)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("退款时间：") + printData.createTm, 8, false, ref currentHeight)[0]);
            // The print time appears only if supplied; unlike goodsPurchasePrint, there is no
            // fallback to the clock.
            if (!string.IsNullOrEmpty(printData.printTm))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("打印时间：") + printData.printTm, 8, false, ref currentHeight)[0]);
            }
            printJob.printInfos.Add(AddPrintInfo.GetLine(oriPoint, width_p, "", 8, false, ref currentHeight));
            if (!string.IsNullOrEmpty(printData.userName))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("会员名称：") + printData.userName, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.phone))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("会员手机：") + printData.phone, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.preCardNo))
            {
                foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("会员卡号：") + printData.preCardNo, 8, false, ref currentHeight))
                {
                    printJob.printInfos.Add(item);
                }
            }

            printJob.printInfos.Add(AddPrintInfo.GetLine(oriPoint, width_p, "", 8, false, ref currentHeight));

            // payAmt prints as the refund amount, and the bonus amount and points appear as
            // deductions.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("本次退款金额：") + printData.payAmt, 8, false, ref currentHeight)[0]);
            if (!string.IsNullOrEmpty(printData.free))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("扣减赠送金额：") + printData.free, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.freePoint))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("扣减赠送积分：") + printData.freePoint, 8, false, ref currentHeight)[0]);
            }
            // The original payment method is optional; the refund method always prints.
            if (!string.IsNullOrEmpty(printData.payType))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("原支付方式：") + printData.payType, 8, false, ref currentHeight)[0]);
            }

            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("退款方式：") + printData.refundType, 8, false, ref currentHeight)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLine(oriPoint, width_p, "", 8, false, ref currentHeight));

            // Only available balance and points end the slip, each printed only when present, with
            // no deposit line.
            if (!string.IsNullOrEmpty(printData.balance))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("可用余额：") + printData.balance, 8, false, ref currentHeight)[0]);
            }

            if (!string.IsNullOrEmpty(printData.totalPoint))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("持有积分：") + printData.totalPoint, 8, false, ref currentHeight)[0]);
            }


            // Same 4-unit margin and trailing paper cut as rechargePrint.
            currentHeight += 4;

            printJob.printInfos.Add(new PrintInfo { printType = PrintType.PAPERCUT });

            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, currentHeight + 20, oriPoint.X, oriPoint.X);
            }

            return new List<PrintJob>() { printJob };
        }
        /// <summary>
        /// 次卡充值打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> rechargeTimesCardPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Times-card payload; a null result returns an empty list like the other methods.
            RechargeTimesCardData printData = JsonConvert.DeserializeObject<RechargeTimesCardData>(dataStr);//解析json
            if (printData == null) return new List<PrintJob>();

            int currentHeight = 1;

            Point oriPoint = new Point(0, 0);       //起始位置
            PrintJob printJob = new PrintJob();     //本条打印任务
            printJob.PrinterName = pName;
            printJob.netPrint = (netPrint != "0") ? true : false;
            printJob.printInfos = new List<PrintInfo>();

            foreach (PrintInfo item in AddPrintInfo.GetCenterPrintEx(oriPoint, width_p, printData.shopName, 8, false, ref currentHeight))
            {
                printJob.printInfos.Add(item);
            }
            printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("购买次卡"), 8, false, ref currentHeight));


            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("收银员：") + printData.cashierId, 8, false, ref currentHeight)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("购买时间：") + printData.createTm, 8, false, ref currentHeight)[0]);
            if (!string.IsNullOrEmpty(printData.orderNo))
            {
                // AddRange keeps every wrapped line of the order number, usable shops and usable
                // goods.
                printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("支付订单号：") + printData.orderNo, 8, false, ref currentHeight));
            }
            if (!string.IsNullOrEmpty(printData.usableShopName))
            {
                printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("适用门店：") + printData.usableShopName, 8, false, ref currentHeight));
            }
            if (!string.IsNullOrEmpty(printData.usableGoodsName))
            {
                printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("适用商品：") + printData.usableGoodsName, 8, false, ref currentHeight));
            }

            printJob.printInfos.Add(AddPrintInfo.GetLine(oriPoint, width_p, "", 8, false, ref currentHeight));
            if (!string.IsNullOrEmpty(printData.userName))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("会员名称：") + printData.userName, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.phone))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("会员手机：") + printData.phone, 8, false, ref currentHeight)[0]);
            }
            if (!string.IsNullOrEmpty(printData.preCardNo))
            {
                foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("会员卡号：") + printData.preCardNo, 8, false, ref currentHeight))
                {
                    printJob.printInfos.Add(item);
                }
            }

            printJob.printInfos.Add(AddPrintInfo.GetLine(oriPoint, width_p, "", 8, false, ref currentHeight));

            // Card name, total count and expiry keep only their first line.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("次卡名称：") + printData.cardName, 8, false, ref currentHeight)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("总次数：") + printData.totalTimes, 8, false, ref currentHeight)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("有效期：") + printData._expDesc, 8, false, ref currentHeight)[0]);
            // The usage limit always prints with all its wrapped lines. An empty description
            // leaves the label alone on the line.
            foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("使用限制：") + printData._weekLimitDesc, 8, false, ref currentHeight))
            {
                printJob.printInfos.Add(item);
            }
            // The usage cycle is optional and keeps all wrapped lines.
            if (!string.IsNullOrEmpty(printData._disLimitCycleDesc))
            {
                printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("使用周期：") + printData._disLimitCycleDesc, 8, false, ref currentHeight));
            }

            printJob.printInfos.Add(AddPrintInfo.GetLine(oriPoint, width_p, "", 8, false, ref currentHeight));

            // Payment amount and method always print; the promoter line is optional.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("支付金额：") + printData.payAmt, 8, false, ref currentHeight)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("支付方式：") + printData.payType, 8, false, ref currentHeight)[0]);
            if (!string.IsNullOrEmpty(printData.promoterName))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(oriPoint, width_p, RenriTecConfig.zh("推广员：") + printData.promoterName, 8, false, ref currentHeight)[0]);
            }


            // Same 4-unit margin, trailing cut and driver setup as the other member slips.
            currentHeight += 4;

            printJob.printInfos.Add(new PrintInfo { printType = PrintType.PAPERCUT });

            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, currentHeight + 20, oriPoint.X, oriPoint.X);
            }

            return new List<PrintJob>() { printJob };
        }
    }
}
