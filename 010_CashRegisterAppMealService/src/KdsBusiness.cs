/*
 * Serves kitchen display (KDS) requests by building KDSOrder views from two cached sources:
 * finish-order records in KdsCacheData and per-table order JSON in MealCacheData. Read paths merge
 * the two sources, and a table-derived order replaces a finish-order entry with the same number.
 * The update handlers first change the finish-order record if one exists. Then, when a table id is
 * given and the table JSON's thirdOrderNo matches, they update that JSON, mark it for sync,
 * rebuild the order from it, persist finish details and announce the state change. The class also
 * lists the goods and goods types bound to a station and plays queued voice announcements for
 * pickup codes.
 */
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.HtmlEventBound.Components;
using Fleck;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel.Web;
using System.Windows.Forms;

namespace CashRegisterAppMealService
{
    public partial class KdsBusiness
    {
        private static WebSocketServer _wsServer;
        private static string _wsAddress;
        /// <summary>
        /// kds 接单
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public List<KDSOrder> GetKDSOrderList(KDSInfoReqData req)
        {
            // Collects finish-order views first; table-derived orders are appended later and may
            // replace a matching finish-order entry.
            List<KDSOrder> kdsOrderList = new List<KDSOrder>();

            //查询订单物料
            string[] bindArr = GetGoodsIdsBySN(req.appSn);

            // Every finish order is converted with the station's bound goods ids (bindArr), looked
            // up from the request's appSn.
            List<FinishOrder> finishOrderList = KdsCacheData.GetFinishOrdersNeedShow();
            for (int i = 0; i < finishOrderList.Count; i++)
            {
                KDSOrder kdsOrder = GetKDSOrderByFinishOrder(finishOrderList[i], bindArr);

                // Orders whose crtTm parses and is more than 720 minutes old are skipped. For
                // example, an order created 13 hours ago gives 780 > 720 and is dropped. An
                // unparsable crtTm keeps the order.
                DateTime dtCrt = DateTime.Now;
                if (DateTime.TryParse(kdsOrder.crtTm, out dtCrt))
                {
                    if (DateTime.Now.Subtract(dtCrt).TotalMinutes > 60*12)
                    {
                        continue;
                    }
                }


                if (kdsOrder.channelType !="12") //是自己小程序订单的自动接单生成的订单
                {
                    // Besides excluding channelType "12", orders whose userMemo is exactly
                    // "订单快速收银" are left out; a null or empty memo keeps the order.
                    if (string.IsNullOrEmpty(kdsOrder.userMemo) || !kdsOrder.userMemo.Equals("订单快速收银"))
                    {
                        kdsOrderList.Add(kdsOrder);
                    }
                }
            }

            //桌位
            List<TableDetail> tableDetailModels = MealCacheData.GetAllTableDetails();
            // Each cached table's detailJson is deserialized on every call; a table whose JSON
            // fails to parse will throw out of the whole list request.
            for (int i = 0; i < tableDetailModels.Count; i++)
            {
                TableDetail tableDetailModel = tableDetailModels[i];
                CashRegisterApp.MealClusterService.Components.TransData.TableDetailModel tableDetailj = JsonConvert.DeserializeObject<CashRegisterApp.MealClusterService.Components.TransData.TableDetailModel>(tableDetailModel.detailJson);
                // Only tables in seat status "03" or "04" that hold at least one order line
                // contribute a KDS order.
                if (tableDetailj.statusInfo.seatStatus != "03" && tableDetailj.statusInfo.seatStatus != "04")
                {
                    continue;
                }
                if (tableDetailj.orderlist.Length == 0)
                {
                    continue;
                }
                KDSOrder kdsOrder = GetKDSOrderByTorderList(tableDetailj, bindArr);
                // A table order joins the list only when conversion produced detail lines; the
                // send-flag save further down runs regardless.
                if (kdsOrder.detailList.Count > 0)
                {
                    // The loop runs backwards so RemoveAt(j) does not shift unvisited entries, and
                    // it stops at the first match.
                    for (int j = kdsOrderList.Count - 1; j > -1; j--)
                    {
                        // A match on either number is enough. The thirdOrderNo test counts only
                        // when the table order carries a non-empty thirdOrderNo.
                        if (kdsOrderList[j].orderNo == kdsOrder.orderNo || (!string.IsNullOrEmpty(kdsOrder.thirdOrderNo) && kdsOrderList[j].thirdOrderNo == kdsOrder.thirdOrderNo))
                        {
                            // When a finish record exists, its finish state is written into the
                            // table JSON first. The table is then re-read and the order rebuilt,
                            // so the replacing entry carries the kitchen progress. Without a
                            // finish record the matched entry is kept and the table order is still
                            // appended.
                            FinishOrder finish = KdsCacheData.GetFinishOrderWithDetailByNo(kdsOrder.orderNo.ToString(), kdsOrder.thirdOrderNo);
                            if (finish != null)
                            {
                                UpdateFinishStateToTableByOrder(finish, tableDetailModel);
                                tableDetailj = JsonConvert.DeserializeObject<CashRegisterApp.MealClusterService.Components.TransData.TableDetailModel>(tableDetailModel.detailJson);
                                kdsOrder = GetKDSOrderByTorderList(tableDetailj, bindArr);

                                kdsOrderList.RemoveAt(j);
                                break;
                            }

                        }//end if
                    }//end for
                    kdsOrderList.Add(kdsOrder);
                }



                // Orders flagged _orderSendFlag get their details saved as finish-order data on
                // every list request.
                if (kdsOrder._orderSendFlag)
                {
                    SaveFinishOrderDetailForKDSOrder2(kdsOrder);

                }

            }
            //end for


            return kdsOrderList;
        }

