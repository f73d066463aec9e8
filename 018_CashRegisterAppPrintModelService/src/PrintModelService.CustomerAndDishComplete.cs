/*
 * Turns JSON order data into print jobs for three slips: a logout slip, a customer receipt and a
 * dish-completion slip. Each entry method picks a layout template, either the caller's modelStr or
 * a cached one chosen by paper width. It converts the data into an "Ex" object and passes template
 * and object to ImplantationData, which yields positioned print items. The two DataTrans methods
 * read Show flags from the template's "goodsList" sub-models and encode the goods rows as one
 * string: field id and value split by ASCII unit separator 0x1F, each field ended by record
 * separator 0x1E, each row ended by group separator 0x1D. For a local printer using the cached
 * template, the driver is set up with a page height taken from the last print item.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {
        #region 日结单
        /// <summary>
        /// Builds the logout slip and returns a list holding exactly one job, or an empty list when
        /// the JSON deserializes to null.
        /// </summary>
        public List<PrintJob> LogOutPrintV4(string pName,string netPrint, int width_p, string dataStr, string modelStr = "")
        {
            PrintData.LogoutPrintData logout = JsonConvert.DeserializeObject<PrintData.LogoutPrintData>(dataStr);

            // A JSON literal "null" deserializes to null; no job is built and the driver is not
            // touched.
            if (logout == null)
            {
                return new List<PrintJob>();
            }
            
            // A caller-supplied template wins; otherwise width 80 selects cache key "16" and any
            // other width selects "17". The chosen JSON is also stored on the job as ModelStr.
            var printModelStr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON((width_p == 80 ? "16" : "17"), "") : modelStr;

            List<PrintModel> models = JsonConvert.DeserializeObject<PrintModel[]>(printModelStr).ToList();

            // The same models list goes to both the conversion step and ImplantationData.
            PrintData.LogoutPrintDataEx logoutEx = LogoutDataTrans(logout, width_p,models);

            var printInfos = ImplantationData(models, logoutEx);

            var job = new PrintJob();

            job.PrinterName = pName;
            // Any value other than "0", including null or empty, marks the job as a network print.
            job.netPrint = netPrint != "0";
            job.printInfos = printInfos;
            job.ModelStr = printModelStr;

            //进行初始化设备操作
            if (!job.netPrint && string.IsNullOrEmpty(modelStr))
            {
                // Page height is the last print item's Start.Y plus 10, so a last item at Y=520
                // gives 530. This indexes Count-1, so printInfos must hold at least one item. It
                // runs only for local printers using the cached template.
                PrintDriver.InitPrintSetting(pName, width_p, job.printInfos[job.printInfos.Count - 1].Start.Y + 10);
            }
            
            return new List<PrintJob>() { job }; 
        }
        #endregion

        #region 顾客单
        /// <summary>
        /// Builds the customer receipt in the same way as the logout slip, using cache keys "11"
        /// for width 80 and "12" otherwise, and returns one job, or none when the data is null.
        /// </summary>
        public List<PrintJob>  CustomerPrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "")
        {
            List<PrintJob> jobList = new List<PrintJob>();

            PrintData.KitChenPrintData data = JsonConvert.DeserializeObject<PrintData.KitChenPrintData>(dataStr);
            
            if (data == null)
            {
                return jobList;
            }
            
            var printModelStr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON((width_p == 80 ? "11": "12"), "") : modelStr;

            List<PrintModel> models = JsonConvert.DeserializeObject<PrintModel[]>(printModelStr).ToList();

            // CustomerDataTrans reads the Show flags from this models list and builds the goods
            // rows into customerEx.
            PrintData.KitChenPrintDataEx customerEx = CustomerDataTrans(data, width_p,models);

            // ImplantationData receives a newly deserialized list of models, not the same objects
            // that CustomerDataTrans read.
            var printInfos = ImplantationData(JsonConvert.DeserializeObject<PrintModel[]>(printModelStr).ToList(), customerEx);

            var job = new PrintJob();

            job.PrinterName = pName;
            job.netPrint = netPrint != "0";
            job.printInfos = printInfos;
            job.ModelStr = printModelStr;

            // The list gets a new PrintJob with the same field values. Its printInfos is the same
            // list object as job.printInfos.
            jobList.Add(new PrintJob()
            {
                netPrint = job.netPrint,
                PrinterName = job.PrinterName,
                printInfos = job.printInfos,
                ModelStr = job.ModelStr
            });

            // Tests the raw netPrint string, which gives the same result as !job.netPrint.
            if (netPrint == "0" && string.IsNullOrEmpty(modelStr))
            {
                PrintDriver.InitPrintSetting(pName, width_p, job.printInfos[job.printInfos.Count - 1].Start.Y + 10);
            }

            return jobList;
        }
        /// <summary>
        /// 顾客单数据转换
        /// </summary>
        /// <param name="data"></param>
        /// <param name="width_p"></param>
        /// <param name="printModels"></param>
        /// <returns></returns>
        public PrintData.KitChenPrintDataEx CustomerDataTrans(PrintData.KitChenPrintData data, int width_p, List<PrintModel> printModels)
        {
            // Copies the header fields. Only when goodsTypes is non-empty does it fill goodsList,
            // taxes and cusSerFee; otherwise they keep the Ex object's defaults.
            PrintData.KitChenPrintDataEx printData = new PrintData.KitChenPrintDataEx();

            #region 数据格式化
            printData.shopName = data.shopName;
            printData.title = data.title;
            printData.mealCode = data.mealCode;
            printData.termName = data.termName;
            printData.guestsCount = data.guestsCount;
            printData.cashierName = data.cashierName;
            // Description and time are joined with no separator between them.
            printData.crtTm = data.orderTmDesc + data.orderTm;
            // A present orderNo gets the "订单号：" prefix. Otherwise thirdOrderNo gets "账单号：", and
            // the prefix is printed even when thirdOrderNo is empty.
            printData.orderNo = !string.IsNullOrEmpty(data.orderNo) ? "订单号：" + data.orderNo : "账单号：" + data.thirdOrderNo;
            // With no supplied print time, the current local time is used in yyyy-MM-dd HH:mm:ss
            // form.
            printData.printTm = string.IsNullOrEmpty(data.printTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : data.printTm;
            printData.userMemo = data.userMemo;
            printData.depositRemarks = data.depositRemarks;
            printData.buffetTimeLimit = data.buffetTimeLimit;
            printData.orderAmt = data.orderAmt;
            printData.orderTotalAmt = data.orderTotalAmt;
            #region 二维码
            if(!string.IsNullOrEmpty(data.qrCodeUrl))
            {
                printData.qrCodeUrl = data.qrCodeUrl;
            }
            #endregion

            #region 解析菜单
            // Every flag defaults to false except showRemark. A flag keeps its default when the
            // template has no goodsList model or no sub-model with the matching id.
            bool goodsIdx = false;
            bool goodsLine = false;
            bool goodsType = false;
            bool goodsTypePrice = false;
            bool specText = false;
            bool specTypeText = false;
            bool specSmTypeALine = false;
            bool goodsUnit = false;
            bool specSmTypePrice = false;
            bool showGiftTag = false;
            bool showDishCashierName = false;
            bool showPrice = false;
            bool showRemark = true;//默认true
            List<PrintData.KitChenGoodInfo> refundItems;
            string totalFeeData = "";
            string totalTaxFee = "";
            // Only the first model with id "goodsList" is read. The loop breaks after it, and also
            // when its SubModels is null, which leaves every flag at its default.
            foreach (PrintModel m in printModels)
            {
                if (m.Id == "goodsList")
                {
                    if (m.SubModels == null)
                        break;
                    foreach (PrintModel m2 in m.SubModels)
                    {
                        if (m2.Id == "goodsList.goodsIdx")
                        {
                            goodsIdx = m2.Show;
                        }
                        else if (m2.Id == "goodsList.goodsLine")
                        {
                            goodsLine = m2.Show;
                        }
                        else if (m2.Id == "goodsList.goodsType")
                        {
                            goodsType = m2.Show;
                        }
                        else if (m2.Id == "goodsList.goodsTypePrice")
                        {
                            goodsTypePrice = m2.Show;
                        }
                        else if (m2.Id == "goodsList.specText")
                        {
                            specText = m2.Show;
                        }
                        else if (m2.Id == "goodsList.specTypeText")
                        {
                            specTypeText = m2.Show;
                        }
                        else if (m2.Id == "goodsList.specSmTypeALine")
                        {
                            specSmTypeALine = m2.Show;
                        }
                        else if (m2.Id == "goodsList.goodsUnit")
                        {
                            goodsUnit = m2.Show;
                        }
                        else if (m2.Id == "goodsList.specSmTypePrice")
                        {
                            specSmTypePrice = m2.Show;
                        }
                        else if (m2.Id == "goodsList.showGiftTag")
                        {
                            showGiftTag = m2.Show;
                        }
                        else if (m2.Id == "goodsList.showDishCashierName")
                        {
                            showDishCashierName = m2.Show;
                        }
                        else if (m2.Id == "goodsList.showPrice")
                        {
                            showPrice = m2.Show;
                        }
                        else if (m2.Id == "goodsList.showRemark")
                        {
                            showRemark = m2.Show;
                        }
                    }
                    break;
                }
            }
            //抽取有退菜情况的菜单项
            refundItems = new List<PrintData.KitChenGoodInfo>();
            // refundItems gathers refunded items from every type when type headings are off, so
            // that they all print together after the last type.
            if (data.goodsTypes != null && data.goodsTypes.Length > 0)
            { 
                // goodsList starts empty here and is only ever appended to.
                printData.goodsList = "";
                // 商品序号
                int idx = 0;
                // idx is declared outside this loop, so item numbering runs on across types
                // instead of restarting at 1.
                for (int i1 = 0; i1 < data.goodsTypes.Length; i1++)
                {
                    PrintData.KitChenGoodInfo[] goodsTypeItems = data.goodsTypes[i1].goods;
                    // items is a working list that can be reordered and filtered. Its elements are
                    // the same objects as in the data, so the name edits below change the data
                    // too.
                    List<PrintData.KitChenGoodInfo> items = goodsTypeItems.ToList();

                    #region 退菜部分
                    foreach (PrintData.KitChenGoodInfo item in goodsTypeItems)
                    {
                        // Any existing "(赠)" is removed first, so the tag is present only when
                        // showGiftTag and a "0" price add it again below.
                        item.goodsName = item.goodsName.Replace("(赠)", "");
                        
                        if (item.goodsName.Contains("(退)"))
                        {
                            // Every item with the same name, this one included, leaves the working
                            // list. It is then either added back at the end of this type, or held
                            // for the end of the last type. For example, [A, B(退), C] with
                            // goodsType on becomes [A, C, B(退)].
                            items.RemoveAll((PrintData.KitChenGoodInfo x) => { return x.goodsName == item.goodsName; });
                            //退菜显示原因逻辑需要与打印菜单退菜位置一致
                            if (goodsType)
                            {
                                items.Add(item);
                            }
                            else
                            {
                                refundItems.Add(item);
                            }
                        }
                        
                        // 赠菜名字显示：显示为“(赠)鸭血豆腐”格式
                        //如果需要对赠菜修改名字，请不要直接修改【item.goodsName】，而是单独提取一个goodsName变量，否则会去掉后续菜品的赠菜判断
                        if (showGiftTag && item.goodsPrice == "0")
                        {
                            // The gift test compares the price string exactly to "0", so "0.00" is
                            // not tagged.
                            item.goodsName = "(赠)" + item.goodsName;
                        }
                        if (showDishCashierName && !string.IsNullOrEmpty(item.dishCashierName))
                        {
                            // The salesperson name is appended in full-width parentheses after the
                            // dish name.
                            item.goodsName = item.goodsName + "（导购员：" + item.dishCashierName + "）";
                        }
                    }
                    // Held refund items are added once, to the last type only, and only when type
                    // headings are off.
                    if (i1 == data.goodsTypes.Length - 1 && !goodsType)
                    {
                        items.AddRange(refundItems);
                    }

                    #endregion

                    #region 菜总费/税总费
                    // Service-fee and tax rows are taken out of the list. Their totals are kept in
                    // variables that every type overwrites, so a later type holding such a row
                    // replaces an earlier value.
                    var totalFee = items.FirstOrDefault(x => x.detailType == "CUS_SERFEE");
                    if (totalFee != null)
                    {
                        totalFeeData = totalFee.totalPrice;
                    }

                    var taxTotalFee = items.FirstOrDefault(x => x.detailType == "CUS_TAXFEE");
                    if (taxTotalFee != null)
                    {
                        totalTaxFee = taxTotalFee.totalPrice;
                    }
                    //总费用不展示
                    items.RemoveAll((PrintData.KitChenGoodInfo x) => { return x.detailType == "CUS_SERFEE" || x.detailType == "CUS_TAXFEE"; });
                    #endregion
                    // The row loop runs over the filtered and reordered list, not the type's
                    // original goods array.
                    goodsTypeItems = items.ToArray();
                    for (int i2 = 0; i2 < goodsTypeItems.Length; i2++)
                    {
                        PrintData.KitChenGoodInfo item = goodsTypeItems[i2];
                        // A heading row comes before the first remaining item of each type. A type
                        // with no items left after filtering gets no heading.
                        if (i2 == 0)
                        {
                            var goodsTypeText = data.goodsTypes[i1].typeName;
                            // 展示分类小计
                            if (goodsTypePrice)
                            {
                                // 过滤套餐明细及无金额商品
                                List<PrintData.KitChenGoodInfo> goods = goodsTypeItems.Where(x => !string.IsNullOrWhiteSpace(x.totalPrice) && x.pkgFlag != "1").ToList();
                                // The subtotal leaves out package-detail rows (pkgFlag "1") and
                                // blank totals. It is appended only when above zero; totals 12.5
                                // and 8 would add " 小计：20.5".
                                decimal typeTotalPrice = goods.Sum(x => NumberConver.GetDecimal(x.totalPrice));
                                if (typeTotalPrice > 0)
                                {
                                    goodsTypeText += " 小计：" + typeTotalPrice.ToString();
                                }
                            }
                            // The heading row carries the type text, drawn by GetLineStr in
                            // full-width parentheses, or a plain line when the name is empty.
                            // Empty name, price and quantity fields follow, and 0x1D closes the
                            // row.
                            printData.goodsList += "goodsList.goodsType\x1F" + ((string.IsNullOrEmpty(goodsTypeText) ? GetLineStr("", width_p) : GetLineStr("（" + goodsTypeText + "）", width_p))) + "\x1E";
                            printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                            printData.goodsList += "goodsList.cashierDisPrice\x1F" + "\x1E";
                            printData.goodsList += "goodsList.goodsNumber\x1F" + "\x1E";
                            printData.goodsList += "\x1D";
                        }

                        string goodsName = item.goodsName;
                        // Package-detail rows get no number, so they do not advance idx; the third
                        // normal item shows as "3.".
                        if (goodsIdx && "1" != item.pkgFlag)
                        {
                            idx++;
                            goodsName = idx.ToString() + "." + item.goodsName;
                        }
                        // Clearing _remarks on the item itself also stops the later remark rows.
                        if (!showRemark)
                        {
                            item._remarks = "";
                        }

                        // In any spec mode, a trailing "[...]" is cut from the name, because the
                        // specs print on rows of their own; "2.Fish[Large]" becomes "2.Fish". The
                        // cut needs '[' past position 0 and a non-empty goodsSpecList. With no
                        // spec mode, remarks go inline in 【】 after trimming spaces and '-'.
                        if (specText || specTypeText || specSmTypeALine)
                        {
                            if (goodsName.LastIndexOf('[') > 0 && item.goodsSpecList.Count > 0)
                            {
                                goodsName = goodsName.Substring(0, goodsName.LastIndexOf('['));
                            }
                            goodsName = goodsName.Replace("[]", "");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(item._remarks))
                            {
                                goodsName = goodsName + "【" + item._remarks.Trim().Trim('-') + "】";
                            }
                        }
                        printData.goodsList += "goodsList.goodsName\x1F" + goodsName + "\x1E";

                        // 商品价格格式检验
                        if ((goodsName.Trim().StartsWith("*") & showPrice) || !goodsName.Trim().StartsWith("*"))
                        {
                            // A name starting with "*" gets price and total columns only when
                            // showPrice is on; any other name always gets them.
                            printData.goodsList += "goodsList.cashierDisPrice\x1F" + "  " + item.goodsPrice + "\x1E";
                        }
                        // The quantity has the unit appended directly, with no space, when
                        // goodsUnit is on.
                        printData.goodsList += "goodsList.goodsNumber\x1F" + item.goodsNumber + (goodsUnit ? item.goodsUnit : "") + "\x1E";
                        if ((goodsName.Trim().StartsWith("*") & showPrice) || !goodsName.Trim().StartsWith("*"))
                        {
                            printData.goodsList += "goodsList.totalPrice\x1F" + item.totalPrice + "\x1E";
                        }
                        printData.goodsList += "\x1D";

                        // 套餐明细商品缩进
                        var preSpace = item.pkgFlag == "1" ? "  " : "";
                        // Only one spec style prints: specSmTypeALine comes before specTypeText,
                        // which comes before specText. preSpace indents package-detail specs by
                        // two spaces.
                        if (specSmTypeALine)
                        {
                            // Each non-empty spec gets its own row with a single leading "-"; an
                            // existing leading '-' is trimmed first, so it is not doubled.
                            List<string> specList = PrintData.goodsSpec.GetSpecList(item.goodsSpecList, specSmTypePrice);
                            foreach (string spec in specList)
                            {
                                if (string.IsNullOrEmpty(spec))
                                {
                                    continue;
                                }
                                printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                                printData.goodsList += "goodsList.cashierDisPrice\x1F" + "\x1E";
                                printData.goodsList += "goodsList.goodsNumber\x1F" + "\x1E";
                                printData.goodsList += "goodsList.totalPrice\x1F" + "\x1E";
                                printData.goodsList += "goodsList.specSmTypeALine\x1F" + preSpace + "-" + spec.Trim().TrimStart('-') + "\x1E";
                                printData.goodsList += "\x1D";
                            }
                        }
                        else if (specTypeText)
                        {
                            // Each spec's FullSpec text gets its own row. Empty specs are not
                            // filtered out here.
                            foreach (PrintData.goodsSpec spec in item.goodsSpecList)
                            {
                                printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                                printData.goodsList += "goodsList.cashierDisPrice\x1F" + "\x1E";
                                printData.goodsList += "goodsList.goodsNumber\x1F" + "\x1E";
                                printData.goodsList += "goodsList.totalPrice\x1F" + "\x1E";
                                printData.goodsList += "goodsList.specTypeText\x1F" + preSpace + spec.FullSpec() + "\x1E";
                                printData.goodsList += "\x1D";
                            }
                        }
                        else if (specText)
                        {
                            // Specs with a description are joined onto one row with no separator,
                            // after Distinct drops exact duplicates. A remark with a full-width
                            // colon after position 0 is moved onto this row and cleared, so the
                            // remark row below skips it.
                            List<string> specList = new List<string>();
                            foreach (PrintData.goodsSpec spec in item.goodsSpecList)
                            {
                                if (!string.IsNullOrEmpty(spec.specDesc))
                                {
                                    specList.Add(spec.ALineSpec());
                                }
                            }
                            if (!string.IsNullOrEmpty(item._remarks) && item._remarks.IndexOf("：") > 0)
                            {
                                specList.Add("【" + item._remarks.Trim().TrimStart('-') + "】");
                                item._remarks = "";
                            }
                            if (specList.Count > 0)
                            {
                                specList = specList.Distinct().ToList();
                                string goodsSpecText = string.Join("", specList);
                                printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                                printData.goodsList += "goodsList.cashierDisPrice\x1F" + "\x1E";
                                printData.goodsList += "goodsList.goodsNumber\x1F" + "\x1E";
                                printData.goodsList += "goodsList.totalPrice\x1F" + "\x1E";
                                printData.goodsList += "goodsList.specText\x1F" + preSpace + goodsSpecText + "\x1E";
                                printData.goodsList += "\x1D";
                            }
                        }
                        //退菜做法要显示
                        if (item._addPriceList != null && item._addPriceList.Length > 0)
                        {
                            // Each add-price entry prints its detailDesc on its own practice row.
                            // Only when there are none does goodsExtraDesc print instead, in its
                            // full or Ex form depending on specSmTypePrice.
                            for (int i3 = 0; i3 < item._addPriceList.Length; i3++)
                            {
                                printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                                printData.goodsList += "goodsList.cashierDisPrice\x1F" + "\x1E";
                                printData.goodsList += "goodsList.goodsNumber\x1F" + "\x1E";
                                printData.goodsList += "goodsList.goodsPractice\x1F" + item._addPriceList[i3].detailDesc + "\x1E";
                                printData.goodsList += "\x1D";
                            }
                        }
                        else if (!string.IsNullOrEmpty(item.goodsExtraDesc))
                        {
                            printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                            printData.goodsList += "goodsList.cashierDisPrice\x1F" + "\x1E";
                            printData.goodsList += "goodsList.goodsNumber\x1F" + "\x1E";
                            printData.goodsList += "goodsList.goodsPractice\x1F" + (specSmTypePrice ? item.goodsExtraDesc : item.goodsExtraDescEx) + "\x1E";
                            printData.goodsList += "\x1D";
                        } if (item.goodsPracticeList != null && item.goodsPracticeList.Length > 0)
                        {
                            // Practice rows print whether or not the add-price or
                            // extra-description rows above were printed.
                            foreach (PrintData.GoodsPracticeDesc practice in item.goodsPracticeList)
                            {
                                printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                                printData.goodsList += "goodsList.cashierDisPrice\x1F" + "\x1E";
                                printData.goodsList += "goodsList.goodsNumber\x1F" + "\x1E";
                                printData.goodsList += "goodsList.goodsPractice\x1F" + practice.practiceDesc + "\x1E";
                                printData.goodsList += "\x1D";
                            }
                        }
                        // 备注打印
                        if (!string.IsNullOrEmpty(item._remarks) && ((specText || specTypeText || specSmTypeALine)))
                        {
                            // A separate remark row is needed only in spec modes; without them the
                            // remark was already put inline in the name.
                            printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                            printData.goodsList += "goodsList.cashierDisPrice\x1F" + "\x1E";
                            printData.goodsList += "goodsList.goodsNumber\x1F" + "\x1E";
                            printData.goodsList += "goodsList.goodsPractice\x1F" + preSpace + item._remarks.Trim() + "\x1E";
                            printData.goodsList += "\x1D";
                        }
                        // Both limits use the original goods array length, before refund and fee
                        // filtering. When headings are on, the last index of each type gets no
                        // separator line; with 3 goods, lines follow i2=0 and i2=1 only. No line
                        // ever follows the very last item of the last type.
                        bool isLastGoodsOfLastType = (i1 == data.goodsTypes.Length - 1) && (i2 == data.goodsTypes[i1].goods.Length - 1);
                        int showEndGoodsIndex = !goodsType ? data.goodsTypes[i1].goods.Length : data.goodsTypes[i1].goods.Length - 1;
                        if (goodsLine && i2 < showEndGoodsIndex && (!isLastGoodsOfLastType))
                        {
                            printData.goodsList += "goodsList.goodsLine\x1F" + GetLineStr("", width_p) + "\x1E";
                            printData.goodsList += "\x1D";
                        }
                    }
                }
                // Fee totals are set once, after all types, from the last values found.
                printData.taxes = totalTaxFee;
                printData.cusSerFee =  totalFeeData;
            }
            #endregion

            #endregion

            return printData;
        }
        #endregion

        #region 划菜单
        /// <summary>
        /// Builds the dish-completion slip with cache key "22" for widths under 70 and "23"
        /// otherwise. It returns printCount copies of one job, and an empty list when the data is
        /// null.
        /// </summary>
        public List<PrintJob> DishComplatePrint(string pName, string netPrint, int width_p, string dataStr, string modelStr = "",int printCount = 1)
        {
            List<PrintJob> jobList = new List<PrintJob>();

            PrintData.KitChenGoodsComplatePrintData data = JsonConvert.DeserializeObject<PrintData.KitChenGoodsComplatePrintData>(dataStr);
            
            if (data == null)
            {
                return jobList;
            }

            var printModelStr = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p < 70 ? "22" : "23", "") : modelStr;

            List<PrintModel> models = JsonConvert.DeserializeObject<PrintModel[]>(printModelStr).ToList();

            //划菜单的有效宽度不够，需要调 这个调整会影响到描述
            if (width_p > 70)
            { 
                width_p -= 4;
            }

            PrintData.KitChenGoodsComplatePrintDataEx customerEx = DishComplateDataTrans(data, width_p, models);

            // Like the customer receipt, ImplantationData gets a newly deserialized model list
            // rather than the one read during conversion.
            var printInfos = ImplantationData(JsonConvert.DeserializeObject<PrintModel[]>(printModelStr).ToList(), customerEx);

            var job = new PrintJob();

            job.PrinterName = pName;

            job.netPrint = netPrint != "0";

            job.printInfos = printInfos;
            job.ModelStr = printModelStr;

            // Adds printCount jobs that all share the same printInfos list. A count of 0 or less
            // adds none, yet the driver setup below still runs.
            for (; printCount > 0; printCount--)
            {
                jobList.Add(new PrintJob()
                {
                    netPrint = job.netPrint,
                    PrinterName = job.PrinterName,
                    printInfos = job.printInfos,
                    ModelStr = job.ModelStr
                });
            }

            if (netPrint == "0" && string.IsNullOrEmpty(modelStr))
            {
                // The driver gets the reduced width, not the width passed in.
                PrintDriver.InitPrintSetting(pName, width_p, job.printInfos[job.printInfos.Count - 1].Start.Y + 10);
            }

            return jobList;
        }
        /// <summary>
        /// 划菜单数据转换
        /// </summary>
        /// <param name="data"></param>
        /// <param name="width_p"></param>
        /// <param name="printModels"></param>
        /// <returns></returns>
        public PrintData.KitChenGoodsComplatePrintDataEx DishComplateDataTrans(PrintData.KitChenGoodsComplatePrintData data, int width_p, List<PrintModel> printModels)
        {
            // Builds the header, then encodes the goods rows only when the template has a
            // goodsList model with sub-models. Otherwise goodsList stays unset.
            PrintData.KitChenGoodsComplatePrintDataEx printData = new PrintData.KitChenGoodsComplatePrintDataEx();

            #region 数据格式化
            // The shop name comes from the cached "cache_login" entry, not from the order data.
            CacheLoginInfo loginInfo = JsonConvert.DeserializeObject<CacheLoginInfo>(CacheData.getItem("cache_login"));
            printData.shopName = loginInfo.shopName; //门店名称    
            printData.title = "【划菜单】";
            if (!string.IsNullOrEmpty(data.title))
            {
                printData.title = data.title; //打印抬头    
            }
            printData.mealCode = data.mealCode; //餐位码
            printData.tableName = data.tableName;
            printData.thirdOrderNo = data.thirdOrderNo;
            printData.orderNo = data.orderNo;
            // The print time is always the current time, in month-day form with no year.
            printData.printTm = DateTime.Now.ToString("MM-dd HH:mm:ss"); //打印时间    
            printData.orderSource = GetOrderSrc(data);
            printData.userMemo = data.userMemo; //订单备注    
            printData.appSn = data.appSn; //单号尾四码

            #region 解析菜单
            bool goodsIdx = false; //商品编号（序号）    
            bool goodsLine = false;//商品间分割线   
            bool specText = false;
            bool practiceTxt = false;
            bool dishUserMemo = false;
            bool goodsUnit = false;
            bool showGiftTag = false;

            // Only the first model with id "goodsList" is read; its Show flags start false.
            PrintModel goodType = printModels.FirstOrDefault(x => x.Id == "goodsList");
            if (goodType != null && goodType.SubModels != null)
            {
                foreach (PrintModel m2 in goodType.SubModels)
                {
                    if (m2.Id == "goodsList.goodsIdx")
                    {
                        goodsIdx = m2.Show;
                    }
                    else if (m2.Id == "goodsList.goodsLine")
                    {
                        goodsLine = m2.Show;
                    }
                    else if (m2.Id == "goodsList.specText")
                    {
                        specText = m2.Show;
                    }
                    else if (m2.Id == "goodsList.practiceTxt")
                    {
                        practiceTxt = m2.Show;
                    }
                    else if (m2.Id == "goodsList.dishUserMemo")
                    {
                        dishUserMemo = m2.Show;
                    }
                    else if (m2.Id == "goodsList.goodsUnit")
                    {
                        goodsUnit = m2.Show;
                    }
                    else if (m2.Id == "goodsList.showGiftTag")
                    {
                        showGiftTag = m2.Show;
                    }
                }
          
                // Rows are built inside the template check, so a template without goodsList
                // sub-models yields no goods rows even when detailList has entries.
                if (data.detailList != null && data.detailList.Length > 0)
                {
                    printData.goodsList = "";
                    // 商品序号
                    int idx = 0;
                    for (int i = 0; i < data.detailList.Length; i++)
                    {
                        PrintData.KitChenGoodsComplateBeans item = data.detailList[i];

                        string goodsName = item.goodsName;

                        // TryParse sets charge to 0 when parsing fails, so a non-empty price that
                        // is not a number is also tagged as a gift.
                        float charge;
                        //赠菜名字显示：显示为“(赠)鸭血豆腐”格式
                        //如果需要对赠菜修改名字，请不要直接修改【item.goodsName】，而是单独提取一个goodsName变量，否则会去掉后续菜品的赠菜判断
                        if (showGiftTag)
                        {
                            if (!string.IsNullOrEmpty(item.goodsPrice))
                            {
                                float.TryParse(item.goodsPrice, out charge);
                                if (charge == 0)
                                {
                                    goodsName = "(赠)" + goodsName;
                                }
                            }
                            // A zero cashierDisPrice also marks a gift, but the prefix is not
                            // added a second time.
                            if (!string.IsNullOrEmpty(item.cashierDisPrice))
                            {
                                float.TryParse(item.cashierDisPrice, out charge);
                                if (charge == 0 && !goodsName.StartsWith("(赠)"))
                                {
                                    goodsName = "(赠)" + goodsName;
                                }
                            }
                        }
                        
                        // Prefix order ends up as number, then "(包)", then gift tag, for example
                        // "3.(包)(赠)Tofu".
                        if (item.dishHasPackage == "1")
                        {
                            goodsName = "(包)" + goodsName;
                        }
            
                        if (goodsIdx)
                        {
                            idx++;
                            goodsName = idx.ToString() + "." + goodsName;
                        }

                        // For a package, the name is replaced by pkgName and keeps only the
                        // number, so the gift and "(包)" prefixes are dropped. A header row with
                        // empty counts comes first, then each child row indented with "   *".
                        if (item.pkgList!=null && !string.IsNullOrEmpty(item.pkgName))
                        {
                            if (goodsIdx)
                            {
                                goodsName = idx.ToString() + "." + item.pkgName;
                            }
                            else
                            {
                                goodsName = item.pkgName;
                            }

                            printData.goodsList += "goodsList.goodsName\x1F" + goodsName + "\x1E";
                            printData.goodsList += "goodsList.complateCount\x1F" + "\x1E";
                            printData.goodsList += "goodsList.remainingCount\x1F" + "\x1E";
                            printData.goodsList += "\x1D";
                            foreach (PrintData.KitChenGoodsComplateBeans pkgd in item.pkgList)
                            {
                                printData.goodsList += "goodsList.goodsName\x1F" + "   *" + pkgd.goodsName + "\x1E";
                                // Child counts carry the child's own unit when goodsUnit is on.
                                printData.goodsList += "goodsList.complateCount\x1F" + pkgd.complateCount + (goodsUnit ? pkgd.goodsUnit : "") + "\x1E";
                                printData.goodsList += "goodsList.remainingCount\x1F" + pkgd.remainingCount + (goodsUnit ? pkgd.goodsUnit : "") + "\x1E";
                                printData.goodsList += "\x1D";

                                if (specText && !string.IsNullOrEmpty(pkgd.specText))
                                {
                                    printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                                    printData.goodsList += "goodsList.complateCount\x1F" + "\x1E";
                                    printData.goodsList += "goodsList.remainingCount\x1F" + "\x1E";
                                    // Spec, practice and memo rows for package children are
                                    // indented six spaces, two more than for plain dishes.
                                    printData.goodsList += "goodsList.specText\x1F" + "      " + pkgd.specText + "\x1E";
                                    printData.goodsList += "\x1D";
                                }
                                if (practiceTxt && !string.IsNullOrEmpty(pkgd.practiceTxt))
                                {
                                    printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                                    printData.goodsList += "goodsList.complateCount\x1F" + "\x1E";
                                    printData.goodsList += "goodsList.remainingCount\x1F" + "\x1E";
                                    printData.goodsList += "goodsList.practiceTxt\x1F" + "      " + pkgd.practiceTxt + "\x1E";
                                    printData.goodsList += "\x1D";
                                }
                                if (dishUserMemo && !string.IsNullOrEmpty(pkgd.dishUserMemo))
                                {
                                    printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                                    printData.goodsList += "goodsList.complateCount\x1F" + "\x1E";
                                    printData.goodsList += "goodsList.remainingCount\x1F" + "\x1E";
                                    printData.goodsList += "goodsList.dishUserMemo\x1F" + "      备注：" + pkgd.dishUserMemo + "\x1E";
                                    printData.goodsList += "\x1D";
                                }
                            }
                        }
                        else
                        {
                            // With goodsLine on, the name is written to the goodsLine field and
                            // the row closes at once, so the counts print on a row of their own.
                            // With it off, name and counts share one row.
                            if (goodsLine)
                            {
                                printData.goodsList += "goodsList.goodsLine\x1F" + goodsName + "\x1E";
                                printData.goodsList += "\x1D";
                            }
                            else
                            {
                                printData.goodsList += "goodsList.goodsName\x1F" + goodsName + "\x1E";
                            }
                          
                            printData.goodsList += "goodsList.complateCount\x1F" + item.complateCount + (goodsUnit ? item.goodsUnit : "") + "\x1E";
                            printData.goodsList += "goodsList.remainingCount\x1F" + item.remainingCount + (goodsUnit ? item.goodsUnit : "") + "\x1E";
                            printData.goodsList += "\x1D";

                            if (specText && !string.IsNullOrEmpty(item.specText))
                            {
                                printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                                printData.goodsList += "goodsList.complateCount\x1F" + "\x1E";
                                printData.goodsList += "goodsList.remainingCount\x1F" + "\x1E";
                                // Detail rows of a plain dish are indented four spaces.
                                printData.goodsList += "goodsList.specText\x1F" + "    " + item.specText + "\x1E";
                                printData.goodsList += "\x1D";
                            }
                            if (practiceTxt && !string.IsNullOrEmpty(item.practiceTxt))
                            {
                                printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                                printData.goodsList += "goodsList.complateCount\x1F" + "\x1E";
                                printData.goodsList += "goodsList.remainingCount\x1F" + "\x1E";
                                printData.goodsList += "goodsList.practiceTxt\x1F" + "    " + item.practiceTxt + "\x1E";
                                printData.goodsList += "\x1D";
                            }
                            if (dishUserMemo && !string.IsNullOrEmpty(item.dishUserMemo))
                            {
                                printData.goodsList += "goodsList.goodsName\x1F" + "\x1E";
                                printData.goodsList += "goodsList.complateCount\x1F" + "\x1E";
                                printData.goodsList += "goodsList.remainingCount\x1F" + "\x1E";
                                printData.goodsList += "goodsList.dishUserMemo\x1F" + "    备注：" + item.dishUserMemo + "\x1E";
                                printData.goodsList += "\x1D";
                            }
                        }
                    }
                }
            }
            #endregion
            #endregion

            return printData;
        }
        #endregion
    }
}
