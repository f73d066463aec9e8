/*
 * Dispatches named actions, each carrying a JSON request string, to handlers that read or change
 * the cached table state in MealCacheData, queue print jobs in PrinterCacheData, and return a JSON
 * response. Table sync has two entry points: CheckTableSync syncs one table on demand and
 * SyncOffLineDataExec syncs every changed table in a batch. Both mark the table in the shared
 * execTableIds list and call SyncOneTableDataExec. That method rebuilds a CreateOrderModel from
 * the table's detailJson and matches its lines against the server order fetched by QueryOrderByNo
 * or QueryOrderByThirdNo. SyncOneTableDataAction then posts the model, and SyncEnd clears the
 * table's update time only if the table has not changed since the sync began.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.TransData.MealCluster;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using CashRegisterApp.MealClusterService.Components.TransData;
using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.AppConfig;
using System.Threading;

namespace CashRegisterAppMealService
{
    /// <summary>
    /// Holds no instance state; every member it reads or writes is static, so all instances share
    /// the sync markers and the cached sub-business type.
    /// </summary>
    public class MealBusiness
    {
        /// <summary>
        /// 按动作名分发请求
        /// </summary>
        /// <param name="action"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public string Exec(string action, string request)
        {
            // Each case forwards the raw request string unchanged; the handlers parse it
            // themselves, so each one decides its own error code when parsing fails.
            switch (action)
            {
                case "getAllTableStatus"://0.获取全部桌台状态

                    return GetAllTableStatus();

                case "getTableDetail"://1.获取桌台详情

                    return GetTableDetail(request);

                case "setTableDetail"://2.修改桌台详情

                    return SetTableDetail(request);

                case "netPrint"://3.后台打印

                    return NetPrint(request);

                case "netPrintLst"://3.后台打印

                    return NetPrintLst(request);

                case "checkTableSync"://4.校验桌台是否已完成数据同步

                    return CheckTableSync(request);

                case "syncOrderEnd"://5.数据同步订单更新完成，通知从机重获数据

                    return SyncOrderEnd(request);

                case "offLineOrder"://6.离线订单单号推送

                    return OffLineOrder(request);

                case "setPrintCxt"://7.设置打印上下文

                    return SetPrintCxt(request);
                case "queryTableByGoods"://8.根据商品查询桌台
                    return QueryTableByGoods(request);
                default:
                    // An unknown action returns this plain text rather than a JSON object, so
                    // callers that always deserialize the reply must handle this case.
                    return "undefine action";
            }
        }

        /// <summary>
        /// 0.获取全部桌台状态
        /// </summary>
        /// <returns></returns>
        private string GetAllTableStatus()
        {
            // Builds the reply from scratch on every call; an empty table list still yields an
            // empty data array rather than null.
            GetAllTableStatusRspData rsp = new GetAllTableStatusRspData();
            rsp.data = new List<TableStatus>();
            List<CashRegisterApp.Common.TransData.MealCluster.Models.TableStatus> alltbs =
                MealCacheData.GetAllTableStatus();

            for (int i = 0; i < alltbs.Count; i++)
            {
                // Each cached status is copied into a new object before union info is filled in,
                // so whatever the next call sets lands on the copy, not on the entries of the list
                // returned by the cache.
                CashRegisterApp.Common.TransData.MealCluster.Models.TableStatus obj = new CashRegisterApp.Common.TransData.MealCluster.Models.TableStatus()
                {
                    tableId = alltbs[i].tableId,
                    statusJson = alltbs[i].statusJson,
                    otherParams = alltbs[i].otherParams
                };
                // Adds the union-table information for this table onto the copy, so the caller
                // gets status and union details in one reply.
                MealCacheData.GetTableUnionInfoForStatusInfo(obj);
                rsp.data.Add(obj);
            }

            // The order numbers still waiting for a server refresh ride along with every status
            // poll, so clients learn which orders to reload.
            rsp.orderNos = MealCacheData.GetNeedUptOrderNos();

            // Reports whether this is the first full status request, as decided by the cache.
            rsp.first = MealCacheData.CheckAllTableStatusFirst();

            return JsonConvert.SerializeObject(rsp);
        }

        /// <summary>
        /// 1.获取桌台详情
        /// </summary>
        /// <returns></returns>
        private string GetTableDetail(string request)
        {
            // Any parse failure in the outer try leaves rsp.data unset and marks the reply with
            // code 9999, while problems reading the print context are only logged.
            CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas.GetTableDetailRspData rsp = new CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas.GetTableDetailRspData();

            try
            {
                CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas.GetTableDetailReqData req = JsonConvert.DeserializeObject<CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas.GetTableDetailReqData>(request);

                // Looks the table up by the id in the request; a missing table gives a null data
                // field, not an error.
                rsp.data = MealCacheData.GetTableDetail(req.data.tableId);

                //查看是否存在对应的后付费打印上下文
                if (!string.IsNullOrEmpty(req.data.detailJson))
                {
                    try
                    {
                        // The print context is found through the thirdOrderNo carried in the
                        // request's own detailJson, not through the cached table detail.
                        JToken ordJson = JToken.Parse(req.data.detailJson);
                        // A missing thirdOrderNo key gives an empty string, which skips the
                        // print-context lookup instead of throwing.
                        string thirdOrderNo = ordJson["thirdOrderNo"] == null ? "" : ordJson["thirdOrderNo"].ToString();
                        if (!string.IsNullOrEmpty(thirdOrderNo))
                        {
                            // A null result means no context is stored for this order, and the
                            // reply then leaves printcxt unset.
                            string printcxt = MealCacheData.GetPrintCxt(thirdOrderNo);
                            if (printcxt != null)
                            {
                                rsp.printcxt = printcxt;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(LogType.Error, "GetTableDetail", ex.Message);
                    }
                }

                // Union id and current union index are read after the detail, so all three values
                // come from the cache in one request.
                rsp.unionTableId = MealCacheData.GetTableUnionId(req.data.tableId);

                rsp.curUnionIdx = MealCacheData.GetCurUnionIdx();
            }
            catch (System.Exception ex)
            {
                // Reached for bad JSON or a request without a data object, because req.data is
                // read first inside the try.
                rsp.resultCode = "9999";
                rsp.resultMsg = "参数解析异常";
            }

            return JsonConvert.SerializeObject(rsp);
        }

        /// <summary>
        /// 2.修改桌台详情
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private string SetTableDetail(string request)
        {
            // Writes are refused unless a login is cached, so a secondary device cannot change
            // tables while the main host is logged out.
            CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas.SetTableDetailRspData rsp = new CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas.SetTableDetailRspData();
            //检查是否已登陆
            if (string.IsNullOrEmpty(CommCacheData.getItem("cache_login")))
            {
                //返回信息
                rsp.resultCode = "FFFF";
                rsp.resultMsg = "主机未登陆，请保持主机在线";
                return JsonConvert.SerializeObject(rsp);
            }
            // Order inside the try matters: the old JSON is captured, then the meal code and
            // shop-table info are derived from the incoming data, then the cache is written, then
            // the new JSON is read back for the kitchen display.
            try
            {
                CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas.SetTableDetailReqData req = JsonConvert.DeserializeObject<CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas.SetTableDetailReqData>(request);

                // A table seen for the first time has no cached detail, so the old JSON becomes an
                // empty string.
                TableDetail old = MealCacheData.GetTableDetail(req.data.tableId);
                string oldDetailJson = old == null ? "" : old.detailJson;

                // The meal code is resolved before the write, so the code it creates is what the
                // reply returns.
                string mealCode = MealCacheData.CheckAndCreateMealCode(req.data);
                // 增加共享桌台同步-2017门店端全品类全场景>3.2.关于STO否则免扫码增强>STO桌台信息上送
                SyncShopTableInfo(req.data);

                // A non-empty result is a ready-made error reply from the cache layer.
                String result = MealCacheData.SetTableDetail(req.data);

                // Re-read after the write so the kitchen display gets the stored JSON, which may
                // differ from the request.
                TableDetail nevv = MealCacheData.GetTableDetail(req.data.tableId);
                string newDetailJson = nevv == null ? "" : nevv.detailJson;
                // The kitchen display is told about the change even when SetTableDetail returned
                // an error, because this call comes before the result check.
                KdsBusiness.TableDetailChanged(oldDetailJson, newDetailJson);

                // An error string from the cache is returned as-is, so print details and the log
                // are not updated for a rejected write.
                if (!string.IsNullOrEmpty(result)) return result;

                // checkSign comes from the freshly stored detail, so the caller gets the value
                // produced by this write.
                rsp.checkSign = MealCacheData.GetTableDetail(req.data.tableId).checkSign;
                rsp.mealCode = mealCode;

                // Print details are refreshed from the request JSON only after the write
                // succeeded.
                MealCacheData.UpdatePrintDetails(req.data.detailJson);

                MealCacheData.AddLog(req.log);
            }
            catch (System.Exception ex)
            {
                rsp.resultCode = "9999";
                rsp.resultMsg = "参数解析异常";
                Log.Write(LogType.Error, "参数解析异常", ex.Message);
            }

            return JsonConvert.SerializeObject(rsp);
        }

        /// <summary>
        /// 3.后台打印
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private string NetPrint(string request)
        {
            RspBase rsp = new RspBase();
            try
            {
                // Only pName is read here; the whole raw request is what gets stored for the
                // printer.
                NetPrintDataReqData d = JsonConvert.DeserializeObject<NetPrintDataReqData>(request);

                // Stores the job under the printer name before starting that printer, so the
                // printer finds its job when it starts.
                PrinterCacheData.SetItem(d.pName, request);
                PrinterCacheData.StartPrinter(d.pName);
            }
            catch (Exception e)
            {
                rsp.resultCode = "9999";
                rsp.resultMsg = "参数解析异常";
                Log.Write(LogType.Error, "NetPrint", e.ToString());
            }
            return JsonConvert.SerializeObject(rsp);
        }
        /// <summary>
        /// 3.后台打印-批量
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private string NetPrintLst(string request)
        {
            RspBase rsp = new RspBase();

            try
            {
                NetPrintLstDataReqData req = JsonConvert.DeserializeObject<NetPrintLstDataReqData>(request);

                // A null or empty list is accepted and answered with success, without touching any
                // printer.
                if (req.printLst != null && req.printLst.Count > 0)
                {
                    foreach (PrintTrans printTrans in req.printLst)
                    {
                        PrinterCacheData.SetItem(printTrans.pName, printTrans.request);
                        PrinterCacheData.StartPrinter(printTrans.pName);
                    }
                }
            }
            catch (Exception e)
            {
                rsp.resultCode = "9999";
                rsp.resultMsg = "参数解析异常";
                Log.Write(LogType.Error, "NetPrint", e.ToString());
            }
            return JsonConvert.SerializeObject(rsp);
        }

        /// <summary>
        /// 4.校验桌台是否已完成数据同步
        /// </summary>
        public static string CheckTableSync(string request)
        {
            // Answers whether a table's local changes have reached the server, waiting for or
            // running a sync itself when needed. Codes 9996 to 9999 in the reply each come with
            // their own message.
            CheckTableSyncRspData rsp = new CheckTableSyncRspData();

            try
            {
                CheckTableSyncReqData req = JsonConvert.DeserializeObject<CheckTableSyncReqData>(request);

                //脱机模式下从机不能直接上送id（需要等主机确认请求没发到）
                if (!req.data.unMerge && CommCacheData.getItem("mealOffLine") == "1")
                {
                    // In offline mode only the main host may get a checkSign, and it gets it
                    // without any sync, since requests cannot be sent then.
                    if (!req.mainFlag)
                    {
                        rsp.resultCode = "9997";
                        rsp.resultMsg = "主机已启用离线模式，请使用主机结账或撤单";
                    } else {
                        // A missing table yields an empty checkSign rather than a null-reference
                        // failure.
                        rsp.checkSign = MealCacheData.GetTableDetail(req.data.tableId) == null ? "" : MealCacheData.GetTableDetail(req.data.tableId).checkSign;
                        Log.Write(LogType.Log, "数据同步", "离线模式不校验数据同步！");
                    }
                    return JsonConvert.SerializeObject(rsp);
                }

                // For an unMerge request the wait loop is skipped and the sync runs at once.
                if (!req.data.unMerge)
                {
                    //如果同步中那么要等待，5秒超时
                    int timeOut = 0;
                    bool tableSyncing = CheckTableSyncing(req.data.tableId);
                    // Polls once a second, at most five times. If another sync of the same table
                    // finishes within that time, its outcome is reported instead of starting a
                    // second upload. After five polls with the table still marked, execution falls
                    // through and this call runs its own sync.
                    while (tableSyncing && timeOut < 5)
                    {
                        Thread.Sleep(1000);//每次等待1秒
                        tableSyncing = CheckTableSyncing(req.data.tableId);
                        if (!tableSyncing)
                        {
                            rsp.checkSign = MealCacheData.GetTableDetail(req.data.tableId).checkSign;
                            // updateTm still above zero after the other sync ended means SyncEnd
                            // never cleared it, so that upload did not succeed and code 9996 is
                            // returned.
                            if (MealCacheData.GetTableDetail(req.data.tableId).updateTm > 0)
                            {
                                //之前上送的请求都失败了
                                rsp.resultCode = "9996";
                                rsp.resultMsg = "数据同步失败，请稍后再试";
                                Log.Write(LogType.Log, "数据同步", "桌台ID=[" + req.data.tableId + "],检测次数=[" + timeOut + "],数据上送失败");
                            }
                            else
                            {
                                Log.Write(LogType.Log, "数据同步", "桌台ID=[" + req.data.tableId + "],检测次数=[" + timeOut + "],数据上送已完成，不再重复上送");
                            }
                            return JsonConvert.SerializeObject(rsp);
                        }
                        timeOut++;
                    }
                }

                // A table that is not in the cache returns the default reply with no checkSign.
                TableDetail table = MealCacheData.GetTableDetail(req.data.tableId);
                if (table == null)
                {
                    return JsonConvert.SerializeObject(rsp);
                }

                // checkSign is taken before the sync, so the reply carries the value from before
                // this upload.
                rsp.checkSign = table.checkSign;
                Log.Write(LogType.Log, "数据同步", "桌台ID=[" + table.tableId + "]，查看有无操作待上传[" + table.updateTm + "]");

                //获取保存的登录信息
                string data = CommCacheData.getItem("cache_login");
                if (string.IsNullOrEmpty(data))
                {
                    rsp.resultCode = "9999";
                    rsp.resultMsg = "主机已注销登陆";
                    return JsonConvert.SerializeObject(rsp);
                }

                // The terminal key is needed to sign server requests; one reload from config is
                // tried before giving up.
                if (string.IsNullOrEmpty(Config.termKey))
                {
                    Config.initConfig();
                }
                if (string.IsNullOrEmpty(Config.termKey))
                {
                    rsp.resultCode = "9999";
                    rsp.resultMsg = "主机已注销登陆";
                    return JsonConvert.SerializeObject(rsp);
                }

                // The cached login supplies the merchant, shop and cashier ids that go into every
                // signed server request.
                LoginInfo loginInfo = JsonConvert.DeserializeObject<LoginInfo>(data);

                QueryOrderByNoParams q = new QueryOrderByNoParams()
                {
                    appSn = Config.appSn,
                    cashierId = loginInfo.cashierId,
                    channelType = Config.channelType,
                    mchntCd = loginInfo.mchntCd,
                    shopId = loginInfo.shopId,
                    version = Config.version
                };

                // Marks the table as syncing so batch sync and other CheckTableSync calls skip it
                // or wait for it.
                SetTableSyncStart(table.tableId);
                try
                {
                    // unMerge is passed through so the server order is flagged as a merge source
                    // when requested.
                    Boolean sres = SyncOneTableDataExec(table, q, req.data.unMerge);

                    // Cleared right after the call so waiting callers see the result as soon as
                    // possible; the later call after the catch covers the exception path.
                    SetTableSyncEnd(table.tableId);

                    // A false result means the query or the upload did not succeed, and the
                    // table's updateTm is left in place for a later retry.
                    if (!sres)
                    {
                        //之前上送的请求都失败了
                        rsp.resultCode = "9998";
                        rsp.resultMsg = "数据同步失败，请稍后再试";
                        Log.Write(LogType.Log, "数据同步", "resultCode=[" + rsp.resultCode + "],resultMsg=[" + rsp.resultMsg + "]");
                    }
                }
                catch (Exception e)
                {
                    rsp.resultCode = "9998";
                    rsp.resultMsg = "数据同步失败，请稍后再试";
                    Log.Write(LogType.Error, "SyncOneTableDataExec", e.Message);
                }

                // Also runs on the exception path, so a failed sync never leaves the table marked
                // as syncing.
                SetTableSyncEnd(table.tableId);
            }
            catch (System.Exception ex)
            {
                // Catches parsing failures of the request and any failure before the inner try,
                // such as reading req.data.
                rsp.resultCode = "9999";
                rsp.resultMsg = "参数解析异常";
            }

            return JsonConvert.SerializeObject(rsp);
        }

        /// <summary>
        /// 5.数据同步订单更新完成，通知从机重获数据
        /// </summary>
        public static string SyncOrderEnd(string request)
        {
            // Has no try block, so a request that fails to parse throws out of Exec instead of
            // returning an error code.
            RspBase rsp = new RspBase();

            SyncOrderEndReqData req = JsonConvert.DeserializeObject<SyncOrderEndReqData>(request);

            // Removes the order from the needs-update list that GetAllTableStatus reports to
            // clients.
            MealCacheData.DelNeedUptOrderNo(req.orderNo);
            return JsonConvert.SerializeObject(rsp);
        }

        /// <summary>
        /// 6.离线订单单号推送
        /// </summary>
        public static string OffLineOrder(string request)
        {
            RspBase rsp = new RspBase();

            // Unlike most handlers there is no try here, so a null orderInfo or bad JSON throws to
            // the caller.
            OffLineOrderReqData req = JsonConvert.DeserializeObject<OffLineOrderReqData>(request);

            // orderInfo must hold two order numbers separated by a comma; without a comma the
            // reply is the 9999 parse error.
            int foi = req.orderInfo.IndexOf(",");
            if (foi < 0)
            {
                rsp.resultCode = "9999";
                rsp.resultMsg = "参数解析异常";
                return JsonConvert.SerializeObject(rsp);
            }

            // Splits at the first comma only: "L1,A2" gives "L1" and "A2", while "L1,A2,B3" gives
            // "L1" and "A2,B3".
            string localServiceOrderNo = req.orderInfo.Substring(0, foi);
            string activeOrderNo = req.orderInfo.Substring(foi + 1);

            OrderCacheData.OrderPush(localServiceOrderNo, activeOrderNo, "1");

            return JsonConvert.SerializeObject(rsp);
        }

        /// <summary>
        /// 7.设置打印上下文
        /// </summary>
        public static string SetPrintCxt(string request)
        {
            RspBase rsp = new RspBase();

            try
            {
                // Stores or merges the print context under the third-party order number, where
                // GetTableDetail later finds it.
                SetPrintCxtReqData req = JsonConvert.DeserializeObject<SetPrintCxtReqData>(request);
                MealCacheData.UpdatePrintCxtByAdd(req.printcxtData.thirdOrderNo, req.printcxtData.printcxt);
            }
            catch (Exception e)
            {
                // Failures are only logged, so the caller always gets the default success reply.
                Log.Write(LogType.Error, "SetPrintCxt", e.Message);
            }

            return JsonConvert.SerializeObject(rsp);
        }

        /// <summary>
        /// 8.根据商品查询桌台
        /// </summary>
        public static string QueryTableByGoods(string request)
        {
            // Finds every cached table whose order list contains any of the requested goods ids
            // and returns all of that table's dish names, flagging the matching ones.
            QueryTableByGoodsRspData rsp = new QueryTableByGoodsRspData();
            try
            {
                QueryTableByGoodsReqData req = JsonConvert.DeserializeObject<QueryTableByGoodsReqData>(request);
                //全部的桌台数据
                rsp.data = new List<TableByGoodsData>();
                // Scans every cached table; each detailJson must parse and contain an orderlist,
                // or the whole query fails in the catch below.
                List<TableDetail> tableDetailList = MealCacheData.GetAllTableDetails();
                for (int i = 0; i < tableDetailList.Count; i++)
                {
                    // rsp.data is assigned before this loop, so if a later table fails to parse,
                    // the reply still carries the tables found so far plus the error.
                    JToken detailJson = JObject.Parse(tableDetailList[i].detailJson);
                    List<JToken> orderlist = detailJson.Value<JToken>("orderlist").ToList();
                    bool findFlag = false;
                    List<TableByGoodsNameData> goodsNameList = new List<TableByGoodsNameData>();
                    // Lines without a goodsId are skipped entirely and do not appear among the
                    // names.
                    for (int j = 0; j < orderlist.Count; j++)
                    {
                        if (orderlist[j] != null && orderlist[j]["goodsId"] != null)
                        {
                            // Exact string match against the requested ids; for example goodsId
                            // 1001 is found when goodsIds holds "1001".
                            bool existFlag = req.queryData.goodsIds.Contains(orderlist[j]["goodsId"].ToString());
                            if (existFlag)
                            {
                                findFlag = true;
                            }
                            TableByGoodsNameData tableByGoodsNameData = new TableByGoodsNameData()
                            {
                                goodsName = orderlist[j]["specGoodsName"] == null ? "" : orderlist[j]["specGoodsName"].ToString(),
                                queryFlag = existFlag ? "1":"0"
                            };
                            // Cuts the name at the first " [", so "Noodles [large]" becomes
                            // "Noodles"; a name that starts with " [" is left whole because the
                            // test is > 0.
                            if (tableByGoodsNameData.goodsName.IndexOf(" [") > 0)
                            {
                                string temp = tableByGoodsNameData.goodsName;
                                tableByGoodsNameData.goodsName = temp.Substring(0, temp.IndexOf(" ["));
                            }

                            //已点套餐名称显示
                            if (orderlist[j]["isPackageGoods"] != null && orderlist[j]["isPackageGoods"].ToString() == "1"
                                && tableByGoodsNameData.goodsName.IndexOf(" (") > 0)
                            {
                                // For package goods the name is also cut at " (", so "Set A (3
                                // items)" becomes "Set A".
                                tableByGoodsNameData.goodsName = tableByGoodsNameData.goodsName.Substring(0, tableByGoodsNameData.goodsName.IndexOf(" ("));
                            }
                            goodsNameList.Add(tableByGoodsNameData);
                        }
                    }
                    // A table is returned only if at least one line matched, but then all of its
                    // named lines are listed, with queryFlag "1" on the matches.
                    if (findFlag)
                    {
                        TableByGoodsData tableByGoodsData = new TableByGoodsData();
                        tableByGoodsData.goodsNames = goodsNameList;
                        tableByGoodsData.tableId = detailJson["tableId"].ToString();
                        tableByGoodsData.tableNm = detailJson["tableNm"].ToString();
                        tableByGoodsData.tableSn = detailJson["tableSn"].ToString();
                        // A missing parentTermId defaults to "0"; tableId, tableNm and tableSn
                        // have no default and must be present.
                        tableByGoodsData.parentTermId = detailJson["parentTermId"] == null ? "0" : detailJson["parentTermId"].ToString();
                        JToken statusJson = JObject.Parse(tableDetailList[i].statusJson);
                        tableByGoodsData.orderAmt = statusJson["orderAmt"].ToString();
                        tableByGoodsData.seatStatus = statusJson["seatStatus"].ToString();
                        // needPayAmt falls back to orderAmt when the status JSON has none, and
                        // needPayFlag falls back to false.
                        tableByGoodsData.needPayAmt = statusJson["needPayAmt"] == null ? tableByGoodsData.orderAmt : statusJson["needPayAmt"].ToString();
                        tableByGoodsData.needPayFlag = statusJson["needPayFlag"] == null ? false : statusJson["needPayFlag"].ToObject<bool>();
                        rsp.data.Add(tableByGoodsData);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception text becomes the reply message.
                rsp.resultCode = "9999";
                rsp.resultMsg = e.Message;
                Log.Write(LogType.Error, "QueryTableByGoods", e.Message);
            }

            return JsonConvert.SerializeObject(rsp);
        }
        /// <summary>
        /// 自动同步数据
        /// </summary>
        public static void SyncOffLineDataExec()
        {
            // Batch sync of every table the cache reports as updated; it returns quietly when
            // there is nothing to do or no key or login.
            List<TableDetail> tableDetailList = MealCacheData.GetUpdatedTableDetails();
            if (tableDetailList.Count == 0) return;

            ///过滤为空的终端密钥未更新问题
            if (string.IsNullOrEmpty(Config.termKey))
            {
                // Reloads config once when the terminal key is empty, since every request
                // signature needs it.
                Config.initConfig();
            }
            if (string.IsNullOrEmpty(Config.termKey))
            {
                Log.Write(LogType.Error, "异常信息", "终端密钥获取失败");
                return;
            }

            //获取保存的登录信息
            string data = CommCacheData.getItem("cache_login");
            // Without a cached login no table is synced, and their updateTm values stay set for a
            // later run.
            if (string.IsNullOrEmpty(data)) return;

            LoginInfo loginInfo = JsonConvert.DeserializeObject<LoginInfo>(data);

            // One parameter object is shared by all tables in this run; the query and upload
            // helpers overwrite its sign and order fields on each call.
            QueryOrderByNoParams q = new QueryOrderByNoParams()
            {
                appSn = Config.appSn,
                cashierId = loginInfo.cashierId,
                channelType = Config.channelType,
                mchntCd = loginInfo.mchntCd,
                shopId = loginInfo.shopId,
                version = Config.version
            };

            // Tables already being synced by CheckTableSync are skipped and picked up on a later
            // run if still changed.
            for (int i = 0; i < tableDetailList.Count; i++)
            {
                //桌台改变时间大于零，且桌台id没有处理中，开始处理数据
                if (tableDetailList[i].updateTm > 0 && !CheckTableSyncing(tableDetailList[i].tableId))
                {
                    // Marked before the sync so a concurrent CheckTableSync waits instead of
                    // uploading the same table twice.
                    SetTableSyncStart(tableDetailList[i].tableId);
                    try
                    {
                        // The boolean result is ignored; a failed sync leaves updateTm set, so the
                        // next run retries the table.
                        SyncOneTableDataExec(tableDetailList[i], q);
                    }
                    catch (Exception e)
                    {
                        Log.Write(LogType.Error, "SyncOneTableDataExec", e.Message);
                    }

                    // Runs after the catch, so one table's failure neither leaves it marked nor
                    // stops the loop.
                    SetTableSyncEnd(tableDetailList[i].tableId);
                }
            }
        }

        /// <summary>
        /// 增加共享桌台同步-2017门店端全品类全场景>3.2.关于STO否则免扫码增强>STO桌台信息上送
        /// </summary>
        private static void SyncShopTableInfo(TableDetail data)
        {
            try
            {
                // "-1" means not yet loaded; after the first read the value stays cached, even
                // when it is empty.
                if (localSubBusiType == "-1")
                {
                    //首次使用时从缓存读取
                    localSubBusiType = CommCacheData.getItem("localSubBusiType");
                }

                //STO门店子业务类型为空时不上送
                if (string.IsNullOrEmpty(localSubBusiType))
                {
                    // With no sub-business type configured, table info is never queued for upload.
                    return;
                }

                //解析桌台详情data.detailJson和桌台状态data.statusJson
                TableDetailModel detail = JsonConvert.DeserializeObject<TableDetailModel>(data.detailJson);
                // Missing status keys default to "00", "00" and "1" below, so an older status JSON
                // still gives a complete upload.
                JToken statusJson = JObject.Parse(data.statusJson);

                //桌台桌面状态
                string tableDeskStatus = statusJson["tableDeskStatus"] == null ? "00" : statusJson["tableDeskStatus"].ToString();
                //桌台服务状态
                string tableAssistantStatus = statusJson["tableAssistantStatus"] == null ? "00" : statusJson["tableAssistantStatus"].ToString();
                //下午茶屏幕亮度
                string lightStatus = statusJson["lightStatus"] == null ? "1" : statusJson["lightStatus"].ToString();

                //走请求队列，将数据更新到服务器
                RequestListManager.AddUpdteShopTableInfoRequest(
                    0, detail.tableId, detail.tableNm, tableDeskStatus, tableAssistantStatus, lightStatus);
            }
            catch (Exception e)
            {
                Log.Write(LogType.Error, "SyncShopTableInfo", e.Message);
            }
        }

        /// <summary>
        /// /同步一个桌台订单详情
        /// </summary>
        /// <param name="table"></param>
        /// <param name="q"></param>
        /// <param name="unMerge"></param>
        public static bool SyncOneTableDataExec(TableDetail table,
            QueryOrderByNoParams q, bool unMerge=false)
        {
            // Turns one cached table into an upload for the server and returns true only when the
            // server accepted it. On success it also writes the server's order and detail numbers
            // back into the table's detailJson.
            TableDetailModel td = JsonConvert.DeserializeObject<TableDetailModel>(table.detailJson);

            //没有桌台信息就直接跳过
            if (string.IsNullOrEmpty(td.tableId))
            {
                // A detail without a table id has nothing to upload, so its update mark is cleared
                // and the call counts as a success.
                SyncEnd(table.tableId, table.updateTm);
                return true;
            }

            /////////倒叙开台-START
            if (!string.IsNullOrEmpty(td._offLineOrderNo))
            {
                // A table opened while offline may first need its pending order job run; if that
                // job fails, nothing is uploaded and updateTm stays set for a retry.
                string[] orderStatus = OrderCacheData.OrderQuery(td._offLineOrderNo);
                if (orderStatus.Length > 0 && !string.IsNullOrWhiteSpace(orderStatus[0]))
                {
                    bool execFlag = OrderCacheData.OrderJobExec(td._offLineOrderNo, orderStatus[0]);
                    if (!execFlag)
                    {
                        // Returning here skips SyncEnd, so the table stays marked as changed.
                        return false;
                    }
                }
            }
            /////////倒叙开台-END

            long updTm = table.updateTm;

            //桌台状态
            string tableState = GetTableState(td.statusInfo.seatStatus);

            // Captured before any network call so SyncEnd can tell whether the table changed
            // during the upload.
            CreateOrderModel m = new CreateOrderModel()
            {
                isMergeSrcOrder = unMerge ? "1" : "0",
            };
            
            bool cashPledge = false;
            m.guestsCount = td.statusInfo.guestsCount;
            if (!string.IsNullOrEmpty(td.mealCode))
            {
                m.mealCode = td.mealCode;
            }
            /////先桌台，再订单，目前空桌就发订单号了
            m.tableState = tableState;
            // A cancel reason is sent only with table state "00", which GetTableState gives for an
            // empty table or an unknown seat status.
            if ("00" == tableState)
            {
                m.cancelReason = td.cancelReason;
            }
            m.tableEvmemexId = td.tableId;
            m.tableTermName = td.tableNm;
            m.openCashierId = td.openCashierId;
            m.thirdOrderNo = td.thirdOrderNo;
            if (!string.IsNullOrEmpty(td.parentOrderNo))
            {
                m.parentOrderNo = td.parentOrderNo;
            }
            // Every upload from this path uses order type "03".
            m.orderType = "03";
            m.orderNo = td.orderNo;
            // An empty order model defaults to "00".
            m.orderModel = string.IsNullOrEmpty(td.statusInfo.orderModel) ? "00" : td.statusInfo.orderModel;
            m.userMemo = td.orderlstRemark;
            // The order amount in yuan is turned into fen, for example "12.5" becomes "1250".
            m.cashierDisAmt = YuanToFen(td.statusInfo.orderAmt);

            //// 联台信息
            if (td.statusInfo.unionInfo != null && !string.IsNullOrEmpty(td.statusInfo.unionInfo.unionTable))
            {
                m.unionTable = td.statusInfo.unionInfo.unionTable;
                m.unionTableName = td.statusInfo.unionInfo.unionTableName;
                m.unionTableList = td.statusInfo.unionInfo.unionTableList.Select(e => e.tableId).ToArray();
            }

            QueryOrderModel queryOrderModel = null;
            //遍历订单单号
            if (!string.IsNullOrEmpty(td.orderNo))
            {
                //为防止网络异常导致，订单号产生的翻台，这边需要
                //先查询此订单为已结账状态，
                //若已结账，就不作翻台动作，先更新此订单
                m.orderNo = td.orderNo;
                // Looking the order up first keeps a paid order from being treated as a table
                // turnover: server states "01" and "88" force table state "02", so the table stays
                // open instead of being cleared.
                queryOrderModel = QueryOrderByNo(q, td.orderNo);
                if (queryOrderModel != null)
                {
                    // A null result (network failure) is caught at the null check below and ends
                    // the sync with false.
                    if (queryOrderModel.orderState == "01"
                            || queryOrderModel.orderState == "88")
                    {
                        tableState = "02";
                        m.tableState = tableState;
                    }
                }
            } else
            {
                // With no server order number, the third-party number is used, unless the table is
                // reserved (state "01"), which gets an empty detail list.
                if (!string.IsNullOrEmpty(td.thirdOrderNo) && tableState != "01")
                {
                    queryOrderModel = QueryOrderByThirdNo(q, td.thirdOrderNo);
                } else
                {
                    // An empty server order makes every local line count as new below.
                    queryOrderModel = new QueryOrderModel
                    {
                        detailList = new OrderDetail[0]
                    };
                }
            }

            // Only a network failure gives null here; a server error or an unknown order gives an
            // empty model instead.
            if (queryOrderModel == null)
            {
                return false;
            }
            // The server's order number wins over the local one so the upload targets the existing
            // server order.
            if (!string.IsNullOrEmpty(queryOrderModel.orderNo))
            {
                m.orderNo = queryOrderModel.orderNo;
            }

            // 订单详情
            List<CreateOrderDetail> detailLst = new List<CreateOrderDetail>();

            // Outside a split order, lines with detailPayState "1" are dropped from the upload.
            if (string.IsNullOrEmpty(td.parentOrderNo))
            {
                td.orderlist = td.orderlist.Where(e => !"1".Equals(e.detailPayState)).ToArray();
            }

            // Collects the third detail numbers sent as new lines, so their server detail numbers
            // can be written back after the upload.
            List<string> newThirdDetailNos = new List<string>();

            for (int j = 0; j < td.orderlist.Length; j++)
            {
                // A server line matches if the local line has no detailNo but its thirdDetailNo is
                // equal, or if the local detailNo is equal; && binds tighter than ||, so these are
                // two separate alternatives.
                List<OrderDetail> query_ods = queryOrderModel.detailList
                   .Where(e => string.IsNullOrEmpty(td.orderlist[j].detailNo)
                    && !string.IsNullOrEmpty(td.orderlist[j].thirdDetailNo)
                    && e.thirdDetailNo == td.orderlist[j].thirdDetailNo
                    || !string.IsNullOrEmpty(td.orderlist[j].detailNo)
                    && e.detailNo == td.orderlist[j].detailNo
                    ).ToList();

                //根据详情号仍然查不到对应的订单详情，则根据后台的详情号查询一下，如果查到，则表示服务端已下单，但返回超时，需以后台的为准，客户端更正为后台一样的详情号
                if (query_ods.Count == 0 &&
                    !string.IsNullOrEmpty(td.orderlist[j].detailNo) &&
                    !string.IsNullOrEmpty(td.orderlist[j].thirdDetailNo))
                {
                    // Uses the third-to-server detail mapping stored by SyncOneTableDataAction
                    // from earlier replies, so a line the server created but whose reply was lost
                    // is matched by the server's detail number.
                    ThirdDetailNoInfo thirdDetailNoInfo = MealCacheData.GetDetailNo(td.orderlist[j].thirdDetailNo);
                    if (thirdDetailNoInfo != null)
                    {
                        query_ods = queryOrderModel.detailList.Where(e => e.detailNo == thirdDetailNoInfo.detailNo).ToList();
                        Log.Write(LogType.Log, "数据同步[警告]", "桌台[" + td.tableNm + "]本地订单号[" + td.thirdOrderNo + "]本地详情号[" + td.orderlist[j].thirdDetailNo + "]桌台记录详情号[" + td.orderlist[j].detailNo + "]，后台详情号[" + thirdDetailNoInfo.detailNo + "]，根据后台详情号查询到数据条数[" + query_ods.Count + "]");
                        if (query_ods.Count == 0)
                        {
                            // If even the mapped number is missing on the server, the local
                            // detailNo is cleared so the line is sent again as new.
                            td.orderlist[j].detailNo = "";
                        }
                    }
                }

                // A line with no server match and no thirdDetailNo is not sent at all.
                if (query_ods.Count == 0)
                {
                    //没有数据，则新增
                    if (!string.IsNullOrEmpty(td.orderlist[j].thirdDetailNo))
                    {
                        newThirdDetailNos.Add(td.orderlist[j].thirdDetailNo);
                        Log.Write(LogType.Log, "数据同步[新增]", "桌台[" + td.tableNm + "]本地订单号[" + td.thirdOrderNo + "]本地详情号[" + td.orderlist[j].thirdDetailNo + "]");
                        // New lines always start at detailVersion 1, while matched lines reuse and
                        // may raise the server's version.
                        detailLst.Add(new CreateOrderDetail()
                        {
                            thirdDetailNo = td.orderlist[j].thirdDetailNo,
                            goodsId = string.IsNullOrEmpty(td.orderlist[j].goodsId) ? "0" : td.orderlist[j].goodsId,
                            goodsNumber = td.orderlist[j].goodsNumber,
                            isGoodsDiscount = td.orderlist[j].isGoodsDiscount,//是否改价
                            goodsPrice = Fen(td.orderlist[j].goodsPrice),//餐厅这里原文里就是1位小数
                            cashierDiscount = td.orderlist[j].cashierDiscount,//商品折扣
                            goodsCashierDiscount = td.orderlist[j].cashierDiscount,
                            //改价的取改价金额
                            cashierDisPrice = Fen(td.orderlist[j].isGoodsDiscount ? YuanToFen(td.orderlist[j].cashierDisPrice) : td.orderlist[j].goodsPrice),
                            dishState = td.orderlist[j].dishState,
                            dishHasFinish = td.orderlist[j]._goodsok ? "1" : "0",
                            dishHasHurried = (td.orderlist[j]._goodswait ? "2" : td.orderlist[j]._goodsurge > 0 ? "1" : "0"),
                            dishUserMemo = td.orderlist[j]._remarks,
                            dishCashierMemo = td.orderlist[j]._remarks,
                            dishCancelReason = td.orderlist[j].dishState == "0" ? td.orderlist[j]._remarks : "",//正在退菜中都推订单备注
                            //更新已点套餐的calcModel
                            calcModel = td.orderlist[j].calcModel,
                            dishCashierId = td.orderlist[j].dishCashierId,
                            prePackageedAmt = td.orderlist[j].prePackageedAmt,//POS打包优惠价和外卖打包费
                            goodsName = td.orderlist[j].customName,//临时菜名
                            specList = td.orderlist[j].specList,//商品关键字
                            pkgOptionGoodsList = td.orderlist[j].pkgOptionGoodsList,//套餐明细
                            goodsDisName = td.orderlist[j].goodsDisName,//计量商品离柜价格
                            goodsPromotionWay = td.orderlist[j].goodsPromotionWay,
                            promotionId = td.orderlist[j].promotionId,
                            detailModel = td.orderlist[j].detailModel,
                            detailType = td.orderlist[j].detailType,
                            detailDurationData = td.orderlist[j].detailDurationData,
                            detailServeData = td.orderlist[j].detailServeData,
                            serviceFeeBilling = td.orderlist[j].serviceFeeBilling,
                            detailVersion = 1,// 商品详情记录明细版本号
                            supCusHideSpec = td.orderlist[j].isPackageGoods == "1" ? "1" : null
                        });

                        //若菜加了未等
                        if (!td.orderlist[j]._goodswait && td.orderlist[j]._goodsurge <= 0 &&
                            td.orderlist[j].pkgOptionGoodsList != null)
                        {
                            //若套餐明细中有未等则为未等
                            foreach (PkgOptionGoods pkgOptag in td.orderlist[j].pkgOptionGoodsList)
                            {
                                // A package whose own wait and urge flags are off is still marked
                                // "2" if any option in it waits; for example _goodswait false,
                                // _goodsurge 0 and one waiting option gives dishHasHurried "2".
                                if (pkgOptag._goodswait)
                                {
                                    // detailLst[detailLst.Count - 1] is the line just added above,
                                    // so these optional fields patch that new entry.
                                    detailLst[detailLst.Count - 1].dishHasHurried = "2";
                                    break;
                                }
                            }
                        }

                        //付后消费需要打印就餐码时（表示菜没上齐时可以先送，打印就餐码）
                        if ("1".Equals(td.orderlist[j]._printState) && "1".Equals(td.orderlist[j].detailModel))
                        {
                            //打印过传1，更新就餐码打印时间
                            detailLst[detailLst.Count - 1].dishPayState = "1";
                        }

                        // Each optional field below is copied only when set, so an empty value is
                        // not sent as an explicit empty string.
                        if (!string.IsNullOrEmpty(td.orderlist[j].isDishConfirm))
                        {
                            detailLst[detailLst.Count - 1].isDishConfirm = td.orderlist[j].isDishConfirm;
                        }

                        if (!string.IsNullOrEmpty(td.orderlist[j].fixedPriceGoods))
                        {
                            detailLst[detailLst.Count - 1].isFixedPriceGoods = td.orderlist[j].fixedPriceGoods;
                        }

                        if (!string.IsNullOrEmpty(td.orderlist[j].goodsUnit))
                        {
                            //POS端商品单位
                            detailLst[detailLst.Count - 1].goodsUnit = td.orderlist[j].goodsUnit;
                        }
                        if (!string.IsNullOrEmpty(td.orderlist[j].goodsEmployeeCommission))
                        {
                            //POS端商品多员工小费金额(固定金额小费)
                            detailLst[detailLst.Count - 1].goodsEmployeeCommission = td.orderlist[j].goodsEmployeeCommission;
                        }
                        if (!string.IsNullOrEmpty(td.orderlist[j].goodsExtraPrice))
                        {
                            //商品菜品加价，如：鸳鸯火锅骨汤菜品加点差价
                            detailLst[detailLst.Count - 1].goodsExtraPrice = td.orderlist[j].goodsExtraPrice;
                        }
                        if (!string.IsNullOrEmpty(td.orderlist[j].goodsExtraDisPrice))
                        {
                            //商品菜品优惠加价，如：鸳鸯火锅骨汤菜品加点差价
                            detailLst[detailLst.Count - 1].goodsExtraDisPrice = td.orderlist[j].goodsExtraDisPrice;
                        }

                        if (!string.IsNullOrEmpty(td.orderlist[j].customPackage))
                        {
                            detailLst[detailLst.Count - 1].customPackage = td.orderlist[j].customPackage;
                        }

                        if (!string.IsNullOrEmpty(td.orderlist[j].dishCancelReason) && "CUS_SERPEO" == td.orderlist[j].detailType)
                        {
                            detailLst[detailLst.Count - 1].dishCancelReason = td.orderlist[j].dishCancelReason;
                        }

                        if (td.orderlist[j].goodsPracticeList != null)
                        {
                            detailLst[detailLst.Count - 1].goodsPracticeList = td.orderlist[j].goodsPracticeList;
                        }

                        if (td.orderlist[j].unionDetailList != null && td.orderlist[j].unionDetailList.Length > 0)
                        {
                            detailLst[detailLst.Count - 1].unionDetailList = td.orderlist[j].unionDetailList;
                        }
                        try
                        {
                            if (td.orderlist[j].tmSerialNo != null && td.orderlist[j].tmSerialNo.Length > 0)
                            {
                                // Serial numbers are sent comma-joined, for example {"7","9"}
                                // becomes "7,9"; a failure here is swallowed so one line cannot
                                // stop the upload.
                                detailLst[detailLst.Count - 1].printSerialNo = string.Join(",", td.orderlist[j].tmSerialNo);
                            }
                        }
                        catch { }
                    }                    
                }
                else
                {

                    // A matched line carries the server's detailNo, orderNo and detailVersion, so
                    // the server updates the existing line instead of adding a new one.
                    CreateOrderDetail orderDetail = new CreateOrderDetail()
                    {
                        detailNo = query_ods[0].detailNo,
                        orderNo = query_ods[0].orderNo,
                        thirdDetailNo = td.orderlist[j].thirdDetailNo,
                        goodsId = string.IsNullOrEmpty(td.orderlist[j].goodsId) ? "0" : td.orderlist[j].goodsId,
                        goodsNumber = td.orderlist[j].goodsNumber,
                        isGoodsDiscount = td.orderlist[j].isGoodsDiscount,//是否改价
                        goodsPrice = Fen(td.orderlist[j].goodsPrice),//餐厅这里原文里就是1位小数
                        cashierDiscount = td.orderlist[j].cashierDiscount,//商品折扣
                        goodsCashierDiscount = td.orderlist[j].cashierDiscount,
                        //改价的取改价金额
                        cashierDisPrice = Fen(td.orderlist[j].isGoodsDiscount ? YuanToFen(td.orderlist[j].cashierDisPrice) : td.orderlist[j].goodsPrice),
                        dishState = td.orderlist[j].dishState,
                        dishHasFinish = td.orderlist[j]._goodsok ? "1" : "0",
                        dishHasHurried = (td.orderlist[j]._goodswait ? "2" : td.orderlist[j]._goodsurge > 0 ? "1" : "0"),
                        dishUserMemo = td.orderlist[j]._remarks,
                        dishCashierMemo = td.orderlist[j]._remarks,
                        dishCancelReason = td.orderlist[j].dishState == "0" ? td.orderlist[j]._remarks : "",//正在退菜中都推订单备注
                        //更新已点套餐的calcModel
                        calcModel = td.orderlist[j].calcModel,
                        dishCashierId = td.orderlist[j].dishCashierId,
                        prePackageedAmt = td.orderlist[j].prePackageedAmt,//POS打包优惠价和外卖打包费
                        goodsName = td.orderlist[j].customName,//临时菜名
                        specList = td.orderlist[j].specList,//商品关键字
                        pkgOptionGoodsList = td.orderlist[j].pkgOptionGoodsList,//套餐明细
                        goodsDisName = td.orderlist[j].goodsDisName,//计量商品离柜价格
                        goodsPromotionWay = td.orderlist[j].goodsPromotionWay,
                        promotionId = td.orderlist[j].promotionId,
                        detailModel = td.orderlist[j].detailModel,
                        detailType = td.orderlist[j].detailType,
                        detailVersion = query_ods[0].detailVersion,
                        detailDurationData = td.orderlist[j].detailDurationData,
                        detailServeData = td.orderlist[j].detailServeData,
                        serviceFeeBilling = td.orderlist[j].serviceFeeBilling,
                        supCusHideSpec = td.orderlist[j].isPackageGoods == "1" ? "1" : null
                    };

                    //若菜加了未等
                    if (!td.orderlist[j]._goodswait && td.orderlist[j]._goodsurge <= 0 &&
                        td.orderlist[j].pkgOptionGoodsList != null)
                    {
                        //若套餐明细中有未等则为未等
                        foreach (PkgOptionGoods pkgOptag in td.orderlist[j].pkgOptionGoodsList)
                        {
                            if (pkgOptag._goodswait)
                            {
                                orderDetail.dishHasHurried = "2";
                                break;
                            }
                        }
                    }

                    //付后消费需要打印就餐码时（表示菜没上齐时可以先送，打印就餐码）
                    if ("1".Equals(td.orderlist[j]._printState) && "1".Equals(td.orderlist[j].detailModel))
                    {
                        //打印过传1，更新就餐码打印时间
                        orderDetail.dishPayState = "1";
                    }

                    if (!string.IsNullOrEmpty(td.orderlist[j].isDishConfirm))
                    {
                        orderDetail.isDishConfirm = td.orderlist[j].isDishConfirm;
                    }

                    if (!string.IsNullOrEmpty(td.orderlist[j].goodsExtraPrice))
                    {
                        //商品菜品加价，如：鸳鸯火锅骨汤菜品加点差价
                        orderDetail.goodsExtraPrice = td.orderlist[j].goodsExtraPrice;
                    }
                    if (!string.IsNullOrEmpty(td.orderlist[j].goodsExtraDisPrice))
                    {
                        //商品菜品优惠加价，如：鸳鸯火锅骨汤菜品加点差价
                        orderDetail.goodsExtraDisPrice = td.orderlist[j].goodsExtraDisPrice;
                    }

                    if (!string.IsNullOrEmpty(td.orderlist[j].fixedPriceGoods))
                    {
                        orderDetail.isFixedPriceGoods = td.orderlist[j].fixedPriceGoods;
                    }

                    if (!string.IsNullOrEmpty(td.orderlist[j].customPackage))
                    {
                        orderDetail.customPackage = td.orderlist[j].customPackage;
                    }

                    if (td.orderlist[j].goodsPracticeList != null)
                    {
                        orderDetail.goodsPracticeList = td.orderlist[j].goodsPracticeList;
                    }

                    ///联合套餐
                    if (td.orderlist[j].unionDetailList != null && td.orderlist[j].unionDetailList.Length > 0)
                    {
                        orderDetail.unionDetailList = td.orderlist[j].unionDetailList;
                    }

                    // A cancelled dish is marked by dishState "0" on both sides; dishCancel is
                    // true when exactly one side is cancelled, which covers both cancelling and
                    // undoing a cancel.
                    bool tableState1 = "0" == td.orderlist[j].dishState;
                    bool tableState2 = "0" == query_ods[0].dishState;
                    //发生退菜 撤销退菜 状态反转
                    bool dishCancel = (tableState1 && !tableState2) || (!tableState1 && tableState2);
                    //发生确认点菜
                    bool dishConfirm = "1" == td.orderlist[j].isDishConfirm && "1" != query_ods[0].isDishConfirm;
                    //发生修改
                    bool dishModify = false;
                    //发生金额修改
                    bool dishPriceModify = true;
                    //数量修改
                    bool dishNumModify = true;
                    //商品类型转变
                    bool detailTypeModify = !string.IsNullOrEmpty(td.orderlist[j].detailType) && query_ods[0].detailType != td.orderlist[j].detailType ? true : false;
                    // For time-fee lines named "时长费用" the detail-type check is replaced by a
                    // comparison of the local remarks with the server's user memo.
                    if ("时长费用".Equals(td.orderlist[j].customName))
                    {
                        //用户备注替代详情类型
                        detailTypeModify = td.orderlist[j]._remarks != query_ods[0].dishUserMemo;
                    }

                    // Price and count start as changed, so a value that fails to parse still makes
                    // the line count as modified.
                    try
                    {
                        //最终饭菜金额一样，则不用改变，总价和单价会变
                        dishPriceModify = float.Parse((td.orderlist[j].isGoodsDiscount ? YuanToFen(td.orderlist[j].cashierDisPrice) : td.orderlist[j].goodsPrice)) != float.Parse(query_ods[0].cashierDisPrice);
                        if (!string.IsNullOrEmpty(query_ods[0].goodsExtraDisPrice))
                        {
                            //额外优惠金额发生了变化
                            if ((string.IsNullOrEmpty(orderDetail.goodsExtraDisPrice) ? 0 : float.Parse(orderDetail.goodsExtraDisPrice)) != float.Parse(query_ods[0].goodsExtraDisPrice))
                            {
                                dishPriceModify = true;
                            }
                        }
                        // Compares quantities as numbers, so "2" and "2.0" count as equal.
                        dishNumModify = float.Parse(td.orderlist[j].goodsNumber) != float.Parse(query_ods[0].goodsNumber);
                    }
                    catch
                    {

                    }

                    //变更备注
                    bool dishModifyMemo = (orderDetail.dishHasFinish != query_ods[0].dishHasFinish)
                        || (orderDetail.dishHasHurried != query_ods[0].dishHasHurried);

                    // Null and empty remarks count as equal on both sides.
                    bool dishModifyFHW = (td.orderlist[j]._remarks ?? "") != (query_ods[0].dishUserMemo ?? "");

                    // Any single flag makes the line count as modified, which raises its version
                    // below.
                    dishModify = dishCancel || dishConfirm || dishPriceModify || dishNumModify || dishModifyMemo || detailTypeModify
                        || dishModifyFHW;

                    //后台未退菜时
                    if (!tableState2)
                    {
                        // Only lines not cancelled on the server get a new version. An unmodified
                        // line still gets one when the server's thirdDetailNo is missing or
                        // differs, then flagged onlyUpdateThirdDetailNo.
                        if (dishConfirm || dishModify || string.IsNullOrEmpty(query_ods[0].thirdDetailNo) || query_ods[0].thirdDetailNo != td.orderlist[j].thirdDetailNo)
                        {
                            if (dishModify)
                            {
                                Log.Write(LogType.Log, "数据同步[修改]", "桌台[" + td.tableNm + "]本地订单号[" + td.thirdOrderNo + "]本地详情号[" + td.orderlist[j].thirdDetailNo + "]，状态变更[" + dishCancel + "]，价格变更[" + dishPriceModify + "]，数量变更[" + dishNumModify + "]");
                                //修改 增加版本参数
                                orderDetail.detailVersion++;
                            }
                            else
                            {
                                //只更新详情号 增加版本参数
                                orderDetail.onlyUpdateThirdDetailNo = true;
                                // Example: the server line has version 3 and no thirdDetailNo; the
                                // line goes out with version 4 and onlyUpdateThirdDetailNo true.
                                Log.Write(LogType.Log, "数据同步[同步]", "桌台[" + td.tableNm + "]本地订单号[" + td.thirdOrderNo + "]更新详情号[" + td.orderlist[j].thirdDetailNo + "]");
                                orderDetail.detailVersion++;
                            }
                        }
                    }

                    //退菜原因
                    if (!string.IsNullOrEmpty(td.orderlist[j].dishCancelReason) && "CUS_SERPEO" == td.orderlist[j].detailType)
                    {
                        orderDetail.dishCancelReason = td.orderlist[j].dishCancelReason;
                    }
                    // Lines that need no change are still sent with the server's version
                    // unchanged.
                    detailLst.Add(orderDetail);
                }
            }

            //商品详情
            m.detailList = detailLst.ToArray();

            // Copied only when non-empty, and the model is serialized with nulls ignored, so empty
            // lists are left out of the upload.
            if (td.shouldDeleteList != null && td.shouldDeleteList.Length > 0)
            {
                // 分单列表
                m.shouldDeleteList = td.shouldDeleteList;
            }

            if (td.mergeTableList != null && td.mergeTableList.Length > 0)
            {
                // 分单列表
                m.mergeTableList = td.mergeTableList;
            }

            // The deposit order number is sent only if the server's order has no payment with the
            // deposit's pay serial number, so the deposit is not booked twice.
            if (!string.IsNullOrEmpty(td.cashPledgePaySsn))
            {
                //判断是否已经下过单，没有，则带此参数下单
                bool cashPledgeOrderNo = true;
                if (queryOrderModel.orderPayList != null && queryOrderModel.orderPayList.Length > 0)
                {
                    for (int j = 0; j < queryOrderModel.orderPayList.Length; j++)
                    {
                        if (queryOrderModel.orderPayList[j].paySsn == td.cashPledgePaySsn)
                        {
                            cashPledgeOrderNo = false;
                            break;
                        }
                    }
                }
                if (cashPledgeOrderNo)
                {
                    m.cashPledgeOrderNo = td.cashPledgeOrderNo;
                }
            }

            bool cashPledge2 = false;
            // cashPledge2 is set by the upload when the server's reply lists the deposit payment.
            bool res = SyncOneTableDataAction(m, q, td, ref cashPledge2);

            cashPledge = cashPledge || cashPledge2;
            if (res)
            {
                // updTm from before the upload is used, so changes made during the upload keep the
                // table marked for the next sync.
                SyncEnd(table.tableId, updTm);

                //翻台成功，则不用继续后续处理，以后一个一个做后续流程，目前是全做
                //若需改就再放开
                if ("01" == tableState)
                {
                    // For a reserved table the write-back below is skipped once the upload
                    // succeeds.
                    return res;
                }

                //增加更新本地订单号，详情号方法
                //也可以每次刷新桌台详情时增加查询待确定订单或条码解析订单时使用（按带个状态可以验证）
                try
                {

                    // m.orderNo may have been filled by SyncOneTableDataAction from the server
                    // reply, which is how a newly created server order number reaches the local
                    // detail.
                    string orderNoTemp = string.Empty;
                    //若原桌台详情的订单号为空，拿上送返回的订单号放入桌台详情里
                    if (string.IsNullOrEmpty(td.orderNo) && !string.IsNullOrEmpty(m.orderNo) && m.orderNo != "0")
                    {
                        orderNoTemp = m.orderNo;
                    }

                    //更新本地缓存的详情号之前，先判断是否有HashCode一样的订单详情，若没有，则要更新本地保存的详情号
                    //并重新上送一次，为确保万一下详情号失败后，把方法提前为桌台详情没有详情号的都要上送本地详情号
                    //注意：万一由于网络原因，原本下详情号是成功的，但本地没有收到返回消息，以致认为没成功，那此方法
                    //更新详情号又没成功，则会导致多下详情记录（解决方法：给下单加超时设置TimeOut）
                    bool isNoUpHashCodeUpdate = newThirdDetailNos.Count > 0 ||
                        td.orderlist.Where(e =>
                         string.IsNullOrEmpty(e.detailNo) || e.detailNo == "0"
                        ).ToArray().Length > 0;

                    // Rewrites the local JSON only when there is a new order number, a booked
                    // deposit, or detail numbers to fill in.
                    if (!string.IsNullOrEmpty(orderNoTemp) || cashPledge || isNoUpHashCodeUpdate)
                    {
                        // Works on the stored JSON rather than td, so fields td does not model are
                        // kept when it is serialized back.
                        JToken jt = JObject.Parse(table.detailJson);
                        if (!string.IsNullOrEmpty(orderNoTemp))
                        {
                            jt["orderNo"] = orderNoTemp;
                        }

                        if (!string.IsNullOrEmpty(m.mealSerNo))
                        {
                            jt["mealSerNo"] = m.mealSerNo;
                        }

                        //若押金提交成功了则清除订单号、支付流水、支付金额
                        if (cashPledge)
                        {
                            jt["cashPledgeOrderNo"] = "";
                            jt["cashPledgePaySsn"] = "";
                            jt["cashPledgePayAmt"] = "";

                            //a)交易流水没查到该笔交易
                            //b)但是此order没查到状态为已结账的就不加入此订单
                            //c)最后，若押金单返回后订单状态依然未结账：则把交易记录保存到桌台详情
                            bool addToTableFlag = false;

                            // Looks for the deposit payment among the table's own payments; if it
                            // is not there, the order is queued for a refresh so clients reload
                            // it.
                            if (td.orderPayList != null && td.orderPayList.Length > 0)
                            {
                                for (int j = 0; j < td.orderPayList.Length; j++)
                                {
                                    if (td.orderPayList[j].paySsn == td.cashPledgePaySsn)
                                    {
                                        addToTableFlag = true;
                                    }
                                }
                            }

                            //若交易不存在时先不加入交易记录，而保存到桌台详情去更新
                            if (!addToTableFlag)
                            {
                                Log.Write(LogType.Log, "押金已下单", "桌台[" + m.tableTermName + "]，订单号[" + orderNoTemp + "]，本地订单号[" + m.thirdOrderNo + "]");
                                // m.orderNo is queued, not orderNoTemp, so this also works when
                                // the table already had an order number.
                                MealCacheData.AddNeedUptOrderNo(m.orderNo);
                            }
                        }

                        // Fills in server detail numbers for lines sent as new this time or still
                        // lacking one, using the mapping stored from the upload reply.
                        if (isNoUpHashCodeUpdate)
                        {
                            //处理出现从机更改菜名应而出错没更新详情号的情况
                            for (int j = 0; j < jt["orderlist"].Count(); j++)
                            {
                                JToken tkn = jt["orderlist"][j];//每一个明细
                                string tmpThirdDetailNo = tkn["thirdDetailNo"] == null ? "" : tkn["thirdDetailNo"].ToString();
                                //新增此次上送的和无详情号则需要更新
                                if (!string.IsNullOrEmpty(tmpThirdDetailNo) && (newThirdDetailNos.Contains(tmpThirdDetailNo) || (tkn["detailNo"] == null || string.IsNullOrEmpty(tkn["detailNo"].ToString()))))
                                {
                                    // A line with no stored mapping keeps its current detailNo.
                                    ThirdDetailNoInfo thirdDetailNoInfo = MealCacheData.GetDetailNo(tmpThirdDetailNo);
                                    if (thirdDetailNoInfo != null)
                                    {
                                        string detailNo = tkn["detailNo"] == null ? "" : tkn["detailNo"].ToString();
                                        // The server detail number is stored as a JSON number, so
                                        // it must parse as a long; otherwise the catch below logs
                                        // the error and the rest of the write-back is lost.
                                        tkn["detailNo"] = long.Parse(thirdDetailNoInfo.detailNo);
                                        if (!string.IsNullOrEmpty(detailNo) &&
                                            detailNo != "0" && detailNo != thirdDetailNoInfo.detailNo)
                                        {
                                            Log.Write(LogType.Log, "数据同步[警告]", "桌台[" + td.tableNm + "]本地订单号[" + td.thirdOrderNo + "]本地详情号[" + tmpThirdDetailNo + "]桌台记录详情号[" + detailNo + "]，后台详情号[" + thirdDetailNoInfo.detailNo + "]，已更新为后台详情号！");
                                        }
                                    }
                                }
                            }
                        }

                        // Assigned to the TableDetail passed in; the server and SyncEnd have
                        // already been handled, so a failure here only affects the local copy.
                        table.detailJson = JsonConvert.SerializeObject(jt);
                    }
                }
                catch (Exception e)
                {
                    // Errors in the write-back do not change the returned result, because the
                    // upload itself already succeeded.
                    Log.Write(LogType.Error, "数据同步更新本地数据异常", e.Message);
                }
            }

            // res is false when the upload failed; SyncEnd did not run then, so the table stays
            // marked for a retry.
            return res;
        }

        /// <summary>
        /// Returns the server's order for an order number: null when the HTTP call failed, an empty
        /// model on a server error or empty data, otherwise the parsed order.
        /// </summary>
        private static QueryOrderModel QueryOrderByNo(QueryOrderByNoParams q, string orderNo)
        {
            // The signed string lists fixed fields in this order, including orderNo; any change to
            // the order or the fields changes the MAC.
            string st = "appSn=" + q.appSn + "&cashierId=" + q.cashierId + "&channelType=" + q.channelType + "&mchntCd=" + q.mchntCd + "&orderNo=" + orderNo + "&shopId=" + q.shopId;

            // Signs with the terminal key, so callers must have loaded Config.termKey before this
            // point.
            q.sign = MacHelper.Mac(Config.termKey, st);

            q.orderNo = orderNo;
            q.systemType = "WINDOWS";
            q.appType = "Casher";
            q.needZipRspData = "1";//请求 收银台返回数据压缩

            // Waits at most 5000 ms; failures are detected below by the exception text in the
            // returned string.
            string textRet = new Request().Post(Config.url + "queryOrderByNo.action", JsonConvert.SerializeObject(q), 5000);

            // Request.Post is treated as having failed when its return text contains the
            // WebException type name.
            if (textRet.IndexOf("System.Net.WebException:") != -1)
            {
                return null;
            }

            TransDataResult td = JsonConvert.DeserializeObject<TransDataResult>(textRet);

            // Any result code other than "000000" is treated like an unknown order, giving an
            // empty detail list.
            if (!td.resultCode.Equals("000000") || td.data == null || string.IsNullOrEmpty(td.data.ToString()))
            {
                return new QueryOrderModel
                {
                    detailList = new OrderDetail[0]
                };
            }

            // td.data holds the order as JSON text and is parsed a second time here.
            return JsonConvert.DeserializeObject<QueryOrderModel>(td.data.ToString());
        }

        /// <summary>
        /// Same as QueryOrderByNo but keyed by the third-party order number, which is not part of
        /// the signed string here.
        /// </summary>
        private static QueryOrderModel QueryOrderByThirdNo(QueryOrderByNoParams q, string orderNo)
        {
            q.thirdOrderNo = orderNo;
            // The signed string leaves out any order number, unlike QueryOrderByNo.
            string st = "appSn=" + q.appSn + "&cashierId=" + q.cashierId + "&channelType=" + q.channelType + "&mchntCd=" + q.mchntCd + "&shopId=" + q.shopId;
            q.sign = MacHelper.Mac(Config.termKey, st);
            q.systemType = "WINDOWS";
            q.appType = "Casher";
            q.needZipRspData = "1";//请求 收银台返回数据压缩

            // Same 5000 ms limit and the same null or empty-model results as QueryOrderByNo.
            string textRet = new Request().Post(Config.url + "queryOrderByThirdOrderNo.action", JsonConvert.SerializeObject(q), 5000);

            if (textRet.IndexOf("System.Net.WebException:") != -1)
            {
                return null;
            }

            TransDataResult td = JsonConvert.DeserializeObject<TransDataResult>(textRet);

            if (!td.resultCode.Equals("000000") || td.data == null || string.IsNullOrEmpty(td.data.ToString()))
            {
                return new QueryOrderModel
                {
                    detailList = new OrderDetail[0]
                };
            }


            return JsonConvert.DeserializeObject<QueryOrderModel>(td.data.ToString());
        }

        /// <summary>
        /// Posts one table's model to synchOfflineData.action and reads back server detail numbers,
        /// the order number, the meal serial number and whether the deposit was booked. Returns
        /// false only for a network error or a non-success code.
        /// </summary>
        public static bool SyncOneTableDataAction(CreateOrderModel model,
            QueryOrderByNoParams q, TableDetailModel t, ref bool cashPledge)
        {
            //fixbug,时长商品的时间迭代改为展示25项
            CreateOrderModel modify = FixDurationDataTime(model);

            //签名内容
            string st = "appSn=" + q.appSn + "&cashierId=" + q.cashierId + "&channelType=" + q.channelType + "&mchntCd=" + q.mchntCd + "&shopId=" + q.shopId;

            // Mutates the shared q, so its sign now holds this request's MAC.
            q.sign = MacHelper.Mac(Config.termKey, st);

            // Identity fields are set on the copy, while orderNo and mealSerNo below go to the
            // original model, which is what the caller reads afterwards.
            modify.appSn = q.appSn;
            modify.cashierId = q.cashierId;
            modify.channelType = q.channelType;
            modify.mchntCd = q.mchntCd;
            modify.shopId = q.shopId;
            modify.sign = q.sign;
            modify.version = Config.version;
            modify.systemType = "WINDOWS";
            modify.appType = "Casher";
            modify.needZipRspData = "1";//请求 收银台返回数据压缩
            modify.cloudPrintVer = "2";

            // 有原桌位 则原桌售出
            if (t.statusInfo != null && !string.IsNullOrEmpty(t.statusInfo.holdOrderFromTableId))
            {
                // A held order that came from another table is settled on that original table.
                modify.settleUseOriTable = "1";
            }

            if (t.commissionCalcList != null && t.commissionCalcList.Count > 0)
            {
                modify.commissionCalcList = t.commissionCalcList;
            }

            // Null fields are left out of the body and the wait is 8000 ms, longer than the two
            // order queries.
            string textRet = new Request().Post(Config.url + "synchOfflineData.action", JsonConvert.SerializeObject(modify, Formatting.None,
            new JsonSerializerSettings
            {
                //关闭null值字段序列化
                NullValueHandling = NullValueHandling.Ignore
            }), 8000);

            // A network failure returns false before reading any result, so nothing local is
            // changed.
            if (textRet.IndexOf("System.Net.WebException:") != -1)
            {
                return false;
            }

            TransDataResult td = JsonConvert.DeserializeObject<TransDataResult>(textRet);

            // Only "000000" counts as success; other codes log the message and fail the sync.
            if (!td.resultCode.Equals("000000"))
            {
                Log.Write(LogType.Error, "数据同步错误", td.resultMsg);
                return false;
            }

            // A success reply can still carry warnings; "[]" counts as no warning.
            if (!string.IsNullOrEmpty(td.resultMsg) && td.resultMsg != "[]")
            {
                Log.Write(LogType.Error, "数据同步异常数据", td.resultMsg);
                if (td.resultMsg.IndexOf("订单已支付") > -1 || td.resultMsg.IndexOf("订单已存在") > -1)
                {
                    // The order number is the text after "orderNo:" (8 characters); for example
                    // "...orderNo:123456" gives "123456", which is queued only if it parses as a
                    // long.
                    int oi = td.resultMsg.IndexOf("orderNo:");
                    if (oi > -1)
                    {
                        string orderNo = td.resultMsg.Substring(oi + 8);
                        long orderNoNum;
                        if (long.TryParse(orderNo, out orderNoNum))
                        {
                            MealCacheData.AddNeedUptOrderNo(orderNo);
                        }
                    }
                }
            }
            if (td.data != null && !string.IsNullOrEmpty(td.data.ToString()))
            {
                // The reply data is the server's view of the order after the upload.
                QueryOrderModel data = JsonConvert.DeserializeObject<QueryOrderModel>(td.data.ToString());

                bool hasDetailUploadFailed = false;
                for (int i = 0; i < data.detailList.Length; i++)
                {
                    if (string.IsNullOrEmpty(data.detailList[i].thirdDetailNo))
                    {
                        // A server line without a thirdDetailNo must match a local line by
                        // detailNo; a pay-after line with detailModel "1" matches only when its
                        // dishPayState is "1".
                        TableOrder[] ods = t.orderlist
                            .Where(e =>
                            !string.IsNullOrEmpty(e.detailNo)
                            && e.detailNo == data.detailList[i].detailNo
                            && (data.detailList[i].detailModel != "1"
                            || (data.detailList[i].detailModel == "1" && data.detailList[i].dishPayState == "1"))
                            ).ToArray();

                        //a)返回信息里的订单详情号本地没有，则需要进行更新orderNo为0查找详情号
                        //b)存在后台详情号本地只有订单号，添加
                        //c)付后消费且菜没上齐等待上菜时
                        //防止无规则下订单，且退菜问题，或全都撤销菜品后台为未结账而桌台应变为空桌的
                        if (ods.Length == 0 && !(data.orderState == "05" && data.orderModel != "00"))
                        {
                            // An unmatched server line marks the order for a refresh, except when
                            // the order is in state "05" with an order model other than "00".
                            hasDetailUploadFailed = true;
                            MealCacheData.AddNeedUptOrderNo(data.orderNo);
                        }
                    }
                    else
                    {
                        //修改本地订单详情号对应
                        MealCacheData.SetDetailNosCache(data.detailList[i].thirdDetailNo, data.detailList[i].detailNo, data.detailList[i].orderNo);
                    }
                }

                // The order leaves the refresh list only when every server line was accounted for.
                if (!hasDetailUploadFailed)
                {
                    MealCacheData.DelNeedUptOrderNo(data.orderNo);
                }
                
                // Fills the caller's order number only when it had none, which is how
                // SyncOneTableDataExec learns a newly created order number.
                if (string.IsNullOrEmpty(model.orderNo))
                {
                    model.orderNo = data.orderNo;
                }

                model.mealSerNo = data.mealSerNo;

                // Sets cashPledge when the server's payments include the deposit serial number, so
                // the caller can clear the deposit fields.
                if (!string.IsNullOrEmpty(t.cashPledgePaySsn) && data.orderPayList != null && data.orderPayList.Length > 0)
                {
                    foreach (OrderPayInfo opi in data.orderPayList)
                    {
                        if (opi.paySsn == t.cashPledgePaySsn)
                        {
                            cashPledge = true;
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 满足共享板需续保留时长数据格式25个时间段要求处理
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private static CreateOrderModel FixDurationDataTime(CreateOrderModel model)
        {
            // Works on a deep copy made by a JSON round trip, so trimming the time lists does not
            // change the model the caller keeps.
            CreateOrderModel res = JsonConvert.DeserializeObject<CreateOrderModel>(JsonConvert.SerializeObject(model));
            foreach (var item in res.detailList)
            {
                if (item.detailDurationData != null)
                {
                    // Each time list is cut to its first 25 entries before upload.
                    item.detailDurationData.timeSlotList = GetDataTimeStr(item.detailDurationData.timeSlotList);
                    item.detailDurationData.overTimeList = GetDataTimeStr(item.detailDurationData.overTimeList);
                    item.detailDurationData.unTimeList = GetDataTimeStr(item.detailDurationData.unTimeList);
                    item.detailDurationData.pauseTmList = GetDataTimeStr(item.detailDurationData.pauseTmList);
                }
                if (item.detailServeData != null)
                {
                    item.detailServeData.serviceSlotList = GetDataTimeStr(item.detailServeData.serviceSlotList);
                    item.detailServeData.pauseTmList = GetDataTimeStr(item.detailServeData.pauseTmList);
                }
            }
            return res;
        }
        //取前面时间段服务端只展示前面25个时间段，否则造成服务端显示的是新产生的时间段，也有可能被前面多余的也就是wifi未断开时间数据给覆盖掉了
        private static string GetDataTimeStr(string timeStr)
        {
            // Null and empty both become an empty string.
            if (string.IsNullOrEmpty(timeStr))
            {
                return "";
            }
            // A single entry without commas is returned unchanged.
            if (timeStr.Contains(","))
            {
                string[] strArr = timeStr.Split(',');

                // Keeps the first 25 comma-separated entries; for example 30 entries become 25,
                // and shorter lists stay whole.
                return string.Join(",", strArr.Take(25));
            }

            return timeStr;
        }

        /// <summary>
        /// Clears a table's changed mark only when its updateTm still equals the value read before
        /// the upload; a different value means the table changed meanwhile and must be synced
        /// again.
        /// </summary>
        private static void SyncEnd(string tableId, long updateTm)
        {
            //updTm 与当前桌台的更新时间相比较，不一致说明桌台已再次更新，不需要清除
            if (MealCacheData.GetTableDetail(tableId).updateTm == updateTm)
            {
                // Once cleared, the table no longer counts as having pending changes for either
                // sync path.
                MealCacheData.ClearTableUpdateTm(tableId);
            }
        }

        /// <summary>
        /// 将传入数字乘100
        /// </summary>
        /// <param name="arg1"></param>
        /// <returns></returns>
        private static string YuanToFen(string arg1)
        {
            try
            {
                // Any unparsable input, including null, falls to the catch and yields "0".
                decimal temp = Convert.ToDecimal(arg1);
                // Formats with two decimals and removes the point: "12.5" becomes "12.50" and then
                // 1250, "-1.5" becomes -150. Amounts above about 21 million overflow Int32 and
                // also give "0".
                int res = Convert.ToInt32((temp).ToString("F2").Replace(".", ""));
                return res.ToString();
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Rounds a numeric string to a whole number without scaling; for example "880.0" gives
        /// "880" and "1234.6" gives "1235".
        /// </summary>
        private static string Fen(string arg1)
        {
            try
            {
                decimal temp = Convert.ToDecimal(arg1);
                return temp.ToString("F0");
            }
            catch
            {
                // Unparsable input yields "0", as in YuanToFen.
                return "0";
            }
        }

        /// <summary>
        /// 各自判断
        /// </summary>
        /// <param name="seatState"></param>
        /// <returns></returns>
        private static string GetTableState(string seatState)
        {
            // Maps seat status to the upload's table state: "01" to "00", "02" to "01", "03" and
            // "04" to "02", "05" to "04", and any other value to "00".
            switch (seatState)
            {
                case "01":
                    //空桌 传翻台标志
                    return "00";
                case "02":
                    //预定 传开台标志
                    return "01";
                case "03":
                    //用餐中 传开台标志
                    return "02";
                case "04":
                    //已结账 传开台标志
                    return "02";
                case "05":
                    // 挂单 传挂单标志，只更新订单和桌台状态
                    return "04";
                default:
                    return "00";
            }
        }

        /// <summary>
        /// Ids of tables being synced right now, shared by the batch path and CheckTableSync; each
        /// id appears at most once.
        /// </summary>
        private static List<string> execTableIds = new List<string>();
        /// <summary>
        /// Guards the add and remove on execTableIds.
        /// </summary>
        private static object execTableLocker = new object();

        /// <summary>
        /// 直接调用，把表写入处理中
        /// </summary>
        /// <param name="tableId"></param>
        private static void SetTableSyncStart(string tableId)
        {
            // Adding an id that is already present has no effect, so the first SetTableSyncEnd
            // call clears the mark.
            lock (execTableLocker)
            {
                if (!execTableIds.Contains(tableId))
                {
                    execTableIds.Add(tableId);
                }
            }
        }

        /// <summary>
        /// Removing an absent id has no effect, which lets CheckTableSync call this twice.
        /// </summary>
        private static void SetTableSyncEnd(string tableId)
        {
            lock (execTableLocker)
            {
                if (execTableIds.Contains(tableId))
                {
                    execTableIds.Remove(tableId);
                }
            }
        }

        /// <summary>
        /// Reads the list without taking execTableLocker.
        /// </summary>
        private static bool CheckTableSyncing(string tableId)
        {
            return execTableIds.Contains(tableId);
        }

        //本机子业务类型（-1初始）
        private static string localSubBusiType = "-1";
    }
}