        public KDSOrder QueryKDSOrderByNo(KDSOrderReqData req)
        {
            // Returns an empty KDSOrder when neither source has the order.
            KDSOrder kdsOrder = new KDSOrder();
            //查询订单物料

            string[] bindArr = GetGoodsIdsBySN(req.appSn);

            // A finish-order record takes priority over table data; the tables are only searched
            // when no record matches either number.
            FinishOrder finishOrder = KdsCacheData.GetFinishOrderWithDetailByNo(req.orderNo, req.thirdOrderNo);
            if (finishOrder != null)
            {
                kdsOrder = GetKDSOrderByFinishOrder(finishOrder, bindArr);
                return kdsOrder;
            }

            List<TableDetail> tableDetailModels = MealCacheData.GetAllTableDetails();
            for (int i = 0; i < tableDetailModels.Count; i++)
            {
                TableDetail tableDetailModel = tableDetailModels[i];

                CashRegisterApp.MealClusterService.Components.TransData.TableDetailModel tableDetailj = JsonConvert.DeserializeObject<CashRegisterApp.MealClusterService.Components.TransData.TableDetailModel>(tableDetailModel.detailJson);
                // Either number may match, and empty request numbers are ignored. The first
                // matching table wins.
                if ((!string.IsNullOrEmpty(req.orderNo) && req.orderNo.Equals(tableDetailj.orderNo)) || (!string.IsNullOrEmpty(req.thirdOrderNo) && req.thirdOrderNo.Equals(tableDetailj.thirdOrderNo)))
                {
                    kdsOrder = GetKDSOrderByTorderList(tableDetailj, bindArr);
                    break;
                }//end if

            }
            //end for

            return kdsOrder;
        }

