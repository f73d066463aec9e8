/*
 * Builds the built-in print layouts as PrintModel arrays for receipts, shift handover, goods
 * lists, dish marking, deposits, table opening, invoices, reservations, kitchen slips and labels.
 * It also declares the t_saas_cache key names and a shared list of Y positions. Each layout is
 * held in a Lazy field whose factory calls a builder with the paper width, and label sizes in
 * hundredths of an inch. Every builder composes its elements from Txt for a single line and Rows
 * for a repeated list, and Rows turns the cells passed to it into that list's SubModels.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class CacheData
    {
        /// <summary>
        /// The Y of the last empty element whose line PrintModel.Exec took back.
        /// </summary>
        public static List<int> MinsedTabIndexs = new List<int>();

        /// <summary>
        /// t_saas_cache keys: the printer of each kind, its type ("1" = network printer), and the
        /// list of custom price label templates.
        /// </summary>
        public const string receiptPrinter = "receiptPrinter";
        public const string receiptPrintType = "receiptPrintType";
        public const string pricePrinter = "pricePrinter";
        public const string pricePrintType = "pricePrintType";
        public const string markPrinter = "markPrinter";
        public const string markPrintType = "markPrintType";
        /// <summary>
        /// PricePrint reads this key's literal value and deserializes it as a JSON array of
        /// CustomPriceModel, matching a template by its name.
        /// </summary>
        public const string priceModelList = "priceModelList";

        /// <summary>
        /// Built-in templates, used while no template is saved for a slip. X, Y, MaxWidth and
        /// Height are in hundredths of an inch, as PrintModel reads them: 299 is the 80 mm paper
        /// width, 204 the 58 mm one. A text element prints the prefix of ShowTxt (before '[') and
        /// the data field named by its Id; a list element prints one row per record of that field,
        /// its SubModels being the cells.
        /// </summary>
        private static readonly Lazy<PrintModel[]> printModel_Receipt80 = new Lazy<PrintModel[]>(() => ReceiptModel(299, false));
        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory runs that factory once, on the first Value
        /// access, even across threads. Every later access returns the same array, so changing an
        /// element through one caller changes it for all later callers.
        /// </summary>
        private static readonly Lazy<PrintModel[]> printModel_Receipt58 = new Lazy<PrintModel[]>(() => ReceiptModel(204, false));
        private static readonly Lazy<PrintModel[]> printModel_Takeout80 = new Lazy<PrintModel[]>(() => ReceiptModel(299, true));
        private static readonly Lazy<PrintModel[]> printModel_Takeout58 = new Lazy<PrintModel[]>(() => ReceiptModel(204, true));
        /// <summary>
        /// This uses the same layout as the takeout templates, but each Lazy builds its own
        /// separate array.
        /// </summary>
        private static readonly Lazy<PrintModel[]> printModel_MealReceipt80 = new Lazy<PrintModel[]>(() => ReceiptModel(299, true));
        private static readonly Lazy<PrintModel[]> printModel_MealReceipt58 = new Lazy<PrintModel[]>(() => ReceiptModel(204, true));
        private static readonly Lazy<PrintModel[]> printModel_Logout80 = new Lazy<PrintModel[]>(() => LogoutModel(299));
        private static readonly Lazy<PrintModel[]> printModel_Logout58 = new Lazy<PrintModel[]>(() => LogoutModel(204));
        /// <summary>
        /// The V4 handover templates share the plain handover layout, each as a separate instance.
        /// </summary>
        private static readonly Lazy<PrintModel[]> printModel_Logout80_V4 = new Lazy<PrintModel[]>(() => LogoutModel(299));
        private static readonly Lazy<PrintModel[]> printModel_Logout58_V4 = new Lazy<PrintModel[]>(() => LogoutModel(204));
        private static readonly Lazy<PrintModel[]> printModel_Customer80 = new Lazy<PrintModel[]>(() => GoodsListModel(299));
        private static readonly Lazy<PrintModel[]> printModel_Customer58 = new Lazy<PrintModel[]>(() => GoodsListModel(204));
        /// <summary>
        /// The goods detail slips reuse the customer slip layout.
        /// </summary>
        private static readonly Lazy<PrintModel[]> printModel_GoodsDetail80 = new Lazy<PrintModel[]>(() => GoodsListModel(299));
        private static readonly Lazy<PrintModel[]> printModel_GoodsDetail58 = new Lazy<PrintModel[]>(() => GoodsListModel(204));
        private static readonly Lazy<PrintModel[]> printModel_DishComplate80 = new Lazy<PrintModel[]>(() => DishComplateModel(299));
        private static readonly Lazy<PrintModel[]> printModel_DishComplate58 = new Lazy<PrintModel[]>(() => DishComplateModel(204));
        private static readonly Lazy<PrintModel[]> printModel_Deposit80 = new Lazy<PrintModel[]>(() => DepositModel(299));
        private static readonly Lazy<PrintModel[]> printModel_Deposit58 = new Lazy<PrintModel[]>(() => DepositModel(204));
        private static readonly Lazy<PrintModel[]> printModel_OpenTable80 = new Lazy<PrintModel[]>(() => OpenTableModel(299));
        private static readonly Lazy<PrintModel[]> printModel_OpenTable58 = new Lazy<PrintModel[]>(() => OpenTableModel(204));
        private static readonly Lazy<PrintModel[]> printModel_DrawInvoice80 = new Lazy<PrintModel[]>(() => DrawInvoiceModel(299));
        private static readonly Lazy<PrintModel[]> printModel_DrawInvoice58 = new Lazy<PrintModel[]>(() => DrawInvoiceModel(204));
        private static readonly Lazy<PrintModel[]> printModel_Scheduled80 = new Lazy<PrintModel[]>(() => ScheduledModel(299));
        private static readonly Lazy<PrintModel[]> printModel_Scheduled58 = new Lazy<PrintModel[]>(() => ScheduledModel(204));
        /// <summary>
        /// Both kitchen templates are built at the 80 mm width, and there is no 58 mm variant.
        /// </summary>
        private static readonly Lazy<PrintModel[]> printModel_MealKitchen = new Lazy<PrintModel[]>(() => KitchenModel(299));
        private static readonly Lazy<PrintModel[]> printModel_MealKitchen05 = new Lazy<PrintModel[]>(() => KitchenModel(299));
        // Labels: 70 x 38 mm is 275 x 150, 95 x 38 mm 374 x 150, 50 x 30 mm 197 x 118, 40 x 30 mm 157 x 118.
        private static readonly Lazy<PrintModel[]> priceModel_Sys1 = new Lazy<PrintModel[]>(() => PriceModel(374, 150));
        /// <summary>
        /// These sizes agree with the millimetre sizes PricePrint chooses for the same names. Sys1
        /// and Sys4 are 95 × 38, Sys2 is 70 × 38 and Sys3 is 50 × 30. Def matches Sys2.
        /// </summary>
        private static readonly Lazy<PrintModel[]> priceModel_Sys2 = new Lazy<PrintModel[]>(() => PriceModel(275, 150));
        private static readonly Lazy<PrintModel[]> priceModel_Sys3 = new Lazy<PrintModel[]>(() => PriceModel(197, 118));
        private static readonly Lazy<PrintModel[]> priceModel_Sys4 = new Lazy<PrintModel[]>(() => PriceModel(374, 150));
        private static readonly Lazy<PrintModel[]> priceModel_Def = new Lazy<PrintModel[]>(() => PriceModel(275, 150));
        /// <summary>
        /// The package label fits the 40 mm width (157). The first line is 10 point and stands 25
        /// above the next, and the 9-point lines below are 20 apart.
        /// </summary>
        private static readonly Lazy<PrintModel[]> printModel_Pkg = new Lazy<PrintModel[]>(() => new PrintModel[]
        {
            Txt("goodsName", "[商品名称]", 0, 157, 10),
            Txt("goodsPrice", "单价：[单价]", 25, 157),
            Txt("goodsNumber", "数量：[数量]", 45, 157),
            Txt("goodsTotalPrice", "总价：[总价]", 65, 157),
            Txt("nowDate", "日期：[日期]", 85, 157),
        });
        private static readonly Lazy<PrintModel[]> printModel_Mark = new Lazy<PrintModel[]>(() => new PrintModel[]
        {
            Txt("mealCode", "[取餐号]", 0, 157, 10),
            Txt("goodsName", "[商品名称]", 25, 157, 10),
            Txt("goodsSpec", "[规格]", 50, 157),
            Txt("goodsAttr", "[属性]", 70, 157),
            Txt("time", "[时间]", 90, 157),
        });
        /// <summary>
        /// The expiry label is 236 hundredths of an inch wide, about 60 mm, so it is wider than the
        /// other label layouts.
        /// </summary>
        private static readonly Lazy<PrintModel[]> printModel_GoodsExpireTime = new Lazy<PrintModel[]>(() => new PrintModel[]
        {
            Txt("goodsName", "[商品名称]", 0, 236, 10),
            Txt("printTime", "制作时间：[制作时间]", 25, 236),
            Txt("expirationTime", "截止日期：[截止日期]", 45, 236),
            Txt("validity", "有效期：[有效期]", 65, 236),
        });

        /// <summary>
        /// The item header and rows split w into three columns that add up to w exactly. At 299
        /// they are 149 at x 0, 59 at x 149 and 91, right-aligned, at x 208. At 204 they are 102,
        /// 40 at x 102 and 62 at x 142. Line spacing follows font size: 25 after a 12-point line
        /// and 20 after a 9-point line.
        /// </summary>
        private static PrintModel[] ReceiptModel(int w, bool takeout)
        {
            // The column headers have empty ids, so ImplantationData prints their ShowTxt as fixed
            // text. Their Name is empty because the text has no '['.
            List<PrintModel> models = new List<PrintModel>
            {
                Txt("shopName", "[门店名称]", 0, w, 12, PrintTextAlign.Center),
                Txt("titleDesc", "[结账单]", 25, w, 9, PrintTextAlign.Center),
                Txt("orderNo", "单号：[单号]", 45, w),
                Txt("crtTm", "下单时间：[下单时间]", 65, w),
                Txt("cashierId", "收银员：[收银员]", 85, w),
                Txt("", "品名", 105, w / 2),
                Txt("", "数量", 105, w / 5, 9, PrintTextAlign.Left, w / 2),
                Txt("", "金额", 105, w - w / 2 - w / 5, 9, PrintTextAlign.Right, w / 2 + w / 5),
                Rows("detailList", 125, w,
                    Txt("detailList.goodsName", "", 0, w / 2),
                    Txt("detailList.goodsNumber", "", 0, w / 5, 9, PrintTextAlign.Left, w / 2),
                    Txt("detailList.cashierDisPrice", "", 0, w - w / 2 - w / 5, 9, PrintTextAlign.Right, w / 2 + w / 5),
                    Txt("detailList.goodsPractice", "", 0, w)),
                Txt("goodsNumbers", "合计数量：[合计数量]", 145, w),
                Rows("payInfoList", 165, w,
                    Txt("payInfoList.name", "", 0, w * 2 / 3),
                    Txt("payInfoList.value", "", 0, w - w * 2 / 3, 9, PrintTextAlign.Right, w * 2 / 3)),
                Txt("printTm", "打印时间：[打印时间]", 205, w),
            };
            // The takeout lines are appended after printTm but placed at Y 185, 225 and 245.
            // ImplantationData orders the shown elements by Y before printing, so their position
            // in the array does not matter.
            if (takeout)
            {
                models.Add(Txt("mealCode", "取餐号：[取餐号]", 185, w, 12));
                models.Add(Txt("takeOutUserInfo", "[顾客信息]", 225, w));
                models.Add(Txt("takeOutAddress", "地址：[地址]", 245, w));
            }
            return models.ToArray();
        }

        /// <summary>
        /// The payment rows reuse the receipt's three-column split: name, count and a right-aligned
        /// amount.
        /// </summary>
        private static PrintModel[] LogoutModel(int w)
        {
            return new PrintModel[]
            {
                Txt("title", "[交班单]", 0, w, 12, PrintTextAlign.Center),
                Txt("shopName", "[门店名称]", 25, w),
                Txt("cashierId", "收银员：[收银员]", 45, w),
                Txt("loginTimeStr", "登录时间：[登录时间]", 65, w),
                Txt("logoutTimeStr", "交班时间：[交班时间]", 85, w),
                Txt("totalCount", "订单数：[订单数]", 105, w),
                Txt("totalAmt", "营业额：[营业额]", 125, w),
                Rows("paylst", 145, w,
                    Txt("paylst.name", "", 0, w / 2),
                    Txt("paylst.count", "", 0, w / 5, 9, PrintTextAlign.Left, w / 2),
                    Txt("paylst.amt", "", 0, w - w / 2 - w / 5, 9, PrintTextAlign.Right, w / 2 + w / 5)),
                Txt("printTm", "打印时间：[打印时间]", 165, w),
            };
        }

        /// <summary>
        /// This builds both the customer slip and the goods detail slip, so a change here affects
        /// both.
        /// </summary>
        private static PrintModel[] GoodsListModel(int w)
        {
            return new PrintModel[]
            {
                Txt("title", "[标题]", 0, w, 12, PrintTextAlign.Center),
                Txt("shopName", "[门店名称]", 25, w),
                Txt("mealCode", "取餐号：[取餐号]", 45, w),
                Txt("orderNo", "[单号]", 65, w),
                Txt("crtTm", "下单时间：[下单时间]", 85, w),
                Rows("goodsList", 105, w,
                    Txt("goodsList.goodsName", "", 0, w / 2),
                    Txt("goodsList.goodsNumber", "", 0, w / 5, 9, PrintTextAlign.Left, w / 2),
                    Txt("goodsList.cashierDisPrice", "", 0, w - w / 2 - w / 5, 9, PrintTextAlign.Right, w / 2 + w / 5),
                    Txt("goodsList.goodsPractice", "", 0, w)),
                Txt("orderAmt", "合计：[合计]", 125, w),
                Txt("printTm", "打印时间：[打印时间]", 145, w),
            };
        }

        /// <summary>
        /// The columns split at w / 2 and w / 4. At 299 the name is 149 wide, the done count is 74
        /// at x 149, and the remaining count is 76 at x 223, right-aligned.
        /// </summary>
        private static PrintModel[] DishComplateModel(int w)
        {
            return new PrintModel[]
            {
                Txt("title", "[划菜单]", 0, w, 12, PrintTextAlign.Center),
                Txt("tableName", "桌台：[桌台]", 25, w),
                Txt("mealCode", "取餐号：[取餐号]", 45, w),
                Txt("orderNo", "单号：[单号]", 65, w),
                Rows("goodsList", 85, w,
                    Txt("goodsList.goodsName", "", 0, w / 2),
                    Txt("goodsList.complateCount", "", 0, w / 4, 9, PrintTextAlign.Left, w / 2),
                    Txt("goodsList.remainingCount", "", 0, w - w / 2 - w / 4, 9, PrintTextAlign.Right, w / 2 + w / 4)),
                Txt("printTm", "打印时间：[打印时间]", 105, w),
            };
        }

        /// <summary>
        /// The two payment columns split w in half. At 299 the name is 149 wide and the amount is
        /// 150 at x 149.
        /// </summary>
        private static PrintModel[] DepositModel(int w)
        {
            return new PrintModel[]
            {
                Txt("title", "[押金单]", 0, w, 12, PrintTextAlign.Center),
                Txt("shopName", "[门店名称]", 25, w),
                Txt("tableNm", "桌台：[桌台]", 45, w),
                Txt("orderNo", "单号：[单号]", 65, w),
                Txt("deposit", "押金：[押金]", 85, w),
                Rows("payList", 105, w,
                    Txt("payList.payName", "", 0, w / 2),
                    Txt("payList.payAmt", "", 0, w - w / 2, 9, PrintTextAlign.Right, w / 2)),
                Txt("cashierId", "收银员：[收银员]", 125, w),
                Txt("printTm", "打印时间：[打印时间]", 145, w),
            };
        }

        /// <summary>
        /// The table name is 12 point, so the line after it is 25 lower, at 70. The rest step by
        /// 20.
        /// </summary>
        private static PrintModel[] OpenTableModel(int w)
        {
            return new PrintModel[]
            {
                Txt("title", "[开台单]", 0, w, 12, PrintTextAlign.Center),
                Txt("shopName", "[门店名称]", 25, w),
                Txt("tableNm", "桌台：[桌台]", 45, w, 12),
                Txt("guestsCount", "人数：[人数]", 70, w),
                Txt("openTm", "开台时间：[开台时间]", 90, w),
                Txt("cashierId", "收银员：[收银员]", 110, w),
                Txt("printTm", "打印时间：[打印时间]", 130, w),
            };
        }

        private static PrintModel[] DrawInvoiceModel(int w)
        {
            // Txt takes no image settings, so they are set on the element after it is created.
            PrintModel qrCode = Txt("drawInvoiceUrl", "", 105, w);
            qrCode.IsImage = true;
            // Image type 1 does not start with "3", so ImplantationData fills Context from the
            // drawInvoiceUrl field rather than treating the element as a barcode.
            qrCode.ImageType = 1;
            // The image runs from Y 105 to 255, which is why printTm sits at 255.
            qrCode.Height = 150;
            return new PrintModel[]
            {
                Txt("title", "[开票单]", 0, w, 12, PrintTextAlign.Center),
                Txt("shopName", "[门店名称]", 25, w),
                Txt("orderNo", "单号：[单号]", 45, w),
                Txt("payTm", "支付时间：[支付时间]", 65, w),
                Txt("orderAmt", "订单金额：[订单金额]", 85, w),
                qrCode,
                Txt("printTm", "打印时间：[打印时间]", 255, w),
            };
        }

        /// <summary>
        /// The reservation item rows use the same three-column split and cells as the receipt.
        /// </summary>
        private static PrintModel[] ScheduledModel(int w)
        {
            return new PrintModel[]
            {
                Txt("titleDesc", "[预订单]", 0, w, 12, PrintTextAlign.Center),
                Txt("shopName", "[门店名称]", 25, w),
                Txt("reserveTime", "预订时间：[预订时间]", 45, w),
                Txt("contactName", "联系人：[联系人]", 65, w),
                Txt("phone", "电话：[电话]", 85, w),
                Rows("detailList", 105, w,
                    Txt("detailList.goodsName", "", 0, w / 2),
                    Txt("detailList.goodsNumber", "", 0, w / 5, 9, PrintTextAlign.Left, w / 2),
                    Txt("detailList.cashierDisPrice", "", 0, w - w / 2 - w / 5, 9, PrintTextAlign.Right, w / 2 + w / 5),
                    Txt("detailList.goodsPractice", "", 0, w)),
                Txt("totalPrice", "合计：[合计]", 125, w),
                Txt("printTm", "打印时间：[打印时间]", 145, w),
            };
        }

        /// <summary>
        /// The kitchen slip is laid out by 009's PrintJobsCreate, which reads each element by Id
        /// for its Show flag and font size; each goods column shown takes its header from the
        /// element Id + "Title" (the total price column from goodsAmtTitle).
        /// </summary>
        private static PrintModel[] KitchenModel(int w)
        {
            // At 299 the title and value columns split into 149 for the name and 150 for the
            // right-aligned count at x 149. The header row is 9 point and the value row 12 point.
            return new PrintModel[]
            {
                Txt("title", "[标题]", 0, w, 12, PrintTextAlign.Center),
                Txt("printDesc", "[备注]", 25, w, 12),
                Txt("mealCode", "取餐号：[取餐号]", 50, w, 12),
                Txt("termName", "桌台：[桌台]", 75, w, 12),
                Txt("cashierName", "收银员：[收银员]", 100, w),
                Txt("goodsNameTitle", "品名", 120, w / 2),
                Txt("goodsNumberTitle", "数量", 120, w - w / 2, 9, PrintTextAlign.Right, w / 2),
                Txt("goodsName", "[商品名称]", 140, w / 2, 12),
                Txt("goodsNumber", "[数量]", 140, w - w / 2, 12, PrintTextAlign.Right, w / 2),
                Txt("goodsPractice", "[做法]", 165, w),
                Txt("userMemo", "备注：[备注]", 185, w),
            };
        }

        private static PrintModel[] PriceModel(int w, int h)
        {
            // The barcode is placed from the label height: it starts at h - 45 and, being 40 tall,
            // ends 5 above the bottom. For h = 150 the unit line is at 85 and the barcode spans
            // 105 to 145.
            PrintModel barCode = Txt("barCode", "", h - 45, w);
            barCode.IsImage = true;
            // Type 2 does not start with "3", so ImplantationData sets its Context from the
            // barCode field value.
            barCode.ImageType = 2;
            barCode.Height = 40;
            return new PrintModel[]
            {
                Txt("goodsName", "[商品名称]", 5, w, 12, PrintTextAlign.Center),
                Txt("goodsPrice", "￥[售价]", 35, w, 16, PrintTextAlign.Center),
                Txt("goodsUnit", "单位：[单位]", h - 65, w),
                barCode,
            };
        }

        /// <summary>
        /// The name is everything after the first '[', with trailing ']' characters trimmed. For
        /// example, "单号：[单号]" gives "单号". Text after the ']' would stay in the name. Every built-in
        /// ShowTxt with a '[' here ends in ']'. For text without '[', such as a column header or an
        /// empty cell, the name is the id.
        /// </summary>
        private static PrintModel Txt(string id, string showTxt, int y, int maxWidth, int fontSize = 9, PrintTextAlign align = PrintTextAlign.Left, int x = 0)
        {
            // The name the template editor lists is the field in brackets, or the id.
            string name = showTxt.Contains("[") ? showTxt.Substring(showTxt.IndexOf('[') + 1).TrimEnd(']') : id;
            // Every element starts shown, at X 0 unless an x is given, and 9 point unless a
            // fontSize is given.
            return new PrintModel { Id = id, Name = name, ShowTxt = showTxt, Show = true, X = x, Y = y, MaxWidth = maxWidth, FontSize = fontSize, TextAlign = align };
        }

        private static PrintModel Rows(string id, int y, int maxWidth, params PrintModel[] cells)
        {
            // The list element has an empty ShowTxt, so its Name is its id, such as "detailList".
            // The data field of that name supplies the encoded records.
            PrintModel rows = Txt(id, "", y, maxWidth);
            // A non-empty SubModels list makes ImplantationData skip building children from dotted
            // ids, and it splits the field value into records directly. The new list holds the
            // same cell objects, so the loop below changes what it holds.
            rows.SubModels = new List<PrintModel>(cells);
            // A cell prints only its field; the editor keeps a cell by the field in its ShowTxt.
            foreach (PrintModel cell in cells)
            {
                // A cell created with empty text got its id as Name, so "detailList.goodsName"
                // becomes ShowTxt "[detailList.goodsName]". Cells with their own text keep it.
                if (string.IsNullOrEmpty(cell.ShowTxt)) cell.ShowTxt = "[" + cell.Name + "]";
            }
            return rows;
        }
    }
}
