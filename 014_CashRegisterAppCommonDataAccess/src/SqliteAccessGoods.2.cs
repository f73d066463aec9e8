/*
 * Keeps a local SQLite cache of product data in goods.db under the application's sqlite folder,
 * with a goods table and a spec table, each keyed by an integer id and carrying a lang column.
 * Init must run first: it creates the folder, creates both tables if they are absent and builds
 * the shared Conn. The ExecuteNonQuery overloads lock dbLock and open and close Conn around each
 * call. ExecuteDataReader also uses Conn but takes no lock. ExecuteScalar and ExecuteDataSet each
 * open a short-lived connection of their own and log errors instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace CashRegisterApp.Common.DataAccess
{
    /// <summary>
    /// SAAS商品数据缓存
    /// </summary>
    public class SqliteAccessGoods
    {
        #region 数据库连接
        /// <summary>
        /// Guards the ExecuteNonQuery overloads so only one thread at a time opens, uses and closes
        /// Conn.
        /// </summary>
        private static readonly object dbLock = new object();//线程锁
        /// <summary>
        /// Built once from the application base directory; CreateDB, Init and the per-call
        /// connections all read this same field.
        /// </summary>
        private static string dbpath = AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\goods.db";//数据库文件路径
        /// <summary>
        /// Null until Init runs, so any method that uses it fails before then; between locked calls
        /// it is left closed.
        /// </summary>
        private static SQLiteConnection Conn { get; set; }//数据库连接对象

        /// <summary>
        /// 数据库初始化
        /// </summary>
        public static void Init()
        {
            // Failures in folder or table creation, such as an unwritable directory, are passed on
            // to the caller rather than logged.
            try
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\");
                }
                // CreateDB runs on every Init; its IF NOT EXISTS clauses leave existing tables and
                // rows untouched.
                CreateDB(dbpath);
                // A second Init call keeps the existing connection object instead of replacing it.
                if (Conn == null)
                {
                    Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True", dbpath));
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
            // Uses its own connection, disposed at the end, because Conn is not yet built on the
            // first Init; opening it creates the file if missing.
            using (SQLiteConnection conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True", dbpath)))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    // id is the only key, so several rows, for example one per lang value, can
                    // share the same goodsId.
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_goods(id INTEGER NOT NULL PRIMARY KEY,goodsId INTEGER NOT NULL,lang VARCHAR,goodsName VARCHAR,specName VARCHAR,stockUnit VARCHAR,goodsDesc VARCHAR,res VARCHAR)";
                    cmd.ExecuteNonQuery();
                }
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    // Same layout for specs: id is the key, and any specTempId and detailTempId
                    // pair can repeat.
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_goods_spec(id INTEGER NOT NULL PRIMARY KEY,specTempId INTEGER NOT NULL,detailTempId INTEGER NOT NULL,lang VARCHAR,specName VARCHAR,detailName VARCHAR,res VARCHAR)";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 开启连接
        /// </summary>
        private static void OpenConnection()
        {
            // Checking the state first avoids the exception Open throws on an already open
            // connection.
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
                // Returns the number of rows the statement changed, for example 0 for an UPDATE
                // whose WHERE matches no row.
                int rowCount = cmd.ExecuteNonQuery();
                CloseConnection();
                return rowCount;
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
                // A null parameters list throws here, before the connection is opened, and the
                // exception reaches the caller.
                cmd.Parameters.AddRange(parameters.ToArray());
                OpenConnection();
                int rowCount = cmd.ExecuteNonQuery();
                CloseConnection();
                return rowCount;
            }
        }

        /// <summary>
        /// 使用事务方式批量执行sql语句
        /// </summary>
        /// <param name="listQuerys">sql语句集合</param>
        /// <returns>受SQL语句影响的行数</returns>
        public static int ExecuteNonQuery(List<string> listQuerys)
        {
            lock (dbLock)
            {
                int rowCount = 0;
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = Conn;
                OpenConnection();
                // One transaction spans the whole list, so either every statement is committed or,
                // after any failure, none is.
                var transaction = Conn.BeginTransaction();
                try
                {
                    // A null list commits an empty transaction and returns 0.
                    if (listQuerys != null)
                    {
                        foreach (var sql in listQuerys)
                        {
                            cmd.CommandText = sql;
                            // rowCount is overwritten rather than summed: statements changing 2, 5
                            // and 1 rows return 1.
                            rowCount = cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    LogManager.Log.Write(LogManager.LogType.WARN, "数据库", e.Message + e.StackTrace);
                    // After the rollback the failure is reported as 0, the same value a list of
                    // statements that change nothing would return.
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
            // This takes no lock and opens Conn if it is not already open, so another caller's
            // CloseConnection can close it mid-read. The caller owns the reader and must dispose it.
            SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
            OpenConnection();
            SQLiteDataReader reader = cmd.ExecuteReader();
            return reader;
        }

        /// <summary>
        /// 返回SQL语句第一行第一列结果
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns>第一行第一列结果</returns>
        public static Object ExecuteScalar(string commandText)
        {
            try
            {
                // This local Conn shadows the static property, so the query runs on a fresh
                // connection, without dbLock and without needing Init to have built the shared
                // one.
                using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn;
                    cmd.CommandText = commandText;
                    Conn.Open();
                    // Null when the query returns no row, and DBNull.Value when the first column
                    // of the first row is NULL.
                    Object result = cmd.ExecuteScalar();
                    Conn.Close();
                    return result;
                }
            }
            catch (Exception e)
            {
                LogManager.Log.Write(LogManager.LogType.WARN, "数据库", e.Message + e.StackTrace);
                // Any error, including a missing table, is logged and returned as null, which
                // callers cannot tell apart from an empty result.
                return null;
            }
        }

        /// <summary>
        /// 执行sql语句,返回DataSet结果集
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>DataSet结果集</returns>
        public static DataSet ExecuteDataSet(string sql)
        {
            // Stays null if Open fails, since the DataSet is created only after Open succeeds; a
            // failure inside Fill returns the DataSet created just before it.
            DataSet ds = null;
            try
            {
                using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn;
                    cmd.CommandText = sql;
                    Conn.Open();
                    SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                    ds = new DataSet();
                    // Each result set of the SQL becomes one table of the DataSet, named Table,
                    // Table1 and so on.
                    da.Fill(ds);
                    Conn.Close();
                }
            }
            catch (Exception e)
            {
                LogManager.Log.Write(LogManager.LogType.WARN, "数据库", e.Message + e.StackTrace);
            }
            return ds;
        }

        #endregion

    }
}
