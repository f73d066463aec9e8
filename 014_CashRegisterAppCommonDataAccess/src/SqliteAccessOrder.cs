/*
 * Manages the local SQLite order database in the application's sqlite folder and offers static
 * helpers to run SQL against it. Init must run first. It creates the folder, then lets CreateDB
 * create or upgrade the tables, backfill new call-meal columns from stored JSON and prune old
 * order-list rows, and only then builds the shared connection Conn. Most helpers lock dbLock, open
 * Conn, run one command or one transaction, and close Conn again, so calls are serialized and Conn
 * is open only during a call. ExecuteDataReader instead opens a separate connection that the
 * returned reader owns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json.Linq;

namespace CashRegisterApp.Common.DataAccess
{
	public class SqliteAccessOrder
	{
		/// <summary>
		/// Guards every use of the shared Conn, so only one command or transaction runs on it at a
		/// time.
		/// </summary>
		private static object dbLock = new object();

		private static string dbpath = AppDomain.CurrentDomain.BaseDirectory + "\\sqlite\\order.db";

		/// <summary>
		/// Null until Init runs, so every Execute helper, including ExecuteDataReader (which reads
		/// its connection string), fails if called before Init.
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
				// Schema work runs on its own short-lived connection before Conn exists, so it
				// finishes before any helper can reach the database.
				CreateDB(dbpath);
				// Repeated Init calls keep the first connection.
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

		private static void CreateDB(string dbPath)
		{
			using (SQLiteConnection sQLiteConnection = new SQLiteConnection(string.Format("Data Source={0};Pooling=True;", dbpath)))
			{
				sQLiteConnection.Open();
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand(sQLiteConnection))
				{
					// Every table is created with IF NOT EXISTS, so running Init on an existing
					// database leaves existing tables and rows as they are.
					sQLiteCommand.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_finish_order(\r\n                           orderno VARCHAR,\r\n                           ordercxt TEXT,     \r\n                           orderstate VARCHAR,\r\n                           detailcxt TEXT,\r\n                           src VARCHAR,\r\n                           ordertm VARCHAR,\r\n                           ver INT,\r\n                           synced VARCHAR,\r\n                           res1 VARCHAR, \r\n                           res2 VARCHAR\r\n                    )";
					sQLiteCommand.ExecuteNonQuery();
					sQLiteCommand.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_kdsorder(\r\n                           orderno VARCHAR,\r\n                           appsn VARCHAR,\r\n                           kdscxt VARCHAR,\r\n                           ordertm VARCHAR\r\n                    )";
					sQLiteCommand.ExecuteNonQuery();
					sQLiteCommand.CommandText = "CREATE TABLE IF NOT EXISTS t_saas_call_meal_record (\r\n                          id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,\r\n                          orderstate VARCHAR,\r\n                          orderno VARCHAR,\r\n                          count INTEGER,\r\n                          crtm VARCHAR,\r\n                          mealstate VARCHAR,\r\n                          ordercxt TEXT,\r\n                          payamt INTEGER,\r\n                          orderAmt INTEGER,\r\n                          finshTm VARCHAR,\r\n                          isMealOrder VARCHAR,\r\n                          balanceDisAmt INTEGER,\r\n                          packagePriceDisAmt INTEGER,\r\n                          refundAmt INTEGER\r\n                        );";
					sQLiteCommand.ExecuteNonQuery();
					// Reads the current column names so an existing table that lacks any of the
					// newer columns gets them. A table just created by the statement above already
					// has every column, so none of the ALTERs below run.
					sQLiteCommand.CommandText = "PRAGMA table_info('t_saas_call_meal_record')";
					SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
					List<string> source = new List<string>();
					while (sQLiteDataReader.Read())
					{
						source.Add(sQLiteDataReader["name"].ToString());
					}
					sQLiteDataReader.Close();
					bool flag = false;
					// payamt stands for a group: when it is missing, all four of payamt, finshTm,
					// orderAmt and isMealOrder are added in one multi-statement command.
					if (!source.Any((string x) => x == "payamt"))
					{
						sQLiteCommand.CommandText = "ALTER TABLE t_saas_call_meal_record ADD COLUMN payamt INTEGER;\r\n                        ALTER TABLE t_saas_call_meal_record ADD COLUMN finshTm VARCHAR;\r\n                        ALTER TABLE t_saas_call_meal_record ADD COLUMN orderAmt INTEGER;\r\n                        ALTER TABLE t_saas_call_meal_record ADD COLUMN isMealOrder VARCHAR;";
						sQLiteCommand.ExecuteNonQuery();
						flag = true;
					}
					if (!source.Any((string x) => x == "balanceDisAmt"))
					{
						sQLiteCommand.CommandText = "ALTER TABLE t_saas_call_meal_record ADD COLUMN balanceDisAmt INTEGER;";
						sQLiteCommand.ExecuteNonQuery();
						flag = true;
					}
					if (!source.Any((string x) => x == "refundAmt"))
					{
						sQLiteCommand.CommandText = "ALTER TABLE t_saas_call_meal_record ADD COLUMN refundAmt INTEGER;";
						sQLiteCommand.ExecuteNonQuery();
						flag = true;
					}
					if (!source.Any((string x) => x == "packagePriceDisAmt"))
					{
						sQLiteCommand.CommandText = "ALTER TABLE t_saas_call_meal_record ADD COLUMN packagePriceDisAmt INTEGER;";
						sQLiteCommand.ExecuteNonQuery();
						flag = true;
					}
					// Backfill runs only when at least one column was just added, because added
					// columns start out NULL for every existing row.
					if (flag)
					{
						FixHistoryData(sQLiteCommand);
					}
					sQLiteCommand.CommandText = "CREATE TABLE IF NOT EXISTS t_order_list(\r\n                           id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,\r\n                           orderNo VARCHAR,\r\n                           thirdOrderNo VARCHAR,\r\n                           tableName VARCHAR,\r\n                           mealCode VARCHAR,\r\n                           vipPhone VARCHAR,\r\n                           vipName VARCHAR,\r\n                           crtm VARCHAR,\r\n                           orderstate VARCHAR,\r\n                           goodsName VARCHAR\r\n                    );";
					sQLiteCommand.ExecuteNonQuery();
					sQLiteCommand.CommandText = "PRAGMA table_info('t_order_list')";
					SQLiteDataReader sQLiteDataReader2 = sQLiteCommand.ExecuteReader();
					List<string> source2 = new List<string>();
					while (sQLiteDataReader2.Read())
					{
						source2.Add(sQLiteDataReader2["name"].ToString());
					}
					sQLiteDataReader2.Close();
					if (!source2.Any((string x) => x == "goodsName"))
					{
						sQLiteCommand.CommandText = "ALTER TABLE t_order_list ADD COLUMN goodsName VARCHAR;";
						sQLiteCommand.ExecuteNonQuery();
					}
					try
					{
						// The cutoff uses the zero-padded yyyy-MM-dd HH:mm:ss layout, so the plain
						// string comparison below orders crtm values by time. Rows with a NULL or
						// empty crtm are kept. Example: a row created 16 days ago sorts below the
						// cutoff and is deleted; one from 14 days ago is kept.
						string text = DateTime.Now.AddDays(-15.0).ToString("yyyy-MM-dd HH:mm:ss");
						sQLiteCommand.CommandText = "DELETE FROM t_order_list WHERE crtm IS NOT NULL AND crtm <> '' AND crtm < '" + text + "'";
						sQLiteCommand.ExecuteNonQuery();
					}
					catch (Exception ex)
					{
						// A failed cleanup is only logged, so Init still completes.
						Log.Write(LogType.ERROR, "t_order_list清理过期数据", ex.Message + ex.StackTrace);
					}
				}
			}
		}

		/// <summary>
		/// Copies amounts and flags from each row's ordercxt JSON into the dedicated columns. All
		/// rows are read and their parameters collected first, and the reader is closed before any
		/// update runs. The JSON key payAmt feeds the payamt column. orderAmt, payAmt, refundAmt,
		/// finshTm and isMealOrder must be present, since a missing token or int.Parse throws.
		/// balanceDisAmt and packagePriceDisAmt fall back to 0 when absent or not integers.
		/// Example: {"orderAmt":1500,"payAmt":1200,"refundAmt":0,...} sets orderAmt=1500,
		/// payamt=1200, refundAmt=0 and balanceDisAmt=0.
		/// </summary>
		private static void FixHistoryData(SQLiteCommand command)
		{
			SQLiteDataReader sQLiteDataReader = null;
			try
			{
				command.CommandText = "select * from t_saas_call_meal_record";
				sQLiteDataReader = command.ExecuteReader();
				List<SQLiteParameter[]> list = new List<SQLiteParameter[]>();
				while (sQLiteDataReader.Read())
				{
					string s = sQLiteDataReader["ordercxt"].ToString();
					string value = sQLiteDataReader["id"].ToString();
					JToken jToken = JObject.Parse(s);
					int value2 = int.Parse(jToken["orderAmt"].ToString());
					int value3 = int.Parse(jToken["payAmt"].ToString());
					int result = 0;
					if (jToken["balanceDisAmt"] != null)
					{
						int.TryParse(jToken["balanceDisAmt"].ToString(), out result);
					}
					int result2 = 0;
					if (jToken["packagePriceDisAmt"] != null)
					{
						int.TryParse(jToken["packagePriceDisAmt"].ToString(), out result2);
					}
					int value4 = int.Parse(jToken["refundAmt"].ToString());
					string value5 = jToken["finshTm"].ToString();
					string value6 = jToken["isMealOrder"].ToString();
					list.Add(new SQLiteParameter[8]
					{
						new SQLiteParameter("@orderAmt", value2),
						new SQLiteParameter("@payamt", value3),
						new SQLiteParameter("@finshTm", value5),
						new SQLiteParameter("@isMealOrder", value6),
						new SQLiteParameter("@balanceDisAmt", result),
						new SQLiteParameter("@packagePriceDisAmt", result2),
						new SQLiteParameter("@refundAmt", value4),
						new SQLiteParameter("@id", value)
					});
				}
				sQLiteDataReader.Close();
				if (list.Count > 0)
				{
					command.CommandText = "update t_saas_call_meal_record set orderAmt=@orderAmt, payamt=@payamt, finshTm=@finshTm, isMealOrder=@isMealOrder, balanceDisAmt=@balanceDisAmt, packagePriceDisAmt=@packagePriceDisAmt, refundAmt=@refundAmt where id=@id";
					foreach (SQLiteParameter[] item in list)
					{
						// Parameters are replaced for each row, so each update sees only that
						// row's eight values.
						command.Parameters.Clear();
						command.Parameters.AddRange(item);
						command.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, such as one row's malformed JSON, stops the whole backfill. If it
				// happens while reading, no row is updated; updates already executed stay, since
				// no transaction is used. The error is logged as a warning and schema setup
				// continues.
				if (sQLiteDataReader != null && !sQLiteDataReader.IsClosed)
				{
					sQLiteDataReader.Close();
				}
				Log.Write(LogType.WARN, "FixHistoryData", ex.Message);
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

		public static int ExecuteNonQuery(string commandText)
		{
			// Passes null parameters, which the overload below skips.
			return ExecuteNonQuery(commandText, null);
		}

		/// <summary>
		/// Opens Conn just for this statement, closes it afterwards, and returns the affected row
		/// count; exceptions reach the caller.
		/// </summary>
		public static int ExecuteNonQuery(string commandText, params SQLiteParameter[] parameters)
		{
			lock (dbLock)
			{
				SQLiteCommand sQLiteCommand = new SQLiteCommand();
				sQLiteCommand.Connection = Conn;
				sQLiteCommand.CommandText = commandText;
				if (parameters != null)
				{
					sQLiteCommand.Parameters.AddRange(parameters);
				}
				OpenConnection();
				int result = sQLiteCommand.ExecuteNonQuery();
				CloseConnection();
				return result;
			}
		}

		/// <summary>
		/// Runs sqlList in order inside one transaction, pairing sqlList[i] with parametersList[i].
		/// A null parametersList, a missing index or a null entry means that statement runs without
		/// parameters. Returns the affected count of the last statement only. Any failure rolls
		/// back every statement, logs the error and returns 0, which a caller cannot tell apart
		/// from a last statement that changed no rows.
		/// </summary>
		public static int ExecuteNonQuery(List<string> sqlList, List<SQLiteParameter[]> parametersList)
		{
			lock (dbLock)
			{
				int result = 0;
				SQLiteCommand sQLiteCommand = new SQLiteCommand();
				sQLiteCommand.Connection = Conn;
				OpenConnection();
				SQLiteTransaction sQLiteTransaction = Conn.BeginTransaction();
				try
				{
					if (sqlList != null)
					{
						for (int i = 0; i < sqlList.Count; i++)
						{
							sQLiteCommand.CommandText = sqlList[i];
							// Cleared on every pass so the previous statement's parameters don't
							// carry over.
							sQLiteCommand.Parameters.Clear();
							if (parametersList != null && i < parametersList.Count && parametersList[i] != null)
							{
								sQLiteCommand.Parameters.AddRange(parametersList[i]);
							}
							result = sQLiteCommand.ExecuteNonQuery();
						}
					}
					sQLiteTransaction.Commit();
					return result;
				}
				catch (Exception ex)
				{
					sQLiteTransaction.Rollback();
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

		/// <summary>
		/// Follows the same transaction, return and rollback rules as the overload above, but takes
		/// no parameters.
		/// </summary>
		public static int ExecuteNonQuery(List<string> listQuerys)
		{
			lock (dbLock)
			{
				int result = 0;
				SQLiteCommand sQLiteCommand = new SQLiteCommand();
				sQLiteCommand.Connection = Conn;
				OpenConnection();
				SQLiteTransaction sQLiteTransaction = Conn.BeginTransaction();
				try
				{
					if (listQuerys != null)
					{
						foreach (string listQuery in listQuerys)
						{
							sQLiteCommand.CommandText = listQuery;
							result = sQLiteCommand.ExecuteNonQuery();
						}
					}
					sQLiteTransaction.Commit();
					return result;
				}
				catch (Exception ex)
				{
					sQLiteTransaction.Rollback();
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
			// Runs on its own connection built from Conn's connection string, so it needs no lock;
			// the caller must dispose the returned reader, which also closes that connection.
			SQLiteConnection sQLiteConnection = new SQLiteConnection(Conn.ConnectionString);
			sQLiteConnection.Open();
			return new SQLiteCommand(commandText, sQLiteConnection).ExecuteReader(CommandBehavior.CloseConnection);
		}

		/// <summary>
		/// Returns the first column of the first row. When the command throws, the error is logged
		/// and null is returned instead.
		/// </summary>
		public static object ExecuteScalar(string commandText)
		{
			lock (dbLock)
			{
				try
				{
					SQLiteCommand sQLiteCommand = new SQLiteCommand();
					sQLiteCommand.Connection = Conn;
					sQLiteCommand.CommandText = commandText;
					OpenConnection();
					return sQLiteCommand.ExecuteScalar();
				}
				catch (Exception ex)
				{
					Log.Write(LogType.ERROR, "数据库", ex.Message + ex.StackTrace);
					return null;
				}
				finally
				{
					CloseConnection();
				}
			}
		}

		public static DataSet ExecuteDataSet(string sql)
		{
			return ExecuteDataSet(sql, null);
		}

		/// <summary>
		/// On error this logs and returns whatever dataSet holds: null if the failure came before
		/// the DataSet was created, otherwise the DataSet as Fill left it.
		/// </summary>
		public static DataSet ExecuteDataSet(string sql, params SQLiteParameter[] parameters)
		{
			DataSet dataSet = null;
			lock (dbLock)
			{
				try
				{
					SQLiteCommand sQLiteCommand = new SQLiteCommand();
					sQLiteCommand.Connection = Conn;
					sQLiteCommand.CommandText = sql;
					if (parameters != null)
					{
						sQLiteCommand.Parameters.AddRange(parameters);
					}
					SQLiteDataAdapter sQLiteDataAdapter = new SQLiteDataAdapter(sQLiteCommand);
					dataSet = new DataSet();
					OpenConnection();
					sQLiteDataAdapter.Fill(dataSet);
					CloseConnection();
				}
				catch (Exception ex)
				{
					Log.Write(LogType.ERROR, "数据库", ex.Message + ex.StackTrace);
				}
				return dataSet;
			}
		}
	}
}
