/*
 * Builds print jobs from JSON strings for six kinds of slip: a coupon package refund, a production
 * order, a split-processing order, a goods deposit or pickup slip, an hourly sales summary and a
 * per-unit sales summary. Each method deserializes its own data type with Json.NET and returns an
 * empty list when that yields null. Otherwise it builds a single PrintJob by appending PrintInfo
 * entries from the AddPrintInfo helpers. A row counter, hang, starts at 1 and is passed by ref to
 * every helper, so the order of the calls is the order of the rows, and copies in hang_X let
 * several cells share one row. When netPrint is "0", the job's netPrint is false and
 * PrintDriver.InitPrintSetting gets the final counter plus 20 before the one-job list is returned.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Drivers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public partial class PrintJobsCreate
    {
        /// <summary>
        /// Lays out a coupon package refund slip: the title, then a cashier, time and shop block, a
        /// member block, and the amount, method and package lines, with a GetLine rule between
        /// blocks. Input that deserializes to null, such as the JSON literal null, yields an empty
        /// list and no driver call.
        /// </summary>
        public List<PrintJob> goRefundByCouponPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            BuyCouponPrintData printData = JsonConvert.DeserializeObject<BuyCouponPrintData>(dataStr);
            if (null == printData)
            {
                return new List<PrintJob>();
            }
            // Shared row counter passed by ref to every helper below; its final value feeds the
            // height argument of InitPrintSetting.
            int hang = 1;

            // Every entry is placed relative to the origin, and fPoint.X is also passed as both of
            // the last two InitPrintSetting arguments, so both are 0.
            Point fPoint = new Point(0, 0);

            PrintJob print = new PrintJob();
            print.PrinterName = pName;
            // Only the exact string "0" gives false; any other value, including null or empty,
            // gives true and also skips the InitPrintSetting call at the end.
            print.netPrint = netPrint == "0" ? false : true;
            print.printInfos = new List<PrintInfo>();
            // The centered title can come back as several entries, and every one of them is added.
            foreach (PrintInfo item in AddPrintInfo.GetCenterPrintEx(fPoint, width_p, printData.title, 8, false, ref hang))
            {
                print.printInfos.Add(item);
            }

            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));
            // GetLeftPrint returns a list, and for these fixed-label fields only its first entry
            // is kept, unlike the foreach loops used for names and free text further down this
            // file.
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("收银员：") + printData.cashierId, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("退款时间：") + printData.refundTm, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("退款门店：") + printData.buyShopName, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("会员名称：") + printData.userName, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("手机号：") + printData.phone, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("会员卡号：") + printData.offlineCardNo, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("退款金额：") + printData.payPrice, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("退款方式：") + printData.payName, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("退款礼包名称：") + printData.packagesName, 8, false, ref hang)[0]);
            // The package detail line is the only optional one here; the other fields print even
            // when null, because concatenating a null string leaves just the label.
            if (!string.IsNullOrEmpty(printData.packagesNameInfo))
            {
                print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("退款礼包详情：") + printData.packagesNameInfo, 8, false, ref hang)[0]);
            }

            // The counter now reflects every row added above, and 20 more are added to the height
            // passed along with the width.
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, hang + 20, fPoint.X, fPoint.X);
            }
            return new List<PrintJob> { print };
        }

        /// <summary>
        /// Lays out a production order: the shop name, a centered 生产单 (production order) heading,
        /// the operator, total count and time, then a table of goods names and quantities. goods
        /// must be present in the JSON, because its Length is read with no null check.
        /// </summary>
        public List<PrintJob> goodsMakePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            GoodsMakeData printData = JsonConvert.DeserializeObject<GoodsMakeData>(dataStr);
            if (null == printData)
            {
                return new List<PrintJob>();
            }
            int hang = 1;
            // Second counter for cells that share a row with a later cell. It is reset from hang
            // before each use, so only hang carries the vertical position forward.
            int hang_X = hang;

            Point fPoint = new Point(0, 0);

            PrintJob print = new PrintJob();
            print.PrinterName = pName;
            print.netPrint = netPrint == "0" ? false : true;
            print.printInfos = new List<PrintInfo>();
            foreach (PrintInfo item in AddPrintInfo.GetCenterPrintEx(fPoint, width_p, printData.shopName, 16, false, ref hang))
            {
                print.printInfos.Add(item);
            }
            print.printInfos.Add(AddPrintInfo.GetCenterLine(fPoint, width_p, 35, RenriTecConfig.zh("生产单"), 10, false, ref hang));
            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("操作人：") + printData.cashierId, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("生产总数：") + printData.totalCount.ToString(), 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("生产时间：") + printData.createTm, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));
            hang_X = hang;
            // The 商品名 header uses the copy and 生产数量 uses hang itself, so both headers start on the
            // same row and only the right-hand call moves hang.
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("商品名"), 8, false, ref hang_X)[0]);
            print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p, RenriTecConfig.zh("生产数量"), 8, false, ref hang));
            for (int i = 0; i < printData.goods.Length; i++)
            {
                hang_X = hang;
                // The quantity is right-aligned using a fresh copy, so it sits on the row where
                // this item's name starts.
                print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p, printData.goods[i].goodsNumber, 8, false, ref hang_X));
                // Names are limited to width_p - 28 to keep them out of the quantity column; with
                // width_p 200 the name gets 172. Every returned entry is added, and hang moves
                // past all of them before the next item.
                foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(fPoint, width_p - 28, printData.goods[i].goodsName, 8, false, ref hang))
                {
                    print.printInfos.Add(item);
                }
            }

            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, hang + 20, fPoint.X, fPoint.X);
            }
            return new List<PrintJob> { print };
        }

        /// <summary>
        /// 初始化拆分加工单打印数据
        /// </summary>
        public List<PrintJob> splitMachiningPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Same layout as goodsMakePrint, except the heading comes from printData.title and the
            // labels say 加工 (processing) and 数量. goods must likewise be present in the JSON.
            SplitMachiningData printData = JsonConvert.DeserializeObject<SplitMachiningData>(dataStr);
            if (null == printData)
            {
                return new List<PrintJob>();
            }
            int hang = 1;
            int hang_X = hang;


            Point fPoint = new Point(0, 0);

            PrintJob print = new PrintJob();
            print.PrinterName = pName;
            print.netPrint = netPrint == "0" ? false : true;
            print.printInfos = new List<PrintInfo>();
            foreach (PrintInfo item in AddPrintInfo.GetCenterPrintEx(fPoint, width_p, printData.shopName, 16, false, ref hang))
            {
                print.printInfos.Add(item);
            }
            print.printInfos.Add(AddPrintInfo.GetCenterLine(fPoint, width_p, 35, printData.title, 10, false, ref hang));
            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("操作人：") + printData.cashierId, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("加工总数：") + printData.totalCount, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("加工时间：") + printData.createTm, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));
            // Both header cells start at the current row: the left one draws on the copy, the
            // right one advances hang.
            hang_X = hang;
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("商品名"), 8, false, ref hang_X)[0]);
            print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p, RenriTecConfig.zh("数量"), 8, false, ref hang));
            for (int i = 0; i < printData.goods.Length; i++)
            {
                hang_X = hang;
                // Quantity on a copy first, then the name advances hang, so the quantity is on the
                // first row of a long name.
                print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p, printData.goods[i].goodsNumber, 8, false, ref hang_X));
                foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(fPoint, width_p - 28, printData.goods[i].goodsName, 8, false, ref hang))
                {
                    print.printInfos.Add(item);
                }
            }

            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, hang + 20, fPoint.X, fPoint.X);
            }
            return new List<PrintJob> { print };
        }

        /// <summary>
        /// Lays out a deposit or pickup slip for stored goods. A non-empty takeTm selects the
        /// pickup variant, which changes the fallback heading, the date line and the middle column
        /// label. Order number, customer, print time, remark, shop address and shop phone print
        /// only when non-empty, and detailList must be present.
        /// </summary>
        public List<PrintJob> trustGoodsPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            TrustGoodsPrintData printData = JsonConvert.DeserializeObject<TrustGoodsPrintData>(dataStr);
            if (null == printData)
            {
                return new List<PrintJob>();
            }
            int hang = 1;
            int hang_X = hang;

            Point fPoint = new Point(0, 0);

            PrintJob print = new PrintJob();
            print.PrinterName = pName;
            print.netPrint = netPrint == "0" ? false : true;
            print.printInfos = new List<PrintInfo>();
            foreach (PrintInfo item in AddPrintInfo.GetCenterPrintEx(fPoint, width_p, printData.shopName, 16, false, ref hang))
            {
                print.printInfos.Add(item);
            }
            // Moves the counter two rows back so the heading is drawn two rows higher, and the +=
            // 2 below puts them back. Example: hang 5 draws the heading from row 3; if the helper
            // leaves 4, the counter ends at 6.
            hang -= 2;
            if (!string.IsNullOrEmpty(printData.title))
            {
                print.printInfos.Add(AddPrintInfo.GetCenterLine(fPoint, width_p, 35, printData.title, 10, false, ref hang));
            }
            else
            {
                // With no title, an empty takeTm picks 存酒单 (deposit slip) and a non-empty one
                // picks 取酒单 (pickup slip).
                print.printInfos.Add(AddPrintInfo.GetCenterLine(fPoint, width_p, 35, string.IsNullOrEmpty(printData.takeTm) ? RenriTecConfig.zh("存酒单") : RenriTecConfig.zh("取酒单"), 10, false, ref hang));
            }
            hang += 2;
            if (!string.IsNullOrEmpty(printData.keepNo))
            {
                // AddRange keeps every entry the helper returns for the order number.
                print.printInfos.AddRange(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("寄存单号：") + printData.keepNo, 8, false, ref hang));
            }
            if (!string.IsNullOrEmpty(printData.customerName))
            {
                print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("顾客名称：") + printData.customerName, 8, false, ref hang)[0]);
            }
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("手机号：") + printData.phone, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("操作员：") + printData.cashierId, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("存放位置：") + printData.saveAddr, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("存放时间：") + printData.startTm, 8, false, ref hang)[0]);
            // Same takeTm test as the heading: deposits show endTm after 到期时间 (expiry), and
            // pickups show takeTm after 取出时间 (taken out).
            if (string.IsNullOrEmpty(printData.takeTm))
            {
                print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("到期时间：") + printData.endTm, 8, false, ref hang)[0]);
            }
            else
            {
                print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("取出时间：") + printData.takeTm, 8, false, ref hang)[0]);
            }
            if (!string.IsNullOrEmpty(printData.printTm))
            {
                print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("打印时间：") + printData.printTm, 8, false, ref hang)[0]);
            }
            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));
            // Four headers share one row: the first three each draw on a fresh copy of hang, and
            // only 剩余 at the right edge advances it. The header anchors are width_p - 25, width_p
            // - 15 and width_p, while the data cells use width_p - 25, - 17 and - 8.
            hang_X = hang;
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("商品名"), 8, false, ref hang_X)[0]);
            hang_X = hang;
            print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p - 25, RenriTecConfig.zh("单位"), 8, false, ref hang_X));
            hang_X = hang;
            print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p - 15, string.IsNullOrEmpty(printData.takeTm) ? RenriTecConfig.zh("存放") : RenriTecConfig.zh("取出"), 8, false, ref hang_X));
            print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p, RenriTecConfig.zh("剩余"), 8, false, ref hang));
            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));
            // For each detail, the unit, the stored or taken amount and the remaining amount are
            // drawn on copies, then the name advances hang. With width_p 100, the name gets 67 and
            // the cells end at 75, 83 and 92.
            for (int i = 0; i < printData.detailList.Length; i++)
            {
                hang_X = hang;
                print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p - 25, printData.detailList[i].goodsUnit, 8, false, ref hang_X));
                hang_X = hang;
                print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p - 17, printData.detailList[i].goodsNumber, 8, false, ref hang_X));
                hang_X = hang;
                print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p - 8, printData.detailList[i].remainNumber, 8, false, ref hang_X));
                // Every name entry is added, so the counter moves past all of them before the next
                // detail.
                foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(fPoint, width_p - 33, printData.detailList[i].goodsName, 8, false, ref hang))
                {
                    print.printInfos.Add(item);
                }
            }
            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));
            // The trailing optional lines add every returned entry, so long remarks, addresses and
            // phone numbers print in full.
            if (!string.IsNullOrEmpty(printData.remark))
            {
                foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("备注：") + printData.remark, 8, false, ref hang))
                {
                    print.printInfos.Add(item);
                }
            }
            if (!string.IsNullOrEmpty(printData.shopAddress))
            {
                foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("门店地址：") + printData.shopAddress, 8, false, ref hang))
                {
                    print.printInfos.Add(item);
                }
            }
            if (!string.IsNullOrEmpty(printData.shopPhone))
            {
                foreach (PrintInfo item in AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("门店电话：") + printData.shopPhone, 8, false, ref hang))
                {
                    print.printInfos.Add(item);
                }
            }

            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, hang + 20, fPoint.X, fPoint.X);
            }
            return new List<PrintJob> { print };
        }

        /// <summary>
        /// Lays out an hourly sales summary: the shop name, title, print time, date and an optional
        /// cashier line, then four column headers. Each hour row follows a rule and shows the hour,
        /// order count, goods quantity and amount, and one more rule closes the table. detailList
        /// must be present.
        /// </summary>
        public List<PrintJob> shiftHourDetailPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            ShiftHourDetailPrintData printData = JsonConvert.DeserializeObject<ShiftHourDetailPrintData>(dataStr);
            if (null == printData)
            {
                return new List<PrintJob>();
            }
            int hang = 1;
            int hang_X = hang;

            Point fPoint = new Point(0, 0);

            PrintJob print = new PrintJob();
            print.PrinterName = pName;
            print.netPrint = netPrint == "0" ? false : true;
            print.printInfos = new List<PrintInfo>();
            foreach (PrintInfo item in AddPrintInfo.GetCenterPrintEx(fPoint, width_p, printData.shopName, 16, false, ref hang))
            {
                print.printInfos.Add(item);
            }

            // This centered title call takes no base point and returns one entry.
            print.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, printData.title, 8, false, ref hang));
            // An empty or missing printTm falls back to the local clock at build time, formatted
            // yyyy-MM-dd HH:mm:ss.
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("打印时间：") + (string.IsNullOrEmpty(printData.printTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : printData.printTm), 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("时段日期：") + printData.date, 8, false, ref hang)[0]);
            if (!string.IsNullOrEmpty(printData.cashierId))
            {
                print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("收银员：") + printData.cashierId, 8, false, ref hang)[0]);
            }

            // The columns anchor at width_p - 35, width_p - 18 and width_p for both headers and
            // rows, so the values line up under their labels; only the rightmost call advances
            // hang.
            hang_X = hang;
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("时段"), 8, false, ref hang_X)[0]);
            hang_X = hang;
            print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p - 35, RenriTecConfig.zh("单据笔数"), 8, false, ref hang_X));
            hang_X = hang;
            print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p - 18, RenriTecConfig.zh("商品数量"), 8, false, ref hang_X));
            print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p, RenriTecConfig.zh("商品金额"), 8, false, ref hang));


            for (int i = 0; i < printData.detailList.Length; i++)
            {
                // The rule comes before each hour row, so N rows print N rules plus the closing
                // one. An empty detailList prints the headers and a single rule.
                print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));
                hang_X = hang;
                // The hour label and the two middle values draw on fresh copies, and the amount
                // call at the right edge moves hang on.
                print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, printData.detailList[i].hourString, 8, false, ref hang_X)[0]);
                hang_X = hang;
                print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p - 35, printData.detailList[i].totalCount, 8, false, ref hang_X));
                hang_X = hang;
                print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p - 18, printData.detailList[i].totalNumber, 8, false, ref hang_X));
                print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p, printData.detailList[i].totalAmt, 8, false, ref hang));
            }
            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));


            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, hang + 20, fPoint.X, fPoint.X);
            }
            return new List<PrintJob> { print };
        }

        /// <summary>
        /// Lays out a per-unit sales summary for a cashier session: the shop name, title, cashier,
        /// start, end and print times, a table of unit, quantity and amount, and a total row.
        /// allunitArr must be present in the JSON.
        /// </summary>
        public List<PrintJob> goodsUnitReportsPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            GoodsUnitPrintData printData = JsonConvert.DeserializeObject<GoodsUnitPrintData>(dataStr);
            if (null == printData)
            {
                return new List<PrintJob>();
            }
            int hang = 1;
            int hang_X = hang;

            Point fPoint = new Point(0, 0);

            PrintJob print = new PrintJob();
            print.PrinterName = pName;
            print.netPrint = netPrint == "0" ? false : true;
            print.printInfos = new List<PrintInfo>();
            foreach (PrintInfo item in AddPrintInfo.GetCenterPrintEx(fPoint, width_p, printData.shopName, 16, false, ref hang))
            {
                print.printInfos.Add(item);
            }

            print.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, printData.title, 8, false, ref hang));
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("收银员：") + printData.cashierId, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("开始时间：") + printData.loginTimeStr, 8, false, ref hang)[0]);
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("结束时间：") + printData.logoutTimeStr, 8, false, ref hang)[0]);
            // An empty or missing printTm falls back to the current local time, in the same format
            // as the hourly summary.
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("打印时间：") + (string.IsNullOrEmpty(printData.printTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : printData.printTm), 8, false, ref hang)[0]);

            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));
            // The header row uses copies for 单位 and 数量 (at width_p - 25), and 金额 at width_p
            // advances hang, as in every three-column row below.
            hang_X = hang;
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("单位"), 8, false, ref hang_X)[0]);
            hang_X = hang;
            print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p - 25, RenriTecConfig.zh("数量"), 8, false, ref hang_X));
            print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p, RenriTecConfig.zh("金额"), 8, false, ref hang));
            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));

            // Each unit row keeps only the first entry of the unit label and puts the quantity and
            // total price in the same columns as the headers.
            for (int i = 0; i < printData.allunitArr.Length; i++)
            {
                hang_X = hang;
                print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, printData.allunitArr[i].unit, 8, false, ref hang_X)[0]);
                hang_X = hang;
                print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p - 25, printData.allunitArr[i].goodsNumber, 8, false, ref hang_X));
                print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p, printData.allunitArr[i].totalGoodsPrice, 8, false, ref hang));
            }

            print.printInfos.Add(AddPrintInfo.GetLine(fPoint, width_p, "", 8, false, ref hang));
            hang_X = hang;
            // The totals row reuses the table columns, taking unitTotalNumber and unitTotalCost
            // from the data rather than summing the rows.
            print.printInfos.Add(AddPrintInfo.GetLeftPrint(fPoint, width_p, RenriTecConfig.zh("总计"), 8, false, ref hang_X)[0]);
            hang_X = hang;
            print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p - 25, printData.unitTotalNumber, 8, false, ref hang_X));
            print.printInfos.Add(AddPrintInfo.GetRightPrint(fPoint, width_p, printData.unitTotalCost, 8, false, ref hang));
            // Two PrintSplit entries, with no text or position, close the job after the totals.
            // They are added without touching hang, so they do not change the height passed to
            // InitPrintSetting.
            print.printInfos.Add(new PrintInfo() { printType = PrintType.PrintSplit });
            print.printInfos.Add(new PrintInfo() { printType = PrintType.PrintSplit });

            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, hang + 20, fPoint.X, fPoint.X);
            }
            return new List<PrintJob> { print };
        }
    }
}
