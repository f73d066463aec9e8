/*
 * Holds t_saas_printer_act rows and three related tables in printer_act.db: detail rows carrying
 * an actId, printer rows carrying a detailId, and sync rows pairing an actId with cxt. Init must
 * run first to create the folder, add any missing tables and build the shared Conn. Writes, scalar
 * queries and DataSet reads lock dbLock and open and close Conn around each call. The list
 * overload of ExecuteNonQuery runs all its statements in one transaction. ExecuteDataReader uses a
 * separate connection that the returned reader closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace CashRegisterApp.Common.DataAccess
{
    public class SqliteAccessPrinterAct
    {
        #region 数据库连接
        /// <summary>
        /// Serializes every method here that uses Conn directly; ExecuteDataReader needs it only
        /// for its connection string.
        /// </summary>
        private static readonly object dbLock = new object();//线程锁
        private static string dbpath = AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\printer_act.db";//数据库文件路径
        /// <summary>
        /// Null until Init runs, so any method that uses it fails before then; the locked methods
        /// leave it closed between calls.
        /// </summary>
        private static SQLiteConnection Conn { get; set; }//数据库连接对象

        /// <summary>
        /// 数据库初始化
        /// </summary>
        public static void Init()
        {
            try
            {
                // Failures in folder or table creation reach the caller rather than being logged.
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\");
                }
                // Runs on every Init; IF NOT EXISTS on each table means only missing tables are
                // added and existing rows stay.
                CreateDB(dbpath);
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
            // Uses its own connection because Conn is not yet built on the first Init; opening it
            // creates the file if missing.
            using (SQLiteConnection conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(conn))
                {
                    // actId is the text primary key here; the detail table's actId column points
                    // back to it, but no foreign key enforces that link.
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_printer_act(\r\n                           actId VARCHAR PRIMARY KEY,\r\n                           actName VARCHAR,\r\n                           ptsType VARCHAR,\r\n                           orderNo VARCHAR,\r\n                           thirdOrderNo VARCHAR,\r\n                           tableDesc VARCHAR,\r\n                           crtTm VARCHAR\r\n                    )";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_printer_act_detail(\r\n                           detailId VARCHAR PRIMARY KEY,\r\n                           actId VARCHAR,\r\n                           goodsId VARCHAR,\r\n                           goodsName VARCHAR,\r\n                           pkgName VARCHAR,\r\n                           crtTm VARCHAR\r\n                    )";
                    cmd.ExecuteNonQuery();
                    // This table and the sync table below have no primary key, so the same descId,
                    // detailId or actId can be inserted more than once.
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_printer_act_printer(\r\n                           descId VARCHAR,\r\n                           detailId VARCHAR,\r\n                           tmNameCn VARCHAR,\r\n                           printerName VARCHAR,\r\n                           descInfo VARCHAR,\r\n                           crtTm VARCHAR\r\n                    )";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_printer_act_sync(\r\n                           actId VARCHAR,\r\n                           cxt VARCHAR\r\n                    )";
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
                // A failing statement throws to the caller; the value is the number of rows the
                // statement changed.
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
                    // After the rollback the failure is logged and reported as 0, which matches a
                    // list whose last statement changed nothing.
                    transaction.Rollback();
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
            // This runs on its own connection, so it needs no lock. The caller disposes the
            // reader, which also closes that connection.
            SQLiteConnection conn = new SQLiteConnection(Conn.ConnectionString);
            try
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(commandText, conn);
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
            // Holding the lock keeps another thread's CloseConnection from closing Conn mid-query.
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
                    // empty or partly filled DataSet rather than null.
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
    }

}
