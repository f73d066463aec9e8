/*
 * Turns JSON item data and JSON print templates into print jobs for price tags, fresh-produce
 * package labels, goods labels, expiry labels and meal receipts. Each public entry point parses
 * the data, picks a template (passed in, or read from CacheData by a template key) and rewrites
 * some data fields first: price formats, units, and list fields encoded as separator-delimited
 * strings. It then calls ImplantationData. That method fills each template model's Context from
 * the data object by reflection through GetValueFromObj and expands list models into sub-rows. It
 * runs every visible model twice, once for image drawing and once as font-clamped command output,
 * and returns the PrintInfo items sorted by Y. ImplantationData changes the models passed to it,
 * so callers hand it freshly parsed lists. Most entry points also size the paper with
 * PrintDriver.InitPrintSetting for local printers.
 */
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Timers;
using CashRegisterApp.Common.Drivers;
using Newtonsoft.Json;
using System.Collections.Generic;
using CashRegisterApp.PrintModelService.Components.PrintData;
using System.Drawing;
using Model = CashRegisterApp.PrintModelService.Components.PrintData.Model;
using HtmlContent = CashRegisterApp.PrintModelService.Components.PrintData.HtmlContent;
using HtmlTable = CashRegisterApp.PrintModelService.Components.PrintData.HtmlTable;
using HtmlText = CashRegisterApp.PrintModelService.Components.PrintData.HtmlText;
using Exception = System.Exception;
using CashRegisterApp.Common.AppConfig;
using System.Security.Cryptography;
using ZXing;
using System.Drawing.Printing;
using System.Windows.Forms.VisualStyles;
namespace CashRegisterApp.PrintModelService.Components
{
    public partial class PrintModelService
    {

        /// <summary>
        /// Builds one price-tag job per item in dataStr, all with the template named by the cached
        /// priceModelName. Nothing is printed if no template is selected or no data parses.
        /// </summary>
        public List<PrintJob> PricePrint(string pName, string netPrint, string dataStr)
        {
            // Without a selected template name there is no template to fill, so the method returns
            // an empty job list instead of failing.
            string selModelName = CacheData.getItem("priceModelName");
            if (string.IsNullOrEmpty(selModelName))
            {
                return new List<PrintJob>();
            }
            // These defaults are the width and height used for any template whose size is not set
            // below. They become ModelWidth and ModelHeight and feed InitPrintSetting.
            int width_p = 70;
            int height_p = 38;
            // Built-in template names map to fixed sizes. For example, priceModel_Sys3 gives 50 by
            // 30, while Sys1 and Sys4 widen to 95 and keep the default height of 38.
            switch (selModelName)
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
                // Any other name is a custom template. Its size is looked up by exact name in the
                // cached priceModelList JSON. If no entry matches, the 70 by 38 defaults stay.
                default:
                    var priceModelList = CacheData.getItem("priceModelList");
                    if (string.IsNullOrEmpty(priceModelList))
                    {
                        return new List<PrintJob>();
                    }

                    // The first entry whose name matches wins, and the loop stops there.
                    foreach (var item in JsonConvert.DeserializeObject<PrintData.CustomPriceModel[]>(priceModelList))
                    {
                        if (item.name.Equals(selModelName))
                        {
                            width_p = item.width;
                            height_p = item.height;
                            break;
                        }
                    }

                    break;
            }

            // A dataStr of JSON null deserializes to null and yields an empty job list.
            var datas = JsonConvert.DeserializeObject<PrintData.PricePrintData[]>(dataStr);
            if (datas == null)
            {
                return new List<PrintJob>();
            }
            // Key "3" selects the price-tag template group. The same JSON string is parsed again
            // for each item further down.
            var modelStr = CacheData.GetModelJSON("3", selModelName);
            // This parsed copy is only read for the hidePriceFloat and priceAndUnit flags. It is
            // never filled with data.
            var models = JsonConvert.DeserializeObject<PrintModel[]>(modelStr).ToList();
            // When the cached hPrint_ flag for this template is "1", the paper is set up rotated.
            // Width and height are swapped in the InitPrintSetting call, while ModelWidth and
            // ModelHeight keep the unswapped values.
            var H30_TRUE48 = CacheData.getItem("hPrint_" + selModelName) == "1";

