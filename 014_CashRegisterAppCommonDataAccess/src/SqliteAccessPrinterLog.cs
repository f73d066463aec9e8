/*
 * Stores and reads print-job records and print templates in a local SQLite database through
 * SqliteAccessPrinter, and also keeps a small key-value table. Most SQL is built as text, with
 * single quotes doubled by EscapeSql. CreateLog inserts a job row, starts one background cleanup
 * thread after the first successful insert, and raises a shared flag after every 500 successful
 * inserts. That thread reads the flag through NeedClean, which gives true at most once per 30
 * minutes, and then calls DeleteLogsByDate to trim rows by date and by total count. The update
 * methods write only non-empty fields and refresh updtm, while GetErrorList reports failed jobs
 * and then marks them with UpdateLogClosed so each one is reported once.
 */
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Threading;

namespace CashRegisterApp.Common.DataAccess
{
    /// <summary>
    /// Every member is static, so the insert counter, the cleanup flag, the last-clean time and the
    /// cleanup thread are shared by all callers in the process.
    /// </summary>
    public class SqliteAccessPrinterLog
    {
        /// <summary>
        /// 全局日志计数器，每 500 条写入后置位 _needClean
        /// </summary>
        private static long logCount = 0;

        /// <summary>
        /// 原子性 flag：下一次 CreateLog 后台任务应执行清理
        /// </summary>
        private static volatile bool _needClean = false;

        /// <summary>
        /// 上一次清理完成的时间戳，用于限制清理频率（至少 30 分钟）
        /// </summary>
        private static DateTime _lastCleanTm = DateTime.MinValue;

        /// <summary>
        /// 清理操作的互斥锁，确保任一时刻只有一个线程在做清理
        /// </summary>
        private static readonly object _cleanLock = new object();

        /// <summary>
        /// 后台清理线程常驻引用，仅首次调用 CreateLog 时启动
        /// </summary>
        private static Thread _cleanThread = null;

        /// <summary>
        /// 转义 SQL 字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // SQLite escapes a quote inside a text literal by doubling it, so O'Neil becomes
            // O''Neil. Null is returned as null, and both string concatenation and String.Format
            // render it as empty text, so the SQL receives ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 构建删除单条打印 SQL
        /// </summary>
        public static string CreateLogDeleteSql(PrinterLog printerLog)
        {
            // Removes every row with that jobid. A null jobId turns into jobid = '', which matches
            // only rows stored with an empty jobid.
            return "delete from t_saas_printer_log" +
                " where jobid = '" + EscapeSql(printerLog.jobId) + "'";
        }

