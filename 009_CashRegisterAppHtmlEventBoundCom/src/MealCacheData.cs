/*
 * Keeps the state for the dining tables: key/value strings in SQLite, in-memory dictionaries of
 * table details and statuses, the union groups read from each status JSON, meal-code numbering,
 * and several mapping and log tables. At start-up, InitTableDetailsFromDB loads the saved detail
 * JSON from the cache store and rebuilds the status and union collections from it. SetTableDetail
 * is the main write path: under a lock it checks for conflicts, replaces the detail, updates the
 * status and union rows, then assigns TableJsonData. That assignment raises a flag, and a
 * background thread checks the flag every three seconds and writes the JSON back. The remaining
 * methods read or write SQLite tables directly through SqliteAccessMeal, SqliteAccessOrder and the
 * printer stores, with no shared in-memory state.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.MealClusterService.Components.TransData;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using CashRegisterApp.Common.Tools;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 点餐桌台缓存数据
    /// </summary>
    public class MealCacheData
    {
        #region 键值对缓存
        /// <summary>
        /// 更新缓存值
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        /// <returns></returns>
        public static string SetItem(string key, string value)
        {
            // The same parameter list serves both the existence lookup and the insert or update
            // that follows, so @key and @value are built only once.
            List<SQLiteParameter> paras = new List<SQLiteParameter>()
            {
                new SQLiteParameter("@key", key),
                new SQLiteParameter("@value", value ?? ""),
            };
            // A row counts as present only when its k comes back non-null and non-empty, so a
            // missing key leads to an insert and an existing key to an update.
            object cacheVal = SqliteAccessMeal.ExecuteScalar("select k from t_saas_cache where k = @key", paras);
            if (cacheVal == null || string.IsNullOrEmpty(cacheVal.ToString()))
            {
                // Returns the affected-row count as text, for example "1" after a new key is
                // inserted.
                return SqliteAccessMeal.ExecuteNonQuery("insert into t_saas_cache(k,v) values(@key,@value)", paras).ToString();
            }
            else
            {
                // Overwrites only v. The key column is left as it was, so each key keeps a single
                // row.
                return SqliteAccessMeal.ExecuteNonQuery("update t_saas_cache set v=@value where k=@key", paras).ToString();
            }
        }

        /// <summary>
        /// 根据 Key 查询缓存值
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns></returns>
        public static string GetItem(string key)
        {
            List<SQLiteParameter> paras = new List<SQLiteParameter>()
            {
                new SQLiteParameter("@key", key),
            };
            // A lookup with no row returns "", the same as a stored empty value, so callers cannot
            // tell the two apart.
            object cacheVal = SqliteAccessMeal.ExecuteScalar("select v from t_saas_cache where k = @key", paras);
            if (cacheVal != null)
            {
                return cacheVal.ToString();
            }
            return "";
        }

        /// <summary>
        /// (缓存库)更新缓存值
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        /// <returns></returns>
        public static string SetItemCache(string key, string value)
        {
            // Same upsert as SetItem but against the SqliteAccessMealCache store. SaveMealData
            // writes the "tableJsonData" key here.
            List<SQLiteParameter> paras = new List<SQLiteParameter>()
            {
                new SQLiteParameter("@key", key),
                new SQLiteParameter("@value", value ?? ""),
            };
            object cacheVal = SqliteAccessMealCache.ExecuteScalar("select k from t_saas_cache where k = @key", paras);
            if (cacheVal == null || string.IsNullOrEmpty(cacheVal.ToString()))
            {
                return SqliteAccessMealCache.ExecuteNonQuery("insert into t_saas_cache(k,v) values(@key,@value)", paras).ToString();
            }
            else
            {
                return SqliteAccessMealCache.ExecuteNonQuery("update t_saas_cache set v=@value where k=@key", paras).ToString();
            }
        }

        /// <summary>
        /// (缓存库)根据 Key 查询缓存值
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns></returns>
        public static string GetItemCache(string key)
        {
            List<SQLiteParameter> paras = new List<SQLiteParameter>()
            {
                new SQLiteParameter("@key", key),
            };
            // Reads from the cache store. InitTableDetailsFromDB uses it to reload the saved table
            // detail JSON.
            object cacheVal = SqliteAccessMealCache.ExecuteScalar("select v from t_saas_cache where k = @key", paras);
            if (cacheVal != null)
            {
                return cacheVal.ToString();
            }
            return "";
        }
        #endregion

        #region 桌台实现
        /// <summary>
        /// 本地重餐已点信息集合
        /// </summary>
        private static List<string> lstNeedUptOrderNos = new List<string>();

        /// <summary>
        /// 桌台名称文字类型集合
        /// </summary>
        public static ConcurrentDictionary<string, string> dirTableInfo = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 桌台ID顺序集(默认读所有桌台)
        /// </summary>
        private static volatile List<string> lstTableIdOrder = new List<string>();

        /// <summary>
        /// Guards the merge of dirTableInfo and the replacement of lstTableIdOrder in
        /// GetAllTableNames, so both change as one step.
        /// </summary>
        private static object _tableInfoLocker = new object();

        /// <summary>
        /// Serializes SetTableUnionInfo, which removes and adds rows in lstTableUnionInfo and then
        /// recomputes iTableUnionIdx.
        /// </summary>
        private static object _tableUnionLocker = new object();

        /// <summary>
        /// Serializes SetTableDetail, so the conflict check, the replacement and the checkSign
        /// update for a table happen without interleaving.
        /// </summary>
        private static object _locker = new object();

        /// <summary>
        /// 桌台状态信息集
        /// </summary>
        private static volatile ConcurrentDictionary<string, TableStatus> dirTableStatus = new ConcurrentDictionary<string, TableStatus>();

        /// <summary>
        /// 桌台详细信息集
        /// </summary>
        private static volatile ConcurrentDictionary<string, TableDetail> dirTableDetail = new ConcurrentDictionary<string, TableDetail>();

        /// <summary>
        /// 桌台联台缓存数据
        /// </summary>
        private static List<TableUnionInfo> lstTableUnionInfo = new List<TableUnionInfo>();

        /// <summary>
        /// 桌台状态集合 (原 dirTableStatus 集合，是通过数据库同步，有可能查询数据未全部回来，导致联台数据不全)
        /// </summary>
        public static List<TableStatus> lstStatusInfoLst = new List<TableStatus>();

        /// <summary>
        /// 桌台联台ID
        /// </summary>
        private static int iTableUnionIdx = 1;

        /// <summary>
        /// 是否需要将桌台详细信息保存到DB中
        /// </summary>
        private static bool tableJsonSetting = false;

        /// <summary>
        /// 保存桌台详细信息线程
        /// </summary>
        private static Thread ThreadSetTableJson = null;

        /// <summary>
        /// 桌台详细信息 JSON 格式
        /// </summary>
        private static string tableJsonData;

        /// <summary>
        /// Assigning this property stores the JSON and schedules it for the background write.
        /// Assigning the backing field directly, as the loading methods do, schedules nothing.
        /// </summary>
        public static string TableJsonData
        {
            get { return tableJsonData; }
            set
            {
                tableJsonData = value;
                // Each set only raises the flag, so repeated sets between two writer ticks
                // collapse into one write of the newest JSON.
                SetItemUnSync();
            }
        }

        /// <summary>
        /// 异步将桌台详细信息集合存到缓存库
        /// </summary>
        static void SetItemUnSync()
        {
            // The flag is raised before the thread check, so a thread created by this very call
            // finds work on its first tick.
            tableJsonSetting = true;

            // A thread is created only while the field is null. After that, calls just raise the
            // flag for the loop that is already running.
            if (ThreadSetTableJson == null)
            {
                ThreadSetTableJson = new Thread(ThreadSetTableJsonHandler);
                // A background thread does not keep the process alive when the foreground threads
                // end.
                ThreadSetTableJson.IsBackground = true;
                ThreadSetTableJson.Priority = ThreadPriority.Normal;
                ThreadSetTableJson.Start();
            }
        }

        /// <summary>
        /// 异步将桌台详细信息集合存到缓存库
        /// </summary>     
        static void ThreadSetTableJsonHandler()
        {
            // Runs for the life of the process and never exits.
            while (true)
            {
                // Writes at most once per three-second interval. For example, five SetTableDetail
                // calls within one interval produce a single write.
                SaveMealData();
                Thread.Sleep(3000);
            }
        }

        /// <summary>
        /// 保存桌台数据
        /// </summary>
        public static void SaveMealData()
        {
            // The flag is cleared before the write. A set that arrives during the write raises it
            // again, so the following tick writes the newer tableJsonData.
            if (tableJsonSetting)
            {
                tableJsonSetting = false;
                // Stores the whole serialized detail dictionary under one key in the cache store.
                // InitTableDetailsFromDB reads it back under the same key.
                SetItemCache("tableJsonData", tableJsonData);
            }
        }

        /// <summary>
        /// 初始化 桌台 详细信息 数据
        /// </summary>
        public static void InitTableDetailsFromDB()
        {
            // Assigned to the field, not the property, so loading saved data does not schedule a
            // write of the same data.
            tableJsonData = GetItemCache("tableJsonData");
            if (!string.IsNullOrEmpty(tableJsonData))
            {
                // The stored JSON is the serialized dirTableDetail, an object keyed by tableId
                // whose values are TableDetail entries.
                var tableDetailDirTemp = JsonConvert.DeserializeObject<Dictionary<string, TableDetail>>(tableJsonData);
                // A stored JSON "null" deserializes to null, so it is replaced with an empty map
                // rather than left to fail below.
                if (tableDetailDirTemp == null)
                {
                    tableDetailDirTemp = new Dictionary<string, TableDetail>();
                }
                // The dictionary is replaced as a whole. The field is volatile, so other threads
                // read the new instance on their next access.
                dirTableDetail = new ConcurrentDictionary<string, TableDetail>(tableDetailDirTemp);

                // With no saved details, dirTableStatus keeps whatever it already held.
                if (dirTableDetail.Count > 0)
                {
                    // Statuses are rebuilt from each detail's statusJson and otherParams. tableNm
                    // and tableSn stay empty here; GetAllTableStatus fills them later from
                    // lstStatusInfoLst.
                    var _dirTableStatus = new ConcurrentDictionary<string, TableStatus>();
                    foreach (var item in dirTableDetail.Values)
                    {
                        // TryAdd keeps the first entry if two details carry the same tableId.
                        _dirTableStatus.TryAdd(item.tableId, new TableStatus()
                        {
                            tableId = item.tableId,
                            statusJson = item.statusJson,
                            otherParams = item.otherParams
                        });
                    }
                    dirTableStatus = _dirTableStatus;
                }
            }

            // Runs even when no detail JSON was saved. The union rebuild then works from whatever
            // dirTableDetail holds.
            InitTablesStatusInfoFromDB();
            RefreshTableUnionInfoLst();
        }

        /// <summary>
        /// 从缓存中加载 桌台已点状态信息
        /// </summary>
        static void InitTablesStatusInfoFromDB()
        {
            // "mealtables" is the table list kept by CommCacheData. GetAllTableNames reads the
            // same key.
            string strJson = CommCacheData.getItem("mealtables");
            if (string.IsNullOrEmpty(strJson))
            {
                return;
            }
            // Each element of the parsed JSON is read as one table object with tableId, tableNm,
            // tableSn, parentTermId and otherParams.
            List<JToken> lst = JToken.Parse(strJson).ToList();
            // The list is cleared only when the JSON is present. When the key is empty, the
            // earlier contents stay.
            lstStatusInfoLst.Clear();
            for (int i = 0; i < lst.Count; i++)
            {
                string tableId = GetValueFromJToken(lst[i], "tableId", "");
                string tableNm = GetValueFromJToken(lst[i], "tableNm", "");
                // For an object-valued field, GetValueFromJToken returns its JSON text, which is
                // then deserialized into TableDetailOtherParams.
                string otherParms_2 = GetValueFromJToken(lst[i], "otherParams", "");
                TableDetailOtherParams _otherParams = new TableDetailOtherParams();
                if (!string.IsNullOrEmpty(otherParms_2))
                {
                    _otherParams = JsonConvert.DeserializeObject<TableDetailOtherParams>(otherParms_2);
                }
                // Entries with no tableId are dropped, so every placeholder can be looked up by
                // id.
                if (!string.IsNullOrEmpty(tableId))
                {
                    // Builds a placeholder status with zero guests, zero amount and seatStatus
                    // "01". GetAllTableStatus returns it for tables that have no live status.
                    lstStatusInfoLst.Add(new TableStatus()
                    {
                        tableId = tableId,
                        statusJson = JsonConvert.SerializeObject(new TableStatusInfo()
                        {
                            guestsCount = "0",
                            orderAmt = "0",
                            seatStatus = "01",
                        }),
                        tableNm = tableNm,
                        tableSn = GetValueFromJToken(lst[i], "tableSn", ""),
                        parentTermId = GetValueFromJToken(lst[i], "parentTermId", ""),
                        otherParams = _otherParams,
                    });
                }
            }
        }

        /// <summary>
        /// 根据 桌台已点信息集合 刷新到 联台信息集合
        /// </summary>
        static void RefreshTableUnionInfoLst()
        {
            // The list is cleared here, and each SetTableUnionInfo call below takes
            // _tableUnionLocker for its own table.
            lstTableUnionInfo.Clear();
            // ToList takes a snapshot, so the loop does not run over a dictionary that
            // SetTableDetail may be changing at the same time.
            foreach (var tableDetail in dirTableDetail.Values.ToList())
            {
                SetTableUnionInfo(tableDetail);
            }
        }

        /// <summary>
        /// 设置桌台的联台信息
        /// </summary>
        /// <param name="table"></param>
        static void SetTableUnionInfo(TableDetail table)
        {
            try
            {
                lock (_tableUnionLocker)
                {
                    // Without statusJson the method returns before removing anything, so this
                    // table's previous union rows stay in the list.
                    if (string.IsNullOrEmpty(table.statusJson))
                    {
                        return;
                    }
                    // A parse failure is caught below and only logged, leaving the list as it was
                    // before this call.
                    JToken statusInfoJToken = JToken.Parse(table.statusJson);
                    JToken unionInfoJToken = GetTokenFromJToken(statusInfoJToken, "unionInfo");//联台信息
                    //删除已经存在的数据
                    for (int i = lstTableUnionInfo.Count - 1; i > -1; i--)
                    {
                        // Removes only the rows whose main table is this one. Rows listing this
                        // table as a member of another main table are left alone.
                        if (table.tableId == lstTableUnionInfo[i].mainTableId)
                        {
                            lstTableUnionInfo.RemoveAt(i);
                        }
                    }
                    //添加到集合
                    if (unionInfoJToken != null)
                    {
                        // unionTableList holds the member tables and unionTableName the group's
                        // display name.
                        JToken unionTableList = GetTokenFromJToken(unionInfoJToken, "unionTableList");//联台集合
                        string unionTableName = GetValueFromJToken(unionInfoJToken, "unionTableName", "");//联台名称
                        if (unionTableList != null)
                        {
                            // Each member becomes one row pointing at this main table. For
                            // example, main T1 with members [T1, T2, T3] named "联1" gives three
                            // rows, all with mainTableId T1.
                            List<JToken> unionTableLst = unionTableList.ToList();
                            for (int i = 0; i < unionTableLst.Count; i++)
                            {
                                // A member without tableId is still added, with an empty id.
                                string tmpTableId = GetValueFromJToken(unionTableLst[i], "tableId", "");
                                lstTableUnionInfo.Add(new TableUnionInfo()
                                {
                                    mainTableId = table.tableId,
                                    tableId = tmpTableId,
                                    unionTableName = unionTableName,
                                });
                            }
                        }
                    }
                    //刷新联台索引
                    RefreshTableUnionIdx();
                }
            }
            catch (Exception ex)
            {
                // Any error while reading the union JSON is logged and otherwise ignored, so
                // SetTableDetail still continues after this call.
                Log.Write(LogType.Exception, RenriTecConfig.zh("缓存联台数据异常"), ex.Message);
            }
        }

        /// <summary>
        /// 刷新联台数量，自动生成联台名称的下一个数量
        /// </summary>
        static void RefreshTableUnionIdx()
        {
            // An empty union list resets the next union number to 1.
            if (lstTableUnionInfo.Count == 0)
            {
                iTableUnionIdx = 1;
                return;
            }
            for (int i = 0; i < lstTableUnionInfo.Count; i++)
            {
                // Only names that begin with the text returned by RenriTecConfig.zh("联") are
                // counted.
                if (!string.IsNullOrEmpty(lstTableUnionInfo[i].unionTableName) && lstTableUnionInfo[i].unionTableName.StartsWith(RenriTecConfig.zh("联")))
                {
                    int _iTableUnionIdx;
                    // Substring(1) drops the first character and parses the rest. For example,
                    // with the index at 1, a name "联3" raises it to 4, and a later "联2" leaves it
                    // at 4. A suffix that is not a number is skipped.
                    if (int.TryParse(lstTableUnionInfo[i].unionTableName.Substring(1), out _iTableUnionIdx) && _iTableUnionIdx >= iTableUnionIdx)
                    {
                        iTableUnionIdx = _iTableUnionIdx + 1;
                    }
                }
            }
        }

        /// <summary>
        /// 刷新缓存的桌台数据 (需要再次从 缓存库 数据同步实时缓存数据)
        /// </summary>
        public static void RefreshCacheData()
        {
            // Rebuilds from the JSON already in memory rather than from the store, and does
            // nothing while no JSON has been loaded or set.
            if (!string.IsNullOrEmpty(tableJsonData))
            {
                var tableDetailDirTemp = JsonConvert.DeserializeObject<Dictionary<string, TableDetail>>(tableJsonData);
                if (tableDetailDirTemp == null)
                {
                    tableDetailDirTemp = new Dictionary<string, TableDetail>();
                }
                dirTableDetail = new ConcurrentDictionary<string, TableDetail>(tableDetailDirTemp);

                if (dirTableDetail.Count > 0)
                {
                    var _dirTableStatus = new ConcurrentDictionary<string, TableStatus>();
                    foreach (var item in dirTableDetail.Values)
                    {
                        _dirTableStatus.TryAdd(item.tableId, new TableStatus()
                        {
                            tableId = item.tableId,
                            statusJson = item.statusJson,
                            otherParams = item.otherParams
                        });
                    }
                    dirTableStatus = _dirTableStatus;
                }

                // The union rebuild happens only inside this branch, so it is skipped when
                // tableJsonData is empty.
                RefreshTableUnionInfoLst();
            }
        }

        /// <summary>
        /// 获取当前联台号索引
        /// </summary>
        /// <returns></returns>
        public static int GetCurUnionIdx()
        {
            // The value that RefreshTableUnionIdx last computed: one more than the highest "联n"
            // number in use, or 1 when no union rows exist.
            return iTableUnionIdx;
        }
        /// <summary>
        /// 根据临时桌号，获取联台主号ID
        /// </summary>
        /// <param name="tableId"></param>
        /// <returns></returns>
        public static string GetTableUnionId(string tableId)
        {
            // Linear scan that returns the first match. A main table listed among its own members
            // matches itself.
            for (int i = 0; i < lstTableUnionInfo.Count; i++)
            {
                if (lstTableUnionInfo[i].tableId == tableId)
                {
                    return lstTableUnionInfo[i].mainTableId;
                }
            }
            return "";
        }

        /// <summary>
        /// 根据桌台联台数据，重新整合单个桌台状态信息
        /// </summary>
        /// <param name="tableStatus">客户端桌台状态数据</param>
        public static void GetTableUnionInfoForStatusInfo(TableStatus tableStatus)
        {
            var unionTableId = GetTableUnionId(tableStatus.tableId);
            // A table that is not in a union, or that is itself the main table, keeps its own
            // status unchanged.
            if (unionTableId == "0" || string.IsNullOrEmpty(unionTableId) || unionTableId == tableStatus.tableId)
            {
                return;
            }
            TableStatus unionTableStatus;
            // If the main table has no live status, the member's status is left as it is.
            if (!dirTableStatus.TryGetValue(unionTableId, out unionTableStatus))
            {
                return;
            }
            if (string.IsNullOrEmpty(unionTableStatus.statusJson))
            {
                return;
            }
            // The main table's status is parsed so its unionInfo and summary fields can be copied
            // onto the member.
            JToken unionTableStatusJToken = JToken.Parse(unionTableStatus.statusJson);
            JToken unionInfoJToken = GetTokenFromJToken(unionTableStatusJToken, "unionInfo");//联台信息
            //根据联台数据，替换桌台状态信息中的联台信息，并更新统计状态
            if (string.IsNullOrEmpty(tableStatus.statusJson))
            {
                return;
            }
            // The member's status JSON receives the main table's seat state, amounts, guest count
            // and opening times. Each value is written as a string, and a missing field becomes
            // "".
            JToken statusJToken = JToken.Parse(tableStatus.statusJson);
            statusJToken["unionInfo"] = unionInfoJToken;
            statusJToken["seatStatus"] = GetValueFromJToken(unionTableStatusJToken, "seatStatus", "");
            statusJToken["orderAmt"] = GetValueFromJToken(unionTableStatusJToken, "orderAmt", "");
            statusJToken["guestsCount"] = GetValueFromJToken(unionTableStatusJToken, "guestsCount", "");
            statusJToken["openTmEx"] = GetValueFromJToken(unionTableStatusJToken, "openTmEx", "");
            statusJToken["openTm"] = GetValueFromJToken(unionTableStatusJToken, "openTm", "");
            statusJToken["needPayAmt"] = GetValueFromJToken(unionTableStatusJToken, "needPayAmt", "");
            // Overwrites statusJson on the caller's object, so the change is visible wherever that
            // TableStatus instance is held.
            tableStatus.statusJson = JsonConvert.SerializeObject(statusJToken);
        }

        /// <summary>
        /// 检查是否需要生成重餐牌号，如需要则生成，并保持到缓存中
        /// </summary>
        /// <param name="data"></param>
        public static string CheckAndCreateMealCode(TableDetail data)
        {
            try
            {
                // A detailJson that cannot be parsed ends in the catch below, and "" is returned.
                TableDetailModel tableDetailModel = JsonConvert.DeserializeObject<TableDetailModel>(data.detailJson);
                // A table that already has a mealCode is skipped, so repeated saves of the same
                // order keep the code it got first.
                if (string.IsNullOrEmpty(tableDetailModel.mealCode) && !tableDetailModel.barModel)//吧台点餐不生成牌号
                {
                    if (tableDetailModel.statusInfo.seatStatus == "03" || tableDetailModel.statusInfo.seatStatus == "04")//就餐中和未点餐开台
                    {
                        // Every call that reaches here advances the stored counter, whether or not
                        // the caller keeps the returned code.
                        string mealCode = CreateMealCode();
                        Log.Write(LogType.Normal, "创建重餐牌号", string.Format("桌台[{0}],牌号[{1}]", tableDetailModel.tableNm, mealCode));
                        //将牌号保存到 JSON 格式
                        JToken jo = JObject.Parse(data.detailJson);
                        jo["mealCode"] = mealCode;
                        // Changes the caller's TableDetail in place. The code only reaches the
                        // cache when that detail is later saved.
                        data.detailJson = JsonConvert.SerializeObject(jo);
                        return mealCode;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Exception, "创建重餐牌号", ex.Message);
            }
            // "" means no code was created, either because the conditions were not met or because
            // an error occurred.
            return "";
        }

        /// <summary>
        /// 创建重餐牌号
        /// </summary>
        /// <returns></returns>
        private static string CreateMealCode()
        {
            // The counter is stored under a key that ends in the business date from
            // GetNowDataByBusiHours, so numbering starts over on each business day.
            string offLineMealCode = CommCacheData.getItem("offLineMealCode_" + GetNowDataByBusiHours());

            string shopSetInfoStr = CommCacheData.getItem("shopSetInfo");
            // Without "shopSetInfo" the prefix is empty and the range is 1 to 999.
            ShopSetInfo ShopSetInfo = !string.IsNullOrEmpty(shopSetInfoStr) ? JsonConvert.DeserializeObject<ShopSetInfo>(shopSetInfoStr) : null;
            string mealCodePre = ShopSetInfo != null ? ShopSetInfo.shopSetInfoMealCodePre : "";
            string mealStartCode = ShopSetInfo != null ? ShopSetInfo.mealCodeStart : "1";
            string mealEndCode = ShopSetInfo != null ? ShopSetInfo.mealCodeEnd : "999";
            int mealCode;
            if (!string.IsNullOrEmpty(offLineMealCode))
            {
                //如果重换开始编号比上一次还大，重新给重餐编号，要不然就等于上一次编号
                string tempOffLineMealCode = offLineMealCode;

                // A stored value outside the configured range restarts at the start value. For
                // example, with range 1 to 999, a stored 1000 gives 1.
                if (int.Parse(offLineMealCode) < int.Parse(mealStartCode) || int.Parse(offLineMealCode) > int.Parse(mealEndCode))
                {
                    tempOffLineMealCode = mealStartCode;
                }
                mealCode = int.Parse(tempOffLineMealCode);
            }
            else
            {
                mealCode = int.Parse(mealStartCode);
            }
            // The code returned is built from the current counter, before the increment below.
            // With a stored 5 and an interval of 1, the call returns prefix+"5" and stores 6.
            string saveCode = mealCodePre + mealCode.ToString();
            int intervalNum = 1;

            // An empty setting or "1" selects sequential numbering; "2" selects random codes
            // further down.
            string mealCodeType = CommCacheData.getItem("mealCodeType");//重餐号更新方式  1：重餐顺序   2：随机生成
            if (string.IsNullOrEmpty(mealCodeType) || mealCodeType == "1")//顺序方式，再获取更新模式
            {
                string mealCodeModel = CommCacheData.getItem("mealCodeModel"); //重餐号模式 1：固定值 2:每次随机 （逐条/整单 依次递增  ）
                // An empty setting or "1" uses a fixed step, which defaults to 1 when
                // fixedIntervalNum is empty.
                if (string.IsNullOrEmpty(mealCodeModel) || mealCodeModel == "1")
                {
                    string fixedIntervalNum = CommCacheData.getItem("fixedIntervalNum"); //递增间隔数 目前使用的重餐号生成方式是数量固定
                    if (string.IsNullOrEmpty(fixedIntervalNum))
                    {
                        fixedIntervalNum = "1";
                    }
                    // A non-numeric setting makes int.Parse throw. CheckAndCreateMealCode catches
                    // it, logs it and returns "".
                    intervalNum = int.Parse(fixedIntervalNum);
                }

                // Model "2" picks a random step from 1 to randomIntervalNum inclusive. With the
                // default of 3, the step is 1, 2 or 3. Any other model value leaves the step at 1.
                if (mealCodeModel == "2")
                {
                    string randomIntervalNum = CommCacheData.getItem("randomIntervalNum"); //递增间隔数 目前使用的重餐号生成方式是随机数
                    if (string.IsNullOrEmpty(randomIntervalNum))
                    {
                        randomIntervalNum = "3";
                    }
                    intervalNum = _getRandomInt(1, int.Parse(randomIntervalNum));
                }
            }
            // No upper bound is checked here. A counter that passes the end value is caught by the
            // range check on the next call: with end 999, a stored 1000 restarts at the start
            // value.
            mealCode = mealCode + intervalNum;

            //随机方式
            if (mealCodeType == "2")
            {
                // A JSON list of recently issued random codes. New codes are drawn outside this
                // list.
                string randomCodeArrStr = CommCacheData.getItem("randomCodeArr"); //记录最近10条数据，避免重复到相同的牌号
                List<int> randomCodeArr = !string.IsNullOrEmpty(randomCodeArrStr) ? JsonConvert.DeserializeObject<List<int>>(randomCodeArrStr) : new List<int>();

                // When the range leaves fewer free numbers than the list holds, the list is
                // emptied. For example, with range 1 to 15, 15-1-10=4, so a list of 5 codes is
                // cleared.
                if (int.Parse(mealEndCode) - int.Parse(mealStartCode) - 10 < randomCodeArr.Count)
                {
                    //如果牌照设置的范围较小，需要小于10是，清空记录数组
                    randomCodeArr.Clear();
                }
                // Draws a random code in the configured range that does not appear in the recent
                // list.
                int randMealCode = _getMealCodeRandom(int.Parse(mealStartCode), int.Parse(mealEndCode), randomCodeArr);
                // For a range of at most 95 numbers, the history keeps one fifth of them (integer
                // division); otherwise it keeps 20. For example, 1 to 50 keeps 10 and 1 to 999
                // keeps 20.
                int Totallen = int.Parse(mealEndCode) - int.Parse(mealStartCode) + 1;
                int LastNum = 20;
                if (Totallen >= 0 && Totallen <= 95)
                {
                    LastNum = Totallen / 5;
                }

                // Drops the oldest code before adding the new one, so the list stays near its
                // length limit.
                if (randomCodeArr.Count >= LastNum)
                {
                    randomCodeArr.RemoveAt(0);
                }
                randomCodeArr.Add(randMealCode);
                // The updated history is saved so the next call avoids these codes.
                CommCacheData.setItem("randomCodeArr", JsonConvert.SerializeObject(randomCodeArr));
                mealCode = randMealCode;
            }
            // In random mode the stored value is the random code, so the next call returns that
            // number, provided it lies within the range.
            CommCacheData.setItem("offLineMealCode_" + GetNowDataByBusiHours(), mealCode.ToString());

            return saveCode;
        }

        /// <summary>
        /// 获取当前需要开始编号开始和结束的 天 （根据营业时间）
        /// </summary>
        /// <returns></returns>
        private static string GetNowDataByBusiHours()
        {
            try
            {
                // Without cached login data, the business date is simply today's calendar date.
                string loginCache = CommCacheData.getItem("cache_login");
                if (string.IsNullOrEmpty(loginCache))
                {
                    return GetNowData();
                }
                // eatInOpenTime holds opening and closing times in "HH:mm" form. The first five
                // characters are the opening time and the last five the closing time, for example
                // "06:00-05:59".
                string dineBusinessHours = ((JObject)JObject.Parse(loginCache))["eatInOpenTime"].ToString();
                string busHoursStart = dineBusinessHours.Substring(0, 5);//默认开始时间
                string busHoursStartDate = "";//当前时间对应的日期 开始
                string busHoursStartEnd = "";//当前时间对应的日期 结束

                string[] tmStrArr = busHoursStart.Split(':');
                // An opening time that does not split into hours and minutes falls back to the
                // calendar date.
                if (tmStrArr.Length != 2)
                {
                    return GetNowData();
                }

                // The two-digit fields are compared as strings. An hour above "23" or a minute
                // above "59" falls back to "00:00".
                if (tmStrArr[0].CompareTo("00") < 0 || tmStrArr[0].CompareTo("23") > 0 || tmStrArr[1].CompareTo("00") < 0 || tmStrArr[1].CompareTo("59") > 0)
                {
                    busHoursStart = "00:00";
                }

                DateTime nowTime = DateTime.Now;
                string nTime = nowTime.ToString("HH:mm");
                // At or after the opening time, the business day began today at that time and ends
                // one second before the same time tomorrow.
                if (busHoursStart.CompareTo(nTime) <= 0)
                {
                    busHoursStartDate = GetNowData() + " " + busHoursStart + ":00";
                    busHoursStartEnd = GetNowData(1) + " " + busHoursStart + ":00";
                    nowTime = DateTime.Parse(busHoursStartEnd);
                    nowTime = nowTime.AddSeconds(-1);
                    busHoursStartEnd = nowTime.ToString("yyyy-MM-dd HH:mm:ss");
                    // With opening at midnight, the business day is exactly the calendar day.
                    if (busHoursStart == "00:00")
                    {
                        busHoursStartEnd = GetNowData() + " 23:59:59";
                    }
                }
                else
                {
                    // Before the opening time, the business day is the one that began yesterday at
                    // the opening time.
                    busHoursStartDate = GetNowData(-1) + " " + busHoursStart + ":00";
                    busHoursStartEnd = GetNowData() + " " + busHoursStart + ":00";
                }

                //如果开始时间比结束时间小，要按24小时计算
                //根据现在跨天的情况 更新 营业开始时间和结束时间 就需要都加一天
                // 比如现在是2015-12-10日下午，营业时间是 06:00-23:00 ,返回数据没有影响
                // 比如现在是2015-12-11日凌晨，营业时间是 06:00-23:00，则才去上面的格式作为时间返回给打印
                // 比如设置的时间是 06:00-05:59 ,
                // 相应的:2015-12-10 09:00 不用操作
                // 2015-12-10 01:00:则需要  _busHoursStart = 2015-12-09 06:00:00
                // 处理不同的天情况
                string busHoursStartEnd_zhh = dineBusinessHours.Substring(dineBusinessHours.Length - 5, 5);//默认结束时间

                // When closing is not earlier than opening, for example 06:00-23:00, the business
                // day is always the calendar day.
                if (busHoursStartEnd_zhh.CompareTo(busHoursStart) >= 0)//如果开始时间比结束时间小，要按24小时计算
                {
                    busHoursStartDate = GetNowData() + " 00:00:00";
                    busHoursStartEnd = GetNowData() + " 23:59:00";
                }

                //如果到结束时间是下一天
                if (busHoursStartEnd.Substring(0, 10) == GetNowData() && nTime.CompareTo(busHoursStartEnd_zhh) > 0 && nTime.CompareTo(busHoursStart) < 0)
                {
                    // For hours such as 22:00-02:00 at 10:00, the time lies after closing and
                    // before opening. The start had been set to yesterday, and this resets it to
                    // today.
                    busHoursStartDate = GetNowData() + " 00:00:00";
                }
                // Only the date part is returned, and it becomes part of the meal-code counter
                // key.
                return busHoursStartDate.Substring(0, 10);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing eatInOpenTime or a string too short to cut, falls
                // back to the calendar date.
                Log.Write(LogType.Exception, "GetNowDataByBusiHours", ex.Message);
                return GetNowData();
            }
        }

        /// <summary>
        /// 获取当前日期
        /// </summary>
        /// <returns></returns>
        private static string GetNowData()
        {
            return DateTime.Now.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// 获取相对当前日期偏移指定天数的日期
        /// </summary>
        /// <returns></returns>
        private static string GetNowData(int day)
        {
            DateTime timeNow = DateTime.Now;
            timeNow = timeNow.AddDays(day);
            return timeNow.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// 获取指定范围的随机数
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <returns>返回整形数</returns>
        private static int _getRandomInt(int min, int max)//[min,max]
        {
            // Each call seeds a new Random from a fresh Guid hash, so calls made in quick
            // succession do not share a time-based seed.
            Random rd = new Random(Guid.NewGuid().GetHashCode());
            // Next excludes its upper bound, so adding 1 makes max inclusive. For example, (1, 3)
            // yields 1, 2 or 3.
            int results = rd.Next(min, max + 1);
            return results;
        }

        /// <summary>
        /// 获取重餐牌号随机数(避免取最新的10个号码有命中的情况)
        /// </summary>
        /// <param name="start">随机最小数</param>
        /// <param name="end">随机最大数</param>
        /// <param name="randomCodeArr">当前已命中重餐数组</param>
        /// <returns>未命中的随机数</returns>
        private static int _getMealCodeRandom(int start, int end, List<int> randomCodeArr)
        {
            // Loops until a value outside randomCodeArr comes up. It ends only if some number in
            // [start, end] is missing from that list.
            int result = _getRandomInt(start, end);

            //产生随机数，如果重复就重新产生，直到不重数才返回
            while (randomCodeArr.Contains(result))
            {
                result = _getRandomInt(start, end);
            }

            return result;
        }

        /// <summary>
        /// 新增 需要更新的 重已点菜信息
        /// </summary>
        /// <param name="orderNo"></param>
        public static void AddNeedUptOrderNo(string orderNo)
        {
            // Duplicates are ignored, so each order number appears at most once.
            if (!lstNeedUptOrderNos.Contains(orderNo))
            {
                lstNeedUptOrderNos.Add(orderNo);
            }
        }

        /// <summary>
        /// 删除某需要更新的 重已点菜信息
        /// </summary>
        /// <param name="orderNo"></param>
        public static void DelNeedUptOrderNo(string orderNo)
        {
            if (lstNeedUptOrderNos.Contains(orderNo))
            {
                lstNeedUptOrderNos.Remove(orderNo);
            }
        }
        /// <summary>
        /// 获取全部 需要更新的 重已点菜信息集合
        /// </summary>
        /// <returns></returns>
        public static List<string> GetNeedUptOrderNos()
        {
            // Returns the list object itself, not a copy, so the caller's changes affect the
            // cached list.
            return lstNeedUptOrderNos;
        }

        /// <summary>
        /// 判断是否是初次可用桌台状态信息集合
        /// </summary>
        public static bool CheckAllTableStatusFirst()
        {
            // True while no status has been loaded or set, which is the case before any table is
            // saved.
            return dirTableStatus.IsEmpty;
        }

        /// <summary>
        /// 获取桌台所有状态
        /// </summary>
        public static List<TableStatus> GetAllTableStatus()
        {
            // A snapshot of the live statuses. The placeholders below are added to this copy only.
            List<TableStatus> tables = dirTableStatus.Values.ToList();
            // The table list from "mealtables" is loaded on first use when no placeholders exist
            // yet.
            if (lstStatusInfoLst.Count == 0)
            {
                InitTablesStatusInfoFromDB();
            }
            // Only when the counts differ are missing tables added and names filled in. With equal
            // counts, the live statuses are returned as they are.
            if (tables.Count != lstStatusInfoLst.Count)
            {
                for (int i = 0; i < lstStatusInfoLst.Count; i++)
                {
                    TableStatus tmp;
                    if (!dirTableStatus.TryGetValue(lstStatusInfoLst[i].tableId, out tmp))
                    {
                        // A table known from "mealtables" but with no live status appears as the
                        // zero-amount placeholder.
                        tables.Add(lstStatusInfoLst[i]);
                    }
                    else
                    {
                        // Fills the name and serial number on the live TableStatus object stored
                        // in dirTableStatus, so they persist for later calls.
                        if (string.IsNullOrEmpty(tmp.tableNm))
                        {
                            tmp.tableNm = lstStatusInfoLst[i].tableNm;
                            tmp.tableSn = lstStatusInfoLst[i].tableSn;
                        }
                    }
                }
            }

            return tables;
        }

        /// <summary>
        /// 获取桌台详细
        /// </summary>
        /// <param name="tableId">桌台ID</param>
        public static TableDetail GetTableDetail(string tableId)
        {
            TableDetail detail;
            // Returns the stored instance, not a copy, so changes to it change the cached detail.
            if (dirTableDetail.TryGetValue(tableId, out detail))
            {
                return detail;
            }
            return null;
        }

        /// <summary>
        /// 获取全部桌台详细
        /// </summary>
        public static List<TableDetail> GetAllTableDetails()
        {
            // A snapshot list of the current details, not saved copies.
            return dirTableDetail.Values.ToList();
        }

        /// <summary>
        /// 获取最新的桌台详细
        /// </summary>
        public static List<TableDetail> GetUpdatedTableDetails()
        {
            try
            {
                // Only details with a positive updateTm are included. ClearTableUpdateTm sets it
                // to 0 to leave a table out.
                var details = dirTableDetail.Values.Where(e => e.updateTm > 0).ToList();
                // Sorted in ascending order of ticks, so the oldest update comes first.
                details.Sort((a, b) => { return a.updateTm < b.updateTm ? -1 : 1; });
                return details;
            }
            catch (Exception ex)
            {
                // On error an empty list is returned, so callers always receive a list.
                Log.Write(LogType.Exception, RenriTecConfig.zh("查询更新桌台异常"), ex.Message);
                return new List<TableDetail>();
            }
        }

        /// <summary>
        /// 同步桌台详细
        /// </summary>
        /// <param name="table"></param>
        /// <returns>若 检查冲突失败 则返回 错误信息</returns>
        public static string SetTableDetail(TableDetail table)
        {
            lock (_locker)
            {
                // Table id "0" is refused with a JSON RspBase carrying code "0002", and nothing is
                // stored.
                if (table.tableId == "0")
                {
                    RspBase rspBase = new RspBase();
                    rspBase.resultCode = "0002";
                    rspBase.resultMsg = RenriTecConfig.zh("桌台数据错误，请刷新后再试");
                    return JsonConvert.SerializeObject(rspBase);
                }
                // A non-negative updateTm is replaced with the current ticks. A negative value
                // means "do not stamp" and is handled below.
                if (table.updateTm > -1)//需要更新更新时间
                {
                    table.updateTm = DateTime.Now.Ticks;
                }
                TableDetail detail;
                // An existing detail goes through the conflict check; a new table id is added
                // directly.
                if (dirTableDetail.TryGetValue(table.tableId, out detail))
                {
                    //检查冲突
                    if (!"000000".Equals(table.checkSign) && !detail.checkSign.Equals(table.checkSign))
                    {
                        // Conflict: the incoming checkSign is not "000000" and differs from the
                        // stored one, so the stored detail is left as it was and code "0001" is
                        // returned.
                        RspBase rspBase = new RspBase();
                        rspBase.resultCode = "0001";
                        rspBase.resultMsg = RenriTecConfig.zh("订单数据已更新，请刷新后再试");
                        return JsonConvert.SerializeObject(rspBase);
                    }

                    // An unstamped update takes over the existing positive time. For example,
                    // incoming -1 with stored 5000 keeps 5000, so the table's place in
                    // GetUpdatedTableDetails stays the same.
                    if (detail.updateTm > 0 && table.updateTm < 0)
                    {
                        table.updateTm = detail.updateTm;
                    }

                    // The incoming object replaces the stored one and becomes the cached instance.
                    dirTableDetail[table.tableId] = table;
                }
                else
                {
                    dirTableDetail.TryAdd(table.tableId, table);
                }

                // checkSign is recomputed from detailJson with DecryptHelper.DecryptMD5. The next
                // update must carry this value, or "000000", to pass the conflict check.
                TableDetail tbDetail = dirTableDetail[table.tableId];
                tbDetail.checkSign = DecryptHelper.DecryptMD5(tbDetail.detailJson);

                TableStatus tableStatus;
                // The status is updated in place or created, so GetAllTableStatus reflects the new
                // statusJson at once.
                if (dirTableStatus.TryGetValue(table.tableId, out tableStatus))
                {
                    tableStatus.statusJson = table.statusJson;
                    tableStatus.otherParams = table.otherParams;
                }
                else
                {
                    dirTableStatus.TryAdd(table.tableId, new TableStatus() { tableId = table.tableId, statusJson = table.statusJson, otherParams = table.otherParams });
                }
                //设置桌台的联台信息
                SetTableUnionInfo(table);

                // Serializes the whole dictionary and, through the property setter, schedules the
                // background write. An empty string means success.
                TableJsonData = JsonConvert.SerializeObject(dirTableDetail);//设置桌台详细信息缓存
                return "";
            }
        }

        /// <summary>
        /// 同步桌台状态
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="statusJson"></param>
        public static void SetTableStatus(string tableId, string statusJson)
        {
            // Only tables that already have a status are updated. Unknown ids are ignored, and
            // dirTableDetail and the saved JSON do not change.
            TableStatus tableStatus;
            if (dirTableStatus.TryGetValue(tableId, out tableStatus))
            {
                tableStatus.statusJson = statusJson;
            }
        }

        /// <summary>
        /// 清除桌台更新时间
        /// </summary>
        /// <param name="tableId"></param>
        public static void ClearTableUpdateTm(string tableId)
        {
            TableDetail detail;
            if (dirTableDetail.TryGetValue(tableId, out detail))
            {
                // Setting 0 leaves the table out of GetUpdatedTableDetails. The change is saved
                // only with the next TableJsonData assignment.
                detail.updateTm = 0;
            }
        }

        /// <summary>
        /// 保存第三方流水与流水号对照
        /// </summary>
        /// <param name="thirdDetailNo"></param>
        /// <param name="detailNo"></param>
        /// <param name="orderNo"></param>
        public static void SetDetailNosCache(string thirdDetailNo, string detailNo, string orderNo)
        {
            // The timestamp uses fixed-width "yyyy-MM-dd HH:mm:ss,fff", so the string comparisons
            // in SyncQueryDetailNos, GetLastDetailNoTime and the cleanup follow time order.
            List<SQLiteParameter> paras = new List<SQLiteParameter>()
            {
                new SQLiteParameter("@thirdno", thirdDetailNo ?? ""),
                new SQLiteParameter("@detailno", detailNo ?? ""),
                new SQLiteParameter("@orderno", orderNo ?? ""),
                new SQLiteParameter("@updatetm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff")),
            };
            // Upsert keyed on thirdno. When GetDetailNo fails and returns null, an insert is
            // attempted.
            if (GetDetailNo(thirdDetailNo) != null)
            {
                SqliteAccessMeal.ExecuteNonQuery("update t_saas_detailno set detailno=@detailno,orderno=@orderno,updatetm=@updatetm where thirdno=@thirdno", paras).ToString();
            }
            else
            {
                SqliteAccessMeal.ExecuteNonQuery("insert into t_saas_detailno(thirdno,detailno,orderno,updatetm) values(@thirdno,@detailno,@orderno,@updatetm)", paras);
            }
        }

        /// <summary>
        /// 获取第三方流水与流水号对照
        /// </summary>
        /// <param name="thirdDetailNo"></param>
        /// <returns></returns>
        public static ThirdDetailNoInfo GetDetailNo(string thirdDetailNo)
        {
            // The value goes into the SQL as a quoted literal, with single quotes doubled by
            // EscapeSqlValue.
            string sql = "select * from t_saas_detailno where thirdNo = '" + EscapeSqlValue(thirdDetailNo) + "'";
            try
            {
                // Only the first matching row is read.
                DataTable dt = SqliteAccessMeal.ExecuteDataSet(sql).Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }
                return new ThirdDetailNoInfo()
                {
                    thirdNo = dt.Rows[0]["thirdno"].ToString(),
                    detailNo = dt.Rows[0]["detailno"].ToString(),
                    orderNo = dt.Rows[0]["orderno"].ToString(),
                    updateTm = dt.Rows[0]["updatetm"].ToString(),
                };
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "GetDetailNo", ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 添加第三方流水与流水号对照
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static void AddDetailNo(ThirdDetailNoInfo info)
        {
            // A null record is ignored and nothing is written.
            if (info == null)
            {
                return;
            }
            SetDetailNosCache(info.thirdNo, info.detailNo, info.orderNo);
        }

        /// <summary>
        /// 查询第三方流水与流水号对照
        /// </summary>
        /// <param name="time_e"></param>
        /// <returns></returns>
        public static List<ThirdDetailNoInfo> SyncQueryDetailNos(string time_e)
        {
            List<ThirdDetailNoInfo> result = new List<ThirdDetailNoInfo>();
            // Returns rows strictly newer than time_e, compared as strings in the same timestamp
            // format.
            string sql = "select * from t_saas_detailno where updatetm > '" + EscapeSqlValue(time_e) + "'";
            try
            {
                Log.Write(LogType.Debug, "SyncQueryDetailNos", sql);
                DataTable dt = SqliteAccessMeal.ExecuteDataSet(sql).Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return result;
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    result.Add(new ThirdDetailNoInfo()
                    {
                        thirdNo = dt.Rows[i]["thirdno"].ToString(),
                        detailNo = dt.Rows[i]["detailno"].ToString(),
                        orderNo = dt.Rows[i]["orderno"].ToString(),
                        updateTm = dt.Rows[i]["updatetm"].ToString(),
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "SyncQueryDetailNos", ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// 保存订单编号与三方订单编号对照
        /// </summary>
        /// <param name="orderNo"></param>
        /// <param name="thirdOrderNo"></param>
        public static void SaveOrderKvs(string orderNo, string thirdOrderNo)
        {
            try
            {
                List<SQLiteParameter> paras = new List<SQLiteParameter>()
                {
                    new SQLiteParameter("@orderno", orderNo ?? ""),
                    new SQLiteParameter("@thirdorderno", thirdOrderNo ?? ""),
                    new SQLiteParameter("@updatetm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                };
                // Inserts only when the order number has no row yet. An existing mapping is never
                // overwritten.
                object cacheVal = SqliteAccessMeal.ExecuteScalar("select orderno from t_saas_order_kvs where orderno = @orderno", paras);
                if (cacheVal == null || string.IsNullOrEmpty(cacheVal.ToString()))
                {
                    SqliteAccessMeal.ExecuteNonQuery("insert into t_saas_order_kvs(orderno,thirdorderno,updatetm) values(@orderno,@thirdorderno,@updatetm)", paras);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "SaveOrderKvs", ex.Message);
            }
        }

        /// <summary>
        /// 根据订单编号获取三方订单编号
        /// </summary>
        /// <param name="orderNo"></param>
        public static string GetOrderKvs_ThirdOrderNo(string orderNo)
        {
            List<SQLiteParameter> paras = new List<SQLiteParameter>()
            {
                new SQLiteParameter("@orderno", orderNo ?? ""),
            };
            object cacheVal = SqliteAccessMeal.ExecuteScalar("select thirdorderno from t_saas_order_kvs where orderno = @orderno", paras);
            if (cacheVal != null)
            {
                return cacheVal.ToString();
            }
            return "";
        }

        /// <summary>
        /// 根据三方订单编号获取订单编号
        /// </summary>
        /// <param name="thirdOrderNo"></param>
        public static string GetOrderKvs_OrderNo(string thirdOrderNo)
        {
            List<SQLiteParameter> paras = new List<SQLiteParameter>()
            {
                new SQLiteParameter("@thirdorderno", thirdOrderNo ?? ""),
            };
            // If several orders share a third-party number, the scalar returns one of them, and ""
            // is returned when none matches.
            object cacheVal = SqliteAccessMeal.ExecuteScalar("select orderno from t_saas_order_kvs where thirdorderno = @thirdorderno", paras);
            if (cacheVal != null)
            {
                return cacheVal.ToString();
            }
            return "";
        }

        /// <summary>
        /// 添加日志
        /// </summary>
        /// <param name="log"></param>
        public static void AddLog(OptRecord log)
        {
            if (log == null)
            {
                return;
            }
            // A caller-supplied createtm is kept, so records received from a sync keep their
            // original time; otherwise the current time with milliseconds is used.
            string createtm = string.IsNullOrEmpty(log.createtm) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff") : log.createtm;
            string cxt = log.cxt;
            List<SQLiteParameter> paras = new List<SQLiteParameter>()
            {
                new SQLiteParameter("@tableid", log.tableId ?? ""),
                new SQLiteParameter("@orderno", log.orderNo ?? ""),
                new SQLiteParameter("@cashierid", log.cashierId ?? ""),
                new SQLiteParameter("@createtm", createtm),
                new SQLiteParameter("@title", log.title ?? ""),
                new SQLiteParameter("@cxt", cxt ?? ""),
            };
            // Each call appends a new row, and no duplicate check is made.
            SqliteAccessMeal.ExecuteNonQuery("insert into t_saas_log(tableid,orderno,cashierid,createtm,title,cxt) values(@tableid,@orderno,@cashierid,@createtm,@title,@cxt)", paras);
        }

        /// <summary>
        /// 查询指定时间段内的操作日志
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="time_s"></param>
        /// <param name="time_e"></param>
        /// <returns></returns>
        public static string[] QueryLog(string tableId, string time_s, string time_e)
        {
            List<string> result = new List<string>();
            // BETWEEN includes both ends, compared as timestamp strings.
            string sql = "select * from t_saas_log where createtm between '" + EscapeSqlValue(time_s) + "' and '" + EscapeSqlValue(time_e) + "'";
            // "0" and "-1" mean all tables. "-1" is the id of the "全部" entry that GetAllTableNames
            // adds at index 0.
            if (tableId != "0" && tableId != "-1")
            {
                sql += " and tableid = '" + EscapeSqlValue(tableId) + "'";
            }
            try
            {
                // Newest entries come first.
                sql += " order by createtm desc";
                Log.Write(LogType.Debug, "QueryLog", sql);
                DataTable dt = SqliteAccessMeal.ExecuteDataSet(sql).Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return result.ToArray();
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string tableName;
                    // Table names come from dirTableInfo, which GetAllTableNames fills. Until that
                    // has run, every row shows the fallback name.
                    if (!dirTableInfo.TryGetValue(dt.Rows[i]["tableid"].ToString(), out tableName))
                    {
                        tableName = RenriTecConfig.zh("无");
                    }
                    // Substring(5) drops the "yyyy-" part, so each line starts with "MM-dd
                    // HH:mm:ss,fff", followed by the table, cashier, title and content.
                    result.Add(string.Format("{0} 【{1}】【{2}】【{3}】 {4}", dt.Rows[i]["createtm"].ToString().Substring(5), tableName, dt.Rows[i]["cashierid"].ToString(), dt.Rows[i]["title"].ToString(), dt.Rows[i]["cxt"].ToString()));
                }
            }
            catch (Exception ex)
            {
                // On error, the lines gathered so far are still returned.
                Log.Write(LogType.Error, "QueryLog", ex.ToString());
            }
            return result.ToArray();
        }

        /// <summary>
        /// 获取全部桌台信息
        /// </summary>
        /// <returns></returns>
        public static string[] GetAllTableNames()
        {
            string tableStr = CommCacheData.getItem("mealtables");
            if (string.IsNullOrEmpty(tableStr))
            {
                return new string[0];
            }
            // "mealtables" holds the JSON array of tables, each with tableId and tableNm.
            TableInfo[] tables = JsonConvert.DeserializeObject<TableInfo[]>(tableStr);
            var tablesList = tables.ToList();
            // The "全部" entry with id "-1" sits at index 0, so index i of the returned names
            // matches lstTableIdOrder[i].
            tablesList.Insert(0, new TableInfo() { tableId = "-1", tableNm = RenriTecConfig.zh("全部") });
            tables = tablesList.ToArray();
            string[] result = new string[tables.Length];
            // The new maps are built without the lock and then merged, so the lock is held only
            // for the swap.
            ConcurrentDictionary<string, string> tmpTableInfo = new ConcurrentDictionary<string, string>();
            List<string> tmpTableIdOrder = new List<string>();
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = tables[i].tableNm;
                tmpTableInfo.TryAdd(tables[i].tableId, tables[i].tableNm);
                tmpTableIdOrder.Add(tables[i].tableId);
            }
            lock (_tableInfoLocker)
            {
                //copy
                foreach (var item in tmpTableInfo)
                {
                    // Adds new ids and overwrites renamed ones.
                    dirTableInfo[item.Key] = item.Value;
                }
                //remove
                foreach (var item in dirTableInfo.Keys.ToList())
                {
                    // Ids that are no longer in the table list are removed, so dirTableInfo
                    // matches the latest list.
                    if (!tmpTableInfo.ContainsKey(item))
                    {
                        string _value;
                        dirTableInfo.TryRemove(item, out _value);
                    }
                }
                // The order list is replaced by reference. GetTableIdByIndex reads the reference
                // once and so sees either the old list or the new one.
                lstTableIdOrder = tmpTableIdOrder;
            }
            return result;
        }

        /// <summary>
        /// 获取桌台ID根据索引
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string GetTableIdByIndex(int index)
        {
            // A local copy keeps the bounds check and the indexing on the same list, even if
            // GetAllTableNames swaps it in between.
            List<string> tmpTableIdOrder = lstTableIdOrder;
            if (index < 0 || index >= tmpTableIdOrder.Count)
            {
                return "";
            }
            // For example, index 0 returns "-1", the "全部" entry.
            return tmpTableIdOrder[index];
        }

        /// <summary>
        /// 获取最新日志时间(查询大于该值的)
        /// </summary>
        /// <returns></returns>
        public static string GetLastLogTime()
        {
            string result = "";
            try
            {
                // The newest createtm, used as the lower bound for the next SyncQueryLog call; ""
                // when the table is empty or an error occurs.
                object val = SqliteAccessMeal.ExecuteScalar("select createtm from t_saas_log order by createtm desc limit 1");
                if (val != null)
                {
                    result = val.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "SyncQueryLog", ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// 查询日志
        /// </summary>
        /// <param name="time_e"></param>
        /// <returns></returns>
        public static List<OptRecord> SyncQueryLog(string time_e)
        {
            List<OptRecord> result = new List<OptRecord>();
            // Returns rows strictly newer than time_e, so passing GetLastLogTime's result skips
            // the latest row already held.
            string sql = "select * from t_saas_log where createtm > '" + EscapeSqlValue(time_e) + "'";
            try
            {
                Log.Write(LogType.Debug, "QueryLog", sql);
                DataTable dt = SqliteAccessMeal.ExecuteDataSet(sql).Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return result;
                }
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    result.Add(new OptRecord()
                    {
                        cashierId = dt.Rows[i]["cashierid"].ToString(),
                        createtm = dt.Rows[i]["createtm"].ToString(),
                        tableId = dt.Rows[i]["tableid"].ToString(),
                        title = dt.Rows[i]["title"].ToString(),
                        orderNo = dt.Rows[i]["orderno"].ToString(),
                        cxt = dt.Rows[i]["cxt"].ToString()
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "SyncQueryLog", ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// 查询最新编号时间
        /// </summary>
        /// <returns></returns>
        public static string GetLastDetailNoTime()
        {
            string result = "";
            try
            {
                // The newest updatetm of the mapping table, used as the starting point for
                // SyncQueryDetailNos.
                object val = SqliteAccessMeal.ExecuteScalar("select updatetm from t_saas_detailno order by updatetm desc limit 1");
                if (val != null)
                {
                    result = val.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "GetLastDetailNoTime", ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// 清除过期的编号信息
        /// </summary>
        /// <returns></returns>
        public static void RemoveOldRecordsFromDB()
        {
            //删除2月前的记录
            SqliteAccessMeal.ExecuteNonQuery("delete from t_saas_log where createtm < '" + DateTime.Now.AddMonths(-2).ToString("yyyy-MM-dd") + "'");
            // The cutoff is a bare "yyyy-MM-dd". A stored timestamp from the cutoff day sorts
            // after that bare date, so records from the cutoff day are kept.
            SqliteAccessMeal.ExecuteNonQuery("delete from t_saas_detailno where updatetm < '" + DateTime.Now.AddMonths(-2).ToString("yyyy-MM-dd") + "'");
            SqliteAccessMeal.ExecuteNonQuery("delete from t_saas_detailprint where updatetm < '" + DateTime.Now.AddMonths(-2).ToString("yyyy-MM-dd") + "'");
            SqliteAccessMeal.ExecuteNonQuery("delete from t_saas_order_kvs where updatetm < '" + DateTime.Now.AddMonths(-2).ToString("yyyy-MM-dd") + "'");

            //删除15天前的打印记录
            SqliteAccessPrinter.ExecuteNonQuery("delete from t_saas_printer_log where crttm < '" + DateTime.Now.AddDays(-15).ToString("yyyy-MM-dd") + "'");
            // Printer records use a shorter window of 15 days, on the crttm column.
            SqliteAccessPrinterAct.ExecuteNonQuery("delete from t_saas_printer_act where crttm < '" + DateTime.Now.AddDays(-15).ToString("yyyy-MM-dd") + "'");
            SqliteAccessPrinterAct.ExecuteNonQuery("delete from t_saas_printer_act_detail where crttm < '" + DateTime.Now.AddDays(-15).ToString("yyyy-MM-dd") + "'");
            SqliteAccessPrinterAct.ExecuteNonQuery("delete from t_saas_printer_act_printer where crttm < '" + DateTime.Now.AddDays(-15).ToString("yyyy-MM-dd") + "'");

            // VACUUM runs only on the printer-action store, to reclaim space after those deletes.
            SqliteAccessPrinterAct.ExecuteNonQuery("VACUUM");
        }

        /// <summary>
        /// 更新打印信息（将新打印的菜品 设置打印标识）
        /// </summary>
        /// <param name="detailJson"></param>
        public static void UpdatePrintDetails(string detailJson)
        {
            try
            {
                TableDetailModel tableDetailModel = JsonConvert.DeserializeObject<TableDetailModel>(detailJson);
                // Details without a third-party order number are skipped.
                if (string.IsNullOrEmpty(tableDetailModel.thirdOrderNo))
                {
                    return;
                }
                if (tableDetailModel.orderlist != null && tableDetailModel.orderlist.Length > 0)
                {
                    // Collects the thirdDetailNo of items whose _printState is "1" and joins them
                    // with commas, for example "A1,A3". This replaces the stored content rather
                    // than adding to it.
                    string[] arr = (from e in tableDetailModel.orderlist where e._printState == "1" select e.thirdDetailNo).ToArray();
                    if (arr.Length > 0)
                    {
                        UpdatePrintCxtToDB(tableDetailModel.thirdOrderNo, string.Join(",", arr));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Exception, RenriTecConfig.zh("更新菜品打印标识异常"), ex.Message);
            }
        }

        /// <summary>
        /// 更新打印信息（加菜方式打印时使用）
        /// </summary>
        /// <param name="thirdOrderNo"></param>
        /// <param name="cxt"></param>
        public static void UpdatePrintCxtByAdd(string thirdOrderNo, string cxt)
        {
            // Adds to the existing content. For example, stored "A1" plus "A2" becomes "A1,A2"; an
            // empty or missing value becomes just "A2".
            string ordCxt = GetPrintCxt(thirdOrderNo);
            if (!string.IsNullOrEmpty(ordCxt))
            {
                ordCxt += "," + cxt;
            }
            else
            {
                ordCxt = cxt;
            }
            UpdatePrintCxtToDB(thirdOrderNo, ordCxt);
        }

        /// <summary>
        /// 将文本写入数据库
        /// </summary>
        /// <param name="thirdOrderNo"></param>
        /// <param name="cxt"></param>
        static void UpdatePrintCxtToDB(string thirdOrderNo, string cxt)
        {
            List<SQLiteParameter> paras = new List<SQLiteParameter>()
            {
                new SQLiteParameter("@thirdorderno", thirdOrderNo ?? ""),
                new SQLiteParameter("@cxt", cxt ?? ""),
                new SQLiteParameter("@updatetm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff")),
            };
            // GetPrintCxt returns null for a missing row and also on error, so in both cases an
            // insert follows.
            if (GetPrintCxt(thirdOrderNo) != null)
            {
                SqliteAccessMeal.ExecuteNonQuery("update t_saas_detailprint set cxt=@cxt,updatetm=@updatetm where thirdorderno=@thirdorderno", paras).ToString();
            }
            else
            {
                SqliteAccessMeal.ExecuteNonQuery("insert into t_saas_detailprint(thirdorderno,cxt,updatetm) values(@thirdorderno,@cxt,@updatetm)", paras);
            }
        }

        /// <summary>
        /// 获取打印信息
        /// </summary>
        /// <param name="thirdOrderNo"></param>
        /// <returns></returns>
        public static string GetPrintCxt(string thirdOrderNo)
        {
            string sql = "select cxt from t_saas_detailprint where thirdorderno = @thirdorderno";
            try
            {
                List<SQLiteParameter> paras = new List<SQLiteParameter>()
                {
                    new SQLiteParameter("@thirdorderno", thirdOrderNo ?? ""),
                };
                // An existing row with empty content yields a non-null value, so it is updated
                // rather than inserted again.
                object val = SqliteAccessMeal.ExecuteScalar(sql, paras);
                if (val == null)
                {
                    return null;
                }
                return val.ToString();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Exception, "GetPrintCxt", ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 将文本中的单引号转义后用于 SQL 语句
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        static string EscapeSqlValue(string value)
        {
            if (value == null)
            {
                // Null passes through. In the string concatenations it becomes empty text, so the
                // query compares against ''.
                return value;
            }
            // Doubling quotes keeps the value inside the literal. For example, a'b becomes a''b.
            return value.Replace("'", "''");
        }

        /// <summary>
        /// 根据 Jtoken 对象获取KEY值
        /// </summary>
        /// <param name="jToken">Json Token 对象</param>
        /// <param name="key">Key</param>
        /// <returns></returns>
        static string GetValueFromJToken(JToken jToken, string key, string def = "")
        {
            // A missing key, a null token or an empty value all return the default. A JSON null
            // also converts to "" and so gives the default.
            if (jToken == null || jToken[key] == null)
            {
                return def;
            }
            // For an object or array, ToString gives its JSON text, which callers deserialize
            // again.
            string value = jToken[key].ToString();
            if (string.IsNullOrEmpty(value))
            {
                return def;
            }
            return value;
        }
        /// <summary>
        ///  根据 Jtoken 对象获取KEY值
        /// </summary>
        /// <param name="jToken">Json Token 对象</param>
        /// <param name="key"></param>
        /// <returns></returns>
        static JToken GetTokenFromJToken(JToken jToken, string key)
        {
            if (jToken == null || jToken[key] == null)
            {
                return null;
            }
            // Returns the token itself, not a copy, so changes to it alter the parent JSON.
            return jToken[key];
        }

        /// <summary>
        /// 获取当天流水及应收金额
        /// </summary>
        public static void GetAllTableStatusAmt(GetAllTableStatusRspData res)
        {
            // Without cached login data, res is left unchanged.
            string shopSetInfoStr = CommCacheData.getItem("cache_login");
            if (string.IsNullOrEmpty(shopSetInfoStr))
            {
                return;
            }
            JToken shopSetInfo = JObject.Parse(shopSetInfoStr);
            string isCalcPckDis = "0";
            // "0" or a missing flag sums orderAmt alone; any other value adds packagePriceDisAmt
            // to each order.
            if (shopSetInfo["isCalcPckDis"] != null)
            {
                isCalcPckDis = shopSetInfo["isCalcPckDis"].ToString();
            }

            // Hyphens are turned into em dashes before splitting, so both separators work.
            // "06:00-02:00" becomes ["06:00", "02:00"].
            var dineBusinessHoursArr = shopSetInfo["eatInOpenTime"].ToString().Replace("-", "—").Split('—');
            var dineOpenTime = dineBusinessHoursArr[0];
            var dineCloseTime = dineBusinessHoursArr[1];
            DateTime dtOpen = DateTime.Today;
            DateTime dtClose = DateTime.Today;
            // Each time parses as today at that hour. A failed parse sets the value to
            // DateTime.MinValue, not the Today assigned above.
            DateTime.TryParse(dineOpenTime, out dtOpen);
            DateTime.TryParse(dineCloseTime, out dtClose);
            DateTime accountingDate = DateTime.Today;
            // For overnight hours, before opening the accounting day is yesterday. For example,
            // with 06:00-02:00 at 01:00, the window starts yesterday at 06:00.
            if ((dtOpen > dtClose) && DateTime.Now < dtOpen)
            {
                accountingDate = accountingDate.AddDays(-1);
            }

            // The lower bound of finshTm is the accounting date joined with the raw opening-time
            // text.
            string accountingDateTime = accountingDate.ToString("yyyy-MM-dd") + " " + dineOpenTime;

            string sqlAggregation = isCalcPckDis == "0" ? "SUM(orderAmt)" : "SUM(orderAmt + packagePriceDisAmt)";

            // Counts orders in states 05, 03 and 02, plus state 99 only when the refund is less or
            // more than the amount paid. The paid figure subtracts balance discounts and refunds.
            DataTable statusTable = SqliteAccessOrder.ExecuteDataSet("" +
                "SELECT (SUM(payamt)-SUM(balanceDisAmt)-SUM(refundAmt)) as payamt," + sqlAggregation + " as orderAmt " +
                " FROM t_saas_call_meal_record" +
                " WHERE  finshTm > '" + EscapeSqlValue(accountingDateTime) + "' and (orderstate='05' or (orderstate='99' and refundAmt <> payamt ) or orderstate='03' or orderstate='02') " +
                "").Tables[0];

            if (statusTable == null || statusTable.Rows.Count == 0)
            {
                return;
            }

            string payAmt = statusTable.Rows[0]["payAmt"].ToString();
            string orderAmt = statusTable.Rows[0]["orderAmt"].ToString();
            // SUM over no matching rows yields NULL, which reads as "" and is reported as "0".
            res.payAmt = string.IsNullOrEmpty(payAmt) ? "0" : payAmt;
            res.orderAmt = string.IsNullOrEmpty(orderAmt) ? "0" : orderAmt;
        }

        /// <summary>
        /// 获取当天订单列表
        /// </summary>
        /// <returns></returns>
        public static List<TodayOrderItem> GetTodayOrderList()
        {
            var todayOrderList = new List<TodayOrderItem>();

            // Without cached login data, an empty list is returned.
            string shopSetInfoStr = CommCacheData.getItem("cache_login");
            if (string.IsNullOrEmpty(shopSetInfoStr))
            {
                return todayOrderList;
            }
            JToken shopSetInfo = JObject.Parse(shopSetInfoStr);
            string isCalcPckDis = "0";
            if (shopSetInfo["isCalcPckDis"] != null)
            {
                isCalcPckDis = shopSetInfo["isCalcPckDis"].ToString();
            }

            // The accounting window is worked out exactly as in GetAllTableStatusAmt, so the list
            // matches those totals.
            var dineBusinessHoursArr = shopSetInfo["eatInOpenTime"].ToString().Replace("-", "—").Split('—');
            var dineOpenTime = dineBusinessHoursArr[0];
            var dineCloseTime = dineBusinessHoursArr[1];
            DateTime dtOpen = DateTime.Today;
            DateTime dtClose = DateTime.Today;
            DateTime.TryParse(dineOpenTime, out dtOpen);
            DateTime.TryParse(dineCloseTime, out dtClose);
            DateTime accountingDate = DateTime.Today;
            if ((dtOpen > dtClose) && DateTime.Now < dtOpen)
            {
                accountingDate = accountingDate.AddDays(-1);
            }

            string accountingDateTime = accountingDate.ToString("yyyy-MM-dd") + " " + dineOpenTime;

            // Uses the same amount choice as the total, applied per row.
            string field = isCalcPckDis == "0" ? "orderAmt" : "(orderAmt + packagePriceDisAmt)";

            // One row per order, with the net paid amount per order and crtm reported as payTm.
            DataTable orderTable = SqliteAccessOrder.ExecuteDataSet("" +
                "SELECT orderno,orderstate,mealstate,(payamt - balanceDisAmt - refundAmt) as payamt," + field + " as orderAmt,crtm as payTm,finshTm,isMealOrder" +
                " FROM t_saas_call_meal_record" +
                " WHERE  finshTm > '" + EscapeSqlValue(accountingDateTime) + "' and (orderstate='05' or (orderstate='99' and refundAmt <> payamt ) or orderstate='03' or orderstate='02') " +
                "").Tables[0];

            if (orderTable == null || orderTable.Rows.Count == 0)
            {
                return todayOrderList;
            }

            // Every value is read as a string, and a NULL column becomes "".
            foreach (DataRow row in orderTable.Rows)
            {
                todayOrderList.Add(new TodayOrderItem
                {
                    orderno = row["orderno"].ToString(),
                    orderstate = row["orderstate"].ToString(),
                    mealstate = row["mealstate"].ToString(),
                    payamt = row["payamt"].ToString(),
                    orderAmt = row["orderAmt"].ToString(),
                    payTm = row["payTm"].ToString(),
                    finshTm = row["finshTm"].ToString(),
                    isMealOrder = row["isMealOrder"].ToString(),
                });
            }

            return todayOrderList;
        }
        #endregion
    }
}
