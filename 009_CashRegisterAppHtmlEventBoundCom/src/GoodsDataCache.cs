/*
 * Keeps the register's product catalogue in memory as Goods objects built from per-product JSON
 * strings, backed by the key/value table t_saas_goods, whose key is the product id and whose value
 * is that JSON. LocalGoodsInit fills the lists from the table. Set, SetGoodsCount and the image
 * worker change items in memory and hand the new JSON to setItemGoods, which queues SQL that a
 * background pool thread flushes every five seconds; SaveToDB instead rewrites the whole table in
 * one pass. Products of special type "08" are held in a separate collision list and move between
 * the two lists as their type changes. Most query methods filter the main list with LINQ and with
 * plain substring checks on the stored JSON text, so they depend on that text being compact.
 * Derived id lists and category lists go to t_saas_cache, and per-language names are held in
 * lookup maps loaded from a second store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.HtmlMqttNotify.Components.TransData;
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class GoodsDataCache
    {
        #region 操作缓存商品

        /// <summary>
        /// Set to true by LocalGoodsInit before it reads the table, so later calls return at once;
        /// Clear resets it so the next LocalGoodsInit reloads. The image worker queues a changed
        /// picture URL for storage only while it is true.
        /// </summary>
        static bool Inited = false;
        /// <summary>
        /// Page count of the last paged query (GetGoodsByType or GetGoodsByQueryByPage), returned
        /// by GetLastPageCount; each new query overwrites it.
        /// </summary>
        static int LastPageCount = 0;
        /// <summary>
        /// Number of items that passed every filter in the last GetGoodsByType call, counted before
        /// paging.
        /// </summary>
        static int LastAllGoodsLength = 0;
        /// <summary>
        /// Total match count of the last GetGoodsByQuery or GetGoodsByQueryByPage call, taken
        /// before the 50-item cap or paging is applied.
        /// </summary>
        static int LastQueryCount = 0;
        /// <summary>
        /// Product ids marked through SetGoodsShowFlag and persisted under "filterGoodsIds".
        /// Queries called with filter=true are limited to these ids, but only when the list is
        /// non-empty and at least one of its ids is still in GoodsLst; otherwise they fall back to
        /// the whole list.
        /// </summary>
        static List<long> FilterGoodsIds = new List<long>();
        /// <summary>
        /// Marks that the background flush loop in setItemGoods has been queued; the loop has no
        /// exit condition.
        /// </summary>
        static bool cacheItemThreadInited = false;
        /// <summary>
        /// Lock shared by setItemGoods, deleteItem, clearItem and the flush loop around
        /// cacheItemSqls and goodsIds.
        /// </summary>
        static object cacheItemLocker = new object();
        /// <summary>
        /// Pending SQL statements for t_saas_goods, appended by setItemGoods and drained as one
        /// batch by the flush loop every five seconds.
        /// </summary>
        static List<string> cacheItemSqls = new List<string>();
        /// <summary>
        /// Keys known to have a row in t_saas_goods, so setItemGoods can queue an update without
        /// first querying the table. SaveToDB rebuilds it; clearItem and deleteItem shrink it.
        /// </summary>
        static List<string> goodsIds = new List<string>();
        /// <summary>
        /// Main product list that the queries read. Its order comes from Sort and from the order
        /// items were appended, and most queries return items in that order.
        /// </summary>
        static List<Goods> GoodsLst = new List<Goods>();
        /// <summary>
        /// /查询商品分类信息
        /// </summary>
        static List<GoodsTypeDto> goodsTypeInfos = new List<GoodsTypeDto>();
        /// <summary>
        /// Staging list filled by Add(true, ...); SaveTemp replaces GoodsLst with a copy of it and
        /// empties it.
        /// </summary>
        static List<Goods> GoodsLst_Temp = new List<Goods>();
        /// <summary>
        /// Products whose specialGoodsType is "08". They are kept out of GoodsLst and returned only
        /// by GetCollisionGoods, so the normal listing and search methods do not see them.
        /// </summary>
        static List<Goods> GoodsLst_Collision = new List<Goods>();
        /// <summary>
        /// Id cached from the CommCacheData key "tempGoodsId"; tempGoodsInited records that the
        /// first read has happened, so later reads skip the store.
        /// </summary>
        static string tempGoodsId = string.Empty;
        static bool tempGoodsInited = false;

        /// <summary>
        /// Same lazy cache as tempGoodsId, for the key "serviceGoodsId".
        /// </summary>
        static string serviceGoodsId = string.Empty;
        static bool serviceGoodsInited = false;
        /// <summary>
        /// Writes one key/value row at once, inserting when no row has the key and updating
        /// otherwise, and returns the affected row count as text. It goes around the pending queue
        /// and does not touch goodsIds.
        /// </summary>
        public static string setItem(string key, string value)
        {
            // Single quotes are doubled because key and value are placed inside quoted SQL
            // literals; O'Neil becomes O''Neil.
            key = key == null ? null : key.Replace("'", "''");
            object objVal = SqliteAccess.ExecuteScalar(string.Format("select k from t_saas_goods where k = '{0}'", key));
            if (!string.IsNullOrWhiteSpace(value))
            {
                value = value.Replace("'", "''");
            }
            if (objVal == null || string.IsNullOrEmpty(objVal.ToString()))
            {
                return SqliteAccess.ExecuteNonQuery(string.Format("insert into t_saas_goods(k,v) values('{0}','{1}')", key, value)).ToString();
            }
            else
            {
                return SqliteAccess.ExecuteNonQuery(string.Format("update t_saas_goods set v='{1}' where k='{0}'", key, value)).ToString();
            }
        }

        /// <summary>
        /// Returns the stored value for the key, or an empty string when no row has it.
        /// </summary>
        public static string getItem(string key)
        {
            key = key == null ? null : key.Replace("'", "''");
            object val = SqliteAccess.ExecuteScalar(string.Format("select v from t_saas_goods where k = '{0}'", key));
            return val == null ? "" : val.ToString();
        }
        /// <summary>
        /// Row count of t_saas_goods as text, used only in log messages; "0" when the scalar comes
        /// back null.
        /// </summary>
        private static string getGoodsCount()
        {
            object val = SqliteAccess.ExecuteScalar("select count(0) from t_saas_goods");
            return val == null ? "0" : val.ToString();
        }
        /// <summary>
        /// Empties the product table, forgets every known key and blanks the "lastLangUpdTimeStr"
        /// entry in CommCacheData. The in-memory lists are not changed here; Clear empties GoodsLst
        /// before calling this.
        /// </summary>
        public static void clearItem()
        {
            SqliteAccess.ExecuteNonQuery("delete from t_saas_goods");
            lock (cacheItemLocker) goodsIds.Clear();
            CommCacheData.setItem("lastLangUpdTimeStr", "");
        }
        /// <summary>
        /// Deletes one product's row at once, outside the queue, and drops the key from goodsIds,
        /// so a later setItemGoods for it checks the table again before choosing insert or update.
        /// </summary>
        public static void deleteItem(string key)
        {
            key = key == null ? null : key.Replace("'", "''");
            SqliteAccess.ExecuteNonQuery(string.Format("delete from t_saas_goods where k = '{0}'", key));
            lock (cacheItemLocker) goodsIds.Remove(key);
            Log.Write(LogType.GoodsInfo, "商品删除", string.Format("delete from t_saas_goods where k = '{0}'", key));
        }
        /// <summary>
        /// Queues the SQL that stores one product's JSON and starts the flush loop on first use.
        /// Under the lock it picks an update when the key is in goodsIds or already in the table,
        /// and otherwise queues a delete followed by an insert. The caller returns before anything
        /// reaches the database, so a read of the table within about five seconds may still show
        /// the old value.
        /// </summary>
        private static void setItemGoods(string key, string value)
        {
            lock (cacheItemLocker)
            {
                string sql = "";
                //fix sql error
                if (!string.IsNullOrWhiteSpace(value))
                {
                    value = value.Replace("'", "''"); //转移
                }

                // A key already in goodsIds skips the table lookup.
                if (goodsIds.Contains(key))
                {
                    sql = string.Format("update t_saas_goods set v='{1}' where k='{0}'", key, value);
                }
                else
                {
                    // A key not yet in goodsIds is looked up in the table and added to goodsIds
                    // when a row exists. A key that needs an insert is not added, so each later
                    // call for it repeats this lookup until the insert has been flushed.
                    object objVal = SqliteAccess.ExecuteScalar(string.Format("select k from t_saas_goods where k = '{0}'", key));
                    if (objVal == null || string.IsNullOrEmpty(objVal.ToString()))
                    {
                        // Each insert is queued behind a delete of the same key. Deletes are not
                        // pruned from the queue, so all of them run, while filterInsertKey keeps
                        // only the last insert per key.
                        cacheItemSqls.Add(string.Format("delete from t_saas_goods where k ='{0}'", key));
                        sql = string.Format("insert into t_saas_goods(k,v) values('{0}','{1}')", key, value);
                    }
                    else
                    {
                        sql = string.Format("update t_saas_goods set v='{1}' where k='{0}'", key, value);
                        goodsIds.Add(key);
                    }
                }
                // Drops any earlier queued update for this key, matched by its tail ' where
                // k='<key>', so only the newest JSON is written. Deletes (written with k =') and
                // inserts do not end this way and stay queued.
                cacheItemSqls.RemoveAll(x => x.EndsWith("' where k='" + key + "'"));
                cacheItemSqls.Add(sql);
            }
            // Started by the first product write. The queued loop wakes every five seconds and
            // runs whatever statements built up since its last pass.
            if (!cacheItemThreadInited)
            {
                ThreadPool.QueueUserWorkItem(obj =>
                {
                    while (true)
                    {
                        // Statements are copied out and the shared list cleared while holding the
                        // lock, then run after the lock is released, so writers do not wait on the
                        // database call.
                        List<string> exec = new List<string>();
                        lock (cacheItemLocker)
                        {
                            if (cacheItemSqls.Count > 0)
                            {

                                exec.AddRange(cacheItemSqls);
                                cacheItemSqls.Clear();
                            }
                        }
                        ExecuteSql(exec);
                        Thread.Sleep(5000);
                    }
                });
                cacheItemThreadInited = true;
            }
        }
        /// <summary>
        /// Runs one drained batch: duplicate inserts are pruned, the whole list goes to
        /// SqliteAccess in one call, and the memory and table counts are logged. An empty batch
        /// does nothing.
        /// </summary>
        private static void ExecuteSql(List<string> sql)
        {
            if (sql.Count == 0) return;
            filterInsertKey(sql);
            SqliteAccess.ExecuteNonQuery(sql);
            Log.Write(LogType.GoodsInfo, "商品变更完成", "当前商品缓存总条数=[" + GoodsLst.Count.ToString() + "]，数据库总条数=[" + getGoodsCount() + "]");
        }
        /// <summary>
        /// Removes, in place, every insert except the last one for each key, and logs each
        /// statement it keeps; statements that are not inserts are logged by their last 20
        /// characters. Walking from the end makes the newest insert the first one seen and so the
        /// one kept.
        /// </summary>
        private static void filterInsertKey(List<string> sqls)
        {
            int prelen = "insert into t_saas_goods(k,v) values('".Length;
            List<string> keys = new List<string>();
            for (int i = sqls.Count - 1; i > -1; i--)
            {
                if (sqls[i].StartsWith("insert"))
                {
                    int b = sqls[i].IndexOf("','");
                    // The key lies between the fixed insert prefix and the first ',' sequence; for
                    // values('1024','{...}') the slice is 1024.
                    string key = sqls[i].Substring(prelen, b - prelen);
                    if (keys.Contains(key)) sqls.RemoveAt(i);
                    else
                    {
                        keys.Add(key);
                        Log.Write(LogType.GoodsInfo, "商品新增", sqls[i].Substring(0, 50) + " ...");
                    }
                }
                else Log.Write(LogType.GoodsInfo, "商品更新", " update t_saas_goods set ..." + sqls[i].Substring(sqls[i].Length - 20));
            }
        }
        /// <summary>
        /// Replaces the whole product table with the current GoodsLst. The first batch opens with a
        /// delete of every row, and statements are sent in batches of up to 500, so 1,200 products
        /// go out as calls of 500, 500 and 201 statements, the delete counting in the first.
        /// goodsIds is rebuilt to match. This writes directly and leaves the pending queue alone.
        /// </summary>
        public static void SaveToDB()
        {
            goodsIds.Clear();
            List<string> sqlLst = new List<string> { "delete from t_saas_goods" };
            for (int i = 0; i < GoodsLst.Count; i++)
            {
                string jsonVal = GoodsLst[i].info;
                if (!string.IsNullOrWhiteSpace(jsonVal))
                {
                    jsonVal = jsonVal.Replace("'", "''"); //转移
                }
                sqlLst.Add(string.Format("insert into t_saas_goods(k,v) values('{0}','{1}')", GoodsLst[i].goodsId.ToString(), jsonVal));
                goodsIds.Add(GoodsLst[i].goodsId.ToString());
                if (sqlLst.Count >= 500)
                {
                    SqliteAccess.ExecuteNonQuery(sqlLst);
                    sqlLst.Clear();
                }
            }
            if (sqlLst.Count > 0) SqliteAccess.ExecuteNonQuery(sqlLst);
            Log.Write(LogType.GoodsInfo, "商品保存成功", "当前商品缓存总条数=[" + GoodsLst.Count.ToString() + "]，数据库总条数=[" + getGoodsCount() + "]");
        }
        /// <summary>
        /// 加载本地数据库
        /// </summary>
        internal static void LocalGoodsInit()
        {
            // Runs once until Clear resets Inited. Each row's JSON goes through Add without the
            // temp flag, so type-"08" rows land in the collision list and the rest in GoodsLst. An
            // empty table returns before LoadFilter, so the show list is then not loaded.
            if (Inited) return;
            Inited = true;
            Log.Write(LogType.GoodsInfo, "商品初始化", "开始加载本地商品");
            DataTable dt = SqliteAccess.ExecuteDataSet("select * from t_saas_goods").Tables[0];
            if (null == dt || dt.Rows.Count == 0)
            {
                Log.Write(LogType.GoodsInfo, "商品初始化", "本地无数据");
                return;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string json = dt.Rows[i]["v"].ToString();
                Add(false, json);
            }
            Log.Write(LogType.GoodsInfo, "商品初始化", "商品加载完成，当前可用商品总数[" + dt.Rows.Count.ToString() + "]");
            LoadFilter();
        }
        /// <summary>
        /// Builds a Goods from the JSON, or from an already parsed GoodsInfo (info is then still
        /// stored as given), and files it by type. It does not look for an existing item with the
        /// same id in GoodsLst or the staging list; Set is the method that checks first.
        /// </summary>
        public static void Add(bool addTemp, string info, GoodsInfo goodsInfo = null)
        {
            var goodsinfo = goodsInfo == null ? Newtonsoft.Json.JsonConvert.DeserializeObject<GoodsInfo>(info) : goodsInfo;
            // typeId is a comma-separated list and the split array feeds category matching; a null
            // typeId throws here.
            var typeIds = goodsinfo.typeId.Split(',');
            // goodsType is 1 when confSpecGoods is "1", else 2 when parentGoodsId is positive and
            // differs from goodsId, else 0: goodsId 10 with parentGoodsId 5 gives 2, with
            // parentGoodsId 10 gives 0. sellOutSort is "1" only when overSold is "0" and
            // goodsCount is 0 or below. isFormulaGoods is true for any value other than "0", null
            // included. The two search names are lower-cased here.
            var goods = new Goods
            {
                goodsId = goodsinfo.goodsId,
                parentGoodsId = goodsinfo.parentGoodsId,
                goodsSn = goodsinfo.goodsSn,
                typeId = goodsinfo.typeId,
                typeIds = typeIds,
                barCode = goodsinfo.barCode,
                goodsName = goodsinfo.goodsName,
                discountPrice = goodsinfo.discountPrice,
                _FirstLetter = string.IsNullOrEmpty(goodsinfo.goodsNameEn) ? "" : goodsinfo.goodsNameEn.ToLower(),
                _Pinyin = string.IsNullOrEmpty(goodsinfo.goodsNameFullEn) ? "" : goodsinfo.goodsNameFullEn.ToLower(),
                isFormulaGoods = goodsinfo.isFormulaGoods == "0" ? false : true,
                isPkgGoods = goodsinfo.isPackageGoods == "1",
                goodsType = goodsinfo.confSpecGoods == "1" ? 1 : ((goodsinfo.parentGoodsId > 0 && goodsinfo.parentGoodsId != goodsinfo.goodsId) ? 2 : 0),
                isFirstOrder = goodsinfo.isFirstOrder,
                isSellOut = goodsinfo.isSellOut,
                sellState = goodsinfo.sellState,
                saleCopiesLimit = goodsinfo.saleCopiesLimit,
                hasFormula = goodsinfo.hasFormula,
                hasSplitFormula = goodsinfo.hasSplitFormula,
                specialGoodsType = goodsinfo.specialGoodsType,
                sellOutSort = goodsinfo.overSold == "0" && goodsinfo.goodsCount <= 0 ? "1" : "0",
                isSellGoods = goodsinfo.isSellGoods,
                barCodeList = goodsinfo.barCodeList,
                stockUnit = goodsinfo.stockUnit,
                relataStandardGoodsList = goodsinfo.relataStandardGoodsList == null ? new List<RelataGoodsInfo>() : goodsinfo.relataStandardGoodsList,
                relateGoodsId = goodsinfo.relateGoodsId,
                info = info
            };

            //碰撞商品
            if (goodsinfo.specialGoodsType == "08")
            {
                // A collision item replaces any earlier one with the same id and is taken out of
                // GoodsLst; addTemp is ignored on this path.
                GoodsLst_Collision.RemoveAll(e => e.goodsId == goodsinfo.goodsId);
                GoodsLst_Collision.Add(goods);
                //再检查查正常类
                GoodsLst.RemoveAll(e => e.goodsId == goodsinfo.goodsId);
            }
            else
            {
                // With addTemp the item goes only to the staging list and the collision list is
                // left alone; otherwise it is appended to GoodsLst and any collision entry with
                // the same id is dropped.
                if (addTemp) GoodsLst_Temp.Add(goods);
                else
                {
                    GoodsLst.Add(goods);
                    //检查碰撞类
                    GoodsLst_Collision.RemoveAll(e => e.goodsId == goodsinfo.goodsId);
                }
            }
        }
        /// <summary>
        /// 添加一个商品，若商品存在则直接更新
        /// </summary>
        /// <param name="info"></param>
        /// <returns>条boolean表示发生更改</returns>
        public static bool Set(string info, GoodsInfo goodsInfo = null)
        {
            // Updates the matching item in GoodsLst or, failing that, in the collision list, or
            // adds it when neither has it, then queues the stored JSON. It returns true only for a
            // new item or when the discount price or barcode differs; other field changes are
            // applied and stored but return false.
            bool hasChanged = false;
            var goodsinfo = goodsInfo == null ? Newtonsoft.Json.JsonConvert.DeserializeObject<GoodsInfo>(info) : goodsInfo;

            var typeIds = goodsinfo.typeId.Split(',');
            // Both lists are searched before any change, and only the first match in each is used.
            var goods = GoodsLst.Where(e => e.goodsId == goodsinfo.goodsId).ToList();
            var goodsCollision = GoodsLst_Collision.Where(e => e.goodsId == goodsinfo.goodsId).ToList();
            if (goods.Count > 0)
            {
                if (goods[0].discountPrice != goodsinfo.discountPrice || goods[0].barCode != goodsinfo.barCode)
                {
                    hasChanged = true;
                }
                // Category ids starting with 'P' are the promotion ids added by
                // SetGoodsPromotionTypes. They are kept here and appended after the new split
                // typeId, so a product with ["3","P12"] updated with typeId "4,5" ends with
                // ["4","5","P12"].
                List<string> standList = goods[0].typeIds.Where(e => e.Length > 0 && e[0] == 'P').ToList();
                goods[0].parentGoodsId = goodsinfo.parentGoodsId;
                goods[0].typeId = goodsinfo.typeId;
                goods[0].goodsSn = goodsinfo.goodsSn;
                goods[0].barCode = goodsinfo.barCode;
                goods[0].goodsName = goodsinfo.goodsName;
                goods[0].discountPrice = goodsinfo.discountPrice;
                goods[0].typeIds = typeIds;
                if (standList.Count > 0)
                {
                    List<string> tIds = goods[0].typeIds.ToList();
                    tIds.AddRange(standList);
                    goods[0].typeIds = tIds.ToArray();
                }
                goods[0]._FirstLetter = string.IsNullOrEmpty(goodsinfo.goodsNameEn) ? "" : goodsinfo.goodsNameEn.ToLower();
                goods[0]._Pinyin = string.IsNullOrEmpty(goodsinfo.goodsNameFullEn) ? "" : goodsinfo.goodsNameFullEn.ToLower();
                goods[0].isFormulaGoods = goodsinfo.isFormulaGoods == "0" ? false : true;
                goods[0].isPkgGoods = goodsinfo.isPackageGoods == "1";
                goods[0].goodsType = goodsinfo.confSpecGoods == "1" ? 1 : ((goodsinfo.parentGoodsId > 0 && goodsinfo.parentGoodsId != goodsinfo.goodsId) ? 2 : 0);
                goods[0].isFirstOrder = goodsinfo.isFirstOrder;
                goods[0].isSellOut = goodsinfo.isSellOut;
                goods[0].sellState = goodsinfo.sellState;
                goods[0].saleCopiesLimit = goodsinfo.saleCopiesLimit;
                goods[0].sellOutSort = goodsinfo.overSold == "0" && goodsinfo.goodsCount <= 0 ? "1" : "0";
                goods[0].isSellGoods = goodsinfo.isSellGoods;
                goods[0].barCodeList = goodsinfo.barCodeList;
                goods[0].relateGoodsId = goodsinfo.relateGoodsId;
                // stockUnit is overwritten only by a non-empty value. hasFormula, hasSplitFormula,
                // specialGoodsType and relataStandardGoodsList are not assigned on this path and
                // keep the values set when the item was added.
                if (!string.IsNullOrEmpty(goodsinfo.stockUnit))
                {
                    goods[0].stockUnit = goodsinfo.stockUnit;
                }
                // The incoming JSON replaces the stored one except for its "warehouse" property,
                // which is copied over from the stored JSON, so per-warehouse stock written by
                // SetGoodsCount survives a product update. The merged text also replaces info, so
                // it is what gets queued below.
                var jojb = JObject.Parse(goods[0].info);
                var jopb = JObject.Parse(info);
                var coppn = jojb["warehouse"];
                jopb["warehouse"] = coppn;
                info = Newtonsoft.Json.JsonConvert.SerializeObject(jopb);
                goods[0].info = info;

                // An item whose new type is "08" moves from GoodsLst to the collision list,
                // replacing any older collision entry with its id.
                if (goodsinfo.specialGoodsType == "08")
                {
                    GoodsLst.Remove(goods[0]);
                    GoodsLst_Collision.RemoveAll(x => x.goodsId == goods[0].goodsId);
                    GoodsLst_Collision.Add(goods[0]);
                }
            }
            else if (goodsCollision.Count > 0)
            {
                // Same update for an item found only in the collision list. If its new type is not
                // "08" it is appended to GoodsLst, so its position there is only the end of the
                // list until Sort runs.
                if (goodsCollision[0].discountPrice != goodsinfo.discountPrice || goodsCollision[0].barCode != goodsinfo.barCode)
                {
                    hasChanged = true;
                }
                List<string> standList = goodsCollision[0].typeIds.Where(e => e.Length > 0 && e[0] == 'P').ToList();
                goodsCollision[0].parentGoodsId = goodsinfo.parentGoodsId;
                goodsCollision[0].typeId = goodsinfo.typeId;
                goodsCollision[0].goodsSn = goodsinfo.goodsSn;
                goodsCollision[0].barCode = goodsinfo.barCode;
                goodsCollision[0].goodsName = goodsinfo.goodsName;
                goodsCollision[0].discountPrice = goodsinfo.discountPrice;
                goodsCollision[0].typeIds = typeIds;
                if (standList.Count > 0)
                {
                    List<string> tIds = goodsCollision[0].typeIds.ToList();
                    tIds.AddRange(standList);
                    goodsCollision[0].typeIds = tIds.ToArray();
                }
                goodsCollision[0]._FirstLetter = string.IsNullOrEmpty(goodsinfo.goodsNameEn) ? "" : goodsinfo.goodsNameEn.ToLower();
                goodsCollision[0]._Pinyin = string.IsNullOrEmpty(goodsinfo.goodsNameFullEn) ? "" : goodsinfo.goodsNameFullEn.ToLower();
                goodsCollision[0].isFormulaGoods = goodsinfo.isFormulaGoods == "0" ? false : true;
                goodsCollision[0].isPkgGoods = goodsinfo.isPackageGoods == "1";
                goodsCollision[0].goodsType = goodsinfo.confSpecGoods == "1" ? 1 : ((goodsinfo.parentGoodsId > 0 && goodsinfo.parentGoodsId != goodsinfo.goodsId) ? 2 : 0);
                goodsCollision[0].isFirstOrder = goodsinfo.isFirstOrder;
                goodsCollision[0].isSellOut = goodsinfo.isSellOut;
                goodsCollision[0].sellState = goodsinfo.sellState;
                goodsCollision[0].saleCopiesLimit = goodsinfo.saleCopiesLimit;
                goodsCollision[0].sellOutSort = goodsinfo.overSold == "0" && goodsinfo.goodsCount <= 0 ? "1" : "0";
                goodsCollision[0].isSellGoods = goodsinfo.isSellGoods;
                goodsCollision[0].barCodeList = goodsinfo.barCodeList;
                goodsCollision[0].relateGoodsId = goodsinfo.relateGoodsId;
                if (!string.IsNullOrEmpty(goodsinfo.stockUnit))
                {
                    goodsCollision[0].stockUnit = goodsinfo.stockUnit;
                }
                var jojb = JObject.Parse(goodsCollision[0].info);
                var jopb = JObject.Parse(info);
                var coppn = jojb["warehouse"];
                jopb["warehouse"] = coppn;
                info = Newtonsoft.Json.JsonConvert.SerializeObject(jopb);
                goodsCollision[0].info = info;

                if (goodsinfo.specialGoodsType != "08")
                {
                    GoodsLst_Collision.Remove(goodsCollision[0]);
                    GoodsLst.Add(goodsCollision[0]);
                }
            }
            else
            {
                // A new item goes through Add without the temp flag, so a new type-"08" item lands
                // in the collision list; the JSON queued below is then the caller's text
                // unchanged.
                Add(false, info, goodsinfo);
                hasChanged = true;
            }
            // The key is the numeric goodsId as text; for existing items the value is the merged
            // JSON.
            setItemGoods(goodsinfo.goodsId.ToString(), info);
            return hasChanged;
        }
        /// <summary>
        /// 操作GoodsLst完成之后需要Sort
        /// </summary>
        /// <param name="goodsSortType">0:根据商品sn排序,1:按照库存排序将库存=0的商品码到最后</param>
        public static bool Sort(string goodsSortType)
        {
            // Orders GoodsLst by goodsSn, and by goodsId when serial numbers are equal.
            GoodsLst.Sort((a, b) =>
            {
                if (a.goodsSn != b.goodsSn) return a.goodsSn - b.goodsSn;
                else return (int)(a.goodsId - b.goodsId);
            });
            if (goodsSortType == "1")
            {
                // OrderBy is stable and the second call becomes the main key, so the result is
                // ordered by isSellOut, then sellOutSort, then the serial order above; items with
                // "1" in either field follow those with "0". A new list is assigned, so a
                // reference taken to the old GoodsLst keeps the old order.
                GoodsLst = GoodsLst.OrderBy(x => x.sellOutSort).OrderBy(x => x.isSellOut).ToList();
            }
            string matchStr = "\"specialGoodsType\":\"06\"";
            // The return value is whether any item's JSON contains specialGoodsType "06" as text.
            bool hasStandMatch = GoodsLst.Where(x => x.info.Contains(matchStr)).Any();

            // Reloads the static category list from "filteredgoodtypes", the entry
            // SaveSessionsGoodsIds writes; an empty entry leaves the previous list in place.
            // GetGoodsTypeIdsByGoodsIds reads this list.
            var datastr1 = CommCacheData.getItem("filteredgoodtypes");
            if (!string.IsNullOrEmpty(datastr1))
            {
                goodsTypeInfos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GoodsTypeDto>>(datastr1);
            }
            string filter1 = "\"sellState\":\"01\"";//售停状态 00：开启, 01：停售(库存开启), 02：缺货(库存开启)
            string filter2 = "\"specialGoodsType\":\"07\"";
            // Items whose JSON has both sellState "01" and specialGoodsType "07" are published
            // under "standardGoods" as a JSON array of their JSON strings, strings inside an array
            // rather than nested objects; with none, the entry is set to an empty string.
            var standardGoodsList = GoodsLst.Where(x => x.info.Contains(filter1)).Where(x => x.info.Contains(filter2)).Select(x => x.info);
            string standardGoodsJson = "";
            if (standardGoodsList.Any())
            {
                standardGoodsJson = Newtonsoft.Json.JsonConvert.SerializeObject(standardGoodsList);
            }
            CommCacheData.setItem("standardGoods", standardGoodsJson);

            return hasStandMatch;
        }
        /// <summary>
        /// Replaces GoodsLst with a copy of the staging list and empties the staging list; the
        /// collision list is left as it is, and Inited ends up true whatever it was before.
        /// </summary>
        public static void SaveTemp()
        {
            Inited = false;
            Goods[] gArr = new Goods[GoodsLst_Temp.Count];
            GoodsLst_Temp.CopyTo(gArr);
            GoodsLst_Temp.Clear();
            GoodsLst = gArr.ToList();
            Inited = true;
        }
        /// <summary>
        /// Sets goodsType 1 on every GoodsLst item whose parentGoodsId equals the argument, which
        /// can include an item whose parentGoodsId is its own id. Type-1 items are left out of most
        /// listings unless filterType2 is set.
        /// </summary>
        public static void SetGoodsTypeWithOutParent(long parentId)
        {
            foreach (var goods in GoodsLst.Where(e => e.parentGoodsId == parentId).ToList())
            {
                goods.goodsType = 1;
            }
        }
        /// <summary>
        /// Removes the product from the collision list and deletes its row, then removes only the
        /// first match from the main list and deletes its row.
        /// </summary>
        public static void RemoveById(long goodsId)
        {
            if (GoodsLst_Collision.RemoveAll(e => e.goodsId == goodsId) > 0) deleteItem(goodsId.ToString());
            for (int i = 0; i < GoodsLst.Count; i++)
            {
                if (GoodsLst[i].goodsId == goodsId)
                {
                    deleteItem(goodsId.ToString());
                    GoodsLst.RemoveAt(i);
                    return;
                }
            }
        }
        /// <summary>
        /// Empties GoodsLst and the table and resets Inited, so LocalGoodsInit will reload. The
        /// collision and staging lists, FilterGoodsIds and LastQueryCount are not reset here.
        /// </summary>
        public static void Clear()
        {
            GoodsLst.Clear();
            LastPageCount = 0;
            LastAllGoodsLength = 0;
            clearItem();
            Inited = false;
        }
        /// <summary>
        /// Reads the store only on the first call; later calls return the cached value even if the
        /// store is changed by other means.
        /// </summary>
        public static string GetTempGoodsId()
        {
            if (!tempGoodsInited)
            {
                tempGoodsId = CommCacheData.getItem("tempGoodsId");
                tempGoodsInited = true;
            }
            return tempGoodsId;
        }
        /// <summary>
        /// Updates the cache and the store together, so GetTempGoodsId stays in step without
        /// another read.
        /// </summary>
        public static void SetTempGoodsId(string goodsId)
        {
            tempGoodsId = goodsId;
            CommCacheData.setItem("tempGoodsId", tempGoodsId);
        }
        public static string GetServiceGoodsId()
        {
            if (!serviceGoodsInited)
            {
                serviceGoodsId = CommCacheData.getItem("serviceGoodsId");
                serviceGoodsInited = true;
            }
            return serviceGoodsId;
        }
        /// <summary>
        /// Same pattern as SetTempGoodsId, for the service product id.
        /// </summary>
        public static void SetServiceGoodsId(string goodsId)
        {
            serviceGoodsId = goodsId;
            CommCacheData.setItem("serviceGoodsId", serviceGoodsId);
        }
        /// <summary>
        /// Recomputes the id lists and visible categories derived from GoodsLst and writes them to
        /// t_saas_cache in one batch of delete-then-insert pairs. Each id list is a JSON array of
        /// numbers such as [101,205]; an empty list becomes [] and is still inserted, since only an
        /// empty string skips the insert.
        /// </summary>
        public static void SaveSessionsGoodsIds()
        {
            List<string> itemArrSql = new List<string>();
            //售罄
            var sellOutIds = GoodsLst.Where(e => e.isSellOut == "1").Select(e => e.goodsId).ToList();
            PushSaasCacheUpdateKV("sellOutIds", JsonConvert.SerializeObject(sellOutIds), itemArrSql);

            //数量受限
            var sellOutIdsEx = GoodsLst.Where(e => e.isSellOut == "0" && e.saleCopiesLimit > 0).Select(e => e.goodsId).ToList();
            PushSaasCacheUpdateKV("sellOutIdsEx", JsonConvert.SerializeObject(sellOutIdsEx), itemArrSql);

            //配料商品
            var hasFormulaIds = GoodsLst.Where(e => e.hasFormula == "02").Select(e => e.goodsId).ToList();
            PushSaasCacheUpdateKV("hasFormulaIds", JsonConvert.SerializeObject(hasFormulaIds), itemArrSql);

            //特殊商品
            var specialIds = GoodsLst.Where(e => e.specialGoodsType == "01").Select(e => e.goodsId).ToList();
            PushSaasCacheUpdateKV("specialIds", JsonConvert.SerializeObject(specialIds), itemArrSql);

            //有拆件配比的商品列表
            var hasSplitFormula = GoodsLst.Where(e => e.hasSplitFormula == "02").Select(e => e.goodsId).ToList();
            PushSaasCacheUpdateKV("hasSplitFormula", JsonConvert.SerializeObject(hasSplitFormula), itemArrSql);

            //支持快捷分类--显示过滤后的goodtypes。
            List<string> showTypes = new List<string>();
            // Collects every distinct category id named by a product's raw typeId, splitting
            // comma-joined values and skipping empty parts; "3,5" and "5" give ["3","5"].
            // Promotion ids live only in typeIds, so they are not collected.
            var typeIds = GoodsLst.Select(e => e.typeId).Distinct().ToList();
            foreach (var item in typeIds)
            {
                if (item.IndexOf(",") > 0)
                {
                    string[] itemIds = item.Split(',');
                    foreach (var item2 in itemIds)
                    {
                        if (!showTypes.Contains(item2))
                        {
                            if (!string.IsNullOrEmpty(item2))
                            {
                                showTypes.Add(item2);
                            }
                        }
                    }
                }
                else
                {
                    if (!showTypes.Contains(item))
                    {
                        if (!string.IsNullOrEmpty(item))//需要判空
                        {
                            showTypes.Add(item);
                        }
                    }
                }
            }

            // The full category list comes from the "goodtypes" entry; when that entry is empty,
            // "filteredgoodtypes" is not written.
            var datastr = CommCacheData.getItem("goodtypes");
            if (!string.IsNullOrEmpty(datastr))
            {
                // This local list hides the static goodsTypeInfos field, which is not changed
                // here; Sort reloads the field from the entry written below. Only categories with
                // tState "01" that some product uses are kept, and each is flagged _showMain.
                var goodsTypeInfos = JsonConvert.DeserializeObject<List<GoodsTypeDto>>(datastr).Where(e => e.tState == "01" && showTypes.Contains(e.typeId.ToString())).ToList();
                foreach (var item in goodsTypeInfos)
                {
                    item._showMain = true;
                }
                try
                {
                    // Ordered by reserve1 read as an integer weight, empty counting as -1, then by
                    // typeId; weights "" and 2 put the "" category first. A reserve1 that is not
                    // an integer throws inside the sort, which is caught and logged, and the list
                    // is then saved in whatever order it holds.
                    goodsTypeInfos.Sort((a, b) =>
                    {
                        int weightA = string.IsNullOrEmpty(a.reserve1) ? -1 : int.Parse(a.reserve1);
                        int weightB = string.IsNullOrEmpty(b.reserve1) ? -1 : int.Parse(b.reserve1);
                        if (weightA == weightB)
                        {
                            return a.typeId - b.typeId;
                        }
                        else
                        {
                            return weightA - weightB;
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "更新可见商品分组排序", ex.Message);
                }
               
                PushSaasCacheUpdateKV("filteredgoodtypes", JsonConvert.SerializeObject(goodsTypeInfos), itemArrSql);
            }
            // One call runs every delete and insert gathered above.
            SqliteAccess.ExecuteNonQuery(itemArrSql);
        }
        /// <summary>
        /// 根据商变更后的状态更新相关缓存
        /// </summary>
        public static void SaveSessionsGoodsIdsByStatusChange()
        {
            // Refreshes only the sold-out and quantity-limited id lists, leaving hasFormulaIds,
            // specialIds, hasSplitFormula and filteredgoodtypes as last written.
            List<string> itemArrSql = new List<string>();
            //售罄
            var sellOutIds = GoodsLst.Where(e => e.isSellOut == "1").Select(e => e.goodsId).ToList();
            PushSaasCacheUpdateKV("sellOutIds", JsonConvert.SerializeObject(sellOutIds), itemArrSql);

            //数量受限
            var sellOutIdsEx = GoodsLst.Where(e => e.isSellOut == "0" && e.saleCopiesLimit > 0).Select(e => e.goodsId).ToList();
            PushSaasCacheUpdateKV("sellOutIdsEx", JsonConvert.SerializeObject(sellOutIdsEx), itemArrSql);

            SqliteAccess.ExecuteNonQuery(itemArrSql);
        }

        /// <summary>
        /// Appends a delete of key k and, when value is non-empty, an insert of the new value, so
        /// an empty value just removes the entry. Key and value both have single quotes doubled.
        /// </summary>
        private static void PushSaasCacheUpdateKV(string k, string value, List<string> itemArrSql)
        {
            itemArrSql.Add(string.Format("delete from t_saas_cache where k = '{0}'", k.Replace("'", "''")));
            if (string.IsNullOrEmpty(value)) return;
            value = value.Replace("'", "''");
            itemArrSql.Add(string.Format("insert into t_saas_cache(k,v) values('{0}','{1}')", k.Replace("'", "''"), value));
        }
        /// <summary>
        /// Serializes SetGoodsCount calls against each other; Set, setItemGoods and the queries do
        /// not take it.
        /// </summary>
        readonly static object goodsCountLocker = new object();
        /// <summary>
        /// 更新库存返回需要刷新的商品
        /// </summary>
        /// <param name="goodsCountItems"></param>
        /// <returns>父商品ID</returns>
        public static List<GoodsCountItem> SetGoodsCount(List<GoodsCountItem> goodsCountItems)
        {
            // Applies stock counts to existing products, passes them on to related spec or parent
            // products, queues every changed JSON, and returns the input items followed by one
            // entry per related product it recalculated. Input ids not in GoodsLst are returned
            // but change nothing, and collision items are not updated.
            lock (goodsCountLocker)
            {
                var resultIds = new List<GoodsCountItem>();
                resultIds.AddRange(goodsCountItems);
                //只处理列表已存在的商品更新信息
                var ids = goodsCountItems.Select(x => x.goodsId);
                // ids is evaluated lazily against the input list, and products are visited in
                // GoodsLst order.
                var goods = GoodsLst.Where(x => ids.Contains(x.goodsId));
                foreach (var item in goods)
                {
                    var up = goodsCountItems.FirstOrDefault(x => x.goodsId == item.goodsId);
                    // up is not null here because every visited item matched an input id; with
                    // duplicate input ids the first one wins.
                    double newCount = up != null ? up.goodsCount : 0;

                    var jojb = JObject.Parse(item.info);
                    jojb["goodsCount"] = newCount;

                    if (up != null)
                    {
                        JArray obpn = jojb["warehouse"] as JArray;
                        if (obpn != null)
                        {
                            // Only warehouses already on the product are updated. Warehouses
                            // present only in the update are ignored. When the product has no
                            // warehouse array, the update's array, if any, is taken as it is.
                            List<WarehpuseInfo> oldlist = obpn.ToObject<List<WarehpuseInfo>>();

                            if (up.warehouse != null)
                            {
                                foreach (var olditem in oldlist)
                                {
                                    var coppn = up.warehouse.FirstOrDefault(x => x.warehouseId == olditem.warehouseId);
                                    if (coppn != null)
                                    {
                                        olditem.goodsCount = coppn.goodsCount;
                                    }
                                }
                                jojb["warehouse"] = JArray.FromObject(oldlist);
                            }
                        }
                        else if (up.warehouse != null)
                        {
                            jojb["warehouse"] = JArray.FromObject(up.warehouse);
                        }
                    }

                    // These properties must be present in the JSON, since ToString on a missing
                    // one fails. parentGoodsId and hasSpecStockConvert are parsed as int, and a
                    // value that does not parse, including one beyond int range, counts as 0.
                    string _isMainSpecGoods = jojb["isMainSpecGoods"].ToString();
                    string _confSpecGoods = jojb["confSpecGoods"].ToString();
                    int _parentGoodsId = 0, _hasSpecStockConvert = 0;
                    int.TryParse(jojb["parentGoodsId"].ToString(), out _parentGoodsId);
                    int.TryParse(jojb["hasSpecStockConvert"].ToString(), out _hasSpecStockConvert);
                    item.info = Newtonsoft.Json.JsonConvert.SerializeObject(jojb);
                    long Id = item.goodsId;
                    // The updated product is queued before its related products are recalculated.
                    setItemGoods(Id.ToString(), item.info);
                    // A main spec product with stock conversion passes its count to its sibling
                    // specs; any other product with a parent makes the parent's count the sum of
                    // its children.
                    if (_isMainSpecGoods == "1" && _confSpecGoods == "0" && _parentGoodsId > 0 && _hasSpecStockConvert == 1)
                    {
                        //大件商品，要处理换算，并且只在单件的时候处理
                        string parentMatch = string.Format("\"parentGoodsId\":{0},", _parentGoodsId);
                        // Candidates are the parent itself and every item whose JSON has
                        // "parentGoodsId":X followed by a comma; only those whose isMainSpecGoods
                        // is "0" are changed, so the main spec product is skipped.
                        var childs = GoodsLst.Where(x => x.goodsId == _parentGoodsId || x.info.Contains(parentMatch));
                        // The parent is reported with the main product's count and parentGoodsId
                        // 0.
                        resultIds.Add(new GoodsCountItem() { goodsCount =newCount, parentGoodsId = 0, goodsId = _parentGoodsId });
                        
                        foreach (var child in childs)
                        {
                            var cojb = JObject.Parse(child.info);
                            if (cojb["isMainSpecGoods"].ToString() != "0") continue;
                            double convert;
                            var cojb_v = cojb["specStockConvert"].ToString();
                            double.TryParse(cojb_v, out convert);
                            if (convert == 0) convert = 1;
                            // Each sibling gets the main count divided by its specStockConvert,
                            // rounded to three places; a missing, unparseable or zero ratio counts
                            // as 1. A count of 10 with a ratio of 3 gives the sibling 3.333.
                            double ccc = Math.Round(newCount / convert, 3);
                            cojb["goodsCount"] = ccc;

                            #region 套餐商品
                            // For package products each entry in subGoodsList gets the same
                            // converted count.
                            var cojb_subs = cojb["subGoodsList"];
                            if (cojb_subs != null)
                            {
                                foreach (var sobj in cojb_subs)
                                {
                                    sobj["goodsCount"] = ccc;
                                }
                            }
                            #endregion

                            child.info = Newtonsoft.Json.JsonConvert.SerializeObject(cojb);

                            Id = child.goodsId;
                            // The sibling is queued and reported with the parent id as its
                            // parentGoodsId.
                            setItemGoods(Id.ToString(), Newtonsoft.Json.JsonConvert.SerializeObject(cojb));
                            resultIds.Add(new GoodsCountItem() { goodsCount = ccc, parentGoodsId = _parentGoodsId, goodsId = child.goodsId });
                        }
                    }
                    else if (_parentGoodsId > 0)
                    {
                        #region 套餐商品
                        //数量重获父商品
                        var fish = GoodsLst.Where(x => x.parentGoodsId == _parentGoodsId || x.goodsId == _parentGoodsId);
                        // The parent's count becomes the plain sum of goodsCount over every item
                        // whose parentGoodsId field equals the parent id; children at 3 and 4.5
                        // give 7.5. A child whose goodsCount is not numeric makes double.Parse
                        // throw.
                        var total = 0d;
                        //首次求数量
                        foreach (var fitem in fish)
                        {
                            if (fitem.parentGoodsId == _parentGoodsId)
                            {
                                var fjly1 = JObject.Parse(fitem.info);
                                //数量重获父商品
                                total += double.Parse(fjly1["goodsCount"].ToString());
                            }
                        }
                        //再修改父商品
                        foreach (var fitem in fish)
                        {
                            if (fitem.goodsId == _parentGoodsId)
                            {
                                var fjly1 = JObject.Parse(fitem.info);
                                fjly1["goodsCount"] = total;
                                fitem.info = Newtonsoft.Json.JsonConvert.SerializeObject(fjly1);
                                // The parent's new JSON goes through Set, which keeps its
                                // warehouse data, updates its fields and queues it; Set's result
                                // is ignored.
                                Set(fitem.info);
                                break;
                            }
                        }
                        // The parent is reported with the summed count even when no parent product
                        // is in GoodsLst.
                        resultIds.Add(new GoodsCountItem() { goodsCount = total, parentGoodsId = 0, goodsId = _parentGoodsId });
                        #endregion
                    }
                }
                return resultIds;
            }
        }
        /// <summary>
        /// First match in GoodsLst, or null; the collision list is not searched.
        /// </summary>
        public static Goods GetGoodsById(long goodsId)
        {
            return GoodsLst.Find(e => e.goodsId == goodsId);
        }
        /// <summary>
        /// Every GoodsLst item whose parentGoodsId equals the id, in list order.
        /// </summary>
        public static List<Goods> GetSubGoodsByParentId(long goodsId)
        {
            return GoodsLst.FindAll(e => e.parentGoodsId == goodsId);
        }
        #endregion
        #region 图片下载操作

        /// <summary>
        /// Shared image loader; the methods below forward to it, and ImgLoadExec drives its
        /// download loop.
        /// </summary>
        readonly static GoodsDataImgLoad imgLoad = new GoodsDataImgLoad();
        internal static string GetGoodsLocalUrl(string key)
        {
            return GoodsDataCache.imgLoad.GetGoodsLocalUrl(key);
        }
        internal static void PushGoodsLocalUrlSqls(string key, string url, List<string> sqls)
        {
            GoodsDataCache.imgLoad.PushGoodsLocalUrlSqls(key, url, sqls);
        }
        internal static void ImageClear()
        {
            GoodsDataCache.imgLoad.Clear();
        }
        /// <summary>
        /// Each call first asks the loader to reset its pass counter, and a worker is queued only
        /// when ThreadFlag is false. The worker repeats while ThreadExecCount is above zero,
        /// decrementing it and sleeping three seconds after each pass, and clears ThreadFlag when
        /// it stops.
        /// </summary>
        public static void ImgLoadExec()
        {
            GoodsDataCache.imgLoad.ResetExecCount();
            if (!GoodsDataCache.imgLoad.ThreadFlag)
            {
                GoodsDataCache.imgLoad.ThreadFlag = true;
                try
                {
                    Log.Write(LogType.GoodsInfo, "商品图片更新", "图片下载线程已开启");
                    ThreadPool.QueueUserWorkItem((obj) =>
                    {
                        while (GoodsDataCache.imgLoad.ThreadExecCount > 0)
                        {
                            try
                            {
                                // Rows come from the loader with the product id in "k" and a
                                // URL-encoded picture address in "pc".
                                DataTable dt = GoodsDataCache.imgLoad.GetNeedLoadData();
                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    //根据数据中的Key对比缓存中的数据
                                    string key = dt.Rows[i]["k"].ToString();
                                    string url = HttpUtility.UrlDecode(dt.Rows[i]["pc"].ToString());
                                    string localUrl = "";
                                    if (GoodsDataCache.imgLoad.DownLoadImg(key, url, ref localUrl))
                                    {
                                        GoodsDataCache.imgLoad.SetGoodsLocalUrl(key, localUrl, url);
                                        //找到该商品并修改URL
                                        Goods goods = GoodsLst.Where(c => c.goodsId == long.Parse(key)).FirstOrDefault();
                                        if (goods != null)
                                        {
                                            JObject JObj = JObject.Parse(goods.info);
                                            // After a successful download goodsPicTiny becomes the
                                            // local path plus a random six-digit query string, so
                                            // each download gives a new URL text even when the
                                            // path is unchanged.
                                            JObj["goodsPicTiny"] = localUrl + "?" + new Random().Next(100000, 999999).ToString();
                                            goods.info = JsonConvert.SerializeObject(JObj);
                                            // The new JSON is queued for storage only while Inited
                                            // is true; otherwise the change stays in memory.
                                            if (Inited)
                                            {
                                                GoodsDataCache.setItemGoods(key, goods.info);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any error in a pass, such as a non-numeric key reaching
                                // long.Parse, ends that pass; the counter is still decremented, so
                                // failing passes still count toward the end of the loop.
                                Log.Write(LogType.GoodsInfo, "商品图片线程", ex.Message);
                            }
                            GoodsDataCache.imgLoad.ThreadExecCount--;
                            Thread.Sleep(3000);
                        }
                        GoodsDataCache.imgLoad.ThreadFlag = false;
                        Log.Write(LogType.GoodsInfo, "商品图片更新", "图片下载线程已结束");
                    });
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "ImgLoadExec", ex.Message);
                }
            }
        }
        #endregion

        #region 商品多语言
        /// <summary>
        /// Name translations by record id, loaded from the language store and merged by
        /// SaveGoodsLangToCache under _lang_locker.
        /// </summary>
        static List<GoodsLangInfo> GoodsLangLst = new List<GoodsLangInfo>();
        static object _lang_locker = new object();
        /// <summary>
        /// Lookup maps keyed "lang_goodsId", such as "en_1024", rebuilt from GoodsLangLst on each
        /// save; the getters read them without a lock.
        /// </summary>
        static Dictionary<string, string> GoodsLangKeyValues = new Dictionary<string, string>();
        static Dictionary<string, string> StockUnitLangKeyValues = new Dictionary<string, string>();
        /// <summary>
        /// Spec translations, with their own lock and maps keyed "lang_specTempId" and
        /// "lang_detailTempId".
        /// </summary>
        static List<GoodsLangSpecInfo> GoodsLangSpecLst = new List<GoodsLangSpecInfo>();
        static object _lang_spec_locker = new object();
        static Dictionary<string, string> GoodsSpecLangKeyValues = new Dictionary<string, string>();
        static Dictionary<string, string> GoodsSpecDetailLangKeyValues = new Dictionary<string, string>();

        /// <summary>
        /// SaaS商品多语言
        /// </summary>
        /// <param name="datas"></param>
        public static void SaveGoodsLangToCache(List<GoodsLangInfo> datas)
        {
            // Merges records by id into the in-memory list, rebuilds both lookups from the whole
            // list, then stores the given records. The first call loads the store first, and that
            // load calls back here with an empty list just to build the lookups.
            InitGoodsLang();
            List<string> itemArrSql = new List<string>();
            var ids = datas.Select(e => e.id);
            lock (_lang_locker)
            {
                GoodsLangLst.RemoveAll(e => ids.Contains(e.id));
                GoodsLangLst.AddRange(datas);
                Dictionary<string, string> langDic = new Dictionary<string, string>();
                Dictionary<string, string> stockUnitDic = new Dictionary<string, string>();
                for (int i = 0; i < GoodsLangLst.Count; i++)
                {
                    // A non-empty specName is used in place of goodsName.
                    string key = GoodsLangLst[i].lang + "_" + GoodsLangLst[i].goodsId.ToString();
                    string val = GoodsLangLst[i].goodsName;
                    if (!string.IsNullOrEmpty(GoodsLangLst[i].specName))
                    {
                        val = GoodsLangLst[i].specName;
                    }
                    // When several records share a key, the first in list order wins; newly saved
                    // records sit at the end, so an older record for the same language and product
                    // keeps priority over a new one with a different id.
                    if (!langDic.ContainsKey(key) && !string.IsNullOrEmpty(val))
                    {
                        langDic.Add(key, val);
                    }
                    if (!stockUnitDic.ContainsKey(key) && !string.IsNullOrEmpty(GoodsLangLst[i].stockUnit))
                    {
                        stockUnitDic.Add(key, GoodsLangLst[i].stockUnit);
                    }
                }
                // The maps are built aside and then assigned, so the dictionaries the getters read
                // are not edited while in use.
                GoodsLangKeyValues = langDic;
                StockUnitLangKeyValues = stockUnitDic;
            }
            // An empty call, as made by InitGoodsLang, stops here after rebuilding the lookups.
            if (datas.Count == 0) return;
            for (int i = 0; i < datas.Count; i++)
            {
                // Each record is stored as a delete by id followed by an insert, through
                // SqliteAccessGoods, whose t_saas_goods has id, goodsId and lang columns, unlike
                // the key/value table written through SqliteAccess.
                itemArrSql.Add(string.Format("delete from t_saas_goods where id = {0}", datas[i].id));
                // goodsName and goodsDesc must not be null, because Replace is called on them.
                // lang, specName and stockUnit are null-checked.
                itemArrSql.Add(string.Format("insert into t_saas_goods(id,goodsId,lang,goodsName,specName,goodsDesc,stockUnit) values({0},{1},'{2}','{3}','{4}','{5}','{6}')",
                    datas[i].id, datas[i].goodsId, (datas[i].lang ?? "").Replace("'", "''"), datas[i].goodsName.Replace("'", "''"),
                    (datas[i].specName ?? "").Replace("'", "''"), datas[i].goodsDesc.Replace("'", "''"), (datas[i].stockUnit ?? "").Replace("'", "''")));
            }
            SqliteAccessGoods.ExecuteNonQuery(itemArrSql);
        }

        /// <summary>
        /// SaaS商品多语言
        /// </summary>
        /// <param name="datas"></param>
        public static void SaveGoodsLangSpecToCache(List<GoodsLangSpecInfo> datas)
        {
            // Same merge, rebuild and store sequence as SaveGoodsLangToCache, for spec
            // translations.
            InitGoodsLangSpec();
            List<string> itemArrSql = new List<string>();
            var ids = datas.Select(e => e.id);
            lock (_lang_spec_locker)
            {
                GoodsLangSpecLst.RemoveAll(e => ids.Contains(e.id));
                GoodsLangSpecLst.AddRange(datas);
                Dictionary<string, string> specDic = new Dictionary<string, string>();
                Dictionary<string, string> detailDic = new Dictionary<string, string>();
                for (int i = 0; i < GoodsLangSpecLst.Count; i++)
                {
                    // Only records with a positive detailTempId feed the lookups; every given
                    // record is still stored.
                    if (GoodsLangSpecLst[i].detailTempId > 0)
                    {
                        // The spec lookup is keyed by the spec template id, the detail lookup by
                        // the detail id.
                        string key = GoodsLangSpecLst[i].lang + "_" + GoodsLangSpecLst[i].specTempId.ToString();
                        string val = GoodsLangSpecLst[i].specName;
                        if (!specDic.ContainsKey(key) && !string.IsNullOrEmpty(val))
                        {
                            specDic.Add(key, val);
                        }
                        string key2 = GoodsLangSpecLst[i].lang + "_" + GoodsLangSpecLst[i].detailTempId.ToString();
                        string val2 = GoodsLangSpecLst[i].detailName;
                        if (!detailDic.ContainsKey(key2) && !string.IsNullOrEmpty(val2))
                        {
                            detailDic.Add(key2, val2);
                        }
                    }
                }
                GoodsSpecLangKeyValues = specDic;
                GoodsSpecDetailLangKeyValues = detailDic;
            }
            if (datas.Count == 0) return;
            for (int i = 0; i < datas.Count; i++)
            {
                itemArrSql.Add(string.Format("delete from t_saas_goods_spec where id = {0}", datas[i].id));
                itemArrSql.Add(string.Format("insert into t_saas_goods_spec(id,specTempId,detailTempId,lang,specName,detailName) values({0},{1},{2},'{3}','{4}','{5}')",
                  datas[i].id, datas[i].specTempId, datas[i].detailTempId,
                  (datas[i].lang ?? "").Replace("'", "''"), (datas[i].specName ?? "").Replace("'", "''"), (datas[i].detailName ?? "").Replace("'", "''")));
            }
            SqliteAccessGoods.ExecuteNonQuery(itemArrSql);
        }
        /// <summary>
        /// Raised before the first load starts, so the nested save call made by each loader does
        /// not load again; nothing in this class lowers them.
        /// </summary>
        static bool _InitGoodsLangFlag = false;
        static bool _InitGoodsLangSpecFlag = false;
        /// <summary>
        /// Fills the list from the stored rows, then builds the lookups from it.
        /// </summary>
        public static void InitGoodsLang()
        {
            if (_InitGoodsLangFlag) return;
            // If the table is empty the method returns without building the lookups, which then
            // stay empty until the first SaveGoodsLangToCache call with data. Convert.ToInt64
            // throws on a row whose id text is empty.
            _InitGoodsLangFlag = true;
            Log.Write(LogType.GoodsInfo, "商品多语言", "开始加载本地商品语言数据");
            DataTable dt = SqliteAccessGoods.ExecuteDataSet("select * from t_saas_goods").Tables[0];
            if (null == dt || dt.Rows.Count == 0)
            {
                Log.Write(LogType.GoodsInfo, "商品多语言", "本地无数据");
                return;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsLangLst.Add(new GoodsLangInfo()
                {
                    id = Convert.ToInt64(dt.Rows[i]["id"].ToString()),
                    goodsId = Convert.ToInt64(dt.Rows[i]["goodsId"].ToString()),
                    goodsName = dt.Rows[i]["goodsName"].ToString(),
                    specName = dt.Rows[i]["specName"].ToString(),
                    goodsDesc = dt.Rows[i]["goodsDesc"].ToString(),
                    lang = dt.Rows[i]["lang"].ToString(),
                    stockUnit = dt.Rows[i]["stockUnit"].ToString()
                });
            }
            Log.Write(LogType.GoodsInfo, "商品多语言", "商品加载完成，当前可用商品总数[" + dt.Rows.Count.ToString() + "]");
            // The empty call only rebuilds the lookups from the rows just loaded.
            SaveGoodsLangToCache(new List<GoodsLangInfo>());
        }
        public static void InitGoodsLangSpec()
        {
            if (_InitGoodsLangSpecFlag) return;
            // Same once-only load as InitGoodsLang, for t_saas_goods_spec.
            _InitGoodsLangSpecFlag = true;
            Log.Write(LogType.GoodsInfo, "商品多语言", "开始加载多语言规格数据");
            DataTable dt = SqliteAccessGoods.ExecuteDataSet("select * from t_saas_goods_spec").Tables[0];
            if (null == dt || dt.Rows.Count == 0)
            {
                Log.Write(LogType.GoodsInfo, "商品多语言", "本地无规格数据");
                return;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsLangSpecLst.Add(new GoodsLangSpecInfo()
                {
                    id = Convert.ToInt64(dt.Rows[i]["id"].ToString()),
                    specTempId = Convert.ToInt64(dt.Rows[i]["specTempId"].ToString()),
                    detailTempId = Convert.ToInt64(dt.Rows[i]["detailTempId"].ToString()),
                    specName = dt.Rows[i]["specName"].ToString(),
                    detailName = dt.Rows[i]["detailName"].ToString(),
                    lang = dt.Rows[i]["lang"].ToString()
                });
            }
            Log.Write(LogType.GoodsInfo, "商品多语言", "商品规格加载完成，当前可用商品规格总数[" + dt.Rows.Count.ToString() + "]");
            SaveGoodsLangSpecToCache(new List<GoodsLangSpecInfo>());
        }

        /// <summary>
        /// SaaS商品多语言
        /// </summary>
        /// <returns></returns>
        public static List<GoodsLangInfo> GetAllGoodsLangSnapshot()
        {
            // Copies the list under the lock, so a caller can enumerate the copy while later saves
            // change the original.
            lock (_lang_locker)
            {
                return new List<GoodsLangInfo>(GoodsLangLst);
            }
        }
        public static List<GoodsLangSpecInfo> GetAllGoodsLangSpecSnapshot()
        {
            lock (_lang_spec_locker)
            {
                return new List<GoodsLangSpecInfo>(GoodsLangSpecLst);
            }
        }
        /// <summary>
        /// These four getters return the translated text for a language and id, or an empty string
        /// when there is none.
        /// </summary>
        public static string GetDetailLangName(string lang, long detailTempId)
        {
            if (GoodsSpecDetailLangKeyValues.ContainsKey(lang + "_" + detailTempId.ToString()))
            {
                return GoodsSpecDetailLangKeyValues[lang + "_" + detailTempId.ToString()];
            }
            else return "";
        }
        public static string GetSpecLangName(string lang, long specTempId)
        {
            if (GoodsSpecLangKeyValues.ContainsKey(lang + "_" + specTempId.ToString()))
            {
                return GoodsSpecLangKeyValues[lang + "_" + specTempId.ToString()];
            }
            else return "";
        }
        /// <summary>
        /// 根据语言和商品编号得到商品名或规格名
        /// </summary>
        /// <param name="lang"></param>
        /// <param name="goodsId"></param>
        /// <returns></returns>
        public static string GetGoodsLangName(string lang, long goodsId)
        {
            if (GoodsLangKeyValues.ContainsKey(lang + "_" + goodsId.ToString()))
            {
                return GoodsLangKeyValues[lang + "_" + goodsId.ToString()];
            }
            else return "";
        }
        public static string GetGoodsStockUnitLangName(string lang, long goodsId)
        {
            if (StockUnitLangKeyValues.ContainsKey(lang + "_" + goodsId.ToString()))
            {
                return StockUnitLangKeyValues[lang + "_" + goodsId.ToString()];
            }
            else return "";
        }

        /// <summary>
        /// Counts rows in the key/value product table through SqliteAccess rather than the
        /// in-memory list; Convert.ToInt32 turns a null result into 0.
        /// </summary>
        public static int GetAllGoodsCount()
        {
            return Convert.ToInt32(SqliteAccess.ExecuteScalar("select count(0) from t_saas_goods"));
        }
        #endregion

        #region 操作查询商品
        /// <summary>
        /// Returns the JSON of every GoodsLst item with the id: an empty array when absent, and
        /// more than one entry if the id was added twice.
        /// </summary>
        public static string[] GetById(long goodsId)
        {
            return GoodsLst.Where(e => e.goodsId == goodsId).Select(e => e.info).ToArray();
        }
        /// <summary>
        /// 根据商品ID查所有分类
        /// </summary>
        /// <param name="goodsId"></param>
        /// <returns></returns>
        public static string[] GetTypeIdsByGoodsId(long goodsId)
        {
            // The item's own typeIds array is returned, not a copy; an absent id gives an empty
            // array.
            var goodslst = GoodsLst.Find(e => e.goodsId == goodsId);
            return goodslst == null ? new string[] { } : goodslst.typeIds;
        }
        /// <summary>
        /// 根据商品ID查所有分类
        /// </summary>
        /// <param name="goodsId"></param>
        /// <returns></returns>
        public static string[] GetTypeIdsByGoodsIds(long[] goodsIds)
        {
            // Union of the category ids of all matching products, in first-seen order, promotion
            // ids included.
            List<string[]> temp = GoodsLst.Where(e => goodsIds.Contains(e.goodsId)).Select(e => e.typeIds).ToList();
            List<string> res = new List<string>();
            for (int i = 0; i < temp.Count; i++)
            {
                for (int j = 0; j < temp[i].Length; j++)
                {
                    if (!res.Contains(temp[i][j]))
                    {
                        res.Add(temp[i][j]);
                    }
                }
            }
            return res.ToArray();
        }
        /// <summary>
        /// JSON of the type-"08" products, which the other queries do not return.
        /// </summary>
        public static string[] GetCollisionGoods()
        {
            return GoodsLst_Collision.Select(x => x.info).ToArray();
        }
        public static string[] GetByNameOrBarCode(string goodsNameOrCode)
        {
            // Excludes goodsType 1 and matches a name containing the text or a barcode starting
            // with it; matching is case-sensitive, the pinyin fields are not used, and only the
            // first 1000 matches in list order are returned.
            string[] resArr = GoodsLst.Where(e => e.goodsType != 1 && (e.goodsName.IndexOf(goodsNameOrCode) > -1 || (!string.IsNullOrEmpty(e.barCode) && e.barCode.StartsWith(goodsNameOrCode)))).Select(e => e.info).ToArray();
            if (resArr.Length > 1000) resArr = resArr.Take(1000).ToArray();
            return resArr;
        }
        /// <summary>
        /// Widens the requested id set when matchRelateGoodsId is true: for each type-2 product
        /// with a parent whose own id or relateGoodsId is requested, the parent id is added. With
        /// ids {"201"} and product 305 of parent 300 with relateGoodsId "201", the set becomes
        /// {"201","300"}.
        /// </summary>
        private static HashSet<string> BuildStandardGoodsAcceptIds(string[] arr, bool matchRelateGoodsId)
        {
            var acceptIds = new HashSet<string>(arr);
            if (!matchRelateGoodsId)
            {
                return acceptIds;
            }

            var mappedParentIds = new List<string>();
            foreach (var goods in GoodsLst)
            {
                if (goods.goodsType == 2 && goods.parentGoodsId > 0)
                {
                    if (acceptIds.Contains(goods.goodsId.ToString())
                        || (!string.IsNullOrEmpty(goods.relateGoodsId) && acceptIds.Contains(goods.relateGoodsId)))
                    {
                        mappedParentIds.Add(goods.parentGoodsId.ToString());
                    }
                }
            }

            for (int i = 0; i < mappedParentIds.Count; i++)
            {
                acceptIds.Add(mappedParentIds[i]);
            }

            return acceptIds;
        }
        /// <summary>
        /// A product matches when its id is in the set or, with matchRelateGoodsId, when its
        /// relateGoodsId is.
        /// </summary>
        private static bool IsStandardGoodsMatch(Goods goods, HashSet<string> acceptIds, bool matchRelateGoodsId)
        {
            if (acceptIds.Contains(goods.goodsId.ToString()))
            {
                return true;
            }

            return matchRelateGoodsId
                && !string.IsNullOrEmpty(goods.relateGoodsId)
                && acceptIds.Contains(goods.relateGoodsId);
        }
        /// <summary>
        /// Returns one page of product JSON after applying the flag and moreParamsStr filters in
        /// turn, recording the full match count and page count for the getters. Without
        /// moreParamsStr a default MoreParams is used with pkgSellOnly false; goodsCount must be
        /// above zero because it divides the total.
        /// </summary>
        public static string[] GetGoodsByType(string typeId, int goodsCount, int curPage, bool hidePkgGoods, bool hideFormulaGoods, string ids, bool filter, bool filterType2, bool onlyFormula01, bool isFirstOrder, string moreParamsStr)
        {
            MoreParams moreParams = new MoreParams { pkgSellOnly = false };
            if (!string.IsNullOrEmpty(moreParamsStr))
            {
                moreParams = Newtonsoft.Json.JsonConvert.DeserializeObject<MoreParams>(moreParamsStr);
            }

            var fGoodsLst = GoodsLst;
            // With filter on, only ids marked through SetGoodsShowFlag are listed; if none of them
            // is in GoodsLst the whole list is used instead.
            if (filter && FilterGoodsIds.Count > 0)
            {
                fGoodsLst = GoodsLst.Where(e => FilterGoodsIds.Contains(e.goodsId)).ToList();
                if (fGoodsLst.Count == 0) fGoodsLst = GoodsLst;
            }
            if (hidePkgGoods)
            {
                fGoodsLst = fGoodsLst.Where(e => !e.isPkgGoods).ToList();
            }
            // hideFormulaGoods takes precedence; onlyFormula01 applies only when it is false.
            if (hideFormulaGoods)
            {
                fGoodsLst = fGoodsLst.Where(e => !e.isFormulaGoods).ToList();
            }
            else if (onlyFormula01)
            {
                fGoodsLst = fGoodsLst.Where(e => e.isFormulaGoods).ToList();
            }
            // ids is a comma list compared with goodsId as text; null skips this filter, while an
            // empty string matches no product.
            if (ids != null)
            {
                string[] idsArr = ids.Split(',');
                fGoodsLst = fGoodsLst.Where(e => idsArr.Contains(e.goodsId.ToString())).ToList();
            }
            // filterService drops timed products, those whose JSON has isTimer "1" together with
            // stockUnit "min" or "hour". The patterns include the following comma, so a property
            // written last in the JSON does not match.
            if (moreParams.filterService)
            {
                string timerMatch = "\"isTimer\":\"1\",";
                string minMatch = "\"stockUnit\":\"min\",";
                string hourMatch = "\"stockUnit\":\"hour\",";
                fGoodsLst = fGoodsLst.Where(x => !x.info.Contains(timerMatch) || (!x.info.Contains(minMatch) && !x.info.Contains(hourMatch))).ToList();
            }


            // A product is hidden when its raw typeId or any typeIds entry is in
            // partGoodsHideList.
            if (moreParams.partGoodsHideList.Any())
            {
                //商品特殊规则过滤
                fGoodsLst = fGoodsLst.Where(e => !moreParams.partGoodsHideList.Contains(e.typeId)).ToList();
                fGoodsLst = fGoodsLst.Where(e => !moreParams.partGoodsHideList.Intersect(e.typeIds).Any()).ToList();
            }

            // hotLevel is matched as the text "hotLevel":N followed by a comma, so level 1 does
            // not match 10.
            if (moreParams.hotLevel != null)
            {
                string filter1 = "\"hotLevel\":" + moreParams.hotLevel.ToString() + ",";//热门等级过滤
                fGoodsLst = fGoodsLst.Where(x => x.info.Contains(filter1)).ToList();
            }

            if (!string.IsNullOrEmpty(moreParams.standardGoodsIds))
            {
                var arr = moreParams.standardGoodsIds.Split(',');
                var acceptIds = BuildStandardGoodsAcceptIds(arr, moreParams.matchRelateGoodsId);
                fGoodsLst = fGoodsLst.Where(e => IsStandardGoodsMatch(e, acceptIds, moreParams.matchRelateGoodsId)).ToList();
            }

            // typefilterList is compared with the raw typeId string only, so a product with typeId
            // "3,5" passes only if "3,5" itself is listed.
            if (moreParams.typefilterList.Count > 0)
            {
                fGoodsLst = fGoodsLst.Where(e => moreParams.typefilterList.Contains(e.typeId)).ToList();
            }

            // The id is matched followed by } or by a comma, so warehouse 5 does not match 55; the
            // text may appear anywhere in the JSON, not only inside the warehouse array.
            if (moreParams.warehouseId > 0)
            {
                string warehouseFilter1 = string.Format("\"warehouseId\":{0}}}", moreParams.warehouseId);
                string warehouseFilter2 = string.Format("\"warehouseId\":{0},", moreParams.warehouseId);
                fGoodsLst = fGoodsLst.Where(e => e.info.Contains(warehouseFilter1) || e.info.Contains(warehouseFilter2)).ToList();
            }

            // filterStock keeps only products whose JSON has stockType "01"; the specialGoodsType
            // option below drops special types "01" and "02" and stockType "02".
            if (moreParams.filterStock)
            {
                string pmatch = "\"stockType\":\"01\",";
                fGoodsLst = fGoodsLst.Where(e => e.info.Contains(pmatch)).ToList();
            }

            if (moreParams.specialGoodsType)
            {
                string pmatch1 = "\"specialGoodsType\":\"01\",";
                string pmatch2 = "\"specialGoodsType\":\"02\",";
                string pmatch3 = "\"stockType\":\"02\",";
                fGoodsLst = fGoodsLst.Where(e => !e.info.Contains(pmatch1) && !e.info.Contains(pmatch2) && !e.info.Contains(pmatch3)).ToList();
            }

            // Keeps products that are not specs, specs whose hasSpecStockConvert text is 0 or
            // negative, and main specs; only non-main specs with any other conversion value are
            // removed.
            if (moreParams.onlyExportMainSpec)
            {
                string match1 = "\"isSpecGoods\":\"1\",";
                string match2 = "\"hasSpecStockConvert\":0,";
                string match3 = "\"hasSpecStockConvert\":-";
                string match4 = "\"isMainSpecGoods\":\"1\",";
                fGoodsLst = fGoodsLst.Where(x => !x.info.Contains(match1) || x.info.Contains(match2) || x.info.Contains(match3) || (x.info.Contains(match1) && x.info.Contains(match4) && !x.info.Contains(match2) && !x.info.Contains(match3))).ToList();
            }

            // By default goodsType 1 is excluded; with filterType2, type 2 is excluded instead.
            // pkgSellOnly also drops products whose isSellGoods is "2".
            fGoodsLst = fGoodsLst.Where(e => (filterType2 ? e.goodsType != 2 : e.goodsType != 1)
                    && (!moreParams.pkgSellOnly || (moreParams.pkgSellOnly && (e.isSellGoods != "2")))
            ).ToList();
            if (isFirstOrder)
            {
                fGoodsLst = fGoodsLst.Where(e => e.isFirstOrder == "1").ToList();
            }
            if (!string.IsNullOrEmpty(typeId))
            {
                // A typeId matches the raw typeId string or any typeIds entry, promotion ids
                // included.
                fGoodsLst = fGoodsLst.Where(e => e.typeId == typeId || e.typeIds.Contains(typeId)).ToList();
            }
            var goodsInfoLst = fGoodsLst.Select(e => e.info).ToArray();
            LastAllGoodsLength = fGoodsLst.Count;
            // The page count rounds up: 45 matches at 20 per page give 3 pages. curPage is clamped
            // into range, so page 5 becomes page 2 and returns items 41 to 45; with no matches the
            // page count is 0, curPage ends at 0 and the result is empty.
            int pageCount = goodsInfoLst.Length / goodsCount;
            pageCount = goodsInfoLst.Length % goodsCount > 0 ? pageCount + 1 : pageCount;
            LastPageCount = pageCount;
            //防止越界
            if (curPage >= pageCount) curPage = pageCount - 1;
            if (curPage < 0) curPage = 0;
            int skipLen = curPage * goodsCount;
            return goodsInfoLst.Skip(skipLen).Take(goodsCount).ToArray();
        }
        /// <summary>
        /// Finds products whose barcode or barCodeList entry equals the code, then applies the
        /// moreParams filters shared with the listing methods; typefilterList compares only the raw
        /// typeId. No paging is done and the paging counters are not touched.
        /// </summary>
        public static string[] GetGoodsByCode(string barCode, string moreParamsStr)
        {
            MoreParams moreParams = new MoreParams { pkgSellOnly = false };
            if (!string.IsNullOrEmpty(moreParamsStr))
            {
                moreParams = Newtonsoft.Json.JsonConvert.DeserializeObject<MoreParams>(moreParamsStr);
            }
            var _goods = GoodsLst.Where(e => (e.barCode == barCode || (e.barCodeList != null && e.barCodeList.Contains(barCode))) && (!moreParams.pkgSellOnly || (moreParams.pkgSellOnly && (e.isSellGoods != "2"))))
                  .AsEnumerable();
            if (!string.IsNullOrEmpty(moreParams.standardGoodsIds))
            {
                var arr = moreParams.standardGoodsIds.Split(',');
                var acceptIds = BuildStandardGoodsAcceptIds(arr, moreParams.matchRelateGoodsId);
                _goods = _goods.Where(e => IsStandardGoodsMatch(e, acceptIds, moreParams.matchRelateGoodsId));
            }
            if (moreParams.typefilterList.Count > 0)
            {
                _goods = _goods.Where(e => moreParams.typefilterList.Contains(e.typeId));
            }

            if (moreParams.warehouseId > 0)
            {
                string warehouseFilter1 = string.Format("\"warehouseId\":{0}}}", moreParams.warehouseId);
                string warehouseFilter2 = string.Format("\"warehouseId\":{0},", moreParams.warehouseId);
                _goods = _goods.Where(e => e.info.Contains(warehouseFilter1) || e.info.Contains(warehouseFilter2));
            }

            if (moreParams.filterStock)
            {
                string pmatch = "\"stockType\":\"01\",";
                _goods = _goods.Where(e => e.info.Contains(pmatch));
            }

            if (moreParams.specialGoodsType)
            {
                string pmatch1 = "\"specialGoodsType\":\"01\",";
                string pmatch2 = "\"specialGoodsType\":\"02\",";
                string pmatch3 = "\"stockType\":\"02\",";
                _goods = _goods.Where(e => !e.info.Contains(pmatch1) && !e.info.Contains(pmatch2) && !e.info.Contains(pmatch3));
            }

            if (moreParams.onlyExportMainSpec)
            {
                string match1 = "\"isSpecGoods\":\"1\",";
                string match2 = "\"hasSpecStockConvert\":0,";
                string match3 = "\"hasSpecStockConvert\":-";
                string match4 = "\"isMainSpecGoods\":\"1\",";

                _goods = _goods.Where(x => !x.info.Contains(match1) || x.info.Contains(match2) || x.info.Contains(match3) || (x.info.Contains(match1) && x.info.Contains(match4) && !x.info.Contains(match2) && !x.info.Contains(match3)));

            }

            // Products other than type 1 are preferred; when every match is type 1, all matches
            // are returned instead.
            var goodsInfoLst = _goods.Where(e => e.goodsType != 1 && (!moreParams.pkgSellOnly || (moreParams.pkgSellOnly && (e.isSellGoods != "2"))));
            if (goodsInfoLst.Count() > 0)
            {
                return goodsInfoLst.Select(e => e.info).ToArray();
            }
            else
            {
                return _goods.Select(e => e.info).ToArray(); //允许返回数据
            }
        }
        /// <summary>
        /// Returns products whose barcode is exactly seven characters with no '.' or '-'; no
        /// goodsType is excluded.
        /// </summary>
        public static string[] GetBarWeigherGoods()
        {
            return GoodsLst.Where(e => !string.IsNullOrEmpty(e.barCode) && e.barCode.Length == 7 && !e.barCode.Contains(".") && !e.barCode.Contains("-")).Select(e => e.info).ToArray();
        }
        /// <summary>
        /// Same barcode rule, limited to products sharing at least one category with the given ids.
        /// </summary>
        public static string[] GetBarWeigherGoodsByTypes(string[] typeId)
        {
            return GoodsLst.Where(e => !string.IsNullOrEmpty(e.barCode) && e.barCode.Length == 7 && !e.barCode.Contains(".") && !e.barCode.Contains("-") && typeId.Intersect(e.typeIds).Any()).Select(e => e.info).ToArray();
        }
        /// <summary>
        /// 通过Id数组获得商品集合
        /// </summary>
        /// <param name="goodsId"></param>
        /// <returns></returns>
        public static string[] GetGoodsByIds(long[] goodsId)
        {
            // Besides the id match, only products with such a seven-character barcode are
            // returned, so a requested id without one is left out.
            return GoodsLst.Where(e => !string.IsNullOrEmpty(e.barCode) && e.barCode.Length == 7 && !e.barCode.Contains(".") && !e.barCode.Contains("-") && goodsId.Contains(e.goodsId)).Select(e => e.info).ToArray();
        }
        /// <summary>
        /// Searches by text and returns at most 50 product JSON strings, recording the full match
        /// count. The filters run much as in GetGoodsByType, with searchGoodsExcludeType added,
        /// before the text match.
        /// </summary>
        public static string[] GetGoodsByQuery(string typeId, string queryStr, bool hidePkgGoods, bool hideFormulaGoods, bool filter, bool filterType2, bool onlyFormula01, string moreParamsStr)
        {
            string queryStrLower = string.IsNullOrEmpty(queryStr) ? queryStr : queryStr.ToLower();

            MoreParams moreParams = new MoreParams { pkgSellOnly = false };
            if (!string.IsNullOrEmpty(moreParamsStr))
            {
                moreParams = Newtonsoft.Json.JsonConvert.DeserializeObject<MoreParams>(moreParamsStr);
            }

            var fGoodsLst = GoodsLst;
            if (filter && FilterGoodsIds.Count > 0)
            {
                fGoodsLst = GoodsLst.Where(e => FilterGoodsIds.Contains(e.goodsId)).ToList();
                if (fGoodsLst.Count == 0) fGoodsLst = GoodsLst;
            }
            if (hidePkgGoods)
            {
                fGoodsLst = fGoodsLst.Where(e => !e.isPkgGoods).ToList();
            }
            if (hideFormulaGoods)
            {
                fGoodsLst = fGoodsLst.Where(e => !e.isFormulaGoods).ToList();
            }
            else if (onlyFormula01)
            {
                fGoodsLst = fGoodsLst.Where(e => e.isFormulaGoods).ToList();
            }
            //需要过滤的分类
            if (moreParams.searchGoodsExcludeType != null && moreParams.searchGoodsExcludeType.Count > 0 && !string.IsNullOrEmpty(queryStr))
            {
                // Excluded categories apply only when there is a query, and they are compared with
                // typeIds entries, not the raw typeId.
                fGoodsLst = fGoodsLst.Where(e => !e.typeIds.Intersect(moreParams.searchGoodsExcludeType).Any()).ToList();
            }
            if (moreParams.partGoodsHideList.Any())
            {
                //商品特殊规则过滤
                fGoodsLst = fGoodsLst.Where(e => !moreParams.partGoodsHideList.Contains(e.typeId)).ToList();
                fGoodsLst = fGoodsLst.Where(e => !moreParams.partGoodsHideList.Intersect(e.typeIds).Any()).ToList();
            }

            if (moreParams.hotLevel != null)
            {
                string filter1 = "\"hotLevel\":" + moreParams.hotLevel.ToString() + ",";//热门等级过滤
                fGoodsLst = fGoodsLst.Where(x => x.info.Contains(filter1)).ToList();
            }

            if (moreParams.filterService)
            {
                string timerMatch = "\"isTimer\":\"1\",";
                string minMatch = "\"stockUnit\":\"min\",";
                string hourMatch = "\"stockUnit\":\"hour\",";
                fGoodsLst = fGoodsLst.Where(x => !x.info.Contains(timerMatch) || (!x.info.Contains(minMatch) && !x.info.Contains(hourMatch))).ToList();
            }

            if (!string.IsNullOrEmpty(moreParams.standardGoodsIds))
            {
                var arr = moreParams.standardGoodsIds.Split(',');
                var acceptIds = BuildStandardGoodsAcceptIds(arr, moreParams.matchRelateGoodsId);
                fGoodsLst = fGoodsLst.Where(e => IsStandardGoodsMatch(e, acceptIds, moreParams.matchRelateGoodsId)).ToList();
            }

            if (moreParams.typefilterList.Count > 0)
            {
                fGoodsLst = fGoodsLst.Where(e => moreParams.typefilterList.Contains(e.typeId)).ToList();
            }

            if (moreParams.warehouseId > 0)
            {
                string warehouseFilter1 = string.Format("\"warehouseId\":{0}}}", moreParams.warehouseId);
                string warehouseFilter2 = string.Format("\"warehouseId\":{0},", moreParams.warehouseId);
                fGoodsLst = fGoodsLst.Where(e => e.info.Contains(warehouseFilter1) || e.info.Contains(warehouseFilter2)).ToList();
            }

            if (moreParams.filterStock)
            {
                string pmatch = "\"stockType\":\"01\",";
                fGoodsLst = fGoodsLst.Where(e => e.info.Contains(pmatch)).ToList();
            }

            if (moreParams.specialGoodsType)
            {
                string pmatch1 = "\"specialGoodsType\":\"01\",";
                string pmatch2 = "\"specialGoodsType\":\"02\",";
                string pmatch3 = "\"stockType\":\"02\",";
                fGoodsLst = fGoodsLst.Where(e => !e.info.Contains(pmatch1) && !e.info.Contains(pmatch2) && !e.info.Contains(pmatch3)).ToList();
            }

            if (moreParams.onlyExportMainSpec)
            {
                string match1 = "\"isSpecGoods\":\"1\",";
                string match2 = "\"hasSpecStockConvert\":0,";
                string match3 = "\"hasSpecStockConvert\":-";
                string match4 = "\"isMainSpecGoods\":\"1\",";
                fGoodsLst = fGoodsLst.Where(x => !x.info.Contains(match1) || x.info.Contains(match2) || x.info.Contains(match3) || (x.info.Contains(match1) && x.info.Contains(match4) && !x.info.Contains(match2) && !x.info.Contains(match3))).ToList();
            }


            string[] goodsInfoLst = new string[] { };
            // Without a category, or with "-1", all products are searched and a barcode may match
            // by prefix or suffix; with a category only a prefix match counts.
            if (string.IsNullOrEmpty(typeId) || typeId == "-1")
            {
                // An exact barcode match is accepted even for the goodsType the filterType2 rule
                // would exclude. Otherwise a product matches by barcode, name substring
                // (case-sensitive), first-letter substring or pinyin substring; pinyin counts only
                // for queries of four or more characters unless the whole pinyin equals the query,
                // so "ab" matches pinyin only when it is exactly "ab". The three stable OrderBy
                // calls leave the list sorted by isSellOut, then sellOutSort, then match priority.
                goodsInfoLst = fGoodsLst.Where(e => ((!string.IsNullOrEmpty(e.barCode) && e.barCode == queryStr)
                    || ((filterType2 ? e.goodsType != 2 : e.goodsType != 1)
                    && ((!string.IsNullOrEmpty(e.barCode) && (e.barCode.StartsWith(queryStr) || e.barCode.EndsWith(queryStr)))
                    || e.goodsName.IndexOf(queryStr) > -1 || (!string.IsNullOrEmpty(e._FirstLetter) && e._FirstLetter.IndexOf(queryStrLower) > -1) || (!string.IsNullOrEmpty(e._Pinyin) && (queryStrLower.Length >= 4 || e._Pinyin == queryStrLower) && e._Pinyin.IndexOf(queryStrLower) > -1))))
                    && (!moreParams.pkgSellOnly || (moreParams.pkgSellOnly && (e.isSellGoods != "2")))
                ).ToList()
                .OrderBy(x => GetMatchPriority(x, queryStrLower))
                .OrderBy(x => x.sellOutSort).OrderBy(x => x.isSellOut)
                .Select(e => e.info).ToArray();
            }
            else
            {
                goodsInfoLst = fGoodsLst.Where(e => (e.typeId == typeId || e.typeIds.Contains(typeId))
                && ((!string.IsNullOrEmpty(e.barCode) && e.barCode == queryStr)
                || ((filterType2 ? e.goodsType != 2 : e.goodsType != 1)
                && ((!string.IsNullOrEmpty(e.barCode) && e.barCode.StartsWith(queryStr))
                || e.goodsName.IndexOf(queryStr) > -1 || (!string.IsNullOrEmpty(e._FirstLetter) && e._FirstLetter.IndexOf(queryStrLower) > -1) || (!string.IsNullOrEmpty(e._Pinyin) && (queryStrLower.Length >= 4 || e._Pinyin == queryStrLower) && e._Pinyin.IndexOf(queryStrLower) > -1))))
                && (!moreParams.pkgSellOnly || (moreParams.pkgSellOnly && (e.isSellGoods != "2")))
                ).ToList()
                .OrderBy(x => GetMatchPriority(x, queryStrLower))
                .OrderBy(x => x.sellOutSort).OrderBy(x => x.isSellOut)
                .Select(e => e.info).ToArray();
            }
            // The total is kept before the list is cut to its first 50.
            LastQueryCount = goodsInfoLst.Length;
            if (goodsInfoLst.Length > 50) goodsInfoLst = goodsInfoLst.Take(50).ToArray();
            return goodsInfoLst;
        }

        /// <summary>
        /// Paged text search with fewer filters than GetGoodsByQuery: no moreParams, and an exact
        /// barcode match does not bypass the goodsType rule. It records both the page count and the
        /// match count; goodsCount must be above zero.
        /// </summary>
        public static string[] GetGoodsByQueryByPage(string typeId, string queryStr, bool hidePkgGoods, bool hideFormulaGoods, int curPage, int goodsCount, bool filter, bool filterType2, string ids)
        {
            var fGoodsLst = GoodsLst;
            if (filter && FilterGoodsIds.Count > 0)
            {
                fGoodsLst = GoodsLst.Where(e => FilterGoodsIds.Contains(e.goodsId)).ToList();
                if (fGoodsLst.Count == 0) fGoodsLst = GoodsLst;
            }
            if (ids != null)
            {
                string[] idsArr = ids.Split(',');
                fGoodsLst = fGoodsLst.Where(e => idsArr.Contains(e.goodsId.ToString())).ToList();
            }
            if (hidePkgGoods)
            {
                fGoodsLst = fGoodsLst.Where(e => !e.isPkgGoods).ToList();
            }
            if (hideFormulaGoods)
            {
                fGoodsLst = fGoodsLst.Where(e => !e.isFormulaGoods).ToList();
            }
            string queryStrLower = string.IsNullOrEmpty(queryStr) ? queryStr : queryStr.ToLower();
            var goodsLst = new List<Goods>();
            if (string.IsNullOrEmpty(typeId) || typeId == "-1")
            {
                goodsLst = fGoodsLst.Where(e => (filterType2 ? e.goodsType != 2 : e.goodsType != 1)
                    && ((!string.IsNullOrEmpty(e.barCode) && (e.barCode == queryStr || e.barCode.StartsWith(queryStr) || e.barCode.EndsWith(queryStr)))
                    || e.goodsName.IndexOf(queryStr) > -1 || (!string.IsNullOrEmpty(e._FirstLetter) && e._FirstLetter.IndexOf(queryStrLower) > -1) || (!string.IsNullOrEmpty(e._Pinyin) && (queryStrLower.Length >= 4 || e._Pinyin == queryStrLower) && e._Pinyin.IndexOf(queryStrLower) > -1))
                ).ToList();
            }
            else
            {
                goodsLst = fGoodsLst.Where(e => (e.typeId == typeId || e.typeIds.Contains(typeId)) && (filterType2 ? e.goodsType != 2 : e.goodsType != 1)
                && ((!string.IsNullOrEmpty(e.barCode) && (e.barCode == queryStr || e.barCode.StartsWith(queryStr))) || e.goodsName.IndexOf(queryStr) > -1 || (!string.IsNullOrEmpty(e._FirstLetter) && e._FirstLetter.IndexOf(queryStrLower) > -1) || (!string.IsNullOrEmpty(e._Pinyin) && (queryStrLower.Length >= 4 || e._Pinyin == queryStrLower) && e._Pinyin.IndexOf(queryStrLower) > -1))
                ).ToList();
            }
            // Sorting by priority first and then by the two stable keys makes isSellOut the main
            // key and sellOutSort the second, with priority deciding within them.
            goodsLst = goodsLst.OrderBy(x => GetMatchPriority(x, queryStrLower)).ToList();
            goodsLst = goodsLst.OrderBy(x => x.sellOutSort).OrderBy(x => x.isSellOut).ToList();
            var goodsInfoLst = goodsLst.Select(e => e.info).ToArray();
            int pageCount = goodsInfoLst.Length / goodsCount;
            pageCount = goodsInfoLst.Length % goodsCount > 0 ? pageCount + 1 : pageCount;
            LastPageCount = pageCount;
            LastQueryCount = goodsInfoLst.Length;
            //防止越界
            if (curPage >= pageCount) curPage = pageCount - 1;
            if (curPage < 0) curPage = 0;
            int skipLen = curPage * goodsCount;
            return goodsInfoLst.Skip(skipLen).Take(goodsCount).ToArray();
        }

        /// <summary>
        /// Excludes type 1 and returns at most 200 products without a barcode, in list order.
        /// </summary>
        public static string[] GetNoBarCodeGoods()
        {
            string[] arr = GoodsLst.Where(e => e.goodsType != 1 && string.IsNullOrEmpty(e.barCode)).Select(e => e.info).ToArray();
            if (arr.Length > 200)
            {
                arr = arr.Take(200).ToArray();
            }
            return arr;
        }
        /// <summary>
        /// Distinct non-empty stockUnit values across every product in GoodsLst.
        /// </summary>
        public static string[] GetAllWeigherUnits()
        {
            return GoodsLst.Where(e => !string.IsNullOrEmpty(e.stockUnit)).Select(e => e.stockUnit).Distinct().ToArray();
        }
        /// <summary>
        /// The three Last getters report the most recent query from any caller, since the values
        /// are static and each query overwrites them.
        /// </summary>
        public static int GetLastPageCount()
        {
            return LastPageCount;
        }
        public static int GetLastAllGoodsLength()
        {
            return LastAllGoodsLength;
        }
        public static int GetLastQueryLength()
        {
            return LastQueryCount;
        }
        /// <summary>
        /// Adds or removes one id without creating duplicates and saves the whole list as JSON
        /// under "filterGoodsIds", which LoadFilter reads back.
        /// </summary>
        public static void SetGoodsShowFlag(long goodsId, bool show)
        {
            if (show)
            {
                if (!FilterGoodsIds.Contains(goodsId)) FilterGoodsIds.Add(goodsId);
            }
            else
            {
                FilterGoodsIds.Remove(goodsId);
            }
            CommCacheData.setItem("filterGoodsIds", Newtonsoft.Json.JsonConvert.SerializeObject(FilterGoodsIds));
        }
        public static bool CheckFilter(long goodsId)
        {
            return FilterGoodsIds.Contains(goodsId);
        }
        /// <summary>
        /// Replaces the list with the stored JSON; an empty entry clears it, which turns the filter
        /// restriction off.
        /// </summary>
        public static void LoadFilter()
        {
            string showIdFunc = CommCacheData.getItem("filterGoodsIds");
            if (string.IsNullOrEmpty(showIdFunc))
            {
                FilterGoodsIds.Clear();
                return;
            }
            FilterGoodsIds = Newtonsoft.Json.JsonConvert.DeserializeObject<List<long>>(showIdFunc);
        }
        /// <summary>
        /// Returns 2200001 when no barcode lies strictly between 2200000 and 2299999. Otherwise it
        /// walks those barcodes in sorted order, advancing a candidate from 2200002, and stops at
        /// the first candidate no product uses: 2200002 and 2200003 give 2200004; 2200001 and
        /// 2200005 give 2200002.
        /// </summary>
        public static string GetNewBarCode()
        {
            int resultCode = 2200001;
            var goods = GoodsLst.Where(e => !string.IsNullOrEmpty(e.barCode)
            && e.barCode.Length == 7 && string.Compare(e.barCode, "2200000") > 0 && string.Compare(e.barCode, "2299999") < 0).ToList(); //2200000-2299999
            goods.Sort((a, b) => { return string.Compare(a.barCode, b.barCode); });
            for (int i = 0; i < goods.Count; i++)
            {
                resultCode++;
                if (goods[i].barCode != resultCode.ToString())
                {
                    var resultStr = resultCode.ToString();
                    var resultGoods = goods.Find(o => o.barCode == resultStr);
                    if (resultGoods == null) break;
                }
            }
            if (goods.Exists(o => o.barCode == resultCode.ToString())) resultCode++;
            return resultCode.ToString();
        }
        /// <summary>
        /// filterIds is a JSON array of product ids, and an empty array means all products. The
        /// result holds every raw typeId string, duplicates included, followed by each split
        /// category id not yet present, so "3,5" appears whole and also as "3" and "5".
        /// </summary>
        public static string GetNotEmptyTypes(string filterIds)
        {
            List<long> ids = Newtonsoft.Json.JsonConvert.DeserializeObject<List<long>>(filterIds);
            string[][] typeIds = null;
            List<string> notEmpty = new List<string>();
            if (ids.Count > 0)
            {
                notEmpty = GoodsLst.Where(e => ids.Contains(e.goodsId)).Select(e => e.typeId).ToList();
                typeIds = GoodsLst.Where(e => ids.Contains(e.goodsId)).Select(e => e.typeIds).ToArray();
            }
            else
            {
                notEmpty = GoodsLst.Select(e => e.typeId).ToList();
                typeIds = GoodsLst.Select(e => e.typeIds).ToArray();
            }
            for (int i = 0; i < typeIds.Length; i++)
            {
                for (int j = 0; j < typeIds[i].Length; j++)
                {
                    if (!notEmpty.Contains(typeIds[i][j]))
                    {
                        notEmpty.Add(typeIds[i][j]);
                    }
                }
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(notEmpty);
        }
        /// <summary>
        /// pTypesAndGoods is a JSON list of key/value pairs whose k is a promotion category id and
        /// whose v is itself a JSON array of product ids. Existing promotion ids are stripped
        /// first, then each pair's category is appended to its products.
        /// </summary>
        public static void SetGoodsPromotionTypes(string pTypesAndGoods)
        {
            List<KeyValue> sortPromotionTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<List<KeyValue>>(pTypesAndGoods);
            for (int i = 0; i < GoodsLst.Count; i++)
            {
                // TakeWhile keeps entries only up to the first empty id or id starting with 'P',
                // so ["3","P7","5"] becomes ["3"]; this expects promotion ids to sit after the
                // ordinary ones.
                if (GoodsLst[i].typeIds.Length > 0) GoodsLst[i].typeIds = GoodsLst[i].typeIds.TakeWhile(e => e.Length > 0 && e[0] != 'P').ToArray();
            }
            for (int i = 0; i < sortPromotionTypes.Count; i++)
            {
                var typeId = sortPromotionTypes[i].k;
                var goodsIds = sortPromotionTypes[i].v;
                var ids = Newtonsoft.Json.JsonConvert.DeserializeObject<List<long>>(goodsIds);
                foreach (var goods in GoodsLst.Where(e => ids.Contains(e.goodsId)))
                {
                    List<string> gTypes = goods.typeIds.ToList();
                    gTypes.Add(typeId);
                    goods.typeIds = gTypes.ToArray();
                    // For a type-2 product with a parent, the parent's typeIds are replaced with
                    // this product's list, so the parent takes the child's ordinary categories
                    // along with the promotion.
                    if (goods.goodsType == 2)
                    {
                        var ge = Newtonsoft.Json.JsonConvert.DeserializeObject<GoodsEx>(goods.info);
                        if (ge != null && ge.parentGoodsId > 0)
                        {
                            var parentGoods = GoodsLst.Find(e => e.goodsId == ge.parentGoodsId);
                            if (parentGoods != null) parentGoods.typeIds = gTypes.ToArray();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the comma-joined ids of products, excluding type 1, whose JSON has suppliers
        /// equal to the given text; with "-1", products with an empty suppliers value are included
        /// too.
        /// </summary>
        public static string GetGoodsIdsBySuppliers(string suppliers)
        {
            string key = "\"suppliers\":\"" + suppliers + "\"";
            string keyNone = "\"suppliers\":\"\"";
            bool isAll = suppliers == "-1";
            var goodsIds = GoodsLst.Where(e => e.goodsType != 1 && (e.info.IndexOf(key) > -1 || (e.info.IndexOf(keyNone) > -1 && isAll))).Select(e => e.goodsId.ToString()).ToArray();
            return string.Join(",", goodsIds);
        }
        /// <summary>
        /// Matches the text "isWeighGoods":true, a boolean rather than a string, and excludes type
        /// 1.
        /// </summary>
        public static string[] GetWeigherGoods()
        {
            string key = "\"isWeighGoods\":true";
            return GoodsLst.Where(e => e.goodsType != 1 && e.info.IndexOf(key) > -1).Select(e => e.info).ToArray();
        }
        /// <summary>
        /// Same conditions as the sellOutIds and sellOutIdsEx lists stored by SaveSessionsGoodsIds,
        /// except that type 1 is left out here and whole JSON is returned.
        /// </summary>
        public static string[] GetSellOutGoods()
        {
            return GoodsLst.Where(e => e.goodsType != 1 && e.isSellOut == "1").Select(e => e.info).ToArray();
        }
        public static string[] GetSellOutGoodsEx()
        {
            return GoodsLst.Where(e => e.goodsType != 1 && e.isSellOut == "0" && e.saleCopiesLimit > 0).Select(e => e.info).ToArray();
        }
        internal static string GetByHasMemberPoints()
        {
            //首先只剔除零值
            string memberPonitsZeroMatch = "\"memberPoints\":0,";
            string discountZeroMatch = "\"discountPrice\":0,";
            string memberPriceZeroMatch = "\"memberPrice\":0,";
            // Keeps products whose JSON lacks the text memberPoints 0 and discountPrice 0 followed
            // by a comma, has no subGoodsList, and has memberPrice 0. It serializes the Goods
            // objects themselves, so the result is a JSON array of objects rather than of JSON
            // strings.
            var vv = GoodsLst.Where(x => !x.info.Contains(memberPonitsZeroMatch))
                .Where(x => !x.info.Contains(discountZeroMatch))
                .Where(x => !x.info.Contains("subGoodsList"))
                .Where(x => x.info.Contains(memberPriceZeroMatch)); //特意加入member价
            return JsonConvert.SerializeObject(vv);
        }
        /// <summary>
        /// 获取服务商品
        /// </summary>
        /// <param name="goodsName"></param>
        /// <returns></returns>
        internal static string[] GetServicesGoods(string goodsName)
        {
            // Timed products are those with isTimer "1" and stockUnit "min" or "hour", matched as
            // JSON text with trailing commas. A name filter checks goodsName or the lower-cased
            // pinyin case-sensitively, so a query containing upper-case letters cannot match the
            // pinyin.
            string timerMatch = "\"isTimer\":\"1\",";
            string minMatch = "\"stockUnit\":\"min\",";
            string hourMatch = "\"stockUnit\":\"hour\",";
            string[] result = new string[] { };
            if (string.IsNullOrEmpty(goodsName))
            {
                result = GoodsLst.Where(x => x.info.Contains(timerMatch) && (x.info.Contains(minMatch) || x.info.Contains(hourMatch))).Select(x => x.info).ToArray();
            }
            else
            {
                result = GoodsLst.Where(x => x.info.Contains(timerMatch) && (x.info.Contains(minMatch) || x.info.Contains(hourMatch)))
                    .Where(x => x.goodsName.Contains(goodsName) || x._Pinyin.Contains(goodsName))
                    .Select(x => x.info).ToArray();
            }
            return result;
        }

        /// <summary>
        /// Next serial number: the highest goodsSn in GoodsLst plus one, or 1 when the list is
        /// empty.
        /// </summary>
        internal static int GetMaxGoodsSn()
        {
            var goodsMax = GoodsLst.OrderByDescending(x => x.goodsSn).FirstOrDefault();
            return goodsMax == null ? 1 : goodsMax.goodsSn + 1;
        }

        /// <summary>
        /// Returns category records for the given products from the static list Sort loaded; with
        /// no ids it returns that whole list. Matching uses the same id widening as the
        /// standard-goods filter.
        /// </summary>
        internal static string GetGoodsTypeIdsByGoodsIds(string goodsIds, bool matchRelateGoodsId = false)
        {
            if (string.IsNullOrEmpty(goodsIds))
            {
                return JsonConvert.SerializeObject(goodsTypeInfos);
            }

            var arr = goodsIds.Split(',');
            var acceptIds = BuildStandardGoodsAcceptIds(arr, matchRelateGoodsId);
            var matchedGoodsLst = GoodsLst.Where(x => IsStandardGoodsMatch(x, acceptIds, matchRelateGoodsId));

            // Categories matching a raw typeId come first, then those found through each typeIds
            // entry in order, without repeats; a comma-joined typeId matches no record directly
            // and is covered by its split entries.
            var typeIds = matchedGoodsLst.Select(x => x.typeIds).Distinct();
            var typeIdList = matchedGoodsLst.Select(x => x.typeId);
            var fggsd = goodsTypeInfos.Where(x => typeIdList.Contains(x.typeId.ToString())).ToList();

            foreach (var arr1 in typeIds)
            {
                for (int j = 0; j < arr1.Length; j++)
                {
                    var it = arr1[j];
                    var tggt = goodsTypeInfos.FirstOrDefault(x => x.typeId.ToString() == it);
                    if (tggt != null)
                    {
                        if (!fggsd.Contains(tggt))
                        {
                            fggsd.Add(tggt);
                        }
                    }
                }
            }

            return JsonConvert.SerializeObject(fggsd);
        }

        /// <summary>
        /// Ranks a search hit, lower first: 1 exact name, 2 exact first letters, 3 first letters
        /// starting with the query, 4 pinyin or name starting with it, else 5. For the query "xh",
        /// a product whose first letters are "xhc" ranks 3. Add and Set store "" rather than null
        /// in both search fields.
        /// </summary>
        private static int GetMatchPriority(Goods item, string keyword)
        {
            if (string.IsNullOrEmpty(keyword))
            {
                return 5;
            }

            if (item == null)
            {
                return 5;
            }

            if (item.goodsName == keyword) return 1;

            if (item._FirstLetter == keyword) return 2;

            if (item._FirstLetter.StartsWith(keyword)) return 3;

            if (item._Pinyin.StartsWith(keyword)) return 4;

            if (item.goodsName.StartsWith(keyword)) return 4;

            return 5;
        }

        /// <summary>
        /// Every product with isFormulaGoods set, which includes any whose source value was not
        /// "0".
        /// </summary>
        internal static string[] GetFormulaGoods()
        {
            return GoodsLst.Where(x => x.isFormulaGoods).Select(x => x.info).ToArray();
        }

        /// <summary>
        /// goodsNames: goodsId: 0
        /// </summary>
        /// <param name="goodsNames"></param>
        /// <returns></returns>
        internal static List<CamAddGoodsItem> GetGoodsIdListByGoodsName(List<CamAddGoodsItem> goodsNames)
        {
            // Fills goodsId in place from the first product with exactly that name, in GoodsLst
            // order. The returned list keeps items with a positive goodsId, so an item that
            // already had one stays even when no name matched.
            foreach (var item in goodsNames)
            {
                var goods = GoodsLst.FirstOrDefault(x => x.goodsName == item.goodsName);
                if (goods != null)
                {
                    item.goodsId = goods.goodsId;
                }
            }

            return goodsNames.Where(x => x.goodsId > 0).ToList();
        }
    }
    #endregion
}
