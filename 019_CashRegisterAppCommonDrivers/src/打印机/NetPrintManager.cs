/*
 * Keeps a SQLite table, printer_mac, that links printer IPs entered by the user to MAC addresses
 * found on the network and to the IP each MAC was last seen at, so a printer that changes address
 * can still be reached. Init starts a background thread that polls
 * ChangePrintIpManager.GetPrinterModels every 30 seconds and passes each IP/MAC pair to Update.
 * Add records a configured IP, and GetPrintNewIp follows ip to mac to the newest newIp. A
 * configured row starts with an empty mac; a discovered row has an empty ip; Update fills mac and
 * newIp into a configured row once its IP is seen. getItem and setItem are a separate key-value
 * store in t_saas_cache. Text values reach SQL with single quotes doubled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterApp.Common.Drivers.打印机
{
    /// <summary>
    /// 管理网络设备的打印机状态
    /// </summary>
    public class NetPrintManager
    {
        #region =========== 同步IP地址 ==========
        /// <summary>
        /// Init starts the thread only while this is null, so repeated calls reuse the first
        /// thread.
        /// </summary>
        private static System.Threading.Thread ThreadExec;

        public static void Init()
        {
            if (ThreadExec == null)
            {
                ThreadExec = new System.Threading.Thread(ThreadExecHandler);
                ThreadExec.IsBackground = true;
                ThreadExec.Priority = System.Threading.ThreadPriority.Lowest;
                ThreadExec.Start();
            }
        }

        private static void ThreadExecHandler()
        {
            try
            {
                // Loops for the life of the process. Any exception from polling or the database
                // ends the loop after logging, and because ThreadExec stays set, Init will not
                // start it again.
                while (true)
                {
                    var printerList = ChangePrintIpManager.GetPrinterModels();
                    foreach (var model in printerList)
                    {
                        Update(model.ipAddress, model.macStr);
                    }
                    System.Threading.Thread.Sleep(30000);
                }
            }
            catch (Exception e)
            {
                Log.Write(LogType.error, "NetPrintManager", $"打印机IP更新线程异常：{e}");
            }
        }

        public static bool Add(string ip)
        {
            Log.Write(LogType.info, "NetPrintManager", "准备添加打印机IP：ip=" + ip);

            // An IP already recorded as the current address of a discovered MAC row is adopted:
            // that row gets the IP as its configured ip instead of a new row being inserted.
            if (HasPrintForNewIp(ip))
            {
                return SqliteAccessPrinter.ExecuteNonQuery("UPDATE printer_mac SET ip='" + EscapeSql(ip) + "',createtime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' WHERE  newIp='" + EscapeSql(ip) + "'") > 0;
            }
            
            // Any other row with this IP in ip or newIp makes Add return false, so duplicates are
            // not inserted.
            if (HasPrint(ip))
            { 
                return false; 
            }
            Log.Write(LogType.info, "NetPrintManager", "添加打印机IP：ip=" + ip);
            return SqliteAccessPrinter.ExecuteNonQuery($"INSERT INTO printer_mac (ip,mac,newIp,createtime) VALUES ('{EscapeSql(ip)}','','','{DateTime.Now:yyyy-MM-dd HH:mm:ss}')") > 0;
        }

        public static bool Update(string currentIp, string mac)
        {
            // A blank MAC is ignored.
            if (string.IsNullOrEmpty(mac)) return false;
            var data = GetPrinterMACRecords();
            //如果有旧数据，做清除操作
            if (data.Count(x => x.mac == mac && x.newIp != currentIp) > 0)
            {
                // Deletes only discovered rows (empty ip); configured rows bound to M keep their
                // old newIp.
                SqliteAccessPrinter.ExecuteNonQuery("DELETE FROM printer_mac WHERE mac='" + EscapeSql(mac) + "' and newIp!='" + EscapeSql(currentIp) + "' and ip=''");
            }
            // Matches only configured rows that have not been bound to a MAC yet.
            var o = data.FirstOrDefault(x => x.ip == currentIp && string.IsNullOrEmpty(x.mac));
            if (o != null)
            { 
                return SqliteAccessPrinter.ExecuteNonQuery($"UPDATE printer_mac SET mac='{EscapeSql(mac)}',newIp='{EscapeSql(currentIp)}',createtime='{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}' WHERE  id={o.id}") > 0;
            }
            if (data.Any(x => x.mac == mac && x.newIp == currentIp))
            {
                return true;
            }
            return SqliteAccessPrinter.ExecuteNonQuery("INSERT INTO printer_mac (ip,mac,newIp,createtime) VALUES ('','" + EscapeSql(mac) + "','" + EscapeSql(currentIp) + "','" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "')") > 0;
        }

        public static string GetPrintNewIp(string ip)
        {
            // ExecuteScalar takes the first matching row. An IP with no row or no bound MAC gives
            // "".
            var mac = SqliteAccessPrinter.ExecuteScalar("SELECT mac FROM printer_mac WHERE ip='" + EscapeSql(ip) + "'")?.ToString();
            if (!string.IsNullOrEmpty(mac))
            {
                // The createtime descending order makes the first value the most recently written
                // newIp for that MAC.
                return SqliteAccessPrinter.ExecuteScalar("SELECT newIp FROM printer_mac WHERE mac='" + EscapeSql(mac) + "' order by createtime desc")?.ToString();
            }
            return "";
        }

        public static bool HasPrint(string ip)
        {
            var result = SqliteAccessPrinter.ExecuteScalar("SELECT COUNT(1) FROM printer_mac WHERE ip='" + EscapeSql(ip) + "' or newIp='" + EscapeSql(ip) + "'");
            Log.Write(LogType.info, "NetPrintManager", string.Format("检查打印机IP是否存在：ip={0}, result={1}", ip, result));
            if (result != null && Convert.ToInt32(result) > 0)
                return true;
            return false;
        }

        public static bool HasPrintForNewIp(string ip)
        {
             // Counts only discovered rows, meaning an empty ip and a known MAC, which is the case
             // where Add adopts the row.
             var result = SqliteAccessPrinter.ExecuteScalar("SELECT COUNT(1) FROM printer_mac WHERE newIp='" + EscapeSql(ip) + "' and ip=''  and mac!=''");
            Log.Write(LogType.info, "NetPrintManager", string.Format("检查打印机IP是否存在：newIp={0}, result={1}", ip, result));
            if (result != null && Convert.ToInt32(result) > 0)
                return true;
            return false;
        }

        public static bool HasPrintMac(string mac)
        {
            var result = SqliteAccessPrinter.ExecuteScalar("SELECT COUNT(1) FROM printer_mac WHERE mac='" + EscapeSql(mac) + "'");
            Log.Write(LogType.info, "NetPrintManager", string.Format("检查打印机IP是否存在：ip={0}, result={1}", mac, result));
            if (result != null && Convert.ToInt32(result) > 0)
                return true;
            return false;
        }

        public static List<PrinterMACRecord> GetPrinterMACRecords()
        {
            var list = new List<PrinterMACRecord>();
            // Newest rows first. The id column is read as a 64-bit integer and the other columns
            // as text.
            var dataSet = SqliteAccessPrinter.ExecuteDataSet("SELECT * FROM printer_mac order by createtime desc");
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    list.Add(new PrinterMACRecord
                    {
                        ip = row["ip"].ToString(),
                        mac = row["mac"].ToString(),
                        newIp = row["newIp"].ToString(),
                        id = Convert.ToInt64(row["id"]),
                        createtime = row["createtime"].ToString()
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// A missing key returns ""; a null key throws at Replace.
        /// </summary>
        public static string getItem(string key)
        {
            string keyEscaped = key.Replace("'", "''");
            var value = SqliteAccess.ExecuteScalar($"select v from t_saas_cache where k = '{keyEscaped}'");
            if (value != null)
            {
                return value.ToString();
            }

            return "";
        }


        /// <summary>
        /// Inserts when the key is absent and updates otherwise; the result is the affected row
        /// count as text, for example "1".
        /// </summary>
        public static string setItem(string key, string value)
        {
            string keyEscaped = key.Replace("'", "''");
            string valueEscaped = (value ?? "").Replace("'", "''");

            var item = SqliteAccess.ExecuteScalar($"select k from t_saas_cache where k = '{keyEscaped}'");
            if (item == null || string.IsNullOrEmpty(item.ToString()))
            {
                return SqliteAccess.ExecuteNonQuery($"insert into t_saas_cache(k,v) values('{keyEscaped}','{valueEscaped}')").ToString();
            }
            else
            {
                return SqliteAccess.ExecuteNonQuery($"update t_saas_cache set v='{valueEscaped}' where k='{keyEscaped}'").ToString();
            }
        }

        public static void ClearPrintMacList()
        {
            // Matches every row with a positive id.
            SqliteAccessPrinter.ExecuteNonQuery("DELETE FROM printer_mac WHERE id>0");
        }

        private static string EscapeSql(string value)
        {
            // A null value becomes "" so the built SQL gets an empty string literal.
            return (value ?? "").Replace("'", "''");
        }
        #endregion
    }
}
