/*
 * Records kitchen-display progress for one order into a FinishOrder's cached JSON. The plain store
 * `detailCxt` holds a FinishOrderKdsData list of finish flags, finish times and completed counts.
 * The `res1` store holds FinishOrderKdsData2 per-stage counts. Each method loads the stored JSON,
 * or starts an empty record for the order number. It then builds entries from the order lines the
 * request names, keyed by `thirdDetailNo` when present and otherwise by `detailNo` as text. It
 * merges them into the stored list by key, writes the JSON back and hands the FinishOrder to
 * KdsCacheData. Finishing a whole order also sets state "05", calls CompleteOrder and may send a
 * notification, and a later count change in `res1` moves a "05" order back to "03".
 */
namespace CashRegisterAppMealService
{
    using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
    using System;
    using CashRegisterApp.Common.TransData.KDS.Models;
    using System.Collections.Generic;
    using CashRegisterApp.HtmlEventBound.Components;
    using Newtonsoft.Json;
    using CashRegisterApp.Common.DataAccess;
    using CashRegisterApp.Common.NetWork;
    using CashRegisterApp.Common.Tools;
    using System.Linq;
  

    public partial class KdsBusiness
    {
        /// <summary>
        /// Marks only the dishes listed in the request as finished, in `detailCxt`. A parent dish
        /// picked by either list also finishes every one of its package children, while an unpicked
        /// package parent lets its children be picked one by one.
        /// </summary>
        private void UpdateFinishStateToFinishOrder(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas.KDSDishFinishReqData req) {
            // Default record for an order with nothing stored yet, so the merge below starts from
            // an empty list.
            FinishOrderKdsData data = new FinishOrderKdsData {
                orderNo = finishOrder.orderNo,
                KdsDetail = new List<FinishOrderKdsDetail>()
            };
            // Stored JSON replaces the default whole, so earlier entries survive and are updated
            // in place by the merge.
            if (!string.IsNullOrEmpty(finishOrder.detailCxt)) {
                data = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
            }
            // New entries for this request only, merged into `data` afterwards so that each key is
            // updated once per match rather than appended again.
            List<FinishOrderKdsDetail> list = new List<FinishOrderKdsDetail>();
            for (int i = 0; i < order.detailList.Count; i++) {
                // First case: a line with a third-party number that the request lists in
                // `finishThirdDetailList`, which is matched by string.
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo) && req.finishThirdDetailList.Contains(order.detailList[i].thirdDetailNo)) {
                    FinishOrderKdsDetail detail = new FinishOrderKdsDetail();
                    detail.detailNo = order.detailList[i].thirdDetailNo;
                    // Finishing writes a completed count of "0", and the merge copies it over any
                    // count stored before for the same key.
                    detail.completeCount = "0";
                    detail.dishHasFinish = "1";
                    detail.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    list.Add(detail);
                    // Only package lines go on to their children; a plain line is done once its
                    // own entry is added.
                    if (!(order.detailList[i].isPackageGoods == "1")) {
                        continue;
                    }
                    for (int k = 0; k < order.detailList[i].packageDetailList.Count; k++) {
                        FinishOrderKdsDetail detail2 = new FinishOrderKdsDetail();
                        // Child key: `thirdDetailNo` when it is non-empty, else `detailNo` if
                        // positive, else the empty third number. For example, detailNo 0 and
                        // thirdDetailNo "" gives the key "".
                        string str = (order.detailList[i].packageDetailList[k].detailNo > 0L) ? order.detailList[i].packageDetailList[k].detailNo.ToString() : order.detailList[i].packageDetailList[k].thirdDetailNo;
                        if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[k].thirdDetailNo)) {
                            str = order.detailList[i].packageDetailList[k].thirdDetailNo;
                        }
                        detail2.detailNo = str;
                        detail2.dishHasFinish = "1";
                        detail2.completeCount = "0";
                        detail2.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        list.Add(detail2);
                    }
                    continue;
                }
                // Second case needs an empty `thirdDetailNo`, so a line carrying both numbers is
                // matched only through the third-party list above.
                if (string.IsNullOrEmpty(order.detailList[i].thirdDetailNo) && (order.detailList[i].detailNo > 0L) && req.finishDetailList.Contains(order.detailList[i].detailNo)) {
                    FinishOrderKdsDetail detail3 = new FinishOrderKdsDetail();
                    detail3.detailNo = order.detailList[i].detailNo.ToString();
                    detail3.completeCount = "0";
                    detail3.dishHasFinish = "1";
                    detail3.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    list.Add(detail3);
                    if (!(order.detailList[i].isPackageGoods == "1")) {
                        continue;
                    }
                    for (int m = 0; m < order.detailList[i].packageDetailList.Count; m++) {
                        FinishOrderKdsDetail detail4 = new FinishOrderKdsDetail();
                        // Here children are keyed by `detailNo` alone, even a child whose third
                        // number is set or whose `detailNo` is 0.
                        detail4.detailNo = order.detailList[i].packageDetailList[m].detailNo.ToString();
                        detail4.dishHasFinish = "1";
                        detail4.completeCount = "0";
                        detail4.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        list.Add(detail4);
                    }
                    continue;
                }
                // Third case: the parent line itself was not picked, so each child of a package is
                // checked against both request lists on its own.
                if (order.detailList[i].isPackageGoods == "1") {
                    for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++) {
                        // The two child checks are independent; a child whose two numbers are both
                        // listed adds two entries, one under each key.
                        if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[j].thirdDetailNo) && req.finishThirdDetailList.Contains(order.detailList[i].packageDetailList[j].thirdDetailNo)) {
                            FinishOrderKdsDetail detail5 = new FinishOrderKdsDetail();
                            detail5.detailNo = order.detailList[i].packageDetailList[j].thirdDetailNo;
                            detail5.dishHasFinish = "1";
                            detail5.completeCount = "0";
                            detail5.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            list.Add(detail5);
                        }
                       if(order.detailList[i].packageDetailList[j].detailNo > 0L && req.finishDetailList.Contains(order.detailList[i].packageDetailList[j].detailNo))  {
                            FinishOrderKdsDetail detail6 = new FinishOrderKdsDetail();
                            detail6.detailNo = order.detailList[i].packageDetailList[j].detailNo.ToString();
                            detail6.dishHasFinish = "1";
                            detail6.completeCount = "0";
                            detail6.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            list.Add(detail6);
                        }
                    }
                }
            }
            // Merge: each new entry updates the first stored entry with the same key, or is
            // appended if none matches.
            for (int i = 0; i < list.Count; i++) {
                bool flag = false;
                for (int j = 0; j < data.KdsDetail.Count; j++) {
                    // The `shortNo` alternative matches only when it is positive; the entries
                    // built above never assign `shortNo`.
                    if ((data.KdsDetail[j].detailNo == list[i].detailNo) || ((data.KdsDetail[j].detailNo == list[i].shortNo.ToString()) && (list[i].shortNo > 0L))) {
                        // Guarded copies leave the stored value alone when the new one is empty;
                        // from this method both are always non-empty.
                        if (!string.IsNullOrEmpty(list[i].completeCount)) {
                            data.KdsDetail[j].completeCount = list[i].completeCount;
                        }
                        // The check reads the stored state: an entry not yet finished, or with no
                        // finish time, takes the new time. Finishing a dish again keeps its first
                        // finish time.
                        if ((data.KdsDetail[j].dishHasFinish != "1") || string.IsNullOrEmpty(data.KdsDetail[j].dishFinishTm)) {
                            data.KdsDetail[j].dishFinishTm = list[i].dishFinishTm;
                        }
                        if (!string.IsNullOrEmpty(list[i].dishHasFinish)) {
                            data.KdsDetail[j].dishHasFinish = list[i].dishHasFinish;
                        }
                        flag = true;
                        break;
                    }
                }
                // An appended entry also becomes a match target for later entries in this same
                // loop, so a repeated key updates it instead of adding twice.
                if (!flag) {
                    data.KdsDetail.Add(list[i]);
                }
            }
            // The whole list is written back, so entries for dishes not in this request keep their
            // stored values.
            finishOrder.detailCxt = JsonConvert.SerializeObject(data);
            KdsCacheData.SetFinishOrderDetailCxt(finishOrder);
        }

        /// <summary>
        /// Same flow for the `res1` store, with the merge done by UpdateKdsData2 from
        /// `req.dishOperateList`; its result replaces `res1` whole before the cache call.
        /// </summary>
        private void UpdateFinishStateToFinishOrder2(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas.KDSDishFinishReqData req) {
            FinishOrderKdsData2 data = UpdateKdsData2(order, finishOrder, req.dishOperateList);
            finishOrder.res1 = JsonConvert.SerializeObject(data);
            KdsCacheData.SetFinishOrderRes1(finishOrder);
        }

        /// <summary>
        /// Finishes every line of the order, not just listed ones, and then completes the order.
        /// The entries are built the same way as in the per-dish finish, but without the request
        /// lists.
        /// </summary>
        private void UpdateFinishStateToFinishOrderEx(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, KDSOrderReqData req) {
            FinishOrderKdsData data = new FinishOrderKdsData {
                orderNo = finishOrder.orderNo,
                KdsDetail = new List<FinishOrderKdsDetail>()
            };
            if (!string.IsNullOrEmpty(finishOrder.detailCxt)) {
                data = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
            }
            List<FinishOrderKdsDetail> list = new List<FinishOrderKdsDetail>();
            for (int i = 0; i < order.detailList.Count; i++) {
                // Every line with a third-party number is finished, together with all its package
                // children.
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo)) {
                    FinishOrderKdsDetail detail = new FinishOrderKdsDetail();
                    detail.detailNo = order.detailList[i].thirdDetailNo;
                    detail.completeCount = "0";
                    detail.dishHasFinish = "1";
                    detail.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    list.Add(detail);
                    if (order.detailList[i].isPackageGoods == "1") {
                        for (int k = 0; k < order.detailList[i].packageDetailList.Count; k++) {
                            FinishOrderKdsDetail detail2 = new FinishOrderKdsDetail();
                            // A child with both numbers is keyed by thirdDetailNo, as in the
                            // per-dish finish path. The merge below matches it only against
                            // entries stored under the same key.
                            string str = (order.detailList[i].packageDetailList[k].detailNo > 0L) ? order.detailList[i].packageDetailList[k].detailNo.ToString() : order.detailList[i].packageDetailList[k].thirdDetailNo;
                            if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[k].thirdDetailNo)) {
                                str = order.detailList[i].packageDetailList[k].thirdDetailNo;
                            }
                            detail2.detailNo = str;
                            detail2.dishHasFinish = "1";
                            detail2.completeCount = "0";
                            detail2.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            list.Add(detail2);
                        }
                    }
                    continue;
                }
                // A line with neither an empty-free `thirdDetailNo` nor a positive `detailNo` is
                // skipped, and so are its package children.
                if (order.detailList[i].detailNo > 0L) {
                    FinishOrderKdsDetail item = new FinishOrderKdsDetail();
                    item.detailNo = order.detailList[i].detailNo.ToString();
                    item.completeCount = "0";
                    item.dishHasFinish = "1";
                    item.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    list.Add(item);
                    if (order.detailList[i].isPackageGoods == "1") {
                        for (int m = 0; m < order.detailList[i].packageDetailList.Count; m++) {
                            FinishOrderKdsDetail detail4 = new FinishOrderKdsDetail();
                            // As in the per-dish finish, children of a numeric-keyed line use
                            // their own `detailNo` as text.
                            detail4.detailNo = order.detailList[i].packageDetailList[m].detailNo.ToString();
                            detail4.dishHasFinish = "1";
                            detail4.completeCount = "0";
                            detail4.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            list.Add(detail4);
                        }
                    }
                }
            }
            // This merge matches on `detailNo` only, with no `shortNo` alternative.
            for (int i = 0; i < list.Count; i++) {
                bool flag = false;
                for (int j = 0; j < data.KdsDetail.Count; j++) {
                    if (data.KdsDetail[j].detailNo == list[i].detailNo) {
                        // The completed count and finish flag are overwritten without the empty
                        // checks of the per-dish merge. Both are always set above, so the result
                        // is the same: "0" and "1".
                        data.KdsDetail[j].completeCount = list[i].completeCount;
                        // The same rule applies here: an entry already finished keeps its first
                        // finish time.
                        if ((data.KdsDetail[j].dishHasFinish != "1") || string.IsNullOrEmpty(data.KdsDetail[j].dishFinishTm)) {
                            data.KdsDetail[j].dishFinishTm = list[i].dishFinishTm;
                        }
                        data.KdsDetail[j].dishHasFinish = list[i].dishHasFinish;
                        flag = true;
                        break;
                    }
                }
                if (!flag) {
                    data.KdsDetail.Add(list[i]);
                }
            }
            // The finish state is stored in `detailCxt` before the order is completed, so the
            // cached record already shows every dish finished.
            finishOrder.detailCxt = JsonConvert.SerializeObject(data);
            // State "05" is set on the object before the cache call, the same state that a later
            // count change tests when moving the order back to "03".
            finishOrder.orderState = "05";
            KdsCacheData.SetFinishOrderDetailCxt(finishOrder);
            CompleteOrder(req);
            // The call notification runs only when the cached setting `kdsCall` is exactly "1",
            // and it runs after CompleteOrder.
            if (CommCacheData.getItem("kdsCall") == "1") {
                KDSNotifyReqData nofityReq = new KDSNotifyReqData();
                nofityReq.orderNo = req.orderNo;
                nofityReq.thirdOrderNo = req.thirdOrderNo;
                nofityReq.mealcode = order.mealCode;
                KdsNotify(nofityReq);
            }
        }

        /// <summary>
        /// Sets one dish's completed count in `detailCxt`, deriving its finish flag from that count
        /// against `req.goodsNm`.
        /// </summary>
        private void ChangeCompleteNumToFinishOrder(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas.KDSCompleteNumReqData req) {
            FinishOrderKdsData data = new FinishOrderKdsData {
                orderNo = finishOrder.orderNo,
                KdsDetail = new List<FinishOrderKdsDetail>()
            };
            if (!string.IsNullOrEmpty(finishOrder.detailCxt)) {
                data = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
            }
            // At most one top-level line is taken, because each top-level match breaks the outer
            // loop, but package children do not break it.
            List<FinishOrderKdsDetail> list = new List<FinishOrderKdsDetail>();
            for (int i = 0; i < order.detailList.Count; i++) {
                // Top-level match by third-party number, compared with the request field
                // `thridDetailNo`.
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo) && (req.thridDetailNo == order.detailList[i].thirdDetailNo)) {
                    FinishOrderKdsDetail item = new FinishOrderKdsDetail();
                    item.detailNo = order.detailList[i].thirdDetailNo;
                    item.completeCount = req.completeCount;
                    item.dishHasFinish = "0";
                    // A finish needs both values non-empty; float.Parse throws on text that is not
                    // a number. For example, completeCount "3" with goodsNm "2" gives "1", while
                    // "1.5" with "2" keeps "0".
                    if (!(string.IsNullOrEmpty(req.completeCount) || string.IsNullOrEmpty(req.goodsNm))) {
                        if (float.Parse(req.completeCount) >= float.Parse(req.goodsNm)) {
                            item.dishHasFinish = "1";
                        }
                    }
                    list.Add(item);
                    // The break ends the scan of the whole order, so later lines are never checked
                    // once this line matches.
                    break;
                }
                // Unlike the per-dish finish, this numeric match does not require an empty
                // `thirdDetailNo`, so a line can be picked by either number and is then keyed by
                // its `detailNo`.
                if ((order.detailList[i].detailNo > 0L) && (req.detailNo == order.detailList[i].detailNo)) {
                    FinishOrderKdsDetail detail2 = new FinishOrderKdsDetail();
                    detail2.detailNo = order.detailList[i].detailNo.ToString();
                    detail2.completeCount = req.completeCount;
                    detail2.dishHasFinish = "0";
                    if (!(string.IsNullOrEmpty(req.completeCount) || string.IsNullOrEmpty(req.goodsNm))) {
                        if (float.Parse(req.completeCount) >= float.Parse(req.goodsNm)) {
                            detail2.dishHasFinish = "1";
                        }
                    }
                    list.Add(detail2);
                    break;
                }
                // Children are matched by either number independently, and the scan goes on
                // through later lines after a child match.
                if (order.detailList[i].isPackageGoods == "1") {
                    for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++) {
                        if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[j].thirdDetailNo) && (req.thridDetailNo == order.detailList[i].packageDetailList[j].thirdDetailNo)) {
                            FinishOrderKdsDetail detail3 = new FinishOrderKdsDetail();
                            detail3.detailNo = order.detailList[i].packageDetailList[j].thirdDetailNo;
                            detail3.completeCount = req.completeCount;
                            detail3.dishHasFinish = "0";
                            if (!(string.IsNullOrEmpty(req.completeCount) || string.IsNullOrEmpty(req.goodsNm))) {
                                if (float.Parse(req.completeCount) >= float.Parse(req.goodsNm)) {
                                    detail3.dishHasFinish = "1";
                                }
                            }
                            list.Add(detail3);
                        }
                        if ((order.detailList[i].packageDetailList[j].detailNo > 0L) && (req.detailNo == order.detailList[i].packageDetailList[j].detailNo)) {
                            FinishOrderKdsDetail detail4 = new FinishOrderKdsDetail();
                            detail4.detailNo = order.detailList[i].packageDetailList[j].detailNo.ToString();
                            detail4.completeCount = req.completeCount;
                            detail4.dishHasFinish = "0";
                            if (!(string.IsNullOrEmpty(req.completeCount) || string.IsNullOrEmpty(req.goodsNm))) {
                                if (float.Parse(req.completeCount) >= float.Parse(req.goodsNm)) {
                                    detail4.dishHasFinish = "1";
                                }
                            }
                            list.Add(detail4);
                        }
                    }
                }
            }
            // Merge by `detailNo` alone, with the count and flag overwritten.
            for (int i = 0; i < list.Count; i++) {
                bool flag = false;
                for (int j = 0; j < data.KdsDetail.Count; j++) {
                    if (data.KdsDetail[j].detailNo == list[i].detailNo) {
                        // A count below the goods number writes "0" here, so a dish marked
                        // finished earlier becomes unfinished again. Its stored `dishFinishTm` is
                        // left unchanged.
                        data.KdsDetail[j].completeCount = list[i].completeCount;
                        data.KdsDetail[j].dishHasFinish = list[i].dishHasFinish;
                        flag = true;
                        break;
                    }
                }
                if (!flag) {
                    data.KdsDetail.Add(list[i]);
                }
            }
            finishOrder.detailCxt = JsonConvert.SerializeObject(data);
            KdsCacheData.SetFinishOrderDetailCxt(finishOrder); }

        /// <summary>
        /// Sets one dish's per-stage counts in `res1` from the request. It also copies them onto
        /// the matching line of the in-memory KDSOrder, so callers that read `order` afterwards see
        /// the new values.
        /// </summary>
        private void ChangeCompleteNumToFinishOrder2(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas.KDSCompleteNumReqData req) {
            FinishOrderKdsData2 data = new FinishOrderKdsData2{
                orderNo = finishOrder.orderNo,
                KdsDetail2 = new List<FinishOrderKdsDetail2>()
            };
            // Default record with an empty `KdsDetail2` list, replaced whole when `res1` holds
            // stored JSON.
            if (!string.IsNullOrEmpty(finishOrder.res1)) {
                data = JsonConvert.DeserializeObject<FinishOrderKdsData2>(finishOrder.res1);
            }
            List<FinishOrderKdsDetail2> list = new List<FinishOrderKdsDetail2>();
            for (int i = 0; i < order.detailList.Count; i++) {
                // Entry keyed by the third-party number, with the line's positive `detailNo` kept
                // as `shortNo` so the merge can find a record stored under the numeric key.
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo) && (req.thridDetailNo == order.detailList[i].thirdDetailNo)) {
                    FinishOrderKdsDetail2 detail = new FinishOrderKdsDetail2();
                    detail.detailNo = req.thridDetailNo;
                    if (order.detailList[i].detailNo > 0L) {
                        detail.shortNo = order.detailList[i].detailNo;
                    }
                    detail.dishCompleteCount = req.dishCompleteCount;
                    detail.dishStartCount = req.dishStartCount;
                    detail.dishPeiCount = req.dishPeiCount;
                    detail.dishWaitMakeCount = req.dishWaitMakeCount;
                    detail.dishWaitTranferCount = req.dishWaitTranferCount;
                    detail.dishCompleteCount = req.dishCompleteCount;
                    detail.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // Counts are mirrored onto the order line, and `dishFinishTm` receives the
                    // same update time as the entry.
                    order.detailList[i].dishCompleteCount = req.dishCompleteCount;
                    order.detailList[i].dishStartCount = req.dishStartCount;
                    order.detailList[i].dishPeiCount = req.dishPeiCount;
                    order.detailList[i].dishWaitMakeCount = req.dishWaitMakeCount;
                    order.detailList[i].dishWaitTranferCount = req.dishWaitTranferCount;
                    order.detailList[i].dishFinishTm = detail.updateTm;
                    list.Add(detail);
                    // The break ends the scan of the whole order after the first top-level match.
                    break;
                }
                // A numeric match needs an empty `thirdDetailNo`, so a line that has one is found
                // only by its third-party number.
                if (string.IsNullOrEmpty(order.detailList[i].thirdDetailNo) && (order.detailList[i].detailNo > 0L) && (req.detailNo == order.detailList[i].detailNo)) {
                    FinishOrderKdsDetail2 detail2 = new FinishOrderKdsDetail2();
                    detail2.detailNo = req.detailNo.ToString();
                    detail2.shortNo = req.detailNo;
                    detail2.dishCompleteCount = req.dishCompleteCount;
                    detail2.dishStartCount = req.dishStartCount;
                    detail2.dishPeiCount = req.dishPeiCount;
                    detail2.dishWaitMakeCount = req.dishWaitMakeCount;
                    detail2.dishWaitTranferCount = req.dishWaitTranferCount;
                    detail2.dishCompleteCount = req.dishCompleteCount;
                    detail2.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    order.detailList[i].dishCompleteCount = req.dishCompleteCount;
                    order.detailList[i].dishStartCount = req.dishStartCount;
                    order.detailList[i].dishPeiCount = req.dishPeiCount;
                    order.detailList[i].dishWaitMakeCount = req.dishWaitMakeCount;
                    order.detailList[i].dishWaitTranferCount = req.dishWaitTranferCount;
                    order.detailList[i].dishFinishTm = detail2.updateTm;
                    list.Add(detail2);
                    break;
                }
                // The double negation means this block runs only when `isPackageGoods` is exactly
                // "1".
                if (!(order.detailList[i].isPackageGoods != "1")) {
                    for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++) {
                        // A child with a third-party number is matched by that number alone; if it
                        // differs, `continue` skips the numeric check for that child.
                        if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[j].thirdDetailNo)) {
                            if (!(req.thridDetailNo == order.detailList[i].packageDetailList[j].thirdDetailNo)) {
                                continue;
                            }
                            FinishOrderKdsDetail2 detail3 = new FinishOrderKdsDetail2();
                            detail3.detailNo = req.thridDetailNo;
                            if (order.detailList[i].packageDetailList[j].detailNo > 0L) {
                                detail3.shortNo = order.detailList[i].packageDetailList[j].detailNo;
                            }
                            detail3.dishCompleteCount = req.dishCompleteCount;
                            detail3.dishStartCount = req.dishStartCount;
                            detail3.dishPeiCount = req.dishPeiCount;
                            detail3.dishWaitMakeCount = req.dishWaitMakeCount;
                            detail3.dishWaitTranferCount = req.dishWaitTranferCount;
                            detail3.dishCompleteCount = req.dishCompleteCount;
                            detail3.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            order.detailList[i].packageDetailList[j].dishCompleteCount = req.dishCompleteCount;
                            order.detailList[i].packageDetailList[j].dishStartCount = req.dishStartCount;
                            order.detailList[i].packageDetailList[j].dishPeiCount = req.dishPeiCount;
                            order.detailList[i].packageDetailList[j].dishWaitMakeCount = req.dishWaitMakeCount;
                            order.detailList[i].packageDetailList[j].dishWaitTranferCount = req.dishWaitTranferCount;
                            // Counts go onto the child, but the update time is written on the
                            // parent line's `dishFinishTm`.
                            order.detailList[i].dishFinishTm = detail3.updateTm;
                            list.Add(detail3);
                            // The break leaves only the child loop; the outer scan goes on to
                            // later lines.
                            break;
                        }
                        if ((order.detailList[i].packageDetailList[j].detailNo > 0L) && (req.detailNo == order.detailList[i].packageDetailList[j].detailNo)) {
                            FinishOrderKdsDetail2 detail4 = new FinishOrderKdsDetail2();
                            detail4.detailNo = req.detailNo.ToString();
                            detail4.shortNo = req.detailNo;
                            detail4.dishCompleteCount = req.dishCompleteCount;
                            detail4.dishStartCount = req.dishStartCount;
                            detail4.dishPeiCount = req.dishPeiCount;
                            detail4.dishWaitMakeCount = req.dishWaitMakeCount;
                            detail4.dishWaitTranferCount = req.dishWaitTranferCount;
                            detail4.dishCompleteCount = req.dishCompleteCount;
                            detail4.updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            order.detailList[i].packageDetailList[j].dishCompleteCount = req.dishCompleteCount;
                            order.detailList[i].packageDetailList[j].dishStartCount = req.dishStartCount;
                            order.detailList[i].packageDetailList[j].dishPeiCount = req.dishPeiCount;
                            order.detailList[i].packageDetailList[j].dishWaitMakeCount = req.dishWaitMakeCount;
                            order.detailList[i].packageDetailList[j].dishWaitTranferCount = req.dishWaitTranferCount;
                            order.detailList[i].dishFinishTm = detail4.updateTm;
                            list.Add(detail4);
                            break;
                        }
                    }
                }
            }
            // Merge into `KdsDetail2`, matching on the key or on `shortNo` as text, with no
            // positive check on `shortNo`.
            for (int i = 0; i < list.Count; i++) {
                bool flag = false;
                for (int j = 0; j < data.KdsDetail2.Count; j++) {
                    // A stored entry keyed by the numeric `detailNo` is matched through `shortNo`
                    // and renamed to the new key. For example, stored "1024" with incoming key
                    // "A7" and shortNo 1024 becomes "A7" with the new counts.
                    bool keyedByShortNo = data.KdsDetail2[j].detailNo == list[i].shortNo.ToString();
                    if ((data.KdsDetail2[j].detailNo == list[i].detailNo) || keyedByShortNo) {
                        if (keyedByShortNo) {
                            data.KdsDetail2[j].detailNo = list[i].detailNo;
                        }
                        // All five counts and the update time are replaced; fields not copied here
                        // keep their stored values.
                        data.KdsDetail2[j].dishWaitMakeCount = list[i].dishWaitMakeCount;
                        data.KdsDetail2[j].dishWaitTranferCount = list[i].dishWaitTranferCount;
                        data.KdsDetail2[j].dishStartCount = list[i].dishStartCount;
                        data.KdsDetail2[j].dishPeiCount = list[i].dishPeiCount;
                        data.KdsDetail2[j].dishCompleteCount = list[i].dishCompleteCount;
                        data.KdsDetail2[j].updateTm = list[i].updateTm;
                        flag = true;
                        break;
                    }
                }
                // Unmatched entries are appended under the key they were built with.
                if (!flag) {
                    data.KdsDetail2.Add(list[i]);
                }
            }
            finishOrder.res1 = JsonConvert.SerializeObject(data);
            // A count change on an order in state "05" sets it back to "03", but only when some
            // line matched. With no match, the record is rewritten unchanged and the state stays.
            if (finishOrder.orderState =="05" && list.Count >0) {
                finishOrder.orderState = "03";
            }
            KdsCacheData.SetFinishOrderRes1(finishOrder);
        }



    }
}
