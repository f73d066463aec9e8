/*
 * Manages the evmemex SQLite database in the sqlite folder under the application base directory
 * and runs SQL against it. Init must run first: it makes sure the folder and tables exist, creates
 * the shared Conn, then initialises SqliteAccessGoods and SqliteAccessSensitiveLog. The
 * ExecuteNonQuery overloads share Conn under dbLock, opening it before each command and closing it
 * after. The reader, scalar and DataSet methods open a separate pooled connection for each call
 * and take no lock. The scalar and DataSet methods log errors and return null.
 */
#region using

using CashRegisterApp.Common.LogManager;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net.Configuration;

#endregion using

namespace CashRegisterApp.Common.DataAccess
{
    /// <summary>
    /// 数据库操作类
    /// </summary>
    public class SqliteAccess
    {
        //锁对象
        static object dbLock = new object();

        /// <summary>
        /// Every connection in this class, whether shared or opened per call, is built from this
        /// one path.
        /// </summary>
        static string dbpath = AppDomain.CurrentDomain.BaseDirectory + @"\sqlite\evmemex.db";

        /// <summary>
        /// Only the ExecuteNonQuery overloads use this connection. It stays null until Init runs,
        /// so calling them earlier fails with a NullReferenceException in OpenConnection.
        /// </summary>
        static SQLiteConnection Conn { get; set; }

        public static void Init()
        {
            try
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\sqlite\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\sqlite\");
                }

                // Runs on every start. All the CREATE statements use IF NOT EXISTS, so an existing
                // database keeps its tables and data.
                CreateDB(dbpath);

                // The null check means a repeated Init reuses the first connection object instead
                // of replacing it.
                if (Conn == null)
                {
                    Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Reached only when the block above did not throw, so the goods and sensitive-log
            // stores are set up after this database is ready.
            SqliteAccessGoods.Init();
            SqliteAccessSensitiveLog.Init();
        }

        private static void CreateDB(string dbPath)
        {
            // Uses its own connection, disposed at the end of the block, so schema setup never
            // touches the shared Conn.
            using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                Conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(Conn))
                {
                    //缓存通用表
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_cache(k VARCHAR NOT NULL PRIMARY KEY, v text)";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_goods(k VARCHAR NOT NULL PRIMARY KEY, v text)";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_goods_imgurl(k VARCHAR NOT NULL PRIMARY KEY, pc VARCHAR, pl VARCHAR, plc VARCHAR)";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_goods_pweigher(k VARCHAR NOT NULL PRIMARY KEY, v VARCHAR)";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_order(k VARCHAR NOT NULL PRIMARY KEY, v text, f VARCHAR)";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = @"CREATE TABLE IF NOT EXISTS  t_saas_print_template ( id text NOT NULL, templateName text, templateType text, createTime text, content text, templateId text, relateTemplateId text, source text, shopName text, shopId text,extraContent text, zh VARCHAR, printType text);";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_miss_ai_goods ( id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, createTime text, sessionId VARCHAR)";
                    cmd.ExecuteNonQuery();

                    //补充字段
                    try
                    {
                        // These ALTERs add zh and printType to a t_saas_print_template table that
                        // lacks them. When a column is already present, SQLite rejects the
                        // duplicate column and the empty catch ignores it, so both statements can
                        // run on every start.
                        cmd.CommandText = @"ALTER TABLE t_saas_print_template ADD COLUMN zh VARCHAR";
                        cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                    }

                    try
                    {
                        cmd.CommandText = @"ALTER TABLE t_saas_print_template ADD COLUMN printType text";
                        cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                }
            }
        }


        private static void OpenConnection()
        {
            // Called only inside dbLock by the ExecuteNonQuery overloads, so the state check and
            // Open do not race with another of those calls.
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
        /// 执行sql非查询语句
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns>执行结果</returns>
        public static int ExecuteNonQuery(string commandText)
        {
            // The lock stops two callers from opening, using and closing the shared Conn at the
            // same time. An exception from the command propagates to the caller instead of being
            // logged.
            lock (dbLock)
            {
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = Conn;
                cmd.CommandText = commandText;
                OpenConnection();
                int result = cmd.ExecuteNonQuery();
                CloseConnection();
                return result;
            }
        }

        /// <summary>
        /// 执行sql非查询语句
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string commandText, List<SQLiteParameter> parameters)
        {
            lock (dbLock)
            {
                SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
                // A null parameters list throws here, before the connection is opened.
                cmd.Parameters.AddRange(parameters.ToArray());
                OpenConnection();
                int result = cmd.ExecuteNonQuery();
                CloseConnection();
                return result;
            }
        }

