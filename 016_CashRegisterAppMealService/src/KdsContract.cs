/*
 * Exposes the kitchen display (KDS) service endpoints, through which display devices identify the
 * server, register themselves, fetch open orders and report dish progress, and which also relay
 * pushed orders and meal-calling, lamp and cache actions to other components. Most handlers log
 * the request, delegate to a new KdsBusiness, post-process returned orders with KDSOrderFn
 * (timestamp plus per-stage count normalization in CheckNewKDSCount), refresh KdsUpdateCache, and
 * turn exceptions into resultCode "999999" with the message. Shared state includes the static
 * busiModel computed once, the per-instance kdsBindDishs map loaded lazily from the
 * "kdsBindDishsDic" cache item and written back on change, the static OnOrder event raised by
 * PushOrderInfo, and KdsBusiness.KdsPrintList, which KdsServerInfo returns as notices and
 * KdsReceiveMsg prunes by message id.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.Common.TransData.Main.ReqAndRspDatas;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.HtmlEventBound.Components;
using Fleck;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
namespace CashRegisterAppMealService
{
    /// <summary>
    /// KDS接口
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed), ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class KdsContract : IkdsContracts
    {
        private OperationContext context;
        /// <summary>
        /// Static, so one value serves every instance; empty means not yet computed, and once
        /// GetAppVersionType fills it with "1" or "2" it is never recomputed, even if the cache
        /// items it came from change later.
        /// </summary>
        private static string busiModel = "";   //业务版本 1手持/2掌柜

        /// <summary>
        /// Raised only by PushOrderInfo with a rebuilt JSON string; being static, subscribers
        /// attach once for all service instances, and with no subscriber the message is silently
        /// dropped.
        /// </summary>
        public static event OrderMessageHandler OnOrder;

        public delegate void OrderMessageHandler(string message);

        /// <summary>
        /// Maps a KDS serial number to the bound-dish string that device last reported; loaded from
        /// the cache on first use by KdsBindDishDicInit and written back by KdsBindDishDicSave.
        /// </summary>
        private Dictionary<string, string> kdsBindDishs = new Dictionary<string, string>();
        /// <summary>
        /// Guards the one-time load; once true, later changes to the cached map made elsewhere are
        /// not re-read by this instance.
        /// </summary>
        private bool kdsBindDishDicInited;

        public KdsContract()
        {
            context = OperationContext.Current;
        }

        /// <summary>
        /// Returns this machine's Config.appSn as data, so a caller can tell which server answered.
        /// </summary>
        public BaseRspData<string> Ping()
        {
            BaseRspData<string> ret = new BaseRspData<string> { data = Config.appSn };

            return ret;
        }

        /// <summary>
        /// 同步订单 
        /// </summary>
        public BaseRspData<string> SyncOrder(WinFinishOrderReqData req)
        {
            var reqJson = JsonConvert.SerializeObject(req);
            // Logs at most the first 120 characters of the serialized request; a 500-character
            // request logs characters 0-119, and " ..." is appended even when nothing was cut.
            Log.Write(LogType.Request, "request", "[syncorder]" + (reqJson.Length > 120 ? reqJson.Substring(0, 120) : reqJson) + " ...");

            var ret = new BaseRspData<string>();

            // With syncing disabled the caller still gets a default (successful) response and
            // nothing is stored.
            if (Config.DisableSyncOrder)
            {
                return ret;
            }

            var appVersion = CommCacheData.GetAppVersionType();
            //掌柜点餐版本     自助点餐流水单/制作 超市/超市传菜/带令牌通知/药房限制
            if ((new[] { 1, 3, 4, 5, 6, 9 }).Contains(appVersion))
            {
                return ret;
            }

            // Saving and notifying run on a thread-pool thread, so the response is logged and
            // returned before the work may have finished; failures there are only logged and never
            // reach the caller.
            ThreadPool.QueueUserWorkItem(o => {

                try
                {
                    KdsCacheData.SaveSyncOrders(req.finishOrders);

                    // Runs after SaveSyncOrders, so any client reacting to the notification can
                    // already read the newly saved orders.
                    KdsBusiness.KDSNotifyBySockets("");
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.Error, "SyncOrder", ex.Message);
                }
            });

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// 获取当前KDS服务信息
        /// </summary>
        public BaseRspData<KDSInfo> GetKdsServerInfo(string appSn)
        {
            // Simpler query form: no try/catch, no bound-dish update, no device registration, and
            // no version on the response.
            Log.Write(LogType.Request, "request", "[kdsServerInfo]");
            var ret = new BaseRspData<KDSInfo>();

            //获取对应的菜品
            var kdsBusi = new KdsBusiness();

            // The goods ids bound to this serial number are joined with commas below; an empty
            // array gives "" rather than an empty join.
            var goodslist = kdsBusi.GetGoodsIdsBySN(appSn);

            ret.data = new KDSInfo
            {
                bindDishs = goodslist.Length > 0 ?
                        string.Join(",", goodslist) : "",

                busiModel = GetAppVersionType(),
                deviceInfo = "Windows" + Config.appSn,
                kdsName = "测试",
                kdsSn = appSn, //机器当前的序列号
                systemType = "02" //机器信息
            };

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// 获取当前KDS服务信息
        /// </summary>
        public BaseRspData<KDSInfo> KdsServerInfo(KDSInfoReqData req)
        {
            // Order matters: the device's reported dishes are stored first, then goods, login,
            // print terminals and notices are read, the response is logged, and only then is the
            // device registered.
            Log.Write(LogType.Request, "request", "[kdsServerInfo.action]" + JsonConvert.SerializeObject(req));
            var ret = new BaseRspData<KDSInfo>();

            try
            {
                //配置菜品
                SetKDSBindDishsBySn(req.appSn, req.showProductInfo);

                //获取对应的菜品
                var kdsBusi = new KdsBusiness();

                var goodslist = kdsBusi.GetGoodsIdsBySN(req.appSn);

                ret.saasUrl = Config.SaasUrl;
                string shopid = "0";
                string mainCashier = "0";
                // Without a cached login, shopId and mainCashier stay "0"; mainCashier becomes "1"
                // only when the login's shopAppSn is non-empty and equals this machine's appSn.
                string logjson = CommCacheData.getItem("cache_login");
                if (!string.IsNullOrEmpty(logjson))
                {
                    var logObj = JsonConvert.DeserializeObject<LoginInfo>(logjson);
                    shopid = logObj.shopId;

                    string shopAppSn = Newtonsoft.Json.Linq.JObject.Parse(logjson)["shopAppSn"]?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(shopAppSn) && shopAppSn == Config.appSn)
                    {
                        mainCashier = "1";
                    }
                }

                var printCferList = new List<KDSConfig>();
                // Each cached print terminal becomes a KDSConfig whose bound dishes come from
                // kdsBindDishs by serial number; an unknown serial gives "" and a null or empty
                // tmReserve1 becomes "".
                var printConfig = CommCacheData.getItem("kdsPrintCfg");
                if (!string.IsNullOrEmpty(printConfig))
                {
                    var printDevs = JsonConvert.DeserializeObject<List<KDSTermInfo>>(printConfig);
                    for (int i = 0; i < printDevs.Count; i++)
                    {
                        printCferList.Add(new KDSConfig()
                        {
                            kdsSn = printDevs[i].tmSerialNo,
                            name = printDevs[i].tmNameCn,
                            tmReserve1 = string.IsNullOrEmpty(printDevs[i].tmReserve1) ? "" : printDevs[i].tmReserve1,
                            bindDishs = GetKDSBindDishsBySN(printDevs[i].tmSerialNo)
                        });
                    }
                }

                var notices = new List<string>();
                // Pending notices are returned only when the device asks with msgFLag "1";
                // otherwise an empty list is sent.
                if (req.msgFLag == "1")
                {
                    notices = GetNotices();
                }


                ret.data = new KDSInfo
                {
                    bindDishs = goodslist.Length > 0 ?
                        string.Join(",", goodslist) : "",

                    busiModel = GetAppVersionType(),
                    deviceInfo = "windows (" + Config.appSn + ")",
                    kdsName = "",
                    kdsSn = req.appSn, //机器当前的序列号
                    systemType = "02", //机器信息
                    serverAppSn = Config.appSn,
                    shopId = shopid,
                    kdsConfigs = printCferList,
                    notices = notices,
                    mainCashier = mainCashier
                };
            }
            catch (System.Exception e)
            {
                // Any failure while building the data leaves data null and reports "999999" with
                // the exception message; version is still set below.
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;
            }
            ret.version = Config.version;

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));

            // Registration runs outside the try block, so an exception here is not turned into a
            // resultCode. With a serial number and CheckVersion1 true the device's own reported IP
            // is used; otherwise the IP seen by WCF replaces req.ip when available before the
            // device is saved to the online list.
            if (!string.IsNullOrEmpty(req.appSn) && KdsBusiness.CheckVersion1(req))
            {
                new KdsBusiness().CheckKdsBindingAction(req.appSn,req.ip);

                
            }
            else
            {
                var ip = GetClientIP();
                if (!string.IsNullOrEmpty(ip))
                {
                    req.ip = ip;
                }

                new KdsBusiness().SaveKdsOnLineList(req.appSn, req.ip);
            }


            return ret;
        }

        /// <summary>
        /// Yields "2" only when cache item versionType is "0" and mealModel is "1"; every other
        /// combination, including missing items, yields "1".
        /// </summary>
        private string GetAppVersionType()
        {
            if (string.IsNullOrEmpty(busiModel))
            {
                busiModel = CommCacheData.getItem("versionType") == "0" && CommCacheData.getItem("mealModel") == "1" ? "2" : "1";
            }

            return busiModel;
        }

        /// <summary>
        /// 设置KDS配置
        /// </summary>
        /// <param name="kdsSn"></param>
        /// <param name="bindDishs"></param>
        private void SetKDSBindDishsBySn(string kdsSn, string bindDishs)
        {
            // Loads the map before the empty check, so even a call with no serial number triggers
            // the first load.
            KdsBindDishDicInit();

            if (string.IsNullOrEmpty(kdsSn)) { return; }

            if (kdsBindDishs.ContainsKey(kdsSn))
            {
                // A null or empty dish list is stored as "", so a device that clears its dishes
                // keeps an entry rather than losing it.
                kdsBindDishs[kdsSn] = !string.IsNullOrEmpty(bindDishs) ? bindDishs : "";
            }
            else
            {
                kdsBindDishs.Add(kdsSn, !string.IsNullOrEmpty(bindDishs) ? bindDishs : "");
            }

            // Called on every set; it writes the cache only when the serialized map differs from
            // what is stored.
            KdsBindDishDicSave();
        }

        /// <summary>
        /// 获取KDS配置
        /// </summary>
        /// <param name="kdsSn"></param>
        private string GetKDSBindDishsBySN(string kdsSn)
        {
            // Returns "" for a null or empty serial number and for a serial number with no entry.
            KdsBindDishDicInit();

            if (string.IsNullOrEmpty(kdsSn)) { return ""; }

            if (!kdsBindDishs.ContainsKey(kdsSn))
            {
                return "";
            }

            return kdsBindDishs[kdsSn];
        }

        /// <summary>
        /// KDS绑定菜品
        /// </summary>
        private void KdsBindDishDicInit()
        {
            // When the cache item is empty the initial empty dictionary stays, and the flag is
            // still set so the cache is not read again.
            if (kdsBindDishDicInited) { return; }

            var kdsBindDishsDicCacheData = CommCacheData.getItem("kdsBindDishsDic");
            if (!string.IsNullOrEmpty(kdsBindDishsDicCacheData))
            {
                kdsBindDishs = JsonConvert.DeserializeObject<Dictionary<string, string>>(kdsBindDishsDicCacheData);
            }

            kdsBindDishDicInited = true;
        }

        /// <summary>
        /// KDS绑定菜品
        /// </summary>
        private void KdsBindDishDicSave()
        {
            // Serializes the whole map and compares it as a string with the cached value, skipping
            // the write when nothing changed.
            var kdsBindDishsDicCacheData = CommCacheData.getItem("kdsBindDishsDic");
            var kdsBindDishsDic = JsonConvert.SerializeObject(kdsBindDishs);
            if (!kdsBindDishsDic.Equals(kdsBindDishsDicCacheData))
            {
                CommCacheData.setItem("kdsBindDishsDic", kdsBindDishsDic);
            }
        }

        /// <summary>
        /// 获取当前KDS服务信息
        /// </summary>
        public BaseRspData<KDSInfo> GetSpParams(KDSInfoReqData req)
        {
            // Lightweight variant of KdsServerInfo: bindDishs is always "" and no shop,
            // print-terminal, notice or registration data is involved.
            Log.Write(LogType.Request, "request", "[getSpParams.action]" + JsonConvert.SerializeObject(req));

            KdsBusiness.CheckVersion1(req);

            var ret = new BaseRspData<KDSInfo>();

            try
            {
                ret.saasUrl = Config.SaasUrl;

                ret.data = new KDSInfo
                {
                    bindDishs = "",

                    busiModel = GetAppVersionType(),
                    deviceInfo = "windows (" + Config.appSn + ")",
                    kdsName = "",
                    kdsSn = req.appSn, //机器当前的序列号
                    systemType = "02", //机器信息
                };
            }
            catch (System.Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;
            }
            ret.version = Config.version;

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));

            return ret;
        }

        /// <summary>
        /// 获取未完结的账单
        /// </summary>
        public BaseRspData<List<KDSOrder>> GetKDSOrderList(KDSInfoReqData req)
        {
            // Each order is first normalized by KDSOrderFn and then passed to
            // KdsUpdateCache.GetCache, in that order. If the business call throws, data stays the
            // empty list set above; if the loop throws, the orders already fetched are returned,
            // possibly only partly processed.
            Log.Write(LogType.Request, "request", "[getKDSOrderList.action]" + JsonConvert.SerializeObject(req));

            KdsBusiness.CheckVersion1(req);

            var ret = new BaseRspData<List<KDSOrder>>();
            ret.data = new List<KDSOrder>();

            var kdsBusi = new KdsBusiness();

            try
            {
                ret.data = kdsBusi.GetKDSOrderList(req);
                for (var i = 0; i < ret.data.Count; i++)
                {
                    KDSOrderFn(ret.data[i]);

                    KdsUpdateCache.GetCache(ret.data[i]);
                }
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;

                Log.Write(LogType.Error, "kds_request", "[getKDSOrderList.action]" + JsonConvert.SerializeObject(req));
                Log.Write(LogType.Error, "kds_response", JsonConvert.SerializeObject(ret));
            }
            ret.version = Config.version;

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// 获取未完结的账单
        /// </summary>
        public BaseRspData<List<KDSOrder>> GetKDSOrderList1(string appSn)
        {
            // Same as GetKDSOrderList but keyed by a bare serial number, without the CheckVersion1
            // call and without the extra error logging.
            var req = new KDSInfoReqData { appSn = appSn };
            Log.Write(LogType.Request, "request", "[getKDSOrderList1.action]" + JsonConvert.SerializeObject(req));
   
            var ret = new BaseRspData<List<KDSOrder>>();
            ret.data = new List<KDSOrder>();

            var kdsBusi = new KdsBusiness();

            try
            {
                ret.data = kdsBusi.GetKDSOrderList(req);
                for (var i = 0; i < ret.data.Count; i++)
                {
                    KDSOrderFn(ret.data[i]);

                    KdsUpdateCache.GetCache(ret.data[i]);
                }
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;
            }
            ret.version = Config.version;

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// kds页面获取初始化信息
        /// </summary>
        public BaseRspData<List<TableTermState>> LoadTableTermStateList(BaseReqData req)
        {
            // Returns the business layer's table terminal states; on failure data stays an empty
            // list and the request and response are logged as errors.
            Log.Write(LogType.Request, "request", "[LoadTableTermStateList.action]" + JsonConvert.SerializeObject(req));

            var ret = new BaseRspData<List<TableTermState>>();
            ret.data = new List<TableTermState>();

            var kdsBusi = new KdsBusiness();

            try
            {
                ret.data = kdsBusi.LoadTableTermStateList();
               
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;

                Log.Write(LogType.Error, "kds_request", "[LoadTableTermStateList.action]" + JsonConvert.SerializeObject(req));
                Log.Write(LogType.Error, "kds_response", JsonConvert.SerializeObject(ret));
            }
            ret.version = Config.version;

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// 根据单号查询账单
        /// </summary>
        public BaseRspData<KDSOrder> QueryKDSOrderByNo(KDSOrderReqData req)
        {
            // Unlike the list queries, no version is set on this response; on failure data stays
            // the empty KDSOrder created above.
            Log.Write(LogType.Request, "request", "[queryKDSOrderByNo.action]" + JsonConvert.SerializeObject(req));

            var ret = new BaseRspData<KDSOrder>();
            ret.data = new KDSOrder();

            var kdsBusi = new KdsBusiness();

            try
            {
                ret.data = kdsBusi.QueryKDSOrderByNo(req);
               
                KDSOrderFn(ret.data); 
                KdsUpdateCache.GetCache(ret.data);
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;

                Log.Write(LogType.Error, "kds_request", "[queryKDSOrderByNo.action]" + JsonConvert.SerializeObject(req));
                Log.Write(LogType.Error, "kds_response", JsonConvert.SerializeObject(ret));
            }

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// 更新KDS菜品完成状态
        /// </summary>
        public BaseRspData<KDSOrder> UpdateKDSDishFinishState(KDSDishFinishReqData req)
        {
            // Null finish lists are replaced by empty lists before the business call. Afterwards
            // the order is normalized, the cache is updated with the submitted dish operations and
            // then read back, completion counts go to the table, and the device's print count is
            // attached; failures log type, message and stack trace.
            Log.Write(LogType.Draw, "request", "[updateKDSDishFinishState.action]" + JsonConvert.SerializeObject(req));

            var ret = new BaseRspData<KDSOrder>();
            ret.data = new KDSOrder();

            var kdsBusi = new KdsBusiness();

            try
            {
                if (req.finishDetailList == null) { req.finishDetailList = new List<long>(); }
                if (req.finishThirdDetailList == null) { req.finishThirdDetailList = new List<string>(); }

                ret.data = kdsBusi.UpdateKDSDishFinishState(req);
                KDSOrderFn(ret.data);

                KdsUpdateCache.SetCache(ret.data, req.dishOperateList);
                KdsUpdateCache.GetCache(ret.data);

                kdsBusi.KDSOrderCompleteCountToTable(ret.data);

                ret.data.printCount = KdsCacheData.GetPrintCount(req.appSn);
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;

                var errlog = new StringBuilder();
                errlog.AppendLine("【异常类型】：" + e.GetType().Name);
                errlog.AppendLine("【异常信息】：" + e.Message);
                errlog.AppendLine("【堆栈调用】：" + e.StackTrace);

                Log.Write(LogType.Error, "UpdateKDSDishFinishState", errlog.ToString());
            }

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// 批量更新KDS菜品完成状态
        /// </summary>
        public BaseRspData<List<KDSOrder>> UpdateBatchKDSDishFinishState(BatchKDSDishFinishReqData req)
        {
            // Null finish lists in every item are normalized first; a null or empty operation list
            // then returns an empty, successful response.
            Log.Write(LogType.Draw, "request", "[updateBacthKDSDishFinishState.action]" + JsonConvert.SerializeObject(req));
            var ret = new BaseRspData<List<KDSOrder>>();
            ret.data = new List<KDSOrder>();

            var kdsBusi = new KdsBusiness();

            try
            {
                if (req.operateList != null)
                {


                    foreach (var item in req.operateList)
                    {
                        if (item.finishDetailList == null) { item.finishDetailList = new List<long>(); }
                        if (item.finishThirdDetailList == null) { item.finishThirdDetailList = new List<string>(); }
                    }
                }

                if (req.operateList == null || req.operateList.Count == 0) { return ret; }

                // Each item is processed on its own: a failing item is logged and left out of data
                // while the rest continue, so the response can hold fewer orders than were sent.
                foreach (var item in req.operateList)
                {
                    try
                    {
                        // Items without their own serial number or scene type inherit the batch
                        // values.
                        if (string.IsNullOrEmpty(item.appSn)) { item.appSn = req.appSn; }
                        if (string.IsNullOrEmpty(item.operateSceneType)) { item.operateSceneType = req.operateSceneType; }

                        var order = kdsBusi.UpdateKDSDishFinishState(item);
                        KDSOrderFn(order);

                        KdsUpdateCache.SetCache(order, item.dishOperateList);
                        KdsUpdateCache.GetCache(order);

                        kdsBusi.KDSOrderCompleteCountToTable(order);

                        // The print count is taken for the batch's appSn, not the item's.
                        order.printCount = KdsCacheData.GetPrintCount(req.appSn);

                        ret.data.Add(order);
                    }
                    catch (System.Exception ex)
                    {
                        var errlog = new StringBuilder();
                        errlog.AppendLine("【异常类型】：" + ex.GetType().Name);
                        errlog.AppendLine("【异常信息】：" + ex.Message);
                        errlog.AppendLine("【堆栈调用】：" + ex.StackTrace);

                        Log.Write(LogType.Error, "UpdateBatchKDSDishFinishState_item", errlog.ToString());
                    }

                }

            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;

                var errlog = new StringBuilder();
                errlog.AppendLine("【异常类型】：" + e.GetType().Name);
                errlog.AppendLine("【异常信息】：" + e.Message);
                errlog.AppendLine("【堆栈调用】：" + e.StackTrace);

                Log.Write(LogType.Error, "UpdateBatchKDSDishFinishState", errlog.ToString());
            }

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }


        /// <summary>
        /// 更新套餐或者组件子菜品制作数量
        /// </summary>
        public BaseRspData<KDSOrder> ChangeCompleteNum(KDSCompleteNumReqData req)
        {
            // The cache update receives a single operation built only from req.thridDetailNo, so
            // only that detail is marked as changed.
            Log.Write(LogType.Draw, "request", "[changeCompleteNum.action]" + JsonConvert.SerializeObject(req));
            var ret = new BaseRspData<KDSOrder>();
            ret.data = new KDSOrder();

            var kdsBusi = new KdsBusiness();

            try
            {
                ret.data = kdsBusi.ChangeCompleteNum(req);
                KDSOrderFn(ret.data);

                KdsUpdateCache.SetCache(ret.data, new List<DishOperateData> { new DishOperateData { thirdDetailNo = req.thridDetailNo } });

                KdsUpdateCache.GetCache(ret.data);

                kdsBusi.KDSOrderCompleteCountToTable(ret.data);
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;
            }

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// 更新增减菜品完成数量
        /// </summary>
        public BaseRspData<KDSOrder> KdsChangeDishCount(KDSChangeDishCountReqData req)
        {
            // Same flow as ChangeCompleteNum with req.thirdDetailNo, but without pushing
            // completion counts to the table.
            Log.Write(LogType.Draw, "request", "[kdsChangeDishCount.action]" + JsonConvert.SerializeObject(req));
            var ret = new BaseRspData<KDSOrder>();
            ret.data = new KDSOrder();

            var kdsBusi = new KdsBusiness();

            try
            {
                ret.data = kdsBusi.KdsChangeDishCount(req);
                KDSOrderFn(ret.data);

                KdsUpdateCache.SetCache(ret.data, new List<DishOperateData> { new DishOperateData { thirdDetailNo = req.thirdDetailNo } });

                KdsUpdateCache.GetCache(ret.data);
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;
            }

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// 取消Kds的完成状态
        /// </summary>
        public BaseRspData<KDSOrder> CancelKDSDishStatus(CancelKDSDishReqData req)
        {
            // Null detail lists are replaced by empty lists before the business call; the rest
            // follows the single-dish update flow without the print count.
            Log.Write(LogType.Draw, "request", "[cancelKDSDishStatus.action]" + JsonConvert.SerializeObject(req));
            var ret = new BaseRspData<KDSOrder>();
            ret.data = new KDSOrder();

            var kdsBusi = new KdsBusiness();

            try
            {
                if (req.detailList == null) { req.detailList = new List<long>(); }
                if (req.thirdDetailList == null) { req.thirdDetailList = new List<string>(); }


                ret.data = kdsBusi.CancelKDSDishStatus(req);
                KDSOrderFn(ret.data);

                KdsUpdateCache.SetCache(ret.data, req.dishOperateList);
                KdsUpdateCache.GetCache(ret.data);

                kdsBusi.KDSOrderCompleteCountToTable(ret.data);
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;
            }

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// 完结KDS的账单
        /// </summary>
        public BaseRspData<KDSOrder> CompleteKDSOrder(KDSOrderReqData req)
        {
            // Only normalizes the completed order; unlike the dish updates, no cache or table
            // count update is made.
            Log.Write(LogType.Draw, "request", "[completeKDSOrder.action]" + JsonConvert.SerializeObject(req));

            var ret = new BaseRspData<KDSOrder>();
            ret.data = new KDSOrder();

            var kdsBusi = new KdsBusiness();

            try
            {
                ret.data = kdsBusi.CompleteKDSOrder(req);
                KDSOrderFn(ret.data);
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;
            }

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// KDS绑定菜品
        /// </summary>
        public BaseRspData<List<KDSKitchenOrder>> LoadBindProducts(KDSInfoReqData req)
        {
            // Only the number of returned products is logged, not the products themselves.
            Log.Write(LogType.Request, "request", "[LoadBindProducts.action]" + JsonConvert.SerializeObject(req));
            var ret = new BaseRspData<List<KDSKitchenOrder>>();
            ret.data = new List<KDSKitchenOrder>();
            ret.version = Config.version;

            var kdsBusi = new KdsBusiness();

            try
            {
                ret.data = kdsBusi.LoadBindProducts(req);
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;
            }

            Log.Write(LogType.Request, "response", "KDS对应商品条数" + ret.data.Count);
            return ret;
        }

        /// <summary>
        /// 获取分类信息
        /// </summary>
        public BaseRspData<List<KDSGoodsType>> LoadProductTypeList(KDSInfoReqData req)
        {
            // Returns the goods categories from the business layer; on failure data stays an empty
            // list.
            Log.Write(LogType.Request, "request", "[LoadProductTypeList.action]" + JsonConvert.SerializeObject(req));
            var ret = new BaseRspData<List<KDSGoodsType>>();
            ret.data = new List<KDSGoodsType>();
            ret.version = Config.version;

            var kdsBusi = new KdsBusiness();

            try
            {
                ret.data = kdsBusi.LoadProductTypeList(req);
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;
            }

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// 获取商品信息
        /// </summary>
        public BaseRspData<List<KdsGoodsInfo>> LoadProductList(KDSInfoReqData req)
        {
            // Returns the goods list from the business layer; on failure data stays an empty list.
            Log.Write(LogType.Request, "request", "[LoadProductList.action]" + JsonConvert.SerializeObject(req));
            var ret = new BaseRspData<List<KdsGoodsInfo>>();
            ret.data = new List<KdsGoodsInfo>();
            ret.version = Config.version;

            var kdsBusi = new KdsBusiness();

            try
            {
                ret.data = kdsBusi.LoadProductList(req);
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;
            }

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// 获取语种信息
        /// </summary>
        public BaseRspMainData<string> LoadLanguageData(KDSInfoReqData req)
        {
            // The language data is sent as a JSON string inside data, and only the resultCode is
            // logged.
            Log.Write(LogType.Request, "request", "[LoadLanguageData.action]" + JsonConvert.SerializeObject(req));
            var ret = new BaseRspMainData<string>();
            ret.version = Config.version;

            try
            {
                var cache = GoodsDataManager.GetLanguageInfoForKds();
                ret.data = JsonConvert.SerializeObject(cache, Formatting.None);
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;
            }

            Log.Write(LogType.Request, "response", "[LoadLanguageData.action] resultCode=" + ret.resultCode);
            return ret;
        }

        /// <summary>
        /// 获取语种信息
        /// </summary>
        public BaseRspMainData<string> LoadLanguageData1(string appSn)
        {
            // Same as LoadLanguageData but keyed by a bare serial number; appSn only appears in
            // the log.
            var req = new KDSInfoReqData { appSn = appSn };
            Log.Write(LogType.Request, "request", "[LoadLanguageData1.action]" + JsonConvert.SerializeObject(req));
            var ret = new BaseRspMainData<string>();
            ret.version = Config.version;

            try
            {
                var cache = GoodsDataManager.GetLanguageInfoForKds();
                ret.data = JsonConvert.SerializeObject(cache, Formatting.None);
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;
            }

            Log.Write(LogType.Request, "response", "[LoadLanguageData1.action] resultCode=" + ret.resultCode);
            return ret;
        }

        /// <summary>
        /// Kds通知
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public BaseRspData<object> KdsNotify(KDSNotifyReqData req)
        {
            // Passes the notification to the business layer; data is never set, so success means
            // only that no exception was thrown.
            Log.Write(LogType.Draw, "request", "[KdsNotify.action]" + JsonConvert.SerializeObject(req));
            var ret = new BaseRspData<object>();

            try
            {
                var kdsBusi = new KdsBusiness();

                kdsBusi.KdsNotify(req);
            }
            catch (Exception e)
            {
                ret.resultCode = "999999";
                ret.resultMsg = e.Message;
            }
            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// 推送订单信息
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public BaseRspData<string> PushOrderInfo(PushOrderInfoReqData req)
        {
            // A null request or empty json returns success without raising OnOrder. Otherwise
            // selected fields are copied from the pushed JSON, missing ones become "", orderState
            // and expressState are renamed to orderSt and expressSt, and fixed values are added;
            // malformed JSON throws and is reported as "999999".
            Log.Write(LogType.Request, "request", "[pushOrderInfo.action]" + JsonConvert.SerializeObject(req));
            var ret = new BaseRspData<string>();

            try
            {
                if (!string.IsNullOrEmpty(req?.json))
                {
                    var m = Newtonsoft.Json.Linq.JObject.Parse(req.json);
                    var json = new Newtonsoft.Json.Linq.JObject
                    {
                        ["deviceType"] = "01",
                        ["orderType"] = m.Value<string>("orderType") ?? "",
                        ["orderNo"] = m.Value<string>("orderNo") ?? "",
                        ["orderSt"] = m.Value<string>("orderState") ?? "",
                        ["expressSt"] = m.Value<string>("expressState") ?? "",
                        ["channelType"] = m.Value<string>("channelType") ?? "",
                        ["bussType"] = "0",
                        ["isMealOrder"] = m.Value<string>("isMealOrder") ?? "",
                        ["tmEvmemexId"] = m.Value<string>("tmEvmemexId") ?? "",
                        ["toObject"] = "00",
                        ["shopId"] = m.Value<string>("shopId") ?? "",
                        ["scteChooseAgain"] = false,
                        ["mchntCd"] = m.Value<string>("mchntCd") ?? ""
                    }.ToString(Formatting.None);

                    OnOrder?.Invoke(json);
                }
            }
            catch (Exception exp)
            {
                ret.resultCode = "999999";
                ret.resultMsg = exp.Message;
                Log.Write(LogType.Error, "pushOrderInfo", exp.Message);
            }

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// 测试线下接入
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public BaseRspData<string> TestOffline(PushOrderInfoReqData req)
        {
            // Logs under the pushOrderInfo tag and always answers with a fixed success text,
            // whatever the request.
            Log.Write(LogType.Request, "request", "[pushOrderInfo.action]" + JsonConvert.SerializeObject(req));
            var ret = new BaseRspData<string>();

            ret.data = "连接成功";

            Log.Write(LogType.Request, "response", JsonConvert.SerializeObject(ret));
            return ret;
        }

        /// <summary>
        /// Stamps updateTime, then for each detail sets isTempGoods, fills alreadyMakedCount with
        /// the full goodsNumber when the dish is finished or the order is in state "05" with
        /// isMealOrder "0", and normalizes stage counts. When CheckVersion1() is false,
        /// dishHasFinish is forced to "0" only for that decision and then restored, so only the
        /// order-state rule can fill alreadyMakedCount.
        /// </summary>
        private void KDSOrderFn(KDSOrder order)
        {
            order.updateTime = GetNowTicks();

            if (order.detailList == null) { return; }
            for (var i = 0; i < order.detailList.Count; i++)
            {                
                var detailHasFinish = order.detailList[i].dishHasFinish;
                if (!KdsBusiness.CheckVersion1())
                {
                    order.detailList[i].dishHasFinish = "0";
                }
                //判断是否为临时商品
                order.detailList[i].isTempGoods = KdsCacheData.IsTempGoods(order.detailList[i].goodsId);

                if (order.detailList[i].dishHasFinish == "1" || (order.orderState == "05" && order.isMealOrder == "0"))
                {
                    order.detailList[i].alreadyMakedCount = double.Parse(order.detailList[i].goodsNumber);
                }

                // For a package, only its children are passed to CheckNewKDSCount; the package row
                // itself is not normalized.
                if (order.detailList[i].isPackageGoods == "1")
                {
                    if (order.detailList[i].packageDetailList == null) { continue; }
                    for (var j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                    {
                        var dishHasFinish = order.detailList[i].packageDetailList[j].dishHasFinish;
                        if (!KdsBusiness.CheckVersion1())
                        {
                            order.detailList[i].packageDetailList[j].dishHasFinish = "0";
                        }
                        //判断是否为临时商品
                        order.detailList[i].packageDetailList[j].isTempGoods = KdsCacheData.IsTempGoods(order.detailList[i].packageDetailList[j].goodsId);

                        if (order.detailList[i].packageDetailList[j].dishHasFinish == "1" || (order.orderState == "05" && order.isMealOrder == "0"))
                        {
                            order.detailList[i].packageDetailList[j].alreadyMakedCount = double.Parse(order.detailList[i].packageDetailList[j].goodsNumber);
                        }

                        CheckNewKDSCount(order.detailList[i].packageDetailList[j]);

                        order.detailList[i].packageDetailList[j].dishHasFinish = dishHasFinish;
                    }


                }
                else
                {
                    CheckNewKDSCount(order.detailList[i]);
                }

                order.detailList[i].dishHasFinish = detailHasFinish;
            }

        }

        /// <summary>
        /// Fits the stage counts into goodsNumber with priority completed, waiting transfer,
        /// waiting make, dishPeiCount, then started: each stage is capped by what later stages
        /// left, and the lower stages are zeroed. Example: total 5, complete 2, waitTransfer 1,
        /// waitMake 0, pei 1 gives remainders 3, 2, 2, so pei stays 1 and dishStartCount becomes 1.
        /// </summary>
        private void CheckNewKDSCount(KDSOrderDetail detail)
        {
            var total = double.Parse(detail.goodsNumber);

            //待完结
            if (detail.dishCompleteCount >= total)
            {
                detail.dishCompleteCount = total;
                detail.dishStartCount = 0;
                detail.dishPeiCount = 0;
                detail.dishWaitMakeCount = 0;
                detail.dishWaitTranferCount = 0;
                return;
            }

            //待传菜
            var waitJReadyCount = total - detail.dishCompleteCount;
            // Example: total 3, complete 1, waitTransfer 4 leaves a remainder of 2, so
            // waitTransfer is capped to 2 and the lower stages are zeroed.
            if (detail.dishWaitTranferCount >= waitJReadyCount)
            {
                detail.dishWaitTranferCount = waitJReadyCount;

                detail.dishStartCount = 0;
                detail.dishPeiCount = 0;
                detail.dishWaitMakeCount = 0;
                return;
            }

            //待出品
            var waitMakedCount = waitJReadyCount - detail.dishWaitTranferCount;
            if (detail.dishWaitMakeCount >= waitMakedCount)
            {
                detail.dishWaitMakeCount = waitMakedCount;
                detail.dishPeiCount = 0;
                detail.dishStartCount = 0;
                return;
            }


            //加工中
            var jingyacount = waitMakedCount - detail.dishWaitMakeCount;
            if (detail.dishPeiCount >= jingyacount)
            {
                detail.dishPeiCount = jingyacount;
                detail.dishStartCount = 0;
                return;
            }


            //给菜品开始制作（加工中）
            detail.dishStartCount = jingyacount - detail.dishPeiCount;


        }

        /// <summary>
        /// Milliseconds since the Unix epoch in UTC; one second after the epoch gives 1000.
        /// </summary>
        private long GetNowTicks() { return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds); }

        /// <summary>
        /// Reads the caller's address from the current WCF message; returns "" when the property is
        /// absent or when reading fails, for example with no current operation context.
        /// </summary>
        public string GetClientIP()
        {
            try
            {
                object endpointProperty;
                if (OperationContext.Current.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out endpointProperty))
                {
                    return (endpointProperty as RemoteEndpointMessageProperty).Address;
                }
                return "";
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "GetClientIP", ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 查询智慧云缓存
        /// </summary>
        /// <returns></returns>
        public BaseRspMainData<string> _QuerySaasCache(QuerySaasCacheReqData req)
        {
            // Returns whatever HtmlEventBound holds for the key, with no logging or exception
            // handling.
            var ret = new BaseRspMainData<string>();
            var htmlEventBound = new HtmlEventBound();
            ret.data = htmlEventBound._QuerySaasCache(req.key);
            ret.version = Config.version;
            return ret;
        }

        /// <summary>
        /// 餐桌灯开关
        /// </summary>
        /// <returns></returns>
        public BaseRspMainData<string> _DevTableLimpChange(DevTableLimpChangeReqData req)
        {
            // Forwards the table lamp request and always returns an empty response; failures are
            // not caught here.
            var htmlEventBound = new HtmlEventBound();
            htmlEventBound.tableLampChangeExec(req.tableId, req.openState, req.execNow);
            return new BaseRspMainData<string>();
        }

        /// <summary>
        /// 呼叫机灯开关
        /// </summary>
        /// <returns></returns>
        public BaseRspMainData<string> _DevLimpChange(DevLimpChangeReqData req)
        {
            // Forwards the call-device lamp request with a fixed true fourth argument and always
            // returns an empty response.
            var htmlEventBound = new HtmlEventBound();
            htmlEventBound.lampChangeExec(req.channel, req.openState, req.all, true);
            return new BaseRspMainData<string>();
        }

        /// <summary>
        /// 获取叫号记录
        /// </summary>
        /// <returns></returns>
        public string GetCallMealRecord(GetCallMealRecordReqData req)
        {
            // Returns HtmlEventBound's string unwrapped, not inside a BaseRspMainData.
            return new HtmlEventBound().getCallMealRecord(req.Tab, req.SortType);
        }

        /// <summary>
        /// 获取叫号记录
        /// </summary>
        /// <returns></returns>
        public string GetCallMealByBarCode(CallMealRecordReqData req)
        {
            // Returns the meal-call record for the given order number as a plain string.
            return new HtmlEventBound().getCallMealByBarCode(req.OrderNo);
        }

        /// <summary>
        /// 该单已取餐
        /// </summary>
        /// <returns></returns>
        public BaseRspMainData<string> PickMeal(CallMealRecordReqData req)
        {
            // Marks the order as picked up through HtmlEventBound and returns an empty response.
            new HtmlEventBound().pickMeal(req.OrderNo);
            return new BaseRspMainData<string>();
        }

        /// <summary>
        /// 该单已出餐，请取餐
        /// </summary>
        /// <returns></returns>
        public BaseRspMainData<string> CallMeal(CallMealRecordReqData req)
        {
            // Triggers the meal call for the order through HtmlEventBound and returns an empty
            // response.
            new HtmlEventBound().callMeal(req.OrderNo);
            return new BaseRspMainData<string>();
        }

        public Stream GetAiFile()
        {
            // Opens the zip under the application base directory and returns the open stream for
            // sending; a missing file throws to the caller.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "CyraTro", "matching.zip");

            return File.OpenRead(path);
        }

        public BaseRspMainData<string> KdsReceiveMsg(KdsReceiveMsgReqData req)
        {

            // Acknowledges a notice: every entry with this msgId leaves the shared list, so
            // GetNotices stops returning it; an unknown msgId changes nothing.
            KdsBusiness.KdsPrintList.RemoveAll(x => x.msgId == req.msgId);


            return new BaseRspMainData<string>();
        }

        /// <summary>
        /// Serializes each pending entry on its own, so the device receives a list of JSON strings
        /// rather than one array.
        /// </summary>
        List<string> GetNotices()
        {
            var result = new List<string>();
            foreach (var item in KdsBusiness.KdsPrintList)
            {
                result.Add(JsonConvert.SerializeObject(item));
            }
            return result;
        }
    }
}
