/*
 * Keeps print-action records in a printer_act database file. It has four tables: a header table
 * keyed by actId, detail rows that carry an actId, printer rows that carry a detailId, and a sync
 * table holding actId and cxt. Init must run first: it creates the folder and any missing tables,
 * and it builds the shared Conn. The locked helpers open Conn before each call and close it
 * afterwards. ExecuteDataReader instead opens its own connection, which closes when the returned
 * reader is closed. A list of writes runs in one transaction, and several helpers log errors and
 * return null or 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.DataAccess
{
    public class SqliteAccessPrinterAct
    {
        static string dbpath = AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\printer_act.db";
        private static SQLiteConnection Conn { get; set; }

        public static void Init()
        {
            try
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\");
                }

                // Runs on every Init. IF NOT EXISTS leaves existing tables and their data in
                // place, so a table added to CreateDB is created in an existing file on the next
                // Init.
                CreateDB(dbpath);
                // A repeated Init keeps the first connection object instead of replacing one that
                // may be in use.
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

        /// <summary>
        /// 创建数据库
        /// </summary>
        private static void CreateDB(string dbPath)
        {
            using (SQLiteConnection sqliteConn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                sqliteConn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sqliteConn))
                {
                    // actId is the header's primary key. Detail rows refer to it only through
                    // their own actId column, with no foreign key, so deleting a header leaves its
                    // details in place.
                    cmd.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_printer_act(
                           actId VARCHAR PRIMARY KEY,
                           actName VARCHAR,
                           ptsType VARCHAR,
                           orderNo VARCHAR,
                           thirdOrderNo VARCHAR,
                           tableDesc VARCHAR,
                           crtTm VARCHAR
                    )";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_printer_act_detail(
                           detailId VARCHAR PRIMARY KEY,
                           actId VARCHAR,
                           goodsId VARCHAR,
                           goodsName VARCHAR,
                           pkgName VARCHAR,
                           crtTm VARCHAR
                    )";
                    cmd.ExecuteNonQuery();

                    // This table and the sync table have no primary key, so the same row can be
                    // inserted more than once.
                    cmd.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_printer_act_printer(
                           descId VARCHAR,
                           detailId VARCHAR,
                           tmNameCn VARCHAR,
                           printerName VARCHAR,
                           descInfo VARCHAR,
                           crtTm VARCHAR
                    )";
                    cmd.ExecuteNonQuery();
                    
                    cmd.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_printer_act_sync(
                           actId VARCHAR,
                           cxt VARCHAR
                    )";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Serialises the locked helpers on the shared Conn, so one thread's CloseConnection cannot
        /// close the connection while another thread's command is running on it.
        /// </summary>
        static object dbLock = new object();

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
        /// All statements share one transaction, and the method returns the count of the last one.
        /// For example, counts of 4 and 0 return 0. Any failure rolls every statement back, logs
        /// the error and returns 0, and a null list commits nothing and returns 0.
        /// </summary>
        public static int ExecuteNonQuery(List<string> listQuerys)
        {
            lock (dbLock)
            {
                int result = 0;
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = Conn;
                OpenConnection();
                var transaction = Conn.BeginTransaction();
                try
                {
                    if (listQuerys != null)
                    {
                        foreach (string sqlCommand in listQuerys)
                        {
                            cmd.CommandText = sqlCommand;
                            result = cmd.ExecuteNonQuery();
                        }
                    }
                    //提交事务
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    //回滚事务
                    transaction.Rollback();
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
            // Uses neither dbLock nor Conn. It opens its own pooled connection and passes
            // CommandBehavior.CloseConnection, so closing or disposing the returned reader closes
            // readerConn; the caller must do one of these.
            SQLiteConnection readerConn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath));
            try
            {
                readerConn.Open();
                SQLiteCommand cmd = new SQLiteCommand(commandText, readerConn);
                System.Data.IDataReader dataReader = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                return dataReader;
            }
            catch
            {
                // On a failure to open or execute, the connection is disposed here and throw
                // rethrows the original exception with its stack trace.
                readerConn.Dispose();
                throw;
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
                    // dt is created before OpenConnection, so an open or fill failure returns an
                    // empty or partial DataSet rather than null. On that path CloseConnection is
                    // not reached, and Conn stays open until a later helper closes it.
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
    }
}
