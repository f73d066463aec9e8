/*
 * Loads the goods cache from one of two sources on a thread-pool thread: local database rows, or a
 * downloaded zip whose pages hold JSON arrays. Each start method resets its success flag, clears
 * GoodsDataCache and fills it. It then stores an object array of results and sets the flag last,
 * so another thread reads the results only after the flag turns true. Both loaders apply the same
 * filter: items not on sale, temporary goods and service goods stay out of the cache. Temporary
 * and service goods instead have their ids written to CommCacheData. The zip loader also collects
 * id lists by flag.
 */
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.FileWatchEvent;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class GoodsDataCacheEx
    {
        /// <summary>
        /// Both loaders deserialize each item into this shape. Most flags are string codes such as
        /// "01", "1" or "02", compared as text rather than parsed.
        /// </summary>
        public class GoodsInfo //缓存的数据转换类型
        {
            public long goodsId { set; get; }
            public string sellState { set; get; }
            public string tempGoods { set; get; }
            public string goodsNameEn { set; get; }
            public string goodsNameFullEn { set; get; }
            public string goodsPicTiny { set; get; }
            public string stockUnit { set; get; }
            public string typeId { set; get; }
            public string isSellOut { set; get; }
            public string hasFormula { set; get; }
            public string specialGoodsType { set; get; }
            public Boolean hasSpecRelate { set; get; }
            public int goodsSn { set; get; }
            public string barCode { set; get; }
            public string goodsName { set; get; }
            public string isPackageGoods { set; get; }
            public string isFormulaGoods { set; get; }
            public string confSpecGoods { set; get; }
            public string hasSplitFormula { set; get; }
            public long parentGoodsId { set; get; }
            public string isFirstOrder { set; get; }
            public string overSold { set; get; }
            public string isSellGoods { set; get; }
            public double goodsCount { set; get; }
            public string[] barCodeList { set; get; }
            public bool isWeighGoods { set; get; }
        }

        internal Boolean ExecDBSuccess = false;
        internal object[] ExecDBResults = null;
        /// <summary>
        /// ExecDBResults ends up holding one element: the array of spec child ids gathered by
        /// AddGoodsToCacheFromDB.
        /// </summary>
        internal void GoodsDataCacheInitFromDB()
        {
            Log.Write(LogType.LogTypeInfo, "商品加载", "页面开始加载本地数据库商品");
            ExecDBSuccess = false;
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(obj =>
            {
                string[] pageGoods = CashRegisterApp.HtmlEventBound.Components.GoodsDataCache.InitGoods();
                Log.Write(LogType.LogTypeInfo, "商品加载", "当前商品总数[" + pageGoods.Length.ToString() + "]");
                // The cache is cleared only after InitGoods returns, so the old contents stay
                // readable while the rows load.
                GoodsDataCache.Clear();
                List<long> specUnionGoodsIds = new List<long>();
                AddGoodsToCacheFromDB(pageGoods, ref specUnionGoodsIds);
            Log.Write(LogType.LogTypeInfo, "商品加载", "普通商品加载完成，开始规格商品合并，子商品数量[" + specUnionGoodsIds.Count.ToString() + "]");

                ExecDBResults = new object[] { specUnionGoodsIds.ToArray() };
                ExecDBSuccess = true;
            }), null);
        }
        /// <summary>
        /// Each string in goods is one item's JSON. The raw string itself is passed to
        /// GoodsDataCache.Add, not a re-serialized copy. The "tempGoodsId" entry is not reset here,
        /// so an earlier value survives if no temporary item is found.
        /// </summary>
        internal void AddGoodsToCacheFromDB(string[] goods, ref List<long> specUnionGoodsIds)
        {
            string tmp = CommCacheData.getItem("tempGoodsId");

            for (int a = 0; a < goods.Length; a++)
            {
                GoodsInfo cacheGoods = Newtonsoft.Json.JsonConvert.DeserializeObject<GoodsInfo>(goods[a]);
                // Only sellState "01" continues. A null sellState is also skipped.
                if (cacheGoods.sellState != "01")
                {
                    continue;
                }
                // If several items are marked temporary, the last one read wins the "tempGoodsId"
                // entry. The same holds for "serviceGoodsId" below.
                if (cacheGoods.tempGoods == "1")
                {
                    CommCacheData.setItem("tempGoodsId", cacheGoods.goodsId.ToString());
                    continue;
                }
                if (cacheGoods.specialGoodsType == "05")
                {
                    CommCacheData.setItem("serviceGoodsId", cacheGoods.goodsId.ToString());
                    continue;
                }

                //放入缓存
                GoodsDataCache.Add(
                    cacheGoods.goodsId,
                    cacheGoods.goodsSn,
                    cacheGoods.typeId,
                    cacheGoods.barCode,
                    cacheGoods.goodsName,
                    string.IsNullOrEmpty(cacheGoods.goodsNameEn) ? "" : cacheGoods.goodsNameEn.ToLower(),
                    string.IsNullOrEmpty(cacheGoods.goodsNameFullEn) ? "" : cacheGoods.goodsNameFullEn.ToLower(),
                    cacheGoods.isPackageGoods == "1",
                    cacheGoods.isFormulaGoods != "0",
                    cacheGoods.confSpecGoods == "1" ? 1 : 0,

                    cacheGoods.isFirstOrder,
                    goods[a]
                );

                // Marks a spec child. For example, goodsId 12 with parentGoodsId 7 and
                // confSpecGoods "0" is added, while parentGoodsId 12 or 0 is not.
                if (cacheGoods.confSpecGoods == "0" && cacheGoods.parentGoodsId > 0 && cacheGoods.parentGoodsId != cacheGoods.goodsId)
                {
                    specUnionGoodsIds.Add(cacheGoods.goodsId);
                }
            }
        }

        internal Boolean ExecZipSuccess = false;
        internal object[] ExecZipResults = null;
        /// <summary>
        /// The downloader returns a list: index 0 is a status code, index 1 is passed through to
        /// the results, and indexes 2 onward are pages. Any status other than "000000" still
        /// publishes results, with four empty arrays, and leaves the cache untouched.
        /// </summary>
        internal void GoodsDataCacheInitFromZip(string url, int timeout, Boolean forceReZip)
        {
            ExecZipSuccess = false;
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(obj =>
            {
                List<long> sellOutIds = new List<long>();
                List<long> hasFormulaIds = new List<long>();
                List<string> hasTypes = new List<string>();
                List<long> goodsPicIds = new List<long>();
                //远程获取数据
                GoodsDataDownLoad downLoad = new GoodsDataDownLoad();
                List<string> pageGoods = downLoad.DownloadGoodsZipFile(url, timeout, forceReZip);
                if (pageGoods[0] != "000000")
                {
                    // The results slots are fixed: status, the index 1 entry, then the four lists
                    // in the order they were passed to AddGoodsToCacheFromZip.
                    ExecZipResults = new object[] { pageGoods[0], pageGoods[1], sellOutIds.ToArray(), hasFormulaIds.ToArray(), hasTypes.ToArray(), goodsPicIds.ToArray() };
                    ExecZipSuccess = true;
                }
                else
                {
                    //清除本地列表
                    CashRegisterApp.HtmlEventBound.Components.GoodsDataCache.Clear();
                    // The four local lists are handed over by ref in this order, so they fill the
                    // parameters positionally.
                    AddGoodsToCacheFromZip(pageGoods, ref sellOutIds, ref hasFormulaIds, ref hasTypes, ref goodsPicIds);

                    // The results are built before pageGoods.Clear, which would empty the list
                    // that indexes 0 and 1 read from.
                    ExecZipResults = new object[] { pageGoods[0], pageGoods[1], sellOutIds.ToArray(), hasFormulaIds.ToArray(), hasTypes.ToArray(), goodsPicIds.ToArray() };
                    ExecZipSuccess = true;

                    pageGoods.Clear();
                    // Dropping the page strings and forcing a collection frees the memory the
                    // downloaded pages took.
                    GC.Collect();
                }
            }), null);
        }
        /// <summary>
        /// Unlike the DB loader, this resets the "tempGoodsId" and "serviceGoodsId" entries to
        /// empty first. An id from an earlier load therefore cannot survive a download that has no
        /// such item.
        /// </summary>
        internal void AddGoodsToCacheFromZip(List<string> pageGoods, ref List<long> specGoodsIds, ref List<long> specUnionGoodsIds, ref List<string> hasTypes, ref List<long> goodsPicIds)
        {
            CommCacheData.setItem("tempGoodsId", "");
            CommCacheData.setItem("serviceGoodsId", "");

            // These four lists live only for this call. They are written to CommCacheData as JSON
            // at the end, unlike the ref lists, which go back to the caller.
            List<long> sellOutIds = new List<long>();
            List<long> hasFormulaIds = new List<long>();
            List<long> specialIds = new List<long>();
            List<long> hasSplitFormula = new List<long>();

            // Starts at 2 to skip the status and index 1 entries. Each later entry is parsed as a
            // JSON array of items.
            for (int a = 2; a < pageGoods.Count; a++)
            {
                JArray goodsArray = JArray.Parse(pageGoods[a]);
                for (int b = 0; b < goodsArray.Count; b++)
                {
                    GoodsInfo cacheGoods = goodsArray[b].ToObject<GoodsInfo>();
                    if (cacheGoods.sellState != "01")
                    {
                        continue;
                    }
                    if (cacheGoods.tempGoods == "1")
                    {
                        CommCacheData.setItem("tempGoodsId", cacheGoods.goodsId.ToString());
                        continue;
                    }
                    if (cacheGoods.specialGoodsType == "05")
                    {
                        CommCacheData.setItem("serviceGoodsId", cacheGoods.goodsId.ToString());
                        continue;
                    }

                    //记录管理类
                    if (!string.IsNullOrEmpty(cacheGoods.goodsPicTiny))
                    {
                        // These ids are recorded only for items that pass the sale, temporary and
                        // service filters above.
                        goodsPicIds.Add(cacheGoods.goodsId);
                    }
                    // The Contains check keeps hasTypes free of duplicates, but each check scans
                    // the whole list.
                    if (!string.IsNullOrEmpty(cacheGoods.typeId) && !hasTypes.Contains(cacheGoods.typeId))
                    {
                        hasTypes.Add(cacheGoods.typeId);
                    }

                    if ("1" == cacheGoods.isSellOut)
                    {
                        sellOutIds.Add(cacheGoods.goodsId);
                    }
                    if ("02" == cacheGoods.hasFormula)
                    {
                        hasFormulaIds.Add(cacheGoods.goodsId);
                    }
                    if ("02" == cacheGoods.hasSplitFormula)
                    {
                        hasSplitFormula.Add(cacheGoods.goodsId);
                    }
                    if ("01" == cacheGoods.specialGoodsType)
                    {
                        specialIds.Add(cacheGoods.goodsId);
                    }
                    if (cacheGoods.hasSpecRelate)
                    {
                        specGoodsIds.Add(cacheGoods.goodsId);
                    }

                    //放入缓存
                    GoodsDataCache.Add(
                        cacheGoods.goodsId,
                        cacheGoods.goodsSn,
                        cacheGoods.typeId,
                        cacheGoods.barCode,
                        cacheGoods.goodsName,
                        string.IsNullOrEmpty(cacheGoods.goodsNameEn) ? "" : cacheGoods.goodsNameEn.ToLower(),
                        string.IsNullOrEmpty(cacheGoods.goodsNameFullEn) ? "" : cacheGoods.goodsNameFullEn.ToLower(),
                        cacheGoods.isPackageGoods == "1",
                        cacheGoods.isFormulaGoods != "0",
                        cacheGoods.confSpecGoods == "1" ? 1 : 0,
                        
                        cacheGoods.isFirstOrder,
                        goodsArray[b].ToString()
                    );

                    if (cacheGoods.confSpecGoods == "0" && cacheGoods.parentGoodsId > 0 && cacheGoods.parentGoodsId != cacheGoods.goodsId)
                    {
                        specUnionGoodsIds.Add(cacheGoods.goodsId);
                    }
                }
            }
            // Each list is stored as a JSON number array. For example, sell-out ids 3 and 9 are
            // stored as "[3,9]", and an empty list as "[]".
            CommCacheData.setItem("sellOutIds", JsonConvert.SerializeObject(sellOutIds.ToArray()));
            CommCacheData.setItem("hasFormulaIds", JsonConvert.SerializeObject(hasFormulaIds.ToArray()));
            CommCacheData.setItem("specialIds", JsonConvert.SerializeObject(specialIds.ToArray()));
            CommCacheData.setItem("hasSplitFormula", JsonConvert.SerializeObject(hasSplitFormula.ToArray()));
        }
    }
}
