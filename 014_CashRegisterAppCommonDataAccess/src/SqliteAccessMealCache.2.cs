/*
 * Stores string values under string keys in mealcache.db, in a single t_saas_cache table keyed by
 * k. Init must run first: it creates the folder, creates the table only when the database file
 * does not yet exist, and sets up the shared Conn. The locked helpers open Conn, run one command
 * and close it again. ExecuteDataReader instead opens a separate connection that the returned
 * reader owns. MigrateSaasCacheFromMeal copies the tableJsonData row from SqliteAccessMeal's
 * t_saas_cache into this table and records a migrate_done flag, so later calls return 0 without
 * copying.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace CashRegisterApp.Common.DataAccess
{
    /// <summary>
    /// SAAS缓存数据
    /// </summary>
    public class SqliteAccessMealCache
    {
        #region 数据库连接
        /// <summary>
        /// Serializes every method here that uses Conn, except ExecuteDataReader, which works on
        /// its own connection.
        /// </summary>
        private static readonly object dbLock = new object();//线程锁
        private static string dbpath = AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\mealcache.db";//数据库文件路径
        /// <summary>
        /// Null until Init runs; the locked methods open it per call and leave it closed, and
        /// ExecuteDataReader reads only its connection string.
        /// </summary>
        private static SQLiteConnection Conn { get; set; }//数据库连接对象

        /// <summary>
        /// 数据库初始化
        /// </summary>
        public static void Init()
        {
            try
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\");
                }
                // An existing file is assumed to already hold t_saas_cache; CreateDB runs only
                // when the file is missing.
                if (!File.Exists(dbpath))
                {
                    CreateDB(dbpath);
                }
                if (Conn == null)
                {
                    // A second Init call keeps the existing connection object instead of replacing
                    // it.
                    Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath));
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <param name="dbPath">数据库文件路径</param>
        private static void CreateDB(string dbPath)
        {
            // Opening a connection to a missing path creates the database file, which then
            // receives the table.
            using (SQLiteConnection conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    // There is no IF NOT EXISTS, which is why Init calls this only for a new file;
                    // k as primary key lets INSERT OR REPLACE overwrite a key's value instead of
                    // adding a second row.
                    cmd.CommandText = "CREATE TABLE t_saas_cache(k VARCHAR NOT NULL PRIMARY KEY, v TEXT)";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 打开连接
        /// </summary>
        private static void OpenConnection()
        {
            if (Conn.State != ConnectionState.Open)
                Conn.Open();
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        private static void CloseConnection()
        {
            if (Conn.State == ConnectionState.Open)
                Conn.Close();
        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>受SQL语句影响的行数</returns>
        public static int ExecuteNonQuery(string commandText)
        {
            // Holding the lock keeps another thread's CloseConnection from closing Conn while this
            // command is running.
            lock (dbLock)
            {
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = Conn;
                cmd.CommandText = commandText;
                OpenConnection();
                int rowCount = cmd.ExecuteNonQuery();
                CloseConnection();
                return rowCount;
            }
        }

        /// <summary>
        /// 批量执行sql语句
        /// </summary>
        /// <param name="listQuerys">sql语句集合</param>
        /// <returns>受SQL语句影响的行数</returns>
        public static int ExecuteNonQuery(List<string> listQuerys)
        {
            lock (dbLock)
            {
                int rowCount = 0;
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn;
                    OpenConnection();
                    // Statements run one at a time outside any transaction, so those before a
                    // failing statement stay applied even though the method then returns 0; a null
                    // list returns 0.
                    if (listQuerys != null)
                    {
                        foreach (var sql in listQuerys)
                        {
                            cmd.CommandText = sql;
                            // Only the last statement's count is kept: statements changing 2, 5
                            // and 1 rows return 1.
                            rowCount = cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e)
                {
                    LogManager.Log.Write(LogManager.LogType.WARN, "数据库", e.Message + e.StackTrace);
                    rowCount = 0;
                }
                finally
                {
                    CloseConnection();
                }
                return rowCount;
            }
        }

        /// <summary>
        /// 返回SQL语句返回的SQLiteDataReader结果集
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>SQLiteDataReader结果集</returns>
        public static IDataReader ExecuteDataReader(string commandText)
        {
            // Only the connection string is taken from Conn, so Init must have run; the query runs
            // on a separate connection without dbLock.
            SQLiteConnection conn = new SQLiteConnection(Conn.ConnectionString);
            try
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(commandText, conn);
                // CommandBehavior.CloseConnection ties the new connection to the reader: disposing
                // the reader closes it.
                SQLiteDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return reader;
            }
            catch
            {
                // If Open or the query fails, no reader exists to close the connection, so it is
                // disposed here before the exception is rethrown.
                conn.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 返回SQL语句第一行第一列结果
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>第一行第一列结果</returns>
        public static Object ExecuteScalar(string commandText)
        {
            lock (dbLock)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn;
                    cmd.CommandText = commandText;
                    OpenConnection();
                    // Returning from inside try still runs the finally block, so Conn is closed
                    // only after the value has been read.
                    return cmd.ExecuteScalar();
                }
                catch (Exception e)
                {
                    LogManager.Log.Write(LogManager.LogType.WARN, "数据库", e.Message + e.StackTrace);
                    // null covers both a failed query and a query that returns no row.
                    return null;
                }
                finally
                {
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// 返回SQL语句第一行第一列结果--参数化
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="parameters">SQL语句参数</param>
        /// <returns>第一行第一列结果</returns>
        public static Object ExecuteScalar(string commandText, List<SQLiteParameter> parameters)
        {
            lock (dbLock)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
                    // A null parameters list throws inside try, so it is logged and returned as
                    // null rather than reaching the caller.
                    cmd.Parameters.AddRange(parameters.ToArray());
                    OpenConnection();
                    return cmd.ExecuteScalar();
                }
                catch (Exception e)
                {
                    LogManager.Log.Write(LogManager.LogType.WARN, "数据库", e.Message + e.StackTrace);
                    return null;
                }
                finally
                {
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// 执行SQL语句--参数化
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <param name="parameters">SQL语句参数</param>
        /// <returns>受SQL语句影响的行数</returns>
        public static int ExecuteNonQuery(string commandText, List<SQLiteParameter> parameters)
        {
            lock (dbLock)
            {
                SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
                // Unlike the parameterized scalar overload, a null list or a failing statement
                // throws to the caller.
                cmd.Parameters.AddRange(parameters.ToArray());
                OpenConnection();
                int rowCount = cmd.ExecuteNonQuery();
                CloseConnection();
                return rowCount;
            }
        }

        /// <summary>
        /// 执行sql语句,返回DataSet结果集
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>DataSet结果集</returns>
        public static DataSet ExecuteDataSet(string sql)
        {
            DataSet ds = null;
            lock (dbLock)
            {
                try
                {
                    SQLiteDataAdapter da = new SQLiteDataAdapter(new SQLiteCommand { Connection = Conn, CommandText = sql });
                    // Created before OpenConnection, so a failure in Open or Fill returns this
                    // empty or partly filled DataSet; null is returned only if building the
                    // adapter or the DataSet fails.
                    ds = new DataSet();
                    OpenConnection();
                    da.Fill(ds);
                    CloseConnection();
                }
                catch (Exception e)
                {
                    LogManager.Log.Write(LogManager.LogType.WARN, "数据库", e.Message + e.StackTrace);
                }
            }
            return ds;
        }
        #endregion

        /// <summary>
        /// 一次性数据迁移标志键名
        /// </summary>
        private const string MIGRATE_FLAG_KEY = "migrate_done";


        /// <summary>
        /// 从 SqliteAccessMeal 的 t_saas_cache 表一次性迁移 tableJsonData 数据到本库 t_saas_cache 表
        /// 迁移完成后写入迁移标志，已迁移过则跳过
        /// </summary>
        /// <returns>迁移的行数，失败返回-1</returns>
        public static int MigrateSaasCacheFromMeal()
        {
            // dbLock is held for the whole migration, so no other locked call on this class can
            // use Conn between the flag check and the flag write.
            lock (dbLock)
            {
                int migratedCount = 0;
                try
                {
                    OpenConnection();
                    using (SQLiteCommand checkCommand = new SQLiteCommand(Conn))
                    {
                        checkCommand.CommandText = "SELECT v FROM t_saas_cache WHERE k=@k";
                        checkCommand.Parameters.Add("@k", DbType.String).Value = MIGRATE_FLAG_KEY;
                        object flagValue = checkCommand.ExecuteScalar();
                        // Only the exact string "1" counts as done; a missing row or any other
                        // value lets the migration run.
                        if (flagValue != null && flagValue != DBNull.Value && flagValue.ToString() == "1")
                        {
                            LogManager.Log.Write(LogManager.LogType.WARN, "数据库", "MigrateSaasCacheFromMeal 已执行过，跳过本次迁移");
                            // The finally block still closes Conn on this early return.
                            return 0;
                        }
                    }

                    // Selects only the tableJsonData key from the other store; a null result or an
                    // empty table is treated as nothing to migrate.
                    DataSet srcDs = SqliteAccessMeal.ExecuteDataSet("SELECT k, v FROM t_saas_cache Where k='tableJsonData'");
                    if (srcDs == null || srcDs.Tables.Count == 0 || srcDs.Tables[0].Rows.Count == 0)
                    {
                        // With nothing to copy, the flag is still written, outside any
                        // transaction, so later calls skip reading the source.
                        WriteMigrateFlag();
                        return 0;
                    }

                    // The copied rows and the flag commit together; if an insert throws, the
                    // transaction is disposed without Commit, so nothing is kept, the flag stays
                    // unset and the next call tries again.
                    using (SQLiteTransaction trans = Conn.BeginTransaction())
                    {
                        using (SQLiteCommand insCommand = new SQLiteCommand(Conn))
                        {
                            insCommand.Transaction = trans;
                            insCommand.CommandText = "INSERT OR REPLACE INTO t_saas_cache(k, v) VALUES(@k, @v)";
                            // The two parameters are created once, and only their values change
                            // for each row.
                            SQLiteParameter kParam = insCommand.Parameters.Add("@k", DbType.String);
                            SQLiteParameter vParam = insCommand.Parameters.Add("@v", DbType.String);
                            foreach (DataRow dr in srcDs.Tables[0].Rows)
                            {
                                object kValue = dr["k"];
                                if (kValue == null || kValue == DBNull.Value)
                                {
                                    // Rows without a key are skipped and add nothing to
                                    // migratedCount.
                                    continue;
                                }
                                kParam.Value = kValue.ToString();
                                // A missing source value sets the parameter to null instead of
                                // converting DBNull to a string.
                                vParam.Value = dr["v"] == null || dr["v"] == DBNull.Value ? null : dr["v"].ToString();
                                // Each insert adds its affected-row count, so one copied
                                // tableJsonData row gives a result of 1.
                                migratedCount += insCommand.ExecuteNonQuery();
                            }
                            // The flag row is written with freshly bound parameters, and its count
                            // is not added to migratedCount.
                            insCommand.Parameters.Clear();
                            insCommand.CommandText = "INSERT OR REPLACE INTO t_saas_cache(k, v) VALUES(@k, @v)";
                            insCommand.Parameters.Add("@k", DbType.String).Value = MIGRATE_FLAG_KEY;
                            insCommand.Parameters.Add("@v", DbType.String).Value = "1";
                            insCommand.ExecuteNonQuery();
                        }
                        trans.Commit();
                    }
                    return migratedCount;
                }
                catch (Exception e)
                {
                    LogManager.Log.Write(LogManager.LogType.WARN, "数据库", "MigrateSaasCacheFromMeal失败：" + e.Message + e.StackTrace);
                    // -1 separates failure from the 0 returned when the migration was already done
                    // or had nothing to copy.
                    return -1;
                }
                finally
                {
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// 仅写入迁移完成标志
        /// </summary>
        private static void WriteMigrateFlag()
        {
            // Expects its caller to hold dbLock and to have opened Conn, as
            // MigrateSaasCacheFromMeal does; it opens nothing itself and runs without a
            // transaction.
            using (SQLiteCommand command = new SQLiteCommand(Conn))
            {
                command.CommandText = "INSERT OR REPLACE INTO t_saas_cache(k, v) VALUES(@k, @v)";
                command.Parameters.Add("@k", DbType.String).Value = MIGRATE_FLAG_KEY;
                command.Parameters.Add("@v", DbType.String).Value = "1";
                command.ExecuteNonQuery();
            }
        }
    }
}
