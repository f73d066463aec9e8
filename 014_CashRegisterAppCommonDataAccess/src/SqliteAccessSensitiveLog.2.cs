/*
 * Keeps a log of cashier operations in its own SQLite file, sensitive_log.db, and limits it to
 * recent rows. Init creates the folder and table, sets up the shared Conn and deletes rows older
 * than seven days. Insert then appends rows. Both cleanup and Insert run on Conn under dbLock,
 * open it for the call and swallow every error without logging it.
 */
using CashRegisterApp.Common.LogManager;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace CashRegisterApp.Common.DataAccess
{
    public class SqliteAccessSensitiveLog
    {
        static object dbLock = new object();

        static string dbpath = AppDomain.CurrentDomain.BaseDirectory + @"\sqlite\sensitive_log.db";

        static SQLiteConnection Conn { get; set; }

        public static void Init()
        {
            try
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\sqlite\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"\sqlite\");
                }

                // The table uses IF NOT EXISTS, so this is safe on every start and keeps existing
                // rows.
                CreateDB();

                if (Conn == null)
                {
                    Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True", dbpath));
                }

                // Cleanup runs only here, so old rows are removed only when Init runs.
                CleanExpiredLogs(7);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static void CleanExpiredLogs(int keepDays)
        {
            string sql = "DELETE FROM t_sensitive_log WHERE createTime < @expireTime";
            // createTime is written as zero-padded yyyy-MM-dd HH:mm:ss text, so a string
            // comparison with < orders rows by time. With keepDays 7, a row inserted eight days
            // ago sorts before this cutoff and is deleted.
            string expireTime = DateTime.Now.AddDays(-keepDays).ToString("yyyy-MM-dd HH:mm:ss");

            lock (dbLock)
            {
                // Any failure here is ignored, so Init still finishes.
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(sql, Conn);
                    cmd.Parameters.AddWithValue("@expireTime", expireTime);
                    OpenConnection();
                    cmd.ExecuteNonQuery();
                    CloseConnection();
                }
                catch
                {
                }
            }
        }

        private static void CreateDB()
        {
            using (SQLiteConnection Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                Conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(Conn))
                {
                    cmd.CommandText = @"CREATE TABLE IF NOT EXISTS t_sensitive_log (
                        id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                        cashierName VARCHAR(100),
                        operationTime TEXT,
                        operationType VARCHAR(50),
                        amount TEXT,
                        remark TEXT,
                        createTime TEXT
                    )";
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

        /// <summary>
        /// Null arguments become empty strings, and a null amount becomes "0", so these columns
        /// never get SQL NULL from the arguments. createTime comes from the clock at insert, not
        /// from operationTime, so the seven-day cleanup goes by insert time.
        /// </summary>
        public static void Insert(string cashierName, string operationTime, string operationType, string amount, string remark)
        {
            string sql = "INSERT INTO t_sensitive_log (cashierName, operationTime, operationType, amount, remark, createTime) VALUES (@cashierName, @operationTime, @operationType, @amount, @remark, @createTime)";
            List<SQLiteParameter> parameters = new List<SQLiteParameter>()
            {
                new SQLiteParameter("@cashierName", cashierName ?? ""),
                new SQLiteParameter("@operationTime", operationTime ?? ""),
                new SQLiteParameter("@operationType", operationType ?? ""),
                new SQLiteParameter("@amount", amount ?? "0"),
                new SQLiteParameter("@remark", remark ?? ""),
                new SQLiteParameter("@createTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
            };

            lock (dbLock)
            {
                // If Init has not run, Conn is null and OpenConnection throws inside this try, so
                // the row is dropped without any log entry.
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(sql, Conn);
                    cmd.Parameters.AddRange(parameters.ToArray());
                    OpenConnection();
                    cmd.ExecuteNonQuery();
                    CloseConnection();
                }
                catch
                {
                }
            }
        }
    }
}
