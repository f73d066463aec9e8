/*
 * Turns kitchen order data into the flat strings and print jobs used for kitchen slips. There are
 * two paths: a served-dish slip (DishComplateDataTrans, which uses GetOrderSrc for the
 * order-source label) and a goods-detail slip (GoodsDetailPrint, which calls
 * GoodsDetailPrintDataTrans and then ImplantationData). Both read on/off flags from the
 * "goodsList" sub-models of the print template. Each item line is written into goodsList as
 * entries of "fieldId" + U+001F (unit separator) + value + U+001E (record separator), and each
 * printed row ends with U+001D (group separator). Continuation rows give the leading columns empty
 * values so the extra text sits under the item.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.PrintModelService.Components.PrintData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {
        /// <summary>
        /// Builds the served-dish slip data from the order, the paper width and the parsed template
        /// models; width_p is not read here. Header fields are copied or derived first, then
        /// goodsList is built only when the template has a "goodsList" model with sub-models.
        /// Otherwise goodsList is never assigned.
        /// </summary>
        public KitChenGoodsComplatePrintDataEx DishComplateDataTrans(KitChenGoodsComplatePrintData data, int width_p, List<PrintModel> printModels)
        {
            var printDataEx = new KitChenGoodsComplatePrintDataEx();
            // The shop name comes from the login info cached as JSON under "cache_login", not from
            // the order data.
            var loginInfo = JsonConvert.DeserializeObject<CacheLoginInfo>(CacheData.getItem("cache_login"));
            printDataEx.shopName = loginInfo.shopName;

            // The default title label is used unless the order supplies a non-empty title of its
            // own.
            printDataEx.title = RenriTecConfig.zh("【划菜单】");
            if(!string.IsNullOrEmpty(data.title))
            {
                printDataEx.title = data.title;
            }
            printDataEx.mealCode = data.mealCode;
            printDataEx.tableName = data.tableName;
            printDataEx.thirdOrderNo = data.thirdOrderNo;
            printDataEx.orderNo = data.orderNo;
            // Print time uses a short month-day form with no year.
            printDataEx.printTm = DateTime.Now.ToString("MM-dd HH:mm:ss");
            printDataEx.orderSource = GetOrderSrc(data);
            printDataEx.userMemo = data.userMemo;
            printDataEx.appSn = data.appSn;

            // Every flag starts false, so a column or extra row whose sub-model is missing from
            // the template stays hidden.
            bool showGoodsIdx = false;
            bool showLineGoods = false;
            bool showSpecText = false;
            bool showpracticeTxt = false;
            bool showdishUserMemo = false;
            bool showgoodsUnit = false;
            bool showGiftTag = false;
            // Only the first model with Id "goodsList" is used; later duplicates are ignored.
            var goodsListModel = printModels.FirstOrDefault(x => x.Id == "goodsList");
            if (goodsListModel != null && goodsListModel.SubModels != null)
            {
                // Each matching sub-model sets its flag, so if an Id appears twice the last one in
                // the list wins.
                foreach (var item in goodsListModel.SubModels)
                {
                    if (item.Id == "goodsList.goodsIdx")
                    {
                        showGoodsIdx = item.Show;
                    }
                    if (item.Id == "goodsList.goodsLine")
                    {
                        showLineGoods = item.Show;
                    }
                    if (item.Id == "goodsList.specText")
                    {
                        showSpecText = item.Show;
                    }
                    if (item.Id == "goodsList.practiceTxt")
                    {
                        showpracticeTxt = item.Show;
                    }
                    if (item.Id == "goodsList.dishUserMemo")
                    {
                        showdishUserMemo = item.Show;
                    }
                    if (item.Id == "goodsList.goodsUnit")
                    {
                        showgoodsUnit = item.Show;
                    }
                    if (item.Id == "goodsList.showGiftTag")
                    {
                        showGiftTag = item.Show;
                    }
                }

                // A null or empty detail list leaves goodsList unassigned, even when the template
                // has a goodsList model.
                if (data.detailList != null && data.detailList.Length > 0)
                {
                    printDataEx.goodsList = "";
                    // index counts numbered items across the whole slip, not per group.
                    int index = 0;
                    for (int i = 0; i < data.detailList.Length; i++)
                    {
                        var things = data.detailList[i];

                        var goodsNameEx = things.goodsName;
                        // The gift tag is added when a price field is non-empty and parses to 0. A
                        // value that fails float.TryParse also leaves price at 0, so it gets
                        // tagged too. The goodsPrice check and the cashierDisPrice check each run
                        // on their own, so when both are zero the tag is added twice.
                        if (showGiftTag)
                        {
                            if (!string.IsNullOrEmpty(things.goodsPrice))
                            {
                                float price;
                                float.TryParse(things.goodsPrice, out price);
                                if (price == 0)
                                {
                                    goodsNameEx = RenriTecConfig.zh("(赠)") + goodsNameEx;
                                }
                            }
                            if (!string.IsNullOrEmpty(things.cashierDisPrice))
                            {
                                float price;
                                float.TryParse(things.cashierDisPrice, out price);
                                if (price == 0)
                                {
                                    goodsNameEx = RenriTecConfig.zh("(赠)") + goodsNameEx;
                                }
                            }
                        }
                        // dishHasPackage "1" puts the package prefix in front of any gift prefix;
                        // for example, a gift item ends up as package prefix, then gift prefix,
                        // then name.
                        if (things.dishHasPackage == "1")
                        {
                            goodsNameEx = RenriTecConfig.zh("(包)") + goodsNameEx;
                        }

                        if (showGoodsIdx)
                        {
                            index++;
                            // When numbering is on, the index is put in front of the name,
                            // keeping the gift and package prefixes added above.
                            goodsNameEx = index + "." + goodsNameEx;
                        }

                        // A package row replaces the name built above with pkgName, dropping the
                        // gift and package prefixes. It keeps the index number, which was already
                        // incremented at 117, so the package header and a plain item share the
                        // same numbering.
                        if (things.pkgList != null && !String.IsNullOrEmpty(things.pkgName))
                        {
                            if (showGoodsIdx)
                            {
                                goodsNameEx = index + "." + things.pkgName;
                            }
                            else
                            {
                                goodsNameEx = things.pkgName;
                            }

                            // The package header row has empty count columns; counts are printed
                            // only on its child rows.
                            printDataEx.goodsList += "goodsList.goodsName\u001F" + goodsNameEx + "\u001E";
                            printDataEx.goodsList += "goodsList.complateCount\u001F" + "" + "\u001E";
                            printDataEx.goodsList += "goodsList.remainingCount\u001F" + "" + "\u001E";
                            printDataEx.goodsList += "\u001D";
                            foreach (var kitChenPkg in things.pkgList)
                            {
                                // Child items are indented with three spaces and an asterisk so
                                // they read as parts of the package above.
                                printDataEx.goodsList += "goodsList.goodsName\u001F   *" + kitChenPkg.goodsName + "\u001E";
                                // The unit is appended right after the number when the unit flag
                                // is on; for example, count "2" with unit "kg" gives "2kg", and
                                // with the flag off gives "2".
                                printDataEx.goodsList += "goodsList.complateCount\u001F" + kitChenPkg.complateCount + (showgoodsUnit ? kitChenPkg.goodsUnit : "") + "\u001E";
                                printDataEx.goodsList += "goodsList.remainingCount\u001F" + kitChenPkg.remainingCount + (showgoodsUnit ? kitChenPkg.goodsUnit : "") + "\u001E";
                                printDataEx.goodsList += "\u001D";
                                // Spec, practice and memo rows for package children use a
                                // six-space indent, deeper than the four spaces used for plain
                                // items, so they line up under the indented child name.
                                if (showSpecText && !String.IsNullOrEmpty(kitChenPkg.specText))
                                {
                                    printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.complateCount\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.remainingCount\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.specText\u001F" + "      " + kitChenPkg.specText + "\u001E";
                                    printDataEx.goodsList += "\u001D";
                                }
                                if (showpracticeTxt && !String.IsNullOrEmpty(kitChenPkg.practiceTxt))
                                {
                                    printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.complateCount\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.remainingCount\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.practiceTxt\u001F" + "      " + kitChenPkg.practiceTxt + "\u001E";
                                    printDataEx.goodsList += "\u001D";
                                }
                                if (showdishUserMemo && !string.IsNullOrEmpty(kitChenPkg.dishUserMemo))
                                {
                                    printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.complateCount\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.remainingCount\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.dishUserMemo\u001F" + RenriTecConfig.zh("      备注：") + kitChenPkg.dishUserMemo + "\u001E";
                                    printDataEx.goodsList += "\u001D";
                                }
                            }
                        }
                        else
                        {
                            // With the line option on, the name goes into the goodsLine field and
                            // its row is closed at once. The counts then print on a row of their
                            // own under the name instead of beside it.
                            if (showLineGoods)
                            {
                                printDataEx.goodsList += "goodsList.goodsLine\u001F" + goodsNameEx + "\u001E";
                                printDataEx.goodsList += "\u001D";
                            }
                            else
                            {
                                // Without the line option, name and counts share one row, which is
                                // closed at 183.
                                printDataEx.goodsList += "goodsList.goodsName\u001F" + goodsNameEx + "\u001E";
                            }
                            printDataEx.goodsList += "goodsList.complateCount\u001F" + things.complateCount + (showgoodsUnit ? things.goodsUnit : "") + "\u001E";
                            printDataEx.goodsList += "goodsList.remainingCount\u001F" + things.remainingCount + (showgoodsUnit ? things.goodsUnit : "") + "\u001E";
                            printDataEx.goodsList += "\u001D";
                            // Each extra row is written only when its flag is on and the item has
                            // text for it. The three leading columns are blank so the text appears
                            // beneath the item.
                            if (showSpecText && !String.IsNullOrEmpty(things.specText))
                            {
                                printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.complateCount\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.remainingCount\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.specText\u001F" + "    " + things.specText + "\u001E";
                                printDataEx.goodsList += "\u001D";
                            }
                            if (showpracticeTxt && !String.IsNullOrEmpty(things.practiceTxt))
                            {
                                printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.complateCount\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.remainingCount\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.practiceTxt\u001F" + "    " + things.practiceTxt + "\u001E";
                                printDataEx.goodsList += "\u001D";
                            }
                            if (showdishUserMemo && !String.IsNullOrEmpty(things.dishUserMemo))
                            {
                                printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.complateCount\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.remainingCount\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.dishUserMemo\u001F" + RenriTecConfig.zh("    备注：") + things.dishUserMemo + "\u001E";
                                printDataEx.goodsList += "\u001D";
                            }
                        }

                    }
                }

            }



            return printDataEx;
        }

        /// <summary>
        /// Works out a display label for where the order came from. Delivery orders (orderType
        /// "02") start from a default delivery label and are overridden by a known channelType
        /// code. Any other order with channelType "06" gets its own label. A takeaway marker at the
        /// start of userMemo is checked next, and a dine-in label is used last. The result may then
        /// be renamed from cached config.
        /// </summary>
        private string GetOrderSrc(KitChenGoodsComplatePrintData item)
        {
            string orderSrc = "";
            if (item.orderType == "02")
            {
                orderSrc = RenriTecConfig.zh("小程序外卖");
                // These checks are separate ifs, not else-ifs, but no two test the same code, so
                // at most one overrides the default; an unknown code keeps the default delivery
                // label.
                if (item.channelType == "02")
                    orderSrc = RenriTecConfig.zh("淘宝闪购");
                if (item.channelType == "03" || item.channelType == "04" || item.channelType == "21")
                    orderSrc = RenriTecConfig.zh("美团外卖");
                if (item.channelType == "06")
                    orderSrc = RenriTecConfig.zh("小程序外卖");
                if (item.channelType == "09")
                    orderSrc = RenriTecConfig.zh("抖音外卖");
                if (item.channelType == "14")
                    orderSrc = RenriTecConfig.zh("澳觅外卖");
                if (item.channelType == "16")
                    orderSrc = RenriTecConfig.zh("京东外卖");
                if (item.channelType == "15")
                    orderSrc = RenriTecConfig.zh("抖音小时达");
                if (item.channelType == "17")
                    orderSrc = RenriTecConfig.zh("美团闪购");
                if (item.channelType == "18")
                    orderSrc = "Keeta";
                if (item.channelType == "19")
                    orderSrc = RenriTecConfig.zh("淘宝闪购·零售");
                if (item.channelType == "20")
                    orderSrc = "GrabFood";
                if (item.channelType == "50")
                    orderSrc = "TesTing";
                if (item.channelType == "51")
                    orderSrc = "DoorDash";
                if (item.channelType == "52")
                    orderSrc = "Uber Eats";
                if (item.channelType == "53")
                    orderSrc = "Grubhub";
                if (item.channelType == "54")
                    orderSrc = "GrabFood";
                if (item.channelType == "55")
                    orderSrc = "Foodpanda";
                if (item.channelType == "56")
                    orderSrc = "Deliveroo";
                if (item.channelType == "57")
                    orderSrc = "Deliverect";
            }
            else if (item.channelType == "06")
            {
                orderSrc = RenriTecConfig.zh("小程序订单");
            }

            // This runs only when no label was set above. Delivery orders and channel "06" orders
            // always have a label by this point, so only other orders reach the takeaway check.
            if (String.IsNullOrEmpty(orderSrc) && !String.IsNullOrEmpty(item.userMemo) && item.userMemo.StartsWith(RenriTecConfig.zh("[外带]")))
            {
                if (item.orderType == "01")
                {
                    orderSrc = RenriTecConfig.zh("小程序外带");
                }
                else
                {
                    orderSrc = RenriTecConfig.zh("外带");
                }
            }

            // Any order still without a label is treated as dine-in. orderType "01" picks the
            // first dine-in label and every other value the second.
            if (String.IsNullOrEmpty(orderSrc))
            {
                if (item.orderType == "01")
                {
                    orderSrc = RenriTecConfig.zh("小程序堂食");
                }
                else
                {
                    orderSrc = RenriTecConfig.zh("堂食");
                }
            }

            // Shops may rename labels through a JSON list cached under "orderSrcCfg"; with no
            // cached value the built-in label is returned unchanged.
            var orderSrcCfgItem = CacheData.getItem("orderSrcCfg");
            if (String.IsNullOrEmpty(orderSrcCfgItem)) return orderSrc;

            var orderSrcCfg = JsonConvert.DeserializeObject<List<OrderSourceConfig>>(orderSrcCfgItem);

            // The computed label is matched exactly against each entry's title. The first match
            // supplies desc as the returned text, and with no match the built-in label is kept.
            var orderSrcDesc = orderSrcCfg.FirstOrDefault(x => x.title == orderSrc);
            if (orderSrcDesc == null)
                return orderSrc;
            else
            {
                return orderSrcDesc.desc;
            }
        }

        /// <summary>
        /// Builds the print job list for a goods-detail slip. It turns the JSON order into print
        /// data, lays that data into the template with ImplantationData, and wraps the result in
        /// one PrintJob. It returns an empty list when the order JSON deserializes to null.
        /// </summary>
        public List<PrintJob> GoodsDetailPrint(string pName, string netPrint, int width_p, string dataStr,string modelStr = "")
        {
            var printJobs = new List<PrintJob>();

            var data = JsonConvert.DeserializeObject<KitChenPrintData>(dataStr);
            if (data == null) return printJobs;
            // A caller-supplied template wins. Otherwise the cached template is chosen by width:
            // 80 uses template "13" and every other width uses "14".
            var jsonStrModel = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "13" : "14", "") : modelStr;

            // The template JSON is parsed twice, here to read the display flags and again at 320
            // for ImplantationData, so each use gets its own model objects.
            var printModels = JsonConvert.DeserializeObject<PrintModel[]>(jsonStrModel).ToList();

            var printDataEx = GoodsDetailPrintDataTrans(data, width_p, printModels);

            var printInfos = ImplantationData(JsonConvert.DeserializeObject<PrintModel[]>(jsonStrModel).ToList(), printDataEx);
            var printJob = new PrintJob();
            printJob.PrinterName = pName;
            // Any netPrint value other than "0", null included, marks the job as a network print.
            printJob.netPrint = netPrint != "0" ? true : false;
            printJob.printInfos = printInfos;
            printJob.ModelStr = jsonStrModel;
            // The list receives a new PrintJob copied field by field from printJob; printJob
            // itself is kept only to supply values for the InitPrintSetting call below.
            printJobs.Add(new PrintJob()
            {
                netPrint = printJob.netPrint,
                PrinterName = printJob.PrinterName,
                printInfos = printJob.printInfos,
                ModelStr = printJob.ModelStr

            });
            // For local printing with the cached template, the page is set up with a height of the
            // last laid-out item's Start.Y plus 10. This needs printInfos to be non-empty; for
            // example, a last Y of 540 gives a height of 550.
            if (netPrint == "0" && string.IsNullOrEmpty(modelStr))
                PrintDriver.InitPrintSetting(pName, width_p, printJob.printInfos[printJob.printInfos.Count - 1].Start.Y + 10);

            return printJobs;
        }

        /// <summary>
        /// Maps the detail order data into the goods-detail slip fields and builds the goodsList
        /// string from the goods grouped by type. width_p is used only for the width of type
        /// headers and divider lines from GetLineStr.
        /// </summary>
        public KitChenPrintDataEx GoodsDetailPrintDataTrans(KitChenPrintData data,int width_p, List<PrintModel> printModels)
        {
            var printDataEx = new KitChenPrintDataEx();

            printDataEx.shopName = data.shopName;

            printDataEx.title = data.title;
            printDataEx.mealCode = data.mealCode;
            printDataEx.termName = data.termName;
            printDataEx.guestsCount = data.guestsCount;
            printDataEx.cashierName = data.cashierName;
            // The order time label and the time value are joined with no separator, so any spacing
            // must already be in orderTmDesc.
            printDataEx.crtTm = data.orderTmDesc + data.orderTm;
            // When orderNo is empty, the bill number label with thirdOrderNo is printed instead,
            // so the slip always shows one of the two numbers.
            printDataEx.orderNo = !String.IsNullOrEmpty(data.orderNo) ? RenriTecConfig.zh("订单号：") + data.orderNo : RenriTecConfig.zh("账单号：") + data.thirdOrderNo;
            // A printTm supplied by the caller is kept as given; the current full date-time is
            // used only when it is null or empty.
            printDataEx.printTm = string.IsNullOrEmpty(data.printTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : data.printTm;
           

            printDataEx.userMemo = data.userMemo;
            printDataEx.depositRemarks = data.depositRemarks;

            printDataEx.orderAmt = data.orderAmt;

            printDataEx.goodsTotalNumber = data.goodsTotalNumber;

            //是否显示序号
            bool showGoodsIdx = false;
            //是否显示分割线
            bool showLineGoods = false;

            //是否显示类型
            bool showGoodsType = false;
            //是否显示类型和价格
            bool showGoodsTypePrice = false;
            //是否显示规格
            bool showSpecText = false;
            //是否显示规格加价
            bool showSpecTypeText = false;
            //是否换行显示规格
            bool showSpecSmTypeALineText = false;

            //是否显示商品单位
            bool showGoodsUnit = false;
            //是否显示价格
            bool showSpecSmTypePrice = false;
            // Flags come only from the first "goodsList" model. The loop breaks after it, or
            // straight away if its SubModels is null, and in that case every flag stays false.
            foreach (var item in printModels)
            {
                if (item.Id == "goodsList")
                {
                    if (item.SubModels == null) break;
                    foreach (var subitem in item.SubModels)
                    {
                        if (subitem.Id == "goodsList.goodsIdx")
                        {
                            showGoodsIdx = subitem.Show;
                        }
                        if (subitem.Id == "goodsList.goodsLine")
                        {
                            showLineGoods = subitem.Show;
                        }

                        if (subitem.Id == "goodsList.goodsType")
                        {
                            showGoodsType = subitem.Show;
                        }
                        if (subitem.Id == "goodsList.goodsTypePrice")
                        {
                            showGoodsTypePrice = subitem.Show;
                        }
                        if (subitem.Id == "goodsList.specText")
                        {
                            showSpecText = subitem.Show;
                        }
                        if (subitem.Id == "goodsList.specTypeText")
                        {
                            showSpecTypeText = subitem.Show;
                        }
                        if (subitem.Id == "goodsList.specSmTypeALine")
                        {
                            showSpecSmTypeALineText = subitem.Show;
                        }
                        if (subitem.Id == "goodsList.goodsUnit")
                        {
                            showGoodsUnit = subitem.Show;
                        }
                        if (subitem.Id == "goodsList.specSmTypePrice")
                        {
                            showSpecSmTypePrice = subitem.Show;
                        }
                    }
                    break;
                }
            }

            // A null or empty goodsTypes array leaves goodsList unassigned. Each type's goods
            // array is indexed directly, so it must not be null.
            if (data.goodsTypes != null && data.goodsTypes.Length > 0)
            {
                printDataEx.goodsList = "";

                // The item number runs across all types, not per type.
                var index = 0;

                for (int i = 0; i < data.goodsTypes.Length; i++)
                {
                    for (int j = 0; j < data.goodsTypes[i].goods.Length; j++)
                    {
                        var things = data.goodsTypes[i].goods[j];

                        // The type header row is written before the first item of each type, so a
                        // type with no goods prints no header.
                        if (j == 0)
                        {
                            var descText = data.goodsTypes[i].typeName;
                            if (showGoodsTypePrice)
                            {
                                // The subtotal adds totalPrice for items with a non-blank price
                                // and pkgFlag other than "1". It is shown only when above zero;
                                // for example, 12.5 and 7.5 give a subtotal of 20, while an
                                // all-zero type shows the name alone.
                                var totalPrice = data.goodsTypes[i].goods.Where(x => !string.IsNullOrWhiteSpace(x.totalPrice) && x.pkgFlag != "1").Sum(x => NumberConver.GetDecimal(x.totalPrice));

                                if (totalPrice > 0)
                                {
                                    descText += RenriTecConfig.zh(" 小计：") + NumberConver.GetFormatString(totalPrice);
                                }
                            }

                            // An empty type name still prints a plain GetLineStr line, so types
                            // stay visually separated. A named type is wrapped in full-width
                            // parentheses inside the line.
                            printDataEx.goodsList += "goodsList.goodsType\u001F" + (String.IsNullOrEmpty(descText) ? GetLineStr("", width_p) : GetLineStr("（" + descText + "）", width_p)) + "\u001E";
                            printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                            printDataEx.goodsList += "goodsList.cashierDisPrice\u001F" + "" + "\u001E";
                            printDataEx.goodsList += "goodsList.goodsNumber\u001F" + "" + "\u001E";
                            printDataEx.goodsList += "\u001D";
                        }

                        var goodsNameExt = things.goodsName;

                        // Items with pkgFlag "1" are not numbered and do not advance the counter;
                        // for example, A, B (pkgFlag "1"), C print as "1.A", "B", "2.C".
                        if (showGoodsIdx && "1" != things.pkgFlag)
                        {
                            index++;
                            goodsNameExt = index + "." + things.goodsName;
                        }

                        // _remarks must not be null. The remark prefix label is removed and the
                        // rest trimmed, to get the bare remark text used for matching and display.
                        var _remarks = things._remarks.Replace(RenriTecConfig.zh("-备注："), "").Trim();
                        // When specs print on their own rows, the spec and remark text already
                        // inside the goods name is removed so it does not show twice.
                        if (showSpecText || showSpecTypeText || showSpecSmTypeALineText)
                        {
                            //以防止有漏删的
                            if (goodsNameExt.LastIndexOf('[') > 0 && things.goodsSpecList.Count > 0)
                            {
                                // The last bracketed part of the name is compared with the spec
                                // descriptions joined by commas, with full-width commas treated as
                                // ASCII. For example, "Tea[Large,Hot]" with specs Large and Hot
                                // becomes "Tea". A '[' at position 0 is not stripped, and a part
                                // that does not match is kept.
                                string goodsNameSpec = goodsNameExt.Substring(goodsNameExt.LastIndexOf('[')).TrimEnd(']').TrimStart('[').Replace('，', ',');
                                var specDescs = String.Join(",", things.goodsSpecList.Select(x => x.specDesc));
                                if (goodsNameSpec.Replace('，', ',') == specDescs.Replace('，', ','))
                                {
                                    goodsNameExt = goodsNameExt.Substring(0, goodsNameExt.LastIndexOf('['));
                                }
                            }
                            if(!string.IsNullOrEmpty(_remarks))
                            {
                                // Removing the remark can leave an empty "[]" in the name, which
                                // is then deleted too.
                                goodsNameExt = goodsNameExt.Replace(_remarks, "").Replace("[]", "");
                            }
                        }
                        else
                        {
                            // With every spec option off, the remark has no row of its own, so it
                            // is appended to the name in brackets instead.
                            if (!String.IsNullOrEmpty(_remarks))
                                goodsNameExt += RenriTecConfig.zh("【") + _remarks + "】";
                        }

                        printDataEx.goodsList += "goodsList.goodsName\u001F" + goodsNameExt + "\u001E";
                        // The unit-price column is filled from goodsPrice, though its field id is
                        // cashierDisPrice.
                        printDataEx.goodsList += "goodsList.cashierDisPrice\u001F" + things.goodsPrice + "\u001E";
                        printDataEx.goodsList += "goodsList.goodsNumber\u001F" + things.goodsNumber + (showGoodsUnit ? things.goodsUnit : "") + "\u001E";
                        printDataEx.goodsList += "goodsList.totalPrice\u001F" + things.totalPrice + "\u001E";
                        printDataEx.goodsList += "\u001D";

                        // Only one spec style is printed, in this order of priority: one row per
                        // entry from GetSpecList, then one row per spec with its full text, then
                        // all specs joined on a single row.
                        if (showSpecSmTypeALineText)
                        {
                            foreach (var spec in goodsSpec.GetSpecList(things.goodsSpecList, showSpecSmTypePrice))
                            {
                                if (!String.IsNullOrEmpty(spec))
                                {
                                    printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.cashierDisPrice\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.goodsNumber\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.totalPrice\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.specSmTypeALine\u001F-" + spec + "\u001E";
                                    printDataEx.goodsList += "\u001D";
                                }
                            }
                        }
                        else if (showSpecTypeText)
                        {
                            foreach (var spec in things.goodsSpecList)
                            {
                                if (!String.IsNullOrEmpty(spec.specDesc))
                                {
                                    printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.cashierDisPrice\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.goodsNumber\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.totalPrice\u001F" + "" + "\u001E";
                                    printDataEx.goodsList += "goodsList.specTypeText\u001F" + "-" + spec.FullSpec() + "\u001E";
                                    printDataEx.goodsList += "\u001D";
                                }
                            }
                        }
                        else if (showSpecText)
                        {
                            // Specs with an empty specDesc are skipped, and no row is written if
                            // none remain.
                            var goodsSpecs = new List<string>();
                            foreach (var spec in things.goodsSpecList)
                            {
                                if (!String.IsNullOrEmpty(spec.specDesc))
                                {
                                    goodsSpecs.Add(spec.ALineSpec());
                                }
                            }
                            var goodsSpecTxt = String.Join(",", goodsSpecs);
                            if (!String.IsNullOrEmpty(goodsSpecTxt))
                            {
                                printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.cashierDisPrice\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.goodsNumber\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.totalPrice\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.specText\u001F" + "-" + goodsSpecTxt + "\u001E";
                                printDataEx.goodsList += "\u001D";
                            }
                        }

                        // Add-price entries take priority: when there are any, goodsExtraDesc is
                        // not printed. Each entry is shown as its description, a plus sign and its
                        // price.
                        if (things._addPriceList != null && things._addPriceList.Length > 0)
                        {
                            for (int g = 0; g < things._addPriceList.Length; g++)
                            {
                                printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.cashierDisPrice\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.goodsNumber\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.goodsPractice\u001F" + things._addPriceList[g].detailDesc + "+" + things._addPriceList[g].price + "\u001E";
                                printDataEx.goodsList += "\u001D";
                            }
                        }
                        else if (!string.IsNullOrEmpty(things.goodsExtraDesc))
                        {
                            printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                            printDataEx.goodsList += "goodsList.cashierDisPrice\u001F" + "" + "\u001E";
                            printDataEx.goodsList += "goodsList.goodsNumber\u001F" + "" + "\u001E";
                            // The price flag chooses between the two prepared extra-description
                            // texts, goodsExtraDesc and goodsExtraDescEx.
                            printDataEx.goodsList += "goodsList.goodsPractice\u001F" + (showSpecSmTypePrice ? things.goodsExtraDesc : things.goodsExtraDescEx) + "\u001E";
                            printDataEx.goodsList += "\u001D";
                        }

                        if (things.goodsPracticeList != null && things.goodsPracticeList.Length > 0)
                        {
                            foreach (var practice in things.goodsPracticeList)
                            {
                                printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.cashierDisPrice\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.goodsNumber\u001F" + "" + "\u001E";
                                printDataEx.goodsList += "goodsList.goodsPractice\u001F" + practice.practiceDesc + "\u001E";
                                printDataEx.goodsList += "\u001D";    
                            }
                        }

                        //行数据备注信息
                        if (!string.IsNullOrEmpty(things._remarks) && (showSpecText || showSpecTypeText || showSpecSmTypeALineText))
                        {
                            printDataEx.goodsList += "goodsList.goodsName\u001F" + "" + "\u001E";
                            printDataEx.goodsList += "goodsList.cashierDisPrice\u001F" + "" + "\u001E";
                            printDataEx.goodsList += "goodsList.goodsNumber\u001F" + "" + "\u001E";
                            printDataEx.goodsList += "goodsList.goodsPractice\u001F" + things._remarks.Trim() + "\u001E";
                            printDataEx.goodsList += "\u001D";
                        }


                        //分割线
                        var isLastGoods = i == (data.goodsTypes.Length - 1) && j == (data.goodsTypes[i].goods.Length - 1);
                        // When type headers are shown, the last item of each type gets no divider,
                        // since the next type's header follows. For example, a type with 3 items
                        // gets dividers only after the first two.
                        var goodsLength = showGoodsType == false ? data.goodsTypes[i].goods.Length : data.goodsTypes[i].goods.Length - 1;
                        // No divider is written after the very last item of the slip, whatever the
                        // type setting.
                        if (showLineGoods && j < goodsLength && !isLastGoods)
                        {
                            printDataEx.goodsList += "goodsList.goodsLine\u001F" + GetLineStr("", width_p) + "\u001E";
                            printDataEx.goodsList += "\u001D";
                        }

                    }
                }

            }

            return printDataEx;
        }


        
    }
}
