/*
 * Records kitchen-display (KDS) dish progress for an order and queues and prints "dish complete"
 * slips. The update methods read an order's stored per-dish JSON from a FinishOrder: the
 * count-based format lives in res1 and the older complete/finished format in detailCxt. They match
 * request items against the order's details and package sub-items, overwrite the in-memory detail
 * counts, merge the results into the stored list and write the JSON back through KdsCacheData.
 * State changes are added to the shared needPrints list under _locker. A single thread-pool
 * worker, guarded by _started, drains the list and sends each entry to the kitchen printer.
 */
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CashRegisterAppMealService
{
    public partial class KdsBusiness
    {
        #region 
        /// <summary>
        /// 将orderRes订单数据映射到数据库
        /// </summary>
        /// <param name="order"></param>
        /// <param name="finishOrder"></param>
        /// <param name="kdsArr"></param>
        /// <param name="req"></param>
        private void ChangeCompleteNumToFinishOrder2(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, KDSCompleteNumReqData req)
        {
            // Empty container used when the order has no stored count data yet. It takes its
            // orderNo from finishOrder so the serialized result stays keyed to the same order.
            FinishOrderKdsData2 orderKds = new FinishOrderKdsData2()
            {
                orderNo = finishOrder.orderNo,
                KdsDetail2 = new List<FinishOrderKdsDetail2>()
            };
            if (!string.IsNullOrEmpty(finishOrder.res1))
            {
                // Stored JSON replaces the default container as a whole, so entries saved by
                // earlier requests are kept and updated by the merge below.
                orderKds = Newtonsoft.Json.JsonConvert.DeserializeObject<FinishOrderKdsData2>(finishOrder.res1);
            }
            // Collects the entries built for this request. It is merged into orderKds only after
            // the scan, so the scan itself never touches stored data.
            List<FinishOrderKdsDetail2> setList = new List<FinishOrderKdsDetail2>();
            // A top-level detail that has a third-party detail number is matched only by that
            // number. A detail without one falls back to its local detailNo, and only when that is
            // above zero.
            for (int i = 0; i < order.detailList.Count; i++)
            {
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo))
                {
                    if (req.thridDetailNo == order.detailList[i].thirdDetailNo)
                    {
                        var kds = new FinishOrderKdsDetail2();
                        kds.detailNo = req.thridDetailNo;
                        // shortNo keeps the local detail number next to the third-party one. The
                        // merge below can then find a stored entry that was first saved under the
                        // local number.
                        if (order.detailList[i].detailNo > 0)
                        {
                            kds.shortNo = order.detailList[i].detailNo;
                        }
                        kds.dishCompleteCount = req.dishCompleteCount;
                        kds.dishStartCount = req.dishStartCount;
                        kds.dishPeiCount = req.dishPeiCount;
                        kds.dishWaitMakeCount = req.dishWaitMakeCount;
                        kds.dishWaitTranferCount = req.dishWaitTranferCount;
                        kds.dishCompleteCount = req.dishCompleteCount;
                        // Local time with seconds precision. The same string goes into the stored
                        // entry and into the detail's dishFinishTm, so both carry the same moment.
                        kds.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                        //更新
                        order.detailList[i].dishCompleteCount = req.dishCompleteCount;
                        order.detailList[i].dishStartCount = req.dishStartCount;
                        order.detailList[i].dishPeiCount = req.dishPeiCount;
                        order.detailList[i].dishWaitMakeCount = req.dishWaitMakeCount;
                        order.detailList[i].dishWaitTranferCount = req.dishWaitTranferCount;
                        order.detailList[i].dishFinishTm = kds.updateTm;

                        // Besides building the stored entry, the counts above were also copied
                        // onto the in-memory order detail. Callers that keep using order see the
                        // new values.
                        setList.Add(kds);
                        // Leaves the whole detail scan. At most one top-level detail is updated
                        // per request, and the package scan of that detail is skipped.
                        break;
                    }
                }
                else if (order.detailList[i].detailNo > 0 && req.detailNo == order.detailList[i].detailNo)
                {
                    // Local-number path: detailNo and shortNo both come from the request number,
                    // so a stored entry keyed by that number matches directly.
                    var kds = new FinishOrderKdsDetail2();
                    kds.detailNo = req.detailNo.ToString();
                    kds.shortNo = req.detailNo;
                    kds.dishCompleteCount = req.dishCompleteCount;
                    kds.dishStartCount = req.dishStartCount;
                    kds.dishPeiCount = req.dishPeiCount;
                    kds.dishWaitMakeCount = req.dishWaitMakeCount;
                    kds.dishWaitTranferCount = req.dishWaitTranferCount;
                    kds.dishCompleteCount = req.dishCompleteCount;
                    kds.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    //更新
                    order.detailList[i].dishCompleteCount = req.dishCompleteCount;
                    order.detailList[i].dishStartCount = req.dishStartCount;
                    order.detailList[i].dishPeiCount = req.dishPeiCount;
                    order.detailList[i].dishWaitMakeCount = req.dishWaitMakeCount;
                    order.detailList[i].dishWaitTranferCount = req.dishWaitTranferCount;
                    order.detailList[i].dishFinishTm = kds.updateTm;

                    setList.Add(kds);
                    break;
                }
                // Reached only for details that did not match above. Package goods are flagged
                // with the string "1", and their sub-items are matched by the same
                // third-number-first rule.
                if (order.detailList[i].isPackageGoods == "1")
                {
                    for (int k = 0; k < order.detailList[i].packageDetailList.Count; k++)
                    {
                        if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[k].thirdDetailNo))
                        {
                            if (req.thridDetailNo == order.detailList[i].packageDetailList[k].thirdDetailNo)
                            {
                                var kds = new FinishOrderKdsDetail2();
                                kds.detailNo = req.thridDetailNo;
                                if (order.detailList[i].packageDetailList[k].detailNo > 0)
                                {
                                    // For a sub-item matched by its third-party number, the local
                                    // number is kept in shortNo, as for top-level details.
                                    kds.shortNo = order.detailList[i].packageDetailList[k].detailNo;
                                }

                                kds.dishCompleteCount = req.dishCompleteCount;
                                kds.dishStartCount = req.dishStartCount;
                                kds.dishPeiCount = req.dishPeiCount;
                                kds.dishWaitMakeCount = req.dishWaitMakeCount;
                                kds.dishWaitTranferCount = req.dishWaitTranferCount;
                                kds.dishCompleteCount = req.dishCompleteCount;
                                kds.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                                //更新
                                order.detailList[i].packageDetailList[k].dishCompleteCount = req.dishCompleteCount;
                                order.detailList[i].packageDetailList[k].dishStartCount = req.dishStartCount;
                                order.detailList[i].packageDetailList[k].dishPeiCount = req.dishPeiCount;
                                order.detailList[i].packageDetailList[k].dishWaitMakeCount = req.dishWaitMakeCount;
                                order.detailList[i].packageDetailList[k].dishWaitTranferCount = req.dishWaitTranferCount;
                                // The completion time is stamped on the parent package detail, not
                                // on the sub-item.
                                order.detailList[i].dishFinishTm = kds.updateTm;

                                setList.Add(kds);
                                // Leaves only the sub-item loop. The outer scan then goes on with
                                // the next detail.
                                break;
                            }
                        }
                        else if (order.detailList[i].packageDetailList[k].detailNo > 0 && req.detailNo == order.detailList[i].packageDetailList[k].detailNo)
                        {
                            var kds = new FinishOrderKdsDetail2();
                            kds.detailNo = req.detailNo.ToString();
                            kds.shortNo = req.detailNo;
                            kds.dishCompleteCount = req.dishCompleteCount;
                            kds.dishStartCount = req.dishStartCount;
                            kds.dishPeiCount = req.dishPeiCount;
                            kds.dishWaitMakeCount = req.dishWaitMakeCount;
                            kds.dishWaitTranferCount = req.dishWaitTranferCount;
                            kds.dishCompleteCount = req.dishCompleteCount;
                            kds.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                            //更新
                            order.detailList[i].packageDetailList[k].dishCompleteCount = req.dishCompleteCount;
                            order.detailList[i].packageDetailList[k].dishStartCount = req.dishStartCount;
                            order.detailList[i].packageDetailList[k].dishPeiCount = req.dishPeiCount;
                            order.detailList[i].packageDetailList[k].dishWaitMakeCount = req.dishWaitMakeCount;
                            order.detailList[i].packageDetailList[k].dishWaitTranferCount = req.dishWaitTranferCount;
                            // As in the third-number branch, the parent detail gets the finish
                            // time.
                            order.detailList[i].dishFinishTm = kds.updateTm;

                            setList.Add(kds);
                            // Ends the sub-item scan for this package only, as above.
                            break;
                        }
                    }
                }
            }

            // Merge step: each new entry overwrites a stored entry with the same key, or is
            // appended when none exists.
            for (int i = 0; i < setList.Count; i++)
            {
                bool finded = false;
                for (int k = 0; k < orderKds.KdsDetail2.Count; k++)
                {
                    // A stored entry saved under the local number also matches. Example: a stored
                    // entry with detailNo "12" matches a new entry whose shortNo is 12, even when
                    // the new detailNo is the third-party number.
                    var findedByShortNo = orderKds.KdsDetail2[k].detailNo == setList[i].shortNo.ToString();

                    if (orderKds.KdsDetail2[k].detailNo == setList[i].detailNo || findedByShortNo)
                    {
                        if (findedByShortNo)
                        {
                            // Re-keys the stored entry to the third-party number, so later
                            // requests match it directly by detailNo.
                            orderKds.KdsDetail2[k].detailNo = setList[i].detailNo;
                        }
                        orderKds.KdsDetail2[k].dishWaitMakeCount = setList[i].dishWaitMakeCount;
                        orderKds.KdsDetail2[k].dishWaitTranferCount = setList[i].dishWaitTranferCount;
                        orderKds.KdsDetail2[k].dishStartCount = setList[i].dishStartCount;
                        orderKds.KdsDetail2[k].dishPeiCount = setList[i].dishPeiCount;
                        orderKds.KdsDetail2[k].dishCompleteCount = setList[i].dishCompleteCount;
                        // The timestamp is overwritten along with the counts, so the stored entry
                        // reflects the latest update.
                        orderKds.KdsDetail2[k].updateTm = setList[i].updateTm;
                        finded = true;
                        break;
                    }
                }
                if (!finded)
                {
                    // No stored entry had this key, so the new entry is added as is, including its
                    // shortNo.
                    orderKds.KdsDetail2.Add(setList[i]);
                }
            }

            // The whole merged container is written back to res1, including entries this request
            // did not touch.
            finishOrder.res1 = Newtonsoft.Json.JsonConvert.SerializeObject(orderKds);
            // An order in state "05" is moved to "03" only when this request updated at least one
            // entry. Other states are left alone.
            if (finishOrder.orderState == "05")
            {
                if (setList.Count > 0)
                {
                    finishOrder.orderState = "03";
                }
            }
            // Saves res1 and the possibly changed orderState through the cache layer.
            KdsCacheData.SetFinishOrderRes1(finishOrder);
        }


        /// <summary>
        /// 将orderRes订单数据映射到数据库
        /// </summary>
        /// <param name="order"></param>
        /// <param name="finishOrder"></param>
        /// <param name="kdsArr"></param>
        /// <param name="req"></param>
        private void CancelKDSDishStatusToFinishOrder(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, CancelKDSDishReqData req)
        {
            // Older stored format: per-dish completeCount and dishHasFinish strings in detailCxt
            // instead of the count fields kept in res1.
            FinishOrderKdsData orderKds = new FinishOrderKdsData()
            {
                orderNo = finishOrder.orderNo,
                KdsDetail = new List<FinishOrderKdsDetail>()
            };
            // Existing detailCxt JSON replaces the empty default, so earlier entries survive the
            // merge below.
            if (!string.IsNullOrEmpty(finishOrder.detailCxt))
            {
                orderKds = Newtonsoft.Json.JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
            }
            List<FinishOrderKdsDetail> setList = new List<FinishOrderKdsDetail>();
            // Unlike the count update, there is no break here. Every detail whose number is in the
            // request lists is reset in one call.
            for (int i = 0; i < order.detailList.Count; i++)
            {
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo))
                {
                    // The third-party number is looked up in req.thirdDetailList. The local number
                    // is used only for details without one.
                    if (req.thirdDetailList.Contains(order.detailList[i].thirdDetailNo))
                    {
                        var kds = new FinishOrderKdsDetail();
                        kds.detailNo = order.detailList[i].thirdDetailNo;
                        // A cancel resets both fields to "0" rather than removing the entry. The
                        // stored entry stays but reads as not done.
                        kds.completeCount = "0";
                        kds.dishHasFinish = "0";
                        setList.Add(kds);
                    }
                }
                else if (order.detailList[i].detailNo > 0 && req.detailList.Contains(order.detailList[i].detailNo))
                {
                    var kds = new FinishOrderKdsDetail();
                    kds.detailNo = order.detailList[i].detailNo.ToString();
                    kds.completeCount = "0";
                    kds.dishHasFinish = "0";
                    setList.Add(kds);
                }

                // Runs for every package detail, whether or not the detail itself matched above.
                if (order.detailList[i].isPackageGoods == "1")
                {
                    for (int k = 0; k < order.detailList[i].packageDetailList.Count; k++)
                    {
                        // Sub-items are checked against both request lists independently. A
                        // sub-item found in both gets two entries, one per key.
                        if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[k].thirdDetailNo) && req.thirdDetailList.Contains(order.detailList[i].packageDetailList[k].thirdDetailNo))
                        {
                            var kds = new FinishOrderKdsDetail();
                            kds.detailNo = order.detailList[i].packageDetailList[k].thirdDetailNo;
                            kds.dishHasFinish = "0";
                            kds.completeCount = "0";
                            setList.Add(kds);
                        }

                        // Local-number match for a sub-item. Its key is the number's string form,
                        // e.g. 7 becomes "7".
                        if (order.detailList[i].packageDetailList[k].detailNo > 0 && req.detailList.Contains(order.detailList[i].packageDetailList[k].detailNo))
                        {
                            var kds = new FinishOrderKdsDetail();
                            kds.detailNo = order.detailList[i].packageDetailList[k].detailNo.ToString();
                            kds.dishHasFinish = "0";
                            kds.completeCount = "0";
                            setList.Add(kds);
                        }
                    }
                }
            }

            // Merge by exact detailNo only. This format has no shortNo, so an entry saved under a
            // different key is not re-keyed.
            for (int i = 0; i < setList.Count; i++)
            {
                bool finded = false;
                for (int k = 0; k < orderKds.KdsDetail.Count; k++)
                {
                    if (orderKds.KdsDetail[k].detailNo == setList[i].detailNo)
                    {
                        // Only the two reset fields are overwritten. Any other stored fields of
                        // the entry are kept.
                        orderKds.KdsDetail[k].completeCount = setList[i].completeCount;
                        orderKds.KdsDetail[k].dishHasFinish = setList[i].dishHasFinish;
                        finded = true;
                        break;
                    }
                }
                if (!finded)//如果没找到，追加，过滤修改的
                {
                    orderKds.KdsDetail.Add(setList[i]);
                }
            }
            if (finishOrder == null)
            {
                finishOrder = new FinishOrder()
                {
                    detailCxt = "", orderCxt = "", orderNo = order.thirdOrderNo, orderState = order.orderState, orderTm = order.payTm, src = "2", ver = "1"
                };
                KdsCacheData.SaveSyncOrders(new List<FinishOrder>() { finishOrder });
            }
            // The merged list is written back to detailCxt, not res1.
            finishOrder.detailCxt = JsonConvert.SerializeObject(orderKds);
            // Same state rule as the count update: "05" becomes "03" only when something was
            // reset.
            if (finishOrder.orderState == "05")
            {
                if (setList.Count > 0)
                {
                    finishOrder.orderState = "03";
                }
            }
            // Saves detailCxt and the state through the cache layer.
            KdsCacheData.SetFinishOrderDetailCxt(finishOrder);
        }

        /// <summary>
        /// 将orderRes订单数据映射到数据库
        /// </summary>
        /// <param name="order"></param>
        /// <param name="finishOrder"></param>
        /// <param name="kdsArr"></param>
        /// <param name="req"></param>
        private void CancelKDSDishStatusToFinishOrder2(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, CancelKDSDishReqData req)
        {
            // All matching and merging happens in UpdateKdsData2. This method only stores its
            // result and adjusts the state.
            var orderKds = UpdateKdsData2(order, finishOrder, req.dishOperateList);

            finishOrder.res1 = Newtonsoft.Json.JsonConvert.SerializeObject(orderKds);
            if (finishOrder.orderState == "05")
            {
                // Here the state change does not depend on whether any dish matched. Any "05"
                // order becomes "03" once this runs.
                finishOrder.orderState = "03";
            }
            // Saves res1 and orderState through the cache layer.
            KdsCacheData.SetFinishOrderRes1(finishOrder);
        }

        /// <summary>
        /// 创建数据库存储是否完成的order
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        private FinishOrder CreateFinishOrderForData2(KDSOrder order)
        {
            // Looks up the cached FinishOrder by both the local and the third-party order numbers.
            // The lookup name suggests orderCxt is not loaded.
            FinishOrder finishOrder = KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo(order.orderNo.ToString(), order.thirdOrderNo);
            if (finishOrder != null)
            {
                return finishOrder;
            }
            else
            {
                // When none is cached, a blank FinishOrder is returned without being saved.
                // Storing it is left to the later Set calls made with it.
                return new FinishOrder()
                {
                    res1 = "",
                    res2 = "",
                    detailCxt = "",
                    orderCxt = "",
                    orderNo = string.IsNullOrEmpty(order.thirdOrderNo) ? order.orderNo.ToString() : order.thirdOrderNo,
                    orderState = order.orderState,
                    orderTm = order.payTm,
                    src = "2",
                    ver = "1"
                };
            }
        }

        /// <summary>
        /// Applies a batch of dish operations and returns the merged res1 container. Unlike the
        /// single-item update, it does not serialize or save anything, but it does change the
        /// passed order's details in place.
        /// </summary>
        private FinishOrderKdsData2 UpdateKdsData2(KDSOrder order, FinishOrder finishOrder, List<DishOperateData> dishOperateList)
        {

            // Same empty default as the single-item update, keyed by the finish order's number.
            FinishOrderKdsData2 orderKds = new FinishOrderKdsData2()
            {
                orderNo = finishOrder.orderNo,
                KdsDetail2 = new List<FinishOrderKdsDetail2>()
            };
            // Stored res1 JSON, when present, replaces the default.
            if (!string.IsNullOrEmpty(finishOrder.res1))
            {
                orderKds = Newtonsoft.Json.JsonConvert.DeserializeObject<FinishOrderKdsData2>(finishOrder.res1);
            }
            List<FinishOrderKdsDetail2> setList = new List<FinishOrderKdsDetail2>();
            // Each detail is matched against every operation. A null or empty dishOperateList
            // leaves setList empty and returns the stored data unchanged.
            for (int i = 0; i < order.detailList.Count; i++)
            {
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo))
                {
                    if (dishOperateList != null && dishOperateList.Count > 0)
                    {
                        // First operation with the same third-party number wins. The break leaves
                        // only this foreach, so later details are still processed and several
                        // details can be updated in one call.
                        foreach (var item in dishOperateList)
                        {
                            if (item.thirdDetailNo == order.detailList[i].thirdDetailNo)
                            {
                                var kds = new FinishOrderKdsDetail2();
                                kds.detailNo = item.thirdDetailNo;
                                if (order.detailList[i].detailNo > 0)
                                {
                                    // Keeps the local number as shortNo so the merge can re-key a
                                    // stored entry saved under it.
                                    kds.shortNo = order.detailList[i].detailNo;
                                }
                                kds.dishCompleteCount = item.dishCompleteCount;
                                kds.dishStartCount = item.dishStartCount;
                                kds.dishPeiCount = item.dishPeiCount;
                                kds.dishWaitMakeCount = item.dishWaitMakeCount;
                                kds.dishWaitTranferCount = item.dishWaitTranferCount;
                                // One timestamp per matched detail, shared by the stored entry and
                                // dishFinishTm.
                                kds.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                                //更新
                                order.detailList[i].dishCompleteCount = item.dishCompleteCount;
                                order.detailList[i].dishStartCount = item.dishStartCount;
                                order.detailList[i].dishPeiCount = item.dishPeiCount;
                                order.detailList[i].dishWaitMakeCount = item.dishWaitMakeCount;
                                order.detailList[i].dishWaitTranferCount = item.dishWaitTranferCount;
                                order.detailList[i].dishFinishTm = kds.updateTm;

                                setList.Add(kds);
                                break;
                            }
                        }
                    }
                }
                else if (order.detailList[i].detailNo > 0 && dishOperateList != null && dishOperateList.Count > 0)
                {
                    // Local-number path for details without a third-party number. The first
                    // operation with an equal detailNo wins.
                    foreach (var item in dishOperateList)
                    {
                        if (item.detailNo == order.detailList[i].detailNo)
                        {
                            var kds = new FinishOrderKdsDetail2();
                            kds.detailNo = item.detailNo.ToString();
                            // Both keys come from the operation's number here, so the merge
                            // matches by detailNo or shortNo alike.
                            kds.shortNo = item.detailNo;
                            kds.dishCompleteCount = item.dishCompleteCount;
                            kds.dishStartCount = item.dishStartCount;
                            kds.dishPeiCount = item.dishPeiCount;
                            kds.dishWaitMakeCount = item.dishWaitMakeCount;
                            kds.dishWaitTranferCount = item.dishWaitTranferCount;
                            kds.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                            //更新
                            order.detailList[i].dishCompleteCount = item.dishCompleteCount;
                            order.detailList[i].dishStartCount = item.dishStartCount;
                            order.detailList[i].dishPeiCount = item.dishPeiCount;
                            order.detailList[i].dishWaitMakeCount = item.dishWaitMakeCount;
                            order.detailList[i].dishWaitTranferCount = item.dishWaitTranferCount;
                            order.detailList[i].dishFinishTm = kds.updateTm;

                            setList.Add(kds);
                            break;
                        }
                    }
                }

                //套餐
                if (order.detailList[i].isPackageGoods == "1")
                {
                    // Package sub-items follow the same third-number-first rule, with the parent
                    // detail receiving dishFinishTm.
                    for (int k = 0; k < order.detailList[i].packageDetailList.Count; k++)
                    {
                        if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[k].thirdDetailNo))
                        {
                            if (dishOperateList != null && dishOperateList.Count > 0)
                            {
                                // First operation matching the sub-item's third-party number is
                                // used; later operations with the same number are ignored.
                                foreach (var item in dishOperateList)
                                {
                                    if (item.thirdDetailNo == order.detailList[i].packageDetailList[k].thirdDetailNo)
                                    {
                                        var kds = new FinishOrderKdsDetail2();
                                        kds.detailNo = item.thirdDetailNo;
                                        if (order.detailList[i].packageDetailList[k].detailNo > 0)
                                        {
                                            kds.shortNo = order.detailList[i].packageDetailList[k].detailNo;
                                        }
                                        kds.dishCompleteCount = item.dishCompleteCount;
                                        kds.dishStartCount = item.dishStartCount;
                                        kds.dishPeiCount = item.dishPeiCount;
                                        kds.dishWaitMakeCount = item.dishWaitMakeCount;
                                        kds.dishWaitTranferCount = item.dishWaitTranferCount;
                                        kds.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                        //更新
                                        order.detailList[i].packageDetailList[k].dishCompleteCount = item.dishCompleteCount;
                                        order.detailList[i].packageDetailList[k].dishStartCount = item.dishStartCount;
                                        order.detailList[i].packageDetailList[k].dishPeiCount = item.dishPeiCount;
                                        order.detailList[i].packageDetailList[k].dishWaitMakeCount = item.dishWaitMakeCount;
                                        order.detailList[i].packageDetailList[k].dishWaitTranferCount = item.dishWaitTranferCount;
                                        // As in the single-item update, the finish time is stamped
                                        // on the parent package detail.
                                        order.detailList[i].dishFinishTm = kds.updateTm;

                                        setList.Add(kds);
                                        break;
                                    }
                                }
                            }
                        }
                        else if (order.detailList[i].packageDetailList[k].detailNo > 0 && dishOperateList != null && dishOperateList.Count > 0)
                        {
                            // Local-number fallback for sub-items without a third-party number.
                            foreach (var item in dishOperateList)
                            {
                                if (item.detailNo == order.detailList[i].packageDetailList[k].detailNo)
                                {
                                    var kds = new FinishOrderKdsDetail2();
                                    kds.detailNo = item.detailNo.ToString();
                                    kds.shortNo = item.detailNo;
                                    kds.dishCompleteCount = item.dishCompleteCount;
                                    kds.dishStartCount = item.dishStartCount;
                                    kds.dishPeiCount = item.dishPeiCount;
                                    kds.dishWaitMakeCount = item.dishWaitMakeCount;
                                    kds.dishWaitTranferCount = item.dishWaitTranferCount;
                                    kds.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                                    //更新
                                    order.detailList[i].packageDetailList[k].dishCompleteCount = item.dishCompleteCount;
                                    order.detailList[i].packageDetailList[k].dishStartCount = item.dishStartCount;
                                    order.detailList[i].packageDetailList[k].dishPeiCount = item.dishPeiCount;
                                    order.detailList[i].packageDetailList[k].dishWaitMakeCount = item.dishWaitMakeCount;
                                    order.detailList[i].packageDetailList[k].dishWaitTranferCount = item.dishWaitTranferCount;
                                    order.detailList[i].dishFinishTm = kds.updateTm;

                                    setList.Add(kds);
                                    break;
                                }
                            }
                        }

                    }
                }
            }

            // Same merge as the single-item update: overwrite on a detailNo or shortNo match,
            // re-key on a shortNo match, otherwise append.
            for (int i = 0; i < setList.Count; i++)
            {
                bool finded = false;
                for (int k = 0; k < orderKds.KdsDetail2.Count; k++)
                {
                    // Example: a stored "12" entry matches a new entry whose shortNo is 12 and is
                    // renamed to that entry's detailNo.
                    var findedByShortNo = orderKds.KdsDetail2[k].detailNo == setList[i].shortNo.ToString();

                    if (orderKds.KdsDetail2[k].detailNo == setList[i].detailNo || findedByShortNo)
                    {
                        if (findedByShortNo)
                        {
                            orderKds.KdsDetail2[k].detailNo = setList[i].detailNo;
                        }
                        orderKds.KdsDetail2[k].dishWaitMakeCount = setList[i].dishWaitMakeCount;
                        orderKds.KdsDetail2[k].dishWaitTranferCount = setList[i].dishWaitTranferCount;
                        orderKds.KdsDetail2[k].dishStartCount = setList[i].dishStartCount;
                        orderKds.KdsDetail2[k].dishPeiCount = setList[i].dishPeiCount;
                        orderKds.KdsDetail2[k].dishCompleteCount = setList[i].dishCompleteCount;
                        orderKds.KdsDetail2[k].updateTm = setList[i].updateTm;
                        finded = true;
                        break;
                    }
                }
                if (!finded)
                {
                    orderKds.KdsDetail2.Add(setList[i]);
                }
            }
            // The caller serializes and stores this container. Nothing is written to the cache
            // here.
            return orderKds;
        }

        /// <summary>
        /// 获取GoodsIds
        /// </summary>
        /// <param name="appSn"></param>
        /// <returns></returns>
        public string[] GetGoodsIdsBySN(string appSn)
        {
            // Empty array, not null, is returned when the serial number is empty or nothing is
            // cached.
            string[] goodsIdsArry = new string[] { };
            if (!string.IsNullOrEmpty(appSn))
            {
                // The goods id list for a device is cached per serial number under a
                // "KDSGoodsIds_" prefix.
                string buffer = CommCacheData.getItem("KDSGoodsIds_" + appSn);
                if (!string.IsNullOrEmpty(buffer))
                {
                    // The cached value is expected to be a JSON string array.
                    goodsIdsArry = JsonConvert.DeserializeObject<string[]>(buffer);
                }
            }
            return goodsIdsArry;
        }

        private void KDSOrderStateChange(string appSn, KDSOrder order)
        {
            // needPrints is shared with the print worker, so both edits and the drain happen under
            // _locker.
            lock (_locker)
            {
                var finded = false;
                // Print entries are keyed by device serial and order number, with the third-party
                // order number preferred over the local one.
                var orderNo = string.IsNullOrEmpty(order.thirdOrderNo) ? order.orderNo.ToString() : order.thirdOrderNo;
                // No break: every queued entry for the same device and order is pointed at the
                // newest order data. Changes made before the worker runs are printed once, with
                // the latest state.
                for (int i = 0; i < needPrints.Count; i++)
                {
                    if (needPrints[i].appSn == appSn && needPrints[i].orderNo == orderNo)
                    {
                        needPrints[i].order = order;
                        finded = true;
                    }
                }
                if (!finded)
                {
                    // First change for this device and order since the last drain adds a new
                    // entry.
                    needPrints.Add(new KDSOrderNeedPrint()
                    {
                        appSn = appSn,
                        orderNo = orderNo,
                        order = order
                    });
                }
            }
            // Called after the lock is released. It takes _locker itself and starts a worker only
            // if none is running.
            StartDishComplatePrint();
        }

        private static void StartDishComplatePrint()
        {
            // Only one worker is queued at a time. Entries added while it runs are printed by the
            // same worker before it stops.
            lock (_locker)
            {
                if (_started)
                {
                    return;
                }
                _started = true;
            }


            // The worker runs on a thread-pool thread, so the caller returns without waiting for
            // printing.
            ThreadPool.QueueUserWorkItem((obj) =>
            {
                while (true)
                {
                    //加打印
                    DishComplatePrint();
                    // _printTm records when the last print pass finished.
                    _printTm = DateTime.Now;
                    // The flag is cleared only once the queue is empty, so the next call can
                    // start a new worker.
                    lock (_locker)
                    {
                        if (needPrints.Count == 0)
                        {
                            _started = false;
                            break;
                        }
                    }
                }
            });

        }
        private static void DishComplatePrint()
        {
            // The lock is held for the whole pass, including the printer calls.
            // KDSOrderStateChange callers wait until the current batch is done.
            lock (_locker)
            {
                if (needPrints.Count == 0)
                {
                    return;
                }

                for (int i = 0; i < needPrints.Count; i++)
                {
                    try
                    {
                        // Each entry is printed separately. A failure affects only that entry and
                        // the loop moves on.
                        DishComplatePrintExec(needPrints[i].appSn, needPrints[i].order);
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged under the KDS log type with the message and stack
                        // trace.
                        Log.Write(LogType.KDS, "KDS划菜打印", ex.Message + ex.StackTrace);
                    }
                }
                // Clears every entry, including ones that failed, so a failed print is not
                // retried.
                needPrints.Clear();
            }

        }

        private static void DishComplatePrintExec(string appSn, KDSOrder order)
        {
            // Printer settings for the device are cached as JSON under "kitchenPrint_" plus the
            // serial number. Without them nothing is printed and no notify call is made.
            var printSetContent = CommCacheData.getItem("kitchenPrint_" + appSn);
            if (string.IsNullOrEmpty(printSetContent))
            {
                return;
            }

            // A missing setting or a non-numeric beep count or paper width throws here.
            // DishComplatePrint catches it and logs it.
            JToken printSetToken = JToken.Parse(printSetContent);
            string deviceType = printSetToken["_deviceType"].ToString();
            // An empty beep setting means zero beeps; any other value must parse as an integer.
            var beepTimes = string.IsNullOrEmpty(printSetToken["_beepTimes"].ToString()) ? 0 : int.Parse(printSetToken["_beepTimes"].ToString());
            // Device type "1" addresses the printer by IP; every other type uses the configured
            // device name.
            string deviceIPOrName = deviceType == "1" ? printSetToken["_deviceIp"].ToString() : printSetToken["_deviceName"].ToString();

            // Paper width must parse as an integer; it is passed to the print call along with the
            // payload.
            int pageWidth = int.Parse(printSetToken["_paperWidth"].ToString());
            // The slip payload comes from GetDishComplatePrintData. A null result means this slip
            // is not printed.
            var printData = GetDishComplatePrintData(appSn, order);
            // For device type "3" the configured name is replaced by a fixed printer name, after
            // the IP-or-name choice above.
            if (deviceType == "3")
            {
                deviceIPOrName = "KDS打印机";
            }
            // The payload is sent to the print call as a JSON string.
            if (printData != null)
                new HtmlEventBound().dishComplatePrint(deviceIPOrName, deviceType, beepTimes, pageWidth, JsonConvert.SerializeObject(printData), true);

            //新的
            var printData2 = GetDishComplatePrintData2(appSn, order);
            if (printData2 != null)
            {
                // A second slip is printed from GetDishComplatePrintData2, independent of whether
                // the first one was printed.
                new HtmlEventBound().dishComplatePrint(deviceIPOrName, deviceType, beepTimes, pageWidth, JsonConvert.SerializeObject(printData2), true);
                // The notify call runs only when the second slip exists and the cached "kdsCall"
                // setting is exactly "1".
                if (CommCacheData.getItem("kdsCall") == "1")
                {
                    KdsNotifyCall(order);
                }
            }
        } 
        #endregion
    }
}
