/*
 * Runs a borderless WinForms editor for print templates. OnLoad reads the template type, name and
 * optional id from args, then GetPrinterName sets paper size, printer and title for that type and
 * loads printModels from the stored template or the cached default JSON. Each shown PrintModel
 * becomes a Label on a paper-sized canvas, and unit tabs and UCPrintUnit rows mirror curModels.
 * Selecting a row or a label makes it curModel, and the edit panel changes the model and its label
 * together. Height changes shift every model with a larger TabIndex. Save, test print, reset,
 * export and import all read curModels, so OnLoad must have filled it first.
 */
using AppConfig = CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.PrintModelService.Components;
using CashRegisterApp.PrintModelService.Components.PrintData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using KitChenGoodsComplatePrintData = CashRegisterApp.PrintModelService.Components.PrintData.KitChenGoodsComplatePrintData;
using KitChenPrintData = CashRegisterApp.PrintModelService.Components.PrintData.KitChenPrintData;
using LogoutDisPrintInfo = CashRegisterApp.PrintModelService.Components.PrintData.LogoutDisPrintInfo;
using LogoutPrintData = CashRegisterApp.PrintModelService.Components.PrintData.LogoutPrintData;
using PayTypeInfo = CashRegisterApp.PrintModelService.Components.PrintData.PayTypeInfo;
using PkgGoodsPrintData = CashRegisterApp.PrintModelService.Components.PrintData.PkgGoodsPrintData;
using ReceiptPrintData = CashRegisterApp.PrintModelService.Components.PrintData.ReceiptPrintData;
using RechargeStatis = CashRegisterApp.PrintModelService.Components.PrintData.RechargeStatis;
using ScheduledOrderData = CashRegisterApp.PrintModelService.Components.PrintData.ScheduledOrderData;

namespace CashRegisterAppPrinter
{
    /// <summary>
    /// State lives in two parallel views: PrintModel objects in printModels and curModels, and
    /// Label controls in pnl_Model. They are matched by Name, and each Label's Tag holds its model,
    /// so most handlers update both to keep the canvas and the saved JSON in step.
    /// </summary>
    public class PrintModelConfig : Form
    {
        //移动px数
        int MOVEPX_ONECE = 4;

        /// <summary>
        /// Set by the caller before the form loads. [0] is the template type, or AddPrintTemplate
        /// JSON in add mode; [1] is the template name; an optional [2] is the template id. OnLoad
        /// exits the application when fewer than two are given.
        /// </summary>
        public string[] args { get; set; }
        /// <summary>
        /// Paper width in millimetres; it stays 80 unless GetPrinterName picks another size.
        /// </summary>
        int papeWidth = 80;
        /// <summary>
        /// Paper width in canvas units. LoadPapeControls recomputes it from papeWidth, and it
        /// clamps rightward moves and label widths.
        /// </summary>
        int papeWidthPx = 315;
        /// <summary>
        /// Paper height in millimetres. 0 means no fixed height, so the canvas height and the
        /// test-print height come from the content instead.
        /// </summary>
        int papeHeight = 0;
        /// <summary>
        /// Model shown in the edit panel. It is null until a unit row or a label is activated, and
        /// the edit handlers return early while it is null.
        /// </summary>
        PrintModel curModel = null;
        //当前选中的Model对应在pnl_Model的控件
        Control curModelControl = null;
        //当前单元下的全部Model
        List<PrintModel> curModels = new List<PrintModel>();
        //全部Model
        PrintModel[] printModels;
        //当前选中的单元
        string curModelUnit = null;
        /// <summary>
        /// Parsed from args. printTemplateId stays null in add mode and when no id is passed, and
        /// then GetPrinterName reads the default layout from the cache.
        /// </summary>
        string printTemplatType = null, printTemplatName = null, printTemplateId = null;
        /// <summary>
        /// Starts as args[1]. For pre-packaged and mark types it holds the paper size as
        /// 'width*height' in millimetres.
        /// </summary>
        string extraContent = null;
        /// <summary>
        /// True when the id argument is '0'. The form then builds a new template from
        /// addPrintTemplate instead of editing a stored one.
        /// </summary>
        bool isAdd = false;
        /// <summary>
        /// Parsed add-mode request carrying type, name, size and extra content; null outside add
        /// mode.
        /// </summary>
        AddPrintTemplate addPrintTemplate = null;
        /// <summary>
        /// Printer name and network flag, read from the cache per template type. The test-print
        /// button passes them to PrintJob, and network jobs skip the local paper setup.
        /// </summary>
        string _printerName;
        bool _netPrint = false;

        protected override CreateParams CreateParams
        {
            get
            {
                // The composited extended style makes Windows paint the form and its children
                // bottom to top with double buffering, which limits flicker when many labels move
                // or are rebuilt.
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;  // Turn on WS_EX_COMPOSITED  
                return cp;
            }
        }

        /// <summary>
        /// Only the fixed layout is built here. Data loading waits for OnLoad, so args can be
        /// assigned between construction and Show.
        /// </summary>
        public PrintModelConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the setup in order: parse args, open logging and the SQLite store, then let
        /// GetPrinterName resolve paper and printer settings and fill printModels. The unit tabs,
        /// rows and canvas labels are built only when that step succeeded.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (args == null || args.Length < 2)
            {
                Application.Exit();
                return;
            }
            // btn_ReSet calls OnLoad(null). A null EventArgs marks a reset, so GetPrinterName
            // reloads the cached default JSON instead of the stored template.
            if (e == null)
            {
                isReset = true;
            }
            printTemplatType = args[0];
            printTemplatName = args[1];
            // Extra content defaults to the name argument. For pre-packaged and mark types that
            // argument is the 'width*height' size string that GetPrinterName parses.
            extraContent = args[1];
            if (args.Length > 2)
            {
                printTemplateId = args[2];
                // Id '0' signals a new template. args[0] then holds AddPrintTemplate JSON rather
                // than a plain type, and its fields replace the type, name and extra content read
                // above. The id is cleared so GetPrinterName loads the default layout for the
                // type.
                if (printTemplateId == "0")
                {
                    //refer to HtmlEventBountComponents
                    isAdd = true;
                    addPrintTemplate = JsonConvert.DeserializeObject<AddPrintTemplate>(printTemplatType);
                    printTemplatType = addPrintTemplate.templateType;
                    printTemplatName = addPrintTemplate.templateName;
                    extraContent = addPrintTemplate.extraContent;
                    printTemplateId = null;
                }
            }
            // Logging and SqliteAccess have to be ready before GetPrinterName, which reads
            // CacheData and LocalPrintTemplate.
            Log.OpenStatus(AppConfig.Config.logStatus);
            SqliteAccess.Init();
            GetPrinterName();
            // GetPrinterName leaves printModels null when it exits for an unknown type, a missing
            // price model list or a missing stored template, so the UI build is skipped.
            if (printModels == null)
            {
                return;
            }


            // LoadUnitAndFisrtModels must come first, because it sets curModelUnit and curModels
            // before LoadPapeControls draws the labels from printModels.
            LoadUnitAndFisrtModels();
            LoadPapeControls();
        }

