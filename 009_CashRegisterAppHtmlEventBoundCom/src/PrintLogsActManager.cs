/*
 * Records print activities for the printer log in a local SQLite store and answers lookups against
 * it. A JSON act carries a tree of details, and each detail carries per-printer descriptions.
 * CreatePrintLogsAct numbers every node from a counter kept in SqliteAccessPrinterLog. It then
 * queues the whole act as JSON in a sync table and inserts one row per node into three linked
 * tables. QueryPrintLogsAct joins those tables by order number, retries with the third-party
 * number taken from MealCacheData, and fills in empty order numbers before grouping rows back into
 * acts. The sync helpers read and remove queued acts one at a time, and a cleanup drops rows older
 * than 14 days; the remaining classes are JSON shapes for other receipts.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.TransData.MealCluster;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class PrintLogsActManager
    {
        /// <summary>
        /// The JSON must deserialize to a PrintLogsActInfo whose detailList and every descList are
        /// non-null, because the ID loop reads their Count. If the input deserializes to null, for
        /// example the literal "null", nothing is written.
        /// </summary>
        public static void CreatePrintLogsAct(string data)
        {
            PrintLogsActInfo actInfo = JsonConvert.DeserializeObject<PrintLogsActInfo>(data);
            if (actInfo == null) {
                return;
            }

            // IDs come first because both the queued JSON copy and the table rows carry actId,
            // detailId and descId. Without this step both saves would store empty keys.
            CreateIdForActInfo(actInfo);
            //更新到同步表
            SaveToSyncForActInfo(actInfo);
            //更新到本地表
            SaveToDBForActInfo(actInfo);
        }

        /// <summary>
        /// Takes numbers from a persisted counter in depth-first order: the act, then each detail
        /// followed by its descriptions. With a stored value of "41" and two details of one
        /// description each, the act gets 42, detail one 43, its description 44, detail two 45, its
        /// description 46, and 46 is saved. A missing or empty value counts as 0, and a non-numeric
        /// one makes int.Parse throw before anything is written.
        /// </summary>
        static void CreateIdForActInfo(PrintLogsActInfo actInfo) {
            //计算起始ID
            string pIdnum = SqliteAccessPrinterLog.getItem("actIdNum");
            int idnum = string.IsNullOrEmpty(pIdnum) ? 0 : int.Parse(pIdnum);
            // The limit is checked only before the act's own increment. The details and
            // descriptions of that same act can still push the number a little past 1000000, and
            // the next act then restarts at 1.
            if (idnum >= 1000000) {
                idnum = 0;
            }
            idnum++;
            actInfo.actId = GetIdByNum(idnum);
            //补充订单号
            if (string.IsNullOrEmpty(actInfo.orderNo))
            {
                // Only an empty orderNo is filled, using the cached order keyed by thirdOrderNo. A
                // value supplied by the caller is kept.
                actInfo.orderNo = MealCacheData.GetOrderKvs_OrderNo(actInfo.thirdOrderNo);
            }
            //补充ID
            for (int i = 0; i < actInfo.detailList.Count; i++)
            {
                idnum++;
                actInfo.detailList[i].detailId = GetIdByNum(idnum);
                actInfo.detailList[i].actId = actInfo.actId;
                //非常规数据兼容
                if(string.IsNullOrEmpty(actInfo.detailList[i].crtTm))
                {
                    // Copying the parent's time gives each detail row a crtTm, which the 14-day
                    // cleanup filters on table by table.
                    actInfo.detailList[i].crtTm = actInfo.crtTm;
                }
                for (int j = 0; j < actInfo.detailList[i].descList.Count; j++)
                {
                    idnum++;
                    actInfo.detailList[i].descList[j].descId = GetIdByNum(idnum);
                    actInfo.detailList[i].descList[j].detailId = actInfo.detailList[i].detailId;
                    //非常规数据兼容
                    if (string.IsNullOrEmpty(actInfo.detailList[i].descList[j].crtTm))
                    {
                        // A description without its own time inherits the detail's time, which may
                        // itself have come from the act.
                        actInfo.detailList[i].descList[j].crtTm = actInfo.detailList[i].crtTm;
                    }
                }
            }
            //更新最新ID
            SqliteAccessPrinterLog.setItem("actIdNum", idnum.ToString());
        }

        /// <summary>
        /// Stores the whole act, IDs included, as one JSON row keyed by actId. Errors are logged
        /// and swallowed here, so SaveToDBForActInfo still runs when queueing fails.
        /// </summary>
        static void SaveToSyncForActInfo(PrintLogsActInfo actInfo) {
            string cxt = JsonConvert.SerializeObject(actInfo);
            // The serialized JSON has its single quotes doubled so it can sit inside the quoted
            // SQL literal.
            string sql = "insert into t_saas_printer_act_sync(actId,cxt) values('" + EscapeSql(actInfo.actId) + "','" + cxt.Replace("'", "''") + "')";
            //这里不用框架执行，避免失败提示
            try
            {
                SqliteAccessPrinterAct.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.LOG_NET_PRINTER, "BussPrinterSql", sql);
                Log.Write(LogType.LOG_MEAL_ERROR, "网络打印机", ex.Message);
            }
        }

        /// <summary>
        /// Builds one insert for the act, one per detail and one per description, then runs them in
        /// a single batch call. Nothing here catches errors, so a failure reaches the caller,
        /// unlike the sync-table insert. SyncPrintActs also calls this method directly with
        /// received acts, whose IDs are stored unchanged.
        /// </summary>
        static void SaveToDBForActInfo(PrintLogsActInfo actInfo) {
            List<string> sqlArys = new List<string>();
            //统一桌台描述字段
            List<string> tblist = new List<string>();
            if(!string.IsNullOrEmpty(actInfo.mealCode))
            {
                tblist.Add(actInfo.mealCode);
            }
            if(!string.IsNullOrEmpty(actInfo.tableNm))
            {
                tblist.Add(actInfo.tableNm);
            }
            // mealCode "A12" and tableNm "5" give "A12 / 5". If only one is set, that one is used
            // alone, and if neither is set the result is "".
            string tableDesc = tblist.Count > 0 ? string.Join(" / ", tblist) : "";
            //保存数据
            sqlArys.Add(string.Format("insert into t_saas_printer_act (actId,actName,ptsType,orderNo,thirdOrderNo,tableDesc,crtTm) values('{0}','{1}','{2}','{3}','{4}','{5}','{6}')",
                        EscapeSql(actInfo.actId), EscapeSql(actInfo.actName), EscapeSql(actInfo.ptsType), EscapeSql(actInfo.orderNo), EscapeSql(actInfo.thirdOrderNo), EscapeSql(tableDesc), EscapeSql(actInfo.crtTm)));
            // tableDesc and the order numbers are stored only on the act row. Detail rows link
            // through actId and description rows through detailId.
            for (int i = 0; i < actInfo.detailList.Count; i++)
            {
                var detail = actInfo.detailList[i];
                sqlArys.Add(string.Format("insert into t_saas_printer_act_detail (detailId,actId,goodsId,goodsName,pkgName,crtTm) values('{0}','{1}','{2}','{3}','{4}','{5}')",
                            EscapeSql(detail.detailId), EscapeSql(detail.actId), EscapeSql(detail.goodsId), EscapeSql(detail.goodsName), EscapeSql(detail.pkgName), EscapeSql(detail.crtTm)));
                for (int j = 0; j < detail.descList.Count; j++)
                {
                    var desc = detail.descList[j];
                    sqlArys.Add(string.Format("insert into t_saas_printer_act_printer (descId,detailId,tmNameCn,printerName,descInfo,crtTm) values('{0}','{1}','{2}','{3}','{4}','{5}')",
                                EscapeSql(desc.descId), EscapeSql(desc.detailId), EscapeSql(desc.tmNameCn), EscapeSql(desc.printerName), EscapeSql(desc.descInfo), EscapeSql(desc.crtTm)));
                }
            }
            //一起放进一个事务里
            SqliteAccessPrinterAct.ExecuteNonQuery(sqlArys);
        }

        /// <summary>
        /// The first pass uses the orderNo as given. If nothing matches, the cache maps that number
        /// to a third-party number and the query runs once more with it. rspData.data is never null
        /// here because QueryPrintLogsActBySql always creates the list.
        /// </summary>
        public static string QueryPrintLogsAct(string paramStr) {
            //根据单号查询
            PrintLogsActPrinterDescReqData reqData = JsonConvert.DeserializeObject<PrintLogsActPrinterDescReqData>(paramStr);
            PrintLogsActPrinterDescRspData rspData = QueryPrintLogsActExec(reqData);
            //如果查询无数据，尝试换一种单号去查询
            if(rspData.data.Count == 0)
            {
                string thirdOrderNo = MealCacheData.GetOrderKvs_ThirdOrderNo(reqData.orderNo);
                if(!string.IsNullOrEmpty(thirdOrderNo))
                {
                    // Overwriting reqData.orderNo makes the second SQL match the third-party
                    // number, both exactly against orderNo and as a suffix of thirdOrderNo.
                    reqData.orderNo = thirdOrderNo;
                    rspData = QueryPrintLogsActExec(reqData);
                }
            }
            return JsonConvert.SerializeObject(rspData);
        }

        /// <summary>
        /// Runs the query, then fills in any empty order numbers from the cache. When at least one
        /// update was issued, it runs the same SQL again so the returned rows, and the grouping
        /// that compares orderNo, see the new values.
        /// </summary>
        static PrintLogsActPrinterDescRspData QueryPrintLogsActExec(PrintLogsActPrinterDescReqData reqData)
        {
            string sql = CreateQueryPrintLogsActSql(reqData);
            Log.Write(LogType.LOG_NET_PRINTER, "漏菜打印排查SQL", sql);
            var rspData = QueryPrintLogsActBySql(sql);
            //检查本地是否有订单号，避免前置操作延迟问题
            if (CheckPrintLogsActOrderNo(rspData))
            {
                rspData = QueryPrintLogsActBySql(sql);
            }
            Log.Write(LogType.LOG_NET_PRINTER, "漏菜打印排查Data", "查询结果 " + rspData.data.Count + " 条");
            return rspData;
        }

        /// <summary>
        /// The goods-name filter sits in the ON clause of an inner join, so it removes non-matching
        /// details just as a WHERE clause would. An empty goodsName drops the filter.
        /// </summary>
        static string CreateQueryPrintLogsActSql(PrintLogsActPrinterDescReqData reqData)
        {
            StringBuilder sql = new StringBuilder();
            //查询语句，用join，提高查询速度
            sql.Append("select a.actName,a.tableDesc,a.orderNo,a.thirdOrderNo,d.goodsId,d.goodsName,d.pkgName,p.tmNameCn,p.printerName,p.descInfo,a.crtTm from t_saas_printer_act_printer p ");
            sql.Append("inner join t_saas_printer_act_detail d ");
            sql.Append("on p.detailId=d.detailId ");
            if (!string.IsNullOrEmpty(reqData.goodsName))
            {
                sql.Append(string.Format("and d.goodsName like '%{0}%' ", EscapeSql(reqData.goodsName)));
            }
            sql.Append("inner join t_saas_printer_act a on d.actId = a.actId ");
            // Matches acts whose orderNo equals the value or whose thirdOrderNo ends with it,
            // because the wildcard is placed only in front. A value of "123" therefore also
            // matches a thirdOrderNo of "AB123".
            sql.Append(string.Format("and (a.orderNo = '{0}' or a.thirdOrderNo like '%{0}') ", EscapeSql(reqData.orderNo)));
            // Newest acts come first. The merge step in QueryPrintLogsActBySql joins only
            // consecutive rows, so it depends on rows of one act coming out next to each other
            // under this ordering.
            sql.Append("order by a.crttm desc");
            return sql.ToString();
        }

        /// <summary>
        /// Turns each joined row into an act view holding one detail. A row whose crtTm, actName
        /// and orderNo equal those of the last group is appended to that group instead. For rows
        /// (t1,"Cook","A1",X), (t1,"Cook","A1",Y), (t0,"Cook","A1",Z), the result is two groups,
        /// the first holding X and Y. On an exception the SQL and message are logged, and the
        /// groups built so far are returned.
        /// </summary>
        static PrintLogsActPrinterDescRspData QueryPrintLogsActBySql(string sql)
        {
            PrintLogsActPrinterDescRspData rspData = new PrintLogsActPrinterDescRspData();
            rspData.data = new List<PrintLogsActPrinterDescView>();
            try {
                DataTable table = SqliteAccessPrinterAct.ExecuteDataSet(sql).Tables[0];
                if (table == null || table.Rows.Count == 0)
                {
                    return rspData;
                }
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    PrintLogsActPrinterDescView viewInfo = new PrintLogsActPrinterDescView()
                    {
                        actName = table.Rows[i]["actName"].ToString(),
                        tableDesc = table.Rows[i]["tableDesc"].ToString(),
                        orderNo = table.Rows[i]["orderNo"].ToString(),
                        thirdOrderNo = table.Rows[i]["thirdOrderNo"].ToString(),
                        crtTm = table.Rows[i]["crtTm"].ToString(),
                    };
                    PrintLogsActPrinterDescViewDetail detailInfo = new PrintLogsActPrinterDescViewDetail()
                    {
                        goodsId = table.Rows[i]["goodsId"].ToString(),
                        goodsName = table.Rows[i]["goodsName"].ToString(),
                        pkgName = table.Rows[i]["pkgName"].ToString(),
                        tmNameCn = table.Rows[i]["tmNameCn"].ToString(),
                        printerName = table.Rows[i]["printerName"].ToString(),
                        descInfo = table.Rows[i]["descInfo"].ToString()
                    };
                    //合并相同数据
                    if(rspData.data.Count > 0 && rspData.data[rspData.data.Count - 1].crtTm == viewInfo.crtTm && rspData.data[rspData.data.Count - 1].actName == viewInfo.actName && rspData.data[rspData.data.Count - 1].orderNo == viewInfo.orderNo)
                    {
                        rspData.data[rspData.data.Count - 1].detailList.Add(detailInfo);
                    }
                    else
                    {
                        viewInfo.detailList = new List<PrintLogsActPrinterDescViewDetail>();
                        viewInfo.detailList.Add(detailInfo);
                        rspData.data.Add(viewInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.LOG_NET_PRINTER, "BussPrinterSql", sql);
                Log.Write(LogType.LOG_MEAL_ERROR, "网络打印机", ex.Message);
            }
            return rspData;
        }

        /// <summary>
        /// Collects each distinct thirdOrderNo from rows that have no orderNo and looks each one up
        /// in the cache. Every hit becomes an update of all acts with that thirdOrderNo whose
        /// orderNo is still empty or null. It returns true only when at least one update was run,
        /// and errors from the batch are not caught here.
        /// </summary>
        static bool CheckPrintLogsActOrderNo(PrintLogsActPrinterDescRspData rspData)
        {
            //列表
            List<string> thirdorderNos = new List<string>();
            //执行列表
            List<string> sqlExecList = new List<string>();

            //获取线上订单号为空的订单
            foreach (var item in rspData.data)
            {
                if (string.IsNullOrEmpty(item.orderNo) && !thirdorderNos.Contains(item.thirdOrderNo)) {
                    thirdorderNos.Add(item.thirdOrderNo);
                }
            }
            //验证订单号是否能替换上
            foreach (var thirdOrderNo in thirdorderNos) {
                string orderNo = MealCacheData.GetOrderKvs_OrderNo(thirdOrderNo);
                if(!string.IsNullOrEmpty(orderNo))
                {
                    // The empty-string check is needed because EscapeSql turns a null field into
                    // null, which concatenation and string.Format write as '', so a missing
                    // orderNo is usually stored as an empty string.
                    sqlExecList.Add("update t_saas_printer_act set orderNo = '" + EscapeSql(orderNo) + "' where thirdOrderNo = '" + EscapeSql(thirdOrderNo) + "' and (orderNo='' or orderNo is null)");
                }
            }
            if (sqlExecList.Count > 0)
            {
                SqliteAccessPrinterAct.ExecuteNonQuery(sqlExecList);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins Config.appSn and the number left-padded with zeros to 8 digits, so 42 becomes
        /// appSn followed by "00000042". Under one appSn, IDs then sort as strings in counter
        /// order, which the sync query's ordering relies on.
        /// </summary>
        static string GetIdByNum(int idNum)
        {
            return Config.appSn + idNum.ToString().PadLeft(8, '0');
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside a '...' SQL literal. Null stays null and
        /// ends up as an empty value in the built SQL.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        //同步接口执行
        public static DataTable GetLocalPrintActNeedSync()
        {
            // Returns at most one queued row, the one with the lowest actId in string order. If
            // the queue is empty the table has no rows.
            return SqliteAccessPrinterAct.ExecuteDataSet("select * from t_saas_printer_act_sync order by actId asc limit 1").Tables[0];
        }

        /// <summary>
        /// Removes one queued act by its ID. Errors are logged and not rethrown.
        /// </summary>
        public static void DeleteActForSync(string actId)
        {
            string sql = "delete from t_saas_printer_act_sync where actId = '" + EscapeSql(actId) + "'";
            //这里不用框架执行，避免失败提示
            try
            {
                SqliteAccessPrinterAct.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.LOG_NET_PRINTER, "BussPrinterSql", sql);
                Log.Write(LogType.LOG_MEAL_ERROR, "网络打印机", ex.Message);
            }
        }

        /// <summary>
        /// The request's data field holds the act's JSON. An act whose actId already exists in
        /// t_saas_printer_act is skipped. Otherwise it is saved with the IDs it arrived with, and
        /// it is not added to the sync queue, so a received act is not queued again. Both branches
        /// return a default RspBase.
        /// </summary>
        public static string SyncPrintActs(string request)
        {
            SyncLocalPrintActsReqData reqData = JsonConvert.DeserializeObject<SyncLocalPrintActsReqData>(request);
            PrintLogsActInfo printAct = JsonConvert.DeserializeObject<PrintLogsActInfo>(reqData.data);
            // ExecuteScalar yields null when no row matches, which is treated as "not present".
            object obj = SqliteAccessPrinterAct.ExecuteScalar("select actId from t_saas_printer_act where actId = '" + EscapeSql(printAct.actId) + "'");
            if(obj != null && !string.IsNullOrEmpty(obj.ToString()))
            {
                //数据已存在，就不再同步
                return JsonConvert.SerializeObject(new RspBase());
            }
            //保存到本地
            SaveToDBForActInfo(printAct);
            RspBase rsp = new RspBase();
            return JsonConvert.SerializeObject(rsp);
        }

        //定期删除本地历史数据(保存2周的数据)
        public static void DeleteActByData()
        {
            List<string> sqlAry = new List<string>();
            string tblAct = @"delete from t_saas_printer_act where crtTm < '" + DateTime.Now.AddDays(-14).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            string tblDetail = @"delete from t_saas_printer_act_detail where crtTm < '" + DateTime.Now.AddDays(-14).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            string tblPrinter = @"delete from t_saas_printer_act_printer where crtTm < '" + DateTime.Now.AddDays(-14).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            sqlAry.Add(tblAct);
            sqlAry.Add( tblDetail);
            sqlAry.Add( tblPrinter);
            try
            {
                // Only the first statement, the one for the act table, is logged before the batch
                // runs.
                Log.Write(LogType.LOG_NET_PRINTER, "DeleteActByData", sqlAry[0]);
                // The deletes run as one batch and VACUUM runs afterwards as a separate statement.
                // A failure in either is logged and swallowed, so the caller never sees it.
                SqliteAccessPrinterAct.ExecuteNonQuery(sqlAry);
                //VACUUM的作用
                //删除数据后数据库文件的大小不会改变，使用VACUUM命令做碎片整理，回收空闲空间。
                SqliteAccessPrinterAct.ExecuteNonQuery(@"VACUUM");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.LOG_NET_PRINTER, "DeleteActByData", ex.Message);
            }
        }
    }

    public class PrintLogsOriginalData
    {
        public string actName { get; set; }
        public string ptsFn { get; set; }
        public string data { get; set; }
    }

    /// <summary>
    /// One print act as received in JSON. It is the root of the tree that CreateIdForActInfo
    /// numbers and SaveToDBForActInfo writes to three tables. crtTm is kept as text and compared as
    /// text.
    /// </summary>
    public class PrintLogsActInfo
    {
        public string actId { get; set; }
        public string actName { get; set; }
        public string ptsType { get; set; }
        public string orderNo { get; set; }
        public string thirdOrderNo { get; set; }
        public string mealCode { get; set; }
        public string tableNm { get; set; }
        public string crtTm { get; set; }
        public List<PrintLogsActDetail> detailList { get; set; }
    }
    /// <summary>
    /// One goods line of an act. It is stored in t_saas_printer_act_detail and linked to its act by
    /// actId.
    /// </summary>
    public class PrintLogsActDetail
    {
        public string detailId { get; set; }
        public string actId { get; set; }
        public string goodsId { get; set; }
        public string goodsName { get; set; }
        public string pkgName { get; set; }
        public string crtTm { get; set; }
        public List<PrintLogsActPrinterDesc> descList { get; set; }
    }
    /// <summary>
    /// The lowest level of the tree. It is stored in t_saas_printer_act_printer and linked to its
    /// detail by detailId.
    /// </summary>
    public class PrintLogsActPrinterDesc
    {
        public string descId { get; set; }
        public string detailId { get; set; }
        public string tmNameCn { get; set; }
        public string printerName { get; set; }
        public string descInfo { get; set; }
        public string crtTm { get; set; }
    }

    /// <summary>
    /// orderNo is matched exactly against orderNo or as a suffix of thirdOrderNo, and a goodsName
    /// that is not empty adds a LIKE filter on the detail's name.
    /// </summary>
    public class PrintLogsActPrinterDescReqData
    {
        public string orderNo { get; set; }
        public string goodsName { get; set; }
    }

    /// <summary>
    /// One group of consecutive query rows that share crtTm, actName and orderNo. detailList holds
    /// each row's goods and printer fields.
    /// </summary>
    public class PrintLogsActPrinterDescView
    {
        public string actName { get; set; }
        public string tableDesc { get; set; }
        public string orderNo { get; set; }
        public string thirdOrderNo { get; set; }
        public string crtTm { get; set; }
        public List<PrintLogsActPrinterDescViewDetail> detailList { get; set; }
    }
    public class PrintLogsActPrinterDescViewDetail
    {
        public string goodsId { get; set; }
        public string goodsName { get; set; }
        public string pkgName { get; set; }
        public string tmNameCn { get; set; }
        public string printerName { get; set; }
        public string descInfo { get; set; }
    }
    public class PrintLogsActPrinterDescRspData
    {
        public List<PrintLogsActPrinterDescView> data { get; set; }
        /// <summary>
        /// Nothing in this file sets pageCount, so responses built here carry 0.
        /// </summary>
        public int pageCount { get; set; }
    }

    public class MealPrintData
    {
        public string tableId { get; set; }
        public string thirdOrderNo { get; set; }
        public List<MealPrintDetail> detailList { get; set; }
    }

    public class MealPrintDetail
    {
        public string customName { get; set; }
        public string detailType { get; set; }
        public MealPrintDetailGoodsInfo goodsInfo { get; set; }
    }

    public class MealPrintDetailGoodsInfo
    {
        public string isPackageGoods { get; set; }
        public string goodsId { get; set; }
        /// <summary>
        /// The list items have the shape of MealPrintPkgDeltail.
        /// </summary>
        public List<MealPrintPkgDeltail> _pkgdeltaillst { get; set; }
    }
    public class MealPrintPkgDeltail
    {
        public string id { get; set; }
        public string name { get; set; }
        public string tmSerialNo { get; set; }

    }


    public class GoodsUnitPrintData
    {
        public string shopName { get; set; }
        public string title { get; set; }
        public string cashierId { get; set; }
        public string loginTimeStr { get; set; }
        public string logoutTimeStr { get; set; }
        public string unitTotalNumber { get; set; }
        public string unitTotalCost { get; set; }
        public string printTm { get; set; }
        public GoodsUnitInfo[] allunitArr { get; set; }
    }

    public class GoodsUnitInfo
    {
        public string unit { get; set; }
        public string goodsNumber { get; set; }
        public string totalGoodsPrice { get; set; }
    }

    public class GoodsExpireTimePrintData
    {
        public string goodsName { get; set; }

        public string storeConditions { get; set; }

        public string printTime { get; set; }

        public string expirationTime { get; set; }

        public string validity { get; set; }

        public int printIdx { get; set; }

        public string storageLocation { get; set; }

        public string storageRequire { get; set;  }
    }

    //厨房商品完成情况小票打印数据

    public class KitChenGoodsComplatePrintData
    {
        public string title { get; set; }
        public string mealCode { get; set; }
        public string tableName { get; set; }
        public string orderNo { get; set; }
        public string thirdOrderNo { get; set; }
        public string printDesc { get; set; }
        public string userMemo { get; set; }

        public string orderType { get; set; }

        public string channelType { get; set; }

        public KitChenGoodsComplateBeans[] detailList { get; set; }

        /// <summary>
        /// Gives a non-empty title only when orderType is "02". It starts from the default text
        /// passed through RenriTecConfig.zh, and each channelType check can replace it; the codes
        /// are all different, so at most one matches. An unlisted channelType keeps the default,
        /// and any other orderType gives "".
        /// </summary>
        public string orderSource { 
            get{
                
                    string title = "";
                
                if(orderType == "02")
                { 
                    title = Common.AppConfig.RenriTecConfig.zh("小程序外卖");

                    if (channelType == "02")
                    {
                        title = Common.AppConfig.RenriTecConfig.zh("淘宝闪购");
                    }
                    if(channelType == "19")
                    {
                        title = Common.AppConfig.RenriTecConfig.zh("淘宝闪购·零售");
                    }
                    if (channelType == "03" || channelType == "04" || channelType == "21")
                    {
                        title = Common.AppConfig.RenriTecConfig.zh("美团外卖");
                    }
                    if (channelType == "06")
                    { 
                        title = Common.AppConfig.RenriTecConfig.zh("小程序外卖");
                    }

                    if (channelType == "09")
                    { 
                        title = Common.AppConfig.RenriTecConfig.zh("抖音外卖");
                    }
                    if (channelType == "14")
                    {
                        title = Common.AppConfig.RenriTecConfig.zh("澳觅外卖");
                    }

                    if (channelType == "16")
                    {
                        title = Common.AppConfig.RenriTecConfig.zh("京东外卖");
                    }
                    // Codes 50 to 57 set fixed text that is not passed through RenriTecConfig.zh.
                    if (channelType == "50")
                    { 
                        title = "TesTing";
                    }
                    if (channelType == "51")
                    { 
                        title = "DoorDash";
                    }
                    if (channelType == "52")
                    { 
                        title = "Uber Eats";
                    }
                    if (channelType == "53")
                    { 
                        title = "Grubhub";
                    }
                    if (channelType == "54")
                    { 
                        title = "GrabFood";
                    }
                    if (channelType == "55")
                    { 
                        title = "Foodpanda";
                    }
                    if (channelType == "56")
                    {
                        title = "Deliveroo";
                    }
                    if (channelType == "57")
                    {
                        title = "Deliverect";
                    }
                }

                return title;

            }
        }

        public string appSn { get; set; }
    }

    public class KitChenGoodsComplateBeans
    {
        public string pkgName { get; set; }
        /// <summary>
        /// Each package entry can hold its own nested pkgList of the same type, so the structure is
        /// a tree of any depth.
        /// </summary>
        public KitChenGoodsComplateBeans[] pkgList { get; set; }
        public string goodsName { get; set; }
        public string specText { get; set; }
        public string practiceTxt { get; set; }
        public string dishUserMemo { get; set; }
        public string complateCount { get; set; }
        public string remainingCount { get; set; }
        public string detailNo { get; set; }
        public string goodsUnit { get; set; }
        public string dishHasPackage { get; set; }
        public long goodsPrice { get; set; }
        public long cashierDisPrice { get; set; }
    }

    //预约订单打印信息参数
    public class ScheduledOrderData
    {

        public string remark { get; set; }
        public string payType { get; set; }
        public string payAmt { get; set; }
        public string shopName { get; set; }
        public string mealTm { get; set; }
        public string orderNo { get; set; }
        public string reserveNo { get; set; }
        /// <summary>
        /// reserveOrderNo is numeric here, while orderNo and reserveNo stay strings.
        /// </summary>
        public Int64  reserveOrderNo { get; set; }
        public int guestsNum { get; set; }
        public string tableNameText { get; set; }
        public string goodsNumbers { get; set; }
        public string createTime { get; set; }
        public string reserveTime { get; set; }
        public string address { get; set; }
        public string contactName { get; set; }
        public string phone { get; set; }
        public string cashierId { get; set; }
        public string reserveUsr { get; set; }

        /// <summary>
        /// An array of ReserveTable entries, each with an id and a name.
        /// </summary>
        public  ReserveTable[] reserveTables { get; set; }

        public PreGoods[] goodsList { get; set; }
        public GoodPrintInfo[] detailList { get; set; }
        public string printTm { get; set; }
        public string totalPrice { get; set; }
    }

    public class ReserveTable
    {
        public string tableId { get; set; }
        public string tableNm { get; set; }
    }

    public class PreGoods
    {
        public string specGoodsName { get; set; }

        public double goodsNumber { get; set; }

        public string subtotal { get; set; }

        public string goodsPrice { get; set; }

        public PreGoodsInfo goodsInfo { get; set; }
    }

    public class PreGoodsInfo
    {
        public string stockZhUnit { get; set; }

        /// <summary>
        /// The items have the shape of Pkgdeltail, which keeps both goodsNumber and pkgGoodsCopies
        /// as doubles.
        /// </summary>
        public Pkgdeltail[] _pkgdeltaillst { get; set; }
    }

    public class Pkgdeltail
    {
        public string name { get; set; }

        public double goodsNumber { get; set; }

        public double pkgGoodsCopies { get; set; }
        public string stockZhUnit { get; set; }

    }

    public class ShiftSaleResData
    {
        public string shopName { get; set; }
        public string cashierId { get; set; }
        public string loginTimeStr { get; set; }
        public string logoutTimeStr { get; set; }
        public SettleDetail[] settleDetail { get; set; }
        public SettleDetail[] notSettleDetail { get; set; }
        public string settleAmt { get; set; }
        public string realAmt { get; set; }
        public string realAmtWithoutMember { get; set; }
        public string totalPayCount { get; set; }
        public string totalRefundCount { get; set; }
        public string prePayAmt { get; set; }
        public string notSettleAmt { get; set; }
        public string orderIncomeAmt { get; set; }
        public string totalHistoryRefundAmt { get; set; }
        public string historyRefundOrderAmt { get; set; }
        public SettleDetail[] orderIncomeDetail { get; set; }
        public string historyRefundChargeAmt { get; set; }
        public string chargeIncomeAmt { get; set; }
        public SettleDetail[] chargeIncomeDetail { get; set; }
        public string chargeGivenAmt { get; set; }
        public string orderIncomeAmtWithoutMember { get; set; }
        public string memberIncomeAmt { get; set; }
        public string payCashAmt { get; set; }
        public string imprestAmt { get; set; }
        public string cashAmt { get; set; }
    }

    public class SettleDetail
    {
        public string payName { get; set; }
        public string orderAmt { get; set; }
    }

    public class UserCheckedCouponData
    {
        public string shopName { get; set; }
        public string title { get; set; }
        public string cashierId { get; set; }
        public string preCardNo { get; set; }
        public string phone { get; set; }
        public string userName { get; set; }
        public string createTm { get; set; }
        public string couponName { get; set; }
        public string couponNum { get; set; }
        public string expTimeStr { get; set; }
        public string couponFee { get; set; }
    }

    public class ShiftHourDetailPrintData
    {
        public string shopName { get; set; }
        public string title { get; set; }
        public string cashierId { get; set; }
        public string date { get; set; }
        public string printTm { get; set; }
        public ShiftHourInfo[] detailList { get; set; }
    }

    public class ShiftHourInfo
    {
        public string hourString { get; set; }
        public string totalCount { get; set; }
        public string totalNumber { get; set; }
        public string totalAmt { get; set; }
    }

    public class TrustGoodsPrintData
    {
        public string shopName { get; set; }
        public string keepNo { get; set; }
        public string cashierId { get; set; }
        public string phone { get; set; }
        public string saveAddr { get; set; }
        public string startTm { get; set; }
        public string endTm { get; set; }
        public string takeTm { get; set; }
        public string remark { get; set; }
        public string title { get; set; }
        public string customerName { get; set; }
        public string shopAddress { get; set; }
        public string shopPhone { get; set; }
        public TrustGoodsPrintInfo[] detailList { get; set; }
        public string printTm { get; set; }
    }
    public class TrustGoodsPrintInfo
    {
        public string goodsName { get; set; }
        public string goodsNumber { get; set; }
        public string remainNumber { get; set; }
        public string goodsUnit { get; set; }
    }

    public class CheckGoodsPrintData
    {
        public string shopName { get; set; }
        public string cashierId { get; set; }
        public string time { get; set; }
        public int count { get; set; }
        public int updatecount { get; set; }

        public string orderNoText { get; set; }

        /// <summary>
        /// The "" defaults mean these values serialize as empty strings rather than null when they
        /// are never set.
        /// </summary>
        public string totalSubtotalText { get; set; } = "";
        public string subtotalText { get; set; } = "";
        public CheckGoodPrintInfo[] detailList { get; set; }
        /// <summary>
        /// types groups CheckGoodPrintInfo lines under a typeName, next to the flat detailList.
        /// </summary>
        public CheckGoodsType[] types { get; set; }
    }

    public class CheckGoodsType
    { 
        public string typeName { get; set; }
        public CheckGoodPrintInfo[] detailList { get; set; }
    }

    public class CheckGoodPrintInfo
    {
        public string goodsName { get; set; }
        public string goodsNumber { get; set; }
        public string goodsNewNumber { get; set; }
        public string remark { get; set; }

        /// <summary>
        /// Defaults to "" like the subtotal texts, so an unset price serializes as an empty string.
        /// </summary>
        public string purchasePrice { get; set; } = "";
    }
}
