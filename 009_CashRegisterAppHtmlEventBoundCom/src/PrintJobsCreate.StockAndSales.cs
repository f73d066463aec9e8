/*
 * Builds receipt layouts for five kinds of slip from a JSON string: stock-check, loss-report,
 * full-inventory, sales-report and table-opening tickets. Each method returns one PrintJob in a
 * list, or an empty list when the JSON deserializes to null. Every method keeps one running row
 * counter, rowIndex, and passes it by ref into the AddPrintInfo helpers. A scratch copy,
 * maxRowIndex, is reset to rowIndex before each extra column, so several texts share a row and
 * only the last call on that row moves rowIndex on. When netPrint is "0", the final rowIndex plus
 * 20 goes to PrintDriver.InitPrintSetting before returning.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 打印模板生成类
    /// </summary>
    public partial class PrintJobsCreate
    {
        /// <summary>
        /// Lays out a stock-check slip. It prints the shop name, a title, optional order text,
        /// cashier and time. Then comes a three-column table of name, original stock and counted
        /// stock, grouped under bracketed category headings. Item-count and changed-count totals
        /// close the slip. pName and netPrint are copied onto the job, and width_p sets every
        /// column position.
        /// </summary>
        public List<PrintJob> checkGoodsPrint(String pName, String netPrint, int width_p, string dataStr)
        {
            // Malformed JSON makes JsonConvert throw instead of returning, so only a null result,
            // such as from the JSON literal null, reaches the empty-list return below. In that
            // case no printer setup is done.
            CheckGoodsPrintData tempInfo = JsonConvert.DeserializeObject<CheckGoodsPrintData>(dataStr);
            if (tempInfo == null)
            {
                return new List<PrintJob>();
            }
            // Rows start at 1. rowIndex is handed by ref to each helper, and the layout relies on
            // the helpers moving it so that lines stack; a line added without ref rowIndex would
            // not reserve space.
            int rowIndex = 1;
            // maxRowIndex is a throwaway copy. Resetting it to rowIndex before a call lets that
            // call print on the current row without its row change reaching rowIndex.
            int maxRowIndex = rowIndex;
            Point startPoint = new Point(0, 0);
            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            // Only the exact string "0" selects the local-driver path. Null, "1" or any other text
            // sets netPrint to true and skips InitPrintSetting at the end.
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = new List<PrintInfo>();
            // GetCenterPrintEx returns a sequence, and every entry it yields is added, not only
            // the first. The shop name is printed at size 16.
            foreach (PrintInfo printInfo in AddPrintInfo.GetCenterPrintEx(startPoint, width_p, tempInfo.shopName, 16, false, ref rowIndex))
            {
                printJob.printInfos.Add(printInfo);
            }
            printJob.printInfos.Add(AddPrintInfo.GetCenterLine(startPoint, width_p, 35, RenriTecConfig.zh("盘点单据"), 10, false,ref rowIndex));
            // Two spare rows separate the title from the header fields.
            rowIndex += 2;
            // The order text is printed only when it is non-empty. An empty or null value adds no
            // entry and does not move rowIndex.
            if (!string.IsNullOrEmpty(tempInfo.orderNoText))
            {
                // [0] adds only the first PrintInfo the helper returns, while the ref call can
                // still move rowIndex.
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, tempInfo.orderNoText, 8, false,ref rowIndex)[0]);
            }
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("收银员：") + tempInfo.cashierId, 8, false,ref rowIndex)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("盘点时间：") + tempInfo.time, 8, false,ref rowIndex)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false,ref rowIndex));
            // The three headings share one row. Name and original stock go through maxRowIndex,
            // and only the last heading, right-aligned on the full width, advances rowIndex.
            maxRowIndex = rowIndex;
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("商品名"), 8, false, ref maxRowIndex)[0]);
            maxRowIndex = rowIndex;
            // Right-aligning on width_p - 20 puts this heading left of the full-width column. Each
            // item's goodsNumber uses the same width so the values sit under it.
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 20, RenriTecConfig.zh("原库存"), 8, false, ref maxRowIndex));
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p, RenriTecConfig.zh("盘后"), 8, false, ref rowIndex));

            // A null types array throws here. An empty array prints no table rows, only the
            // dividers and totals.
            for (int i = 0; i < tempInfo.types.Length; i++)
            {
                printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, RenriTecConfig.zh("【") + tempInfo.types[i].typeName + "】", 8, false, ref rowIndex));
                foreach(CheckGoodPrintInfo checkGood in tempInfo.types[i].detailList)
                {
                    // Both numbers are placed through maxRowIndex before the name, so they stay on
                    // the row where the name starts. Example: at rowIndex 10 both numbers go to
                    // row 10; if the name call leaves rowIndex at 12, the next item starts at 12.
                    maxRowIndex = rowIndex;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p-20, checkGood.goodsNumber, 8, false, ref maxRowIndex));
                    maxRowIndex = rowIndex;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p, checkGood.goodsNewNumber, 8, false, ref maxRowIndex));
                    // The name gets width_p - 28, which leaves room on the right for both number
                    // columns. Every entry returned is added, and this call is the one that
                    // advances rowIndex for the item.
                    foreach(PrintInfo printInfo in AddPrintInfo.GetLeftPrint(startPoint, width_p-28, checkGood.goodsName,8,false,ref rowIndex))
                    {
                        printJob.printInfos.Add(printInfo);
                    }
                }
            }
            maxRowIndex = rowIndex;
            // A divider separates the item rows from the totals.
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
            maxRowIndex = rowIndex;
            // The item count and the changed count share a row. The left text uses the copy, and
            // the right text advances rowIndex.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("盘点：") +tempInfo.count+ RenriTecConfig.zh("款"), 8, false,ref maxRowIndex)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p, RenriTecConfig.zh("变更：") + tempInfo.updatecount + RenriTecConfig.zh("款"), 8, false, ref rowIndex));
            if (netPrint == "0")
            {
                // The height passed is the final rowIndex plus 20, so it depends on every row
                // counted above. A new line that does not advance rowIndex is not reflected in
                // this height.
                PrintDriver.InitPrintSetting(pName, width_p, rowIndex+20, startPoint.X, startPoint.X);
            }
            return new List<PrintJob>() { printJob };
        }


        /// <summary>
        /// Lays out a loss-report slip from the same CheckGoodsPrintData shape as the stock check,
        /// but reads the flat detailList instead of types. It prints four columns: name, stock,
        /// loss quantity and purchase price. Each item can carry a remark line, and two free-text
        /// subtotal lines end the slip.
        /// </summary>
        public List<PrintJob> scrapGoodsPrint(String pName, String netPrint, int width_p, string dataStr)
        {
            // As with the stock check, a null result returns an empty list before any layout or
            // printer setup.
            CheckGoodsPrintData tempInfo = JsonConvert.DeserializeObject<CheckGoodsPrintData>(dataStr);
            if (tempInfo == null)
            {
                return new List<PrintJob>();
            }
            int rowIndex = 1;
            int maxRowIndex = rowIndex;
            Point startPoint = new Point(0, 0);
            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = new List<PrintInfo>();
            foreach (PrintInfo printInfo in AddPrintInfo.GetCenterPrintEx(startPoint, width_p, tempInfo.shopName, 16, false, ref rowIndex))
            {
                printJob.printInfos.Add(printInfo);
            }
            printJob.printInfos.Add(AddPrintInfo.GetCenterLine(startPoint, width_p, 35, RenriTecConfig.zh("报损单据"), 10, false,ref rowIndex));
            rowIndex += 2;
            if (!string.IsNullOrEmpty(tempInfo.orderNoText))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, tempInfo.orderNoText, 8, false,ref rowIndex)[0]);
            }
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("收银员：") + tempInfo.cashierId, 8, false,ref rowIndex)[0]);
            // The time label reads as an operation time here, not a count time.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("操作时间：") + tempInfo.time, 8, false, ref rowIndex)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false,ref rowIndex));
            // Four headings share one row: stock at width_p - 30, loss quantity at width_p - 18
            // and purchase price at full width. Only the last heading advances rowIndex.
            maxRowIndex = rowIndex;
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("商品名"), 8, false, ref maxRowIndex)[0]);
            maxRowIndex = rowIndex;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 30, RenriTecConfig.zh("库存"), 8, false, ref maxRowIndex));
            maxRowIndex = rowIndex;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 18, RenriTecConfig.zh("报损数"), 8, false, ref maxRowIndex));
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p, RenriTecConfig.zh("进货价"), 8, false, ref rowIndex));
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false,ref rowIndex));
            // A null detailList throws. An empty one prints only the two dividers and the subtotal
            // lines.
            for (int i = 0; i < tempInfo.detailList.Length; i++)
            {
                maxRowIndex = rowIndex;
                // goodsNewNumber goes under the loss-quantity heading at width_p - 18, and
                // goodsNumber goes under the stock heading at width_p - 30. ToString is called on
                // each value before printing.
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 18, tempInfo.detailList[i].goodsNewNumber.ToString(), 8, false, ref maxRowIndex));
                maxRowIndex = rowIndex;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 30, tempInfo.detailList[i].goodsNumber.ToString(), 8, false, ref maxRowIndex));
                maxRowIndex = rowIndex;
                // The price uses the full width to match its heading. All three cells go through
                // maxRowIndex so they share the row where the name starts.
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p, tempInfo.detailList[i].purchasePrice.ToString(), 8, false,ref maxRowIndex));
                // width_p - 38 is narrower than the other name widths because this table has three
                // number columns to its right.
                foreach (PrintInfo printInfo in AddPrintInfo.GetLeftPrint(startPoint, width_p-38, tempInfo.detailList[i].goodsName, 8, false, ref rowIndex))
                {
                    printJob.printInfos.Add(printInfo);
                }
                // The remark goes below the name across the full width, only when it is non-empty.
                // Like the name, it advances rowIndex.
                if (!string.IsNullOrEmpty(tempInfo.detailList[i].remark))
                {
                    foreach (PrintInfo printInfo in AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("备注：")+tempInfo.detailList[i].remark, 8, false, ref rowIndex))
                    {
                        printJob.printInfos.Add(printInfo);
                    }
                }
            }
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
            // AddRange keeps every entry the helper returns, unlike the [0] calls in the header,
            // so no part of either subtotal text is left out.
            printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(startPoint, width_p, tempInfo.totalSubtotalText, 8, false, ref rowIndex));
            printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(startPoint, width_p, tempInfo.subtotalText, 8, false, ref rowIndex));
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, rowIndex+20, startPoint.X, startPoint.X);
            }
            return new List<PrintJob>() { printJob };
        }


        /// <summary>
        /// Lays out a full inventory count sheet from the stock-check data shape. It omits the
        /// order text and leaves the actual column empty. A divider follows each item, and three
        /// spare rows plus a Cut entry follow each category.
        /// </summary>
        public List<PrintJob> allGoodsPrint(String pName, String netPrint, int width_p, string dataStr)
        {
            CheckGoodsPrintData tempInfo = JsonConvert.DeserializeObject<CheckGoodsPrintData>(dataStr);
            if (tempInfo == null)
            {
                return new List<PrintJob>();
            }
            int rowIndex = 1;
            int maxRowIndex = rowIndex;
            Point startPoint = new Point(0, 0);
            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = new List<PrintInfo>();
            foreach (PrintInfo printInfo in AddPrintInfo.GetCenterPrintEx(startPoint, width_p, tempInfo.shopName, 16, false, ref rowIndex))
            {
                printJob.printInfos.Add(printInfo);
            }
            printJob.printInfos.Add(AddPrintInfo.GetCenterLine(startPoint, width_p, 35, RenriTecConfig.zh("盘点单据"), 10, false, ref rowIndex));
            rowIndex += 2;
            // The cashier line follows the title gap directly, because this sheet has no order
            // text.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("收银员：") + tempInfo.cashierId, 8, false, ref rowIndex)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("盘点时间：") + tempInfo.time, 8, false, ref rowIndex)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
            maxRowIndex = rowIndex;
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("名称"), 8, false, ref maxRowIndex)[0]);
            maxRowIndex = rowIndex;
            // The remaining and actual headings share the row with the name heading. Only the
            // full-width heading advances rowIndex.
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 20, RenriTecConfig.zh("剩余"), 8, false, ref maxRowIndex));
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p, RenriTecConfig.zh("实际"), 8, false, ref rowIndex));
            for (int i = 0; i < tempInfo.types.Length; i++)
            {
                printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, RenriTecConfig.zh("【") + tempInfo.types[i].typeName + "】", 8, false, ref rowIndex));
                // One spare row is added after each category heading, before its items.
                rowIndex++;
                foreach (CheckGoodPrintInfo allGood in tempInfo.types[i].detailList)
                {
                    maxRowIndex = rowIndex;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 20, allGood.goodsNumber, 8, false, ref maxRowIndex));
                    maxRowIndex = rowIndex;
                    // An empty string is printed in the actual column at full width, so that
                    // column carries no value on this sheet.
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p, "", 8, false, ref maxRowIndex));
                    // Names get width_p - 30 here. This call advances rowIndex for the item.
                    foreach (PrintInfo printInfo in AddPrintInfo.GetLeftPrint(startPoint, width_p - 30, allGood.goodsName, 8, false, ref rowIndex))
                    {
                        printJob.printInfos.Add(printInfo);
                    }
                    // Each item is followed by its own divider line.
                    printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
                }
                // Three rows are added to rowIndex before the Cut entry. The Cut carries only its
                // printType and no position, so the gap counts only through rowIndex.
                rowIndex += 3;
                printJob.printInfos.Add(new PrintInfo { printType = PrintType.Cut });

            }
            // Three more rows go before the closing divider, on top of the three added after the
            // last category.
            rowIndex += 3;
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, rowIndex+20, startPoint.X, startPoint.X);
            }
            return new List<PrintJob>() { printJob };
        }


        /// <summary>
        /// Lays out a sales report from SaleInfoPrintData. The header shows cashier, start and end
        /// times, optional channel and group type, total count, one amount line and optional tips.
        /// Returned-dish, complimentary-dish and extra-fee sections follow when present. The goods
        /// sold come last, grouped by category, with a count summary and two Cut entries.
        /// </summary>
        public List<PrintJob> saleInfoPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            SaleInfoPrintData tempInfo = JsonConvert.DeserializeObject<SaleInfoPrintData>(dataStr);
            if (tempInfo == null)
            {
                return new List<PrintJob>();
            }
            int rowIndex = 1;
            int maxRowIndex = rowIndex;
            Point startPoint = new Point(0, 0);
            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = new List<PrintInfo>();
            foreach (PrintInfo printInfo in AddPrintInfo.GetCenterPrintEx(startPoint, width_p, tempInfo.shopName, 16, false, ref rowIndex))
            {
                printJob.printInfos.Add(printInfo);
            }
            printJob.printInfos.Add(AddPrintInfo.GetCenterLine(startPoint, width_p, width_p, RenriTecConfig.zh("商品销售报表"), 10, false, ref rowIndex));
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("收银员：") + tempInfo.cashierId, 8, false, ref rowIndex)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("开始时间：") + tempInfo.loginTimeStr, 8, false, ref rowIndex)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("结束时间：") + tempInfo.logoutTimeStr, 8, false, ref rowIndex)[0]);
            // The channel and group-type lines appear only when their text is non-empty, so each
            // optional line adds a row only when printed.
            if (!string.IsNullOrEmpty(tempInfo.channelName))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("统计渠道：") + tempInfo.channelName, 8, false, ref rowIndex)[0]);
            }
            if (!string.IsNullOrEmpty(tempInfo.groupType))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("分组类型：") + tempInfo.groupType, 8, false, ref rowIndex)[0]);
            }
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("销售总数：") + tempInfo.totalNumber, 8, false, ref rowIndex)[0]);
            // Exactly one amount line is printed. When totalOriginalPrice is null or empty the
            // received amount is shown; otherwise the original-order amount is shown and the
            // received amount is not.
            if (string.IsNullOrEmpty(tempInfo.totalOriginalPrice))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("实收金额：￥") + tempInfo.totalSaleAmt, 8, false, ref rowIndex)[0]);
            }
            else
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("原单金额：￥") + tempInfo.totalOriginalPrice, 8, false, ref rowIndex)[0]);
            }

            // The tips text can produce several entries, and all of them are added. Empty tips add
            // nothing.
            if (!string.IsNullOrEmpty(tempInfo.tips)) {
                foreach (PrintInfo printInfo in AddPrintInfo.GetLeftPrint(startPoint, width_p, tempInfo.tips, 8, false, ref rowIndex)) {
                    printJob.printInfos.Add(printInfo);
                }
            }

            // This section needs a non-null, non-empty list. Otherwise none of its header, totals
            // or table is printed, and rowIndex is unchanged.
            if (tempInfo.backGoodsList != null && tempInfo.backGoodsList.Count > 0)
            {
                printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
                printJob.printInfos.Add(AddPrintInfo.GetCenterLine(startPoint, width_p, width_p, RenriTecConfig.zh("退菜明细"), 8, false, ref rowIndex));
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("退菜数量：") + tempInfo.backGoodsNumber, 8, false, ref rowIndex)[0]);
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("退菜金额：￥") + tempInfo.backGoodsPrice, 8, false, ref rowIndex)[0]);
                printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
                maxRowIndex = rowIndex;
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("名称"), 8, false, ref maxRowIndex)[0]);
                maxRowIndex = rowIndex;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 20, RenriTecConfig.zh("数量"), 8, false, ref maxRowIndex));
                // With a width of 58 the amount column is right-aligned on 52 instead of the full
                // width, while 80 or any other width uses the full width. Every amount heading and
                // value in this report uses the same rule, so they line up.
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p == 58 ? width_p - 6 : width_p, RenriTecConfig.zh("金额"), 8, false, ref rowIndex));

                foreach (BackGoodsInfo good in tempInfo.backGoodsList)
                {
                    maxRowIndex = rowIndex;
                    // Quantity and amount are placed on the row where the name starts, using the
                    // copy so they do not move rowIndex.
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 20, good.backGoodsNumber, 8, false, ref maxRowIndex));
                    maxRowIndex = rowIndex;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p == 58 ? width_p - 6 : width_p, good.backGoodsPrice, 8, false, ref maxRowIndex));
                    foreach (PrintInfo printInfo in AddPrintInfo.GetLeftPrint(startPoint, width_p - 25, good.goodsName, 8, false, ref rowIndex))
                    {
                        printJob.printInfos.Add(printInfo);
                    }
                    // Each returned-dish item is followed by one spare row.
                    rowIndex++;
                }
            }

            // Same layout as the returned-dish section, fed from the complimentary list and its
            // own totals. A null or empty list skips it.
            if (tempInfo.freeGoodsList != null && tempInfo.freeGoodsList.Count > 0)
            {
                printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
                printJob.printInfos.Add(AddPrintInfo.GetCenterLine(startPoint, width_p, width_p, RenriTecConfig.zh("赠菜明细"), 8, false, ref rowIndex));
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("赠菜数量：") + tempInfo.freeGoodsNumber, 8, false, ref rowIndex)[0]);
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("赠菜金额：￥") + tempInfo.freeGoodsPrice, 8, false, ref rowIndex)[0]);
                printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
                maxRowIndex = rowIndex;
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("名称"), 8, false, ref maxRowIndex)[0]);
                maxRowIndex = rowIndex;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 20, RenriTecConfig.zh("数量"), 8, false, ref maxRowIndex));
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p == 58 ? width_p - 6 : width_p, RenriTecConfig.zh("金额"), 8, false, ref rowIndex));

                foreach (FreeGoodsInfo good in tempInfo.freeGoodsList)
                {
                    maxRowIndex = rowIndex;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 20, good.freeGoodsNumber, 8, false, ref maxRowIndex));
                    maxRowIndex = rowIndex;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p == 58 ? width_p - 6 : width_p, good.freeGoodsPrice, 8, false, ref maxRowIndex));
                    foreach (PrintInfo printInfo in AddPrintInfo.GetLeftPrint(startPoint, width_p - 25, good.goodsName, 8, false, ref rowIndex))
                    {
                        printJob.printInfos.Add(printInfo);
                    }
                    rowIndex++;
                }
            }
            // The fee section is printed only when the list has entries. Each entry becomes one
            // line.
            if (tempInfo.extraFeeList.Count > 0) {
                printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, RenriTecConfig.zh("附加费详情"), 8, false, ref rowIndex));
                foreach (var item in tempInfo.extraFeeList) {
                    // A name of exactly one space is printed as a "-" line instead of a name and
                    // amount.
                    if (item.name == " ") {
                        printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "-", 8, false, ref rowIndex));
                    } else {
                        printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, item.name + RenriTecConfig.zh("：￥")+ item.amt, 8, false, ref rowIndex)[0]);
                    }
                }
            }
            // The sold-goods heading and its column titles are always printed, even when types is
            // empty.
            printJob.printInfos.Add(AddPrintInfo.GetCenterLine(startPoint, width_p, width_p, RenriTecConfig.zh("销售商品"), 8, false, ref rowIndex));
            maxRowIndex = rowIndex;
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("名称"), 8, false, ref maxRowIndex)[0]);
            maxRowIndex = rowIndex;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 20, RenriTecConfig.zh("数量"), 8, false, ref maxRowIndex));
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p == 58 ? width_p - 6 : width_p, RenriTecConfig.zh("金额"), 8, false, ref rowIndex));
            // rowCount counts goods items and rowTypeCount counts categories for the closing
            // summary. Example: two categories with 3 and 4 items print 2 groups and 7 items.
            int rowCount = 0, rowTypeCount=0;
            for (int i = 0; i < tempInfo.types.Length; i++)
            {
                printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
                maxRowIndex = rowIndex;
                // Each category line shows its bracketed total count and total amount in the
                // number columns, on the row where the category name starts.
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 20, "["+tempInfo.types[i].totalCount+ "]", 8, false, ref maxRowIndex));
                maxRowIndex = rowIndex;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p == 58 ? width_p - 6 : width_p, "["+tempInfo.types[i].totalAmt+ "]", 8, false, ref maxRowIndex));
                foreach (PrintInfo printInfo in AddPrintInfo.GetLeftPrint(startPoint, width_p - 25, RenriTecConfig.zh("【") + tempInfo.types[i].typeName + "】", 8, false, ref rowIndex))
                {
                    printJob.printInfos.Add(printInfo);
                }
                // One spare row follows the category heading, and one follows each goods item.
                rowIndex++;
                foreach (SaleGoodsInfo goodsSale in tempInfo.types[i].goodsDataList)
                {
                    maxRowIndex = rowIndex;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p - 20, goodsSale.goodsNumber, 8, false, ref maxRowIndex));
                    maxRowIndex = rowIndex;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPoint, width_p == 58 ? width_p - 6 : width_p, goodsSale.totalGoodsPrice, 8, false, ref maxRowIndex));
                    foreach (PrintInfo printInfo in AddPrintInfo.GetLeftPrint(startPoint, width_p - 25, goodsSale.goodsName, 8, false, ref rowIndex))
                    {
                        printJob.printInfos.Add(printInfo);
                    }
                    rowIndex++;
                    rowCount++;
                }
                rowTypeCount++;
            }
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
            // rowTypeCount always equals the number of categories looped over. It is kept as a
            // separate counter beside rowCount.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("当前打印： ")+ rowTypeCount.ToString()+ RenriTecConfig.zh(" 组商品，共 ")+ rowCount.ToString()+ RenriTecConfig.zh(" 项"), 8, false, ref rowIndex)[0]);
            // Two Cut entries end the report, after the summary line.
            printJob.printInfos.Add(new PrintInfo { printType = PrintType.Cut });
            printJob.printInfos.Add(new PrintInfo { printType = PrintType.Cut });
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, rowIndex+20, startPoint.X,startPoint.Y);
            }
            return new List<PrintJob>() { printJob };
        }

        /// <summary>
        /// Lays out a table-opening work ticket. It prints the shop name, the context text and the
        /// order number in large type, then the cashier, service staff, expected spend, ticket time
        /// and an optional remark, and ends with a greeting. Cut entries separate these parts.
        /// </summary>
        public List<PrintJob> preOrderNoPrint(String pName, String netPrint, int width_p, string dataStr)
        {
            // The printer name and raw JSON are logged before parsing, so a payload that later
            // fails to deserialize is still recorded.
            Log.Write(LogType.Format, "开台工单打印", "【" + pName + "】"+ dataStr);
            PreOrderNoData tempInfo = JsonConvert.DeserializeObject<PreOrderNoData>(dataStr);
            if (tempInfo == null)
            {
                return new List<PrintJob>();
            }
            int rowIndex = 1;
            Point startPoint = new Point(0, 0);
            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = new List<PrintInfo>();
            // The shop name is printed at size 8 here, not 16 as on the other slips.
            foreach (PrintInfo printInfo in AddPrintInfo.GetCenterPrintEx(startPoint, width_p, tempInfo.shopName, 8, false, ref rowIndex))
            {
                printJob.printInfos.Add(printInfo);
            }
            rowIndex += 2;
            // Each Cut entry here follows a two-row gap. Cuts come after the shop name, after the
            // context text and after the order number.
            printJob.printInfos.Add(new PrintInfo { printType = PrintType.Cut });
            // The context text and the order number are centred on width_p - 3, not the full
            // width.
            foreach (PrintInfo printInfo in AddPrintInfo.GetCenterPrintEx(startPoint, width_p-3, tempInfo.context, 16, false, ref rowIndex))
            {
                printJob.printInfos.Add(printInfo);
            }
            rowIndex += 2;
            printJob.printInfos.Add(new PrintInfo { printType = PrintType.Cut });
            // GetCenterPrint takes no start point and returns a single PrintInfo, so it is added
            // directly rather than looped over.
            printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p-3, RenriTecConfig.zh("单号：")+tempInfo.preOrderNo, 16, true, ref rowIndex));

            rowIndex += 2;
            printJob.printInfos.Add(new PrintInfo { printType = PrintType.Cut });

            printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("收银员：") + tempInfo.cashierId, 8, false, ref rowIndex)[0]);
            // The service-staff line keeps every entry returned, while the cashier line above
            // keeps only the first.
            foreach (PrintInfo printInfo in AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("服务人员：") + tempInfo.serviceName, 8, false, ref rowIndex))
            {
                printJob.printInfos.Add(printInfo);
            }
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("预计消费：")+tempInfo.orderAmt+ RenriTecConfig.zh("元"), 8, false, ref rowIndex)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("工单时间：") + tempInfo.createTm, 8, false, ref rowIndex)[0]);

            // The remark is printed only when it is non-empty, and all of its entries are kept.
            if (!string.IsNullOrEmpty(tempInfo.remark))
            {
                foreach (PrintInfo printInfo in AddPrintInfo.GetLeftPrint(startPoint, width_p, RenriTecConfig.zh("备注：") + tempInfo.remark, 8, false, ref rowIndex))
                {
                    printJob.printInfos.Add(printInfo);
                }
            }

            printJob.printInfos.Add(AddPrintInfo.GetLine(startPoint, width_p, "", 8, false, ref rowIndex));
            // Four spare rows and a Cut entry separate the details from the closing greeting.
            rowIndex += 4;
            printJob.printInfos.Add(new PrintInfo { printType = PrintType.Cut });

            // The greeting is centred on the full width and is the last entry, so its row is
            // included in the height passed to InitPrintSetting.
            printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("欢迎光临，祝您生活愉快"), 8, true, ref rowIndex));
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, rowIndex+20, startPoint.X, startPoint.X);
            }
            return new List<PrintJob>() { printJob };
        }
    }
}
