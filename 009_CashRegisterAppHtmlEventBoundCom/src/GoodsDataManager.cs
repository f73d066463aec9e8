/*
 * Keeps the local goods catalogue in step with the cloud service by posting signed JSON requests
 * and writing the results into GoodsDataCache and CommCacheData. UpdateGoodsAction is the guarded
 * entry point. It picks a full reload, which comes either as paged JSON or as a downloaded zip, or
 * an incremental pull keyed on the last stored update time. Full and incremental loads both end by
 * merging child goods into their parents, re-sorting and batch-running picture SQL, and the stored
 * time is only advanced after the cache write succeeds. Separate entry points patch status fields
 * and load language data, and GetLanguageInfoForKds flattens the cached language data into one
 * numbered list.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.HtmlMqttNotify.Components.TransData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using IniHelper = CashRegisterApp.Common.Tools.IniHelper;
using LoginInfo = CashRegisterApp.Common.TransData.MealCluster.Models.LoginInfo;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Stateless apart from a few static fields: the re-entry flag, the version switch and the
    /// lazily read app type. Every public method can be called directly, but only UpdateGoodsAction
    /// checks the re-entry flag.
    /// </summary>
    public class GoodsDataManager
    {
        /// <summary>
        /// Set for the duration of one UpdateGoodsAction call. UpdateGoodsActionExec,
        /// UpdateGoodsStatusAction and the language update do not look at it, so they can still run
        /// alongside a guarded update.
        /// </summary>
        private static bool updateExecing = false;
        /// <summary>
        /// When true, incremental requests carry goodsUpdateVer "1". When false, the field is not
        /// set by this class and, if null, is dropped from the JSON by NullValueHandling.Ignore.
        /// </summary>
        public static bool GoodsUpdateVer = true;

        /// <summary>
        /// 更新商品
        /// 这里执行加了防止重复执行的逻辑（如果用户操作过快，会弹出提示“正在执行更新”。下次点击可继续更新）
        /// </summary>
        /// <param name="updateAll"></param>
        /// <returns></returns>
        public static async Task<GoodsUpdateRes> UpdateGoodsAction(bool updateAll)
        {
            // A second click while an update is still awaiting gets this failure result at once,
            // and the running update is left untouched.
            if (updateExecing)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("正在执行更新，请稍等")
                };
            }
            // The flag is set inside the try so that the finally block clears it even if
            // UpdateGoodsActionExec throws. Awaiting here rather than returning the task lets
            // faults from the async work reach the catch below.
            try
            {
                updateExecing = true;
                return await UpdateGoodsActionExec(updateAll);
            }
            catch (Exception ex)
            {
                // The full exception, with its type and stack trace, goes only to the log. The
                // caller sees just the message text under the failure code.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(RenriTecConfig.zh("【异常类型】：") + ex.GetType().Name);
                sb.AppendLine(RenriTecConfig.zh("【异常信息】：") + ex.Message);
                sb.AppendLine(RenriTecConfig.zh("【堆栈调用】：") + ex.StackTrace);
                Log.Write(LogType.ERROR, "UpdateGoodsAction", sb.ToString());
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = ex.Message
                };
            }
            finally
            {
                // Clearing here on every exit path is what lets the next click start a new update.
                updateExecing = false;
            }
        }

        /// <summary>
        /// 更新或重置商品
        /// </summary>
        /// <param name="updateAll"></param>
        /// <returns></returns>
        public static async Task<GoodsUpdateRes> UpdateGoodsActionExec(bool updateAll)
        {
            //初始化内存数据
            GoodsDataCache.LocalGoodsInit();
            // This time is written only after a successful full or incremental load, so an empty
            // value means no load has completed yet.
            string lastUpdTimeStr = CommCacheData.getItem("lastUpdTimeStr");
            // A full reload is chosen when the caller asks for it and the cache holds fewer than
            // 500 goods, or when no time is stored. For example, updateAll true with 1200 cached
            // goods and a stored time still takes the incremental path, while updateAll false with
            // no stored time reloads everything.
            if ((updateAll && GoodsDataCache.GetAllGoodsCount() < 500) || string.IsNullOrEmpty(lastUpdTimeStr))
            {
                //直接全部获取 需要后台先加判断
                return await GetAllGoodsByCloud(true);
            }
            else
            {
                // Incremental path: it may itself fall back to a full reload if the server reports
                // too much changed data.
                return await UpdateGoodsByCloud(lastUpdTimeStr);
            }
        }

        /// <summary>
        /// 增量更新商品
        /// </summary>
        /// <param name="lastUpdTimeStr"></param>
        /// <returns></returns>
        private static async Task<GoodsUpdateRes> UpdateGoodsByCloud(string lastUpdTimeStr)
        {
            // The base request carries the login identity and signature. It is null when no login
            // is cached, and then nothing is sent.
            GoodsUpdateReq req = GetUpdateBaseReq();
            if (req == null)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("账号信息错误，请退出系统重新登录")
                };
            }
            // The stock time must not lag behind the goods time. If it is missing, or sorts
            // earlier as a string, it is raised to the goods time. Both are written in the same
            // fixed-width "yyyy-MM-dd HH:mm:ss" form, so string order matches time order.
            req.lastUpdTimeStr = lastUpdTimeStr;      //商品以最后修改时间为更新条件

            req.stockLastUpdTimeStr = CommCacheData.getItem("stockLastUpdTimeStr");
            if (string.IsNullOrEmpty(req.stockLastUpdTimeStr) || string.Compare(req.stockLastUpdTimeStr, req.lastUpdTimeStr) < 0)
            {
                req.stockLastUpdTimeStr = req.lastUpdTimeStr;
            }

            //回退1秒，因为数据库商品时间可能比系统时间稍快
            req.lastUpdTimeStr = GetDateTimeStrEx(req.lastUpdTimeStr, -1L);
            req.stockLastUpdTimeStr = GetDateTimeStrEx(req.stockLastUpdTimeStr, -1L);
            // Adds the version flag only when the static switch is on; see GoodsUpdateVer.
            if (GoodsUpdateVer)
            {
                req.goodsUpdateVer = "1";
            }
            // The timeout argument is 15000, and null fields are left out of the posted JSON. The
            // response comes back as a string, and connection failures are detected below by
            // searching that text.
            string res = new Request().Post(Config.url + "getUpdateGoods.action", JsonConvert.SerializeObject(req
                , Formatting.None, new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                }), 15000);
            // Network failures show up as exception text inside the response string rather than as
            // a thrown exception, so they are matched by type name here.
            if (res.IndexOf("System.Net.WebException:") != -1 || res.IndexOf("System.Net.Sockets.SocketException:") != -1)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("网络错误，请稍后再试")
                };
            }

            // A body that is not JSON throws here. The exception then ends up in
            // UpdateGoodsAction's catch, and the stored times stay as they were.
            JToken jres = JToken.Parse(res);
            string resultCode = GetValueFromJToken(jres, "resultCode", "");
            if (resultCode != "000000")
            {
                return new GoodsUpdateRes()
                {
                    resultCode = resultCode,
                    resultMsg = GetValueFromJToken(jres, "resultMsg", "")
                };
            }
            // A positive goodsCount in data is the server's signal that the change set is too
            // large for this path. The whole catalogue is then reloaded instead of applying
            // goodsList. A missing or empty value reads as "0", which keeps the incremental path.
            JToken jdata = jres.Value<JToken>("data");
            if (int.Parse(GetValueFromJToken(jdata, "goodsCount", "0")) > 0)
            {
                //说明服务器的数据太多，当前方法支持不了，改为全部更新
                return await GetAllGoodsByCloud(true);
            }
            //更新
            GoodsUpdateRes updateRes = AddUpdateGoodsToCache(jdata.Value<JToken>("goodsList").ToList(), false);

            // Stock counts are applied after the goods themselves, so counts for goods added in
            // this batch land on existing entries. Conversion errors in this step are logged and
            // swallowed, so they do not fail the update.
            UpdateGoodsCountsToCache(jdata.Value<JToken>("goodsStockList").ToList());

            //存起来这次的时间，用于下次的请求
            CommCacheData.setItem("lastUpdTimeStr", GetValueFromJToken(jdata, "sysCurTime", ""));
            // Both times come from the server response and are saved only after the cache has been
            // written. If anything above throws, the old times stay and the next run asks for the
            // same window again.
            CommCacheData.setItem("stockLastUpdTimeStr", GetValueFromJToken(jdata, "stockLastUpdTime", ""));
            return updateRes;
        }

        /// <summary>
        /// 从云端获取的数据，添加到缓存
        /// </summary>
        /// <param name="goodsList"></param>
        /// <returns></returns>
        private static GoodsUpdateRes AddUpdateGoodsToCache(List<JToken> goodsList, bool allFlag)
        {
            // sqls collects picture statements that are run in one batch at the end.
            // parentGoodsIds collects parents to rebuild once every child is in the cache.
            // needPluGoodsIds and retGoodsIds are handed back to the caller.
            List<string> sqls = new List<string>();
            List<long> parentGoodsIds = new List<long>();
            List<long> needPluGoodsIds = new List<long>();
            List<long> retGoodsIds = new List<long>();
            for (int i = 0; i < goodsList.Count; i++)
            {
                // The typed copy drives the decisions below. What is stored in the cache is the
                // JSON token itself, after the picture and spec edits.
                GoodsInfo ginfo = goodsList[i].ToObject<GoodsInfo>();
                // Any sellState other than "01" removes the goods from the cache. If it was the
                // remembered temp or service goods, that id is cleared first so it does not point
                // at a removed entry.
                if (ginfo.sellState != "01")
                {
                    //如果下架商品是发起的，则要删除发起id
                    if (ginfo.goodsId.ToString() == GoodsDataCache.GetTempGoodsId())
                    {
                        GoodsDataCache.SetTempGoodsId("");
                    }
                    if (ginfo.goodsId.ToString() == GoodsDataCache.GetServiceGoodsId())
                    {
                        GoodsDataCache.SetServiceGoodsId("");
                    }
                    //不销售的改好了，就删除
                    GoodsDataCache.RemoveById(ginfo.goodsId);
                    continue;
                }
                // Temp goods and type "05" goods are only remembered by id and are not stored as
                // catalogue entries. They are also missing from retGoodsIds and parentGoodsIds.
                if (ginfo.tempGoods == "1")
                {
                    GoodsDataCache.SetTempGoodsId(ginfo.goodsId.ToString());
                    continue;
                }
                if (ginfo.specialGoodsType == "05")
                {
                    //服务商品，需要在主界面显示和处理
                    GoodsDataCache.SetServiceGoodsId(ginfo.goodsId.ToString());
                    continue;
                }
                // For a remote picture, the remote address is kept in goodsPicBig and goodsPicTiny
                // is pointed at the local path from GetGoodsLocalUrl. The statements that record
                // the mapping are queued in sqls and run after the cache is sorted.
                if (!string.IsNullOrEmpty(ginfo.goodsPicTiny) && ginfo.goodsPicTiny.ToLower().StartsWith("http"))
                {
                    goodsList[i]["goodsPicBig"] = ginfo.goodsPicTiny;
                    goodsList[i]["goodsPicTiny"] = GoodsDataCache.GetGoodsLocalUrl(ginfo.goodsId.ToString());

                    GoodsDataCache.PushGoodsLocalUrlSqls(ginfo.goodsId.ToString(), ginfo.goodsPicTiny, sqls);
                }
                // Spec relations are exposed a second time under specList when the goods has them.
                // ExecGoodsNoZip fills goodsSpecRelates during full loads.
                if (ginfo.hasSpecRelate)
                {
                    if (goodsList[i]["goodsSpecRelates"] != null)
                    {
                        goodsList[i]["specList"] = goodsList[i]["goodsSpecRelates"];
                    }
                }
                // A full load appends with Add and persists later through SaveTemp and SaveToDB.
                // An incremental load uses Set, whose return value decides below whether the goods
                // joins needPluGoodsIds. So needRefreshCount stays false on every full load.
                bool needRefreshCount = false;
                if (allFlag)
                {
                    GoodsDataCache.Add(true, goodsList[i].ToString(Formatting.None), ginfo);
                }
                else
                {
                    needRefreshCount = GoodsDataCache.Set(goodsList[i].ToString(Formatting.None), ginfo);

                    // On incremental loads only, a goods with confSpecGoods "1" and no parent is
                    // queued as a parent itself, so its child list is rebuilt from the current
                    // cache.
                    if (ginfo.confSpecGoods == "1" && ginfo.parentGoodsId == 0)
                    {
                        if (!parentGoodsIds.Contains(ginfo.goodsId))
                        {
                            parentGoodsIds.Add(ginfo.goodsId);
                        }
                    }
                }
                retGoodsIds.Add(ginfo.goodsId);
                // A child with confSpecGoods "0" queues its parent. Goods that name themselves as
                // parent are skipped, and Contains keeps each parent id in the list only once.
                if (ginfo.parentGoodsId > 0 && ginfo.parentGoodsId != ginfo.goodsId)
                {
                    if (ginfo.confSpecGoods == "0" && !parentGoodsIds.Contains(ginfo.parentGoodsId))
                    {
                        parentGoodsIds.Add(ginfo.parentGoodsId);
                    }
                }
                // Only goods whose Set call reported a change, and whose barcode is exactly seven
                // digits with a non-zero first digit, are reported. "2001234" matches; "0123456"
                // and "12345678" do not.
                if (needRefreshCount && Regex.IsMatch(ginfo.barCode, "^[1-9]\\d{6}$"))
                {
                    needPluGoodsIds.Add(ginfo.goodsId);
                }
            }
            // In a full load the new goods are saved to the temp store before parents are merged.
            // SaveToDB then runs after the merge, so the merged parent info is what gets
            // persisted.
            if (allFlag)
            {
                GoodsDataCache.SaveTemp();
            }
            if (parentGoodsIds.Count > 0)
            {
                Log.Write(LogType.SYS, RenriTecConfig.zh("商品加载"), RenriTecConfig.zh("父商品列表[") + string.Join(",", parentGoodsIds) + "]");
            }
            // Parents are rebuilt only after the loop, because UnionGoodsByParentId reads every
            // child back from the cache, and a child later in goodsList would otherwise be missed.
            for (int i = 0; i < parentGoodsIds.Count; i++)
            {
                UnionGoodsByParentId(parentGoodsIds[i]);
            }
            if (allFlag)
            {
                GoodsDataCache.SaveToDB();
            }
            // Runs on both full and incremental loads, after the parents are rebuilt.
            GoodsDataCache.SaveSessionsGoodsIds();
            GoodsUpdateRes ret = new GoodsUpdateRes();
            ret.resultCode = "000000";
            ret.resultMsg = RenriTecConfig.zh("成功");
            ret.updateAll = allFlag;
            ret.needPluGoodsIds = needPluGoodsIds;
            ret.goodsList = retGoodsIds;

            #region 重新排序
            // Sort uses the goodsSortType setting and reports whether a temp goods is present,
            // which is cached as "1" or "0". A sort failure is only logged, and the result still
            // reports success.
            try
            {
                bool tempIsExist = GoodsDataCache.Sort(CommCacheData.getItem("goodsSortType"));
                CommCacheData.setItem("hasTempGoods", tempIsExist ? "1" : "0");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "更新商品之重新排序", ex.Message);
            }
            #endregion

            //执行图片更新
            if (sqls.Count > 0)
            {
                // The log reports half the statement count as the number of pictures updated. The
                // batch runs after the cache is sorted, so a database failure here surfaces as an
                // exception from this method.
                Log.Write(LogType.SYS, "开始执行商品图片更新", "本次商品总数量[" + (goodsList.Count) + "]，当前更新总数量["
                    + (sqls.Count / 2) + "]");
                SqliteAccess.ExecuteNonQuery(sqls);
            }
            return ret;
        }

        /// <summary>
        /// 存储商品最新数量
        /// </summary>
        /// <param name="goodsList"></param>
        private static void UpdateGoodsCountsToCache(List<JToken> goodsList)
        {
            try
            {
                // All items are converted before SetGoodsCount is called. One bad goodsId or
                // goodsCount throws, is logged, and leaves every count in this batch unapplied.
                List<GoodsCountItem> countItems = new List<GoodsCountItem>();
                for (int i = 0; i < goodsList.Count; i++)
                {
                    countItems.Add(new GoodsCountItem()
                    {
                        goodsId = Convert.ToInt64(goodsList[i]["goodsId"].ToString()),
                        goodsCount = Convert.ToDouble(goodsList[i]["goodsCount"].ToString())
                    });
                }
                GoodsDataCache.SetGoodsCount(countItems);

            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "UpdateGoodsCountsToCache", ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds a parent's info JSON from its children in the cache: units and prices from the
        /// first child, a combined count and purchase limit, and the full child list under
        /// subGoodsList.
        /// </summary>
        private static void UnionGoodsByParentId(long parentId)
        {
            Goods pGoods = GoodsDataCache.GetGoodsById(parentId);
            // When the parent is not in the cache, SetGoodsTypeWithOutParent handles its children
            // and nothing is merged.
            if (pGoods == null)
            {
                Log.Write(LogType.WARN, "商品加载", "父商品["
                    + parentId + "]未找到，改为直接显示子商品");
                GoodsDataCache.SetGoodsTypeWithOutParent(parentId);
                return;
            }
            List<Goods> subGoods = GoodsDataCache.GetSubGoodsByParentId(parentId);
            // With no children the parent is left exactly as it was, including its own count and
            // limit.
            if (subGoods == null || subGoods.Count == 0)
            {
                return;
            }
            //排序，小的在前
            subGoods.Sort(new Comparison<Goods>(delegate (Goods a, Goods b)
            {
                // Ascending by goodsSn, then by goodsId. For example, sn 2/id 9 sorts before sn
                // 3/id 1, and with equal sn 5, id 4 sorts before id 7. This order decides which
                // child counts as first below.
                if (a.goodsSn != b.goodsSn)
                    return a.goodsSn - b.goodsSn;
                else
                    return (int)(a.goodsId - b.goodsId);
            }));


            // The count and limit are reset before the loop, so a parent never keeps its own
            // values once it has children.
            JObject goodsInfo = JObject.Parse(pGoods.info);
            JArray subListArr = new JArray();
            bool hasSpecStockConvert = GetValueFromJToken(goodsInfo, "hasSpecStockConvert", "") == "1";
            goodsInfo["goodsCount"] = "0";
            goodsInfo["saleCopiesLimit"] = "0";

            // 购物车数量取值问题
            // 如果父商品【hasSpecStockConvert】不为 1:则去合并子商品的【saleCopiesLimit】和【goodsCount】的值
            // 如果父商品【hasSpecStockConvert】为 1:则去取子商品中【isMainSpecGoods】为 1 的数量和最大购买数量

            double maxCount = 0;
            // Both totals are always written back at the end, so they replace whatever the loop
            // copied into goodsInfo.
            double totalGoodsCount = 0;

            for (int i = 0; i < subGoods.Count; i++)
            {
                JToken jOther = JObject.Parse(subGoods[i].info);
                subListArr.Add(jOther);
                // After sorting, the child with the lowest goodsSn supplies the parent's stock
                // units and both prices.
                if (i == 0)
                {
                    //父商品没有传库存单位，以第1个子商品的为准
                    goodsInfo["stockUnit"] = jOther["stockUnit"];
                    goodsInfo["stockZhUnit"] = jOther["stockZhUnit"];
                    goodsInfo["discountPrice"] = jOther["discountPrice"];
                    goodsInfo["memberPrice"] = jOther["memberPrice"];
                }
                if (hasSpecStockConvert)
                {
                    // With spec stock conversion, the first child sets the count and limit, and
                    // any later child with isMainSpecGoods "1" overwrites them. The continue skips
                    // the summing below, so maxCount holds that child's limit.
                    if (i == 0 || jOther["isMainSpecGoods"].ToString() == "1")
                    {
                        // The raw token copies here are overwritten after the loop by the parsed
                        // numbers. A value that fails to parse makes TryParse write 0.
                        goodsInfo["goodsCount"] = jOther["goodsCount"];
                        double.TryParse(GetValueFromJToken(jOther, "goodsCount", "0"), out totalGoodsCount);
                        goodsInfo["saleCopiesLimit"] = jOther["saleCopiesLimit"];
                        double.TryParse(GetValueFromJToken(jOther, "saleCopiesLimit", "0"), out maxCount);
                    }
                    continue;
                }
                // Without spec stock conversion, counts are summed and only positive limits are
                // added. For example, children with counts 3, 5 and 2 and limits 2, 0 and -1 give
                // a total count of 10 and a limit of 2.
                double tmp = 0;
                double.TryParse(GetValueFromJToken(jOther, "goodsCount", "0"), out tmp);
                totalGoodsCount += tmp;

                double tmpCopies = 0;
                double.TryParse(GetValueFromJToken(jOther, "saleCopiesLimit", "0"), out tmpCopies);
                maxCount += tmpCopies > 0 ? tmpCopies : 0;
            }


            // A limit that sums to zero, either because no child has a positive limit or because
            // the chosen main child has 0, is stored as -1.
            if (maxCount == 0)
            {
                maxCount = -1;
            }
            // Both values go back as numbers, not the strings set at the start.
            goodsInfo["goodsCount"] = totalGoodsCount;
            goodsInfo["saleCopiesLimit"] = maxCount;

            // Removing the property first puts the new subGoodsList at the end of the object
            // rather than in its old position.
            goodsInfo.Remove("subGoodsList");
            goodsInfo["subGoodsList"] = subListArr;
            pGoods.info = goodsInfo.ToString(Formatting.None);
            // The parent is stored again with a null GoodsInfo, so Set works from the JSON text
            // alone.
            GoodsDataCache.Set(pGoods.info, null);
        }


        /// <summary>
        /// 获取全部商品信息,目前先按照现用接口，不过还是得换成先不返回商品的url
        /// </summary>
        /// <param name="forceReZip">是否强制重新打包</param>
        /// <returns></returns>
        private static async Task<GoodsUpdateRes> GetAllGoodsByCloud(bool forceReZip)
        {
            // Page 1 is always requested first. Its answer says whether the catalogue comes as a
            // zip or as paged JSON, and how many pages there are.
            GoodsInfoListByZipRes res = await GetGoodsInfoListByZip(1, forceReZip);
            if (res.resultCode != "000000")
            {
                return new GoodsUpdateRes()
                {
                    resultCode = res.resultCode,
                    resultMsg = res.resultMsg
                };
            }
            // The server's useZipDownload flag picks the path. The paged path reuses the page-1
            // response already held in res.
            if (res.useZipDownload)
            {
                return await DownloadGoodsZipFile(res.zipUrl, res.totalPages, forceReZip);
            }
            //从接口查询，返回信息包含规格，但没有规格明细
            return await ExecGoodsNoZip(res);
        }

        /// <summary>
        /// 接口返回的商品信息（含规格但不含规格详情）
        /// </summary>
        /// <param name="zipRes"></param>
        /// <returns></returns>
        private static async Task<GoodsUpdateRes> ExecGoodsNoZip(GoodsInfoListByZipRes zipRes)
        {
            // All pages are downloaded first, then one spec request covers every goods with spec
            // relations, and only then is anything written to the cache. A failure at any step
            // leaves the cache and the stored time unchanged.
            List<long> specGoodsIds = new List<long>();
            List<JArray> arrs = new List<JArray>();

            // The raw page-1 body kept by GetGoodsInfoListByZip is parsed again here rather than
            // requested a second time.
            JToken jres = JToken.Parse(zipRes.res);
            JArray goodsList = jres.Value<JToken>("data").Value<JArray>("goodsList");
            arrs.Add(goodsList);
            if (zipRes.totalPages > 1)
            {
                // Pages 2 onward are fetched one at a time. A failed page ends the reload with
                // its error, and nothing is written to the cache.
                for (int i = 2; i <= zipRes.totalPages; i++)
                {
                    GoodsInfoListByZipRes res = await GetGoodsInfoListByZip(i, false);
                    if (res.resultCode != "000000")
                    {
                        return new GoodsUpdateRes()
                        {
                            resultCode = res.resultCode,
                            resultMsg = res.resultMsg
                        };
                    }
                    JArray goodsList1 = JToken.Parse(res.res).Value<JToken>("data").Value<JArray>("goodsList");
                    arrs.Add(goodsList1);
                }
            }
            // hasSpecRelate is compared as lower-case text, so both a JSON true, whose text is
            // "True", and the string "true" count.
            for (int i = 0; i < arrs.Count; i++)
            {
                foreach (JToken gitem in arrs[i])
                {
                    if (GetValueFromJToken(gitem, "hasSpecRelate", "").ToLower() == "true")
                    {
                        //添加下属性处理
                        specGoodsIds.Add(long.Parse(gitem["goodsId"].ToString()));
                    }
                }
            }
            //下载属性数据
            JArray specData = new JArray();
            // The spec request is skipped when no goods has spec relations. A failed spec request
            // aborts the whole reload before the cache is touched.
            if (specGoodsIds.Count > 0)
            {
                JToken jspec = JToken.Parse(await GetGoodsSpecList(specGoodsIds));
                if (GetValueFromJToken(jspec, "resultCode", "") != "000000")
                {
                    return new GoodsUpdateRes()
                    {
                        resultCode = GetValueFromJToken(jspec, "resultCode", ""),
                        resultMsg = GetValueFromJToken(jspec, "resultMsg", "")
                    };
                }
                foreach (JToken jsitem in jspec.Value<JArray>("data"))
                {
                    specData.Add(jsitem);
                }
            }
            // Each spec goods gets only the spec rows whose goodsId matches its own. The filter
            // scans all spec rows once per spec goods.
            List<JToken> allGoodsList = new List<JToken>();
            for (int i = 0; i < arrs.Count; i++)
            {
                foreach (JToken gitem in arrs[i])
                {
                    if (specGoodsIds.Count > 0 && GetValueFromJToken(gitem, "hasSpecRelate", "").ToLower() == "true")
                    {
                        long ggid = gitem.Value<long>("goodsId");
                        gitem["goodsSpecRelates"] = new JArray(specData.Where(e => e.Value<long>("goodsId") == ggid));
                    }

                    allGoodsList.Add(gitem);
                }
            }


            // A full load: entries are appended, and the temp store and database are saved inside
            // AddUpdateGoodsToCache.
            GoodsUpdateRes updateRes = AddUpdateGoodsToCache(allGoodsList, true);

            //存起来这次的时间，用于下次的请求
            CommCacheData.setItem("lastUpdTimeStr", zipRes.sysCurTime);
            // The time saved just above is the sysCurTime from the page-1 response. A collection
            // is forced after handling the full set of parsed pages.
            GC.Collect();
            return updateRes;


        }

        /// <summary>
        /// 获取zip压缩压缩包内的有限信息
        /// </summary>
        /// <param name="forceReZip">是否强制重新打包</param>
        /// <returns></returns>
        private static async Task<GoodsInfoListByZipRes> GetGoodsInfoListByZip(int pageNum, bool forceReZip)
        {
            // The base request is copied into the paged request type by a JSON round trip. When
            // there is no login, the base is null, the JSON is "null", and the result is null,
            // which gives the account error.
            GoodsInfoListByZipReq req = JsonConvert.DeserializeObject<GoodsInfoListByZipReq>(JsonConvert.SerializeObject(GetUpdateBaseReq()));
            if (req == null)
            {
                return new GoodsInfoListByZipRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("账号信息错误，请退出系统重新登录")
                };
            }
            // Pages hold up to 500 goods. forceReZip is passed through only on page 1; later pages
            // use false.
            req.forceReZip = forceReZip;
            req.pageNum = pageNum;
            req.pageSize = 500;


            string res = new Request().Post(Config.url + "getGoodsInfoListByZip.action", JsonConvert.SerializeObject(req
                , Formatting.None, new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                }), 15000);
            if (res.IndexOf("System.Net.WebException:") != -1 || res.IndexOf("System.Net.Sockets.SocketException:") != -1)
            {
                return new GoodsInfoListByZipRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("网络错误，请稍后再试")
                };
            }
            GoodsInfoListByZipRes ret = new GoodsInfoListByZipRes();
            JToken jres = JToken.Parse(res);
            ret.resultCode = GetValueFromJToken(jres, "resultCode", "");
            ret.resultMsg = GetValueFromJToken(jres, "resultMsg", "");      //001201有可能没有压缩包	
            // totalPages is read from the top level of the response, not from data, and defaults
            // to 1 when it is absent or empty. resultCode is not checked here; callers check it.
            ret.totalPages = int.Parse(GetValueFromJToken(jres, "totalPages", "1"));
            // In the paged path this becomes the next lastUpdTimeStr.
            ret.sysCurTime = GetValueFromJToken(jres, "sysCurTime", "");  //重建包时的系统时间

            JToken jdata = jres.Value<JToken>("data");
            // Any value other than "true", ignoring case, or a missing data object, selects the
            // paged path.
            ret.useZipDownload = GetValueFromJToken(jdata, "useZipDownload", "false").ToLower() == "true";
            ret.zipUrl = GetValueFromJToken(jdata, "zipUrl", "");

            // The raw body is kept so ExecGoodsNoZip can read page 1's goods without a second
            // request.
            ret.res = res;
            return ret;
        }

        /// <summary>
        /// Every branch returns a JSON string carrying resultCode and resultMsg, so both callers
        /// can parse the result the same way. An empty id list succeeds without any request. The
        /// network call uses a timeout argument of 10000.
        /// </summary>
        private static async Task<string> GetGoodsSpecList(List<long> goodsIdList)
        {
            if (goodsIdList.Count == 0)
            {
                return JsonConvert.SerializeObject(new GoodsInfoListByZipRes()
                {
                    resultCode = "000000",
                    resultMsg = RenriTecConfig.zh("没有属性商品，无需查询")
                });
            }
            GoodsSpecReq req = JsonConvert.DeserializeObject<GoodsSpecReq>(JsonConvert.SerializeObject(GetUpdateBaseReq()));
            if (req == null)
            {
                return JsonConvert.SerializeObject(new GoodsInfoListByZipRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("账号信息错误，请退出系统重新登录")
                });
            }
            req.goodsIdList = goodsIdList;

            string res = new Request().Post(Config.url + "getGoodsSpecList.action", JsonConvert.SerializeObject(req
                , Formatting.None, new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                }), 10000);
            if (res.IndexOf("System.Net.WebException:") != -1 || res.IndexOf("System.Net.Sockets.SocketException:") != -1)
            {
                return JsonConvert.SerializeObject(new GoodsInfoListByZipRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("网络错误，请稍后再试")
                });
            }
            return res;
        }

        /// <summary>
        /// 执行下载并更新商品
        /// </summary>
        /// <param name="zipUrl"></param>
        /// <param name="totalPages"></param>
        /// <param name="forceReZip">是否强制重新打包</param>
        /// <returns></returns>
        private static async Task<GoodsUpdateRes> DownloadGoodsZipFile(string zipUrl, int totalPages, bool forceReZip)
        {
            //至少要45s的超时时间吧，最少也是每秒2M的下载速度
            int timeOut = totalPages > 45 ? totalPages : 45;
            // The timeout follows the page count and is clamped to between 45 and 180. For
            // example, 10 pages give 45, 120 pages give 120, and 300 pages give 180.
            if (timeOut > 180) timeOut = 180;

            // The returned list holds the result code at index 0. Index 1 holds the error message
            // on failure, and on success a JSON header whose startTime is read below. Index 2
            // onward holds one JSON goods array per page.
            List<string> goods = GoodsDataDownLoad.DownloadGoodsZipFile(zipUrl, timeOut, forceReZip);
            if (goods[0] != "000000")
            {
                return new GoodsUpdateRes()
                {
                    resultCode = goods[0],
                    resultMsg = goods[1]    //这时候返回是错误信息
                };
            }
            Log.Write(LogType.SYS, "更新全部商品", "开始解析数据");
            GoodsUpdateRes updateRes = await ExecGoodsByZip(goods);
            if (updateRes.resultCode != "000000")
            {
                return updateRes;
            }

            // The header is parsed only after the goods have been stored, so the stored time
            // advances only on a successful load.
            JToken jres = JToken.Parse(goods[1]);

            //存起来这次的时间，用于下次的请求
            CommCacheData.setItem("lastUpdTimeStr", GetValueFromJToken(jres, "startTime", ""));
            // Clearing the list drops the page strings before the forced collection.
            goods.Clear();
            GC.Collect();
            return updateRes;
        }

        /// <summary>
        /// Turns each page string into typed GoodsInfoZip models that keep their raw JSON in info.
        /// The JSON is reparsed later only for goods that need spec data or picture edits.
        /// </summary>
        private static async Task<GoodsUpdateRes> ExecGoodsByZip(List<string> goodsPages)
        {
            List<long> specGoodsIds = new List<long>();
            List<GoodsInfoZip> goodsList = new List<GoodsInfoZip>();
            //将商品整体更新出来，内存溢出了啊
            for (int i = 2; i < goodsPages.Count; i++)
            {
                // Pages start at index 2 because the first two entries are the code and the
                // header. Releasing each page array and collecting on every twentieth index, such
                // as 20 and 40, keeps peak memory down during large loads.
                JArray jGoods = JArray.Parse(goodsPages[i]);
                for (int j = 0; j < jGoods.Count; j++)
                {
                    string jj = jGoods[j].ToString(Formatting.None);
                    GoodsInfoZip model = JsonConvert.DeserializeObject<GoodsInfoZip>(jj);
                    if (model.hasSpecRelate)
                    {
                        //添加下属性处理
                        specGoodsIds.Add(model.goodsId);
                    }
                    model.info = jj;
                    goodsList.Add(model);
                }
                jGoods = null;
                if (i % 20 == 0)
                {
                    //20页，足有1万商品了
                    GC.Collect();
                }
            }
            Log.Write(LogType.SYS, "商品解析完成", "开始加载属性数据");
            //下载属性数据
            if (specGoodsIds.Count > 0)
            {
                JArray specData = new JArray();

                JToken jspec = JToken.Parse(await GetGoodsSpecList(specGoodsIds));
                if (GetValueFromJToken(jspec, "resultCode", "") != "000000")
                {
                    return new GoodsUpdateRes()
                    {
                        resultCode = GetValueFromJToken(jspec, "resultCode", ""),
                        resultMsg = GetValueFromJToken(jspec, "resultMsg", "")
                    };
                }
                foreach (JToken jsitem in jspec.Value<JArray>("data"))
                {
                    specData.Add(jsitem);
                }

                // Only spec goods are reparsed. goodsSpecRelates is filled with the spec rows that
                // match their goodsId, and the result is written back into info.
                for (int i = 0; i < goodsList.Count; i++)
                {
                    GoodsInfoZip model = goodsList[i];
                    if (model.hasSpecRelate)
                    {
                        JToken j11 = JToken.Parse(goodsList[i].info);

                        long ggid = model.goodsId;
                        j11["goodsSpecRelates"] = new JArray(specData.Where(e => e.Value<long>("goodsId") == ggid));

                        model.info = j11.ToString(Formatting.None);
                    }
                }
            }
            Log.Write(LogType.SYS, "商品解析完成", "属性数据加载完成，开始存入缓存");
            // Nothing has touched the cache before this point, so a failed spec request leaves the
            // existing catalogue in place.
            return AddUpdateGoodsToCacheByZip(goodsList);
        }


        /// <summary>
        /// 从云端获取的数据，添加到缓存
        /// </summary>
        /// <param name="goodsList"></param>
        /// <returns></returns>
        private static GoodsUpdateRes AddUpdateGoodsToCacheByZip(List<GoodsInfoZip> goodsList)
        {
            // Follows the same rules as the full-load branch of AddUpdateGoodsToCache, but works
            // on typed models. Unlike that method, it never queues a goods as its own parent,
            // always returns an empty needPluGoodsIds, and always saves the temp store and
            // database.
            List<string> sqls = new List<string>();
            List<long> parentGoodsIds = new List<long>();
            List<long> retGoodsIds = new List<long>();
            for (int i = 0; i < goodsList.Count; i++)
            {
                GoodsInfoZip ginfo = goodsList[i];
                if (ginfo.sellState != "01")
                {
                    //如果下架商品是发起的，则要删除发起id
                    if (ginfo.goodsId.ToString() == GoodsDataCache.GetTempGoodsId())
                    {
                        GoodsDataCache.SetTempGoodsId("");
                    }
                    if (ginfo.goodsId.ToString() == GoodsDataCache.GetServiceGoodsId())
                    {
                        GoodsDataCache.SetServiceGoodsId("");
                    }
                    //不销售的改好了，就删除
                    GoodsDataCache.RemoveById(ginfo.goodsId);
                    continue;
                }
                if (ginfo.tempGoods == "1")
                {
                    GoodsDataCache.SetTempGoodsId(ginfo.goodsId.ToString());
                    continue;
                }
                if (ginfo.specialGoodsType == "05")
                {
                    //服务商品，需要在主界面显示和处理
                    GoodsDataCache.SetServiceGoodsId(ginfo.goodsId.ToString());
                    continue;
                }
                // The stored JSON is reparsed only when a picture or spec edit is needed;
                // otherwise info goes into the cache unchanged.
                bool hasPic = !string.IsNullOrEmpty(ginfo.goodsPicTiny) && ginfo.goodsPicTiny.ToLower().StartsWith("http");
                if (ginfo.hasSpecRelate || hasPic)
                {
                    JToken jtoken = JToken.Parse(goodsList[i].info);
                    if (hasPic == true)
                    {
                        jtoken["goodsPicBig"] = ginfo.goodsPicTiny;
                        jtoken["goodsPicTiny"] = GoodsDataCache.GetGoodsLocalUrl(ginfo.goodsId.ToString());

                        GoodsDataCache.PushGoodsLocalUrlSqls(ginfo.goodsId.ToString(), ginfo.goodsPicTiny, sqls);
                    }
                    if (ginfo.hasSpecRelate)
                    {
                        if (jtoken["goodsSpecRelates"] != null)
                        {
                            jtoken["specList"] = jtoken["goodsSpecRelates"];
                        }
                    }
                    goodsList[i].info = jtoken.ToString(Formatting.None);
                }
                // Always appended as part of a full load; SaveTemp follows the loop.
                GoodsDataCache.Add(true, goodsList[i].info, ginfo);
                retGoodsIds.Add(ginfo.goodsId);
                if (ginfo.parentGoodsId > 0 && ginfo.parentGoodsId != ginfo.goodsId)
                {
                    if (ginfo.confSpecGoods == "0" && !parentGoodsIds.Contains(ginfo.parentGoodsId))
                    {
                        parentGoodsIds.Add(ginfo.parentGoodsId);
                    }
                }
            }
            GoodsDataCache.SaveTemp();
            if (parentGoodsIds.Count > 0)
            {
                Log.Write(LogType.SYS, RenriTecConfig.zh("商品加载"), RenriTecConfig.zh("父商品列表[") + string.Join(",", parentGoodsIds) + "]");
            }
            for (int i = 0; i < parentGoodsIds.Count; i++)
            {
                UnionGoodsByParentId(parentGoodsIds[i]);
            }
            GoodsDataCache.SaveToDB();
            GoodsDataCache.SaveSessionsGoodsIds();
            GoodsUpdateRes ret = new GoodsUpdateRes();
            ret.resultCode = "000000";
            ret.resultMsg = RenriTecConfig.zh("成功");
            ret.updateAll = true;
            ret.needPluGoodsIds = new List<long>();
            ret.goodsList = retGoodsIds;

            #region 重新排序
            try
            {
                bool tempIsExist = GoodsDataCache.Sort(CommCacheData.getItem("goodsSortType"));
                CommCacheData.setItem("hasTempGoods", tempIsExist ? "1" : "0");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "更新商品之重新排序", ex.Message);
            }
            #endregion

            //执行图片更新
            if (sqls.Count > 0)
            {
                Log.Write(LogType.SYS, "开始执行商品图片更新", "本次商品总数量[" + (goodsList.Count) + "]，当前更新总数量["
                    + (sqls.Count / 2) + "]");
                SqliteAccess.ExecuteNonQuery(sqls);
            }
            return ret;
        }



        /// <summary>
        /// 获取要请求更新的接口里需要传的头部参数
        /// </summary>
        /// <returns></returns>
        private static GoodsUpdateReq GetUpdateBaseReq()
        {
            // Returns null when no login is cached, and every caller turns that into the account
            // error.
            string loginInfo = CommCacheData.getItem("cache_login");
            if (string.IsNullOrEmpty(loginInfo))
            {
                return null;
            }
            LoginInfo user = JsonConvert.DeserializeObject<LoginInfo>(loginInfo);
            GoodsUpdateReq req = new GoodsUpdateReq();
            req.appSn = Config.appSn;
            req.cashierId = user.cashierId;
            req.mchntCd = user.mchntCd;
            req.shopId = user.shopId;
            req.channelType = Config.channelType;
            // The signature is computed before version, systemType, appType and businessModel are
            // set, so only the five fields used in GetSignByDef are covered by it.
            req.sign = GetSignByDef(req);
            req.version = Config.version;
            req.systemType = "WINDOWS";
            req.appType = "Casher";
            // businessModel is added only for the retail app type; otherwise it stays null and is
            // omitted from the posted JSON.
            if (IsRetail())
            {
                req.businessModel = "RETAIL";
            }
            return req;
        }

        private static string GetSignByDef(GoodsUpdateReq q)
        {
            // The five fields are joined in a fixed order, such as
            // "appSn=A&cashierId=B&channelType=C&mchntCd=D&shopId=E", and passed with
            // Config.termKey to MacHelper.Mac.
            var member = "appSn=" + q.appSn + "&cashierId=" + q.cashierId + "&channelType=" + q.channelType
                + "&mchntCd=" + q.mchntCd + "&shopId=" + q.shopId;
            return MacHelper.Mac(Config.termKey, member);
        }



        /// <summary>
        /// 更新商品状态和名称
        /// </summary>
        /// <returns></returns>
        public static async Task<GoodsUpdateRes> UpdateGoodsStatusAction()
        {
            // Status updates keep their own time, and fall back to the goods update time when no
            // status update has completed yet.
            string lastUpdTimeStr = CommCacheData.getItem("lastStatusUpdTimeStr");
            if (string.IsNullOrEmpty(lastUpdTimeStr))
            {
                lastUpdTimeStr = CommCacheData.getItem("lastUpdTimeStr");
            }
            GoodsUpdateReq req = GetUpdateBaseReq();
            if (req == null)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("账号信息错误，请退出系统重新登录")
                };
            }
            // If neither time is stored or parses, the request goes out with an empty time after
            // the shift below.
            req.lastUpdTimeStr = lastUpdTimeStr;      //商品以最后修改时间为更新条件

            //回退1秒，因为数据库商品时间可能比系统时间稍快
            req.lastUpdTimeStr = GetDateTimeStrEx(req.lastUpdTimeStr, -1L);

            string res = new Request().Post(Config.url + "getUpdateGoodsSimpleInfo.action", JsonConvert.SerializeObject(req
                , Formatting.None, new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                }), 15000);
            if (res.IndexOf("System.Net.WebException:") != -1 || res.IndexOf("System.Net.Sockets.SocketException:") != -1)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("网络错误，请稍后再试")
                };
            }

            JToken jres = JToken.Parse(res);
            string resultCode = GetValueFromJToken(jres, "resultCode", "");
            if (resultCode != "000000")
            {
                return new GoodsUpdateRes()
                {
                    resultCode = resultCode,
                    resultMsg = GetValueFromJToken(jres, "resultMsg", "")
                };
            }
            JToken jdata = jres.Value<JToken>("data");
            // A response with the success code but no data object is treated as a failure.
            if (jdata == null)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("数据异常，未找到商品数据")
                };
            }

            // An empty list returns the server's own code and message without touching the cache
            // or the stored status time.
            List<JToken> goodsList = jdata.Value<JToken>("goodsList").ToList();
            if (goodsList.Count == 0)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = resultCode,
                    resultMsg = GetValueFromJToken(jres, "resultMsg", "")
                };
            }
            //更新
            GoodsUpdateRes updateRes = AddGoodsStatusToCache(goodsList);
            //存起来这次的时间，用于下次的请求
            CommCacheData.setItem("lastStatusUpdTimeStr", GetValueFromJToken(jdata, "sysCurTime", ""));
            return updateRes;
        }
        /// <summary>
        /// 从云端获取的数据，添加到缓存
        /// </summary>
        /// <param name="goodsList"></param>
        /// <returns></returns>
        private static GoodsUpdateRes AddGoodsStatusToCache(List<JToken> goodsList)
        {
            // Applies partial field updates to goods that are already cached. Goods missing from
            // the cache are skipped silently, and parents of the changed goods are rebuilt
            // afterwards.
            List<long> retGoodsIds = new List<long>();
            List<long> needPluGoodsIds = new List<long>();
            List<long> parentGoodsIds = new List<long>();

            List<string> keys = new List<string>();
            // The fields to copy are taken from the first item's property names and applied to
            // every item. If the first item is not an object, nothing can be applied and a failure
            // is returned. For example, a first item of {goodsId, goodsName, sellState} copies
            // those three fields onto each matching cached goods.
            if (goodsList[0] is JObject)
                keys = (goodsList[0] as JObject).Properties().Select(p => p.Name).ToList();
            if (keys.Count == 0)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("数据错误，未找到要修改的列")
                };
            }
            for (int i = 0; i < goodsList.Count; i++)
            {
                JToken jdataItem = goodsList[i];
                // A missing goodsId reads as "0" and is looked up as id 0.
                Goods good = GoodsDataCache.GetGoodsById(long.Parse(GetValueFromJToken(jdataItem, "goodsId", "0")));
                if (good != null)
                {
                    JToken goodsInfo = JToken.Parse(good.info);
                    foreach (var item in keys)
                    {
                        goodsInfo[item] = jdataItem[item];
                    }

                    bool needRefreshCount = GoodsDataCache.Set(goodsInfo.ToString(Formatting.None), null);
                    // 除了需要添加（goodsId）的商品进这个list用来重新加载商品过滤。价格发生变化的商品也显示正常的销售价格
                    retGoodsIds.Add(good.goodsId);
                    // Unlike the full-data paths, every child queues its parent here, whatever its
                    // confSpecGoods value.
                    if (good.parentGoodsId > 0 && good.parentGoodsId != good.goodsId)
                    {
                        if (!parentGoodsIds.Contains(good.parentGoodsId))
                        {
                            parentGoodsIds.Add(good.parentGoodsId);
                        }
                    }
                    if (needRefreshCount && Regex.IsMatch(good.barCode, "^[1-9]\\d{6}$"))
                    {
                        needPluGoodsIds.Add(good.goodsId);
                    }
                }


            }
            if (parentGoodsIds.Count > 0)
            {
                Log.Write(LogType.SYS, RenriTecConfig.zh("商品加载"), RenriTecConfig.zh("父商品列表[") + string.Join(",", parentGoodsIds) + "]");
            }
            for (int i = 0; i < parentGoodsIds.Count; i++)
            {
                UnionGoodsByParentId(parentGoodsIds[i]);
            }

            // Uses the status-change variant of the session save instead of SaveSessionsGoodsIds.
            GoodsDataCache.SaveSessionsGoodsIdsByStatusChange();

            GoodsUpdateRes ret = new GoodsUpdateRes();
            ret.resultCode = "000000";
            ret.resultMsg = RenriTecConfig.zh("成功");
            ret.updateAll = false;
            ret.needPluGoodsIds = needPluGoodsIds;
            ret.goodsList = retGoodsIds;

            #region 重新排序
            try
            {
                bool tempIsExist = GoodsDataCache.Sort(CommCacheData.getItem("goodsSortType"));
                CommCacheData.setItem("hasTempGoods", tempIsExist ? "1" : "0");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "更新商品之重新排序", ex.Message);
            }
            #endregion

            return ret;
        }

        /// <summary>
        /// 更新商品多语言
        /// </summary>
        /// <returns></returns>
        public static async Task<GoodsUpdateRes> UpdateGoodsLangInfoAction()
        {
            // Language data is loaded only for app type "91". Other types get a result with
            // default fields and nothing is requested.
            if (!IsMxipos())
            {
                //无需更新
                return new GoodsUpdateRes();
            }
            // The language stores are initialised before both fetches, which run one after the
            // other. The results of both fetches are ignored, so this method returns a default
            // result even if they fail.
            GoodsDataCache.InitGoodsLang();
            GoodsDataCache.InitGoodsLangSpec();

            await GetAllGoodsLangInfo();
            await GetAllGoodsSpecDetailLangInfo();
            return new GoodsUpdateRes();
        }
        private static async Task<GoodsUpdateRes> GetAllGoodsLangInfo()
        {
            // Unlike the goods time, an empty value is sent as-is and is not shifted by one
            // second.
            string lastUpdTimeStr = CommCacheData.getItem("lastLangUpdTimeStr");
            GoodsUpdateReq req = GetUpdateBaseReq();
            if (req == null)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("账号信息错误，请退出系统重新登录")
                };
            }
            req.lastUpdTimeStr = lastUpdTimeStr;
            if (!string.IsNullOrEmpty(lastUpdTimeStr))
            {
                //回退1秒，因为数据库商品时间可能比系统时间稍快
                req.lastUpdTimeStr = GetDateTimeStrEx(req.lastUpdTimeStr, -1L);
            }


            string res = new Request().Post(Config.url + "getAllGoodsLangInfo.action", JsonConvert.SerializeObject(req
                , Formatting.None, new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                }), 15000);
            if (res.IndexOf("System.Net.WebException:") != -1 || res.IndexOf("System.Net.Sockets.SocketException:") != -1)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("网络错误，请稍后再试")
                };
            }

            // The body is deserialized straight into the typed response. Its resultCode is not
            // checked before data is saved.
            GoodsLangInfoRes jres = JsonConvert.DeserializeObject<GoodsLangInfoRes>(res);
            if (jres == null)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("接口数据错误")
                };
            }

            GoodsDataCache.SaveGoodsLangToCache(jres.data);
            // After a successful save the stored time is set to empty, so the next request goes
            // out without a time.
            CommCacheData.setItem("lastLangUpdTimeStr", "");
            return new GoodsUpdateRes();
        }

        private static async Task<GoodsUpdateRes> GetAllGoodsSpecDetailLangInfo()
        {
            string lastUpdTimeStr = CommCacheData.getItem("lastLangSpecUpdTimeStr");
            GoodsUpdateReq req = GetUpdateBaseReq();
            if (req == null)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("账号信息错误，请退出系统重新登录")
                };
            }
            req.lastUpdTimeStr = lastUpdTimeStr;
            if (!string.IsNullOrEmpty(lastUpdTimeStr))
            {
                //回退1秒，因为数据库商品时间可能比系统时间稍快
                req.lastUpdTimeStr = GetDateTimeStrEx(req.lastUpdTimeStr, -1L);
            }


            string res = new Request().Post(Config.url + "getAllGoodsSpecDetailLangInfo.action", JsonConvert.SerializeObject(req
                , Formatting.None, new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                }), 15000);
            if (res.IndexOf("System.Net.WebException:") != -1 || res.IndexOf("System.Net.Sockets.SocketException:") != -1)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("网络错误，请稍后再试")
                };
            }

            // Same flow as the goods language fetch, but for spec detail language rows.
            GoodsLangSpecInfoRes jres = JsonConvert.DeserializeObject<GoodsLangSpecInfoRes>(res);
            if (jres == null)
            {
                return new GoodsUpdateRes()
                {
                    resultCode = "FFFFFF",
                    resultMsg = RenriTecConfig.zh("接口数据错误")
                };
            }

            GoodsDataCache.SaveGoodsLangSpecToCache(jres.data);
            // Cleared after saving, in the same way as lastLangUpdTimeStr.
            CommCacheData.setItem("lastLangSpecUpdTimeStr", "");
            return new GoodsUpdateRes();
        }

        //获取多语言列表
        public static List<LanguageInfoModel> GetLanguageInfoForKds()
        {
            // Entries get consecutive ids starting at 1 across all sections. The type is 1 for
            // category names, 2 to 5 for goods name, spec name, description and stock unit, and 6
            // and 7 for spec and spec-detail template names. Each section has its own try, so one
            // failing section is logged while the others still contribute and numbering continues.
            List<LanguageInfoModel> rets = new List<LanguageInfoModel>();
            long mxid = 1;
            try
            {
                GoodsDataCache.InitGoodsLang();
                GoodsDataCache.InitGoodsLangSpec();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "GetLanguageInfoForKds-Init", ex.Message);
            }
            //分类
            try
            {
                // Category names come from the cached goodtypes JSON array, not from the language
                // stores.
                string typestrs = CommCacheData.getItem("goodtypes");
                if (!string.IsNullOrEmpty(typestrs))
                {
                    JArray jarrs = JArray.Parse(typestrs);
                    foreach (var item in jarrs)
                    {
                        long typeId = 0L;
                        long.TryParse(GetValueFromJToken(item, "typeId", "0"), out typeId);
                        // A category without a usable typeId is skipped, as is a category with no
                        // language row that has both a lang and a typeName.
                        if (typeId == 0) continue;

                        List<LangInfo> langInfos = new List<LangInfo>();
                        JArray jtype = item["goodsTypeLangList"] as JArray;
                        if (jtype != null)
                        {
                            foreach (var itemType in jtype)
                            {
                                string langKey = GetValueFromJToken(itemType, "lang", "");
                                string langValue = GetValueFromJToken(itemType, "typeName", "");
                                if (string.IsNullOrEmpty(langKey) || string.IsNullOrEmpty(langValue)) continue;
                                langInfos.Add(new LangInfo()
                                {
                                    key = langKey,
                                    value = langValue
                                });
                            }
                        }
                        if (langInfos.Count == 0) continue;
                        rets.Add(new LanguageInfoModel()
                        {
                            id = mxid++,
                            type = 1,
                            relateId = typeId,
                            langMap = langInfos
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "GetLanguageInfoForKds-Type1", ex.Message);
            }


            try
            {
                ///商品
                var glangs = GoodsDataCache.GetAllGoodsLangSnapshot();
                // Rows are grouped per goods. For each field, empty values are dropped and the
                // first remaining row per language wins. For example, rows {en,"Tea"}, {en,""} and
                // {ja,""} give only en → "Tea", and a field with no values adds no entry.
                var goodsIds = glangs.GroupBy(e => e.goodsId);
                foreach (var item in goodsIds)
                {
                    long goodsId = item.Key;
                    Goods goods0 = GoodsDataCache.GetGoodsById(goodsId);

                    //物品名称
                    List<LangInfo> langVal = item.Where(e => !string.IsNullOrEmpty(e.goodsName)).GroupBy(e => e.lang)
                        .Select(g => g.First()).Select(e => new LangInfo()
                        {
                            key = e.lang,
                            value = e.goodsName
                        }).ToList();
                    if (langVal.Count > 0)
                    {
                        rets.Add(new LanguageInfoModel()
                        {
                            id = mxid++,
                            type = 2,
                            relateId = goodsId,
                            langMap = langVal
                        });
                    }
                    //规格名称
                    List<LangInfo> langSpecVal = item.Where(e => !string.IsNullOrEmpty(e.specName)).GroupBy(e => e.lang)
                        .Select(g => g.First()).Select(e => new LangInfo()
                        {
                            key = e.lang,
                            value = e.specName
                        }).ToList();
                    if (langSpecVal.Count > 0)
                    {
                        rets.Add(new LanguageInfoModel()
                        {
                            id = mxid++,
                            type = 3,
                            relateId = goodsId,
                            langMap = langSpecVal
                        });
                    }

                    //商品描述
                    List<LangInfo> langDescVal = item.Where(e => !string.IsNullOrEmpty(e.goodsDesc)).GroupBy(e => e.lang)
                        .Select(g => g.First()).Select(e => new LangInfo()
                        {
                            key = e.lang,
                            value = e.goodsDesc
                        }).ToList();
                    if (langDescVal.Count > 0)
                    {
                        rets.Add(new LanguageInfoModel()
                        {
                            id = mxid++,
                            type = 4,
                            relateId = goodsId,
                            langMap = langDescVal
                        });
                    }

                    //物品单位
                    List<LangInfo> langSUnitVal = item.Where(e => !string.IsNullOrEmpty(e.stockUnit)).GroupBy(e => e.lang)
                        .Select(g => g.First()).Select(e => new LangInfo()
                        {
                            key = e.lang,
                            value = e.stockUnit
                        }).ToList();
                    if (langSUnitVal.Count > 0)
                    {
                        rets.Add(new LanguageInfoModel()
                        {
                            id = mxid++,
                            type = 5,
                            relateId = goodsId,
                            langMap = langSUnitVal
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "GetLanguageInfoForKds-Type2-5", ex.Message);
            }


            try
            {
                ///规格    有两种类型
                var gspeclangs = GoodsDataCache.GetAllGoodsLangSpecSnapshot();
                //有效数据
                var specIds = gspeclangs.Where(e => e.specTempId > 0 && !string.IsNullOrEmpty(e.specName)).GroupBy(e => e.specTempId);
                // Only rows with a positive template id and a non-empty name count. Each template
                // id yields one entry holding the first name per language.
                foreach (var item in specIds)
                {
                    List<LangInfo> specNamesLang = item.GroupBy(e => e.lang).Select(g => g.First()).Select(e => new LangInfo()
                    {
                        key = e.lang,
                        value = e.specName,
                    }).ToList();
                    if (specNamesLang.Count == 0) continue;
                    rets.Add(new LanguageInfoModel()
                    {
                        id = mxid++,
                        type = 6,
                        relateId = item.Key,
                        langMap = specNamesLang
                    });
                }
                // Same grouping as above, keyed on detailTempId and using detailName.
                var speciIds = gspeclangs.Where(e => e.detailTempId > 0 && !string.IsNullOrEmpty(e.detailName)).GroupBy(e => e.detailTempId);
                foreach (var item in speciIds)
                {
                    List<LangInfo> specdNamesLang = item.GroupBy(e => e.lang).Select(g => g.First()).Select(e => new LangInfo()
                    {
                        key = e.lang,
                        value = e.detailName,
                    }).ToList();
                    if (specdNamesLang.Count == 0) continue;
                    rets.Add(new LanguageInfoModel()
                    {
                        id = mxid++,
                        type = 7,
                        relateId = item.Key,
                        langMap = specdNamesLang
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "GetLanguageInfoForKds-Type6-7", ex.Message);
            }


            // A section that threw contributes only the entries added before the exception.
            return rets;
        }


        /// <summary>
        /// Read once from configuration by InitAppType and reused for the rest of the process.
        /// </summary>
        private static bool appTypeInit = false;
        private static string appType = String.Empty;
        private static string realType = String.Empty;
        /// <summary>
        /// 仅仅门店版本
        /// </summary>
        /// <returns></returns>
        private static bool IsRetail()
        {
            InitAppType();
            // Retail means app type "92", or app type "91" with a realType of "92".
            return "92".Equals(appType) || ("91".Equals(appType) && "92".Equals(realType));
        }
        private static bool IsMxipos()
        {
            InitAppType();
            return "91".Equals(appType);
        }
        /// <summary>
        /// The flag is set before the values are read, so the configuration lookup runs at most
        /// once per process.
        /// </summary>
        private static void InitAppType()
        {
            if (!appTypeInit)
            {
                appTypeInit = true;
                appType = RenriTecConfig.getSkinConfig("versionType");
                realType = RenriTecConfig.getCustomConfig("realType", "");
            }
        }


        /// <summary>
        /// Parses with the current culture and writes back in the fixed "yyyy-MM-dd HH:mm:ss" form
        /// after adding sec seconds. For example, 12:00:00 with -1 becomes 11:59:59, and 00:00:00
        /// rolls back to 23:59:59 of the previous day. Input that does not parse returns an empty
        /// string.
        /// </summary>
        private static string GetDateTimeStrEx(string dateTimeStr, long sec)
        {
            DateTime dtime = DateTime.Now;
            if (!DateTime.TryParse(dateTimeStr, out dtime))
            {
                return "";
            }
            return dtime.AddSeconds(sec).ToString("yyyy-MM-dd HH:mm:ss");
        }

        #region 数据获取和封装方法
        /// <summary>
        /// Returns def for a null token, a missing key, or a value whose text is empty. For
        /// example, {"goodsCount":""} with def "0" gives "0", and numbers and booleans come back as
        /// their JSON text.
        /// </summary>
        private static string GetValueFromJToken(JToken jToken, string key, string def = "")
        {
            if (jToken == null || jToken[key] == null)
            {
                return def;
            }
            string ret = jToken[key].ToString();
            if (string.IsNullOrEmpty(ret))
            {
                return def;
            }
            return ret;
        }
        #endregion
    }
}
