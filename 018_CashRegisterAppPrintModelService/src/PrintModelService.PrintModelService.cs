/*
 * Builds print jobs for four slip types: a kitchen goods-detail ticket, a table deposit or refund
 * slip, an invoice slip and a scheduled-order slip. Each public print method follows the same
 * steps. It deserializes the order JSON and returns an empty list if that gives null. It then
 * loads a layout template, either the caller's modelStr or a cached one picked by whether the
 * paper width is 80. A data-transform method turns the order into a flat print-data object, and
 * ImplantationData combines that object with the templates into positioned PrintInfo items, which
 * are wrapped in one PrintJob. List-type fields are encoded as strings of key, 0x1F, value, 0x1E
 * cells, grouped into rows that each end with 0x1D.
 */
using CashRegisterApp.Common.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.PrintModelService.Components.PrintData;

using Newtonsoft.Json;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Entity;
using Newtonsoft.Json.Linq;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {
        /// <summary>
        /// Derives a source label for a kitchen order in up to three steps, so the label is never
        /// empty before the config lookup. Delivery orders (orderType "02") get a default delivery
        /// label, which a known channelType overwrites. Channel "06" on any other order type gets
        /// its own label. Anything still unlabelled falls back to a takeaway or dine-in label. The
        /// label is finally looked up in the cached "orderSrcCfg" list and replaced by that entry's
        /// desc when a matching title exists.
        /// </summary>
        private string GetOrderSrc(KitChenGoodsComplatePrintData item)
        {
            string orderSrc = "";
            if (item.orderType == "02")
            {
                orderSrc = "小程序外卖";
                // The channel checks are independent ifs, but each tests a different value, so at
                // most one matches. An unknown channelType keeps the default delivery label set
                // just above. Codes "20" and "54" produce the same label.
                if (item.channelType == "02")
                {
                    orderSrc = "淘宝闪购";
                }
                if (item.channelType == "03" || item.channelType == "04" || item.channelType == "21")
                {
                    orderSrc = "美团外卖";
                }
                if (item.channelType == "06")
                {
                    orderSrc = "小程序外卖";
                }
                if (item.channelType == "09")
                {
                    orderSrc = "抖音外卖";
                }
                if (item.channelType == "14")
                {
                    orderSrc = "澳觅外卖";
                }
                if (item.channelType == "16")
                {
                    orderSrc = "京东外卖";
                }
                if (item.channelType == "15")
                {
                    orderSrc = "抖音小时达";
                }
                if (item.channelType == "17")
                {
                    orderSrc = "美团闪购";
                }
                if (item.channelType == "18")
                {
                    orderSrc = "Keeta";
                }
                if (item.channelType == "19")
                {
                    orderSrc = "淘宝闪购·零售";
                }
                if (item.channelType == "20")
                {
                    orderSrc = "GrabFood";
                }
                if (item.channelType == "50")
                {
                    orderSrc = "TesTing";
                }
                if (item.channelType == "51")
                {
                    orderSrc = "DoorDash";
                }
                if (item.channelType == "52")
                {
                    orderSrc = "Uber Eats";
                }
                if (item.channelType == "53")
                {
                    orderSrc = "Grubhub";
                }
                if (item.channelType == "54")
                {
                    orderSrc = "GrabFood";
                }
                if (item.channelType == "55")
                {
                    orderSrc = "Foodpanda";
                }
                if (item.channelType == "56")
                {
                    orderSrc = "Deliveroo";
                }
                if (item.channelType == "57")
                {
                    orderSrc = "Deliverect";
                }
            }
            else if (item.channelType == "06")
            {
                // Reached only when orderType is not "02". A channel "06" order of any other type
                // gets its own label here and therefore skips the takeaway and dine-in fallbacks
                // below.
                orderSrc = "小程序订单";
            }

            // Runs only while no label is assigned, which means orderType is not "02" and
            // channelType is not "06". A user memo starting with the takeaway tag then marks the
            // order as takeaway, and orderType "01" picks a distinct takeaway label.
            if (string.IsNullOrEmpty(orderSrc) && !string.IsNullOrEmpty(item.userMemo) && item.userMemo.StartsWith("[外带]"))
            {
                if (item.orderType == "01")
                {
                    orderSrc = "小程序外带";
                }
                else
                {
                    orderSrc = "外带";
                }
            }

            // Final fallback treats the order as dine-in, again with a distinct label for
            // orderType "01", so orderSrc is non-empty from here on.
            if (string.IsNullOrEmpty(orderSrc))
            {
                if (item.orderType == "01")
                {
                    orderSrc = "小程序堂食";
                }
                else
                {
                    orderSrc = "堂食";
                }
            }

            // The cached config is a JSON array of OrderSourceConfig entries. An entry whose title
            // equals the computed label replaces the label with its desc; for example, an entry
            // with title X and desc Y turns label X into Y. If there is no cached value or no
            // matching title, the computed label is returned unchanged.
            string cfg = CacheData.getItem("orderSrcCfg");

            if (string.IsNullOrEmpty(cfg))

            {
                return orderSrc;
            }

            // FirstOrDefault means that when several entries share a title, only the first one in
            // the array is used.
            var sourceConfig = JsonConvert.DeserializeObject<List<OrderSourceConfig>>(cfg).FirstOrDefault(x => x.title == orderSrc);

            if (sourceConfig == null)

            {
                return orderSrc;
            }

            return sourceConfig.desc;
        }
        

        /// <summary>
        /// 详细商品厨打单
        /// </summary>
        /// <returns></returns>
        public List<PrintJob> GoodsDetailPrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "")
        {
            List<PrintJob> PrintJobs = new List<PrintJob>();
            KitChenPrintData Data = JsonConvert.DeserializeObject<KitChenPrintData>(dataStr);
            // Returns an empty list rather than null when the order JSON deserializes to null, so
            // callers can iterate the result either way.
            if (Data == null)
            {
                return PrintJobs;
            }
            // An explicit modelStr overrides the cached template. Otherwise the cached template is
            // chosen by paper width: one key for exactly 80 and the other for every other width.
            string ModelStr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "13" : "14") : modelStr;

            // This first deserialized copy is only read by GoodsDetailPrintDataTrans to learn
            // which goodsList sub-fields are shown. ImplantationData receives a second, separately
            // deserialized copy, and ModelStr is stored on the job unchanged.
            List<PrintModel> printModels = JsonConvert.DeserializeObject<PrintModel[]>(ModelStr).ToList();

            KitChenPrintDataEx printData = GoodsDetailPrintDataTrans(Data, width_p, printModels);
            List<PrintInfo> printInfos = ImplantationData(JsonConvert.DeserializeObject<PrintModel[]>(ModelStr).ToList(), printData);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            // Any netPrint value other than "0" marks the job as a network print.
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = printInfos;
            printJob.ModelStr = ModelStr;

            // The returned list holds exactly one job, a fresh PrintJob with the four fields
            // copied from printJob.
            PrintJobs.Add(new PrintJob()
            {
                netPrint = printJob.netPrint,
                PrinterName = printJob.PrinterName,
                printInfos = printJob.printInfos,
                ModelStr = printJob.ModelStr
            });

            // The local driver page is configured only for local printing with the cached
            // template, that is, not when the caller supplied modelStr. The page height is the Y
            // of the last PrintInfo plus 10, so that item has to be the lowest one on the page.
            if (netPrint == "0" && string.IsNullOrEmpty(modelStr))
            {
                PrintDriver.InitPrintSetting(pName, width_p, printJob.printInfos[printJob.printInfos.Count - 1].Start.Y + 10);
            }

            return PrintJobs;
        }


        /// <summary>
        /// Copies header fields from the kitchen order into KitChenPrintDataEx and builds
        /// goodsList, the encoded goods table. The Show flags of the "goodsList" template's
        /// sub-models decide numbering, separator lines, category subtotals, units and how specs
        /// are printed.
        /// </summary>
        public KitChenPrintDataEx GoodsDetailPrintDataTrans(KitChenPrintData data, int width_p, List<PrintModel> printModels)
        {
            KitChenPrintDataEx printData = new KitChenPrintDataEx();
            printData.shopName = data.shopName;

            printData.title = data.title;
            printData.mealCode = data.mealCode;

            printData.termName = data.termName;
            printData.guestsCount = data.guestsCount;
            printData.cashierName = data.cashierName;
            // crtTm is the order-time caption followed directly by the time itself, with no
            // separator between them.
            printData.crtTm = data.orderTmDesc + data.orderTm;
            // Prefers the order number. When orderNo is empty, the line shows thirdOrderNo under a
            // different caption.
            printData.orderNo = !string.IsNullOrEmpty(data.orderNo) ? "订单号：" + data.orderNo : "账单号：" + data.thirdOrderNo;
            // printTm falls back to the current local time when the order carries none.
            printData.printTm = string.IsNullOrEmpty(data.printTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : data.printTm;

            printData.userMemo = data.userMemo;
            printData.depositRemarks = data.depositRemarks;
            printData.orderAmt = data.orderAmt;
            printData.goodsTotalNumber = data.goodsTotalNumber;

            // All display flags start false. A template with no "goodsList" entry, or one whose
            // SubModels is null, therefore prints the plainest layout: no numbering, lines,
            // subtotals, units or spec rows, with remarks appended to the name.
            bool goodsIdx = false;
            bool goodsLine = false;
            bool goodsType = false;
            bool goodsTypePrice = false;
            bool specText = false;

            bool specTypeText = false;
            bool specSmTypeALine = false;
            bool goodsUnit = false;
            bool specSmTypePrice = false;

            // Only the first model with Id "goodsList" is read, because both break statements stop
            // the scan there. If a sub-model Id appears twice, the later one's Show value wins.
            foreach (var item in printModels)
            {
                if (item.Id == "goodsList")
                {
                    if (item.SubModels == null)
                    {
                        break;
                    }
                    foreach (var item1 in item.SubModels)
                    {
                        if (item1.Id == "goodsList.goodsIdx")
                        {
                            goodsIdx = item1.Show;
                        }

                        if (item1.Id == "goodsList.goodsLine")
                        {
                            goodsLine = item1.Show;
                        }

                        if (item1.Id == "goodsList.goodsType")
                        {
                            goodsType = item1.Show;
                        }

                        if (item1.Id == "goodsList.goodsTypePrice")
                        {
                            goodsTypePrice = item1.Show;
                        }

                        if (item1.Id == "goodsList.specText")
                        {
                            specText = item1.Show;
                        }

                        if (item1.Id == "goodsList.specTypeText")
                        {
                            specTypeText = item1.Show;
                        }

                        if (item1.Id == "goodsList.specSmTypeALine")
                        {
                            specSmTypeALine = item1.Show;
                        }

                        if (item1.Id == "goodsList.goodsUnit")
                        {
                            goodsUnit = item1.Show;
                        }

                        if (item1.Id == "goodsList.specSmTypePrice")
                        {
                            specSmTypePrice = item1.Show;
                        }


                    }
                    break;
                }
            }

            // With no categories, goodsList stays null rather than becoming an empty string.
            if (data.goodsTypes != null && data.goodsTypes.Length > 0)
            {
                printData.goodsList = "";
                // idx runs across all categories, so numbering continues from one category into
                // the next instead of restarting.
                var idx = 0;
                for (int i = 0; i < data.goodsTypes.Length; ++i)
                {
                    // A category with zero goods emits nothing, not even its header row, because
                    // the header is written inside this loop at j == 0.
                    for (int j = 0; j < data.goodsTypes[i].goods.Length; ++j)
                    {
                        var item = data.goodsTypes[i].goods[j];
                        if (j == 0)
                        {
                            var typeInfo = data.goodsTypes[i].typeName;


                            // The subtotal sums totalPrice over the category's goods, skipping
                            // package items (pkgFlag "1") and blank prices. For example, prices
                            // "12", "8.5" and a package at "20" give 20.5, which is appended to
                            // the category name. A sum of 0 or less adds nothing.
                            if (goodsTypePrice)
                            {
                                var typeSum = data.goodsTypes[i].goods.Where(x => !string.IsNullOrWhiteSpace(x.totalPrice) && x.pkgFlag != "1").Sum(x => NumberConver.GetDecimal(x.totalPrice));
                                if (typeSum > 0)
                                {
                                    typeInfo += " 小计：" + typeSum.ToString();
                                }
                            }

                            //打印分类信息
                            printData.goodsList += "goodsList.goodsType\x1F" + (string.IsNullOrEmpty(typeInfo) ? GetLineStr("", width_p) : GetLineStr("（" + typeInfo + "）", width_p)) + "\u001e";
                            // Together with the goodsType cell written just above, these empty
                            // name, price and number cells complete the category header row, which
                            // 0x1D closes. A category without a name prints a plain rule from
                            // GetLineStr instead of a bracketed title.
                            printData.goodsList += "goodsList.goodsName" + "\x001F" + "\u001e";
                            printData.goodsList += "goodsList.cashierDisPrice" + "\x001F" + "\u001e";
                            printData.goodsList += "goodsList.goodsNumber" + "\x001F" + "\u001e";
                            printData.goodsList += "\x001D";
                        }

                        var goodsName = item.goodsName;

                        // Package items (pkgFlag "1") are never numbered and do not advance idx.
                        // For example, goods A, package P and goods B print as "1.A", "P", "2.B".
                        if (goodsIdx && item.pkgFlag != "1")
                        {
                            idx = idx + 1;
                            goodsName = idx.ToString() + "." + item.goodsName;
                        }

                        // _remarks is stripped of its label text and trimmed. This cleaned form is
                        // what gets removed from or appended to the name, while the later remark
                        // row prints the raw _remarks, trimmed.
                        var _remarks = item._remarks.Replace("-备注：", "").Trim();

                        // When any spec display is on, specs and remarks get rows of their own, so
                        // they are removed from the name here. Otherwise the remark is appended to
                        // the name in corner brackets.
                        if ((specText || specTypeText || specSmTypeALine))
                        {
                            // The trailing bracket group is dropped only when its content equals
                            // the spec descriptions joined by commas, compared after full-width
                            // commas become ASCII ones. For example, "Tea[Large，Hot]" with specs
                            // "Large" and "Hot" becomes "Tea", while a different order or extra
                            // text keeps the name intact. A '[' at position 0 does not count.
                            if (goodsName.LastIndexOf('[') > 0 && item.goodsSpecList.Count > 0)
                            {
                                var specinfo=goodsName.Substring(goodsName.LastIndexOf('[')).TrimEnd(']').TrimStart('[').Replace('，', ',');
                                
                                string specArr = string.Join(",", item.goodsSpecList.Select(x => x.specDesc));
                                if (specinfo.Replace('，',',') == specArr.Replace('，', ','))
                                {
                                    goodsName = goodsName.Substring(0, goodsName.LastIndexOf('['));
                                }
                               
                            }

                            if (!string.IsNullOrEmpty(_remarks))
                            {
                                // Removing the remark can leave an empty "[]" pair, which is
                                // deleted as well.
                                goodsName = goodsName.Replace(_remarks, "").Replace("[]", "");
                            }
                        }
                        else if (!string.IsNullOrEmpty(_remarks))
                        {
                            goodsName += "【" + _remarks + "】";
                        }



                        // Each goods row carries the name, unit price, quantity (with the unit
                        // appended when goodsUnit is on) and line total.
                        printData.goodsList += "goodsList.goodsName" + "\x001F" + goodsName + "\u001e";
                        printData.goodsList += "goodsList.cashierDisPrice" + "\x001F" + item.goodsPrice + "\u001e";
                        printData.goodsList += "goodsList.goodsNumber" + "\x001F" + item.goodsNumber + (goodsUnit ? item.goodsUnit : "") + "\u001e";


                        printData.goodsList += "goodsList.totalPrice" + "\x001F" + item.totalPrice + "\u001e";
                        printData.goodsList += "\x001D";

                        // Only one spec style is printed, with precedence specSmTypeALine, then
                        // specTypeText, then specText. Each spec row fills the goods cells with
                        // blanks and puts "-"-prefixed text in its own spec cell.
                        if (specSmTypeALine)
                        {
                            // goodsSpec.GetSpecList supplies the lines, with specSmTypePrice
                            // passed through. Empty entries are skipped, so they produce no blank
                            // rows.
                            var specSmAList = goodsSpec.GetSpecList(item.goodsSpecList, specSmTypePrice);

                            foreach (var sitem in specSmAList)
                            {
                                if (string.IsNullOrEmpty(sitem))
                                { continue; }
                                printData.goodsList += "goodsList.goodsName" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.cashierDisPrice" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.goodsNumber" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.totalPrice" + "\x001F" + "\u001e";

                                printData.goodsList += "goodsList.specSmTypeALine" + "\x001F" + "-" + sitem + "\u001e";
                                printData.goodsList += "\x001D";
                            }
                        }
                        else if (specTypeText)
                        {
                            // Writes one row per spec using FullSpec, skipping specs whose
                            // specDesc is empty.
                            foreach (var sitem in item.goodsSpecList)
                            {
                                if (string.IsNullOrEmpty(sitem.specDesc))
                                {
                                    continue;
                                }

                                printData.goodsList += "goodsList.goodsName" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.cashierDisPrice" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.goodsNumber" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.totalPrice" + "\x001F" + "\u001e";

                                printData.goodsList += "goodsList.specTypeText" + "\x001F" + "-" + sitem.FullSpec() + "\u001e";
                                printData.goodsList += "\x001D";
                            }
                        }
                        else if (specText)
                        {
                            // All non-empty specs are joined with commas via ALineSpec on a single
                            // row. No row is written when none remain.
                            List<string> specArr = new List<string>();
                            foreach (var sitem in item.goodsSpecList)
                            {
                                if (string.IsNullOrEmpty(sitem.specDesc))
                                {
                                    continue;
                                }
                                specArr.Add(sitem.ALineSpec());
                            }

                            string specStr = string.Join(",", specArr);

                            if (!string.IsNullOrEmpty(specStr))
                            {
                                printData.goodsList += "goodsList.goodsName" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.cashierDisPrice" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.goodsNumber" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.totalPrice" + "\x001F" + "\u001e";

                                printData.goodsList += "goodsList.specText" + "\x001F" + "-" + specStr + "\u001e";
                                printData.goodsList += "\x001D";
                            }
                        }




                        // Add-price entries take priority: each becomes its own row of description
                        // "+" price. goodsExtraDesc is printed only when there are none, and
                        // specSmTypePrice then selects goodsExtraDesc over goodsExtraDescEx.
                        if (item._addPriceList != null && item._addPriceList.Length > 0)
                        {
                            for (int k = 0; k < item._addPriceList.Length; k++)
                            {
                                printData.goodsList += "goodsList.goodsName" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.cashierDisPrice" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.goodsNumber" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.goodsPractice" + "\x001F" + item._addPriceList[k].detailDesc + "+" + item._addPriceList[k].price + "\u001e";
                                printData.goodsList += "\x001D";
                            }
                        }
                        else if (!string.IsNullOrEmpty(item.goodsExtraDesc))
                        {
                            printData.goodsList += "goodsList.goodsName" + "\x001F" + "\u001e";
                            printData.goodsList += "goodsList.cashierDisPrice" + "\x001F" + "\u001e";
                            printData.goodsList += "goodsList.goodsNumber" + "\x001F" + "\u001e";
                            printData.goodsList += "goodsList.goodsPractice" + "\x001F" + (specSmTypePrice ? item.goodsExtraDesc : item.goodsExtraDescEx) + "\u001e";
                            printData.goodsList += "\x001D";
                        }

                        // Every practice becomes its own row under the goods row, independent of
                        // the spec flags.
                        if (item.goodsPracticeList != null && item.goodsPracticeList.Length > 0)
                        {
                            foreach (var practice in item.goodsPracticeList)
                            {
                                printData.goodsList += "goodsList.goodsName" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.cashierDisPrice" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.goodsNumber" + "\x001F" + "\u001e";
                                printData.goodsList += "goodsList.goodsPractice" + "\x001F" + practice.practiceDesc + "\u001e";
                                printData.goodsList += "\x001D";
                            }
                        }

                        // This remark row pairs with the removal of the remark from the name
                        // above, so the remark appears exactly once whichever spec setting is
                        // active.
                        if (!string.IsNullOrEmpty(item._remarks) && (specText || specTypeText || specSmTypeALine))
                        {
                            printData.goodsList += "goodsList.goodsName" + "\x001F" + "\u001e";
                            printData.goodsList += "goodsList.cashierDisPrice" + "\x001F" + "\u001e";
                            printData.goodsList += "goodsList.goodsNumber" + "\x001F" + "\u001e";
                            printData.goodsList += "goodsList.goodsPractice" + "\x001F" + item._remarks.Trim() + "\u001e";
                            printData.goodsList += "\x001D";
                        }


                        // A separator line follows a goods entry only when goodsLine is on, the
                        // entry is not the last of the whole order, and j is below length. With
                        // goodsType on, length is one less than the category size, so no line
                        // follows a category's last item. For example, with categories of 3 and 2
                        // goods and goodsType on, lines follow items 1 and 2 of the first category
                        // and item 1 of the second. With goodsType off, a line also follows item 3
                        // of the first category.
                        bool isLastInfo = i == data.goodsTypes.Length - 1 && j == data.goodsTypes[i].goods.Length - 1;
                        int length = !goodsType ? data.goodsTypes[i].goods.Length : (data.goodsTypes[i].goods.Length - 1);
                        if (goodsLine && j < length && !isLastInfo)
                        {
                            //分隔线
                            printData.goodsList += "goodsList.goodsLine" + "\x001F" + GetLineStr("", width_p) + "\u001e";
                            printData.goodsList += "\x001D";
                        }

                    }
                }
            }

            return printData;
        }


        /// <summary>
        /// 桌位押金小票
        /// </summary>
        /// <returns></returns>
        public List<PrintJob> DepositPrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "")
        {
            // Builds the deposit slip. Unlike the kitchen ticket, it edits the templates before
            // rendering, by moving the buffet time-limit field and relabelling for refunds. It
            // then stores the edited templates, serialized, as the job's ModelStr.
            List<PrintJob> PrintJobs = new List<PrintJob>();
            MealOpenTableData Data = JsonConvert.DeserializeObject<MealOpenTableData>(dataStr);
            if (Data == null)
            {
                return PrintJobs;
            }

            string ModelStr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "18" : "19") : modelStr;
            List<PrintModel> printModels = JsonConvert.DeserializeObject<PrintModel[]>(ModelStr).ToList();



            // When the order has a buffet time limit and the template shows that field, the field
            // must sit between the seating line and printTm, both by Y and by list order. noY is
            // the seating title's Y if that is shown, else the bottom of the seating value (Y +
            // Height) if shown, else 16 above printTm.
            if (!string.IsNullOrEmpty(Data.buffetTimeLimit))
            {
                var ogj = printModels.FirstOrDefault(x => x.Id == "buffetTimeLimit");
                var pTm = printModels.FirstOrDefault(x => x.Id == "printTm");
                if (ogj != null && ogj.Show && pTm != null)
                {
                    var sd1 = printModels.FirstOrDefault(x => x.Id == "seatingNoDesc.title");
                    var sd2 = printModels.FirstOrDefault(x => x.Id == "seatingNoDesc");

                    int noY = sd1 != null && sd1.Show ? sd1.Y : (sd2 != null && sd2.Show) ? sd2.Y + sd2.Height : pTm.Y - 16;

                    // hasIn is true only when noY < ogj.Y < pTm.Y and ogj comes before pTm in the
                    // list.
                    bool hasIn = !(ogj.Y <= noY || ogj.Y >= pTm.Y || printModels.IndexOf(ogj) >= printModels.IndexOf(pTm));

                    // Otherwise the field is placed 16 below noY, and every other model at or
                    // below printTm's Y (printTm included) moves down 16. For example, noY 100,
                    // printTm at 140 and the field at 300 give a field at 116, printTm at 156, and
                    // each lower model 16 further down.
                    if (!hasIn)
                    {
                        ogj.Y = noY + 16;
                        var tmpY = pTm.Y;
                        foreach (var m in printModels)
                        {
                            if (m == ogj)
                            {
                                continue;
                            }
                            if (m.Y >= tmpY)
                            {
                                m.Y = m.Y + 16;
                            }
                        }
                        // The field is removed before pTm's index is looked up, so after the
                        // removal shifts later entries it is reinserted directly before printTm.
                        printModels.Remove(ogj);
                        printModels.Insert(printModels.IndexOf(pTm), ogj);
                    }
                }

            }

            // A set refundTm turns the slip into a refund slip. The deposit-amount caption becomes
            // the refund-amount caption in the "deposit" model, and the payment-method caption
            // becomes the refund-method caption in "payList.line", in both Context and ShowTxt.
            if (!string.IsNullOrEmpty(Data.refundTm))
            {
                var depPrint = printModels.FirstOrDefault(x => x.Id == "deposit");

                if (depPrint != null && !string.IsNullOrEmpty(depPrint.Context))
                {
                    depPrint.Context = depPrint.Context.Replace("押金金额", "退款金额");
                }
                if (depPrint != null && !string.IsNullOrEmpty(depPrint.ShowTxt))
                {
                    depPrint.ShowTxt = depPrint.ShowTxt.Replace("押金金额", "退款金额");
                }


                var pt = printModels.FirstOrDefault(x => x.Id == "payList.line");
                if (pt != null)
                {
                    if (!string.IsNullOrEmpty(pt.Context))
                    {
                        pt.Context = pt.Context.Replace("支付方式", "退款方式");
                    }
                    if (!string.IsNullOrEmpty(pt.ShowTxt))
                    {
                        pt.ShowTxt = pt.ShowTxt.Replace("支付方式", "退款方式");
                    }
                }


            }



            // printModels now holds the edited layout, which both ImplantationData and the
            // serialized ModelStr below use.
            MealOpenTableDataEx printData = DepositPrintDataTrans(Data, width_p, printModels);

            List<PrintInfo> printInfos = ImplantationData(printModels, printData);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = printInfos;
            printJob.ModelStr = JsonConvert.SerializeObject(printModels);

            PrintJobs.Add(new PrintJob()
            {
                netPrint = printJob.netPrint,
                PrinterName = printJob.PrinterName,
                printInfos = printJob.printInfos,
                ModelStr = printJob.ModelStr
            });

            // As with the kitchen ticket, the driver page is sized from the last PrintInfo only
            // for local printing with the cached template.
            if (netPrint == "0" && string.IsNullOrEmpty(modelStr))
            {
                PrintDriver.InitPrintSetting(pName, width_p, printJob.printInfos[printJob.printInfos.Count - 1].Start.Y + 10);
            }

            return PrintJobs;
        }

        /// <summary>
        /// Maps the deposit order onto MealOpenTableDataEx. It fills defaults for a missing title
        /// and order number, and encodes the payment list in the same cell and row format as the
        /// kitchen goods table.
        /// </summary>
        public MealOpenTableDataEx DepositPrintDataTrans(MealOpenTableData data, int width_p, List<PrintModel> printModels)
        {
            MealOpenTableDataEx printData = new MealOpenTableDataEx();
            printData.shopName = data.shopName;
            printData.title = string.IsNullOrEmpty(data.title) ? "押金支付凭证-客户单" : data.title;

            // Any non-empty rePrint value marks a reprint and appends the reprint suffix to the
            // title.
            if (!string.IsNullOrEmpty(data.rePrint))
            {
                printData.title += "（补打）";
            }

            // A tableNm starting with the pre-order caption is printed as preOrderNo, with the
            // caption and every full-width or ASCII colon removed, and tableNm is left unset. For
            // example, the caption followed by "：A123" becomes "A123".
            bool preOrderNo = !string.IsNullOrEmpty(data.tableNm) && data.tableNm.StartsWith("预订单号");
            if (preOrderNo)
            {
                printData.preOrderNo = data.tableNm.Replace("预订单号", "").Replace("：", "").Replace(":", "");
            }

            if (!preOrderNo)
            {
                printData.tableNm = data.tableNm;
            }
            printData.tableArea = data.tableArea;
            printData.guestsCount = data.guestsCount;


            printData.orderNo = data.orderNo;

            // Orders without an order number print a fixed placeholder text instead.
            if (string.IsNullOrEmpty(data.orderNo))
            {
                printData.orderNo = "无(线下收款)";
            }

            printData.cashierId = data.cashierId;

            printData.openTm = data.openTm;
            // The dining window is printed only when there is both a start time and a positive
            // duration. It is openTmEx plus diningTime minutes, formatted "HH:mm-HH:mm"; for
            // example, 18:00 and 90 give "18:00-19:30". DateTime.Parse throws on text it cannot
            // read.
            if (!string.IsNullOrEmpty(data.openTmEx) && data.diningTime > 0)
            {
                var stm = DateTime.Parse(data.openTmEx);
                var etm = stm.AddMinutes(data.diningTime);

                printData.diningTime = stm.ToString("HH:mm") + "-" + etm.ToString("HH:mm");
            }
            printData.userName = data.userName;
            printData.phone = data.phone;
            printData.depositType = data.depositType;
            printData.depositRemarks = data.depositRemarks;

            printData.seatingNoDesc = data.seatingNoDesc;

            printData.deposit = data.deposit;
            printData.printTm = string.IsNullOrEmpty(data.printTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : data.printTm;
            printData.refundTm = data.refundTm;
            printData.buffetTimeLimit = data.buffetTimeLimit;

            // An empty payList gets one entry built from deposit and depositType, so the slip
            // always lists at least one payment. This entry is added to the caller's data object.
            if (!data.payList.Any())
            {
                data.payList.Add(new PayItem() { payAmt = data.deposit, payName = data.depositType });
            }


            // Each payment becomes one row of name and amount cells, ended by 0x1D.
            printData.payList = "";
            foreach (var item in data.payList)
            {
                printData.payList += "payList.payName" + "\x001F" + item.payName + "\u001e";
                printData.payList += "payList.payAmt" + "\x001F" + item.payAmt + "\u001e";
                printData.payList += "\x001D";
            }

            return printData;
        }



        /// <summary>
        /// 开票打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="width_p"></param>
        /// <param name="dataStr"></param>
        /// <param name="modelStr"></param>
        /// <returns></returns>
        public List<PrintJob> DrawInvoicePrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "")
        {
            // Follows the same flow as the other slips. The order data is passed through
            // DrawInvoicePrintDataTrans, and ModelStr is the re-serialized template list.
            List<PrintJob> PrintJobs = new List<PrintJob>();
            DrawInvoicePrintData Data = JsonConvert.DeserializeObject<DrawInvoicePrintData>(dataStr);
            if (Data == null)
            {
                return PrintJobs;
            }

            string ModelStr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "25" : "24") : modelStr;
            List<PrintModel> printModels = JsonConvert.DeserializeObject<PrintModel[]>(ModelStr).ToList();

            DrawInvoicePrintData printData = DrawInvoicePrintDataTrans(Data, width_p, printModels);

            List<PrintInfo> printInfos = ImplantationData(printModels, printData);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = printInfos;
            printJob.ModelStr = JsonConvert.SerializeObject(printModels);

            PrintJobs.Add(new PrintJob()
            {
                netPrint = printJob.netPrint,
                PrinterName = printJob.PrinterName,
                printInfos = printJob.printInfos,
                ModelStr = printJob.ModelStr
            });

            if (netPrint == "0" && string.IsNullOrEmpty(modelStr))
            {
                PrintDriver.InitPrintSetting(pName, width_p, printJob.printInfos[printJob.printInfos.Count - 1].Start.Y + 10);
            }

            return PrintJobs;
        }

        /// <summary>
        /// Sets a fixed title and the current local time as printTm on the passed object itself,
        /// and returns that same instance. width_p and printModels are not used.
        /// </summary>
        public DrawInvoicePrintData DrawInvoicePrintDataTrans(DrawInvoicePrintData data, int width_p, List<PrintModel> printModels)
        {
            data.title = "开票单";
            data.printTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return data;
        }



        #region 门店预约下单

        /// <summary>
        /// Builds the scheduled-order slip. Unlike the other slips, it configures the local driver
        /// whenever the job is not a network print, even when the caller passed modelStr. The
        /// driver is configured before the single job is returned.
        /// </summary>
        public List<PrintJob> ScheduledPrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "")
        {
            List<PrintJob> PrintJobs = new List<PrintJob>();
            ScheduledOrderData Data = JsonConvert.DeserializeObject<ScheduledOrderData>(dataStr);
            if (Data == null)
            {
                return PrintJobs;
            }
            string ModelStr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "27" : "26") : modelStr;
            List<PrintModel> printModels = JsonConvert.DeserializeObject<PrintModel[]>(ModelStr).ToList();

            ScheduledOrderDataEx printData = ScheduledDataTrans(Data, width_p, printModels);

            List<PrintInfo> printInfos = ImplantationData(printModels, printData);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = printInfos;
            printJob.ModelStr = ModelStr;

            if (!printJob.netPrint)
            {
                PrintDriver.InitPrintSetting(pName, width_p, printJob.printInfos[printJob.printInfos.Count - 1].Start.Y + 10);
            }

            // Returns a one-element list holding a copy of printJob's four fields.
            return new List<PrintJob>()
            {
            new PrintJob()
            {
                netPrint = printJob.netPrint,
                PrinterName = printJob.PrinterName,
                printInfos = printJob.printInfos,
                ModelStr = printJob.ModelStr
            }
            };
        }

        #endregion
    }
}
