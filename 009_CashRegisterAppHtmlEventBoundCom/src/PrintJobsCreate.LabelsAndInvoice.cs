/*
 * Builds lists of PrintJob for a cash register: shift-handover reports, packaged-goods labels and
 * shelf-life labels, plus methods that hand dish-completion slips, generic labels and invoices to
 * PrintModelService. Each local builder deserializes the JSON dataStr into a data object and fills
 * one PrintJob with PrintInfo entries (text, lines, barcodes, blank lines). An int height cursor
 * is passed by reference through the AddPrintInfo helpers, so entries are placed top to bottom as
 * it grows. A netPrint value of "0" marks a local printer; only then do the shift reports size the
 * page with PrintDriver.InitPrintSetting, after layout, once the final height is known. Two label
 * builders first read a setting through getItem and, when it is "1", return the template service's
 * jobs instead.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.PrintModelService.Components;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Drawing;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public partial class PrintJobsCreate
    {
        #region 内部方法
        /// <summary>
        /// 构建收银员退出/交班报表打印项目
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p">打印机的可用宽度，单位为mm</param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        List<PrintJob> _cashierLogoutPrint_t4(string pName, string netPrint, int width_p, string dataStr)
        {

            // An empty or "null" JSON text deserializes to null and is answered with an empty job
            // list. Every field below is read from this object.
            LogoutPrintData logoutPrint = JsonConvert.DeserializeObject<LogoutPrintData>(dataStr);

            if (logoutPrint == null)
                return new List<PrintJob>();

            // height is the vertical cursor shared by all helper calls in this method. It starts
            // at 1 and ends as the total content height used for page sizing.
            int height = 1;
            Point startPoint = new Point(0, 0);

            PrintJob item = new PrintJob();
            item.PrinterName = pName;
            // Any value other than "0" marks the job as network-printed. "0" also triggers the
            // local page setup at the end of the method.
            item.netPrint = netPrint != "0";

            item.printInfos = new List<PrintInfo>();

            item.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("交班报表"), 12, false, ref height));
            // Extra gap below the 12-point title before the body lines start.
            height += 2;

            // Every entry returned for the shop-name line is added, so a long shop name keeps all
            // its returned pieces. Most lines below add only the first returned entry ([0]).
            foreach (PrintInfo each in AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("店名：") + logoutPrint.shopName, 8, false, ref height))
            {
                item.printInfos.Add(each);
            }
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("收银员：") + logoutPrint.cashierId, 8, false, ref height)[0]);
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("登入时间：") + logoutPrint.loginTimeStr, 8, false, ref height)[0]);
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("登出时间：") + logoutPrint.logoutTimeStr, 8, false, ref height)[0]);
            // An empty or missing printTm falls back to the current local time, formatted like
            // 2024-01-31 18:05:09.
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("打印时间：") + (string.IsNullOrEmpty(logoutPrint.printTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : logoutPrint.printTm), 8, false, ref height)[0]);

            //有店铺参数权限才能查看
            if (logoutPrint.hasShopRight == "0")
            {
                // The cash reconciliation block is printed only when hasShopRight is exactly "0".
                // Any other value, null included, skips straight to the channel and sales summary.
                item.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref height));
                // inputCashAmt is printed as given, with no label, at the larger 12-point size.
                if (!string.IsNullOrEmpty(logoutPrint.inputCashAmt))
                {
                    foreach (PrintInfo each in AddPrintInfo.GetLeftPrint(startPoint, width_p, logoutPrint.inputCashAmt, 12, false, ref height))
                    {
                        item.printInfos.Add(each);
                    }
                }
                if (!string.IsNullOrEmpty(logoutPrint.cashAmt))
                    item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("+现金收款：") + logoutPrint.cashAmt, 12, false, ref height)[0]);
                if (!string.IsNullOrEmpty(logoutPrint.imprestAmt))
                    item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("+备用金：") + logoutPrint.imprestAmt, 12, false, ref height)[0]);
                if (!string.IsNullOrEmpty(logoutPrint.payCashAmt))
                    item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("=应交现金：") + logoutPrint.payCashAmt, 12, false, ref height)[0]);

                // A zero difference is left off. For example "0.00" parses to 0 and is skipped,
                // while "-12.50" passes the check.
                if (!string.IsNullOrEmpty(logoutPrint.cashAmtError) && NumberConver.GetFloat(logoutPrint.cashAmtError) != 0)
                {
                    // The sign alone picks the wording: a leading "-" gives 少 (short) and anything
                    // else gives 多 (over). Every "-" is then stripped, so "-12.50" prints as
                    // 现金误差：少12.50.
                    string tempStr = logoutPrint.cashAmtError.StartsWith("-") ? RenriTecConfig.zh("少") : RenriTecConfig.zh("多");
                    item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("现金误差：") + tempStr + logoutPrint.cashAmtError.Replace("-", ""), 12, false, ref height)[0]);
                }
                item.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref height));
            }

            if (!string.IsNullOrEmpty(logoutPrint.dataChannel))
                item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("统计维度：") + logoutPrint.dataChannel, 8, false, ref height)[0]);
            item.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref height));

            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("总营业额：") + logoutPrint.totalAmt, 8, false, ref height)[0]);
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("销售单数：") + logoutPrint.totalCount, 8, false, ref height)[0]);
            // Profit appears only when it parses to a value above zero, so a zero or negative
            // profit is left off the report.
            if (!string.IsNullOrEmpty(logoutPrint.grossProfit) && NumberConver.GetFloat(logoutPrint.grossProfit) > 0)
                item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("销售利润：") + logoutPrint.grossProfit, 8, false, ref height)[0]);
            // Unlike the reconciliation block, these payment lines print even when their value is
            // empty, so the label stays with a blank amount.
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("现金收款：") + logoutPrint.cashAmt, 8, false, ref height)[0]);
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("微信收款：") + logoutPrint.wechatAmt, 8, false, ref height)[0]);
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("支付宝收款：") + logoutPrint.alipayAmt, 8, false, ref height)[0]);
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("会员消费：") + logoutPrint.yfkAmt, 8, false, ref height)[0]);
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("其他收款：") + logoutPrint.otherPayAmt, 8, false, ref height)[0]);
            if (!string.IsNullOrEmpty(logoutPrint.accountCount))
                item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("销账笔数：") + logoutPrint.accountCount, 8, false, ref height)[0]);
            if (!string.IsNullOrEmpty(logoutPrint.accountAmt))
                item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("销账金额：") + logoutPrint.accountAmt, 8, false, ref height)[0]);
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("退款总额：") + logoutPrint.refundAmt, 8, false, ref height)[0]);
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("会员充值：") + logoutPrint.rechargeTotalAmt, 8, false, ref height)[0]);
            // The recharge-bonus line is shown only when the parsed amount is positive.
            if (NumberConver.GetFloat(logoutPrint.giftTotalAmt) > 0)
                item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("充值赠送：") + logoutPrint.giftTotalAmt, 8, false, ref height)[0]);

            // Two blank-line entries give trailing feed. They are built without the height cursor,
            // so they do not change height.
            item.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });
            item.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });

            // Only local printers get a page setup, and its length is the laid-out height plus a
            // 20-unit margin. Network jobs go out without it.
            if (netPrint == "0")
                PrintDriver.InitPrintSetting(pName, width_p, height + 20, startPoint.X, startPoint.X);

            return new List<PrintJob>
            {
                item
            };
        }


        /// <summary>
        /// 构建收银员退出/交班报表打印项目-无参数权限
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p">打印机的可用宽度，单位为mm</param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        List<PrintJob> _cashierLogoutPrint_t4_none(string pName, string netPrint, int width_p, string dataStr)
        {
            // Same deserialization and empty-list handling as the permitted report above.
            LogoutPrintData logoutPrint = JsonConvert.DeserializeObject<LogoutPrintData>(dataStr);

            if (logoutPrint == null)
                return new List<PrintJob>();

            int height = 1;
            Point startPoint = new Point(0, 0);

            PrintJob item = new PrintJob();
            item.PrinterName = pName;
            item.netPrint = netPrint != "0";

            item.printInfos = new List<PrintInfo>();

            item.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("交班报表"), 12, false, ref height));
            height += 2;

            foreach (PrintInfo each in AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("店名：") + logoutPrint.shopName, 8, false, ref height))
            {
                item.printInfos.Add(each);
            }
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("收银员：") + logoutPrint.cashierId, 8, false, ref height)[0]);
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("登入时间：") + logoutPrint.loginTimeStr, 8, false, ref height)[0]);
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("登出时间：") + logoutPrint.logoutTimeStr, 8, false, ref height)[0]);
            // Unlike the permitted variant, the print time here is always the current time, and
            // printTm is ignored.
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("打印时间：") + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 8, false, ref height)[0]);

            // The channel line needs both a non-empty dataChannel and a hasShopRight other than
            // "0".
            if (!string.IsNullOrEmpty(logoutPrint.dataChannel) && "0" != logoutPrint.hasShopRight)
                item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("统计维度：") + logoutPrint.dataChannel, 8, false, ref height)[0]);
            item.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref height));

            // The cash reconciliation block is printed unconditionally here, but each line still
            // needs a non-empty value.
            if (!string.IsNullOrEmpty(logoutPrint.inputCashAmt))
            {
                foreach (PrintInfo each in AddPrintInfo.GetLeftPrint(startPoint, width_p, logoutPrint.inputCashAmt, 12, false, ref height))
                {
                    item.printInfos.Add(each);
                }
            }
            if (!string.IsNullOrEmpty(logoutPrint.cashAmt))
                item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("+现金收款：") + logoutPrint.cashAmt, 12, false, ref height)[0]);
            if (!string.IsNullOrEmpty(logoutPrint.imprestAmt))
                item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("+备用金：") + logoutPrint.imprestAmt, 12, false, ref height)[0]);
            if (!string.IsNullOrEmpty(logoutPrint.payCashAmt))
                item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("=应交现金：") + logoutPrint.payCashAmt, 12, false, ref height)[0]);

            // Same sign handling as in the permitted report: for example "-3" prints as 少3 and
            // "5.2" prints as 多5.2.
            if (!string.IsNullOrEmpty(logoutPrint.cashAmtError) && NumberConver.GetFloat(logoutPrint.cashAmtError) != 0)
            {
                string tempStr = logoutPrint.cashAmtError.StartsWith("-") ? RenriTecConfig.zh("少") : RenriTecConfig.zh("多");
                item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("现金误差：") + tempStr + logoutPrint.cashAmtError.Replace("-", ""), 12, false, ref height)[0]);
            }

            // This variant prints only total sales at 12 points and leaves out the per-channel
            // breakdown.
            if (!string.IsNullOrEmpty(logoutPrint.totalAmt))
                item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("总销售额：") + logoutPrint.totalAmt, 12, false, ref height)[0]);

            // The blank-line entries below do not move the cursor, so 6 units are added by hand.
            // This keeps the no-permission notice and the page length from overlapping the amounts
            // above.
            height += 6;
            item.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });
            item.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });
            // Centered notice saying the account has no permission to view reports.
            item.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("当前账号无报表查看权限"), 8, false, ref height));
            item.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });
            item.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });

            // Local page sizing uses the final height including the notice, plus 20.
            if (netPrint == "0")
                PrintDriver.InitPrintSetting(pName, width_p, height + 20, startPoint.X, startPoint.X);

            return new List<PrintJob>
            {
                item
            };
        }


        #endregion

        #region 这个类中用到的方法
        /// <summary>
        /// 打印菜品完成
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p">打印机的可用宽度，单位为mm</param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> dishComplatePrint(string pName, string netPrint, int beepTimes, int width_p, string dataStr, int printCount)
        {
            // Every call creates a new PrintModelService, which does the whole layout.
            PrintModelService.Components.PrintModelService obj = new PrintModelService.Components.PrintModelService();

            // Passes an empty string for the service's fifth argument, along with the copy count.
            return obj.DishComplatePrint(pName, netPrint, width_p, dataStr, "", printCount);
        }

        /// <summary>
        /// 生产日期标签
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="max_w">标签纸可写宽度，单位为mm</param>
        /// <param name="margin_lr">标签纸左右间距，单位为mm</param>
        /// <param name="margin_tb">标签纸上下间距，单位为mm</param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> pkgMarkPrint(
            string pName,
            string netPrint,
            int max_w,
            int margin_lr,
            int margin_tb,
            string dataStr)
        {
            // result starts as an empty list, so both the null-data return and the normal path
            // hand back a list, never null.
            List<PrintJob> result = new List<PrintJob>();
            // A setting of "1" sends the whole label to the template service, and the width and
            // margin arguments have no effect on that path.
            if (getItem("pkgPrintByModel") == "1")
            {
                result = new PrintModelService.Components.PrintModelService().PkgPrint(pName, netPrint, dataStr, "");
                return result;
            }

            PrintJob item = new PrintJob();
            item.PrinterName = pName;
            item.netPrint = netPrint != "0";
            // Labels are not cut after printing.
            item.cutPape = false;
            item.printInfos = new List<PrintInfo>();

            // Label layout starts at the very top of the label, with height 0.
            int height = (int)0;
            int tempHeight = height;
            // JSON that deserializes to null returns the still-empty result.
            PkgGoodsPrintData pkgGoods = JsonConvert.DeserializeObject<PkgGoodsPrintData>(dataStr);
            if (pkgGoods == null)
                return result;

            item.printInfos.Add(AddPrintInfo.GetCenterPrint(max_w, pkgGoods.goodsName, 9, false, ref height));//商品名称 9
            // tempHeight is a copy, so the price entry gets the row's position without moving the
            // shared cursor. The quantity call that follows advances height for both.
            tempHeight = height;
            // The price is right-aligned within max_w minus 12 and the quantity within max_w minus
            // 28, so on the same row the quantity sits further left than the price.
            item.printInfos.Add(AddPrintInfo.GetRightPrint(new Point(margin_lr, margin_tb), max_w - 12, pkgGoods.goodsPrice, 8, false, ref tempHeight));//商品单价 8
            item.printInfos.Add(AddPrintInfo.GetRightPrint(new Point(margin_lr, margin_lr), max_w - 28, pkgGoods.goodsNumber, 8, false, ref height));//商品数量 8

            //是否有气泡字体，造成的偏离，这里进行调整
            height -= (int)3;

            // Same shared-row pattern: the price unit uses the copy and the weight unit advances
            // height. They are right-aligned at max_w minus 5 and minus 24, matching the price and
            // quantity columns above.
            tempHeight = height;
            item.printInfos.Add(AddPrintInfo.GetRightPrint(new Point(margin_lr, margin_lr), max_w - 5, pkgGoods.priceUnit, 5, false, ref tempHeight));//计价单位 5
            item.printInfos.Add(AddPrintInfo.GetRightPrint(new Point(margin_lr, margin_lr), max_w - 24, pkgGoods.weighterUnit, 5, false, ref height));//计量单位 5

            height += (int)1;

            // With no shelf-life value, only the date is printed. Otherwise the same 5-point line
            // adds 保质期 N 天 after the date.
            if (string.IsNullOrEmpty(pkgGoods.specSaveDaysNumber))
                item.printInfos.Add(AddPrintInfo.GetLeftPrint(new Point(margin_lr, margin_tb), max_w, RenriTecConfig.zh("  日期 ") + pkgGoods.nowDate, 5, false, ref height)[0]);
            else
                item.printInfos.Add(AddPrintInfo.GetLeftPrint(new Point(margin_lr, margin_tb), max_w, RenriTecConfig.zh("  日期 ") + pkgGoods.nowDate + RenriTecConfig.zh(" 保质期 ") + pkgGoods.specSaveDaysNumber + RenriTecConfig.zh(" 天"), 5, false, ref height)[0]);//生产日期 5

            //略微调低总价显示
            height += (int)2;

            //总价
            tempHeight = height;
            // The label is printed with the copied cursor, and its full-width spaces leave a gap
            // between 总价 and 元. The 10-point total then moves 2 units back up so it fits into that
            // gap.
            item.printInfos.Add(AddPrintInfo.GetCenterPrint(max_w - 5, RenriTecConfig.zh("总价 　　　　　　元"), 5, false, ref tempHeight));

            height -= (int)2;
            item.printInfos.Add(AddPrintInfo.GetCenterPrint(max_w, pkgGoods.goodsTotalPrice, 10, false, ref height));//总价 10


            // barCode must be non-null, because its Length is read here. A 13-character code (for
            // example 6901234567892) goes to the EAN-13 helper; any other length goes to the
            // CODE128 helper.
            height += (int)2;
            if (pkgGoods.barCode.Length == 13)
            {
                //EAN13
                item.printInfos.Add(AddPrintInfo.GetHorizontalBarCodeEx(max_w, pkgGoods.barCode, ref height));
            }
            else
            {
                //CODE128
                item.printInfos.Add(AddPrintInfo.GetHorizontalBarCode(max_w, pkgGoods.barCode, ref height));
                // Only the CODE128 path gets an extra 4 units of space before the human-readable
                // digits.
                height += (int)4;
            }

            // The code digits are centered under the barcode at 6 points.
            item.printInfos.Add(AddPrintInfo.GetCenterPrint(max_w, pkgGoods.barCode, 6, false, ref height));//条形码对应值 6 （包含条形码时，千万不要再添加偏移量）

            height -= (int)1;

            // The shop name is centered over a width 3 units narrower than the label.
            item.printInfos.Add(AddPrintInfo.GetCenterPrint(max_w - 3, pkgGoods.shopName, 7, false, ref height));//店铺名称 7

            result.Add(item);
            return result;
        }

        /// <summary>
        /// 标签打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="max_w">标签纸可写宽度，单位为mm</param>
        /// <param name="margin_lr">标签纸左右间距，单位为mm</param>
        /// <param name="margin_tb">标签纸上下间距，单位为mm</param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> markPrint(
            string pName,
            string netPrint,
            int max_w,
            int margin_lr,
            int margin_tb,
            string dataStr)
        {
            // Generic labels are laid out entirely by the template service. Only the printer,
            // netPrint and dataStr are passed on, with an empty string as the last argument.
            return new PrintModelService.Components.PrintModelService().MarkPrint(pName, netPrint, dataStr, "");
        }


        /// <summary>
        /// 打印商品保质期
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="max_w">标签纸可写宽度，单位为mm</param>
        /// <param name="max_h">标签纸可写高度，单位为mm</param>
        /// <param name="margin_lr">标签纸左右间距，单位为mm</param>
        /// <param name="margin_tb">标签纸上下间距，单位为mm</param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> goodsExpireTimePrint(
            string pName,
            string netPrint,
            int max_w,
            int max_h,
            int margin_lr,
            int margin_tb,
            string dataStr)
        {
            // When IsMxIpos is true, the plain text list layout is used and both the template
            // switch and the table layout are skipped.
            if (RenriTecConfig.IsMxIpos())
                return goodsExpireTimePrintEn(pName, netPrint, max_w, max_h, margin_lr, margin_tb, dataStr);

            // A setting of "1" delegates to the template service, which receives the label's width
            // and height but no margins.
            if (getItem("goodsExpirePrintByModel") == "1")
            {
                return new PrintModelService.Components.PrintModelService().GoodsExpireTimePrint(pName, netPrint, max_w, max_h, dataStr, ""); ;
            }

            // Set to true only when the label is taller than it is wide. It is written onto the
            // first entry at the end.
            bool isLandscape = false;

            PrintJob item = new PrintJob();
            item.PrinterName = pName;
            item.netPrint = netPrint != "0";
            item.cutPape = false;
            item.printInfos = new List<PrintInfo>();

            int height = 0;

            GoodsExpireTimePrintData data = JsonConvert.DeserializeObject<GoodsExpireTimePrintData>(dataStr);
            // A JSON text that deserializes to null yields an empty job list.
            if (data == null)
                return new List<PrintJob>();

            int otherHeight = 0;
            int numberHeight = 0;
            // A portrait-shaped label is treated as landscape: width and height are swapped and
            // the layout is drawn on the swapped sizes. Example: max_w 40 and max_h 60 become 60
            // and 40, then 56 and 34 after the reserves, giving otherHeight (int)(34/6.5) = 5 and
            // numberHeight (int)(5*0.6/0.3514) = 8.
            if (max_h > max_w)
            {
                //是横向的，需要进行计算
                isLandscape = true;

                //先对数据进行打印
                int temp_h = max_h;
                max_h = max_w;
                max_w = temp_h;

                //横向打印预留
                max_w -= 4;
                max_h -= 6;

                // otherHeight is the height of one table row. The table has five rows plus room
                // for the title and footer.
                otherHeight = (int)(max_h / 6.5);
                numberHeight = (int)((otherHeight * 0.6f) / 0.3514f);
            }
            else
            {
                if ((float)max_w / max_h < 1)
                {
                    max_h = (int)((max_w * 3) / 4);
                }

                max_w -= 4;
                max_h -= 8;

                // Here the row height is rounded up by one. Example: max_w 60 and max_h 40 become
                // 56 and 32, giving (int)(32/6.5)+1 = 5, and then max_h = (int)(5*6.5) = 32.
                otherHeight = (int)(max_h / 6.5) + 1;//防止最后打印不完整

                max_h = (int)(otherHeight * 6.5);

                // The font size comes from the row height in both branches, so with otherHeight 5
                // the body text is 8.
                numberHeight = (int)((otherHeight * 0.6f) / 0.3514f);
            }

            height = 2;
            // The title is centered across max_w plus 8 at 1.2 times the body size, for example
            // (int)(8*1.2) = 9.
            item.printInfos.Add(AddPrintInfo.GetCenterPrint(max_w + 8, RenriTecConfig.zh("食品效期标签"), (int)(numberHeight * 1.2), false, ref height));

            //绘制表格
            int startX = 3;
            // The table starts below the title. With otherHeight 5, startY is (int)(6.5)+1 = 7.
            int startY = (int)(otherHeight * 1.3f) + 1;
            int endX = max_w - 2;
            // Six horizontal rules border five rows. With startY 7 and otherHeight 5 they lie at y
            // = 7, 12, 17, 22, 27 and 32, from x = 3 to x = 3 + endX.
            for (int i = 0; i < 6; i++)
            {

                PrintInfo printHeng = new PrintInfo();
                printHeng.Start = new Point(startX, startY + i * otherHeight);
                printHeng.End = new Point(endX + startX, startY + i * otherHeight);
                printHeng.printType = PrintType.line;
                item.printInfos.Add(printHeng);
            }

            // Two vertical borders: i = 0 gives x = startX and i = 1 gives x = startX + endX.
            for (int i = 0; i < 2; i++)
            {
                PrintInfo printShu = new PrintInfo();
                printShu.Start = new Point(startX + i * endX, startY);
                printShu.End = new Point(startX + i * endX, startY + 5 * otherHeight);
                printShu.printType = PrintType.line;
                item.printInfos.Add(printShu);
            }

            // The last entry added is the right border at x = startX + endX, so this check holds
            // and a column divider is added at startX + 3*otherHeight + 1. With otherHeight 5 and
            // startX 3 that is x = 19.
            if (item.printInfos[item.printInfos.Count - 1].Start.X == endX + startX)
            {
                int midX = startX + (int)(otherHeight * 3) + 1;

                PrintInfo printShu = new PrintInfo();
                printShu.Start = new Point(midX, startY);
                printShu.End = new Point(midX, startY + 5 * otherHeight);
                printShu.printType = PrintType.line;
                item.printInfos.Add(printShu);
            }

            //绘制文字
            Point startPoint = new Point() { X = startX, Y = 1 };

            // height is reset to each row's top before every label, so rows stay aligned to the
            // ruled lines whatever the helper does to the cursor.
            height = startY;
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, endX, RenriTecConfig.zh("名称"), numberHeight, true, ref height)[0]);

            height = startY + otherHeight;
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, endX, RenriTecConfig.zh("存储条件"), numberHeight, true, ref height)[0]);

            height = startY + otherHeight * 2;
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, endX, RenriTecConfig.zh("效期"), numberHeight, true, ref height)[0]);

            height = startY + otherHeight * 3;
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, endX, RenriTecConfig.zh("打印时间"), numberHeight, true, ref height)[0]);

            height = startY + otherHeight * 4;
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, endX, RenriTecConfig.zh("过期时间"), numberHeight, true, ref height)[0]);

            // The value column starts at startX + 4*otherHeight + 1 - 3. With otherHeight 5 that
            // is x = 21, two units right of the divider at 19.
            startPoint = new Point() { X = (startX + (int)(otherHeight * 4) + 1 - 3), Y = 1 };

            height = startY;
            // A width of 999 is passed for the value column.
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, 999, data.goodsName, numberHeight, true, ref height)[0]);

            height = startY + otherHeight;
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, 999, data.storeConditions, numberHeight, true, ref height)[0]);

            height = startY + otherHeight * 2;
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, 999, data.validity, numberHeight, true, ref height)[0]);

            height = startY + otherHeight * 3;
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, 999, data.printTime, numberHeight, true, ref height)[0]);

            height = startY + otherHeight * 4;
            item.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, 999, data.expirationTime, numberHeight, true, ref height)[0]);


            // The footer sits one unit below the bottom rule and shows the sheet number as 第N张, at
            // 0.85 times the body size (8 gives 6).
            height = startY + otherHeight * 5 + 1;
            item.printInfos.Add(AddPrintInfo.GetCenterPrint(max_w + 10, RenriTecConfig.zh("第") + data.printIdx.ToString() + RenriTecConfig.zh("张"), (int)(numberHeight * 0.85), true, ref height));

            // The orientation flag is stored only on the first entry, the title.
            item.printInfos[0].Landscape = isLandscape;

            return new List<PrintJob>
            {
                item
            };

        }

        /// <summary>
        /// 打印商品保质期
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="max_w">标签纸可写宽度，单位为mm</param>
        /// <param name="max_h">标签纸可写高度，单位为mm</param>
        /// <param name="margin_lr">标签纸左右间距，单位为mm</param>
        /// <param name="margin_tb">标签纸上下间距，单位为mm</param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        List<PrintJob> goodsExpireTimePrintEn(
            string pName,
            string netPrint,
            int max_w,
            int max_h,
            int margin_lr,
            int margin_tb,
            string dataStr)
        {
            // This plain layout never switches orientation, so the flag written at the end is
            // always false.
            bool isLandscape = false;

            PrintJob item = new PrintJob();
            item.PrinterName = pName;
            item.netPrint = netPrint != "0";
            item.cutPape = false;
            item.printInfos = new List<PrintInfo>();

            // Text starts 2 units from the top and runs at 8 points, with no table or ruled lines.
            int height = 2;

            // Lines are laid out over the label width plus 8, the same width the table layout uses
            // for its title.
            int startWidth = max_w + 8;
            Point startPoint = new Point(0, 0);

            GoodsExpireTimePrintData data = JsonConvert.DeserializeObject<GoodsExpireTimePrintData>(dataStr);
            if (data == null)
                return new List<PrintJob>();
            
            // Every entry each field returns is added. The fields appear in the order name,
            // storage conditions, validity, expiry time and print time, so expiry comes before
            // print time here, unlike the table layout.
            foreach (var each in AddPrintInfo.GetLeftPrint(startPoint, startWidth, RenriTecConfig.zh("名称：") + data.goodsName, 8, false, ref height))
            {
                item.printInfos.Add(each);
            }

            foreach (var each in AddPrintInfo.GetLeftPrint(startPoint, startWidth, RenriTecConfig.zh("存储条件：") + data.storeConditions, 8, false, ref height))
            {
                item.printInfos.Add(each);
            }

            foreach (var each in AddPrintInfo.GetLeftPrint(startPoint, startWidth, RenriTecConfig.zh("效期：") + data.validity, 8, false, ref height))
            {
                item.printInfos.Add(each);
            }

            foreach (var each in AddPrintInfo.GetLeftPrint(startPoint, startWidth, RenriTecConfig.zh("过期时间：") + data.expirationTime, 8, false, ref height))
            {
                item.printInfos.Add(each);
            }

            foreach (var each in AddPrintInfo.GetLeftPrint(startPoint, startWidth, RenriTecConfig.zh("打印时间：") + data.printTime, 8, false, ref height))
            {
                item.printInfos.Add(each);
            }


            // printInfos[0] needs at least one entry to exist. The five field calls above are the
            // only source of entries.
            item.printInfos[0].Landscape = isLandscape;

            return new List<PrintJob>
            {
                item
            };

        }
        
        /// <summary>
        /// 打印发票
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p">打印机的可用宽度，单位为mm</param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> DrawInvoicePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Invoice layout is done entirely by the template service. This method only forwards
            // the arguments, with an empty string as the last one.
            return new PrintModelService.Components.PrintModelService().DrawInvoicePrint(pName, netPrint, width_p, dataStr, "");
        }
        #endregion
    }
}
