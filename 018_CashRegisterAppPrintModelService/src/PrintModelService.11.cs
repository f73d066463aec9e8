/*
 * Builds cloud-print jobs for four receipt types: deposit, invoice, reservation and table opening.
 * Each entry method parses the order JSON, loads a layout template (modelStr if given, else a
 * cached template whose key depends on whether width_p is 80), and may shift template items to fit
 * an optional field. It then maps the order onto a flat data object, passes template and data to
 * ImplantationData, and wraps the result in one PrintJob. For a local test print it also calls
 * PrintDriver.InitPrintSetting with a paper height taken from the last laid-out item. The rest are
 * helpers: an EAN-13 check digit, a centred dashed line, and app-type flags that are read from
 * config once and cached in static fields.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CashRegisterApp.PrintModelService.Components.PrintData;
namespace CashRegisterApp.PrintModelService.Components
{
    /// <summary>
    /// 云打印 小票模版生成
    /// </summary>
    public partial class PrintModelService
    {
        #region 1.1预订金
        /// <summary>
        /// 预订金打印
        /// </summary>
        /// <param name="pName">打印机名称</param>
        /// <param name="netPrint">打印机类型</param>
        /// <param name="width_p">打印机宽度</param>
        /// <param name="dataStr">数据</param>
        public List<PrintJob> DepositPrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "")
        {
            // An empty list is the result when the payload deserializes to null, for example when
            // dataStr is the JSON literal null.
            List<PrintJob> printJobList = new List<PrintJob>();
            MealOpenTableData data = JsonConvert.DeserializeObject<MealOpenTableData>(dataStr);
            if (data == null) { return printJobList; }
            //小票模板数组
            List<PrintModel> printModels = JsonConvert.DeserializeObject<PrintModel[]>(string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "18" : "19") : modelStr).ToList();
            //押金退款与产品逻辑保持一致，如果是退款的就将相应的内容改成退款相关
            if (!string.IsNullOrEmpty(data.buffetTimeLimit))
            {
                // FirstOrDefault gives null when no template item has the Id, and each use below
                // checks for that.
                var buffetTimeLimitModel = printModels.FirstOrDefault(x => x.Id == "buffetTimeLimit");
                var printTmModel = printModels.FirstOrDefault(x => x.Id == "printTm");
                // The buffet item is moved only when it exists and is shown, and only if the
                // printTm item exists as the lower bound.
                if (buffetTimeLimitModel != null && buffetTimeLimitModel.Show && printTmModel != null)
                {
                    var seatingNoTitleModel = printModels.FirstOrDefault(x => x.Id == "seatingNoDesc.title");
                    var seatingNoDescModel = printModels.FirstOrDefault(x => x.Id == "seatingNoDesc");
                    // The upper bound is the top Y of the shown seating title, else the bottom of
                    // the shown seating text (Y + Height, e.g. 200 + 24 = 224), else 16 above
                    // printTm.
                    var seatingNoBottom = (seatingNoTitleModel != null && seatingNoTitleModel.Show) ? seatingNoTitleModel.Y
                        : (seatingNoDescModel != null && seatingNoDescModel.Show) ? seatingNoDescModel.Y + seatingNoDescModel.Height : printTmModel.Y - 16;

                    // The item is left in place when it already lies below the seating block,
                    // above printTm, and before printTm in list order.
                    if (!(buffetTimeLimitModel.Y > seatingNoBottom && buffetTimeLimitModel.Y < printTmModel.Y && printModels.IndexOf(buffetTimeLimitModel) < printModels.IndexOf(printTmModel)))
                    {
                        // It is placed 16 below the bound, e.g. 224 + 16 = 240.
                        buffetTimeLimitModel.Y = seatingNoBottom + 16;
                        // printTm.Y is saved first because the loop below also shifts the printTm
                        // item.
                        int buff = printTmModel.Y;
                        foreach (var item in printModels)
                        {
                            // Every other item at or below the old printTm position moves down 16,
                            // hidden ones included, to make room for the inserted line.
                            if (item != buffetTimeLimitModel && item.Y >= buff)
                            {
                                item.Y += 16;
                            }
                        }
                        // It is removed before IndexOf runs, so the insert lands directly before
                        // printTm and list order matches vertical order.
                        printModels.Remove(buffetTimeLimitModel);
                        printModels.Insert(printModels.IndexOf(printTmModel), buffetTimeLimitModel);
                    }
                }
            }
            // When refundTm is set, the deposit and payment labels are reworded for a refund. Both
            // Context and ShowTxt are changed, so the text changes whichever of the two the
            // template uses.
            if (!string.IsNullOrEmpty(data.refundTm))
            {
                var depositModel = printModels.FirstOrDefault(x => x.Id == "deposit");
                if (depositModel != null && !string.IsNullOrEmpty(depositModel.Context))
                {
                    depositModel.Context = depositModel.Context.Replace(RenriTecConfig.zh("押金金额"), RenriTecConfig.zh("退款金额"));
                }
                if (depositModel != null && !string.IsNullOrEmpty(depositModel.ShowTxt))
                {
                    depositModel.ShowTxt = depositModel.ShowTxt.Replace(RenriTecConfig.zh("押金金额"), RenriTecConfig.zh("退款金额"));
                }

                // Only the payList.line header item is reworded, not the payment rows.
                var payList = printModels.FirstOrDefault(x => x.Id == "payList.line");
                if (payList != null)
                {
                    if (!string.IsNullOrEmpty(payList.Context))
                    {
                        payList.Context = payList.Context.Replace(RenriTecConfig.zh("支付方式"), RenriTecConfig.zh("退款方式"));
                    }
                    if (!string.IsNullOrEmpty(payList.ShowTxt))
                    {
                        payList.ShowTxt = payList.ShowTxt.Replace(RenriTecConfig.zh("支付方式"), RenriTecConfig.zh("退款方式"));
                    }
                }
            }

            // Layout changes are finished at this point, so the mapping and ImplantationData see
            // the final template.
            MealOpenTableDataEx modelData = this.DepositPrintDataTrans(data, width_p, printModels);
            var goodsInfo = ImplantationData(printModels, modelData);
            PrintJob jobExport = new PrintJob();
            jobExport.PrinterName = pName;
            // Any value other than "0" counts as a network printer.
            jobExport.netPrint = netPrint == "0" ? false : true;
            jobExport.printInfos = goodsInfo;
            // ModelStr is the adjusted template serialized again, so it reflects the buffet and
            // refund changes made above.
            jobExport.ModelStr = JsonConvert.SerializeObject(printModels);
            printJobList.Add(new PrintJob
            {
                netPrint = jobExport.netPrint,
                PrinterName = jobExport.PrinterName,
                printInfos = jobExport.printInfos,
                ModelStr = jobExport.ModelStr
            });
            //表示是打印测试
            if (netPrint == "0" && string.IsNullOrEmpty(modelStr))
            {
                // This runs only for a local print with the cached template. Paper height is the
                // last printInfo's Y plus 10, so at least one printInfo must exist.
                PrintDriver.InitPrintSetting(pName, width_p, jobExport.printInfos[jobExport.printInfos.Count - 1].Start.Y + 10);
            }

            return printJobList;
        }

        public MealOpenTableDataEx DepositPrintDataTrans(MealOpenTableData data, int width_p, List<PrintModel> printModels)
        {
            MealOpenTableDataEx dataEx = new MealOpenTableDataEx();
            dataEx.shopName = data.shopName;
            // A missing title gets the default deposit title, and a non-empty rePrint appends the
            // reprint suffix.
            dataEx.title = string.IsNullOrEmpty(data.title) ? RenriTecConfig.zh("押金支付凭证-客户单") : data.title;
            if (!string.IsNullOrEmpty(data.rePrint))
            {
                dataEx.title += RenriTecConfig.zh("（补打）");
            }

            // A tableNm that starts with the pre-order prefix is treated as a pre-order number
            // rather than a table name.
            bool isPreOrder = !string.IsNullOrEmpty(data.tableNm) ? data.tableNm.StartsWith(RenriTecConfig.zh("预订单号")) : false;
            if (isPreOrder)
            {
                // The prefix and any full-width or ASCII colon are stripped, e.g. prefix + "：123"
                // becomes "123". In that case tableNm stays unset.
                dataEx.preOrderNo = data.tableNm.Replace(RenriTecConfig.zh("预订单号"), "").Replace("：", "").Replace(":", "");
            }
            if (!isPreOrder)
            {
                dataEx.tableNm = data.tableNm;
            }
            dataEx.tableArea = data.tableArea;
            dataEx.guestsCount = data.guestsCount;
            dataEx.orderNo = data.orderNo;
            // An empty order number is replaced by the offline-payment text so the field never
            // prints blank.
            if (string.IsNullOrEmpty(data.orderNo))
            {
                dataEx.orderNo = RenriTecConfig.zh("无(线下收款)");
            }
            dataEx.cashierId = data.cashierId;
            dataEx.openTm = data.openTm;
            // The time window is built only when openTmEx is set and diningTime is positive. For
            // example, 18:30 plus 90 minutes gives "18:30-20:00". DateTime.Parse throws if
            // openTmEx cannot be parsed.
            if (!string.IsNullOrEmpty(data.openTmEx) && (data.diningTime > 0))
            {
                var start = DateTime.Parse(data.openTmEx);
                var end = start.AddMinutes(data.diningTime);
                dataEx.diningTime = start.ToString("HH:mm") + "-" + end.ToString("HH:mm");
            }
            dataEx.userName = data.userName;
            dataEx.phone = data.phone;
            dataEx.depositType = data.depositType;
            dataEx.depositRemarks = data.depositRemarks;
            dataEx.seatingNoDesc = data.seatingNoDesc;
            dataEx.deposit = data.deposit;
            // An empty printTm defaults to the current local time.
            dataEx.printTm = string.IsNullOrEmpty(data.printTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : data.printTm;
            dataEx.refundTm = data.refundTm;
            dataEx.buffetTimeLimit = data.buffetTimeLimit;
            // With no payments, a single entry is made from deposit and depositType. This changes
            // the caller's object, and payList must not be null.
            if (!data.payList.Any())
            {
                data.payList.Add(new PayItem
                {
                    payAmt = data.deposit,
                    payName = data.depositType
                });
            }
            dataEx.payList = "";
            foreach (var item in data.payList)
            {
                dataEx.payList += "payList.payName" + '\u001F' + item.payName + "\u001E";
                dataEx.payList += "payList.payAmt" + '\u001F' + item.payAmt + '\u001E';
                dataEx.payList += '\u001D';
            }
            return dataEx;
        }
        #endregion

        #region 1.2开票单
        /// <summary>
        /// 开票单打印
        /// </summary>
        public List<PrintJob> DrawInvoicePrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "")
        {
            // Same pipeline as the deposit receipt, with no layout adjustment. The template key
            // again depends only on whether width_p is 80.
            List<PrintJob> printJobList = new List<PrintJob>();
            var data = JsonConvert.DeserializeObject<DrawInvoicePrintData>(dataStr);
            if (data == null) { return printJobList; }
            List<PrintModel> printModels = JsonConvert.DeserializeObject<PrintModel[]>(string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "25" : "24") : modelStr).ToList();
            var modelData = DrawInvoicePrintDataTrans(data, width_p, printModels);
            var goodsInfo = ImplantationData(printModels, modelData);
            PrintJob jobExport = new PrintJob();
            jobExport.PrinterName = pName;
            jobExport.netPrint = netPrint == "0" ? false : true;
            jobExport.printInfos = goodsInfo;
            // As with the deposit, the serialized template is returned, which here is unchanged.
            jobExport.ModelStr = JsonConvert.SerializeObject(printModels);
            printJobList.Add(new PrintJob
            {
                netPrint = jobExport.netPrint,
                PrinterName = jobExport.PrinterName,
                printInfos = jobExport.printInfos,
                ModelStr = jobExport.ModelStr
            });
            //表示是打印测试
            if (netPrint == "0" && string.IsNullOrEmpty(modelStr))
            {
                // Same test-print rule: a local printer with no modelStr supplied.
                PrintDriver.InitPrintSetting(pName, width_p, jobExport.printInfos[jobExport.printInfos.Count - 1].Start.Y + 10);
            }

            return printJobList;
        }

        public DrawInvoicePrintData DrawInvoicePrintDataTrans(DrawInvoicePrintData data, int width_p, List<PrintModel> printModels)
        {
            // The incoming object is overwritten in place and returned. Title and print time are
            // always replaced, and width_p and printModels are not used.
            data.title = RenriTecConfig.zh("开票单");
            data.printTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return data;
        }
        #endregion

        #region 1.3预约单  跟预订金排版基本一致
        /// <summary>
        /// 预约单打印
        /// </summary>
        public List<PrintJob> ScheduledPrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "")
        {
            var data = JsonConvert.DeserializeObject<ScheduledOrderData>(dataStr);
            // Null data gives an empty job list, as in the other entry points.
            if (data == null) return new List<PrintJob>();
            var mstr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "27" : "26") : modelStr;
            var printModels = JsonConvert.DeserializeObject<PrintModel[]>(mstr).ToList();
            var modelData = ScheduledDataTrans(data, width_p, printModels);
            var goodsInfo = ImplantationData(printModels, modelData);
            PrintJob jobExport = new PrintJob();
            jobExport.PrinterName = pName;
            jobExport.netPrint = netPrint == "0" ? false : true;
            jobExport.printInfos = goodsInfo;
            // The raw template string is stored rather than a re-serialized list.
            jobExport.ModelStr = mstr;

            //表示是打印测试
            if (!jobExport.netPrint)
            {
                PrintDriver.InitPrintSetting(pName, width_p, jobExport.printInfos[jobExport.printInfos.Count - 1].Start.Y + 10);
            }
            return new List<PrintJob>
                {
                    new PrintJob
                    {
                        netPrint = jobExport.netPrint,
                        PrinterName = jobExport.PrinterName,
                        printInfos = jobExport.printInfos,
                        ModelStr = jobExport.ModelStr
                    }
                };
        }

        public ScheduledOrderDataEx ScheduledDataTrans(ScheduledOrderData data, int width_p, List<PrintModel> printModels)
        {
            ScheduledOrderDataEx dataEx = new ScheduledOrderDataEx();
            dataEx.shopName = data.shopName;
            dataEx.titleDesc = RenriTecConfig.zh("预订单");
            dataEx.reserveNo = data.reserveNo;
            // Zero or negative guest counts print blank rather than "0".
            dataEx.guestsNum = data.guestsNum > 0 ? data.guestsNum.ToString() : "";
            // With no reserveTables array the count prints "0".
            dataEx.reserveTablesCount = data.reserveTables != null ? data.reserveTables.Length.ToString() : "0";
            dataEx.tableNameText = data.tableNameText;
            // A positive reserveOrderNo means dishes were already ordered, which selects the
            // ordered label.
            dataEx.preOrderDesc = data.reserveOrderNo > 0 ? RenriTecConfig.zh("已点餐") : RenriTecConfig.zh("未点餐");
            dataEx.reserveUsr = data.reserveUsr;
            dataEx.createTime = data.createTime;
            dataEx.reserveTime = data.reserveTime;
            dataEx.printTm = string.IsNullOrEmpty(data.printTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : data.printTm;
            dataEx.totalPrice = data.totalPrice;
            dataEx.contactName = data.contactName;
            dataEx.phone = data.phone;
            dataEx.payAmt = data.payAmt;
            dataEx.payType = data.payType;
            dataEx.remark = data.remark;
            dataEx.shopPhone = data.shopPhone;
            dataEx.shopAddress = data.shopAddress;
            // Lines are formatted only when present. Otherwise dataEx.detailList keeps its default
            // value.
            if (data.detailList != null && data.detailList.Length > 0)
            {
                dataEx.detailList = GetDetailListPrintList(data.detailList, width_p, printModels, "");
            }
            // A goods amount of zero or less prints blank.
            dataEx.goodsAmt = data.goodsAmt > 0 ? data.goodsAmt.ToString() : "";
            return dataEx;
        }
        #endregion

        #region 1.4开台单
        /// <summary>
        /// 开台单打印
        /// </summary>
        public List<PrintJob> OpenTablePrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "")
        {
            var data = JsonConvert.DeserializeObject<MealOpenTableData>(dataStr);
            if (data == null) return new List<PrintJob>();
            var mstr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "29" : "28") : modelStr;
            var printModels = JsonConvert.DeserializeObject<PrintModel[]>(mstr).ToList();
            // Open-table variant of the buffet repositioning. Here the lower bound is the nearest
            // shown item below the seating block rather than printTm, and list order is not
            // changed.
            if (!string.IsNullOrEmpty(data.buffetTimeLimit))
            {
                var buffetTimeLimitModel = printModels.FirstOrDefault(x => x.Id == "buffetTimeLimit");
                var seatingNoTitleModel = printModels.FirstOrDefault(x => x.Id == "seatingNoDesc.title");
                var seatingNoDescModel = printModels.FirstOrDefault(x => x.Id == "seatingNoDesc");
                // -1 marks that neither seating item is shown, and the check below then skips the
                // move.
                var seatingNoBottom = (seatingNoTitleModel != null && seatingNoTitleModel.Show) ? seatingNoTitleModel.Y
                    : (seatingNoDescModel != null && seatingNoDescModel.Show) ? seatingNoDescModel.Y + seatingNoDescModel.Height : -1;
                if (buffetTimeLimitModel != null && buffetTimeLimitModel.Show && seatingNoBottom >= 0)
                {
                    // Min ends as the smallest Y among shown items below the seating block, or
                    // int.MaxValue if there is none.
                    var Min = int.MaxValue;
                    foreach (var item in printModels)
                    {
                        if (item != buffetTimeLimitModel && item.Show && item.Y > seatingNoBottom && item.Y < Min)
                        {
                            Min = item.Y;
                        }
                    }
                    // If the buffet line is not already in the gap, it goes 16 below the bound.
                    // Only when a following item exists are all items at or below Min shifted 16,
                    // hidden ones included. Example: bound 224, next item at 240 gives buffet 240
                    // and that item 256.
                    if (!(buffetTimeLimitModel.Y > seatingNoBottom && buffetTimeLimitModel.Y < Min))
                    {
                        buffetTimeLimitModel.Y = seatingNoBottom + 16;
                        if (Min != int.MaxValue)
                        {
                            foreach (var item in printModels)
                            {
                                if (item != buffetTimeLimitModel && item.Y >= Min)
                                {
                                    item.Y += 16;
                                }
                            }
                        }
                    }
                }
            }
            MealOpenTableDataEx modelData = this.OpenTableDataTrans(data, width_p, printModels);
            var goodsInfo = ImplantationData(printModels, modelData);
            PrintJob jobExport = new PrintJob();
            jobExport.PrinterName = pName;
            jobExport.netPrint = netPrint == "0" ? false : true;
            jobExport.printInfos = goodsInfo;
            // The raw template string is stored, so the Y shifts above are not in ModelStr.
            jobExport.ModelStr = mstr;

            //表示是打印测试
            if (!jobExport.netPrint)
            {
                // Same rule as the reservation receipt: any local print sets the paper height.
                PrintDriver.InitPrintSetting(pName, width_p, jobExport.printInfos[jobExport.printInfos.Count - 1].Start.Y + 10);
            }
            return new List<PrintJob>
                {
                    new PrintJob
                    {
                        netPrint = jobExport.netPrint,
                        PrinterName = jobExport.PrinterName,
                        printInfos = jobExport.printInfos,
                        ModelStr = jobExport.ModelStr
                    }
                };
        }
        /// <summary>
        /// Plain field copy with a fixed title. printTm is passed through as given, with no
        /// fallback to the current time.
        /// </summary>
        public MealOpenTableDataEx OpenTableDataTrans(MealOpenTableData data, int width_p, List<PrintModel> printModels)
        {
            return new MealOpenTableDataEx
            {
                shopName = data.shopName,
                cashierId = data.cashierId,
                orderNo = data.orderNo,
                deposit = data.deposit,
                openTm = data.openTm,
                tableNm = data.tableNm,
                tableArea = data.tableArea,
                guestsCount = data.guestsCount,
                title = RenriTecConfig.zh("开台单"),
                printTm = data.printTm,
                seatingNoDesc = data.seatingNoDesc,
                buffetTimeLimit = data.buffetTimeLimit
            };
        }
        #endregion


        #region 生成条码防止ean13乱码解释
        /// <summary>
        /// 生成条码防止ean13乱码解释
        /// </summary>
        private string FomartBarCodeEAN_13(string orderNo)
        {
            // Input shorter than 12 is right-padded with '0'. Longer input keeps its length and
            // every character is summed. A non-digit character makes Convert.ToInt32 throw.
            string result = orderNo.PadRight(12, '0');
            int oddtotal, eventotal, total, checknum;
            oddtotal = 0;
            eventotal = 0;
            // Characters at even indexes get weight 1 and those at odd indexes weight 3, the
            // EAN-13 weighting. For "400638133393" the even positions sum to 20 and the odd ones
            // to 23, so total = 20 + 69 = 89.
            for (int i = 0; i < result.Length; i++)
            {
                if (i % 2 == 0)
                {
                    eventotal += Convert.ToInt32(result[i].ToString());
                }
                else
                {
                    oddtotal += Convert.ToInt32(result[i].ToString());
                }
            }
            total = eventotal + oddtotal * 3;
            // The check digit is 10 minus the last digit of total, so 89 gives 1 and
            // "4006381333931". A total ending in 0 would give 10, which is mapped to 0.
            checknum = 10 - total % 10;
            if (checknum == 10)
                checknum = 0; return result + checknum.ToString();
        }
        #endregion


        #region 通用
        /// <summary>
        /// 行
        /// </summary>
        private string GetLineStr(string cxt, int width)
        {
            // 58 is lowered to 57 before the width is turned into a target length.
            if (width == 58)
                width -= 1;
            // The target length is (width - 8) / 1.5, truncated: 48 for width 80 and 32 for width
            // 58.
            int number = (int)((width - 8) / 1.5);
            // Length is counted in bytes of Encoding.Default, so multi-byte characters take more
            // room than ASCII.
            int len = string.IsNullOrEmpty(cxt) ? 0 : System.Text.Encoding.Default.GetByteCount(cxt);
            // Equal runs of dashes go on each side. If the text is longer than the target, the
            // count is negative and yields no dashes.
            string str = getLineByLength((number - len) / 2) + cxt + getLineByLength((number - len) / 2);
            // Integer halving can lose one character, so one dash is added. For width 80, "ABC"
            // gives 22 + 3 + 22 = 47, then 48.
            if (System.Text.Encoding.Default.GetByteCount(str) < number)
                str += "-";
            return str;
        }

        /// <summary>
        /// 生成行
        /// </summary>
        private string getLineByLength(int len)
        {
            // Returns len dashes, or an empty string for zero or a negative len.
            int i = len;
            string lineStr = "";
            while (i > 0)
            {
                lineStr += "-";
                i--;
            }
            return lineStr;
        }
        #region 是否零售模式
        /// <summary>
        /// Static, so the flags are shared by every instance and config is read only once per
        /// process.
        /// </summary>
        private static bool appTypeInit = false;
        private static string appType = string.Empty;
        private static string realType = string.Empty;
        private static bool IsRetail()
        {
            InitAppType();
            // True when versionType is "92", or when it is "91" and realType is "92".
            return ("92".Equals(appType)) || ("91".Equals(appType) && "92".Equals(realType)); 
        }

        private static bool IsMiritro()
        {
            InitAppType();
            return ("91".Equals(appType));
        }

        private static void InitAppType()
        {
            if (!appTypeInit)
            {
                // The flag is set before the reads, so later config changes are not picked up.
                appTypeInit = true;
                appType = RenriTecConfig.getSkinConfig("versionType");
                realType = RenriTecConfig.getCustomConfig("realType");
            }
        }
        #endregion
        #endregion
    }
}