        /// <summary>
        /// 构建插入打印 SQL
        /// </summary>
        public static string CreateLogSql(PrinterLog printerLog)
        {
            // All 24 values are written as quoted text, and placeholder {n} must stay aligned with
            // the nth column in the list, so a new column needs both a name and an argument at the
            // same position. Empty crtTm or updTm default to the current local time in "yyyy-MM-dd
            // HH:mm:ss,fff" form. That form sorts correctly as text, which GetErrorList,
            // GetPrinterLogsNeedSync and DeleteLogsByDate rely on. The closed column is not part
            // of this insert.
            return String.Format("insert into t_saas_printer_log(jobid,printer,net,tmnamecn,appsn,orderno,thirdno,tabledesc,ptsid,ptstype,ptswidth,ptsheight,ptsfn,goodsnm,crtdate,crttm,updtm,datastr,ptsfnp1,ptsfnp2,reprint,state,synced,errormsg)"
                + " values('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}','{12}','{13}','{14}','{15}','{16}','{17}','{18}','{19}','{20}','{21}','{22}','{23}')",
                EscapeSql(printerLog.jobId),
                EscapeSql(printerLog.printer),
                EscapeSql(printerLog.net),
                EscapeSql(printerLog.tmNameCn),
                EscapeSql(printerLog.appSn),
                EscapeSql(printerLog.orderNo),
                EscapeSql(printerLog.thirdNo),
                EscapeSql(printerLog.tableDesc),
                EscapeSql(printerLog.ptsId),
                EscapeSql(printerLog.ptsType),
                EscapeSql(printerLog.ptsWidth),
                EscapeSql(printerLog.ptsHeight),
                EscapeSql(printerLog.ptsFn),
                EscapeSql(printerLog.goodsNm),
                EscapeSql(printerLog.crtDate),
                string.IsNullOrEmpty(printerLog.crtTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff") : EscapeSql(printerLog.crtTm),
                string.IsNullOrEmpty(printerLog.updTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff") : EscapeSql(printerLog.updTm),
                printerLog.dataStr.Replace("'", "''"),
                EscapeSql(printerLog.ptsFnP1),
                EscapeSql(printerLog.ptsFnP2),
                EscapeSql(printerLog.rePrint),
                EscapeSql(printerLog.state),
                EscapeSql(printerLog.synced),
                string.IsNullOrEmpty(printerLog.errorMsg) ? "" : EscapeSql(printerLog.errorMsg));
        }

        /// <summary>
        /// 判断是否需要执行清理：Interlocked 全局计数达到 500 且距上次清理 ≥30 分钟时返回 true
        /// </summary>
        public static bool NeedClean
        {
            // Reading this property has a side effect: a true result consumes the flag. It should
            // only be read by the code that will actually run the cleanup.
            get
            {
                // Fast path that reads the volatile flag without taking the lock, so most
                // one-minute polls return at once.
                if (!_needClean)
                {
                    return false;
                }
                lock (_cleanLock)
                {
                    // Checked again under the lock so that two concurrent readers can't both see
                    // the flag and both return true.
                    if (!_needClean)
                    {
                        return false;
                    }
                    // The flag is left set when this returns false. For example, if the flag is
                    // raised 10 minutes after the last cleanup, the polls keep returning false
                    // until 30 minutes have passed since that cleanup, and the next poll after
                    // that returns true.
                    if ((DateTime.Now - _lastCleanTm).TotalMinutes < 30)
                    {
                        return false;
                    }
                    // The flag is cleared and the time is stamped together inside the lock, so
                    // each raised flag gives at most one true result and at most one true result
                    // falls in any 30-minute window.
                    _needClean = false;
                    _lastCleanTm = DateTime.Now;
                    return true;
                }
            }
        }

        /// <summary>
        /// 首次调用 CreateLog 时创建并启动后台清理线程
        /// </summary>
        private static void EnsureCleanThread()
        {
            // Unlocked check so that calls after the thread exists cost one read. The lock below
            // is the same one NeedClean uses.
            if (_cleanThread != null)
            {
                return;
            }
            lock (_cleanLock)
            {
                // The second check under the lock makes sure that only one cleanup thread is ever
                // created, even if several first inserts race.
                if (_cleanThread != null)
                {
                    return;
                }
                _cleanThread = new Thread(CleanHandler);
                // As a background thread it does not keep the process alive, and its endless loop
                // ends when the process exits.
                _cleanThread.IsBackground = true;
                _cleanThread.Priority = ThreadPriority.Lowest;
                _cleanThread.Start();
            }
        }

        /// <summary>
        /// 后台清理线程：先执行一次立即清理（清除进程重启前积压），然后每分钟轮询一次 NeedClean
        /// </summary>
        private static void CleanHandler()
        {
            try
            {
                // Runs one cleanup as soon as the thread starts, which is right after the first
                // successful insert in this process.
                DeleteLogsByDate();
                // Stamping the time here means NeedClean can't return true during the first 30
                // minutes after startup, even if 500 inserts happen sooner. DeleteLogsByDate
                // catches its own errors, so this line is normally reached.
                _lastCleanTm = DateTime.Now;
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Debug, "BussPrinterLog", ex.Message);
            }
            // Never exits. Each failure is logged and the loop continues.
            while (true)
            {
                try
                {
                    // The sleep comes first, so the flag is checked once a minute and a raised
                    // flag may wait up to a minute, plus any remaining 30-minute hold, before a
                    // cleanup runs.
                    Thread.Sleep(60000);
                    if (NeedClean)
                    {
                        Log.Write(LogType.Debug, "BussPrinterLog", "开始清理打印日志");
                        DeleteLogsByDate();
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Debug, "BussPrinterLog", ex.Message);
                }
            }
        }

        /// <summary>
        /// 生成打印任务日志
        /// </summary>
        /// <param name="printerLog"></param>
        public static void CreateLog(PrinterLog printerLog)
        {
            // The SQL is built outside the try, so an exception while building it reaches the
            // caller instead of being logged.
            string sql = CreateLogSql(printerLog);
            try
            {
                // If the insert throws, the thread is not started and the counter is not advanced,
                // so only successful inserts count toward the 500.
                SqliteAccessPrinter.ExecuteNonQuery(sql);
                EnsureCleanThread();
                // Increment returns the new value. When the 500th counted insert brings it to 500,
                // the counter goes back to 0 and the flag is raised for the cleanup thread.
                if (Interlocked.Increment(ref logCount) >= 500)
                {
                    Interlocked.Exchange(ref logCount, 0);
                    _needClean = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Debug, "BussPrinterLog", ex.Message);
            }
        }

        /// <summary>
        /// 更新打印任务日志
        /// </summary>
        /// <param name="printerLog"></param>
        public static void UpdateLog(PrinterLog printerLog)
        {
            // Builds "set col='v'," for each non-empty field, so null or empty fields leave their
            // columns unchanged, and this method can't clear a column to empty. appSn is never
            // written here.
            StringBuilder sb = new StringBuilder();
            sb.Append("update t_saas_printer_log set");
            if (!string.IsNullOrEmpty(printerLog.printer))
            {
                sb.Append(" printer='" + EscapeSql(printerLog.printer) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.net))
            {
                sb.Append(" net='" + EscapeSql(printerLog.net) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.tmNameCn))
            {
                sb.Append(" tmnamecn='" + EscapeSql(printerLog.tmNameCn) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.orderNo))
            {
                sb.Append(" orderno='" + EscapeSql(printerLog.orderNo) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.thirdNo))
            {
                sb.Append(" thirdno='" + EscapeSql(printerLog.thirdNo) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.tableDesc))
            {
                sb.Append(" tabledesc='" + EscapeSql(printerLog.tableDesc) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.ptsId))
            {
                sb.Append(" ptsid='" + EscapeSql(printerLog.ptsId) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.ptsType))
            {
                sb.Append(" ptstype='" + EscapeSql(printerLog.ptsType) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.ptsWidth))
            {
                sb.Append(" ptswidth='" + EscapeSql(printerLog.ptsWidth) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.ptsHeight))
            {
                sb.Append(" ptsheight='" + EscapeSql(printerLog.ptsHeight) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.ptsFn))
            {
                sb.Append(" ptsfn='" + EscapeSql(printerLog.ptsFn) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.goodsNm))
            {
                sb.Append(" goodsnm='" + EscapeSql(printerLog.goodsNm) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.crtDate))
            {
                sb.Append(" crtdate='" + EscapeSql(printerLog.crtDate) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.dataStr))
            {
                sb.Append(" datastr='" + printerLog.dataStr.Replace("'", "''") + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.ptsFnP1))
            {
                sb.Append(" ptsfnp1='" + EscapeSql(printerLog.ptsFnP1) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.ptsFnP2))
            {
                sb.Append(" ptsfnp2='" + EscapeSql(printerLog.ptsFnP2) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.rePrint))
            {
                sb.Append(" reprint='" + EscapeSql(printerLog.rePrint) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.state))
            {
                sb.Append(" state='" + EscapeSql(printerLog.state) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.errorMsg))
            {
                sb.Append(" errormsg='" + EscapeSql(printerLog.errorMsg) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.synced))
            {
                sb.Append(" synced='" + EscapeSql(printerLog.synced) + "',");
            }
            if (!string.IsNullOrEmpty(printerLog.crtTm))
            {
                // Only this single-row version writes crtTm. The list version below leaves it
                // unchanged.
                sb.Append(" crtTm='" + EscapeSql(printerLog.crtTm) + "',");
            }
            // updtm is always written and is the only entry with no trailing comma, which closes
            // the SET list. It must stay the last entry. An empty updTm is stamped with the
            // current time.
            sb.Append(" updtm='" + (string.IsNullOrEmpty(printerLog.updTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff") : EscapeSql(printerLog.updTm)) + "'");
            // A null jobId becomes jobid='', so only rows with an empty jobid would change.
            sb.Append(" where jobid='" + EscapeSql(printerLog.jobId) + "'");
            string sql = sb.ToString();
            try
            {
                SqliteAccessPrinter.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                // The full statement is logged before the error message, so the failing SQL can be
                // examined.
                Log.Write(LogType.Debug, "BussPrinterSql", sql);
                Log.Write(LogType.Debug, "BussPrinterLog", ex.Message);
            }
        }

        /// <summary>
        /// 更新打印任务日志
        /// </summary>
        /// <param name="printerLogs"></param>
        public static void UpdateLog(List<PrinterLog> printerLogs)
        {
            // Builds the same kind of statement as the single-row UpdateLog, one per log in list
            // order, and runs them through the list overload of ExecuteNonQuery. An empty input
            // gives an empty list.
            List<string> sqls = new List<string>();
            foreach (PrinterLog printerLog in printerLogs)
            {

                StringBuilder sb = new StringBuilder();
                sb.Append("update t_saas_printer_log set");
                if (!string.IsNullOrEmpty(printerLog.printer))
                {
                    sb.Append(" printer='" + EscapeSql(printerLog.printer) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.net))
                {
                    sb.Append(" net='" + EscapeSql(printerLog.net) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.tmNameCn))
                {
                    sb.Append(" tmnamecn='" + EscapeSql(printerLog.tmNameCn) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.orderNo))
                {
                    sb.Append(" orderno='" + EscapeSql(printerLog.orderNo) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.thirdNo))
                {
                    sb.Append(" thirdno='" + EscapeSql(printerLog.thirdNo) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.tableDesc))
                {
                    sb.Append(" tabledesc='" + EscapeSql(printerLog.tableDesc) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.ptsId))
                {
                    sb.Append(" ptsid='" + EscapeSql(printerLog.ptsId) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.ptsType))
                {
                    sb.Append(" ptstype='" + EscapeSql(printerLog.ptsType) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.ptsWidth))
                {
                    sb.Append(" ptswidth='" + EscapeSql(printerLog.ptsWidth) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.ptsHeight))
                {
                    sb.Append(" ptsheight='" + EscapeSql(printerLog.ptsHeight) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.ptsFn))
                {
                    sb.Append(" ptsfn='" + EscapeSql(printerLog.ptsFn) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.goodsNm))
                {
                    sb.Append(" goodsnm='" + EscapeSql(printerLog.goodsNm) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.crtDate))
                {
                    sb.Append(" crtdate='" + EscapeSql(printerLog.crtDate) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.dataStr))
                {
                    sb.Append(" datastr='" + printerLog.dataStr.Replace("'", "''") + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.ptsFnP1))
                {
                    sb.Append(" ptsfnp1='" + EscapeSql(printerLog.ptsFnP1) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.ptsFnP2))
                {
                    sb.Append(" ptsfnp2='" + EscapeSql(printerLog.ptsFnP2) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.rePrint))
                {
                    sb.Append(" reprint='" + EscapeSql(printerLog.rePrint) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.state))
                {
                    sb.Append(" state='" + EscapeSql(printerLog.state) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.errorMsg))
                {
                    sb.Append(" errormsg='" + EscapeSql(printerLog.errorMsg) + "',");
                }
                if (!string.IsNullOrEmpty(printerLog.synced))
                {
                    sb.Append(" synced='" + EscapeSql(printerLog.synced) + "',");
                }
                // As in the single-row version, updtm closes the SET list and defaults to the
                // current time.
                sb.Append(" updtm='" + (string.IsNullOrEmpty(printerLog.updTm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff") : EscapeSql(printerLog.updTm)) + "'");
                sb.Append(" where jobid='" + EscapeSql(printerLog.jobId) + "'");
                sqls.Add(sb.ToString());
            }
            try
            {
                // One failure is logged once for the whole batch, with no SQL in the log.
                SqliteAccessPrinter.ExecuteNonQuery(sqls);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Debug, "BussPrinterLog", ex.Message);
            }
        }

        /// <summary>
        /// 更新打印任务日志closed字段
        /// </summary>
        /// <param name="jobIds"></param>
        /// <param name="closed"></param>
        public static void UpdateLogClosed(IEnumerable<string> jobIds, string closed = "1")
        {
            // Writes one update per jobId that sets only closed, "1" by default. updtm is not
            // touched, so this change alone does not make a row newer for GetPrinterLogsNeedSync.
            List<string> sqls = new List<string>();
            foreach (string jobId in jobIds)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("update t_saas_printer_log set");
                sb.Append(" closed='" + EscapeSql(closed) + "'");
                sb.Append(" where jobid='" + EscapeSql(jobId) + "'");
                sqls.Add(sb.ToString());
            }
            try
            {
                SqliteAccessPrinter.ExecuteNonQuery(sqls);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Debug, "BussPrinterLog", ex.Message);
            }
        }

        /// <summary>
        /// 根据任务Id获取打印任务数据
        /// </summary>
        /// <param name="jobId"></param>
        public static PrinterLog GetPrinterLog(string jobId)
        {
            // Exact match on jobid with the value escaped. A null jobId looks for an empty jobid.
            string sql = "select * from t_saas_printer_log" +
                " where jobid = '" + EscapeSql(jobId) + "'";

            try
            {
                DataSet ds = SqliteAccessPrinter.ExecuteDataSet(sql);
                DataTable dt = ds.Tables[0];
                // Returns null when no row matches, the same result as a failed read.
                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }
                // Only the first row is used if several share the jobid. NULL columns come back as
                // empty strings because DBNull.ToString returns "". crttm is not read into crtTm
                // here.
                return new PrinterLog()
                {
                    jobId = dt.Rows[0]["jobid"].ToString(),
                    printer = dt.Rows[0]["printer"].ToString(),
                    tmNameCn = dt.Rows[0]["tmnamecn"].ToString(),
                    net = dt.Rows[0]["net"].ToString(),
                    appSn = dt.Rows[0]["appsn"].ToString(),
                    orderNo = dt.Rows[0]["orderno"].ToString(),
                    thirdNo = dt.Rows[0]["thirdno"].ToString(),
                    tableDesc = dt.Rows[0]["tabledesc"].ToString(),
                    ptsId = dt.Rows[0]["ptsid"].ToString(),
                    ptsType = dt.Rows[0]["ptstype"].ToString(),
                    ptsWidth = dt.Rows[0]["ptswidth"].ToString(),
                    ptsHeight = dt.Rows[0]["ptsheight"].ToString(),
                    ptsFn = dt.Rows[0]["ptsfn"].ToString(),
                    goodsNm = dt.Rows[0]["goodsnm"].ToString(),
                    crtDate = dt.Rows[0]["crtdate"].ToString(),
                    updTm = dt.Rows[0]["updtm"].ToString(),
                    dataStr = dt.Rows[0]["datastr"].ToString(),
                    ptsFnP1 = dt.Rows[0]["ptsfnp1"].ToString(),
                    ptsFnP2 = dt.Rows[0]["ptsfnp2"].ToString(),
                    rePrint = dt.Rows[0]["reprint"].ToString(),
                    state = dt.Rows[0]["state"].ToString(),
                    errorMsg = dt.Rows[0]["errormsg"].ToString(),
                    synced = dt.Rows[0]["synced"].ToString(),
                };
            }
            catch (Exception ex)
            {
                // Any failure, including a missing column, is logged with its SQL and gives null,
                // which callers can't tell apart from "not found".
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Debug, "BussPrinterSql", sql);
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Error, "网络打印机", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Marks a job as failed with a message. It reads the whole row, sets errorMsg and state
        /// "2", and clears updTm so that UpdateLog stamps the current time, then writes the row
        /// back. Columns that were NULL come back as "" and are skipped by UpdateLog, so they stay
        /// NULL. An unknown jobid or a failed read does nothing.
        /// </summary>
        public static void UpdateCloudLog(string jobid, string msg)
        {
            PrinterLog printerLog = GetPrinterLog(jobid);
            if (printerLog == null)
            {
                return;
            }
            printerLog.errorMsg = msg;
            // Any state other than "0" or "1" counts as a failure in GetErrorList's filter, so
            // this job is reported there once its crttm is more than 15 seconds old.
            printerLog.state = "2";
            printerLog.updTm = null;
            UpdateLog(printerLog);
        }

        /// <summary>
        /// Insert-only: if a row with this ptsid already exists, its modelstr is left as it is.
        /// There is no try, so database errors reach the caller.
        /// </summary>
        public static void SavePTS(PTSModelInfo pts)
        {
            bool exist = false;
            object v = SqliteAccessPrinter.ExecuteScalar("select count(0) from t_saas_printer_pts where ptsid='" + EscapeSql(pts.ptsId) + "'");
            // The count comes back as a number, and its text "0" means there is no row yet. Any
            // other value, or a null result, is handled as shown.
            if (v != null && v.ToString() != "0")
            {
                exist = true;
            }
            if (!exist)
            {
                var modelStr = pts.modelStr;
                // A null modelStr stays null and is concatenated as empty text, so '' is stored.
                if (!string.IsNullOrWhiteSpace(modelStr))
                {
                    modelStr = pts.modelStr.Replace("'", "''");
                }
                SqliteAccessPrinter.ExecuteNonQuery("insert into t_saas_printer_pts(ptsid,modelstr,appsn) values('" + EscapeSql(pts.ptsId) + "','" + modelStr + "','" + EscapeSql(pts.appSn) + "')").ToString();
            }
        }

        /// <summary>
        /// Returns "" when there is no row or when modelstr is NULL, since DBNull.ToString gives
        /// "". Errors are not caught.
        /// </summary>
        public static string GetPTSModel(string ptsId)
        {
            string result = "";
            object v = SqliteAccessPrinter.ExecuteScalar("select modelstr from t_saas_printer_pts where ptsid='" + EscapeSql(ptsId) + "'");
            if (v != null)
            {
                result = v.ToString();
            }
            return result;
        }

        /// <summary>
        /// Returns null, not an empty list, when the table is empty or the query fails, so callers
        /// must check for null. A NULL appsn shows up as an empty string in the list.
        /// </summary>
        public static List<string> GetAppSns()
        {
            List<string> appSns = new List<string>();
            string sql = "select distinct appsn from t_saas_printer_log";
            try
            {
                DataSet ds = SqliteAccessPrinter.ExecuteDataSet(sql);
                DataTable dt = ds.Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    appSns.Add(dt.Rows[i]["appsn"].ToString());
                }
                return appSns;
            }
            catch (Exception ex)
            {
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Debug, "BussPrinterSql", sql);
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Error, "网络打印机", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns null for an empty table or a failure, but an empty list when every distinct name
        /// is blank, because blank or whitespace names are skipped in the loop.
        /// </summary>
        public static List<string> GetTmNameCns()
        {
            List<string> tmnamcns = new List<string>();
            string sql = "select distinct tmnamecn from t_saas_printer_log";
            try
            {
                DataSet ds = SqliteAccessPrinter.ExecuteDataSet(sql);
                DataTable dt = ds.Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(dt.Rows[i]["tmnamecn"].ToString()))
                    {
                        tmnamcns.Add(dt.Rows[i]["tmnamecn"].ToString());
                    }

                }
                return tmnamcns;
            }
            catch (Exception ex)
            {
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Debug, "BussPrinterSql", sql);
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Error, "网络打印机", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Same contract as GetAppSns: null when there are no rows or on error, and "" for a NULL
        /// ptstype.
        /// </summary>
        public static List<string> GetPTSTypes()
        {
            List<string> ptstypes = new List<string>();
            string sql = "select distinct ptstype from t_saas_printer_log";
            try
            {
                DataSet ds = SqliteAccessPrinter.ExecuteDataSet(sql);
                DataTable dt = ds.Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ptstypes.Add(dt.Rows[i]["ptstype"].ToString());
                }
                return ptstypes;
            }
            catch (Exception ex)
            {
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Debug, "BussPrinterSql", sql);
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Error, "网络打印机", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 分页打印记录查询
        /// </summary>
        /// <param name="sql"></param>
        public static List<PrinterLog> GetPrinterLogsByPage(string sql)
        {
            // Runs the caller's SQL as given, so paging, filters and escaping are the caller's
            // job. The result must contain all 24 columns read below, or the lookup throws and the
            // catch returns only the rows mapped before that point.
            List<PrinterLog> printerLogs = new List<PrinterLog>();

            try
            {
                DataSet ds = SqliteAccessPrinter.ExecuteDataSet(sql);
                DataTable dt = ds.Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return printerLogs;
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    printerLogs.Add(new PrinterLog()
                    {
                        jobId = dt.Rows[i]["jobid"].ToString(),
                        printer = dt.Rows[i]["printer"].ToString(),
                        tmNameCn = dt.Rows[i]["tmnamecn"].ToString(),
                        net = dt.Rows[i]["net"].ToString(),
                        appSn = dt.Rows[i]["appsn"].ToString(),
                        orderNo = dt.Rows[i]["orderno"].ToString(),
                        thirdNo = dt.Rows[i]["thirdno"].ToString(),
                        tableDesc = dt.Rows[i]["tabledesc"].ToString(),
                        ptsId = dt.Rows[i]["ptsid"].ToString(),
                        ptsType = dt.Rows[i]["ptstype"].ToString(),
                        ptsWidth = dt.Rows[i]["ptswidth"].ToString(),
                        ptsHeight = dt.Rows[i]["ptsheight"].ToString(),
                        ptsFn = dt.Rows[i]["ptsfn"].ToString(),
                        goodsNm = dt.Rows[i]["goodsnm"].ToString(),
                        crtDate = dt.Rows[i]["crtdate"].ToString(),
                        crtTm = dt.Rows[i]["crttm"].ToString(),
                        updTm = dt.Rows[i]["updtm"].ToString(),
                        dataStr = dt.Rows[i]["datastr"].ToString(),
                        ptsFnP1 = dt.Rows[i]["ptsfnp1"].ToString(),
                        ptsFnP2 = dt.Rows[i]["ptsfnp2"].ToString(),
                        rePrint = dt.Rows[i]["reprint"].ToString(),
                        state = dt.Rows[i]["state"].ToString(),
                        errorMsg = dt.Rows[i]["errormsg"].ToString(),
                        synced = dt.Rows[i]["synced"].ToString(),
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Debug, "BussPrinterSql", sql);
                Log.Write(LogType.Error, "网络打印机", ex.Message);
            }
            return printerLogs;
        }

        public static List<PrinterLog> GetErrorList()
        {
            DateTime now = DateTime.Now;
            // The cutoff is 15 seconds ago and has no milliseconds, while crttm has ",fff". When
            // now is 10:00:20, the cutoff text ends "10:00:05". A crttm ending "10:00:05,300"
            // compares greater, because it shares that prefix and is longer, so it is left out.
            // One ending "10:00:04,999" is included.
            now = now.AddSeconds(-15);
            string queryTm = now.ToString("yyyy-MM-dd HH:mm:ss");
            // Two groups are selected: unclosed failures (state non-null and neither 0 nor 1)
            // older than the cutoff, and successes whose closed is '1'. A NULL closed counts as
            // unclosed. Rows are sorted newest first by crttm.
            string sql = $@"select tmnamecn,tableDesc,jobid,ptsType,printer,errormsg,crtTm,closed,state from t_saas_printer_log where ((closed IS NULL or closed <> '1') and state IS NOT NULL and state <> '0' and state <> '1' and crttm < '{queryTm}') or (state='1' and closed='1') order by crttm desc";
            var printerLogs = new List<PrinterLog>();
            try
            {
                DataSet ds = SqliteAccessPrinter.ExecuteDataSet(sql);
                DataTable dt = ds.Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return printerLogs;
                }
                List<string> successJobIds = new List<string>();
                List<string> failJobIds = new List<string>();
                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    PrinterLog printerLog = new PrinterLog()
                    {
                        jobId = dt.Rows[i]["jobid"].ToString(),
                        printer = dt.Rows[i]["printer"].ToString(),
                        tableDesc = dt.Rows[i]["tableDesc"].ToString(),
                        tmNameCn = dt.Rows[i]["tmnamecn"].ToString(),
                        ptsType = dt.Rows[i]["ptsType"].ToString(),
                        errorMsg = dt.Rows[i]["errormsg"].ToString(),
                        crtTm = dt.Rows[i]["crtTm"].ToString(),
                        state = dt.Rows[i]["state"].ToString(),
                    };
                    // Because rows come newest first, the list keeps the newest row for each
                    // printer and at most 5 printers. A state-1 row can take a printer's slot just
                    // like a failure.
                    if (!printerLogs.Where(x => x.printer == printerLog.printer).Any())
                    {
                        if (printerLogs.Count < 5)
                        {
                            printerLogs.Add(printerLog);
                        }
                    }
                    // Every selected row is marked, not only the ones returned. Failures get
                    // closed='1' and so fall out of the first group. Successes with closed='1' are
                    // reset to '0' and fall out of the second. As a result each row is reported
                    // once.
                    if (printerLog.state != "1")
                    {
                        failJobIds.Add(printerLog.jobId);
                    }
                    if (printerLog.state == "1")
                    {
                        successJobIds.Add(printerLog.jobId);
                    }
                }
                // The marking runs after all rows are read, as separate batches. UpdateLogClosed
                // logs its own errors, so a failed mark does not stop the list from being
                // returned.
                if (failJobIds.Count > 0)
                {
                    UpdateLogClosed(failJobIds, "1");
                }
                if (successJobIds.Count > 0)
                {
                    UpdateLogClosed(successJobIds, "0");
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Debug, "BussPrinterSql", sql);
                Log.Write(LogType.Error, "网络打印机", ex.Message);
            }
            // On a read or mapping error the list holds whatever was added before the failure,
            // possibly nothing.
            return printerLogs;
        }

        /// <summary>
        /// 删除打印日志
        /// </summary>
        public static void DeleteLogsByDate()
        {
            try
            {
                // 删除三天前已同步的日志
                string sql = "delete from t_saas_printer_log where crtdate < '" + DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd") + "' and synced = '1'";
                // The three stages run in order inside one try, so a failure in an earlier stage
                // skips the later ones. The date comparisons are on text, so they order correctly
                // only when crtdate uses the same yyyy-MM-dd form.
                Log.Write(LogType.Debug, "DeleteLogsByDate", sql);
                SqliteAccessPrinter.ExecuteNonQuery(sql);
                // 删除一周前的日志
                sql = "delete from t_saas_printer_log where crtdate < '" + DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd") + "'";
                SqliteAccessPrinter.ExecuteNonQuery(sql);
                // 当任务数超过5000条时，则循环300行删除
                while (true)
                {
                    // A NULL count is treated as 0, which ends the loop.
                    object countObj = SqliteAccessPrinter.ExecuteScalar("select count(*) from t_saas_printer_log");
                    int count = countObj == null ? 0 : Convert.ToInt32(countObj);
                    // Trims in batches of 300 until the count is at most 5000. For example, 5650
                    // rows go to 5350, then 5050, then 4750, and the loop stops, so the table can
                    // end up to 299 rows below the limit.
                    if (count <= 5000)
                    {
                        break;
                    }

                    // Deletes the 300 rows with the smallest crttm text, whatever their synced
                    // value.
                    int deleted = SqliteAccessPrinter.ExecuteNonQuery("delete from t_saas_printer_log where rowid in (select rowid from t_saas_printer_log order by crttm asc limit 300)");
                    // Stops if nothing was deleted, so a count that won't drop can't make the loop
                    // spin forever.
                    if (deleted <= 0)
                    {
                        break;
                    }

                    // A 50 ms pause between batches lets other statements on the database run in
                    // between.
                    Thread.Sleep(50);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Debug, "DeleteLogsByDate", ex.Message);
            }
        }

        /// <summary>
        /// Returns at most 10 rows whose synced is not '1' and whose updtm text sorts after
        /// uptTime, oldest crttm first, so uptTime must use the same text form as updtm. Rows with
        /// a NULL synced are not matched, because a comparison with NULL is never true in SQL.
        /// There is no row or an error gives an empty list.
        /// </summary>
        public static List<PrinterLog> GetPrinterLogsNeedSync(string uptTime)
        {
            List<PrinterLog> printerLogs = new List<PrinterLog>();
            string sql = "select * from t_saas_printer_log where synced<>'1' and updtm > '" + EscapeSql(uptTime) + "' order by crttm asc limit 10";
            try
            {
                DataSet ds = SqliteAccessPrinter.ExecuteDataSet(sql);
                DataTable dt = ds.Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return printerLogs;
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    printerLogs.Add(new PrinterLog()
                    {
                        jobId = dt.Rows[i]["jobid"].ToString(),
                        printer = dt.Rows[i]["printer"].ToString(),
                        tmNameCn = dt.Rows[i]["tmnamecn"].ToString(),
                        net = dt.Rows[i]["net"].ToString(),
                        appSn = dt.Rows[i]["appsn"].ToString(),
                        orderNo = dt.Rows[i]["orderno"].ToString(),
                        thirdNo = dt.Rows[i]["thirdno"].ToString(),
                        tableDesc = dt.Rows[i]["tabledesc"].ToString(),
                        ptsId = dt.Rows[i]["ptsid"].ToString(),
                        ptsType = dt.Rows[i]["ptstype"].ToString(),
                        ptsWidth = dt.Rows[i]["ptswidth"].ToString(),
                        ptsHeight = dt.Rows[i]["ptsheight"].ToString(),
                        ptsFn = dt.Rows[i]["ptsfn"].ToString(),
                        goodsNm = dt.Rows[i]["goodsnm"].ToString(),
                        crtDate = dt.Rows[i]["crtdate"].ToString(),
                        crtTm = dt.Rows[i]["crttm"].ToString(),
                        updTm = dt.Rows[i]["updtm"].ToString(),
                        dataStr = dt.Rows[i]["datastr"].ToString(),
                        ptsFnP1 = dt.Rows[i]["ptsfnp1"].ToString(),
                        ptsFnP2 = dt.Rows[i]["ptsfnp2"].ToString(),
                        rePrint = dt.Rows[i]["reprint"].ToString(),
                        state = dt.Rows[i]["state"].ToString(),
                        errorMsg = dt.Rows[i]["errormsg"].ToString(),
                        synced = dt.Rows[i]["synced"].ToString(),
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Debug, "BussPrinterSql", sql);
                Log.Write(LogType.Error, "网络打印机", ex.Message);
            }
            return printerLogs;
        }

        /// <summary>
        /// Fills orderNo only where it is NULL. A row holding empty text is not matched by "is
        /// null", and rows that already have an order number are not overwritten. updtm is not
        /// changed. The SQL is logged before it runs and logged again if it fails.
        /// </summary>
        public static void SetPrintLogsOrderNoByThirdNo(string thirdOrderNo, string orderNo)
        {
            string sql = "update t_saas_printer_log set orderNo = '" + EscapeSql(orderNo) + "' where thirdno='" + EscapeSql(thirdOrderNo) + "' and orderNo is null";
            Log.Write(LogType.Debug, "BussPrinterSql", sql);
            try
            {
                SqliteAccessPrinter.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Debug, "BussPrinterSql", sql);
                Log.Write(LogType.Debug, "BussPrinterLog", ex.Message);
            }
        }

        /// <summary>
        /// 从本地查询本地留存的代码模板
        /// </summary>
        /// <param name="ptsIds">排除已有的其它代码 避免无脑下载</param>
        /// <returns></returns>
        public static List<PTSModelInfo> GetLocalPtsModels(string appSn, List<string> ptsIds = null)
        {
            // Unlike the other queries, this one binds its values as SQLiteParameter objects. A
            // null appSn is bound as an empty string, so it matches only rows stored with an empty
            // appsn.
            List<PTSModelInfo> ptsModelInfos = new List<PTSModelInfo>();
            StringBuilder sb = new StringBuilder("select * from t_saas_printer_pts where appsn = @appSn");
            List<SQLiteParameter> parameters = new List<SQLiteParameter>
            {
                new SQLiteParameter("@appSn", appSn ?? string.Empty)
            };
            if (ptsIds != null && ptsIds.Count > 0)
            {
                // Null or empty ids are dropped and duplicates are removed by ordinal comparison,
                // so each distinct id gets one placeholder.
                HashSet<string> uniqueIds = new HashSet<string>(ptsIds.Where(x => !string.IsNullOrEmpty(x)), StringComparer.Ordinal);
                int index = 0;
                // Each id adds " and ptsid != @ptsIdN". For ["a","b","a",""] the SQL becomes "...
                // appsn = @appSn and ptsid != @ptsId0 and ptsid != @ptsId1". Rows with a NULL
                // ptsid drop out as soon as any exclusion is added.
                foreach (string ptsId in uniqueIds)
                {
                    string paramName = "@ptsId" + index.ToString();
                    sb.Append(" and ptsid != ").Append(paramName);
                    parameters.Add(new SQLiteParameter(paramName, ptsId));
                    index++;
                }
            }
            string sql = sb.ToString();

            try
            {
                DataSet ds = SqliteAccessPrinter.ExecuteDataSet(sql, parameters.ToArray());
                DataTable dt = ds.Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    // On no rows, or on an error, an empty list is returned, never null.
                    return ptsModelInfos;
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ptsModelInfos.Add(new PTSModelInfo()
                    {
                        appSn = dt.Rows[i]["appsn"].ToString(),
                        ptsId = dt.Rows[i]["ptsid"].ToString(),
                        modelStr = dt.Rows[i]["modelstr"].ToString(),
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Debug, "BussPrinterSql", sql);
                Log.Write(LogType.Error, "网络打印机", ex.Message);
            }
            return ptsModelInfos;
        }

        /// <summary>
        /// Inserts the key or updates it, depending on whether a select finds it, and returns the
        /// affected-row count as text. Errors are not caught.
        /// </summary>
        public static string setItem(string key, string value)
        {
            //判断是否存在
            bool isExisted = false;
            object v = SqliteAccessPrinter.ExecuteScalar("select k from t_saas_printer_kv where k = '" + EscapeSql(key) + "'");
            // Quotes in the value are doubled here, separately from EscapeSql. A null value stays
            // null and is concatenated as '', so it is stored as empty text.
            if (!string.IsNullOrWhiteSpace(value))
            {
                value = value.Replace("'", "''");
            }
            // A matching row whose k is itself empty text is seen as missing, so that key is
            // inserted again instead of being updated.
            if (v != null && !string.IsNullOrEmpty(v.ToString()))
            {
                isExisted = true;
            }
            if (!isExisted)
            {
                return SqliteAccessPrinter.ExecuteNonQuery(
                    "insert into t_saas_printer_kv(k,v) values('" + EscapeSql(key) + "','" + value + "')").ToString();
            }
            else
            {
                return SqliteAccessPrinter.ExecuteNonQuery(
                    "update t_saas_printer_kv set v='" + value + "' where k='" + EscapeSql(key) + "'").ToString();
            }
        }

        /// <summary>
        /// Returns "" when the key is missing or its value is NULL.
        /// </summary>
        public static string getItem(string key)
        {
            string result = "";
            object v = SqliteAccessPrinter.ExecuteScalar("select v from t_saas_printer_kv where k = '" + EscapeSql(key) + "'");
            if (v != null) result = v.ToString();
            return result;
        }

        public static void UpdateNetLog()
        {
            // Finds rows with state 0 and net 1 that have no row in t_saas_printer with the same
            // id, ordered by updtm.
            string sql = @"SELECT log.* FROM t_saas_printer_log as log LEFT JOIN t_saas_printer as job ON log.jobid = job.id  WHERE log.state = 0 and log.net=1  and job.id is NULL ORDER BY updtm";

            try
            {
                DataSet ds = SqliteAccessPrinter.ExecuteDataSet(sql);
                DataTable dt = ds.Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return;
                }
                // Each such job is set to state '1' with a completion message, one statement per
                // jobid. updtm is not refreshed, so GetPrinterLogsNeedSync only picks these rows
                // up if their existing updtm already qualifies.
                List<string> sqls = new List<string>();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string jobId = dt.Rows[i]["jobid"].ToString();

                    StringBuilder sb = new StringBuilder();
                    sb.Append("update t_saas_printer_log set");
                    sb.Append(" state='1' , errormsg = '打印完成'");
                    sb.Append(" where jobid='" + EscapeSql(jobId) + "'");
                    sqls.Add(sb.ToString());
                }

                try
                {
                    // The batch has its own try, so an update failure is logged without the select
                    // SQL, while a read failure is logged by the outer catch together with the
                    // SQL.
                    SqliteAccessPrinter.ExecuteNonQuery(sqls);
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Debug, "BussPrinterLog", ex.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Debug, "BussPrinterSql", sql);
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Error, "网络打印机", ex.Message);
            }
        }
    }
}