            List<PrintJob> jobs = new List<PrintJob>();
            // Each switch comes from a template entry with that Id. A missing entry or one with
            // Show false leaves the switch off.
            var hidenFloatModel = models.FirstOrDefault(x => x.Id == "hidePriceFloat");
            bool hidenFloat = hidenFloatModel != null && hidenFloatModel.Show;
            var priceAndUnitModel = models.FirstOrDefault(x => x.Id == "priceAndUnit");
            bool priceAndUnit = priceAndUnitModel != null && priceAndUnitModel.Show;
            // Each item gets its own fresh copy of the template models, so Context, Show and
            // sub-model state written for one item do not carry over to the next one.
            foreach (var data in datas)
            {
                // The four main price fields go through TrimPriceTailZero. The optional mp2 to mp6
                // prices, when present, are parsed as decimals and reformatted with NumberConver.
                // This runs before the unit suffix is added, so the parser never sees text like
                // "/kg".
                if (hidenFloat)
                {
                    data.goodsPrice = TrimPriceTailZero(data.goodsPrice);
                    data.memberPrice = TrimPriceTailZero(data.memberPrice);
                    data.actPrice = TrimPriceTailZero(data.actPrice);
                    data.price = TrimPriceTailZero(data.price);
                    if (!string.IsNullOrEmpty(data.mp2))
                    {
                        data.mp2 = CashRegisterApp.Common.AppConfig.NumberConver.GetFormatString(CashRegisterApp.Common.AppConfig.NumberConver.GetDecimal(data.mp2));
                    }
                    if (!string.IsNullOrEmpty(data.mp3))
                    {
                        data.mp3 = CashRegisterApp.Common.AppConfig.NumberConver.GetFormatString(CashRegisterApp.Common.AppConfig.NumberConver.GetDecimal(data.mp3));
                    }
                    if (!string.IsNullOrEmpty(data.mp4))
                    {
                        data.mp4 = CashRegisterApp.Common.AppConfig.NumberConver.GetFormatString(CashRegisterApp.Common.AppConfig.NumberConver.GetDecimal(data.mp4));
                    }
                    if (!string.IsNullOrEmpty(data.mp5))
                    {
                        data.mp5 = CashRegisterApp.Common.AppConfig.NumberConver.GetFormatString(CashRegisterApp.Common.AppConfig.NumberConver.GetDecimal(data.mp5));
                    }
                    if (!string.IsNullOrEmpty(data.mp6))
                    {
                        data.mp6 = CashRegisterApp.Common.AppConfig.NumberConver.GetFormatString(CashRegisterApp.Common.AppConfig.NumberConver.GetDecimal(data.mp6));
                    }
                }
                // A blank spec becomes a single space. In ImplantationData a whitespace value
                // gives the field Context " ", which is non-empty, so its "#label" companion still
                // gets its name and the spec row keeps its label.
                if (string.IsNullOrEmpty(data.goodsSpec))
                {
                    data.goodsSpec = " ";
                }
                // With priceAndUnit on, each non-empty price gets "/unit" appended. For example,
                // goodsPrice "12.5" with goodsUnit "kg" becomes "12.5/kg". Empty prices stay empty
                // so they still print nothing.
                if (!string.IsNullOrEmpty(data.goodsUnit) && priceAndUnit)
                {
                    if (!string.IsNullOrEmpty(data.goodsPrice))
                    {
                        data.goodsPrice = data.goodsPrice + "/" + data.goodsUnit;
                    }
                    if (!string.IsNullOrEmpty(data.memberPrice))
                    {
                        data.memberPrice = data.memberPrice + "/" + data.goodsUnit;
                    }
                    if (!string.IsNullOrEmpty(data.actPrice))
                    {
                        data.actPrice = data.actPrice + "/" + data.goodsUnit;
                    }

                    if (!string.IsNullOrEmpty(data.mp2))
                    {
                        data.mp2 = data.mp2 + "/" + data.goodsUnit;
                    }
                    if (!string.IsNullOrEmpty(data.mp3))
                    {
                        data.mp3 = data.mp3 + "/" + data.goodsUnit;
                    }
                    if (!string.IsNullOrEmpty(data.mp4))
                    {
                        data.mp4 = data.mp4 + "/" + data.goodsUnit;
                    }
                    if (!string.IsNullOrEmpty(data.mp5))
                    {
                        data.mp5 = data.mp5 + "/" + data.goodsUnit;
                    }
                    if (!string.IsNullOrEmpty(data.mp6))
                    {
                        data.mp6 = data.mp6 + "/" + data.goodsUnit;
                    }
                }

                // Each description becomes one row in the list format ImplantationData splits: key
                // and value joined by \x1F, the cell ended by \x1E, the row ended by \x1D. For
                // example, ["fresh"] gives one row with key "descList.desc" and value "fresh".
                if (data.goodsDescList != null && data.goodsDescList.Length != 0)
                {
                    data.descList = "";
                    foreach (var desc in data.goodsDescList)
                    {
                        data.descList += "descList.desc\x1F" + desc + "\x1e";
                        data.descList += "\x1d";
                    }
                }

                // Templates read goodsName, so the main goods name replaces whatever goodsName the
                // data carried.
                data.goodsName = data.mainGoodsName;
                // ImplantationData gets a freshly parsed template for every item, because it
                // writes Context, Show and SubModels into the models it is given.
                var Prints = this.ImplantationData(JsonConvert.DeserializeObject<PrintModel[]>(modelStr).ToList(), data);

                //主打印机打印
                PrintJob singleJob = new PrintJob();
                singleJob.PrinterName = pName;
                // Any value other than "0", including null, marks the job as a network print.
                singleJob.netPrint = netPrint != "0";
                singleJob.printInfos = Prints;
                singleJob.ModelStr = modelStr;
                singleJob.ModelWidth = width_p;
                singleJob.ModelHeight = height_p;
                // DataStr stores the item after all the price, unit and description rewrites
                // above, not the raw input.
                singleJob.DataStr = JsonConvert.SerializeObject(data);
                if (!singleJob.netPrint)
                {
                    // For local printers the paper size is set once per item, with the same size
                    // each time.
                    PrintDriver.InitPrintSetting(pName, H30_TRUE48 ? height_p : width_p, H30_TRUE48 ? width_p : height_p, 0, 0);
                }

                jobs.Add(singleJob);


            }
            return jobs;


        }


