/*
 * Keeps per-order kitchen display progress in step across three stores: the finish-order record
 * cached by KdsCacheData, the KDSOrder detail objects, and the table snapshot cached by
 * MealCacheData. The single-display path keeps its JSON in detailCxt and the multi-display path
 * keeps it in res1. The cancel handlers first build a list of affected dish lines by matching
 * order lines and package sub-dishes against the request's detail numbers. They then merge that
 * list into the deserialized record by detail number, updating matches and appending the rest, and
 * write the record back. KDSOrderCompleteCountToTable pushes completion counts into the table's
 * orderlist JSON, recomputes the fullDish flag and saves only when something changed, while
 * KDSOrderStateChange queues print jobs per device and order under _locker and drains the queue
 * through DishComplatePrintExec.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterAppMealService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Fleck;
using System.Diagnostics;

namespace CashRegisterAppMealService
{
    public partial class KdsBusiness
    {
        /// <summary>
        /// 取消KDS菜品后订单KDS数据更新（单KDS）
        /// </summary>
        /// <param name="order"></param>
        private void CancelKDSDishStatusToFinishOrder(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, CancelKDSDishReqData req)
        {

            //判断完成订单情况表是否已经有数据，有的话进行更新，没有的话直接插入数据

            FinishOrderKdsData kdsData = new FinishOrderKdsData
            {
                orderNo = finishOrder.orderNo,
                KdsDetail = new List<FinishOrderKdsDetail>()
            };

            // An existing record replaces the empty default as a whole, so entries for other
            // dishes already saved in detailCxt are kept and merged into below.
            if (!string.IsNullOrEmpty(finishOrder.detailCxt))
            {
                kdsData = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
            }

            // Collects one reset entry, with complete count and finish flag both "0", for each
            // order line named in the request; these entries are merged into kdsData after the
            // scan.
            List<FinishOrderKdsDetail> CancelList = new List<FinishOrderKdsDetail>();

            for (int i = 0; i < order.detailList.Count; i++)
            {
                // A line is keyed by its third-party detail number when it has one, and only
                // otherwise by its numeric detailNo checked against req.detailList. So a line
                // carrying both numbers is only ever matched by the third-party one.
                if (!String.IsNullOrEmpty(order.detailList[i].thirdDetailNo))
                {
                    if (req.thirdDetailList.Contains(order.detailList[i].thirdDetailNo))
                    {
                        FinishOrderKdsDetail detail = new FinishOrderKdsDetail();
                        detail.detailNo = order.detailList[i].thirdDetailNo;
                        detail.completeCount = "0";
                        detail.dishHasFinish = "0";
                        CancelList.Add(detail);
                    }
                }
                else
                {
                    // Zero or negative numeric numbers are skipped, so a line without any usable
                    // key never enters the cancel list.
                    if (order.detailList[i].detailNo > 0)
                    {
                        if (req.detailList.Contains(order.detailList[i].detailNo))
                        {
                            FinishOrderKdsDetail detail = new FinishOrderKdsDetail();
                            detail.detailNo = order.detailList[i].detailNo.ToString();
                            detail.completeCount = "0";
                            detail.dishHasFinish = "0";
                            CancelList.Add(detail);
                        }
                    }
                }
                // Package goods ("1") also have their sub-dishes scanned. Unlike the top-level
                // line, each sub-dish is tested against both request lists independently, so a
                // sub-dish that matches both adds one entry per key.
                if (order.detailList[i].isPackageGoods == "1")
                {
                    for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                    {
                        if (!String.IsNullOrEmpty(order.detailList[i].packageDetailList[j].thirdDetailNo))
                        {
                            if (req.thirdDetailList.Contains(order.detailList[i].packageDetailList[j].thirdDetailNo))
                            {
                                FinishOrderKdsDetail detail = new FinishOrderKdsDetail();
                                detail.detailNo = order.detailList[i].packageDetailList[j].thirdDetailNo;
                                detail.dishHasFinish = "0";
                                detail.completeCount = "0";
                                CancelList.Add(detail);
                            }
                        }
                        if (order.detailList[i].packageDetailList[j].detailNo > 0)
                        {
                            if (req.detailList.Contains(order.detailList[i].packageDetailList[j].detailNo))
                            {
                                FinishOrderKdsDetail detail = new FinishOrderKdsDetail();
                                detail.detailNo = order.detailList[i].packageDetailList[j].detailNo.ToString();
                                detail.dishHasFinish = "0";
                                detail.completeCount = "0";
                                CancelList.Add(detail);
                            }
                        }
                    }
                }
            }

            // Merges by string detailNo: the first stored entry that matches has its counts reset
            // in place, and an unmatched entry is appended. Example: stored entries A and B with
            // cancel list B and C gives A unchanged, B reset and C appended.
            for (int i = 0; i < CancelList.Count; i++)
            {
                bool hasExist = false;
                for (int j = 0; j < kdsData.KdsDetail.Count; j++)
                {
                    if (kdsData.KdsDetail[j].detailNo == CancelList[i].detailNo)
                    {
                        kdsData.KdsDetail[j].completeCount = CancelList[i].completeCount;

                        kdsData.KdsDetail[j].dishHasFinish = CancelList[i].dishHasFinish;
                        hasExist = true;
                        break;
                    }
                }
                if (!hasExist)
                {
                    kdsData.KdsDetail.Add(CancelList[i]);
                }
            }
            // When no finish-order record was passed, a new one keyed by the order's thirdOrderNo
            // is created and saved with empty contents before the detail JSON is attached and
            // saved again below.
            if (finishOrder == null)
            {
                finishOrder = new FinishOrder
                {
                    detailCxt = "",
                    orderCxt = "",
                    orderNo = order.thirdOrderNo,
                    orderState = order.orderState,
                    orderTm = order.payTm,
                    src = "2",
                    ver = "1"
                };
                KdsCacheData.SaveSyncOrders(new List<FinishOrder> { finishOrder });
            }
            finishOrder.detailCxt = JsonConvert.SerializeObject(kdsData);

            // State "05" is set back to "03" only when at least one line was actually cancelled;
            // every other state is left as it is.
            if (finishOrder.orderState == "05")
            {
                if (CancelList.Count > 0)
                {
                    finishOrder.orderState = "03";
                }
            }
            // Writes the updated detail JSON and the possibly changed state back through
            // KdsCacheData.
            KdsCacheData.SetFinishOrderDetailCxt(finishOrder);
        }

        /// <summary>
        /// 取消KDS菜品后订单KDS数据更新（多KDS）
        /// </summary>
        /// <param name="order"></param>
        private void CancelKDSDishStatusToFinishOrder2(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, CancelKDSDishReqData req)
        {
            // The multi-display path stores its per-dish counts in res1 rather than detailCxt,
            // merged by UpdateKdsData2 from the request's operation list. That call also writes
            // the counts onto the KDSOrder lines.
            FinishOrderKdsData2 kdsData = UpdateKdsData2(order, finishOrder, req.dishOperateList);
            finishOrder.res1 = JsonConvert.SerializeObject(kdsData);
            // Unlike the single-display path, state "05" becomes "03" whether or not any line
            // matched the request.
            if (finishOrder.orderState == "05")
            {
                finishOrder.orderState = "03";
            }

            KdsCacheData.SetFinishOrderRes1(finishOrder);
        }
        /// <summary>
        /// 创建一个完成订单情况记录
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        private FinishOrder CreateFinishOrderForData2(KDSOrder order)
        {
            // Returns the cached record when one is found by the numeric or the third-party order
            // number. A newly built record is not saved here, so the caller must persist it.
            FinishOrder finishOrder = KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo(order.orderNo.ToString(), order.thirdOrderNo);
            if (finishOrder != null)
            {
                return finishOrder;
            }
            // A new record prefers the third-party order number as orderNo, falling back to the
            // numeric one, and starts with empty JSON fields, so UpdateKdsData2 begins from an
            // empty detail list.
            FinishOrder result = new FinishOrder
            {
                res1 = "",
                res2 = "",
                detailCxt = "",
                orderCxt = "",
                orderNo = !string.IsNullOrEmpty(order.thirdOrderNo) ? order.thirdOrderNo : order.orderNo.ToString(),
                orderState = order.orderState,
                orderTm = order.payTm,
                src = "2",
                ver = "1"
            };
            return result;
        }
        /// <summary>
        /// 更新订单完成记录
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        private FinishOrderKdsData2 UpdateKdsData2(KDSOrder order, FinishOrder finishOrder, List<DishOperateData> dishOperateList)
        {
            // Starts from the record's res1 JSON when present, otherwise from an empty detail list
            // keyed by the record's order number.
            FinishOrderKdsData2 kdsData = new FinishOrderKdsData2
            {
                orderNo = finishOrder.orderNo,
                KdsDetail2 = new List<FinishOrderKdsDetail2>()
            };

            if (!string.IsNullOrEmpty(finishOrder.res1))
            {
                kdsData = JsonConvert.DeserializeObject<FinishOrderKdsData2>(finishOrder.res1);
            }

            // Collects one snapshot per order line or package sub-dish that matches an operation,
            // copying its five counts and stamping updateTm with the local time.
            List<FinishOrderKdsDetail2> KdsDetailList = new List<FinishOrderKdsDetail2>();

            for (int i = 0; i < order.detailList.Count; i++)
            {
                // Top-level lines are matched on thirdDetailNo when they have one, else on a
                // positive detailNo, and the first matching operation wins through the break. The
                // counts are also written onto the KDSOrder line, so the caller's order object
                // reflects the operation too.
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo))
                {
                    if (dishOperateList != null && dishOperateList.Count > 0)
                    {
                        foreach (DishOperateData item in dishOperateList)
                        {
                            if (item.thirdDetailNo == order.detailList[i].thirdDetailNo)
                            {
                                FinishOrderKdsDetail2 detail = new FinishOrderKdsDetail2 { };
                                detail.detailNo = item.thirdDetailNo;
                                // shortNo keeps the numeric number beside the third-party key,
                                // which lets the merge below find an entry stored earlier under
                                // the numeric key.
                                if (order.detailList[i].detailNo > 0)
                                {
                                    detail.shortNo = order.detailList[i].detailNo;
                                }
                                detail.dishCompleteCount = item.dishCompleteCount;
                                detail.dishStartCount = item.dishStartCount;
                                detail.dishPeiCount = item.dishPeiCount;
                                detail.dishWaitMakeCount = item.dishWaitMakeCount;
                                detail.dishWaitTranferCount = item.dishWaitTranferCount;
                                detail.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                order.detailList[i].dishCompleteCount = item.dishCompleteCount;
                                order.detailList[i].dishStartCount = item.dishStartCount;
                                order.detailList[i].dishPeiCount = item.dishPeiCount;
                                order.detailList[i].dishWaitMakeCount = item.dishWaitMakeCount;
                                order.detailList[i].dishWaitTranferCount = item.dishWaitTranferCount;
                                order.detailList[i].dishFinishTm = detail.updateTm;
                                KdsDetailList.Add(detail);

                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (order.detailList[i].detailNo > 0)
                    {
                        if (dishOperateList != null && dishOperateList.Count > 0)
                        {
                            foreach (var item in dishOperateList)
                            {
                                if (item.detailNo == order.detailList[i].detailNo)
                                {
                                    FinishOrderKdsDetail2 detail = new FinishOrderKdsDetail2 { };
                                    // Without a third-party number, the numeric number serves both
                                    // as the text key and as shortNo.
                                    detail.detailNo = item.detailNo.ToString();
                                    detail.shortNo = item.detailNo;
                                    detail.dishCompleteCount = item.dishCompleteCount;
                                    detail.dishStartCount = item.dishStartCount;
                                    detail.dishPeiCount = item.dishPeiCount;
                                    detail.dishWaitMakeCount = item.dishWaitMakeCount;
                                    detail.dishWaitTranferCount = item.dishWaitTranferCount;
                                    detail.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                    order.detailList[i].dishCompleteCount = item.dishCompleteCount;
                                    order.detailList[i].dishStartCount = item.dishStartCount;
                                    order.detailList[i].dishPeiCount = item.dishPeiCount;
                                    order.detailList[i].dishWaitMakeCount = item.dishWaitMakeCount;
                                    order.detailList[i].dishWaitTranferCount = item.dishWaitTranferCount;
                                    order.detailList[i].dishFinishTm = detail.updateTm;
                                    KdsDetailList.Add(detail);

                                    break;
                                }
                            }
                        }
                    }
                }
                // Package sub-dishes follow the same key rule, but their counts go onto the
                // sub-dish while dishFinishTm is set on the parent line.
                if (order.detailList[i].isPackageGoods == "1")
                {
                    for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                    {
                        if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[j].thirdDetailNo))
                        {
                            if (dishOperateList != null && dishOperateList.Count > 0)
                            {
                                foreach (var item in dishOperateList)
                                {
                                    if (item.thirdDetailNo == order.detailList[i].packageDetailList[j].thirdDetailNo)
                                    {
                                        FinishOrderKdsDetail2 detail = new FinishOrderKdsDetail2 { };
                                        detail.detailNo = item.thirdDetailNo;
                                        if (order.detailList[i].packageDetailList[j].detailNo > 0)
                                        {
                                            detail.shortNo = order.detailList[i].packageDetailList[j].detailNo;
                                        }
                                        detail.dishCompleteCount = item.dishCompleteCount;
                                        detail.dishStartCount = item.dishStartCount;
                                        detail.dishPeiCount = item.dishPeiCount;
                                        detail.dishWaitMakeCount = item.dishWaitMakeCount;
                                        detail.dishWaitTranferCount = item.dishWaitTranferCount;
                                        detail.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                        order.detailList[i].packageDetailList[j].dishCompleteCount = item.dishCompleteCount;
                                        order.detailList[i].packageDetailList[j].dishStartCount = item.dishStartCount;
                                        order.detailList[i].packageDetailList[j].dishPeiCount = item.dishPeiCount;
                                        order.detailList[i].packageDetailList[j].dishWaitMakeCount = item.dishWaitMakeCount;
                                        order.detailList[i].packageDetailList[j].dishWaitTranferCount = item.dishWaitTranferCount;
                                        order.detailList[i].dishFinishTm = detail.updateTm;
                                        KdsDetailList.Add(detail);

                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (order.detailList[i].packageDetailList[j].detailNo > 0)
                            {
                                if (dishOperateList != null && dishOperateList.Count > 0)
                                {
                                    foreach (var item in dishOperateList)
                                    {
                                        if (item.detailNo == order.detailList[i].packageDetailList[j].detailNo)
                                        {
                                            FinishOrderKdsDetail2 detail = new FinishOrderKdsDetail2 { };
                                            detail.detailNo = item.detailNo.ToString();
                                            detail.shortNo = item.detailNo;
                                            detail.dishCompleteCount = item.dishCompleteCount;
                                            detail.dishStartCount = item.dishStartCount;
                                            detail.dishPeiCount = item.dishPeiCount;
                                            detail.dishWaitMakeCount = item.dishWaitMakeCount;
                                            detail.dishWaitTranferCount = item.dishWaitTranferCount;
                                            detail.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                            order.detailList[i].packageDetailList[j].dishCompleteCount = item.dishCompleteCount;
                                            order.detailList[i].packageDetailList[j].dishStartCount = item.dishStartCount;
                                            order.detailList[i].packageDetailList[j].dishPeiCount = item.dishPeiCount;
                                            order.detailList[i].packageDetailList[j].dishWaitMakeCount = item.dishWaitMakeCount;
                                            order.detailList[i].packageDetailList[j].dishWaitTranferCount = item.dishWaitTranferCount;
                                            order.detailList[i].dishFinishTm = detail.updateTm;
                                            KdsDetailList.Add(detail);

                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // A stored entry matches when its detailNo equals either the new entry's key or its
            // shortNo as text. Example: stored "12" and a new entry with key "T9" and shortNo 12
            // match on shortNo, so the stored key is renamed to "T9" and the five counts and
            // updateTm are overwritten.
            for (int i = 0; i < KdsDetailList.Count; i++)
            {
                bool hasExist = false;
                for (int j = 0; j < kdsData.KdsDetail2.Count; j++)
                {
                    bool bThirdNo = kdsData.KdsDetail2[j].detailNo == KdsDetailList[i].shortNo.ToString();
                    if (kdsData.KdsDetail2[j].detailNo == KdsDetailList[i].detailNo || bThirdNo)
                    {
                        if (bThirdNo)
                        {
                            kdsData.KdsDetail2[j].detailNo = KdsDetailList[i].detailNo;
                        }
                        kdsData.KdsDetail2[j].dishWaitMakeCount = KdsDetailList[i].dishWaitMakeCount;
                        kdsData.KdsDetail2[j].dishWaitTranferCount = KdsDetailList[i].dishWaitTranferCount;
                        kdsData.KdsDetail2[j].dishStartCount = KdsDetailList[i].dishStartCount;
                        kdsData.KdsDetail2[j].dishPeiCount = KdsDetailList[i].dishPeiCount;
                        kdsData.KdsDetail2[j].dishCompleteCount = KdsDetailList[i].dishCompleteCount;
                        kdsData.KdsDetail2[j].updateTm = KdsDetailList[i].updateTm;
                        hasExist = true;

                        break;
                    }
                }
                // Lines with no stored entry yet are appended, so the record grows as new dishes
                // are operated on.
                if (!hasExist)
                {
                    kdsData.KdsDetail2.Add(KdsDetailList[i]);
                }
            }

            return kdsData;
        }




        /// <summary>
        /// KDS出菜后更改桌台菜品数量
        /// </summary>
        /// <param name="order"></param>
        public void KDSOrderCompleteCountToTable(KDSOrder order)
        {
            // Any failure, such as a non-numeric goodsNumber or completeCount or malformed table
            // JSON, is caught and logged, and the table is then not saved.
            try
            {
                // Orders without a table id have no table snapshot to update.
                if (String.IsNullOrEmpty(order.tableEvmemexId))//如果不是外卖/自提或没有餐位读取不到餐桌信息，不需要做处理
                {
                    return;
                }

                TableDetail table = MealCacheData.GetTableDetail(order.tableEvmemexId);
                if (table == null)
                {
                    return;
                }
                // The snapshot is only touched when its detailJson names this order's
                // thirdOrderNo. A missing table, empty JSON or another order's number returns
                // early.
                if (!string.IsNullOrEmpty(table.detailJson))
                {
                    JToken tableJosn = JObject.Parse(table.detailJson);
                    if (tableJosn == null || tableJosn["thirdOrderNo"] == null || tableJosn["thirdOrderNo"].ToString() != order.thirdOrderNo)//防止其他单号数据影响
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                // flag records whether any line differs from the stored JSON, so the table is
                // written only on a real change. fullDish stays true unless some unfinished line
                // passes DetailTypeCheck.
                bool flag = false;
                bool fullDish = true;
                // The tokens taken from tableJson below are edited in place, so serializing
                // tableJson afterwards carries those edits.
                JToken tableJson = JObject.Parse(table.detailJson);

                JToken orderItems = tableJson.Value<JToken>("orderlist");
                JToken statusInfo = tableJson.Value<JToken>("statusInfo");
                List<JToken> orderList = orderItems.ToList();

                for (int i = 0; i < orderList.Count; i++)
                {
                    // Only table lines with a thirdDetailNo that matches a KDS detail are
                    // compared; all other lines are left as they are.
                    string thirdDetailNo = GetValueFromJToken(orderList[i], "thirdDetailNo", "");
                    KDSOrderDetail kdsDetail = string.IsNullOrEmpty(thirdDetailNo) ? null : GetKDSDetailByThirdDetailNo(order, thirdDetailNo);
                    if (kdsDetail != null)
                    {
                        // A package line is complete only when every matched sub-dish is complete.
                        // Sub-dishes with no KDS counterpart don't count against it.
                        if (kdsDetail.isPackageGoods == "1" && orderList[i]["_pkgdeltaillst"] != null)
                        {
                            List<JToken> pkgDetailList = orderList[i]["_pkgdeltaillst"].ToList();
                            bool pkgGoodsOk = true;
                            for (int j = 0; j < pkgDetailList.Count; j++)
                            {
                                string pkgThirdDetailNo = GetValueFromJToken(pkgDetailList[j], "thirdDetailNo", "");
                                KDSOrderDetail kdsPkgDetail = string.IsNullOrEmpty(pkgThirdDetailNo) ? null : GetKDSPkgDetailByThirdDetailNo(kdsDetail, pkgThirdDetailNo);
                                if (kdsPkgDetail != null)
                                {
                                    // A sub-dish is complete once its completed count reaches
                                    // goodsNumber, and the table's completeCount then goes back to
                                    // 0. Example: goodsNumber "3" with 2 completed gives not
                                    // complete and completeCount 2, while 3 completed gives
                                    // complete and completeCount 0.
                                    bool pkgIsCompleteBool = kdsPkgDetail.dishCompleteCount >= double.Parse(kdsPkgDetail.goodsNumber);
                                    double pkgCompleteCount = pkgIsCompleteBool ? 0 : kdsPkgDetail.dishCompleteCount;
                                    // Comparing the new state with the stored _goodsok and
                                    // completeCount is what sets flag.
                                    bool pkgIsCompleteValue = pkgDetailList[j]["_goodsok"] != null && pkgDetailList[j]["_goodsok"].Value<bool>();
                                    double pkgCompleteCountValue = double.Parse(GetValueFromJToken(pkgDetailList[j], "completeCount", "0"));
                                    if (pkgIsCompleteBool != pkgIsCompleteValue || pkgCompleteCount != pkgCompleteCountValue)
                                    {
                                        flag = true;
                                    }
                                    pkgDetailList[j]["_goodsok"] = pkgIsCompleteBool;
                                    if (pkgIsCompleteBool && !pkgIsCompleteValue)
                                    {
                                        // The served time is set only when the item becomes
                                        // complete.
                                        pkgDetailList[j]["dishServedTm"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    pkgDetailList[j]["completeCount"] = pkgCompleteCount;
                                    if (pkgIsCompleteBool == false)
                                    {
                                        pkgGoodsOk = false;
                                    }
                                    // An unfinished sub-dish clears fullDish only when
                                    // DetailTypeCheck counts it as a kitchen dish.
                                    if (pkgIsCompleteBool == false && DetailTypeCheck(pkgDetailList[j]))
                                    {
                                        fullDish = false;
                                    }
                                }
                            }
                            // The parent's stored _goodsok is compared with the combined sub-dish
                            // result and then overwritten with it.
                            bool goodsIsComplete = orderList[i]["_goodsok"] != null && orderList[i]["_goodsok"].Value<bool>();
                            if (goodsIsComplete != pkgGoodsOk)
                            {
                                flag = true;
                            }
                            orderList[i]["_goodsok"] = pkgGoodsOk;
                            if (pkgGoodsOk == false && DetailTypeCheck(orderList[i]))
                            {
                                fullDish = false;
                            }
                        }
                        else
                        {
                            // Plain lines use the same rule against their own KDS detail, and
                            // dishServedTm is stamped only on the change from not complete to
                            // complete.
                            bool isComplete = kdsDetail.dishCompleteCount >= double.Parse(kdsDetail.goodsNumber);
                            double completeCount = isComplete ? 0 : kdsDetail.dishCompleteCount;
                            bool isCompleteValue = orderList[i]["_goodsok"] != null && orderList[i]["_goodsok"].Value<bool>();
                            double completeCountValue = double.Parse(GetValueFromJToken(orderList[i], "completeCount", "0"));
                            if (isComplete != isCompleteValue || completeCount != completeCountValue)
                            {
                                flag = true;
                            }
                            orderList[i]["_goodsok"] = isComplete;
                            if (isComplete && !isCompleteValue)
                            {
                                orderList[i]["dishServedTm"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            orderList[i]["completeCount"] = completeCount;
                            if (isComplete == false && DetailTypeCheck(orderList[i]))
                            {
                                fullDish = false;
                            }
                        }
                    }
                }
                // On a change, fullDish is written to both the table's statusJson and the
                // statusInfo node inside detailJson. updateTm is zeroed before the table is saved
                // to MealCacheData.
                if (flag)
                {
                    JToken statusJson = JObject.Parse(table.statusJson);
                    statusJson["fullDish"] = fullDish;
                    statusInfo["fullDish"] = fullDish;
                    table.detailJson = JsonConvert.SerializeObject(tableJson);
                    table.statusJson = JsonConvert.SerializeObject(statusJson);
                    table.updateTm = 0;
                    MealCacheData.SetTableDetail(table);
                }

            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "KDSOrderCompleteCountToTable", ex.Message);
            }
        }
        /// <summary>
        /// Decides whether a table line counts toward fullDish. Returned dishes (dishState "0") and
        /// lines whose detailType, goodsName or specGoodsName appear in UnKdsDetailType or
        /// UnKdsGoodsName are excluded.
        /// </summary>
        private bool DetailTypeCheck(JToken orderItem)
        {
            if (GetValueFromJToken(orderItem, "dishState", "") == "0")//退菜不影响划菜
            {
                return false;
            }
            if (UnKdsDetailType.Contains(GetValueFromJToken(orderItem, "detailType", "")))
            {
                return false;
            }
            if (UnKdsGoodsName.Contains(GetValueFromJToken(orderItem, "goodsName", "")))
            {
                return false;
            }
            if (UnKdsGoodsName.Contains(GetValueFromJToken(orderItem, "specGoodsName", "")))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Exact, case-sensitive match that returns the first line with that third-party number, or
        /// null.
        /// </summary>
        private KDSOrderDetail GetKDSDetailByThirdDetailNo(KDSOrder order, string thirdDetailNo)
        {
            return order.detailList.Find(o => thirdDetailNo.Equals(o.thirdDetailNo));
        }
        /// <summary>
        /// Same lookup among one line's package sub-dishes.
        /// </summary>
        private KDSOrderDetail GetKDSPkgDetailByThirdDetailNo(KDSOrderDetail kdsDetail, string pkgThirdDetailNo)
        {
            return kdsDetail.packageDetailList.Find(o => pkgThirdDetailNo.Equals(o.thirdDetailNo));
        }


        /// <summary>
        /// Reads the goods id list cached for a device serial under the key "KDSGoodsIds_" plus
        /// that serial. An empty serial or a missing cache entry yields an empty array.
        /// </summary>
        public string[] GetGoodsIdsBySN(string appSn)
        {
            string[] goodsIds = new string[0];
            if (!string.IsNullOrEmpty(appSn))
            {
                string kdsSplitGoodsIdsJson = CommCacheData.getItem("KDSGoodsIds" + "_" + appSn);
                if (!string.IsNullOrEmpty(kdsSplitGoodsIdsJson))
                {
                    goodsIds = JsonConvert.DeserializeObject<string[]>(kdsSplitGoodsIdsJson);
                }
            }
            return goodsIds;
        }




        /// <summary>
        /// KDS订单状态变更
        /// </summary>
        /// <param name="appSn"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        private string KDSOrderStateChange(string appSn, KDSOrder order, string printType = "", string canPrint = "", List<KDSOrderPrintOperateDetailNo> operateDetailNos = null, string operateSceneType = "")
        {
            // The whole method runs under _locker, so calls that take the same lock never change
            // the needPrints queue at the same time.
            lock (_locker)
            {
                string result = string.Empty;
                bool exist = false;
                // The queue key is the third-party order number when present, else the numeric
                // one, which matches the key used for finish-order records.
                string _orderNo = string.IsNullOrEmpty(order.thirdOrderNo) ? order.orderNo.ToString() : order.thirdOrderNo;
                CashRegisterApp.Common.LogManager.Log.Write(LogType.DishPrint, "KDSOrderStateChange", "订单号" + _orderNo+"开始执行订单变更打印");
                // Every queued entry for the same device and order has its order and print
                // settings replaced; when none exists, a new entry is appended.
                for (int i = 0; i < needPrints.Count; i++)
                {
                    if (needPrints[i].appSn == appSn && needPrints[i].orderNo == _orderNo)
                    {
                        needPrints[i].order = order;
                        needPrints[i].printType = printType;
                        needPrints[i].canPrint = canPrint;
                        needPrints[i].operateDetailNos = operateDetailNos;
                        exist = true;
                    }
                }
                if (!exist)
                {
                    needPrints.Add(new KDSOrderNeedPrint
                    {
                        appSn = appSn,
                        orderNo = _orderNo,
                        order = order,
                        printType = printType,
                        canPrint = canPrint,
                        operateDetailNos = operateDetailNos
                    });
                }
                if (needPrints.Count == 0)
                {
                    return result;
                }
                // Each queued entry is printed with its own device serial and print settings. The
                // print data and the print call both take the order passed to this call.
                for (int i = 0; i < needPrints.Count; i++)
                {
                    try
                    {
                        KitChenGoodsComplatePrintData printData = GetDishComplatePrintData2(needPrints[i].appSn, order, true);
                        //如果操作场景类型不为订单操作（菜品操作）的话，则不打印
                        if (!string.IsNullOrEmpty(operateSceneType))
                        {
                            // A non-empty scene type other than "03" skips printing for that entry
                            // after its print data is built, while an empty scene type always
                            // prints.
                            if (operateSceneType != "03")
                            {
                                CashRegisterApp.Common.LogManager.Log.Write(LogType.DishPrint, "KDSOrderStateChange", "操作场景类型不为03，跳过打印" + operateSceneType);
                                continue;
                            }
                        }
                        result = DishComplatePrintExec(needPrints[i].appSn, order, needPrints[i].printType, needPrints[i].canPrint, needPrints[i].operateDetailNos, printData);
                        CashRegisterApp.Common.LogManager.Log.Write(LogType.DishPrint, "KDSOrderStateChange", "订单号" + _orderNo+"执行订单变更打印完成"+order.printJson);
                    }
                    catch (Exception ex)
                    {
                        // A failure for one entry is logged with its stack trace, and the loop
                        // moves on to the next entry.
                        CashRegisterApp.Common.LogManager.Log.Write(LogType.Error, "KDS划菜打印", ex.Message + ex.StackTrace);
                    }
                }
                // The queue is emptied after one pass, so skipped or failed entries are not
                // retried. result holds the last print's return value, or empty when none ran.
                needPrints.Clear();
                return result;
            }
        }
    }
}
