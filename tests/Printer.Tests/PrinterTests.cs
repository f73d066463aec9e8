/*
 * Exercises the template editor form and its dialogs in process, calling their private handlers
 * through reflection, and also starts the editor as a separate mono process to check its start-up
 * rules. Each test stores templates through LocalPrintTemplate and opens PrintModelConfig with the
 * type, name and template id as its args. It then acts on the form as a user would and reads the
 * stored JSON or the print cache back. Save needs a timer to close the other forms it opens.
 * Dispose deletes every stored row by id. The process tests find the editor by its command line
 * under /proc, so they need Linux.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.PrintModelService.Components;
using CashRegisterAppPrinter;
using HtmlEventBound.Tests;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Printer.Tests
{
    /// <summary>
    /// The template editor (CashRegisterAppPrinter.exe) on templates the tests store in the local
    /// database (bin/sqlite/evmemex.db, t_saas_print_template), through PrintModelConfig's own
    /// load (OnLoad) and save (the save button) code. The rows made here are deleted afterwards.
    /// </summary>
    public class PrinterTests : IDisposable
    {
        /// <summary>
        /// Ids recorded by Store; xUnit disposes each test's instance, so the rows a test made are
        /// deleted when it ends.
        /// </summary>
        readonly List<string> templateIds = new List<string>();

        public PrinterTests()
        {
            SqliteAccess.Init();
        }

        public void Dispose()
        {
            foreach (string id in templateIds)
            {
                // xUnit calls Dispose after failed tests too, so rows are removed even when an
                // assertion throws.
                SqliteAccess.ExecuteNonQuery("delete from t_saas_print_template where templateId = @id", new List<SQLiteParameter> { new SQLiteParameter("@id", id) });
            }
        }

        static PrintModel Txt(string id, string name, string showTxt, int y, int tabIndex)
        {
            // A visible text cell 299 wide at font size 9. Y is its vertical position, and
            // TabIndex is the order value the label test compares after a save.
            return new PrintModel { Id = id, Name = name, ShowTxt = showTxt, Show = true, Y = y, TabIndex = tabIndex, MaxWidth = 299, FontSize = 9 };
        }

        static PrintModel[] Receipt()
        {
            // A goods list with two cells, placed below the shop name (Y 0) and the order number
            // (Y 30).
            PrintModel goods = Txt("detailList", "商品明细", "", 60, 2);
            goods.SubModels = new List<PrintModel> { Txt("detailList.goodsName", "商品名称", "[商品名称]", 0, 0), Txt("detailList.goodsNumber", "数量", "[数量]", 0, 0) };
            return new[] { Txt("shopName", "门店名称", "[门店名称]", 0, 0), Txt("orderNo", "单号", "单号：[单号]", 30, 1), goods };
        }

        string Store(string type, string name, PrintModel[] models)
        {
            // The id is recorded as soon as it exists, so Dispose removes the row even if the test
            // fails later.
            string id = LocalPrintTemplate.Add(new LocalPrintTemplate { templateType = type, templateName = name, content = JsonConvert.SerializeObject(models), source = "1" });
            templateIds.Add(id);
            return id;
        }

        static T Get<T>(object o, string field)
        {
            // Reads a private instance field, used here to reach the forms' designer controls.
            return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        static void Call(object o, string method, params object[] args)
        {
            // The overload is chosen by the arguments' runtime types, so no argument can be null.
            // If no method matches, GetMethod returns null and Invoke throws.
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(o, args);
        }

        /// <summary>The form as the program starts it, loaded (OnLoad) but not shown.</summary>
        static PrintModelConfig Open(params string[] args)
        {
            // args follow the command line: template type, template name, template id.
            PrintModelConfig frm = new PrintModelConfig { args = args };
            // Calling OnLoad runs the Load event code without showing the window, so loading needs
            // no message loop of the test's own.
            Call(frm, "OnLoad", EventArgs.Empty);
            return frm;
        }

        /// <summary>Clicks Save; the message box it ends with is closed by a timer.</summary>
        static void Save(PrintModelConfig frm)
        {
            // A WinForms timer ticks only while messages are pumped. The message box's modal loop
            // pumps them, so every 300 ms the tick can close what Save opened until the click
            // handler returns.
            using (var timer = new System.Windows.Forms.Timer { Interval = 300 })
            {
                timer.Tick += (s, e) =>
                {
                    // The list is copied first because closing a form changes OpenForms.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != frm).ToList())
                    {
                        f.Close();
                    }
                };
                timer.Start();
                Call(frm, "btn_save_Click", frm, EventArgs.Empty);
            }
        }

        static UCPrintUnit Row(PrintModelConfig frm, string id)
        {
            // Single fails if the editor has no row for the id or has more than one.
            return Get<Panel>(frm, "pnl_Model_Unit_Unit").Controls.Cast<UCPrintUnit>().Single(u => u.Model.Id == id);
        }

        static List<string> PaperTexts(PrintModelConfig frm)
        {
            // Texts of the controls on the paper panel, which the tests treat as the drawn items;
            // a hidden item has no control there.
            return Get<Panel>(frm, "pnl_Model").Controls.Cast<Control>().Select(c => c.Text).ToList();
        }

        static PrintModel[] Saved(string id)
        {
            // Reads the row's content as it stands after the editor's save.
            return JsonConvert.DeserializeObject<PrintModel[]>(LocalPrintTemplate.Get(id).content);
        }

        [Fact]
        public void OpensAStoredTemplateOnItsPaperPanel()
        {
            string id = Store("1", "测试小票" + Guid.NewGuid().ToString("N"), Receipt());

            using (PrintModelConfig frm = Open("1", "测试小票", id))
            {
                List<string> texts = PaperTexts(frm);
                Assert.Contains("[门店名称]", texts);
                Assert.Contains("单号：[单号]", texts);
                // The receipt paper panel's width is 80 mm converted with MM2Inch, the same
                // conversion the model uses.
                Assert.Equal(PrintModel.MM2Inch(80), Get<Panel>(frm, "pnl_Model_Back").Width);
                Assert.Equal("门店名称", Row(frm, "shopName").Model.Name);
            }
        }

        /// <summary>
        /// The test print, on the sample data the page's initTemplate caches from pts/preview.json,
        /// goes to the receipt printer 127.0.0.1 over the network.
        /// </summary>
        [Fact]
        public void TestPrintReachesTheNetworkReceiptPrinter()
        {
            string id = Store("1", "测试小票" + Guid.NewGuid().ToString("N"), Receipt());
            var bound = new CashRegisterApp.HtmlEventBound.Components.HtmlEventBound();
            // The receipt printer is set to loopback with print type 1, where the NetPrinter below
            // collects what is sent.
            bound.setItem(CacheData.receiptPrinter, "127.0.0.1");
            bound.setItem(CacheData.receiptPrintType, "1");
            bound.initTemplate();
            // Polls until preview_1 is non-empty before reading the sample order from it.
            Assert.True(NetPrinter.Eventually(() => bound.getItem("preview_1") != ""));
            var order = Newtonsoft.Json.Linq.JObject.Parse(bound.getItem("preview_1"));
            using (var printer = new NetPrinter())
            using (PrintModelConfig frm = Open("1", "测试小票", id))
            {
                Call(frm, "btn_printTest_Click", frm, EventArgs.Empty);
                // The test print must carry the sample order's number and its first goods name.
                Assert.True(NetPrinter.Eventually(() => printer.Text.Contains((string)order["orderNo"])));
                Assert.Contains((string)order["detailList"][0]["goodsName"], printer.Text);
            }
        }

        [Fact]
        public void SaveWritesTheEditedTemplateBack()
        {
            string id = Store("1", "测试小票", Receipt());

            using (PrintModelConfig frm = Open("1", "测试小票", id))
            {
                // Hide the order number; select the shop name and move it down one step (4 px).
                Call(Row(frm, "orderNo"), "btn_Hide_Click", frm, EventArgs.Empty);
                // A hidden item leaves the paper panel at once, before any save.
                Assert.DoesNotContain("单号：[单号]", PaperTexts(frm));
                // Clicking the row's picture selects it, and the down button then moves the
                // selection one step, so the saved Y is 0 + 4 = 4.
                Call(Row(frm, "shopName"), "pictureBox1_Click", frm, EventArgs.Empty);
                Call(frm, "btn_Ctrl_Down_Click", frm, EventArgs.Empty);
                // Save runs inside the using block, before the form is disposed.
                Save(frm);
            }

            PrintModel[] saved = Saved(id);
            Assert.False(saved.Single(m => m.Id == "orderNo").Show);
            Assert.Equal(4, saved.Single(m => m.Id == "shopName").Y);
            Assert.True(saved.Single(m => m.Id == "detailList").Show);
            // Its two cells stay shown; the default cells it lacked are saved hidden.
            Assert.Equal(new[] { "detailList.goodsName", "detailList.goodsNumber" }, saved.Single(m => m.Id == "detailList").SubModels.Where(m => m.Show).Select(m => m.Id));
        }

        [Fact]
        public void TheBuiltInReceiptKeepsItsGoodsColumnsThroughASave()
        {
            // Stores the built-in type 1 model unchanged, then saves it through the editor without
            // edits.
            string id = Store("1", "默认小票", CacheData.GetModel("1", ""));

            using (PrintModelConfig frm = Open("1", "默认小票", id))
            {
                Save(frm);
            }

            // The goods name cell must still be present and shown after that round trip.
            Assert.Contains(Saved(id).Single(m => m.Id == "detailList").SubModels, m => m.Id == "detailList.goodsName" && m.Show);
        }

        [Fact]
        public void DefaultItemsMissingFromTheTemplateAreSavedHidden()
        {
            string id = Store("1", "测试小票", new[] { Txt("shopName", "门店名称", "[门店名称]", 0, 0) });

            using (PrintModelConfig frm = Open("1", "测试小票", id))
            {
                Save(frm);
            }

            PrintModel[] saved = Saved(id);
            Assert.True(saved.Single(m => m.Id == "shopName").Show);
            // Every built-in item with an id, other than shopName, must appear in the saved JSON
            // as hidden; items without an id are not required.
            foreach (PrintModel def in CacheData.GetModel("1", "").Where(m => m.Id != "shopName" && !string.IsNullOrEmpty(m.Id)))
            {
                Assert.Contains(saved, m => m.Id == def.Id && !m.Show);
            }
        }

        [Fact]
        public void SavingTheTemplateInUseAlsoUpdatesThePrintCache()
        {
            // A type 2 template is made current through currentTp_2; the previous value is
            // restored in finally.
            string id = Store("2", "测试小票58", Receipt());
            string inUse = CacheData.getItem("currentTp_2");
            CacheData.setItem("currentTp_2", id);
            try
            {
                using (PrintModelConfig frm = Open("2", "测试小票58", id))
                {
                    Call(Row(frm, "orderNo"), "btn_Hide_Click", frm, EventArgs.Empty);
                    Save(frm);
                }
                // After the save, the 58 mm receipt cache key holds exactly the stored content,
                // and GetModelJSON for type 2 has the order number hidden.
                Assert.Equal(LocalPrintTemplate.Get(id).content, CacheData.getItem("printModelJSON_Receipt58"));
                Assert.False(JsonConvert.DeserializeObject<PrintModel[]>(CacheData.GetModelJSON("2")).Single(m => m.Id == "orderNo").Show);
            }
            finally
            {
                CacheData.setItem("currentTp_2", inUse);
                // Removing the cached template lets later tests fall back to the built-in one.
                CacheData.removeItem("printModelJSON_Receipt58");
            }
        }

        [Fact]
        public void LabelTemplateTakesItsPaperSizeAndSavesRowsInTopDownOrder()
        {
            // Stored out of order: the time row first, two rows side by side at the top.
            PrintModel[] mark = { Txt("time", "时间", "[时间]", 90, 0), Txt("mealCode", "取餐号", "[取餐号]", 0, 1), Txt("goodsName", "商品名称", "[商品名称]", 0, 2) };
            // The test expects the name 40*30 to set the label size, so that 40 × 30 mm is shown
            // as 48 × 35.
            string id = Store("5", "40*30", mark);

            using (PrintModelConfig frm = Open("5", "40*30", id))
            {
                // Label paper is shown 8 mm wider and 5 mm taller than stated.
                Assert.Equal(PrintModel.MM2Inch(48), Get<Panel>(frm, "pnl_Model_Back").Width);
                Assert.Equal(PrintModel.MM2Inch(35), Get<Panel>(frm, "pnl_Model_Back").Height);
                Save(frm);
            }

            PrintModel[] saved = Saved(id);
            // mealCode and goodsName both sit at Y 0 and must share a TabIndex. time sits at Y 90
            // and must rank after them, although it was stored first.
            Assert.Equal(saved.Single(m => m.Id == "mealCode").TabIndex, saved.Single(m => m.Id == "goodsName").TabIndex);
            Assert.True(saved.Single(m => m.Id == "time").TabIndex > saved.Single(m => m.Id == "goodsName").TabIndex);
        }

        [Fact]
        public void AnUnknownTemplateTypeEndsTheLoadWithoutAnError()
        {
            // Type 99 is not a known template type; loading must not throw and must draw nothing,
            // and the id given does not have to exist.
            using (PrintModelConfig frm = Open("99", "测试小票", "manual-receipt-80"))
            {
                Assert.Empty(PaperTexts(frm));
            }
        }

        [Fact]
        public void PriceTemplateShowsItsLabelBackground()
        {
            // Stores the built-in priceModel_Sys1 model under its own name.
            string id = Store("3", "priceModel_Sys1", CacheData.GetModel("3", "priceModel_Sys1"));

            using (PrintModelConfig frm = Open("3", "priceModel_Sys1", id))
            {
                // The price label's paper panel must carry a background image and be 38 mm tall
                // after MM2Inch.
                Assert.NotNull(Get<Panel>(frm, "pnl_Model").BackgroundImage);
                Assert.Equal(PrintModel.MM2Inch(38), Get<Panel>(frm, "pnl_Model_Back").Height);
                Assert.Contains("[商品名称]", PaperTexts(frm));
            }
        }

        [Fact]
        public void MarkedTextDialogKeepsThePhoneHideSetting()
        {
            // Both constructors are used; the test checks only that Pre, Txt and PhoneHide read
            // back what was set on them.
            using (AddCustomTxt frm = new AddCustomTxt(true, true, ""))
            {
                frm.Pre = "电话：";
                frm.PhoneHide = 1;
                Assert.Equal(1, frm.PhoneHide);
                frm.PhoneHide = 2;
                Assert.Equal(2, frm.PhoneHide);
                Assert.Equal("电话：", frm.Pre);
            }
            using (AddCustomTxt frm = new AddCustomTxt(""))
            {
                frm.Txt = "谢谢惠顾";
                frm.PhoneHide = 0;
                Assert.Equal("谢谢惠顾", frm.Txt);
                Assert.Equal(0, frm.PhoneHide);
            }
        }

        [Fact]
        public void TableDialogWritesCellsThePrintModelDraws()
        {
            // 2 columns by 2 rows.
            PrintModel table = new PrintModel { Id = "table", IsImage = true, ImageType = 30202, MaxWidth = 200, FontSize = 9, Show = true, SubModels = new List<PrintModel>() };
            // The dialog builds its grid from the model, and the test expects 2 columns and 2
            // rows.
            using (EditTableModel frm = new EditTableModel(table))
            {
                DataGridView grid = Get<DataGridView>(frm, "dgv_Cells");
                Assert.Equal(2, grid.Columns.Count);
                Assert.Equal(2, grid.Rows.Count);
                // Only row 1, column 0 gets text, so exactly one cell is written back: X is the
                // column (0) and Y is the row (1).
                grid.Rows[1].Cells[0].Value = "签名";
                Get<TextBox>(frm, "txt_Title").Text = "验收单";
                Get<TextBox>(frm, "txt_Context").Text = "请签字确认";
                // OK writes the cell, the title and the context into the same model object that
                // was passed in, which the assertions read after the dialog is disposed.
                Call(frm, "btn_ok_Click", frm, EventArgs.Empty);
            }

            PrintModel cell = Assert.Single(table.SubModels);
            Assert.Equal(0, cell.X);
            Assert.Equal(1, cell.Y);
            Assert.Equal("签名", cell.ShowTxt);
            Assert.Equal("验收单", table.ShowTxt);
            Assert.Equal("请签字确认", table.Context);
            int h = 0;
            // Exec, starting from a height of 0, must yield an image part for the table and a text
            // part for its context.
            var printed = table.Exec(ref h, false);
            Assert.Contains(printed, p => p.image != null);
            Assert.Contains(printed, p => p.Content == "请签字确认");
        }

        static Process StartProgram(string args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Runs the editor exe under mono from the test output folder, quoting the path in case
            // it contains spaces.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "CashRegisterAppPrinter.exe") + "\" " + args)
            {
                UseShellExecute = false,
                WorkingDirectory = dir,
            };
            // MONO_IOMAP=all makes Mono resolve file paths case-insensitively and accept backslash
            // separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        [Fact]
        public void WithFewerThanTwoArgumentsTheProgramExits()
        {
            using (Process p = StartProgram("1"))
            {
                // One argument is fewer than the program needs. It must exit on its own with code
                // 0 within 90 s, and is killed otherwise so the run does not hang.
                bool exited = p.WaitForExit(90000);
                if (!exited)
                {
                    p.Kill();
                }
                Assert.True(exited);
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>The id of the running program started with this argument (found by its command line), or 0.</summary>
        static int FindProgram(string arg)
        {
            // Scans the numeric /proc directories; the template id is unique per test, so a
            // command line containing it belongs to the editor started here.
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (int.TryParse(Path.GetFileName(dir), out pid) && pid != Process.GetCurrentProcess().Id)
                {
                    try
                    {
                        // Zombie processes, whose stat shows state Z after the name, are skipped.
                        // A process that ends while being read raises IOException and is passed
                        // over.
                        if (File.ReadAllText(dir + "/cmdline").Contains(arg) && !File.ReadAllText(dir + "/stat").Contains(") Z "))
                        {
                            return pid;
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            return 0;
        }

        [Fact]
        public void StartedAs018StartsItOnAStoredTemplateTheProgramStaysOpen()
        {
            string id = Store("1", "测试小票", Receipt());

            // The editor is started for this template and must appear within about 5 s (50 × 100
            // ms).
            new PrintModelService().PrintModelShow("1", "测试小票", id);
            int pid = 0;
            for (int i = 0; i < 50 && pid == 0; i++)
            {
                Thread.Sleep(100);
                pid = FindProgram(id);
            }
            Assert.NotEqual(0, pid);
            try
            {
                // Past its start (about 10 s, settings and database) it still runs: the form is open.
                Thread.Sleep(25000);
                // After 25 s the same process must still be found.
                Assert.Equal(pid, FindProgram(id));
            }
            finally
            {
                // The process is killed only if that id still belongs to this editor, so an
                // unrelated process that reused the id is left alone.
                if (FindProgram(id) == pid)
                {
                    Process.GetProcessById(pid).Kill();
                }
            }
        }
    }
}
