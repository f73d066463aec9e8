/*
 * Serves a kitchen display's requests: it builds the order list, finds a single order, applies
 * dish-finished, completion-count, dish-count, cancel and order-complete changes, and loads goods,
 * goods types and table states. Orders come from two caches: finished-order records and table
 * details. The modifying flows mostly follow one path. They update the finished-order record,
 * rebuild a KDSOrder from it, correct the table fields, broadcast the state change and notify
 * sockets. Then, if the request names a table whose detail belongs to the same order, they update
 * that detail, push it back by zeroing updateTm, rebuild from its JSON and save the result back. A
 * static per-order lock serializes UpdateKDSDishFinishState, ChangeCompleteNum and
 * CancelKDSDishStatus for one order key.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.MealClusterService.Components.TransData;
using Fleck;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;

namespace CashRegisterAppMealService
{
    public partial class KdsBusiness
    {
        /// <summary>
        /// 每个订单对应一把锁，串行化同一订单的修改类流程；
        /// 查询类流程（QueryKDSOrderByNo）不加锁，保证纯读性能不受影响。
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> _orderLocks = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Picks the lock key from orderNo, falling back to thirdOrderNo. For example, ("1001",
        /// "T9") locks on "1001" and ("", "T9") locks on "T9". When both are empty, every such
        /// request shares the "__empty__" lock and runs one at a time. GetOrAdd hands concurrent
        /// callers the same stored object, so two threads on one key always contend for one
        /// monitor.
        /// </summary>
        private static object GetOrderLock(string orderNo, string thirdOrderNo)
        {
            string key = !string.IsNullOrEmpty(orderNo) ? orderNo : thirdOrderNo;
            if (string.IsNullOrEmpty(key)) key = "__empty__";
            return _orderLocks.GetOrAdd(key, _ => new object());
        }

        /// <summary>
        /// KDS系统查找订单信息
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public List<KDSOrder> GetKDSOrderList(KDSInfoReqData req)
        {
            // Builds the list in two passes: finished-order records first, then open tables. A
            // table order that matches an earlier entry replaces it, so each order appears once in
            // that case.
            List<KDSOrder> orderList = new List<KDSOrder>();
            // The goods IDs bound to the requesting device are passed into both order builders
            // below.
            string[] goodIds = GetGoodsIdsBySN(req.appSn);
            foreach (var finishOrder in KdsCacheData.GetFinishOrdersNeedShow())
            {
                try
                {
                    KDSOrder kOrder = GetKDSOrderByFinishOrder(finishOrder, goodIds);

                    // Starts the reference time at now. For a type "02" order with a later meal
                    // time, the reference moves into the future. The `<= DateTime.Now` test then
                    // fails, so the age check is skipped. For example, a meal time two hours ahead
                    // keeps the order even if crtTm is a day old.
                    DateTime orderCrtTime = DateTime.Now;
                    if (kOrder.orderType == "02" && !string.IsNullOrEmpty(kOrder.mealTm))
                    {
                        // An unparsable mealTm leaves orderMealTm at DateTime.MinValue, which is
                        // never later than now, so the reference stays at now.
                        DateTime.TryParse(kOrder.mealTm, out var orderMealTm);
                        if (orderMealTm > orderCrtTime)
                        {
                            orderCrtTime = orderMealTm;
                        }
                    }

                    if (orderCrtTime <= DateTime.Now && DateTime.TryParse(kOrder.crtTm, out orderCrtTime))
                    {
                        // Finished sales older than 720 minutes, 12 hours, are left off the screen
                        // when crtTm parses and no future meal time applies; an unparsable crtTm
                        // keeps the order.
                        if (DateTime.Now.Subtract(orderCrtTime).TotalMinutes > 720)
                        {
                            continue;
                        }
                    }


                    // Orders with channelType "12" are dropped before any other state is checked.
                    if (kOrder.channelType == "12")
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(kOrder.userMemo))
                    {
                        // Only an exact match of this memo text drops the order. Other memos, or
                        // an empty memo, keep it.
                        if (kOrder.userMemo.Equals("订单快速收银"))
                        {
                            continue;
                        }
                    }
                    // Cancelled orders survive only when the cancel type isn't "8" and isMealOrder
                    // is "1". Every other cancelled order is dropped.
                    if (kOrder.orderState == "00") // 订单取消
                    {
                        //订单取消的类型：1.点餐宝  8.客户退款
                        if (kOrder.orderCancelType == "8")
                        {
                            continue;
                        }
                        else
                        {
                            if (kOrder.isMealOrder != "1")
                            {
                                continue;
                            }
                        }
                    }
                    orderList.Add(kOrder);
                }
                catch (Exception ex)
                {
                    // A failure while building or checking one finished order is logged and skips
                    // only that order, so one bad record doesn't empty the whole list.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("【异常类型】：" + ex.GetType().Name);
                    sb.AppendLine("【异常信息】：" + ex.Message);
                    sb.AppendLine("【堆栈调用】：" + ex.StackTrace);
                    Log.Write(LogType.Error, "GetKDSOrderList_GetKDSOrderByFinishOrder", sb.ToString());
                    continue;
                }

            }

            #region 查询桌台信息中的点餐宝订单
            // Second pass: open tables contribute their own orders, which can replace the
            // finished-order entries gathered above.
            List<TableDetail> allTableDetail1 = MealCacheData.GetAllTableDetails();
            for (int k = 0; k < allTableDetail1.Count; k++)
            {
                try
                {
                    TableDetail item = allTableDetail1[k];
                    // Null or malformed detailJson, a missing statusInfo or a null orderlist
                    // throws here or just below. The catch at the end of this loop logs it and
                    // skips the table.
                    TableDetailModel tableInfo = JsonConvert.DeserializeObject<TableDetailModel>(item.detailJson);
                    // 只展示 seatStatus 为 03 或 04 的桌台订单
                    if (tableInfo.statusInfo.seatStatus != "03" && tableInfo.statusInfo.seatStatus != "04")
                        continue;
                    if (tableInfo.orderlist.Length == 0)
                        continue;// 没有有效订单，直接跳过
                    KDSOrder torder = GetKDSOrderByTorderList(tableInfo, goodIds);

                    // Table orders use a 1440-minute (24-hour) cut-off instead of 720. For
                    // example, a crtTm 30 hours old is skipped, while one 20 hours old is kept. An
                    // unparsable crtTm keeps the order.
                    DateTime orderCrtTime = DateTime.Now;
                    if (DateTime.TryParse(torder.crtTm, out orderCrtTime))
                    {
                        if (DateTime.Now.Subtract(orderCrtTime).TotalMinutes > 1440)
                        {
                            continue;
                        }
                    }
                    // Only table orders that produced at least one detail line are added to the
                    // list. The send-flag save below still runs for tables with no lines.
                    if (torder.detailList.Count > 0)
                    {
                        // Walks the list backwards, so RemoveAt(i) cannot shift an entry that is
                        // still unvisited. The break stops after the first replaced match. Entries
                        // match by orderNo, or by thirdOrderNo when the table order has one.
                        for (var i = orderList.Count - 1; i > -1; i--)
                        {
                            if (orderList[i].orderNo == torder.orderNo || (!string.IsNullOrEmpty(torder.thirdOrderNo) && orderList[i].thirdOrderNo == torder.thirdOrderNo))
                            {
                                // Only when a finished-order record exists is the earlier entry
                                // removed. Without one, the loop goes on, and torder is still
                                // added alongside whatever entry matched.
                                var tables = KdsCacheData.GetFinishOrderWithDetailByNo(torder.orderNo.ToString(), torder.thirdOrderNo);
                                if (tables != null)
                                {
                                    if (CheckVersion1())
                                    {
                                        // When CheckVersion1 passes, the finished-order states are
                                        // written into this table detail. The JSON is then re-read
                                        // from item so the rebuilt order shows those states.
                                        UpdateFinishStateToTableByOrder(tables, item);
                                    }
                                    tableInfo = JsonConvert.DeserializeObject<TableDetailModel>(item.detailJson);
                                    torder = GetKDSOrderByTorderList(tableInfo, goodIds);
                                    orderList.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                        orderList.Add(torder);
                    }

                    // 桌台模式下将 _orderSendFlag 记入 FinishOrder/FinishOrderDetail
                    if (torder._orderSendFlag)
                    {
                        // Passes true here. KdsChangeDishCount calls the same save with false.
                        SaveFinishOrderDetailForKDSOrder2(torder, true);
                    }

                }
                catch (Exception ex)
                {
                    // Same per-item logging as the first pass. Only this table is skipped.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("【异常类型】：" + ex.GetType().Name);
                    sb.AppendLine("【异常信息】：" + ex.Message);
                    sb.AppendLine("【堆栈调用】：" + ex.StackTrace);
                    Log.Write(LogType.Error, "GetKDSOrderList_GetKDSOrderByTorderList", sb.ToString());
                    continue;
                }
            }

            #endregion
            return orderList;
        }

        /// <summary>
        /// 桌台转台后的付呼方信息修正。
        /// 当请求携带的付呼方 ID 与订单上的不一致时，查其对应桌台的名称并纠正订单上的付呼方信息。
        /// </summary>
        private void CorrectTableInfoAfterTransfer(KDSOrder order, string reqTableEvmemexId)
        {
            // Nothing changes when the request has no table ID or the ID already equals the
            // order's.
            if (string.IsNullOrEmpty(reqTableEvmemexId) || reqTableEvmemexId == order.tableEvmemexId)
                return;
            string newTableName = null;
            // The name is looked up first in the cached table status list. The parsed table detail
            // is only a fallback.
            TableStatus matchedStatus = MealCacheData.GetAllTableStatus().FirstOrDefault(t => t.tableId == reqTableEvmemexId);
            if (matchedStatus != null && !string.IsNullOrEmpty(matchedStatus.tableNm))
            {
                newTableName = matchedStatus.tableNm;
            }
            else
            {
                // 兜底：从目标桌台 detailJson.tableNm 解析桌台名
                TableDetail tableDetail = MealCacheData.GetTableDetail(reqTableEvmemexId);
                if (tableDetail != null && !string.IsNullOrEmpty(tableDetail.detailJson))
                {
                    try
                    {
                        // Any parse failure is swallowed, which leaves newTableName null.
                        TableDetailModel detail = Newtonsoft.Json.JsonConvert.DeserializeObject<TableDetailModel>(tableDetail.detailJson);
                        if (detail != null && !string.IsNullOrEmpty(detail.tableNm))
                            newTableName = detail.tableNm;
                    }
                    catch
                    {
                    }
                }
            }
            // ID and name are replaced together, and only when a name was found. An unknown table
            // ID leaves the order untouched rather than half-updated.
            if (!string.IsNullOrEmpty(newTableName))
            {
                order.tableEvmemexId = reqTableEvmemexId;
                order.tableTermName = newTableName;
            }
        }

        /// <summary>
        /// KDS系统查询订单信息 
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public KDSOrder QueryKDSOrderByNo(KDSOrderReqData req)
        {
            // If neither cache matches, the caller gets this empty KDSOrder rather than null.
            KDSOrder orderInfo = new KDSOrder();
            string[] goodIds = GetGoodsIdsBySN(req.appSn);
            // The finished-order cache wins. Table details are scanned only when it returns null.
            FinishOrder finishOrder = KdsCacheData.GetFinishOrderWithDetailByNo(req.orderNo, req.thirdOrderNo);
            if (finishOrder != null)
            {
                return GetKDSOrderByFinishOrder(finishOrder, goodIds);
            }
            else
            {
                var allTableDetailList = MealCacheData.GetAllTableDetails();
                foreach (var item in allTableDetailList)
                {
                    // Deserialization errors are not caught here, so a malformed table detail
                    // fails the whole query.
                    TableDetailModel tableInfo = JsonConvert.DeserializeObject<TableDetailModel>(item.detailJson);
                    // Matches on orderNo or thirdOrderNo, each tested only when the request
                    // supplies it. The first matching table is used.
                    if ((!string.IsNullOrEmpty(req.orderNo) && req.orderNo.Equals(tableInfo.orderNo)) || (!string.IsNullOrEmpty(req.thirdOrderNo) && req.thirdOrderNo.Equals(tableInfo.thirdOrderNo)))
                    {
                        orderInfo = GetKDSOrderByTorderList(tableInfo, goodIds);
                        break;
                    }
                }
            }
            return orderInfo;
        }
        /// <summary>
        /// 菜品制作完成
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public KDSOrder UpdateKDSDishFinishState(KDSDishFinishReqData req)
        {
            // 【修改类流程加订单锁】串行化同一订单的「读 KDS 缓存 → 覆盖写」，杜绝并发读写覆盖导致印花重复或丢失
            lock (GetOrderLock(req.orderNo, req.thirdOrderNo))
            {
                // resultPrintData holds the scene-type print output. kdsPrintJson holds the
                // state-change print output. Every return path lets a non-empty resultPrintData
                // replace kdsPrintJson.
                string resultPrintData = string.Empty;//本次印花打印的json
                KDSOrder kOrder = new KDSOrder();
                string kdsPrintJson = "";
                string[] goodIds = GetGoodsIdsBySN(req.appSn);

                // Copies each operated dish with its print flag. detailNo becomes a string here
                // for the print detail list.
                List<KDSOrderPrintOperateDetailNo> goodsDetails = new List<KDSOrderPrintOperateDetailNo>();
                if (req.dishOperateList != null && req.dishOperateList.Count > 0)
                {
                    foreach (DishOperateData dishItem in req.dishOperateList)
                    {
                        goodsDetails.Add(new KDSOrderPrintOperateDetailNo
                        {
                            detailNo = dishItem.detailNo.ToString(),
                            thirdDetailNo = dishItem.thirdDetailNo,
                            canPrint = dishItem.canPrint

                        });
                    }
                }

                var tablesTmp = KdsCacheData.GetFinishOrderWithDetailByNo(req.orderNo, req.thirdOrderNo);
                if (tablesTmp != null)//扫码订单使用快餐模式处理
                {
                    // kOrderTtmp is built before the two updates. kOrder is rebuilt from tablesTmp
                    // afterwards, so the returned order carries the new states.
                    var kOrderTtmp = GetKDSOrderByFinishOrder(tablesTmp, goodIds);
                    UpdateFinishStateToFinishOrder(kOrderTtmp, tablesTmp, goodIds, req);//产生的印花数据处理
                    UpdateFinishStateToFinishOrder2(kOrderTtmp, tablesTmp, goodIds, req);//kds模式修改订单状态


                    kOrder = GetKDSOrderByFinishOrder(tablesTmp, goodIds);

                    // 用请求携带的转台后付呼方 ID 纠正订单上的桌台信息
                    CorrectTableInfoAfterTransfer(kOrder, req.tableEvmemexId);

                    // Runs only on the finished-order path. Requests with no finished-order record
                    // reach the table path with kdsPrintJson still empty.
                    kdsPrintJson = KDSOrderStateChange(req.appSn, kOrder, req.printType, req.canPrint, goodsDetails, req.operateSceneType);

                    KDSNotifyBySockets(GetIpAddressBySN(req.appSn));
                }

                // With no table ID, the method stops after the finished-order path. If that path
                // didn't run, it returns an empty order with only print JSON.
                if (string.IsNullOrEmpty(req.tableEvmemexId))
                {
                    resultPrintData = KDSOrderOperateSceneTypePrint(req, kOrder);
                    if (!string.IsNullOrEmpty(resultPrintData))
                    {
                        kdsPrintJson = resultPrintData;
                    }
                    kOrder.printJson = kdsPrintJson;
                    return kOrder;
                }
                // The next three exits cover these cases: table not cached, detailJson naming a
                // different thirdOrderNo, or empty detailJson. Each returns the finished-order
                // result with its print JSON. A detail without a thirdOrderNo key goes on to the
                // table update.
                TableDetail item = MealCacheData.GetTableDetail(req.tableEvmemexId);
                if (item == null)
                {
                    resultPrintData = KDSOrderOperateSceneTypePrint(req, kOrder);
                    if (!string.IsNullOrEmpty(resultPrintData))
                    {
                        kdsPrintJson = resultPrintData;
                    }
                    kOrder.printJson = kdsPrintJson;
                    return kOrder;
                }
                if (!string.IsNullOrEmpty(item.detailJson))
                {
                    // JObject.Parse throws on invalid JSON. The lock statement still releases the
                    // order lock as the exception leaves.
                    JToken jdetail = JObject.Parse(item.detailJson);
                    if (jdetail != null && jdetail["thirdOrderNo"] != null && jdetail["thirdOrderNo"].ToString() != req.thirdOrderNo)
                    {
                        //如果不是快餐模式的订单，也不是已开台模式的订单则直接返回
                        resultPrintData = KDSOrderOperateSceneTypePrint(req, kOrder);
                        if (!string.IsNullOrEmpty(resultPrintData))
                        {
                            kdsPrintJson = resultPrintData;
                        }
                        kOrder.printJson = kdsPrintJson;
                        return kOrder;
                    }
                }
                else //如果不是快餐模式的订单，也不是已开台模式的订单则直接返回
                {
                    resultPrintData = KDSOrderOperateSceneTypePrint(req, kOrder);
                    if (!string.IsNullOrEmpty(resultPrintData))
                    {
                        kdsPrintJson = resultPrintData;
                    }
                    kOrder.printJson = kdsPrintJson;
                    return kOrder;
                }

                //快餐或已开台
                TableDetail table = UpdateFinishStateToTable(req);

                TableDetailModel result = null;

                if (table != null)
                {
                    table.updateTm = 0;//更新版本号，强制修改缓存
                    MealCacheData.SetTableDetail(table);
                }
                else
                {
                    table = item;
                }
                // The returned order is rebuilt from the table JSON. This replaces the
                // finished-order version built above.
                result = JsonConvert.DeserializeObject<TableDetailModel>(table.detailJson);
                kOrder = GetKDSOrderByTorderList(result, goodIds);

                //有桌台修改需要重复保存，
                //因为下一次刷新时如果修改会有问题，外部业务桌台改了，但是KDS出餐未改
                SaveFinishOrderDetailForKDSOrder(kOrder);
                // The finish-order record passed here is created from the rebuilt table order, not
                // read from the cache.
                UpdateFinishStateToFinishOrder2(kOrder, CreateFinishOrderForData2(kOrder), goodIds, req);
                // kdsPrintJson2 is used only if both earlier print sources are empty.
                string kdsPrintJson2 = KDSOrderStateChange(req.appSn, kOrder, req.printType, req.canPrint, goodsDetails, req.operateSceneType);



                // Print priority: scene print output, then the finished-order state-change JSON,
                // then kdsPrintJson2. For example, finished-order JSON "A", an empty scene print
                // and table JSON "B" return "A".
                resultPrintData = KDSOrderOperateSceneTypePrint(req, kOrder);
                if (!string.IsNullOrEmpty(resultPrintData))
                {
                    kdsPrintJson = resultPrintData;
                }
                KDSNotifyBySockets(GetIpAddressBySN(req.appSn));
                if (string.IsNullOrEmpty(kdsPrintJson))
                {
                    kdsPrintJson = kdsPrintJson2;
                }
                kOrder.printJson = kdsPrintJson;
                return kOrder;
            }
        }


        /// <summary>
        /// Returns an empty string unless three things hold: a kitchenPrint_ setting exists for the
        /// device, its _deviceType is "3", and printData is given.
        /// </summary>
        private static string KdsPrint(string appSN,KDSOrder result,KitChenGoodsComplatePrintData printData)//商品制作完成
        { 
            string kdsPrintJson = "";
            string ksps = CommCacheData.getItem("kitchenPrint_" + appSN);

            if (string.IsNullOrEmpty(ksps))
            {
                return kdsPrintJson;
            }
            KdsPrintSettingDto aa = JsonConvert.DeserializeObject<KdsPrintSettingDto>(ksps);
            if (aa._deviceType != "3")
            {
                return kdsPrintJson;
            }
            if (printData == null)
            {
                return kdsPrintJson;
            }
            HtmlEventBound bo = new HtmlEventBound();
            // Only the first job is returned, and it is addressed to the requesting device alone
            // through appSnList.
            List<CloudPrintJob> cloudPrintJobs = bo.getDishComplatePrint("kds打印机", "3", 1, aa._paperWidth, JsonConvert.SerializeObject(printData));
            if (cloudPrintJobs != null && cloudPrintJobs.Any())
            {
                cloudPrintJobs[0].appSnList = new List<string>() { appSN };
                kdsPrintJson = JsonConvert.SerializeObject(cloudPrintJobs.FirstOrDefault());
            }

            return kdsPrintJson;
        }

        /// <summary>
        /// 完成订单制作
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public KDSOrder CompleteKDSOrder(KDSOrderReqData req)
        {
            // Takes no order lock and touches only the finished-order record. With no such record,
            // it returns an empty order without broadcasting.
            KDSOrder kOrder = new KDSOrder();
            // Uses an empty goods-ID array instead of the device's bound goods.
            string[] goodIds = new string[0];
            var finishOrder = KdsCacheData.GetFinishOrderWithDetailByNo(req.orderNo, req.thirdOrderNo);
            if (finishOrder != null)
            {
                var kOrderTtmp = GetKDSOrderByFinishOrder(finishOrder, goodIds);
                UpdateFinishStateToFinishOrderEx(kOrderTtmp, finishOrder, goodIds, req);

                kOrder = GetKDSOrderByFinishOrder(finishOrder, goodIds);
                // Broadcasts with empty print type, print flag, dish list and scene, so no print
                // JSON is kept.
                KDSOrderStateChange(req.appSn, kOrder, "", "", null, "");
                KDSNotifyBySockets(GetIpAddressBySN(req.appSn));
            }
            return kOrder;
        }


        /// <summary>
        /// 菜品改变计数
        /// </summary>
        /// 
        /// <param name="req"></param>
        /// <returns></returns>
        public KDSOrder ChangeCompleteNum(KDSCompleteNumReqData req)
        {
            // Same two-stage path as UpdateKDSDishFinishState, under the same order lock, but with
            // no print JSON in the result.
            lock (GetOrderLock(req.orderNo, req.thirdOrderNo))
            {
            KDSOrder kOrder = new KDSOrder();
            string[] goodIds = GetGoodsIdsBySN(req.appSn);
            var goodsDetails = new List<KDSOrderPrintOperateDetailNo>();
            var finishOrder = KdsCacheData.GetFinishOrderWithDetailByNo(req.orderNo, req.thirdOrderNo);
            if (finishOrder != null)
            {
                var kOrderTtmp = GetKDSOrderByFinishOrder(finishOrder, goodIds);
                // Both counters are updated on the cached record before kOrder is rebuilt from it.
                // kOrderTtmp only supplies the pre-change view.
                ChangeCompleteNumToFinishOrder(kOrderTtmp, finishOrder, goodIds, req);//kds模式修改订单状态
                ChangeCompleteNumToFinishOrder2(kOrderTtmp, finishOrder, goodIds, req);//kds模式修改订单状态


                kOrder = GetKDSOrderByFinishOrder(finishOrder, goodIds);

                // 用请求携带的转台后付呼方 ID 纠正订单上的桌台信息
                CorrectTableInfoAfterTransfer(kOrder, req.tableEvmemexId);

                KDSOrderStateChange(req.appSn, kOrder, "", "", null, "");

                KDSNotifyBySockets(GetIpAddressBySN(req.appSn));
            }

            // Each early return below gives back the finished-order result, or an empty order if
            // no record existed.
            if (string.IsNullOrEmpty(req.tableEvmemexId))
            {
                return kOrder;
            }
            TableDetail item = MealCacheData.GetTableDetail(req.tableEvmemexId);
            if (item == null)
            {
                return kOrder;
            }
            if (!string.IsNullOrEmpty(item.detailJson))
            {
                JToken jdetail = JObject.Parse(item.detailJson);
                if (jdetail != null && jdetail["thirdOrderNo"] != null && jdetail["thirdOrderNo"].ToString() != req.thirdOrderNo)
                {
                    return kOrder;
                }
            }
            else
            {
                //如果不是快餐模式的订单，也不是已开台模式的订单则直接返回
                return kOrder;
            }

            ChangeCompleteNumToTable(req, item);

            // Pushes the changed detail back unconditionally. CancelKDSDishStatus does this only
            // when CheckVersion1 passes.
            item.updateTm = 0;//更新版本号，强制修改缓存
            MealCacheData.SetTableDetail(item);
            var result = JsonConvert.DeserializeObject<TableDetailModel>(item.detailJson);


            kOrder = GetKDSOrderByTorderList(result, goodIds);

            //有桌台修改需要重复保存，
            //因为下一次刷新时如果修改会有问题，外部业务桌台改了，但是KDS出餐未改
            SaveFinishOrderDetailForKDSOrder(kOrder);
            // As on the dish-finished path, the record updated here is created from the rebuilt
            // table order.
            ChangeCompleteNumToFinishOrder2(kOrder, CreateFinishOrderForData2(kOrder), goodIds, req);

            KDSOrderStateChange(req.appSn, kOrder, "", "", null, "");
            KDSNotifyBySockets(GetIpAddressBySN(req.appSn));
            return kOrder;
            }
        }

        /// <summary>
        /// 菜品改变计数
        /// </summary>
        /// 
        /// <param name="req"></param>
        /// <returns></returns>
        public KDSOrder KdsChangeDishCount(KDSChangeDishCountReqData req)
        {
            // Works only on table details and takes no order lock. Without a matching table it
            // returns an empty order and makes no change.
            KDSOrder kOrder = new KDSOrder();
            // Uses an empty goods-ID array, as CompleteKDSOrder does.
            string[] goodIds = new string[0];
            if (string.IsNullOrEmpty(req.tableEvmemexId))
            {
                return kOrder;
            }
            TableDetail item = MealCacheData.GetTableDetail(req.tableEvmemexId);
            if (item == null)
            {
                return kOrder;
            }
            if (!string.IsNullOrEmpty(item.detailJson))
            {
                JToken jdetail = JObject.Parse(item.detailJson);
                if (jdetail != null && jdetail["thirdOrderNo"] != null && jdetail["thirdOrderNo"].ToString() != req.thirdOrderNo)
                {
                    return kOrder;
                }
            }
            else
            {
                //如果不是快餐模式的订单，也不是已开台模式的订单则直接返回
                return kOrder;
            }

            KDSChangeDishCountToTable(req, item);

            item.updateTm = 0;//更新版本号，强制修改缓存
            MealCacheData.SetTableDetail(item);
            var result = JsonConvert.DeserializeObject<TableDetailModel>(item.detailJson);


            kOrder = GetKDSOrderByTorderList(result, goodIds);

            //有桌台修改需要重复保存，
            //因为下一次刷新时如果修改会有问题，外部业务桌台改了，但是KDS出餐未改
            SaveFinishOrderDetailForKDSOrder(kOrder);
            // Saves with false here, unlike the true passed from GetKDSOrderList for send-flagged
            // table orders.
            SaveFinishOrderDetailForKDSOrder2(kOrder, false);

            KDSOrderStateChange(req.appSn, kOrder, "", "", null, "");
            KDSNotifyBySockets(GetIpAddressBySN(req.appSn));
            return kOrder;
        }


        /// <summary>
        /// 菜品退菜
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public KDSOrder CancelKDSDishStatus(CancelKDSDishReqData req)
        {
            // Cancels under the order lock. It broadcasts state changes but doesn't call
            // KDSNotifyBySockets.
            lock (GetOrderLock(req.orderNo, req.thirdOrderNo))
            {
            KDSOrder kOrder = new KDSOrder();
            string[] goodIds = GetGoodsIdsBySN(req.appSn);

            var finishOrder = KdsCacheData.GetFinishOrderWithDetailByNo(req.orderNo, req.thirdOrderNo);
            if (finishOrder != null)
            {
                var kOrderTtmp = GetKDSOrderByFinishOrder(finishOrder, goodIds);

                CancelKDSDishStatusToFinishOrder(kOrderTtmp, finishOrder, goodIds, req);
                // Both cancel updates run on the cached record before kOrder is rebuilt from it.
                CancelKDSDishStatusToFinishOrder2(kOrderTtmp, finishOrder, goodIds, req);

                kOrder = GetKDSOrderByFinishOrder(finishOrder, goodIds);

                // 用请求携带的转台后付呼方 ID 纠正订单上的桌台信息
                CorrectTableInfoAfterTransfer(kOrder, req.tableEvmemexId);

                KDSOrderStateChange(req.appSn, kOrder, "", "", null, "");
            }

            if (string.IsNullOrEmpty(req.tableEvmemexId))
            {
                return kOrder;
            }
            TableDetail item = MealCacheData.GetTableDetail(req.tableEvmemexId);
            if (item == null)
            {
                return kOrder;
            }
            if (!string.IsNullOrEmpty(item.detailJson))
            {
                JToken jdetail = JObject.Parse(item.detailJson);
                if (jdetail != null && jdetail["thirdOrderNo"] != null && jdetail["thirdOrderNo"].ToString() != req.thirdOrderNo)
                {
                    return kOrder;
                }
            }
            else
            {
                //如果不是快餐模式的订单，也不是已开台模式的订单则直接返回
                return kOrder;
            }

            CancelKDSDishStatusToTable(req, item);
            // When CheckVersion1 fails, the changed item is not pushed back with SetTableDetail.
            // The order below is still rebuilt from item.detailJson.
            if (CheckVersion1())
            {
                item.updateTm = 0;//更新版本号，强制修改缓存
                MealCacheData.SetTableDetail(item);
            }
            var result = JsonConvert.DeserializeObject<TableDetailModel>(item.detailJson);


            kOrder = GetKDSOrderByTorderList(result, goodIds);

            //有桌台修改需要重复保存，
            //因为下一次刷新时如果修改会有问题，外部业务桌台改了，但是KDS出餐未改
            SaveFinishOrderDetailForKDSOrder(kOrder);
            CancelKDSDishStatusToFinishOrder2(kOrder, CreateFinishOrderForData2(kOrder), goodIds, req);

            KDSOrderStateChange(req.appSn, kOrder, "", "", null, "");

            return kOrder;
            }
        }


        /// <summary>
        /// 加载绑定商品
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public List<KDSKitchenOrder> LoadBindProducts(KDSInfoReqData req)
        {
            // Each goods row stores its JSON in column "v". Bound goods are taken from there in
            // row order.
            List<KDSKitchenOrder> bindGood = new List<KDSKitchenOrder>();
            var dt = CommCacheData.GetAllGoods();
            string[] goodIds = GetGoodsIdsBySN(req.appSn);
            // A null goods table yields an empty list rather than an error.
            if (dt == null)
            {
                return bindGood;
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string json = dt.Rows[i]["v"].ToString();
                JObject jj = JObject.Parse(json);
                string goodId = jj["goodsId"].ToString();
                // An empty goods-ID array means the device has no binding, and every goods row is
                // offered. For example, IDs ["5"] keep goodsId "5" and skip "7".
                if (goodIds.Length == 0 || goodIds.Contains(goodId))
                {
                    // Rows whose isFormulaGoods is neither empty nor "0" are left out, even when
                    // bound.
                    if (jj["isFormulaGoods"].ToString() != "" && jj["isFormulaGoods"].ToString() != "0")
                        continue;
                    KDSKitchenOrder item = new KDSKitchenOrder();
                    item.goodsId = Convert.ToInt64(goodId);
                    item.goodsName = jj["goodsName"].ToString();
                    item.json = json;

                    bindGood.Add(item);
                    continue;
                }
            }
            return bindGood;
        }

        /// <summary>
        /// 加载商品类型分类
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public List<KDSGoodsType> LoadProductTypeList(KDSInfoReqData req)
        {
            List<KDSGoodsType> goodsTypeList = new List<KDSGoodsType>();
            string goodTypeJson = CommCacheData.getItem("goodtypes");
            if (string.IsNullOrEmpty(goodTypeJson))
            {
                return goodsTypeList;
            }
            goodsTypeList = JsonConvert.DeserializeObject<List<KDSGoodsType>>(goodTypeJson);
            // Keeps only types with pid 0, tState "01" and actonCode "00" or "01".
            goodsTypeList = goodsTypeList.Where(e => e.pid == 0 && e.tState == "01" && (e.actonCode == "00" || e.actonCode == "01")).ToList();
            for (int i = 0; i < goodsTypeList.Count; i++)
            {
                goodsTypeList[i].hasProduct = true;
                // An empty reserve1 sorts as -1. A non-numeric value makes long.Parse throw and
                // fails the whole load.
                goodsTypeList[i].sort = string.IsNullOrEmpty(goodsTypeList[i].reserve1) ? -1 : long.Parse(goodsTypeList[i].reserve1);
            }
            return goodsTypeList;
        }

        /// <summary>
        /// 加载商品列表
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public List<KdsGoodsInfo> LoadProductList(KDSInfoReqData req)
        {
            // Passes true through to the KDS goods cache.
            return KdsCacheData.GetAllKdsGoods(true);
        }

        /// <summary>
        /// 加载点餐宝桌台
        /// </summary>
        /// <returns></returns>
        public List<TableTermState> LoadTableTermStateList()
        {
            // Starts from the default table terms and fills in live state only for terms that have
            // a cached table detail. Unmatched terms keep their defaults.
            List<TableTermState> tableTermStateList = GetDefalutTableTerms();
            List<TableDetail> allTableDetail1 = MealCacheData.GetAllTableDetails();

            for (int i = 0; i < tableTermStateList.Count; i++)
            {
                var tts = tableTermStateList[i];
                // Terms are matched to table details by termId equal to tableId. The first match
                // is used.
                var tableDetail1 = allTableDetail1.Find(e => e.tableId == tts.termId);
                if (tableDetail1 != null)
                {
                    var model = JsonConvert.DeserializeObject<TableDetailModel>(tableDetail1.detailJson);
                    tts.orderNo = Convert.ToInt64(model.orderNo);
                    // A missing thirdOrderNo becomes "" and an empty guest count becomes "0", so
                    // those fields are never null or empty for matched tables.
                    tts.thirdOrderNo = string.IsNullOrEmpty(model.thirdOrderNo) ? "" : model.thirdOrderNo;
                    tts.openTm = model.statusInfo.openTmEx;
                    tts.tableState = GetTableState(model.statusInfo.seatStatus);
                    tts.curSeatNum = string.IsNullOrEmpty(model.statusInfo.guestsCount) ? "0" : model.statusInfo.guestsCount;
                }
            }
            return tableTermStateList;
        }
    }
}
