/*
 * Prepares and serves meal.db. Init creates the base tables only for a missing file and always
 * ensures the detail and order tables. It then builds the static Conn and initializes
 * SqliteAccessMealCache before running that store's migration from this one. Unlike SqliteAccess,
 * the scalar and DataSet reads here also go through the shared Conn under dbLock, so they are
 * serialized with writes; ExecuteDataReader is the one helper that uses Conn without the lock.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;


namespace CashRegisterApp.Common.DataAccess
{
    public class SqliteAccessMeal
    {
        private static SQLiteConnection Conn { get; set; }
        private static object dbLock = new object();

        /// <summary>
        /// A separate file from evmemex.db, kept in the same sqlite folder.
        /// </summary>
        private static string dbpath = AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\meal.db";

        public static void Init()
        {
            try
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\");
                }

                // CreateDB runs only when the file is absent, because its statements lack IF NOT
                // EXISTS and would fail on an existing t_saas_cache. An existing file that lacks
                // these tables does not get them.
                if (!File.Exists(dbpath))
                {
                    CreateDB(dbpath);
                }

                // Runs on every Init; these three tables use IF NOT EXISTS, so they are added to
                // existing files as well as to new ones.
                CreateDetailPrintTable();

                if (Conn == null)
                {
                    Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath));
                }
                // The cache store is initialized before its migration is called, and both run
                // after Conn exists; any exception from them is rethrown from Init.
                SqliteAccessMealCache.Init();
                SqliteAccessMealCache.MigrateSaasCacheFromMeal();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Opens its own short-lived connection, separate from Conn, which is created only
        /// afterwards.
        /// </summary>
        private static void CreateDB(string dbPath)
        {
            using (SQLiteConnection _connection = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                _connection.Open();

                using (SQLiteCommand _command = new SQLiteCommand(_connection))
                {
                    _command.CommandText = @"CREATE TABLE t_saas_cache(k VARCHAR NOT NULL PRIMARY KEY, v TEXT)";
                    _command.ExecuteNonQuery();

                    _command.CommandText = @"CREATE TABLE t_saas_log(
                           tableid VARCHAR,
                           orderno VARCHAR,
                           cashierid VARCHAR,
                           createtm VARCHAR,
                           title VARCHAR,
                           cxt TEXT
                    )";
                    _command.ExecuteNonQuery();

                    // Neither t_saas_log nor t_saas_detailno has a key, so inserting the same
                    // orderno again adds another row.
                    _command.CommandText = @"CREATE TABLE t_saas_detailno(
                           thirdno VARCHAR,
                           detailno VARCHAR,
                           orderno VARCHAR,
                           updatetm VARCHAR
                    )";
                    _command.ExecuteNonQuery();
                }
            }
        }


        private static void CreateDetailPrintTable()
        {
            using (SQLiteConnection _connection = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                _connection.Open();

                using (SQLiteCommand _command = new SQLiteCommand(_connection))
                {
                    _command.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_detailprint(
                           thirdorderno VARCHAR,
                           cxt VARCHAR,
                           updatetm VARCHAR
                    )";
                    _command.ExecuteNonQuery();

                    _command.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_order_kvs(
                           orderno VARCHAR,
                           thirdorderno VARCHAR,
                           updatetm VARCHAR
                    )";
                    _command.ExecuteNonQuery();

                    _command.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_order_tempdata(
                           thirdorderno VARCHAR,
                           datastr VACHAR,
                           updatetm VARCHAR
                    )";
                    _command.ExecuteNonQuery();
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
        /// If the command throws, the exception escapes with Conn left open, the same as in the
        /// parameterized overload further down.
        /// </summary>
        public static int ExecuteNonQuery(string commandText)
        {
            lock (dbLock)
            {
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = Conn;
                cmd.CommandText = commandText;

                OpenConnection();
                int resultno = cmd.ExecuteNonQuery();
                CloseConnection();

                return resultno;
            }
        }
        /// <summary>
        /// Unlike the SqliteAccess batch, no transaction wraps these statements, so each one
        /// commits on its own. A failure midway leaves the earlier statements applied, logs the
        /// error and returns 0; otherwise the result is the last statement's row count.
        /// </summary>
        public static int ExecuteNonQuery(List<string> listQuerys)
        {
            lock (dbLock)
            {
                int reuslt = 0;

                try
                {
                    SQLiteCommand sqlCommand = new SQLiteCommand();
                    sqlCommand.Connection = Conn;
                    OpenConnection();

                    if (listQuerys != null)
                    {
                        foreach (var item in listQuerys)
                        {
                            sqlCommand.CommandText = item;
                            reuslt = sqlCommand.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "数据库", ex.Message + ex.StackTrace);
                    reuslt = 0;
                }
                finally
                {
                    // finally closes Conn after success or failure; a null list just opens and
                    // closes it and returns 0.
                    CloseConnection();
                }

                return reuslt;
            }
        }
        /// <summary>
        /// Takes no lock and opens Conn if it is not already open. The caller owns the reader.
        /// </summary>
        public static IDataReader ExecuteDataReader(string commandText)
        {
            // The reader is created without CommandBehavior.CloseConnection, so closing it leaves
            // the shared Conn open until a later helper's CloseConnection runs.
            SQLiteCommand sqlCommand = new SQLiteCommand(commandText, Conn);

            OpenConnection();
            return sqlCommand.ExecuteReader();
        }
        /// <summary>
        /// The return inside try still passes through finally, so Conn is closed after the value
        /// has been read. Errors are logged and give null, the same result as a query with no rows.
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
                    var result = cmd.ExecuteScalar();

                    return result;
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "数据库", ex.Message + ex.StackTrace);
                    return null;
                }
                finally
                {
                    CloseConnection();
                }
            }
        }
        /// <summary>
        /// A null parameters list throws inside the try, so it is logged and returned as null, and
        /// finally still closes Conn.
        /// </summary>
        public static object ExecuteScalar(string commandText, List<SQLiteParameter> parameters)
        {
            lock (dbLock)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
                    cmd.Parameters.AddRange(parameters.ToArray());

                    OpenConnection();
                    var result = cmd.ExecuteScalar();

                    return result;
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "数据库", ex.Message + ex.StackTrace);
                    return null;
                }
                finally
                {
                    CloseConnection();
                }
            }
        }
        /// <summary>
        /// There is no try here: an exception reaches the caller with CloseConnection skipped,
        /// leaving Conn open for the next OpenConnection to reuse.
        /// </summary>
        public static int ExecuteNonQuery(string commandText, List<SQLiteParameter> parameters)
        {
            lock (dbLock)
            {
                SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
                cmd.Parameters.AddRange(parameters.ToArray());

                OpenConnection();
                int resultno = cmd.ExecuteNonQuery();
                CloseConnection();

                return resultno;
            }
        }

        /// <summary>
        /// ds exists before Fill, so a failure inside Fill returns an empty or partial DataSet
        /// instead of null. Because CloseConnection sits inside the try, Conn also stays open after
        /// such a failure.
        /// </summary>
        public static DataSet ExecuteDataSet(string sql)
        {
            DataSet ds = null;

            lock (dbLock)
            {
                try
                {
                    SQLiteDataAdapter _dataAdapter = new SQLiteDataAdapter(new SQLiteCommand { Connection = Conn, CommandText = sql });

                    ds = new DataSet();

                    OpenConnection();
                    _dataAdapter.Fill(ds);
                    CloseConnection();
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "数据库", ex.Message + ex.StackTrace);
                }

                return ds;
            }
        }
    }
}
