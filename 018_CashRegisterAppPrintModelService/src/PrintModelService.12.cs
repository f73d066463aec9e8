/*
 * Turns receipt JSON into a list of print jobs, one per copy, and starts a separate printer
 * program for template printing. ReceiptPrint deserializes the data and picks a template by paper
 * width and order type unless a template is passed in. It then converts the data with
 * ReceiptDataTrans and fills the template with ImplantationData. It may add shop-name lines and
 * set up the local printer before copying the job. The PrintModelShow overloads only launch
 * CashRegisterAppPrinter.exe from the app's base directory and do not wait for it to finish.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System;

using Newtonsoft.Json;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.PrintModelService.Components.PrintData;

namespace CashRegisterApp.PrintModelService.Components
{
    /// <summary>
    /// 打印
    /// </summary>
    public partial class PrintModelService
    {
        //行
        private const char ROW_SPLIT = '\x001d';
        //列
        private const char COL_SPLIT = '\x001e';
        //值
        private const char VALUE_SPLIT = '\x001f';

        private bool isLine;
        private int tempHeight;

        /// <summary>
        /// 打印模板
        /// 静态打印
        /// </summary>
        /// <param name="mType"></param>
        /// <param name="mName"></param>
        public void PrintModelShow(string mType, string mName, string ptId)
        {
            try
            {
                if (string.IsNullOrEmpty(mName))
                {
                    // An empty or null template name falls back to "1" before it is passed to the
                    // printer program.
                    mName = "1";
                }

                ProcessStartInfo pInfo = new ProcessStartInfo();
                string ExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"CashRegisterAppPrinter.exe");
                pInfo.FileName = ExePath;
                pInfo.Arguments = mType + " " + mName + " " + ptId;
                pInfo.WindowStyle = ProcessWindowStyle.Normal;
                // Process.Start returns as soon as the process is launched, so printing goes on in
                // that process after this method returns.
                Process.Start(pInfo);
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace, so callers see any launch
                // failure, such as a missing exe.
                throw;
            }
        }

        public void PrintModelShow(string addInfo)
        {
            try
            {
                ProcessStartInfo pInfo = new ProcessStartInfo();
                string ExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"CashRegisterAppPrinter.exe");
                pInfo.FileName = ExePath;
                // Quoting addInfo and backslash-escaping its inner quotes keeps it one argument
                // even if it holds spaces; "0 0" then fills the next two argument positions.
                pInfo.Arguments = "\"" + addInfo.Replace("\"", "\\\"") + "\" 0 0";
                pInfo.WindowStyle = ProcessWindowStyle.Normal;
                Process.Start(pInfo);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 销售打印
        /// </summary>
        /// <param name="pName">打印机名称</param>
        /// <param name="netPrint">是否网络打印，"0"为本地打印</param>
        /// <param name="width_p">纸张宽度</param>
        /// <param name="dataStr">票据json数据</param>
        /// <param name="printCounts">打印联次数</param>
        /// <param name="modelStr">模板json，为空时按纸张宽度取模板</param>
        public List<PrintJob> ReceiptPrint(string pName, string netPrint, int width_p, string dataStr, int printCounts, string modelStr ="")
        {
            ReceiptPrintData dataObj = JsonConvert.DeserializeObject<ReceiptPrintData>(dataStr);
            // A null result, for example from the JSON literal "null", yields an empty job list
            // instead of an exception.
            if (dataObj == null)
            {
                return new List<PrintJob>();
            }

            // An 80 mm width selects cached template "1" and any other width selects "2"; a
            // non-empty modelStr always wins over both.
            string ModelStr = String.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "1" : "2") : modelStr;
            if (dataObj.orderType == "02")
            {
                // Order type "02" switches to the delivery-note templates, "21" for 80 mm and "20"
                // otherwise, still unless modelStr is given.
                ModelStr = String.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "21" : "20") : modelStr;//取配货单模板
            }

            //读取Model
            List<PrintModel> listModel = JsonConvert.DeserializeObject<PrintModel[]>(ModelStr).ToList();

            //====== 是否打印次卡信息， 记录当前状态，供桌面程序从数据库中取
            PrintModel timesCardInfoPrintModel = listModel.FirstOrDefault(x => x.Id == "timesCardInfo");
            if (timesCardInfoPrintModel != null)
            {
                // This cache entry is written only when the template has a timesCardInfo item;
                // otherwise the earlier stored value stays.
                CacheData.setItem("printTimesCardInfo", timesCardInfoPrintModel.Show ? "1" : "0");
            }

            //处理Data数据
            ReceiptPrintDataEx dataObjEx = ReceiptDataTrans(dataObj, width_p, listModel, "1");

            //替换Model的值
            List<PrintInfo> printInfos = ImplantationData(listModel, dataObjEx);

            PrintModel shopName = listModel.FirstOrDefault(x => x.Id == "shopName");
            PrintInfo endPrintInfo = printInfos.LastOrDefault();
            // The shop name is added at the bottom only when the template hides its own shopName
            // item and IsMxipos() is false.
            if (shopName != null && !shopName.Show && !IsMxipos())
            {
                //门店信息放在门店模板时，打印在banma底下， 放在小票底部，需要打印出来
                //字体要求加粗， 此处加宽不太适合，加长一点
                printInfos.Add(new PrintInfo() { Content = RenriTecConfig.zh("门店名称：") + dataObj.shopName, Id = "shopName", Start = new Point(0, endPrintInfo.Start.Y + 4), StartF = new PointF(0, endPrintInfo.StartF.Y + 4) });
                // This is the same text again with IsCmd set, so both entries sit 4 units below
                // the start of the last item.
                printInfos.Add(new PrintInfo() { Content = RenriTecConfig.zh("门店名称：") + dataObj.shopName, Id = "shopName", IsCmd = true, Start = new Point(0, endPrintInfo.Start.Y + 4), StartF = new PointF(0, endPrintInfo.StartF.Y + 4) });
            }

            PrintJob printTJob = new PrintJob();
            printTJob.PrinterName = pName;
            // Any netPrint value other than "0" counts as network printing.
            printTJob.netPrint = netPrint != "0";
            printTJob.printInfos = printInfos;
            printTJob.ModelStr = ModelStr;
            // Page height is the last item's Start.Y plus 10; for example, a last Y of 300 gives
            // 310.
            if (!printTJob.netPrint && String.IsNullOrEmpty(modelStr))
            {
                //POS打印设置一次就可以了， 配货单才传这个参数， 配货单要重新走一次
                PrintDriver.InitPrintSetting(pName, width_p, printTJob.printInfos[printTJob.printInfos.Count - 1].Start.Y + 10);
            }

            List<PrintJob> printTasks = new List<PrintJob>();

            //打印次数
            while (printCounts > 0)
            {
                // Each copy is a new PrintJob but shares the same printInfos list; a printCounts
                // of zero or less returns an empty list.
                printTasks.Add(new PrintJob() { netPrint = printTJob.netPrint, PrinterName = printTJob.PrinterName, printInfos = printTJob.printInfos, ModelStr = printTJob.ModelStr });
                printCounts--;
            }

            return printTasks;
        }
    }
}
