/*
 * Builds print jobs for a cash register: a logout slip, a kitchen ticket and a dish-completion
 * ticket. Each entry method deserializes its JSON data and takes the template from the modelStr
 * argument or, when that is empty, from CacheData under a key chosen by paper width. It converts
 * the data with LogoutDataTrans, CustomerDataTrans or DishComplateDataTrans, and ImplantationData
 * places the result into print infos. CustomerDataTrans, the largest part, reads display switches
 * from the template's goodsList sub-models and flattens the goods into one delimited string of
 * rows. For a local ("0") printer with a cached template, PrintDriver.InitPrintSetting is called
 * with a page height taken from the last print info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Printing;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.DataAccess.Cache;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Entity.Jsonp;
using CashRegisterApp.PrintModelService.Components.PrintData;

namespace CashRegisterApp.PrintModelService.Components
{
    /// <summary>
    ///  打印类
    /// </summary>
    public partial class PrintModelService
    {
        /// <summary>
        /// 注销打印入口方法
        /// </summary>
        /// <param name="pName">打印机名称</param>
        /// <param name="netPrint">0-非网络打印机     其他-网络打印机</param>
        /// <param name="width_p">打印数据宽度</param>
        /// <param name="dataStr">数据JSON</param>
        /// <returns>打印工作job集合</returns>
        public List<PrintJob> LogOutPrintV4(string pName, string netPrint, int width_p, string dataStr, string modelStr = "")
        {
            //序列化打印数据
            var data = JsonConvert.DeserializeObject<LogoutPrintData>(dataStr);
            // A null result, for example from JSON "null", ends early with an empty list, so no
            // template is loaded and no printer is initialised.
            if (data == null)
            {
                return new List<PrintJob>();
            }
            //获取远程模板
            var printModelStr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON((width_p == 80 ? "16" : "17"), "") : modelStr;
            var printModel = JsonConvert.DeserializeObject<PrintModel[]>(printModelStr).ToList();
            //转换术数据格式
            var logoutPrintData = LogoutDataTrans(data, width_p, printModel);
            //生成打印工作job
            var printInfos = ImplantationData(printModel, logoutPrintData);
            //生成打印工作
            var printJob = new PrintJob();
            printJob.PrinterName = pName;
            // Any netPrint value other than "0", including null or an empty string, marks the job
            // as a network printer.
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = printInfos;
            printJob.ModelStr = printModelStr;
            //初始化热敏打印机
            if (!printJob.netPrint && string.IsNullOrEmpty(modelStr))
            {
                // Page height is the Y start of the last print info plus 10, so a last element at
                // Y 420 gives 430. This runs only for a local printer whose template came from the
                // cache.
                PrintDriver.InitPrintSetting(pName, width_p, printJob.printInfos[printJob.printInfos.Count - 1].Start.Y + 10, 0, 0);
            }
            // A logout slip always yields exactly one job.
            return new List<PrintJob>() { printJob };
        }
        /// <summary>
        /// 厨打单
        /// </summary>
        /// <param name="pName">打印机名称</param>
        /// <param name="netPrint">0-非网络打印机     其他-网络打印机</param>
        /// <param name="width_p">打印数据宽度</param>
        /// <param name="dataStr">数据JSON</param>
        /// <returns>打印工作job集合</returns>
        public List<PrintJob> CustomerPrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "")
        {

            //返回打印任务集合
            var jobs = new List<PrintJob>();

            //序列化打印数据
            var data = JsonConvert.DeserializeObject<KitChenPrintData>(dataStr);
            // As with the logout slip, a null deserialization returns the empty list and skips
            // template loading and printer setup.
            if (data == null)
            {
                return jobs;
            }
            //获取远程模板
            var printModelStr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON((width_p == 80 ? "11" : "12"), "") : modelStr;
                
            // This list goes to CustomerDataTrans, which reads its display switches;
            // ImplantationData gets a second list deserialized from the same JSON.
            var printModel = JsonConvert.DeserializeObject<PrintModel[]>(printModelStr).ToList();
            //转换术数据格式
            var kitchenPrintData = CustomerDataTrans(data, width_p, printModel);
            //生成打印工作job
            var printInfos = ImplantationData(JsonConvert.DeserializeObject<PrintModel[]>(printModelStr).ToList(), kitchenPrintData);
            //生成打印工作
            var printJob = new PrintJob();
            // The job is then copied field by field into the returned list, and the copy shares
            // the same printInfos list object.
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = printInfos;
            printJob.ModelStr = printModelStr;
            //加到工作队列中
            jobs.Add(new PrintJob()
            {
                netPrint = printJob.netPrint,
                PrinterName = printJob.PrinterName,
                printInfos = printJob.printInfos,
                ModelStr = printJob.ModelStr
            });
           
            //初始化热敏打印机
            if (netPrint == "0" && string.IsNullOrEmpty(modelStr))
            {
                // Same condition as the logout slip, written as netPrint == "0"; the height is
                // again the last element's Y plus 10.
                PrintDriver.InitPrintSetting(pName, width_p, printJob.printInfos[printJob.printInfos.Count - 1].Start.Y + 10, 0, 0);
            }
            return jobs;
        }

        /// <summary>
        /// 厨打单数据转换
        /// </summary>
        /// <param name="data">原始数据</param>
        /// <returns></returns>
        public KitChenPrintDataEx CustomerDataTrans(KitChenPrintData data, int width_p, List<PrintModel> printModels)
        {
            // Header fields are copied straight across; only the creation time, order number and
            // print time are composed.
            KitChenPrintDataEx result = new KitChenPrintDataEx();
            result.shopName = data.shopName;
            result.title = data.title;
            result.mealCode = data.mealCode;
            result.termName = data.termName;
            result.guestsCount = data.guestsCount;
            result.cashierName = data.cashierName;
            // The time description is followed directly by the time value, with no separator
            // added.
            result.crtTm = data.orderTmDesc + data.orderTm;
            // The internal order number with its label is preferred; when it is null or empty, the
            // third-party bill number is used under a different label, even if that is empty too.
            result.orderNo = !string.IsNullOrEmpty(data.orderNo) ? RenriTecConfig.zh("订单号：") + data.orderNo :
            RenriTecConfig.zh("账单号：") + data.thirdOrderNo;
            // A missing print time becomes the local clock, formatted as year-month-day and
            // hours:minutes:seconds in 24-hour time.
            result.printTm = string.IsNullOrEmpty(data.printTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : data.printTm;
            result.userMemo = data.userMemo;
            result.depositRemarks = data.depositRemarks;
            result.buffetTimeLimit = data.buffetTimeLimit;
            

            result.orderAmt = data.orderAmt;
            result.orderTotalAmt = data.orderTotalAmt;

            // qrCodeUrl keeps its default unless the data carries a non-empty URL.
            if (!string.IsNullOrEmpty(data.qrCodeUrl))
            {
                result.qrCodeUrl = data.qrCodeUrl;
            }

            // Every display switch starts off except remarks, which print unless the template
            // turns them off.
            bool showIdx = false;
            bool showLine = false;
            bool showGoodsType = false;
            bool showGoodsTypePrice = false;
            bool showSpecText = false;
            bool showSpecTypeText = false;
            bool showSpecSmTypeALine = false;
            bool showGoodsUnit = false;
            bool showSpecSmTypePrice = false;
            bool showGiftTag = false;
            bool showDishCashierName = false;
            bool showPrice = false;
            bool showRemark = true;

            // Only the first template entry with Id "goodsList" is read. The break ends the search
            // after it, or at once if it has no sub-models, and in that case every switch keeps
            // its default.
            foreach (var item in printModels)
            {
                if (item.Id == "goodsList")
                {
                    if (item.SubModels == null)
                        break;
                    // Each known sub-model Id sets one switch from its Show flag; unknown Ids are
                    // ignored, and a repeated Id keeps the last value seen.
                    foreach (var subModel in item.SubModels)
                    {
                        if (subModel.Id == "goodsList.goodsIdx")
                        {
                            showIdx = subModel.Show;
                        }

                        if (subModel.Id == "goodsList.goodsLine")
                        {
                            showLine = subModel.Show;
                        }
                        if (subModel.Id == "goodsList.goodsType")
                        {
                            showGoodsType = subModel.Show;
                        }
                        if (subModel.Id == "goodsList.goodsTypePrice")
                        {
                            showGoodsTypePrice = subModel.Show;
                        }
                        if (subModel.Id == "goodsList.specText")
                        {
                            showSpecText = subModel.Show;
                        }
                        if (subModel.Id == "goodsList.specTypeText")
                        {
                            showSpecTypeText = subModel.Show;
                        }
                        if (subModel.Id == "goodsList.specSmTypeALine")
                        {
                            showSpecSmTypeALine = subModel.Show;
                        }
                        if (subModel.Id == "goodsList.goodsUnit")
                        {
                            showGoodsUnit = subModel.Show;
                        }
                        if (subModel.Id == "goodsList.specSmTypePrice")
                        {
                            showSpecSmTypePrice = subModel.Show;
                        }
                        if (subModel.Id == "goodsList.showGiftTag")
                        {
                            showGiftTag = subModel.Show;
                        }
                        if (subModel.Id == "goodsList.showDishCashierName")
                        {
                            showDishCashierName = subModel.Show;
                        }
                        if (subModel.Id == "goodsList.showPrice")
                        {
                            showPrice = subModel.Show;
                        }
                        if (subModel.Id == "goodsList.showRemark")
                        {
                            showRemark = subModel.Show;
                        }

                    }
                    break;
                }
            }

            //退菜单品
            List<KitChenGoodInfo> cusSerFeeGoodInfos = new List<KitChenGoodInfo>();
            // These hold the totals of the CUS_SERFEE and CUS_TAXFEE rows, which end up in
            // result.cusSerFee and result.taxes respectively.
            string goodsTotalPrice = "";
            string goodsItemServiceFee = "";


            // With no categories, goodsList, taxes and cusSerFee are left unset on the result.
            if (data.goodsTypes != null && data.goodsTypes.Length > 0)
            {
                result.goodsList = String.Empty;
                // Dish numbers run on across all categories instead of restarting in each one.
                int goodsDishIdx = 0;
                for (int i = 0; i < data.goodsTypes.Length; i++)
                {
                    KitChenGoodInfo[] goods = data.goodsTypes[i].goods;
                    
                    // The working copy lets items be removed and reordered while the loop walks
                    // the original array; item objects are shared, so name edits show in both.
                    var goodsList = goods.ToList<KitChenGoodInfo>();
                    foreach (KitChenGoodInfo item in goods)
                    {
                        //菜品名称去掉“(赠)”
                        item.goodsName = item.goodsName.Replace(RenriTecConfig.zh("(赠)"), "");
                        //退菜移动到最后并带（退）标识
                        if (item.goodsName.Contains(RenriTecConfig.zh("(退)")))
                        {
                            // Every item with this exact name, this one included, is removed. With
                            // headers shown it returns at the end of its own category; otherwise
                            // it waits for the end of the last category. Example: [A, B(退), C]
                            // becomes [A, C, B(退)] with headers shown.
                            goodsList.RemoveAll(x => x.goodsName == item.goodsName);
                            if (showGoodsType)
                            {
                                goodsList.Add(item);
                            }
                            else
                            {
                                cusSerFeeGoodInfos.Add(item);
                            }
                        }
                        //价格为零的添加(赠)标识
                        if (showGiftTag && item.goodsPrice == "0")
                        {
                            // The gift tag needs goodsPrice to be exactly "0", so "0.00" is not
                            // tagged. Because the object is shared, a moved returned dish gets the
                            // tag too.
                            item.goodsName = RenriTecConfig.zh("(赠)") + item.goodsName;
                        }
                        //服务员标记
                        if (showDishCashierName && !string.IsNullOrEmpty(item.dishCashierName))
                        {
                            // The salesperson's name is appended in full-width brackets only when
                            // the switch is on and a name is present.
                            item.goodsName +=  RenriTecConfig.zh("（导购员：") + item.dishCashierName + "）";
                        }
                    }

                    // Held returned dishes join the last category's list, so they print at the
                    // very end of the ticket.
                    if (i == (data.goodsTypes.Length - 1) && !showGoodsType)
                    {
                        goodsList.AddRange(cusSerFeeGoodInfos);
                    }
                    // Fee rows are taken out of the printed goods but their totals are kept. A fee
                    // found in a later category replaces one found earlier.
                    var tempServiceFeeGoodInfo = goodsList.FirstOrDefault(x => x.detailType == "CUS_SERFEE");
                    if (tempServiceFeeGoodInfo != null)
                    {
                        goodsTotalPrice = tempServiceFeeGoodInfo.totalPrice;
                    }

                    var tempTaxFeeGoodInfo = goodsList.FirstOrDefault(x => x.detailType == "CUS_TAXFEE");
                    if (tempTaxFeeGoodInfo != null)
                    {
                        goodsItemServiceFee = tempTaxFeeGoodInfo.totalPrice;
                    }
                    goodsList.RemoveAll(x => x.detailType == "CUS_SERFEE" || x.detailType == "CUS_TAXFEE");

                    // From here the reordered list is printed, while the separator logic below
                    // still counts the original array.
                    goods = goodsList.ToArray();
                    for (int j = 0; j < goods.Length; j++)
                    {
                        KitChenGoodInfo goodInfo = goods[j];

                        //typeName
                        if (j == 0)
                        {
                            // The header row is written only for position 0, so a category whose
                            // list ended up empty prints no header at all.
                            string typeName = data.goodsTypes[i].typeName;
                            if (showGoodsTypePrice)
                            {
                                // The subtotal sums totalPrice over rows with a non-blank total
                                // and pkgFlag other than "1". Example: 12.00 and 8.50 plus a
                                // package child of 3 give 20.50, and it is appended only when
                                // above zero.
                                decimal typeTotalAmt = goods.Where(x => !string.IsNullOrWhiteSpace(x.totalPrice) && (x.pkgFlag != "1")).Sum(x => NumberConver.GetDecimal(x.totalPrice));

                                if (typeTotalAmt > 0)
                                    typeName += RenriTecConfig.zh(" 小计：") + NumberConver.GetFormatString(typeTotalAmt);
                            }
                            // In the header row the goodsType field holds a plain line when the
                            // name is empty, or else the bracketed name fitted to the width by
                            // GetLineStr; the other three fields stay empty.
                            result.goodsList += ("goodsList.goodsType\u001F" + (string.IsNullOrEmpty(typeName) ? GetLineStr("", width_p) : GetLineStr("（" + typeName + "）", width_p)) + "\u001E");
                            result.goodsList += ("goodsList.goodsName\u001F" + "\u001E");
                            result.goodsList += ("goodsList.cashierDisPrice\u001F" + "\u001E");
                            result.goodsList += ("goodsList.goodsNumber\u001F" + "\u001E");
                            result.goodsList += "\u001D";
                        }
                        //goodsName
                        string goodsName = goodInfo.goodsName;
                        // Numbering skips package children, so the third top-level dish becomes,
                        // for example, "3.Rice".
                        if (showIdx)
                        {
                            if ("1" != goodInfo.pkgFlag)
                            {
                                goodsDishIdx++;
                                goodsName = goodsDishIdx + "." + goodInfo.goodsName;
                            }
                        }
                        goodInfo._remarks.Replace(RenriTecConfig.zh("-备注："), "").Trim();
                        //不打印备注
                        if (!showRemark)
                        {
                            // With remarks switched off the remark is cleared, so none of the
                            // later remark paths print it.
                            goodInfo._remarks = "";
                        }
                        // In any spec mode the specs get rows of their own, so a trailing
                        // bracketed spec is cut from the name when the item has specs and '[' is
                        // not the first character; "Noodles[Large]" becomes "Noodles". Otherwise
                        // the remarks are appended to the name in 【】 with dashes trimmed.
                        if (showSpecText || showSpecTypeText || showSpecSmTypeALine)
                        {
                            if (goodsName.LastIndexOf('[') > 0 && goodInfo.goodsSpecList.Count > 0)
                            {
                                goodsName = goodsName.Substring(0, goodsName.LastIndexOf('['));
                            }
                            goodsName = goodsName.Replace("[]", "");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(goodInfo._remarks))
                            {
                                goodsName += RenriTecConfig.zh("【") + goodInfo._remarks.Trim().Trim(new char[] { '-' }) + "】";
                            }
                        }
                        result.goodsList += ("goodsList.goodsName\u001F" + goodsName + "\u001E");
                        //cashierDisPrice
                        if ((goodsName.Trim().StartsWith("*") && showPrice) || !goodsName.Trim().StartsWith("*"))
                        {
                            // Both price columns are left out only when the name starts with '*'
                            // and showPrice is off. The test runs on the name after numbering and
                            // trimming.
                            result.goodsList += ("goodsList.cashierDisPrice\u001F" + "  " + goodInfo.goodsPrice + "\u001E");
                        }
                        //goodsNumber
                        result.goodsList += ("goodsList.goodsNumber\u001F" + goodInfo.goodsNumber + (showGoodsUnit ? goodInfo.goodsUnit : "") + "\u001E");
                        //totalPrice
                        if ((goodsName.Trim().StartsWith("*") && showPrice) || !goodsName.Trim().StartsWith("*"))
                        {
                            result.goodsList += ("goodsList.totalPrice\u001F" + goodInfo.totalPrice + "\u001E");
                        }
                        result.goodsList += "\u001D";
                        //goodsSpecList
                        string childPrint = "1" == goodInfo.pkgFlag ? "  " : "";
                        // Package children get a two-space indent on their spec rows. Only one
                        // spec mode runs, in this priority: one row per spec entry, then one row
                        // per full spec, then all specs on a single row.
                        if (showSpecSmTypeALine)
                        {
                            // GetSpecList includes spec prices when showSpecSmTypePrice is set.
                            // Each non-empty entry gets its own row, with its leading dashes
                            // replaced by a single '-'.
                            var specList = PrintData.goodsSpec.GetSpecList(goodInfo.goodsSpecList, showSpecSmTypePrice);
                            foreach (string spec in specList)
                            {
                                if (!string.IsNullOrEmpty(spec))
                                {
                                    result.goodsList += ("goodsList.goodsName\u001F" + "\u001E");
                                    result.goodsList += ("goodsList.cashierDisPrice\u001F" + "\u001E");
                                    result.goodsList += ("goodsList.goodsNumber\u001F" + "\u001E");
                                    result.goodsList += ("goodsList.totalPrice\u001F" + "\u001E");
                                    result.goodsList += ("goodsList.specSmTypeALine\u001F" + childPrint + "-" + spec.Trim().TrimStart(new char[] { '-' }) + "\u001E");
                                    result.goodsList += "\u001D";
                                }
                            }
                        }
                        else if (showSpecTypeText)
                        {
                            // One row per spec using FullSpec, with no filtering of empty specs.
                            foreach (goodsSpec spec in goodInfo.goodsSpecList)
                            {
                                result.goodsList += ("goodsList.goodsName\u001F" + "\u001E");
                                result.goodsList += ("goodsList.cashierDisPrice\u001F" + "\u001E");
                                result.goodsList += ("goodsList.goodsNumber\u001F" + "\u001E");
                                result.goodsList += ("goodsList.totalPrice\u001F" + "\u001E");
                                result.goodsList += ("goodsList.specTypeText\u001F" + childPrint + spec.FullSpec() + "\u001E");
                                result.goodsList += "\u001D";
                            }
                        }
                        else if (showSpecText)
                        {
                            // Specs without a description are skipped. A remark with a full-width
                            // colon after its first character is folded into this line in 【】 and
                            // then cleared, so the remark row below does not repeat it. Duplicates
                            // are dropped before the parts are joined with no separator.
                            List<string> specsList = new List<string>();
                            foreach (goodsSpec spec in goodInfo.goodsSpecList)
                            {
                                if (!string.IsNullOrEmpty(spec.specDesc))
                                {
                                    specsList.Add(spec.ALineSpec());
                                }
                            }
                            if (!string.IsNullOrEmpty(goodInfo._remarks) && goodInfo._remarks.IndexOf("：") > 0)
                            {
                                specsList.Add(RenriTecConfig.zh("【") + goodInfo._remarks.Trim().TrimStart(new char[] { '-' }) + "】");
                                goodInfo._remarks = "";
                            }
                            if (specsList.Count > 0)
                            {
                                specsList = specsList.Distinct().ToList();
                                string specs = string.Join("", specsList);
                                result.goodsList += ("goodsList.goodsName\u001F" + "\u001E");
                                result.goodsList += ("goodsList.cashierDisPrice\u001F" + "\u001E");
                                result.goodsList += ("goodsList.goodsNumber\u001F"  + "\u001E");
                                result.goodsList += ("goodsList.totalPrice\u001F" + "\u001E");
                                result.goodsList += ("goodsList.specText\u001F" + childPrint + specs + "\u001E");
                                result.goodsList += "\u001D";
                            }
                        }
                        //goodsPractice
                        if (goodInfo._addPriceList != null && goodInfo._addPriceList.Length > 0)
                        {
                            // Practice rows come from _addPriceList when it has entries; only
                            // without it is goodsExtraDesc used.
                            for (int k = 0; k < goodInfo._addPriceList.Length; k++)
                            {
                                result.goodsList += ("goodsList.goodsName\u001F" + "\u001E");
                                result.goodsList += ("goodsList.cashierDisPrice\u001F" + "\u001E");
                                result.goodsList += ("goodsList.goodsNumber\u001F" + "\u001E");
                                result.goodsList += ("goodsList.goodsPractice\u001F" + goodInfo._addPriceList[k].detailDesc + "\u001E");
                                result.goodsList += "\u001D";
                            }
                        }
                        else if (!string.IsNullOrEmpty(goodInfo.goodsExtraDesc))
                        {
                            result.goodsList += ("goodsList.goodsName\u001F" + "\u001E");
                            result.goodsList += ("goodsList.cashierDisPrice\u001F" + "\u001E");
                            result.goodsList += ("goodsList.goodsNumber\u001F" + "\u001E");
                            // The extra description includes prices when showSpecSmTypePrice is
                            // on; otherwise goodsExtraDescEx is printed.
                            result.goodsList += ("goodsList.goodsPractice\u001F" + (showSpecSmTypePrice ? goodInfo.goodsExtraDesc : goodInfo.goodsExtraDescEx) + "\u001E");
                            result.goodsList += "\u001D";
                        }
                        // goodsPracticeList rows are added whichever of the branches above ran.
                        if (goodInfo.goodsPracticeList != null && goodInfo.goodsPracticeList.Length > 0)
                        {
                            foreach (GoodsPracticeDesc prract in goodInfo.goodsPracticeList)
                            {
                                result.goodsList += ("goodsList.goodsName\u001F" + "\u001E");
                                result.goodsList += ("goodsList.cashierDisPrice\u001F" + "\u001E");
                                result.goodsList += ("goodsList.goodsNumber\u001F" + "\u001E");
                                result.goodsList += ("goodsList.goodsPractice\u001F" + prract.practiceDesc + "\u001E");
                                result.goodsList += "\u001D";
                            }
                        }
                        //打印备注
                        if (!string.IsNullOrEmpty(goodInfo._remarks) && (showSpecText || showSpecTypeText || showSpecSmTypeALine))
                        {
                            // Remarks get their own row only in a spec mode, because without one
                            // they were already appended to the name.
                            result.goodsList += ("goodsList.goodsName\u001F" + "\u001E");
                            result.goodsList += ("goodsList.cashierDisPrice\u001F" + "\u001E");
                            result.goodsList += ("goodsList.goodsNumber\u001F" + "\u001E");
                            result.goodsList += ("goodsList.goodsPractice\u001F" + childPrint + goodInfo._remarks.Trim() + "\u001E");
                            result.goodsList += "\u001D";
                        }
                        // Separator lines use the original array length, not the reordered list,
                        // so counts differ once returned dishes or fee rows move. With headers
                        // shown, positions 0 and 1 of 3 items get lines; without them every
                        // position gets one except the ticket's very last item.
                        bool isLastItem = i == (data.goodsTypes.Length - 1) && (j == data.goodsTypes[i].goods.Length - 1);
                        int isNeedPrintLineGoodsNum = showGoodsType ? data.goodsTypes[i].goods.Length - 1 : data.goodsTypes[i].goods.Length;
                        if (showLine && (j < isNeedPrintLineGoodsNum) && (!isLastItem))
                        {
                            result.goodsList += ("goodsList.goodsLine\u001F" + GetLineStr("", width_p) + "\u001E");
                            result.goodsList += "\u001D";
                        }
                    }
                }

                // Set once after all categories; each stays an empty string when no matching fee
                // row was found.
                result.taxes = goodsItemServiceFee;
                result.cusSerFee = goodsTotalPrice;
            }
            return result;
        }

        //补单打印出厨
        /// <summary>
        /// 厨打单
        /// </summary>
        /// <param name="pName">打印机名称</param>
        /// <param name="netPrint">0-非网络打印机     其他-网络打印机</param>
        /// <param name="width_p">打印数据宽度</param>
        /// <param name="dataStr">数据JSON</param>
        /// <returns>打印工作job集合</returns>
        public List<PrintJob> DishComplatePrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "", int printCount = 1)
        {

            //返回打印任务集合
            var jobs = new List<PrintJob>();

            //序列化打印数据
            var data = JsonConvert.DeserializeObject<KitChenGoodsComplatePrintData>(dataStr);
            // A null deserialization returns the empty list without loading a template.
            if (data == null)
            {
                return jobs;
            }
            //获取远程模板
            var printModelStr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON((width_p < 70 ? "22" : "23"), "") : modelStr;

            // This list goes to DishComplateDataTrans, and ImplantationData gets a second list
            // deserialized from the same JSON.
            var printModel = JsonConvert.DeserializeObject<PrintModel[]>(printModelStr).ToList();
            // Widths above 70 lose 4 before conversion and printer setup, so 80 becomes 76;
            // exactly 70 picks the wide template but keeps its width.
            if (width_p > 70)
            {
                width_p -= 4;
            }
            //转换术数据格式
            var kitchenPrintData = DishComplateDataTrans(data, width_p, printModel);
            //生成打印工作job
            var printInfos = ImplantationData(JsonConvert.DeserializeObject<PrintModel[]>(printModelStr).ToList(), kitchenPrintData);
            //生成打印工作
            var printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = printInfos;
            printJob.ModelStr = printModelStr;
            //加到工作队列中
            while (printCount > 0)
            {
                // printCount identical jobs are added, all sharing the same printInfos. A count of
                // 0 or less leaves the list empty, while the printer is still initialised below.
                jobs.Add(new PrintJob()
                {
                    netPrint = printJob.netPrint,
                    PrinterName = printJob.PrinterName,
                    printInfos = printJob.printInfos,
                    ModelStr = printJob.ModelStr
                });

                printCount--;
            }

            //初始化热敏打印机
            if (netPrint == "0" && string.IsNullOrEmpty(modelStr))
            {
                // This receives the reduced width when the original was above 70.
                PrintDriver.InitPrintSetting(pName, width_p, printJob.printInfos[printJob.printInfos.Count - 1].Start.Y + 10, 0, 0);
            }
            return jobs;
        }
    }
}
