/*
 * Builds printer jobs for four receipt layouts: purchase orders, a generic label/value receipt, a
 * shift summary by order source, and wholesale sales. Each builder turns JSON text (or a
 * ready-made object) into one PrintJob whose printInfos list is filled top to bottom by
 * AddPrintInfo helpers. A single int vertical cursor, lineY, is passed by ref through those
 * helpers and advanced by the rows they emit. When netPrint is "0" the local driver is then sized
 * to the final cursor. Two private checks classify the app edition from configuration values read
 * once and cached in static fields.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.FileWatchEvent;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.HtmlMqttNotify.Components;
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Compression;
using PrintData = CashRegisterApp.PrintModelService.Components.PrintData;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public partial class PrintJobsCreate // 打印任务生成器
    {

        /// <summary>
        /// 采购单打印
        /// </summary>
        /// <param name="dataStr">打印需要的数据</param>
        /// <returns></returns>
        public List<PrintJob> purchaseOrderPrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Returns an empty job list instead of throwing when the JSON deserializes to null
            // (for example, the literal text "null").
            PurchaseOrderPrintData printData = JsonConvert.DeserializeObject<PurchaseOrderPrintData>(dataStr);

            if (printData == null)
            {
                return new List<PrintJob>();
            }

            // lineY is the running vertical cursor shared by every helper call; tmpY is a scratch
            // copy so several columns can be drawn on one row without moving lineY.
            int lineY = 1;
            int tmpY = lineY;
            Point startPos = new Point(0, 0);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            // Only the exact string "0" selects the local driver; any other value, null included,
            // marks the job as a network print.
            printJob.netPrint = netPrint == "0" ? false : true;
            printJob.printInfos = new List<PrintInfo>();

            //门店抬头
            printJob.printInfos.AddRange(AddPrintInfo.GetCenterPrintEx(startPos, width_p, printData.shopName, 8, false, ref lineY));
            //小票抬头
            printJob.printInfos.AddRange(AddPrintInfo.GetCenterPrintEx(startPos, width_p, RenriTecConfig.zh("进货单"), 8, false, ref lineY));
            // A separator with empty text, advancing lineY past the title block.
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPos, width_p, "", 8, false, ref lineY));
            //开始打印基本信息
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("申请人：") + printData.cashierId, 8, false, ref lineY)[0]);
            // Only element [0] of the list GetLeftPrint returns is added here, so the job holds
            // just one PrintInfo for this field.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("订单总数：") + printData.orderCount, 8, false, ref lineY)[0]);
            // The received-count row is printed only when the value is non-empty.
            if (!string.IsNullOrEmpty(printData.orderCountEx))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("实收总数：") + printData.orderCountEx, 8, false, ref lineY)[0]);
            }
            
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("预付金额：") + printData.advancePayment, 8, false, ref lineY)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("申请时间：") + printData.applyTm, 8, false, ref lineY)[0]);
            // The completion time appears only for orders that have one, so an open order prints
            // without this row.
            if (!string.IsNullOrEmpty(printData.completeTm))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("完成时间：") + printData.completeTm, 8, false, ref lineY)[0]);
            }
            // The print time comes from the local clock at build time, not from the supplied data.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("打印时间：") + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 8, false, ref lineY)[0]);


            //打印列标题
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPos, width_p, "", 8, false, ref lineY));
            // Each right-aligned header starts from a fresh copy of lineY, so all three share the
            // row where the left-aligned product-name header is printed; only that last call
            // advances lineY.
            tmpY = lineY;
            // The right edge is pulled in by 15 here, while the detail price below uses 19.
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPos, width_p - 15, RenriTecConfig.zh("进货单价"), 8, false, ref tmpY));
            tmpY = lineY;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPos, width_p - 30, RenriTecConfig.zh("实收"), 8, false, ref tmpY));
            tmpY = lineY;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPos, width_p, RenriTecConfig.zh("小计"), 8, false, ref tmpY));
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("商品名称"), 8, false, ref lineY)[0]);
            foreach (var item in printData.list)
            {
                // Wider paper fits order number and supplier on one centered line; on paper 70 or
                // narrower they get two lines.
                if (width_p > 70)
                {
                    printJob.printInfos.AddRange(AddPrintInfo.GetCenterPrintEx(startPos, width_p, RenriTecConfig.zh("单号：")
                               + item.orderNo
                               + RenriTecConfig.zh("/供应商：")
                               + item.mftName, 8, false, ref lineY));
                    // Pulls the cursor back 2 units after the centered line, tightening the gap to
                    // the detail rows.
                    lineY = lineY - 2;
                }
                else
                {
                    printJob.printInfos.AddRange(AddPrintInfo.GetCenterPrintEx(startPos, width_p, RenriTecConfig.zh("单号：")
                               + item.orderNo, 8, false, ref lineY));
                    lineY = lineY - 2;
                    printJob.printInfos.AddRange(AddPrintInfo.GetCenterPrintEx(startPos, width_p, RenriTecConfig.zh("供应商：")
                             + item.mftName, 8, false, ref lineY));
                    lineY = lineY - 2;
                }
                
                // Each detail row prints price, received count and amount right-aligned at the
                // offsets 19, 30 and 0 from the right edge, plus the goods name on the left.
                foreach (var detail in item.detailList)
                {
                    tmpY = lineY;
                    // A throwaway cursor starting at 0 lets the name be measured at the narrow
                    // column width without moving lineY.
                    int nzTmpY = 0;
                    var goodsNameList = AddPrintInfo.GetLeftPrint(startPos, width_p -38, detail.goodsName, 8, false, ref nzTmpY);
                    // If the name needs more than one line in the narrow column, it is printed
                    // full width first and the numbers go on the row after it.
                    if (goodsNameList.Count>1)
                    {
                        var goodsNameListTz = AddPrintInfo.GetLeftPrint(startPos, width_p, detail.goodsName, 8, false, ref lineY);
                        printJob.printInfos.AddRange(goodsNameListTz);
                        tmpY = lineY;
                    }
                    
                    // tmpY equals lineY here in both branches, so the three numbers share one row.
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPos, width_p - 19, detail.incomePrice, 8, false, ref tmpY));
                    tmpY = lineY;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPos, width_p - 30, detail.incomeCount, 8, false, ref tmpY));
                    tmpY = lineY;
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPos, width_p, detail.goodsAmt, 8, false, ref tmpY));
                    // A single-line name is drawn on the same row as the numbers, and this call
                    // advances lineY past that row.
                    if (goodsNameList.Count == 1)
                    {
                        var goodsNameList1 = AddPrintInfo.GetLeftPrint(startPos, width_p - 38, detail.goodsName, 8, false, ref lineY);
                        foreach (var item1 in goodsNameList1)
                        {
                            printJob.printInfos.Add(item1);
                        }
                    }
                    else
                    {
                        // For a wrapped name the numbers were drawn with tmpY only, so lineY is
                        // moved 4 units by hand to clear their row.
                        lineY = lineY + 4;
                    }

                    
                }

                // Pulls the cursor back 2 units before the separator that closes each order block.
                lineY = lineY - 2;
                printJob.printInfos.Add(AddPrintInfo.GetLine(startPos, width_p, "", 8, false, ref lineY));
            }

            //扫尾
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("合计金额：") + printData.orderAmt, 8, false, ref lineY)[0]);
            //备注信息
            if (!string.IsNullOrEmpty(printData.remarks))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("备注：") + printData.remarks, 8, false, ref lineY)[0]);
            }


            // Sets the page length to the content height plus a 20-unit margin; network jobs skip
            // this driver call.
            if (netPrint == "0")
            {
                //必须设置打印机打印机
                PrintDriver.InitPrintSetting(pName, width_p, lineY + 20, startPos.X, startPos.X);
            }

            // The result always holds exactly one job on success.
            return new List<PrintJob>() { printJob };
        }

        /// <summary>
        /// 通用打印接口
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public List<PrintJob> CommonPrint(string pName, string netPrint, int width_p, CommonPrintData data)
        {
            // A null data object yields an empty job list, and no page size is set.
            if (data == null)
            {
                return new List<PrintJob>();
            }

            int lineY = 1;
            Point startPos = new Point(0, 0);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint == "0" ? false : true;
            printJob.printInfos = new List<PrintInfo>();

            //门店抬头
            foreach (var item in AddPrintInfo.GetCenterPrintEx(startPos, width_p, data.shopName, 8, false, ref lineY))
            {
                // Every line of a wrapped shop name is kept.
                printJob.printInfos.Add(item);
            }
            //小票抬头
            printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, data.title, 8, false, ref lineY));

            // Each entry is drawn by type: 1 is a separator line, 2 is a blank centered row, and
            // any other value is a text row.
            foreach(var item in data.datas)
            {
                if (item.type==1)
                {
                    //走明细
                    printJob.printInfos.Add(AddPrintInfo.GetLine(startPos, width_p, "", 8, false, ref lineY));
                }
                else if (item.type == 2)
                {
                    //走空行
                    printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, " ", 8, false, ref lineY));
                }
                else
                {
                    var showTmp = new List<PrintInfo>();

                    string showStr = string.Empty;
                    // With an empty label only the value is printed; otherwise a label "Tax" and
                    // value "3.00" become "Tax：3.00" using a full-width colon.
                    if (string.IsNullOrEmpty(item.label))
                    {
                        showStr = item.value;
                    }
                    else
                    {
                        showStr = item.label + "：" + item.value;
                    }
                    

                    // alignType 0 means left-aligned; any other value, not just one specific code,
                    // centers the text. The font size comes from each entry.
                    if (item.alignType==0)
                    {
                        //左对齐
                        showTmp = AddPrintInfo.GetLeftPrint(startPos, width_p, showStr, item.fontSize, false, ref lineY);
                    }
                    else
                    {
                        showTmp = AddPrintInfo.GetCenterPrintEx(startPos, width_p, showStr, item.fontSize, false, ref lineY);
                    }
                    foreach(var centerItem in showTmp)
                    {
                        printJob.printInfos.Add(centerItem);
                    }

                }
            }


            if (netPrint == "0")
            {
                //必须设置打印机打印机
                PrintDriver.InitPrintSetting(pName, width_p, lineY + 20, startPos.X, startPos.X);
            }

            return new List<PrintJob>() { printJob };
        }

        /// <summary>
        /// 交班订单来源打印
        /// </summary>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public List<PrintJob> shiftOrderSourcePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            // Deserializes into the shift model from the PrintData alias namespace rather than a
            // type in this namespace.
            PrintData.ShiftOrderSourcePrintData printData = JsonConvert.DeserializeObject<PrintData.ShiftOrderSourcePrintData>(dataStr);

            if (printData == null)
            {
                // A null parse result returns no job and leaves the printer settings untouched.
                return new List<PrintJob>();
            }

            // tmpY is reset from lineY before each right-aligned column, for the same reason as in
            // the purchase-order layout.
            int lineY = 1;
            int tmpY = lineY;
            Point startPos = new Point(0, 0);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint == "0" ? false : true;
            printJob.printInfos = new List<PrintInfo>();

            //门店抬头
            foreach (var item in AddPrintInfo.GetCenterPrintEx(startPos, width_p, printData.shopName, 16, false, ref lineY))
            {
                // The shop name is printed at font size 16, larger than the other builders use.
                printJob.printInfos.Add(item);
            }
            //小票抬头
            printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, printData.title, 8, false, ref lineY));

            // A separator between the title and the operator and time fields.
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPos, width_p, "", 8, false, ref lineY));
            //开始打印基本信息
            
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("操作人：") + printData.cashierId, 8, false, ref lineY)[0]);
            // The login and logout times are printed as the preformatted strings supplied in the
            // data.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("开始时间：") + printData.loginTimeStr, 8, false, ref lineY)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("结束时间：") + printData.logoutTimeStr, 8, false, ref lineY)[0]);

            //打印列标题
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPos, width_p, "", 8, false, ref lineY));
            // Columns run right to left: received amount at the right edge, order count 30 units
            // in, and the source name left-aligned within width minus 35.
            tmpY = lineY;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPos, width_p, RenriTecConfig.zh("实收金额"), 8, false, ref tmpY));
            tmpY = lineY;
            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPos, width_p - 30, RenriTecConfig.zh("订单数"), 8, false, ref tmpY));
            tmpY = lineY;
            // Only this left-aligned call advances lineY, ending the header row.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p - 35, RenriTecConfig.zh("订单来源"), 8, false, ref lineY)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPos, width_p, "", 8, false, ref lineY));
            // One row per order source, using the same column layout as the header.
            foreach (var item in printData.datas)
            {
                tmpY = lineY;
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPos, width_p, item.totalReceivedAmt, 8, false, ref tmpY));
                tmpY = lineY;
                // The count is an integer field converted to text, while the amount is printed as
                // supplied.
                printJob.printInfos.Add(AddPrintInfo.GetRightPrint(startPos, width_p - 30, item.totalCount.ToString(), 8, false, ref tmpY));
                tmpY = lineY;
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p - 35, item.channelName, 8, false, ref lineY)[0]);
            }

            // Closing separator before the overall totals, which come from the data and are not
            // summed from the rows.
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPos, width_p, "", 8, false, ref lineY));
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("总单数：") + printData.totalCount.ToString(), 8, false, ref lineY)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("总实收金额：") + printData.totalAmt, 8, false, ref lineY)[0]);
            // Page height is again the final cursor plus a 20-unit margin, for local printing
            // only.
            if (netPrint == "0")
            {
                //必须设置打印机打印机
                PrintDriver.InitPrintSetting(pName, width_p, lineY + 20, startPos.X, startPos.X);
            }

            // A single job is returned to the caller.
            return new List<PrintJob>() { printJob };
        }

        #region 批发单打印
        /// <summary>
        /// Builds a wholesale slip in which each product is printed as a stacked block of labelled
        /// lines rather than in columns.
        /// </summary>
        internal List<PrintJob> wholesalePrint(string pName, string netPrint, int width_p, string dataStr)
        {
            WholesalePrintData pData = JsonConvert.DeserializeObject<WholesalePrintData>(dataStr);

            // A null deserialization returns an empty list before any driver setup.
            if (pData == null)
            {
                return new List<PrintJob>();
            }

            int lineY = 1;
            Point startPos = new Point(0, 0);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint == "0" ? false : true;
            printJob.printInfos = new List<PrintInfo>();


            //门店抬头
            foreach (var item in AddPrintInfo.GetCenterPrintEx(startPos, width_p, pData.shopName, 10, false, ref lineY))
            {
                printJob.printInfos.Add(item);
            }

            // The title is drawn through GetCenterLine, with 42 passed alongside the width.
            printJob.printInfos.Add(AddPrintInfo.GetCenterLine(startPos, width_p, 42, RenriTecConfig.zh("批发销售单打印"), 10, false, ref lineY));
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPos, width_p, "", 8, false, ref lineY));

            //开始打印基本信息
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("业务单号：") + pData.orderNo, 8, false, ref lineY)[0]);
            // Customer name, phone and address rows are skipped when empty.
            if (!string.IsNullOrEmpty(pData.custName))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("客户：") + pData.custName, 8, false, ref lineY)[0]);
            }
            if (!string.IsNullOrEmpty(pData.custMobile))
            {
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("客户电话：") + pData.custMobile, 8, false, ref lineY)[0]);
            }
            if (!string.IsNullOrEmpty(pData.custAddress))
            {
                // Address and remark keep every line GetLeftPrint returns, unlike the single-line
                // fields that take only [0].
                printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("客户地址：") + pData.custAddress, 8, false, ref lineY));
            }

            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("订单时间：") + pData.orderDate, 8, false, ref lineY)[0]);
            if (!string.IsNullOrEmpty(pData.remark))
            {
                printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("备注：") + pData.remark, 8, false, ref lineY));
            }
            // The printed order total is the number of detail entries, not a quantity sum.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("订单总数：") + pData.detailList.Count.ToString(), 8, false, ref lineY)[0]);
            //打印列标题
            printJob.printInfos.Add(AddPrintInfo.GetLine(startPos, width_p, RenriTecConfig.zh("批发商品"), 8, false, ref lineY));

            // Each detail emits barcode, name, quantity, unit price and subtotal lines, then a
            // separator.
            foreach (var item in pData.detailList)
            {
                printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("条码：") + item.barCode, 8, false, ref lineY));
                printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("商品名称：") + item.goodsName, 8, false, ref lineY));
                printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("数量：") + item.cfmCount, 8, false, ref lineY));
                printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("单价：") + item.wholesalePrice, 8, false, ref lineY));
                printJob.printInfos.AddRange(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("小计：") + item.goodsAmt, 8, false, ref lineY));
                printJob.printInfos.Add(AddPrintInfo.GetLine(startPos, width_p, "", 8, false, ref lineY));
            }
            // Order, paid and free amounts are printed as supplied, without being checked against
            // the detail subtotals.
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("订单金额：") + pData.orderAmt, 8, false, ref lineY)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("已付金额：") + pData.paidAmt, 8, false, ref lineY)[0]);
            printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(startPos, width_p, RenriTecConfig.zh("免付金额：") + pData.freeAmt, 8, false, ref lineY)[0]);

            // Two consecutive cut-paper entries end the job.
            printJob.printInfos.Add(new PrintInfo()
            {
                printType = PrintType.CutPaper
            });
            printJob.printInfos.Add(new PrintInfo()
            {
                printType = PrintType.CutPaper
            });
            // Unlike the other builders, this one passes startPos.Y as the last argument; both
            // coordinates are 0 here.
            if (netPrint == "0")
            {
                //必须设置打印机打印机
                PrintDriver.InitPrintSetting(pName, width_p, lineY + 20, startPos.X, startPos.Y);
            }

            return new List<PrintJob>() { printJob };
        }
        #endregion

        /// <summary>
        /// True when the edition is "92", or when it is "91" and the custom realType is "92".
        /// </summary>
        private static bool IsRetail()
        {
            InitAppType();

            return "92".Equals(appType) || ("91".Equals(appType) && "92".Equals(realType));
        }

        /// <summary>
        /// True only for the "91" edition, whatever realType holds.
        /// </summary>
        private static bool IsMiritro()
        {
            InitAppType();

            return "91".Equals(appType);
        }

        /// <summary>
        /// The flag and both cached values are static, so they are shared by every PrintJobsCreate
        /// instance for the life of the process.
        /// </summary>
        private static bool appTypeInit = false;
        private static string appType = string.Empty;
        private static string realType = string.Empty;

        private static void InitAppType()
        {
            // The flag is set before the config reads, so configuration is read at most once;
            // changes made later are not seen by IsRetail or IsMiritro.
            if (!appTypeInit)
            {
                appTypeInit = true;
                appType = RenriTecConfig.getSkinConfig("versionType");
                // realType falls back to an empty string when the custom setting is absent.
                realType = RenriTecConfig.getCustomConfig("realType", "");
            }
        }
    }
}
