/*
 * Prepares and serves the evmemex.db SQLite file. Init creates the sqlite folder and creates each
 * table with IF NOT EXISTS. It then adds two later columns to the print template table, builds the
 * shared static Conn, and only after that initializes SqliteAccessGoods and
 * SqliteAccessSensitiveLog. All the ExecuteNonQuery overloads depend on that Conn, so Init has to
 * run first. Scalar and DataSet reads catch and log their errors and hand back null, whereas the
 * single-statement writes let exceptions reach the caller.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;


namespace CashRegisterApp.Common.DataAccess
{
    /// <summary>
    /// Main cache store in evmemex.db. Writes go through the static Conn under dbLock.
    /// ExecuteScalar and ExecuteDataSet open their own connection per call and take no lock.
    /// </summary>
    public class SqliteAccess
    {
        private static SQLiteConnection Conn { get; set; }
        private static object dbLock = new object();

        /// <summary>
        /// The path joins the application base directory to a backslash-led relative part by plain
        /// concatenation, so it assumes Windows separators.
        /// </summary>
        private static string dbpath = AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\evmemex.db";


        public static void Init()
        {
            try
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\");
                }


                // CreateDB runs on every Init, not only for a new file; its CREATE TABLE IF NOT
                // EXISTS statements leave existing tables and their rows untouched.
                CreateDB(dbpath);

                // The null check means a second Init keeps the existing connection object instead
                // of building a new one.
                if (Conn == null)
                {
                    Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // These run only after the block above completes; an exception there is rethrown
            // before either sibling store is initialized.
            SqliteAccessGoods.Init();
            SqliteAccessSensitiveLog.Init();
        }
        private static void CreateDB(string dbPath)
        {
            using (SQLiteConnection _connection = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                _connection.Open();

                using (SQLiteCommand _command = new SQLiteCommand(_connection))
                {
                    // Each of these k-keyed tables rejects a second row with the same k unless the
                    // caller's statement itself replaces or ignores the conflict.
                    _command.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_cache(k VARCHAR NOT NULL PRIMARY KEY, v text)";
                    _command.ExecuteNonQuery();

                    _command.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_goods(k VARCHAR NOT NULL PRIMARY KEY, v text)";
                    _command.ExecuteNonQuery();

                    _command.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_goods_imgurl(k VARCHAR NOT NULL PRIMARY KEY, pc VARCHAR, pl VARCHAR, plc VARCHAR)";
                    _command.ExecuteNonQuery();

                    _command.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_goods_pweigher(k VARCHAR NOT NULL PRIMARY KEY, v VARCHAR)";
                    _command.ExecuteNonQuery();

                    _command.CommandText = @"CREATE TABLE IF NOT EXISTS t_saas_order(k VARCHAR NOT NULL PRIMARY KEY, v text, f VARCHAR)";
                    _command.ExecuteNonQuery();

                    _command.CommandText =
                        @"CREATE TABLE IF NOT EXISTS  t_saas_print_template ( id text NOT NULL, templateName text, templateType text, createTime text, content text, templateId text, relateTemplateId text, source text, shopName text, shopId text,extraContent text, zh VARCHAR, printType text);";
                    _command.ExecuteNonQuery();
                    
                    _command.CommandText =
                        @"CREATE TABLE IF NOT EXISTS t_saas_miss_ai_goods ( id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, createTime text, sessionId VARCHAR)";
                    _command.ExecuteNonQuery();

                    // When t_saas_print_template lacks zh this adds it. When the column already
                    // exists, as it does after the CREATE above builds a new table, SQLite raises
                    // a duplicate-column error, and that error is swallowed so Init can repeat.
                    try
                    {
                        _command.CommandText =
                            @"ALTER TABLE t_saas_print_template ADD COLUMN zh VARCHAR";
                        _command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                    }

                    // Same pattern for printType, kept in its own try so a failure on zh does not
                    // skip this column.
                    try
                    {
                        _command.CommandText =
                            @"ALTER TABLE t_saas_print_template ADD COLUMN printType text";
                        _command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Conn is null until Init has run, so every helper that reaches this method before Init
        /// throws a NullReferenceException.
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
        /// Returns SQLite's affected-row count. If the command throws, CloseConnection is skipped
        /// and Conn stays open; the next OpenConnection then finds it open and reuses it.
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
        /// parameters must be non-null; there is no try here, so a null list throws straight to the
        /// caller and skips CloseConnection the same way.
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
        /// Runs every statement inside one transaction and returns only the last statement's row
        /// count. For example, if the first statement inserts three rows and the second updates
        /// one, the result is 1. A null list commits an empty transaction and yields 0.
        /// </summary>
        public static int ExecuteNonQuery(List<string> listQuerys)
        {
            lock (dbLock)
            {
                int reuslt = 0;
                SQLiteCommand sqlCommand = new SQLiteCommand();
                sqlCommand.Connection = Conn;
                OpenConnection();

                var transaction = Conn.BeginTransaction();

                try
                {
                    if (listQuerys != null)
                    {
                        foreach (var item in listQuerys)
                        {
                            sqlCommand.CommandText = item;
                            reuslt = sqlCommand.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // A failing statement undoes all earlier ones in the batch, and the 0 returned
                    // here cannot be told apart from a last statement that touched no rows.
                    transaction.Rollback();
                    Log.Write(LogType.Error, "数据库", ex.Message + ex.StackTrace);
                    reuslt = 0;
                }
                finally
                {
                    // Closing sits in finally, so the shared Conn is closed after either commit or
                    // rollback.
                    CloseConnection();
                }

                return reuslt;
            }
        }
        /// <summary>
        /// Takes no lock and opens its own connection, which closes when the returned reader is
        /// closed. The caller owns the returned reader.
        /// </summary>
        public static IDataReader ExecuteDataReader(string commandText)
        {
            SQLiteConnection readerConn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath));
            readerConn.Open();
            SQLiteCommand sqlCommand = new SQLiteCommand(commandText, readerConn);

            // CloseConnection ties the pooled connection's lifetime to the reader, so a caller
            // that never disposes the reader keeps that connection open.
            return sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
        }
        /// <summary>
        /// Returns the first column of the first row. It returns null both when there is no row and
        /// when an error was logged, so callers cannot tell an empty result from a failure.
        /// </summary>
        public static object ExecuteScalar(string commandText)
        {
            try
            {
                // This local Conn shadows the static property of the same name, leaving the shared
                // connection untouched.
                using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn;
                    cmd.CommandText = commandText;

                    Conn.Open();
                    var result = cmd.ExecuteScalar();
                    Conn.Close();

                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "数据库", ex.Message + ex.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// A null parameters list throws inside the try, so it is logged and null is returned
        /// rather than the exception propagating.
        /// </summary>
        public static object ExecuteScalar(string commandText, List<SQLiteParameter> parameters)
        {
            try
            {
                using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand(commandText, Conn);
                    cmd.Parameters.AddRange(parameters.ToArray());
                    Conn.Open();
                    var result = cmd.ExecuteScalar();
                    Conn.Close();

                    return result;
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "数据库", ex.Message + ex.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// ds is assigned before Fill, so a failure while opening returns null, but a failure
        /// inside Fill returns a DataSet that is empty or only partly filled. Each result set of
        /// the SQL becomes one table.
        /// </summary>
        public static DataSet ExecuteDataSet(string sql)
        {
            DataSet ds = null;

            try
            {
                using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = Conn;
                    cmd.CommandText = sql;

                    Conn.Open();
                    SQLiteDataAdapter ada = new SQLiteDataAdapter(cmd);
                    ds = new DataSet();
                    ada.Fill(ds);
                    Conn.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "数据库", ex.Message + ex.StackTrace);
            }
            return ds;
        }

        /// <summary>
        /// Same null-versus-partial outcome as the overload above; a null parameters list throws
        /// before ds is created and so gives null.
        /// </summary>
        public static DataSet ExecuteDataSet(string sql, List<SQLiteParameter> parameters)
        {
            DataSet ds = null;

            try
            {
                using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
                {
                    SQLiteCommand cmd = new SQLiteCommand(sql, Conn);
                    cmd.Parameters.AddRange(parameters.ToArray());
                    Conn.Open();
                    SQLiteDataAdapter ada = new SQLiteDataAdapter(cmd);
                    ds = new DataSet();
                    ada.Fill(ds);
                    Conn.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "数据库", ex.Message + ex.StackTrace);
            }
            return ds;
        }
    }
}
