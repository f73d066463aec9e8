/*
 * Drives PrintModelService against the local SQLite cache and checks the print jobs it builds. The
 * tests cover which text lines a receipt, shift report, deposit slip or timed-service receipt
 * yields and in what order, and how saved templates, wrapping and image cells change them. Each
 * test constructs a fresh service. The class constructor clears the cached receipt, takeout and
 * shift templates so printing falls back to the built-in ones, and the one test that saves a
 * template removes it again in finally. Lines reduces a job to its plain text rows, which is the
 * form most assertions read.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.PrintModelService.Components;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace PrintModel.Tests
{
    public class PrintModelTests
    {
        static PrintModelTests()
        {
            // The layout measures text on the X display, which the program's UI has open; under Mono
            // the first open of it can fail.
            for (int i = 0; i < 10; i++)
            {
                // Tries up to 10 times, 100 ms apart, to get a screen Graphics and disposes it at
                // once. If all tries fail the loop simply ends, and the tests meet the error
                // themselves.
                try { Graphics.FromHwnd(System.IntPtr.Zero).Dispose(); break; } catch (System.NotSupportedException) { System.Threading.Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so this reset runs before every test.
        /// </summary>
        public PrintModelTests()
        {
            SqliteAccess.Init();
            // No saved templates: every slip below prints with CacheData's built-in one.
            foreach (string key in new[] { "printModelJSON_Receipt80", "printModelJSON_Receipt58", "printModelJSON_Takeout80", "printModelJSON_Logout80" })
            {
                CacheData.removeItem(key);
            }
        }

        /// <summary>
        /// A two-item order of 3 units totalling 38.00 (2 × 12.00 + 14.00). orderType chooses
        /// between the receipt and takeout templates, and firstGoods lets a test put a long name in
        /// the first row.
        /// </summary>
        static string Receipt(string orderType = "01", string firstGoods = "珍珠奶茶")
        {
            return JsonConvert.SerializeObject(new
            {
                shopName = "小满奶茶店",
                orderNo = "20240105001",
                crtTm = "2024-01-05 12:00:00",
                cashierId = "张三",
                orderType,
                orderState = "02",
                guestsCount = 2,
                goodsNumbers = "3",
                orderAmt = "38.00",
                cashType = "现金",
                mealCode = "A018",
                cashierDis = new object[0],
                detailList = new[]
                {
                    new { goodsName = firstGoods, goodsNumber = "2", goodsPrice = "12.00", cashierDisPrice = "24.00" },
                    new { goodsName = "芒果布丁", goodsNumber = "1", goodsPrice = "14.00", cashierDisPrice = "14.00" },
                },
            });
        }

        static List<string> Lines(PrintJob job)
        {
            // Keeps rows that are neither raw printer commands nor images; each remaining Content
            // is one printed line.
            return job.printInfos.Where(p => !p.IsCmd && p.printType == PrintType.PrintText).Select(p => p.Content).ToList();
        }

        [Fact]
        public void ReceiptPrintsShopGoodsAndTotalsWithTheDefaultTemplate()
        {
            // One copy on 80 mm paper; the test expects exactly one job, flagged as a network
            // print.
            List<PrintJob> jobs = new PrintModelService().ReceiptPrint("127.0.0.1", "1", 80, Receipt(), 1);

            PrintJob job = Assert.Single(jobs);
            Assert.True(job.netPrint);
            List<string> lines = Lines(job);
            // The shop name is the first text line. Label and value pairs such as 单号： print as one
            // line, while goods names and amounts are separate cells.
            Assert.Equal("小满奶茶店", lines[0]);
            Assert.Contains("单号：20240105001", lines);
            Assert.Contains("收银员：张三", lines);
            Assert.Contains("珍珠奶茶", lines);
            Assert.Contains("芒果布丁", lines);
            Assert.Contains("24.00", lines);
            Assert.Contains("合计数量：3", lines);
            Assert.Contains("实收金额", lines);
            // The paid amount prints as a label line plus a separate value line prefixed with the
            // currency sign.
            Assert.Contains("￥38.00", lines);
            Assert.Contains("支付方式：现金", lines);
            // Rows print top to bottom: the goods before the totals.
            Assert.True(lines.IndexOf("芒果布丁") > lines.IndexOf("珍珠奶茶"));
            Assert.True(lines.IndexOf("实收金额") > lines.IndexOf("芒果布丁"));
            // The command copy (ESC/POS) carries the same lines.
            Assert.Contains(job.printInfos, p => p.IsCmd && p.Content == "芒果布丁");
        }

        [Fact]
        public void ShiftReportPrintsCashierTotalsAndPaymentRows()
        {
            // Two payment rows whose counts (5 + 7) and amounts (200.00 + 256.00) add up to the
            // totals 12 and 456.00.
            string data = JsonConvert.SerializeObject(new
            {
                title = "交班单",
                shopName = "小满奶茶店",
                cashierId = "张三",
                loginTimeStr = "2024-01-05 08:00",
                logoutTimeStr = "2024-01-05 20:00",
                totalCount = "12",
                totalAmt = "456.00",
                totalGuestsCount = "20",
                paylst = new[] { new { name = "现金", count = "5", amt = "200.00" }, new { name = "微信", count = "7", amt = "256.00" } },
            });

            PrintJob job = Assert.Single(new PrintModelService().LogOutPrint("127.0.0.1", "1", 80, data));

            List<string> lines = Lines(job);
            Assert.Equal("交班单", lines[0]);
            Assert.Contains("收银员：张三", lines);
            // totalAmt prints behind the 营业额 label.
            Assert.Contains("营业额：456.00", lines);
            Assert.Contains("微信", lines);
            Assert.Contains("256.00", lines);
        }

        [Fact]
        public void ShiftReportGiftAndReturnListsHaveHeaderCells()
        {
            // A composite format for one list model. {0} is the list id and {1} its Y offset, and
            // the doubled braces are literal JSON braces. Its three cells sit at X 0, 100 and 200
            // in a 299-wide row.
            string list = "{{\"Id\":\"{0}\",\"Show\":true,\"Y\":{1},\"MaxWidth\":299,\"FontSize\":9,\"SubModels\":["
                + "{{\"Id\":\"{0}.goodsName\",\"ShowTxt\":\"[a]\",\"Show\":true,\"MaxWidth\":100,\"FontSize\":9}},"
                + "{{\"Id\":\"{0}.goodsNumber\",\"ShowTxt\":\"[b]\",\"Show\":true,\"X\":100,\"MaxWidth\":100,\"FontSize\":9}},"
                + "{{\"Id\":\"{0}.totalGoodsPrice\",\"ShowTxt\":\"[c]\",\"Show\":true,\"X\":200,\"MaxWidth\":99,\"FontSize\":9}}]}}";
            // Two lists stacked 60 apart, passed in as the template so the built-in one is not
            // used.
            string model = "[" + string.Format(list, "freeGoodsList", 0) + "," + string.Format(list, "backGoodsList", 60) + "]";
            // The items use freeGoods and backGoods field names that differ from the cell ids; the
            // assertions look only at the header cells.
            string data = JsonConvert.SerializeObject(new
            {
                title = "交班单",
                freeGoodsList = new[] { new { goodsName = "可乐", freeGoodsNumber = "1", freeGoodsPrice = "3.00" } },
                backGoodsList = new[] { new { goodsName = "雪碧", backGoodsNumber = "2", backGoodsPrice = "6.00" } },
            });

            // The fifth argument supplies the template JSON for this call.
            List<string> lines = Lines(new PrintModelService().LogOutPrint("127.0.0.1", "1", 80, data, model)[0]);
            // Each list's header row reads 商品名称/数量/金额.
            Assert.Equal(2, lines.Count(l => l == "数量"));
            // Each list contributes one header row, so each header word appears twice.
            Assert.Equal(2, lines.Count(l => l == "金额"));
        }

        [Fact]
        public void ReceiptPreviewRendersAtThePaperWidth()
        {
            PrintJob job = new PrintModelService().ReceiptPrint("127.0.0.1", "1", 80, Receipt(), 1)[0];
            // The font is set before GetHeight, so the height and the bitmap are measured with the
            // same face.
            job.FontName = "WenQuanYi Zen Hei";
            int height = job.GetHeight();

            using (Bitmap bitmap = job.GetBitmap(73))
            {
                // 73 mm wide and as long as the receipt, at 203 dpi, counted as PrintJob does.
                Assert.Equal(PrintInfo.MM2Inch((int)(73 * 203f / 96)), bitmap.Width);
                // Worked example for the width: 73 × 203 / 96 = 154.36, truncated to 154 before
                // MM2Inch converts it.
                Assert.Equal(PrintInfo.MM2Inch((int)(height * 203f / 96)), bitmap.Height);
            }
        }

        [Fact]
        public void ReceiptCopiesLongNamesAndTakeoutTemplate()
        {
            PrintModelService service = new PrintModelService();
            // A JSON null order gives no jobs, and so does a copy count of 0; a count of 2 gives
            // two jobs.
            Assert.Empty(service.ReceiptPrint("p", "1", 80, "null", 1));
            Assert.Empty(service.ReceiptPrint("p", "1", 80, Receipt(), 0));
            Assert.Equal(2, service.ReceiptPrint("p", "1", 80, Receipt(), 2).Count);

            // A name wider than its column wraps onto more lines, none wider than the column.
            string longName = "超大杯芝士奶盖四季春茶加珍珠加椰果加布丁";
            // On 58 mm paper the goods column is narrower, so this 20-character name has to wrap.
            List<string> lines = Lines(service.ReceiptPrint("p", "1", 58, Receipt("01", longName), 1)[0]);
            Assert.DoesNotContain(longName, lines);
            // Skips to the first line that begins the name, then joins the run of lines that are
            // pieces of it. The pieces must rebuild the name exactly, so nothing is dropped or
            // repeated in the wrap.
            Assert.Equal(longName, string.Concat(lines.SkipWhile(l => !longName.StartsWith(l)).TakeWhile(l => longName.Contains(l))));

            // Order type "02" prints with the takeout template, which shows the meal code.
            Assert.Contains("取餐号：A018", Lines(service.ReceiptPrint("p", "1", 80, Receipt("02"), 1)[0]));
            // With order type 01 the meal code line is absent.
            Assert.DoesNotContain("取餐号：A018", Lines(service.ReceiptPrint("p", "1", 80, Receipt("01"), 1)[0]));
        }

        [Fact]
        public void SavedTemplateReplacesTheDefault()
        {
            // Starts from the built-in type 1 model and hides its shop name; the print below then
            // reads the saved copy.
            List<CashRegisterApp.PrintModelService.Components.PrintModel> models = JsonConvert.DeserializeObject<List<CashRegisterApp.PrintModelService.Components.PrintModel>>(CacheData.GetModelJSON("1"));
            models.First(m => m.Id == "shopName").Show = false;
            // The save must report success; the cached key is removed in finally so later tests
            // use the built-in template again.
            Assert.True(CacheData.SavePrintModel("1", "", models));
            try
            {
                List<string> lines = Lines(new PrintModelService().ReceiptPrint("p", "1", 80, Receipt(), 1)[0]);
                Assert.DoesNotContain("小满奶茶店", lines);
                // A hidden shop name is still added at the foot of the receipt.
                Assert.Equal("门店名称：小满奶茶店", lines.Last());
            }
            finally
            {
                CacheData.removeItem("printModelJSON_Receipt80");
            }
        }

        [Fact]
        public void BarcodesAndQrCodesBecomeImages()
        {
            // The test expects ImageType 2 to render a bar code of the given Height, and ImageType
            // 1 a QR code of the given MaxWidth.
            var models = new List<CashRegisterApp.PrintModelService.Components.PrintModel>
            {
                new CashRegisterApp.PrintModelService.Components.PrintModel { Id = "barCode", Show = true, IsImage = true, ImageType = 2, MaxWidth = 200, Height = 40 },
                new CashRegisterApp.PrintModelService.Components.PrintModel { Id = "goodsName", Show = true, IsImage = true, ImageType = 1, MaxWidth = 120, Height = 100, Y = 60 },
            };
            PrintModelService service = new PrintModelService();

            // A valid EAN-13 and a Code 128 fallback both give a bar code image, and a URL a QR code.
            foreach (string code in new[] { "6901234567892", "A-0001" })
            {
                // The models go through a JSON round trip on each pass, so every call fills fresh
                // copies instead of the ones the previous pass used.
                List<PrintInfo> infos = service.ImplantationData(models.Select(m => JsonConvert.DeserializeObject<CashRegisterApp.PrintModelService.Components.PrintModel>(JsonConvert.SerializeObject(m))).ToList(),
                    new { barCode = code, goodsName = "http://127.0.0.1/invoice?no=1" });
                PrintInfo bar = infos.First(p => !p.IsCmd && p.Content == code);
                PrintInfo qr = infos.First(p => !p.IsCmd && p.Content.StartsWith("http"));
                Assert.Equal(PrintType.PrintImage, bar.printType);
                Assert.Equal(40, bar.image.Height);
                // The image must decode back to the input with ZXing, so the code has to be
                // readable, not just drawn.
                Assert.Equal(code, new ZXing.BarcodeReader().Decode(bar.image)?.Text);
                Assert.Equal(120, qr.image.Width);
                Assert.Equal("http://127.0.0.1/invoice?no=1", new ZXing.BarcodeReader().Decode(qr.image)?.Text);
            }
        }

        [Fact]
        public void TimedServiceChargePrintsTheDiscountedAmount()
        {
            // One timed session of 50.00 charged 40.00 after a discount; the default receipt has no
            // service section, so a "计费金额" row is added to the goods rows.
            JObject data = JObject.Parse(Receipt());
            // The amounts are in hundredths: cashierDisAmt 4000 / 100 gives the 40 the row shows.
            data["servicesGoodsList"] = JArray.FromObject(new[] { new { detailDurationData = new { ruleName = "包厢", beginTime = "2024-01-05 10:00:00", endTime = "2024-01-05 12:00:00", totalMins = 120, totalAmt = 5000, cashierDisAmt = 4000 } } });

            List<string> lines = Lines(new PrintModelService().ReceiptPrint("p", "1", 80, data.ToString(), 1)[0]);
            // The charged amount, 40 (not the list 50), stands in the row's amount column.
            Assert.Equal("40", lines[lines.IndexOf("计费金额") + 1]);
        }

        [Fact]
        public void RefundSlipPrintsWithATemplateWithoutADepositRow()
        {
            // A one-row template with only the shop name; the refund slip must still print from
            // it.
            string model = "[{\"Id\":\"shopName\",\"Name\":\"门店名称\",\"ShowTxt\":\"[门店名称]\",\"Show\":true,\"Y\":0,\"MaxWidth\":299,\"FontSize\":12}]";
            string data = JsonConvert.SerializeObject(new { shopName = "小满奶茶店", refundTm = "2024-01-05 13:00:00" });

            PrintJob job = Assert.Single(new PrintModelService().DepositPrint("p", "1", 80, data, model));
            Assert.Contains("小满奶茶店", Lines(job));
        }
    }
}
