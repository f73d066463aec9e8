/*
 * Keeps a goods database file in the sqlite folder under the application base directory and runs
 * SQL against it through static helpers. Init must run first: it creates the folder, creates both
 * tables if they are absent, and builds the one shared Conn. The locked ExecuteNonQuery overloads
 * and ExecuteDataReader open Conn before each call and close it afterwards. ExecuteScalar and
 * ExecuteDataSet instead open a fresh pooled connection for each call and do not take dbLock. Some
 * helpers log errors and return null or 0, while others let the exception reach the caller.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Data.SQLite;

namespace CashRegisterApp.Common.DataAccess
{
    public class SqliteAccessGoods
    {
        /// <summary>
        /// The path is built from the application base directory, so every helper in this class
        /// uses the same file whatever the current working directory is.
        /// </summary>
        static string dbpath = AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\goods.db";
        /// <summary>
        /// Conn stays null until Init runs. OpenConnection and CloseConnection dereference it, so a
        /// locked helper called before Init throws a NullReferenceException.
        /// </summary>
        private static SQLiteConnection Conn { get; set; }

        public static void Init()
        {
            try
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\");
                }
                // CreateDB runs on every Init. Its IF NOT EXISTS clauses leave existing tables and
                // rows untouched when it runs again.
                CreateDB(dbpath);
                // A repeated Init keeps the first connection object rather than replacing one that
                // another thread may be using.
                if (Conn == null)
                {
                    Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True", dbpath));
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
            // Opens the class-level dbpath on its own connection, which is disposed at the end of
            // the block, so creating the tables does not depend on Conn.
            using (SQLiteConnection sqliteConn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True", dbpath)))
            {
                sqliteConn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sqliteConn))
                {
                    // Because id is an INTEGER PRIMARY KEY, it is the rowid alias. goodsId has no
                    // uniqueness constraint, so several rows may share one goodsId.
                    cmd.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_goods(id INTEGER NOT NULL PRIMARY KEY,goodsId INTEGER NOT NULL,lang VARCHAR,goodsName VARCHAR,specName VARCHAR,stockUnit VARCHAR,goodsDesc VARCHAR,res VARCHAR)";
                    cmd.ExecuteNonQuery();
                }

                using (SQLiteCommand cmd = new SQLiteCommand(sqliteConn))
                {
                    cmd.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_goods_spec(id INTEGER NOT NULL PRIMARY KEY,specTempId INTEGER NOT NULL,detailTempId INTEGER NOT NULL,lang VARCHAR,specName VARCHAR,detailName VARCHAR,res VARCHAR)";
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
            // Opens only when Conn is not already open, because opening an open connection throws.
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
                // There is no try here. If the command throws, CloseConnection is not reached and
                // Conn stays open, and the next OpenConnection finds it open and uses it as it is.
                int result = cmd.ExecuteNonQuery();
                CloseConnection();
                return result;
            }
        }

        public static int ExecuteNonQuery(string commandText, List<System.Data.SQLite.SQLiteParameter> parameters)
        {
            lock (dbLock)
            {
                SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
                // A null parameters list throws at ToArray, before the connection is opened.
                cmd.Parameters.AddRange(parameters.ToArray());
                OpenConnection();
                int result = cmd.ExecuteNonQuery();
                CloseConnection();
                return result;
            }
        }

        /// <summary>
        /// Runs every statement on Conn inside one transaction but returns only the count of the
        /// last statement. For example, statements affecting 2, 5 and 1 rows return 1. Any failure
        /// rolls back all of them, logs the error and returns 0. A null list commits an empty
        /// transaction and returns 0.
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
            // This method runs outside dbLock and leaves the shared Conn open, because the
            // returned reader reads from it. Disposing the reader does not close Conn. Conn is
            // closed only when a later locked helper calls CloseConnection.
            SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
            OpenConnection();
            System.Data.IDataReader dataReader = cmd.ExecuteReader();
            return dataReader;
        }
        /// <summary>
        /// 但不适合写模式。使用写模式线程是不安全的。
        /// </summary>
        public static object ExecuteScalar(string commandText)
        {
            try
            {
                // Uses its own pooled connection rather than Conn and dbLock. Errors are logged
                // and turn into null, so null can mean either a failure or a query that returned
                // no row, while a NULL column comes back as DBNull.Value.
                using (SQLiteConnection sqliteConn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = sqliteConn;
                    cmd.CommandText = commandText;
                    sqliteConn.Open();
                    object result = cmd.ExecuteScalar();
                    sqliteConn.Close();
                    return result;
                }
            }
            catch (Exception ex)
            {
                CashRegisterApp.Common.LogManager.Log.Write(LogType.CRITICAL_ERROR, "数据库", ex.Message + ex.StackTrace);
                return null;
            }
        }

        public static System.Data.DataSet ExecuteDataSet(string sql)
        {
            System.Data.DataSet dt = null;
            try
            {
                // If Open fails, dt is still null and null is returned. Once dt has been created,
                // a Fill failure returns an empty or partly filled DataSet instead of null.
                using (SQLiteConnection sqliteConn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = sqliteConn;
                    cmd.CommandText = sql;
                    sqliteConn.Open();
                    var adapter = new System.Data.SQLite.SQLiteDataAdapter(cmd);
                    dt = new System.Data.DataSet();
                    adapter.Fill(dt);
                    sqliteConn.Close();
                }
            }
            catch (Exception ex)
            {
                CashRegisterApp.Common.LogManager.Log.Write(LogType.CRITICAL_ERROR, "数据库", ex.Message + ex.StackTrace);
            }
            return dt;
        }
    }
}
