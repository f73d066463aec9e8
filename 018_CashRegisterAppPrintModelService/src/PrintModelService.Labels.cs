/*
 * Builds label and receipt print jobs by deserializing JSON goods data and a JSON template of
 * PrintModel items, adjusting the data fields, and passing both to ImplantationData.
 * ImplantationData fills each template item's Context from the same-named public property of the
 * data object. It expands list fields encoded with ASCII separators (29 between rows, 30 between
 * fields, 31 between key and value) into sub-model rows, then runs each shown item's Exec twice,
 * once for layout entries and once for entries flagged IsCmd, and sorts the result by start Y.
 * Templates and settings come from CacheData by type code unless the caller passes a template. For
 * local printing (netPrint "0") the entry points call PrintDriver.InitPrintSetting with a paper
 * size; the package, mark, expiry and meal paths skip that call when a template is passed in.
 * ImplantationData changes the models it receives, so each job needs its own freshly deserialized
 * model list.
 */
using CashRegisterApp.Common.Drivers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Drawing;
using Newtonsoft.Json;
using CashRegisterApp.PrintModelService.Components.PrintData;
using CashRegisterApp.Common.AppConfig;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {
        /// <summary>
        /// Builds one job per goods entry in the JSON array dataStr, using the price template named
        /// by the cached priceModelName. It returns an empty list when no name is cached, when a
        /// custom name is chosen but no priceModelList is cached, or when dataStr deserializes to
        /// null. Label size starts at 70 x 38 and is replaced by the size for the chosen template.
        /// </summary>
        public List<PrintJob> PricePrint(string pName, string netPrint, string dataStr)
        {
            string priceModelName = CacheData.getItem("priceModelName");
            int width_p = 70,
                height_p = 38;
            if (!string.IsNullOrEmpty(priceModelName))
            {
                // Built-in names fix the size: Sys1 and Sys4 are 95 x 38, Sys2 stays 70 x 38, and
                // Sys3 is 50 x 30. Any other name is looked up in the cached custom template list.
                switch (priceModelName)
                {
                    case "priceModel_Sys1":
                        width_p = 95;
                        break;
                    case "priceModel_Sys2":
                        width_p = 70;
                        break;
                    case "priceModel_Sys3":
                        width_p = 50;
                        height_p = 30;
                        break;
                    case "priceModel_Sys4":
                        width_p = 95;
                        break;
                    default:
                        string lmStr = CacheData.getItem("priceModelList");
                        if (string.IsNullOrEmpty(lmStr)) return new List<PrintJob>();
                        CustomPriceModel[] lmodels = JsonConvert.DeserializeObject<CustomPriceModel[]>(lmStr);
                        // The first entry whose name matches exactly supplies width and height; if
                        // none matches, the 70 x 38 defaults remain.
                        foreach (CustomPriceModel lm in lmodels)
                        {
                            if (lm.name.Equals(priceModelName))
                            {
                                width_p = lm.width;
                                height_p = lm.height;
                                break;
                            }
                        }
                        break;
                }
            }
            else return new List<PrintJob>();

            PricePrintData[] goodsPrintDatas = JsonConvert.DeserializeObject<PricePrintData[]>(dataStr);

            if (goodsPrintDatas == null) return new List<PrintJob>();

            // Type code 3 selects price templates. The JSON string is kept so that each goods
            // entry can get its own fresh model list further down.
            string modelJson = CacheData.GetModelJSON("3", priceModelName);
            // This list is used only to read the switch items below and is never passed to
            // ImplantationData.
            List<PrintModel> models = JsonConvert.DeserializeObject<PrintModel[]>(modelJson).ToList();
            
            // Cached per template. When it is "1", width and height are swapped for the local
            // printer setup, so a 95 x 38 label is set up as 38 x 95.
            bool isHPrint = CacheData.getItem("hPrint_" + priceModelName) == "1";
            List<PrintJob> ret = new List<PrintJob>();

            // The hidePriceFloat and priceAndUnit template items act as switches: each one is
            // active only when present with Show true, and it then changes the formatting of every
            // goods entry.
            PrintModel HidePriceItem = models.FirstOrDefault(x => x.Id == "hidePriceFloat");
            bool isHidePriceF = HidePriceItem != null && HidePriceItem.Show;

            PrintModel ItemPriceAndUnit = models.FirstOrDefault(x => x.Id == "priceAndUnit");
            bool isPriceAndUnit = ItemPriceAndUnit != null && ItemPriceAndUnit.Show;

            foreach (PricePrintData goodsPrintData in goodsPrintDatas)
            {
                // With hidePriceFloat on, the four main prices go through TrimPriceTailZero. The
                // mp2 to mp6 prices, when non-empty, are parsed with NumberConver.GetDecimal and
                // re-formatted with GetFormatString. Otherwise all nine fields go through
                // FormatPriceFixedTwo, empty ones included.
                if (isHidePriceF)
                {
                    goodsPrintData.goodsPrice = TrimPriceTailZero(goodsPrintData.goodsPrice);
                    goodsPrintData.memberPrice = TrimPriceTailZero(goodsPrintData.memberPrice);
                    goodsPrintData.actPrice = TrimPriceTailZero(goodsPrintData.actPrice);
                    goodsPrintData.price = TrimPriceTailZero(goodsPrintData.price);
                    if (!string.IsNullOrEmpty(goodsPrintData.mp2))
                    {
                        goodsPrintData.mp2 = NumberConver.GetFormatString(NumberConver.GetDecimal(goodsPrintData.mp2));
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp3))
                    {
                        goodsPrintData.mp3 = NumberConver.GetFormatString(NumberConver.GetDecimal(goodsPrintData.mp3));
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp4))
                    {
                        goodsPrintData.mp4 = NumberConver.GetFormatString(NumberConver.GetDecimal(goodsPrintData.mp4));
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp5))
                    {
                        goodsPrintData.mp5 = NumberConver.GetFormatString(NumberConver.GetDecimal(goodsPrintData.mp5));
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp6))
                    {
                        goodsPrintData.mp6 = NumberConver.GetFormatString(NumberConver.GetDecimal(goodsPrintData.mp6));
                    }
                }
                else
                {
                    goodsPrintData.goodsPrice = FormatPriceFixedTwo(goodsPrintData.goodsPrice);
                    goodsPrintData.memberPrice = FormatPriceFixedTwo(goodsPrintData.memberPrice);
                    goodsPrintData.actPrice = FormatPriceFixedTwo(goodsPrintData.actPrice);
                    goodsPrintData.price = FormatPriceFixedTwo(goodsPrintData.price);
                    goodsPrintData.mp2 = FormatPriceFixedTwo(goodsPrintData.mp2);
                    goodsPrintData.mp3 = FormatPriceFixedTwo(goodsPrintData.mp3);
                    goodsPrintData.mp4 = FormatPriceFixedTwo(goodsPrintData.mp4);
                    goodsPrintData.mp5 = FormatPriceFixedTwo(goodsPrintData.mp5);
                    goodsPrintData.mp6 = FormatPriceFixedTwo(goodsPrintData.mp6);
                }
                // A single space instead of an empty spec makes ImplantationData take its
                // whitespace branch. It prints " " and sets the goodsSpec#label caption to its
                // Name. An empty value would not set the caption.
                if (string.IsNullOrEmpty(goodsPrintData.goodsSpec))
                {
                    goodsPrintData.goodsSpec = " ";
                }
                // When the priceAndUnit item is shown and a unit exists, each non-empty price
                // field except price gets "/" and the unit appended. For example, goodsPrice
                // "12.50" with unit "kg" becomes "12.50/kg". This runs after formatting, so the
                // unit text never reaches the price formatters.
                if (!string.IsNullOrEmpty(goodsPrintData.goodsUnit) & isPriceAndUnit)
                {
                    if (!string.IsNullOrEmpty(goodsPrintData.goodsPrice))
                    {
                        goodsPrintData.goodsPrice = goodsPrintData.goodsPrice + "/" + goodsPrintData.goodsUnit;
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.memberPrice))
                    {
                        goodsPrintData.memberPrice = goodsPrintData.memberPrice + "/" + goodsPrintData.goodsUnit;
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.actPrice))
                    {
                        goodsPrintData.actPrice = goodsPrintData.actPrice + "/" + goodsPrintData.goodsUnit;
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp2))
                    {
                        goodsPrintData.mp2 = goodsPrintData.mp2 + "/" + goodsPrintData.goodsUnit;
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp3))
                    {
                        goodsPrintData.mp3 = goodsPrintData.mp3 + "/" + goodsPrintData.goodsUnit;
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp4))
                    {
                        goodsPrintData.mp4 = goodsPrintData.mp4 + "/" + goodsPrintData.goodsUnit;
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp5))
                    {
                        goodsPrintData.mp5 = goodsPrintData.mp5 + "/" + goodsPrintData.goodsUnit;
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp6))
                    {
                        goodsPrintData.mp6 = goodsPrintData.mp6 + "/" + goodsPrintData.goodsUnit;
                    }
                }
                // Each description becomes one row in the separator format ImplantationData
                // splits: key "descList.desc", ASCII 31, the text, ASCII 30, then ASCII 29 to end
                // the row. Two descriptions A and B give two rows, each holding one key/value
                // pair.
                if (goodsPrintData.goodsDescList != null && goodsPrintData.goodsDescList.Length > 0)
                {
                    goodsPrintData.descList = "";
                    foreach (var desc in goodsPrintData.goodsDescList)
                    {
                        goodsPrintData.descList += "descList.desc\x1F" + desc + "\x1E";
                        goodsPrintData.descList += (char)29;
                    }
                }
                // The printed name is always the main goods name and overwrites any goodsName in
                // the input.
                goodsPrintData.goodsName = goodsPrintData.mainGoodsName;

                // The template JSON is deserialized again for every entry because ImplantationData
                // changes Show, Context and SubModels on the models it receives. Reusing one list
                // would carry one entry's values into the next.
                List<PrintInfo> printInfos = ImplantationData(JsonConvert.DeserializeObject<PrintModel[]>(modelJson).ToList(), goodsPrintData);

                var printJob = new PrintJob();
                // Any netPrint value other than "0", null included, marks the job as a network
                // print.
                printJob.PrinterName = pName;
                printJob.netPrint = netPrint != "0";
                printJob.printInfos = printInfos;
                printJob.ModelStr = modelJson;

                printJob.ModelWidth = width_p;
                printJob.ModelHeight = height_p;
                // DataStr holds the entry after all the formatting above, not the raw input.
                printJob.DataStr = JsonConvert.SerializeObject(goodsPrintData);
                // For local printing the driver is set up once per entry, each time with the same
                // size, before the job is added.
                if (!printJob.netPrint)
                {
                    PrintDriver.InitPrintSetting(pName, isHPrint ? height_p : width_p, isHPrint ? width_p : height_p, 0, 0);
                }
                ret.Add(printJob);
            }
            return ret;
        }


        /// <summary>
        /// Single-entry variant: dataStr is one object and modelStr is the template supplied by the
        /// caller. No price formatting or driver setup happens here, and ModelWidth and ModelHeight
        /// are not set.
        /// </summary>
        public List<PrintJob> PricePrint(string pName, string netPrint, string dataStr, string modelStr)
        {
            PricePrintData goodsPrintData = JsonConvert.DeserializeObject<PricePrintData>(dataStr);

            List<PrintInfo> printInfos = ImplantationData(JsonConvert.DeserializeObject<PrintModel[]>(modelStr).ToList(), goodsPrintData);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName; 
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = printInfos;
            printJob.ModelStr = modelStr;

            return new List<PrintJob>() { printJob };

        }

        /// <param name="models">模板model对象</param>
        /// <param name="data">json数据</param>
        public List<PrintInfo> ImplantationData(List<PrintModel> models, object data)
        {
            // Fills models in place from data and returns the print entries. The first pass sets
            // Context, and in some cases Show or SubModels, for each shown item. The later passes
            // lay out the items that are still shown. CacheData.MinsedTabIndexs is cleared at the
            // start of every call.
            CacheData.MinsedTabIndexs.Clear();
            for (int i = 0; i < models.Count; i++)
            {
                if (!models[i].Show) continue;

                // Image items whose ImageType, written in decimal, starts with 3 (such as 3 or 30)
                // are barcodes. They stay shown only when their data field has a value. Other
                // images with an Id take their content from the data, and qrcodeUrlNew reads the
                // qrcodeUrl property.
                if (models[i].IsImage)
                {
                    int imageType = models[i].ImageType;
                    if (imageType.ToString().StartsWith("3")) //条码
                    {
                        string valStr = GetValueFromObj(data, models[i].Id);
                        models[i].Show = !string.IsNullOrEmpty(valStr);  //数据存在就显示否则不显示
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(models[i].Id)) continue;
                        if (models[i].Id == "qrcodeUrlNew")
                            models[i].Context = GetValueFromObj(data, "qrcodeUrl");
                        else
                            models[i].Context = GetValueFromObj(data, models[i].Id);
                    }
                }
                else if (string.IsNullOrEmpty(models[i].Id))    //字段属性为空，则为自定义文本打印
                {
                    models[i].Context = models[i].ShowTxt;
                }
                else
                {
                    // Ids with a dot after the first character are fields of a list group, like
                    // descList.desc. Their own Context is the static ShowTxt; per-row values come
                    // through the parent's SubModels. A ".title" item is blanked when the parent
                    // field is empty. Unless the Id also contains '#', processing of the item
                    // stops here.
                    if (models[i].Id.IndexOf(".") > 0)  //模板字段多级
                    {
                        if ("title".Equals(models[i].Id.Split('.')[1]) && (string.IsNullOrEmpty(GetValueFromObj(data, models[i].Id))))
                        {
                            models[i].Context = "";
                            continue;
                        }
                        else
                        {
                            models[i].Context = models[i].ShowTxt;
                            if (!models[i].Id.Contains("#")) continue;
                        }
                    }
                    // For plain fields, ShowTxt may wrap the value in a prefix and suffix around
                    // brackets. With ShowTxt "Price:[goodsPrice] yuan" and value "9.90", the
                    // prefix is "Price:" and the suffix " yuan", giving "Price:9.90 yuan". Without
                    // '[' the whole ShowTxt is the prefix.
                    if (models[i].SubModels == null)
                    {
                        int pos = models[i].ShowTxt.IndexOf('[');
                        string prefixStr = pos > -1 ? models[i].ShowTxt.Substring(0, pos) : models[i].ShowTxt;
                        //前缀处理
                        string goodsJsonVal = GetValueFromObj(data, models[i].Id);
                        // For detailList caption items the text is the item's Name, not data.
                        if (models[i].Id.Contains("#label") && models[i].Id.Contains("detailList"))
                        {
                            models[i].Context = models[i].Name;
                        }
                        else 
                        {
                            // Empty data prints nothing, or a single space when WrapH0 is set.
                            // Whitespace-only data prints a single space.
                            if (string.IsNullOrEmpty(goodsJsonVal))    //容错处理
                            {
                                models[i].Context = "";
                                if (models[i].WrapH0)
                                {
                                    models[i].Context = " ";
                                }
                            }
                            else if (string.IsNullOrWhiteSpace(goodsJsonVal))   //容错处理
                            {
                                models[i].Context = " ";
                            }
                            else
                            {
                                models[i].Context = prefixStr + goodsJsonVal;
                                if (models[i].ShowTxt.LastIndexOf(']') > 0)
                                {
                                    //说明有后缀的处理
                                    string lastTxt = models[i].ShowTxt.Substring(models[i].ShowTxt.LastIndexOf(']') + 1);
                                    models[i].Context += lastTxt;
                                }
                            }
                            // Once a field has any content, its caption item (the Id plus
                            // "#label") gets the caption's Name as its Context. For guestsCount
                            // holding only a space, the caption is a space too. An empty Context
                            // leaves the caption as it was.
                            if (!string.IsNullOrEmpty(models[i].Context))
                            {
                                var labelId = models[i].Id + "#label";
                                var label = models.Where(x => x.Id == labelId).FirstOrDefault();
                                if (label != null)
                                {
                                    if (models[i].Id == "guestsCount" && models[i].Context == " ")
                                    {
                                        label.Context = " ";
                                    }
                                    else
                                    {
                                        label.Context = label.Name;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // An empty SubModels list is built from the shown items whose Id's first
                        // segment equals this Id, sorted by Y. Each copy keeps its X, MaxWidth and
                        // alignment, takes FontSize and DoubleHeight from the parent, and gets a Y
                        // relative to the topmost child. For example, children at 40 and 52 become
                        // 0 and 12.
                        if (models[i].SubModels.Count == 0)
                        {
                            List<PrintModel> smallModels = models.FindAll(o => o.Show  && !string.IsNullOrEmpty(o.Id) && o.Id.Split('.').Length > 1 && o.Id.Split('.').First().Equals(models[i].Id));
                            if (smallModels.Count == 0) continue;
                            smallModels.Sort((a, b) => a.Y - b.Y);
                            foreach (var sm in smallModels)
                            {
                                models[i].SubModels.Add(new PrintModel()
                                {
                                    Show = true,
                                    Id = sm.Id,
                                    FontSize = models[i].FontSize,
                                    MaxWidth = sm.MaxWidth,
                                    X = sm.X,
                                    TextAlign = sm.TextAlign,
                                    IsCustomTxt = sm.IsCustomTxt,
                                    Y = sm.Y - smallModels[0].Y,
                                    DoubleHeight = models[i].DoubleHeight
                                });
                            }
                        }
                        if (models[i].SubModels.Count > 0)
                        {
                            string goodsJsonVal = GetValueFromObj(data, models[i].Id);
                            // With no list data the group is dropped: SubModels becomes null and
                            // the Context of each shown child item is cleared.
                            if (string.IsNullOrEmpty(goodsJsonVal))   // 容错处理
                            {
                                models[i].SubModels = null;
                                List<PrintModel> smallModels = models.FindAll(o => o.Show && !string.IsNullOrEmpty(o.Id) && o.Id.Split('.').Length > 1 && o.Id.Split('.').First().Equals(models[i].Id));
                                for (int j = 0; j < smallModels.Count; j++)
                                {
                                    smallModels[j].Context = "";
                                }

                            }
                            else
                            {
                                // The value is split into rows on ASCII 29, each row into fields
                                // on ASCII 30, and each field into key and value on ASCII 31.
                                // Empty rows and fields are skipped, so the trailing separators
                                // written by the builders add nothing. The row text descList.desc,
                                // ASCII 31, A, ASCII 30 yields one pair with key descList.desc and
                                // value A.
                                models[i].SubModelsContexts = new List<SubModelData[]>();

                                string[] items = goodsJsonVal.Split((char)29);
                                for (int j = 0; j < items.Length; j++)
                                {
                                    if (string.IsNullOrEmpty(items[j])) continue;
                                    string[] propArr = items[j].Split((char)30);
                                    List<SubModelData> ss = new List<SubModelData>();
                                    for (int z = 0; z < propArr.Length; z++)
                                    {
                                        if (string.IsNullOrEmpty(propArr[z])) continue;
                                        ss.Add(new SubModelData
                                        {
                                            key = propArr[z].Split((char)31)[0],
                                            value = propArr[z].Split((char)31)[1]
                                        });
                                    }
                                    models[i].SubModelsContexts.Add(ss.ToArray());
                                }
                            }
                        }
                    }
                }
            }
            List<PrintInfo> lcmds = new List<PrintInfo>();

            // The starting y is the first shown item's Y in template order, converted with
            // PrintModel.Inch2MM. It is read before the sort below, so it follows template order,
            // not the smallest Y.
            int y = 0;
            for (int i = 0; i < models.Count; i++)
            {
                if (models[i].Show)
                {
                    y = PrintModel.Inch2MM(models[i].Y);
                    break;
                }
            }
            models = models.Where(x => x.Show).OrderBy(x => x.Y).ToList();
            //一次处理文本和线条（先生成字体对应的文本宽对象，，在执行打印文本和线条打印命令）
            for (int i = 0; i < models.Count; i++)
            {
                var model = models[i];
                if (!model.Show) continue;
                // The same y is passed by reference through this loop and the command loop below,
                // and is not reset between them.
                var exeCmds = model.Exec(ref y, false);
                foreach (PrintInfo lmd in exeCmds) lcmds.Add(lmd);
            }

            //内容不空执行 ，条码设置
            for (int i = 0; i < models.Count; i++)
            {
                // A JSON round trip makes an independent copy, so the font sizes forced below do
                // not change the models used above. Sizes that are not a multiple of 8 become 16
                // if over 16, otherwise 8: 12 becomes 8, 20 becomes 16, and 24 stays.
                PrintModel tmp = JsonConvert.DeserializeObject<PrintModel>(JsonConvert.SerializeObject(models[i]));
                if (tmp.FontSize % 8 > 0)
                {
                    if (tmp.FontSize > 16)
                        tmp.FontSize = 16;
                    else
                        tmp.FontSize = 8;
                }
                if (tmp.SubModels != null)
                {
                    foreach (var item in tmp.SubModels)
                    {
                        if (item.FontSize % 8 > 0)
                        {
                            if (item.FontSize > 16)
                                item.FontSize = 16;
                            else
                                item.FontSize = 8;
                        }
                    }
                }
                if (tmp.Show)
                {
                    var pcmds = tmp.Exec(ref y, true);
                    foreach (PrintInfo lcmd in pcmds)
                    {
                        // Entries from this pass are flagged IsCmd, which sets them apart from the
                        // layout entries of the first pass.
                        lcmd.IsCmd = true;
                        lcmds.Add(lcmd);
                    }
                }
            }

            // Both kinds of entries end up in one list ordered by start Y.
            lcmds.Sort((a, b) => a.Start.Y - b.Start.Y);

            return lcmds;
        }

        /// <summary>
        /// Finds the public property of data named by the part of id before the first dot, matching
        /// case-sensitively, and returns its ToString. It returns "" when id is empty, no property
        /// matches, or the value is null. "descList.desc" reads descList, while "goodsName#label"
        /// matches only a property with that exact name.
        /// </summary>
        private string GetValueFromObj(object data, string id)
        {
            if (string.IsNullOrEmpty(id)) return "";
            string idFirst = id.Split('.')[0];
            PropertyInfo[] propertyInfos = data.GetType().GetProperties();

            foreach (PropertyInfo pi in propertyInfos)
            {
                if (pi.Name.Equals(idFirst))
                {
                    object val = pi.GetValue(data, null);
                    if (val != null)
                    {
                        return val.ToString();
                    }
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Package label job. It uses template type 4 from the cache unless modelStr is given. A
        /// missing nowTime is set to the current hour and minute.
        /// </summary>
        public List<PrintJob> PkgPrint(string pName, string netPrint, string dataStr, string modelStr = "")
        {
            PkgGoodsPrintData goodsPrintData = JsonConvert.DeserializeObject<PkgGoodsPrintData>(dataStr);

            if (goodsPrintData == null) return new List<PrintJob>();

            string data = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON("4", "") : modelStr;

            if (string.IsNullOrEmpty(goodsPrintData.nowTime))
            {
                goodsPrintData.nowTime = DateTime.Now.ToString("HH:mm");
            }
            if (goodsPrintData.goodsDescList!=null&&goodsPrintData.goodsDescList.Length>0)
            {
                goodsPrintData.descList = "";
                foreach (var desc in goodsPrintData.goodsDescList)
                {
                    goodsPrintData.descList += "descList.desc\x1F" + desc + "\x1E";
                    goodsPrintData.descList += (char)29;
                }
            }

            List<PrintModel> models = JsonConvert.DeserializeObject<PrintModel[]>(data).ToList();

            // Units are merged into values only when the template has a qrCode item, shown or not.
            // If priceUnit is shown, it is appended directly to every non-empty price ("9.90" and
            // "/kg" give "9.90/kg") and then cleared so it does not print again on its own.
            // weighterUnit is merged into goodsNumber the same way.
            PrintModel qrItem = models.FirstOrDefault(x => x.Id == "qrCode");
            PrintModel priceUnit = models.FirstOrDefault(x => x.Id == "priceUnit");
            PrintModel weighterUnit = models.FirstOrDefault(x => x.Id == "weighterUnit");
            if (qrItem != null)
            {
                if (priceUnit != null && priceUnit.Show)
                {
                    if (!string.IsNullOrEmpty(goodsPrintData.goodsPrice))
                    {
                        goodsPrintData.goodsPrice += goodsPrintData.priceUnit;
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.memberPrice))
                    {
                        goodsPrintData.memberPrice += goodsPrintData.priceUnit;
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp2))
                    {
                        goodsPrintData.mp2 += goodsPrintData.priceUnit;
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp3))
                    {
                        goodsPrintData.mp3 += goodsPrintData.priceUnit;
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp4))
                    {
                        goodsPrintData.mp4 += goodsPrintData.priceUnit;
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp5))
                    {
                        goodsPrintData.mp5 += goodsPrintData.priceUnit;
                    }
                    if (!string.IsNullOrEmpty(goodsPrintData.mp6))
                    {
                        goodsPrintData.mp6 += goodsPrintData.priceUnit;
                    }
                    goodsPrintData.priceUnit = "";
                }
                if (weighterUnit != null && weighterUnit.Show)
                {
                    if (!string.IsNullOrEmpty(goodsPrintData.goodsNumber))
                    {
                        goodsPrintData.goodsNumber += goodsPrintData.weighterUnit;
                    }
                    goodsPrintData.weighterUnit = "";
                }
            }

            List<PrintInfo> printInfos = ImplantationData(models, goodsPrintData);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = printInfos;
            printJob.ModelStr = data;
            // Driver setup runs only for local printing with the cached template. It uses the
            // cached markSetInfo size, or 40 x 30 when none is cached.
            if (!printJob.netPrint && string.IsNullOrEmpty(modelStr))
            {
                string ms = CacheData.getItem("markSetInfo");
                if (string.IsNullOrEmpty(ms))
                {
                    PrintDriver.InitPrintSetting(pName, 40, 30, 0, 0);
                }
                else
                {
                    MarkSetInfo markSetInfo = JsonConvert.DeserializeObject<MarkSetInfo>(ms);
                    PrintDriver.InitPrintSetting(pName, markSetInfo.markWidth, markSetInfo.markHeight, 0, 0);
                }
            }

            return new List<PrintJob>() { printJob };
        }

        /// <summary>
        /// Encodes comma-separated attributes, split on full-width or ASCII commas, as
        /// attrList.attr rows in the separator format ImplantationData parses. "Large, Hot" gives
        /// two rows with the trimmed values "Large" and "Hot". Null or empty input returns "".
        /// </summary>
        public static string BuildAttrListData(string mainGoodsAttr)
        {
            if (string.IsNullOrEmpty(mainGoodsAttr))
            {
                return "";
            }
            string attrs = "";
            string[] props = mainGoodsAttr.Split(new char[] { '，', ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in props)
            {
                if (string.IsNullOrWhiteSpace(item)) continue;
                attrs += "attrList.attr\x1F" + item.Trim() + "\x1E";
                attrs += (char)29;
            }
            return attrs;
        }


        /// <summary>
        /// Mark label job using template type 5. barCode62 falls back to orderNo, and a missing
        /// time becomes the current date and time. goodsName and attrList are taken from
        /// mainGoodsName and mainGoodsAttr before the template is filled.
        /// </summary>
        public List<PrintJob> MarkPrint(string pName, string netPrint, string dataStr, string modelStr = "")
        {
            MarkGoodsPrintData goodsPrintData = JsonConvert.DeserializeObject<MarkGoodsPrintData>(dataStr);
            if (goodsPrintData == null) return new List<PrintJob>();
            if (string.IsNullOrEmpty(goodsPrintData.barCode62)) 
                goodsPrintData.barCode62 = goodsPrintData.orderNo;

            string data = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON("5", "") : modelStr;

            if (string.IsNullOrEmpty(goodsPrintData.time))
            {
                goodsPrintData.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (goodsPrintData.goodsDescList != null && goodsPrintData.goodsDescList.Length > 0)
            {
                goodsPrintData.descList = "";
                foreach (var desc in goodsPrintData.goodsDescList)
                {
                    goodsPrintData.descList += "descList.desc\x1F" + desc + "\x1E";
                    goodsPrintData.descList += (char)29;
                }
            }
            goodsPrintData.goodsName = goodsPrintData.mainGoodsName;
            goodsPrintData.attrList = BuildAttrListData(goodsPrintData.mainGoodsAttr);



            List<PrintModel> models = JsonConvert.DeserializeObject<PrintModel[]>(data).ToList();

            List<PrintInfo> printInfos = ImplantationData(models, goodsPrintData);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = printInfos;
            printJob.ModelStr = data;
            // Uses the same setup rule as the package label: local printing without a caller
            // template, with the cached markSetInfo size or 40 x 30.
            if (!printJob.netPrint && string.IsNullOrEmpty(modelStr))
            {
                string ms = CacheData.getItem("markSetInfo");
                if (string.IsNullOrEmpty(ms))
                {
                    PrintDriver.InitPrintSetting(pName, 40, 30, 0, 0);
                }
                else
                {
                    MarkSetInfo markSetInfo = JsonConvert.DeserializeObject<MarkSetInfo>(ms);
                    PrintDriver.InitPrintSetting(pName, markSetInfo.markWidth, markSetInfo.markHeight, 0, 0);
                }
            }

            return new List<PrintJob>() { printJob };
        }

        /// <summary>
        /// Expiry-time label job using template type 35. A missing printTime becomes the current
        /// date, hour and minute. For local printing the driver size comes from max_w and max_h
        /// passed by the caller.
        /// </summary>
        public List<PrintJob> GoodsExpireTimePrint(string pName, string netPrint, int max_w, int max_h,string dataStr, string modelStr = "")
        {
            GoodsExpireTimePrintData goodsPrintData = JsonConvert.DeserializeObject<GoodsExpireTimePrintData>(dataStr);
            if (goodsPrintData == null) return new List<PrintJob>();

            string data = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON("35", "") : modelStr;

            if (string.IsNullOrEmpty(goodsPrintData.printTime))
            {
                goodsPrintData.printTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            }           
            List<PrintModel> models = JsonConvert.DeserializeObject<PrintModel[]>(data).ToList();
            List<PrintInfo> printInfos = ImplantationData(models, goodsPrintData);

            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = printInfos;
            printJob.ModelStr = data;

            if (!printJob.netPrint && string.IsNullOrEmpty(modelStr))
            {
                PrintDriver.InitPrintSetting(pName, max_w, max_h, 0, 0);               
            }

            return new List<PrintJob>() { printJob };
        }


        /// <summary>
        /// Meal receipt: template 6 for a width of 80 and template 7 for any other width. The data
        /// goes through ReceiptDataTrans before filling. Returns printCounts jobs; zero or less
        /// gives an empty list, but the local driver setup still runs.
        /// </summary>
        public List<PrintJob> MealReceiptPrint(string pName, string netPrint, int width_p, string dataStr, int printCounts, string modelStr = "")
        {
            List<PrintJob> ret = new List<PrintJob>();
            ReceiptPrintData goodsPrintData = JsonConvert.DeserializeObject<ReceiptPrintData>(dataStr);
            if (goodsPrintData == null) return ret;

            string data = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(width_p == 80 ? "6" : "7", "") : modelStr;
            List<PrintModel> models = JsonConvert.DeserializeObject<PrintModel[]>(data).ToList();

            ReceiptPrintDataEx receiptPrintDataEx = ReceiptDataTrans(goodsPrintData, width_p, models, "2");
            List<PrintInfo> printInfos0 = ImplantationData(models, receiptPrintDataEx);

            PrintModel model_shopName = models.FirstOrDefault(x => x.Id == "shopName");
            var lastPrintInfo = printInfos0.LastOrDefault();
            // When the template has a shopName item but hides it, and IsMiritro() returns false,
            // the shop name is appended twice: as a layout entry and as an IsCmd entry. Both sit 4
            // below the last entry produced by ImplantationData.
            if (model_shopName != null && model_shopName.Show == false && !IsMiritro())
            {
                printInfos0.Add(new PrintInfo() { Content = "门店名称：" + goodsPrintData.shopName, Id = "shopName", Start = new Point(0, lastPrintInfo.Start.Y + 4), StartF = new PointF(0, lastPrintInfo.StartF.Y + 4) });
                printInfos0.Add(new PrintInfo() { Content = "门店名称：" + goodsPrintData.shopName, Id = "shopName", IsCmd = true, Start = new Point(0, lastPrintInfo.Start.Y + 4), StartF = new PointF(0, lastPrintInfo.StartF.Y + 4) });

            }
            PrintJob printJob = new PrintJob();
            printJob.PrinterName = pName;
            printJob.netPrint = netPrint != "0";
            printJob.printInfos = printInfos0;
            printJob.ModelStr = data;

            //声明PrintJob，追加打印job小票 
           
            for (; printCounts > 0; printCounts--)
            {
                // Every copy shares the same printInfos list object rather than a copy of it.
                ret.Add(new PrintJob() { netPrint = printJob.netPrint, PrinterName = printJob.PrinterName, printInfos = printJob.printInfos, ModelStr = printJob.ModelStr });
            }

            if (netPrint == "0" && string.IsNullOrEmpty(modelStr))
            {
                // Paper height is the Y of the final entry plus 10. ImplantationData sorts by Y,
                // and any shop name entries come after it at 4 lower. So with a last filled entry
                // at 120, the shop name sits at 124 and the height is 134.
                PrintDriver.InitPrintSetting(pName, width_p, printJob.printInfos[printJob.printInfos.Count - 1].Start.Y + 10, 0, 0);
            }
            return ret;
        }

       
    }
}
