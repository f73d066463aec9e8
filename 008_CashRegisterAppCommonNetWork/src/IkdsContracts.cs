/*
 * Declares the WCF REST contract for the KDS service over HTTP and JSON. Each operation pairs an
 * HTTP verb and URI template with a method, and a hosting endpoint with an implementing class
 * supplies the behaviour. Every operation uses the bare body style, so a POST body is deserialized
 * straight into the single request parameter, and a GET operation binds its appSn argument from
 * the query string. Most results come back in a BaseRspData or BaseRspMainData envelope, while a
 * few return a raw string or a Stream. The contract keeps no state and fixes no order of calls on
 * its own.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;

namespace CashRegisterApp.Common.NetWork
{
    /// <summary>
    /// ServiceContract marks the interface as a WCF contract, and only members that also carry
    /// OperationContract can be called. Within it, each verb and template pair must be unique so
    /// that an incoming request can be dispatched to exactly one method.
    /// </summary>
    [ServiceContract()]
    public interface IkdsContracts
    {
        /// <summary>
        /// Takes no body and no query values, so a bare GET to /ping is enough to reach it and get
        /// a string envelope back.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "GET", UriTemplate = "/ping", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<string> Ping();

        /// <summary>
        /// 同步所结账成功的单，并将单状态修改为已上烹
        /// </summary>
        /// <param name="req">前台结账成功的信息</param>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/syncorder", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<string> SyncOrder(WinFinishOrderReqData req);

        /// <summary>
        /// 根据机器号获取KDS机器信息
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "GET", UriTemplate = "/_k?appSn={appSn}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<KDSInfo> GetKdsServerInfo(string appSn);

        /// <summary>
        /// Returns the same KDSInfo envelope as GetKdsServerInfo above. It takes a KDSInfoReqData
        /// JSON body instead of an appSn query value. With the bare style, the posted JSON must be
        /// the request object itself, not an object wrapping it under a property named req.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/kdsServerInfo.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<KDSInfo> KdsServerInfo(KDSInfoReqData req);

        /// <summary>
        /// Shares its request and result types with KdsServerInfo, and the contract separates the
        /// two only by route. What each one fills into KDSInfo is therefore set entirely by the
        /// implementing class.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/getSpParams.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<KDSInfo> GetSpParams(KDSInfoReqData req);

        /// <summary>
        /// Returns a list of orders for a KDSInfoReqData body. GetKDSOrderList1 below gives the
        /// same result type through a GET with appSn in the query string.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/getKDSOrderList.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<List<KDSOrder>> GetKDSOrderList(KDSInfoReqData req);

        /// <summary>
        /// WCF binds the {appSn} placeholder to the parameter of the same name. Query string
        /// variables are optional in a UriTemplate, so a request to /_g without appSn still
        /// dispatches here, with appSn set to null.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "GET", UriTemplate = "/_g?appSn={appSn}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<List<KDSOrder>> GetKDSOrderList1(string appSn);

        /// <summary>
        /// Accepts the plain BaseReqData type rather than a KDS-specific request and returns table
        /// states as a list.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/loadTableTermStateList.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<List<TableTermState>> LoadTableTermStateList(BaseReqData req);

        /// <summary>
        /// QueryKDSOrderByNo and CompleteKDSOrder both take KDSOrderReqData and return a single
        /// KDSOrder, so one request shape serves both looking an order up and completing it.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/queryKDSOrderByNo.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<KDSOrder> QueryKDSOrderByNo(KDSOrderReqData req);

        /// <summary>
        /// Dish-level changes (ChangeCompleteNum, KdsChangeDishCount, UpdateKDSDishFinishState,
        /// CancelKDSDishStatus) each return one KDSOrder envelope. A caller can therefore refresh
        /// that order from the response without a separate query.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/changeCompleteNum.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<KDSOrder> ChangeCompleteNum(KDSCompleteNumReqData req);

        /// <summary>
        /// Has its own request type, KDSChangeDishCountReqData, separate from the completed-count
        /// request above, even though both return the same single-order envelope.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/kdsChangeDishCount.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<KDSOrder> KdsChangeDishCount(KDSChangeDishCountReqData req);

        /// <summary>
        /// Marks one dish's finish state. UpdateBatchKDSDishFinishState below covers several at
        /// once.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/updateKDSDishFinishState.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<KDSOrder> UpdateKDSDishFinishState(KDSDishFinishReqData req);

        /// <summary>
        /// The batch form returns a list of orders rather than a single one. Clients address it by
        /// the route string exactly as written, which is independent of the C# method name, so
        /// renaming either one changes what callers must send or compile against.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/updateBacthKDSDishFinishState.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<List<KDSOrder>> UpdateBatchKDSDishFinishState(BatchKDSDishFinishReqData req);

        /// <summary>
        /// Takes CancelKDSDishReqData and returns the affected order in the same single-order
        /// envelope as the other dish changes.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/cancelKDSDishStatus.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<KDSOrder> CancelKDSDishStatus(CancelKDSDishReqData req);
        
        /// <summary>
        /// Shares KDSOrderReqData with QueryKDSOrderByNo, so any field the lookup needs is also
        /// present when completing.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/completeKDSOrder.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<KDSOrder> CompleteKDSOrder(KDSOrderReqData req);

        /// <summary>
        /// LoadBindProducts, LoadProductTypeList and LoadProductList all take KDSInfoReqData and
        /// differ only in the element type of the list they return.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/loadBindProducts.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<List<KDSKitchenOrder>> LoadBindProducts(KDSInfoReqData req);
        /// <summary>
        /// Returns product types as KDSGoodsType items.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/loadProductTypeList.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<List<KDSGoodsType>> LoadProductTypeList(KDSInfoReqData req);
        /// <summary>
        /// Returns products as KdsGoodsInfo items.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/loadProductList.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<List<KdsGoodsInfo>> LoadProductList(KDSInfoReqData req);
        /// <summary>
        /// Uses BaseRspMainData rather than BaseRspData, so callers must deserialize the response
        /// with that other envelope type. The GET twin at /_l takes appSn instead of a body.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/loadLanguageData.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspMainData<string> LoadLanguageData(KDSInfoReqData req);

        /// <summary>
        /// Binds appSn from the /_l query string in the same way as the other GET operations.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "GET", UriTemplate = "/_l?appSn={appSn}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspMainData<string> LoadLanguageData1(string appSn);
        /// <summary>
        /// The Data field is typed as object, so the contract fixes no shape for the payload that
        /// comes back.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/kdsNotify.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<object> KdsNotify(KDSNotifyReqData req);


        /// <summary>
        /// The underscore-prefixed operations take request types from the Main namespace. These
        /// types are written fully qualified because the usings import only the KDS namespaces, and
        /// all of these operations return BaseRspMainData&lt;string&gt;.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/_querySaasCache.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspMainData<string> _QuerySaasCache(CashRegisterApp.Common.TransData.Main.ReqAndRspDatas.QuerySaasCacheReqData req);

        /// <summary>
        /// Takes DevTableLimpChangeReqData, and its route also carries the underscore prefix.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/_devTableLimpChange.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspMainData<string> _DevTableLimpChange(CashRegisterApp.Common.TransData.Main.ReqAndRspDatas.DevTableLimpChangeReqData req);

        /// <summary>
        /// Takes DevLimpChangeReqData. It is the last of the underscore-prefixed operations, and
        /// the call-meal group follows.
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/_devLimpChange.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspMainData<string> _DevLimpChange(CashRegisterApp.Common.TransData.Main.ReqAndRspDatas.DevLimpChangeReqData req);

        #region -------叫号--------
        /// <summary>
        /// 获取叫号记录
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/getCallMealRecord.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetCallMealRecord(GetCallMealRecordReqData req);

        /// <summary>
        /// 扫码查询
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/getCallMealByBarCode.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetCallMealByBarCode(CallMealRecordReqData req);

        /// <summary>
        /// 取餐
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/pickMeal.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspMainData<string> PickMeal(CallMealRecordReqData req);

        /// <summary>
        /// 叫号
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/callMeal.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspMainData<string> CallMeal(CallMealRecordReqData req);
        #endregion

        /// <summary>
        /// 获取提示声音文件
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "GET", UriTemplate = "/getAiFile", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Stream GetAiFile();

        /// <summary>
        /// 发送短信服务
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/kdsReceiveMsg.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspMainData<string> KdsReceiveMsg(KdsReceiveMsgReqData req);

        /// <summary>
        /// 推送订单到KDS
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/pushOrderInfo.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<string> PushOrderInfo(PushOrderInfoReqData req);
        /// <summary>
        /// 离线下推订单
        /// </summary>
        [OperationContract()]
        [WebInvoke(Method = "POST", UriTemplate = "/testOffline.action", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseRspData<string> TestOffline(PushOrderInfoReqData req);
    }

}
