/*
 * Builds a kitchen notice ticket for one order. It parses the JSON payload and picks a layout
 * template, then appends header fields, the dish section and footer fields, in a fixed order, to
 * one PrintJob. One Y cursor advances through every layout helper as it goes. Template entries
 * from GetPrintCfg set each field's visibility, size, alignment and double height, and
 * kitchenPrintCustomTxt runs before most fields to insert template custom text. The printType
 * argument selects the dish layout, with SetGoodsDetail and BulidSpec laying out dish rows. Copies
 * of the finished layout are returned, and for a direct printer the page height is set from the
 * final cursor.
 */
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.PrintModelService.Components;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using CashRegisterApp.Common.AppConfig;
using PrintData = CashRegisterApp.PrintModelService.Components.PrintData;


namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 打印作业生成
    /// </summary>
    public partial class PrintJobsCreate
    {


        /// <summary>
        /// 厨打通知单
        /// </summary>
        public List<PrintJob> mealKitchenPrint(string pName, string netPrint, int beepTimes, string printType, int width_p,string dataStr,string template= "")
        {
            //控制2019.03.21
            width_p = width_p - 4;

            // Deserializes the order payload; a null result (for example the JSON literal "null")
            // makes the method return an empty job list, so no paper is printed and no printer
            // setting is touched.
            KitChenPrintData data = Newtonsoft.Json.JsonConvert.DeserializeObject<KitChenPrintData>(dataStr);

            // A payload that parses to a non-null object but lacks fields goes on; later blocks
            // test each string for null or empty before printing it, though the goods branches
            // index goodsTypes and goodsInfo directly.
            if (data == null)
            {
                // Returning an empty list here also skips InitPrintSetting at the end, so a
                // direct-attached printer keeps its previous paper size.
                return new List<PrintJob>();
            }

            // Type "05" on the order data always uses the cached meal-kitchen template; every
            // other type picks a template by notice type and cut type. A non-empty template
            // argument overrides both.
            var printModelJson = data.printType == "05" ? CacheData.PrintModelJSON_MealKitchen05 : GetPrintModel(data.printNoticeType, data.cutType);
            // Any non-empty template string replaces the choice made above, including the cached
            // "05" template. The replaced value is also what ends up in each returned job's
            // ModelStr.
            if (!string.IsNullOrEmpty(template))
            {
                // From here on printModelJson is the single source for both the parsed layout and
                // the ModelStr copied into every returned job.
                printModelJson = template;
            }

            // Colour printing is enabled per printer: the cache key is "ColorPrint" followed by
            // the printer name, and only the exact value "1" turns it on.
            var isColor = CashRegisterApp.PrintModelService.Components.CacheData.getItem("ColorPrint" + pName) == "1"? true: false;
            // Read whether or not colour is on. In this method every use of colorPrintInfo is
            // ANDed with isColor, so its flags have no effect when the ColorPrint value is not
            // "1".
            var ColorPrintInfo_str = CashRegisterApp.PrintModelService.Components.CacheData.getItem("ColorPrintInfo" + pName);

            // Starts as a default instance so the colour flags can be read below without a null
            // test when no settings are stored for this printer.
            CashRegisterApp.Common.Entity.ColorPrintInfo colorPrintInfo = new CashRegisterApp.Common.Entity.ColorPrintInfo();
            // Without stored colour settings the default ColorPrintInfo is kept, so each IsColor
            // test below falls back to whatever that type's defaults are rather than failing on
            // null.
            if (!string.IsNullOrEmpty(ColorPrintInfo_str))
            {
                // Stored colour settings replace the default instance wholesale. They are not
                // merged field by field with it.
                colorPrintInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<CashRegisterApp.Common.Entity.ColorPrintInfo>(ColorPrintInfo_str);
            }

            // An empty template leaves printModel null. GetPrintCfg then gets null, and each
            // block's "pl == null || pl.Show" test decides whether it still prints with default
            // font sizes.
            var printModel = string.IsNullOrEmpty(printModelJson) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<PrintModel[]>(printModelJson);

            // Number of identical jobs returned at the end; it stays 1 except for print type "03",
            // where it becomes the dish quantity.
            int printTimes = 1;
            // Running Y position in printer units. Every layout helper advances it through its ref
            // argument, so the order of the blocks below is the order on paper.
            int printHeight = 1;
            // Second Y cursor used where two items share one row: one is laid out against a copy
            // of the height so that only the other moves the main cursor.
            int heightTotal = printHeight;
            // The origin passed to every layout helper. It stays at (0,0) for the whole method,
            // and p.X also supplies both side margins in the final InitPrintSetting call.
            Point p = new Point(0, 0);
            // Shared font-size variable. Each block below overwrites it with its own entry's size
            // or a default before laying out text, and it is reset to 8 again further down.
            int fontSize = 8;
            // The one job that collects every PrintInfo. The copies returned at the end reuse its
            // printer name, network flag and line list.
            PrintJob printJob = new PrintJob();
            // The printer name is also part of the colour cache keys read above, so the same name
            // selects both the target and its colour settings.
            printJob.PrinterName = pName;
            // Only the exact string "0" marks a direct-attached printer. Any other value, null
            // included, sets netPrint to true and skips the paper-size setup at the end.
            printJob.netPrint = netPrint != "0";
            // Fresh list for this call. Every block below appends to it in paper order.
            printJob.printInfos = new List<PrintInfo>();

            // rePrint "1" prefixes the title with the reprint label; any other non-empty value
            // uses the reservation label; empty adds nothing.
            string reprint = "";
            // The prefix is built once here and used by the main title and the order-source line,
            // but not by the repeated title1 block near the end.
            if (!string.IsNullOrEmpty(data.rePrint))
            {
                // Example: rePrint "1" gives the reprint label before the bracketed title, and
                // rePrint "2" gives the reservation label.
                reprint = data.rePrint == "1" ? RenriTecConfig.zh("补打") : RenriTecConfig.zh("预订");
            }
            //自定义文字
            List<PrintModel> printTxt = printModel != null ? printModel.Where(e => e.IsCustomTxt && e.Show && !string.IsNullOrEmpty(e.ShowTxt)).ToList() : new List<PrintModel>();
            // Custom text blocks are sorted by their template Y so kitchenPrintCustomTxt can emit
            // them as the cursor passes each configured field. The comparison is a plain
            // subtraction, which is fine for the small coordinate values of a template.
            printTxt.Sort((x, y) => x.Y - y.Y);
            //控制2019.09.02 fontSize 全局变量，需要控制下
            fontSize = 8;
            // pl is reused for each field's template entry in turn; after a block it still holds
            // that block's entry, which the birthday marker further down depends on.
            PrintModel pl = null;

            //打印桌名备注
            if (!string.IsNullOrEmpty(data.printDesc))
            {
                // When the description ends with the notice-sheet word, the entry is forced
                // visible at size 24. This applies only when the template has a printDesc entry.
                pl = GetPrintCfg(printModel, "printDesc");
                // The size and visibility override happens only for a description ending in the
                // notice-sheet word, and only when the template has a printDesc entry. Without an
                // entry nothing forces the block on, and the test below then skips it.
                if (pl != null && data.printDesc.EndsWith(RenriTecConfig.zh("通知单")))
                {
                    // Size 24 is fixed here whatever size the template entry held.
                    pl.FontSize = 24;
                    // Forcing Show makes the block below print even if the template had hidden the
                    // description.
                    pl.Show = true;
                }
                // Custom text is flushed before each field is printed, so text configured above a
                // field in the template lands above it on paper. The same call precedes every
                // later field.
                kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
                //打印
                if (pl != null && pl.Show)
                {
                    // This fontSize stays set after the block and is read by the leftLen
                    // calculation just below, so a visible description changes how the shop name
                    // and titles are centred.
                    fontSize = pl != null ? pl.FontSize : 8;
                    // Only left, center and right are handled. Any other alignment value adds no
                    // lines, although custom text has already been flushed for this field.
                    if (pl.TextAlign == PrintTextAlign.left)
                    {
                        // GetLeftPrint returns a list of items rather than one, and each returned
                        // item gets the double-height flag in the loop below.
                        List<PrintInfo> pliL = AddPrintInfo.GetLeftPrint(p, width_p, data.printDesc, fontSize, false, ref printHeight);

                        foreach (var item in pliL)
                        {
                            // pl is known to be non-null inside this block, so this is just the
                            // entry's DoubleHeight value.
                            item.DHeight = pl != null && pl.DoubleHeight;
                            printJob.printInfos.Add(item);
                        }
                    }
                    else if (pl.TextAlign == PrintTextAlign.center)
                    {
                        //为打印左边合并Y坐标不能为0
                        printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, data.printDesc, fontSize, false, ref printHeight));
                        // Centre and right helpers return a single PrintInfo, so only that last
                        // added item gets the double-height flag.
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                    }
                    else if (pl.TextAlign == PrintTextAlign.right)
                    {
                        //为打印左边合并Y坐标不能为0
                        printJob.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p, data.printDesc, fontSize, false, ref printHeight));
                        // Same single-item marking as the centred branch. The right-aligned helper
                        // also takes the origin point, which GetCenterPrint does not.
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                    }
                }
            }
            // Fetched before leftLen is computed, but leftLen reads only fontSize, which at this
            // point still holds 8 or the description's size.
            pl = GetPrintCfg(printModel, "shopName");
            // Template custom text that belongs above the shop name is flushed here, before the
            // centring width is worked out.
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            // Width used to centre the headline text: the paper width plus half the current font
            // size. With width_p 76 after the -4 and the default fontSize 8 this gives 80.
            int leftLen = width_p + (fontSize / 2);
            // The shop name prints when the template has no shopName entry at all, and is hidden
            // only when an entry exists with Show off. Later blocks that test "pl == null ||
            // pl.Show" work the same way.
            if (pl == null || pl.Show)
            {
                if (!string.IsNullOrEmpty(data.shopName))
                {
                    // With no shopName entry the name prints at 16 in bold, since the bold flag
                    // true is passed to GetCenterPrintEx below.
                    fontSize = pl != null ? pl.FontSize : 16;
                    // GetCenterPrintEx centres against leftLen instead of width_p and takes the
                    // origin point, unlike GetCenterPrint used elsewhere.
                    List<PrintInfo> shopNamePrintInfos = AddPrintInfo.GetCenterPrintEx(p, leftLen, data.shopName, fontSize, true, ref printHeight);
                    // All items from GetCenterPrintEx are added, but only the last is marked
                    // double height on the next line.
                    printJob.printInfos.AddRange(shopNamePrintInfos);
                    printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                    // An explicit line break after the centred shop name so the next field starts
                    // on a new printer line.
                    printJob.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });
                }
            }

            // Set only for a reservation order (isMealOrder "0") with a visible order source and
            // no print type on the data. It then also makes the order-source line print under the
            // title.
            bool  isHaveTitle = false;
            // The order-source entry is read here, ahead of its own print block, because its
            // visibility decides whether the reservation title replaces data.title.
            var orderSrc = GetPrintCfg(printModel, "orderSrc");
            if (orderSrc != null && orderSrc.Show)
            {
                if (!string.IsNullOrWhiteSpace(data.orderSrc))
                {
                    // Only isMealOrder "0" counts as a reservation here. Any other value, or null,
                    // leaves the title as sent.
                    if (data.isMealOrder == "0")
                    {//预订
                        // An order that already carries a print type keeps its own title, and
                        // isHaveTitle stays false.
                        if (string.IsNullOrWhiteSpace(data.printType))
                        {
                            // This reads the printType argument of the method, not data.printType
                            // tested just above.
                            if (printType == "00")
                            {
                                // The title is replaced based on the printType argument: "00" gets
                                // the whole-order label, any other value gets the split-order
                                // label.
                                data.title = RenriTecConfig.zh("点菜整单");
                            }
                            else
                            {
                                // Any printType argument other than "00", including "01", "02" and
                                // "03", gets the split-order label.
                                data.title = RenriTecConfig.zh("点菜分单");
                            }
                            // Set only after the title was replaced, so the order-source block
                            // below prints only for orders that took this path.
                            isHaveTitle = true;
                        }
                    }
                }
            }

            // The title entry is fetched after the optional replacement above, so a replaced title
            // goes through the same template settings as one sent in the data.
            pl = GetPrintCfg(printModel, "title");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            // With no title entry the title still prints, using the defaults below.
            if (pl == null || pl.Show)
            {
                // Whitespace-only titles are treated as empty, so a title of spaces adds nothing.
                if (!string.IsNullOrWhiteSpace(data.title))
                {
                    fontSize = pl != null ? pl.FontSize : 16;
                    // The title carries the reprint or reservation prefix. The takeout colour
                    // highlight applies only when order type is "02".
                    List<PrintInfo> titlePrintInfos = AddPrintInfo.GetCenterPrintEx(p, leftLen, reprint + RenriTecConfig.zh("【") + data.title + "】", fontSize, true, ref printHeight);
                    // Example: with colour on, TakeoutTitle set and orderType "02", every title
                    // item is flagged for colour. Any other order type leaves the title in the
                    // normal colour.
                    if (isColor && colorPrintInfo.TakeoutTitle && data.orderType == "02")
                    {
                        foreach (PrintInfo print in titlePrintInfos)
                        {
                            print.IsColor = true;
                        }
                    }
                    printJob.printInfos.AddRange(titlePrintInfos);
                    // Only the last item from GetCenterPrintEx is marked double height, even if
                    // the title was broken over several items.
                    printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                    // Forces a new printer line after the title so the next field does not
                    // continue on the title's row.
                    printJob.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });


                }


            }





            // Second lookup of the same entry used at the top; this one drives visibility, size
            // and double height of the printed line.
            pl = GetPrintCfg(printModel, "orderSrc");
            // Custom text is flushed for orderSrc even when isHaveTitle is false and the line
            // itself is skipped.
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            // The order-source line prints only when the reservation title was set above, so
            // normal orders never show it even if the template enables it.
            if (isHaveTitle)
            {
                if (pl == null || pl.Show)
                {
                    if (!string.IsNullOrWhiteSpace(data.orderSrc))
                    {
                        fontSize = pl != null ? pl.FontSize : 16;
                        // Laid out like the title, centred against leftLen in bold with the same
                        // prefix, so a reservation ticket shows the source under the title as a
                        // second bracketed headline.
                        List<PrintInfo> titlePrintInfos_orderSrc = AddPrintInfo.GetCenterPrintEx(p, leftLen, reprint + RenriTecConfig.zh("【") + data.orderSrc + "】", fontSize, true, ref printHeight);
                        printJob.printInfos.AddRange(titlePrintInfos_orderSrc);
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                        printJob.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });
                    }


                }
            }
            // The barcode appears only when the template has a mealBarcode entry with Show on. No
            // entry means no barcode, unlike the fields tested with "pl == null || pl.Show".
            pl = GetPrintCfg(printModel, "mealBarcode");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl != null && pl.Show)
            {
                // The barcode uses the order number, falling back to the third-party order number.
                if (!string.IsNullOrEmpty(data.orderNo) || !string.IsNullOrEmpty(data.thirdOrderNo))
                {
                    // The outer test guarantees at least one of the two numbers is non-empty, so
                    // barStr is never empty after the fallback.
                    string barStr = data.orderNo;
                    if (string.IsNullOrEmpty(barStr))
                    {

                        // Reached only when orderNo is empty, so a ticket never mixes the two
                        // numbers in one barcode.
                        barStr = data.thirdOrderNo;
                    }
                    // Only the last 18 characters are kept, so the barcode fits the paper. A
                    // 22-character number keeps characters 4 to 21.
                    if (barStr.Length > 18)
                    {
                        // Number of leading characters to drop; for a 22-character number this is
                        // 4.
                        var letNum = barStr.Length - 18;
                        barStr = barStr.Substring(letNum);

                    }
                    // 2 units of gap above and 4 below the barcode keep it clear of the text
                    // around it; takeOutNo and detailImgNo use the same spacing.
                    printHeight = printHeight + 2;
                    // GetHorizontalBarCode moves printHeight past the barcode itself; the manual
                    // +2 and +4 around it add only the gaps.
                    printJob.printInfos.Add(AddPrintInfo.GetHorizontalBarCode(width_p, barStr, ref printHeight));
                    printHeight = printHeight + 4;
                }
            }


            // The takeout number uses the same barcode layout as the order number but is not cut
            // to 18 characters.
            pl = GetPrintCfg(printModel, "takeOutNo");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl != null && pl.Show)
            {
                if (!string.IsNullOrEmpty(data.takeOutNo))
                {
                    // Used as is, whatever its length.
                    string takeoutStr = data.takeOutNo;

                    printHeight = printHeight + 2;
                    printJob.printInfos.Add(AddPrintInfo.GetHorizontalBarCode(width_p, takeoutStr, ref printHeight));
                    printHeight = printHeight + 4;
                }
            }
            // mealCodeEx is looked up without a custom-text flush because nothing prints for it
            // directly.
            pl = GetPrintCfg(printModel, "mealCodeEx");
            // mealCodeEx is read only as a switch; it lets the meal code print even when a table
            // name exists.
            bool mealCodeExShow = pl != null && pl.Show;


            // The normal meal-code line, which unlike mealCode1 near the end also prints when the
            // template has no mealCode entry.
            pl = GetPrintCfg(printModel, "mealCode");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            // With no mealCode entry the code still prints left-aligned at size 16 with the
            // default prefix, as long as the other tests pass.
            if (pl == null || pl.Show)
            {
                if (!string.IsNullOrEmpty(data.mealCode))
                {
                    // Without mealCodeEx the meal code prints only when there is no table name, so
                    // a ticket normally shows one or the other.
                    if (mealCodeExShow || string.IsNullOrEmpty(data.termName))
                    {
                        // Working copy, so the strip below does not change data.mealCode, which
                        // later blocks read again.
                        string mealcode = data.mealCode;
                        // A leading "#" is removed because the default prefix already ends with
                        // "#", which avoids "##" on the ticket.
                        if (mealcode.StartsWith("#"))
                        {
                            // Only one leading "#" is removed; "##5" becomes "#5".
                            mealcode = mealcode.Substring(1);
                        }
                        string titleFirst = RenriTecConfig.zh("牌号：#");
                        // ShowTxt acts as a pattern. Text before "[" replaces the prefix and text
                        // after "]" becomes a suffix. For example "No.[code] pick up" with code 12
                        // prints "No.12 pick up". Without a mealCode entry the default prefix is
                        // used with no suffix.
                        int nameIndex = pl != null ? pl.ShowTxt.IndexOf("[") : -1;
                        // A pattern with no "[" keeps the default prefix, even when it has a "]"
                        // suffix part.
                        if (nameIndex > -1)
                        {
                            // Everything before the first "[" is taken as the prefix, including
                            // any trailing spaces.
                            titleFirst = pl.ShowTxt.Substring(0, nameIndex);
                        }
                        // The position of the first "]"; the suffix is the text after it.
                        int secondndex = pl != null ? pl.ShowTxt.IndexOf("]") : -1;
                        // The test is "> 0", not "> -1", so a "]" at position 0 gives no suffix.
                        string titleSecond = secondndex > 0 ? pl.ShowTxt.Substring(secondndex + 1) : "";
                        // Size comes from the entry, or 16 when there is no mealCode entry.
                        fontSize = pl != null ? pl.FontSize : 16;
                        //为打印左边合并Y坐标不能为0
                        if (pl == null || pl.TextAlign == PrintTextAlign.left)
                        {
                            // Text is prefix + code + suffix; with no entry this is the default
                            // label followed directly by the code.
                            List<PrintInfo> plL = AddPrintInfo.GetLeftPrint(p, width_p, titleFirst + mealcode + titleSecond, fontSize, false, ref printHeight);
                            foreach (var item in plL)
                            {
                                // False whenever there is no mealCode entry.
                                item.DHeight = pl != null && pl.DoubleHeight;
                                printJob.printInfos.Add(item);
                            }
                        }
                        else if (pl.TextAlign == PrintTextAlign.center)
                        {
                            // The centred helper is given the paper width only, with no origin
                            // point.
                            printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, titleFirst + mealcode + titleSecond, fontSize, false, ref printHeight));
                            printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                            // Centred and right-aligned lines get 2 extra units of spacing here,
                            // which the left-aligned branch does not add.
                            printHeight = printHeight + 2;
                        }
                        else if (pl.TextAlign == PrintTextAlign.right)
                        {
                            //为打印左边合并Y坐标不能为0
                            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p, titleFirst + mealcode + titleSecond, fontSize, false, ref printHeight));
                            // Right-aligned meal codes get no extra spacing after them, unlike the
                            // centred branch.
                            printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                        }


                    }
                }
            }
            // Separate takeout meal-code line, which needs an explicit visible entry to print at
            // all.
            pl = GetPrintCfg(printModel, "takeoutMealCode");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl != null && pl.Show)
            {
                if (!string.IsNullOrEmpty(data.mealCode))
                {
                    // Takeout meal code prints only for takeout orders, detected by a title
                    // containing the takeout word or by order type "02".
                    if (data.title != null && data.title.Contains(RenriTecConfig.zh("外卖")) || data.orderType == "02")
                    {
                        // Same working copy and "#" stripping as the normal meal code.
                        string mealcode = data.mealCode;
                        if (mealcode.StartsWith("#"))
                        {
                            mealcode = mealcode.Substring(1);
                        }
                        // Default label used when the entry's ShowTxt has no "[".
                        string titleFirst = RenriTecConfig.zh("外卖牌号：#");
                        // Unlike the normal meal-code block, pl is known to be non-null here, so
                        // ShowTxt is read without a null guard on pl.
                        int nameIndex = pl.ShowTxt.IndexOf("[");
                        if (nameIndex > -1)
                        {
                            titleFirst = pl.ShowTxt.Substring(0, nameIndex);
                        }
                        int secondndex = pl.ShowTxt.IndexOf("]");
                        // Suffix parsing is the same as the normal meal code: text after the first
                        // "]", or nothing when "]" is missing or first.
                        string titleSecond = secondndex > 0 ? pl.ShowTxt.Substring(secondndex + 1) : "";
                        fontSize = pl != null ? pl.FontSize : 16;
                        //为打印左边合并Y坐标不能为0
                        if (pl.TextAlign == PrintTextAlign.left)
                        {
                            foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, titleFirst + mealcode + titleSecond, fontSize, false, ref printHeight))
                            {
                                item.DHeight = pl != null && pl.DoubleHeight;
                                printJob.printInfos.Add(item);
                            }
                        }
                        else if (pl.TextAlign == PrintTextAlign.center)
                        {
                            printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, titleFirst + mealcode + titleSecond, fontSize, false, ref printHeight));
                            printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                            // Extra 2 units after a centred takeout meal code, matching the other
                            // centred single-line fields.
                            printHeight = printHeight + 2;
                        }
                        else if (pl.TextAlign == PrintTextAlign.right)
                        {
                            //为打印左边合并Y坐标不能为0
                            printJob.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p, titleFirst + mealcode + titleSecond, fontSize, false, ref printHeight));
                            printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                        }
                    }
                }
            }



            // Area name prints only with a visible areaName entry; there is no default when the
            // entry is missing.
            pl = GetPrintCfg(printModel, "areaName");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl != null && pl.Show)
            {
                if (!string.IsNullOrEmpty(data.areaName))
                {
                    // Inside this block pl is non-null, so the size is always the entry's own
                    // FontSize.
                    fontSize = pl != null ? pl.FontSize : 16;
                    //为打印左边合并Y坐标不能为0
                    if (pl.TextAlign == PrintTextAlign.left)
                    {
                        // The fixed area label is prepended, so the template's ShowTxt is not used
                        // for this field.
                        foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("桌台区域：") + data.areaName, fontSize, false, ref printHeight))
                        {
                            item.DHeight = pl != null && pl.DoubleHeight;
                            printJob.printInfos.Add(item);
                        }
                    }
                    else if (pl.TextAlign == PrintTextAlign.center)
                    {
                        // Centred area line built against the paper width with no origin point.
                        PrintInfo printInfo = AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("桌台区域：") + data.areaName, fontSize, false, ref printHeight);
                        printJob.printInfos.Add(printInfo);
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                        // Same 2-unit gap after centred text as the meal-code blocks.
                        printHeight = printHeight + 2;
                    }
                    else if (pl.TextAlign == PrintTextAlign.right)
                    {
                        //为打印左边合并Y坐标不能为0
                        PrintInfo printInfo = AddPrintInfo.GetRightPrint(p, width_p, RenriTecConfig.zh("桌台区域：") + data.areaName, fontSize, false, ref printHeight);
                        // Right-aligned area line, with no extra gap after it.
                        printJob.printInfos.Add(printInfo);
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                    }


                }
            }
            // heightTotal is brought up to date before the table block, ready for any later
            // same-row layout.
            heightTotal = printHeight;
            // The table block prints by default when the template has no termName entry.
            pl = GetPrintCfg(printModel, "termName");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl == null || pl.Show)
            {
                if (!string.IsNullOrEmpty(data.termName))
                {
                    // Default table label, replaced only when the entry's ShowTxt contains "[".
                    string titleFirst = RenriTecConfig.zh("桌台：");
                    // Only the text before "[" is used as the label; unlike the meal code there is
                    // no suffix after "]". Without a termName entry the default label is used.
                    if (pl != null && pl.ShowTxt.Contains("["))
                    {
                        // Example: a ShowTxt of "Table[name]" gives the label "Table"; anything
                        // after "[" is dropped, including a "]" suffix.
                        titleFirst = pl.ShowTxt.Split('[')[0];
                    }
                    // Size 16 when there is no termName entry, otherwise the entry's size.
                    fontSize = pl != null ? pl.FontSize : 16;
                    //直接输出2行
                    if (!string.IsNullOrEmpty(data.transName))
                    {
                        // Only the first item of GetLeftPrint's list is added, while printHeight
                        // has moved by however much the helper advanced it.
                        PrintInfo iptt1 = AddPrintInfo.GetLeftPrint(p, width_p, titleFirst + data.termName, fontSize, false, ref printHeight)[0];
                        // Both the source line and the target line use the TableName colour flag.
                        iptt1.IsColor = isColor && colorPrintInfo.TableName;
                        printJob.printInfos.Add(iptt1);
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                        // The target-table line uses a fixed label, not the template pattern used
                        // for the source line.
                        PrintInfo iptt2 = AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("目标台：") + data.transName, fontSize, false, ref printHeight)[0];
                        iptt2.IsColor = isColor && colorPrintInfo.TableName;
                        printJob.printInfos.Add(iptt2);
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                    }
                    else
                    {
                        //为打印左边合并Y坐标不能为0
                        if (pl == null || pl.TextAlign == PrintTextAlign.left)
                        {
                            foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, titleFirst + data.termName, fontSize, false, ref printHeight))
                            {
                                item.DHeight = pl != null && pl.DoubleHeight;
                                // Every left-aligned table item gets the TableName colour flag,
                                // along with double height.
                                item.IsColor = isColor && colorPrintInfo.TableName;
                                printJob.printInfos.Add(item);
                            }
                        }
                        else if (pl.TextAlign == PrintTextAlign.center)
                        {
                            PrintInfo printInfo = AddPrintInfo.GetCenterPrint(width_p, titleFirst + data.termName, fontSize, false, ref printHeight);
                            // Colour is set on the single centred item before it is added.
                            printInfo.IsColor = isColor && colorPrintInfo.TableName;
                            printJob.printInfos.Add(printInfo);
                            printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                            // Same extra 2 units after centred text as other centred fields.
                            printHeight = printHeight + 2;
                        }
                        else if (pl.TextAlign == PrintTextAlign.right)
                        {
                            //为打印左边合并Y坐标不能为0
                            PrintInfo printInfo = AddPrintInfo.GetRightPrint(p, width_p, titleFirst + data.termName, fontSize, false, ref printHeight);
                            // Right-aligned table line, coloured the same way, with no extra gap.
                            printInfo.IsColor = isColor && colorPrintInfo.TableName;
                            printJob.printInfos.Add(printInfo);
                            printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                        }
                    }
                }
            }
            // Refreshed after the table block; the next field to use it is the goods header row.
            heightTotal = printHeight;
            // Serial number prints only with a visible mealSerNo entry; there is no default.
            pl = GetPrintCfg(printModel, "mealSerNo");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl != null && pl.Show)
            {
                if (!string.IsNullOrEmpty(data.mealSerNo))
                {
                    string mealSerNo = data.mealSerNo;
                    // The serial number gets the same "#" stripping and "[ ]" pattern handling as
                    // the meal code.
                    if (mealSerNo.StartsWith("#"))
                    {
                        mealSerNo = mealSerNo.Substring(1);
                    }
                    // Default serial-number label, replaced by the text before "[" when the
                    // pattern has one.
                    string titleFirst = RenriTecConfig.zh("订单序号：");
                    // pl is non-null in this block, so ShowTxt is read directly.
                    int nameIndex = pl.ShowTxt.IndexOf("[");
                    if (nameIndex > -1)
                    {
                        titleFirst = pl.ShowTxt.Substring(0, nameIndex);
                    }
                    int secondndex = pl.ShowTxt.IndexOf("]");
                    // Example: a ShowTxt of "Seq [n] today" with serial "#7" prints "Seq 7 today".
                    string titleSecond = secondndex > 0 ? pl.ShowTxt.Substring(secondndex + 1) : "";
                    // pl is non-null here, so the 16 fallback is not taken in this block.
                    fontSize = pl != null ? pl.FontSize : 16;
                    //为打印左边合并Y坐标不能为0
                    if (pl.TextAlign == PrintTextAlign.left)
                    {
                        foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, titleFirst + mealSerNo + titleSecond, fontSize, false, ref printHeight))
                        {
                            item.DHeight = pl != null && pl.DoubleHeight;
                            printJob.printInfos.Add(item);
                        }
                    }
                    else if (pl.TextAlign == PrintTextAlign.center)
                    {
                        printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, titleFirst + mealSerNo + titleSecond, fontSize, false, ref printHeight));
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                        // Centred serial number gets the same extra 2 units as the other centred
                        // fields.
                        printHeight = printHeight + 2;
                    }
                    else if (pl.TextAlign == PrintTextAlign.right)
                    {
                        //为打印左边合并Y坐标不能为0
                        printJob.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p, titleFirst + mealSerNo + titleSecond, fontSize, false, ref printHeight));
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                    }
                }
            }
            // Waiter line; with no cashierName entry it prints at size 8.
            pl = GetPrintCfg(printModel, "cashierName");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl == null || pl.Show)
            {
                // The waiter line has no emptiness test, so an empty or null cashierName still
                // prints the label alone.
                fontSize = pl != null ? pl.FontSize : 8;
                //为打印左边合并Y坐标不能为0
                printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("服务员：") + data.cashierName, fontSize, false, ref printHeight)[0]);
                // The double-height flag goes on that single waiter item.
                printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
            }

            pl = GetPrintCfg(printModel, "guestsCount");
            // The guest count is meant to share the waiter row, so it must stay directly after the
            // cashier block in this order.
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl == null || pl.Show)
            {
                if (!string.IsNullOrEmpty(data.guestsCount))
                {
                    // Moves the cursor back up 4 units so the guest count, right-aligned 2 units
                    // in from the edge, shares the row with the waiter line above.
                    printHeight = printHeight - 4;
                    // Size 8 by default, matching the waiter line it sits beside.
                    fontSize = pl != null ? pl.FontSize : 8;
                    //为打印左边合并Y坐标不能为0
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p - 2, RenriTecConfig.zh("人数：") + data.guestsCount, fontSize, false, ref printHeight));
                    printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                }
            }
            // Order-time line, printed by default when there is no orderTmDesc entry.
            pl = GetPrintCfg(printModel, "orderTmDesc");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl == null || pl.Show)
            {
                // orderTmDesc, when present, replaces the default order-time label; the time
                // itself is always appended.
                string orderTmTitle = string.IsNullOrEmpty(data.orderTmDesc) ? RenriTecConfig.zh("下单时间：") : data.orderTmDesc;
                // Size 8 unless the template entry sets another.
                fontSize = pl != null ? pl.FontSize : 8;
                // The time string is appended as sent, even when it is empty, so the label can
                // print with no time after it.
                foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, orderTmTitle + data.orderTm, fontSize, false, ref printHeight))
                {
                    item.DHeight = pl != null && pl.DoubleHeight;
                    printJob.printInfos.Add(item);
                }
            }
            // This entry only switches the number line on or off and sets its size; which number
            // prints depends on the data.
            pl = GetPrintCfg(printModel, "thirdOrderNo");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl == null || pl.Show)
            {
                fontSize = pl != null ? pl.FontSize : 8;
                // The order number wins; otherwise the bill number label is printed with
                // thirdOrderNo, even when that is empty.
                if (!string.IsNullOrEmpty(data.orderNo))
                {
                    // Order-number line with a fixed label, one item only.
                    printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("订单号：") + data.orderNo, fontSize, false, ref printHeight)[0]);
                }
                else
                {
                    // Bill-number fallback; an empty or null thirdOrderNo leaves just the label.
                    printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("账单号：") + data.thirdOrderNo, fontSize, false, ref printHeight)[0]);
                }
                // Marks whichever of the two number lines was just added.
                printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
            }
            // Order memo, shown by default when there is no userMemo entry.
            pl = GetPrintCfg(printModel, "userMemo");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl == null || pl.Show)
            {
                // Set before the emptiness test, so fontSize changes even when no memo is printed.
                fontSize = pl != null ? pl.FontSize : 16;
                if (!string.IsNullOrEmpty(data.userMemo))
                {

                    // The whole memo is laid out with a fixed label, and every returned item is
                    // added.
                    foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("整单备注：") + data.userMemo, fontSize, false, ref printHeight))
                    {
                        item.DHeight = pl != null && pl.DoubleHeight;
                        // Memo lines use the Remark colour flag, shared with the table memo below.
                        item.IsColor = isColor && colorPrintInfo.Remark;
                        printJob.printInfos.Add(item);
                    }
                    // Extra 2 units after the memo, added only when a memo was printed.
                    printHeight = printHeight + 2;
                }
            }
            // Table memo block, laid out the same way as the order memo with its own label.
            pl = GetPrintCfg(printModel, "depositRemarks");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl == null || pl.Show)
            {
                fontSize = pl != null ? pl.FontSize : 16;
                if (!string.IsNullOrEmpty(data.depositRemarks))
                {

                    // Text is the fixed table-memo label followed by the deposit remarks.
                    foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("桌台备注：") + data.depositRemarks, fontSize, false, ref printHeight))
                    {
                        item.DHeight = pl != null && pl.DoubleHeight;
                        item.IsColor = isColor && colorPrintInfo.Remark;
                        printJob.printInfos.Add(item);
                    }
                    // Same 2-unit gap as the order memo, only when remarks were printed.
                    printHeight = printHeight + 2;
                }
            }
            // Meal-time block, shown by default when there is no mealTm entry.
            pl = GetPrintCfg(printModel, "mealTm");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl == null || pl.Show)
            {
                // Size 16 by default, larger than the order-time line above.
                fontSize = pl != null ? pl.FontSize : 16;
                string mealTmStr = string.Empty;
                // mealTmStr stays empty unless mealTm or mealTmEx supplies text, and then nothing
                // prints.
                if (!string.IsNullOrEmpty(data.mealTm))
                {
                    // With a mealTm the label depends on the title: delivery expected for takeout,
                    // pickup time otherwise. A non-empty mealTmEx then replaces the whole line.
                    mealTmStr = (data.title != null && data.title.Contains(RenriTecConfig.zh("外卖")) ? RenriTecConfig.zh("期望送达：") : RenriTecConfig.zh("自取时间：")) + data.mealTm;
                }
                if (!string.IsNullOrEmpty(data.mealTmEx))
                {
                    // mealTmEx alone, with mealTm empty, also prints.
                    mealTmStr = data.mealTmEx;
                }
                if (!string.IsNullOrEmpty(mealTmStr))
                {
                    // The whole meal-time text is laid out left-aligned; this block has no
                    // alignment choice.
                    foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, mealTmStr, fontSize, false, ref printHeight))
                    {
                        item.DHeight = pl != null && pl.DoubleHeight;
                        printJob.printInfos.Add(item);
                    }
                    // 2 units after the meal-time line, only when something printed.
                    printHeight = printHeight + 2;
                }
            }
            //小分割线 间距20
            pl = GetPrintCfg(printModel, "_line1");
            // The separator entry gets a custom-text flush like a normal field, so custom text can
            // sit above the separator.
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl == null || pl.Show)
            {
                // A plain separator at size 8; it is on by default when the template has no _line1
                // entry.
                printJob.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref printHeight));
            }
            // pl now holds the goodsName entry; it controls whether the whole dish section prints
            // and supplies the dish font size.
            pl = GetPrintCfg(printModel, "goodsName");
            //当goodsInfo 为空时：根据goodsTypes 判断当skuList 判断长度
            if (data.goodsInfo == null)
            {
                // Without a single dish, the goods section is turned off when there are no
                // categories or the first category has no dishes. This writes to pl, adding an
                // entry when the template has none; the Show test below reads pl as well.
                if (data.goodsTypes == null || data.goodsTypes.Length == 0 || data.goodsTypes[0].goods.Length == 0)
                {
                    // With no goodsName entry a new PrintModel is created only so Show can be set
                    // false on it; printModel itself is not changed by this line.
                    pl = pl ?? new PrintModel();
                    // This hides the whole dish section, including the subtotal line inside it.
                    pl.Show = false;
                }
            }
            // Read before the Show test, so it holds the goodsName size even when the section is
            // hidden; it is later passed on as printCfg.fontSize.
            int goodNameFontSize = pl != null ? pl.FontSize : 16;
            // With no goodsName entry and dishes present, the section prints with all defaults.
            if (pl == null || pl.Show)
            {
                //1.收集各列配置
                List<string> goodTitleLis = new List<string> { "goodsName", "goodsPrice", "goodsTotalPrice", "goodsNumber" };
                // Header entries for the visible columns, used both for the header row and passed
                // to SetGoodsDetail for each dish row.
                List<PrintModel> printModelList = new List<PrintModel>();
                foreach (string titleItem in goodTitleLis)
                {
                    // Looks up the data column's entry, which decides whether that column has a
                    // header at all.
                    var pl1 = GetPrintCfg(printModel, titleItem);
                    if (pl1 != null && pl1.Show)
                    {
                        // For each visible column its header entry is used instead; the total
                        // price column takes its header from "goodsAmtTitle".
                        pl1 = GetPrintCfg(printModel, titleItem + "Title");
                        // goodsTotalPrice has no "goodsTotalPriceTitle" lookup result used; the
                        // amount header entry is read instead.
                        if (titleItem == "goodsTotalPrice")
                        {
                            pl1 = GetPrintCfg(printModel, "goodsAmtTitle");
                        }
                        // One header entry per visible column, so printModelList.Count is the
                        // number of visible columns, from 0 to 4.
                        printModelList.Add(pl1);
                    }
                }

                // Column headers are placed in the left-to-right order of their template X.
                printModelList = printModelList.OrderBy(e => e.X).ToList();
                //商品名称、商品单价、商品金额、商品数量是否双高
                var goodMx2H = pl != null && pl.DoubleHeight;
                // printCfg gathers the dish-section switches read below and travels to
                // SetGoodsDetail and BulidSpec, so every dish row shares the same settings.
                PrintConfig printCfg = new PrintConfig() { isColor = isColor };
                // The second cursor starts at the header row, so the two-column layout can put the
                // left header on the same Y as the right one.
                heightTotal = printHeight;
                // The goodsName header entry sets the font size used for every column header.
                pl = GetPrintCfg(printModel, "goodsNameTitle");
                //这里要保证以上说有列标题和此类标题一致，//为打印左边合并Y坐标不能为0 等于8则有3个空格，等于16时有4个空格
                int titleFontSize = fontSize = pl != null ? pl.FontSize : 8;
                //计算这里要注意，一般此年都是16，计算要换算
                string titleSplit = goodNameFontSize / titleFontSize >= 2 ? "      " : "    ";
                // With exactly two columns the first header is laid out against heightTotal and
                // the second against printHeight, so both sit on one row with only printHeight
                // moving forward.
                if (printModelList.Count == 2)
                {
                    // Laid out against heightTotal, so this call does not move the main cursor;
                    // only the first returned item is added.
                    printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, printModelList[0].ShowTxt, titleFontSize, false, ref heightTotal)[0]);
                    printJob.printInfos[printJob.printInfos.Count - 1].DHeight = goodMx2H;
                    // The second header advances printHeight, which then stands one row below the
                    // shared header row.
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p - 2, printModelList[1].ShowTxt, titleFontSize, false, ref printHeight));
                    printJob.printInfos[printJob.printInfos.Count - 1].DHeight = goodMx2H;
                }
                else
                {
                    // For zero, one, three or four columns each header is placed by hand at an X
                    // from GetColumnX; with zero columns no header is added but the cursor still
                    // moves a line.
                    foreach (PrintModel item in printModelList)
                    {
                        printJob.printInfos.Add(new PrintInfo()
                        {
                            printType = PrintType.str,
                            Size = titleFontSize,
                            Content = item.ShowTxt,
                            Start = new Point(p.X + GetColumnX(item, item.ShowTxt, titleFontSize, width_p), printHeight + p.Y),
                            Bold = false,
                            DHeight = goodMx2H,
                        });
                    }
                    // With other column counts every header is placed at its own X on the same
                    // row, then the cursor moves down one line by hand.
                    printHeight = printHeight + (AddPrintInfo.fontSizeHeight(titleFontSize) + AddPrintInfo.lineSpace);
                }
                // Running amount for the dish section, built from dish and practice prices; only
                // the "00" and "02" layouts print it below.
                decimal goodsTotalPrice = 0;
                pl = GetPrintCfg(printModel, "goodsTypeName");
                // Category headers are on by default; only a hidden goodsTypeName entry turns them
                // off.
                printCfg.goodsTypeNameShow = pl != null ? pl.Show : true;
                pl = GetPrintCfg(printModel, "goodsPkgName");
                // Package names print at 8 by default but are off unless the template has a
                // visible goodsPkgName entry.
                printCfg.pkgFontSize = pl != null ? pl.FontSize : 8;
                printCfg.pkgShow = pl != null ? pl.Show : false;
                // Double height for package-name lines, off by default.
                printCfg.pkgdHeight = pl != null ? pl.DoubleHeight : false;


                pl = GetPrintCfg(printModel, "goodsName");
                // Dish rows use the goodsName size read earlier, not the header size.
                printCfg.fontSize = goodNameFontSize;
                // Dish double height; it also becomes the default for spec and practice lines
                // below.
                printCfg.dHeight = pl != null ? pl.DoubleHeight : false;
                pl = GetPrintCfg(printModel, "goodsPrice");
                // Price and amount columns in dish rows are off unless the template shows them.
                printCfg.priceShow = pl != null ? pl.Show : false;
                pl = GetPrintCfg(printModel, "goodsTotalPrice");
                // Also controls whether a production description gets its extra price in
                // parentheses in the single-dish layout.
                printCfg.amtShow = pl != null ? pl.Show : false;
                pl = GetPrintCfg(printModel, "goodsUnit");
                // A custom unit label is kept without a trailing '份' character; the default label
                // leaves unitTxt unset.
                if (pl != null && pl.ShowTxt != RenriTecConfig.zh("份"))
                {
                    printCfg.unitTxt = pl.ShowTxt.TrimEnd(new[] { '份' });
                }
                // Unit text is shown by default even when no custom unit label was set.
                printCfg.unitShow = pl != null ? pl.Show : true;
                pl = GetPrintCfg(printModel, "_lineGoods");
                // Separator between dishes, off by default; in "00" it also stands in for a hidden
                // category header.
                printCfg._lineGoods = pl != null ? pl.Show : false;
                pl = GetPrintCfg(printModel, "_line2");
                // Closing separator after the dish list, on by default.
                printCfg._line2Show = pl != null ? pl.Show : true;
                pl = GetPrintCfg(printModel, "barCode");
                // Dish barcodes are off unless a visible barCode entry exists.
                printCfg.showBarCode = pl != null ? pl.Show : false;
                pl = GetPrintCfg(printModel, "goodsSpecSingle");
                // When goodsSpecSingle is shown, pl is non-null, so the next two lines can read pl
                // without a null test.
                printCfg.goodsSpecSingle = pl != null ? pl.Show : false;
                // Spec size and double height come from goodsSpecSingle when it is shown and
                // otherwise follow the header font and the dish double height.
                printCfg.specFontSize = printCfg.goodsSpecSingle ? pl.FontSize : fontSize;
                printCfg.specDHeight = printCfg.goodsSpecSingle ? pl.DoubleHeight : printCfg.dHeight;
                pl = GetPrintCfg(printModel, "goodsSpecTypeSingle");
                // Per-spec full lines, checked only when the small-type switch below is off.
                printCfg.goodsSpecTypeSingle = pl != null ? pl.Show : false;
                pl = GetPrintCfg(printModel, "goodsSpecSmTypeSingle");
                // Small-type spec lines take priority over the other two spec modes in every dish
                // branch.
                printCfg.goodsSpecSmTypeSingle = pl != null ? pl.Show : false;
                pl = GetPrintCfg(printModel, "specSmTypePrice");
                // Also decides which of the two extra-description fields is printed for a dish.
                printCfg.specSmTypePrice = pl != null ? pl.Show : false;
                pl = GetPrintCfg(printModel, "discountTag");
                // Passed on in printCfg; this method itself does not read it.
                printCfg.discountTag = pl != null ? pl.Show : false;
                pl = GetPrintCfg(printModel, "goodsPractice");
                // Practice lines are on by default, and this switch also gates the extra
                // description text.
                printCfg.practiceShow = pl != null ? pl.Show : true;
                // Practice size defaults to the header size held in fontSize, not the dish size.
                printCfg.practiceFontSize = pl != null ? pl.FontSize : fontSize;
                // Practice double height follows the dish double height when there is no entry.
                printCfg.practiceDHeight = pl != null ? pl.DoubleHeight : printCfg.dHeight;

                pl = GetPrintCfg(printModel, "goodsPracticeNotify");
                // Passed to the dish helpers in printCfg; on by default.
                printCfg.goodsPracticeNotifyShow = pl != null ? pl.Show : true;
                // Defaults to the header size, like the practice size.
                printCfg.goodsPracticeNotifyFontSize = pl != null ? pl.FontSize : fontSize;

                pl = GetPrintCfg(printModel, "goodsIdx");
                // Dish numbering is off by default; when on, SetGoodsDetail receives the running
                // index in "00" and -1 elsewhere.
                printCfg.goodsIdxShow = pl != null ? pl.Show : false;
                pl = GetPrintCfg(printModel, "goodsFree");
                printCfg.goodsFree = pl != null ? pl.Show : false;
                // The free-dish text is copied only when the entry is shown, so goodsFreeStr stays
                // unset otherwise.
                if (printCfg.goodsFree)
                {
                    printCfg.goodsFreeStr = pl.ShowTxt;
                }
                pl = GetPrintCfg(printModel, "showUnitPrice");
                // Passed on to the dish helpers; off by default.
                printCfg.showUnitPrice = pl != null ? pl.Show : false;
                // printType "00" prints every category and dish, with an optional category header
                // or separator before each category.
                if (printType == "00")
                {
                    // Starts at 0 and is incremented before each dish, so the first dish gets
                    // index 1.
                    int goodIdxI = 0;
                    // Walks every category in order; goodsTypes must be present for this layout.
                    for (int i1 = 0; i1 < data.goodsTypes.Length; i1++)
                    {
                        // A category with an empty name gets no header and, if dish separators are
                        // on, a plain separator instead.
                        if (printCfg.goodsTypeNameShow && !string.IsNullOrEmpty(data.goodsTypes[i1].typeName))
                        {
                            // The category name sits inside a separator line in parentheses, not
                            // bold, unlike the "02" layout.
                            printJob.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "(" + data.goodsTypes[i1].typeName + ")", 8, false, ref printHeight));
                        }
                        else if (printCfg._lineGoods)
                        {
                            printJob.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref printHeight));
                        }
                        // Every dish of this category, in payload order.
                        for (int i2 = 0; i2 < data.goodsTypes[i1].goods.Length; i2++)
                        {
                            // Each dish starts 2 units lower with a line break, followed by its
                            // package name in brackets when shown.
                            printHeight = printHeight + 2;
                            goodIdxI = goodIdxI + 1;
                            // The current dish, passed to SetGoodsDetail and BulidSpec; the blocks
                            // after that read the same dish through the array indexes.
                            KitChenGoodInfo kitChenGoodInfo = data.goodsTypes[i1].goods[i2];
                            // A new printer line before each dish, so consecutive dishes never
                            // share a row.
                            printJob.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });
                            if (!string.IsNullOrEmpty(kitChenGoodInfo.goodsPkgName) && printCfg.pkgShow)
                            {
                                // Package name in square brackets at its own size; all returned
                                // items are added.
                                List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, "[" + kitChenGoodInfo.goodsPkgName + "]", printCfg.pkgFontSize, false, ref printHeight);
                                for (int pIdex = 0; pIdex < pInfos.Count; pIdex++)
                                {
                                    pInfos[pIdex].DHeight = printCfg.pkgdHeight;
                                    printJob.printInfos.Add(pInfos[pIdex]);
                                }
                            }
                            // goodIdxI counts dishes across all categories, so any dish numbering
                            // keeps going between categories.
                            printHeight = SetGoodsDetail(width_p, printHeight, p, printJob, printModelList, kitChenGoodInfo, printCfg, goodIdxI, data.printType, titleSplit,colorPrintInfo, false);
                            // The spec list is read without a null test in the second spec branch,
                            // where Any() is called on it.
                            List<PrintData.goodsSpec> goodsSpecList = kitChenGoodInfo.goodsSpecList;
                            //小规格单打
                            if (printCfg.goodsSpecSmTypeSingle)
                            {
                                // GetSpecList turns the spec list into text lines, with
                                // specSmTypePrice passed as its second argument.
                                foreach (string specItem in PrintData.goodsSpec.GetSpecList(goodsSpecList, printCfg.specSmTypePrice))
                                {
                                    // Each spec line is prefixed with "-" and laid out
                                    // left-aligned at the spec size.
                                    List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, "-" + specItem, printCfg.specFontSize, false, ref printHeight);
                                    pInfos.ForEach(sp =>
                                    {
                                        sp.DHeight = printCfg.specDHeight;
                                        sp.IsColor = isColor && colorPrintInfo.Props;
                                    });
                                    printJob.printInfos.AddRange(pInfos);
                                }
                            }
                            else if (goodsSpecList.Any() && printCfg.goodsSpecTypeSingle)
                            {
                                foreach (PrintData.goodsSpec spec in goodsSpecList)
                                {
                                    // FullSpec gives the complete text of one spec; each spec gets
                                    // its own "-" line.
                                    List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, "-" + spec.FullSpec(), printCfg.specFontSize, false, ref printHeight);
                                    pInfos.ForEach(sp =>
                                    {
                                        sp.DHeight = printCfg.specDHeight;
                                        sp.IsColor = isColor && colorPrintInfo.Props;
                                    });
                                    printJob.printInfos.AddRange(pInfos);
                                }
                            }
                            else if (printCfg.goodsSpecSingle)
                            {
                                // BulidSpec also returns the advanced cursor, and takes the whole
                                // order data as well as the dish.
                                printHeight = BulidSpec(width_p, data, printHeight, p, printJob, kitChenGoodInfo, printCfg,colorPrintInfo);
                            }
                            // The test is on goodsExtraDesc, so when specSmTypePrice is off the
                            // goodsExtraDescEx text prints only if goodsExtraDesc is non-empty.
                            if (printCfg.practiceShow && !string.IsNullOrEmpty(data.goodsTypes[i1].goods[i2].goodsExtraDesc))
                            {
                                // The specSmTypePrice switch also chooses which extra-description
                                // text is printed.
                                string extraDesc = printCfg.specSmTypePrice ? data.goodsTypes[i1].goods[i2].goodsExtraDesc : data.goodsTypes[i1].goods[i2].goodsExtraDescEx;
                                // Extra description at the practice size and double height, with
                                // the Props colour flag.
                                List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, extraDesc, printCfg.practiceFontSize, false, ref printHeight);
                                for (int pIdex = 0; pIdex < pInfos.Count; pIdex++)
                                {
                                    pInfos[pIdex].DHeight = printCfg.practiceDHeight;
                                    pInfos[pIdex].IsColor = isColor && colorPrintInfo.Props;
                                    printJob.printInfos.Add(pInfos[pIdex]);
                                }
                            }
                            // Every listed practice prints on its own lines at the practice size.
                            if (printCfg.practiceShow && data.goodsTypes[i1].goods[i2].goodsPracticeList != null && data.goodsTypes[i1].goods[i2].goodsPracticeList.Length > 0)
                            {
                                foreach (GoodsPracticeDesc practiceItem in data.goodsTypes[i1].goods[i2].goodsPracticeList)
                                {
                                    // Practice descriptions are printed as sent, with no label or
                                    // prefix.
                                    List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, practiceItem.practiceDesc, printCfg.practiceFontSize, false, ref printHeight);
                                    for (int pIdex = 0; pIdex < pInfos.Count; pIdex++)
                                    {
                                        pInfos[pIdex].DHeight = printCfg.practiceDHeight;
                                        pInfos[pIdex].IsColor = isColor && colorPrintInfo.Props;
                                        printJob.printInfos.Add(pInfos[pIdex]);
                                    }

                                    // Practice prices count once each, whatever the dish quantity.
                                    goodsTotalPrice += Multiply(practiceItem.practicePrice, "1", "");
                                }
                            }
                            // Only dishes with a non-empty price add to the running amount.
                            if (!string.IsNullOrEmpty(data.goodsTypes[i1].goods[i2].goodsPrice))
                            {
                                // Dish amount from price, quantity and extra discount price, added
                                // to the subtotal printed later for "00" and "02".
                                goodsTotalPrice += Multiply(data.goodsTypes[i1].goods[i2].goodsPrice, data.goodsTypes[i1].goods[i2].goodsNumber, data.goodsTypes[i1].goods[i2].goodsExtraDisPrice);
                            }
                            // Dish separators follow all of a dish's lines, including spec and
                            // practice lines.
                            if (printCfg._lineGoods)
                            {
                                // The separator goes between dishes only, never after the last one
                                // in a category.
                                if (i2 < data.goodsTypes[i1].goods.Length - 1)
                                {
                                    // Example: a category with three dishes gets two separators,
                                    // after the first and second dish.
                                    printJob.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref printHeight));
                                }
                            }
                        }
                    }
                    // Closing separator after all categories, drawn even when no categories
                    // contain dishes.
                    if (printCfg._line2Show)
                    {
                        printJob.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref printHeight));
                    }

                }
                else if (printType == "01" || (printType == "03" && data.goodsInfo.goodsNumber.IndexOf('.') > 0))
                {
                    // Same 2-unit gap and new line before the dish as in the category layout.
                    printHeight = printHeight + 2;
                    printJob.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });
                    // Package name for the single dish, shown only when pkgShow is on.
                    if (!string.IsNullOrEmpty(data.goodsInfo.goodsPkgName) && printCfg.pkgShow)
                    {
                        List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, "[" + data.goodsInfo.goodsPkgName + "]", printCfg.pkgFontSize, false, ref printHeight);
                        for (int pIdex = 0; pIdex < pInfos.Count; pIdex++)
                        {
                            pInfos[pIdex].DHeight = printCfg.pkgdHeight;
                            printJob.printInfos.Add(pInfos[pIdex]);
                        }
                    }
                    // Index -1 is passed for single-dish layouts.
                    printHeight = SetGoodsDetail(width_p, printHeight, p, printJob, printModelList, data.goodsInfo, printCfg, -1, data.printType, titleSplit, colorPrintInfo,true);
                    // Spec list of the single dish, handled by the same three-way choice as in the
                    // category layout.
                    List<PrintData.goodsSpec> goodsSpecList = data.goodsInfo.goodsSpecList;
                    //小规格单打
                    if (printCfg.goodsSpecSmTypeSingle)
                    {
                        foreach (string specItem in PrintData.goodsSpec.GetSpecList(goodsSpecList, printCfg.specSmTypePrice))
                        {
                            List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, "-" + specItem, printCfg.specFontSize, false, ref printHeight);
                            pInfos.ForEach(sp =>
                                {
                                    sp.DHeight = printCfg.specDHeight;
                                    sp.IsColor = isColor && colorPrintInfo.Props;
                                });
                            printJob.printInfos.AddRange(pInfos);
                        }
                    }
                    else if (goodsSpecList.Any() && printCfg.goodsSpecTypeSingle)
                    {
                        foreach (PrintData.goodsSpec spec in goodsSpecList)
                        {
                            List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, "-" + spec.FullSpec(), printCfg.specFontSize, false, ref printHeight);
                            pInfos.ForEach(sp =>
                                {
                                    sp.DHeight = printCfg.specDHeight;
                                    sp.IsColor = isColor && colorPrintInfo.Props;
                                });
                            printJob.printInfos.AddRange(pInfos);
                        }
                    }
                    else if (printCfg.goodsSpecSingle)
                    {
                        printHeight = BulidSpec(width_p, data, printHeight, p, printJob, data.goodsInfo, printCfg, colorPrintInfo);
                    }
                    //打印商品自定义做法
                    if (!string.IsNullOrEmpty(data.goodsInfo.productionDesc))
                    {
                        // A custom production description replaces the extra description, and when
                        // amounts are shown it adds the extra price in parentheses.
                        List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, data.goodsInfo.productionDesc + (printCfg.amtShow && !string.IsNullOrEmpty(data.goodsInfo._goodsExtraDisPrice) ? ("（+" + CashRegisterApp.Common.AppConfig.NumberConver.FormatRawAmount(data.goodsInfo._goodsExtraDisPrice) + "）") : ""), printCfg.practiceFontSize, false, ref printHeight);
                        for (int pIdex = 0; pIdex < pInfos.Count; pIdex++)
                        {
                            // Production lines use the dish double height, not the practice double
                            // height.
                            pInfos[pIdex].DHeight = printCfg.dHeight;
                            pInfos[pIdex].IsColor = isColor && colorPrintInfo.Props;
                            printJob.printInfos.Add(pInfos[pIdex]);
                        }
                    }
                    else if (printCfg.practiceShow && !string.IsNullOrEmpty(data.goodsInfo.goodsExtraDesc))
                    {
                        // Reached only without a production description; picks the same field as
                        // the category layout.
                        string extraDesc = printCfg.specSmTypePrice ? data.goodsInfo.goodsExtraDesc : data.goodsInfo.goodsExtraDescEx;
                        List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, extraDesc, printCfg.practiceFontSize, false, ref printHeight);
                        for (int pIdex = 0; pIdex < pInfos.Count; pIdex++)
                        {
                            pInfos[pIdex].DHeight = printCfg.practiceDHeight;
                            pInfos[pIdex].IsColor = isColor && colorPrintInfo.Props;
                            printJob.printInfos.Add(pInfos[pIdex]);
                        }
                    }
                    // Practices print after both the production and extra description lines.
                    if (printCfg.practiceShow && data.goodsInfo.goodsPracticeList != null && data.goodsInfo.goodsPracticeList.Length > 0)
                    {
                        foreach (GoodsPracticeDesc practiceItem in data.goodsInfo.goodsPracticeList)
                        {
                            List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, practiceItem.practiceDesc, printCfg.practiceFontSize, false, ref printHeight);
                            for (int pIdex = 0; pIdex < pInfos.Count; pIdex++)
                            {
                                pInfos[pIdex].DHeight = printCfg.practiceDHeight;
                                // This branch does not set the Props colour on practice lines,
                                // unlike the other branches.
                                printJob.printInfos.Add(pInfos[pIdex]);
                            }
                            // Each practice price adds once, as a quantity of "1".
                            goodsTotalPrice += Multiply(practiceItem.practicePrice, "1", "");
                        }
                    }
                    if (!string.IsNullOrEmpty(data.goodsInfo.goodsPrice))
                    {
                        // Uses the dish's own quantity and extra discount price, like the category
                        // layout.
                        goodsTotalPrice += Multiply(data.goodsInfo.goodsPrice, data.goodsInfo.goodsNumber, data.goodsInfo.goodsExtraDisPrice);
                    }
                    // Closing separator after the single dish.
                    if (printCfg._line2Show)
                    {
                        printJob.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref printHeight));
                    }
                }
                else if (printType == "02")
                {
                    // "02" prints only the first category, with its header laid out in bold.
                    if (printCfg.goodsTypeNameShow && !string.IsNullOrEmpty(data.goodsTypes[0].typeName))
                    {
                        // Unlike "00", the category name is laid out with the bold flag true.
                        printJob.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "(" + data.goodsTypes[0].typeName + ")", 8, true, ref printHeight));
                    }
                    // Every dish of the first category only; dishes in any further categories are
                    // not printed in this layout.
                    for (int i1 = 0; i1 < data.goodsTypes[0].goods.Length; i1++)
                    {
                        // 2 units of space before each dish, as in the other layouts.
                        printHeight = printHeight + 2;
                        printJob.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });
                        if (!string.IsNullOrEmpty(data.goodsTypes[0].goods[i1].goodsPkgName) && printCfg.pkgShow)
                        {
                            List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, "[" + data.goodsTypes[0].goods[i1].goodsPkgName + "]", printCfg.pkgFontSize, false, ref printHeight);
                            for (int pIdex = 0; pIdex < pInfos.Count; pIdex++)
                            {
                                pInfos[pIdex].DHeight = printCfg.pkgdHeight;
                                printJob.printInfos.Add(pInfos[pIdex]);
                            }
                        }
                        // Index -1, so no running dish number is passed in this layout even though
                        // it lists several dishes.
                        printHeight = SetGoodsDetail(width_p, printHeight, p, printJob, printModelList, data.goodsTypes[0].goods[i1], printCfg, -1, data.printType, titleSplit, colorPrintInfo, false);
                        // Spec handling follows the same priority order as the other layouts.
                        List<PrintData.goodsSpec> goodsSpecList = data.goodsTypes[0].goods[i1].goodsSpecList;
                        //小规格单打
                        if (printCfg.goodsSpecSmTypeSingle)
                        {
                            foreach (string specItem in PrintData.goodsSpec.GetSpecList(goodsSpecList, printCfg.specSmTypePrice))
                            {
                                List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, "-" + specItem, printCfg.specFontSize, false, ref printHeight);
                                pInfos.ForEach(sp =>
                                    {
                                        sp.DHeight = printCfg.specDHeight;
                                        sp.IsColor = isColor && colorPrintInfo.Props;
                                    });
                                printJob.printInfos.AddRange(pInfos);
                            }
                        }
                        else if (goodsSpecList.Any() && printCfg.goodsSpecTypeSingle)
                        {
                            foreach (PrintData.goodsSpec spec in goodsSpecList)
                            {
                                List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, "-" + spec.FullSpec(), printCfg.specFontSize, false, ref printHeight);
                                pInfos.ForEach(sp =>
                                    {
                                        sp.DHeight = printCfg.specDHeight;
                                        sp.IsColor = isColor && colorPrintInfo.Props;
                                    });
                                printJob.printInfos.AddRange(pInfos);
                            }
                        }
                        else if (printCfg.goodsSpecSingle)
                        {
                            // Passes the full order data along with the first category's dish.
                            printHeight = BulidSpec(width_p, data, printHeight, p, printJob, data.goodsTypes[0].goods[i1], printCfg, colorPrintInfo);
                        }
                        if (printCfg.practiceShow && !string.IsNullOrEmpty(data.goodsTypes[0].goods[i1].goodsExtraDesc))
                        {
                            // Same extra-description field choice as the other layouts.
                            string extraDesc = printCfg.specSmTypePrice ? data.goodsTypes[0].goods[i1].goodsExtraDesc : data.goodsTypes[0].goods[i1].goodsExtraDescEx;
                            List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, extraDesc, printCfg.practiceFontSize, false, ref printHeight);
                            for (int pIdex = 0; pIdex < pInfos.Count; pIdex++)
                            {
                                pInfos[pIdex].DHeight = printCfg.practiceDHeight;
                                pInfos[pIdex].IsColor = isColor && colorPrintInfo.Props;
                                printJob.printInfos.Add(pInfos[pIdex]);
                            }
                        }
                        if (printCfg.practiceShow && data.goodsTypes[0].goods[i1].goodsPracticeList != null && data.goodsTypes[0].goods[i1].goodsPracticeList.Length > 0)
                        {
                            foreach (GoodsPracticeDesc practiceItem in data.goodsTypes[0].goods[i1].goodsPracticeList)
                            {
                                List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, practiceItem.practiceDesc, printCfg.practiceFontSize, false, ref printHeight);
                                for (int pIdex = 0; pIdex < pInfos.Count; pIdex++)
                                {
                                    pInfos[pIdex].DHeight = printCfg.practiceDHeight;
                                    pInfos[pIdex].IsColor = isColor && colorPrintInfo.Props;
                                    printJob.printInfos.Add(pInfos[pIdex]);
                                }
                                // Practice prices count once each here too.
                                goodsTotalPrice += Multiply(practiceItem.practicePrice, "1", "");
                            }
                        }
                        if (!string.IsNullOrEmpty(data.goodsTypes[0].goods[i1].goodsPrice))
                        {
                            // Dish amount with quantity and extra discount price, added to the
                            // subtotal that "02" prints.
                            goodsTotalPrice += Multiply(data.goodsTypes[0].goods[i1].goodsPrice, data.goodsTypes[0].goods[i1].goodsNumber, data.goodsTypes[0].goods[i1].goodsExtraDisPrice);
                        }
                        if (printCfg._lineGoods)
                        {
                            // Separator between dishes of the first category only, never after its
                            // last dish.
                            if (i1 < data.goodsTypes[0].goods.Length - 1)
                            {
                                printJob.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref printHeight));
                            }
                        }
                    }
                    if (printCfg._line2Show)
                    {
                        // Closing separator after the first category's dishes.
                        printJob.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref printHeight));
                    }
                }
                else if (printType == "03")
                {
                    // A whole quantity becomes the copy count, e.g. "3" returns three jobs each
                    // showing one unit. That is why only one unit of the price is added below.
                    printTimes = int.Parse(data.goodsInfo.goodsNumber);
                    // Same gap and new line before the dish as the single-dish layout.
                    printHeight = printHeight + 2;
                    printJob.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });
                    if (!string.IsNullOrEmpty(data.goodsInfo.goodsPkgName) && printCfg.pkgShow)
                    {
                        List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, "[" + data.goodsInfo.goodsPkgName + "]", printCfg.pkgFontSize, false, ref printHeight);
                        for (int pIdex = 0; pIdex < pInfos.Count; pIdex++)
                        {
                            pInfos[pIdex].DHeight = printCfg.pkgdHeight;
                            printJob.printInfos.Add(pInfos[pIdex]);
                        }
                    }
                    // Layout of the single dish repeated on every copy.
                    printHeight = SetGoodsDetail(width_p, printHeight, p, printJob, printModelList, data.goodsInfo, printCfg, -1, data.printType, titleSplit,colorPrintInfo, true);
                    List<PrintData.goodsSpec> goodsSpecList = data.goodsInfo.goodsSpecList;
                    // Spec lines for the single dish, same priority order as the other layouts.
                    if (printCfg.goodsSpecSmTypeSingle)
                    {
                        foreach (string specItem in PrintData.goodsSpec.GetSpecList(goodsSpecList, printCfg.specSmTypePrice))
                        {
                            List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, "-" + specItem, printCfg.specFontSize, false, ref printHeight);
                            pInfos.ForEach(sp =>
                                {
                                    sp.DHeight = printCfg.specDHeight;
                                    sp.IsColor = isColor && colorPrintInfo.Props;
                                });
                            printJob.printInfos.AddRange(pInfos);
                        }
                    }
                    else if (goodsSpecList.Any() && printCfg.goodsSpecTypeSingle)
                    {
                        foreach (PrintData.goodsSpec spec in goodsSpecList)
                        {
                            List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, "-" + spec.FullSpec(), printCfg.specFontSize, false, ref printHeight);
                            pInfos.ForEach(sp =>
                                {
                                    sp.DHeight = printCfg.specDHeight;
                                    sp.IsColor = isColor && colorPrintInfo.Props;
                                });
                            printJob.printInfos.AddRange(pInfos);
                        }
                    }
                    else if (printCfg.goodsSpecSingle)
                    {
                        // BulidSpec for the single dish when only goodsSpecSingle is on.
                        printHeight = BulidSpec(width_p, data, printHeight, p, printJob, data.goodsInfo, printCfg, colorPrintInfo);
                    }
                    if (printCfg.practiceShow && !string.IsNullOrEmpty(data.goodsInfo.goodsExtraDesc))
                    {
                        // Extra description chosen the same way as in the other layouts.
                        string extraDesc = printCfg.specSmTypePrice ? data.goodsInfo.goodsExtraDesc : data.goodsInfo.goodsExtraDescEx;
                        List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, extraDesc, printCfg.practiceFontSize, false, ref printHeight);
                        for (int pIdex = 0; pIdex < pInfos.Count; pIdex++)
                        {
                            pInfos[pIdex].DHeight = printCfg.practiceDHeight;
                            pInfos[pIdex].IsColor = isColor && colorPrintInfo.Props;
                            printJob.printInfos.Add(pInfos[pIdex]);
                        }
                    }
                    if (printCfg.practiceShow && data.goodsInfo.goodsPracticeList != null && data.goodsInfo.goodsPracticeList.Length > 0)
                    {

                        foreach (GoodsPracticeDesc practiceItem in data.goodsInfo.goodsPracticeList)
                        {
                            List<PrintInfo> pInfos = AddPrintInfo.GetLeftPrint(p, width_p, practiceItem.practiceDesc, printCfg.practiceFontSize, false, ref printHeight);
                            for (int pIdex = 0; pIdex < pInfos.Count; pIdex++)
                            {
                                pInfos[pIdex].DHeight = printCfg.practiceDHeight;
                                pInfos[pIdex].IsColor = isColor && colorPrintInfo.Props;
                                printJob.printInfos.Add(pInfos[pIdex]);
                            }
                            // Practice prices also count once each here.
                            goodsTotalPrice += Multiply(practiceItem.practicePrice, "1", "");
                        }
                    }
                    if (!string.IsNullOrEmpty(data.goodsInfo.goodsPrice))
                    {
                        // The extra discount argument is empty here, so goodsExtraDisPrice does
                        // not enter this amount as it does in the other layouts.
                        goodsTotalPrice += Multiply(data.goodsInfo.goodsPrice, "1", "");
                    }
                    if (printCfg._line2Show)
                    {
                        // Closing separator for the single-copy dish.
                        printJob.printInfos.Add(AddPrintInfo.GetLine(p, width_p, "", 8, false, ref printHeight));
                    }
                }

                // The subtotal entry is read only inside the dish section, so a hidden section
                // also hides the subtotal.
                pl = GetPrintCfg(printModel, "totalAmt");
                kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
                if (pl != null && pl.Show)
                {
                    // The subtotal prints only for "00" and "02". The amount is laid out against
                    // heightTotal so it shares a row with the label on the main cursor.
                    if (printType == "00" || printType == "02")
                    {
                        // pl is non-null here, so the subtotal uses the entry's own size.
                        fontSize = pl != null ? pl.FontSize : 16;
                        // The second cursor is moved to the current row so the amount lands beside
                        // the label.
                        heightTotal = printHeight;
                        // The amount is right-aligned 3 units in from the edge and formatted by
                        // DecimalToStr.
                        printJob.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p - 3, DecimalToStr(goodsTotalPrice), fontSize, false, ref heightTotal));
                        // The label is laid out on the main cursor, which then moves below the
                        // subtotal row; only its first item is added.
                        printJob.printInfos.Add(AddPrintInfo.GetLeftPrint(p, width_p, RenriTecConfig.zh("整单小计"), fontSize, false, ref printHeight)[0]);
                        // Only the label item gets the double-height flag; the amount item added
                        // before it does not.
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl != null && pl.DoubleHeight;
                    }
                }

            }
            // Print-time line, shown only with a visible tmNameCn entry.
            pl = GetPrintCfg(printModel, "tmNameCn");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl != null && pl.Show)
            {
                fontSize = pl != null ? pl.FontSize : 8;
                // With no printTm, the local time when the ticket is built is used.
                foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, data.tmNameCn + " (" + (string.IsNullOrEmpty(data.printTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : data.printTm) + ")" , fontSize, false, ref printHeight))
                {
                    item.DHeight = pl != null && pl.DoubleHeight;
                    printJob.printInfos.Add(item);
                }
            }
            // Address prints by default when there is no address entry, as long as the order has
            // one.
            pl = GetPrintCfg(printModel, "address");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl == null || pl.Show)
            {
                if (!string.IsNullOrEmpty(data.address))
                {
                    // Size 8 unless the template sets another.
                    fontSize = pl != null ? pl.FontSize : 8;
                    // The address has no label; it is printed as sent.
                    foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, data.address, fontSize, false, ref printHeight))
                    {
                        item.DHeight = pl != null && pl.DoubleHeight;
                        printJob.printInfos.Add(item);
                    }
                }
            }
            // Phone number prints by default, like the address, with no label.
            pl = GetPrintCfg(printModel, "userPhone");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl == null || pl.Show)
            {
                if (!string.IsNullOrEmpty(data.userPhone))
                {
                    fontSize = pl != null ? pl.FontSize : 8;
                    // All returned items are added, each with the entry's double height.
                    foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, data.userPhone, fontSize, false, ref printHeight))
                    {
                        item.DHeight = pl != null && pl.DoubleHeight;
                        printJob.printInfos.Add(item);
                    }
                }
            }
            // Dish-image barcode, printed only with a visible entry and a single-dish payload.
            pl = GetPrintCfg(printModel, "detailImgNo");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl != null && pl.Show)
            {
                if (data.goodsInfo != null)
                {
                    if (!string.IsNullOrEmpty(data.goodsInfo.detailImgNo))
                    {
                        string barStr = data.goodsInfo.detailImgNo;
                        // Cut to its last 18 characters like the order-number barcode.
                        if (barStr.Length > 18)
                        {
                            var letNum = barStr.Length - 18;
                            // Substring is taken from the original field, which holds the same
                            // value as barStr at this point.
                            barStr = data.goodsInfo.detailImgNo.Substring(letNum);
                        }
                        // Same 2 and 4 unit gaps around the barcode as the other barcodes.
                        printHeight = printHeight + 2;
                        printJob.printInfos.Add(AddPrintInfo.GetHorizontalBarCode(width_p, barStr, ref printHeight));
                        printHeight = printHeight + 4;
                    }
                }
            }
            //特殊打印提醒 需分割是不是中间提醒还是后面提醒
            var param = new PrintModel() { Y = (pl == null ? 0 : pl.Y) + 1000 };
            // pl still holds the detailImgNo entry here; param is a made-up entry whose Y is 1000
            // beyond it (or 1000 with no such entry), used in place of a real field for this
            // custom-text call.
            kitchenPrintCustomTxt(p, printJob, printTxt, param, ref printHeight);
            // Birthday marker, shown only with a visible birthdayReminder entry.
            pl = GetPrintCfg(printModel, "birthdayReminder");
            if (pl != null && pl.Show)
            {
                string birthday = "";
                if (!string.IsNullOrEmpty(data.thirdOrderNo))
                {
                    // With a third-party order number, the birthday is read from a cache key made
                    // of the fixed prefix followed by that number.
                    birthday = CacheData.getItem("vipBirthday_" + data.thirdOrderNo);
                }
                else
                {
                    // Without one, a single shared cache key is read.
                    birthday = CacheData.getItem("vipBirthday");
                }
                if (!string.IsNullOrEmpty(birthday))
                {
                    // Today's month and day in the same "MM-dd" form the stored date is cut down
                    // to.
                    string today = DateTime.Now.ToString("MM-dd");
                    // Drops the first 5 characters, so a year-first date like "1990-05-06" becomes
                    // "05-06" and is compared with today's month and day.
                    birthday = birthday.Length > 5 ? birthday.Substring(5) : birthday;
                    if (birthday == today)
                    {
                        // A zero or negative entry size falls back to 16.
                        fontSize = pl.FontSize > 0 ? pl.FontSize : 16;
                        // The marker starts on a new printer line.
                        printJob.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });
                        // The marker is centred against the paper width with a fixed text.
                        printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, RenriTecConfig.zh("本单客户今天生日"), fontSize, false, ref printHeight));
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl.DoubleHeight;
                    }
                }
            }

            //打印单号之后再加单头
            pl = GetPrintCfg(printModel, "title1");
            // The custom-text flush for title1 runs whether or not the title prints.
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl != null && pl.Show)
            {
                if (!string.IsNullOrWhiteSpace(data.title))
                {
                    // A zero or negative entry size falls back to 16.
                    fontSize = pl.FontSize > 0 ? pl.FontSize : 16;
                    // Centred against leftLen in bold, the same as the main title but without the
                    // prefix.
                    List<PrintInfo> titlePrintInfos = AddPrintInfo.GetCenterPrintEx(p, leftLen, RenriTecConfig.zh("【") + data.title + "】", fontSize, true, ref printHeight);
                    // The same takeout colour rule as the main title.
                    if (isColor && colorPrintInfo.TakeoutTitle && data.orderType == "02") {
                        foreach (PrintInfo print in titlePrintInfos)
                        {
                            print.IsColor = true;
                        }
                    }
                    printJob.printInfos.AddRange(titlePrintInfos);
                    // Only the last title item gets double height.
                    printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl.DoubleHeight;
                    // New printer line after the repeated title.
                    printJob.printInfos.Add(new PrintInfo() { printType = PrintType.newLine });
                }
            }

            // mealCode1 repeats the meal code near the end and, unlike the first meal-code block,
            // is not suppressed by a table name.
            pl = GetPrintCfg(printModel, "mealCode1");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            // Needs a visible entry and a non-empty meal code; there is no default layout without
            // an entry.
            if (pl != null && pl.Show && !string.IsNullOrEmpty(data.mealCode))
            {
                string mealcode = data.mealCode;
                // Same "#" stripping as the first meal-code block.
                if (mealcode.StartsWith("#"))
                {
                    mealcode = mealcode.Substring(1);
                }
                // Default label when ShowTxt has no "[".
                string titleFirst = RenriTecConfig.zh("牌号：#");
                int nameIndex = pl.ShowTxt.IndexOf("[");
                if (nameIndex > -1)
                {
                    titleFirst = pl.ShowTxt.Substring(0, nameIndex);
                }
                int secondndex = pl.ShowTxt.IndexOf("]");
                // Text after the first "]" becomes the suffix.
                string titleSecond = secondndex > 0 ? pl.ShowTxt.Substring(secondndex + 1) : "";
                // A zero or negative entry size falls back to 16.
                fontSize = pl.FontSize > 0 ? pl.FontSize : 16;
                //为打印左边合并Y坐标不能为0
                if (pl.TextAlign == PrintTextAlign.left)
                {
                    foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, titleFirst + mealcode + titleSecond, fontSize, false, ref printHeight))
                    {
                        item.DHeight = pl.DoubleHeight;
                        printJob.printInfos.Add(item);
                    }
                }
                else if (pl.TextAlign == PrintTextAlign.center)
                {
                    printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, titleFirst + mealcode + titleSecond, fontSize, false, ref printHeight));
                    printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl.DoubleHeight;
                    // 2 extra units after a centred line, as in the earlier blocks.
                    printHeight = printHeight + 2;
                }
                else if (pl.TextAlign == PrintTextAlign.right)
                {
                    //为打印左边合并Y坐标不能为0
                    printJob.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p, titleFirst + mealcode + titleSecond, fontSize, false, ref printHeight));
                    printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl.DoubleHeight;
                }
            }

            // Repeated takeout meal code, with the same takeout test as the first one.
            pl = GetPrintCfg(printModel, "takeoutMealCode1");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl != null && pl.Show && !string.IsNullOrEmpty(data.mealCode))
            {
                // Same precedence as before: a title containing the takeout word, or order type
                // "02".
                if (data.title != null && data.title.Contains(RenriTecConfig.zh("外卖")) || data.orderType == "02")
                {
                    string mealcode = data.mealCode;
                    if (mealcode.StartsWith("#"))
                    {
                        mealcode = mealcode.Substring(1);
                    }
                    // Default takeout label when ShowTxt has no "[".
                    string titleFirst = RenriTecConfig.zh("外卖牌号：#");
                    int nameIndex = pl.ShowTxt.IndexOf("[");
                    if (nameIndex > -1)
                    {
                        titleFirst = pl.ShowTxt.Substring(0, nameIndex);
                    }
                    int secondndex = pl.ShowTxt.IndexOf("]");
                    string titleSecond = secondndex > 0 ? pl.ShowTxt.Substring(secondndex + 1) : "";
                    // A zero or negative entry size falls back to 16.
                    fontSize = pl.FontSize > 0 ? pl.FontSize : 16;
                    //为打印左边合并Y坐标不能为0
                    if (pl.TextAlign == PrintTextAlign.left)
                    {
                        foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, titleFirst + mealcode + titleSecond, fontSize, false, ref printHeight))
                        {
                            item.DHeight = pl.DoubleHeight;
                            printJob.printInfos.Add(item);
                        }
                    }
                    else if (pl.TextAlign == PrintTextAlign.center)
                    {
                        printJob.printInfos.Add(AddPrintInfo.GetCenterPrint(width_p, titleFirst + mealcode + titleSecond, fontSize, false, ref printHeight));
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl.DoubleHeight;
                        // 2 extra units after a centred line.
                        printHeight = printHeight + 2;
                    }
                    else if (pl.TextAlign == PrintTextAlign.right)
                    {
                        //为打印左边合并Y坐标不能为0
                        printJob.printInfos.Add(AddPrintInfo.GetRightPrint(p, width_p, titleFirst + mealcode + titleSecond, fontSize, false, ref printHeight));
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl.DoubleHeight;
                    }


                }


            }
            // termName1 repeats the table line near the end. It has no transfer-target lines and
            // no colour flag.
            pl = GetPrintCfg(printModel, "termName1");
            kitchenPrintCustomTxt(p, printJob, printTxt, pl, ref printHeight);
            if (pl != null && pl.Show)
            {

                if (!string.IsNullOrEmpty(data.termName))
                {
                    string titleFirst = RenriTecConfig.zh("桌台：");
                    // Same label rule as the first table block: text before "[" when present.
                    if (pl.ShowTxt.Contains("["))
                    {
                        titleFirst = pl.ShowTxt.Split('[')[0];
                    }

                    // A zero or negative entry size falls back to 16.
                    fontSize = pl.FontSize > 0 ? pl.FontSize : 16;
                    if (pl.TextAlign == PrintTextAlign.left)
                    {
                        //为打印左边合并Y坐标不能为0
                        foreach (var item in AddPrintInfo.GetLeftPrint(p, width_p, titleFirst + data.termName, fontSize, false, ref printHeight))
                        {
                            item.DHeight = pl.DoubleHeight;
                            printJob.printInfos.Add(item);
                        }
                    }
                    else if (pl.TextAlign == PrintTextAlign.center)
                    {
                        PrintInfo printInfo = AddPrintInfo.GetCenterPrint(width_p, titleFirst + data.termName, fontSize, false, ref printHeight);
                        printJob.printInfos.Add(printInfo);
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl.DoubleHeight;
                        // 2 extra units after a centred table line.
                        printHeight = printHeight + 2;
                    }
                    else if (pl.TextAlign == PrintTextAlign.right)
                    {
                        //为打印左边合并Y坐标不能为0
                        PrintInfo printInfo = AddPrintInfo.GetRightPrint(p, width_p, titleFirst + data.termName, fontSize, false, ref printHeight);
                        printJob.printInfos.Add(printInfo);
                        printJob.printInfos[printJob.printInfos.Count - 1].DHeight = pl.DoubleHeight;
                    }

                }
            }
            // The list handed back to the caller, holding one job per copy.
            List<PrintJob> pls = new List<PrintJob>();
            {
                //全部打印的标示
                {
                    // All copies share one printInfos list, so changing one job's lines changes
                    // every copy.
                    for (; printTimes > 0; printTimes--)
                    {
                        // Each copy takes beepTimes, which the working job never received, and the
                        // template string used for this ticket.
                        pls.Add(new PrintJob
                        {
                            netPrint = printJob.netPrint,
                            PrinterName = printJob.PrinterName,
                            beepTimes = beepTimes,
                            printInfos = printJob.printInfos,
                            ModelStr = printModelJson
                        });
                    }

                }
            }

            //采取直连打印时 block掉自动纸张大小
            if (netPrint == "0")
            {
                // Only a locally attached printer gets the page set to the content height plus a
                // 20-unit margin.
                PrintDriver.InitPrintSetting(pName, width_p, printHeight + 20, p.X, p.X);
            }

            // For "03" with quantity "0" the loop adds no jobs, so an empty list is returned,
            // while a direct printer's page setting has still been applied.
            return pls;
        }

    }
}
