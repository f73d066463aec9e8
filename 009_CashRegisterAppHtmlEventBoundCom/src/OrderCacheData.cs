/*
 * Keeps orders in the local SQLite table t_saas_order (key k, value v, flag f) and uploads them to
 * saveOfflineOrder.action from one low-priority background thread. setItem and OrderPush write
 * rows, while getItem and OrderQuery read them. ThreadExecHandler repeatedly takes the
 * lowest-keyed row whose flag is not '2' and hands it to OrderJobExec. A row is deleted once the
 * server answers, and a rejected order is stored again with flag '2', which keeps it out of the
 * upload loop. In meal mode each new order waits one extra round before it is uploaded.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.TransData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class OrderCacheData
    {
        private static string EscapeSql(string text)
        {
            // Doubles single quotes so the text fits inside a quoted SQL literal; null passes
            // through and concatenates as empty text.
            return text == null ? null : text.Replace("'", "''");
        }

        public static string setItem(string thirdOrderNo, string value, string mealFlag)
        {//插入或更新
            string safeKey = EscapeSql(thirdOrderNo);
            object temp = SqliteAccess.ExecuteScalar("select k from t_saas_order where k = '" + safeKey + "'");
            if (!string.IsNullOrWhiteSpace(value))
            {
                value = value.Replace("'", "''");
            }
            // Only a new key stores mealFlag; an existing row keeps its f and only v changes.
            if (temp == null || string.IsNullOrEmpty(temp.ToString()))
            {//insert 数据库没有该key的项
                return SqliteAccess.ExecuteNonQuery("insert into t_saas_order(k,v,f) values('" + safeKey + "','" + value + "','" + EscapeSql(mealFlag) + "')").ToString();
            }
            else
            {//update 数据库已经存在该key的项
                return SqliteAccess.ExecuteNonQuery("update t_saas_order set v='" + value + "' where k='" + safeKey + "'").ToString();
            }
        }

        public static string getItem(string key)
        {//获取
            object temp = SqliteAccess.ExecuteScalar("select v from t_saas_order where k = '" + EscapeSql(key) + "'");
            if (temp != null)
            {
                return temp.ToString();
            }
            return "";
        }

        static Thread ThreadExec = null;

        /// <summary>
        /// 启动订单数据上送执行线程
        /// </summary>
        public static void StartOrderSyncExec()
        {
            // Once ThreadExec is set, later calls do nothing; being a background thread, it does
            // not keep the process alive.
            if (ThreadExec == null)
            {
                ThreadExec = new Thread(ThreadExecHandler);
                ThreadExec.IsBackground = true;
                ThreadExec.Priority = ThreadPriority.Lowest;
                ThreadExec.Start();
            }
        }

        private static void ThreadExecHandler()
        {
            while (true)
            {
                // Drains eligible rows one at a time; when none is left, or the read fails, it
                // waits 5 s before polling again.
                DataTable stream = ReadItem();
                while (stream != null)
                {
                    try
                    {
                        string key = stream.Rows[0]["k"].ToString();

                        // 点餐模式下首次读到的订单先延迟一轮再上送
                        if (CheckOrderDelayStatus(key))
                        {
                            // Example in meal mode: key A is seen first, listed and the loop
                            // sleeps 3 s; on the reread the check finds A listed and uploads it.
                            // If the table is now empty, A is unlisted.
                            Thread.Sleep(3000);
                            stream = ReadItem();
                            if (stream == null)
                            {
                                ClearOrderDelayStatus(key);
                            }
                            continue;
                        }

                        string value = stream.Rows[0]["v"].ToString();

                        // 上送失败时数据仍留在库中，睡眠 10s 后重传
                        if (!OrderJobExec(key, value))
                        {
                            // Any exception also waits 10 s and rereads, so a bad head row is
                            // retried rather than skipped.
                            Thread.Sleep(10000);
                        }
                        else
                        {
                            // 成功后清理延时状态
                            ClearOrderDelayStatus(key);
                            Thread.Sleep(300);
                        }

                        stream = ReadItem();
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(10000);
                        stream = ReadItem();
                    }
                }
                Thread.Sleep(5000);
            }
        }

        static DataTable ReadItem()
        {
            try
            {
                // Rows flagged '2' are skipped, and k is ordered as text, smallest first.
                DataTable dt = SqliteAccess.ExecuteDataSet("select * from t_saas_order where f != '2' order by k asc limit 1").Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }
                return dt;
            }
            catch (Exception)
            {
                return null;
            }

        }

        static int RemoveItem(string k)
        {
            try
            {
                return SqliteAccess.ExecuteNonQuery("delete from t_saas_order where k='" + EscapeSql(k) + "'");
            }
            catch (Exception)
            {
                return 0;
            }

        }

        public static bool OrderJobExec(string k, string v)
        {

            if (string.IsNullOrEmpty(v))
            {
                // An empty value counts as done: the row is deleted so the loop moves on.
                RemoveItem(k);
                return true;
            }

            // 给订单 JSON 顶层加 cloudPrintVer=2 标记
            try
            {
                JObject vObj = JObject.Parse(v);
                // The flag is added both to the copy sent and to the copy stored back on
                // rejection.
                vObj["cloudPrintVer"] = "2";
                v = vObj.ToString(Formatting.None);
            }
            catch (Exception) { /* 非 JSON 原样上送 */ }

            string result = new Request().Post(Config.url + "saveOfflineOrder.action", v, 5000, "");
            if (result.IndexOf("System.Net.WebException:") != -1)
            {
                return false;
            }
            else
            {
                TransDataResult authResult = JsonConvert.DeserializeObject<TransDataResult>(result);
                // The row is deleted before the code check, so any non-network reply returns true;
                // a code other than 000000 or OFF200001 is logged and the order is reinserted with
                // flag '2'.
                RemoveItem(k);
                if (!authResult.resultCode.Equals("000000") && !authResult.resultCode.Equals("OFF200001"))
                {
                    CashRegisterApp.Common.LogManager.Log.Write(CashRegisterApp.Common.LogManager.LogType.Error, authResult.resultMsg, v);
                    setItem(k, v, "2");
                }
                // 推送 KDS 本地数据
                KdsCacheData.PushLocalData(JsonConvert.SerializeObject(authResult.data));
                return true;
            }
        }

        static public void OrderPush(string k, string v, string f)
        {
            setItem(k, v, f);
        }

        static public string[] OrderQuery(string k)
        {

            if (string.IsNullOrEmpty(k))
            {
                // An empty key returns every stored value, flagged rows included; a given key
                // returns one element, which is empty when the key is absent.
                DataTable dt = SqliteAccess.ExecuteDataSet("select * from t_saas_order").Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return new string[] { };
                }
                string[] result = new string[dt.Rows.Count];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    result[i] = dt.Rows[i]["v"].ToString();
                }
                return result;
            }
            else
            {
                return new[] { getItem(k) };
            }

        }

        private static List<string> orderIds = new List<string>();
        private static bool? mealOrderFlag = null;

        private static bool CheckOrderDelayStatus(string id)
        {
            if (mealOrderFlag == null)
            {
                // Computed once, from versionType '0' and mealModel '1', and cached for later
                // calls.
                mealOrderFlag = CommCacheData.getItem("versionType") == "0" && CommCacheData.getItem("mealModel") == "1";
            }
            if (mealOrderFlag == false)
            {
                return false;
            }
            // An id seen for the second time returns false so the order is uploaded; it stays
            // listed until ClearOrderDelayStatus removes it.
            if (orderIds.Contains(id))
            {
                return false;
            }
            orderIds.Add(id);
            return true;
        }

        private static void ClearOrderDelayStatus(string id)
        {
            orderIds.Remove(id);
        }
    }
}