        /// <summary>
        /// 配菜
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public KDSOrder UpdateKDSDishFinishState(KDSDishFinishReqData req)
        {
            // Stays empty if neither the finish-order branch nor the table branch applies.
            KDSOrder kdsOrder = new KDSOrder();

            //查询订单物料
            string[] bindArr = GetGoodsIdsBySN(req.appSn);

            FinishOrder finishOrder = KdsCacheData.GetFinishOrderWithDetailByNo(req.orderNo, req.thirdOrderNo);
            if (finishOrder != null)
            {
                // kdsOrder2 is the view before the change; both update helpers receive it
                // alongside the live finishOrder, and the view is rebuilt afterwards to reflect
                // their writes.
                KDSOrder kdsOrder2 = GetKDSOrderByFinishOrder(finishOrder, bindArr);

                UpdateFinishStateToFinishOrder(kdsOrder2, finishOrder, bindArr, req);

                UpdateFinishStateToFinishOrder2(kdsOrder2, finishOrder, bindArr, req);

                kdsOrder = GetKDSOrderByFinishOrder(finishOrder, bindArr);

                KDSOrderStateChange(req.appSn, kdsOrder);

                //是否要调用socket通知服务器
                KDSNotifyBySockets(GetIpAddressBySN(req.appSn));
            }





            // The table branch runs even after the finish-order branch succeeded; without a table
            // id the finish-order result, possibly empty, is returned.
            if (string.IsNullOrEmpty(req.tableEvmemexId))
            {
                return kdsOrder;
            }


            TableDetail tableDetailModel = MealCacheData.GetTableDetail(req.tableEvmemexId);
            if (tableDetailModel == null)
            {
                return kdsOrder;
            }


            // The table is changed only if its JSON carries the same thirdOrderNo as the request.
            // Missing or different values return early. An empty detailJson skips this guard and
            // the update proceeds.
            if (!string.IsNullOrEmpty(tableDetailModel.detailJson))
            {
                JToken jtoken = JObject.Parse(tableDetailModel.detailJson);
                if (jtoken == null || jtoken["thirdOrderNo"] == null || jtoken["thirdOrderNo"].ToString() != req.thirdOrderNo)
                {
                    return kdsOrder;
                }

            }


            UpdateFinishStateToTable(req, tableDetailModel);


            tableDetailModel.updateTm = 0;//强制同步
            MealCacheData.SetTableDetail(tableDetailModel);

            // Re-read after UpdateFinishStateToTable because the update rewrites detailJson; the
            // rebuilt order replaces any finish-order result.
            CashRegisterApp.MealClusterService.Components.TransData.TableDetailModel tableDetailj = JsonConvert.DeserializeObject<CashRegisterApp.MealClusterService.Components.TransData.TableDetailModel>(tableDetailModel.detailJson);
            kdsOrder = GetKDSOrderByTorderList(tableDetailj, bindArr);
            SaveFinishOrderDetailForKDSOrder(kdsOrder);

            // A finish-order record is created from the rebuilt table order so that the second
            // update also lands in finish-order storage.
            UpdateFinishStateToFinishOrder2(kdsOrder, CreateFinishOrderForData2(kdsOrder), bindArr, req);

            KDSOrderStateChange(req.appSn, kdsOrder);

            //是否要调用socket通知服务器
            KDSNotifyBySockets(GetIpAddressBySN(req.appSn));


            return kdsOrder;
        }

        /// <summary>
        /// 完成订单
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public KDSOrder CompleteKDSOrder(KDSOrderReqData req)
        {
            // Handles finish-order records only; there is no table branch, so table-only orders
            // return an empty KDSOrder.
            KDSOrder kdsOrder = new KDSOrder();
            //查询订单物料
            string[] bindArr = new string[] { };
            FinishOrder finishOrder = KdsCacheData.GetFinishOrderWithDetailByNo(req.orderNo, req.thirdOrderNo);
            if (finishOrder != null)
            {
                KDSOrder kdsOrder2 = GetKDSOrderByFinishOrder(finishOrder, bindArr);

                UpdateFinishStateToFinishOrderEx(kdsOrder2, finishOrder, bindArr, req);

                kdsOrder = GetKDSOrderByFinishOrder(finishOrder, bindArr);
                KDSOrderStateChange(req.appSn, kdsOrder);

                //是否要调用socket通知服务器
                KDSNotifyBySockets(GetIpAddressBySN(req.appSn));
            }

            return kdsOrder;
        }

