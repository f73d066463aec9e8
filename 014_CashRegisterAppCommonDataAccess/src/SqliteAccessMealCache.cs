/*
 * Stores key/value text rows in a mealcache database file, using locked static helpers that share
 * one connection and open and close it around each call. Init must run first: it creates the
 * folder, creates the file and its t_saas_cache table only when the file is missing, and builds
 * Conn. MigrateSaasCacheFromMeal copies the tableJsonData row, read through
 * SqliteAccessMeal.ExecuteDataSet, into this table. It then records a migrate_done key so that
 * later calls skip the copy. Reads return in-memory DataTable readers, DataSets or scalars, and
 * several helpers log failures and return null, 0 or -1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.DataAccess
{
    public class SqliteAccessMealCache
    {
        /// <summary>
        /// The key of the marker row, which is written once migration has finished or has found
        /// nothing to copy. Only a stored value of "1" makes MigrateSaasCacheFromMeal skip.
        /// </summary>
        const string MIGRATE_FLAG_KEY = "migrate_done";

        static string dbpath = AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\mealcache.db";
        private static SQLiteConnection Conn { get; set; }

        static object dbLock = new object();

        public static void Init()
        {
            try
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\");
                }
                // The table is created only for a missing file, because its CREATE statement has
                // no IF NOT EXISTS and would fail on an existing table. An existing file is opened
                // as it is.
                if (!File.Exists(dbpath))
                {
                    CreateDB(dbpath);
                }
                if (Conn == null)
                {
                    Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static void CreateDB(string dbPath)
        {
            using (SQLiteConnection sqliteConn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                sqliteConn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sqliteConn))
                {
                    // Because k is the primary key, each key has at most one row, and the INSERT
                    // OR REPLACE statements in this class overwrite the earlier value stored under
                    // the same key.
                    cmd.CommandText = "CREATE TABLE t_saas_cache(k VARCHAR NOT NULL PRIMARY KEY, v TEXT)";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static void OpenConnection()
        {
            if (Conn.State != System.Data.ConnectionState.Open)
            {
                Conn.Open();
            }
        }

        private static void CloseConnection()
        {
            if (Conn.State == System.Data.ConnectionState.Open)
            {
                Conn.Close();
            }
        }

        public static int ExecuteNonQuery(string commandText)
        {
            lock (dbLock)
            {
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = Conn;
                cmd.CommandText = commandText;
                OpenConnection();
                // If the command throws, the exception reaches the caller and CloseConnection is
                // not reached, so Conn stays open until a later helper closes it.
                int result = cmd.ExecuteNonQuery();
                CloseConnection();
                return result;
            }
        }

        /// <summary>
        /// Runs the statements one by one without a transaction, so each one commits on its own. If
        /// the third of four fails, the first two stay applied, the error is logged and 0 is
        /// returned. On success the count of the last statement is returned, and a null list
        /// returns 0.
        /// </summary>
        public static int ExecuteNonQuery(List<string> listQuerys)
        {
            lock (dbLock)
            {
                int result = 0;
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn;
                    OpenConnection();
                    if (listQuerys != null)
                    {
                        foreach (string sqlCommand in listQuerys)
                        {
                            cmd.CommandText = sqlCommand;
                            result = cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    CashRegisterApp.Common.LogManager.Log.Write(LogType.CRITICAL_ERROR, "数据库", ex.Message + ex.StackTrace);
                    result = 0;
                }
                finally
                {
                    CloseConnection();
                }
                return result;
            }
        }

        public static System.Data.IDataReader ExecuteDataReader(string commandText)
        {
            lock (dbLock)
            {
                SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
                // Fills an in-memory DataTable while the lock is held and closes Conn before
                // returning. The returned DataTableReader therefore does not depend on Conn.
                // Exceptions reach the caller after the finally block has closed Conn.
                DataTable table = new DataTable();
                try
                {
                    OpenConnection();
                    new SQLiteDataAdapter(cmd).Fill(table);
                }
                finally
                {
                    CloseConnection();
                }
                return table.CreateDataReader();
            }
        }
        /// <summary>
        /// 但不适合写模式。使用写模式线程是不安全的。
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
                    // The value is read before the finally block closes Conn. Failures are logged
                    // and give null, and a query with no rows also gives null.
                    return cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    CashRegisterApp.Common.LogManager.Log.Write(LogType.CRITICAL_ERROR, "数据库", ex.Message + ex.StackTrace);
                    return null;
                }
                finally
                {
                    CloseConnection();
                }
            }
        }
        public static object ExecuteScalar(string commandText, List<SQLiteParameter> parameters)
        {
            lock (dbLock)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
                    // A null parameters list throws here inside the try, so the error is logged
                    // and null is returned instead of an exception.
                    cmd.Parameters.AddRange(parameters.ToArray());
                    OpenConnection();
                    return cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    CashRegisterApp.Common.LogManager.Log.Write(LogType.CRITICAL_ERROR, "数据库", ex.Message + ex.StackTrace);
                    return null;
                }
                finally
                {
                    CloseConnection();
                }
            }
        }
        public static int ExecuteNonQuery(string commandText, List<SQLiteParameter> parameters)
        {
            lock (dbLock)
            {
                SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
                // There is no try here, so a null list throws to the caller before Conn is opened,
                // and a failing command leaves Conn open.
                cmd.Parameters.AddRange(parameters.ToArray());
                OpenConnection();
                int result = cmd.ExecuteNonQuery();
                CloseConnection();
                return result;
            }
        }
        public static System.Data.DataSet ExecuteDataSet(string sql)
        {
            System.Data.DataSet dt = null;
            lock (dbLock)
            {
                try
                {
                    SQLiteCommand command = new SQLiteCommand();
                    command.Connection = Conn;
                    command.CommandText = sql;
                    var adapter = new System.Data.SQLite.SQLiteDataAdapter(command);
                    // dt is created before OpenConnection, so a failure to open or to fill returns
                    // an empty or partial DataSet rather than null. On that path CloseConnection
                    // is not reached.
                    dt = new System.Data.DataSet();
                    OpenConnection();
                    adapter.Fill(dt);
                    CloseConnection();
                }
                catch (Exception ex)
                {
                    CashRegisterApp.Common.LogManager.Log.Write(LogType.CRITICAL_ERROR, "数据库", ex.Message + ex.StackTrace);
                }
                return dt;
            }
        }

        /// <summary>
        /// 从点餐库的t_saas_cache表中迁移key为tableJsonData的数据到本库的t_saas_cache表中
        /// 迁移前会先判断是否已经执行过，执行过则直接跳过，避免多次执行
        /// </summary>
        public static int MigrateSaasCacheFromMeal()
        {
            lock (dbLock)
            {
                // The return value is -1 when any step throws, and 0 when the flag is already set
                // or the source has no matching row. Otherwise it is the number of copied rows;
                // for example, one tableJsonData row gives 1.
                int result = 0;
                try
                {
                    // Conn is opened once and stays open through the check, the copy and the flag
                    // write. The finally block closes it on every exit, including both early
                    // returns.
                    OpenConnection();
                    // 先判断是否已经执行过迁移逻辑
                    using (SQLiteCommand checkCmd = new SQLiteCommand(Conn))
                    {
                        checkCmd.CommandText = "SELECT v FROM t_saas_cache WHERE k=@k";
                        checkCmd.Parameters.Add("@k", System.Data.DbType.String).Value = MIGRATE_FLAG_KEY;
                        object flag = checkCmd.ExecuteScalar();
                        // Only the exact text "1" counts as done. A missing row, a NULL value or
                        // any other text lets the migration run.
                        if (flag != null && flag != DBNull.Value && flag.ToString() == "1")
                        {
                            CashRegisterApp.Common.LogManager.Log.Write(LogType.CRITICAL_ERROR, "数据库", "MigrateSaasCacheFromMeal 已执行过，跳过本次迁移");
                            return 0;
                        }
                    }

                    // 读取点餐库中key为tableJsonData的数据
                    string selectSql = "SELECT k, v FROM t_saas_cache Where k='tableJsonData'";
                    // Called while this class's dbLock is held. Only the DataSet it returns is
                    // used, and it is checked below for null, for no tables and for no rows.
                    var dataSet = SqliteAccessMeal.ExecuteDataSet(selectSql);
                    if (dataSet == null || dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
                    {
                        // An empty source still gets the flag, written outside any transaction, so
                        // later calls skip the read instead of repeating it.
                        WriteMigrateFlag();
                        return 0;
                    }
                    // 开启事务，批量写入（原子性）
                    using (SQLiteTransaction transaction = Conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(Conn))
                        {
                            // The inserts and the flag share this transaction. If any of them
                            // throws, the using block disposes the transaction without Commit,
                            // which rolls both back, and a later call retries the whole copy.
                            cmd.Transaction = transaction;
                            // 使用参数化命令复用，提高插入效率
                            cmd.CommandText = "INSERT OR REPLACE INTO t_saas_cache(k, v) VALUES(@k, @v)";
                            // The parameters are added once and only their values change for each
                            // row, so one prepared command serves every row.
                            var paramK = cmd.Parameters.Add("@k", System.Data.DbType.String);
                            var paramV = cmd.Parameters.Add("@v", System.Data.DbType.String);

                            foreach (DataRow row in dataSet.Tables[0].Rows)
                            {
                                object kValue = row["k"];
                                // Rows with a null key are skipped because k is NOT NULL, and they
                                // add nothing to result. For example, two source rows, one of them
                                // with a null k, give a result of 1.
                                if (kValue == null || kValue == DBNull.Value) continue;

                                paramK.Value = kValue.ToString();
                                // A NULL v is passed as null instead of being turned into text by
                                // ToString.
                                paramV.Value = row["v"] == null || row["v"] == DBNull.Value ? null : row["v"].ToString();
                                result += cmd.ExecuteNonQuery();
                            }

                            // 迁移完成后写入标记（作为同一个事务的一部分，保证原子性）
                            cmd.Parameters.Clear();
                            // @k and @v are added again because the parameters were cleared just
                            // before. The flag's write count is not added to result, so the return
                            // value counts only copied rows.
                            cmd.CommandText = "INSERT OR REPLACE INTO t_saas_cache(k, v) VALUES(@k, @v)";
                            cmd.Parameters.Add("@k", System.Data.DbType.String).Value = MIGRATE_FLAG_KEY;
                            cmd.Parameters.Add("@v", System.Data.DbType.String).Value = "1";
                            cmd.ExecuteNonQuery();
                        }
                        // Commit makes the copied rows and the flag visible together.
                        transaction.Commit();
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    CashRegisterApp.Common.LogManager.Log.Write(LogType.CRITICAL_ERROR, "数据库", "MigrateSaasCacheFromMeal失败：" + ex.Message + ex.StackTrace);
                    return -1;
                }
                finally
                {
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// 在当前连接上写入迁移完成标记（必须在 OpenConnection 后、CloseConnection 前调用）
        /// </summary>
        private static void WriteMigrateFlag()
        {
            // Runs on Conn without a transaction, so the row commits at once. INSERT OR REPLACE
            // lets repeated calls overwrite the single migrate_done row.
            using (SQLiteCommand cmd = new SQLiteCommand(Conn))
            {
                cmd.CommandText = "INSERT OR REPLACE INTO t_saas_cache(k, v) VALUES(@k, @v)";
                cmd.Parameters.Add("@k", System.Data.DbType.String).Value = MIGRATE_FLAG_KEY;
                cmd.Parameters.Add("@v", System.Data.DbType.String).Value = "1";
                cmd.ExecuteNonQuery();
            }
        }
    }
}
