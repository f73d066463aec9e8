/*
 * Lays out one dish row of a kitchen ticket, plus its spec and remark lines, as PrintInfo entries
 * added to a PrintJob. A vertical cursor, curY, is shared by every method: each one either returns
 * it advanced or updates it by ref. SetGoodsDetail builds the dish name with its prefixes and the
 * quantity, amount and price texts. It then lays out a two-column template itself and hands any
 * other column count to SetGoodsDetailByTemplateX, which places the extra columns using
 * GetColumnX. getGoodsNameIfSpecSingle and getSpecNameIfSpecSingle change the goods' spec list and
 * remark in place, so the order of calls changes what later methods see. kitchenPrintCustomTxt
 * drains the template's custom texts that lie above a given element.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.PrintModelService.Components;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using CashRegisterApp.PrintModelService.Components.PrintData;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public partial class PrintJobsCreate
    {
        #region 第一个菜品第二个菜品内容左右对齐 改用打印模板内的X

        /// <summary>
        /// Returns curY after writing the dish row. With exactly two template columns, the first
        /// column's text is laid out left-aligned and the second right-aligned, and they share the
        /// name's last row when they fit. Any other column count is delegated to
        /// SetGoodsDetailByTemplateX together with the texts built here.
        /// </summary>
        private static int SetGoodsDetail(int width_p, int curY, Point margin, PrintJob printJob, List<PrintModel> titleConfig, KitChenGoodInfo goodInfo, PrintConfig printCfg, int goodsIdx, string printType, string titleSpace, ColorPrintInfo colorPrintInfo, bool goodsInfoRaw)
        {
            //是否规格单独打印
            var specName = getGoodsNameIfSpecSingle(goodInfo, printCfg.singleLine);

            if (!string.IsNullOrEmpty(specName))
            {
                // Newlines are removed so that only the layout code decides where the name wraps.
                specName = specName.Replace("\n", "");
            }

            if (printCfg.discountTag && goodInfo.IsDiscount)
            {
                // Prefixes stack in front of the name in the order they are added, so the barcode
                // from the next step ends up before this discount tag.
                specName = RenriTecConfig.zh("(折)") + specName;
            }

            if (printCfg.showBarCode && !string.IsNullOrEmpty(goodInfo.barCode))
            {
                specName = goodInfo.barCode + " " + specName;
            }

            // The index prefix appears only when goodsIdxShow is on and goodsIdx is positive; 0 or
            // a negative index gives no prefix.
            var goodsIdxStr = printCfg.goodsIdxShow && goodsIdx > 0 ? (goodsIdx.ToString() + ".") : "";

            var taoFlagStr = goodInfo.dishHasPackage == "1" ? RenriTecConfig.zh("(包)") : "";

            var freeStr = getGoodsFreeStr(goodInfo.goodsPrice, printCfg.goodsFree, printCfg.goodsFreeStr, goodInfo.ExtraPrice);

            if (!string.IsNullOrEmpty(freeStr))
            {
                // A free label is about to be prefixed, so any free marker already inside the name
                // is removed and does not print twice.
                specName = specName.Replace(RenriTecConfig.zh("(赠)"), ""); 
            }

            // Final order is index, package flag, free label, barcode, discount tag, name. For
            // example, index 3 with the package flag and barcode 123 gives "3." then the package
            // flag, then "123 " and the name.
            specName = goodsIdxStr +  taoFlagStr + freeStr + specName;

            // printType "02" puts a minus sign in front of the quantity instead of a space, e.g.
            // goodsNumber "2" becomes "-2".
            var goodsNumberDesc = (printType == "02" ? "-" : " ") + goodInfo.goodsNumber;

            float goodsCount;
            // A failed parse leaves goodsCount at 0, so non-numeric quantities print the weighed
            // label just like a quantity of exactly 0.
            float.TryParse(goodInfo.goodsNumber, out goodsCount);
            if (goodsCount == 0f)
            {
                goodsNumberDesc = RenriTecConfig.zh("(称重)");
            }

            if (printCfg.unitShow)
            {
                var unitName = string.IsNullOrEmpty(goodInfo.goodsUnit) ? "" : goodInfo.goodsUnit;
                if (unitName.Length > 0)
                {
                    // A unit starting with an ASCII digit gets the portion-per prefix, e.g. a unit
                    // of "500g" prints with that prefix in front of "500g".
                    if (unitName[0] >= '0' && unitName[0] <= '9')
                    {
                        unitName = RenriTecConfig.zh("份/") + unitName;
                    }
                }                

                // unitTxt sits between the quantity and the unit and is added even when the unit
                // is empty.
                goodsNumberDesc = goodsNumberDesc + printCfg.unitTxt + unitName;
            }

            // The amount comes from the original unit total when showUnitPrice is on, otherwise
            // from goodsTotalPrice. That total is formatted only when goodsInfoRaw is set and used
            // as-is otherwise.
            var amt = printCfg.showUnitPrice ? NumberConver.FormatRawAmount(goodInfo.originalUnitTotalPrice) : (goodsInfoRaw ? NumberConver.FormatRawAmount(goodInfo.goodsTotalPrice) : goodInfo.goodsTotalPrice);
            // If the chosen amount is empty and amounts are enabled, it falls back to price times
            // quantity through Multiply.
            if (string.IsNullOrEmpty(amt) && printCfg.amtShow && !string.IsNullOrEmpty(goodInfo.goodsPrice))
            {
                amt = NumberConver.GetFormatString(Multiply(goodInfo.goodsPrice, goodInfo.goodsNumber, ""));
            }

            var price = string.Empty;
            // Price stays empty unless priceShow is on and goodsPrice is non-empty. Its source
            // follows the same showUnitPrice and goodsInfoRaw choice as the amount.
            if (printCfg.priceShow && !string.IsNullOrEmpty(goodInfo.goodsPrice))
            {
                price = printCfg.showUnitPrice ? NumberConver.FormatRawAmount(goodInfo.originalUnitPrice) : (goodsInfoRaw ? NumberConver.FormatRawAmount(goodInfo.goodsPrice) : goodInfo.goodsPrice);
            }

            string spaceTxt = string.Empty;
            string speTxt = string.Empty;
            var isAddColor = false;
            var isEndColor = false;
            // isAddColor marks the left column for color when the quantity is the first column;
            // isEndColor marks the right column otherwise. Both need a quantity above 1 or a
            // refund marker in the name.
            if (titleConfig.Count == 2)
            {
                speTxt = getValue(titleConfig[0].Id, specName, goodsNumberDesc, amt, price);
                spaceTxt = getValue(titleConfig[1].Id, specName, goodsNumberDesc, amt, price);
                if (titleConfig[0].Id == "goodsNumberTitle")
                {
                    if (goodsCount > 1 || goodInfo.goodsName.Contains(RenriTecConfig.zh("(退)")))
                    {
                        isAddColor = true;
                    }
                }
                else
                {
                    if (goodsCount > 1 || goodInfo.goodsName.Contains(RenriTecConfig.zh("(退)")))
                    {
                        isEndColor = true;
                    }
                }
            }
            else
            {
                // Templates without exactly two columns are positioned by their X coordinates
                // instead of by left and right alignment.
                return SetGoodsDetailByTemplateX(width_p, curY, margin, printJob, titleConfig, goodInfo, printCfg, colorPrintInfo, specName, goodsNumberDesc, amt, price);
            }

            // Trimming drops the leading space or minus-sign slot text padding, so the
            // right-column width is measured on visible text only.
            speTxt = speTxt.Trim();
            spaceTxt = spaceTxt.Trim();

            // Lays out the left column across the full width_p and advances curY by the number of
            // wrapped lines.
            var specInfos = AddPrintInfo.GetLeftPrint(margin, width_p, speTxt, printCfg.fontSize, false, ref curY);
            foreach (var item in specInfos)
            {
                item.DHeight = printCfg.dHeight; //双倍

                // Refund lines are colored even when color printing is off. Other highlighted
                // lines need both isColor and the GoodsNumber color option.
                if (isAddColor || goodInfo.goodsName.Contains(RenriTecConfig.zh("(退)")))
                {
                    // 附加项变色
                    item.IsColor = (printCfg.isColor && colorPrintInfo.GoodsNumber) || goodInfo.goodsName.Contains(RenriTecConfig.zh("(退)"));// 退菜变色
                }
            }
            printJob.printInfos.AddRange(specInfos);

            // The last row of the left column; its text decides whether the right column can share
            // that row.
            var goodsNameLinePrintInfo = specInfos.LastOrDefault();

            //名称最后一行和小计价格能放到一行内 - 1行打印;  > 1行 - goodsName换行
            //即规格项名称长度 + 价格/数量 是否能放到一行内
            var goodsName_line = goodsNameLinePrintInfo.Content + spaceTxt;
            // The measuring width is 48, widened to width_p - 6 on paper wider than 70, e.g. 74
            // for a width_p of 80.
            var maxWidth = titleConfig.Count == 2 ? 48 : 60;
            //适配底纸80mm的打印机
            if (width_p > 70)
            {
                maxWidth = titleConfig.Count == 2 ? width_p - 6 : width_p;
            }
            // curY2 is a scratch cursor, so the trial layout below does not move the real curY.
            var curY2 = 0;
            var maginX = 0;
            // A single resulting line means the name's tail plus the right text fit together. In
            // that case curY steps back one line height so the right column prints on the name's
            // last row.
            if (AddPrintInfo.GetLeftPrint(margin, maxWidth, goodsName_line, printCfg.fontSize, false, ref curY2).Count == 1)
            {
                //小计价格右边项和规格项同一行，curY退出左边项规格项的PrintInfo中记录的行数设定的Y之后换行，节省纸张
                curY -= (AddPrintInfo.fontSizeHeight(printCfg.fontSize) + AddPrintInfo.lineSpace);
            }
            else
            {
                // When they do not fit but the quantity is the left column, curY still steps back.
                // The right text is then shifted right by maginX, an estimate of the name tail's
                // width based on its character count.
                if (isAddColor && titleConfig.Count == 2)
                {
                    //回退属性信息Y坐标
                    curY -= (AddPrintInfo.fontSizeHeight(printCfg.fontSize) + AddPrintInfo.lineSpace);
                    maginX = PrintModel.Inch2MM(printCfg.fontSize * 2 * goodsNameLinePrintInfo.Content.Length);
                }
            }

            // The right column is right-aligned within maxWidth, measured from the origin (maginX,
            // 0), and advances curY.
            var infos = AddPrintInfo.GetRightPrintList(new Point(maginX, 0), maxWidth, spaceTxt, printCfg.fontSize, false, ref curY);
            if (isEndColor)
            {
                foreach (var info in infos)
                {
                    info.IsColor = printCfg.isColor && colorPrintInfo.GoodsNumber || goodInfo.goodsName.Contains(RenriTecConfig.zh("(退)"));// 退菜变色
                }
            }
            printJob.printInfos.AddRange(infos);

            // Sets dHeight on the last entry in the job. That is the right column's last line, or
            // the left column's last line if the right column produced none.
            printJob.printInfos[printJob.printInfos.Count - 1].DHeight = printCfg.dHeight; //附加项双倍
            return curY;
        }

        #region 无中英文

        /// <summary>
        /// 一二项 - 主项
        /// 附加项 - 一项
        /// 根据模板内的X坐标横向占比设置详细信息
        /// 项与项之间可以间隔一行
        /// </summary>
        /// <param name="width_p"></param>
        /// <param name="curY"></param>
        /// <param name="margin"></param>
        /// <param name="printJob"></param>
        /// <param name="titleConfig"></param>
        /// <param name="goodInfo"></param>
        /// <param name="printCfg"></param>
        /// <param name="colorPrintInfo"></param>
        /// <param name="goodsName"></param>
        /// <param name="goodsNumberDesc"></param>
        /// <param name="amt"></param>
        /// <param name="price"></param>
        /// <returns></returns>
        private static int SetGoodsDetailByTemplateX(int width_p, int curY, Point margin, PrintJob printJob, List<PrintModel> titleConfig, KitChenGoodInfo goodInfo, PrintConfig printCfg, ColorPrintInfo colorPrintInfo, string goodsName, string goodsNumberDesc, string amt, string price)
        {
            // A refund marker in the raw name forces coloring of both the name and the quantity,
            // whatever the color settings are.
            bool isRefundColor = goodInfo.goodsName.Contains(RenriTecConfig.zh("(退)"));
            // The name column starts at the goodsNameTitle X, or at 0 if the template has no such
            // column.
            var goodsModel = titleConfig.FirstOrDefault(e => e.Id == "goodsNameTitle");
            //主项左坐标
            int m_L = goodsModel != null ? PrintModel.Inch2MM(goodsModel.X) : 0;
            //主项右坐标
            int m_R = width_p;
            // m_R becomes the nearest other column X to the right of the name column, or width_p
            // if there is none. For example, a name at 0 with a quantity at 40 and an amount at 55
            // (after Inch2MM) gives an m_R of 40.
            foreach (var item in titleConfig)
            {
                if (item.Id == "goodsNameTitle") continue;
                var item_x = PrintModel.Inch2MM(item.X);
                if (item_x > m_L)
                {
                    if (item_x < m_R)
                    {
                        m_R = item_x;
                    }
                }
            }

            //左坐标Y
            var Y = curY;
            //主项第一行PrintInfo集合
            var specInfos = AddPrintInfo.GetLeftPrint(new Point(margin.X + m_L, margin.Y), m_R, goodsName, printCfg.fontSize, false, ref curY);

            //是否是称重主项
            float goodNumber;
            float.TryParse(goodInfo.goodsNumber, out goodNumber);

            //判断数量是否超出左右主项范围
            if (specInfos.Count > 1)
            {
                //超过主项本身范围 - 重新计算
                curY = Y;
                // If the name wraps inside its own column, it is laid out again from the saved Y
                // across the full width_p and runs over the other columns' area. The extra columns
                // then go beside or below its last line.
                specInfos = AddPrintInfo.GetLeftPrint(new Point(margin.X + m_L, margin.Y), width_p, goodsName, printCfg.fontSize, false, ref curY);
                foreach (var item in specInfos)
                {
                    item.DHeight = printCfg.dHeight; // 双倍

                    // Name lines are colored for negative quantities when the Props option is on,
                    // and always for refunds.
                    if ((goodNumber < 0 && colorPrintInfo.Props) || isRefundColor)
                    {
                        // 附加项变色
                        item.IsColor = (printCfg.isColor && colorPrintInfo.GoodsNumber) || isRefundColor;// 退菜变色
                    }
                }

                //附加项
                var residue = int.MaxValue;
                // residue ends as the smallest X among the extra columns that have text. If none
                // have text, it stays int.MaxValue and isAddProp stays false.
                bool isAddProp = false;
                foreach (var item in titleConfig)
                {
                    if (item.Id == "goodsNameTitle") continue;
                    var addValue = getValue(item.Id, goodsName, goodsNumberDesc, amt, price).Trim();
                    if (!string.IsNullOrEmpty(addValue))
                    {
                        isAddProp = true;
                        var addX1 = GetColumnX(item, addValue, printCfg.fontSize, width_p);
                        if (addX1 < residue)
                        {
                            residue = addX1;
                        }
                    }
                }

                // 主项判断：使用写入内容和GetColumnX寸法一致+判断
                var curInfo = specInfos[specInfos.Count - 1];
                // Estimates the right edge of the last name line as its byte count times half the
                // font height, the same measure GetColumnX uses, plus the column start.
                int lastWidth = m_L + Encoding.Default.GetByteCount(curInfo.Content) * AddPrintInfo.fontSizeHeight(printCfg.fontSize) / 2;
                //附加项能放到主项最后一行
                bool sameLine = isAddProp && !(lastWidth > residue);
                // On the same row the columns reuse the last line's Y; otherwise the new row sits
                // at curY plus the margin offset.
                int addY = sameLine ? curInfo.Start.Y : curY + margin.Y;

                //主项PrintInfo集合
                printJob.printInfos.AddRange(specInfos);

                //附加项
                foreach (var item in titleConfig)
                {
                    if (item.Id == "goodsNameTitle") continue;
                    var addValue = getValue(item.Id, goodsName, goodsNumberDesc, amt, price).Trim();
                    if (!string.IsNullOrEmpty(addValue))
                    {
                        var addInfo = new PrintInfo()
                        {
                            printType = PrintType.PrintNomal,
                            Size = printCfg.fontSize,
                            Content = addValue,
                            Start = new Point(margin.X + GetColumnX(item, addValue, printCfg.fontSize, width_p), addY),
                            Bold = false,
                            DHeight = printCfg.dHeight,
                        };
                        //附加项退菜变色
                        if (item.Id == "goodsNumberTitle")
                        {
                            // The quantity column is highlighted when the quantity is above 1,
                            // negative, or a refund. A 0 left by a failed parse is not
                            // highlighted.
                            if ((goodNumber > 1 || goodNumber < 0) || isRefundColor)
                            {
                                addInfo.IsColor = (printCfg.isColor && colorPrintInfo.GoodsNumber) || isRefundColor;// 退菜变色
                            }
                        }
                        printJob.printInfos.Add(addInfo);
                    }
                }

                //项间隔1行并计算Y坐标
                if (!sameLine)
                {
                    // Only the new-row case uses up an extra line; on the same row, curY already
                    // sits below the name.
                    curY = curY + (AddPrintInfo.fontSizeHeight(printCfg.fontSize) + AddPrintInfo.lineSpace);
                }
            }
            else
            {
                // When the name fits its column, the extra columns go on the name's first row at Y
                // + margin.Y, and curY stays where the name layout moved it.
                foreach (var item in specInfos)
                {
                    item.DHeight = printCfg.dHeight; // 双倍

                    if ((goodNumber < 0 && colorPrintInfo.Props) || isRefundColor)
                    {
                        // 附加项变色
                        item.IsColor = (printCfg.isColor && colorPrintInfo.GoodsNumber) || isRefundColor;// 退菜变色
                    }
                }

                printJob.printInfos.AddRange(specInfos);

                //附加项
                foreach (var item in titleConfig)
                {
                    if (item.Id == "goodsNameTitle") continue;
                    var addValue = getValue(item.Id, goodsName, goodsNumberDesc, amt, price).Trim();
                    if (!string.IsNullOrEmpty(addValue))
                    {
                        var addInfo = new PrintInfo()
                        {
                            printType = PrintType.PrintNomal,
                            Size = printCfg.fontSize,
                            Content = addValue,
                            Start = new Point(margin.X + GetColumnX(item, addValue, printCfg.fontSize, width_p), Y + margin.Y),
                            Bold = false,

                            DHeight = printCfg.dHeight,
                        };

                        if (item.Id == "goodsNumberTitle")
                        {
                            if ((goodNumber > 1 || goodNumber < 0)|| isRefundColor)
                            {
                                addInfo.IsColor = (printCfg.isColor && colorPrintInfo.GoodsNumber) || isRefundColor;// 退菜变色
                            }
                        }
                        printJob.printInfos.Add(addInfo);
                    }
                }
            }

            return curY;
        }

        /// <summary>
        /// 获取横向占比X坐标
        /// </summary>
        /// <param name="item"></param>
        /// <param name="cxt"></param>
        /// <param name="fontSize"></param>
        /// <param name="width_p"></param>
        /// <returns></returns>
        private static int GetColumnX(PrintModel item, string cxt, int fontSize, int width_p)
        {
            // Returns the column's X after Inch2MM, pulled left when the text would pass the
            // usable right edge and never allowed below 0.
            var rt = PrintModel.Inch2MM(item.X);
            // A width_p of 54 is measured as 60.
            var zero_x = width_p == 54 ? 60 : width_p;
            //需要预留出一格余量，防止字间距过大，
            // ---》通过偏移值计算X轴横坐标时超出最大宽度
            zero_x -= zero_x / fontSize;
            // Example: width_p 80 and fontSize 8 give a zero_x of 70. With X mapping to 60 and an
            // estimated len of 20, rt becomes 50.
            int len = Encoding.Default.GetByteCount(cxt) * AddPrintInfo.fontSizeHeight(fontSize) / 2;
            if (rt + len > zero_x) { rt = zero_x - len; }
            // Clamps to 0 when the text is wider than the whole usable width.
            if (rt < 0) rt = 0;
            return rt;
        }

        /// <summary>
        /// Maps a template column Id to its text. Any Id other than name, price or amount yields
        /// the quantity text.
        /// </summary>
        private static string getValue(string id, string goodsName, string goodsNumberDesc, string amt, string price)
        {
            if (id == "goodsNameTitle") return goodsName;
            if (id == "goodsPriceTitle") return price;
            if (id == "goodsAmtTitle") return amt;
            return goodsNumberDesc;
        }

        #endregion

        #endregion

        #region 设置菜品规格

        /// <summary>
        /// Writes the spec line and then the remark below the dish, and returns the advanced curY.
        /// </summary>
        private int BulidSpec(int width_p, KitChenPrintData data, int curY, Point margin, PrintJob printJob, KitChenGoodInfo goodsInfo, PrintConfig printCfg, ColorPrintInfo colorPrintInfo)
        {
            //规格单独打印
            var specName = getSpecNameIfSpecSingle(goodsInfo, printCfg.goodsSpecSingle);

            if (!string.IsNullOrEmpty(specName))
            {
                // Spec text is prefixed with a dash and is colored only through the Props option.
                var specInfos = AddPrintInfo.GetLeftPrint(margin, width_p, "-" + specName, printCfg.specFontSize, false, ref curY);
                foreach (var info in specInfos)
                {
                    info.DHeight = printCfg.specDHeight; //规格双倍
                    info.IsColor = printCfg.isColor && colorPrintInfo.Props;// 满足颜色功能
                    printJob.printInfos.Add(info);
                }
            }
            //普通备注 - 非赠送
            //打印备注，多做法备注重复不打印
            var remark = goodsInfo._remarks;
            // Unless goodsPracticeNotifyShow is on, the repeated-practice notice is removed and
            // trailing full-width commas are trimmed. For example, a remark followed by a
            // full-width comma and the notice ends up as the bare remark.
            if(!printCfg.goodsPracticeNotifyShow)
            {
                remark = remark.Replace(RenriTecConfig.zh("多做法不要重复"), "").TrimEnd('，');
            }
            // With goodsSpecSingle on, the remark gets the remark-label prefix and the spec font
            // size. Otherwise it prints bare in goodsPracticeNotifyFontSize. Both paths use
            // specDHeight and the Remark color option.
            if (printCfg.goodsSpecSingle && !string.IsNullOrEmpty(remark))
            { 
                var specInfos = AddPrintInfo.GetLeftPrint(margin, width_p, RenriTecConfig.zh("-备注：") + remark, printCfg.specFontSize, false, ref curY);
                foreach (var info in specInfos)
                {
                    info.DHeight = printCfg.specDHeight; //规格双倍
                    info.IsColor = printCfg.isColor && colorPrintInfo.Remark;// 满足颜色功能
                    printJob.printInfos.Add(info);
                }
            }
            else
            {
                // Recomputes the same cleaned remark from _remarks. This branch also runs when
                // goodsSpecSingle is on but the remark is empty, and then it prints nothing.
                var remark2 = goodsInfo._remarks;
                if (!printCfg.goodsPracticeNotifyShow)
                {
                    var mzfbch = RenriTecConfig.zh("多做法不要重复");
                    remark2 = remark2.Replace(mzfbch, "").TrimEnd('，');
                }
                if (!string.IsNullOrEmpty(remark2))
                {
                    var specInfos = AddPrintInfo.GetLeftPrint(margin, width_p, remark2, printCfg.goodsPracticeNotifyFontSize, false, ref curY);
                    foreach (var info in specInfos)
                    {
                        info.DHeight = printCfg.specDHeight; //规格双倍
                        info.IsColor = printCfg.isColor && colorPrintInfo.Remark;
                        printJob.printInfos.Add(info);
                    }
                }
            }

            return curY;
        }
        #endregion

        #region 提示语、自定义文本
        /// <summary>
        /// Prints and removes custom texts from the front of customLst while their Y is not below
        /// p.Y, so each call emits the texts that precede element p and leaves the rest for later
        /// calls. It stops at the first entry below p, so the list's order decides what is emitted.
        /// A null p prints nothing.
        /// </summary>
        private void kitchenPrintCustomTxt(Point margin, PrintJob printJob, List<PrintModel> customLst, PrintModel p, ref int curY)
        {
            if (p == null)
            {
                return;
            }
            while (customLst.Count > 0)
            {
                if (customLst[0].Y > p.Y)
                {
                    return;
                }
                if (customLst[0].TextAlign == PrintTextAlign.textAlignCenter) //水平居中
                {
                    var customInfo = AddPrintInfo.GetCenterPrintEx(margin, PrintModel.Inch2MM(customLst[0].MaxWidth), customLst[0].ShowTxt, customLst[0].FontSize, false, ref curY);
                    foreach (var info in customInfo)
                    {
                        info.DHeight = customLst[0].DoubleHeight;
                        printJob.printInfos.Add(info);
                    }
                    // Fonts of size 14 or more get 2 extra units of vertical spacing after the
                    // block.
                    if (printJob.printInfos.Count > 0 && printJob.printInfos[printJob.printInfos.Count - 1].Size >= 14)
                    {
                        curY += 2;
                    }
                }
                else if (customLst[0].TextAlign == PrintTextAlign.textAlignLeft) //水平居左
                {
                    var customInfo = AddPrintInfo.GetLeftPrint(margin, PrintModel.Inch2MM(customLst[0].MaxWidth), customLst[0].ShowTxt, customLst[0].FontSize, false, ref curY);
                    foreach (var info in customInfo)
                    {
                        info.DHeight = customLst[0].DoubleHeight;
                        printJob.printInfos.Add(info);
                    }
                    if (printJob.printInfos.Count > 0 && printJob.printInfos[printJob.printInfos.Count - 1].Size >= 14)
                    {
                        curY += 2;
                    }
                }
                else //水平居右
                {
                    var customInfo = AddPrintInfo.GetRightPrint(margin, PrintModel.Inch2MM(customLst[0].MaxWidth), customLst[0].ShowTxt, customLst[0].FontSize, false, ref curY);
                    // Right alignment yields a single PrintInfo, so DHeight is set on the entry
                    // just added.
                    printJob.printInfos.Add(customInfo);
                    printJob.printInfos[printJob.printInfos.Count - 1].DHeight = customLst[0].DoubleHeight;
                    if (printJob.printInfos.Count > 0 && printJob.printInfos[printJob.printInfos.Count - 1].Size >= 14)
                    {
                        curY += 2;
                    }
                }
                // Removing the handled entry is what moves the loop forward and stops the entry
                // from printing again on a later call.
                customLst.RemoveAt(0);
            }
        }
        #endregion

        #region 共用

        /// <summary>
        /// Returns the free label only when goodsFree is on and goodsPrice parses to a value at or
        /// below 0. A 0-priced package add-on (extraPrice) is the exception, and an unparseable
        /// price also gives "". A non-empty txt replaces the default label. For example, "0" with
        /// extraPrice false and "-1" both get the label, while "5" gets "".
        /// </summary>
        private static string getGoodsFreeStr(string goodsPrice, bool goodsFree, string txt, bool extraPrice)
        {
            if (!goodsFree)
            {
                return "";
            }
            var price = 1f;
            if (float.TryParse(goodsPrice, out price))
            {
                //价格大于0不显示
                if (price > 0)
                {
                    return "";
                }
                //套餐附加 价格=0 true
                if (price == 0 && extraPrice)
                {
                    return "";
                }          
                if (string.IsNullOrEmpty(txt))
                {
                    return RenriTecConfig.zh("(赠)");
                }
                return txt;
            }
            return "";
        }

        /// <summary>
        /// Strips the spec bracket and the remark bracket from the name. As side effects it
        /// converts full-width commas in _remarks and appends a remark entry to goodsSpecList.
        /// </summary>
        private static string getGoodsNameIfSpecSingle(KitChenGoodInfo goodsInfo, bool goodsSpecSingle)
        {
            if (!goodsSpecSingle)
            {
                return goodsInfo.goodsName;
            }
            var name = goodsInfo.goodsName;
            // Full-width commas become ASCII so the name can match the comma-joined spec string.
            name = name.Replace("，", ",");
            //规格从名字后面去掉
            if (goodsInfo.goodsSpecList.Count > 0)
            {
                var items = goodsInfo.goodsSpecList.Select(x => x.specDesc);
                string specStr = string.Join(",", items).Trim(',').Replace("，", ",");//多个规格组合，英文字符备注冲突转换为中文字符
                string goodsSpecStr = "[" + specStr + "]";
                // An exact bracketed match of the joined specs is removed directly.
                if (name.Contains(goodsSpecStr))
                {
                    name = name.Replace(goodsSpecStr, "");
                }
                else
                {
                    // Otherwise the last bracket pair is compared with the specs as trimmed,
                    // sorted lists. For example, "Noodles[large, spicy]" with the specs spicy and
                    // large sorts both sides to large,spicy and yields "Noodles".
                    var start = name.LastIndexOf('[');
                    var end = name.LastIndexOf(']');
                    if (start >= 0 && end > start)
                    {
                        System.Collections.Generic.List<string> orderSpecCollection = name.Substring(start + 1, end - start - 1).Split(',').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).OrderBy(s => s).ToList();
                        List<string> specCollection = specStr.Split(',').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).OrderBy(s => s).ToList();
                        if (orderSpecCollection.SequenceEqual(specCollection))
                        {
                            // Whitespace just before the bracket is dropped, and any text after
                            // the bracket is kept.
                            name = name.Substring(0, start).TrimEnd() + name.Substring(end + 1);
                        }
                    }
                }
            }
            //备注从名字后面去掉
            if (!string.IsNullOrEmpty(goodsInfo._remarks))
            {
                goodsInfo._remarks = goodsInfo._remarks.Replace("，", ",");
                // The name and the remark both had their full-width commas converted, so the
                // remark wrapped in full-width brackets matches. The remark entry added next is
                // the one getSpecNameIfSpecSingle later removes by its exact label.
                name = name.Replace(RenriTecConfig.zh("【") + goodsInfo._remarks + "】", "");
                //规格列表加入备注
                goodsInfo.goodsSpecList.Add(new goodsSpec()
                {
                    specName = RenriTecConfig.zh("备注："),
                    specDesc = goodsInfo._remarks
                });
            }
            return name;
        }

        /// <summary>
        /// Returns the spec descriptions joined with commas, or "" when goodsSpecSingle is off or
        /// no specs remain.
        /// </summary>
        private string getSpecNameIfSpecSingle(KitChenGoodInfo goodsInfo, bool goodsSpecSingle)
        {
            if (!goodsSpecSingle)
            {
                return "";
            }
            if (string.IsNullOrEmpty(goodsInfo._remarks))
            {//规格打印备注可能是从名字后面的备注
                // Only an empty _remarks is filled, taken from the first spec whose name contains
                // the dash-remark label.
                var remark = goodsInfo.goodsSpecList.FirstOrDefault(x => x.specName.Contains(RenriTecConfig.zh("-备注")));
                if (remark != null)
                {
                    goodsInfo._remarks = remark.specDesc;
                }
            }
            // Entries labelled exactly with the remark label, such as the one
            // getGoodsNameIfSpecSingle adds, are dropped so the remark does not also print as a
            // spec. goodsSpecList is modified in place.
            goodsInfo.goodsSpecList.RemoveAll(x => x.specName == RenriTecConfig.zh("备注："));
            var items = goodsInfo.goodsSpecList.Select(x => x.specDesc);

            if (items.Any())
            {
                return string.Join(",", items);
            }

            return "";
        }
        #endregion
    }
}
