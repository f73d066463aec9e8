/*
 * Builds receipt-printer jobs for a shift handover summary, a queue ticket, shipping slips and
 * return slips. It also hands price labels to PrintModelService and holds small lookup and number
 * helpers. Each builder parses its JSON payload and lays out PrintInfo entries from top to bottom,
 * tracking the vertical position in a local cursor that the AddPrintInfo helpers receive by ref.
 * Only once the layout is finished is the final height known, so for a local printer (netPrint
 * "0") PrintDriver.InitPrintSetting is called last, with that height plus 20. The builders share
 * no state, and each returns a list holding its one job.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.PrintModelService.Components;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public partial class PrintJobsCreate
    {
        #region 交班打印

        /// <summary>
        /// 获取交班打印
        /// </summary>
        public List<PrintJob> shiftSaleResDataPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Amounts arrive as strings and are printed as received; they are parsed only to
            // decide whether a row or block appears.
            ShiftSaleResData data = JsonConvert.DeserializeObject<ShiftSaleResData>(dataStr);
            // heigh is the running vertical cursor. Each helper called with ref heigh places its
            // entry at the current value and may move it on, and the final value sizes the page
            // further down.
            var heigh = 1;
            // height_p is a scratch cursor for right-aligned cells, so they can share a row with
            // the left-aligned text printed after them.
            int height_p = heigh;
            Point origin = new Point(0, 0);
            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            // Any value other than "0" marks the job as a network print; "0" also triggers the
            // local page setup at the end.
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = new List<PrintInfo>();

            // The shop name is centred in width_p - 2 at size 16. GetCenterPrintEx returns a list,
            // and every entry is added.
            var items = AddPrintInfo.GetCenterPrintEx(origin, width_p - 2, data.shopName, 16, false, ref heigh);
            foreach (var li in items)
                printJob.printInfos.Add(li);

            printJob.printInfos.Add(AddPrintInfo.GetCenterLine(origin, width_p, 40, RenriTecConfig.zh("收款概览"), 8, false, ref heigh));

            // Separator entries carry only a type and never take heigh, so the cursor is bumped by
            // hand to leave room for the rule.
            heigh = heigh + 2;

            printJob.printInfos.Add(new PrintInfo()
            {
                printType = PrintType.分隔线
            });

            // Where [0] is used, only the first entry the helper returns is added; calls using
            // AddRange, such as the statistics line below, keep every entry.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("收银员：") + data.cashierId, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("开始时间：") + data.loginTimeStr, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("结束时间：") + data.logoutTimeStr, 8, false, ref heigh)[0]);
            printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("统计维度：") + RenriTecConfig.zh("门店交易"), 8, false, ref heigh));

            heigh = heigh + 2;

            printJob.printInfos.Add(new PrintInfo()
            {
                printType = PrintType.分隔线
            });

            #region 总收款

            height_p = heigh;
            // The grand total is printed at size 16 and moves heigh down past itself.
            printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("总收款：") + data.realAmt, 16, false, ref heigh));
            //实际收入
            if (!string.IsNullOrEmpty(data.realAmtWithoutMember) && NumberConver.GetFloat(data.realAmtWithoutMember) > 0)
            {
                // This row is only present when realAmtWithoutMember parses above zero, so "0" or
                // an empty string leaves the block out entirely.
                printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));

                // Reset height_p to the cursor, then print the right-aligned value through it.
                // Whatever the call does to height_p is dropped, so only the left label that
                // follows moves heigh, and both land on the same row.
                height_p = heigh;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, data.realAmtWithoutMember, 8, false, ref height_p));

                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("实际收入"), 8, false, ref heigh)[0]);
                // The formula is printed text only; no subtraction happens here, and the figure
                // above comes straight from the payload.
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("实际收入=总收款-余额消费"), 8, false, ref heigh)[0]);
            }

            // The header row pairs a right-aligned amount caption with a left-aligned item
            // caption, using the same height_p/heigh pairing as the rows below it.
            printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));
            height_p = heigh;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, RenriTecConfig.zh("金额"), 8, false, ref height_p));
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("收款项目"), 8, false, ref heigh)[0]);

            height_p = heigh;
            // Business income and recharge income each get one row, with the amount on the right
            // and the caption on the left.
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, data.orderIncomeAmt, 8, false, ref height_p));
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("营业收款"), 8, false, ref heigh)[0]);

            height_p = heigh;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, data.chargeIncomeAmt, 8, false, ref height_p));
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("充值收款"), 8, false, ref heigh)[0]);

            printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));

            #endregion

            heigh = heigh + 2;

            printJob.printInfos.Add(new PrintInfo()
            {
                printType = PrintType.分隔线
            });

            // Settlement section: a size-16 heading, then the settled total, then one row per
            // payment method.
            printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("结算明细"), 16, false, ref heigh));
            // GetLine is given the text itself here, where elsewhere it gets an empty string and
            // only draws a rule.
            printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, RenriTecConfig.zh("结算金额：") + data.settleAmt, 8, false, ref heigh));
            // A null settleDetail simply yields no rows.
            if (data.settleDetail != null)
            {
                for (int i = 0; i < data.settleDetail.Length; i++)
                {
                    // Rows whose amount parses to zero or less are skipped, so "0.00" and "-5" do
                    // not print.
                    if (NumberConver.GetFloat(data.settleDetail[i].orderAmt) <= 0)
                        continue;

                    height_p = heigh;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, data.settleDetail[i].orderAmt, 8, false, ref height_p));

                    // The name is laid out in width_p - 18 to stay left of the right-aligned
                    // amount. Every wrapped line is added and advances heigh, so the next row
                    // starts below the last one.
                    var items_p = AddPrintInfo.GetLeftPrint(origin, width_p - 18, data.settleDetail[i].payName, 8, false, ref heigh);
                    foreach (var li in items_p)
                        printJob.printInfos.Add(li);
                }
            }
            // The unsettled "other" total and its detail rows follow the same pattern as the
            // settled block above.
            printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, RenriTecConfig.zh("其他：") + data.notSettleAmt, 8, false, ref heigh));
            if (data.notSettleDetail != null)
            {
                for (int i = 0; i < data.notSettleDetail.Length; i++)
                {
                    if (NumberConver.GetFloat(data.notSettleDetail[i].orderAmt) <= 0)
                        continue;

                    height_p = heigh;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, data.notSettleDetail[i].orderAmt, 8, false, ref height_p));

                    var items_p = AddPrintInfo.GetLeftPrint(origin, width_p - 18, data.notSettleDetail[i].payName, 8, false, ref heigh);
                    foreach (var li in items_p)
                        printJob.printInfos.Add(li);
                }
            }

            // Closing rule for the settlement section, drawn whether or not any detail row was
            // printed.
            printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));

            heigh = heigh + 2;

            printJob.printInfos.Add(new PrintInfo()
            {
                printType = PrintType.分隔线
            });

            #region 营业收款

            height_p = heigh;
            // Business-income section heading, at size 16, carrying the total amount.
            printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("营业收款：") + data.orderIncomeAmt, 16, false, ref heigh));

            // The cross-day refund line appears only when that amount is present and parses above
            // zero.
            if (!string.IsNullOrEmpty(data.historyRefundOrderAmt) && NumberConver.GetFloat(data.historyRefundOrderAmt) > 0)
            {
                printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("历史跨日退款：") + data.historyRefundOrderAmt, 8, false, ref heigh)[0]);
            }

            // The column header is printed only when the array has entries. It still prints if
            // every entry is later skipped for a non-positive amount.
            if (data.orderIncomeDetail != null && data.orderIncomeDetail.Length > 0)
            {
                printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));

                height_p = heigh;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, RenriTecConfig.zh("金额"), 8, false, ref height_p));
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("收款方式"), 8, false, ref heigh)[0]);

                for (int i = 0; i < data.orderIncomeDetail.Length; i++)
                {
                    if (NumberConver.GetFloat(data.orderIncomeDetail[i].orderAmt) <= 0)
                        continue;

                    height_p = heigh;
                    // Same pairing as the settlement rows: the amount goes right through height_p,
                    // and the name goes left in width_p - 18, moving heigh.
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, data.orderIncomeDetail[i].orderAmt, 8, false, ref height_p));

                    var items_p = AddPrintInfo.GetLeftPrint(origin, width_p - 18, data.orderIncomeDetail[i].payName, 8, false, ref heigh);
                    foreach (var li in items_p)
                        printJob.printInfos.Add(li);
                }
            }

            printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));

            #endregion

            heigh = heigh + 2;

            printJob.printInfos.Add(new PrintInfo()
            {
                printType = PrintType.分隔线
            });

            #region 充值

            height_p = heigh;
            // The recharge section mirrors the business-income section, using the charge fields of
            // the payload.
            printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("充值收款：") + data.chargeIncomeAmt, 16, false, ref heigh));

            if (!string.IsNullOrEmpty(data.historyRefundChargeAmt) && NumberConver.GetFloat(data.historyRefundChargeAmt) > 0)
            {
                printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("历史跨日退款：") + data.historyRefundChargeAmt, 8, false, ref heigh)[0]);
            }

            if (data.chargeIncomeDetail != null && data.chargeIncomeDetail.Length > 0)
            {
                printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));

                height_p = heigh;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, RenriTecConfig.zh("金额"), 8, false, ref height_p));
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("收款方式"), 8, false, ref heigh)[0]);

                for (int i = 0; i < data.chargeIncomeDetail.Length; i++)
                {
                    if (NumberConver.GetFloat(data.chargeIncomeDetail[i].orderAmt) <= 0)
                        continue;

                    height_p = heigh;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, data.chargeIncomeDetail[i].orderAmt, 8, false, ref height_p));

                    var items_p = AddPrintInfo.GetLeftPrint(origin, width_p - 18, data.chargeIncomeDetail[i].payName, 8, false, ref heigh);
                    foreach (var li in items_p)
                        printJob.printInfos.Add(li);
                }
            }

            printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));

            #endregion

            // Four units of room are reserved because two separators follow back to back.
            heigh = heigh + 4;

            printJob.printInfos.Add(new PrintInfo()
            {
                printType = PrintType.分隔线
            });
            printJob.printInfos.Add(new PrintInfo()
            {
                printType = PrintType.分隔线
            });

            // Only local printing sets up the page, sized to the laid-out height plus a margin of
            // 20. For example, a cursor ending at 180 gives a page height of 200.
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, heigh + 20, origin.X, origin.X);
            }

            // The result always holds exactly one job.
            return new List<PrintJob>()
            {
                printJob
            };
        }

        #endregion

        #region 价签打印

        public List<PrintJob> pricePrint(string pName, string netPrint, string dataStr, string modelStr)
        {
            // Price labels are built entirely by a new PrintModelService instance, whose job list
            // is returned unchanged. No width is passed and no page setup happens here.
            return new PrintModelService.Components.PrintModelService().PricePrint(pName, netPrint, dataStr, modelStr);
        }
        #endregion

        #region 排队叫号打印

        /// <summary>
        /// 获取排队叫号打印
        /// </summary>
        public List<PrintJob> lineUpPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // A payload that deserializes to null produces an empty list, so nothing prints.
            LineUpData data = JsonConvert.DeserializeObject<LineUpData>(dataStr);
            if (data == null)
                return new List<PrintJob>();

            // The cursor starts at 1, as in the other builders.
            var heigh = 1;

            Point origin = new Point(0, 0);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = new List<PrintInfo>();

            #region 标题

            // Shop name centred across the full width at size 16, with every returned entry added.
            var items = AddPrintInfo.GetCenterPrintEx(origin, width_p, data.shopName, 16, false, ref heigh);
            foreach (var li in items)
                printJob.printInfos.Add(li);

            // GetCenterPrint takes no origin and yields a single entry: the queue-set name and the
            // queue number, joined by one space.
            printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, data.queueSetName + " " + data.queueCd, 16, false, ref heigh));

            #endregion

            // Extra room before the separator that follows the title block.
            heigh = heigh + 4;

            printJob.printInfos.Add(new PrintInfo()
            {
                printType = PrintType.分隔线
            });

            // This format string is literal and does not go through RenriTecConfig.zh, unlike the
            // other captions.
            string strShow = string.Format("人数：{0}，您前面还有 {1} 桌在等候", data.guestsNum, data.queueNum);
            var items_head = AddPrintInfo.GetCenterPrintEx(origin, width_p, strShow, 8, false, ref heigh);
            foreach (var li in items_head)
                printJob.printInfos.Add(li);

            // Pulling the cursor back by 2 tightens the gap before the next centred line. These
            // negative steps set the ticket's spacing, and changing them shifts everything below.
            heigh -= 2;


            // The print time is printed exactly as the payload gives it.
            var items_t1 = AddPrintInfo.GetCenterPrintEx(origin, width_p, data.printTm, 8, false, ref heigh);
            foreach (var li in items_t1)
                printJob.printInfos.Add(li);

            heigh -= 2;

            var items_t2 = AddPrintInfo.GetCenterPrintEx(origin, width_p, RenriTecConfig.zh("听到叫号请到迎宾台"), 8, false, ref heigh);
            foreach (var li in items_t2)
                printJob.printInfos.Add(li);


            // The first QR code is added only when ydCodeUrl is non-empty. The cursor is nudged up
            // 1 before it and pulled back 4 after it.
            if (!string.IsNullOrEmpty(data.ydCodeUrl))
            {
                heigh -= 1;
                printJob.printInfos.Add(AddPrintInfo.GetQRCode(width_p + 5, data.ydCodeUrl, ref heigh, 50));
                heigh -= 4;
            }

            // This caption prints whether or not the QR code above it was added.
            var items_t3 = AddPrintInfo.GetCenterPrintEx(origin, width_p, RenriTecConfig.zh("扫码查看排队进度"), 8, false, ref heigh);
            foreach (var li in items_t3)
                printJob.printInfos.Add(li);

            // The second QR code is added only when qrCode is non-empty, followed by the same
            // pull-back of 4; its caption below always prints.
            if (!string.IsNullOrEmpty(data.qrCode))
            {
                printJob.printInfos.Add(AddPrintInfo.GetQRCode(width_p + 5, data.qrCode, ref heigh, 50));
                heigh -= 4;
            }

            var items_t4 = AddPrintInfo.GetCenterPrintEx(origin, width_p, RenriTecConfig.zh("扫码【预点菜】，祝您用餐愉快~"), 8, false, ref heigh);
            foreach (var li in items_t4)
                printJob.printInfos.Add(li);

            // The cursor is pulled back before the two closing separators.
            heigh -= 2;

            printJob.printInfos.Add(new PrintInfo()
            {
                printType = PrintType.分隔线
            });

            printJob.printInfos.Add(new PrintInfo()
            {
                printType = PrintType.分隔线
            });

            if (netPrint == "0")
            {
                // Local printers get a page as tall as the final cursor plus 20.
                PrintDriver.InitPrintSetting(pName, width_p, heigh + 20, origin.X, origin.X);
            }

            return new List<PrintJob>()
            {
                printJob
            };
        }

        #endregion

        #region 获取缓存数据

        /// <summary>
        /// Reads one value from the SQLite cache table by key, binding the key as a parameter
        /// rather than splicing it into the SQL.
        /// </summary>
        private string getItem(string key)
        {
            List<System.Data.SQLite.SQLiteParameter> parameters = new List<System.Data.SQLite.SQLiteParameter>()
            {
                new System.Data.SQLite.SQLiteParameter("@key",key)
            };
            var obj = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = @key", parameters);
            // A null scalar (no matching row) becomes an empty string, so callers never receive
            // null.
            return obj != null ? obj.ToString() : "";
        }

        #endregion

        #region 获取打印配置

        /// <summary>
        /// Linear search over the configuration array that returns the first entry whose Id equals
        /// key. It returns null when the array is null or nothing matches, and when Ids repeat the
        /// earliest one wins.
        /// </summary>
        private PrintModel GetPrintCfg(PrintModel[] cfgs, string key)
        {
            if (cfgs == null)
                return null;

            for (int i = 0; i < cfgs.Length; i++)
            {
                if (cfgs[i].Id == key)
                    return cfgs[i];
            }

            return null;
        }

        #endregion

        #region 乘法计算

        /// <summary>
        /// 计算方法
        /// </summary>
        /// <param name="arg1">数量</param>
        /// <param name="arg2">销售价格</param>
        /// <param name="arg3">加菜价格</param>
        private static decimal Multiply(string arg1, string arg2, string arg3 = "")
        {
            // The result is quantity times price plus the extra price, in decimal. For example,
            // "2", "3.5" and "1" give 2 × 3.5 + 1 = 8.0.
            decimal purchaseQty = NumberConver.GetDecimal(arg1);
            decimal salePrice = NumberConver.GetDecimal(arg2);
            // An empty or null third argument counts as zero, so callers may omit it.
            decimal extPrice = string.IsNullOrEmpty(arg3) ? decimal.Zero : NumberConver.GetDecimal(arg3);
            decimal result = (purchaseQty * salePrice) + extPrice;

            return result;
        }

        #endregion

        #region 金额转化

        /// <summary>
        /// 保留2位小数点
        /// </summary>
        private string DecimalToStr(decimal d)
        {
            // Formatting is delegated entirely to NumberConver.GetFormatString.
            return NumberConver.GetFormatString(d);
        }

        #endregion

        #region 出货打印

        /// <summary>
        /// 获取出货单打印
        /// </summary>
        public List<PrintJob> shippingOrderPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // A null payload returns an empty list and prints nothing.
            ShippingOrderPrintData data = JsonConvert.DeserializeObject<ShippingOrderPrintData>(dataStr);
            if (data == null)
                return new List<PrintJob>();

            var heigh = 1;
            int height_p = heigh;
            Point origin = new Point(0, 0);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = new List<PrintInfo>();

            #region 单头

            // Unlike the shift and queue layouts, the shop-name heading here is size 8.
            var items_title = AddPrintInfo.GetCenterPrintEx(origin, width_p, data.shopName, 8, false, ref heigh);
            foreach (var li in items_title)
                printJob.printInfos.Add(li);

            printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("---出货单---"), 8, false, ref heigh));

            printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("出货单号：") + data.orderNo, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("操作人：") + data.cashierId, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("出货方：") + data.shopName, 8, false, ref heigh)[0]);
            // The receiving shop line appears only when transShopName is non-empty.
            if (!string.IsNullOrEmpty(data.transShopName))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("收货方：") + data.transShopName, 8, false, ref heigh)[0]);
            }
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("订单总数：") + data.orderCount, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("实收总数：") + data.orderCountEx, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("总  价：") + data.orderAmt, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("申请时间：") + data.applyTm, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("完成时间：") + data.completeTm, 8, false, ref heigh)[0]);
            // The print time comes from the local clock at build time, not from the payload.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("打印时间：") + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 8, false, ref heigh)[0]);


            #endregion

            printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));

            // Three right-aligned columns share the header row, each laid out in a narrower width:
            // unit price at width_p - 19, quantity at width_p - 30, and subtotal at full width.
            // With width_p 48 these give 29, 18 and 48, and names get 10 (48 - 38).
            height_p = heigh;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p - 19, RenriTecConfig.zh("单价"), 8, false, ref height_p));

            height_p = heigh;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p - 30, RenriTecConfig.zh("数量"), 8, false, ref height_p));

            height_p = heigh;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, RenriTecConfig.zh("小计"), 8, false, ref height_p));

            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("商品名称"), 8, false, ref heigh)[0]);

            // For each item, the three figures are placed through height_p on the current row. The
            // goods name then moves heigh, so a wrapped name pushes the next item down.
            foreach (var item in data.detailList)
            {
                height_p = heigh;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p - 19, item.incomePrice, 8, false, ref height_p));

                height_p = heigh;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p - 30, item.incomeCount, 8, false, ref height_p));

                height_p = heigh;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, item.subtotal, 8, false, ref height_p));

                // width_p - 38 keeps the name left of the quantity column, and every wrapped line
                // is added.
                var items_SubTitle = AddPrintInfo.GetLeftPrint(origin, width_p - 38, item.goodsName, 8, false, ref heigh);
                foreach (var li in items_SubTitle)
                    printJob.printInfos.Add(li);
            }

            printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));
            // Remarks print only when non-empty, and only the first entry returned is kept.
            if (!string.IsNullOrEmpty(data.remarks))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("备注：") + data.remarks, 8, false, ref heigh)[0]);

            }
            if (netPrint == "0")
            {
                // Local page setup sized to the finished layout plus 20, as in the other builders.
                PrintDriver.InitPrintSetting(pName, width_p, heigh + 20, origin.X, origin.X);
            }

            return new List<PrintJob>()
            {
                printJob
            };
        }

        #endregion

        #region 退货打印

        /// <summary>
        /// 获取退货单打印
        /// </summary>
        public List<PrintJob> returOrderPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Return slips reuse the shipping payload type but print the supplier (mftName)
            // instead of the receiving shop.
            ShippingOrderPrintData data = JsonConvert.DeserializeObject<ShippingOrderPrintData>(dataStr);
            if (data == null)
                return new List<PrintJob>();

            var heigh = 1;
            int height_p = heigh;
            Point origin = new Point(0, 0);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = new List<PrintInfo>();

            #region 单头

            var items_title = AddPrintInfo.GetCenterPrintEx(origin, width_p, data.shopName, 8, false, ref heigh);
            foreach (var li in items_title)
                printJob.printInfos.Add(li);

            printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("---退货单---"), 8, false, ref heigh));

            printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("退货单号：") + data.orderNo, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("申请人：") + data.cashierId, 8, false, ref heigh)[0]);
            // The supplier line always prints, even when mftName is empty.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("供应商：") + data.mftName, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("订单总数：") + data.orderCount, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("实收总数：") + data.orderCountEx, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("总  价：") + data.orderAmt, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("申请时间：") + data.applyTm, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("完成时间：") + data.completeTm, 8, false, ref heigh)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("打印时间：") + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 8, false, ref heigh)[0]);


            #endregion

            printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));

            height_p = heigh;
            // The header caption for unit price is laid out in width_p - 15, while the row values
            // below use width_p - 19.
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p - 15, RenriTecConfig.zh("退货单价"), 8, false, ref height_p));

            height_p = heigh;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p - 30, RenriTecConfig.zh("实退"), 8, false, ref height_p));

            height_p = heigh;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, RenriTecConfig.zh("小计"), 8, false, ref height_p));

            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("商品名称"), 8, false, ref heigh)[0]);

            // Each row uses the same three-column layout as the shipping slip, with the name in
            // width_p - 38 moving the cursor.
            foreach (var item in data.detailList)
            {
                height_p = heigh;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p - 19, item.incomePrice, 8, false, ref height_p));

                height_p = heigh;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p - 30, item.incomeCount, 8, false, ref height_p));

                height_p = heigh;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(origin, width_p, item.subtotal, 8, false, ref height_p));

                var items_SubTitle = AddPrintInfo.GetLeftPrint(origin, width_p - 38, item.goodsName, 8, false, ref heigh);
                foreach (var li in items_SubTitle)
                    printJob.printInfos.Add(li);
            }

            printJob.printInfos.Add(AddPrintInfo.GetLine(origin, width_p, "", 8, false, ref heigh));

            // Remarks print only when non-empty, and only the first returned entry is kept.
            if (!string.IsNullOrEmpty(data.remarks))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(origin, width_p, RenriTecConfig.zh("备注：") + data.remarks, 8, false, ref heigh)[0]);
            }

            if (netPrint == "0")
            {
                // Only a local printer ("0") gets its page sized here, to the final height plus
                // 20.
                PrintDriver.InitPrintSetting(pName, width_p, heigh + 20, origin.X, origin.X);
            }

            return new List<PrintJob>()
            {
                printJob
            };
        }

        #endregion
    }
}