        /// <summary>
        /// 改变完成份数
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public KDSOrder ChangeCompleteNum(KDSCompleteNumReqData req)
        {
            KDSOrder kdsOrder = new KDSOrder();

            //查询订单物料
            string[] bindArr = GetGoodsIdsBySN(req.appSn);

            FinishOrder finishOrder = KdsCacheData.GetFinishOrderWithDetailByNo(req.orderNo, req.thirdOrderNo);
            // Same two-step pattern as the dish-finish path: snapshot, two writes against the live
            // record, rebuild, then notify.
            if (finishOrder != null)
            {
                KDSOrder kdsOrder2 = GetKDSOrderByFinishOrder(finishOrder, bindArr);

                ChangeCompleteNumToFinishOrder(kdsOrder2, finishOrder, bindArr, req);

                ChangeCompleteNumToFinishOrder2(kdsOrder2, finishOrder, bindArr, req);

                kdsOrder = GetKDSOrderByFinishOrder(finishOrder, bindArr);
                KDSOrderStateChange(req.appSn, kdsOrder);

                //是否要调用socket通知服务器
                KDSNotifyBySockets(GetIpAddressBySN(req.appSn));
            }



            // The table branch needs tableEvmemexId and a matching thirdOrderNo, as in
            // UpdateKDSDishFinishState.
            if (string.IsNullOrEmpty(req.tableEvmemexId))
            {
                return kdsOrder;
            }

            TableDetail tableDetailModel = MealCacheData.GetTableDetail(req.tableEvmemexId);
            if (tableDetailModel == null)
            {
                return kdsOrder;
            }


            if (!string.IsNullOrEmpty(tableDetailModel.detailJson))
            {
                JToken jtoken = JObject.Parse(tableDetailModel.detailJson);
                if (jtoken == null || jtoken["thirdOrderNo"] == null || jtoken["thirdOrderNo"].ToString() != req.thirdOrderNo)
                {
                    return kdsOrder;
                }

            }


            ChangeCompleteNumToTable(req, tableDetailModel);


            tableDetailModel.updateTm = 0;//强制同步
            MealCacheData.SetTableDetail(tableDetailModel);

            CashRegisterApp.MealClusterService.Components.TransData.TableDetailModel tableDetailj = JsonConvert.DeserializeObject<CashRegisterApp.MealClusterService.Components.TransData.TableDetailModel>(tableDetailModel.detailJson);
            kdsOrder = GetKDSOrderByTorderList(tableDetailj, bindArr);
            SaveFinishOrderDetailForKDSOrder(kdsOrder);

            // The new count is also applied to a finish-order record built from the rebuilt table
            // order.
            ChangeCompleteNumToFinishOrder2(kdsOrder, CreateFinishOrderForData2(kdsOrder), bindArr, req);

            KDSOrderStateChange(req.appSn, kdsOrder);

            //是否要调用socket通知服务器
            KDSNotifyBySockets(GetIpAddressBySN(req.appSn));
            return kdsOrder;
        }

