/*
 * Applies kitchen-display (KDS) events to stored order data. Two methods edit a table's detail
 * JSON in place: one changes a matched line's quantity, shifts the order amount in the table's
 * status JSON by the price difference and records an operation log; the other clears completion
 * marks on the lines and package sub-lines named in a cancel request. The other two flatten a
 * KDSOrder's lines and package sub-lines into per-dish progress entries. They merge these into the
 * entries already stored on the matching finished-order record, matching by detail number or short
 * number, create the record if it is missing, and write the result back. The first writes to
 * detailCxt with completion counts and finish times; the second writes to res1, optionally copied
 * to res2, with per-stage counts.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.Common.TransData.MealCluster;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CashRegisterAppMealService
{
    public partial class KdsBusiness
    {

        /// <summary>
        /// KDS修改菜品数量
        /// </summary>
        /// <param name="req"></param>
        /// <param name="t"></param>
        private void KDSChangeDishCountToTable(KDSChangeDishCountReqData req, TableDetail t)
        {
            // ToList builds a list of the same JToken objects that root holds, so assigning into
            // orderlist[i] edits root, and root is what gets serialized back into t.detailJson
            // below.
            var root = JObject.Parse(t.detailJson);
            var orderlist = root.Value<JToken>("orderlist").ToList();
            string orderFoodName = "";
            string orderFoodCount = "";
            int orderFoodPrice = 0;
            bool isHasFood = false;
            // Only an order whose thirdOrderNo matches the request is searched; on a mismatch
            // isHasFood stays false and the method throws below without changing t.
            if (root.Value<string>("thirdOrderNo").Equals(req.thirdOrderNo))
            {
                for (int i = 0; i < orderlist.Count; i++)
                {
                    // A line matches on thirdDetailNo when the request carries one, or on detailNo
                    // compared as text when the request's detailNo is positive; the break makes
                    // the first matching line the only one changed.
                    bool isCountCompared = (
                        (!string.IsNullOrEmpty(req.thirdDetailNo) && orderlist[i]["thirdDetailNo"] != null && orderlist[i]["thirdDetailNo"].ToString() == req.thirdDetailNo) ||
                        (req.detailNo > 0 && orderlist[i]["detailNo"] != null && orderlist[i]["detailNo"].ToString() == req.detailNo.ToString()));
                    if (isCountCompared)
                    {
                        isHasFood = true;
                        //预包装品项，修改菜品数量无效
                        if (orderlist[i]["calcModel"] != null && orderlist[i]["calcModel"].ToString() != "0")
                        {
                            // Returning here leaves detailJson and statusJson untouched and the
                            // method ends normally, without raising an error.
                            Log.Write(LogType.FileLog, "KDS修改菜品数量", "不支持修改预包装商品的数量！");
                            return;
                        }
                        // The old count is captured as text before goodsNumber is overwritten,
                        // because the amount delta below needs both counts; the new count is
                        // stored as a string too.
                        orderFoodCount = orderlist[i]["goodsNumber"].ToString();
                        orderlist[i]["goodsNumber"] = req.goodsCount.ToString();
                        orderFoodName = orderlist[i]["specGoodsName"].ToString();
                        if (orderlist[i]["isGoodsDiscount"] != null && Convert.ToBoolean(orderlist[i]["isGoodsDiscount"]))
                        {//商品折扣
                            // The discounted cashier price is scaled by 100, while goodsPrice is
                            // used as it is, so both branches produce the price in the unit that
                            // changeAmt multiplies by the count delta; int.Parse needs Multiply's
                            // result to be integral text.
                            orderFoodPrice = int.Parse(Multiply(orderlist[i]["cashierDisPrice"].ToString(), "100", ""));
                        }
                        else
                        {
                            orderFoodPrice = Convert.ToInt32(orderlist[i]["goodsPrice"]);
                        }
                        break;
                    }
                }
            }
            // Checked after the loop: with neither identifier set no line can match, so this only
            // swaps the generic not-found error for a more specific message.
            if (string.IsNullOrEmpty(req.thirdDetailNo) && req.detailNo == 0)
            {
                throw new Exception("商品详情编号不能为空");
            }
            if (!isHasFood)
            {
                throw new Exception("未找到对应的商品");
            }
            // changeAmt is (new count − old count) × unit price. Example: goodsNumber 2 changed to
            // 3 at price 1500 gives 1500; changed to 1 gives −1500. Convert.ToInt32 rounds a
            // fractional product to the nearest integer.
            int changeAmt = Convert.ToInt32(double.Parse(Multiply(((req.goodsCount - double.Parse(orderFoodCount)).ToString()), (orderFoodPrice).ToString(), "")));
            // The detail is written back before the amount changes, so if statusJson fails to
            // parse next, t keeps the new quantity with the old amount.
            t.detailJson = JsonConvert.SerializeObject(root);
            JToken status = JObject.Parse(t.statusJson);
            // orderAmt is scaled by 100, shifted by changeAmt and converted back with FenToYuan.
            // Example: an orderAmt of 45 gives 4500, and adding 1500 gives 6000 before the
            // conversion.
            status["orderAmt"] = FenToYuan(((int.Parse(Multiply(status["orderAmt"].ToString(), "100", ""))) + changeAmt).ToString());
            t.statusJson = JsonConvert.SerializeObject(status);

            #region 添加修改数量的日志
            // Logging is best-effort: a failure is only written to the file log, and the quantity
            // and amount changes already made to t stay in place.
            try
            {
                OptRecord o = new OptRecord();
                // The operator is recorded as the KDS device by prefixing its appSn.
                o.cashierId = "(KDS)" + req.appSn;
                o.orderNo = req.orderNo;
                o.tableId = req.tableEvmemexId;
                o.title = "修改数量";
                o.cxt = "菜品{" + orderFoodName + "，原数量(" + orderFoodCount + ")，新数量(" + req.goodsCount.ToString() + ")}";
                MealCacheData.AddLog(o);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.FileLog, "KDS修改商品数量日志", ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// KDS反菜
        /// </summary>
        /// <param name="req"></param>
        /// <param name="t"></param>
        private void CancelKDSDishStatusToTable(CancelKDSDishReqData req, TableDetail t)
        {
            var root = JObject.Parse(t.detailJson);
            var orderlist = root.Value<JToken>("orderlist").ToList();
            // On a thirdOrderNo mismatch no line changes and no error is raised; detailJson is
            // still re-serialized from the unmodified parse.
            if (root.Value<string>("thirdOrderNo").Equals(req.thirdOrderNo))
            {
                //新版KDS反菜并不区分单品套餐了,只要存标记completeCount=0
                for (int i = 0; i < orderlist.Count; i++)
                {
                    // Each line is expected to carry thirdDetailNo, since ToString is called on it
                    // directly; setting _goodsok false and completeCount 0 together marks the dish
                    // as not made.
                    if (req.thirdDetailList.Contains(orderlist[i]["thirdDetailNo"].ToString()))
                    {
                        orderlist[i]["_goodsok"] = false;
                        orderlist[i]["completeCount"] = 0;
                    }
                    //套餐商品
                    if (orderlist[i]["_pkgdeltaillst"] != null)
                    {
                        // Sub-lines are checked whether or not their parent matched, so a request
                        // can reset one item inside a package and leave the package line alone;
                        // they are the same JTokens, so the edits reach root.
                        var _pkgdeltaillst = orderlist[i]["_pkgdeltaillst"].ToList();
                        for (int j = 0; j < _pkgdeltaillst.Count; j++)
                        {
                            if (req.thirdDetailList.Contains(_pkgdeltaillst[j]["thirdDetailNo"].ToString()))
                            {
                                _pkgdeltaillst[j]["_goodsok"] = false;
                                _pkgdeltaillst[j]["completeCount"] = 0;
                            }
                        }

                    }
                }
            }
            // Written back unconditionally, including when nothing matched.
            t.detailJson = JsonConvert.SerializeObject(root);

        }

        /// <summary>
        /// Merges the order's per-dish completion state into the detailCxt JSON of its
        /// finished-order record and persists it, creating the record first if none exists.
        /// </summary>
        private void SaveFinishOrderDetailForKDSOrder(KDSOrder order)
        {
            List<FinishOrderKdsDetail> kdsDetailList = new List<FinishOrderKdsDetail>();
            // This default container is used only when no detailCxt is stored; otherwise the
            // stored entries are loaded, so dishes missing from this order keep their saved state.
            FinishOrderKdsData kdsData = new FinishOrderKdsData
            {
                orderNo = !string.IsNullOrEmpty(order.thirdOrderNo) ? order.thirdOrderNo : order.orderNo.ToString(),
                KdsDetail = new List<FinishOrderKdsDetail>()
            };
            // The lookup takes both numbers; a record created below is keyed by thirdOrderNo when
            // present, else by orderNo.
            FinishOrder finishOrder = KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo(order.orderNo.ToString(), order.thirdOrderNo);
            if (finishOrder != null && !string.IsNullOrEmpty(finishOrder.detailCxt))
            {
                kdsData = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
            }
            for (int i = 0; i < order.detailList.Count; i++)
            {
                // Lines with a thirdDetailNo are keyed by it and keep their numeric detailNo as
                // shortNo, so the merge can match a stored entry keyed by either number.
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo))
                {
                    FinishOrderKdsDetail kdsDetail = new FinishOrderKdsDetail();
                    kdsDetail.shortNo = order.detailList[i].detailNo;
                    kdsDetail.detailNo = order.detailList[i].thirdDetailNo;
                    kdsDetail.completeCount = order.detailList[i].alreadyMakedCount.ToString();
                    kdsDetail.dishHasFinish = order.detailList[i].dishHasFinish;
                    // Each entry is stamped with the current local time; the merge decides whether
                    // that replaces the stored finish time.
                    kdsDetail.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    kdsDetail.dishHurriedTm = order.detailList[i].dishHurriedTm;
                    kdsDetail.dishServedTm = order.detailList[i].dishServedTm;
                    kdsDetail.dishTransferTm = order.detailList[i].dishTransferTm;
                    kdsDetailList.Add(kdsDetail);
                    //如果是套餐,需要将子商品取出来保存
                    if (order.detailList[i].isPackageGoods == "1")
                    {
                        // Package sub-items are flattened into the same list, and they carry no
                        // hurried, served or transfer times.
                        for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                        {
                            FinishOrderKdsDetail kdsDetailPMeal = new FinishOrderKdsDetail();
                            // The key is thirdDetailNo when non-empty, else detailNo when
                            // positive, else the empty thirdDetailNo. Example: detailNo 7 with
                            // thirdDetailNo "A1" gives "A1"; detailNo 7 with no thirdDetailNo
                            // gives "7".
                            string detailNoPm = order.detailList[i].packageDetailList[j].detailNo > 0
                                ? order.detailList[i].packageDetailList[j].detailNo.ToString()
                                : order.detailList[i].packageDetailList[j].thirdDetailNo;
                            if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[j].thirdDetailNo))
                            {
                                detailNoPm = order.detailList[i].packageDetailList[j].thirdDetailNo;
                            }
                            kdsDetailPMeal.detailNo = detailNoPm;
                            kdsDetailPMeal.shortNo = order.detailList[i].packageDetailList[j].detailNo;
                            kdsDetailPMeal.dishHasFinish = order.detailList[i].packageDetailList[j].dishHasFinish;
                            kdsDetailPMeal.completeCount = order.detailList[i].packageDetailList[j].alreadyMakedCount.ToString();
                            kdsDetailPMeal.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            kdsDetailList.Add(kdsDetailPMeal);
                        }
                    }
                }
                else if (order.detailList[i].detailNo > 0)
                {
                    // Lines without thirdDetailNo are keyed by their positive detailNo and get no
                    // shortNo; lines with neither identifier are skipped entirely.
                    FinishOrderKdsDetail kdsDetail = new FinishOrderKdsDetail();
                    kdsDetail.detailNo = order.detailList[i].detailNo.ToString();
                    kdsDetail.completeCount = order.detailList[i].alreadyMakedCount.ToString();
                    kdsDetail.dishHasFinish = order.detailList[i].dishHasFinish;
                    kdsDetail.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    kdsDetail.dishHurriedTm = order.detailList[i].dishHurriedTm;
                    kdsDetail.dishServedTm = order.detailList[i].dishServedTm;
                    kdsDetail.dishTransferTm = order.detailList[i].dishTransferTm;
                    kdsDetailList.Add(kdsDetail);
                    if (order.detailList[i].isPackageGoods == "1")
                    {
                        for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                        {
                            FinishOrderKdsDetail kdsDetailPMeal = new FinishOrderKdsDetail();
                            // In this branch sub-items are keyed by their detailNo alone and get
                            // no shortNo.
                            kdsDetailPMeal.detailNo = order.detailList[i].packageDetailList[j].detailNo.ToString();
                            kdsDetailPMeal.dishHasFinish = order.detailList[i].packageDetailList[j].dishHasFinish;
                            kdsDetailPMeal.completeCount = order.detailList[i].packageDetailList[j].alreadyMakedCount.ToString();
                            kdsDetailPMeal.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            kdsDetailList.Add(kdsDetailPMeal);
                        }
                    }
                }
            }
            // Each new entry updates the first stored entry whose detailNo equals its detailNo or
            // its shortNo as text; unmatched entries are appended, so the stored list never
            // shrinks here.
            for (int i = 0; i < kdsDetailList.Count; i++)
            {
                bool isFind = false;
                for (int j = 0; j < kdsData.KdsDetail.Count; j++)
                {
                    if (kdsData.KdsDetail[j].detailNo == kdsDetailList[i].detailNo
                        || kdsData.KdsDetail[j].detailNo == kdsDetailList[i].shortNo.ToString())
                    {
                        kdsData.KdsDetail[j].completeCount = kdsDetailList[i].completeCount;
                        // This test reads the stored dishHasFinish before the assignment below
                        // overwrites it, so once a dish is stored as finished with a time, that
                        // first finish time survives later saves; reordering these lines would
                        // change which time is kept.
                        if (kdsData.KdsDetail[j].dishHasFinish != "1" || string.IsNullOrEmpty(kdsData.KdsDetail[j].dishFinishTm))
                        {
                            kdsData.KdsDetail[j].dishFinishTm = kdsDetailList[i].dishFinishTm;
                        }
                        kdsData.KdsDetail[j].dishHasFinish = kdsDetailList[i].dishHasFinish;
                        kdsData.KdsDetail[j].dishHurriedTm = kdsDetailList[i].dishHurriedTm;
                        kdsData.KdsDetail[j].dishServedTm = kdsDetailList[i].dishServedTm;
                        kdsData.KdsDetail[j].dishTransferTm = kdsDetailList[i].dishTransferTm;
                        isFind = true;
                        break;
                    }
                }
                if (!isFind)
                {
                    kdsData.KdsDetail.Add(kdsDetailList[i]);
                }
            }
            // A missing record is saved first with empty detail fields, src "2" and ver "1", then
            // gets its detailCxt through the same update call used for an existing record.
            if (finishOrder == null)
            {
                finishOrder = new FinishOrder()
                {
                    res1 = "",
                    detailCxt = "",
                    orderCxt = "",
                    orderNo = !string.IsNullOrEmpty(order.thirdOrderNo) ? order.thirdOrderNo : order.orderNo.ToString(),
                    orderState = order.orderState,
                    orderTm = order.payTm,
                    src = "2",
                    ver = "1"
                };
                KdsCacheData.SaveSyncOrders(new List<FinishOrder>(){finishOrder});
            }
            finishOrder.detailCxt = JsonConvert.SerializeObject(kdsData);
            KdsCacheData.SetFinishOrderDetailCxt(finishOrder);
        }

        /// <summary>
        /// Same flatten-and-merge as the method above, but into res1 with per-stage counts (start,
        /// pei, wait-make, wait-transfer, complete) and the line's own dishFinishTm as updateTm
        /// instead of the current time; with syncRes2 true the same JSON is also written to res2.
        /// </summary>
        private void SaveFinishOrderDetailForKDSOrder2(KDSOrder order, bool syncRes2=false)
        {
            List<FinishOrderKdsDetail2> kdsDetailList = new List<FinishOrderKdsDetail2>();
            FinishOrderKdsData2 kdsData = new FinishOrderKdsData2
            {
                orderNo = !string.IsNullOrEmpty(order.thirdOrderNo) ? order.thirdOrderNo : order.orderNo.ToString(),
                KdsDetail2 = new List<FinishOrderKdsDetail2>()
            };
            FinishOrder finishOrder = KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo(order.orderNo.ToString(), order.thirdOrderNo);
            // Reads res1 rather than detailCxt, so the two methods keep separate lists on the same
            // record.
            if (finishOrder != null && !string.IsNullOrEmpty(finishOrder.res1))
            {
                kdsData = JsonConvert.DeserializeObject<FinishOrderKdsData2>(finishOrder.res1);
            }
            for (int i = 0; i < order.detailList.Count; i++)
            {
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo))
                {//处理美团、饿了么订单
                    FinishOrderKdsDetail2 kdsDetail = new FinishOrderKdsDetail2();
                    kdsDetail.shortNo = order.detailList[i].detailNo;
                    kdsDetail.detailNo = order.detailList[i].thirdDetailNo;
                    kdsDetail.dishStartCount = order.detailList[i].dishStartCount;
                    kdsDetail.dishPeiCount = order.detailList[i].dishPeiCount;
                    kdsDetail.dishWaitMakeCount = order.detailList[i].dishWaitMakeCount;
                    kdsDetail.dishWaitTranferCount = order.detailList[i].dishWaitTranferCount;
                    kdsDetail.dishCompleteCount = order.detailList[i].dishCompleteCount;
                    // updateTm copies the line's dishFinishTm, so saving an unchanged line again
                    // writes the same value.
                    kdsDetail.updateTm = order.detailList[i].dishFinishTm;
                    kdsDetail.dishHurriedTm = order.detailList[i].dishHurriedTm;
                    kdsDetail.dishServedTm = order.detailList[i].dishServedTm;
                    kdsDetail.dishTransferTm = order.detailList[i].dishTransferTm;
                    kdsDetailList.Add(kdsDetail);
                    //如果是套餐,需要将子商品取出来保存
                    if (order.detailList[i].isPackageGoods == "1")
                    {
                        for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                        {
                            FinishOrderKdsDetail2 kdsDetailPMeal = new FinishOrderKdsDetail2();
                            // Same key rule as the first method: thirdDetailNo when non-empty,
                            // else a positive detailNo.
                            string detailNoPm = order.detailList[i].packageDetailList[j].detailNo > 0
                                ? order.detailList[i].packageDetailList[j].detailNo.ToString()
                                : order.detailList[i].packageDetailList[j].thirdDetailNo;
                            if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[j].thirdDetailNo))
                            {
                                detailNoPm = order.detailList[i].packageDetailList[j].thirdDetailNo;
                            }
                            kdsDetailPMeal.detailNo = detailNoPm;
                            kdsDetailPMeal.shortNo = order.detailList[i].packageDetailList[j].detailNo;
                            kdsDetailPMeal.dishStartCount = order.detailList[i].packageDetailList[j].dishStartCount;
                            kdsDetailPMeal.dishPeiCount = order.detailList[i].packageDetailList[j].dishPeiCount;
                            kdsDetailPMeal.dishWaitMakeCount = order.detailList[i].packageDetailList[j].dishWaitMakeCount;
                            kdsDetailPMeal.dishWaitTranferCount = order.detailList[i].packageDetailList[j].dishWaitTranferCount;
                            kdsDetailPMeal.dishCompleteCount = order.detailList[i].packageDetailList[j].dishCompleteCount;
                            kdsDetailPMeal.updateTm = order.detailList[i].packageDetailList[j].dishFinishTm;
                            kdsDetailList.Add(kdsDetailPMeal);
                        }
                    }
                }
                else if (order.detailList[i].detailNo > 0)
                {//处理自有点单（大小票、订台、自助点单）
                    FinishOrderKdsDetail2 kdsDetail = new FinishOrderKdsDetail2();
                    kdsDetail.detailNo = order.detailList[i].detailNo.ToString();
                    kdsDetail.dishStartCount = order.detailList[i].dishStartCount;
                    kdsDetail.dishPeiCount = order.detailList[i].dishPeiCount;
                    kdsDetail.dishWaitMakeCount = order.detailList[i].dishWaitMakeCount;
                    kdsDetail.dishWaitTranferCount = order.detailList[i].dishWaitTranferCount;
                    kdsDetail.dishCompleteCount = order.detailList[i].dishCompleteCount;
                    kdsDetail.updateTm = order.detailList[i].dishFinishTm;
                    kdsDetail.dishHurriedTm = order.detailList[i].dishHurriedTm;
                    kdsDetail.dishServedTm = order.detailList[i].dishServedTm;
                    kdsDetail.dishTransferTm = order.detailList[i].dishTransferTm;
                    kdsDetailList.Add(kdsDetail);
                    if (order.detailList[i].isPackageGoods == "1")
                    {
                        for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                        {
                            FinishOrderKdsDetail2 kdsDetailPMeal = new FinishOrderKdsDetail2();
                            kdsDetailPMeal.detailNo = order.detailList[i].packageDetailList[j].detailNo.ToString();
                            // Unlike the first method, sub-items of own orders also get shortNo
                            // here, so the merge can match them by number.
                            kdsDetailPMeal.shortNo = order.detailList[i].packageDetailList[j].detailNo;
                            kdsDetailPMeal.dishStartCount = order.detailList[i].packageDetailList[j].dishStartCount;
                            kdsDetailPMeal.dishPeiCount = order.detailList[i].packageDetailList[j].dishPeiCount;
                            kdsDetailPMeal.dishWaitMakeCount = order.detailList[i].packageDetailList[j].dishWaitMakeCount;
                            kdsDetailPMeal.dishWaitTranferCount = order.detailList[i].packageDetailList[j].dishWaitTranferCount;
                            kdsDetailPMeal.dishCompleteCount = order.detailList[i].packageDetailList[j].dishCompleteCount;
                            kdsDetailPMeal.updateTm = order.detailList[i].packageDetailList[j].dishFinishTm;
                            kdsDetailList.Add(kdsDetailPMeal);
                        }
                    }
                }
            }
            for (int i = 0; i < kdsDetailList.Count; i++)
            {
                bool isFind = false;
                for (int j = 0; j < kdsData.KdsDetail2.Count; j++)
                {
                    // On a shortNo match the stored key is replaced with the new detailNo, so
                    // later saves match on detailNo directly. Example: stored "12" and a new entry
                    // with detailNo "X9" and shortNo 12 leave the stored entry keyed "X9".
                    bool isShortNo = (kdsData.KdsDetail2[j].detailNo == kdsDetailList[i].shortNo.ToString());
                    if (kdsData.KdsDetail2[j].detailNo == kdsDetailList[i].detailNo
                        || isShortNo)
                    {
                        if (isShortNo)
                        {//修复饿了么DetailNo变更的问题
                            kdsData.KdsDetail2[j].detailNo = kdsDetailList[i].detailNo;
                        }
                        // Every field, updateTm included, is overwritten here with no
                        // finished-state check, so the stored entry reflects this save.
                        kdsData.KdsDetail2[j].dishStartCount = kdsDetailList[i].dishStartCount;
                        kdsData.KdsDetail2[j].dishPeiCount = kdsDetailList[i].dishPeiCount;
                        kdsData.KdsDetail2[j].dishWaitMakeCount = kdsDetailList[i].dishWaitMakeCount;
                        kdsData.KdsDetail2[j].dishWaitTranferCount = kdsDetailList[i].dishWaitTranferCount;
                        kdsData.KdsDetail2[j].dishCompleteCount = kdsDetailList[i].dishCompleteCount;
                        kdsData.KdsDetail2[j].updateTm = kdsDetailList[i].updateTm;
                        kdsData.KdsDetail2[j].dishHurriedTm = kdsDetailList[i].dishHurriedTm;
                        kdsData.KdsDetail2[j].dishServedTm = kdsDetailList[i].dishServedTm;
                        kdsData.KdsDetail2[j].dishTransferTm = kdsDetailList[i].dishTransferTm;
                        isFind = true;
                        break;
                    }
                }
                if (!isFind)
                {
                    kdsData.KdsDetail2.Add(kdsDetailList[i]);
                }
            }
            // Record creation matches the first method; the new record's res1 is filled in just
            // below.
            if (finishOrder == null)
            {
                finishOrder = new FinishOrder()
                {
                    res1 = "",
                    detailCxt = "",
                    orderCxt = "",
                    orderNo = !string.IsNullOrEmpty(order.thirdOrderNo) ? order.thirdOrderNo : order.orderNo.ToString(),
                    orderState = order.orderState,
                    orderTm = order.payTm,
                    src = "2",
                    ver = "1"
                };
                KdsCacheData.SaveSyncOrders(new List<FinishOrder>() { finishOrder });
            }
            finishOrder.res1 = JsonConvert.SerializeObject(kdsData);
            KdsCacheData.SetFinishOrderRes1(finishOrder);
            // res2 is written only on request and receives exactly the JSON just stored in res1.
            if (syncRes2)
            {
                finishOrder.res2 = finishOrder.res1;
                KdsCacheData.SetFinishOrderRes2(finishOrder);
            }
        }

    }
}
