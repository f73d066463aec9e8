/*
 * Keeps a local SQLite cache of order content for kitchen and pickup screens, and derives from it
 * call-meal records, a searchable order list, an in-memory goods map and a print-count cache.
 * Order JSON arrives through PushData (src "1"), PushLocalData (src "2") or SaveSyncOrders and is
 * stored in t_saas_finish_order under either its order number or its third-party number. Each
 * writer here calls UpdateState, which re-parses the JSON and upserts t_saas_call_meal_record and
 * t_order_list. Local writes leave synced at '0' until GetFinishOrdersNeedSync and
 * UpdateFinishOrdersSynced clear it, while SaveSyncOrders merges downloaded orders under a lock it
 * shares with GetFinishOrdersNeedShow and uses ver to decide whether content is replaced. The
 * call-meal methods read and advance mealstate and count, and DeleteTimeOutOrders and ClearData
 * trim old rows by text-formatted time or by rowid.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SQLite = System.Data.SQLite;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// KDS的类处理
    /// </summary>
    public class KdsCacheData
    {
        #region 订单
        /// <summary>
        /// sql写入锁
        /// </summary>
        static Object syncSaveLocker = new Object();
        /// <summary>
        /// 保存订单数据到本地
        /// </summary>
        /// <param name="msg"></param>
        internal static void PushData(string data)
        {
            // Everything below is caught by the outer handler and only logged, including parse
            // errors and the NullReferenceException a missing orderNo or orderState raises on
            // ToString, so a malformed push is dropped without reaching the database.
            try
            {
                // JObject.Parse requires the payload to be a JSON object; an array or plain value
                // throws here.
                JToken msg = JObject.Parse(data);
                //忽略改后菜
                if (msg["isMealOrder"] != null && msg["isMealOrder"].ToString() == "0" && msg["parentOrderNo"] != null && !string.IsNullOrEmpty(msg["parentOrderNo"].ToString()))
                {
                    // An item with isMealOrder "0" and a non-empty parentOrderNo is dropped
                    // entirely: no finish-order row and none of the derived tables are written.
                    return;
                }
                // Rows from this path are tagged src "1" and keyed by the content orderNo; orderTm
                // falls back to the current local time in the same "yyyy-MM-dd HH:mm:ss" form that
                // the purge and display queries compare as text.
                FinishOrder finishOrder = new FinishOrder()
                {
                    orderNo = msg["orderNo"].ToString(),
                    orderState = msg["orderState"].ToString(),
                    orderTm = (msg["payTm"] != null) ? msg["payTm"].ToString() : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    orderCxt = data,
                    src = "1",
                };
                // The delivery-time adjustment has its own handler, so a missing orderType (whose
                // ToString throws) or a bad date is logged and the order is still saved with its
                // original time.
                try
                {
                    //外卖订单临时处理骑士订单类型预约单
                    if ("02" == msg["orderType"].ToString() && msg["deliverTm"] != null && !string.IsNullOrEmpty(msg["deliverTm"].ToString()))
                    {
                        DateTime deliverTm = new DateTime();
                        if (DateTime.TryParse(msg["deliverTm"].ToString(), out deliverTm))
                        {
                            DateTime oldOrderTm = new DateTime();
                            // Only a later delivery time replaces orderTm, and only when both
                            // values parse; for example a pay time of 10:00 and a delivery time of
                            // 12:30 on the same day give orderTm the 12:30 value, so the 12-hour
                            // display window and the two-day purge count from delivery.
                            if (DateTime.TryParse(finishOrder.orderTm, out oldOrderTm) && oldOrderTm < deliverTm)
                            {
                                finishOrder.orderTm = msg["deliverTm"].ToString();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.ERROR, "外卖预订单校验", ex.Message);
                }

                // 优先通过三方单号检查并更新
                string thirdOrderNo = msg["thirdOrderNo"] == null ? "" : msg["thirdOrderNo"].ToString();
                // When the push carries a third-party number and a src "2" row already exists
                // under that number, that row is overwritten in place instead of adding a second
                // row under orderNo; a row under that number with any other src is ignored and the
                // normal path below runs.
                if (!string.IsNullOrEmpty(thirdOrderNo))
                {
                    FinishOrder existingByThird = GetFinishOrderByNo(thirdOrderNo);
                    if (existingByThird != null && existingByThird.src == "2")
                    {
                        existingByThird.orderCxt = finishOrder.orderCxt;
                        // The update statement in SetFinishOrder does not write ordertm, so this
                        // time only reaches the insert branches inside UpdateState, where it
                        // becomes crtm of new call-meal and order-list rows.
                        existingByThird.orderTm = finishOrder.orderTm;
                        existingByThird.orderState = finishOrder.orderState;
                        SetFinishOrder(existingByThird);
                        return;
                    }
                }

                // Upsert keyed by orderNo; SetFinishOrder decides between insert and update and
                // resets synced.
                SetFinishOrder(finishOrder);
            }
            catch (Exception ex)
            {
                // Exceptions from SetFinishOrder, including those UpdateState throws for content
                // lacking required amount fields, end here.
                Log.Write(LogType.Error, "KDSPushData", ex.Message);
            }
        }
        /// <summary>
        /// 推送保存本地数据
        /// </summary>
        /// <param name="data"></param>
        internal static void PushLocalData(string data)
        {
            // Same filtering as PushData, but rows from this path are keyed by the third-party
            // number when one exists and tagged src "2", and there is no delivery-time adjustment.
            try
            {
                JToken msg = JObject.Parse(data);
                //忽略改后菜
                if (msg["isMealOrder"] != null && msg["isMealOrder"].ToString() == "0" && msg["parentOrderNo"] != null && !string.IsNullOrEmpty(msg["parentOrderNo"].ToString()))
                {
                    return;
                }

                // 优先通过三方单号检查并更新
                string thirdOrderNo = msg["thirdOrderNo"] == null ? "" : msg["thirdOrderNo"].ToString();
                string orderNo = msg["orderNo"] == null ? "" : msg["orderNo"].ToString();
                if (!string.IsNullOrEmpty(thirdOrderNo))
                {
                    // Lookup order is the row keyed by thirdOrderNo first, then the row keyed by
                    // orderNo; whichever is found gets new content and state while its key, time
                    // and src stay as they were.
                    FinishOrder existing = GetFinishOrderByNo(thirdOrderNo);
                    if (existing == null && !string.IsNullOrEmpty(orderNo))
                    {
                        existing = GetFinishOrderByNo(orderNo);
                    }
                    if (existing != null)
                    {
                        existing.orderCxt = data;
                        existing.orderState = msg["orderState"].ToString();
                        // SetFinishOrder's update also increments ver and resets synced to '0', so
                        // the changed row is picked up by the next sync.
                        SetFinishOrder(existing);
                        return;
                    }
                }

                // Reached when there is no third-party number or neither lookup found a row; a
                // payload lacking thirdOrderNo or payTm throws here and is only logged, so the
                // orderNo fallback below applies only when thirdOrderNo is present but empty.
                FinishOrder finishOrder = new FinishOrder()
                {
                    orderNo = msg["thirdOrderNo"].ToString(),
                    orderState = msg["orderState"].ToString(),
                    orderTm = msg["payTm"].ToString(),
                    orderCxt = data,
                    src = "2",
                };
                if (string.IsNullOrEmpty(finishOrder.orderNo))
                {
                    finishOrder.orderNo = msg["orderNo"] != null ? msg["orderNo"].ToString() : "";
                }
                SetFinishOrder(finishOrder);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "KDSPushLocalData", ex.Message);
            }
        }
        /// <summary>
        /// 根据订单号查询订单
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public static FinishOrder GetFinishOrderByNo(string orderNo)
        {
            // EscapeSql doubles single quotes so the number can sit inside the quoted literal;
            // only the first matching row is mapped, and null means no row.
            DataSet ds = SqliteAccessOrder.ExecuteDataSet($"select * from t_saas_finish_order where orderno = '{EscapeSql(orderNo)}'");
            DataTable dt = ds.Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            // This is the only row mapper in this class that fills synced, which SaveSyncOrders
            // reads when it reports unsynced rows.
            return new FinishOrder()
            {
                orderNo = dt.Rows[0]["orderno"].ToString(),
                orderState = dt.Rows[0]["orderstate"].ToString(),
                orderCxt = dt.Rows[0]["ordercxt"].ToString(),
                orderTm = dt.Rows[0]["ordertm"].ToString(),
                src = dt.Rows[0]["src"].ToString(),
                ver = dt.Rows[0]["ver"].ToString(),
                synced = dt.Rows[0]["synced"].ToString(),
                res1 = dt.Rows[0]["res1"].ToString()
            };
        }

        /// <summary>
        /// 根据订单号查询叫餐记录
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public static bool HasCallMealRecordByOrderNo(string orderNo)
        {
            // Parameterised lookup; true only when a row exists and its orderno text is non-empty,
            // which UpdateState uses to choose between insert and update.
            DataSet ds = SqliteAccessOrder.ExecuteDataSet(
                "select orderno from t_saas_call_meal_record where orderno = @orderNo",
                new SQLite.SQLiteParameter("@orderNo", orderNo));
            DataTable dt = ds.Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                return false;
            }
            if (string.IsNullOrEmpty(dt.Rows[0]["orderno"].ToString()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 根据订单号查询处理订单
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public static bool HasOrderListByOrderNo(string orderNo)
        {
            // Same existence test against t_order_list, with the number embedded as an escaped
            // literal instead of a parameter.
            DataSet ds = SqliteAccessOrder.ExecuteDataSet($"select orderNo from t_order_list where orderNo = '{EscapeSql(orderNo)}'");
            DataTable dt = ds.Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                return false;
            }
            if (string.IsNullOrEmpty(dt.Rows[0]["orderNo"].ToString()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 保存订单数据
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static string SetFinishOrder(FinishOrder finishOrder)
        {
            // Content is quote-doubled by hand because it is embedded as a literal below; null or
            // whitespace-only content is left as is.
            string orderCxt = finishOrder.orderCxt;
            if (!string.IsNullOrWhiteSpace(orderCxt))
            {
                orderCxt = orderCxt.Replace("'", "''");
            }
            List<string> sqlList = new List<string>();
            // An insert starts the row at ver 1 and an update increments ver; both set synced '0',
            // so the row is returned by GetFinishOrdersNeedSync until UpdateFinishOrdersSynced
            // marks it. The update leaves src and ordertm untouched.
            if (GetFinishOrderByNo(finishOrder.orderNo) == null)
            {
                sqlList.Add($"insert into t_saas_finish_order(orderno,orderstate,ordercxt,src,ordertm,ver,synced) values('{EscapeSql(finishOrder.orderNo)}','{EscapeSql(finishOrder.orderState)}','{orderCxt}','{EscapeSql(finishOrder.src)}','{EscapeSql(finishOrder.orderTm)}',{1.ToString()},'0')");
            }
            else
            {
                sqlList.Add($"update t_saas_finish_order set ordercxt='{orderCxt}',orderstate='{EscapeSql(finishOrder.orderState)}',synced='0',ver=ver+1 where orderNo='{EscapeSql(finishOrder.orderNo)}'");
            }
            // UpdateState parses the content and writes the call-meal and order-list rows before
            // this row's statement runs; if it throws, for example on content without orderDisAmt,
            // the finish-order row is not written either.
            UpdateState(finishOrder);
            // Returns the string form of whatever ExecuteNonQuery returns for the batch.
            return SqliteAccessOrder.ExecuteNonQuery(sqlList).ToString();
        }

        /// <summary>
        /// 获取需要同步的订单
        /// </summary>
        /// <returns></returns>
        public static List<FinishOrder> GetFinishOrdersNeedSync()
        {
            // synced is compared as the text '0', matching how the writers in this class store it.
            DataSet ds = SqliteAccessOrder.ExecuteDataSet($"select * from t_saas_finish_order where synced = '0'");
            DataTable dt = ds.Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                // Returns null rather than an empty list when nothing is pending, so callers must
                // check for null.
                return null;
            }
            List<FinishOrder> result = new List<FinishOrder>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // synced, detailcxt and the res columns are not read into these objects.
                result.Add(new FinishOrder()
                {
                    orderNo = dt.Rows[i]["orderno"].ToString(),
                    orderState = dt.Rows[i]["orderstate"].ToString(),
                    orderCxt = dt.Rows[i]["ordercxt"].ToString(),
                    orderTm = dt.Rows[i]["ordertm"].ToString(),
                    src = dt.Rows[i]["src"].ToString(),
                    ver = dt.Rows[i]["ver"].ToString()
                });
            }
            return result;
        }

        /// <summary>
        /// 更新这些订单状态为已同步
        /// </summary>
        /// <param name="orderNos"></param>
        public static void UpdateFinishOrdersSynced(List<string> orderNos)
        {
            // One update per number, collected into a single ExecuteNonQuery call; a null list
            // throws and an empty one builds no statements.
            List<string> sqlList = new List<string>();
            for (int i = 0; i < orderNos.Count; i++)
            {
                sqlList.Add($"update t_saas_finish_order set synced = '1' where orderNo = '{EscapeSql(orderNos[i])}'");
            }
            SqliteAccessOrder.ExecuteNonQuery(sqlList);
        }
        /// <summary>
        /// 删除超时订单
        /// </summary>
        public static void DeleteTimeOutOrders()
        {
            // Cutoffs are formatted "yyyy-MM-dd HH:mm:ss" and compared as text, which orders
            // correctly because the format is fixed-width and most significant first; finish-order
            // rows use ordertm and call-meal rows use crtm, both two days back.
            string dateTime = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss");
            SqliteAccessOrder.ExecuteNonQuery("delete from t_saas_finish_order where ordertm<@dateTime",
                new SQLite.SQLiteParameter("@dateTime", dateTime));
            SqliteAccessOrder.ExecuteNonQuery("delete from t_saas_call_meal_record where crtm<@dateTime",
                new SQLite.SQLiteParameter("@dateTime", dateTime));
            // VACUUM rebuilds the order database file so the space freed by the deletes is
            // released.
            SqliteAccessOrder.ExecuteNonQuery("VACUUM");
            // The printed_ entries live in the other store reached through SqliteAccess; their
            // value column is compared as a time string against a five-day cutoff.
            SqliteAccess.ExecuteNonQuery(
                $"delete from t_saas_cache where k like 'printed_%' and v<'{DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd HH:mm:ss")}'");
        }
        /// <summary>
        /// 保存线上同步订单
        /// </summary>
        /// <param name="finishOrders"></param>
        /// <returns>是否有未同步的订单过来</returns>
        public static bool SaveSyncOrders(List<FinishOrder> finishOrders)
        {
            // Null or empty input returns false without taking the lock.
            if (finishOrders == null || finishOrders.Count == 0)
            {
                return false;
            }
            // GetFinishOrdersNeedShow takes the same lock, so a display read never runs between
            // this method's lookups and the execution of its batch.
            lock (syncSaveLocker)
            {
                bool hasNotSynced = false;
                List<string> sqlList = new List<string>();
                // sqlList and parameters stay index-aligned: each statement added is followed by
                // exactly one parameter array, and the {i} suffix ties the names to the order's
                // position in the input.
                List<SQLite.SQLiteParameter[]> parameters = new List<SQLite.SQLiteParameter[]>();
                for (int i = 0; i < finishOrders.Count; i++)
                {
                    FinishOrder finishOrder = finishOrders[i];
                    string orderCxt = finishOrder.orderCxt;
                    // Matching first uses the orderNo and thirdOrderNo inside the incoming
                    // content, so a downloaded order lands on a local row stored under either
                    // number; the matched row's key is adopted and ver is set one above the stored
                    // value, e.g. stored ver 3 becomes 4.
                    FinishOrder existOrder = CheckOrderNoIsExists(finishOrder);
                    if (existOrder == null)
                    {
                        // Fallback lookup by the incoming key; on this path the incoming ver is
                        // kept as sent.
                        existOrder = GetFinishOrderByNo(finishOrder.orderNo);
                    }
                    else
                    {
                        finishOrder.orderNo = existOrder.orderNo;
                        finishOrder.ver = (int.Parse(existOrder.ver) + 1).ToString();
                    }
                    if (existOrder == null)
                    {
                        // New rows are stored with ver 1 and synced '1' regardless of the incoming
                        // ver.
                        sqlList.Add($"insert into t_saas_finish_order(orderno,orderstate,ordercxt,src,ordertm,ver,synced) values(@ins_orderno{i},@ins_orderstate{i},@ins_ordercxt{i},@ins_src{i},@ins_ordertm{i},{1.ToString()},'1')");
                        parameters.Add(new SQLite.SQLiteParameter[] {
                            new SQLite.SQLiteParameter($"@ins_orderno{i}", finishOrder.orderNo),
                            new SQLite.SQLiteParameter($"@ins_orderstate{i}", finishOrder.orderState),
                            new SQLite.SQLiteParameter($"@ins_ordercxt{i}", orderCxt),
                            new SQLite.SQLiteParameter($"@ins_src{i}", finishOrder.src),
                            new SQLite.SQLiteParameter($"@ins_ordertm{i}", finishOrder.orderTm)});
                        hasNotSynced = true;
                    }
                    else
                    {
                        // long.Parse throws on an empty or non-numeric ver; because the statements
                        // run only after the loop, an exception for any order leaves the whole
                        // batch unexecuted.
                        long ver = long.Parse(finishOrder.ver);
                        // The first update replaces content only when the stored ver is lower than
                        // the new one, while the second sets state, ver and synced
                        // unconditionally; e.g. stored ver 3 and new ver 4 replace the content,
                        // but an equal ver keeps the stored content and changes only the state.
                        sqlList.Add($"update t_saas_finish_order set ordercxt=@u1_ordercxt{i},orderstate=@u1_orderstate{i},synced='1',ver=@u1_ver{i} where orderNo=@u1_orderno{i} and ver<@u1_ver{i}");
                        parameters.Add(new SQLite.SQLiteParameter[] {
                            new SQLite.SQLiteParameter($"@u1_ordercxt{i}", orderCxt),
                            new SQLite.SQLiteParameter($"@u1_orderstate{i}", finishOrder.orderState),
                            new SQLite.SQLiteParameter($"@u1_ver{i}", ver),
                            new SQLite.SQLiteParameter($"@u1_orderno{i}", finishOrder.orderNo)});
                        sqlList.Add($"update t_saas_finish_order set orderstate=@u2_orderstate{i},synced='1',ver=@u2_ver{i} where orderNo=@u2_orderno{i}");
                        parameters.Add(new SQLite.SQLiteParameter[] {
                            new SQLite.SQLiteParameter($"@u2_orderstate{i}", finishOrder.orderState),
                            new SQLite.SQLiteParameter($"@u2_ver{i}", ver),
                            new SQLite.SQLiteParameter($"@u2_orderno{i}", finishOrder.orderNo)});
                        // Besides inserts, a match counts as unsynced when the loaded row still
                        // had synced '0', meaning a local write had not yet been marked synced.
                        if (existOrder.synced == "0")
                        {
                            hasNotSynced = true;
                        }
                    }
                    // The derived tables are written per order right away, outside the batch,
                    // using the possibly replaced orderNo, so they stay updated even if the batch
                    // later fails.
                    UpdateState(finishOrder);
                    foreach (string s in sqlList)
                    {
                        Log.Write(LogType.SQLLOG, "sql", s);
                    }
                }
                // All collected statements and their parameter arrays run in one ExecuteNonQuery
                // call.
                SqliteAccessOrder.ExecuteNonQuery(sqlList, parameters);
                return hasNotSynced;
            }

        }
        /// <summary>
        /// 检验单号是否已存在
        /// </summary>
        /// <param name="finishOrder"></param>
        /// <returns></returns>
        private static FinishOrder CheckOrderNoIsExists(FinishOrder finishOrder)
        {
            try
            {
                // Missing content returns null so the caller falls back to a lookup by key; parse
                // errors are logged and also return null.
                string orderCxt = finishOrder.orderCxt;
                if (string.IsNullOrEmpty(orderCxt))
                {
                    return null;
                }
                JToken msg = JObject.Parse(orderCxt);
                string orderNo = msg["orderNo"] == null ? "" : msg["orderNo"].ToString();
                string thirdOrderNo = msg["thirdOrderNo"] == null ? "" : msg["thirdOrderNo"].ToString();
                // Matches either number against the orderno column and returns the first row
                // found.
                return GetFinishOrderWithNoneOrderCxtByNo(orderNo, thirdOrderNo);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "校验KDS订单是否已存在", ex.Message);
                return null;
            }
        }
        /// <summary>
        /// 获取需要展示的订单
        /// </summary>
        /// <returns></returns>
        public static List<FinishOrder> GetFinishOrdersNeedShow()
        {
            lock (syncSaveLocker)
            {
                // Orders in states 03 and 04 are returned regardless of age, while 00, 05 and 99
                // are returned only if ordertm is within the last 12 hours; rows with empty
                // content are excluded. At 20:00 the cutoff text is the same day's 08:00:00.
                DateTime dateTime = DateTime.Now.AddHours(-12);
                string sendTM = dateTime.ToString("yyyy-MM-dd HH:mm:ss");

                //状态变化有问题时可将订单时间这个条件去掉
                string sql = $"select * from t_saas_finish_order where ordercxt!='' and (orderstate in ('03','04') or ((orderstate='00' or orderstate='05' or orderstate='99') and ordertm>'{sendTM}'))";
                Log.Write(LogType.SQLLOG, "sql", sql);
                DataSet ds = SqliteAccessOrder.ExecuteDataSet(sql);
                DataTable dt = ds.Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    // An empty list, not null, when nothing qualifies.
                    return new List<FinishOrder>();
                }
                List<FinishOrder> result = new List<FinishOrder>();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    result.Add(new FinishOrder()
                    {
                        orderNo = dt.Rows[i]["orderno"].ToString(),
                        orderState = dt.Rows[i]["orderstate"].ToString(),
                        orderCxt = dt.Rows[i]["ordercxt"].ToString(),
                        orderTm = dt.Rows[i]["ordertm"].ToString(),
                        src = dt.Rows[i]["src"].ToString(),
                        ver = dt.Rows[i]["ver"].ToString(),
                        detailCxt = dt.Rows[i]["detailcxt"].ToString(),
                        res1 = dt.Rows[i]["res1"].ToString()
                    });
                }
                return result;
            }
        }
        /// <summary>
        /// 根据订单号查询订单
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="thirdOrderNo"></param>
        /// <returns></returns>
        public static FinishOrder GetFinishOrderWithDetailByNo(string orderNo, string thirdOrderNo)
        {
            string sql = "";
            // With both numbers the OR can match two rows; only the first row SQLite returns is
            // mapped, and only the listed states are considered.
            if (!string.IsNullOrEmpty(orderNo) && !string.IsNullOrEmpty(thirdOrderNo))
            {
                sql = $"select * from t_saas_finish_order where orderstate in ('03','04','05','88','99') and (orderno = '{EscapeSql(orderNo)}' or orderno = '{EscapeSql(thirdOrderNo)}')";
            }
            else if (!string.IsNullOrEmpty(orderNo))
            {
                sql = $"select * from t_saas_finish_order where orderstate in ('03','04','05','88','99') and orderno = '{EscapeSql(orderNo)}'";
            }
            else if (!string.IsNullOrEmpty(thirdOrderNo))
            {
                sql = $"select * from t_saas_finish_order where orderstate in ('03','04','05','88','99') and orderno = '{EscapeSql(thirdOrderNo)}'";
            }
            if (string.IsNullOrEmpty(sql))
            {
                return null;
            }
            Log.Write(LogType.SQLLOG, "sql", sql);
            DataSet ds = SqliteAccessOrder.ExecuteDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            // A matching row with empty content is treated as not found.
            if (string.IsNullOrEmpty(dt.Rows[0]["ordercxt"].ToString()))
            {
                return null;
            }
            return new FinishOrder()
            {
                orderNo = dt.Rows[0]["orderno"].ToString(),
                orderState = dt.Rows[0]["orderstate"].ToString(),
                orderCxt = dt.Rows[0]["ordercxt"].ToString(),
                orderTm = dt.Rows[0]["ordertm"].ToString(),
                src = dt.Rows[0]["src"].ToString(),
                ver = dt.Rows[0]["ver"].ToString(),
                detailCxt = dt.Rows[0]["detailcxt"].ToString(),
                res1 = dt.Rows[0]["res1"].ToString(),
                res2 = dt.Rows[0]["res2"].ToString()
            };
        }

        /// <summary>
        /// 根据订单号查询订单
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="thirdOrderNo"></param>
        /// <returns></returns>
        public static FinishOrder GetFinishOrderWithNoneOrderCxtByNo(string orderNo, string thirdOrderNo)
        {
            // Same number matching as GetFinishOrderWithDetailByNo but without the state filter or
            // the empty-content check; the returned object still carries ordercxt and leaves
            // synced unset.
            string sql = "";
            if (!string.IsNullOrEmpty(orderNo) && !string.IsNullOrEmpty(thirdOrderNo))
            {
                sql = $"select * from t_saas_finish_order where orderno = '{EscapeSql(orderNo)}' or orderno = '{EscapeSql(thirdOrderNo)}'";
            }
            else if (!string.IsNullOrEmpty(orderNo))
            {
                sql = $"select * from t_saas_finish_order where orderno = '{EscapeSql(orderNo)}'";
            }
            else if (!string.IsNullOrEmpty(thirdOrderNo))
            {
                sql = $"select * from t_saas_finish_order where orderno = '{EscapeSql(thirdOrderNo)}'";
            }
            if (string.IsNullOrEmpty(sql))
            {
                return null;
            }
            Log.Write(LogType.SQLLOG, "sql", sql);
            DataSet ds = SqliteAccessOrder.ExecuteDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                // Misses are logged as warnings together with the built SQL.
                Log.Write(LogType.Warning, "根据订单号未查询到KDS数据", sql);
                return null;
            }
            return new FinishOrder()
            {
                orderNo = dt.Rows[0]["orderno"].ToString(),
                orderState = dt.Rows[0]["orderstate"].ToString(),
                orderCxt = dt.Rows[0]["ordercxt"].ToString(),
                orderTm = dt.Rows[0]["ordertm"].ToString(),
                src = dt.Rows[0]["src"].ToString(),
                ver = dt.Rows[0]["ver"].ToString(),
                detailCxt = dt.Rows[0]["detailcxt"].ToString(),
                res1 = dt.Rows[0]["res1"].ToString(),
                res2 = dt.Rows[0]["res2"].ToString()
            };
        }
        /// <summary>
        /// 保存订单详情数据
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static string SetFinishOrderDetailCxt(FinishOrder finishOrder)
        {
            // Writes detail content and state to an existing row only; with no row under orderNo
            // the update matches nothing while UpdateState still runs from the object's content,
            // and ver and synced are left unchanged.
            string detailCxt = finishOrder.detailCxt;
            if (!string.IsNullOrWhiteSpace(detailCxt))
            {
                detailCxt = detailCxt.Replace("'", "''");
            }
            List<string> sqlList = new List<string>();
            sqlList.Add($"update t_saas_finish_order set detailcxt='{detailCxt}',orderstate='{EscapeSql(finishOrder.orderState)}' where orderNo='{EscapeSql(finishOrder.orderNo)}'");
            Log.Write(LogType.Info, "sql", sqlList[0]);
            UpdateState(finishOrder);
            foreach (string s in sqlList)
            {
                Log.Write(LogType.SQLLOG, "sql", s);
            }
            return SqliteAccessOrder.ExecuteNonQuery(sqlList).ToString();
        }

        /// <summary>
        /// 更新已处理订单表里对应的订单状态
        /// </summary>
        /// <param name="finishOrder"></param>
        private static void UpdateState(FinishOrder finishOrder)
        {
            // Empty content means nothing to derive, so the derived tables are left as they are.
            if (string.IsNullOrEmpty(finishOrder.orderCxt))
            {
                return;
            }
            JToken msg = JObject.Parse(finishOrder.orderCxt);
            // orderDisAmt, payAmt, finshTm and isMealOrder are required: a missing key throws
            // NullReferenceException and a non-integer amount throws FormatException, both
            // reaching the caller. refundAmt is optional but parsed strictly, whereas
            // balanceDisAmt and packagePriceDisAmt fall back to 0 on bad text.
            int orderDisAmt = int.Parse(msg["orderDisAmt"].ToString());
            int payAmt = int.Parse(msg["payAmt"].ToString());
            int refundAmt = 0;
            if (msg["refundAmt"] != null)
            {
                refundAmt = int.Parse(msg["refundAmt"].ToString());
            }
            string finshTm = msg["finshTm"].ToString();
            string isMealOrder = msg["isMealOrder"].ToString();
            int balanceDisAmt = 0;
            if (msg["balanceDisAmt"] != null)
            {
                int.TryParse(msg["balanceDisAmt"].ToString(), out balanceDisAmt);
            }
            int packagePriceDisAmt = 0;
            if (msg["packagePriceDisAmt"] != null)
            {
                int.TryParse(msg["packagePriceDisAmt"].ToString(), out packagePriceDisAmt);
            }

            // The order-list row is keyed by the content's orderNo, falling back to the storage
            // key, while the call-meal row below is keyed by finishOrder.orderNo; for src "2" rows
            // stored under a third-party number the two keys differ.
            string orderNo = GetJTokenStr(msg, "orderNo");
            if (string.IsNullOrEmpty(orderNo))
            {
                orderNo = finishOrder.orderNo;
            }

            string thirdOrderNo = GetJTokenStr(msg, "thirdOrderNo");
            // The table name falls back from tableTermName to tableName to termName, taking the
            // first non-empty value.
            string tableName = GetJTokenStr(msg, "tableTermName");
            if (string.IsNullOrEmpty(tableName))
            {
                tableName = GetJTokenStr(msg, "tableName");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                tableName = GetJTokenStr(msg, "termName");
            }
            string mealCode = GetJTokenStr(msg, "mealCode");

            // Member phone and name prefer the member* keys and fall back to the vip* keys.
            string vipPhone = GetJTokenStr(msg, "memberPhone");
            if (string.IsNullOrEmpty(vipPhone))
            {
                vipPhone = GetJTokenStr(msg, "vipPhone");
            }
            string vipName = GetJTokenStr(msg, "memberName");
            if (string.IsNullOrEmpty(vipName))
            {
                vipName = GetJTokenStr(msg, "vipName");
            }
            // Goods names are wrapped in commas, e.g. items "Tea" and "Cake" give ",Tea,Cake,", so
            // GetOrderNoList can match a whole name by searching for ",Tea,"; unnamed items are
            // skipped and no names leaves an empty string.
            string goodsName = "";
            if (msg["detailList"] != null)
            {
                List<string> gns = new List<string>();
                foreach (JToken jt in msg["detailList"])
                {
                    if (jt["goodsName"] != null)
                    {
                        string tmp = jt["goodsName"].ToString();
                        if (!string.IsNullOrEmpty(tmp))
                        {
                            gns.Add(tmp);
                        }
                    }
                }
                if (gns.Count > 0)
                {
                    goodsName = "," + string.Join(",", gns) + ",";
                }
            }

            List<string> sqlList = new List<string>();
            List<SQLite.SQLiteParameter[]> parameters = new List<SQLite.SQLiteParameter[]>();
            // An existing call-meal record gets new state, content and amounts but keeps crtm,
            // mealstate and count, so pickup progress survives later writes; a new record starts
            // with mealstate "0" and crtm taken from orderTm.
            if (HasCallMealRecordByOrderNo(finishOrder.orderNo))
            {
                sqlList.Add("update t_saas_call_meal_record set orderstate=@orderstate,ordercxt=@ordercxt,orderAmt=@orderAmt,payamt=@payamt,finshTm=@finshTm,isMealOrder=@isMealOrder,balanceDisAmt=@balanceDisAmt,refundAmt=@refundAmt,packagePriceDisAmt=@packagePriceDisAmt where orderNo=@orderNo");
                parameters.Add(new SQLite.SQLiteParameter[] {
                    new SQLite.SQLiteParameter("@orderstate",finishOrder.orderState),
                    new SQLite.SQLiteParameter("@ordercxt",finishOrder.orderCxt),
                    new SQLite.SQLiteParameter("@orderAmt", orderDisAmt),
                    new SQLite.SQLiteParameter("@payamt", payAmt),
                    new SQLite.SQLiteParameter("@finshTm", finshTm),
                    new SQLite.SQLiteParameter("@isMealOrder", isMealOrder),
                    new SQLite.SQLiteParameter("@balanceDisAmt", balanceDisAmt),
                    new SQLite.SQLiteParameter("@refundAmt", refundAmt),
                    new SQLite.SQLiteParameter("@packagePriceDisAmt", packagePriceDisAmt),
                    new SQLite.SQLiteParameter("@orderNo",finishOrder.orderNo)});
            }
            else
            {
                sqlList.Add("insert into t_saas_call_meal_record(orderno,orderstate,ordercxt,crtm,count,mealstate,orderAmt,balanceDisAmt,payamt,refundAmt,finshTm,isMealOrder,packagePriceDisAmt) values(@orderno,@orderstate,@ordercxt,@crtm,@count,@mealstate,@orderAmt,@balanceDisAmt,@payamt,@refundAmt,@finshTm,@isMealOrder,@packagePriceDisAmt)");
                parameters.Add(new SQLite.SQLiteParameter[] {
                    new SQLite.SQLiteParameter("@orderno",finishOrder.orderNo),
                    new SQLite.SQLiteParameter("@orderstate",finishOrder.orderState),
                    new SQLite.SQLiteParameter("@ordercxt",finishOrder.orderCxt),
                    new SQLite.SQLiteParameter("@crtm",finishOrder.orderTm),
                    new SQLite.SQLiteParameter("@count",DbType.AnsiString),
                    new SQLite.SQLiteParameter("@mealstate","0"),
                    new SQLite.SQLiteParameter("@orderAmt", orderDisAmt),
                    new SQLite.SQLiteParameter("@balanceDisAmt", balanceDisAmt),
                    new SQLite.SQLiteParameter("@payamt", payAmt),
                    new SQLite.SQLiteParameter("@refundAmt", refundAmt),
                    new SQLite.SQLiteParameter("@finshTm", finshTm),
                    new SQLite.SQLiteParameter("@isMealOrder", isMealOrder),
                    new SQLite.SQLiteParameter("@packagePriceDisAmt", packagePriceDisAmt)});
            }
            // Same upsert for t_order_list; on update the crtm set by the first insert is kept.
            if (HasOrderListByOrderNo(orderNo))
            {
                sqlList.Add("update t_order_list set orderstate=@ol_orderstate,thirdOrderNo=@thirdOrderNo,tableName=@tableName,mealCode=@mealCode,vipPhone=@vipPhone,vipName=@vipName,goodsName=@goodsName where orderNo=@ol_orderNo");
                parameters.Add(new SQLite.SQLiteParameter[] {
                    new SQLite.SQLiteParameter("@ol_orderstate",finishOrder.orderState),
                    new SQLite.SQLiteParameter("@thirdOrderNo",thirdOrderNo),
                    new SQLite.SQLiteParameter("@tableName",tableName),
                    new SQLite.SQLiteParameter("@mealCode",mealCode),
                    new SQLite.SQLiteParameter("@vipPhone",vipPhone),
                    new SQLite.SQLiteParameter("@vipName",vipName),
                    new SQLite.SQLiteParameter("@goodsName",goodsName),
                    new SQLite.SQLiteParameter("@ol_orderNo",orderNo)});
            }
            else
            {
                sqlList.Add("insert into t_order_list(orderNo,thirdOrderNo,tableName,mealCode,vipPhone,vipName,crtm,orderstate,goodsName) values(@ol2_orderNo,@ol2_thirdOrderNo,@ol2_tableName,@ol2_mealCode,@ol2_vipPhone,@ol2_vipName,@ol2_crtm,@ol2_orderstate,@ol2_goodsName)");
                parameters.Add(new SQLite.SQLiteParameter[] {
                    new SQLite.SQLiteParameter("@ol2_orderNo",orderNo),
                    new SQLite.SQLiteParameter("@ol2_thirdOrderNo",thirdOrderNo),
                    new SQLite.SQLiteParameter("@ol2_tableName",tableName),
                    new SQLite.SQLiteParameter("@ol2_mealCode",mealCode),
                    new SQLite.SQLiteParameter("@ol2_vipPhone",vipPhone),
                    new SQLite.SQLiteParameter("@ol2_vipName",vipName),
                    new SQLite.SQLiteParameter("@ol2_crtm",finishOrder.orderTm),
                    new SQLite.SQLiteParameter("@ol2_orderstate",finishOrder.orderState),
                    new SQLite.SQLiteParameter("@ol2_goodsName",goodsName)});
            }
            if (sqlList.Count > 0)
            {
                // Both statements run in one call with their parameter arrays aligned by index.
                SqliteAccessOrder.ExecuteNonQuery(sqlList, parameters);
            }
        }
        /// <summary>
        /// 获取关键字所对应的分词值，并进行错误处理
        /// </summary>
        /// <param name="jToken">分词的json对象</param>
        /// <param name="key">关键字</param>
        /// <returns></returns>
        private static string GetJTokenStr(JToken jToken, string key)
        {
            // Missing keys give an empty string rather than null, so the callers' IsNullOrEmpty
            // fallbacks work; present values have single quotes doubled.
            if (jToken[key] == null)
            {
                return "";
            }
            return jToken[key].ToString().Replace("'", "''");
        }
        /// <summary>
        /// 转义SQL字符串值中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // For example "it's" becomes "it''s", which SQLite reads back as "it's" inside a
            // quoted literal; null passes through and is interpolated as empty text.
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// 保存订单数据
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static string SetFinishOrderRes1(FinishOrder finishOrder)
        {
            // Same pattern as SetFinishOrderDetailCxt, for the res1 column: existing row only, ver
            // and synced untouched.
            string res1 = finishOrder.res1;
            if (!string.IsNullOrWhiteSpace(res1))
            {
                res1 = res1.Replace("'", "''");
            }
            List<string> sqlList = new List<string>();
            sqlList.Add($"update t_saas_finish_order set res1='{res1}',orderstate='{EscapeSql(finishOrder.orderState)}' where orderNo='{EscapeSql(finishOrder.orderNo)}'");
            UpdateState(finishOrder);
            foreach (string s in sqlList)
            {
                Log.Write(LogType.SQLLOG, "sql", s);
            }
            return SqliteAccessOrder.ExecuteNonQuery(sqlList).ToString();
        }
        /// <summary>
        /// 保存res2
        /// </summary>
        /// <param name="finishOrder"></param>
        /// <returns></returns>
        public static string SetFinishOrderRes2(FinishOrder finishOrder)
        {
            // Same pattern again, for the res2 column.
            string res2 = finishOrder.res2;
            if (!string.IsNullOrWhiteSpace(res2))
            {
                res2 = res2.Replace("'", "''");
            }
            List<string> sqlList = new List<string>();
            sqlList.Add($"update t_saas_finish_order set res2='{res2}',orderstate='{EscapeSql(finishOrder.orderState)}' where orderNo='{EscapeSql(finishOrder.orderNo)}'");
            UpdateState(finishOrder);
            foreach (string s in sqlList)
            {
                Log.Write(LogType.SQLLOG, "sql", s);
            }
            return SqliteAccessOrder.ExecuteNonQuery(sqlList).ToString();
        }
        /// <summary>
        /// 保存订单数据
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public static string SetFinishOrderState(FinishOrder finishOrder)
        {
            // Changes only orderstate on the finish-order row, then refreshes the derived tables
            // from the content already held on the object.
            string sql = $"update t_saas_finish_order set orderstate='{EscapeSql(finishOrder.orderState)}' where orderNo='{EscapeSql(finishOrder.orderNo)}'";
            UpdateState(finishOrder);
            Log.Write(LogType.SQLLOG, "sql", sql);
            return SqliteAccessOrder.ExecuteNonQuery(sql).ToString();
        }
        /// <summary>
        /// 查询res1中包含sendThirdDetailNo的订单的res1
        /// </summary>
        /// <param name="sendThirdDetailNo"></param>
        public static string GetFinishOrderRes1LikeSendThirdDetailNo(string sendThirdDetailNo)
        {
            // Substring match on res1, limited to rows whose ordertm is within the last two days;
            // % or _ in the input act as LIKE wildcards. ExecuteScalar yields the first row's
            // res1, and no match gives "".
            string sql = $"select res1 from t_saas_finish_order where  res1 like '%{EscapeSql(sendThirdDetailNo)}%' and ordertm>'{DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss")}'";
            Log.Write(LogType.SQLLOG, "sql", sql);
            object ds = SqliteAccessOrder.ExecuteScalar(sql);
            if (ds != null)
            {
                return ds.ToString();
            }
            return "";
        }
        /// <summary>
        /// 获取叫餐单的订单
        /// </summary>
        /// <param name="appSn"></param>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public static KDSOrder GetKDSOrderByNo(string appSn, string orderNo)
        {
            // Kitchen orders are keyed by appsn plus order number; only the first row's kdscxt
            // JSON is deserialized.
            string sql = $"select * from t_saas_kdsorder where appsn='{EscapeSql(appSn)}' and orderno='{EscapeSql(orderNo)}'";
            Log.Write(LogType.SQLLOG, "sql", sql);
            DataSet ds = SqliteAccessOrder.ExecuteDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return JsonConvert.DeserializeObject<KDSOrder>(dt.Rows[0]["kdscxt"].ToString());
        }

        /// <summary>
        /// 保存厨房单订单
        /// </summary>
        /// <param name="appSn"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public static string SaveKDSOrder(string appSn, KDSOrder order)
        {
            // The key is thirdOrderNo when present, otherwise orderNo, so GetKDSOrderByNo must be
            // called with this same key to find the row.
            string orderNo = !string.IsNullOrEmpty(order.thirdOrderNo) ? order.thirdOrderNo : order.orderNo.ToString();
            string kdscxt = JsonConvert.SerializeObject(order);
            if (!string.IsNullOrWhiteSpace(kdscxt))
            {
                kdscxt = kdscxt.Replace("'", "''");
            }
            string sql = $"update t_saas_kdsorder set kdscxt='{kdscxt}' where appsn='{EscapeSql(appSn)}' and orderno='{EscapeSql(orderNo)}'";
            // The update is prepared first and replaced by an insert when no row exists for the
            // key; ordertm is written only on insert.
            if (GetKDSOrderByNo(appSn, orderNo) == null)
            {
                sql = $"insert into t_saas_kdsorder(appsn,orderno,kdscxt,ordertm) values('{EscapeSql(appSn)}','{EscapeSql(orderNo)}','{kdscxt}','{EscapeSql(Convert.ToString(order.crtTm))}')";
            }
            Log.Write(LogType.SQLLOG, "sql", sql);
            return SqliteAccessOrder.ExecuteNonQuery(sql).ToString();
        }

        #endregion

        #region 商品相关
        /// <summary>
        /// 打印份数缓存
        /// key:kitchenPrint_{appsn}
        /// value:打印份数
        /// </summary>
        public static ConcurrentDictionary<string, int> printCountCache = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// 获取打印份数设置，读取后缓存在内存中，清除缓存后重新读取
        /// </summary>
        /// <returns></returns>
        public static int GetPrintCount(string appsn)
        {
            // An empty appsn returns the default of 1 without touching the cache.
            if (string.IsNullOrEmpty(appsn))
            {
                return 1;
            }
            string key = "kitchenPrint_" + appsn;
            int printCount;
            // printCountCache holds one value per "kitchenPrint_" plus appsn key; a hit skips the
            // settings read entirely.
            if (printCountCache.TryGetValue(key, out printCount))
            {
                return printCount;
            }
            int result = 1;
            //附屏需要的打印份数配置在缓存中
            string kitchenPrint_cache = CommCacheData.getItem(key);
            if (!string.IsNullOrEmpty(kitchenPrint_cache))
            {
                KdsPrintSettingDto kitchenPrint = JsonConvert.DeserializeObject<KdsPrintSettingDto>(kitchenPrint_cache);
                // Values of zero or below become 1, e.g. _printCount 0 gives 1 and 3 gives 3.
                result = kitchenPrint._printCount > 0 ? kitchenPrint._printCount : 1;
            }
            // The result is cached even when no setting exists, so a setting saved later is not
            // seen until ClearPrintCountCache removes the key.
            printCountCache[key] = result;
            return result;
        }

        /// <summary>
        /// 清除打印份数缓存
        /// </summary>
        /// <param name="appsn"></param>
        public static void ClearPrintCountCache(string appsn)
        {
            // Removing a missing key has no effect; the next GetPrintCount reloads from the
            // settings.
            string key = "kitchenPrint_" + appsn;
            int printCount;
            printCountCache.TryRemove(key, out printCount);
        }

        /// <summary>
        /// Replaced as a whole on each reload and not modified after publication, and volatile, so
        /// a reader that copied the reference keeps a complete, unchanging map.
        /// </summary>
        private static volatile Dictionary<long, KdsGoodsInfo> kdsGoodsLst = new Dictionary<long, KdsGoodsInfo>();
        /// <summary>
        /// Starts at class initialisation time; the first call still loads because the map is
        /// empty.
        /// </summary>
        private static DateTime lastLoadTm = DateTime.Now; // 避免无效的刷新
        /// <summary>
        /// Set from the "tempGoodsId" setting on each reload and compared by IsTempGoods.
        /// </summary>
        private static string tempGoodsId = string.Empty;   // 临时商品ID

        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <returns></returns>
        public static List<KdsGoodsInfo> GetAllKdsGoods(bool refresh = false)
        {

            Dictionary<long, KdsGoodsInfo> dic = kdsGoodsLst;
            // Reloads when forced, when the map is empty, or when more than 120 seconds have
            // passed since the last load attempt.
            if (refresh || dic.Count == 0 || (DateTime.Now.Subtract(lastLoadTm).TotalSeconds > 120))
            {
                DateTime start = DateTime.Now;
                DataTable goodsDb = CommCacheData.GetAllGoods();
                // If the goods query yields nothing the old map is kept, yet lastLoadTm still
                // advances, so a non-empty old map is not retried for another 120 seconds while an
                // empty one retries on the next call.
                if (goodsDb != null && goodsDb.Rows.Count > 0)
                {
                    Dictionary<long, KdsGoodsInfo> dicNew = new Dictionary<long, KdsGoodsInfo>();
                    for (int i = 0; i < goodsDb.Rows.Count; i++)
                    {
                        KdsGoodsInfo goods = JsonConvert.DeserializeObject<KdsGoodsInfo>(goodsDb.Rows[i]["v"].ToString());
                        // Rows that deserialize to null are skipped, and duplicate goodsId values
                        // keep the first row.
                        if (goods != null && !dicNew.ContainsKey(goods.goodsId))
                        {
                            // weighGoods mirrors the boolean as "1" or "0".
                            goods.weighGoods = goods.isWeighGoods ? "1" : "0";
                            dicNew.Add(goods.goodsId, goods);
                        }
                    }
                    kdsGoodsLst = dicNew;
                    dic = dicNew;
                }
                tempGoodsId = CommCacheData.getItem("tempGoodsId");
                DateTime end = DateTime.Now;
                Log.Write(LogType.Info, "加载KDS商品列表", string.Format("商品数量：{0},加载耗时{1}ms", goodsDb?.Rows?.Count, end.Subtract(start).TotalMilliseconds));
                lastLoadTm = DateTime.Now;
            }

            // The list is new, but its items are the same instances held in the map.
            return dic.Values.ToList(); // 复制，避免源数据被修改
        }

        /// <summary>
        /// 根据id查询商品数据
        /// </summary>
        /// <param name="goodsId"></param>
        /// <returns></returns>
        public static KdsGoodsInfo GetKdsGoodsInfoById(long goodsId)
        {
            // Triggers the timed reload, then reads the field again, which may already hold the
            // freshly loaded map.
            GetAllKdsGoods();
            KdsGoodsInfo kdsGoods;
            if (!kdsGoodsLst.TryGetValue(goodsId, out kdsGoods))
            {
                // Unknown ids return a placeholder with empty strings and an empty stall list
                // instead of null; it is not added to the map.
                kdsGoods = new KdsGoodsInfo()
                {
                    goodsId = goodsId,
                    goodsNameEn = "",
                    goodsNameFullEn = "",
                    typeId = "",
                    stallsList = new List<string>()
                };
            }
            return kdsGoods;
        }

        /// <summary>
        /// 是否为临时商品
        /// </summary>
        /// <param name="goodsId"></param>
        /// <returns></returns>
        public static string IsTempGoods(long goodsId)
        {
            // Compares with the id loaded at the last reload; before any reload tempGoodsId is
            // empty and every id gives "0".
            if (tempGoodsId == goodsId.ToString())
                return "1";

            return "0";
        }

        #endregion

        #region 取餐相关
        /// <summary>
        /// 获取叫餐列表
        /// </summary>
        /// <param name="tab"></param>
        /// <param name="beginTime"></param>
        /// <param name="sortType"></param>
        /// <returns></returns>
        public static List<CallMealRecord> GetCallMealRecord(string tab, string beginTime, string sortType)
        {
            // When callMealDataSource is "1", records are filtered to the current terminal, whose
            // id is read once from the cached login and kept in currentEvmemexId.
            bool par3rdMeal = CommCacheData.getItem("callMealDataSource") == "1";
            if (string.IsNullOrEmpty(currentEvmemexId) && par3rdMeal)
            {
                currentEvmemexId = Newtonsoft.Json.JsonConvert.DeserializeObject<LoginInfo>(CommCacheData.getItem("cache_login")).termId;
            }
            // Records in states 03, 04 and 05 must have crtm at or after beginTime, compared as
            // text; state 99 records are kept at any age as long as payamt differs from refundAmt.
            string sql = "select * from t_saas_call_meal_record where ((orderstate in ('03','04','05') and crtm >= '" + EscapeSql(beginTime) + "') or (orderstate = '99' and payamt != refundAmt))";
            if (tab == "0")// 0未取，1已取
            {
                sql += " and mealstate <> '2'";
            }

            // Any sortType other than "0" gives ascending order.
            string orderBy = sortType == "0" ? "desc" : "asc"; // 0 降序, 1升序
            sql += $" order by crtm {orderBy} ";

            Log.Write(LogType.SQLLOG, "sql", sql);
            DataSet ds = SqliteAccessOrder.ExecuteDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                return new List<CallMealRecord>();
            }
            List<CallMealRecord> results = new List<CallMealRecord>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                results.Add(new CallMealRecord()
                {
                    orderNo = dt.Rows[i]["orderno"].ToString(),
                    orderState = dt.Rows[i]["orderstate"].ToString(),
                    orderCxt = dt.Rows[i]["ordercxt"].ToString(),
                    crtm = dt.Rows[i]["crtm"].ToString(),
                    id = (dt.Rows[i]["id"] == DBNull.Value ? 0 : Convert.ToInt64(dt.Rows[i]["id"])),
                    mealstate = dt.Rows[i]["mealstate"].ToString(),
                    count = (dt.Rows[i]["count"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["count"]))
                });
            }

            // Matches the compact JSON text "tmEvmemexId":"<id>" inside the raw content. Content
            // serialized with spaces around the colon would not match.
            if (par3rdMeal)
            {
                string evmemexId = currentEvmemexId;
                string key = $"\"tmEvmemexId\":\"{evmemexId}\"";
                // The text filter runs in memory after the query, on the full content of each
                // record.
                results = results.Where(r => r.orderCxt.Contains(key)).ToList();

            }

            return results;
        }

        /// <summary>
        /// Filled on first use by GetCallMealRecord and not reloaded afterwards within this class.
        /// </summary>
        private static string currentEvmemexId = string.Empty;
        /// <summary>
        /// 已取
        /// </summary>
        /// <param name="orderNo"></param>
        public static void pickMeal(string orderNo)
        {
            // The 1=1 lets the order filter be appended; with an empty orderNo no filter is added
            // and every call-meal record is marked "2".
            string sql = "update t_saas_call_meal_record set mealstate='2' where 1=1";
            SQLite.SQLiteParameter[] Parameters = null;
            if (!string.IsNullOrEmpty(orderNo))
            {
                sql += " and orderNo=@orderNo";
                Parameters = new SQLite.SQLiteParameter[]{
                    new SQLite.SQLiteParameter("@orderNo",orderNo)};
            }
            Log.Write(LogType.SQLLOG, "sql", sql);
            SqliteAccessOrder.ExecuteNonQuery(sql, Parameters);
        }

        /// <summary>
        /// 叫号
        /// </summary>
        /// <param name="orderNo"></param>
        public static void callMeal(string orderNo)
        {
            // An unknown order number changes nothing.
            CallMealRecord callMealRecord = GetRecord(orderNo);
            if (callMealRecord != null)
            {
                string sql;
                //已取餐需保留状态
                if (callMealRecord.mealstate == "2")
                {
                    // count uses IFNULL, so a record with no count reaches 1 on its first call.
                    sql = "update t_saas_call_meal_record set count = IFNULL(count,0) + 1 where orderNo=@orderNo";
                }
                else
                {
                    // Other records move to mealstate "1" on each call while count keeps growing.
                    sql = "update t_saas_call_meal_record set count = IFNULL(count,0) + 1,mealstate = '1' where orderNo=@orderNo";
                }

                Log.Write(LogType.SQLLOG, "sql", sql);
                SqliteAccessOrder.ExecuteNonQuery(sql,
                    new SQLite.SQLiteParameter("@orderNo", orderNo));
            }
        }
        /// <summary>
        /// 根据条码获取订单
        /// </summary>
        /// <param name="barCode"></param>
        /// <returns></returns>
        public static CallMealRecord getCallMealByBarCode(string barCode)
        {
            // Substring match on either the number or the raw content, so a short code can match
            // several records; only the first row returned is mapped.
            string sql = $"select * from t_saas_call_meal_record where orderno like '%{EscapeSql(barCode)}%' or ordercxt like '%{EscapeSql(barCode)}%'";
            Log.Write(LogType.SQLLOG, "sql", sql);
            DataSet ds = SqliteAccessOrder.ExecuteDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow dr = dt.Rows[0];
            return new CallMealRecord()
            {
                orderNo = dr["orderno"].ToString(),
                orderState = dr["orderstate"].ToString(),
                orderCxt = dr["ordercxt"].ToString(),
                crtm = dr["crtm"].ToString(),
                id = (dr["id"] == DBNull.Value ? 0 : Convert.ToInt64(dr["id"])),
                mealstate = dr["mealstate"].ToString(),
                count = (dr["count"] == DBNull.Value ? 0 : Convert.ToInt32(dr["count"]))
            };
        }
        /// <summary>
        /// 根据订单号获取叫餐记录
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public static CallMealRecord GetRecord(string orderNo)
        {
            // Exact match; the returned record leaves orderCxt unset because only the number,
            // state, time and counters are mapped.
            string sql = $"select * from t_saas_call_meal_record where orderno = '{EscapeSql(orderNo)}'";
            Log.Write(LogType.SQLLOG, "sql", sql);
            DataSet ds = SqliteAccessOrder.ExecuteDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow dr = dt.Rows[0];
            return new CallMealRecord()
            {
                orderNo = dr["orderno"].ToString(),
                orderState = dr["orderstate"].ToString(),
                crtm = dr["crtm"].ToString(),
                id = (dr["id"] == DBNull.Value ? 0 : Convert.ToInt64(dr["id"])),
                mealstate = dr["mealstate"].ToString(),
                count = (dr["count"] == DBNull.Value ? 0 : Convert.ToInt32(dr["count"]))
            };
        }

        #endregion

        #region 初始化

        /// <summary>
        /// 清除数据
        /// </summary>
        internal static void ClearData()
        {
            // Keeps roughly the newest 500 rowids: with a maximum rowid of 1200, rows below 700
            // are deleted and at most 501 remain; the next line does the same for call-meal
            // records.
            SqliteAccessOrder.ExecuteNonQuery("DELETE FROM t_saas_finish_order WHERE rowid< ((SELECT max(rowid) FROM t_saas_finish_order ORDER BY ordertm desc)-500) ");
            SqliteAccessOrder.ExecuteNonQuery("DELETE FROM t_saas_call_meal_record WHERE rowid< ((SELECT max(rowid) FROM t_saas_call_meal_record ORDER BY crtm desc)-500) ");
        }

        #endregion
        /// <summary>
        /// 获取订单详情
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        internal static string getOrderCtx(string orderNo)
        {
            // Numbers starting with "T" lose their first two characters and are matched anywhere
            // inside orderno, e.g. "TA123" searches for "123"; other numbers need an exact match.
            // A null orderNo throws, and no match gives "".
            if (orderNo.StartsWith("T"))
            {
                orderNo = orderNo.Substring(2);
                object ds = SqliteAccessOrder.ExecuteScalar($"select ordercxt from t_saas_finish_order where orderno like '%{EscapeSql(orderNo)}%'");
                if (ds != null)
                {
                    return ds.ToString();
                }
                return "";
            }
            else
            {
                object ds = SqliteAccessOrder.ExecuteScalar($"select ordercxt from t_saas_finish_order where orderno = '{EscapeSql(orderNo)}'");
                if (ds != null)
                {
                    return ds.ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// 根据关键字获取订单号集合（叫号记录）
        /// mealCode 取餐码
        /// vipPhone 会员手机号
        /// vipName 会员姓名
        /// tableName 台位（0D、0购物袋）
        /// </summary>
        /// <param name="searchKey">搜索关键字</param>
        /// <returns>订单号列表</returns>
        public static List<string> GetOrderNoList(string searchKey)
        {
            List<string> orderNoList = new List<string>();
            if (string.IsNullOrWhiteSpace(searchKey))
            {
                return orderNoList;
            }
            // All comparisons are exact except the last four phone digits and the comma-delimited
            // goods name, e.g. "1234" matches a phone ending in 1234 and "Tea" matches
            // ",Tea,Cake," but not ",Green Tea,"; at most 10 numbers come back, newest crtm first.
            string trimmedKey = searchKey.Trim();
            // 查询：1.精确匹配 2.手机号后4位匹配 3.商品名匹配
            string sql = $@"SELECT orderNo FROM t_order_list
WHERE mealCode = @key OR vipPhone = @key OR substr(vipPhone, -4) = @key OR vipName = @key OR tableName = @key OR goodsName like '%' || ',' || @key || ',' || '%'
ORDER BY crtm DESC LIMIT 10";

            Log.Write(LogType.SQLLOG, "sql", sql);
            DataSet ds = SqliteAccessOrder.ExecuteDataSet(sql,
                new SQLite.SQLiteParameter("@key", trimmedKey));
            // A missing DataSet, no tables or no rows all give the empty list.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return orderNoList;
            }
            DataTable dt = ds.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                orderNoList.Add(dt.Rows[i]["orderNo"].ToString());
            }
            return orderNoList;
        }
    }
}