        /// <summary>
        /// 更改下单的菜品数
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public KDSOrder KdsChangeDishCount(KDSChangeDishCountReqData req)
        {
            // Works only from table data; without a table id, a cached table or a matching
            // thirdOrderNo it returns an empty KDSOrder.
            KDSOrder kdsOrder = new KDSOrder();

            //查询订单物料
            string[] bindArr = new string[] { };

            if (string.IsNullOrEmpty(req.tableEvmemexId))
            {
                return kdsOrder;
            }

            TableDetail tableDetailModel = MealCacheData.GetTableDetail(req.tableEvmemexId);
            if (tableDetailModel == null)
            {
                return kdsOrder;
            }


            if (!string.IsNullOrEmpty(tableDetailModel.detailJson))
            {
                JToken jtoken = JObject.Parse(tableDetailModel.detailJson);
                if (jtoken == null || jtoken["thirdOrderNo"] == null || jtoken["thirdOrderNo"].ToString() != req.thirdOrderNo)
                {
                    return kdsOrder;
                }

            }


            KDSChangeDishCountToTable(req, tableDetailModel);


            tableDetailModel.updateTm = 0;//强制同步
            MealCacheData.SetTableDetail(tableDetailModel);

            CashRegisterApp.MealClusterService.Components.TransData.TableDetailModel tableDetailj = JsonConvert.DeserializeObject<CashRegisterApp.MealClusterService.Components.TransData.TableDetailModel>(tableDetailModel.detailJson);
            kdsOrder = GetKDSOrderByTorderList(tableDetailj, bindArr);
            // Both save variants run here, so the changed count reaches each form of finish-order
            // detail.
            SaveFinishOrderDetailForKDSOrder(kdsOrder);

            SaveFinishOrderDetailForKDSOrder2(kdsOrder);

            KDSOrderStateChange(req.appSn, kdsOrder);

            //是否要调用socket通知服务器
            KDSNotifyBySockets(GetIpAddressBySN(req.appSn));
            return kdsOrder;
        }

        /// <summary>
        /// 取消订单物料
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public KDSOrder CancelKDSDishStatus(CancelKDSDishReqData req)
        {
            // Same flow as the dish-finish handler, but no socket notification is sent in either
            // branch.
            KDSOrder kdsOrder = new KDSOrder();

            //查询订单物料
            string[] bindArr = GetGoodsIdsBySN(req.appSn);

            FinishOrder finishOrder = KdsCacheData.GetFinishOrderWithDetailByNo(req.orderNo, req.thirdOrderNo);
            if (finishOrder != null)
            {
                KDSOrder kdsOrder2 = GetKDSOrderByFinishOrder(finishOrder, bindArr);

                CancelKDSDishStatusToFinishOrder(kdsOrder2, finishOrder, bindArr, req);

                CancelKDSDishStatusToFinishOrder2(kdsOrder2, finishOrder, bindArr, req);

                kdsOrder = GetKDSOrderByFinishOrder(finishOrder, bindArr);
                KDSOrderStateChange(req.appSn, kdsOrder);
            }



            if (string.IsNullOrEmpty(req.tableEvmemexId))
            {
                return kdsOrder;
            }


            TableDetail tableDetailModel = MealCacheData.GetTableDetail(req.tableEvmemexId);
            if (tableDetailModel == null)
            {
                return kdsOrder;
            }


            if (!string.IsNullOrEmpty(tableDetailModel.detailJson))
            {
                JToken jtoken = JObject.Parse(tableDetailModel.detailJson);
                if (jtoken == null || jtoken["thirdOrderNo"] == null || jtoken["thirdOrderNo"].ToString() != req.thirdOrderNo)
                {
                    return kdsOrder;
                }
               
            }


            CancelKDSDishStatusToTable(req, tableDetailModel);


            tableDetailModel.updateTm = 0;//强制同步
            MealCacheData.SetTableDetail(tableDetailModel);

            CashRegisterApp.MealClusterService.Components.TransData.TableDetailModel tableDetailj = JsonConvert.DeserializeObject<CashRegisterApp.MealClusterService.Components.TransData.TableDetailModel>(tableDetailModel.detailJson);
            kdsOrder = GetKDSOrderByTorderList(tableDetailj, bindArr);
            SaveFinishOrderDetailForKDSOrder(kdsOrder);

            // The cancellation is mirrored into a finish-order record created from the rebuilt
            // table order.
            CancelKDSDishStatusToFinishOrder2(kdsOrder, CreateFinishOrderForData2(kdsOrder), bindArr, req);

            KDSOrderStateChange(req.appSn, kdsOrder);

            return kdsOrder;
        }



