/*
 * Serves kitchen-display (KDS) clients of the cash register over WCF. Each endpoint follows the
 * same pattern: it logs the request and builds a BaseRspData envelope. It then delegates to a
 * fresh KdsBusiness instance and passes any returned orders through KDSOrderFn, which uses
 * CheckNewKDSCount to make per-dish counts consistent. Exceptions become resultCode "999999" with
 * the message in resultMsg, and the response is logged. State shared across sessions lives in
 * CommCacheData items, Config values and the static busiModel cache. SyncOrder alone hands its
 * work to a background thread.
 */
using System.Threading;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.TransData.KDS.Cmd;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using CashRegisterApp.Common.TransData.KDS;
using Newtonsoft.Json.Linq;

namespace CashRegisterAppMealService
{
    /// <summary>
    /// One service instance is created per client session, and calls on that session may run
    /// concurrently on different threads without being marshalled to a synchronization context.
    /// Instance fields are therefore per session, while the static busiModel is shared by every
    /// session and thread.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    [System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode = System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Allowed)]
    public class KdsContract : IkdsContracts
    {
        /// <summary>
        /// 上下文
        /// </summary>
		private OperationContext context;

        public KdsContract()
        {
            context = OperationContext.Current;
        }

        #region 接口方法

        /// <summary>
        /// 检查KDS在线状态接口,用以心跳机制防止通讯超时而断开
        /// </summary>
        public BaseRspData<string> Ping()
        {
            BaseRspData<string> rspdata = new BaseRspData<string>();
            // The reply carries only the register's serial number in data; every other envelope
            // field keeps its BaseRspData default.
            rspdata.data = Config.appSn;
            return rspdata;
        }

