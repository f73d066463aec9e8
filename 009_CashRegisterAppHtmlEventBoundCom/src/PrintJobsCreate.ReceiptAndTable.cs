/*
 * Turns JSON print data into lists of PrintJob objects, each holding a printer name, a network
 * flag and a list of positioned PrintInfo entries. Most entry points forward to a matching
 * PrintModelService method. receiptPrint also merges several sub-order receipts into one layout by
 * cutting and shifting the service's entries, and mealCustomerLookPrint appends lines below the
 * service's output. The union-table, pre-order-list and goods-transfer slips are laid out here
 * with the AddPrintInfo helpers, which share one running row counter passed by ref. When netPrint
 * is "0", these hand-built slips then call PrintDriver.InitPrintSetting with the final row count
 * plus 20 as page height, so every line must be added before that call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.PrintModelService.Components;
using CashRegisterApp.PrintModelService.Components.PrintData;
using Newtonsoft.Json;
using System.Drawing;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public partial class PrintJobsCreate
    {
        /// <summary>
        /// 收银小票打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <param name="printCounts"></param>
        /// <returns></returns>
        public List<PrintJob> receiptPrint(string pName, string netPrint, int width_p, string dataStr, int printCounts)
        {
            // The JSON is parsed here only to reach the sub orders; the unchanged string is still
            // handed to the service for the main layout.
            var data = JsonConvert.DeserializeObject<PrintModelService.Components.PrintData.ReceiptPrintData>(dataStr);
            // Merging is done only when at least one sub order exists; otherwise the else branch
            // returns the service layout untouched.
            if (data.subData.Any())
            {
                // Renders the main order first. Only the first job's entries are reworked below;
                // any further jobs keep the service layout.
                var printJobs = new PrintModelService.Components.PrintModelService()
                    .ReceiptPrint(pName,
                        netPrint, width_p,
                        dataStr, printCounts);
                var result = new List<PrintInfo>();
                // Command entries are dropped so every index below refers to a drawn entry. The
                // first job's list is later replaced by result, so the main render's command
                // entries are not in the returned job.
                var allReceiptPrintInfo = printJobs[0].printInfos.Where(x => !x.IsCmd).ToList();
                var takeOutAddress = allReceiptPrintInfo.FirstOrDefault(x => x.Id == "takeOutAddress");
                // The address entry marks where the main order's item block ends and the tail
                // (address and all entries after it) begins.
                var takeOutAddressIndex = allReceiptPrintInfo.FindIndex(x => x.Id == "takeOutAddress");
                // Index of the first item name, where the first group label is inserted. This
                // entry must exist, since the index is used directly two steps below.
                var tempIndex = allReceiptPrintInfo.FindIndex(x => x.Id == "detailList.goodsName");
                if (takeOutAddress == null)
                {
                    // If there is no address entry, the tail starts after the last entry whose Id
                    // contains "detailList".
                    takeOutAddressIndex = allReceiptPrintInfo.FindLastIndex(x => x.Id != null && x.Id.Contains("detailList")) + 1;
                }

                // Head of the merged list: every entry before the tail, that is the header part
                // plus the main order's own items.
                var take = allReceiptPrintInfo.Take(takeOutAddressIndex);
                result.AddRange(take);
                var h = 0;
                var start = allReceiptPrintInfo[tempIndex].StartF;

                // The first group label is centred on the goods-name row with the width plus 4;
                // the ref height it returns is not used afterwards.
                var pt = AddPrintInfo.GetCenterLine(new Point(0, (int)start.Y), width_p, width_p + 4,
                    RenriTecConfig.zh("1号拼友"), 8, true, ref h);
                // Inserting at tempIndex pushes the original goods-name entry and all later head
                // entries one slot to the right.
                result.Insert(tempIndex, pt);

                // Moves every entry after the inserted label down by 6, so the label gets its own
                // gap. Example: a goods name at Y 120 goes to 126 while the label stays at 120.
                // The point is read, changed and assigned back.
                for (var index = 0; index < result.Count; index++)
                {
                    if (index > tempIndex)
                    {
                        var printInfo = result[index];
                        var startF = printInfo.StartF;
                        startF.Y = startF.Y + 6;
                        printInfo.StartF = startF;
                    }
                }

                // Sub orders are numbered from 2 because the main order uses 1; i is raised before
                // it is used.
                var i = 1;
                foreach (var subData in data.subData)
                {
                    i++;
                    // Each sub order is rendered alone by the same service from its own serialized
                    // JSON. As for the main order, only the non-command entries of the first
                    // returned job are used.
                    var subDataPrintInfo = new PrintModelService.Components.PrintModelService().ReceiptPrint(pName,
                            netPrint, width_p,
                            JsonConvert.SerializeObject(subData), printCounts)[0].printInfos
                        .Where(x => !x.IsCmd).ToList();
                    // The sub order needs a goods-name entry past index 0, because the entry just
                    // before it is read as a reference row below.
                    var goodsName = subDataPrintInfo.FindIndex(x => x.Id == "detailList.goodsName");
                    var takeOutAddress1Index = subDataPrintInfo.FindIndex(x => x.Id == "takeOutAddress");
                    // This uses the same fallback as for the main order. Without an address entry,
                    // the item range ends with the last "detailList" entry.
                    if (takeOutAddress1Index == -1)
                    {
                        takeOutAddress1Index = subDataPrintInfo.FindLastIndex(x => x.Id != null && x.Id.Contains("detailList")) + 1;
                    }

                    // Keeps only the sub order's item block, from its goods name up to but not
                    // including its address entry or fallback end.
                    var newInfo1 = subDataPrintInfo.Skip(goodsName).Take(takeOutAddress1Index - goodsName);
                    var start1 = result.LastOrDefault().StartF;
                    // Reference row: the Y of the entry just above the items in the sub render.
                    // offsetY maps this row onto the current last entry of result.
                    var height = subDataPrintInfo[goodsName - 1].StartF.Y;
                    var offsetY = result.LastOrDefault().StartF.Y - height;

                    var dx = 0;
                    // The group label sits 4 below the last merged entry.
                    var dataF = result.LastOrDefault().StartF;
                    dataF.Y = dataF.Y + 4;

                    var pinyou =
                        AddPrintInfo.GetCenterLine(new Point(0, (int)dataF.Y), width_p, width_p + 4,
                            i + RenriTecConfig.zh("号拼友"), 8, true, ref dx);
                    // StartF is set to dataF itself, so the label keeps the exact position and not
                    // the int-rounded Point used to build it.
                    pinyou.StartF = dataF;
                    result.Add(pinyou);

                    // Adds 10 so the items clear the label. Example: last Y 200 and reference row
                    // at 120 give offsetY 80, then 90. A goods name at 130 lands at 220, below the
                    // label at 204.
                    offsetY += 10;
                    // Each item keeps its own X. Its Y is moved by offsetY. start1 only serves as
                    // a scratch point that is filled and assigned back for each item.
                    foreach (var printInfo in newInfo1)
                    {
                        var printInfoStartF = printInfo.StartF;
                        start1.X = printInfoStartF.X;
                        start1.Y = printInfo.StartF.Y + offsetY;
                        printInfo.StartF = start1;
                        result.Add(printInfo);
                    }
                }


                // Tail of the main order, from the address entry (or from just after the last item
                // when there is none) to the end. Take with Count minus the index yields all
                // remaining entries.
                var addressInfo = allReceiptPrintInfo.Skip(takeOutAddressIndex).Take(allReceiptPrintInfo.Count - takeOutAddressIndex);


                // The tail must hold at least one entry here. allHeight shifts the tail so its
                // first row lands 4 below the last merged entry. Example: tail starting at Y 150
                // and last entry at 300 give 154, so the tail starts at 304.
                var headerHeight = addressInfo.FirstOrDefault().StartF.Y;
                var allHeight = result.LastOrDefault().StartF.Y - headerHeight;
                allHeight += 4;
                var rest = result.LastOrDefault().StartF;
                foreach (var printInfo in addressInfo)
                {
                    var printInfoStartF = printInfo.StartF;
                    rest.X = printInfoStartF.X;
                    // When StartF.Y is 0, the shift is based on the int Start.Y instead, and Start
                    // is moved as well. Otherwise only StartF moves.
                    if (printInfo.StartF.Y == 0)
                    {
                        rest.Y = printInfo.Start.Y + allHeight;
                        printInfo.Start = new Point(printInfo.Start.X, (int)(printInfo.Start.Y + allHeight));
                    }
                    else
                    {
                        rest.Y = printInfo.StartF.Y + allHeight;
                    }

                    printInfo.StartF = rest;

                    result.Add(printInfo);
                }
                // Replaces the first job's entries with the merged list; the rest of that job
                // stays as the service built it.
                printJobs[0].printInfos = result;

                return printJobs;
            }
            else
            {
                // No sub orders: the main render is returned without changes.
                return new PrintModelService.Components.PrintModelService().ReceiptPrint(pName,
                    netPrint, width_p,
                    dataStr, printCounts);
            }
        }

        /// <summary>
        /// 餐饮-开台单打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> mealOpenTablePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // The open-table slip is produced by the service's DepositPrint layout.
            return new PrintModelService.Components.PrintModelService().DepositPrint(pName, netPrint, width_p,
                dataStr);
        }

        /// <summary>
        /// 餐饮-并台打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> mealUnionTablePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Narrows the usable width by 4 before any layout. The narrowed value is also what
            // InitPrintSetting receives.
            width_p = width_p - 4;
            var model = JsonConvert.DeserializeObject<MealUnionTableData>(dataStr);
            // Null JSON data gives an empty job list and no driver setup.
            if (model == null)
            {
                return new List<PrintJob>();
            }

            // Running row counter passed by ref into each AddPrintInfo call, which moves it down.
            // Its final value sets the page height.
            int rows = 1;
            var point = new Point(0, 0);

            var o = new PrintJob();
            o.PrinterName = pName;
            // Any netPrint value other than "0" marks a network printer. "0" also triggers the
            // local driver setup at the end.
            o.netPrint = netPrint != "0" ? true : false;
            o.printInfos = new List<PrintInfo>();

            o.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("【") + RenriTecConfig.zh("并台单") + "】",
                16, true, ref rows));
            // Extra gap of 4 under the large bold title.
            rows += 4;

            o.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref rows));

            // The target-table line may wrap into several entries, so all of them are added. It
            // uses a width 2 less than the other lines.
            var p3 = AddPrintInfo.GetLeftPrint(point, width_p - 2, RenriTecConfig.zh("目标桌台：") + model.tableNm, 16, false,
                ref rows);
            foreach (var printInfo in p3)
                o.printInfos.Add(printInfo);

            o.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref rows));

            // One line per merged table. Only the first entry from GetLeftPrint is kept, so a
            // wrapped name shows only its first part.
            for (var i = 0; i < model.srcTableNm.Count; i++)
            {
                o.printInfos.Add(AddPrintInfo.GetLeftPrint(point,
                    width_p,
                    RenriTecConfig.zh("合并桌台：") + model.srcTableNm[i], 16, false,
                    ref rows)[0]);
            }

            o.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref rows));

            o.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p,
                RenriTecConfig.zh("收银员：") + model.cashierName,
                8, false, ref rows)[0]);

            o.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p,
                RenriTecConfig.zh("并台时间：") + model.unionTm,
                8, false, ref rows)[0]);

            o.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p,
                model.tmNameCn + "(" + model.printTm + ")",
                8, false, ref rows)[0]);

            var printJobs = new List<PrintJob>();
            printJobs.Add(o);

            // Only local printing sets up the driver, with page height rows + 20 and both offsets
            // taken from point.X, which is 0.
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, rows + 20, point.X, point.X);
            }

            return printJobs;
        }

        /// <summary>
        /// 餐饮-预约单打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> scheduledOrderPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // The scheduled-order slip is produced entirely by the service's ScheduledPrint.
            return new PrintModelService.Components.PrintModelService().ScheduledPrint(pName, netPrint, width_p,
                dataStr);
        }

        /// <summary>
        /// 餐饮-开台打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> openTablePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // The table-opening slip is produced entirely by the service's OpenTablePrint.
            return new PrintModelService.Components.PrintModelService().OpenTablePrint(pName, netPrint, width_p,
                dataStr);
        }

        /// <summary>
        /// 餐饮-预约列表打印
        /// </summary>
        /// <returns></returns>
        public List<PrintJob> preOrderListPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Same narrowing by 4 as the union-table slip; null data returns an empty list.
            width_p = width_p - 4;
            var printJobData = Newtonsoft.Json.JsonConvert.DeserializeObject<PreOrderListData>(dataStr);
            if (printJobData == null)
            {
                return new List<PrintJob>();
            }

            int rows = 1;
            int header_line = rows;
            var point = new Point(0, 0);

            var o = new PrintJob();
            o.PrinterName = pName;
            o.netPrint = netPrint != "0" ? true : false;

            o.printInfos = new List<PrintInfo>();
            // The shop name may span several entries, and all of them are added.
            var p0 = AddPrintInfo.GetCenterPrintEx(point, width_p, printJobData.shopName, 8, false, ref rows);
            foreach (var printInfo in p0)
                o.printInfos.Add(printInfo);

            rows = rows + 2; //空两行
            // A PrintType.蜂鸣器 entry with no text or position is placed right after the shop name.
            o.printInfos.Add(new PrintInfo() { printType = PrintType.蜂鸣器 });

            o.printInfos.Add(AddPrintInfo.GetCenterLine(
                point,
                width_p,
                30,
                RenriTecConfig.zh("--预订列表--"),
                10, false, ref rows));

            o.printInfos.Add(
                AddPrintInfo.GetLine(
                    point,
                    width_p,
                    "",
                    8, false, ref rows));

            o.printInfos.Add(
                AddPrintInfo.GetLeftPrint(
                    point,
                    width_p,
                    RenriTecConfig.zh("打印时间：") + printJobData.printTime,
                    8, false,
                    ref rows)[0]);

            o.printInfos.Add(
                AddPrintInfo.GetLine(
                    point,
                    width_p,
                    "",
                    8, false, ref rows));

            // One block per reservation: time, contact with phone, guest count, then table and
            // deposit on a shared row, an optional remark and a divider.
            foreach (var item in printJobData.list)
            {
                o.printInfos.Add(
                    AddPrintInfo.GetLeftPrint(
                        point,
                        width_p,
                        RenriTecConfig.zh("预定时间：") + item.reserveTime,
                        8, false,
                        ref rows)[0]);

                o.printInfos.Add(
                    AddPrintInfo.GetLeftPrint(
                        point,
                        width_p,
                        RenriTecConfig.zh("预定人：") + item.contactName + "（" + item.phone + "）",
                        8, false,
                        ref rows)[0]);

                o.printInfos.Add(
                    AddPrintInfo.GetLeftPrint(
                        point,
                        width_p,
                        RenriTecConfig.zh("预订人数：") + item.guestsNum + RenriTecConfig.zh("人"),
                        8, false,
                        ref rows)[0]);

                // The table text is laid out on a copy of rows. The deposit that follows is then
                // right-aligned on the same row, and only that call advances rows.
                header_line = rows;
                o.printInfos.Add(
                    AddPrintInfo.GetLeftPrint(
                        point,
                        width_p,
                        RenriTecConfig.zh("桌台：") + item.tableNameText + "(" + item.hasOrder + ")",
                        8, false,
                        ref header_line)[0]);

                header_line = rows;
                o.printInfos.Add(
                    AddPrintInfo.GetRightPrint(
                        point,
                        width_p,
                        RenriTecConfig.zh("押金：") + item.payAmt,
                        8, false, ref rows));
                // The remark is printed only when present. It may wrap, so all of its entries are
                // added.
                if (!string.IsNullOrEmpty(item.remark))
                {
                    header_line = rows;
                    o.printInfos.AddRange(
                        AddPrintInfo.GetLeftPrint(
                            point,
                            width_p,
                            RenriTecConfig.zh("备注：") + item.remark,
                            8, false,
                            ref rows));
                }

                header_line = rows;
                o.printInfos.Add(
                    AddPrintInfo.GetLine(
                        point,
                        width_p,
                        "",
                        8, false, ref rows));
            }

            var printJobs = new List<PrintJob>();
            printJobs.Add(o);

            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, rows + 20, point.X, point.X);
            }

            return printJobs;
        }

        /// <summary>
        /// 餐饮-转菜打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> mealGoodsTransPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Narrow paper (width below 70, e.g. 58) goes to the 58 mm layout, which uses the
            // small font for item lines.
            if (width_p < 70) //适应58mm纸打印
            {
                return _mealGoodsTransPrint58(pName, netPrint, width_p, dataStr);
            }

            var printJobs = new List<PrintJob>();
            width_p = width_p - 4;
            // Null JSON data returns the empty job list and skips the driver setup.
            var model = JsonConvert.DeserializeObject<KitChenPrintData>(dataStr);
            if (model == null)
            {
                return printJobs;
            }

            // Number of copies. Each copy becomes a separate job in the loop near the end.
            int rows_num = 1; //打印几次
            int rows = 1;
            int header_line = rows;
            var point = new Point(0, 0);

            var o = new PrintJob();
            o.PrinterName = pName;
            o.netPrint = netPrint != "0" ? true : false;

            o.printInfos = new List<PrintInfo>();
            o.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("【") + model.title + "】", 16, true, ref rows));
            rows = rows + 2; //换两行
            o.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("原　台：") + model.termName, 16, false, ref rows)[0]);
            o.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("目标台：") + model.transName, 16, false, ref rows)[0]);
            o.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, model.orderTmDesc + model.orderTm, 8, false, ref rows)[0]);
            o.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("服务员：") + model.cashierName, 8, false, ref rows)[0]);
            o.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref rows));

            // The two column headers share one row. The left one is laid out on the header_line
            // copy, so only the right one advances rows.
            header_line = rows;
            o.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("品名"), 8, false, ref header_line)[0]);
            o.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p, RenriTecConfig.zh("数量"), 8, false, ref rows));
            o.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref rows));

            // When goods types are present, only the first type's goods are printed. Otherwise the
            // single goodsInfo item is printed.
            if (model.goodsTypes.Length > 0)
            {
                for (var i = 0; i < model.goodsTypes[0].goods.Length; i++)
                {
                    // Quantity with unit is right-aligned on the item's first row through the
                    // header_line copy. The name then wraps within width minus 18, leaving room
                    // for that column, and only the name advances rows.
                    header_line = rows;
                    o.printInfos.Add(
                        AddPrintInfo.GetRightPrint(point, width_p - 2, " " + model.goodsTypes[0].goods[i].goodsNumber + model.goodsTypes[0].goods[i].goodsUnit,
                            16, false, ref header_line));

                    var p1 = AddPrintInfo.GetLeftPrint(point, width_p - 18, model.goodsTypes[0].goods[i].goodsName, 16, false, ref rows);
                    foreach (var printInfo in p1)
                        o.printInfos.Add(printInfo);
                }
            }
            else
            {
                header_line = rows;
                o.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p - 2, " " + model.goodsInfo.goodsNumber + model.goodsInfo.goodsUnit, 16, false, ref header_line));

                var p1 = AddPrintInfo.GetLeftPrint(point, width_p - 18, model.goodsInfo.goodsName, 16, false, ref rows);
                foreach (var printInfo in p1)
                    o.printInfos.Add(printInfo);
            }

            o.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref rows));
            // The slip ends with two PrintType.蜂鸣器 entries.
            o.printInfos.Add(new PrintInfo() { printType = PrintType.蜂鸣器 });
            o.printInfos.Add(new PrintInfo() { printType = PrintType.蜂鸣器 });

            // Each copy is a new PrintJob, but all copies reference the same printInfos list, so a
            // change to one copy's list shows in every copy.
            for (; rows_num > 0; rows_num--)
            {
                printJobs.Add(new PrintJob()
                {
                    netPrint = o.netPrint,
                    PrinterName = o.PrinterName,
                    printInfos = o.printInfos
                });
            }

            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, rows + 20, point.X, point.X);
            }

            return printJobs;
        }

        public List<PrintJob> mealGoodsDetailPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // The goods-detail slip is produced entirely by the service's GoodsDetailPrint.
            return new PrintModelService.Components.PrintModelService().GoodsDetailPrint(pName, netPrint, width_p,
                dataStr);
        }

        public List<PrintJob> mealCustomerLookPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Parsed only for the exception message and the shop name. The service still receives
            // the raw JSON string.
            var data = JsonConvert.DeserializeObject<KitChenPrintData>(dataStr);
            var exp = data?.exceptionMessage ?? "";
            var printJobs =
                new PrintModelService.Components.PrintModelService().CustomerPrint(pName, netPrint, width_p, dataStr);

            // Loads the cached layout models, key "11" for width 80 and "12" for any other width,
            // to check whether the template hides shopName.
            var models =
                JsonConvert.DeserializeObject<PrintModel[]>(CacheData.GetModelJSON(width_p == 80 ? "11" : "12"))
                    .ToList();
            foreach (var printJob in printJobs)
            {
                // A non-empty exception message is centred one line below the job's last entry.
                // This happens on the first job only, because the loop then breaks, and the
                // shop-name branch is skipped.
                if (!string.IsNullOrEmpty(exp))
                {
                    // Next row is the last entry's Start.Y plus the font height of its size plus
                    // AddPrintInfo.lineSpace.
                    var fontSizeHeight = AddPrintInfo.fontSizeHeight(printJob.printInfos[printJob.printInfos.Count - 1].Size);
                    var height = printJob.printInfos[printJob.printInfos.Count - 1].Start.Y + (fontSizeHeight + AddPrintInfo.lineSpace);
                    printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, exp, 16, false, ref height));
                    break;
                }
                else if (models.Any(x => x.Id == "shopName" && !x.Show) && !IsMiritro())
                {
                    // Without a message, when the template hides shopName and IsMiritro() is
                    // false, the shop name is added to every job one line under the entry with the
                    // greatest Start.Y.
                    var lowest = printJob.printInfos.OrderBy(x => x.Start.Y).Last();
                    var height = lowest.Start.Y + (AddPrintInfo.fontSizeHeight(lowest.Size) + AddPrintInfo.lineSpace);
                    printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p,
                            RenriTecConfig.zh("门店名称：") + data.shopName, 8, false,
                            ref height));
                    // The new entry is deep-copied through a JSON round trip and the copy is
                    // flagged IsCmd. The job then holds the line both as a drawn entry and as a
                    // command entry, without the two sharing one object.
                    var cmd = JsonConvert.DeserializeObject<PrintInfo>(JsonConvert.SerializeObject(
                        printJob.printInfos
                            .LastOrDefault()));
                    cmd.IsCmd = true;
                    printJob.printInfos.Add(cmd);
                }
            }

            return printJobs;
        }

        public List<PrintJob> mealReceiptPrint(string pName, string netPrint, int width_p, string dataStr,
            int printCounts)
        {
            // Forwards to MealReceiptPrint with the requested print count.
            return new PrintModelService.Components.PrintModelService().MealReceiptPrint(pName,
                    netPrint, width_p,
                    dataStr, printCounts);
        }

        /// <summary>
        /// 餐饮-转菜打印（58mm纸）
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        private List<PrintJob> _mealGoodsTransPrint58(string pName, string netPrint, int width_p, string dataStr)
        {
            // Same flow as mealGoodsTransPrint, reached for widths below 70. Title and table lines
            // keep size 16, while item lines use size 8.
            var printJobs = new List<PrintJob>();
            width_p = width_p - 4;
            var model = JsonConvert.DeserializeObject<KitChenPrintData>(dataStr);
            if (model == null)
            {
                return printJobs;
            }

            int rows_num = 1; //打印几次
            int rows = 1;
            int header_line = rows;
            var point = new Point(0, 0);

            var o = new PrintJob();
            o.PrinterName = pName;
            o.netPrint = netPrint != "0" ? true : false;

            o.printInfos = new List<PrintInfo>();
            o.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("【") + model.title + "】", 16, true, ref rows));
            rows = rows + 2; //换两行
            o.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("原　台：") + model.termName, 16, false, ref rows)[0]);
            o.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("目标台：") + model.transName, 16, false, ref rows)[0]);
            o.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, model.orderTmDesc + model.orderTm, 8, false, ref rows)[0]);
            o.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("服务员：") + model.cashierName, 8, false, ref rows)[0]);
            o.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref rows));

            header_line = rows;
            o.printInfos.Add(AddPrintInfo.GetLeftPrint(point, width_p, RenriTecConfig.zh("品名"), 8, false, ref header_line)[0]);
            // Here the quantity header is right-aligned at width_p - 2, the same width as the item
            // quantities below it.
            o.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p - 2, RenriTecConfig.zh("数量"), 8, false, ref rows));
            o.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref rows));

            if (model.goodsTypes.Length > 0)
            {
                for (var i = 0; i < model.goodsTypes[0].goods.Length; i++)
                {
                    header_line = rows;
                    // Quantity shares the item's first row through the header_line copy. The name
                    // wraps within width minus 18 and alone advances rows.
                    o.printInfos.Add(
                        AddPrintInfo.GetRightPrint(point, width_p - 2, " " + model.goodsTypes[0].goods[i].goodsNumber + model.goodsTypes[0].goods[i].goodsUnit,
                            8, false, ref header_line));

                    var p1 = AddPrintInfo.GetLeftPrint(point, width_p - 18, model.goodsTypes[0].goods[i].goodsName, 8, false, ref rows);
                    foreach (var printInfo in p1)
                        o.printInfos.Add(printInfo);
                }
            }
            else
            {
                header_line = rows;
                o.printInfos.Add(AddPrintInfo.GetRightPrint(point, width_p - 2, " " + model.goodsInfo.goodsNumber + model.goodsInfo.goodsUnit, 8, false, ref header_line));

                var p1 = AddPrintInfo.GetLeftPrint(point, width_p - 18, model.goodsInfo.goodsName, 8, false, ref rows);
                foreach (var printInfo in p1)
                    o.printInfos.Add(printInfo);
            }


            o.printInfos.Add(AddPrintInfo.GetLine(point, width_p, "", 8, false, ref rows));
            o.printInfos.Add(new PrintInfo() { printType = PrintType.蜂鸣器 });
            o.printInfos.Add(new PrintInfo() { printType = PrintType.蜂鸣器 });

            // As in the wide layout, each copy gets its own PrintJob but shares the single
            // printInfos list.
            for (; rows_num > 0; rows_num--)
            {
                printJobs.Add(new PrintJob()
                {
                    netPrint = o.netPrint,
                    PrinterName = o.PrinterName,
                    printInfos = o.printInfos
                });
            }

            // Local printing sets the driver page height to the final rows + 20 with the narrowed
            // width.
            if (netPrint == "0")
            {
                PrintDriver.InitPrintSetting(pName, width_p, rows + 20, point.X, point.X);
            }

            return printJobs;
        }
    }
}