        public List<KDSKitchenOrder> LoadBindProducts(KDSInfoReqData req)
        {
            List<KDSKitchenOrder> kdsKitchenOrders = new List<KDSKitchenOrder>();

            // bindArr is looked up before the null check, so the station lookup happens even when
            // no goods are cached.
            DataTable dt = CommCacheData.GetAllGoods();
            string[] bindArr = GetGoodsIdsBySN(req.appSn);
            if (dt == null)
            {
                return kdsKitchenOrders;
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each goods row stores its data as JSON in column "v"; goodsId and goodsName must
                // be present or the indexer result throws on ToString.
                string json = dt.Rows[i]["v"].ToString();
                JObject j = JObject.Parse(json);
                string goodsId = j["goodsId"].ToString();

                // An empty bound list means the station shows every good; otherwise only the bound
                // ids are returned.
                if (bindArr.Length == 0 || bindArr.Contains(goodsId))
                {
                    KDSKitchenOrder kdsKitchenOrder = new KDSKitchenOrder();
                    // Convert.ToInt64 throws on a non-numeric goodsId, aborting the whole list.
                    kdsKitchenOrder.goodsId = Convert.ToInt64(goodsId);//工作站配置绑定的物料
                    kdsKitchenOrder.goodsName = j["goodsName"].ToString();  //工作站配置绑定的物料名称 
                    kdsKitchenOrder.json = json;
                    kdsKitchenOrders.Add(kdsKitchenOrder);
                }

            }
            //end for

            return kdsKitchenOrders;
        }

        public List<KDSGoodsType> LoadProductTypeList(KDSInfoReqData req)
        {
            List<KDSGoodsType> kdsGoodsTypeLst = new List<KDSGoodsType>();
            // Goods types come from the "goodtypes" cache item as a JSON array; an empty or
            // missing item yields an empty list.
            string itemjson = CommCacheData.getItem("goodtypes");
            if (string.IsNullOrEmpty(itemjson))
            {
                return kdsGoodsTypeLst;
            }

            kdsGoodsTypeLst = JsonConvert.DeserializeObject<List<KDSGoodsType>>(itemjson);

            // Keeps only top-level types (pid 0) whose tState is "01".
            kdsGoodsTypeLst = kdsGoodsTypeLst.Where(e => e.pid == 0 && e.tState=="01").ToList();


            //提取表格中的商品
            List<long> usedPids = new List<long>();
            // Gathers every type id referenced by the KDS goods so each type can be flagged with
            // hasProduct.
            List<KdsGoodsInfo> displayProduct = LoadProductList(req);
            for(int i=0;i< displayProduct.Count;i++)
            {
                // typeId is comma-separated; empty pieces are skipped. For example "3,,7" adds 3
                // and 7.
                string[] types = displayProduct[i].typeId.Split(',');
                for (int j = 0; j < types.Length; j++)
                {
                    if (!string.IsNullOrEmpty(types[j]))
                    {
                        long type = -1;
                        // A piece that fails to parse leaves type at 0, so 0 is added to the used
                        // ids.
                        long.TryParse(types[j], out type);
                        if (!usedPids.Contains(type))
                        {
                            usedPids.Add(type);
                        }
                    }



                }

            }

            for (int i = 0; i < kdsGoodsTypeLst.Count; i++)
            {
                kdsGoodsTypeLst[i].hasProduct = usedPids.Contains(kdsGoodsTypeLst[i].typeId);
                // sort falls back to -1 when reserve1 is empty; a non-numeric reserve1 makes
                // long.Parse throw.
                kdsGoodsTypeLst[i].sort = string.IsNullOrEmpty(kdsGoodsTypeLst[i].reserve1) ? -1 : long.Parse(kdsGoodsTypeLst[i].reserve1);
            }

            return kdsGoodsTypeLst;
        }

        public List<KdsGoodsInfo> LoadProductList(KDSInfoReqData req)
        {
            return KdsCacheData.GetAllKdsGoods(false);
        }

