/*
 * Keeps a local SQLite log of print jobs and turns those rows, or saved print templates, back into
 * preview images for the UI. Create reads order numbers, the table, goods names, a display type
 * and a reprint flag out of each job's JSON payload and inserts the row. GetPrintLogsByPage first
 * back-fills missing order numbers, then runs a count query and a page query built from the same
 * filters. GetPrintLogImage and GetPrintTemplateImage rebuild print jobs and render the first one
 * to a base64 JPEG through GetImgFromPrintJobs. Log rows and print templates are exchanged with a
 * sync peer through a stored update-time cursor, and GetJobId guards the shared recent-id list
 * with a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using CashRegisterApp.Common.DataAccess;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.Common.AppConfig;
using System.Drawing;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.PrintModelService.Components;
using CashRegisterApp.Common.Tools;
using System.IO;
using CashRegisterApp.Common.LogManager;
using PrintData = CashRegisterApp.PrintModelService.Components.PrintData;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Every member is static, so callers use the class without an instance. The only mutable state
    /// is isFontInstalled and JobIds, and all callers in the process share both.
    /// </summary>
    public class PrintLogsManager
    {
        /// <summary>
        /// Remembers a successful lookup in IsFontInstalled. It is set to true there and is never
        /// reset anywhere in this class.
        /// </summary>
        private static bool isFontInstalled = false;
        /// <summary>
        /// 创建打印日志
        /// </summary>
        public static PrinterLog Create(string ptsFn, string pName, string netPrint, int ptsWidth, string dataStr, string modelStr)
        {
            // Shortest overload. It passes rePrint "0", height 0 and empty ptsFnP1 and ptsFnP2.
            // jobId is left at its empty default, so the full overload generates a new id.
            return PrintLogsManager.Create(ptsFn, pName, netPrint, ptsWidth, dataStr, modelStr, "0", 0, "", "");
        }

        public static PrinterLog Create(string ptsFn, string pName, string netPrint, int ptsWidth, string dataStr, string modelStr, string rePrint)
        {
            // Same as the shortest overload, except that the caller's rePrint is kept as the
            // starting value. GetRePrintStatsByDataStr can still raise it to "1" from the payload.
            return PrintLogsManager.Create(ptsFn, pName, netPrint, ptsWidth, dataStr, modelStr,rePrint, 0, "", "");
        }

        /// <summary>
        /// Builds a PrinterLog from the job arguments and the JSON payload dataStr, inserts it and
        /// returns it. dataStr must be a JSON object: GetTableDescByDataStr and several branches of
        /// GetPTSTypeByFnAndDataStr and GetRePrintStatsByDataStr parse it without catching errors,
        /// so bad text throws before the insert. The order-number, third-number and goods-name
        /// readers catch and log their own errors and return "".
        /// </summary>
        public static PrinterLog Create(string ptsFn, string pName, string netPrint, int ptsWidth, string dataStr, string modelStr,string rePrint,int ptsHeight, string ptsFnP1 = "", string ptsFnP2 = "",string jobId="")
        {
            PrinterLog printLog = new PrinterLog();
            // A jobId supplied by the caller is reused, so CheckNetPrintLog can store the row
            // under the id it was asked about. Otherwise GetJobId builds a new id from the
            // configured appSn.
            printLog.jobId = string.IsNullOrEmpty(jobId) ? GetJobId(global::CashRegisterApp.Common.AppConfig.Config.appSn) : jobId;
            printLog.printer = pName;
            printLog.net = netPrint;
            // netPrint "3" is handled apart from other values here and in state and errorMsg
            // below. Such rows get a fixed printer label instead of the payload's tmNameCn, and
            // they are stored with state "1" and the success message rather than "0" and the
            // pending message.
            printLog.tmNameCn = netPrint == "3" ? RenriTecConfig.zh("KDS打印机") : GetTmNameCnByDataStr(dataStr);
            printLog.appSn = CashRegisterApp.Common.AppConfig.Config.appSn;
            printLog.orderNo = GetOrderNoByDataStr(dataStr);
            printLog.thirdNo = GetThirdOrderNoByDataStr(dataStr);
            // An orderNo longer than 16 characters is moved into thirdNo, replacing any
            // thirdOrderNo read just above, and orderNo becomes empty. For example, a 20-character
            // orderNo ends up as thirdNo with orderNo "". ExtractOrderNoFromDataStr applies the
            // same 16-character limit, so the back-fill never writes such a value back as orderNo.
            if (!string.IsNullOrEmpty(printLog.orderNo) && printLog.orderNo.Length > 16)
            {
                printLog.thirdNo = printLog.orderNo;
                printLog.orderNo = "";
            }
            printLog.tableDesc = GetTableDescByDataStr(dataStr);
            // Besides returning the template id, this also saves the model string as a template
            // row, so a non-empty modelStr writes to the template table before the log row is
            // written.
            printLog.ptsId = GetPTSIDByModelStr(modelStr);
            printLog.ptsType = GetPTSTypeByFnAndDataStr(ptsFn, dataStr);
            printLog.ptsWidth = ptsWidth.ToString();
            printLog.ptsHeight = ptsHeight.ToString();
            printLog.ptsFn = ptsFn;
            // ptsFnP1 is passed in as the kitchen print type, which decides which goods
            // GetKitchenPrintGoodsNames collects.
            printLog.goodsNm = GetGoodsNmByFnAndDataStr(ptsFn, dataStr, ptsFnP1);
            // crtDate keeps only the day, while updTm carries milliseconds.
            // GetLocalPrintLogNeedSync later takes updTm from the last row it returns and uses it
            // as the sync cursor.
            printLog.crtDate = DateTime.Now.ToString("yyyy-MM-dd");
            printLog.updTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff");
            printLog.dataStr = dataStr;
            printLog.ptsFnP1 = ptsFnP1;
            printLog.ptsFnP2 = ptsFnP2;
            // Starts from the caller's rePrint, but kitchen and receipt payloads can force it to
            // "1".
            printLog.rePrint = GetRePrintStatsByDataStr(ptsFn, dataStr, rePrint);
            printLog.state = netPrint == "3" ? "1" : "0";
            // New rows always start unsynced and not closed. SyncPrintLogs sets synced to "1" on
            // rows it receives.
            printLog.synced = "0";
            printLog.closed = "0";
            printLog.errorMsg = netPrint == "3" ? RenriTecConfig.zh("打印成功") : RenriTecConfig.zh("准备打印");
            // The insert is the last step, so an exception thrown by any derivation above leaves
            // no log row behind.
            SqliteAccessPrinterLog.CreateLog(printLog);
            return printLog;
        }

        /// <summary>
        /// Returns the log row with the given id if one exists. Otherwise it creates a
        /// network-print row (net "1") from the request JSON, keyed by that same id.
        /// </summary>
        public static PrinterLog CheckNetPrintLog(string id, string cxt)
        {
            // cxt is deserialized before the lookup, so it must be valid JSON even when the row
            // already exists and the result is not used.
            NetPrintDataReqData reqData = JsonConvert.DeserializeObject<NetPrintDataReqData>(cxt);
            PrinterLog printerLog = SqliteAccessPrinterLog.GetPrinterLog(id);
            if (printerLog != null)
            {
                return printerLog;
            }

            // Maps the request onto Create: width_p becomes the width, modelStr is empty so no
            // template is saved, printType becomes ptsFnP1 (which drives kitchen goods-name
            // extraction), and id becomes the jobId.
            return Create(reqData.printFn, reqData.pName, "1", reqData.width_p, reqData.dataStr, "", "0", 0, reqData.printType,"", id);
        }

        /// <summary>
        /// 获取打印日志查询条件数据
        /// </summary>
        public static string GetPrintLogsOptions()
        {
            // Collects the distinct appSn, tmNameCn and ptsType values from the stored logs and
            // serializes them to JSON for the query filters.
            return JsonConvert.SerializeObject(new PrinterLogOptions()
            {
                appSns = SqliteAccessPrinterLog.GetAppSns(),
                tmNameCns = SqliteAccessPrinterLog.GetTmNameCns(),
                ptsTypes = SqliteAccessPrinterLog.GetPTSTypes()
            });
        }

        /// <summary>
        /// 分页获取打印日志数据
        /// </summary>
        public static string GetPrintLogsByPage(string paramStr)
        {
            // Repairs missing order numbers before querying, so rows that the cache or their own
            // payload can fix already come back filled in on this page.
            PrintLogsByPageReqData reqData = JsonConvert.DeserializeObject<PrintLogsByPageReqData>(paramStr);
            FillEmptyOrderNoForQuery(reqData);
            return JsonConvert.SerializeObject(GetPrintLogsByPageAction(reqData));
        }

        /// <summary>
        /// 查询前先修复订单号为空的打印历史（优先从订单缓存补齐）
        /// </summary>
        private static void FillEmptyOrderNoForQuery(PrintLogsByPageReqData reqData)
        {
            // Selects rows with an empty or null orderno but a non-empty thirdno, narrowed by the
            // same filters that GetPrintLogsByPageSql applies, so repair work is limited to rows
            // the page query can show.
            string whereSql = "(orderno = '' or orderno is null) and thirdno is not null and thirdno <> ''";
            if (!string.IsNullOrEmpty(reqData.appSn))
            {
                whereSql += " and appsn = '" + SqlEscape(reqData.appSn) + "'";
            }
            if (!string.IsNullOrEmpty(reqData.tmNameCn))
            {
                whereSql += " and tmnamecn = '" + SqlEscape(reqData.tmNameCn) + "'";
            }
            if (!string.IsNullOrEmpty(reqData.ptsType))
            {
                whereSql += " and ptstype = '" + SqlEscape(reqData.ptsType) + "'";
            }
            if (!string.IsNullOrEmpty(reqData.orderNo))
            {
                // Suffix match on either column. Searching "1234" matches any order or third
                // number ending in 1234, because the pattern is '%1234'.
                whereSql += " and (orderno like '%" + SqlEscape(reqData.orderNo) + "' or thirdno like '%" + SqlEscape(reqData.orderNo) + "')";
            }
            if (!string.IsNullOrEmpty(reqData.dateStart))
            {
                whereSql += " and crttm >= '" + SqlEscape(reqData.dateStart) + "'";
            }
            if (!string.IsNullOrEmpty(reqData.dateEnd))
            {
                whereSql += " and updtm <= '" + SqlEscape(reqData.dateEnd) + "'";
            }

            // Only the first table of the result set is read, and only thirdno and datastr are
            // fetched, since nothing else is needed to work out an order number.
            DataTable dt = SqliteAccessPrinter.ExecuteDataSet("select thirdno, datastr from t_saas_printer_log where " + whereSql).Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }

            List<string> updateSqls = new List<string>();
            // Each distinct thirdNo is resolved once, because the single update written for it
            // below covers every row that shares that thirdNo.
            HashSet<string> processedThirdNos = new HashSet<string>();
            foreach (DataRow row in dt.Rows)
            {
                string thirdNo = row["thirdno"].ToString();
                if (string.IsNullOrEmpty(thirdNo) || processedThirdNos.Contains(thirdNo))
                {
                    continue;
                }

                processedThirdNos.Add(thirdNo);
                // The order-number cache is tried first. Only if it has nothing does the row's own
                // payload supply an orderNo, through ExtractOrderNoFromDataStr.
                string orderNo = MealCacheData.GetOrderKvs_OrderNo(thirdNo);
                if (string.IsNullOrEmpty(orderNo))
                {
                    orderNo = ExtractOrderNoFromDataStr(row["datastr"] == null ? "" : row["datastr"].ToString());
                }

                if (!string.IsNullOrEmpty(orderNo))
                {
                    // The update is keyed by thirdno and still requires an empty orderNo, so rows
                    // already filled are never overwritten. It does not repeat the query filters,
                    // so matching rows outside the current filter are repaired too.
                    updateSqls.Add("update t_saas_printer_log set orderno = '" + SqlEscape(orderNo) + "' where thirdno = '" + SqlEscape(thirdNo) + "' and (orderNo='' or orderNo is null)");
                }
            }

            if (updateSqls.Count > 0)
            {
                // All updates are handed over in one batch, and nothing runs when no order number
                // was found.
                SqliteAccessPrinter.ExecuteNonQuery(updateSqls);
            }
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside the quoted SQL literal it is
        /// concatenated into. For example, O'B becomes O''B. null becomes "".
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the payload's orderNo only when it is between 1 and 16 characters long. Longer
        /// values are the ones Create moves into thirdNo, so they are refused here. Empty input or
        /// a parse failure gives "".
        /// </summary>
        private static string ExtractOrderNoFromDataStr(string dataStr)
        {
            if (string.IsNullOrEmpty(dataStr))
            {
                return "";
            }

            try
            {
                string fromData = GetValueFromJToken(JObject.Parse(dataStr), "orderNo");
                if (!string.IsNullOrEmpty(fromData) && fromData.Length <= 16)
                {
                    return fromData;
                }
            }
            catch
            {
            }

            return "";
        }

        private static PrintLogsByPageRspData GetPrintLogsByPageAction(PrintLogsByPageReqData reqData)
        {
            // Runs the count query first and the page query second, both built from the same
            // request, so pageCount and data describe the same filter. A null scalar counts as
            // zero rows.
            object count = SqliteAccessPrinter.ExecuteScalar(GetPrintLogsByPageSql(reqData, true));
            int totalCount = count == null ? 0 : Convert.ToInt32(count);
            return new PrintLogsByPageRspData()
            {
                data = SqliteAccessPrinterLog.GetPrinterLogsByPage(GetPrintLogsByPageSql(reqData, false)),
                pageCount = Convert.ToInt32(Math.Ceiling(totalCount / double.Parse(reqData.pageSize)))
            };
        }

        /// <summary>
        /// Builds either the count query (totalCount true) or the row query from the request
        /// filters. The count query returns before any limit is added. The row query is paged only
        /// when both pageSize and pageIdx are given.
        /// </summary>
        private static string GetPrintLogsByPageSql(PrintLogsByPageReqData reqData, bool totalCount)
        {
            // "1 = 1" lets every optional filter below be appended with a leading " and",
            // whichever filters are present.
            string sql = "select * from t_saas_printer_log where 1 = 1";
            if (totalCount) { sql = "select count(*) from t_saas_printer_log where 1 = 1"; }
            if (!string.IsNullOrEmpty(reqData.appSn))
            {
                sql += " and appsn = '" + SqlEscape(reqData.appSn) + "'";
            }

            if (!string.IsNullOrEmpty(reqData.tmNameCn))
            {
                sql += " and tmnamecn = '" + SqlEscape(reqData.tmNameCn) + "'";
            }

            if (!string.IsNullOrEmpty(reqData.ptsType))
            {
                sql += " and ptstype = '" + SqlEscape(reqData.ptsType) + "'";
            }

            if (!string.IsNullOrEmpty(reqData.orderNo))
            {
                sql += " and (orderno like '%" + SqlEscape(reqData.orderNo) + "' or thirdno like '%" + SqlEscape(reqData.orderNo) + "')";
            }

            if (!string.IsNullOrEmpty(reqData.dateStart))
            {
                // The start bound is checked against crttm and the end bound against updtm, and
                // both are inclusive comparisons with the quoted request strings.
                sql += " and crttm >= '" + SqlEscape(reqData.dateStart) + "'";
            }

            if (!string.IsNullOrEmpty(reqData.dateEnd))
            {
                sql += " and updtm <= '" + SqlEscape(reqData.dateEnd) + "'";
            }

            // Newest rows first. The clause is also appended to the count query, where it does not
            // change the count.
            sql += " order by crttm desc";
            if (totalCount)
            {
                return sql;
            }
            if (!string.IsNullOrEmpty(reqData.pageSize) && !string.IsNullOrEmpty(reqData.pageIdx))
            {
                // offset = (pageIdx - 1) * pageSize, with pageIdx starting at 1. For example,
                // pageIdx "3" and pageSize "20" produce "limit 40 ,20", which is rows 41 to 60.
                sql += " limit " + ((int.Parse(reqData.pageIdx) - 1) * int.Parse(reqData.pageSize)).ToString() + " ," + int.Parse(reqData.pageSize).ToString();
            }
            return sql;
        }

        /// <summary>
        /// 生成打印数据并返回base64图片
        /// </summary>
        public static string GetPrintLogImage(string paramStr)
        {
            // Loads the stored row by jobId and rebuilds its print jobs from the saved dataStr,
            // using the PrintJobsCreate method that matches ptsFn. The row must exist, because
            // printerLog is used without a null check. An unknown ptsFn returns "".
            PrintLogsBaseReqData reqData = JsonConvert.DeserializeObject<PrintLogsBaseReqData>(paramStr);
            PrinterLog printerLog = SqliteAccessPrinterLog.GetPrinterLog(reqData.jobId);
            switch (printerLog.ptsFn)
            {
                case "markPrint"://商品标签打印
                    // ptsWidth was stored as text by Create and is parsed back to an int for every
                    // case except pricePrint, where the stored text is passed on unparsed.
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().markPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), 0, 0, printerLog.dataStr));
                case "pkgMarkPrint"://预包装打印
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().pkgMarkPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), 0, 0, printerLog.dataStr));
                case "goodsExpireTimePrint"://食品标签
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().goodsExpireTimePrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), int.Parse(printerLog.ptsHeight), 0, 0, printerLog.dataStr));
                case "receiptPrint"://小票-17
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().receiptPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr, 1));
                case "drawInvoicePrint"://发票-24
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().DrawInvoicePrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "checkGoodsPrint"://盘点单
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().checkGoodsPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "scrapGoodsPrint"://报损单
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().scrapGoodsPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "allGoodsPrint"://商品库存表
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().allGoodsPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "cashierLogoutPrint"://交班-06
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().cashierLogoutPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr,""));
                case "saleInfoPrint"://商品销售报表
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().saleInfoPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "kitchenPrint"://后厨打印（旧）-01菜品制作单，02退菜单，03通知单
                    // Both kitchen variants get the stored ptsFnP1 as their print type, the same
                    // value that chose which goods names were logged.
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().kitchenPrint(printerLog.printer, printerLog.net, 0, printerLog.ptsFnP1, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "mealKitchenPrint"://后厨打印（新，餐饮）-01菜品制作单，02(退菜单，退菜整单)，03通知单
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().mealKitchenPrint(printerLog.printer, printerLog.net, 0, printerLog.ptsFnP1, int.Parse(printerLog.ptsWidth), printerLog.dataStr,""));
                case "pricePrint"://价签
                    // Price tags are rebuilt from the template stored under ptsId, which Create
                    // saved through GetPTSIDByModelStr. No width is passed to pricePrint itself,
                    // but the stored width still sizes the image.
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().pricePrint(printerLog.printer, printerLog.net, printerLog.dataStr, SqliteAccessPrinterLog.GetPTSModel(printerLog.ptsId)));
                case "preOrderNoPrint"://开台工单
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().preOrderNoPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "goodsPurchasePrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().goodsPurchasePrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "rechargePrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().rechargePrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "rechargeRefundPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().rechargeRefundPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "rechargeTimesCardPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().rechargeTimesCardPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "refundCardRefundPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().refundCardRefundPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "rechargeDetailPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().rechargeDetailPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "userTradeListPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().userTradeListPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "userCheckedCouponPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().userCheckedCouponPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "userLevelUpPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().userLevelUpPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "goBuyCardGradeRefundPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().goBuyCardGradeRefundPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "goodsMakePrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().goodsMakePrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "splitMachiningPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().splitMachiningPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "trustGoodsPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().trustGoodsPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "shiftHourDetailPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().shiftHourDetailPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "shiftOrderSourcePrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().shiftOrderSourcePrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "goodsUnitReportsPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().goodsUnitReportsPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "shiftSaleResDataPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().shiftSaleResDataPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "dishComplatePrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().dishComplatePrint(printerLog.printer, printerLog.net, 0, int.Parse(printerLog.ptsWidth), printerLog.dataStr, 1));
                case "mealOpenTablePrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().mealOpenTablePrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "mealUnionTablePrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().mealUnionTablePrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "scheduledOrderPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().scheduledOrderPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "openTablePrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().openTablePrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "preOrderListPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().preOrderListPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "mealGoodsDetailPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().mealGoodsDetailPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "mealCustomerLookPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().mealCustomerLookPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "mealGoodsTransPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().mealGoodsTransPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "mealReceiptPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().mealReceiptPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr, 1));
                case "buyCouponListItemPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().buyCouponListItemPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "goRefundByCouponPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().goRefundByCouponPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "shippingOrderPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().shippingOrderPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "returOrderPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().returOrderPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "purchaseOrderPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().purchaseOrderPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "lineUpPrint":
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().lineUpPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), printerLog.dataStr));
                case "common":
                    // Generic jobs store a CommonPrintData payload. A payload that deserializes to
                    // null renders as "" instead of an image.
                    CommonPrintData commonData = JsonConvert.DeserializeObject<CommonPrintData>(printerLog.dataStr);
                    if (commonData == null)
                    {
                        return "";
                    }
                    return GetImgFromPrintJobs(printerLog.ptsWidth, new PrintJobsCreate().CommonPrint(printerLog.printer, printerLog.net, int.Parse(printerLog.ptsWidth), commonData));
                default:
                    return "";
            }
        }

        public static string GetPrintTemplateImage(string paramStr)
        {
            // Renders a preview of a template against sample data. It uses the stored template for
            // templateId if there is one, or builds a temporary template from the request's
            // content and templateType. With neither, it returns "".
            PrintLogsBaseReqData reqData = JsonConvert.DeserializeObject<PrintLogsBaseReqData>(paramStr);
            LocalPrintTemplate template = LocalPrintTemplate.Get(reqData.templateId);
            if (template == null)
            {
                if (!string.IsNullOrEmpty(reqData.content) && !string.IsNullOrEmpty(reqData.templateType))
                {
                    // extraContent is empty for a temporary template, so a type "3" preview asks
                    // GetPriceTagWidth("") for its width, which usually falls through to the
                    // default of 80.
                    template = new LocalPrintTemplate()
                    {
                        templateType = reqData.templateType,
                        content = reqData.content,
                        extraContent = ""
                    };
                }
                else
                {
                    return "";
                }
            }

            // The sample payload comes from the cache entry "preview_" + templateType and must be
            // JSON object text, because JObject.Parse has no fallback here.
            string commonDataStr = CacheData.getItem("preview_" + template.templateType);
            var commonData = JObject.Parse(commonDataStr);
            // receiptLogo in the sample data is replaced with a local image under the
            // application's html/exec/images folder, so previews always show that file.
            string imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "html", "exec", "images","fzg1.png");
            commonData["receiptLogo"] = imagePath;
            commonDataStr = commonData.ToString();

            // Most templates come in pairs that differ only in paper width. For example, "1" and
            // "21" render at 80 while "2" and "20" render at 58 through the same ReceiptPrint
            // call.
            switch (template.templateType)
            {
                case "21":
                case "1":
                    return GetImgFromPrintJobs("80", new PrintModelService.Components.PrintModelService().ReceiptPrint(RenriTecConfig.zh("小票打印机"), "0", 80, commonDataStr, 1, template.content));
                case "20":
                case "2":
                    return GetImgFromPrintJobs("58", new PrintModelService.Components.PrintModelService().ReceiptPrint(RenriTecConfig.zh("小票打印机"), "0", 58, commonDataStr, 1, template.content));
                case "3":
                    // Price-tag templates keep their model name in extraContent, and the preview
                    // width is looked up from that name.
                    int ptW = GetPriceTagWidth(template.extraContent);//获取价签宽度
                    return GetImgFromPrintJobs(ptW.ToString(), new PrintJobsCreate().pricePrint(RenriTecConfig.zh("价签打印机"), "0", commonDataStr, template.content));
                case "4":
                    // Package and mark labels take their preview width from the cached label
                    // settings rather than a fixed 58 or 80.
                    return GetImgFromPrintJobs(GetPriceTagWidth(), new PrintModelService.Components.PrintModelService().PkgPrint(RenriTecConfig.zh("预包装打印机"), "0", commonDataStr, template.content));
                case "5":
                    return GetImgFromPrintJobs(GetPriceTagWidth(), new PrintModelService.Components.PrintModelService().MarkPrint(RenriTecConfig.zh("标签打印机"), "0", commonDataStr, template.content));
                case "6":
                    return GetImgFromPrintJobs("80", new PrintModelService.Components.PrintModelService().MealReceiptPrint(RenriTecConfig.zh("小票打印机"), "0", 80, commonDataStr, 1, template.content));
                case "7":
                    return GetImgFromPrintJobs("58", new PrintModelService.Components.PrintModelService().MealReceiptPrint(RenriTecConfig.zh("小票打印机"), "0", 58, commonDataStr, 1, template.content));
                case "18":
                    return GetImgFromPrintJobs("80", new PrintModelService.Components.PrintModelService().DepositPrint(RenriTecConfig.zh("小票打印机"), "0", 80, commonDataStr, template.content));
                case "19":
                    return GetImgFromPrintJobs("58", new PrintModelService.Components.PrintModelService().DepositPrint(RenriTecConfig.zh("小票打印机"), "0", 58, commonDataStr, template.content));
                case "8":
                case "16":
                    return GetImgFromPrintJobs("80", new PrintJobsCreate().cashierLogoutPrint(RenriTecConfig.zh("小票打印机"), "0", 80, commonDataStr, template.content));
                case "9":
                case "17":
                    return GetImgFromPrintJobs("58", new PrintJobsCreate().cashierLogoutPrint(RenriTecConfig.zh("小票打印机"), "0", 58, commonDataStr, template.content));
                case "10":
                case "31":
                case "30":
                case "32":
                case "33":
                case "34":
                    // Kitchen templates share one renderer and differ only in the print type
                    // passed to it. "10" keeps the default "00", and the if/else chain maps
                    // "30"→"07", "31"→"03", "32"→"02", "33"→"08" and "34"→"01". For example,
                    // template type "31" previews with print type "03".
                    string printType = "00";
                    if (template.templateType == "30")
                    {
                        printType = "07";
                    }
                    else if (template.templateType == "31")
                    {
                        printType = "03";
                    }
                    else if (template.templateType == "32")
                    {
                        printType = "02";
                    }
                    else if (template.templateType == "33")
                    {
                        printType = "08";
                    }
                    else if (template.templateType == "34")
                    {
                        printType = "01";
                    }
                    return GetImgFromPrintJobs("80", new PrintJobsCreate().mealKitchenPrint(RenriTecConfig.zh("后厨打印机"), "0", 0, printType, 80, commonDataStr, template.content));
                case "15":
                    // Type "15" renders exactly like type "10", with print type "00" at width 80.
                    return GetImgFromPrintJobs("80", new PrintJobsCreate().mealKitchenPrint(RenriTecConfig.zh("后厨打印机"), "0", 0, "00", 80, commonDataStr, template.content));
                case "13":
                    return GetImgFromPrintJobs("80", new PrintModelService.Components.PrintModelService().GoodsDetailPrint(RenriTecConfig.zh("小票打印机"), "0", 80, commonDataStr, template.content));
                case "14":
                    return GetImgFromPrintJobs("58", new PrintModelService.Components.PrintModelService().GoodsDetailPrint(RenriTecConfig.zh("小票打印机"), "0", 58, commonDataStr, template.content));
                case "11":
                    return GetImgFromPrintJobs("80", new PrintModelService.Components.PrintModelService().CustomerPrint(RenriTecConfig.zh("小票打印机"), "0", 80, commonDataStr, template.content));
                case "12":
                    return GetImgFromPrintJobs("58", new PrintModelService.Components.PrintModelService().CustomerPrint(RenriTecConfig.zh("小票打印机"), "0", 58, commonDataStr, template.content));
                case "22":
                    return GetImgFromPrintJobs("58", new PrintModelService.Components.PrintModelService().DishComplatePrint(RenriTecConfig.zh("小票打印机"), "0", 58, commonDataStr, template.content, 1));
                case "23":
                    return GetImgFromPrintJobs("80", new PrintModelService.Components.PrintModelService().DishComplatePrint(RenriTecConfig.zh("小票打印机"), "0", 80, commonDataStr, template.content, 1));
                case "24":
                    return GetImgFromPrintJobs("58", new PrintModelService.Components.PrintModelService().DrawInvoicePrint(RenriTecConfig.zh("小票打印机"), "0", 58, commonDataStr, template.content));
                case "25":
                    return GetImgFromPrintJobs("80", new PrintModelService.Components.PrintModelService().DrawInvoicePrint(RenriTecConfig.zh("小票打印机"), "0", 80, commonDataStr, template.content));
                case "26":
                    return GetImgFromPrintJobs("58", new PrintModelService.Components.PrintModelService().ScheduledPrint(RenriTecConfig.zh("小票打印机"), "0", 58, commonDataStr, template.content));
                case "27":
                    return GetImgFromPrintJobs("80", new PrintModelService.Components.PrintModelService().ScheduledPrint(RenriTecConfig.zh("小票打印机"), "0", 80, commonDataStr, template.content));
                case "28":
                    return GetImgFromPrintJobs("58", new PrintModelService.Components.PrintModelService().OpenTablePrint(RenriTecConfig.zh("小票打印机"), "0", 58, commonDataStr, template.content));
                case "29":
                    return GetImgFromPrintJobs("80", new PrintModelService.Components.PrintModelService().OpenTablePrint(RenriTecConfig.zh("小票打印机"), "0", 80, commonDataStr, template.content));
                case "35":
                    // The food expiry label passes 0 for both sizes to the renderer and takes its
                    // image width from the cached label settings.
                    return GetImgFromPrintJobs(GetPriceTagWidth(), new PrintModelService.Components.PrintModelService().GoodsExpireTimePrint(RenriTecConfig.zh("标签打印机"), "0", 0, 0, commonDataStr, template.content));
                default:
                    return "";
            }
        }

        /// <summary>
        /// Reads markWidth from the cached markSetInfo JSON and returns it as text. It returns "40"
        /// when the cache entry is empty. A non-empty entry must deserialize, because errors are
        /// not caught.
        /// </summary>
        private static string GetPriceTagWidth()
        {
            string markSetInfo = CacheData.getItem("markSetInfo");
            if (!string.IsNullOrEmpty(markSetInfo))
            {
                return JsonConvert.DeserializeObject<PrintData.MarkSetInfo>(markSetInfo).markWidth.ToString();
            }

            return "40";
        }

        /// <summary>
        /// Gives fixed widths to the built-in price models: Sys1 and Sys3 get 95, Sys2 gets 70 and
        /// Sys4 gets 50. Any other name, including an unlisted Sys name such as priceModel_Sys5, is
        /// looked up by name in the cached priceModelList. Anything not found gets 80. type must
        /// not be null.
        /// </summary>
        private static int GetPriceTagWidth(string type)
        {
            if (type.StartsWith("priceModel_Sys"))
            {
                switch (type)
                {
                    case "priceModel_Sys1":
                    case "priceModel_Sys3":
                        return 95;
                    case "priceModel_Sys2":
                        return 70;
                    case "priceModel_Sys4":
                        return 50;
                }
            }

            string priceModelList = CacheData.getItem("priceModelList");
            if (!string.IsNullOrWhiteSpace(priceModelList))
            {
                // Takes the first custom model whose name matches exactly. If two share a name,
                // the later ones are ignored.
                PrintData.CustomPriceModel priceModel = JsonConvert.DeserializeObject<List<PrintData.CustomPriceModel>>(priceModelList).FirstOrDefault(x => x.name == type);
                if (priceModel != null)
                {
                    return priceModel.width;
                }
            }

            return 80;
        }

        /// <summary>
        /// 定时删除本地打印日志
        /// </summary>
        public static void DeleteLogsByDate()
        {
            // Deletion rules live entirely in SqliteAccessPrinterLog, and this only triggers them.
            SqliteAccessPrinterLog.DeleteLogsByDate();
        }

        /// <summary>
        /// 获取需要同步到中枢的打印日志
        /// </summary>
        public static string GetLocalPrintLogNeedSync(out string newUptTime)
        {
            // The sync cursor is kept under the key "syncLogUptTime". Until one is stored, a fixed
            // fallback timestamp is used, so the first run sends every row the data layer selects
            // after it.
            string uptTime = SqliteAccessPrinterLog.getItem("syncLogUptTime");
            if (string.IsNullOrEmpty(uptTime))
            {
                uptTime = "2024-07-08 21:21:21";
            }

            // This computes the next cursor but does not save it. The caller passes newUptTime to
            // SetLocalPrintLogNeedUptTime once the returned JSON has been sent, so a failed send
            // leaves the cursor unchanged and the next call selects the same rows again.
            List<PrinterLog> logs = SqliteAccessPrinterLog.GetPrinterLogsNeedSync(uptTime);
            if (logs.Count == 0)
            {
                newUptTime = uptTime;
                return "";
            }

            // The new cursor is the updTm of the last row in the list the data layer returned.
            // With no rows, the old cursor is handed back and the method returns "".
            newUptTime = logs[logs.Count - 1].updTm;
            return JsonConvert.SerializeObject(logs);
        }

        /// <summary>
        /// 设置需要同步的日志最新时间
        /// </summary>
        public static void SetLocalPrintLogNeedUptTime(string newUptTime)
        {
            // Saves the cursor produced by GetLocalPrintLogNeedSync under the same key that method
            // reads.
            SqliteAccessPrinterLog.setItem("syncLogUptTime", newUptTime);
        }

        /// <summary>
        /// 同步本地外卖订单号
        /// </summary>
        public static void SetLocalPrintLogThirdOrderNos(List<ThirdOrderNoInfo> data)
        {
            // Applies each third-number-to-order-number pair to the local logs one call at a time.
            // data must not be null.
            for (int i = 0; i < data.Count; i++)
            {
                SqliteAccessPrinterLog.SetPrintLogsOrderNoByThirdNo(data[i].thirdOrderNo, data[i].orderNo);
            }
        }

        /// <summary>
        /// 同步打印日志
        /// </summary>
        public static string SyncPrintLogs(string request)
        {
            // Handles an incoming sync request. With ptsFlag "1" the data field holds templates,
            // which are saved. Otherwise it holds log rows, which are marked synced, given order
            // numbers where they can be resolved, and written over any local copies. data, and
            // appSn on the log path, must be present, because their ToString calls are not
            // null-checked.
            JToken jToken = JObject.Parse(request);
            if (jToken["ptsFlag"] != null && jToken["ptsFlag"].ToString() == "1")
            {
                return SyncPtsModels(jToken["data"].ToString());
            }

            string data = jToken["data"].ToString();
            string appSn = jToken["appSn"].ToString();
            List<ThirdOrderNoInfo> rspList = new List<ThirdOrderNoInfo>();
            List<PrinterLog> logs = JsonConvert.DeserializeObject<List<PrinterLog>>(data);
            List<string> sqls = new List<string>();
            for (int i = 0; i < logs.Count; i++)
            {
                logs[i].synced = "1";
                if (!string.IsNullOrEmpty(logs[i].thirdNo) && string.IsNullOrEmpty(logs[i].orderNo))
                {
                    // rspList doubles as a per-request memo. For example, if two rows carry
                    // thirdNo "T1", only the first queries MealCacheData and adds an entry, and
                    // the second copies that orderNo. An empty result is memoized too, so later
                    // rows with the same thirdNo also get it without another lookup.
                    List<string> thirds = rspList.Where(e => e.thirdOrderNo == logs[i].thirdNo).Select(e => e.orderNo).ToList();
                    if (thirds.Count == 0)
                    {
                        logs[i].orderNo = MealCacheData.GetOrderKvs_OrderNo(logs[i].thirdNo);
                        rspList.Add(new ThirdOrderNoInfo() { thirdOrderNo = logs[i].thirdNo, orderNo = logs[i].orderNo });
                    }
                    else
                    {
                        logs[i].orderNo = thirds[0];
                    }
                }

                // A delete statement followed by an insert for each row works as an upsert. All
                // statements go into one list and run together in a single ExecuteNonQuery call.
                sqls.Add(SqliteAccessPrinterLog.CreateLogDeleteSql(logs[i]));
                sqls.Add(SqliteAccessPrinterLog.CreateLogSql(logs[i]));
            }

            SqliteAccessPrinter.ExecuteNonQuery(sqls);
            // The reply returns the template ids this machine already holds for the sender's
            // appSn, together with the order numbers resolved above.
            return JsonConvert.SerializeObject(new SyncLocalPrintLogsRspData()
            {
                ptsIds = GetLocalPtsIds(appSn),
                data = rspList
            });
        }

        /// <summary>
        /// 同步打印模板
        /// </summary>
        private static string SyncPtsModels(string data)
        {
            // Saves each received template through SavePTS and replies with an empty RspBase. An
            // empty list saves nothing but still replies.
            List<PTSModelInfo> infos = JsonConvert.DeserializeObject<List<PTSModelInfo>>(data);
            for (int i = 0; i < infos.Count; i++)
            {
                SqliteAccessPrinterLog.SavePTS(infos[i]);
            }

            return JsonConvert.SerializeObject(new RspBase());
        }

        public static List<string> GetLocalPtsIds(string appSn)
        {
            // Passing null as the id filter lists every stored template for appSn, and only the
            // ptsId of each is returned.
            List<string> ptsIds = SqliteAccessPrinterLog.GetLocalPtsModels(appSn, null).Select(e => e.ptsId).ToList();
            return ptsIds;
        }

        public static List<PTSModelInfo> GetLocalPrintPtsNeedSync(string appSn, List<string> ptsIds)
        {
            // An empty id list is turned into null, so null and an empty list get the same result
            // from the data layer.
            return SqliteAccessPrinterLog.GetLocalPtsModels(appSn, ptsIds == null || ptsIds.Count == 0 ? null : ptsIds);
        }

        /// <summary>
        /// Returns the goods names, joined with "、", that a job of type ptsFn prints. The choice of
        /// JSON field or helper depends on ptsFn and ptsFnP1. Any exception from parsing or from a
        /// helper is caught and logged along with the payload, and then "" is returned, so a bad
        /// payload never stops Create.
        /// </summary>
        private static string GetGoodsNmByFnAndDataStr(string ptsFn, string dataStr,string ptsFnP1)
        {
            try
            {
                switch (ptsFn)
                {
                    case "markPrint"://商品标签打印
                        return GetValueFromJToken(JObject.Parse(dataStr), "goodsName");
                    case "pkgMarkPrint"://预包装打印
                        return GetValueFromJToken(JObject.Parse(dataStr), "goodsName");
                    case "goodsExpireTimePrint"://食品标签
                        return GetValueFromJToken(JObject.Parse(dataStr), "goodsName");
                    case "receiptPrint"://小票-17
                        return GetReceiptPrintGoodsNames(dataStr);
                    case "drawInvoicePrint"://发票-24
                        return "";
                    case "checkGoodsPrint"://盘点单
                        return GetCheckGoodsPrintGoodsNames(dataStr);
                    case "scrapGoodsPrint"://报损单
                        return GetScrapGoodsPrintGoodsNames(dataStr);
                    case "allGoodsPrint"://商品库存表
                        return GetAllGoodsPrintGoodsNames(dataStr);
                    case "cashierLogoutPrint"://交班-06
                        return "";
                    case "saleInfoPrint"://商品销售报表
                        return "";
                    case "kitchenPrint"://后厨打印（旧）-01菜品制作单，02退菜单，03通知单
                        return GetKitchenPrintGoodsNames(dataStr, ptsFnP1);
                    case "mealKitchenPrint"://后厨打印（新，餐饮）-01菜品制作单，02(退菜单，退菜整单)，03通知单
                        return GetKitchenPrintGoodsNames(dataStr, ptsFnP1);
                    case "pricePrint"://价签
                        return GetValueFromJToken(JObject.Parse(dataStr), "goodsName");
                    case "preOrderNoPrint"://开台工单
                        // Work-order payloads have no goods list, so their "context" text is
                        // logged in the goods-name column instead.
                        return GetValueFromJToken(JObject.Parse(dataStr), "context");
                    case "goodsPurchasePrint"://进货
                        return GetGoodsPurchasePrintGoodsNames(dataStr);
                    case "rechargePrint"://会员充值
                        return "";
                    case "rechargeRefundPrint"://会员充值退款
                        return "";
                    case "rechargeTimesCardPrint"://会员次卡
                        return "";
                    case "refundCardRefundPrint"://退卡
                        return "";
                    case "rechargeDetailPrint"://会员充值明细
                        return "";
                    case "userTradeListPrint"://会员消费列表
                        return "";
                    case "userCheckedCouponPrint"://核销优惠券
                        return GetValueFromJToken(JObject.Parse(dataStr), "couponName");
                    case "userLevelUpPrint":
                        return GetValueFromJToken(JObject.Parse(dataStr), "afterLevelName");
                    case "goBuyCardGradeRefundPrint":
                        return GetValueFromJToken(JObject.Parse(dataStr), "refundLevelName");
                    case "goodsMakePrint":
                        return GetGoodsMakePrintGoodsNames(dataStr);
                    case "splitMachiningPrint":
                        return GetSplitMachiningPrintGoodsNames(dataStr);
                    case "trustGoodsPrint":
                        return GetTrustGoodsPrintGoodsNames(dataStr);
                    case "shiftHourDetailPrint":
                        return "";
                    case "goodsUnitReportsPrint":
                        return "";
                    case "shiftSaleResDataPrint":
                        return "";
                    case "dishComplatePrint":
                        return GetDishComplatePrintGoodsNames(dataStr);
                    case "mealOpenTablePrint":
                        return "";
                    case "mealUnionTablePrint":
                        return "";
                    case "scheduledOrderPrint":
                        return GetScheduledOrderPrintGoodsNames(dataStr);
                    case "mealGoodsDetailPrint":
                        return GetMealGoodsDetailPrintGoodsNames(dataStr);
                    case "mealCustomerLookPrint":
                        return GetMealGoodsDetailPrintGoodsNames(dataStr);
                    case "mealGoodsTransPrint":
                        return GetMealGoodsTransPrintGoodsNames(dataStr);
                    case "mealReceiptPrint":
                        return GetReceiptPrintGoodsNames(dataStr);
                    default:
                        return "";
                }
            }
            catch (Exception ex)
            {
                //写异常日志
                Log.Write(LogType.error, "GetGoodsNmByFnAndDataStr", ex.Message);
                Log.Write(LogType.error, "打印数据", dataStr);
            }

            return "";
        }

        /// <summary>
        /// Picks the display type saved in ptsType, which also feeds the filter options. Receipt,
        /// kitchen, deposit and generic jobs take it from their payload, and the other types get a
        /// fixed label. Nothing is caught here, so a payload that fails to parse in those branches
        /// throws out of Create.
        /// </summary>
        private static string GetPTSTypeByFnAndDataStr(string ptsFn, string dataStr)
        {
            switch (ptsFn)
            {
                case "markPrint":
                    return RenriTecConfig.zh("标签单");
                case "pkgMarkPrint":
                    return RenriTecConfig.zh("预包装单");
                case "goodsExpireTimePrint":
                    return RenriTecConfig.zh("食品效期标签");
                case "receiptPrint"://小票-17
                    return GetReceiptPrintTitle(dataStr);
                case "drawInvoicePrint"://发票-24
                    return RenriTecConfig.zh("发票单");
                case "checkGoodsPrint"://盘点单
                    return RenriTecConfig.zh("盘点单");
                case "scrapGoodsPrint"://报损单
                    return RenriTecConfig.zh("报损单");
                case "allGoodsPrint"://商品库存表
                    return RenriTecConfig.zh("商品库存表");
                case "cashierLogoutPrint"://交班-06
                    return RenriTecConfig.zh("交班单");
                case "saleInfoPrint"://商品销售报表
                    return RenriTecConfig.zh("商品销售报表");
                case "kitchenPrint"://后厨打印（旧）-01菜品制作单，02退菜单，03通知单
                    return GetKitchenPrintTitle(dataStr);
                case "mealKitchenPrint"://后厨打印（新，餐饮）-01菜品制作单，02(退菜单，退菜整单)，03通知单
                    return GetKitchenPrintTitle(dataStr);
                case "pricePrint"://价签
                    return RenriTecConfig.zh("价签单");
                case "preOrderNoPrint"://开台工单
                    return RenriTecConfig.zh("开台工单");
                case "goodsPurchasePrint"://货流单
                    return RenriTecConfig.zh("货流单");
                case "rechargePrint"://会员充值
                    return RenriTecConfig.zh("充值单");
                case "rechargeRefundPrint"://会员充值退款
                    return RenriTecConfig.zh("充值退款单");
                case "rechargeTimesCardPrint"://会员次卡
                    return RenriTecConfig.zh("次卡购买");
                case "refundCardRefundPrint"://退卡
                    return RenriTecConfig.zh("次卡退款单");
                case "rechargeDetailPrint"://会员充值明细
                    return RenriTecConfig.zh("会员充值明细");
                case "userTradeListPrint"://会员消费列表
                    return RenriTecConfig.zh("会员消费明细");
                case "userCheckedCouponPrint":
                    return RenriTecConfig.zh("优惠券核销");
                case "userLevelUpPrint":
                    return RenriTecConfig.zh("等级购买");
                case "goBuyCardGradeRefundPrint":
                    return RenriTecConfig.zh("等级购买退款单");
                case "goodsMakePrint":
                    return RenriTecConfig.zh("生产制作单");
                case "splitMachiningPrint":
                    return RenriTecConfig.zh("拆分加工单");
                case "trustGoodsPrint":
                    return GetTrustGoodsPrintTitle(dataStr);
                case "shiftHourDetailPrint":
                    return RenriTecConfig.zh("交班时段统计");
                case "shiftOrderSourcePrint":
                    return RenriTecConfig.zh("订单来源统计");
                case "goodsUnitReportsPrint":
                    return RenriTecConfig.zh("销售单位统计");
                case "shiftSaleResDataPrint":
                    return RenriTecConfig.zh("收款概览");
                case "dishComplatePrint":
                    return RenriTecConfig.zh("划菜单");
                case "mealOpenTablePrint":
                    return RenriTecConfig.zh("押金支付凭证");
                case "mealUnionTablePrint":
                    return RenriTecConfig.zh("并台单");
                case "scheduledOrderPrint":
                    return RenriTecConfig.zh("预订单");
                case "mealGoodsDetailPrint":
                    return RenriTecConfig.zh("点菜整单");
                case "mealCustomerLookPrint":
                    return RenriTecConfig.zh("客单");
                case "mealGoodsTransPrint":
                    return RenriTecConfig.zh("前台转菜单");
                case "mealReceiptPrint":
                    return RenriTecConfig.zh("预结单");
                case "buyCouponListItemPrint":
                    return RenriTecConfig.zh("大礼包购买");
                case "goRefundByCouponPrint":
                    return RenriTecConfig.zh("大礼包退款");
                case "shippingOrderPrint":
                    return RenriTecConfig.zh("出货单");
                case "returOrderPrint":
                    return RenriTecConfig.zh("退货单");
                case "purchaseOrderPrint":
                    return RenriTecConfig.zh("进货单");
                case "lineUpPrint":
                    return RenriTecConfig.zh("排队单");
                case "common":
                    CommonPrintData commonData = JsonConvert.DeserializeObject<CommonPrintData>(dataStr);
                    if (commonData == null)
                    {
                        return "";
                    }
                    return commonData.title;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Reads tmNameCn from the payload. A parse error is logged together with the payload and
        /// gives "".
        /// </summary>
        private static string GetTmNameCnByDataStr(string dataStr)
        {
            try
            {
                string goodsTitle = GetValueFromJToken(JObject.Parse(dataStr), "tmNameCn");
                return goodsTitle;
            }
            catch (Exception ex)
            {
                //写异常日志
                Log.Write(LogType.error, "GetTmNameCnByDataStr", ex.Message);
                Log.Write(LogType.error, "打印数据", dataStr);
            }

            return "";
        }

        /// <summary>
        /// Reads thirdOrderNo from the payload. A parse error is logged and gives "", and Create
        /// may still overwrite the result with an orderNo longer than 16 characters.
        /// </summary>
        private static string GetThirdOrderNoByDataStr(string dataStr)
        {
            try
            {
                string goodsTitle = GetValueFromJToken(JObject.Parse(dataStr), "thirdOrderNo");
                return goodsTitle;
            }
            catch (Exception ex)
            {
                //写异常日志
                Log.Write(LogType.error, "GetThirdOrderNoByDataStr", ex.Message);
                Log.Write(LogType.error, "打印数据", dataStr);
            }

            return "";
        }

        /// <summary>
        /// Reads orderNo from the payload. A parse error is logged and gives "".
        /// </summary>
        private static string GetOrderNoByDataStr(string dataStr)
        {
            try
            {
                string goodsTitle = GetValueFromJToken(JObject.Parse(dataStr), "orderNo");
                return goodsTitle;
            }
            catch (Exception ex)
            {
                //写异常日志
                Log.Write(LogType.error, "GetOrderNoByDataStr", ex.Message);
                Log.Write(LogType.error, "打印数据", dataStr);
            }

            return "";
        }

        /// <summary>
        /// Joins the meal code and the first non-empty value of termName, tableNm and tableName
        /// with " / ". For example, mealCode "A12" and tableNm "T3" give "A12 / T3". Either part
        /// alone is returned on its own, and neither gives "". Unlike the neighbouring readers,
        /// this one does not catch parse errors.
        /// </summary>
        private static string GetTableDescByDataStr(string dataStr)
        {
            List<string> parts = new List<string>();
            JToken token = JObject.Parse(dataStr);
            string mealCode = GetValueFromJToken(token, "mealCode");
            string desk = GetValueFromJToken(token, "termName");
            if (string.IsNullOrEmpty(desk))
            {
                desk = GetValueFromJToken(token, "tableNm");
            }
            if (string.IsNullOrEmpty(desk))
            {
                desk = GetValueFromJToken(token, "tableName");
            }

            if (!string.IsNullOrEmpty(mealCode))
            {
                parts.Add(mealCode);
            }

            if (!string.IsNullOrEmpty(desk))
            {
                parts.Add(desk);
            }

            return parts.Count > 0 ? string.Join(" / ", parts) : "";
        }

        /// <summary>
        /// Raises the reprint flag to "1" for a kitchen job whose payload has rePrint "1" or one
        /// fixed reprint title, and for a receipt whose payload has a non-empty printCountDesc.
        /// Every other case keeps the caller's value.
        /// </summary>
        private static string GetRePrintStatsByDataStr(string ptsFn, string dataStr, string rePrint)
        {
            if (new string[] { "kitchenPrint", "mealKitchenPrint" }.Contains(ptsFn))
            {
                KitChenPrintData data = JsonConvert.DeserializeObject<KitChenPrintData>(dataStr);
                if (data.rePrint == "1")
                {
                    return "1";
                }

                if (data.title == RenriTecConfig.zh("补打点菜单"))
                {
                    return "1";
                }
            }

            if ("receiptPrint" == ptsFn)
            {
                string printCountDesc = GetValueFromJToken(JObject.Parse(dataStr), "printCountDesc");
                if (!string.IsNullOrEmpty(printCountDesc))
                {
                    return "1";
                }
            }

            return rePrint;
        }

        /// <summary>
        /// Derives the template id from modelStr with DecryptHelper.DecryptMD5 and saves the id,
        /// model string and current appSn, so GetPrintLogImage can later find the model by ptsId.
        /// Each Create with a model saves it again. An empty modelStr saves nothing and gives "".
        /// </summary>
        private static string GetPTSIDByModelStr(string modelStr)
        {
            if (string.IsNullOrEmpty(modelStr))
            {
                return "";
            }

            string ptsId = DecryptHelper.DecryptMD5(modelStr);
            SqliteAccessPrinterLog.SavePTS(new PTSModelInfo()
            {
                ptsId = ptsId,
                modelStr = modelStr,
                appSn = CashRegisterApp.Common.AppConfig.Config.appSn
            });
            return ptsId;
        }

        /// <summary>
        /// Renders only the first job of the list to a base64 JPEG. Widths of 58 and above are
        /// reduced by 7 unless isMark is set, so "80" becomes 73, "58" becomes 51 and "40" stays
        /// 40. A null or empty list, or a null bitmap, gives "". ptsWitdh must parse as an int.
        /// </summary>
        public static string GetImgFromPrintJobs(string ptsWitdh, List<PrintJob> printJobs, bool isMark = false)
        {
            if (printJobs == null || printJobs.Count == 0)
            {
                return "";
            }

            int ptsW = int.Parse(ptsWitdh);
            if (ptsW >= 58 && !isMark)//小票时打印宽度减7
            {
                ptsW -= 7;
            }

            // The font is set on the job before rendering, so each preview uses the configured
            // font or its installed fallback.
            printJobs[0].FontName = GetFontName();
            Bitmap bitmap = printJobs[0].GetBitmap(ptsW);
            if (bitmap == null)
            {
                return "";
            }

            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                var imageBytes = ms.ToArray();
                string imageBase64 = Convert.ToBase64String(imageBytes);
                // The bitmap is released after its bytes have been encoded, because this method is
                // its only user.
                bitmap.Dispose();
                return imageBase64;
            }
        }

        /// <summary>
        /// Like GetImgFromPrintJobs, but it renders at the exact width with no 7-point reduction
        /// and returns the bitmap itself. The caller owns the bitmap and must dispose it. A null or
        /// empty list gives null.
        /// </summary>
        public static Bitmap GetBitmapFromPrintJobs(string ptsWitdh, List<PrintJob> printJobs)
        {
            if (printJobs == null || printJobs.Count == 0)
            {
                return null;
            }

            int ptsW = int.Parse(ptsWitdh);

            printJobs[0].FontName = GetFontName();
            return printJobs[0].GetBitmap(ptsW);
        }

        /// <summary>
        /// Uses the cached fontName, or a fixed default font name when it is empty. If
        /// IsFontInstalled rejects the chosen name, a second fixed font name is returned instead.
        /// </summary>
        private static string GetFontName()
        {
            string fontName = CacheData.getItem("fontName");
            if (string.IsNullOrEmpty(fontName))
            {
                fontName = RenriTecConfig.zh("思源黑体 CN Light");
            }

            if (!IsFontInstalled(fontName))
            {
                return RenriTecConfig.zh("宋体");
            }
            return fontName;
        }

        /// <summary>
        /// Compares fontName with each installed family name, ignoring case. A match sets the
        /// static flag, after which later calls return true straight away without scanning. A miss
        /// is not remembered, so each miss repeats the scan.
        /// </summary>
        public static bool IsFontInstalled(string fontName)
        {
            if (isFontInstalled)
            {
                return true;
            }

            using (System.Drawing.Text.InstalledFontCollection installedFontCollection = new System.Drawing.Text.InstalledFontCollection())
            {
                foreach (var fontFamily in installedFontCollection.Families)
                {
                    if (fontFamily.Name.Equals(fontName, StringComparison.OrdinalIgnoreCase))
                    {
                        isFontInstalled = true;
                        return isFontInstalled;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Ids handed out recently, kept so that calls within the same millisecond still get
        /// distinct ids. Only GetJobId reads or changes this list.
        /// </summary>
        private static List<string> JobIds = new List<string>();
        private static string GetJobId(string appSn)
        {
            lock (JobIds)
            {
                // Once the list holds more than 50 ids, the 20 oldest are dropped (new ids are
                // appended at the end). For example, 51 entries become 31.
                if (JobIds.Count > 50)
                {
                    JobIds = JobIds.Skip(20).ToList();
                }

                int i = 0;
                string jobId;
                while (true)
                {
                    // An id is appSn + yyMMddHHmmssfff + counter. The counter starts at 0 and goes
                    // up only while the candidate is already in the list. For example, two calls
                    // in the same millisecond get the suffixes "0" and "1".
                    jobId = appSn + DateTime.Now.ToString("yyMMddHHmmssfff") + i.ToString();
                    if (!JobIds.Contains(jobId))
                    {
                        JobIds.Add(jobId);
                        break;
                    }
                    else
                    {
                        i++;
                    }
                }

                return jobId;
            }
        }


        /// <summary>
        /// Receipt payloads list their goods in detailList. A missing list throws, and
        /// GetGoodsNmByFnAndDataStr catches and logs that.
        /// </summary>
        private static string GetReceiptPrintGoodsNames(string dataStr)
        {
            ReceiptPrintData receiptPrintData = JsonConvert.DeserializeObject<ReceiptPrintData>(dataStr);
            List<string> names = new List<string>();
            for (int i = 0; i < receiptPrintData.detailList.Length; i++)
            {
                names.Add(receiptPrintData.detailList[i].goodsName);
            }

            return string.Join("、", names);
        }

        /// <summary>
        /// Stock-count payloads group goods under types, and each group has its own detailList.
        /// Names are collected group by group in payload order.
        /// </summary>
        private static string GetCheckGoodsPrintGoodsNames(string dataStr)
        {
            CheckGoodsPrintData checkGoodsPrintData = JsonConvert.DeserializeObject<CheckGoodsPrintData>(dataStr);
            List<string> names = new List<string>();
            for (int i = 0; i < checkGoodsPrintData.types.Length; i++)
            {
                foreach (var goodInfo in checkGoodsPrintData.types[i].detailList)
                {
                    names.Add(goodInfo.goodsName);
                }
            }

            return string.Join("、", names);
        }

        /// <summary>
        /// Loss reports reuse CheckGoodsPrintData but are read through the flat detailList instead
        /// of types.
        /// </summary>
        private static string GetScrapGoodsPrintGoodsNames(string dataStr)
        {
            CheckGoodsPrintData checkGoodsPrintData = JsonConvert.DeserializeObject<CheckGoodsPrintData>(dataStr);
            List<string> names = new List<string>();
            for (int i = 0; i < checkGoodsPrintData.detailList.Length; i++)
            {
                names.Add(checkGoodsPrintData.detailList[i].goodsName);
            }

            return string.Join("、", names);
        }

        /// <summary>
        /// Stock tables have the same grouped shape as stock counts and are read the same way.
        /// </summary>
        private static string GetAllGoodsPrintGoodsNames(string dataStr)
        {
            CheckGoodsPrintData data = JsonConvert.DeserializeObject<CheckGoodsPrintData>(dataStr);
            List<string> names = new List<string>();
            for (int i = 0; i < data.types.Length; i++)
            {
                foreach (var goodInfo in data.types[i].detailList)
                {
                    names.Add(goodInfo.goodsName);
                }
            }

            return string.Join("、", names);
        }

        /// <summary>
        /// The goods read depend on printType. "00" takes every goods entry across all groups, "01"
        /// and "03" take the single goodsInfo, and "02" takes only the first group. Any other type
        /// gives "".
        /// </summary>
        private static string GetKitchenPrintGoodsNames(string dataStr, string printType)
        {
            KitChenPrintData data = JsonConvert.DeserializeObject<KitChenPrintData>(dataStr);
            List<string> names = new List<string>();
            if (printType == "00")
            {
                for (int i = 0; i < data.goodsTypes.Length; i++)
                {
                    for (int j = 0; j < data.goodsTypes[i].goods.Length; j++)
                    {
                        names.Add(data.goodsTypes[i].goods[j].goodsName);
                    }
                }
            }
            else if (printType == "01" || printType == "03")
            {
                names.Add(data.goodsInfo.goodsName);
            }
            else if(printType == "02")
            {
                for (int i = 0; i < data.goodsTypes[0].goods.Length; i++)
                {
                    names.Add(data.goodsTypes[0].goods[i].goodsName);
                }
            }

            return string.Join("、", names);
        }

        /// <summary>
        /// Purchase payloads carry a flat goods array.
        /// </summary>
        private static string GetGoodsPurchasePrintGoodsNames(string dataStr)
        {
            GoodsPurchaseData data = JsonConvert.DeserializeObject<GoodsPurchaseData>(dataStr);
            List<string> names = new List<string>();
            for (int i = 0; i < data.goods.Length; i++)
            {
                names.Add(data.goods[i].goodsName);
            }

            return string.Join("、", names);
        }

        /// <summary>
        /// Production payloads carry a flat goods array.
        /// </summary>
        private static string GetGoodsMakePrintGoodsNames(string dataStr)
        {
            GoodsMakeData goodsMake = JsonConvert.DeserializeObject<GoodsMakeData>(dataStr);
            List<string> names = new List<string>();
            for (int i = 0; i < goodsMake.goods.Length; i++)
            {
                names.Add(goodsMake.goods[i].goodsName);
            }

            return string.Join("、", names);
        }

        /// <summary>
        /// Split-processing payloads carry a flat goods array.
        /// </summary>
        private static string GetSplitMachiningPrintGoodsNames(string dataStr)
        {
            SplitMachiningData data = JsonConvert.DeserializeObject<SplitMachiningData>(dataStr);
            List<string> names = new List<string>();
            for (int i = 0; i < data.goods.Length; i++)
            {
                names.Add(data.goods[i].goodsName);
            }

            return string.Join("、", names);
        }

        /// <summary>
        /// Deposit payloads list their items in detailList.
        /// </summary>
        private static string GetTrustGoodsPrintGoodsNames(string dataStr)
        {
            TrustGoodsPrintData data = JsonConvert.DeserializeObject<TrustGoodsPrintData>(dataStr);
            List<string> names = new List<string>();
            for (int i = 0; i < data.detailList.Length; i++)
            {
                names.Add(data.detailList[i].goodsName);
            }

            return string.Join("、", names);
        }

        /// <summary>
        /// A line with a non-empty pkgList contributes its package items' names instead of its own.
        /// Any other line contributes its own goodsName.
        /// </summary>
        private static string GetDishComplatePrintGoodsNames(string dataStr)
        {
            KitChenGoodsComplatePrintData data = JsonConvert.DeserializeObject<KitChenGoodsComplatePrintData>(dataStr);
            List<string> names = new List<string>();
            for (int i = 0; i < data.detailList.Length; i++)
            {
                if (data.detailList[i].pkgList != null && data.detailList[i].pkgList.Length > 0)
                {
                    foreach (var goodInfo in data.detailList[i].pkgList)
                    {
                        names.Add(goodInfo.goodsName);
                    }
                }
                else
                {
                    var goodInfo = data.detailList[i];
                    names.Add(goodInfo.goodsName);
                }
            }

            return string.Join("、", names);
        }

        /// <summary>
        /// Scheduled orders use specGoodsName rather than goodsName. A null or empty goodsList
        /// gives "".
        /// </summary>
        private static string GetScheduledOrderPrintGoodsNames(string dataStr)
        {
            ScheduledOrderData data = JsonConvert.DeserializeObject<ScheduledOrderData>(dataStr);
            List<string> names = new List<string>();
            if (data.goodsList != null && data.goodsList.Length > 0)
            {
                for (int i = 0; i < data.goodsList.Length; i++)
                {
                    names.Add(data.goodsList[i].specGoodsName);
                }
            }

            return string.Join("、", names);
        }

        /// <summary>
        /// Every goods entry in every group is collected. GetGoodsNmByFnAndDataStr uses this for
        /// both goods-detail and customer-view jobs.
        /// </summary>
        private static string GetMealGoodsDetailPrintGoodsNames(string dataStr)
        {
            KitChenPrintData data = JsonConvert.DeserializeObject<KitChenPrintData>(dataStr);
            List<string> names = new List<string>();
            for (int i = 0; i < data.goodsTypes.Length; i++)
            {
                foreach (var goodInfo in data.goodsTypes[i].goods)
                {
                    names.Add(goodInfo.goodsName);
                }
            }

            return string.Join("、", names);
        }

        /// <summary>
        /// Takes the first group's goods when groups exist, and otherwise the single goodsInfo.
        /// </summary>
        private static string GetMealGoodsTransPrintGoodsNames(string dataStr)
        {
            KitChenPrintData data = JsonConvert.DeserializeObject<KitChenPrintData>(dataStr);
            List<string> names = new List<string>();
            if (data.goodsTypes.Length > 0)
            {
                for (int i = 0; i < data.goodsTypes[0].goods.Length; i++)
                {
                    names.Add(data.goodsTypes[0].goods[i].goodsName);
                }
            }
            else
            {
                names.Add(data.goodsInfo.goodsName);
            }

            return string.Join("、", names);
        }

        /// <summary>
        /// A missing titleDesc defaults to a label that is in the accepted list, so the first check
        /// returns it. orderState is consulted only when titleDesc holds some other text. In that
        /// case "02" to "05" and "06" give the settled label, "00" the cancel label, "01" the
        /// pre-settlement label and "99" the refund label. A missing orderState defaults to "05".
        /// </summary>
        private static string GetReceiptPrintTitle(string dataStr)
        {
            JToken token = JObject.Parse(dataStr);
            string titleDesc = GetValueFromJToken(token, "titleDesc", RenriTecConfig.zh("结账单"));
            if (new string[] { RenriTecConfig.zh("挂账单"), RenriTecConfig.zh("销账单"), RenriTecConfig.zh("结账单"), RenriTecConfig.zh("取消单"), RenriTecConfig.zh("退款单") }.Contains(titleDesc))
            {
                return titleDesc;
            }

            string orderState = GetValueFromJToken(token, "orderState", "05");//会员小票存在
            if (new string[] { "02", "03", "04", "05", "06" }.Contains(orderState))
            {
                return RenriTecConfig.zh("结账单");
            }
            else if (orderState == "00")
            {
                return RenriTecConfig.zh("取消单");
            }
            else if (orderState == "01")
            {
                return RenriTecConfig.zh("预结单");
            }
            else if (orderState == "99")
            {
                return RenriTecConfig.zh("退款单");
            }

            return RenriTecConfig.zh("结账单");
        }

        /// <summary>
        /// A missing title reads as "", so EndsWith is never called on null. The rules are tried in
        /// order: a title with the notice suffix is kept, five fixed titles are kept, any title
        /// containing the return marker is reduced to the single return label, and everything else
        /// becomes the production label.
        /// </summary>
        private static string GetKitchenPrintTitle(string dataStr)
        {
            JToken token = JObject.Parse(dataStr);
            string title = GetValueFromJToken(token, "title");
            if (title.EndsWith(RenriTecConfig.zh("通知单")))
            {
                return title;
            }
            else if (new string[] { RenriTecConfig.zh("催菜单"), RenriTecConfig.zh("转菜单"), RenriTecConfig.zh("起菜单"), RenriTecConfig.zh("叫起单"), RenriTecConfig.zh("换台单") }.Contains(title))
            {
                return title;
            }
            else if (new string[] { RenriTecConfig.zh("退菜单"), RenriTecConfig.zh("退菜整单") }.Contains(title) || title.IndexOf(RenriTecConfig.zh("退菜单")) > -1)
            {
                return RenriTecConfig.zh("退菜单");
            }
            else
            {
                return RenriTecConfig.zh("制作单");
            }
        }

        /// <summary>
        /// An explicit title wins. Otherwise a non-empty takeTm picks the take-out label, and its
        /// absence picks the deposit label.
        /// </summary>
        private static string GetTrustGoodsPrintTitle(string dataStr)
        {
            TrustGoodsPrintData data = JsonConvert.DeserializeObject<TrustGoodsPrintData>(dataStr);
            if (!string.IsNullOrEmpty(data.title))
            {
                return data.title;
            }

            if (!string.IsNullOrEmpty(data.takeTm))
            {
                return RenriTecConfig.zh("取酒单");
            }

            return RenriTecConfig.zh("存酒单");
        }



        /// <summary>
        /// Returns def when the token is null, the key is missing, or the value's text is empty,
        /// and a JSON null also reads as empty. Values that are not strings come back as their JSON
        /// text, so 12 becomes "12".
        /// </summary>
        private static string GetValueFromJToken(JToken jToken, string key, string def = "")
        {

            if (jToken == null || jToken[key] == null)
            {
                return def;
            }

            string value = jToken[key].ToString();
            if (string.IsNullOrEmpty(value))
            {
                return def;
            }
            return value;
        }
    }
}
