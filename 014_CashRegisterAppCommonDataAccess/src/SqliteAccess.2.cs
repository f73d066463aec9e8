/*
 * Keeps two local SQLite files, order.db and printer.db, in a "sqlite" folder under the
 * application base directory, with one static class per file. Init must run first: it creates the
 * folder and runs CreateDB on a short-lived connection, which creates tables, adds columns that
 * older files lack and back-fills them from stored JSON. Init then stores an unopened shared
 * static connection. The Execute* helpers run SQL text on that connection under a per-class lock,
 * opening it before each call and closing it after, and the list overloads wrap several statements
 * in one transaction. The printer class's ExecuteScalar and ExecuteDataSet instead open a new
 * connection for each call and take no lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.IO;

using System.Data.SQLite;
using Newtonsoft.Json.Linq;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.DataAccess
{
    /// <summary>
    /// Every member is static, so the connection, path and lock below are shared by all callers of
    /// this class. They are kept apart from the printer class's own connection and lock.
    /// </summary>
    public class SqliteAccessOrder
    {
        /// <summary>
        /// Stays null until Init runs. Every helper except CreateDB reads Conn.State, so calling
        /// one before Init throws a NullReferenceException.
        /// </summary>
        private static SQLiteConnection Conn { get; set; }

        /// <summary>
        /// Built once from the base directory. It points into the same "sqlite" folder that Init
        /// creates.
        /// </summary>
        static string dbpath = AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\order.db";

        /// <summary>
        /// Serializes use of the single shared Conn across threads. ExecuteDataReader is the only
        /// helper in this class that does not take it.
        /// </summary>
        private static object dbLock = new object();

        public static void Init()
        {
            try
            {
                // The folder has to exist before CreateDB opens the file, because SQLite creates a
                // missing database file but not a missing directory.
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\");
                }

                // Schema creation and migration run on their own connection, which is disposed
                // before Conn is created. Because of IF NOT EXISTS and the column checks,
                // repeating Init is harmless, but the order-list cleanup at the end of CreateDB
                // runs again on each call.
                CreateDB(dbpath);

                // The null check keeps the first connection object when Init is called again.
                if (Conn == null)
                {
                    // The connection is only constructed here, not opened. OpenConnection opens it
                    // on demand inside each helper.
                    Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath));
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs its steps in a fixed order: create the three order tables, add any missing
        /// call-meal columns and back-fill them, then create and extend t_order_list and delete its
        /// old rows. A fresh file gets every column from CREATE TABLE, so no ALTER or back-fill
        /// runs on it.
        /// </summary>
        private static void CreateDB(string dbPath)
        {
            using (SQLiteConnection Conn1 = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                Conn1.Open();

                using (SQLiteCommand command = new SQLiteCommand(Conn1))
                {

                    command.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_finish_order(\r\n" +
                        "                           orderno VARCHAR,\r\n" +
                        "                           ordercxt TEXT,     \r\n" +
                        "                           orderstate VARCHAR,\r\n" +
                        "                           detailcxt TEXT,\r\n" +
                        "                           src VARCHAR,\r\n" +
                        "                           ordertm VARCHAR,\r\n" +
                        "                           ver INT,\r\n" +
                        "                           synced VARCHAR,\r\n" +
                        "                           res1 VARCHAR, \r\n" +
                        "                           res2 VARCHAR\r\n" +
                        "                    )";

                    command.ExecuteNonQuery();

                    command.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_kdsorder(\r\n" +
                        "                           orderno VARCHAR,\r\n" +
                        "                           appsn VARCHAR,\r\n" +
                        "                           kdscxt VARCHAR,\r\n" +
                        "                           ordertm VARCHAR\r\n" +
                        "                    )";
                    command.ExecuteNonQuery();
                    //叫号器单笔订单上传的记录表
                    command.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_call_meal_record (\r\n" +
                        "                          id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,\r\n" +
                        "                          orderstate VARCHAR,\r\n" +
                        "                          orderno VARCHAR,\r\n" +
                        "                          count INTEGER,\r\n" +
                        "                          crtm VARCHAR,\r\n" +
                        "                          mealstate VARCHAR,\r\n" +
                        "                          ordercxt TEXT,\r\n" +
                        "                          payamt INTEGER,\r\n" +
                        "                          orderAmt INTEGER,\r\n" +
                        "                          finshTm VARCHAR,\r\n" +
                        "                          isMealOrder VARCHAR,\r\n" +
                        "                          balanceDisAmt INTEGER,\r\n" +
                        "                          packagePriceDisAmt INTEGER,\r\n" +
                        "                          refundAmt INTEGER,\r\n" +
                        "                          mealCode VARCHAR,\r\n" +
                        "                          isMainOrder VARCHAR\r\n" +
                        "                        );";
                    command.ExecuteNonQuery();

                    command.CommandText = "PRAGMA table_info('t_saas_call_meal_record')";

                    SQLiteDataReader reader = command.ExecuteReader();
                    List<string> ColumnList = new List<string>();
                    while (reader.Read())
                    {
                        ColumnList.Add(reader["name"].ToString());
                    }
                    // The reader has to be closed before the same command runs another statement,
                    // because the command cannot execute while its reader is still active.
                    reader.Close();
                    // Set when any amount-related column was just added. Existing rows then get
                    // those columns filled once from their ordercxt JSON.
                    bool isNeedFixHistoryData = false;


                    // The four columns were added as a group, so payamt stands for all of them: a
                    // file that has payamt is assumed to have finshTm, orderAmt and isMealOrder
                    // too. The command runs all four ALTER statements in sequence.
                    if (!ColumnList.Any(x => x == "payamt"))
                    {
                        command.CommandText = "ALTER TABLE t_saas_call_meal_record ADD COLUMN payamt INTEGER;\r\n" +
                            "                        ALTER TABLE t_saas_call_meal_record ADD COLUMN finshTm VARCHAR;\r\n" +
                            "                        ALTER TABLE t_saas_call_meal_record ADD COLUMN orderAmt INTEGER;\r\n" +
                            "                        ALTER TABLE t_saas_call_meal_record ADD COLUMN isMealOrder VARCHAR;";
                        command.ExecuteNonQuery();
                        isNeedFixHistoryData = true;
                    }
                    if (!ColumnList.Any(x => x == "balanceDisAmt"))
                    {
                        command.CommandText = "ALTER TABLE t_saas_call_meal_record ADD COLUMN balanceDisAmt INTEGER;";
                        command.ExecuteNonQuery();
                        isNeedFixHistoryData = true;
                    }
                    if (!ColumnList.Any(x => x == "refundAmt"))
                    {
                        command.CommandText = "ALTER TABLE t_saas_call_meal_record ADD COLUMN refundAmt INTEGER;";
                        command.ExecuteNonQuery();
                        isNeedFixHistoryData = true;
                    }
                    if (!ColumnList.Any(x => x == "packagePriceDisAmt"))
                    {
                        command.CommandText = "ALTER TABLE t_saas_call_meal_record ADD COLUMN packagePriceDisAmt INTEGER;";
                        command.ExecuteNonQuery();
                        isNeedFixHistoryData = true;
                    }
                    // The back-fill runs after all the ALTERs so every target column exists. For
                    // example, a file that has payamt but lacks refundAmt gets refundAmt added,
                    // and then all seven amount and flag columns are rewritten for every row.
                    if (isNeedFixHistoryData)
                    {
                        FixHistoryData(command);
                    }

                    // mealCode and isMainOrder are added as a pair and filled from JSON by
                    // FixDepositTagData. This step does not depend on the flag above.
                    if (!ColumnList.Any(x => x == "mealCode"))
                    {
                        command.CommandText = "ALTER TABLE t_saas_call_meal_record ADD COLUMN mealCode VARCHAR;\r\n" +
                            "                        ALTER TABLE t_saas_call_meal_record ADD COLUMN isMainOrder VARCHAR;";
                        command.ExecuteNonQuery();
                        FixDepositTagData(command);
                    }

                    // 迭代附加--订单列表查询
                    command.CommandText = "CREATE TABLE IF NOT EXISTS t_order_list(\r\n" +
                                          "                           id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,\r\n" +
                                          "                           orderNo VARCHAR,\r\n" +
                                          "                           thirdOrderNo VARCHAR,\r\n" +
                                          "                           tableName VARCHAR,\r\n" +
                                          "                           mealCode VARCHAR,\r\n" +
                                          "                           vipPhone VARCHAR,\r\n" +
                                          "                           vipName VARCHAR,\r\n" +
                                          "                           crtm VARCHAR,\r\n" +
                                          "                           orderstate VARCHAR,\r\n" +
                                          "                           goodsName VARCHAR\r\n" +
                                          "                    );";
                    command.ExecuteNonQuery();
                    // Same column-discovery pattern as above, used to add goodsName to
                    // t_order_list when it is missing.
                    command.CommandText = "PRAGMA table_info('t_order_list')";

                    SQLiteDataReader r1 = command.ExecuteReader();
                    List<string> tcol = new List<string>();
                    while (r1.Read())
                    {
                        tcol.Add(r1["name"].ToString());
                    }
                    r1.Close();

                    if (!tcol.Any(x => x == "goodsName"))
                    {
                        command.CommandText = @"ALTER TABLE t_order_list ADD COLUMN goodsName VARCHAR;";
                        command.ExecuteNonQuery();
                    }

                    // 迭代附加--定期清理"订单列表"过期数据(保留最近15天)
                    try
                    {
                        // Keeps 15 days of rows. The cutoff uses the "yyyy-MM-dd HH:mm:ss" format,
                        // so a plain string comparison orders rows by time only when crtm is
                        // stored in that same format. A row created 16 days ago sorts below the
                        // cutoff and is deleted, while one from 14 days ago is kept. Rows with a
                        // null or empty crtm are never deleted. If the cleanup fails it is only
                        // logged, and Init carries on.
                        string deleKeepDaysStr = DateTime.Now.AddDays(-15).ToString("yyyy-MM-dd HH:mm:ss");
                        command.CommandText = @"DELETE FROM t_order_list WHERE crtm IS NOT NULL AND crtm <> '' AND crtm < '" + deleKeepDaysStr + "'";
                        command.ExecuteNonQuery();
                    }
                    catch (Exception e1)
                    {
                        Log.Write(LogType.Database, "t_order_list清理过期数据", e1.Message + e1.StackTrace);
                    }

                }
            }

        }

        /// <summary>
        /// 存量数据订正
        /// </summary>
        /// <param name="command"></param>
        private static void FixHistoryData(SQLiteCommand command)
        {
            // Works in two phases. It first reads every row, parses ordercxt and collects one
            // parameter set per row, then closes the reader and runs one UPDATE per set. Updates
            // are not wrapped in a transaction, so a failure partway through leaves the earlier
            // rows already updated.
            SQLiteDataReader em = null;
            try
            {
                command.CommandText = "select * from t_saas_call_meal_record";
                em = command.ExecuteReader();
                List<SQLiteParameter[]> parameterList = new List<SQLiteParameter[]>();
                while (em.Read())
                {
                    string cxt = em["ordercxt"].ToString();
                    string idvalue = em["id"].ToString();
                    // The JSON must hold orderAmt, payAmt, refundAmt, finshTm and isMealOrder. A
                    // missing key or bad JSON in any row throws before any update runs, so the
                    // whole back-fill is skipped and only logged.
                    var ordercxt = JObject.Parse(cxt);
                    // The JSON key is "payAmt", while the column it fills is payamt.
                    int orderAmt = int.Parse(ordercxt["orderAmt"].ToString());
                    int payamt = int.Parse(ordercxt["payAmt"].ToString());
                    int tmplInt = 0;
                    // A positive thirdMchntIncome replaces payAmt. For example, with payAmt 1000
                    // and thirdMchntIncome 850, payamt is stored as 850. A missing, zero or
                    // unparsable value keeps 1000.
                    if (ordercxt["thirdMchntIncome"] != null)
                        int.TryParse(ordercxt["thirdMchntIncome"].ToString(), out tmplInt);
                    if (tmplInt > 0)
                    {
                        payamt = tmplInt;
                    }
                    int balanceDisAmt = 0;//第三方折扣金额
                    // The two discount keys are optional. TryParse leaves the value at 0 when a
                    // key is missing or does not parse.
                    if (ordercxt["balanceDisAmt"] != null)
                        int.TryParse(ordercxt["balanceDisAmt"].ToString(), out balanceDisAmt);
                    int packagePriceDisAmt = 0;//合作商品优免折扣金额
                    if (ordercxt["packagePriceDisAmt"] != null)
                        int.TryParse(ordercxt["packagePriceDisAmt"].ToString(), out packagePriceDisAmt);
                    int refundAmt = int.Parse(ordercxt["refundAmt"].ToString());

                    string finshTm = ordercxt["finshTm"].ToString();
                    string isMealOrder = ordercxt["isMealOrder"].ToString();
                    parameterList.Add(new SQLiteParameter[] {
                        new SQLiteParameter("@orderAmt",orderAmt),
                        new SQLiteParameter("@payamt",payamt),
                        new SQLiteParameter("@finshTm",finshTm),
                        new SQLiteParameter("@isMealOrder",isMealOrder),
                        new SQLiteParameter("@balanceDisAmt",balanceDisAmt),
                        new SQLiteParameter("@packagePriceDisAmt",packagePriceDisAmt),
                        new SQLiteParameter("@refundAmt",refundAmt),
                        new SQLiteParameter("@id",idvalue)
                    });
                }
                em.Close();
                if (parameterList.Count > 0)
                {
                    command.CommandText = "update t_saas_call_meal_record set orderAmt=@orderAmt, " +
                        "payamt=@payamt, finshTm=@finshTm, isMealOrder=@isMealOrder, " +
                        "balanceDisAmt=@balanceDisAmt, packagePriceDisAmt=@packagePriceDisAmt, " +
                        "refundAmt=@refundAmt where id=@id";
                    foreach (var item in parameterList)
                    {
                        // The same command object is reused for each row, so the previous row's
                        // parameters are cleared before adding the next set.
                        command.Parameters.Clear();
                        command.Parameters.AddRange(item);
                        command.ExecuteNonQuery();
                    }

                }
            }
            catch (Exception ex)
            {
                // Closes the reader when the failure happened while reading. The error is logged
                // and CreateDB continues with the remaining steps.
                if (em != null) em.Close();
                Log.Write(LogType.FiscalPrinter, "FixHistoryData", ex.Message);
            }
        }

        /// <summary>
        /// More tolerant than FixHistoryData. Rows whose ordercxt is null or empty are skipped,
        /// rows whose JSON does not parse are skipped through continue, and a missing key is
        /// written as "". Skipped rows keep NULL in both new columns. Any other failure is logged
        /// and not rethrown.
        /// </summary>
        private static void FixDepositTagData(SQLiteCommand command)
        {
            try
            {
                command.CommandText = "select id,ordercxt from t_saas_call_meal_record";
                var em = command.ExecuteReader();
                List<SQLiteParameter[]> parameterList = new List<SQLiteParameter[]>();
                while (em.Read())
                {
                    string idvalue = em["id"].ToString();
                    string cxt = em["ordercxt"] == DBNull.Value ? "" : em["ordercxt"].ToString();
                    if (!string.IsNullOrEmpty(cxt))
                    {
                        string _mealCode = "";
                        string _isMainOrder = "";
                        try
                        {
                            var ordercxt = JObject.Parse(cxt);
                            if (ordercxt["mealCode"] != null)
                            {
                                _mealCode = ordercxt["mealCode"].ToString();
                            }
                            if (ordercxt["isMainOrder"] != null)
                            {
                                _isMainOrder = ordercxt["isMainOrder"].ToString();
                            }
                        }
                        catch (Exception ) { continue; }

                        // Only rows that parsed get a parameter set. Each set is later applied by
                        // id in a separate UPDATE.
                        parameterList.Add(new SQLiteParameter[] {
                        new SQLiteParameter("@mealCode",_mealCode),
                        new SQLiteParameter("@isMainOrder",_isMainOrder),
                        new SQLiteParameter("@id",idvalue)
                    });
                    }


                }
                em.Close();
                if (parameterList.Count > 0)
                {
                    command.CommandText = "update t_saas_call_meal_record set mealCode=@mealCode, " +
                        "isMainOrder=@isMainOrder where id=@id";
                    foreach (var item in parameterList)
                    {
                        command.Parameters.Clear();
                        command.Parameters.AddRange(item);
                        command.ExecuteNonQuery();
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.FiscalPrinter, "FixDepositTagData", ex.Message);
            }
        }
        /// <summary>
        /// Opens Conn only when it is not already open. Together with CloseConnection this leaves
        /// Conn closed between helper calls, apart from after ExecuteDataReader.
        /// </summary>
        private static void OpenConnection()
        {
            if (Conn.State != ConnectionState.Open)
            {
                Conn.Open();
            }
        }

        private static void CloseConnection()
        {
            if (Conn.State == ConnectionState.Open)
            {
                Conn.Close();
            }
        }

        /// <summary>
        /// 执行增、删、改SQL 语句，并返回影响行数(不返回任何结果集)
        /// </summary>
        public static int ExecuteNonQuery(string commandText)
        {
            // Passes null so the overload below adds no parameters.
            return ExecuteNonQuery(commandText, null);
        }

        /// <summary>
        /// 执行SQL语句，返回影响行数(不返回任何结果集)
        /// </summary>
        public static int ExecuteNonQuery(string commandText, params SQLiteParameter[] parameters)
        {
            // There is no try block here. An exception from the statement reaches the caller, and
            // the lock statement still releases dbLock.
            lock (dbLock)
            {
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = Conn;
                cmd.CommandText = commandText;

                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }

                OpenConnection();

                // Returns the number of rows the statement changed.
                int ret = cmd.ExecuteNonQuery();

                CloseConnection();

                return ret;
            }
        }

        /// <summary>
        /// Pairs sqlList[i] with parametersList[i]. When the parameter list is null, shorter than
        /// sqlList, or holds null at i, that statement runs without parameters. The return value is
        /// the count from the last statement only: three statements changing 2, 5 and 1 rows return
        /// 1. Any failure rolls back every statement, is logged and returns 0, so 0 can mean either
        /// a failure or a last statement that changed no rows.
        /// </summary>
        public static int ExecuteNonQuery(List<string> sqlList, List<SQLiteParameter[]> parametersList)
        {
            lock (dbLock)
            {
                int ret = 0;

                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = Conn;

                OpenConnection();
                // The transaction begins only after the connection is open. Every statement in the
                // loop runs inside it.
                var trans = Conn.BeginTransaction();
                try
                {
                    if (sqlList != null)
                    {
                        for (int i = 0; i < sqlList.Count; i++)
                        {
                            cmd.CommandText = sqlList[i];
                            // Parameters are cleared for each statement, because the command
                            // object is shared across the loop.
                            cmd.Parameters.Clear();
                            if (parametersList != null && i < parametersList.Count && parametersList[i] != null)
                            {
                                cmd.Parameters.AddRange(parametersList[i]);
                            }
                            ret = cmd.ExecuteNonQuery();
                        }
                    }

                    trans.Commit();

                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    Log.Write(LogType.Database, "数据库", ex.Message + ex.StackTrace);
                    ret = 0;
                }
                finally
                {
                    CloseConnection();
                }

                return ret;
            }
        }

        /// <summary>
        /// Same transaction, rollback and return rules as the overload above, but with no
        /// parameters. A null list commits an empty transaction and returns 0.
        /// </summary>
        public static int ExecuteNonQuery(List<string> listQuerys)
        {
            lock (dbLock)
            {
                int ret = 0;

                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = Conn;

                OpenConnection();
                var trans = Conn.BeginTransaction();
                try
                {
                    if (listQuerys != null)
                    {
                        foreach (string sqlTmp in listQuerys)
                        {
                            cmd.CommandText = sqlTmp;
                            ret = cmd.ExecuteNonQuery();
                        }
                    }

                    trans.Commit();

                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    Log.Write(LogType.Database, "数据库", ex.Message + ex.StackTrace);
                    ret = 0;
                }
                finally
                {
                    CloseConnection();
                }

                return ret;
            }
        }

        /// <summary>
        /// There is no lock here; Conn is opened if it is not already open. The caller owns the
        /// returned reader and must close it.
        /// </summary>
        public static IDataReader ExecuteDataReader(string commandText)
        {
            SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
            OpenConnection();
            // Conn is left open on return because the returned reader still reads through it.
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Returns the first column of the first row. A failure is logged and also returns null, so
        /// callers cannot tell an error from an empty result. The finally block closes Conn even
        /// after the return inside try.
        /// </summary>
        public static object ExecuteScalar(string commandText)
        {
            lock (dbLock)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn;
                    cmd.CommandText = commandText;

                    OpenConnection();

                    return cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Database, "数据库", ex.Message + ex.StackTrace);

                    return null;
                }
                finally
                {
                    CloseConnection();
                }

            }
        }

        public static DataSet ExecuteDataSet(string sql)
        {
            return ExecuteDataSet(sql, null);
        }

        /// <summary>
        /// Fills one DataTable per result set. If Open or Fill throws, the error is logged and the
        /// DataSet created earlier is returned, either empty or only partly filled.
        /// </summary>
        public static DataSet ExecuteDataSet(string sql, params SQLiteParameter[] parameters)
        {
            DataSet ds = null;
            lock (dbLock)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn;
                    cmd.CommandText = sql;
                    if (parameters != null)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd);
                    ds = new DataSet();

                    OpenConnection();

                    sda.Fill(ds);

                    CloseConnection();

                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Database, "数据库", ex.Message + ex.StackTrace);
                }

                return ds;
            }
        }

    }

    /// <summary>
    /// Follows the same pattern as the order class but for printer.db. It has its own Conn, path
    /// and lock, so calls to the two classes never block each other.
    /// </summary>
    public class SqliteAccessPrinter
    {
        private static SQLiteConnection Conn { get; set; }

        private static string dbpath = AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\printer.db";
        private static object dbLock = new object();

        public static void Init()
        {
            try
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\");
                }

                CreateDB(dbpath);

                if (Conn == null)
                {
                    // The missing trailing semicolon does not change the meaning of the connection
                    // string.
                    Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True", dbpath));
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Creates the printer, MAC, log, template and key-value tables, adds ip2 and bak to
        /// t_saas_printer when ip2 is absent, and indexes the log by crttm.
        /// </summary>
        private static void CreateDB(string dbPath)
        {
            using (SQLiteConnection Conn1 = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                Conn1.Open();

                using (SQLiteCommand command = new SQLiteCommand(Conn1))
                {
                    command.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_printer(\r\n" +
                     "                           id VARCHAR,\r\n" +
                     "                           ip VARCHAR,\r\n" +
                     "                           cxt VARCHAR\r\n" +
                     "                    )";
                    command.ExecuteNonQuery();

                    command.CommandText = "\r\n" +
                        "                    CREATE TABLE IF NOT EXISTS \r\n" +
                        "                        \"printer_mac\" (\r\n" +
                        "                            \"id\" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,\r\n" +
                        "                            \"ip\" TEXT,\r\n" +
                        "                            \"mac\" TEXT,\r\n" +
                        "                            \"newIp\" TEXT,\r\n" +
                        "                            \"createtime\" DATE\r\n" +
                        "                        );\r\n" +
                        "\r\n" +
                        "                    PRAGMA foreign_keys = true;";

                    command.ExecuteNonQuery();

                    // Detects ip2 by searching the CREATE statement text stored in sqlite_master,
                    // which ALTER TABLE ADD rewrites. LIKE '%ip2%' matches any occurrence of "ip2"
                    // in that text. ip2 and bak are added together, so ip2 stands for both.
                    command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE name = 't_saas_printer' AND sql LIKE '%ip2%'";
                    if (command.ExecuteScalar().ToString() == "0")
                    {
                        command.CommandText = "ALTER TABLE 't_saas_printer' ADD 'ip2' VARCHAR";
                        command.ExecuteNonQuery();

                        command.CommandText = "ALTER TABLE 't_saas_printer' ADD 'bak' CHAR";
                        command.ExecuteNonQuery();
                    }


                    command.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_printer_log(\r\n" +
                       "                           jobid VARCHAR,\r\n" +
                       "                           printer VARCHAR,\r\n" +
                       "                           net CHAR,\r\n" +
                       "                           tmnamecn VARCHAR,\r\n" +
                       "                           appsn VARCHAR,\r\n" +
                       "                           orderno VARCHAR,\r\n" +
                       "                           thirdno VARCHAR,\r\n" +
                       "                           tabledesc VARCHAR,\r\n" +
                       "                           ptsid VARCHAR,\r\n" +
                       "                           ptstype VARCHAR,\r\n" +
                       "                           ptswidth VARCHAR,\r\n" +
                       "                           ptsheight VARCHAR,\r\n" +
                       "                           ptsfn VARCHAR,\r\n" +
                       "                           goodsnm VARCHAR,\r\n" +
                       "                           crtdate VARCHAR,\r\n" +
                       "                           crttm VARCHAR,\r\n" +
                       "                           updtm VARCHAR,\r\n" +
                       "                           datastr VARCHAR,\r\n" +
                       "                           ptsfnp1 VARCHAR,\r\n" +
                       "                           ptsfnp2 VARCHAR,\r\n" +
                       "                           reprint CHAR,\r\n" +
                       "                           state CHAR,\r\n" +
                       "                           errormsg VARCHAR,\r\n" +
                       "                           synced CHAR,\r\n" +
                       "                           closed CHAR\r\n" +
                       "                    )";
                    command.ExecuteNonQuery();

                    command.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_printer_pts(\r\n" +
                      "                           ptsid VARCHAR,\r\n" +
                      "                           modelstr VARCHAR,\r\n" +
                      "                           appsn VARCHAR\r\n" +
                      "                    )";
                    command.ExecuteNonQuery();

                    command.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_printer_kv(\r\n" +
                      "                           k VARCHAR,\r\n" +
                      "                           v VARCHAR\r\n" +
                      "                    )";
                    command.ExecuteNonQuery();

                    // Lets queries on t_saas_printer_log that filter or sort by crttm use an index
                    // instead of scanning the table.
                    command.CommandText = "CREATE INDEX IF NOT EXISTS idx_printer_log_crttm ON t_saas_printer_log(crttm)";
                    command.ExecuteNonQuery();
                }
            }
        }

        private static void OpenConnection()
        {
            if (Conn.State != ConnectionState.Open)
            {
                Conn.Open();
            }
        }

        private static void CloseConnection()
        {
            if (Conn.State == ConnectionState.Open)
            {
                Conn.Close();
            }
        }

        /// <summary>
        /// 执行增、删、改SQL 语句，并返回影响行数(不返回任何结果集)
        /// </summary>
        public static int ExecuteNonQuery(string commandText)
        {
            // Same rules as the order class's single-statement overload. Exceptions reach the
            // caller, and only the lock is released for them.
            lock (dbLock)
            {
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = Conn;
                cmd.CommandText = commandText;

                OpenConnection();

                int ret = cmd.ExecuteNonQuery();

                CloseConnection();

                return ret;
            }
        }

        public static int ExecuteNonQuery(List<string> listQuerys)
        {
            lock (dbLock)
            {
                // trans is declared outside the try block so the catch can roll back only when
                // BeginTransaction actually ran. If OpenConnection throws, trans is still null.
                SQLiteTransaction trans = null;
                int ret = 0;

                try
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn;

                    OpenConnection();

                    trans = Conn.BeginTransaction();

                    if (listQuerys != null)
                    {
                        foreach (string sqlTmp in listQuerys)
                        {
                            cmd.CommandText = sqlTmp;
                            // Returns the count from the last statement only. Any failure rolls
                            // back the whole batch and returns 0.
                            ret = cmd.ExecuteNonQuery();
                        }

                        trans.Commit();
                    }

                }
                catch (Exception ex)
                {
                    if (trans != null)
                    {
                        trans.Rollback();
                    }
                    Log.Write(LogType.Database, "数据库", ex.Message + ex.StackTrace);

                    ret = 0;
                }
                finally
                {
                    CloseConnection();
                }

                return ret;
            }
        }

        /// <summary>
        /// 执行SQL 语句，并返回IDataReader接口
        /// </summary>
        public static IDataReader ExecuteDataReader(string commandText)
        {
            // Takes no lock and leaves Conn open for the returned reader, like the order class's
            // version.
            SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
            OpenConnection();
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Opens a new connection per call instead of using Conn, so this neither takes dbLock nor
        /// changes Conn's open state. A failure is logged and returns null.
        /// </summary>
        public static object ExecuteScalar(string commandText)
        {
            try
            {
                using (SQLiteConnection Conn1 = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn1;
                    cmd.CommandText = commandText;

                    Conn1.Open();

                    object ret = cmd.ExecuteScalar();

                    Conn1.Close();

                    return ret;
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Database, "数据库", ex.Message + ex.StackTrace);

                return null;
            }


        }

        /// <summary>
        /// Uses a separate connection per call, like ExecuteScalar. If Open fails, ds is still null
        /// and null is returned. If Fill fails, the empty or partly filled DataSet is returned.
        /// </summary>
        public static DataSet ExecuteDataSet(string sql)
        {
            DataSet ds = null;
            try
            {
                using (SQLiteConnection Conn1 = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn1;
                    cmd.CommandText = sql;

                    Conn1.Open();
                    SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd);
                    ds = new DataSet();
                    sda.Fill(ds);
                    Conn1.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Database, "数据库", ex.Message + ex.StackTrace);
            }

            return ds;
        }

        /// <summary>
        /// Parameters are added only when the array is non-null and non-empty. The command and
        /// connection are both disposed by their using blocks.
        /// </summary>
        public static DataSet ExecuteDataSet(string sql, SQLiteParameter[] parameters)
        {
            DataSet ds = null;
            try
            {
                using (SQLiteConnection Conn1 = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        cmd.Connection = Conn1;
                        cmd.CommandText = sql;
                        if (parameters != null && parameters.Length > 0)
                        {
                            cmd.Parameters.AddRange(parameters);
                        }
                        Conn1.Open();
                        SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd);
                        ds = new DataSet();
                        sda.Fill(ds);
                        Conn1.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Database, "数据库", ex.Message + ex.StackTrace);
            }

            return ds;
        }
    }
}
