/*
 * Turns scheduled-order and open-table data into print models, and builds the print job for an
 * open-table slip. OpenTablePrint reads the order JSON and a layout, taken from modelStr or from
 * the cached layout for the paper width. If a buffet time limit is present, it moves that row
 * under the seating-number line and pushes later rows down. It then fills the layout through
 * OpenTableDataTrans and ImplantationData and, for local printers, sets up the page height. Also
 * here: an EAN-13 check-digit helper, a dashed divider builder sized to paper width in mm, and
 * app-type checks cached in static fields after the first config read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CashRegisterApp.PrintModelService.Components.PrintData;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.AppConfig;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {
        /// <summary>
        /// Copies scheduled-order fields into the print model and fills a few derived texts.
        /// guestsNum 0 or less prints as "", a null reserveTables prints "0" tables, reserveOrderNo
        /// above 0 selects "已点餐", and an empty printTm falls back to the current local time.
        /// detailList is set only when there are details; goodsAmt 0 or less prints as "".
        /// </summary>
        public ScheduledOrderDataEx ScheduledDataTrans(ScheduledOrderData data, int width_p, List<PrintModel> printModels)
        {
            var res = new ScheduledOrderDataEx();
            res.shopName = data.shopName;

            res.titleDesc = "预订单";
            res.reserveNo = data.reserveNo;
            res.guestsNum = data.guestsNum > 0 ? data.guestsNum.ToString() : "";
            res.reserveTablesCount = data.reserveTables != null ? data.reserveTables.Length.ToString() : "0";
            res.tableNameText = data.tableNameText;
            res.preOrderDesc = data.reserveOrderNo > 0 ? "已点餐" : "未点餐";
            res.reserveUsr = data.reserveUsr;
            res.createTime = data.createTime;
            res.reserveTime = data.reserveTime;
            res.printTm = string.IsNullOrEmpty(data.printTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : data.printTm;
            res.totalPrice = data.totalPrice;
            res.contactName = data.contactName;
            res.phone = data.phone;
            res.payAmt = data.payAmt;
            res.payType = data.payType;
            res.remark = data.remark;
            res.shopPhone = data.shopPhone;
            res.shopAddress = data.shopAddress;
            //商品信息
            if (data.detailList != null && data.detailList.Length > 0)
            {
                res.detailList = this.GetDetailListPrintList(data.detailList, width_p, printModels, "");
            }
            res.goodsAmt = data.goodsAmt > 0 ? data.goodsAmt.ToString() : "";
            return res;
        }

        /// <summary>
        /// A null deserialization result returns an empty job list. An empty modelStr loads cached
        /// layout "29" for 80 mm paper and "28" for any other width.
        /// </summary>
        public List<PrintJob> OpenTablePrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "")
        {
            MealOpenTableData data = JsonConvert.DeserializeObject<MealOpenTableData>(dataStr);
            if (data == null)
            {
                return new List<PrintJob>();
            }
            //模型
            string modelJSON = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "29" : "28") : modelStr;
            List<PrintModel> models = JsonConvert.DeserializeObject<PrintModel[]>(modelJSON).ToList<PrintModel>();
            if (!string.IsNullOrEmpty(data.buffetTimeLimit))
            {
                var buffetTimeLimitRow = models.FirstOrDefault(x => x.Id == "buffetTimeLimit");
                var seatingNoTitleRow = models.FirstOrDefault(x => x.Id == "seatingNoDesc.title");
                var seatingNoValueRow = models.FirstOrDefault(x => x.Id == "seatingNoDesc");
                // The anchor is the seating-number title row's Y if that row is shown, otherwise
                // the bottom edge (Y + Height) of the shown value row, otherwise -1, which skips
                // the move.
                int baseY = seatingNoTitleRow != null && seatingNoTitleRow.Show ? seatingNoTitleRow.Y : (seatingNoValueRow != null && seatingNoValueRow.Show ? seatingNoValueRow.Y + seatingNoValueRow.Height : -1);
                if (buffetTimeLimitRow != null && buffetTimeLimitRow.Show && baseY >= 0)
                {
                    // Finds the nearest shown row below the anchor, not counting the buffet row
                    // itself; it stays int.MaxValue when nothing shown lies below.
                    int nextShownRowY = int.MaxValue;
                    foreach (var curModel in models)
                    {
                        if (curModel == buffetTimeLimitRow) continue;
                        if (!curModel.Show) continue;
                        if (curModel.Y > baseY && curModel.Y < nextShownRowY)
                        {
                            nextShownRowY = curModel.Y;
                        }
                    }
                    // A buffet row already strictly between the anchor and that next row is left
                    // alone. Otherwise it goes 16 below the anchor and every row at or below the
                    // next shown row moves down 16, hidden rows included. Example: anchor 100,
                    // next row 120, buffet row at 300: buffet becomes 116 and the row at 120
                    // becomes 136.
                    if (!(buffetTimeLimitRow.Y > baseY && buffetTimeLimitRow.Y < nextShownRowY))
                    {
                        buffetTimeLimitRow.Y = baseY + 16;
                        if (nextShownRowY != int.MaxValue)
                        {
                            foreach (var curModel in models)
                            {
                                if (curModel == buffetTimeLimitRow) continue;
                                if (curModel.Y >= nextShownRowY)
                                {
                                    curModel.Y += 16;
                                }
                            }
                        }
                    }
                }
            }
            MealOpenTableDataEx dataEx = OpenTableDataTrans(data, width_p, models);
            List<PrintInfo> printInfos = ImplantationData(models, dataEx);
            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            // Any value other than "0" selects network printing.
            printJob.netPrint = netPrint != "0" ? true : false;
            printJob.printInfos = printInfos;
            printJob.ModelStr = modelJSON;
            // Local printing sizes the page from the last print item's Y plus 10, so printInfos
            // must hold at least one item here.
            if (printJob.netPrint == false) PrintDriver.InitPrintSetting(pName, width_p, printJob.printInfos[printJob.printInfos.Count - 1].Start.Y + 10);
            return new List<PrintJob>() { new PrintJob() { netPrint = printJob.netPrint, PrinterName = printJob.PrinterName, printInfos = printJob.printInfos, ModelStr = printJob.ModelStr } };
        }

        /// <summary>
        /// Copies the open-table fields one to one and sets the fixed title "开台单".
        /// </summary>
        public MealOpenTableDataEx OpenTableDataTrans(MealOpenTableData data, int width_p, List<PrintModel> printModels)
        {
            return new MealOpenTableDataEx()
            {
                shopName = data.shopName,
                cashierId = data.cashierId,
                orderNo = data.orderNo,
                deposit = data.deposit,
                openTm = data.openTm,
                tableNm = data.tableNm,
                tableArea = data.tableArea,
                guestsCount = data.guestsCount,
                title = "开台单",
                printTm = data.printTm,
                seatingNoDesc = data.seatingNoDesc,
                buffetTimeLimit = data.buffetTimeLimit
            };
        }

        /// <summary>
        /// Pads on the right with '0' to 12 characters; longer input keeps its length, and any
        /// non-digit makes Convert.ToInt32 throw. Digits at even 0-based index count once and those
        /// at odd index count three times. The check digit is (10 - sum % 10) % 10. Example: "123"
        /// becomes "123000000000"; even sum 1+3 = 4, odd sum 2, total 3*2 + 4 = 10, so the check
        /// digit is 0 and the result is "1230000000000".
        /// </summary>
        private String FomartBarCodeEAN_13(string orderNo)//补足12位条码
        {
            string paddedNo = orderNo.PadRight(12, '0');
            int oddSum = 0; //奇数之和
            int evenSum = 0;//偶数之和
            for (int i = 0; i < paddedNo.Length; i++)
            {
                if (i % 2 == 0)
                {
                    evenSum += Convert.ToInt32(paddedNo[i].ToString());
                }
                else
                {
                    oddSum += Convert.ToInt32(paddedNo[i].ToString());
                }
            }
            int sum_last = 3 * oddSum + evenSum;
            int sum_end = 10 - sum_last % 10;
            if (sum_end == 10)
            {
                sum_end = 0;
            }
            return paddedNo + sum_end.ToString();
        }

        /// <summary>
        /// width is paper width in mm; the dash count is (width - 8) / 1.5, truncated: 48 for 80
        /// mm, and 32 for 58 mm after the 1 mm reduction. Text length is counted in
        /// Encoding.Default bytes, so one character may take more than one column. Each side gets
        /// (lineLen - textLen) / 2 dashes, and one dash is added when the total falls short.
        /// Example: 80 mm with "ABC" gives 22 + 3 + 22 = 47, so a 48th dash is added. Text longer
        /// than the line gets no dashes.
        /// </summary>
        private string GetLineStr(string cxt, int width)
        {
            if (width == 58)
            {
                width = width - 1;//58纸宽减少1mm打印正常
            }
            int lineLen = (int)((width - 8) / 1.5);
            int textLen = string.IsNullOrEmpty(cxt) ? 0 : Encoding.Default.GetByteCount(cxt);
            string linestr = (getLineByLength((lineLen - textLen) / 2)) + cxt + (getLineByLength((lineLen - textLen) / 2));
            if (Encoding.Default.GetByteCount(linestr) < lineLen)
            {
                linestr += "-";
            }
            return linestr;
        }

        /// <summary>
        /// Returns the given number of dashes; zero or a negative length gives "".
        /// </summary>
        private string getLineByLength(int len)
        {
            int Maxlen = len;
            string linestr = "";
            while (Maxlen > 0)
            {
                linestr += "-";
                Maxlen--;
            }
            return linestr;
        }

        #region oem adaptive
        /// <summary>
        /// Process-wide cache of the two config values, filled at most once by InitAppType.
        /// </summary>
        private static bool appTypeInit = false;
        private static string appType = String.Empty;
        private static string realType = String.Empty;

        /// <summary>
        /// True for appType "92", or for appType "91" when realType is "92".
        /// </summary>
        private static bool IsRetail()
        {
            InitAppType();
            return "92".Equals(appType) || ("91".Equals(appType) && "92".Equals(realType));
        }

        private static bool IsMiritro()
        {
            InitAppType();
            return "91".Equals(appType);
        }

        /// <summary>
        /// Sets the flag before reading, so the config is read once per process and later changes
        /// are not picked up; realType defaults to "" when not configured.
        /// </summary>
        private static void InitAppType()
        {
            if (!appTypeInit)
            {
                appTypeInit = true;
                appType = RenriTecConfig.getSkinConfig("versionType");
                realType = RenriTecConfig.getCustomConfig("realType", "");
            }
        }
        #endregion
    }
}
