/*
 * Manages the local SQLite printer database in the application's sqlite folder. Init creates the
 * folder, lets CreateDB create or extend the tables, and then builds the shared connection Conn.
 * The ExecuteNonQuery overloads serialize on dbLock and open and close Conn for each call.
 * ExecuteDataReader, ExecuteScalar and ExecuteDataSet each open their own connection from dbpath
 * and take no lock, so only the write helpers depend on Conn.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.DataAccess
{
	public class SqliteAccessPrinter
	{
		private static object dbLock = new object();

		private static string dbpath = AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\printer.db";

		/// <summary>
		/// Null until Init runs; only the ExecuteNonQuery overloads use it.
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
				CreateDB(dbpath);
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

		private static void CreateDB(string dbPath)
		{
			using (SQLiteConnection sQLiteConnection = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
			{
				sQLiteConnection.Open();
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand(sQLiteConnection))
				{
					sQLiteCommand.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_printer(\r\n                           id VARCHAR,\r\n                           ip VARCHAR,\r\n                           cxt VARCHAR\r\n                    )";
					sQLiteCommand.ExecuteNonQuery();
					// This command text holds several statements, and all of them run in this one
					// call.
					sQLiteCommand.CommandText = "\r\n                    CREATE TABLE IF NOT EXISTS \r\n                        \"printer_mac\" (\r\n                            \"id\" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,\r\n                            \"ip\" TEXT,\r\n                            \"mac\" TEXT,\r\n                            \"newIp\" TEXT,\r\n                            \"createtime\" DATE\r\n                        );\r\n\r\n                    PRAGMA foreign_keys = true;";
					sQLiteCommand.ExecuteNonQuery();
					// sqlite_master keeps each table's CREATE text, and ALTER TABLE updates it.
					// Once ip2 exists, the count is 1 and both ALTERs are skipped on later starts.
					// ip2 and bak are added together, so the presence of ip2 stands for both.
					sQLiteCommand.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE name = 't_saas_printer' AND sql LIKE '%ip2%'";
					if (sQLiteCommand.ExecuteScalar().ToString() == "0")
					{
						sQLiteCommand.CommandText = "ALTER TABLE 't_saas_printer' ADD 'ip2' VARCHAR";
						sQLiteCommand.ExecuteNonQuery();
						sQLiteCommand.CommandText = "ALTER TABLE 't_saas_printer' ADD 'bak' CHAR";
						sQLiteCommand.ExecuteNonQuery();
					}
					sQLiteCommand.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_printer_log(\r\n                           jobid VARCHAR,\r\n                           printer VARCHAR,\r\n                           net CHAR,\r\n                           tmnamecn VARCHAR,\r\n                           appsn VARCHAR,\r\n                           orderno VARCHAR,\r\n                           thirdno VARCHAR,\r\n                           tabledesc VARCHAR,\r\n                           ptsid VARCHAR,\r\n                           ptstype VARCHAR,\r\n                           ptswidth VARCHAR,\r\n                           ptsheight VARCHAR,\r\n                           ptsfn VARCHAR,\r\n                           goodsnm VARCHAR,\r\n                           crtdate VARCHAR,\r\n                           crttm VARCHAR,\r\n                           updtm VARCHAR,\r\n                           datastr VARCHAR,\r\n                           ptsfnp1 VARCHAR,\r\n                           ptsfnp2 VARCHAR,\r\n                           reprint CHAR,\r\n                           state CHAR,\r\n                           errormsg VARCHAR,\r\n                           synced CHAR,\r\n                           closed CHAR\r\n                    )";
					sQLiteCommand.ExecuteNonQuery();
					sQLiteCommand.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_printer_pts(\r\n                           ptsid VARCHAR,\r\n                           modelstr VARCHAR,\r\n                           appsn VARCHAR\r\n                    )";
					sQLiteCommand.ExecuteNonQuery();
					sQLiteCommand.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_printer_kv(\r\n                           k VARCHAR,\r\n                           v VARCHAR\r\n                    )";
					sQLiteCommand.ExecuteNonQuery();
					// IF NOT EXISTS means rerunning Init leaves the existing index as it is.
					sQLiteCommand.CommandText = "CREATE INDEX IF NOT EXISTS idx_printer_log_crttm ON t_saas_printer_log(crttm)";
					sQLiteCommand.ExecuteNonQuery();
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
		/// Opens Conn for this one statement and closes it afterwards; exceptions reach the caller.
		/// </summary>
		public static int ExecuteNonQuery(string commandText)
		{
			lock (dbLock)
			{
				SQLiteCommand sQLiteCommand = new SQLiteCommand();
				sQLiteCommand.Connection = Conn;
				sQLiteCommand.CommandText = commandText;
				OpenConnection();
				int result = sQLiteCommand.ExecuteNonQuery();
				CloseConnection();
				return result;
			}
		}

		/// <summary>
		/// Runs the statements in order in one transaction and returns the last statement's
		/// affected count. On any failure it rolls back, logs the error and returns 0. A null list
		/// runs nothing and returns 0.
		/// </summary>
		public static int ExecuteNonQuery(List<string> listQuerys)
		{
			lock (dbLock)
			{
				SQLiteTransaction sQLiteTransaction = null;
				int result = 0;
				try
				{
					SQLiteCommand sQLiteCommand = new SQLiteCommand();
					sQLiteCommand.Connection = Conn;
					OpenConnection();
					sQLiteTransaction = Conn.BeginTransaction();
					if (listQuerys != null)
					{
						foreach (string listQuery in listQuerys)
						{
							sQLiteCommand.CommandText = listQuery;
							result = sQLiteCommand.ExecuteNonQuery();
						}
						sQLiteTransaction.Commit();
					}
					return result;
				}
				catch (Exception ex)
				{
					if (sQLiteTransaction != null)
					{
						sQLiteTransaction.Rollback();
					}
					Log.Write(LogType.ERROR, "数据库", ex.Message + ex.StackTrace);
					result = 0;
					return result;
				}
				finally
				{
					CloseConnection();
				}
			}
		}

		public static IDataReader ExecuteDataReader(string commandText)
		{
			// Takes no lock and works on its own connection, which is closed when the caller
			// disposes the reader, so the caller must dispose the reader.
			SQLiteConnection sQLiteConnection = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath));
			try
			{
				sQLiteConnection.Open();
				return new SQLiteCommand(commandText, sQLiteConnection).ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch
			{
				sQLiteConnection.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Uses a fresh connection disposed by the using block, so it doesn't wait on dbLock and
		/// may run while an ExecuteNonQuery call holds Conn. Failures are logged and return null.
		/// </summary>
		public static object ExecuteScalar(string commandText)
		{
			try
			{
				using (SQLiteConnection sQLiteConnection = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
				{
					SQLiteCommand sQLiteCommand = new SQLiteCommand();
					sQLiteCommand.Connection = sQLiteConnection;
					sQLiteCommand.CommandText = commandText;
					sQLiteConnection.Open();
					object result = sQLiteCommand.ExecuteScalar();
					sQLiteConnection.Close();
					return result;
				}
			}
			catch (Exception ex)
			{
				Log.Write(LogType.ERROR, "数据库", ex.Message + ex.StackTrace);
				return null;
			}
		}

		public static DataSet ExecuteDataSet(string sql)
		{
			// Returns null if the failure came before the DataSet was created. If Fill itself
			// throws, the DataSet is returned as Fill left it. Errors are logged, not thrown.
			DataSet dataSet = null;
			try
			{
				using (SQLiteConnection sQLiteConnection = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
				{
					SQLiteCommand sQLiteCommand = new SQLiteCommand();
					sQLiteCommand.Connection = sQLiteConnection;
					sQLiteCommand.CommandText = sql;
					sQLiteConnection.Open();
					SQLiteDataAdapter sQLiteDataAdapter = new SQLiteDataAdapter(sQLiteCommand);
					dataSet = new DataSet();
					sQLiteDataAdapter.Fill(dataSet);
					sQLiteConnection.Close();
				}
			}
			catch (Exception ex)
			{
				Log.Write(LogType.ERROR, "数据库", ex.Message + ex.StackTrace);
			}
			return dataSet;
		}

		/// <summary>
		/// Behaves like the overload above, with a null or empty parameters array treated as no
		/// parameters.
		/// </summary>
		public static DataSet ExecuteDataSet(string sql, SQLiteParameter[] parameters)
		{
			DataSet dataSet = null;
			try
			{
				using (SQLiteConnection sQLiteConnection = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
				{
					using (SQLiteCommand sQLiteCommand = new SQLiteCommand())
					{
						sQLiteCommand.Connection = sQLiteConnection;
						sQLiteCommand.CommandText = sql;
						if (parameters != null && parameters.Length != 0)
						{
							sQLiteCommand.Parameters.AddRange(parameters);
						}
						sQLiteConnection.Open();
						SQLiteDataAdapter sQLiteDataAdapter = new SQLiteDataAdapter(sQLiteCommand);
						dataSet = new DataSet();
						sQLiteDataAdapter.Fill(dataSet);
						sQLiteConnection.Close();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(LogType.ERROR, "数据库", ex.Message + ex.StackTrace);
			}
			return dataSet;
		}
	}
}