        /// <summary>
        /// 接受厨显的出厨商品信息
        /// </summary>
        public BaseRspData<String> SyncOrder(WinFinishOrderReqData req)
        {
            string reqJson = JsonConvert.SerializeObject(req);
            // Only the first 120 characters of the serialized request are logged, and " ..." is
            // appended even when the JSON is shorter than that.
            Log.Write(LogType.RequestReceive, "request", "[syncorder]" + (reqJson.Length > 120 ? reqJson.Substring(0, 120) : reqJson) + " ...");

            BaseRspData<String> rspdata = new BaseRspData<String>();

            // The save and the notification run on a thread-pool thread, so the caller receives
            // the default envelope before the orders are stored. A later failure therefore never
            // reaches the caller.
            ThreadPool.QueueUserWorkItem(delegate (object o)
            {
                try
                {
                    KdsCacheData.SaveSyncOrders(req.finishOrders);
                    // Sockets are notified only after SaveSyncOrders returns; if saving throws, no
                    // notification is sent.
                    KdsBusiness.KDSNotifyBySockets("");
                }
                catch (Exception ex)
                {
                    // Any background exception is only logged, including the
                    // NullReferenceException from a null req or a null finishOrders.
                    Log.Write(LogType.ERROR, "SyncOrder", ex.Message);
                }
            });

            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspdata));
            return rspdata;
        }

        #endregion

        #region 记录app来的请求

        /// <summary>
        /// Process-wide cache of the business-mode value filled by GetAppVersionType; once set it
        /// is reused by all sessions for the life of the process.
        /// </summary>
        private static string busiModel = "";

        /// <summary>
        /// 获取厨显的服务器信息
        /// </summary>
        public BaseRspData<KDSInfo> GetKdsServerInfo(string appSn)
        {
            Log.Write(LogType.RequestReceive, "request", "[kdsServerInfo]");

            BaseRspData<KDSInfo> rspData = new BaseRspData<KDSInfo>();

            // Exceptions here are not caught in this method, so unlike the other endpoints a
            // failure surfaces as a service fault rather than a "999999" envelope.
            string[] goodsIds = new KdsBusiness().GetGoodsIdsBySN(appSn);

            // Bound goods ids are joined with commas, for example { "12", "15" } becomes "12,15",
            // and an empty array gives "".
            rspData.data = new KDSInfo
            {
                bindDishs = goodsIds.Length > 0 ? string.Join(",", goodsIds) : "",
                busiModel = GetAppVersionType(),
                deviceInfo = "Windows" + Config.appSn,
                kdsName = "测试",
                kdsSn = appSn,
                systemType = "02"
            };

            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));
            return rspData;
        }


        /// <summary>
        /// 新的获取kds信息，主要是为了跨平台的最大的兼容厨显
        /// </summary>
        public BaseRspData<KDSInfo> KdsServerInfo(KDSInfoReqData req)
        {
            Log.Write(LogType.RequestReceive, "request", "[kdsServerInfo.action]" + JsonConvert.SerializeObject(req));

            BaseRspData<KDSInfo> rspData = new BaseRspData<KDSInfo>();
            try
            {
                // The goods bound to the requesting device are looked up by the serial number it
                // sends, not by the register's own serial number.
                string[] goodsIds = new KdsBusiness().GetGoodsIdsBySN(req.appSn);

                rspData.saasUrl = Config.SaasUrl;

                // Defaults that remain when no login is cached: shop "0", and "0" meaning this
                // register is not the main cashier.
                string shopId = "0";
                string isMainCashier = "0";
                string jsonlogin = CommCacheData.getItem("cache_login");
                if (!string.IsNullOrEmpty(jsonlogin))
                {
                    LoginInfo loginInfo = JsonConvert.DeserializeObject<LoginInfo>(jsonlogin);
                    shopId = loginInfo.shopId;

                    // shopAppSn is read from the raw JSON rather than from LoginInfo. A missing
                    // key yields "", which keeps isMainCashier at "0".
                    var shopAppSn = JObject.Parse(jsonlogin)["shopAppSn"]?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(shopAppSn) && shopAppSn == Config.appSn)
                    {
                        isMainCashier = "1";//设置了自己为主收银机
                    }
                }

                List<KDSConfig> lstKdsConfig = new List<KDSConfig>();
                string kdsPrintCfg = CommCacheData.getItem("kdsPrintCfg");
                if (!string.IsNullOrEmpty(kdsPrintCfg))
                {
                    // Each cached terminal entry becomes one KDSConfig, and a null or empty
                    // tmReserve1 is normalised to "". If the cache item is absent, kdsConfigs is
                    // sent as an empty list.
                    List<KDSTermInfo> termInfoList = JsonConvert.DeserializeObject<List<KDSTermInfo>>(kdsPrintCfg);
                    for (int i = 0; i < termInfoList.Count; i++)
                    {
                        lstKdsConfig.Add(new KDSConfig()
                        {
                            kdsSn = termInfoList[i].tmSerialNo,
                            name = termInfoList[i].tmNameCn,
                            tmReserve1 = string.IsNullOrEmpty(termInfoList[i].tmReserve1) ? "" : termInfoList[i].tmReserve1
                        });
                    }
                }

                rspData.data = new KDSInfo
                {
                    bindDishs = goodsIds.Length > 0 ? string.Join(",", goodsIds) : "",
                    busiModel = GetAppVersionType(),
                    deviceInfo = "windows (" + Config.appSn + ")",
                    kdsName = "",
                    kdsSn = req.appSn,
                    systemType = "02",
                    serverAppSn = Config.appSn,
                    shopId = shopId,
                    kdsConfigs = lstKdsConfig,
                    mainCashier = isMainCashier
                };
            }
            catch (Exception ex)
            {
                // Any failure in building the data, such as malformed cached JSON, replaces the
                // result with code "999999" and the exception message. data then stays unset.
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
            }
            // Set outside the try, so the version is present on both success and failure.
            rspData.version = Config.version;

            // The response is logged before the online-list update below, and that update is
            // outside the try. An exception from it propagates after the envelope has already been
            // logged.
            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));

            // 2019-09-20 如果厨显的版本高于2.0.0，那么就不必服务器转达ip了；
            if (!string.IsNullOrEmpty(req.appSn) && "2.0.0".CompareTo(req.version) > 0)
            {
                // In this branch the IP the device reported itself is passed through unchanged.
                new KdsBusiness().CheckKdsBindingAction(req.appSn, req.ip);
            }
            else
            {
                // In this branch the address observed on the incoming connection overrides the
                // reported IP. The reported IP is kept only when GetClientIP returns "".
                string clientIp = GetClientIP();
                if (!string.IsNullOrEmpty(clientIp))
                {
                    req.ip = clientIp;
                }
                new KdsBusiness().SaveKdsOnLineList(req.appSn, req.ip);
            }

            return rspData;
        }

        /// <summary>
        /// 获取app注册的信息
        /// </summary>
        public BaseRspData<KDSInfo> GetSpParams(KDSInfoReqData req)
        {
            Log.Write(LogType.RequestReceive, "request", "[getSpParams.action]" + JsonConvert.SerializeObject(req));

            BaseRspData<KDSInfo> rspData = new BaseRspData<KDSInfo>();
            try
            {
                rspData.saasUrl = Config.SaasUrl;
                // This is a reduced form of KdsServerInfo: no bound goods, shop, device configs or
                // main-cashier flag, and no online-list update.
                rspData.data = new KDSInfo
                {
                    bindDishs = "",
                    busiModel = GetAppVersionType(),
                    deviceInfo = "windows (" + Config.appSn + ")",
                    kdsName = "",
                    kdsSn = req.appSn,
                    systemType = "02"
                };
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
            }
            rspData.version = Config.version;

            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));
            return rspData;
        }

        /// <summary>
        /// app查询当前Kds的单据信息
        /// </summary>
        public BaseRspData<List<KDSOrder>> GetKDSOrderList(KDSInfoReqData req)
        {
            Log.Write(LogType.RequestReceive, "request", "[getKDSOrderList.action]" + JsonConvert.SerializeObject(req));

            BaseRspData<List<KDSOrder>> rspData = new BaseRspData<List<KDSOrder>>();
            // Pre-set to an empty list so the reply still carries an empty list when the business
            // call throws before assigning data.
            rspData.data = new List<KDSOrder>();
            try
            {
                rspData.data = new KdsBusiness().GetKDSOrderList(req);

                for (int i = 0; i < rspData.data.Count; i++)
                {
                    // Every order is normalised in place before it is serialized, so the client
                    // sees clamped dish counts.
                    KDSOrderFn(rspData.data[i]);
                }
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
                // On failure the request and the failed response are also written under the ERROR
                // log type, in addition to the normal response log below.
                Log.Write(LogType.ERROR, "kds_request", "[getKDSOrderList.action]" + JsonConvert.SerializeObject(req));
                Log.Write(LogType.ERROR, "kds_response", JsonConvert.SerializeObject(rspData));
            }
            rspData.version = Config.version;

            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));

            return rspData;
        }

        /// <summary>
        /// 为了兼容KDS的自回传，这里的输入改成appSn
        /// </summary>
        public BaseRspData<List<KDSOrder>> GetKDSOrderList1(string appSn)
        {
            // The bare serial number is wrapped in a request object so the same business query as
            // GetKDSOrderList can be reused; all other request fields stay at their defaults.
            KDSInfoReqData req = new KDSInfoReqData
            {
                appSn = appSn
            };
            Log.Write(LogType.RequestReceive, "request", "[getKDSOrderList1.action]" + JsonConvert.SerializeObject(req));

            BaseRspData<List<KDSOrder>> rspData = new BaseRspData<List<KDSOrder>>();
            rspData.data = new List<KDSOrder>();
            try
            {
                rspData.data = new KdsBusiness().GetKDSOrderList(req);

                for (int i = 0; i < rspData.data.Count; i++)
                {
                    // Same normalisation as GetKDSOrderList, but failures here are not written to
                    // the ERROR log.
                    KDSOrderFn(rspData.data[i]);
                }
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
            }
            rspData.version = Config.version;

            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));

            return rspData;
        }

        /// <summary>
        /// 根据单号查询KDS单据信息
        /// </summary>
        public BaseRspData<KDSOrder> QueryKDSOrderByNo(KDSOrderReqData req)
        {
            Log.Write(LogType.RequestReceive, "request", "[queryKDSOrderByNo.action]" + JsonConvert.SerializeObject(req));

            BaseRspData<KDSOrder> rspData = new BaseRspData<KDSOrder>();
            // A placeholder order is sent if the lookup throws. If the lookup returns null,
            // KDSOrderFn throws and the catch sets "999999".
            rspData.data = new KDSOrder();
            try
            {
                rspData.data = new KdsBusiness().QueryKDSOrderByNo(req);
                KDSOrderFn(rspData.data);
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
                Log.Write(LogType.ERROR, "kds_request", "[queryKDSOrderByNo.action]" + JsonConvert.SerializeObject(req));
                Log.Write(LogType.ERROR, "kds_response", JsonConvert.SerializeObject(rspData));
            }

            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));
            return rspData;
        }

        /// <summary>
        /// app确认商品已经出产的信息
        /// </summary>
        public BaseRspData<KDSOrder> UpdateKDSDishFinishState(KDSDishFinishReqData req)
        {
            Log.Write(LogType.RequestSend, "request", "[updateKDSDishFinishState.action]" + JsonConvert.SerializeObject(req));

            BaseRspData<KDSOrder> rspData = new BaseRspData<KDSOrder>();
            rspData.data = new KDSOrder();
            try
            {
                // Null id lists from the client are replaced with empty ones before the business
                // call, so it receives lists it can iterate.
                if (req.finishDetailList == null)
                {
                    req.finishDetailList = new List<long>();
                }
                if (req.finishThirdDetailList == null)
                {
                    req.finishThirdDetailList = new List<string>();
                }
                rspData.data = new KdsBusiness().UpdateKDSDishFinishState(req);
                // The updated order returned by the business layer is normalised the same way as
                // the query results.
                KDSOrderFn(rspData.data);
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
            }

            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));
            return rspData;
        }
        #endregion

        #region 记录kds来的请求


        /// <summary>
        /// 修改完成份数
        /// </summary>
        public BaseRspData<KDSOrder> ChangeCompleteNum(KDSCompleteNumReqData req)
        {
            Log.Write(LogType.RequestSend, "request", "[changeCompleteNum.action]" + JsonConvert.SerializeObject(req));

            BaseRspData<KDSOrder> rspData = new BaseRspData<KDSOrder>();
            rspData.data = new KDSOrder();
            try
            {
                // The business layer applies the new completed count, and KDSOrderFn then clamps
                // the other state counts so they fit goodsNumber.
                rspData.data = new KdsBusiness().ChangeCompleteNum(req);
                KDSOrderFn(rspData.data);
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
            }

            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));
            return rspData;
        }

        /// <summary>
        /// 修改完成数量
        /// </summary>
        public BaseRspData<KDSOrder> KdsChangeDishCount(KDSChangeDishCountReqData req)
        {
            Log.Write(LogType.RequestSend, "request", "[kdsChangeDishCount.action]" + JsonConvert.SerializeObject(req));

            BaseRspData<KDSOrder> rspData = new BaseRspData<KDSOrder>();
            rspData.data = new KDSOrder();
            try
            {
                // Applies the dish-count change and returns the order, which is then normalised
                // like every other order reply.
                rspData.data = new KdsBusiness().KdsChangeDishCount(req);
                KDSOrderFn(rspData.data);
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
            }

            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));
            return rspData;
        }

        /// <summary>
        /// 取消菜品出厨状态
        /// </summary>
        public BaseRspData<KDSOrder> CancelKDSDishStatus(CancelKDSDishReqData req)
        {
            Log.Write(LogType.RequestSend, "request", "[cancelKDSDishStatus.action]" + JsonConvert.SerializeObject(req));

            BaseRspData<KDSOrder> rspData = new BaseRspData<KDSOrder>();
            rspData.data = new KDSOrder();
            try
            {
                // As in UpdateKDSDishFinishState, both detail id lists are guaranteed non-null
                // before the business call.
                if (req.detailList == null)
                {
                    req.detailList = new List<long>();
                }
                if (req.thirdDetailList == null)
                {
                    req.thirdDetailList = new List<string>();
                }

                rspData.data = new KdsBusiness().CancelKDSDishStatus(req);
                KDSOrderFn(rspData.data);
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
            }

            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));
            return rspData;
        }

        /// <summary>
        /// 一键完成
        /// </summary>
        public BaseRspData<KDSOrder> CompleteKDSOrder(KDSOrderReqData req)
        {
            Log.Write(LogType.RequestSend, "request", "[completeKDSOrder.action]" + JsonConvert.SerializeObject(req));

            BaseRspData<KDSOrder> rspData = new BaseRspData<KDSOrder>();
            rspData.data = new KDSOrder();
            try
            {
                // The returned order is normalised, so dishes marked finished report
                // alreadyMakedCount equal to their goodsNumber.
                rspData.data = new KdsBusiness().CompleteKDSOrder(req);
                KDSOrderFn(rspData.data);
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
            }

            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));
            return rspData;
        }

        /// <summary>
        /// 加载餐厅厨显中对应的商品列表
        /// </summary>
        public BaseRspData<List<KDSKitchenOrder>> LoadBindProducts(KDSInfoReqData req)
        {
            Log.Write(LogType.RequestReceive, "request", "[LoadBindProducts.action]" + JsonConvert.SerializeObject(req));
            BaseRspData<List<KDSKitchenOrder>> rspData = new BaseRspData<List<KDSKitchenOrder>>();
            rspData.data = new List<KDSKitchenOrder>();
            // Version is set before the call, so it is present whether or not the load succeeds.
            rspData.version = Config.version;
            try
            {
                rspData.data = new KdsBusiness().LoadBindProducts(req);
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
            }
            // Only the number of returned items is logged, not the full list. If the load failed,
            // this logs the count of the pre-set empty list, which is 0.
            Log.Write(LogType.RequestReceive, "response", "KDS对应商品条数" + rspData.data.Count.ToString());
            return rspData;
        }

        /// <summary>
        /// 获取KDS商品分类接口
        /// </summary>
        public BaseRspData<List<KDSGoodsType>> LoadProductTypeList(KDSInfoReqData req)
        {
            Log.Write(LogType.RequestReceive, "request", "[LoadProductTypeList.action]" + JsonConvert.SerializeObject(req));
            BaseRspData<List<KDSGoodsType>> rspData = new BaseRspData<List<KDSGoodsType>>();
            rspData.data = new List<KDSGoodsType>();
            rspData.version = Config.version;
            try
            {
                // On failure data keeps the empty list set above, so the client always receives a
                // list.
                rspData.data = new KdsBusiness().LoadProductTypeList(req);
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
            }
            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));
            return rspData;
        }

        /// <summary>
        /// 获取KDS分類和菜品接口
        /// </summary>
        public BaseRspData<List<KdsGoodsInfo>> LoadProductList(KDSInfoReqData req)
        {
            Log.Write(LogType.RequestReceive, "request", "[LoadProductList.action]" + JsonConvert.SerializeObject(req));
            BaseRspData<List<KdsGoodsInfo>> rspData = new BaseRspData<List<KdsGoodsInfo>>();
            rspData.data = new List<KdsGoodsInfo>();
            rspData.version = Config.version;
            try
            {
                // Same envelope pattern as LoadProductTypeList; only the business call and the
                // element type differ.
                rspData.data = new KdsBusiness().LoadProductList(req);
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
            }
            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));
            return rspData;
        }

        /// <summary>
        /// 获取前台设置的语言列表信息
        /// </summary>
        /// <param name="appSn"></param>
        public BaseRspMainData<string> LoadLanguageData1(string appSn)
        {
            KDSInfoReqData req = new KDSInfoReqData
            {
                appSn = appSn
            };
            Log.Write(LogType.RequestReceive, "request", "[LoadLanguageData1.action]" + JsonConvert.SerializeObject(req));

            BaseRspMainData<string> rspData = new BaseRspMainData<string>();
            rspData.version = Config.version;
            try
            {
                // The language data is sent as one compact JSON string inside data rather than as
                // a structured object.
                var cache_language = GoodsDataManager.GetLanguageInfoForKds();

                rspData.data = JsonConvert.SerializeObject(cache_language, Formatting.None);
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
            }
            // Only the result code is logged, not the serialized language payload.
            Log.Write(LogType.RequestReceive, "response", "[LoadLanguageData1.action] resultCode=" + rspData.resultCode);
            return rspData;
        }

        /// <summary>
        /// 通知kds拉取数据
        /// </summary>
        public BaseRspData<object> KdsNotify(KDSNotifyReqData req)
        {
            Log.Write(LogType.RequestSend, "request", "[KdsNotify.action]" + JsonConvert.SerializeObject(req));

            BaseRspData<object> rspData = new BaseRspData<object>();
            try
            {
                // The business layer performs the notification. The envelope carries no data, only
                // a changed resultCode and resultMsg on failure.
                new KdsBusiness().KdsNotify(req);
            }
            catch (Exception ex)
            {
                rspData.resultCode = "999999";
                rspData.resultMsg = ex.Message;
            }

            Log.Write(LogType.RequestReceive, "response", JsonConvert.SerializeObject(rspData));
            return rspData;
        }
        #endregion
        #region 私有方法

        /// <summary>
        /// 获取或者设置当前程序运行的业务模式
        /// </summary>
        private string GetAppVersionType()
        {
            // Computed only while the cache is empty. Both possible results are non-empty, so
            // after the first call later changes to "versionType" or "mealModel" in CommCacheData
            // are not seen.
            if (string.IsNullOrEmpty(busiModel))
            {
                // Mode "2" requires both cache items to match exactly: "versionType" is "0" and
                // "mealModel" is "1". Any other combination, including missing items, gives "1".
                if (CommCacheData.getItem("versionType") == "0" && CommCacheData.getItem("mealModel") == "1")
                {
                    busiModel = "2";
                }
                else
                {
                    busiModel = "1";
                }
            }
            return busiModel;
        }

        /// <summary>
        /// 对待要返回给厨显的信息进行过滤处理
        /// </summary>
        /// <param name="order"></param>
        private void KDSOrderFn(KDSOrder order)
        {
            // Orders with no details are returned unchanged.
            if (order.detailList == null)
            {
                return;
            }
            for (int j = 0; j < order.detailList.Count; j++)
            {
                // A dish counts as fully made when it is flagged finished, or when the order state
                // is "05" and isMealOrder is "0". In that case alreadyMakedCount takes the parsed
                // goodsNumber. A non-numeric goodsNumber throws FormatException, which the calling
                // endpoint turns into "999999".
                if (order.detailList[j].dishHasFinish == "1" || (order.orderState == "05" && order.isMealOrder == "0"))
                {
                    order.detailList[j].alreadyMakedCount = double.Parse(order.detailList[j].goodsNumber);
                }

                //对于套餐菜
                if (order.detailList[j].isPackageGoods == "1")
                {
                    if (order.detailList[j].packageDetailList != null)
                    {
                        for (int k = 0; k < order.detailList[j].packageDetailList.Count; k++)
                        {
                            // Each child item gets the same fully-made rule as a top-level dish,
                            // using the parent order's state.
                            if (order.detailList[j].packageDetailList[k].dishHasFinish == "1" || (order.orderState == "05" && order.isMealOrder == "0"))
                            {
                                order.detailList[j].packageDetailList[k].alreadyMakedCount = double.Parse(order.detailList[j].packageDetailList[k].goodsNumber);
                            }
                            //对菜品的状态进行检查和修改
                            CheckNewKDSCount(order.detailList[j].packageDetailList[k]);
                        }
                    }
                }
                else
                {
                    //对菜品的状态进行检查和修改
                    CheckNewKDSCount(order.detailList[j]);
                }
            }
        }

        /// <summary>
        /// 检查并设置菜品的新状态，主要检查并修改菜品的各种状态的菜品数量，以免移动端计算出现问题
        /// </summary>
        /// <param name="detail"></param>
        private void CheckNewKDSCount(KDSOrderDetail detail)
        {
            // The counts are assigned in priority order (completed, waiting transfer, waiting
            // make, pei, start) so that together they add up to goodsNumber. Each stage keeps at
            // most what the earlier stages leave, and later stages become zero. Example:
            // goodsNumber 5, completed 2, waitTransfer 1, waitMake 4 leaves 3 after completed and
            // 2 after waitTransfer. waitMake is then cut to 2, and pei and start become 0, giving
            // a total of 5.
            double goodsNumber = double.Parse(detail.goodsNumber);
            if (detail.dishCompleteCount >= goodsNumber)
            {
                // A completed count above the ordered number is reduced to it. With goodsNumber 3
                // and completed 4, the result is completed 3 and every other count 0.
                detail.dishCompleteCount = goodsNumber;
                detail.dishStartCount = 0;
                detail.dishPeiCount = 0;
                detail.dishWaitMakeCount = 0;
                detail.dishWaitTranferCount = 0;
            }
            else
            {
                double remain = goodsNumber - detail.dishCompleteCount;

                if (detail.dishWaitTranferCount >= remain)
                {
                    detail.dishWaitTranferCount = remain;
                    detail.dishStartCount = 0;
                    detail.dishPeiCount = 0;
                    detail.dishWaitMakeCount = 0;
                }
                else
                {
                    remain = remain - detail.dishWaitTranferCount;

                    if (detail.dishWaitMakeCount >= remain)
                    {
                        detail.dishWaitMakeCount = remain;
                        detail.dishPeiCount = 0;
                        detail.dishStartCount = 0;
                    }
                    else
                    {
                        remain = remain - detail.dishWaitMakeCount;

                        if (detail.dishPeiCount >= remain)
                        {
                            detail.dishPeiCount = remain;
                            detail.dishStartCount = 0;
                        }
                        else
                        {
                            // Start absorbs whatever is left. Example: goodsNumber 5 with
                            // completed, waitTransfer, waitMake and pei each 1 leaves 2 before
                            // pei, so start becomes 2 - 1 = 1 and the total is 5.
                            detail.dishStartCount = remain - detail.dishPeiCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取请求的IP地址
        /// </summary>
        public string GetClientIP()
        {
            // The method reads OperationContext.Current, which is bound to the request thread, not
            // the stored context field. Called outside a service operation, the context is null,
            // the exception is caught, and "" is returned.
            try
            {
                object obj;

                //尝试获取对象
                if (OperationContext.Current.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out obj))
                {
                    // If the property holds some other type, the cast yields null and the
                    // resulting exception is caught below, returning "".
                    return (obj as RemoteEndpointMessageProperty).Address;
                }
                else
                {
                    // An empty result tells KdsServerInfo to keep the IP the client reported.
                    return "";
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.ERROR, "GetClientIP", ex.Message);
                return "";
            }
        }

        #endregion

    }
}
