/*
 * Turns receipt data into print jobs and can also hand printing to a separate printer executable.
 * The two PrintModelShow overloads start that executable with command-line arguments and return
 * without waiting for it. ReceiptPrint reads the receipt JSON and picks a template, either the one
 * passed in or a cached one chosen by paper width and order type. It then converts the data with
 * ReceiptDataTrans and fills the template with ImplantationData to get a list of PrintInfo. If the
 * template hides the shop name, it adds that line, then returns one job for each copy requested.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {


        /// <summary>
        /// Control characters (ASCII group, record and unit separators) used as row, column and
        /// value delimiters; ordinary text seldom contains them.
        /// </summary>
        const char ROW_SPLIT = '\u001d';
        const char COL_SPLIT = '\u001e';
        const char VALUE_SPLIT = '\u001f';
        bool isLine = false; //是否为划线
        int tempHeight = 0;//线打印时有移动到线以后的情况，为下一行添加高度记录
        /// <summary>
        /// 打印动态模型
        /// </summary>
        /// <param name="mType"> 1批单 2小票 3标签</param>
        /// <param name="mName"> 1,2,3..区分数据</param>
        /// <param name="ptId">打印id</param>
        public void PrintModelShow(string mType, string mName, string ptId)
        {
            try
            {
                // An empty mName would leave two spaces in the argument string, and ptId could
                // then be read as the second argument; defaulting to "1" keeps each value in its
                // position.
                if (string.IsNullOrEmpty(mName))
                {
                    mName = "1";
                }
                ProcessStartInfo info = new ProcessStartInfo();
                string appFileName = "CashRegisterAppPrinter.exe";
                string filePath = System.AppDomain.CurrentDomain.BaseDirectory;
                // The printer executable is looked up in the application's base directory, not the
                // current working directory.
                string filePath2 = Path.Combine(filePath, appFileName);
                info.FileName = filePath2;
                // The values are joined by single spaces without quoting, so a value that contains
                // a space splits into more than one argument.
                info.Arguments = mType + " " + mName + " " + ptId;
                info.WindowStyle = ProcessWindowStyle.Normal;
                Process.Start(info);
            }
            catch (Exception ex)
            {
                // A bare throw keeps the original stack trace, so failures such as a missing
                // executable reach the caller unchanged.
                throw;
            }
        }
        /// <summary>
        /// 打印动态模型
        /// </summary>
        /// <param name="addInfo">打印参数</param>
        public void PrintModelShow(string addInfo)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo();
                string appFileName = "CashRegisterAppPrinter.exe";
                string filePath = System.AppDomain.CurrentDomain.BaseDirectory;
                string filePath2 = Path.Combine(filePath, appFileName);
                info.FileName = filePath2;
                // addInfo is wrapped in quotes with inner quotes backslash-escaped so it arrives
                // as one argument; for example a"b becomes "a\"b" 0 0, and the two zeros fill the
                // remaining positions.
                info.Arguments = "\"" + addInfo.Replace("\"", "\\\"") + "\" 0 0";
                info.WindowStyle = ProcessWindowStyle.Normal;
                Process.Start(info);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// 小票打印
        /// </summary>
        /// <param name="pName">打印机名称</param>
        /// <param name="netPrint">是否网络打印（"0"为本地打印）</param>
        /// <param name="width_p">打印机宽度（80，58）</param>
        /// <param name="dataStr">打印数据相较于界面传递的数据要多一些（优惠券和储值卡等之类的数据在存储过程中更加合适）</param>
        /// <param name="printCounts">打印份数</param>
        /// <param name="modelStr">打印模板（可空）</param>
        /// <returns></returns>
        public List<PrintJob> ReceiptPrint(string pName, string netPrint, int width_p, string dataStr, int printCounts, string modelStr = "")
        {
            PrintData.ReceiptPrintData printData = JsonConvert.DeserializeObject<PrintData.ReceiptPrintData>(dataStr);
            // A JSON payload of null deserializes to null, and then no jobs are produced.
            if (printData == null) return new List<PrintJob>();
            //如果没传模版就取本地缓存
            string sModelStr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "1" : "2") : modelStr;
            if (printData.orderType == "02")
            {
                //如果没传模版就取本地缓存
                sModelStr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "21" : "20") : modelStr;
            }
            var mModel = JsonConvert.DeserializeObject<PrintModel[]>(sModelStr);
            List<PrintModel> printModelList = (from item in mModel select item).ToList();
            //会员卡余额设置  选项存缓存
            PrintModel printModel = printModelList.FirstOrDefault(x => x.Id == "timesCardInfo");
            if (printModel != null)
            {
                // Caches whether the template shows the times-card section, as "1" or "0", under
                // printTimesCardInfo for other code to read.
                CacheData.setItem("printTimesCardInfo", printModel.Show ? "1" : "0");
            }

            //转换为打印格式的数据
            PrintData.ReceiptPrintDataEx printDataEx = ReceiptDataTrans(printData, width_p, printModelList, "1");
            //模型数据填充
            List<PrintInfo> printInfoList = ImplantationData(printModelList, printDataEx);
            //模型中门店名称未显示时需要补充
            PrintModel printShopNameModel = printModelList.FirstOrDefault(x => x.Id == "shopName");
            // The last filled entry is the anchor, so the added shop-name lines go 4 units below
            // its Y position.
            PrintInfo printInfoLast = printInfoList.LastOrDefault();
            if (printShopNameModel != null && !printShopNameModel.Show && !IsMiritro())
            {

                printInfoList.Add(new PrintInfo()
                {
                    Content = $"门店名称：{printData.shopName}",
                    Id = "shopName",
                    Start = new Point(0, printInfoLast.Start.Y + 4),
                    StartF = new PointF(0, printInfoLast.StartF.Y + 4),
                });
                // The same line is added a second time with IsCmd set, at the same position as the
                // plain entry.
                printInfoList.Add(new PrintInfo()
                {
                    Content = $"门店名称：{printData.shopName}",
                    Id = "shopName",
                    IsCmd = true,
                    Start = new Point(0, printInfoLast.Start.Y + 4),
                    StartF = new PointF(0, printInfoLast.StartF.Y + 4),
                });
            }

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            // Any value other than "0" means network printing.
            printJob.netPrint = netPrint == "0" ? false : true;
            printJob.printInfos = printInfoList;
            printJob.ModelStr = sModelStr;

            // Local printers are set up only when no template was passed, with page height set to
            // the last entry's Y plus 10 (for example 300 gives 310).
            if (!printJob.netPrint && string.IsNullOrEmpty(modelStr)) //本地打印
                PrintDriver.InitPrintSetting(pName, width_p, printJob.printInfos[printJob.printInfos.Count - 1].Start.Y + 10);

            List<PrintJob> printJobList = new List<PrintJob>();
            // The loop uses up printCounts, so a count of zero or less returns an empty list.
            // Every copy points to the same printInfos list, so changing one changes all of them.
            for (; printCounts > 0; printCounts--)
            {
                printJobList.Add(new PrintJob()
                {
                    netPrint = printJob.netPrint,
                    PrinterName = printJob.PrinterName,
                    printInfos = printJob.printInfos,
                    ModelStr = printJob.ModelStr,
                });
            }
            return printJobList;

        }


    }
}