        /// <summary>
        /// Sets everything type-specific: paper width and height in millimetres, which cached
        /// printer and network flag to use, the title text, which controls show, and MOVEPX_ONECE.
        /// It then loads printModels, and any type not listed below exits the application.
        /// </summary>
        void GetPrinterName()
        {
            switch (printTemplatType)
            {
                // Receipt-style types share the cached receipt printer and its network flag, where
                // '1' marks a network printer. They differ only in width (80 or 58 mm), title and
                // test-print visibility.
                case PrintTemplatType.TYPE_Receipt80:
                    papeWidth = 80;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    break;
                case PrintTemplatType.TYPE_Receipt58:
                    papeWidth = 58;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    break;
                case PrintTemplatType.TYPE_PriceModel:
                    {
                        this.ckb_hPrint.Visible = true;
                        // Price templates keep a landscape flag per template name in the cache
                        // under 'hPrint_' plus the name; '1' means checked.
                        this.ckb_hPrint.Checked = CacheData.getItem("hPrint_" + printTemplatName) == "1";
                        switch (printTemplatName)
                        {
                            // Built-in price tags have fixed sizes and a background picture
                            // stretched over the canvas. User-defined ones fall to default and
                            // take their size from the add request or from the cached price model
                            // list.
                            case "priceModel_Sys1":
                                papeWidth = 95;
                                papeHeight = 38;
                                this.pnl_Model.BackgroundImageLayout = ImageLayout.Stretch;
                                this.pnl_Model.BackgroundImage = Properties.Resources.print_bg_1;
                                break;
                            case "priceModel_Sys2":
                                papeWidth = 70;
                                papeHeight = 38;
                                this.pnl_Model.BackgroundImageLayout = ImageLayout.Stretch;
                                this.pnl_Model.BackgroundImage = Properties.Resources.print_bg_2;
                                break;
                            case "priceModel_Sys3":
                                papeWidth = 50;
                                papeHeight = 30;
                                this.pnl_Model.BackgroundImageLayout = ImageLayout.Stretch;
                                this.pnl_Model.BackgroundImage = Properties.Resources.print_bg_4;
                                break;
                            case "priceModel_Sys4":
                                papeWidth = 95;
                                papeHeight = 38;
                                this.pnl_Model.BackgroundImageLayout = ImageLayout.Stretch;
                                this.pnl_Model.BackgroundImage = Properties.Resources.print_bg_3;
                                break;
                            default:
                                // A new price template takes its size from the add request.
                                // Otherwise the entry in 'priceModelList' whose name matches
                                // supplies width and height, and when none matches the previous
                                // papeWidth and papeHeight remain.
                                if (isAdd)
                                {
                                    papeWidthPx = PrintModel.MM2Inch(addPrintTemplate.width);
                                    papeWidth = addPrintTemplate.width;
                                    papeHeight = addPrintTemplate.height;
                                }
                                else
                                {
                                    string value = CacheData.getItem("priceModelList");
                                    // Without a stored price model list the custom template cannot
                                    // be sized, so the editor closes.
                                    if (string.IsNullOrEmpty(value))
                                    {
                                        Application.Exit();
                                        return;
                                    }
                                    CustomPriceModel[] priceModels = JsonConvert.DeserializeObject<CustomPriceModel[]>(value);
                                    int i = 0;
                                    for (; i < priceModels.Length; i++)
                                    {
                                        if (priceModels[i].name.Equals(printTemplatName))
                                        {
                                            papeWidthPx = PrintModel.MM2Inch(priceModels[i].width);
                                            papeWidth = priceModels[i].width;
                                            papeHeight = priceModels[i].height;
                                            break;
                                        }
                                    }
                                }
                                break;
                        }
                        _printerName = CacheData.getItem(CacheData.pricePrinter);
                        _netPrint = CacheData.getItem(CacheData.pricePrintType) == "1";
                        this.lab_title.Text = AppConfig.Config.zh("价签模板设置");
                        this.comBox_Ctrl_FontBold.Visible = true;
                        this.lab_Ctrl_FontBold.Visible = true;
                        // Price tags, like the pre-packaged and mark labels below, move one canvas
                        // unit per click and show the bold selector.
                        MOVEPX_ONECE = 1;
                    }
                    break;
                case PrintTemplatType.TYPE_PkgGoodsPrint:
                    // The size comes from extraContent as 'width*height' in millimetres, so
                    // '60*40' gives a 60 by 40 canvas. A value without '*', or with non-numeric
                    // parts, throws here.
                    papeWidth = Convert.ToInt32(extraContent.Split('*')[0]);
                    papeHeight = Convert.ToInt32(extraContent.Split('*')[1]);
                    _printerName = CacheData.getItem(CacheData.markPrinter);
                    _netPrint = CacheData.getItem(CacheData.markPrintType) == "1";
                    this.lab_title.Text = AppConfig.Config.zh("预包装模板设置");
                    this.comBox_Ctrl_FontBold.Visible = true;
                    this.lab_Ctrl_FontBold.Visible = true;
                    MOVEPX_ONECE = 1;
                    break;
                case PrintTemplatType.TYPE_MarkPrint:
                    // Mark labels add a margin to the given size, so extraContent '40*30' gives a
                    // 48 by 35 mm canvas.
                    papeWidth = Convert.ToInt32(extraContent.Split('*')[0]) + 8;
                    papeHeight = Convert.ToInt32(extraContent.Split('*')[1]) + 5;
                    _printerName = CacheData.getItem(CacheData.markPrinter);
                    _netPrint = CacheData.getItem(CacheData.markPrintType) == "1";
                    this.lab_title.Text = AppConfig.Config.zh("标签模板设置");
                    this.comBox_Ctrl_FontBold.Visible = true;
                    this.lab_Ctrl_FontBold.Visible = true;
                    MOVEPX_ONECE = 1;
                    break;
                case PrintTemplatType.TYPE_MealReceipt80:
                    papeWidth = 80;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("预结单模板设置");
                    break;
                case PrintTemplatType.TYPE_MealReceipt58:
                    papeWidth = 58;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("预结单模板设置");
                    break;
                case PrintTemplatType.TYPE_Logout80:
                case PrintTemplatType.TYPE_Logout80_V4:
                    papeWidth = 80;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("交班单模板设置");
                    break;
                case PrintTemplatType.TYPE_Logout58:
                case PrintTemplatType.TYPE_Logout58_V4:
                    papeWidth = 58;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("交班单模板设置");
                    break;
                case PrintTemplatType.TYPE_MealKitchen:
                    papeWidth = 80;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("后厨单打印设置");
                    this.btn_printTest.Visible = false;
                    // Kitchen tickets get their own font size list, the integers 8 to 24, in place
                    // of the designer's string list, and they have no test print.
                    comBox_Ctrl_FontSize.Items.Clear();
                    comBox_Ctrl_FontSize.Items.AddRange(new object[] { 8,10,12,14,16,18,20,22,24 });
                    break;
                case PrintTemplatType.TYPE_Customer80:
                    papeWidth = 80;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("客单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                case PrintTemplatType.TYPE_Customer58:
                    papeWidth = 58;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("客单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                case PrintTemplatType.TYPE_GoodsDetail80:
                    papeWidth = 80;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("点菜整单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                case PrintTemplatType.TYPE_GoodsDetail58:
                    papeWidth = 58;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("点菜整单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                case PrintTemplatType.TYPE_MealKitchen05:
                    papeWidth = 80;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("后厨转台单打印设置");
                    this.btn_printTest.Visible = false;
                    break;
                case PrintTemplatType.TYPE_Deposit80:
                    papeWidth = 80;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("押金单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                case PrintTemplatType.TYPE_Deposit58:
                    papeWidth = 58;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("押金单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                case PrintTemplatType.TYPE_Takeout80:
                    papeWidth = 80;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("外卖单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                case PrintTemplatType.TYPE_Takeout58:
                    papeWidth = 58;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("外卖单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                case PrintTemplatType.TYPE_DishComplate80:
                    papeWidth = 80;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("划菜单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                case PrintTemplatType.TYPE_DishComplate58:
                    papeWidth = 58;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("划菜单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                case PrintTemplatType.TYPE_DrawInvoice58:
                    papeWidth = 58;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("开票单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                case PrintTemplatType.TYPE_DrawInvoice80:
                    papeWidth = 80;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("开票单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                case PrintTemplatType.TYPE_Scheduled58:
                    papeWidth = 58;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("预订单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                case PrintTemplatType.TYPE_Scheduled80:
                    papeWidth = 80;
                    _printerName = CacheData.getItem(CacheData.receiptPrinter);
                    _netPrint = CacheData.getItem(CacheData.receiptPrintType) == "1";
                    this.ckb_hPrint.Visible = false;
                    this.lab_title.Text = AppConfig.Config.zh("预订单打印设置");
                    this.btn_printTest.Visible = true;
                    break;
                // Unknown types close the editor and leave printModels unset, which OnLoad checks.
                default:
                    Application.Exit();
                    return;
            }

            // With no stored template id, or after a reset, the default layout comes from the
            // cached JSON for the type and name. Otherwise the stored template is merged by
            // UpdatePrintModel, and a missing one closes the editor after a message.
            if (string.IsNullOrEmpty(printTemplateId) || isReset)
            {
                printModels = JsonConvert.DeserializeObject<PrintModel[]>(CacheData.GetModelJSON(printTemplatType, printTemplatName));
            }
            else
            {
                var ptInfo = LocalPrintTemplate.Get(printTemplateId);
                if (ptInfo == null)
                {
                    MessageBox.Show(AppConfig.Config.zh("模板不存在，请同步后重试"));
                    Application.Exit();
                    return;
                }
                UpdatePrintModel(ptInfo);
            }

        }

        /// <summary>
        /// Merges a stored template with the full field list for its type, so fields missing from
        /// the stored copy still appear, hidden. Example: stored content holds A and B and the full
        /// list holds A, B and C, so C is appended with Show false, and the result is sorted by
        /// TabIndex. Sub-models are merged the same way under each parent.
        /// </summary>
        void UpdatePrintModel(LocalPrintTemplate ptInfo)
        {
            // Price templates with empty content fall back to the default JSON named by
            // extraContent before parsing.
            if (string.IsNullOrEmpty(ptInfo.content) && ptInfo.templateType == PrintTemplatType.TYPE_PriceModel)
            {
                ptInfo.content = CacheData.GetPrintModelJSON_Price(ptInfo.extraContent);
            }
            var all = CacheData.GetModel(ptInfo.templateType, "");
            var sel = JsonConvert.DeserializeObject<PrintModel[]>(ptInfo.content).ToList();
            foreach (var item in all)
            {
                if (!sel.Any(x => x.Id == item.Id))
                {
                    item.Show = false;
                    sel.Add(item);
                }
                if (item.SubModels != null && item.SubModels.Count > 0)
                {
                    // s is either the stored copy or the item just appended above, so this lookup
                    // finds a model for every item reaching this point.
                    var s = sel.FirstOrDefault(x => x.Id == item.Id);
                    if (s.SubModels == null)
                    {
                        s.SubModels = new List<PrintModel>();
                    }
                    foreach (var subItem in item.SubModels)
                    {
                        if (!s.SubModels.Any(x => x.Id == subItem.Id))
                        {
                            subItem.Show = false;
                            s.SubModels.Add(subItem);
                        }
                    }
                }
            }
            // Sorting by TabIndex makes the last element the lowest row, which LoadPapeControls
            // relies on when it sizes a canvas that has no fixed height.
            printModels = sel.OrderBy(x => x.TabIndex).ToArray();
        }

        /// <summary>
        /// Creates one tab button per distinct non-empty UnitName, in first-seen order, cloned from
        /// the hidden btn_PrintUnit. The first tab becomes the selected unit, and the strip shows
        /// only when there are two or more units. curModels receives every model, and
        /// RefreshUCPrintUnits filters the rows by unit.
        /// </summary>
        void LoadUnitAndFisrtModels()
        {
            var unitNames = new List<string>();
            for (int i = 0; i < printModels.Length; i++)
            {
                if (!string.IsNullOrEmpty(printModels[i].UnitName) && !unitNames.Contains(printModels[i].UnitName))
                {
                    unitNames.Add(printModels[i].UnitName);
                }
            }
            for (int i = 0; i < unitNames.Count; i++)
            {
                Button btn = new Button();
                btn.Size = btn_PrintUnit.Size;
                btn.Font = btn_PrintUnit.Font;
                btn.BackColor = btn_PrintUnit.BackColor;
                btn.FlatStyle = btn_PrintUnit.FlatStyle;
                btn.FlatAppearance.BorderColor = btn_PrintUnit.FlatAppearance.BorderColor;
                btn.ForeColor = btn_PrintUnit.ForeColor;
                btn.Top = btn_PrintUnit.Top;
                // Tabs sit 6 units apart: with a 113-wide template at left 6, the third tab (i =
                // 2) lands at 6 + 2 * 119 = 244.
                btn.Left = btn_PrintUnit.Left + i * (btn_PrintUnit.Width + 6);
                btn.Name = unitNames[i];
                btn.Visible = true;
                btn.Click += PrintUnitBtnClick;
                btn.Text = unitNames[i];
                btn.Cursor = Cursors.Hand;
                pnl_Model_Unit_Top.Controls.Add(btn);
                if (i == 0)
                {
                    btn.BackColor = UCPrintUnit.BTN_COLOR;
                    curModelUnit = unitNames[0];
                }
            }
            // When no model has a UnitName, curModelUnit stays null and RefreshUCPrintUnits lists
            // every model.
            this.pnl_Model_Unit_Top.Visible = unitNames.Count > 1;
            this.curModels = printModels.ToList();
            RefreshUCPrintUnits();
        }




        /// <summary>
        /// Rebuilds the canvas. It sizes pnl_Model_Back to the paper, centres it in the grey
        /// background, and adds a label for each model whose Show flag is set.
        /// </summary>
        void LoadPapeControls()
        {
            pnl_Model.Controls.Clear();
            papeWidthPx = PrintModel.MM2Inch(papeWidth);
            pnl_Model_Back.Width = papeWidthPx;
            // Centring example: a 399-wide background and a 315-wide paper give a left offset of
            // (399 - 315) / 2 = 42.
            pnl_Model_Back.Left = (pnl_BackGround.Width - pnl_Model_Back.Width) / 2;
            // A fixed paper height sets the canvas height exactly. The fallback below uses the
            // last model's bottom plus 100 and needs printModels to be non-empty.
            if (papeHeight > 0)
            {
                pnl_Model_Back.Height = PrintModel.MM2Inch(papeHeight);
            }
            else
            {
                //没有填高度时，以内容作为模板高
                pnl_Model_Back.Height = printModels[printModels.Length - 1].Y + printModels[printModels.Length - 1].Height + 100;
            }
            for (int i = 0; i < printModels.Length; i++)
            {
                if (printModels[i].Show)
                {
                    LoadPapeLabelByModel(printModels[i]);
                }
            }
        }
        /// <summary>
        /// Creates one canvas Label per model. An image gets a transparent frame, MaxWidth by
        /// Height, holding a grey child label with ShowTxt; text gets a label as tall as its font.
        /// The model goes in Tag and its Name becomes the label Name, which every later lookup uses
        /// and which stops at the first match.
        /// </summary>
        void LoadPapeLabelByModel(PrintModel model)
        {
            Label label = new Label();
            label.AutoSize = false;
            label.FlatStyle = FlatStyle.Flat;
            if (model.IsImage)
            {
                label.Font = new Font(AppConfig.Config.zh("黑体"), model.FontSize > 0 ? model.FontSize : 12);
                label.Width = model.MaxWidth;
                // Uneditable images are centred horizontally on the canvas and ignore model.X.
                label.Left = (pnl_Model.Width -  model.MaxWidth) / 2;
                label.Top = model.Y;
                label.Height = model.Height;
                label.TextAlign = ContentAlignment.MiddleCenter;
                label.BackColor = Color.Transparent;
                label.Name = model.Name;
                label.Tag = model;
                var labelChild = new Label();
                labelChild.BackColor = Color.FromArgb(100, 200, 200, 200);
                labelChild.Font = new Font(AppConfig.Config.zh("黑体"), model.FontSize > 0 ? model.FontSize : 12);
                // The placeholder takes the middle five eighths of the frame, since 3/16 + 5/8 +
                // 3/16 = 1. For MaxWidth 160 it starts at 30 and is 100 wide.
                labelChild.Left = model.MaxWidth * 3 / 16;
                labelChild.Width = model.MaxWidth * 5 / 8;
                labelChild.Top = 0;
                labelChild.Height = model.Height;
                labelChild.TextAlign = ContentAlignment.MiddleCenter;
                labelChild.Text = model.ShowTxt;
                labelChild.Tag = model;
                // The -= before += leaves exactly one Click handler attached; the child carries
                // the same Tag, so clicks on it resolve to the same model.
                labelChild.Click -= Label_Click;
                labelChild.Click += Label_Click;
                label.Controls.Add(labelChild);
                // Editable images stretch the placeholder over the whole frame and honour model.X
                // and model.Y.
                if (!model.UnEdit)
                {
                    labelChild.Left = 0;
                    labelChild.Top = 0;
                    labelChild.Width = label.Width;
                    labelChild.Height = label.Height;
                    label.Left = model.X;
                    label.Top = model.Y;
                    // A user image shows the file named in Context as a stretched background and
                    // hides the placeholder. A path starting with a backslash is taken relative to
                    // the current directory, and if loading throws the placeholder returns with
                    // ShowTxt.
                    if (model.ImageType == PrintModelImageType.User && !string.IsNullOrWhiteSpace(model.Context))
                    {
                        try
                        {
                            labelChild.Visible = false;
                            labelChild.Text = model.Context;
                            string contextOne = model.Context;
                            if (contextOne.StartsWith("\\"))
                            {
                                contextOne = Environment.CurrentDirectory + contextOne;
                            }
                            label.BackgroundImage = Image.FromFile(contextOne);
                            label.BackgroundImageLayout = ImageLayout.Stretch;
                        }
                        catch
                        {
                            labelChild.Visible = true;
                            labelChild.Text = model.ShowTxt;
                        }
                    }
                }
            }
            else
            {
                string fontName = AppConfig.Config.zh("黑体");
                if (model.FontType == FontType.Status_Font2)
                {
                    fontName = AppConfig.Config.zh("微软雅黑");
                }
                // Text labels use the family chosen by FontType at FontSize, bold when set. Height
                // is the font's line height, so the label grows and shrinks with the size.
                label.Font = new Font(fontName, model.FontSize, model.Bold ? FontStyle.Bold : FontStyle.Regular);
                label.Width = model.MaxWidth;
                label.Left = model.X;
                label.Top = model.Y;
                label.Height = label.Font.Height;
                label.TextAlign = ContentAlignment.MiddleLeft;
                // Left alignment is the default; Center and Right override it.
                if (model.TextAlign == PrintTextAlign.Center)
                {
                    label.TextAlign = ContentAlignment.MiddleCenter;
                }
                if (model.TextAlign == PrintTextAlign.Right)
                {
                    label.TextAlign = ContentAlignment.MiddleRight;
                }
                label.Text = model.ShowTxt;
                label.BackColor = Color.Transparent;
                label.Name = model.Name;
                label.Tag = model;
            }

            label.BringToFront();
            label.Click -= Label_Click;
            label.Click += Label_Click;
            pnl_Model.Controls.Add(label);
        }

        /// <summary>
        /// Handles a canvas click. It maps the clicked label back to a model in curModels by Id, or
        /// by Name when Id is empty, then switches to that model's unit tab, scrolls the row list
        /// and activates the matching row as if it had been clicked.
        /// </summary>
        private void Label_Click(object sender, EventArgs e)
        {
            Control con = null;
            PrintModel pm = null;
            object obj = (sender as Control).Tag;
            //特殊类型根据Id查找
            if (obj != null)
            {
                if (!string.IsNullOrEmpty((obj as PrintModel).Id))
                {
                    pm = curModels.Find(o => o.Id == (obj as PrintModel).Id);
                }
                else
                {
                    pm = curModels.Find(o => o.Name == (obj as PrintModel).Name);
                }
                //根据Id或者FieldName查找成功
                if (pm != null)
                {
                    // PrintUnitBtnClick returns at once when the unit is already selected.
                    // Otherwise it rebuilds the rows, so the search below runs over the right
                    // unit.
                    con = GetModelUnitButton(pm.UnitName);
                    if (con != null)
                    {
                        PrintUnitBtnClick(con, null);
                    }
                    foreach (UCPrintUnit unit in pnl_Model_Unit_Unit.Controls)
                    {
                        if (unit.Model.Id == pm.Id)
                        {
                            //滚动条滚动
                            int line = pnl_Model_Unit_Unit.Controls.Count - pnl_Model_Unit_Unit.Controls.IndexOf(unit);
                            var vs = line > 7 ? (line - 4) * (51) : 0;
                            if (vs > pnl_Model_Unit_Unit.VerticalScroll.Maximum)
                            {
                                vs = pnl_Model_Unit_Unit.VerticalScroll.Maximum;
                            }
                            pnl_Model_Unit_Unit.VerticalScroll.Value = vs;
                            Unit_OnUnitEvent(unit, UnitEventType.Actived, "");
                            return;
                        }
                    }
                    // Second pass, matching by Name, catches models that were found by Name above.
                    foreach (UCPrintUnit unit in pnl_Model_Unit_Unit.Controls)
                    {
                        if (unit.Model.Name == pm.Name)
                        {
                            //滚动条滚动
                            int line = pnl_Model_Unit_Unit.Controls.Count - pnl_Model_Unit_Unit.Controls.IndexOf(unit);
                            var vs = line > 7 ? (line - 4) * (51) : 0;
                            if (vs > pnl_Model_Unit_Unit.VerticalScroll.Maximum)
                            {
                                vs = pnl_Model_Unit_Unit.VerticalScroll.Maximum;
                            }
                            pnl_Model_Unit_Unit.VerticalScroll.Value = vs;
                            Unit_OnUnitEvent(unit, UnitEventType.Actived, "");
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the unit tab whose Name equals the unit name, or null when none matches, for
        /// example for a model without a unit.
        /// </summary>
        private Control GetModelUnitButton(string Name)
        {
            foreach (Control con in this.pnl_Model_Unit_Top.Controls)
            {
                if (con.Name == Name)
                {
                    return con;
                }
            }
            return null;
        }

        /// <summary>
        /// Switches the unit filter. It resets every tab to white, highlights the sender and
        /// rebuilds the rows; Label_Click calls it with null EventArgs.
        /// </summary>
        private void PrintUnitBtnClick(object sender, EventArgs e)
        {
            if (curModelUnit == (sender as Button).Name)
            {
                return;
            }
            for (int i = 0; i < pnl_Model_Unit_Top.Controls.Count; i++)
            {
                pnl_Model_Unit_Top.Controls[i].BackColor = Color.White;
            }
            curModelUnit = (sender as Button).Name;
            (sender as Button).BackColor = UCPrintUnit.BTN_COLOR;
            RefreshUCPrintUnits();
        }

        /// <summary>
        /// Sorts curModels by TabIndex and rebuilds the row list with a UCPrintUnit for each model
        /// in the selected unit, or for every model when no unit is selected. Rows are added in
        /// reverse because later DockStyle.Top additions stack above earlier ones, so the list
        /// reads in TabIndex order from the top.
        /// </summary>
        void RefreshUCPrintUnits()
        {
            curModels.Sort((a, b) =>
            {
                return a.TabIndex - b.TabIndex;
            });
            this.pnl_Model_Unit_Unit.Controls.Clear();
            for (int i = curModels.Count - 1; i > -1; i--)
            {
                if (curModelUnit == null || curModelUnit.Equals(curModels[i].UnitName))
                {
                    UCPrintUnit uc = new UCPrintUnit(curModels[i]);
                    uc.Dock = DockStyle.Top;
                    uc.OnUnitEvent += Unit_OnUnitEvent;
                    this.pnl_Model_Unit_Unit.Controls.Add(uc);
                }
            }
        }

        /// <summary>
        /// Inserts a custom text model right after curPm. Every model with a larger TabIndex moves
        /// down one, and the new model takes curPm.TabIndex + 1 in the same unit, centred, at X 0
        /// and font size 8. Example: inserting after TabIndex 5 moves 6 to 7 and gives the new row
        /// 6. UnitEventExecByModel draws its label afterwards.
        /// </summary>
        PrintModel AddUCPrintUnit(PrintModel curPm, string txt)
        {
            for (int i = 0; i < curModels.Count; i++)
            {
                if (curModels[i].TabIndex > curPm.TabIndex)
                {
                    curModels[i].TabIndex += 1;
                }
            }
            PrintModel pm = new PrintModel();
            pm.UnitName = curPm.UnitName;
            // Names count the existing custom texts, so with two present the new one ends in 3;
            // this Name also keys the canvas label.
            pm.Name = AppConfig.Config.zh("自定义文案") + (curModels.FindAll(o => o.IsCustomTxt).Count + 1).ToString();
            pm.ShowTxt = txt;
            pm.Context = txt;
            pm.TextAlign = PrintTextAlign.Center;
            pm.TabIndex = curPm.TabIndex + 1;
            pm.IsCustomTxt = true;
            pm.MaxWidth = curPm.MaxWidth;
            pm.Show = true;
            pm.X = 0;
            pm.FontSize = 8;
            int addH = 0;
            // A hidden curPm has no label, so the new line takes curPm's Y without an offset.
            if (curPm.Show)
            {
                addH = getModelHeight(curPm);
            }
            pm.Y = curPm.Y + addH;
            curModels.Add(pm);
            RefreshUCPrintUnits();
            return pm;
        }

        /// <summary>
        /// Copies the selected model into the edit panel. Sizes and offsets are converted with
        /// PrintModel.Inch2MM and shown in mm, the active alignment is highlighted, alignment
        /// controls show for text and height controls for images, and the combo boxes are set. The
        /// panel hides while nothing is selected.
        /// </summary>
        void RefreshCtrlShowUnit()
        {
            pnl_Model_Unit_Ctrl.Visible = curModel != null;
            if (curModel == null)
            {
                return;
            }
            lab_Ctrl_Show_WidthValue.Text = PrintModel.Inch2MM(curModel.MaxWidth).ToString() + "mm";
            lab_Ctrl_Show_HeightValue.Text = PrintModel.Inch2MM(curModel.Height).ToString() + "mm";
            lab_Ctrl_Show_LeftPointValue.Text = PrintModel.Inch2MM(curModel.X).ToString() + "mm";
            lab_Ctrl_Show_TopPointValue.Text = PrintModel.Inch2MM(curModel.Y).ToString() + "mm";
            // Buttons for the other alignments keep the white or grey look that SetButtonsEnable
            // gave them.
            btn_Ctrl_Show_Algin_Left.BackColor = curModel.TextAlign == PrintTextAlign.Left ? UCPrintUnit.BTN_COLOR : (btn_Ctrl_Show_Algin_Left.Enabled ? Color.White : Color.WhiteSmoke);
            btn_Ctrl_Show_Algin_Center.BackColor = curModel.TextAlign == PrintTextAlign.Center ? UCPrintUnit.BTN_COLOR : (btn_Ctrl_Show_Algin_Center.Enabled ? Color.White : Color.WhiteSmoke);
            btn_Ctrl_Show_Algin_Right.BackColor = curModel.TextAlign == PrintTextAlign.Right ? UCPrintUnit.BTN_COLOR : (btn_Ctrl_Show_Algin_Right.Enabled ? Color.White : Color.WhiteSmoke);
            lab_Ctrl_Show_Algin.Visible = !curModel.IsImage;
            btn_Ctrl_Show_Algin_Left.Visible = !curModel.IsImage;
            btn_Ctrl_Show_Algin_Center.Visible = !curModel.IsImage;
            btn_Ctrl_Show_Algin_Right.Visible = !curModel.IsImage;
            lab_Ctrl_Show_Height.Visible = curModel.IsImage;
            lab_Ctrl_Show_HeightValue.Visible = curModel.IsImage;
            btn_Ctrl_Show_HeightAdd.Visible = curModel.IsImage;
            btn_Ctrl_Show_HeightMins.Visible = curModel.IsImage;
            // Setting these combos can raise their SelectedIndexChanged handlers when the value
            // differs, and those handlers write the values back into curModel and its label.
            comBox_Ctrl_FontSize.Text = curModel.FontSize.ToString();
            comBox_Ctrl_DoubleHeight.SelectedIndex = curModel.DoubleHeight ? 1 : 0;
            comBox_Ctrl_FontBold.SelectedIndex = curModel.Bold ? 1 : 0;
        }

        /// <summary>
        /// Marks model as selected. It clears every label border, outlines and raises the label
        /// with the model's Name, reloads a user image when needed, then applies the UnEditState
        /// locks. For a hidden model curModelControl stays null, which makes the move and size
        /// handlers return early.
        /// </summary>
        void SetLabelActive(PrintModel model)
        {
            curModel = model;
            curModelControl = null;
            foreach (Label label in pnl_Model.Controls)
            {
                label.BorderStyle = BorderStyle.None;
                if (label.Name == model.Name)
                {
                    curModelControl = label;
                }
            }
            if (curModelControl != null)
            {
                (curModelControl as Label).BorderStyle = BorderStyle.FixedSingle;
                (curModelControl as Label).BringToFront();
                // The placeholder's Text keeps the last loaded path, so the file is read again
                // only when the placeholder is showing or Context has changed.
                if (!model.UnEdit && model.ImageType == PrintModelImageType.User && !string.IsNullOrWhiteSpace(model.Context) && curModelControl.Controls.Count > 0 && (curModelControl.Controls[0].Visible || curModelControl.Controls[0].Text != model.Context))
                {
                    try
                    {
                        curModelControl.Controls[0].Visible = false;
                        curModelControl.Controls[0].Text = model.Context;
                        string contextOne = model.Context;
                        if (contextOne.StartsWith("\\"))
                        {
                            contextOne = Environment.CurrentDirectory + contextOne;
                        }
                        curModelControl.BackgroundImage = Image.FromFile(contextOne);
                        curModelControl.BackgroundImageLayout = ImageLayout.Stretch;
                    }
                    catch
                    {
                        curModelControl.Controls[0].Visible = true;
                        curModelControl.Controls[0].Text = model.ShowTxt;
                    }
                }
            }
            SetButtonsEnable();
        }

        /// <summary>
        /// Forgets the selection and removes the first canvas label with the model's Name; used
        /// when a model is hidden.
        /// </summary>
        void SetLabelRemove(PrintModel model)
        {
            curModel = null;
            curModelControl = null;
            for (int i = 0; i < pnl_Model.Controls.Count; i++)
            {
                if (pnl_Model.Controls[i].Name == model.Name)
                {
                    pnl_Model.Controls.RemoveAt(i);
                    return;
                }
            }
        }
        /// <summary>
        /// 修改Label的文案
        /// </summary>
        /// <param name="model"></param>
        void UpdateLabelShowTxt(PrintModel model)
        {
            // Only the first label with the Name is updated. For an image this sets the frame's
            // text, not the child placeholder's.
            for (int i = 0; i < pnl_Model.Controls.Count; i++)
            {
                if (pnl_Model.Controls[i].Name == model.Name)
                {
                    pnl_Model.Controls[i].Text = model.ShowTxt;
                    return;
                }
            }
        }
        /// <summary>
        /// 重置某TabIndex之外的Label位置
        /// </summary>
        /// <param name="m"></param>
        void ResetLabelsLocation(PrintModel m, int h)
        {
            // When another shown model shares this TabIndex, that model keeps the row's height and
            // nothing below moves. Otherwise every label and model with a larger TabIndex shifts
            // by h: hiding a 19-high row at TabIndex 3 with h = -19 lifts TabIndex 4 and later by
            // 19.
            if (curModels.FindAll(o => o.TabIndex == m.TabIndex && o.Show && o.Name != m.Name).Count > 0)
            {
                return;
            }
            for (int i = 0; i < pnl_Model.Controls.Count; i++)
            {
                // The cast expects every canvas control to be a Label with a PrintModel Tag, as
                // LoadPapeLabelByModel creates them.
                if (((pnl_Model.Controls[i] as Label).Tag as PrintModel).TabIndex > m.TabIndex)
                {
                    pnl_Model.Controls[i].Top = pnl_Model.Controls[i].Top + h;
                }
            }
            // Hidden models shift too, so they reappear at the right place when shown.
            for (int i = 0; i < curModels.Count; i++)
            {
                if (curModels[i].TabIndex > m.TabIndex)
                {
                    curModels[i].Y = curModels[i].Y + h;
                }
            }
        }

        #region 模板单元创建、修改的事件
        /// <summary>
        /// 单元事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventType"></param>
        /// <param name="arg1"></param>
        private void Unit_OnUnitEvent(object sender, UnitEventType eventType, string arg1)
        {
            //事件传来时未更改Model的状态
            PrintModel sModel = (sender as UCPrintUnit).Model;
            // Add inserts a new model, draws it and returns without activating anything. Update
            // only refreshes the label text. Show, Hide and other non-Actived types shift rows and
            // add or remove the label, then fall through to activation like Actived.
            if (eventType != UnitEventType.Actived)
            {
                if (eventType == UnitEventType.Add)
                {
                    //创建一个新的模板控件，并刷新
                    PrintModel newModel = AddUCPrintUnit(sModel, arg1);
                    UnitEventExecByModel(newModel, eventType);
                    return;
                }
                if (eventType == UnitEventType.Update)
                {
                    //刷新lable文案
                    UpdateLabelShowTxt(sModel);
                    return;
                }
                UnitEventExecByModel(sModel, eventType);
            }
            //激活当前模板控件
            foreach (UCPrintUnit item in pnl_Model_Unit_Unit.Controls)
            {
                // Only one row looks active at a time.
                item.SetActived(false);
            }
            (sender as UCPrintUnit).SetActived(true);
            //设置当前操作的Lable边框，激活操作按钮
            SetLabelActive(sModel);
            //刷新模板控制区的数据
            RefreshCtrlShowUnit();
        }

        /// <summary>
        /// 事件中的公共代码
        /// </summary>
        /// <param name="model"></param>
        /// <param name="eventType"></param>
        private void UnitEventExecByModel(PrintModel model, UnitEventType eventType)
        {
            int h = getModelHeight(model, true);
            bool plus = eventType == UnitEventType.Add || eventType == UnitEventType.Show;
            //如果自动换行，则其它标签不变化
            if (!model.WrapH0)
            {
                ResetLabelsLocation(model, plus ? h : 0 - h);
            }
            // Hide removes the label; Add and Show draw a new one from the model.
            if (eventType == UnitEventType.Hide)
            {
                SetLabelRemove(model);
            }
            else
            {
                LoadPapeLabelByModel(model);
            }
        }


        /// <summary>
        /// Re-enables every edit control, then disables the groups locked by the selected model's
        /// UnEditState. A state whose decimal text starts with 8 lists locked groups in the
        /// following digits: 1 vertical move, 2 horizontal move, 3 font size, 4 alignment, 5 width
        /// and height. Example: 815 locks up and down plus width and height. Other values leave
        /// everything enabled here.
        /// </summary>
        void SetButtonsEnable()
        {
            SetButtonsEnable(btn_Ctrl_Up, true);
            SetButtonsEnable(btn_Ctrl_Left, true);
            SetButtonsEnable(btn_Ctrl_Right, true);
            SetButtonsEnable(btn_Ctrl_Down, true);
            SetButtonsEnable(btn_Ctrl_Show_WidthAdd, true);
            SetButtonsEnable(btn_Ctrl_Show_WidthMins, true);
            SetButtonsEnable(btn_Ctrl_Show_Algin_Left, true);
            SetButtonsEnable(btn_Ctrl_Show_Algin_Center, true);
            SetButtonsEnable(btn_Ctrl_Show_Algin_Right, true);
            SetButtonsEnable(btn_Ctrl_Show_HeightAdd, true);
            SetButtonsEnable(btn_Ctrl_Show_HeightMins, true);
            SetButtonsEnable(comBox_Ctrl_FontSize, true);
            if (curModel == null)
            {
                return;
            }
            // The state is checked as text, so 8 on its own starts with 8 but locks nothing.
            if (!curModel.UnEditState.ToString().Substring(0, 1).Equals("8"))
            {
                //不是编辑模式直接返回
                return;
            }
            var states = curModel.UnEditState.ToString().Substring(1);
            var list = new List<string>();
            for (int i = 0; i < states.Length; i++)
            {
                list.Add(states[i].ToString());
            }
            if (list.Contains("1"))
            {
                SetButtonsEnable(btn_Ctrl_Up, false);
                SetButtonsEnable(btn_Ctrl_Down, false);
            }
            if (list.Contains("2"))
            {
                SetButtonsEnable(btn_Ctrl_Left, false);
                SetButtonsEnable(btn_Ctrl_Right, false);
            }
            if (list.Contains("3"))
            {
                SetButtonsEnable(comBox_Ctrl_FontSize, false);
            }
            if (list.Contains("4"))
            {
                SetButtonsEnable(btn_Ctrl_Show_Algin_Left, false);
                SetButtonsEnable(btn_Ctrl_Show_Algin_Center, false);
                SetButtonsEnable(btn_Ctrl_Show_Algin_Right, false);
            }
            if (list.Contains("5"))
            {
                //Height
                SetButtonsEnable(btn_Ctrl_Show_HeightAdd, false);
                SetButtonsEnable(btn_Ctrl_Show_HeightMins, false);
                SetButtonsEnable(btn_Ctrl_Show_WidthAdd, false);
                SetButtonsEnable(btn_Ctrl_Show_WidthMins, false);
            }
        }
        /// <summary>
        /// Disabled controls get a light grey background, so a lock is visible.
        /// </summary>
        void SetButtonsEnable(Control control, bool enable)
        {
            control.Enabled = enable;
            control.BackColor = enable ? Color.White : Color.WhiteSmoke;
        }
        #endregion

        #region 模板控制区事件

        /// <summary>
        /// Moves the selection up by MOVEPX_ONECE, stopping at 0, and updates the readout and the
        /// label. Vertical moves require UnEditState 0, while horizontal moves check UnEdit.
        /// </summary>
        private void btn_Ctrl_Up_Click(object sender, EventArgs e)
        {
            if (curModel == null || curModelControl == null || curModel.UnEditState != 0)
            {
                return;
            }
            curModel.Y -= MOVEPX_ONECE;
            if (curModel.Y < 0)
            {
                curModel.Y = 0;
            }
            lab_Ctrl_Show_TopPointValue.Text = PrintModel.Inch2MM(curModel.Y).ToString() + "mm";
            curModelControl.Top = curModel.Y;
        }

        /// <summary>
        /// Leftward moves stop at 0.
        /// </summary>
        private void btn_Ctrl_Left_Click(object sender, EventArgs e)
        {
            if (curModel == null || curModel.UnEdit || curModelControl == null)
            {
                return;
            }
            curModel.X -= MOVEPX_ONECE;
            if (curModel.X < 0)
            {
                curModel.X = 0;
            }
            lab_Ctrl_Show_LeftPointValue.Text = PrintModel.Inch2MM(curModel.X).ToString() + "mm";
            curModelControl.Left = curModel.X;
        }

        private void btn_Ctrl_Right_Click(object sender, EventArgs e)
        {
            if (curModel == null || curModel.UnEdit || curModelControl == null)
            {
                return;
            }
            // The right edge caps X 10 units inside the paper width, for example at 305 on a
            // 315-wide paper.
            curModel.X += MOVEPX_ONECE;
            if (curModel.X > papeWidthPx - 10) //减去10 只是为了容错
            {
                curModel.X = papeWidthPx - 10;
            }
            lab_Ctrl_Show_LeftPointValue.Text = PrintModel.Inch2MM(curModel.X).ToString() + "mm";
            curModelControl.Left = curModel.X;
        }

        /// <summary>
        /// Moving down has no cap. With a fixed paper height, a model within 10 units of the frame
        /// bottom grows the frame by 10 + MOVEPX_ONECE, 14 at the default step, so the label stays
        /// on it.
        /// </summary>
        private void btn_Ctrl_Down_Click(object sender, EventArgs e)
        {
            if (curModel == null || curModelControl == null || curModel.UnEditState != 0)
            {
                return;
            }
            curModel.Y += MOVEPX_ONECE;
            if (papeHeight > 0 && curModel.Y > pnl_Model_Back.Height - 10)
            {
                pnl_Model_Back.Height += 10 + MOVEPX_ONECE;
            }
            lab_Ctrl_Show_TopPointValue.Text = PrintModel.Inch2MM(curModel.Y).ToString() + "mm";
            curModelControl.Top = curModel.Y;
        }

        /// <summary>
        /// Widths are clamped to the paper width in canvas units.
        /// </summary>
        private void btn_Ctrl_Show_WidthAdd_Click(object sender, EventArgs e)
        {
            if (curModel == null || curModel.UnEdit || curModelControl == null)
            {
                return;
            }
            curModel.MaxWidth += MOVEPX_ONECE;
            if (curModel.MaxWidth > papeWidthPx)
            {
                curModel.MaxWidth = papeWidthPx;
            }
            lab_Ctrl_Show_WidthValue.Text = PrintModel.Inch2MM(curModel.MaxWidth).ToString() + "mm";
            curModelControl.Width = curModel.MaxWidth;
        }

        /// <summary>
        /// Widths never drop below 10 canvas units.
        /// </summary>
        private void btn_Ctrl_Show_WidthMins_Click(object sender, EventArgs e)
        {
            if (curModel == null || curModel.UnEdit || curModelControl == null)
            {
                return;
            }
            curModel.MaxWidth -= MOVEPX_ONECE;
            if (curModel.MaxWidth < 10)
            {
                curModel.MaxWidth = 10;
            }
            lab_Ctrl_Show_WidthValue.Text = PrintModel.Inch2MM(curModel.MaxWidth).ToString() + "mm";
            curModelControl.Width = curModel.MaxWidth;
        }

        /// <summary>
        /// Alignment writes both the model and the label, then RefreshCtrlShowUnit repaints the
        /// highlighted button; the other two alignment handlers work the same way.
        /// </summary>
        private void btn_Ctrl_Show_Algin_Left_Click(object sender, EventArgs e)
        {
            if (curModel == null || curModel.UnEdit || curModelControl == null)
            {
                return;
            }
            curModel.TextAlign = PrintTextAlign.Left;
            ((curModelControl as Label)).TextAlign = ContentAlignment.MiddleLeft;
            RefreshCtrlShowUnit();
        }

        private void btn_Ctrl_Show_Algin_Center_Click(object sender, EventArgs e)
        {
            if (curModel == null || curModel.UnEdit || curModelControl == null)
            {
                return;
            }
            curModel.TextAlign = PrintTextAlign.Center;
            ((curModelControl as Label)).TextAlign = ContentAlignment.MiddleCenter;
            RefreshCtrlShowUnit();
        }

        private void btn_Ctrl_Show_Algin_Right_Click(object sender, EventArgs e)
        {
            if (curModel == null || curModel.UnEdit || curModelControl == null)
            {
                return;
            }
            curModel.TextAlign = PrintTextAlign.Right;
            ((curModelControl as Label)).TextAlign = ContentAlignment.MiddleRight;
            RefreshCtrlShowUnit();
        }

        /// <summary>
        /// The height buttons show only for images. A larger height pushes later rows down by the
        /// same step, subject to the shared-row check in ResetLabelsLocation.
        /// </summary>
        private void btn_Ctrl_Show_HeightAdd_Click(object sender, EventArgs e)
        {
            if (curModel == null || curModel.UnEdit || curModelControl == null)
            {
                return;
            }
            curModel.Height += MOVEPX_ONECE;
            lab_Ctrl_Show_HeightValue.Text = PrintModel.Inch2MM(curModel.Height).ToString() + "mm";
            curModelControl.Height = curModel.Height;
            //修改后的高度影响到后面标签的位置
            ResetLabelsLocation(curModel, MOVEPX_ONECE);
        }

        /// <summary>
        /// Height is floored at 20, and later rows move by the real change: a press at 22 lifts
        /// them 2, and a press at 20 moves nothing.
        /// </summary>
        private void btn_Ctrl_Show_HeightMins_Click(object sender, EventArgs e)
        {
            if (curModel == null || curModel.UnEdit || curModelControl == null)
            {
                return;
            }
            int oldH = curModel.Height;
            curModel.Height -= MOVEPX_ONECE;
            if (curModel.Height < 20)
            {
                curModel.Height = 20;
            }
            if (curModel.Height != oldH)
            {
                ResetLabelsLocation(curModel, curModel.Height - oldH);
            }
            lab_Ctrl_Show_HeightValue.Text = PrintModel.Inch2MM(curModel.Height).ToString() + "mm";
            curModelControl.Height = curModel.Height;
        }

        /// <summary>
        /// Applies a chosen font size. For a selected text model whose UnEditState is not 2, it
        /// sets the size on that model and on every model on the same row (same TabIndex and Y, not
        /// WrapH0). It then shifts later rows by the label's height change, so a label growing from
        /// 19 to 25 moves them down 6.
        /// </summary>
        private void comBox_Ctrl_FontSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            lab_fontsize_tips.Visible = false;
            // The tip applies to sizes that are not multiples of 8, for example 10 or 12, on every
            // type except price, pre-packaged and mark templates.
            if (comBox_Ctrl_FontSize.SelectedItem != null && Convert.ToInt32(comBox_Ctrl_FontSize.SelectedItem) % 8 != 0 && printTemplatType != PrintTemplatType.TYPE_PriceModel && printTemplatType != PrintTemplatType.TYPE_PkgGoodsPrint && printTemplatType != PrintTemplatType.TYPE_MarkPrint)
            {
                lab_fontsize_tips.Visible = true;
            }
            if (curModel == null || curModelControl == null || curModel.UnEditState == 2)
            {
                return;
            }
            if (curModel.IsImage)
            {
                //DoNothing
                return;
            }
            // oldH is read before the change and newH after it, so the shift equals the selected
            // label's height change.
            int oldH = (curModelControl as Label).Font.Height;
            UpdateLabelFontSizeByModel(curModel, Convert.ToInt32(comBox_Ctrl_FontSize.SelectedItem));
            int newH = (curModelControl as Label).Height;
            //修改字号的时候，排在后面的N行也要一起改变,N=curModels.FincAll().Count
            for (int i = 0; i < curModels.Count; i++)
            {
                if (curModels[i].TabIndex == curModel.TabIndex && curModels[i].Y == curModel.Y && !curModels[i].WrapH0)
                {
                    UpdateLabelFontSizeByModel(curModels[i], Convert.ToInt32(comBox_Ctrl_FontSize.SelectedItem));
                }
            }
            ResetLabelsLocation(curModel, newH - oldH);
        }

        /// <summary>
        /// Sets FontSize on the model and on each editable sub-model, then rebuilds the font of the
        /// first matching label and resizes the label to the new line height.
        /// </summary>
        void UpdateLabelFontSizeByModel(PrintModel model, int fontSize)
        {
            model.FontSize = fontSize;
            if (model.SubModels != null && model.SubModels.Count > 0)
            {
                for (int i = 0; i < model.SubModels.Count; i++)
                {
                    if (!model.SubModels[i].UnEdit)
                    {
                        model.SubModels[i].FontSize = model.FontSize;
                    }
                }
            }
            foreach (Label lbl in pnl_Model.Controls)
            {
                if (lbl.Name == model.Name)
                {
                    string fontName = AppConfig.Config.zh("黑体");
                    if (model.FontType == FontType.Status_Font2)
                    {
                        fontName = AppConfig.Config.zh("微软雅黑");
                    }
                    lbl.Font = new Font(fontName, model.FontSize, model.Bold ? FontStyle.Bold : FontStyle.Regular);
                    lbl.Height = lbl.Font.Height;
                    return;
                }
            }
        }

        /// <summary>
        /// Double height is stored in the models only: the selected model, its sub-models and every
        /// model with the same TabIndex and Y. The canvas does not change.
        /// </summary>
        private void comBox_Ctrl_DoubleHeight_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (curModel == null)
            {
                return;
            }
            if (curModel.IsImage)
            {
                //DoNothing
                return;
            }
            curModel.DoubleHeight = comBox_Ctrl_DoubleHeight.SelectedIndex == 1;
            if (curModel.SubModels != null && curModel.SubModels.Count > 0)
            {
                for (int i = 0; i < curModel.SubModels.Count; i++)
                {
                    curModel.SubModels[i].DoubleHeight = curModel.DoubleHeight;
                }
            }
            for (int i = 0; i < curModels.Count; i++)
            {
                if (curModels[i].TabIndex == curModel.TabIndex && curModels[i].Y == curModel.Y)
                {
                    curModels[i].DoubleHeight = comBox_Ctrl_DoubleHeight.SelectedIndex == 1;
                }
            }
        }

        /// <summary>
        /// Bold applies to the selected model only; its label font is rebuilt so the height
        /// follows.
        /// </summary>
        private void comBox_Ctrl_FontBold_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (curModel == null)
            {
                return;
            }
            if (curModel.IsImage)
            {
                //DoNothing
                return;
            }
            curModel.Bold = comBox_Ctrl_FontBold.SelectedIndex == 1;
            for (int i = 0; i < curModels.Count; i++)
            {
                if (curModels[i].Name == curModel.Name)
                {
                    curModels[i].Bold = curModel.Bold;
                    break;
                }
            }
            foreach (Label lbl in pnl_Model.Controls)
            {
                if (lbl.Name == curModel.Name)
                {
                    string fontName = AppConfig.Config.zh("黑体");
                    if (curModel.FontType == FontType.Status_Font2)
                    {
                        fontName = AppConfig.Config.zh("微软雅黑");
                    }
                    lbl.Font = new Font(fontName, curModel.FontSize, curModel.Bold ? FontStyle.Bold : FontStyle.Regular);
                    lbl.Height = lbl.Font.Height;
                    return;
                }
            }
        }

        #endregion

        #region 标题栏事件

        /// <summary>
        /// Closing ends the application without saving.
        /// </summary>
        private void lab_close_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
        #endregion

        #region 底部按钮事件

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Builds test PrintInfo lines for the current type from sample data and sends them to the
        /// cached printer; kitchen tickets return early. For a local printer the paper is set up
        /// first, with width and height swapped when landscape is checked.
        /// </summary>
        private void btn_printTest_Click(object sender, EventArgs e)
        {
            List<PrintInfo> orderPrintInfo = null;
            if (printTemplatType == PrintTemplatType.TYPE_Receipt80 || printTemplatType == PrintTemplatType.TYPE_Receipt58 || printTemplatType == PrintTemplatType.TYPE_Takeout58 || printTemplatType == PrintTemplatType.TYPE_Takeout80)
            {
                #region Receipt
                // Takeout receipts pass order type '02'; other receipts pass '03'.
                string orderType = (printTemplatType == PrintTemplatType.TYPE_Takeout58 || printTemplatType == PrintTemplatType.TYPE_Takeout80) ? "02" : "03";
                orderPrintInfo = ReceiptPrintTest(orderType, printTemplatType);
                #endregion
            }
            else if (printTemplatType == PrintTemplatType.TYPE_PriceModel)
            {
                #region 价签
                orderPrintInfo = PricePrintTest();
                #endregion
            }
            else if (printTemplatType == PrintTemplatType.TYPE_PkgGoodsPrint)
            {
                #region 预包装
                orderPrintInfo = PkgPrintTest();
                #endregion
            }
            else if (printTemplatType == PrintTemplatType.TYPE_MarkPrint)
            {
                #region 物价贴纸//商品标签
                orderPrintInfo = MarkPrintTest();
                #endregion
            }
            else if (printTemplatType == PrintTemplatType.TYPE_MealReceipt80 || printTemplatType == PrintTemplatType.TYPE_MealReceipt58)
            {
                orderPrintInfo = MealReceiptPrintTest();
            }
            else if (printTemplatType == PrintTemplatType.TYPE_Logout58 || printTemplatType == PrintTemplatType.TYPE_Logout80 || printTemplatType == PrintTemplatType.TYPE_Logout58_V4 || printTemplatType == PrintTemplatType.TYPE_Logout80_V4)
            {
                //交班单
                orderPrintInfo = LogOutPrintTest();
            }
            else if (printTemplatType == PrintTemplatType.TYPE_MealKitchen)
            {
                return;
            }
            else if (printTemplatType == PrintTemplatType.TYPE_GoodsDetail58 || printTemplatType == PrintTemplatType.TYPE_GoodsDetail80 || printTemplatType == PrintTemplatType.TYPE_Customer58 || printTemplatType == PrintTemplatType.TYPE_Customer80)
            {
                //客单 点单
                orderPrintInfo = CustomerPrintTest();
            }
            else if (printTemplatType == PrintTemplatType.TYPE_Deposit58 || printTemplatType == PrintTemplatType.TYPE_Deposit80)
            {
                //押金
                orderPrintInfo = DepositPrintTest();
            }
            else if (printTemplatType == PrintTemplatType.TYPE_DishComplate58 || printTemplatType == PrintTemplatType.TYPE_DishComplate80)
            {
                // 划菜单
                orderPrintInfo = KitChenGoodsComplatePrintTest();
            }
            else if (printTemplatType == PrintTemplatType.TYPE_DrawInvoice58 || printTemplatType == PrintTemplatType.TYPE_DrawInvoice80)
            {
                // 开票单
                orderPrintInfo = DrawInvoicePrintTest();
            }
            else if (printTemplatType == PrintTemplatType.TYPE_Scheduled58 || printTemplatType == PrintTemplatType.TYPE_Scheduled80)
            {
                // 预订单
                orderPrintInfo = ReservePrintTest();
            }
            PrintJob pj = new PrintJob();
            pj.netPrint = this._netPrint;
            pj.PrinterName = this._printerName;
            pj.printInfos = orderPrintInfo;
            // Without a fixed height, the page is as tall as the last printed line's Y plus 10.
            int papeHeightCopy = papeHeight > 0 ? papeHeight : (pj.printInfos[pj.printInfos.Count - 1].Start.Y + 10);
            if (!pj.netPrint)
            {
                var hPrint = this.ckb_hPrint.Checked;
                // Landscape example: 50 by 30 paper with landscape checked is set up 30 wide and
                // 50 high.
                PrintDriver.InitPrintSetting(pj.PrinterName, hPrint ? papeHeightCopy : papeWidth, hPrint ? papeWidth : papeHeightCopy, 0, 0);
            }
            PrintDriver.Print(pj);
        }

        /// <summary>
        /// Reservation sample. It reads 'preview_27' from the cache, takes the shop name from the
        /// cached login, converts the data with ScheduledDataTrans at 80 or 58 mm, then sorts
        /// curModels before ImplantationData places the data on the models.
        /// </summary>
        private List<PrintInfo> ReservePrintTest()
        {
            ScheduledOrderData order = JsonConvert.DeserializeObject<ScheduledOrderData>(CacheData.getItem("preview_27"));
            var loginInfo = CacheData.getItem("cache_login");
            if (!string.IsNullOrEmpty(loginInfo))
            {
                LoginInfo lg = JsonConvert.DeserializeObject<LoginInfo>(loginInfo);
                order.shopName = lg.shopName;
            }
            var printData = new PrintModelService().ScheduledDataTrans(order, printTemplatType == PrintTemplatType.TYPE_Scheduled80 ? 80 : 58, curModels);
            // Ties on TabIndex fall back to Y, so items sharing a row are placed top to bottom.
            // The sort reorders curModels itself.
            curModels.Sort((a, b) =>
            {
                int c = a.TabIndex - b.TabIndex;
                if (c == 0)
                {
                    return a.Y - b.Y;
                }
                return c;
            });
            List<PrintInfo> orderPrintInfo = new PrintModelService().ImplantationData(curModels, printData);
            return orderPrintInfo;
        }


        /// <summary>
        /// Saves the edited layout and refuses an empty one. Mark and pre-packaged templates
        /// rebuild TabIndex from Y: sorted Ys 10, 10, 30 give TabIndex 0, 0, 2, so items at equal
        /// height share a row. Add mode then stores a new template and exits; otherwise the stored
        /// template is updated.
        /// </summary>
        private void btn_save_Click(object sender, EventArgs e)
        {
            if (curModels.Count == 0)
            {
                MessageBox.Show(AppConfig.Config.zh("模板内容不能为空"));
                return;
            }
            if (printTemplatType == PrintTemplatType.TYPE_MarkPrint || printTemplatType == PrintTemplatType.TYPE_PkgGoodsPrint)
            {
                curModels.Sort((a, b) =>
                {
                    return a.Y - b.Y;
                });
                for (int i = 0; i < curModels.Count; i++)
                {
                    if (i == 0)
                    {
                        curModels[i].TabIndex = i;
                    }
                    else if (curModels[i].Y == curModels[i - 1].Y)
                    {
                        curModels[i].TabIndex = curModels[i - 1].TabIndex;
                    }
                    else
                    {
                        curModels[i].TabIndex = i;
                    }
                }
            }
            for (int i = 0; i < curModels.Count; i++)
            {
                // A detail list whose first child has no text is saved with no children.
                if (curModels[i].Id == "detailList" && curModels[i].SubModels != null && curModels[i].SubModels.Count > 0 && string.IsNullOrEmpty(curModels[i].SubModels[0].ShowTxt))
                {
                    curModels[i].SubModels = new List<PrintModel>();
                }
                //图片不是自定义时，context清空
                if (curModels[i].UnEdit || !curModels[i].IsImage)
                {
                    curModels[i].Context = "";
                }
            }
            //引导模式---------------------------------------
            if (isAdd)
            {
                AddPrintTemplate();
                Application.Exit();
                return;
            }
            var localTemplate = LocalPrintTemplate.Get(printTemplateId);
            if (localTemplate == null)
            {
                MessageBox.Show(AppConfig.Config.zh("保存失败"));
                return;
            }
            else
            {
                Log.Write(LogType.INFO, "保存模板", "保存模板" + localTemplate.templateName);
            }
            var content = JsonConvert.SerializeObject(curModels);
            bool updatecacheSave = true;
            string currentTp = CacheData.getItem("currentTp_" + printTemplatType);
            // Only the active template for the type ('currentTp_' plus the type) is also written
            // to the print cache. The reported result reflects that cache write and counts as
            // success when the write is skipped.
            if (localTemplate.templateId == currentTp)
            {
                updatecacheSave = CacheData.SavePrintModel(printTemplatType, printTemplatName, curModels, this.ckb_hPrint.Checked);
            }
            // The content is stored and TemplateFileChange runs regardless of what the cache write
            // returned.
            LocalPrintTemplate.UpdateContent(localTemplate.templateId, content);
            LocalPrintTemplate.TemplateFileChange();
            MessageBox.Show(AppConfig.Config.zh("保存") + (updatecacheSave ? AppConfig.Config.zh("成功") : AppConfig.Config.zh("失败")));
        }

        /// <summary>
        /// Stores a new template built from the add request, with curModels as content and the
        /// logged-in shop. A new price template also adds an entry to the price model list named
        /// 'priceModel_User' plus the list length plus one, so 3 existing entries give
        /// 'priceModel_User4', and that name becomes its extraContent.
        /// </summary>
        void AddPrintTemplate()
        {
            var content = JsonConvert.SerializeObject(curModels);
            addPrintTemplate.content = content;
            // add price template save cpm and LocalDb
            if (addPrintTemplate.templateType == PrintTemplatType.TYPE_PriceModel)
            {
                List<CustomPriceModel> items = new List<CustomPriceModel>();
                string value = CacheData.getItem(CacheData.priceModelList);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    items = JsonConvert.DeserializeObject<List<CustomPriceModel>>(value);
                }
                var priceModelId = "priceModel_User" + (items.Count + 1).ToString();
                items.Add(new CustomPriceModel()
                {
                    desc = addPrintTemplate.templateName + AppConfig.Config.zh("（宽") + addPrintTemplate.width + "mm*" + AppConfig.Config.zh("高") + addPrintTemplate.height + "mm）",
                    width = addPrintTemplate.width,
                    height = addPrintTemplate.height,
                    name = priceModelId
                });
                addPrintTemplate.extraContent = priceModelId;
                CacheData.setItem(CacheData.priceModelList, JsonConvert.SerializeObject(items));
            }
            var login = LocalPrintTemplate.GetLoginInfo();
            LocalPrintTemplate.Add(new LocalPrintTemplate
            {
                content = addPrintTemplate.content,
                extraContent = addPrintTemplate.extraContent,
                templateName = addPrintTemplate.templateName,
                templateType = addPrintTemplate.templateType,
                shopId = login.shopId,
                shopName = login.shopName,
                source = "1"
            });
            LocalPrintTemplate.TemplateFileChange();
            MessageBox.Show(AppConfig.Config.zh("保存成功"));
        }

        /// <summary>
        /// 有高度已高度为准，否则是字体高度
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private int getModelHeight(PrintModel model, bool addSpace = false)
        {
            int modelH = 0;
            if (model.IsImage)
            {
                modelH = model.Height;
            }
            else
            {
                // Text height uses the default family at FontSize whatever FontType or Bold say,
                // plus 3 when addSpace is set; a new Font is created on each call.
                modelH = new Font(AppConfig.Config.zh("黑体"), model.FontSize).Height + (addSpace ? 3 : 0);
            }
            return modelH;
        }

        //-------------------打印任务-------------------------
        /// <summary>
        /// 格式化EAN-13订单号
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public static string FomartBarCodeEAN_13(string orderNo)
        {
            // Pads to 12 characters with trailing zeros and appends the EAN-13 check digit. Digits
            // at even indexes sum to t2 and at odd indexes to t1, and the check digit is 10 minus
            // (3*t1 + t2) mod 10, with 10 becoming 0. For '690123456789': t2 = 26, t1 = 34, 128
            // mod 10 = 8, giving '6901234567892'. Longer input is not trimmed, and a non-digit
            // throws.
            string offerToCalcCheckCode = orderNo.PadRight(12, '0');
            int t1 = 0;
            int t2 = 0;
            for (int i = 0; i < offerToCalcCheckCode.Length; i++)
            {
                if (i % 2 == 0)
                {
                    t2 = t2 + Convert.ToInt32(offerToCalcCheckCode[i].ToString());
                }
                else
                {
                    t1 = t1 + Convert.ToInt32(offerToCalcCheckCode[i].ToString());
                }
            }
            int allSum = 3 * t1 + t2;
            int checkCode = 10 - allSum % 10;
            if (checkCode == 10)
            {
                checkCode = 0;
            }
            return offerToCalcCheckCode + checkCode.ToString();
        }

        /// <summary>
        /// Receipt and takeout sample. It parses 'preview_' plus the type from the cache, then
        /// overlays address, logo, QR code target, phone, shop and cashier from the cached login,
        /// using a bundled image when no logo is set. It converts the data with ReceiptDataTrans at
        /// the paper width and places it on the sorted models.
        /// </summary>
        private List<PrintInfo> ReceiptPrintTest(string orderType, string printTemplatType)
        {
            ReceiptPrintData order = JsonConvert.DeserializeObject<ReceiptPrintData>(CacheData.getItem("preview_" + printTemplatType));
            var loginInfo = CacheData.getItem("cache_login");
            if (!string.IsNullOrEmpty(loginInfo))
            {
                LoginInfo lg = JsonConvert.DeserializeObject<LoginInfo>(loginInfo);
                if (string.IsNullOrEmpty(lg.receiptLogo))
                {
                    lg.receiptLogo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "html", "exec", "images", "fzg1.png");
                }
                order.address = lg.address;
                order.receiptLogo = lg.receiptLogo;
                order.qrcodeUrl = lg.receiptAdUrl;
                if (!string.IsNullOrEmpty(lg.cashierName))
                {
                    order.cashierId = lg.cashierName;
                }
                order.phone = lg.phone;
                order.shopName = lg.shopName;
            }
            var printData = new PrintModelService().ReceiptDataTrans(order, papeWidth, curModels, "");
            // Empty detail-list children are cleared after the conversion and before placement,
            // matching what save stores.
            foreach (var item in curModels)
            {
                if (item.Id == "detailList" && item.SubModels != null && item.SubModels.Count > 0 && string.IsNullOrEmpty(item.SubModels[0].ShowTxt))
                {
                    item.SubModels = new List<PrintModel>();
                }
            }
            curModels.Sort((a, b) =>
            {
                int c = a.TabIndex - b.TabIndex;
                if (c == 0)
                {
                    return a.Y - b.Y;
                }
                return c;
            });
            List<PrintInfo> orderPrintInfo = new PrintModelService().ImplantationData(curModels, printData);
            return orderPrintInfo;
        }

        /// <summary>
        /// Pre-settlement sample: the receipt path without the default logo and with a fixed
        /// payment link.
        /// </summary>
        private List<PrintInfo> MealReceiptPrintTest()
        {
            ReceiptPrintData order = JsonConvert.DeserializeObject<ReceiptPrintData>(CacheData.getItem("preview_" + printTemplatType));
            var loginInfo = CacheData.getItem("cache_login");
            if (!string.IsNullOrEmpty(loginInfo))
            {
                LoginInfo lg = JsonConvert.DeserializeObject<LoginInfo>(loginInfo);
                order.address = lg.address;
                order.receiptLogo = lg.receiptLogo;
                if (!string.IsNullOrEmpty(lg.cashierName))
                {
                    order.cashierId = lg.cashierName;
                }
                order.phone = lg.phone;
                order.shopName = lg.shopName;
                order.payUrl = @"https://saas.shoppay.example/heartbeat";
            }
            var printData = new PrintModelService().ReceiptDataTrans(order, papeWidth, curModels, "");
            foreach (var item in curModels)
            {
                if (item.Id == "detailList" && item.SubModels != null && item.SubModels.Count > 0 && string.IsNullOrEmpty(item.SubModels[0].ShowTxt))
                {
                    item.SubModels = new List<PrintModel>();
                }
            }
            curModels.Sort((a, b) =>
            {
                int c = a.TabIndex - b.TabIndex;
                if (c == 0)
                {
                    return a.Y - b.Y;
                }
                return c;
            });
            List<PrintInfo> orderPrintInfo = new PrintModelService().ImplantationData(curModels, printData);
            return orderPrintInfo;
        }

        /// <summary>
        /// Price tag sample with fixed values. The barcode alternates between a 13-digit and a
        /// 7-digit value by the parity of the current millisecond count (Ticks / 10000), so
        /// repeated tests show both lengths.
        /// </summary>
        private List<PrintInfo> PricePrintTest()
        {
            PricePrintData printData = new PricePrintData
            {
                shopName = AppConfig.Config.zh("门店名称XXX"),
                barCode = DateTime.Now.Ticks / 10000 % 2 == 0 ? "6901234567892" : "1234567",
                goodsName = AppConfig.Config.zh("价签打印测试商品"),
                goodsPrice = "18.88",
                goodsUnit = AppConfig.Config.zh("件"),
                goodsSpec = AppConfig.Config.zh("大")
            };

            foreach (var item in curModels)
            {
                if (item.Id == "detailList" && item.SubModels != null && item.SubModels.Count > 0 && string.IsNullOrEmpty(item.SubModels[0].ShowTxt))
                {
                    item.SubModels = new List<PrintModel>();
                }
            }
            curModels.Sort((a, b) =>
            {
                int c = a.TabIndex - b.TabIndex;
                if (c == 0)
                {
                    return a.Y - b.Y;
                }
                return c;
            });
            List<PrintInfo> orderPrintInfo = new PrintModelService().ImplantationData(curModels, printData);
            return orderPrintInfo;
        }

        /// <summary>
        /// Pre-packaged sample with fixed values plus today's date and time; it skips the DataTrans
        /// step, and the data object goes straight to ImplantationData.
        /// </summary>
        private List<PrintInfo> PkgPrintTest()
        {
            PkgGoodsPrintData printData = new PkgGoodsPrintData
            {
                shopName = AppConfig.Config.zh("门店名称XXX"),
                barCode = "6901234567892",
                goodsName = AppConfig.Config.zh("预包装测试商品"),
                goodsPrice = "9.9",
                goodsNumber = "2",
                goodsTotalPrice = "199.88",
                priceUnit = AppConfig.Config.zh("元/KG"),
                weighterUnit = "KG",
                nowDate = DateTime.Now.ToString("yyyy.MM.dd"),
                nowTime = DateTime.Now.ToString("HH.mm"),
                specPrintCount = "1",
                specSaveDaysNumber = "3"
            };
            foreach (var item in curModels)
            {
                if (item.Id == "detailList" && item.SubModels != null && item.SubModels.Count > 0 && string.IsNullOrEmpty(item.SubModels[0].ShowTxt))
                {
                    item.SubModels = new List<PrintModel>();
                }
            }
            curModels.Sort((a, b) =>
            {
                int c = a.TabIndex - b.TabIndex;
                if (c == 0)
                {
                    return a.Y - b.Y;
                }
                return c;
            });
            List<PrintInfo> orderPrintInfo = new PrintModelService().ImplantationData(curModels, printData);
            return orderPrintInfo;
        }
        /// <summary>
        /// Mark label sample with fixed values and the current time formatted yyMMdd - HH:mm.
        /// </summary>
        private List<PrintInfo> MarkPrintTest()
        {
            MarkGoodsPrintData printData = new MarkGoodsPrintData
            {
                shopName = AppConfig.Config.zh("小满奶茶店"),
                goodsName = AppConfig.Config.zh("啵啵多肉瓜瓜"),
                orderNo = "88888888",
                mealCode = "#5031",
                index = "01/02",
                time = DateTime.Now.ToString("yyMMdd - HH:mm"),
                cashierDisPrice = "23",
                goodsPrice = "25",
                goodsMemberPrice = "22",
                goodsSpec = AppConfig.Config.zh("大杯"),
                goodsAttr = AppConfig.Config.zh("布丁，果冻，椰果，西米露"),
                orderSrc = AppConfig.Config.zh("小满外卖"),
                phone = "13800001234",
                memberName = "VIP888",
                remark = AppConfig.Config.zh("每天一小杯，开心一整天"),
                reserveDesc = AppConfig.Config.zh("预订"),
                formulaSpec = "N200，T2，B400",
            };

            foreach (var item in curModels)
            {
                if (item.Id == "detailList" && item.SubModels != null && item.SubModels.Count > 0 && string.IsNullOrEmpty(item.SubModels[0].ShowTxt))
                {
                    item.SubModels = new List<PrintModel>();
                }
            }
            curModels.Sort((a, b) =>
            {
                int c = a.TabIndex - b.TabIndex;
                if (c == 0)
                {
                    return a.Y - b.Y;
                }
                return c;
            });
            List<PrintInfo> orderPrintInfo = new PrintModelService().ImplantationData(curModels, printData);
            return orderPrintInfo;
        }


        /// <summary>
        /// Shift-handover sample with fixed totals and fixed payment, discount and recharge lists;
        /// the cashier and shop come from the cached login when present.
        /// </summary>
        private List<PrintInfo> LogOutPrintTest()
        {
            LogoutPrintData order = new LogoutPrintData();
            order.shopName = AppConfig.Config.zh("门店名称XXX");
            order.cashierId = AppConfig.Config.zh("张三");
            order.loginTimeStr = "2021-03-05 08:30:00";
            order.logoutTimeStr = "2021-03-05 21:30:00";
            order.totalOrderDisAmt = "80000";
            order.totalYhAmt = "1000";
            order.totalAmt = "79000";
            order.totalCount = "1500";
            order.avgAmt = "55";
            order.paylst = new PayTypeInfo[] {
                new PayTypeInfo() { name=AppConfig.Config.zh("小满收款"), count="10",amt="1433.20" },
                new PayTypeInfo() { name=AppConfig.Config.zh("现金支付"), count="9",amt="998" },
                new PayTypeInfo() { name=AppConfig.Config.zh("会员卡"), count="8", amt="888" },
            };
            order.disList = new LogoutDisPrintInfo[] {
               new LogoutDisPrintInfo(){ name=AppConfig.Config.zh("新店开业75折"),val="1605.12"},
               new LogoutDisPrintInfo(){ name=AppConfig.Config.zh("订单自定义折扣"),val="1000.12"},
               new LogoutDisPrintInfo(){ name=AppConfig.Config.zh("会员日优惠"),val="998"},
            };
            order.rechargeTotalAmt = "20000";
            order.rechargeTotalCount = "40";
            order.rechargeStatisList = new RechargeStatis[] {
               new RechargeStatis(){ payName=AppConfig.Config.zh("小满收款"),totalCount="100",totalAmt="15000"},
               new RechargeStatis(){ payName=AppConfig.Config.zh("现金支付"),totalCount="50",totalAmt="5000"}
            };
            order.refundCount = "2";
            order.refundAmt = "500";
            order.giftTotalAmt = "1000";
            order.grossProfit = "200";
            var loginInfo = CacheData.getItem("cache_login");
            if (!string.IsNullOrEmpty(loginInfo))
            {
                LoginInfo lg = JsonConvert.DeserializeObject<LoginInfo>(loginInfo);
                if (!string.IsNullOrEmpty(lg.cashierName))
                {
                    order.cashierId = lg.cashierName;
                }
                order.shopName = lg.shopName;
            }
            var printData = new PrintModelService().LogoutDataTrans(order, papeWidth, curModels);
            foreach (var item in curModels)
            {
                // The paylst model's children are cleared after LogoutDataTrans and before
                // placement.
                if (item.Id == "paylst" )
                {
                    item.SubModels = new List<PrintModel>();
                    break;
                }
            }
            curModels.Sort((a, b) =>
            {
                int c = a.TabIndex - b.TabIndex;
                if (c == 0)
                {
                    return a.Y - b.Y;
                }
                return c;
            });
            List<PrintInfo> orderPrintInfo = new PrintModelService().ImplantationData(curModels, printData);
            return orderPrintInfo;
        }

        /// <summary>
        /// Customer and order-detail sample from 'preview_11'. The conversion uses the default
        /// customer layout for the width (80 for Customer80 and GoodsDetail80, else 58) rather than
        /// the edited models, while placement uses curModels.
        /// </summary>
        private List<PrintInfo> CustomerPrintTest()
        {
            KitChenPrintData order = JsonConvert.DeserializeObject<KitChenPrintData>(CacheData.getItem("preview_11"));
            var loginInfo = CacheData.getItem("cache_login");
            if (!string.IsNullOrEmpty(loginInfo))
            {
                LoginInfo lg = JsonConvert.DeserializeObject<LoginInfo>(loginInfo);
                order.shopName = lg.shopName;
            }
            List<PrintModel> ms = JsonConvert.DeserializeObject<PrintModel[]>(CacheData.GetModelJSON(printTemplatType == PrintTemplatType.TYPE_Customer80 || printTemplatType == PrintTemplatType.TYPE_GoodsDetail80 ? PrintTemplatType.TYPE_Customer80 : PrintTemplatType.TYPE_Customer58, "")).ToList();
            var printData = new PrintModelService().CustomerDataTrans(order, printTemplatType == PrintTemplatType.TYPE_GoodsDetail80 || printTemplatType == PrintTemplatType.TYPE_Customer80 ? 80 : 58, ms);
            curModels.Sort((a, b) =>
            {
                int c = a.TabIndex - b.TabIndex;
                if (c == 0)
                {
                    return a.Y - b.Y;
                }
                return c;
            });
            List<PrintInfo> orderPrintInfo = new PrintModelService().ImplantationData(curModels, printData);
            return orderPrintInfo;
        }

        /// <summary>
        /// Deposit sample from 'preview_18', which goes to ImplantationData without a conversion
        /// step.
        /// </summary>
        private List<PrintInfo> DepositPrintTest()
        {
            MealOpenTableDataEx order = JsonConvert.DeserializeObject<MealOpenTableDataEx>(CacheData.getItem("preview_18"));
            var loginInfo = CacheData.getItem("cache_login");
            if (!string.IsNullOrEmpty(loginInfo))
            {
                LoginInfo lg = JsonConvert.DeserializeObject<LoginInfo>(loginInfo);
                if (!string.IsNullOrEmpty(lg.cashierName))
                {
                    order.cashierId = lg.cashierName;
                }
                order.shopName = lg.shopName;
            }
            curModels.Sort((a, b) =>
            {
                int c = a.TabIndex - b.TabIndex;
                if (c == 0)
                {
                    return a.Y - b.Y;
                }
                return c;
            });
            return new PrintModelService().ImplantationData(curModels, order);
        }

        /// <summary>
        /// Dish-complete sample from 'preview_22', converted at 80 or 58 mm by
        /// DishComplateDataTrans.
        /// </summary>
        private List<PrintInfo> KitChenGoodsComplatePrintTest()
        {
            KitChenGoodsComplatePrintData order = JsonConvert.DeserializeObject<KitChenGoodsComplatePrintData>(CacheData.getItem("preview_22"));
            var loginInfo = CacheData.getItem("cache_login");
            if (!string.IsNullOrEmpty(loginInfo))
            {
                LoginInfo lg = JsonConvert.DeserializeObject<LoginInfo>(loginInfo);
                order.shopName = lg.shopName;
            }
            var printData = new PrintModelService().DishComplateDataTrans(order, printTemplatType == PrintTemplatType.TYPE_DishComplate80 ? 80 : 58, curModels);
            curModels.Sort((a, b) =>
            {
                int c = a.TabIndex - b.TabIndex;
                if (c == 0)
                {
                    return a.Y - b.Y;
                }
                return c;
            });
            List<PrintInfo> orderPrintInfo = new PrintModelService().ImplantationData(curModels, printData);
            return orderPrintInfo;
        }

        /// <summary>
        /// Invoice sample from 'preview_24', converted at 80 or 58 mm by DrawInvoicePrintDataTrans.
        /// </summary>
        private List<PrintInfo> DrawInvoicePrintTest()
        {
            DrawInvoicePrintData order = JsonConvert.DeserializeObject<DrawInvoicePrintData>(CacheData.getItem("preview_24"));
            var loginInfo = CacheData.getItem("cache_login");
            if (!string.IsNullOrEmpty(loginInfo))
            {
                LoginInfo lg = JsonConvert.DeserializeObject<LoginInfo>(loginInfo);
                order.shopName = lg.shopName;
            }
            var printData = new PrintModelService().DrawInvoicePrintDataTrans(order, printTemplatType == PrintTemplatType.TYPE_DrawInvoice80 ? 80 : 58, curModels);
            curModels.Sort((a, b) =>
            {
                int c = a.TabIndex - b.TabIndex;
                if (c == 0)
                {
                    return a.Y - b.Y;
                }
                return c;
            });
            List<PrintInfo> orderPrintInfo = new PrintModelService().ImplantationData(curModels, printData);
            return orderPrintInfo;
        }


        /// <summary>
        /// Reset blanks the cached layout JSON key for the type, clears all three panels and reruns
        /// OnLoad(null), which reloads from the cache instead of the stored template. Unsaved edits
        /// are discarded.
        /// </summary>
        private void btn_ReSet_Click(object sender, EventArgs e)
        {
            switch (printTemplatType)
            {
                case PrintTemplatType.TYPE_Receipt80:
                    CacheData.setItem("printModelJSON_Receipt80", "");
                    break;
                case PrintTemplatType.TYPE_Receipt58:
                    CacheData.setItem("printModelJSON_Receipt58", "");
                    break;
                case PrintTemplatType.TYPE_PriceModel:
                    // For price templates the key to blank is itself stored in the cached
                    // 'priceModelName' entry.
                    CacheData.setItem(CacheData.getItem("priceModelName"), "");
                    break;
                case PrintTemplatType.TYPE_PkgGoodsPrint:
                    CacheData.setItem("printModelJSON_Pkg", "");
                    break;
                case PrintTemplatType.TYPE_MarkPrint:
                    CacheData.setItem("printModelJSON_Mark", "");
                    break;
                case PrintTemplatType.TYPE_MealReceipt80:
                    CacheData.setItem("printModelJSON_MealReceipt80", "");
                    break;
                case PrintTemplatType.TYPE_MealReceipt58:
                    CacheData.setItem("printModelJSON_MealReceipt58", "");
                    break;
                case PrintTemplatType.TYPE_Logout80:
                    CacheData.setItem("printModelJSON_Logout80", "");
                    break;
                case PrintTemplatType.TYPE_Logout58:
                    CacheData.setItem("printModelJSON_Logout58", "");
                    break;
                case PrintTemplatType.TYPE_MealKitchen:
                    CacheData.setItem("printModelJSON_MealKitchen", "");
                    break;
                case PrintTemplatType.TYPE_Customer80:
                    CacheData.setItem("printModelJSON_Customer80", "");
                    break;
                case PrintTemplatType.TYPE_Customer58:
                    CacheData.setItem("printModelJSON_Customer58", "");
                    break;
                case PrintTemplatType.TYPE_GoodsDetail80:
                    CacheData.setItem("printModelJSON_GoodsDetail80", "");
                    break;
                case PrintTemplatType.TYPE_GoodsDetail58:
                    CacheData.setItem("printModelJSON_GoodsDetail58", "");
                    break;
                case PrintTemplatType.TYPE_MealKitchen05:
                    CacheData.setItem("printModelJSON_MealKitchen05", "");
                    break;
                case PrintTemplatType.TYPE_Logout80_V4:
                    CacheData.setItem("printModelJSON_Logout80_V4", "");
                    break;
                case PrintTemplatType.TYPE_Logout58_V4:
                    CacheData.setItem("printModelJSON_Logout58_V4", "");
                    break;
                case PrintTemplatType.TYPE_Deposit80:
                    CacheData.setItem("printModelJSON_Deposit80", "");
                    break;
                case PrintTemplatType.TYPE_Deposit58:
                    CacheData.setItem("printModelJSON_Deposit58", "");
                    break;
                case PrintTemplatType.TYPE_Takeout58:
                    CacheData.setItem("printModelJSON_Takeout58", "");
                    break;
                case PrintTemplatType.TYPE_Takeout80:
                    CacheData.setItem("printModelJSON_Takeout80", "");
                    break;
                case PrintTemplatType.TYPE_DishComplate58:
                    CacheData.setItem("printModelJSON_DishComplate58", "");
                    break;
                case PrintTemplatType.TYPE_DishComplate80:
                    CacheData.setItem("printModelJSON_DishComplate80", "");
                    break;
                case PrintTemplatType.TYPE_DrawInvoice58:
                    CacheData.setItem("printModelJSON_DrawInvoice58", "");
                    break;
                case PrintTemplatType.TYPE_DrawInvoice80:
                    CacheData.setItem("printModelJSON_DrawInvoice80", "");
                    break;
                case PrintTemplatType.TYPE_Scheduled58:
                    CacheData.setItem("printModelJSON_Scheduled58", "");
                    break;
                case PrintTemplatType.TYPE_Scheduled80:
                    CacheData.setItem("printModelJSON_Scheduled80", "");
                    break;
            }
            // The panels are cleared here because OnLoad only adds controls.
            pnl_Model_Unit_Top.Controls.Clear();
            pnl_Model_Unit_Unit.Controls.Clear();
            pnl_Model.Controls.Clear();
            OnLoad(null);
        }

        /// <summary>
        /// Set by OnLoad(null). From then on GetPrinterName loads layouts from cached JSON even
        /// when a template id was given.
        /// </summary>
        bool isReset = false;

        /// <summary>
        /// Exports curModels as UTF-8 JSON to a .pt file, starting in the folder
        /// PrintTemplateManager gives for args[0] and creating that folder if needed. The same
        /// cleanup as save runs on curModels before writing, so it also changes the open layout.
        /// </summary>
        private void btn_Export_Click(object sender, EventArgs e)
        {
            //本地路径
            string path = PrintTemplateManager.GetInitialDirectory(args[0]);
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            SaveFileDialog sfd = new SaveFileDialog();
            //设置文件类型 
            sfd.Title = AppConfig.Config.zh("请选择导出路径");
            sfd.Filter = AppConfig.Config.zh("pt文件(*.pt)|*.pt");
            //设置默认文件类型显示顺序 
            sfd.FilterIndex = 1;
            string fileName = "";
            // args[0] picks the suggested file name; types not listed get a generic one.
            switch (args[0])
            {
                case PrintTemplatType.TYPE_Receipt80:
                    fileName = AppConfig.Config.zh("80小票模板");
                    break;
                case PrintTemplatType.TYPE_Receipt58:
                    fileName = AppConfig.Config.zh("58小票模板");
                    break;
                case PrintTemplatType.TYPE_PriceModel:
                    fileName = AppConfig.Config.zh("价签模板");
                    break;
                case PrintTemplatType.TYPE_PkgGoodsPrint:
                    fileName = AppConfig.Config.zh("预包装模板");
                    break;
                case PrintTemplatType.TYPE_MarkPrint:
                    fileName = AppConfig.Config.zh("标签模板");
                    break;
                case PrintTemplatType.TYPE_MealReceipt80:
                    fileName = AppConfig.Config.zh("80预结单模板");
                    break;
                case PrintTemplatType.TYPE_MealReceipt58:
                    fileName = AppConfig.Config.zh("58预结单模板");
                    break;
                case PrintTemplatType.TYPE_Logout80:
                    fileName = AppConfig.Config.zh("80交班单模板");
                    break;
                case PrintTemplatType.TYPE_Logout58:
                    fileName = AppConfig.Config.zh("58交班单模板");
                    break;
                case PrintTemplatType.TYPE_Customer80:
                    fileName = AppConfig.Config.zh("80客单模板");
                    break;
                case PrintTemplatType.TYPE_Customer58:
                    fileName = AppConfig.Config.zh("58客单模板");
                    break;
                case PrintTemplatType.TYPE_GoodsDetail80:
                    fileName = AppConfig.Config.zh("80点菜整单模板");
                    break;
                case PrintTemplatType.TYPE_GoodsDetail58:
                    fileName = AppConfig.Config.zh("58点菜整单模板");
                    break;
                default:
                    fileName = AppConfig.Config.zh("打印模板");
                    break;
            }
            sfd.FileName = fileName;
            sfd.DefaultExt = "pt";
            sfd.AddExtension = true;
            sfd.InitialDirectory = path;
            sfd.RestoreDirectory = true;

            if (sfd.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            for (int i = 0; i < curModels.Count; i++)
            {
                if (curModels[i].Id == "detailList" && curModels[i].SubModels != null && curModels[i].SubModels.Count > 0 && string.IsNullOrEmpty(curModels[i].SubModels[0].ShowTxt))
                {
                    curModels[i].SubModels = new List<PrintModel>();
                }
                //图片不是自定义时，context清空
                if (curModels[i].UnEdit || !curModels[i].IsImage)
                {
                    curModels[i].Context = "";
                }
            }
            try
            {
                var json = JsonConvert.SerializeObject(curModels);
                // Delete followed by append overwrites an existing file, and both calls sit in the
                // try, so IO errors end in a message.
                File.Delete(sfd.FileName);
                File.AppendAllText(sfd.FileName, json, Encoding.UTF8);
                MessageBox.Show(AppConfig.Config.zh("导出成功"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(AppConfig.Config.zh("操作失败：") + ex.Message);
            }
        }

        /// <summary>
        /// Import starts its dialog in the same per-type folder, creating it if needed.
        /// </summary>
        private void btn_Import_Click(object sender, EventArgs e)
        {
            //本地路径
            string path = PrintTemplateManager.GetInitialDirectory(args[0]);
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            ImportFromLocal(path);
        }

        /// <summary>
        /// Replaces printModels with the file's JSON and rebuilds the unit tabs, rows and canvas
        /// from scratch, then applies the save-time cleanup to curModels. A read or parse error is
        /// shown in a message and leaves printModels unchanged.
        /// </summary>
        private void ImportFromLocal(string InitialDirectory)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = AppConfig.Config.zh("pt文件(*.pt)|*.pt");
            ofd.InitialDirectory = InitialDirectory;
            ofd.RestoreDirectory = true;
            if (ofd.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            try
            {
                var json = File.ReadAllText(ofd.FileName, Encoding.UTF8);
                printModels = JsonConvert.DeserializeObject<PrintModel[]>(json);
                pnl_Model_Unit_Top.Controls.Clear();
                pnl_Model_Unit_Unit.Controls.Clear();
                pnl_Model.Controls.Clear();

                LoadUnitAndFisrtModels();
                LoadPapeControls();
                //图片不是自定义时，context清空
                for (int i = 0; i < curModels.Count; i++)
                {
                    if (curModels[i].Id == "detailList" && curModels[i].SubModels != null && curModels[i].SubModels.Count > 0 && string.IsNullOrEmpty(curModels[i].SubModels[0].ShowTxt))
                    {
                        curModels[i].SubModels = new List<PrintModel>();
                    }
                    if (curModels[i].UnEdit || !curModels[i].IsImage)
                    {
                        curModels[i].Context = "";
                    }
                }
                MessageBox.Show(AppConfig.Config.zh("导入成功"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(AppConfig.Config.zh("导入失败：") + ex.Message);
            }
        }

        #endregion

        #region 窗体设计

        private IContainer components = null;

        /// <summary>
        /// Releases the designer components, then the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a title bar, a left column with unit tabs, the row list and the edit
        /// panel, the grey canvas area on the right, and a bottom bar of buttons. Every button and
        /// combo handler is wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_PrintUnit = new System.Windows.Forms.Button();
            this.pnl_Model_Unit_Top = new System.Windows.Forms.Panel();
            this.btn_Ctrl_Show_WidthAdd = new System.Windows.Forms.Button();
            this.pnl_Model_Unit_Unit = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pnl_Model_Unit_Ctrl = new System.Windows.Forms.Panel();
            this.lab_fontsize_tips = new System.Windows.Forms.Label();
            this.comBox_Ctrl_FontBold = new System.Windows.Forms.ComboBox();
            this.lab_Ctrl_FontBold = new System.Windows.Forms.Label();
            this.comBox_Ctrl_DoubleHeight = new System.Windows.Forms.ComboBox();
            this.btn_Ctrl_Show_HeightAdd = new System.Windows.Forms.Button();
            this.btn_Ctrl_Show_HeightMins = new System.Windows.Forms.Button();
            this.lab_Ctrl_Show_HeightValue = new System.Windows.Forms.Label();
            this.lab_Ctrl_Show_Height = new System.Windows.Forms.Label();
            this.btn_Ctrl_Show_WidthMins = new System.Windows.Forms.Button();
            this.lab_Ctrl_Show_TopPointValue = new System.Windows.Forms.Label();
            this.lab_Ctrl_Show_TopPoint = new System.Windows.Forms.Label();
            this.lab_Ctrl_Show_LeftPointValue = new System.Windows.Forms.Label();
            this.lab_Ctrl_Show_LeftPoint = new System.Windows.Forms.Label();
            this.comBox_Ctrl_FontSize = new System.Windows.Forms.ComboBox();
            this.lab_Ctrl_Show_FontSize = new System.Windows.Forms.Label();
            this.btn_Ctrl_Show_Algin_Center = new System.Windows.Forms.Button();
            this.btn_Ctrl_Show_Algin_Left = new System.Windows.Forms.Button();
            this.btn_Ctrl_Show_Algin_Right = new System.Windows.Forms.Button();
            this.lab_Ctrl_Show_Algin = new System.Windows.Forms.Label();
            this.lab_Ctrl_Show_WidthValue = new System.Windows.Forms.Label();
            this.lab_Ctrl_Show_Width = new System.Windows.Forms.Label();
            this.btn_Ctrl_Down = new System.Windows.Forms.Button();
            this.btn_Ctrl_Up = new System.Windows.Forms.Button();
            this.btn_Ctrl_Left = new System.Windows.Forms.Button();
            this.btn_Ctrl_Right = new System.Windows.Forms.Button();
            this.lab_Ctrl_DoubleHeight = new System.Windows.Forms.Label();
            this.pnl_Model_Unit_Main = new System.Windows.Forms.Panel();
            this.pnl_Model = new System.Windows.Forms.Panel();
            this.pnl_Model_Back = new System.Windows.Forms.Panel();
            this.pnl_BackGround = new System.Windows.Forms.Panel();
            this.pnl_title = new System.Windows.Forms.Panel();
            this.lab_close = new System.Windows.Forms.Label();
            this.lab_title = new System.Windows.Forms.Label();
            this.lab_line2 = new System.Windows.Forms.Label();
            this.pnl_bottom = new System.Windows.Forms.Panel();
            this.btn_Export = new System.Windows.Forms.Button();
            this.btn_Import = new System.Windows.Forms.Button();
            this.btn_ReSet = new System.Windows.Forms.Button();
            this.ckb_hPrint = new System.Windows.Forms.CheckBox();
            this.btn_printTest = new System.Windows.Forms.Button();
            this.btn_save = new System.Windows.Forms.Button();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.lab_line1 = new System.Windows.Forms.Label();
            this.pnl_Model_Unit_Top.SuspendLayout();
            this.pnl_Model_Unit_Ctrl.SuspendLayout();
            this.pnl_Model_Unit_Main.SuspendLayout();
            this.pnl_Model_Back.SuspendLayout();
            this.pnl_BackGround.SuspendLayout();
            this.pnl_title.SuspendLayout();
            this.pnl_bottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_PrintUnit
            // 
            this.btn_PrintUnit.BackColor = System.Drawing.Color.White;
            this.btn_PrintUnit.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_PrintUnit.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_PrintUnit.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(255, 128, 0);
            this.btn_PrintUnit.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(255, 128, 0);
            this.btn_PrintUnit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_PrintUnit.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.btn_PrintUnit.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_PrintUnit.Location = new System.Drawing.Point(6, 6);
            this.btn_PrintUnit.Margin = new System.Windows.Forms.Padding(2);
            this.btn_PrintUnit.Name = "btn_PrintUnit";
            this.btn_PrintUnit.Size = new System.Drawing.Size(113, 40);
            this.btn_PrintUnit.TabIndex = 4;
            this.btn_PrintUnit.Text = AppConfig.Config.zh("整个模板");
            this.btn_PrintUnit.UseVisualStyleBackColor = false;
            this.btn_PrintUnit.Visible = false;
            // 
            // pnl_Model_Unit_Top
            // 
            this.pnl_Model_Unit_Top.BackColor = System.Drawing.Color.White;
            this.pnl_Model_Unit_Top.Controls.Add(this.btn_PrintUnit);
            this.pnl_Model_Unit_Top.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnl_Model_Unit_Top.Location = new System.Drawing.Point(0, 0);
            this.pnl_Model_Unit_Top.Name = "pnl_Model_Unit_Top";
            this.pnl_Model_Unit_Top.Size = new System.Drawing.Size(625, 52);
            this.pnl_Model_Unit_Top.TabIndex = 0;
            // 
            // btn_Ctrl_Show_WidthAdd
            // 
            this.btn_Ctrl_Show_WidthAdd.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Show_WidthAdd.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Show_WidthAdd.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Show_WidthAdd.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_Ctrl_Show_WidthAdd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Show_WidthAdd.Font = new System.Drawing.Font(AppConfig.Config.zh("宋体"), 14F);
            this.btn_Ctrl_Show_WidthAdd.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_Ctrl_Show_WidthAdd.Location = new System.Drawing.Point(457, 52);
            this.btn_Ctrl_Show_WidthAdd.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Show_WidthAdd.Name = "btn_Ctrl_Show_WidthAdd";
            this.btn_Ctrl_Show_WidthAdd.Size = new System.Drawing.Size(64, 29);
            this.btn_Ctrl_Show_WidthAdd.TabIndex = 23;
            this.btn_Ctrl_Show_WidthAdd.Text = "+";
            this.btn_Ctrl_Show_WidthAdd.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Show_WidthAdd.Click += new System.EventHandler(this.btn_Ctrl_Show_WidthAdd_Click);
            // 
            // pnl_Model_Unit_Unit
            // 
            this.pnl_Model_Unit_Unit.AutoScroll = true;
            this.pnl_Model_Unit_Unit.BackColor = System.Drawing.Color.White;
            this.pnl_Model_Unit_Unit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Model_Unit_Unit.Location = new System.Drawing.Point(0, 53);
            this.pnl_Model_Unit_Unit.Name = "pnl_Model_Unit_Unit";
            this.pnl_Model_Unit_Unit.Padding = new System.Windows.Forms.Padding(2);
            this.pnl_Model_Unit_Unit.Size = new System.Drawing.Size(625, 389);
            this.pnl_Model_Unit_Unit.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.FromArgb(222, 222, 222);
            this.label2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label2.Location = new System.Drawing.Point(0, 442);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(625, 1);
            this.label2.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.FromArgb(222, 222, 222);
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Location = new System.Drawing.Point(0, 52);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(625, 1);
            this.label1.TabIndex = 2;
            // 
            // pnl_Model_Unit_Ctrl
            // 
            this.pnl_Model_Unit_Ctrl.BackColor = System.Drawing.Color.White;
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.lab_fontsize_tips);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.comBox_Ctrl_FontBold);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.lab_Ctrl_FontBold);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.comBox_Ctrl_DoubleHeight);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.btn_Ctrl_Show_HeightAdd);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.btn_Ctrl_Show_HeightMins);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.lab_Ctrl_Show_HeightValue);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.lab_Ctrl_Show_Height);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.btn_Ctrl_Show_WidthAdd);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.btn_Ctrl_Show_WidthMins);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.lab_Ctrl_Show_TopPointValue);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.lab_Ctrl_Show_TopPoint);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.lab_Ctrl_Show_LeftPointValue);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.lab_Ctrl_Show_LeftPoint);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.comBox_Ctrl_FontSize);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.lab_Ctrl_Show_FontSize);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.btn_Ctrl_Show_Algin_Center);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.btn_Ctrl_Show_Algin_Left);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.btn_Ctrl_Show_Algin_Right);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.lab_Ctrl_Show_Algin);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.lab_Ctrl_Show_WidthValue);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.lab_Ctrl_Show_Width);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.btn_Ctrl_Down);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.btn_Ctrl_Up);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.btn_Ctrl_Left);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.btn_Ctrl_Right);
            this.pnl_Model_Unit_Ctrl.Controls.Add(this.lab_Ctrl_DoubleHeight);
            this.pnl_Model_Unit_Ctrl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnl_Model_Unit_Ctrl.Location = new System.Drawing.Point(0, 443);
            this.pnl_Model_Unit_Ctrl.Name = "pnl_Model_Unit_Ctrl";
            this.pnl_Model_Unit_Ctrl.Size = new System.Drawing.Size(625, 189);
            this.pnl_Model_Unit_Ctrl.TabIndex = 1;
            // 
            // lab_fontsize_tips
            // 
            this.lab_fontsize_tips.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 11F);
            this.lab_fontsize_tips.ForeColor = System.Drawing.Color.OrangeRed;
            this.lab_fontsize_tips.Location = new System.Drawing.Point(295, 165);
            this.lab_fontsize_tips.Name = "lab_fontsize_tips";
            this.lab_fontsize_tips.Size = new System.Drawing.Size(296, 23);
            this.lab_fontsize_tips.TabIndex = 32;
            this.lab_fontsize_tips.Text = AppConfig.Config.zh("提示：IP打印时仅支持8、16、24号字");
            this.lab_fontsize_tips.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lab_fontsize_tips.Visible = false;
            // 
            // comBox_Ctrl_FontBold
            // 
            this.comBox_Ctrl_FontBold.Cursor = System.Windows.Forms.Cursors.Hand;
            this.comBox_Ctrl_FontBold.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comBox_Ctrl_FontBold.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.comBox_Ctrl_FontBold.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.comBox_Ctrl_FontBold.FormattingEnabled = true;
            this.comBox_Ctrl_FontBold.ItemHeight = 21;
            this.comBox_Ctrl_FontBold.Items.AddRange(new object[] {
            AppConfig.Config.zh("否"),
            AppConfig.Config.zh("是")});
            this.comBox_Ctrl_FontBold.Location = new System.Drawing.Point(527, 133);
            this.comBox_Ctrl_FontBold.Name = "comBox_Ctrl_FontBold";
            this.comBox_Ctrl_FontBold.Size = new System.Drawing.Size(64, 29);
            this.comBox_Ctrl_FontBold.TabIndex = 30;
            this.comBox_Ctrl_FontBold.Visible = false;
            this.comBox_Ctrl_FontBold.SelectedIndexChanged += new System.EventHandler(this.comBox_Ctrl_FontBold_SelectedIndexChanged);
            // 
            // lab_Ctrl_FontBold
            // 
            this.lab_Ctrl_FontBold.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.lab_Ctrl_FontBold.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_Ctrl_FontBold.Location = new System.Drawing.Point(462, 135);
            this.lab_Ctrl_FontBold.Name = "lab_Ctrl_FontBold";
            this.lab_Ctrl_FontBold.Size = new System.Drawing.Size(74, 23);
            this.lab_Ctrl_FontBold.TabIndex = 31;
            this.lab_Ctrl_FontBold.Text = AppConfig.Config.zh("加粗：");
            this.lab_Ctrl_FontBold.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lab_Ctrl_FontBold.Visible = false;
            // 
            // comBox_Ctrl_DoubleHeight
            // 
            this.comBox_Ctrl_DoubleHeight.Cursor = System.Windows.Forms.Cursors.Hand;
            this.comBox_Ctrl_DoubleHeight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comBox_Ctrl_DoubleHeight.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.comBox_Ctrl_DoubleHeight.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.comBox_Ctrl_DoubleHeight.FormattingEnabled = true;
            this.comBox_Ctrl_DoubleHeight.ItemHeight = 21;
            this.comBox_Ctrl_DoubleHeight.Items.AddRange(new object[] {
            AppConfig.Config.zh("否"),
            AppConfig.Config.zh("是")});
            this.comBox_Ctrl_DoubleHeight.Location = new System.Drawing.Point(527, 133);
            this.comBox_Ctrl_DoubleHeight.Name = "comBox_Ctrl_DoubleHeight";
            this.comBox_Ctrl_DoubleHeight.Size = new System.Drawing.Size(64, 29);
            this.comBox_Ctrl_DoubleHeight.TabIndex = 28;
            this.comBox_Ctrl_DoubleHeight.SelectedIndexChanged += new System.EventHandler(this.comBox_Ctrl_DoubleHeight_SelectedIndexChanged);
            // 
            // btn_Ctrl_Show_HeightAdd
            // 
            this.btn_Ctrl_Show_HeightAdd.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Show_HeightAdd.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Show_HeightAdd.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Show_HeightAdd.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_Ctrl_Show_HeightAdd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Show_HeightAdd.Font = new System.Drawing.Font(AppConfig.Config.zh("宋体"), 14F);
            this.btn_Ctrl_Show_HeightAdd.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_Ctrl_Show_HeightAdd.Location = new System.Drawing.Point(457, 92);
            this.btn_Ctrl_Show_HeightAdd.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Show_HeightAdd.Name = "btn_Ctrl_Show_HeightAdd";
            this.btn_Ctrl_Show_HeightAdd.Size = new System.Drawing.Size(64, 29);
            this.btn_Ctrl_Show_HeightAdd.TabIndex = 27;
            this.btn_Ctrl_Show_HeightAdd.Text = "+";
            this.btn_Ctrl_Show_HeightAdd.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Show_HeightAdd.Visible = false;
            this.btn_Ctrl_Show_HeightAdd.Click += new System.EventHandler(this.btn_Ctrl_Show_HeightAdd_Click);
            // 
            // btn_Ctrl_Show_HeightMins
            // 
            this.btn_Ctrl_Show_HeightMins.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Show_HeightMins.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Show_HeightMins.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Show_HeightMins.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_Ctrl_Show_HeightMins.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Show_HeightMins.Font = new System.Drawing.Font(AppConfig.Config.zh("宋体"), 14F);
            this.btn_Ctrl_Show_HeightMins.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_Ctrl_Show_HeightMins.Location = new System.Drawing.Point(527, 92);
            this.btn_Ctrl_Show_HeightMins.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Show_HeightMins.Name = "btn_Ctrl_Show_HeightMins";
            this.btn_Ctrl_Show_HeightMins.Size = new System.Drawing.Size(64, 29);
            this.btn_Ctrl_Show_HeightMins.TabIndex = 26;
            this.btn_Ctrl_Show_HeightMins.Text = "-";
            this.btn_Ctrl_Show_HeightMins.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Show_HeightMins.Visible = false;
            this.btn_Ctrl_Show_HeightMins.Click += new System.EventHandler(this.btn_Ctrl_Show_HeightMins_Click);
            // 
            // lab_Ctrl_Show_HeightValue
            // 
            this.lab_Ctrl_Show_HeightValue.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.lab_Ctrl_Show_HeightValue.Location = new System.Drawing.Point(389, 92);
            this.lab_Ctrl_Show_HeightValue.Name = "lab_Ctrl_Show_HeightValue";
            this.lab_Ctrl_Show_HeightValue.Size = new System.Drawing.Size(66, 29);
            this.lab_Ctrl_Show_HeightValue.TabIndex = 25;
            this.lab_Ctrl_Show_HeightValue.Text = "30mm";
            this.lab_Ctrl_Show_HeightValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lab_Ctrl_Show_HeightValue.Visible = false;
            // 
            // lab_Ctrl_Show_Height
            // 
            this.lab_Ctrl_Show_Height.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.lab_Ctrl_Show_Height.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_Ctrl_Show_Height.Location = new System.Drawing.Point(284, 95);
            this.lab_Ctrl_Show_Height.Name = "lab_Ctrl_Show_Height";
            this.lab_Ctrl_Show_Height.Size = new System.Drawing.Size(100, 23);
            this.lab_Ctrl_Show_Height.TabIndex = 24;
            this.lab_Ctrl_Show_Height.Text = AppConfig.Config.zh("标签高度：");
            this.lab_Ctrl_Show_Height.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lab_Ctrl_Show_Height.Visible = false;
            // 
            // btn_Ctrl_Show_WidthMins
            // 
            this.btn_Ctrl_Show_WidthMins.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Show_WidthMins.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Show_WidthMins.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Show_WidthMins.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_Ctrl_Show_WidthMins.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Show_WidthMins.Font = new System.Drawing.Font(AppConfig.Config.zh("宋体"), 14F);
            this.btn_Ctrl_Show_WidthMins.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_Ctrl_Show_WidthMins.Location = new System.Drawing.Point(527, 52);
            this.btn_Ctrl_Show_WidthMins.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Show_WidthMins.Name = "btn_Ctrl_Show_WidthMins";
            this.btn_Ctrl_Show_WidthMins.Size = new System.Drawing.Size(64, 29);
            this.btn_Ctrl_Show_WidthMins.TabIndex = 22;
            this.btn_Ctrl_Show_WidthMins.Text = "-";
            this.btn_Ctrl_Show_WidthMins.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Show_WidthMins.Click += new System.EventHandler(this.btn_Ctrl_Show_WidthMins_Click);
            // 
            // lab_Ctrl_Show_TopPointValue
            // 
            this.lab_Ctrl_Show_TopPointValue.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.lab_Ctrl_Show_TopPointValue.Location = new System.Drawing.Point(526, 12);
            this.lab_Ctrl_Show_TopPointValue.Name = "lab_Ctrl_Show_TopPointValue";
            this.lab_Ctrl_Show_TopPointValue.Size = new System.Drawing.Size(69, 29);
            this.lab_Ctrl_Show_TopPointValue.TabIndex = 21;
            this.lab_Ctrl_Show_TopPointValue.Text = "80mm";
            this.lab_Ctrl_Show_TopPointValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lab_Ctrl_Show_TopPoint
            // 
            this.lab_Ctrl_Show_TopPoint.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.lab_Ctrl_Show_TopPoint.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_Ctrl_Show_TopPoint.Location = new System.Drawing.Point(450, 15);
            this.lab_Ctrl_Show_TopPoint.Name = "lab_Ctrl_Show_TopPoint";
            this.lab_Ctrl_Show_TopPoint.Size = new System.Drawing.Size(86, 23);
            this.lab_Ctrl_Show_TopPoint.TabIndex = 20;
            this.lab_Ctrl_Show_TopPoint.Text = AppConfig.Config.zh("上边距：");
            this.lab_Ctrl_Show_TopPoint.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lab_Ctrl_Show_LeftPointValue
            // 
            this.lab_Ctrl_Show_LeftPointValue.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.lab_Ctrl_Show_LeftPointValue.Location = new System.Drawing.Point(389, 12);
            this.lab_Ctrl_Show_LeftPointValue.Name = "lab_Ctrl_Show_LeftPointValue";
            this.lab_Ctrl_Show_LeftPointValue.Size = new System.Drawing.Size(69, 29);
            this.lab_Ctrl_Show_LeftPointValue.TabIndex = 19;
            this.lab_Ctrl_Show_LeftPointValue.Text = "0mm";
            this.lab_Ctrl_Show_LeftPointValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lab_Ctrl_Show_LeftPoint
            // 
            this.lab_Ctrl_Show_LeftPoint.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.lab_Ctrl_Show_LeftPoint.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_Ctrl_Show_LeftPoint.Location = new System.Drawing.Point(284, 15);
            this.lab_Ctrl_Show_LeftPoint.Name = "lab_Ctrl_Show_LeftPoint";
            this.lab_Ctrl_Show_LeftPoint.Size = new System.Drawing.Size(100, 23);
            this.lab_Ctrl_Show_LeftPoint.TabIndex = 18;
            this.lab_Ctrl_Show_LeftPoint.Text = AppConfig.Config.zh("左边距：");
            this.lab_Ctrl_Show_LeftPoint.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // comBox_Ctrl_FontSize
            // 
            this.comBox_Ctrl_FontSize.BackColor = System.Drawing.Color.White;
            this.comBox_Ctrl_FontSize.Cursor = System.Windows.Forms.Cursors.Hand;
            this.comBox_Ctrl_FontSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comBox_Ctrl_FontSize.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.comBox_Ctrl_FontSize.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.comBox_Ctrl_FontSize.FormattingEnabled = true;
            this.comBox_Ctrl_FontSize.ItemHeight = 21;
            this.comBox_Ctrl_FontSize.Items.AddRange(new object[] {
            "5",
            "6",
            "7",
            "8",
            "9",
            "10",
            "12",
            "14",
            "16",
            "18",
            "20",
            "22",
            "24",
            "32",
            "40"});
            this.comBox_Ctrl_FontSize.Location = new System.Drawing.Point(387, 133);
            this.comBox_Ctrl_FontSize.Name = "comBox_Ctrl_FontSize";
            this.comBox_Ctrl_FontSize.Size = new System.Drawing.Size(64, 29);
            this.comBox_Ctrl_FontSize.TabIndex = 15;
            this.comBox_Ctrl_FontSize.SelectedIndexChanged += new System.EventHandler(this.comBox_Ctrl_FontSize_SelectedIndexChanged);
            // 
            // lab_Ctrl_Show_FontSize
            // 
            this.lab_Ctrl_Show_FontSize.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.lab_Ctrl_Show_FontSize.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_Ctrl_Show_FontSize.Location = new System.Drawing.Point(284, 135);
            this.lab_Ctrl_Show_FontSize.Name = "lab_Ctrl_Show_FontSize";
            this.lab_Ctrl_Show_FontSize.Size = new System.Drawing.Size(100, 23);
            this.lab_Ctrl_Show_FontSize.TabIndex = 14;
            this.lab_Ctrl_Show_FontSize.Text = AppConfig.Config.zh("字体大小：");
            this.lab_Ctrl_Show_FontSize.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btn_Ctrl_Show_Algin_Center
            // 
            this.btn_Ctrl_Show_Algin_Center.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Show_Algin_Center.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Show_Algin_Center.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Show_Algin_Center.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_Ctrl_Show_Algin_Center.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Show_Algin_Center.Font = new System.Drawing.Font(AppConfig.Config.zh("宋体"), 14F);
            this.btn_Ctrl_Show_Algin_Center.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_Ctrl_Show_Algin_Center.Location = new System.Drawing.Point(457, 92);
            this.btn_Ctrl_Show_Algin_Center.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Show_Algin_Center.Name = "btn_Ctrl_Show_Algin_Center";
            this.btn_Ctrl_Show_Algin_Center.Size = new System.Drawing.Size(64, 29);
            this.btn_Ctrl_Show_Algin_Center.TabIndex = 13;
            this.btn_Ctrl_Show_Algin_Center.Text = AppConfig.Config.zh("中");
            this.btn_Ctrl_Show_Algin_Center.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Show_Algin_Center.Click += new System.EventHandler(this.btn_Ctrl_Show_Algin_Center_Click);
            // 
            // btn_Ctrl_Show_Algin_Left
            // 
            this.btn_Ctrl_Show_Algin_Left.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Show_Algin_Left.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Show_Algin_Left.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Show_Algin_Left.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_Ctrl_Show_Algin_Left.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Show_Algin_Left.Font = new System.Drawing.Font(AppConfig.Config.zh("宋体"), 14F);
            this.btn_Ctrl_Show_Algin_Left.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_Ctrl_Show_Algin_Left.Location = new System.Drawing.Point(387, 92);
            this.btn_Ctrl_Show_Algin_Left.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Show_Algin_Left.Name = "btn_Ctrl_Show_Algin_Left";
            this.btn_Ctrl_Show_Algin_Left.Size = new System.Drawing.Size(64, 29);
            this.btn_Ctrl_Show_Algin_Left.TabIndex = 12;
            this.btn_Ctrl_Show_Algin_Left.Text = AppConfig.Config.zh("左");
            this.btn_Ctrl_Show_Algin_Left.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Show_Algin_Left.Click += new System.EventHandler(this.btn_Ctrl_Show_Algin_Left_Click);
            // 
            // btn_Ctrl_Show_Algin_Right
            // 
            this.btn_Ctrl_Show_Algin_Right.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Show_Algin_Right.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Show_Algin_Right.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Show_Algin_Right.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_Ctrl_Show_Algin_Right.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Show_Algin_Right.Font = new System.Drawing.Font(AppConfig.Config.zh("宋体"), 14F);
            this.btn_Ctrl_Show_Algin_Right.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_Ctrl_Show_Algin_Right.Location = new System.Drawing.Point(527, 92);
            this.btn_Ctrl_Show_Algin_Right.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Show_Algin_Right.Name = "btn_Ctrl_Show_Algin_Right";
            this.btn_Ctrl_Show_Algin_Right.Size = new System.Drawing.Size(64, 29);
            this.btn_Ctrl_Show_Algin_Right.TabIndex = 11;
            this.btn_Ctrl_Show_Algin_Right.Text = AppConfig.Config.zh("右");
            this.btn_Ctrl_Show_Algin_Right.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Show_Algin_Right.Click += new System.EventHandler(this.btn_Ctrl_Show_Algin_Right_Click);
            // 
            // lab_Ctrl_Show_Algin
            // 
            this.lab_Ctrl_Show_Algin.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.lab_Ctrl_Show_Algin.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_Ctrl_Show_Algin.Location = new System.Drawing.Point(284, 95);
            this.lab_Ctrl_Show_Algin.Name = "lab_Ctrl_Show_Algin";
            this.lab_Ctrl_Show_Algin.Size = new System.Drawing.Size(100, 23);
            this.lab_Ctrl_Show_Algin.TabIndex = 10;
            this.lab_Ctrl_Show_Algin.Text = AppConfig.Config.zh("对齐方式：");
            this.lab_Ctrl_Show_Algin.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lab_Ctrl_Show_WidthValue
            // 
            this.lab_Ctrl_Show_WidthValue.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.lab_Ctrl_Show_WidthValue.Location = new System.Drawing.Point(389, 52);
            this.lab_Ctrl_Show_WidthValue.Name = "lab_Ctrl_Show_WidthValue";
            this.lab_Ctrl_Show_WidthValue.Size = new System.Drawing.Size(69, 29);
            this.lab_Ctrl_Show_WidthValue.TabIndex = 9;
            this.lab_Ctrl_Show_WidthValue.Text = "80mm";
            this.lab_Ctrl_Show_WidthValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lab_Ctrl_Show_Width
            // 
            this.lab_Ctrl_Show_Width.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.lab_Ctrl_Show_Width.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_Ctrl_Show_Width.Location = new System.Drawing.Point(284, 55);
            this.lab_Ctrl_Show_Width.Name = "lab_Ctrl_Show_Width";
            this.lab_Ctrl_Show_Width.Size = new System.Drawing.Size(100, 23);
            this.lab_Ctrl_Show_Width.TabIndex = 8;
            this.lab_Ctrl_Show_Width.Text = AppConfig.Config.zh("标签宽度：");
            this.lab_Ctrl_Show_Width.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btn_Ctrl_Down
            // 
            this.btn_Ctrl_Down.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Down.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Down.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Down.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_Ctrl_Down.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Down.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.btn_Ctrl_Down.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_Ctrl_Down.Location = new System.Drawing.Point(118, 128);
            this.btn_Ctrl_Down.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Down.Name = "btn_Ctrl_Down";
            this.btn_Ctrl_Down.Size = new System.Drawing.Size(64, 40);
            this.btn_Ctrl_Down.TabIndex = 7;
            this.btn_Ctrl_Down.Text = "↓";
            this.btn_Ctrl_Down.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Down.Click += new System.EventHandler(this.btn_Ctrl_Down_Click);
            // 
            // btn_Ctrl_Up
            // 
            this.btn_Ctrl_Up.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Up.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Up.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Up.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_Ctrl_Up.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Up.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.btn_Ctrl_Up.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_Ctrl_Up.Location = new System.Drawing.Point(117, 20);
            this.btn_Ctrl_Up.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Up.Name = "btn_Ctrl_Up";
            this.btn_Ctrl_Up.Size = new System.Drawing.Size(64, 40);
            this.btn_Ctrl_Up.TabIndex = 6;
            this.btn_Ctrl_Up.Text = "↑";
            this.btn_Ctrl_Up.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Up.Click += new System.EventHandler(this.btn_Ctrl_Up_Click);
            // 
            // btn_Ctrl_Left
            // 
            this.btn_Ctrl_Left.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Left.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Left.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Left.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_Ctrl_Left.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Left.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.btn_Ctrl_Left.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_Ctrl_Left.Location = new System.Drawing.Point(37, 74);
            this.btn_Ctrl_Left.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Left.Name = "btn_Ctrl_Left";
            this.btn_Ctrl_Left.Size = new System.Drawing.Size(64, 40);
            this.btn_Ctrl_Left.TabIndex = 5;
            this.btn_Ctrl_Left.Text = "←";
            this.btn_Ctrl_Left.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Left.Click += new System.EventHandler(this.btn_Ctrl_Left_Click);
            // 
            // btn_Ctrl_Right
            // 
            this.btn_Ctrl_Right.BackColor = System.Drawing.Color.White;
            this.btn_Ctrl_Right.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Ctrl_Right.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Ctrl_Right.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_Ctrl_Right.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Ctrl_Right.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.btn_Ctrl_Right.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_Ctrl_Right.Location = new System.Drawing.Point(197, 74);
            this.btn_Ctrl_Right.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Ctrl_Right.Name = "btn_Ctrl_Right";
            this.btn_Ctrl_Right.Size = new System.Drawing.Size(64, 40);
            this.btn_Ctrl_Right.TabIndex = 4;
            this.btn_Ctrl_Right.Text = "→";
            this.btn_Ctrl_Right.UseVisualStyleBackColor = false;
            this.btn_Ctrl_Right.Click += new System.EventHandler(this.btn_Ctrl_Right_Click);
            // 
            // lab_Ctrl_DoubleHeight
            // 
            this.lab_Ctrl_DoubleHeight.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.lab_Ctrl_DoubleHeight.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_Ctrl_DoubleHeight.Location = new System.Drawing.Point(462, 135);
            this.lab_Ctrl_DoubleHeight.Name = "lab_Ctrl_DoubleHeight";
            this.lab_Ctrl_DoubleHeight.Size = new System.Drawing.Size(74, 23);
            this.lab_Ctrl_DoubleHeight.TabIndex = 29;
            this.lab_Ctrl_DoubleHeight.Text = AppConfig.Config.zh("倍高：");
            this.lab_Ctrl_DoubleHeight.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // pnl_Model_Unit_Main
            // 
            this.pnl_Model_Unit_Main.Controls.Add(this.pnl_Model_Unit_Unit);
            this.pnl_Model_Unit_Main.Controls.Add(this.label2);
            this.pnl_Model_Unit_Main.Controls.Add(this.label1);
            this.pnl_Model_Unit_Main.Controls.Add(this.pnl_Model_Unit_Ctrl);
            this.pnl_Model_Unit_Main.Controls.Add(this.pnl_Model_Unit_Top);
            this.pnl_Model_Unit_Main.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnl_Model_Unit_Main.Location = new System.Drawing.Point(0, 55);
            this.pnl_Model_Unit_Main.Name = "pnl_Model_Unit_Main";
            this.pnl_Model_Unit_Main.Size = new System.Drawing.Size(625, 632);
            this.pnl_Model_Unit_Main.TabIndex = 11;
            // 
            // pnl_Model
            // 
            this.pnl_Model.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Model.Location = new System.Drawing.Point(7, 7);
            this.pnl_Model.Name = "pnl_Model";
            this.pnl_Model.Size = new System.Drawing.Size(300, 601);
            this.pnl_Model.TabIndex = 0;
            // 
            // pnl_Model_Back
            // 
            this.pnl_Model_Back.BackColor = System.Drawing.Color.White;
            this.pnl_Model_Back.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnl_Model_Back.Controls.Add(this.pnl_Model);
            this.pnl_Model_Back.Location = new System.Drawing.Point(42, 19);
            this.pnl_Model_Back.Name = "pnl_Model_Back";
            this.pnl_Model_Back.Padding = new System.Windows.Forms.Padding(7);
            this.pnl_Model_Back.Size = new System.Drawing.Size(316, 617);
            this.pnl_Model_Back.TabIndex = 0;
            // 
            // pnl_BackGround
            // 
            this.pnl_BackGround.AutoScroll = true;
            this.pnl_BackGround.BackColor = System.Drawing.Color.FromArgb(239, 239, 239);
            this.pnl_BackGround.Controls.Add(this.pnl_Model_Back);
            this.pnl_BackGround.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_BackGround.Location = new System.Drawing.Point(625, 55);
            this.pnl_BackGround.Name = "pnl_BackGround";
            this.pnl_BackGround.Padding = new System.Windows.Forms.Padding(10);
            this.pnl_BackGround.Size = new System.Drawing.Size(399, 632);
            this.pnl_BackGround.TabIndex = 10;
            // 
            // pnl_title
            // 
            this.pnl_title.Controls.Add(this.lab_close);
            this.pnl_title.Controls.Add(this.lab_title);
            this.pnl_title.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnl_title.Location = new System.Drawing.Point(0, 1);
            this.pnl_title.Margin = new System.Windows.Forms.Padding(2);
            this.pnl_title.Name = "pnl_title";
            this.pnl_title.Size = new System.Drawing.Size(1024, 54);
            this.pnl_title.TabIndex = 6;
            // 
            // lab_close
            // 
            this.lab_close.BackColor = System.Drawing.Color.White;
            this.lab_close.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lab_close.Dock = System.Windows.Forms.DockStyle.Right;
            this.lab_close.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lab_close.Font = new System.Drawing.Font(AppConfig.Config.zh("宋体"), 10F);
            this.lab_close.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_close.Location = new System.Drawing.Point(986, 0);
            this.lab_close.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lab_close.Name = "lab_close";
            this.lab_close.Size = new System.Drawing.Size(38, 54);
            this.lab_close.TabIndex = 1;
            this.lab_close.Text = "╳";
            this.lab_close.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lab_close.Click += new System.EventHandler(this.lab_close_Click);
            // 
            // lab_title
            // 
            this.lab_title.BackColor = System.Drawing.Color.White;
            this.lab_title.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lab_title.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 14F);
            this.lab_title.ForeColor = System.Drawing.Color.FromArgb(74, 74, 74);
            this.lab_title.Location = new System.Drawing.Point(0, 0);
            this.lab_title.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lab_title.Name = "lab_title";
            this.lab_title.Size = new System.Drawing.Size(1024, 54);
            this.lab_title.TabIndex = 0;
            this.lab_title.Text = AppConfig.Config.zh("小票模板设置");
            this.lab_title.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lab_line2
            // 
            this.lab_line2.BackColor = System.Drawing.Color.FromArgb(222, 222, 222);
            this.lab_line2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lab_line2.Location = new System.Drawing.Point(0, 687);
            this.lab_line2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lab_line2.Name = "lab_line2";
            this.lab_line2.Size = new System.Drawing.Size(1024, 1);
            this.lab_line2.TabIndex = 9;
            // 
            // pnl_bottom
            // 
            this.pnl_bottom.BackColor = System.Drawing.Color.White;
            this.pnl_bottom.Controls.Add(this.btn_Export);
            this.pnl_bottom.Controls.Add(this.btn_Import);
            this.pnl_bottom.Controls.Add(this.btn_ReSet);
            this.pnl_bottom.Controls.Add(this.ckb_hPrint);
            this.pnl_bottom.Controls.Add(this.btn_printTest);
            this.pnl_bottom.Controls.Add(this.btn_save);
            this.pnl_bottom.Controls.Add(this.btn_cancel);
            this.pnl_bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnl_bottom.Location = new System.Drawing.Point(0, 688);
            this.pnl_bottom.Margin = new System.Windows.Forms.Padding(2);
            this.pnl_bottom.Name = "pnl_bottom";
            this.pnl_bottom.Size = new System.Drawing.Size(1024, 80);
            this.pnl_bottom.TabIndex = 8;
            // 
            // btn_Export
            // 
            this.btn_Export.BackColor = System.Drawing.Color.White;
            this.btn_Export.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Export.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Export.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_Export.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Export.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.btn_Export.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_Export.Location = new System.Drawing.Point(447, 20);
            this.btn_Export.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Export.Name = "btn_Export";
            this.btn_Export.Size = new System.Drawing.Size(113, 40);
            this.btn_Export.TabIndex = 15;
            this.btn_Export.Text = AppConfig.Config.zh("导出模板");
            this.btn_Export.UseVisualStyleBackColor = false;
            this.btn_Export.Click += new System.EventHandler(this.btn_Export_Click);
            // 
            // btn_Import
            // 
            this.btn_Import.BackColor = System.Drawing.Color.White;
            this.btn_Import.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Import.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_Import.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_Import.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Import.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.btn_Import.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_Import.Location = new System.Drawing.Point(316, 20);
            this.btn_Import.Margin = new System.Windows.Forms.Padding(2);
            this.btn_Import.Name = "btn_Import";
            this.btn_Import.Size = new System.Drawing.Size(113, 40);
            this.btn_Import.TabIndex = 14;
            this.btn_Import.Text = AppConfig.Config.zh("导入模板");
            this.btn_Import.UseVisualStyleBackColor = false;
            this.btn_Import.Click += new System.EventHandler(this.btn_Import_Click);
            // 
            // btn_ReSet
            // 
            this.btn_ReSet.BackColor = System.Drawing.Color.White;
            this.btn_ReSet.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_ReSet.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_ReSet.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_ReSet.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_ReSet.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.btn_ReSet.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_ReSet.Location = new System.Drawing.Point(578, 20);
            this.btn_ReSet.Margin = new System.Windows.Forms.Padding(2);
            this.btn_ReSet.Name = "btn_ReSet";
            this.btn_ReSet.Size = new System.Drawing.Size(113, 40);
            this.btn_ReSet.TabIndex = 13;
            this.btn_ReSet.Text = AppConfig.Config.zh("重置模板");
            this.btn_ReSet.UseVisualStyleBackColor = false;
            this.btn_ReSet.Click += new System.EventHandler(this.btn_ReSet_Click);
            // 
            // ckb_hPrint
            // 
            this.ckb_hPrint.AutoSize = true;
            this.ckb_hPrint.Font = new System.Drawing.Font(AppConfig.Config.zh("宋体"), 12F);
            this.ckb_hPrint.Location = new System.Drawing.Point(72, 31);
            this.ckb_hPrint.Name = "ckb_hPrint";
            this.ckb_hPrint.Size = new System.Drawing.Size(90, 20);
            this.ckb_hPrint.TabIndex = 12;
            this.ckb_hPrint.Text = AppConfig.Config.zh("横向打印");
            this.ckb_hPrint.UseVisualStyleBackColor = true;
            // 
            // btn_printTest
            // 
            this.btn_printTest.BackColor = System.Drawing.Color.White;
            this.btn_printTest.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_printTest.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_printTest.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_printTest.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_printTest.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.btn_printTest.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_printTest.Location = new System.Drawing.Point(709, 20);
            this.btn_printTest.Margin = new System.Windows.Forms.Padding(2);
            this.btn_printTest.Name = "btn_printTest";
            this.btn_printTest.Size = new System.Drawing.Size(113, 40);
            this.btn_printTest.TabIndex = 11;
            this.btn_printTest.Text = AppConfig.Config.zh("打印测试页");
            this.btn_printTest.UseVisualStyleBackColor = false;
            this.btn_printTest.Click += new System.EventHandler(this.btn_printTest_Click);
            // 
            // btn_save
            // 
            this.btn_save.BackColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_save.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_save.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_save.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_save.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_save.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.btn_save.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_save.Location = new System.Drawing.Point(840, 20);
            this.btn_save.Margin = new System.Windows.Forms.Padding(2);
            this.btn_save.Name = "btn_save";
            this.btn_save.Size = new System.Drawing.Size(113, 40);
            this.btn_save.TabIndex = 9;
            this.btn_save.Text = AppConfig.Config.zh("保存");
            this.btn_save.UseVisualStyleBackColor = false;
            this.btn_save.Click += new System.EventHandler(this.btn_save_Click);
            // 
            // btn_cancel
            // 
            this.btn_cancel.BackColor = System.Drawing.Color.White;
            this.btn_cancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_cancel.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(247, 194, 115);
            this.btn_cancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_cancel.Font = new System.Drawing.Font(AppConfig.Config.zh("微软雅黑"), 12F);
            this.btn_cancel.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.btn_cancel.Location = new System.Drawing.Point(185, 20);
            this.btn_cancel.Margin = new System.Windows.Forms.Padding(2);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(113, 40);
            this.btn_cancel.TabIndex = 10;
            this.btn_cancel.Text = AppConfig.Config.zh("退出");
            this.btn_cancel.UseVisualStyleBackColor = false;
            this.btn_cancel.Click += new System.EventHandler(this.btn_cancel_Click);
            // 
            // lab_line1
            // 
            this.lab_line1.BackColor = System.Drawing.Color.FromArgb(222, 222, 222);
            this.lab_line1.Dock = System.Windows.Forms.DockStyle.Top;
            this.lab_line1.Location = new System.Drawing.Point(0, 0);
            this.lab_line1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lab_line1.Name = "lab_line1";
            this.lab_line1.Size = new System.Drawing.Size(1024, 1);
            this.lab_line1.TabIndex = 7;
            // 
            // PrintModelConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1024, 768);
            this.Controls.Add(this.pnl_BackGround);
            this.Controls.Add(this.pnl_Model_Unit_Main);
            this.Controls.Add(this.pnl_title);
            this.Controls.Add(this.lab_line2);
            this.Controls.Add(this.pnl_bottom);
            this.Controls.Add(this.lab_line1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PrintModelConfig";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = AppConfig.Config.zh("打印模板设置");
            this.pnl_Model_Unit_Top.ResumeLayout(false);
            this.pnl_Model_Unit_Ctrl.ResumeLayout(false);
            this.pnl_Model_Unit_Main.ResumeLayout(false);
            this.pnl_Model_Back.ResumeLayout(false);
            this.pnl_BackGround.ResumeLayout(false);
            this.pnl_title.ResumeLayout(false);
            this.pnl_bottom.ResumeLayout(false);
            this.pnl_bottom.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Hidden template whose size, colours and position each unit tab copies.
        /// </summary>
        private System.Windows.Forms.Button btn_PrintUnit;
        /// <summary>
        /// Holds the unit tabs made by LoadUnitAndFisrtModels; GetModelUnitButton searches it by
        /// Name.
        /// </summary>
        private System.Windows.Forms.Panel pnl_Model_Unit_Top;
        private System.Windows.Forms.Button btn_Ctrl_Show_WidthAdd;
        /// <summary>
        /// Scrolling list of UCPrintUnit rows for the selected unit.
        /// </summary>
        private System.Windows.Forms.Panel pnl_Model_Unit_Unit;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Edit panel, hidden while no model is selected.
        /// </summary>
        private System.Windows.Forms.Panel pnl_Model_Unit_Ctrl;
        private System.Windows.Forms.Button btn_Ctrl_Show_WidthMins;
        private System.Windows.Forms.Label lab_Ctrl_Show_TopPointValue;
        private System.Windows.Forms.Label lab_Ctrl_Show_TopPoint;
        private System.Windows.Forms.Label lab_Ctrl_Show_LeftPointValue;
        private System.Windows.Forms.Label lab_Ctrl_Show_LeftPoint;
        /// <summary>
        /// The designer fills it with strings, and kitchen tickets swap in ints; Convert.ToInt32
        /// reads either.
        /// </summary>
        private System.Windows.Forms.ComboBox comBox_Ctrl_FontSize;
        private System.Windows.Forms.Label lab_Ctrl_Show_FontSize;
        private System.Windows.Forms.Button btn_Ctrl_Show_Algin_Center;
        private System.Windows.Forms.Button btn_Ctrl_Show_Algin_Left;
        private System.Windows.Forms.Button btn_Ctrl_Show_Algin_Right;
        private System.Windows.Forms.Label lab_Ctrl_Show_Algin;
        private System.Windows.Forms.Label lab_Ctrl_Show_WidthValue;
        private System.Windows.Forms.Label lab_Ctrl_Show_Width;
        private System.Windows.Forms.Button btn_Ctrl_Down;
        private System.Windows.Forms.Button btn_Ctrl_Up;
        private System.Windows.Forms.Button btn_Ctrl_Left;
        private System.Windows.Forms.Button btn_Ctrl_Right;
        private System.Windows.Forms.Panel pnl_Model_Unit_Main;
        /// <summary>
        /// The canvas; LoadPapeLabelByModel adds only Labels to it, and the lookups cast on that
        /// basis.
        /// </summary>
        private System.Windows.Forms.Panel pnl_Model;
        /// <summary>
        /// Paper-sized white frame, resized and centred by LoadPapeControls.
        /// </summary>
        private System.Windows.Forms.Panel pnl_Model_Back;
        /// <summary>
        /// Grey scrolling area that the paper is centred in.
        /// </summary>
        private System.Windows.Forms.Panel pnl_BackGround;
        private System.Windows.Forms.Panel pnl_title;
        private System.Windows.Forms.Label lab_close;
        private System.Windows.Forms.Label lab_title;
        private System.Windows.Forms.Label lab_line2;
        private System.Windows.Forms.Panel pnl_bottom;
        private System.Windows.Forms.Label lab_line1;
        private System.Windows.Forms.Button btn_Ctrl_Show_HeightAdd;
        private System.Windows.Forms.Button btn_Ctrl_Show_HeightMins;
        private System.Windows.Forms.Label lab_Ctrl_Show_HeightValue;
        private System.Windows.Forms.Label lab_Ctrl_Show_Height;
        /// <summary>
        /// Shares its location with comBox_Ctrl_FontBold, which GetPrinterName shows for price,
        /// pre-packaged and mark templates.
        /// </summary>
        private System.Windows.Forms.ComboBox comBox_Ctrl_DoubleHeight;
        private System.Windows.Forms.Label lab_Ctrl_DoubleHeight;
        private System.Windows.Forms.ComboBox comBox_Ctrl_FontBold;
        private System.Windows.Forms.Label lab_Ctrl_FontBold;
        /// <summary>
        /// Tip shown for font sizes that are not multiples of 8 on receipt-style templates.
        /// </summary>
        private System.Windows.Forms.Label lab_fontsize_tips;
        private System.Windows.Forms.Button btn_Export;
        private System.Windows.Forms.Button btn_Import;
        private System.Windows.Forms.Button btn_ReSet;
        /// <summary>
        /// Landscape printing; GetPrinterName hides it for receipt-style types, and its state goes
        /// to SavePrintModel on save and swaps width and height in the test print.
        /// </summary>
        private System.Windows.Forms.CheckBox ckb_hPrint;
        private System.Windows.Forms.Button btn_printTest;
        private System.Windows.Forms.Button btn_save;
        private System.Windows.Forms.Button btn_cancel;

        #endregion
    }
}
