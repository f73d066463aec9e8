/*
 * Manages the meal SQLite database and runs SQL against it through one shared connection. Init
 * must run first. It ensures the folder exists, builds the base tables only when the file is new,
 * and adds the print and order tables on every start. It then creates Conn, initialises
 * SqliteAccessMealCache and calls MigrateSaasCacheFromMeal. Every query method here uses Conn, and
 * all but ExecuteDataReader take dbLock and open Conn for the call. A failing single non-query
 * throws, while the list, scalar and DataSet calls log the error and return 0 or null.
 */
#region using

using CashRegisterApp.Common.LogManager;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net.Configuration;
using System.Runtime.Remoting.Messaging;

#endregion using

namespace CashRegisterApp.Common.DataAccess
{
    /// <summary>
    /// 数据库操作类
    /// </summary>
    public class SqliteAccessMeal
    {
        //锁对象
        static object dbLock = new object();

        static string dbpath = AppDomain.CurrentDomain.BaseDirectory + @"\sqlite\meal.db";

        /// <summary>
        /// The one connection shared by every query method in this class. It is null until Init
        /// assigns it.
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

                // CreateDB uses plain CREATE TABLE, which fails on tables that already exist, so
                // it runs only when the file is missing. Opening a missing file creates it.
                if (!File.Exists(dbpath))
                {
                    CreateDB(dbpath);
                }

                // Runs on every start with IF NOT EXISTS, so these three tables are added to an
                // existing file that lacks them.
                CreateDetailPrintTable();

                if (Conn == null)
                {
                    Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath));
                }

                // These calls come after Conn is set. An exception from either one reaches the
                // catch below and leaves Init.
                SqliteAccessMealCache.Init();
                SqliteAccessMealCache.MigrateSaasCacheFromMeal();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static void CreateDB(string dbPath)
        {
            using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                Conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(Conn))
                {
                    //缓存通用表
                    cmd.CommandText = "CREATE TABLE t_saas_cache(k VARCHAR NOT NULL PRIMARY KEY, v TEXT)";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = @"CREATE TABLE t_saas_log(
                           tableid VARCHAR,
                           orderno VARCHAR,
                           cashierid VARCHAR,
                           createtm VARCHAR,
                           title VARCHAR,
                           cxt TEXT
                    )";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = @"CREATE TABLE t_saas_detailno(
                           thirdno VARCHAR,
                           detailno VARCHAR,
                           orderno VARCHAR,
                           updatetm VARCHAR
                    )";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Uses its own connection that is disposed afterwards, separate from the shared Conn.
        /// </summary>
        private static void CreateDetailPrintTable()
        {
            using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                Conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(Conn))
                {
                    cmd.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_detailprint(
                           thirdorderno VARCHAR,
                           cxt VARCHAR,
                           updatetm VARCHAR
                    )";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_order_kvs(
                           orderno VARCHAR,
                           thirdorderno VARCHAR,
                           updatetm VARCHAR
                    )";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_order_tempdata(
                           thirdorderno VARCHAR,
                           datastr VACHAR,
                           updatetm VARCHAR
                    )";
                    cmd.ExecuteNonQuery();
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
        /// 执行sql非查询语句
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns>执行结果</returns>
        public static int ExecuteNonQuery(string commandText)
        {
            // The lock serialises use of the shared Conn. An exception from the command propagates
            // to the caller and skips CloseConnection.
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
        /// 执行多条sql语句
        /// </summary>
        /// <param name="listQuerys">多条关联的sql语句</param>
        public static int ExecuteNonQuery(List<string> listQuerys)
        {
            // No transaction is used, so each statement is committed on its own. When one fails,
            // the earlier ones stay applied, the error is logged and 0 is returned. Otherwise the
            // result is the affected-row count of the last statement. A null list returns 0.
            lock (dbLock)
            {
                int result = 0;
                try
                {
                    //创建SqlCommand对象
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn;
                    OpenConnection();
                    if (listQuerys != null)
                    {
                        foreach (string cmdText in listQuerys)
                        {
                            cmd.CommandText = cmdText;
                            result = cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Write(LogType.Error, "数据库", e.Message + e.StackTrace); //写日志

                    result = 0;
                }
                finally
                {
                    // Closes the shared Conn whether the loop finished or failed, before the lock
                    // is released.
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
            // Runs without the lock and opens Conn if it is not already open; the caller must
            // dispose the reader.
            SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
            OpenConnection();
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// 返回查询的第一行第一列
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string commandText)
        {
            // Holds dbLock for the whole call and closes Conn in finally, after the return value
            // has been read. Null is returned both when there are no rows and when an error
            // occurs.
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
                catch (Exception er)
                {
                    Log.Write(LogType.Error, "数据库", er.Message + er.StackTrace); //写日志

                    return null;
                }
                finally
                {
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// 返回查询的第一行第一列
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string commandText, List<SQLiteParameter> parameters)
        {
            lock (dbLock)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
                    // A null parameters list throws here and is caught below, giving a null
                    // result.
                    cmd.Parameters.AddRange(parameters.ToArray());
                    OpenConnection();
                    return cmd.ExecuteScalar();
                }
                catch (Exception er)
                {
                    Log.Write(LogType.Error, "数据库", er.Message + er.StackTrace); //写日志

                    return null;
                }
                finally
                {
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// 执行sql非查询语句
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string commandText, List<SQLiteParameter> parameters)
        {
            // Same flow as the single-statement overload, with the parameters bound before the
            // connection is opened.
            lock (dbLock)
            {
                SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
                cmd.Parameters.AddRange(parameters.ToArray());
                OpenConnection();
                int result = cmd.ExecuteNonQuery();
                CloseConnection();
                return result;
            }
        }

        /// <summary>
        /// 返回DataSet
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static DataSet ExecuteDataSet(string sql)
        {
            // Stays null when Fill or setup fails. On success the DataSet holds one DataTable for
            // each result set.
            DataSet resultDs = null;

            lock (dbLock)
            {
                try
                {
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(new SQLiteCommand()
                    {
                        Connection = Conn,
                        CommandText = sql
                    });

                    resultDs = new DataSet();
                    OpenConnection();
                    adapter.Fill(resultDs);
                    CloseConnection();
                }
                catch (Exception er)
                {
                    Log.Write(LogType.Error, "数据库", er.Message + er.StackTrace); //写日志
                }

                return resultDs;
            }
        }
    }
}
