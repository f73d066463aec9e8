/*
 * Keeps a table of cashier operations in sensitive_log.db. Init creates the table, builds the
 * shared Conn and purges rows older than seven days; Insert adds one row stamped with the local
 * clock. Both writes take dbLock and swallow every exception, so callers never learn whether a row
 * was written or purged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace CashRegisterApp.Common.DataAccess
{
    public class SqliteAccessSensitiveLog
    {
        private static SQLiteConnection Conn { get; set; }
        private static object dbLock = new object();

        private static string dbpath = AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\sensitive_log.db";

        public static void Init()
        {
            try
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\");
                }
                
                // CreateDB runs on every Init and uses IF NOT EXISTS, so existing rows survive.
                CreateDB();
                
                // Conn must exist before the purge that follows, which uses it.
                if (Conn == null)
                {
                    Conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=True", dbpath));
                }
                
                // 清理过期日志（保留最近7天）
                CleanExpiredLogs(7);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 清理过期的敏感操作日志
        /// </summary>
        private static void CleanExpiredLogs(int keepDays)
        {
            // The comparison is on text. createTime and expireTime share the zero-padded
            // yyyy-MM-dd HH:mm:ss layout, so text order matches time order; a createTime stored in
            // any other layout is compared as plain text.
            string sql = "DELETE FROM t_sensitive_log WHERE createTime < @expireTime";
            // keepDays is subtracted from the current local time, so with 7 any row stamped more
            // than 168 hours ago is deleted, and 0 would delete every row older than the current
            // second.
            string expireTime = DateTime.Now.AddDays(-keepDays).ToString("yyyy-MM-dd HH:mm:ss");
            
            lock (dbLock)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(sql, Conn);
                    cmd.Parameters.AddWithValue("@expireTime", expireTime);
                    
                    OpenConnection();
                    // A throw here skips CloseConnection, leaving Conn open; the next
                    // OpenConnection reuses it.
                    cmd.ExecuteNonQuery();
                    CloseConnection();
                }
                catch
                {
                    // 清理失败不影响主流程
                }
            }
        }

        private static void CreateDB()
        {
            using (SQLiteConnection connection = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    // 敏感操作日志表
                    command.CommandText = @"CREATE TABLE IF NOT EXISTS t_sensitive_log (
                        id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                        cashierName VARCHAR(100),
                        operationTime TEXT,
                        operationType VARCHAR(50),
                        amount TEXT,
                        remark TEXT,
                        createTime TEXT
                    )";
                    command.ExecuteNonQuery();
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
        /// 插入敏感操作日志
        /// </summary>
        public static void Insert(string cashierName, string operationTime, string operationType, string amount, string remark)
        {
            string sql = "INSERT INTO t_sensitive_log (cashierName, operationTime, operationType, amount, remark, createTime) VALUES (@cashierName, @operationTime, @operationType, @amount, @remark, @createTime)";
            
            // Null inputs are stored as empty text, except amount, which becomes "0". createTime
            // always comes from the local clock in the layout that CleanExpiredLogs compares
            // against.
            List<SQLiteParameter> parameters = new List<SQLiteParameter>
            {
                new SQLiteParameter("@cashierName", cashierName ?? ""),
                new SQLiteParameter("@operationTime", operationTime ?? ""),
                new SQLiteParameter("@operationType", operationType ?? ""),
                new SQLiteParameter("@amount", amount ?? "0"),
                new SQLiteParameter("@remark", remark ?? ""),
                new SQLiteParameter("@createTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
            };
            
            // Conn is null before Init, so an Insert made before Init throws inside this try and
            // the entry is dropped without notice.
            lock (dbLock)
            {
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
                    // 日志写入失败不影响主业务
                }
            }
        }
    }
}