        /// <summary>
        /// 执行多条sql语句，实现数据库事务
        /// </summary>
        /// <param name="listQuerys">多条关联的sql语句</param>
        public static int ExecuteNonQuery(List<string> listQuerys)
        {
            // All statements run in one transaction. If any one throws, the earlier ones are
            // rolled back, the error is logged and 0 is returned. On success the result is the
            // affected-row count of the last statement only: statements touching 2, 5 and 1 rows
            // return 1. A null or empty list commits nothing and returns 0.
            lock (dbLock)
            {
                int result = 0;
                //创建SqlCommand对象
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = Conn;
                OpenConnection();
                //开启数据库事务处理
                //利用Connection创建Transaction事务对象
                //若要让事务执行，在执行SQLCommand前，可给Command的Transaction属性赋值
                //若要提交事务，可调用Transaction.Commit方法，若要回滚，可调用Transaction.Rollback方法
                DbTransaction tran = Conn.BeginTransaction();
                try
                {
                    if (listQuerys != null)
                    {
                        foreach (string cmdText in listQuerys)
                        {
                            cmd.CommandText = cmdText;
                            result = cmd.ExecuteNonQuery();
                        }
                    }

                    //提交事务
                    tran.Commit();
                }
                catch (Exception e)
                {
                    //回滚事务
                    tran.Rollback();
                    //写日志

                    Log.Write(LogType.Error, "数据库", e.Message + e.StackTrace);

                    result = 0;
                }
                finally
                {
                    // Runs after both commit and rollback, so the shared Conn is closed before the
                    // lock is released.
                    CloseConnection();
                }

                return result;
            }
        }

        /// <summary>
        /// 返回DataReader
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public static IDataReader ExecuteDataReader(string commandText)
        {
            // Runs on its own pooled connection, opened here and closed when the caller disposes
            // the reader.
            SQLiteConnection readerConn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath));
            try
            {
                SQLiteCommand cmd = new SQLiteCommand(commandText, readerConn);
                readerConn.Open();
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // If opening or executing fails, no reader exists to close the connection, so it
                // is disposed here before the exception is rethrown.
                readerConn.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 返回查询的第一行第一列
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string commandText)
        {
            try
            {
                // Each call gets its own connection, so no lock is needed. The first column of the
                // first row is returned. Null comes back both when the query yields no rows and
                // when it fails, so callers cannot tell the two apart.
                using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn;
                    cmd.CommandText = commandText;
                    Conn.Open();
                    object result = cmd.ExecuteScalar();
                    Conn.Close();
                    return result;
                }
            }
            catch (Exception er)
            {
                Log.Write(LogType.Error, "数据库", er.Message + er.StackTrace); //写日志

                return null;
            }
        }

        /// <summary>
        /// 返回查询的第一行第一列
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string commandText, List<SQLiteParameter> parameters)
        {
            try
            {
                using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
                    // A null parameters list throws here and is caught below, so the call returns
                    // null like any other failure.
                    cmd.Parameters.AddRange(parameters.ToArray());
                    Conn.Open();
                    object result = cmd.ExecuteScalar();
                    Conn.Close();
                    return result;
                }
            }
            catch (Exception er)
            {
                Log.Write(LogType.Error, "数据库", er.Message + er.StackTrace); //写日志

                return null;
            }
        }

        /// <summary>
        /// 返回DataSet
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static DataSet ExecuteDataSet(string sql)
        {
            // Stays null if anything fails, so callers get null on error rather than an empty
            // DataSet.
            DataSet resultDs = null;

            try
            {
                using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn;
                    cmd.CommandText = sql;

                    Conn.Open();
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    resultDs = new DataSet();
                    // Fill adds one DataTable to the DataSet for each result set the SQL returns.
                    adapter.Fill(resultDs);
                    Conn.Close();
                }
            }
            catch (Exception er)
            {
                Log.Write(LogType.Error, "数据库", er.Message + er.StackTrace); //写日志
            }

            return resultDs;
        }

        /// <summary>
        /// 返回DataSet
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static DataSet ExecuteDataSet(string sql, List<SQLiteParameter> parameters)
        {
            DataSet resultDs = null;

            try
            {
                using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand(sql, Conn);
                    cmd.Parameters.AddRange(parameters.ToArray());
                    Conn.Open();
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    resultDs = new DataSet();
                    adapter.Fill(resultDs);
                    Conn.Close();
                }
            }
            catch (Exception er)
            {
                Log.Write(LogType.Error, "数据库", er.Message + er.StackTrace); //写日志
            }

            return resultDs;
        }
    }
}