        /// <summary>
        /// Prints a single price item with a caller-supplied template. This overload reads no
        /// cached size, sets no ModelWidth or ModelHeight and never calls InitPrintSetting.
        /// </summary>
        public List<PrintJob> PricePrint(string pName, string netPrint, string dataStr, string modelStr)
        {
            var data = JsonConvert.DeserializeObject<PrintData.PricePrintData>(dataStr);
            var models = JsonConvert.DeserializeObject<PrintModel[]>(modelStr).ToList();

            //主打印机打印
            var modConten = this.ImplantationData(models, data);

            // The job wraps the filled print infos and the template string unchanged. Network mode
            // follows the same "0" rule as the other methods.
            PrintJob singleJob = new PrintJob();
            singleJob.PrinterName = pName;
            singleJob.netPrint = netPrint != "0";
            singleJob.printInfos = modConten;
            singleJob.ModelStr = modelStr;

            var jobs = new List<PrintJob>();
            jobs.Add(singleJob);

            return jobs;
        }





        /// <summary>
        /// 将数据和包含数据字段匹配打印配置模板
        /// </summary>
        /// <param name="models">条码模板</param>
        /// <param name="data"></param>
        /// <returns></returns>
        public List<PrintInfo> ImplantationData(List<PrintModel> models, object data)
        {
            // Every fill starts by clearing the shared CacheData.MinsedTabIndexs list, so entries
            // left there by an earlier call do not carry into this one.
            CacheData.MinsedTabIndexs.Clear();
            // The first pass only writes Context, Show, SubModels and SubModelsContexts. Models
            // with Show false are skipped here and dropped before output.
            for (int i = 0; i < models.Count; i++)
            {
                if (models[i].Show)
                {
                    // Image models of an ImageType starting with "3" stay visible only when the
                    // data has a non-empty value for their Id. Other image models take the data
                    // value as Context, and qrcodeUrlNew reads the qrcodeUrl property.
                    if (models[i].IsImage)
                    {
                        //图片访问方式为http服务才可打开
                        var iType = models[i].ImageType;
                        if (iType.ToString().StartsWith("3"))
                        {
                            models[i].Show = !string.IsNullOrEmpty(GetValueFromObj(data, models[i].Id));
                        }
                        else if (!string.IsNullOrEmpty(models[i].Id))
                        {
                            if (models[i].Id == "qrcodeUrlNew") models[i].Context = GetValueFromObj(data, "qrcodeUrl");
                            else models[i].Context = GetValueFromObj(data, models[i].Id);
                        }

                    }
                    //不是图片
                    else if (string.IsNullOrEmpty(models[i].Id))
                    {
                        // A text model without an Id is fixed text, so its ShowTxt is printed as
                        // is.
                        models[i].Context = models[i].ShowTxt;
                    }
                    else
                    {
                        // A dotted Id such as "descList.title" belongs to a list model. A title
                        // whose list value is empty gets an empty Context. Any other dotted model
                        // shows its ShowTxt and is done, unless its Id also contains '#'.
                        if (models[i].Id.IndexOf(".") > 0)
                        {
                            if ("title".Equals(models[i].Id.Split('.')[1]) && string.IsNullOrEmpty(GetValueFromObj(data, models[i].Id)))
                            {
                                models[i].Context = "";
                                continue;
                            }
                            models[i].Context = models[i].ShowTxt;
                            if (!models[i].Id.Contains('#'))
                            {
                                continue;
                            }
                        }

                        //不是标题
                        if (models[i].SubModels == null)
                        {
                            // ShowTxt is a pattern with a bracketed placeholder. For example,
                            // "Price:[goodsPrice] each" with value "12" gives prefix "Price:".
                            // Context becomes "Price:12", and " each", the text after the last
                            // ']', is appended.
                            int index = models[i].ShowTxt.IndexOf('[');
                            string str = index > -1
                                ? models[i].ShowTxt.Substring(0, index)
                                : models[i].ShowTxt;
                            var val = GetValueFromObj(data, models[i].Id);
                            // Label models of detailList fields print their own Name rather than a
                            // data value.
                            if (models[i].Id.Contains("#label") && models[i].Id.Contains("detailList"))
                            {
                                models[i].Context = models[i].Name;
                            }
                            else
                            {
                                // An empty value clears the field, except for WrapH0 models, which
                                // keep a single space so their layout row stays. A whitespace-only
                                // value becomes exactly one space.
                                if (string.IsNullOrEmpty(val))
                                {
                                    models[i].Context = "";
                                    // 墨水屏批发标签模板:当单价为空时，备注三行排版需要保留标签显示
                                    if (models[i].WrapH0)
                                        models[i].Context = " ";
                                }
                                else if (string.IsNullOrWhiteSpace(val))
                                {
                                    models[i].Context = " ";
                                }
                                else
                                {
                                    models[i].Context = str + val;

                                    if (models[i].ShowTxt.LastIndexOf(']') > 0)
                                    {
                                        var endStr = models[i].ShowTxt.Substring(models[i].ShowTxt.LastIndexOf(']') + 1);
                                        models[i].Context += endStr;
                                    }
                                }

                                //若当前标签有数据，并找到指定的字段名称标签
                                if (!string.IsNullOrEmpty(models[i].Context))
                                {
                                    // When the field has content, its companion model with Id plus
                                    // "#label" shows its Name. For guestsCount holding only a
                                    // space, the label shows a space instead. Labels of empty
                                    // fields keep whatever Context the template gave them.
                                    var labelId = models[i].Id + "#label";
                                    var labelModel = models.Where(x => x.Id == labelId).FirstOrDefault();
                                    if (labelModel != null)
                                    {
                                        //就餐人数为空时，显示空格
                                        if (models[i].Id == "guestsCount" && models[i].Context == " ")
                                        {
                                            labelModel.Context = " ";
                                        }
                                        else
                                        {
                                            labelModel.Context = labelModel.Name;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An empty SubModels list is built from the visible models whose Id
                            // begins with this model's Id and a dot. Font size and double height
                            // come from the parent.
                            if (models[i].SubModels.Count == 0)
                            {
                                var subModels = models.FindAll(o =>
                                    o.Show && !string.IsNullOrEmpty(o.Id)
                                           && (o.Id.Split('.').Length > 1 && o.Id.Split('.')[0].Equals(models[i].Id)));
                                // With no visible sub-fields there is nothing to lay out, so the
                                // model is left as it is.
                                if (subModels.Count == 0)
                                {
                                    continue;
                                }

                                // Sub-rows are ordered top to bottom, and each Y is made relative
                                // to the first. For example, sub-fields at Y 120 and 135 become 0
                                // and 15.
                                subModels.Sort((a, b) => a.Y - b.Y);
                                foreach (var sub in subModels)
                                {
                                    models[i].SubModels.Add(new PrintModel()
                                    {
                                        Show = true,
                                        Id = sub.Id,
                                        FontSize = models[i].FontSize,
                                        MaxWidth = sub.MaxWidth,
                                        X = sub.X,
                                        TextAlign = sub.TextAlign,
                                        IsCustomTxt = sub.IsCustomTxt,
                                        Y = sub.Y - subModels[0].Y,
                                        DoubleHeight = models[i].DoubleHeight
                                    });
                                }
                            }

                            if (models[i].SubModels.Count > 0)
                            {
                                // The data value is the list string. Rows are split on \x1D, cells
                                // on \x1E, and each cell's key and value on \x1F. Empty rows and
                                // empty cells are skipped.
                                var modelStr = GetValueFromObj(data, models[i].Id);
                                if (string.IsNullOrEmpty(modelStr))
                                {
                                    // With no list data, SubModels is set to null and every
                                    // visible sub-field's Context is cleared, so neither the list
                                    // nor its separate sub-fields print.
                                    models[i].SubModels = null;
                                    var hideSubs = models.FindAll(o =>
                                        o.Show && !string.IsNullOrEmpty(o.Id)
                                               && (o.Id.Split('.').Length > 1 && o.Id.Split('.')[0].Equals(models[i].Id)));
                                    for (int j = 0; j < hideSubs.Count; j++)
                                    {
                                        hideSubs[j].Context = "";

                                    }

                                    continue;
                                }
                                else
                                {
                                    // SubModelsContexts gets one SubModelData array per non-empty
                                    // row, in the order the rows appear in the data.
                                    models[i].SubModelsContexts = new List<SubModelData[]>();
                                    var rows = modelStr.Split('\x1d');

                                    for (int rowIndex = 0; rowIndex < rows.Length; rowIndex++)
                                    {
                                        if (string.IsNullOrEmpty(rows[rowIndex]))
                                        {
                                            continue;
                                        }

                                        var cellStr = rows[rowIndex].Split('\x1e');
                                        var cellArrList = new List<SubModelData>();
                                        for (int cellIndex = 0; cellIndex < cellStr.Length; cellIndex++)
                                        {
                                            if (string.IsNullOrEmpty(cellStr[cellIndex]))
                                            {
                                                continue;
                                            }

                                            cellArrList.Add(new SubModelData()
                                            {
                                                key = cellStr[cellIndex].Split('\x1f')[0],
                                                value = cellStr[cellIndex].Split('\x1f')[1]
                                            });
                                        }


                                        models[i].SubModelsContexts.Add(cellArrList.ToArray());


                                    }
                                }


                            }
                        }
                    }
                }
            }

            List<PrintInfo> printInfos = new List<PrintInfo>();
            // The running Y starts at the first visible model's Y in template order, converted
            // with Inch2MM. This happens before sorting, so it need not be the smallest Y.
            int Y = 0;
            for (int i = 0; i < models.Count; i++)
            {
                if (models[i].Show)
                {
                    Y = PrintModel.Inch2MM(models[i].Y);
                    break;
                }
            }

            // Only visible models are kept, ordered by Y. OrderBy is stable, so models with equal
            // Y keep their template order.
            models = models.Where(x => x.Show).OrderBy(x => x.Y).ToList();
            // 使用C#图像操作
            for (int i = 0; i < models.Count; i++)
            {
                var pm = models[i];
                if (pm.Show)
                {
                    // Y is passed by reference, so each Exec can move the running position the
                    // next model starts from.
                    foreach (var pi in pm.Exec(ref Y))
                    {
                        printInfos.Add(pi);
                    }
                }
            }

            // 调用指令打印
            for (int i = 0; i < models.Count; i++)
            {
                // A JSON round-trip copy, so the font clamping below does not change the shared
                // models.
                var pm = JsonConvert.DeserializeObject<PrintModel>(JsonConvert.SerializeObject(models[i]));

                //若为8倍数，则兼容8/16
                if (pm.FontSize % 8 > 0)
                {
                    // Sizes that are not multiples of 8 are clamped: above 16 to 16, otherwise to
                    // 8. For example, 12 becomes 8, 20 becomes 16, and 24 or 32 pass unchanged.
                    if (pm.FontSize > 16)
                    {
                        pm.FontSize = 16;
                    }
                    else
                    {
                        pm.FontSize = 8;
                    }
                }

                if (pm.SubModels != null)
                {
                    //若为8倍数，则兼容8/16
                    foreach (var subItem in pm.SubModels)
                    {
                        // Sub-row font sizes follow the same rule, on the copied model's
                        // sub-models only.
                        if (subItem.FontSize % 8 > 0)
                        {
                            if (subItem.FontSize > 16)
                            {
                                subItem.FontSize = 16;
                            }
                            else
                            {
                                subItem.FontSize = 8;
                            }
                        }
                    }
                }

                if (pm.Show)
                {
                    // Y is not reset after the image pass, so the command pass continues from the
                    // position the image pass reached.
                    foreach (var pi in pm.Exec(ref Y, true))
                    {
                        // The IsCmd flag lets consumers tell command-print items apart from the
                        // image-drawing items in the same list.
                        pi.IsCmd = true;
                        printInfos.Add(pi);
                    }
                }
            }

            // Both passes are merged and sorted by Start.Y. List.Sort is not stable, so items with
            // equal Y may come out in either order.
            printInfos.Sort((a, b) => a.Start.Y - b.Start.Y);

            return printInfos;
        }

        /// <summary>
        /// 根据id获取对象属性信息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private string GetValueFromObj(object data, string id)
        {
            // A missing Id has no property to read, so it yields an empty string, which callers
            // treat as no value.
            if (string.IsNullOrEmpty(id))
            {
                return "";
            }

            // Only the part before the first dot names the property. For example, "descList.desc"
            // and "descList.title" both read descList.
            var idArr = id.Split('.');
            string methodName = idArr[0];
            var propertyInfos = data.GetType().GetProperties();
            foreach (var item in propertyInfos)
            {
                // The match is against public property names, exact and case-sensitive. A null
                // value gives "", anything else its ToString, and an unknown name also gives "".
                if (item.Name.Equals(methodName))
                {
                    var val = item.GetValue(data, null);
                    return val == null ? "" : val.ToString();
                }
            }

            return "";

        }

        /// <summary>
        /// 生鲜包装打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="dataStr"></param>
        /// <param name="modelStr"></param>
        /// <returns></returns>
        public List<PrintJob> PkgPrint(string pName, string netPrint, string dataStr, string modelStr = "")
        {

            // A dataStr of JSON null yields an empty job list.
            var data = JsonConvert.DeserializeObject<PrintData.PkgGoodsPrintData>(dataStr);
            if (data == null)
            {
                return new List<PrintJob>();
            }

            // Without a passed template, the cached template with key "4" is used.
            string modelS = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON("4", "") : modelStr;

            // A missing time is filled with the current hour and minute, for example "14:05".
            if (string.IsNullOrEmpty(data.nowTime))
            {
                data.nowTime = DateTime.Now.ToString("HH:mm");
            }

            //处理商品描述字段
            if (data.goodsDescList != null && data.goodsDescList.Length != 0)
            {
                data.descList = "";
                foreach (var desc in data.goodsDescList)
                {
                    data.descList += "descList.desc\x1F" + desc + "\x1e";
                    data.descList += "\x1d";
                }
            }
            var models = JsonConvert.DeserializeObject<PrintModel[]>(modelS).ToList();

            var qrCode = models.FirstOrDefault(x => x.Id == "qrCode");

            var priceUnitC = models.FirstOrDefault(x => x.Id == "priceUnit");
            var weighterUnit = models.FirstOrDefault(x => x.Id == "weighterUnit");
            // Unit merging only happens when the template has a qrCode entry. With the priceUnit
            // field visible, its text is appended to each non-empty price and then cleared. For
            // example, "9.80" and "/kg" give "9.80/kg", and the separate unit field prints empty.
            if (qrCode != null)
            {
                if (priceUnitC != null && priceUnitC.Show)
                {
                    if (!string.IsNullOrEmpty(data.goodsPrice))
                    {
                        data.goodsPrice += data.priceUnit;
                    }
                    if (!string.IsNullOrEmpty(data.memberPrice))
                    {
                        data.memberPrice += data.priceUnit;
                    }

                    if (!string.IsNullOrEmpty(data.mp2))
                    {
                        data.mp2 += data.priceUnit;
                    }
                    if (!string.IsNullOrEmpty(data.mp3))
                    {
                        data.mp3 += data.priceUnit;
                    }
                    if (!string.IsNullOrEmpty(data.mp4))
                    {
                        data.mp4 += data.priceUnit;
                    }
                    if (!string.IsNullOrEmpty(data.mp5))
                    {
                        data.mp5 += data.priceUnit;
                    }
                    if (!string.IsNullOrEmpty(data.mp6))
                    {
                        data.mp6 += data.priceUnit;
                    }
                    data.priceUnit = "";
                }

                // The weight unit is merged into goodsNumber in the same way, and weighterUnit is
                // then cleared.
                if (weighterUnit != null && weighterUnit.Show)
                {
                    if (!string.IsNullOrEmpty(data.goodsNumber))
                    {
                        data.goodsNumber += data.weighterUnit;
                    }
                    data.weighterUnit = "";
                }
            }

            List<PrintInfo> printInfos = this.ImplantationData(models, data);

            PrintJob singleJob = new PrintJob();
            singleJob.PrinterName = pName;
            singleJob.netPrint = netPrint != "0";
            singleJob.printInfos = printInfos;
            singleJob.ModelStr = modelS;
            // The paper is sized only for local printers using the cached template, because a
            // passed template skips this step. The size comes from cached markSetInfo, or is 40 by
            // 30 when that is absent.
            if (!singleJob.netPrint && string.IsNullOrEmpty(modelStr))
            {
                string markSet = CacheData.getItem("markSetInfo");
                if (string.IsNullOrEmpty(markSet))
                {
                    PrintDriver.InitPrintSetting(pName, 40, 30, 0, 0); //默认值
                }
                else
                {
                    var obj = JsonConvert.DeserializeObject<MarkSetInfo>(markSet);
                    PrintDriver.InitPrintSetting(pName, obj.markWidth, obj.markHeight, 0, 0);
                }
            }

            List<PrintJob> jobs = new List<PrintJob>();
            jobs.Add(singleJob);

            return jobs;

        }

        /// <summary>
        /// 构建属性列表数据
        /// </summary>
        /// <param name="mainGoodsAttr"></param>
        /// <returns></returns>
        public static string BuildAttrListData(string mainGoodsAttr)
        {
            // Empty input gives an empty string, so the attrList field prints nothing.
            if (string.IsNullOrEmpty(mainGoodsAttr)) return "";
            string affrData = "";
            // Attributes are split on both the full-width and the ASCII comma and then trimmed.
            // For example, "spicy, large" gives two rows with key "attrList.attr" and values
            // "spicy" and "large".
            var attrArr = mainGoodsAttr.Split(new char[] { '，', ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var attr in attrArr)
            {
                if (string.IsNullOrWhiteSpace(attr)) continue;
                affrData += "attrList.attr\x1F" + attr.Trim() + "\x1e";
                affrData += "\x1d";
            }
            return affrData;
        }

        /// <summary>
        /// 标签生成打印
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="dataStr"></param>
        /// <param name="modelStr"></param>
        /// <returns></returns>
        public List<PrintJob> MarkPrint(string pName, string netPrint, string dataStr, string modelStr = "")
        {
            var data = JsonConvert.DeserializeObject<MarkGoodsPrintData>(dataStr);
            // barCode62 falls back to the order number when it is missing. The null check guards
            // this line before the check below returns.
            if (data != null && string.IsNullOrEmpty(data.barCode62)) data.barCode62 = data.orderNo;
            if (data == null)
            {
                return new List<PrintJob>();
            }
            // Without a passed template, the cached template with key "5" is used.
            string modelS = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON("5", "") : modelStr;
            if (string.IsNullOrEmpty(data.time))
            {
                // A missing time gets the full current date and time, for example "2000-01-02
                // 03:04:05".
                data.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            //处理商品描述字段
            if (data.goodsDescList != null && data.goodsDescList.Length != 0)
            {
                data.descList = "";
                foreach (var desc in data.goodsDescList)
                {
                    data.descList += "descList.desc\x1F" + desc + "\x1e";
                    data.descList += "\x1d";
                }
            }
            data.goodsName = data.mainGoodsName;
            // Attributes are encoded into the same row format as the descriptions, so a list model
            // with Id attrList can print them.
            data.attrList = BuildAttrListData(data.mainGoodsAttr);

            //生成打印内容
            var models = JsonConvert.DeserializeObject<PrintModel[]>(modelS).ToList();
            List<PrintInfo> printInfos = this.ImplantationData(models, data);

            PrintJob singleJob = new PrintJob();
            singleJob.PrinterName = pName;
            singleJob.netPrint = netPrint != "0";
            singleJob.printInfos = printInfos;
            singleJob.ModelStr = modelS;
            if (!singleJob.netPrint && string.IsNullOrEmpty(modelStr))
            {
                string markSet = CacheData.getItem("markSetInfo");
                if (string.IsNullOrEmpty(markSet))
                {
                    PrintDriver.InitPrintSetting(pName, 40, 30, 0, 0); //默认值
                }
                else
                {
                    var obj = JsonConvert.DeserializeObject<MarkSetInfo>(markSet);
                    PrintDriver.InitPrintSetting(pName, obj.markWidth, obj.markHeight, 0, 0);
                }
            }

            List<PrintJob> jobs = new List<PrintJob>();
            jobs.Add(singleJob);

            return jobs;

        }

        /// <summary>
        /// 商品到期时间打印
        /// </summary>
        /// <param name="dataStr">参数集</param>
        /// <param name="netPrint">打印机类型</param>
        /// <param name="pName">打印机名称</param>
        /// <param name="max_w">可打印区域宽度</param>
        /// <param name="max_h">可打印区域高度</param>
        /// <param name="modelStr">模板模型JSON</param>
        public List<PrintJob> GoodsExpireTimePrint(string pName, string netPrint, int max_w, int max_h, string dataStr, string modelStr = "")
        {
            // A dataStr of JSON null yields an empty job list.
            var data = JsonConvert.DeserializeObject<GoodsExpireTimePrintData>(dataStr);
            if (data == null)
            {
                return new List<PrintJob>();
            }
            // Without a passed template, the cached template with key "35" is used.
            string modelS = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON("35", "") : modelStr;
            if (string.IsNullOrEmpty(data.printTime))
            {
                // A missing print time is set to the current minute.
                data.printTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            }
            //生成打印内容
            var models = JsonConvert.DeserializeObject<PrintModel[]>(modelS).ToList();
            List<PrintInfo> printInfos = this.ImplantationData(models, data);

            PrintJob singleJob = new PrintJob();
            singleJob.PrinterName = pName;
            singleJob.netPrint = netPrint != "0";
            singleJob.printInfos = printInfos;
            singleJob.ModelStr = modelS;
            if (!singleJob.netPrint && string.IsNullOrEmpty(modelStr))
            {
                // For local printers using the cached template, the paper is sized to the caller's
                // max_w and max_h.
                PrintDriver.InitPrintSetting(pName, max_w, max_h, 0, 0); //默认值
            }

            List<PrintJob> jobs = new List<PrintJob>();
            jobs.Add(singleJob);

            return jobs;
        }

        /// <summary>
        /// 小票打印数据转换
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="netPrint"></param>
        /// <param name="dataStr"></param>
        /// <param name="printCounts"></param>
        /// <param name="modelStr"></param>
        /// <returns></returns>
        public List<PrintJob> MealReceiptPrint(string pName, string netPrint, int width_p, string dataStr, int printCounts, string modelStr = "")
        {
            List<PrintJob> jobs = new List<PrintJob>();
            // A dataStr of JSON null returns the job list while it is still empty.
            var data = JsonConvert.DeserializeObject<PrintData.ReceiptPrintData>(dataStr);
            if (data == null)
            {
                return jobs;
            }
            // Width 80 selects template key "6". Any other width selects key "7".
            string modelKey = width_p == 80 ? "6" : "7";
            string modelS = string.IsNullOrEmpty(modelStr) ? CacheData.GetModelJSON(modelKey, "") : modelStr;
            var models = JsonConvert.DeserializeObject<PrintModel[]>(modelS).ToList();
            // ReceiptDataTrans gets the receipt, the width, the parsed models and "2". Its result,
            // not the raw receipt, is filled into the template.
            var exData = ReceiptDataTrans(data, width_p, models, "2");
            List<PrintInfo> printInfos = this.ImplantationData(models, exData);

            //老款芒果需要兼容门店打印问题
            var shopPrint = models.FirstOrDefault(x => x.Id == "shopName");
            var thankPrint = printInfos.LastOrDefault();
            // When the template has a shopName entry that is hidden and IsMxipos() is false, the
            // shop name is added after the output instead. The last print info has the largest Y
            // after sorting, so the line goes 4 below it.
            if (shopPrint != null && !shopPrint.Show && !IsMxipos())
            {
                printInfos.Add(new PrintInfo
                {
                    Content = RenriTecConfig.zh("门店名称：") + data.shopName,
                    Id = "shopName",
                    Start = new Point(0, thankPrint.Start.Y + 4),
                    StartF = new PointF(0, thankPrint.StartF.Y + 4)
                });
                // The same shop-name line is added a second time with IsCmd set, so both the image
                // and the command output carry it.
                printInfos.Add(new PrintInfo
                {
                    Content = RenriTecConfig.zh("门店名称：") + data.shopName,
                    Id = "shopName",
                    IsCmd = true,
                    Start = new Point(0, thankPrint.Start.Y + 4),
                    StartF = new PointF(0, thankPrint.StartF.Y + 4)
                });
            }
            PrintJob singleJob = new PrintJob();
            singleJob.PrinterName = pName;
            singleJob.netPrint = netPrint != "0";
            singleJob.printInfos = printInfos;
            singleJob.ModelStr = modelS;
            // printCounts copies are made, all sharing one printInfos list. A count of zero or
            // less gives no jobs.
            for (; printCounts > 0; printCounts--)
            {
                jobs.Add(new PrintJob()
                {
                    netPrint = singleJob.netPrint,
                    PrinterName = singleJob.PrinterName,
                    printInfos = singleJob.printInfos,
                    ModelStr = singleJob.ModelStr
                });
            }
            if (netPrint == "0" && string.IsNullOrEmpty(modelStr))
            {
                // The paper height is the last print info's Y plus 10. When the shop-name lines
                // were added, they are the last entries, so the height covers them.
                PrintDriver.InitPrintSetting(pName, width_p, singleJob.printInfos[singleJob.printInfos.Count - 1].Start.Y + 10, 0, 0);
            }

            return jobs;
        }
    }
}