        public void KdsNotify(KDSNotifyReqData req)
        {
            KDSOrder kdsorder = null;
            try
            {
                // Any failure in lookup or conversion falls back to an order carrying only the
                // request's mealcode, so the call is still announced.
                FinishOrder finishOrder = KdsCacheData.GetFinishOrderWithDetailByNo(req.orderNo, req.thirdOrderNo);
                kdsorder = GetKDSOrderByFinishOrder(finishOrder, new string[] { });               
            }
            catch
            {
                kdsorder = new KDSOrder()
                {
                    mealCode = req.mealcode
                };
            }
            // "playAudioNum" sets how many times the call runs, default 1. A value that fails to
            // parse leaves num at 0 and nothing is played.
            string numstr = CashRegisterApp.HtmlEventBound.Components.CommCacheData.getItem("playAudioNum");
            int num = 1;
            if (!string.IsNullOrEmpty(numstr))
            {
                int.TryParse(numstr, out num);
            }
            for (int i = 0; i < num; i++)
            {
                // KdsNotifyCall repeats by its own count as well, so the totals multiply. For
                // example, 2 here and 3 there give six announcements.
                KdsNotifyCall(kdsorder);
            }           
        }

        /// <summary>
        /// Builds one sound-name sequence per repetition and hands it to SoundPlay.PlaySoundChar
        /// together with the configured sound index.
        /// </summary>
        private static void KdsNotifyCall(KDSOrder order)
        {
            // Reads the repeat count from the "palyAudioNum" item, a key separate from the one
            // read by KdsNotify. The same parse rules apply: default 1, and 0 when parsing fails.
            string numstr = CashRegisterApp.HtmlEventBound.Components.CommCacheData.getItem("palyAudioNum");
            CashRegisterApp.Common.LogManager.Log.Write(CashRegisterApp.Common.LogManager.LogType.Kds, "KdsNotifyCall", "播放语音次数配置值playAudioNum：" + numstr);
            int num = 1;
            if (!string.IsNullOrEmpty(numstr))
            {
                int.TryParse(numstr, out num);
            }
            for (int i = 0; i < num; i++)
            {
                // Sequence order: "tran_start", "tran_call", an optional channel name, one entry
                // per pickup-code character, then the closing meal sound.
                var mysounds = new List<string>();
                mysounds.Add("tran_start");
                mysounds.Add("tran_call");
                string channel = "";
                try
                {
                    if (order != null)
                    {
                        // Channel codes map to spoken channel names. "03" and "04" share one name,
                        // as do "00" and "06". Any other code adds no channel sound.
                        switch (order.channelType)
                        {
                            case "02":
                                channel = "淘宝闪购";
                                break;
                            case "19":
                                channel = "淘宝闪购·零售";
                                break;
                            case "03":
                            case "04":
                                channel = "美团";
                                break;
                            case "00":
                            case "06":
                                channel = "小程序";
                                break;
                            case "09":
                                channel = "抖音";
                                break;
                        }
                    }
                }
                catch
                {

                }
                if (!string.IsNullOrEmpty(channel))
                {
                    mysounds.Add(channel);
                }

                if (!string.IsNullOrEmpty(order.mealCode))
                {
                    // Each character of mealCode becomes its own sound, so "A12" adds "A", "1" and
                    // "2".
                    for (int j = 0; j < order.mealCode.Length; j++)
                    {
                        mysounds.Add(order.mealCode[j].ToString());
                    }
                }
                //用户取餐码
                string soundName = "tran_meal";
                // voiceType selects a variant of the closing sound. Empty or "0" keeps
                // "tran_meal", while "2" gives "tran_meal2".
                string voiceType = CommCacheData.getItem("voiceType");
                if (!string.IsNullOrEmpty(voiceType) && voiceType != "0")
                {
                    soundName += voiceType;
                }
                mysounds.Add(soundName);

                string soundIdx = CommCacheData.getItem("soundIdx");
                // A soundIdx of "0" is passed as an empty string; other values, including null,
                // are passed as they are.
                if (soundIdx == "0")
                {
                    soundIdx = "";
                }

                CashRegisterApp.Common.Tools.SoundPlay.PlaySoundChar(mysounds.ToArray(), soundIdx);
            }
        }
    }
}
