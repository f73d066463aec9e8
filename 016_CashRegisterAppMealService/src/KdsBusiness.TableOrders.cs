/*
 * Turns cached table and order data into kitchen-display (KDS) records and plays order-call
 * sounds. GetDefalutTableTerms builds idle table states from the cached "mealtables" JSON, and
 * GetTableState maps seat-state codes to table-state codes. GetKDSOrderByTorderList filters a
 * table's order lines into a KDSOrder with one detail per line and child details for package
 * options. It merges per-line progress counts from the finish-order record that
 * GetFinishOrderKdsData2ByOrderNo reads from res1. KdsNotify loads a finished order, falls back to
 * an order holding only the meal code, and hands it to KdsNotifyCall, which plays a sound sequence
 * and sends a voice-call event, repeated as configured.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.MealClusterService.Components;
using CashRegisterApp.MealClusterService.Components.TransData;
using CashRegisterApp.MealService;
using Fleck;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CashRegisterAppMealService
{
    public partial class KdsBusiness
    {

        /// <summary>
        /// 获取默认自动同步的桌台
        /// </summary>
        /// <returns></returns>
        private List<TableTermState> GetDefalutTableTerms()
        {
            // An empty or missing "mealtables" cache entry yields an empty list rather than an
            // error; a non-empty value that is not valid JSON makes JToken.Parse throw.
            List<TableTermState> tableTermStates = new List<TableTermState>();
            string tablesStr = CommCacheData.getItem("mealtables");
            if (string.IsNullOrEmpty(tablesStr)) return tableTermStates;
            JToken tableJk = JToken.Parse(tablesStr);

            string scheduleObjStr = CommCacheData.getItem("mealScheduledObj");
            // The reservation schedule is optional; when nothing is cached, schedueJk stays null
            // and the reserve-time lookup below is made against null.
            JToken schedueJk = string.IsNullOrEmpty(scheduleObjStr) ? null : JToken.Parse(scheduleObjStr);

            // Each child token of the parsed table JSON is treated as one table.
            List<JToken> seatList = tableJk.ToList();
            for (int i = 0; i < seatList.Count; i++)
            {
                TableTermState item = new TableTermState();
                item.areaId = GetValueFromJToken(seatList[i], "areaId", "");
                item.termId = GetValueFromJToken(seatList[i], "tableId", "");
                item.parentTermId = GetValueFromJToken(seatList[i], "parentTermId", "0");
                // Every table starts in the same idle state: no seats used, no order, no open time
                // and tableState "00"; only the reservation fields can differ.
                item.curSeatNum = "0";
                item.eatingModel = GetValueFromJToken(seatList[i], "eatingModel", "");
                item.openTm = "";
                item.orderNo = 0;
                item.tableNm = GetValueFromJToken(seatList[i], "tableNm", "");
                // Convert.ToInt64 throws if a table's tableSn text is not numeric, which aborts
                // the whole list.
                item.tableSn = Convert.ToInt64(GetValueFromJToken(seatList[i], "tableSn", "0"));
                item.tableState = "00";
                item.thirdOrderNo = "";
                item.hasReserve = "0";
                // Reservation times are keyed per table as termId + "_reserveTime", so table "T5"
                // reads the key "T5_reserveTime".
                item.reserveTime = GetValueFromJToken(schedueJk, item.termId + "_reserveTime", "");

                if (!string.IsNullOrEmpty(item.reserveTime))
                {
                    // The cached time carries no year or seconds, so the current year is prefixed
                    // and ":00" appended: a cached value V becomes "<year>-V:00", and the table is
                    // flagged as reserved.
                    item.reserveTime = DateTime.Now.Year.ToString() + "-" + item.reserveTime + ":00";
                    item.hasReserve = "1";
                }
                // Tables without a tableId are dropped, so the result can hold fewer entries than
                // the cached JSON.
                if (!string.IsNullOrEmpty(item.termId)) tableTermStates.Add(item);
            }
            return tableTermStates;
        }

        /// <summary>
        /// 显示订单状态
        /// Order_Display_YSC
        /// </summary>
        /// <param name="seatState"></param>
        /// <returns></returns>
        private string GetTableState(string seatState)
        {
            // Seat state "01", and any unknown code, maps to "00"; "03" and "04" both map to "02";
            // "05" maps to "04". No input produces "03".
            switch (seatState)
            {
                case "01":
                    return "00";
                case "02":
                    return "01";
                case "03":
                case "04":
                    return "02";
                case "05":
                    return "04";
                default:
                    return "00";
            }
        }

        public void KdsNotify(KDSNotifyReqData req)
        {
            KDSOrder kdsOrder = null;
            try
            {
                //query KDS data
                FinishOrder order = KdsCacheData.GetFinishOrderWithDetailByNo(req.orderNo, req.thirdOrderNo);
                // An empty kdsArr disables package-option filtering, so every option of a package
                // line can appear.
                kdsOrder = GetKDSOrderByFinishOrder(order, new string[0]);
            }
            catch 
            {
                // Any failure while loading or converting the order still leads to a call: the
                // fallback order carries only the request's meal code.
                kdsOrder = new KDSOrder() { mealCode=req.mealcode};
            }
            KdsNotifyCall(kdsOrder);
        }

        private static void KdsNotifyCall(KDSOrder order)
        {
            //query options
            string playAudioNum = CommCacheData.getItem("palyAudioNum");
            // The raw config value is logged before parsing, so a bad value can be seen in the
            // log.
            Log.Write(LogType.App, "KdsNotifyCall", "播放语音次数配置值playAudioNum：" + playAudioNum);
            // Without the config the call plays once; int.TryParse sets execNum to 0 on a
            // non-numeric value, which gives zero repetitions, and a negative number does the
            // same.
            int execNum = 1;
            if (!string.IsNullOrEmpty(playAudioNum)) int.TryParse(playAudioNum, out execNum);
            // Each repetition rebuilds the sound sequence and sends a separate voice-call event to
            // the HTML side.
            for (int i = 0; i < execNum; i++)
            {
                #region channelType
                string ch = "";
                // A failure here is swallowed and leaves ch empty, so the call goes on without a
                // channel clip.
                try
                {
                    if (order != null && order.channelType != null)
                    {
                        // Several channel codes share one spoken label ("00" and "06", "03" and
                        // "04"); codes not listed, including "01", leave ch empty.
                        switch (order.channelType)
                        {
                            case "00":
                            case "06":
                                ch = "小程序";
                                break;

                            case "09":
                                ch = "抖音";
                                break;

                            case "17":
                                ch = "美团闪购";
                                break;

                            case "16":
                                ch = "京东";
                                break;

                            case "02":
                                ch = "淘宝闪购";
                                break;

                            case "19":
                                ch = "淘宝闪购·零售";
                                break;

                            case "18":
                                ch = "keeta";
                                break;

                            case "03":
                            case "04":
                                ch = "美团";
                                break;

                            default:
                                break;
                        }
                    }
                }
                catch { }
                #endregion

                // Sequence order: optional start clip, optional call clip, channel label, one
                // entry per meal-code character, then the closing meal clip.
                List<string> channelCallList = new List<string>();

                string prefix = CommCacheData.getItem("voicePrefix");
                // Only the value "0" suppresses the start clip; a missing setting still plays it.
                if (prefix != "0") channelCallList.Add("tran_start");

                string voiceType = CommCacheData.getItem("voiceType");
                // voiceType "4" drops the "tran_call" clip; any other value, missing included,
                // keeps it.
                if (voiceType != "4") channelCallList.Add("tran_call");
                if (!string.IsNullOrEmpty(ch)) channelCallList.Add(ch);
                if (!string.IsNullOrEmpty(order.mealCode))
                {
                    // Characters are added one at a time, so meal code "A12" adds "A", "1" and
                    // "2".
                    foreach (var c in order.mealCode) channelCallList.Add(c.ToString());
                }
                string callType = "tran_meal";
                // The closing clip name carries the voice type as a suffix: voiceType "2" gives
                // "tran_meal2", while empty or "0" gives plain "tran_meal".
                if (!string.IsNullOrEmpty(voiceType) && voiceType != "0")
                {
                    callType += voiceType;
                }
                channelCallList.Add(callType);
                string soundIdx = CommCacheData.getItem("soundIdx");
                // A soundIdx of "0" is passed on as an empty string.
                if (soundIdx == "0") soundIdx = "";
                SoundPlay.PlaySoundChar(channelCallList.ToArray(), soundIdx);
                // The HTML layer gets the order's channel, meal code, number and state as JSON,
                // once per repetition.
                new HtmlEventBound().sendVoicecall(JsonConvert.SerializeObject(new NotifyOrderInfoBean
                {
                    channelType=order.channelType,
                    mealCode=order.mealCode,
                    orderNo=order.orderNo.ToString(),
                    status=order.orderState
                }));
            }
        }

        /// <summary>
        /// 根据torderlits，生成kds所需的数据
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        private KDSOrder GetKDSOrderByTorderList(TableDetailModel table, string[] kdsArr)
        {
            // Tables in bar mode take the fast-sale path, which keeps only paid lines in the
            // filters below.
            bool isFastFood = false;
            if (table.barModel)
            {
                isFastFood = true;//快销取餐码
            }
            KDSOrder kds = new KDSOrder();
            // Creation time falls back in order: the table's open time, then the first order
            // line's dishCrtTm, and the current time if both are empty.
            kds.crtTm = table.statusInfo.openTmEx;
            if (table.orderlist != null && table.orderlist.Length > 0)
            {
                kds.crtTm = table.orderlist[0].dishCrtTm;
            }
            if (string.IsNullOrEmpty(kds.crtTm))
            {
                kds.crtTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            kds.thirdOrderNo = table.thirdOrderNo;
            // An empty orderNo becomes 0; that value is also used to find the stored KDS progress.
            kds.orderNo = string.IsNullOrEmpty(table.orderNo) ? 0 : Convert.ToInt64(table.orderNo);
            // Table orders always go out as channel "01" and order type "03", whatever the table's
            // source.
            kds.channelType = "01";
            kds.tmEvmemexId = "0";
            kds.tableTermName = table.tableNm;
            kds.tableEvmemexId = table.tableId;
            kds.termName = "";
            kds.orderAmt = table.statusInfo.orderAmt;
            kds.orderType = "03";//默认堂食
            kds.payAmt = 0;
            // Convert.ToInt32 throws if guestsCount is not numeric.
            kds.guestsCount = Convert.ToInt32(table.statusInfo.guestsCount);
            kds.userMemo = table.orderlstRemark;
            kds.mealCode = string.IsNullOrEmpty(table.mealCode) ? "" : table.mealCode;
            // Meal code "0000" turns off the fast-sale path and also disables the print-state
            // filter below, so every line that passes the first filter is sent.
            if (kds.mealCode == "0000")
            {
                isFastFood = false;//快销取餐码设置为桌名
            }
            // All order timestamps start equal to the creation time; only recUpdTm is then
            // replaced by the latest line creation time.
            kds.mealTm = kds.crtTm;
            kds.payTm = kds.crtTm;
            kds.finshTm = kds.crtTm;
            kds.recUpdTm = kds.crtTm;
            if (table.orderlist != null && table.orderlist.Length > 0)
            {
                //取付款时间
                string payTm = (from e in table.orderlist where !string.IsNullOrEmpty(e.dishCrtTm) orderby e.dishCrtTm descending select e.dishCrtTm).FirstOrDefault();
                if (!string.IsNullOrEmpty(payTm))
                {
                    kds.recUpdTm = payTm;
                }
            }
            // Table orders are always sent with state "88" and marked as meal orders.
            kds.orderState = "88";
            kds.isMealOrder = "1";
            kds.orderCancelType = string.IsNullOrEmpty(table.orderCancelType) ? "0" : table.orderCancelType;
            kds.detailList = new List<KDSOrderDetail>();
            // Lines are dropped when the goods name or spec name is on the UnKdsGoodsName list, or
            // when they belong to a different third-party order; lines with no thirdOrderNo are
            // kept.
            List<TableOrder> orderList = (table.orderlist ?? new TableOrder[0]).Where(e => !UnKdsGoodsName.Contains(e.goodsName) && !UnKdsGoodsName.Contains(e.specGoodsName) && (string.IsNullOrEmpty(e.thirdOrderNo) || e.thirdOrderNo == table.thirdOrderNo)).ToList();
            //餐台餐码，只需要已付款的，快销零售，则全部
            if (isFastFood)
            {
                // Fast-sale tables send only lines whose detailPayState is "1".
                orderList = orderList.Where(e => "1".Equals(e.detailPayState)).ToList();
            }
            // Other tables send only lines whose _printState is "1". Example: barModel true with
            // meal code "0000" sets isFastFood false, and this filter is skipped too, so all lines
            // are kept.
            if (!isFastFood && kds.mealCode != "0000")
            {
                //0=全单打印，1=出单成功
                orderList = orderList.Where(e => "1".Equals(e._printState)).ToList();
            }
            // Stored progress for the order is loaded once here and consulted for every line and
            // option below.
            FinishOrderKdsData2 kdsOrder = GetFinishOrderKdsData2ByOrderNo(kds.orderNo, kds.thirdOrderNo);
            // orderSendFlag is overwritten by every progress lookup; isExistUnFinish collects any
            // true result across the whole order.
            bool orderSendFlag = false;
            bool isExistUnFinish = false;
            foreach (var o in orderList)
            {

                //类型过虑，主要为赠送物料
                if (!UnKdsDetailType.Contains(o.detailType))
                {
                    KDSOrderDetail detailItem = new KDSOrderDetail();
                    detailItem.addDishChannel = "01";
                    // long.Parse throws on a non-numeric detailNo; an empty one becomes 0.
                    detailItem.detailNo = string.IsNullOrEmpty(o.detailNo) ? 0 : long.Parse(o.detailNo);
                    detailItem.goodsId = Convert.ToInt64(o.goodsId);
                    detailItem.goodsNumber = o.goodsNumber;
                    detailItem.goodsPrice = long.Parse(Fen(o.goodsPrice));
                    // The discounted price is used only when isGoodsDiscount is set, and it passes
                    // through YuanToFen first; otherwise the list price is sent.
                    detailItem.cashierDisPrice = long.Parse(Fen(o.isGoodsDiscount ? YuanToFen(o.cashierDisPrice) : o.goodsPrice));//与List端商品下单展示价一致
                    detailItem.dishCancelReason = "";
                    detailItem.dishCashierMemo = string.IsNullOrEmpty(o._remarks) ? "" : o._remarks;
                    detailItem.dishUserMemo = string.IsNullOrEmpty(o._remarks) ? "" : o._remarks;
                    detailItem.goodsName = o.specGoodsName;
                    // Package names lose everything from " (" onward, so "Set A (large)" becomes
                    // "Set A"; a name that starts with " (" is left whole because the index must
                    // be above 0.
                    if (o.isPackageGoods == "1" && detailItem.goodsName.IndexOf(" (") > 0)
                    {
                        detailItem.goodsName = detailItem.goodsName.Substring(0, detailItem.goodsName.IndexOf(" ("));
                    }
                    detailItem.detailPayDate = string.IsNullOrEmpty(o.detailPayDate) ? "" : o.detailPayDate;
                    // The line memo is sent only when detailPayDate is "05"; otherwise it is
                    // blank.
                    detailItem.detailMemo = detailItem.detailPayDate == "05"
                            && !string.IsNullOrEmpty(o.detailMemo) ? o.detailMemo : "";
                    detailItem.printSerialNo = "";
                    if (o.tmSerialNo != null && o.tmSerialNo.Length > 0)
                    {
                        // Several print serial numbers are joined into one comma-separated string.
                        detailItem.printSerialNo = string.Join(",", o.tmSerialNo);
                    }
                    detailItem.goodsUnit = o.goodsUnit;
                    detailItem.stockZhUnit = o.stockZhUnit;
                    detailItem.dishCrtTm = o.dishCrtTm;
                    if (string.IsNullOrEmpty(detailItem.dishCrtTm))
                    {
                        detailItem.dishCrtTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    detailItem.dishHasHurried = "0";
                    detailItem.alreadyMakedCount = string.IsNullOrEmpty(o.completeCount) ? 0 : Convert.ToDouble(o.completeCount);
                    // The later assignments win, so priority runs from urged ("1"), then wake-up
                    // ("4"), then waiting ("2"), then meal code "0000" ("3"), down to "0". A line
                    // both waiting and urged ends as "1".
                    if(table.mealCode== "0000")
                    {
                        detailItem.dishHasHurried = "3";
                    }
                    if (o._goodswait)
                    {
                        detailItem.dishHasHurried = "2";
                    }
                    if(o._wakeup)
                    {
                        detailItem.dishHasHurried = "4";
                    }
                    detailItem.detailCallTm = o.detailCallTm;
                    detailItem.dishRefundTm = o.dishRefundTm;

                    if (o._goodsurge > 0)
                    {
                        detailItem.dishHasHurried = "1";
                    }
                    detailItem.dishHasFinish = o._goodsok ? "1" : "0";
                    detailItem.dishServedTm = o.dishServedTm;
                    detailItem.dishHurriedTm = o.dishHurriedTm;
                    detailItem.dishTransferTm = o.dishTransferTm;
                    detailItem.dishHasPackage = o.dishHasPackage;
                    // With no finish time from the line, the creation time is used; stored
                    // progress may override it further down.
                    detailItem.dishFinishTm = string.IsNullOrEmpty(o.dishFinishTm) ? detailItem.dishCrtTm : o.dishFinishTm;
                    // A missing dishState counts as "1", active; only "0" copies the remark into
                    // the cancel reason.
                    detailItem.dishState = !string.IsNullOrEmpty(o.dishState) ? o.dishState : "1";//1正常 0取消
                    if (detailItem.dishState == "0")
                    {
                        detailItem.dishCancelReason = string.IsNullOrEmpty(o._remarks) ? "" : o._remarks;
                    }
                    // Update time comes from the line's own finish time and not from the fallback
                    // above; when that is empty the current time is used.
                    detailItem.dishUpdTm = o.dishFinishTm;
                    if (string.IsNullOrEmpty(detailItem.dishUpdTm))
                    {
                        detailItem.dishUpdTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    detailItem.isPackageGoods = o.isPackageGoods;
                    detailItem.isWeighGoods = o.isWeighGoods ? "1" : "0";
                    detailItem.thirdDetailNo = o.thirdDetailNo;
                    // Package children and spec texts always start as empty lists, so consumers
                    // never get null here.
                    detailItem.packageDetailList = new List<KDSOrderDetail>();
                    detailItem.specList = new List<string>();
                    // The practice list is copied only when present; otherwise it keeps the
                    // detail's default value.
                    if (o.goodsPracticeList != null)
                    {
                        detailItem.goodsPracticeList = o.goodsPracticeList.ToList();
                    }
                    if (o.specList != null)
                    {
                        foreach (var s in o.specList)
                        {
                            detailItem.specList.Add(s.specDetailDesc);
                        }
                    }

                    // Package options become child details; a line without options skips this
                    // block and is always sent.
                    if (o._pkgdeltaillst != null)
                    {
                        for (int j = 0; j < o._pkgdeltaillst.Length; j++)
                        {
                            PkgOptionGoods opt = o._pkgdeltaillst[j];
                            // An option is included when no kdsArr filter is given, when its id is
                            // in kdsArr, or when it is not yet finished.
                            if (kdsArr.Length == 0 || kdsArr.Contains(opt.id) || !opt._goodsok)
                            {
                                KDSOrderDetail package = new KDSOrderDetail();
                                package.addDishChannel = "01";
                                package.detailNo = string.IsNullOrEmpty(opt.detailNo) ? 0 : long.Parse(opt.detailNo);
                                package.goodsId = Convert.ToInt64(opt.id);
                                package.goodsNumber = opt.goodsNumber;//一份配菜/加料的份数
                                // Option quantity is scaled twice: by pkgGoodsCopies, formatted
                                // with three decimals, and then by the parent line's quantity.
                                // Example: option 1, copies 2 gives "2.000"; with a parent
                                // quantity of 3 the result is "6".
                                if (opt.pkgGoodsCopies != null)
                                {
                                    package.goodsNumber = string.Format("{0:N3}", Convert.ToDecimal((Convert.ToDouble(opt.goodsNumber) * Convert.ToDouble(opt.pkgGoodsCopies)).ToString()));
                                }
                                package.goodsNumber = (Convert.ToDouble(o.goodsNumber) * Convert.ToDouble(package.goodsNumber)).ToString();//份数*次数
                                package.dishCancelReason = "";
                                package.dishCashierMemo = string.IsNullOrEmpty(opt._remarks) ? "" : opt._remarks;
                                package.dishUserMemo = string.IsNullOrEmpty(opt._remarks) ? "" : opt._remarks;
                                package.packageDishMemo = string.IsNullOrEmpty(opt.packageDishMemo) ? "" : opt.packageDishMemo;
                                package.goodsName = opt.name;
                                package.goodsUnit = opt.goodsUnit;
                                package.stockZhUnit = opt.stockZhUnit;
                                package.dishCrtTm = o.dishCrtTm;
                                // Options inherit the parent line's creation time, with the
                                // current time used when it is empty.
                                if (string.IsNullOrEmpty(package.dishCrtTm))
                                {
                                    package.dishCrtTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                package.dishHasHurried = "0";
                                package.alreadyMakedCount = string.IsNullOrEmpty(opt.completeCount) ? 0 : Convert.ToDouble(opt.completeCount);
                                // The option hurry flag has its own priority: wake-up ("4") is
                                // assigned after urged ("1") and overrides it, unlike the parent
                                // line.
                                if (table.mealCode == "0000")
                                {
                                    package.dishHasHurried = "3";
                                }
                                if (opt._goodswait)
                                {
                                    package.dishHasHurried = "2";
                                }
                                if (opt._goodsurge > 0)
                                {
                                    package.dishHasHurried = "1";
                                }
                                if(opt._wakeup)
                                {
                                    package.dishHasHurried = "4";
                                }
                                package.detailCallTm = opt.detailCallTm;
                                package.dishRefundTm = detailItem.dishRefundTm;
                                package.dishHurriedTm = !string.IsNullOrEmpty(opt.dishHurriedTm) ? opt.dishHurriedTm : detailItem.dishHurriedTm;
                                package.dishServedTm = !string.IsNullOrEmpty(opt.dishServedTm) ? opt.dishServedTm : detailItem.dishServedTm;
                                package.dishTransferTm = !string.IsNullOrEmpty(opt.dishTransferTm) ? opt.dishTransferTm : detailItem.dishTransferTm;
                                package.dishHasFinish = opt._goodsok ? "1" : "0";
                                package.dishFinishTm = !string.IsNullOrEmpty(opt.dishFinishTm) ? opt.dishFinishTm : detailItem.dishFinishTm;
                                package.dishState = !string.IsNullOrEmpty(opt.dishState) ? opt.dishState : "1";//1正常 0取消
                                if (package.dishState == "0")
                                {
                                    detailItem.dishCancelReason = string.IsNullOrEmpty(opt._remarks) ? "" : opt._remarks;
                                }
                                package.dishUpdTm = opt.dishFinishTm;
                                // Option update time uses the option's own finish time, or the
                                // current time, and not the inherited finish time.
                                if (string.IsNullOrEmpty(package.dishUpdTm))
                                {
                                    package.dishUpdTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                package.isPackageGoods = "0";
                                package.isWeighGoods = "0";
                                package.thirdDetailNo = opt.thirdDetailNo;
                                package.detailPayDate = "";
                                package.detailMemo = "";
                                package.printSerialNo = "";
                                if (!string.IsNullOrEmpty(opt.tmSerialNo))
                                {
                                    detailItem.printSerialNo = opt.tmSerialNo;
                                }
                                //从后台获取已出明细数：dishPeiCount dishWaitMakeCount dishWaitTranferCount dishCompleteCount
                                FinishOrderKdsDetail2 item = GetValueFromKdsDetailData2(kdsOrder, !string.IsNullOrEmpty(package.thirdDetailNo) ? package.thirdDetailNo : package.detailNo.ToString()
                                    , package.detailNo.ToString(), opt.sendThirdDetailNo, Double.Parse(package.goodsNumber), out orderSendFlag);
                                package.dishStartCount = item.dishStartCount > 0 ? item.dishStartCount : Double.Parse(package.goodsNumber);
                                package.dishPeiCount = item.dishPeiCount;
                                package.dishWaitMakeCount = item.dishWaitMakeCount;
                                package.dishWaitTranferCount = item.dishWaitTranferCount;
                                package.dishCompleteCount = item.dishCompleteCount;
                                // A stored update time from the progress data replaces the
                                // option's finish time.
                                if (!string.IsNullOrEmpty(item.updateTm))
                                {
                                    package.dishFinishTm = item.updateTm;
                                }
                                // Checked right after each lookup because the next lookup
                                // overwrites orderSendFlag.
                                if (orderSendFlag)
                                {
                                    isExistUnFinish = true;//存在出单中的状态
                                }
                                //区域、类型，iskds="1"
                                KdsGoodsInfo info = KdsCacheData.GetKdsGoodsInfoById(package.goodsId);
                                // The cached goods name replaces the option name only when the
                                // cache has one.
                                if (!string.IsNullOrEmpty(info.goodsName)) package.goodsName = info.goodsName;

                                package.stallsList = info.stallsList;
                                package.pinyinTxt = info.goodsNameEn + "_" + info.goodsNameFullEn;
                                package.practiceTxt = "";
                                if (package.goodsPracticeList != null && package.goodsPracticeList.Count > 0)
                                {
                                    List<string> tempPracticeList = new List<string>();
                                    for (int q = 0; q < package.goodsPracticeList.Count; q++)
                                    {
                                        tempPracticeList.Add(package.goodsPracticeList[q].practiceTxt);
                                    }
                                    package.practiceTxt = string.Join(",", tempPracticeList);
                                }

                                //规格生成规格文本
                                if (o.pkgOptionGoodsList != null && j < o.pkgOptionGoodsList.Length)
                                {
                                    package.specTxt = GetTableSpecTxtByList(o.pkgOptionGoodsList[j].optionSpecList, info.specList);
                                }
                                // A unit from the order line takes precedence; the cached unit
                                // fills in only an empty one.
                                if (string.IsNullOrEmpty(package.stockZhUnit)) package.stockZhUnit = info.stockZhUnit;
                                package.typeId = info.typeId;
                                // Spec data is taken from pkgOptionGoodsList by the same index j,
                                // so this relies on that list lining up position by position with
                                // _pkgdeltaillst.
                                if (o.pkgOptionGoodsList != null && j < o.pkgOptionGoodsList.Length)
                                {
                                    package.kdsPkgSpecList = BuildKdsPkgSpecList(o.pkgOptionGoodsList[j].optionSpecList, info.specList);
                                }
                                package.relateGoodsId = info != null ? info.relateGoodsId : 0;
                                detailItem.packageDetailList.Add(package);
                            }
                        }
                        //没有符合要求的套餐明细，则过滤
                        if(detailItem.packageDetailList.Count==0)
                        {
                            // A package line whose options were all filtered out is skipped
                            // entirely, parent included.
                            continue;
                        }
                    }
                    //从后台获取已出明细数：dishPeiCount dishWaitMakeCount dishWaitTranferCount dishCompleteCount
                    FinishOrderKdsDetail2 childItem = GetValueFromKdsDetailData2(kdsOrder, !string.IsNullOrEmpty(detailItem.thirdDetailNo) ? detailItem.thirdDetailNo : detailItem.detailNo.ToString()
                        , detailItem.detailNo.ToString(), o.isPackageGoods == "1" ? "" : o.sendThirdDetailNo, Double.Parse(o.goodsNumber), out orderSendFlag);
                    // The lookup above keys by thirdDetailNo when set and by detailNo otherwise,
                    // and passes an empty sendThirdDetailNo for package lines. A stored start
                    // count of 0 or less falls back to the line quantity.
                    detailItem.dishStartCount = childItem.dishStartCount > 0 ? childItem.dishStartCount : Double.Parse(detailItem.goodsNumber);
                    detailItem.dishPeiCount = childItem.dishPeiCount;
                    detailItem.dishWaitMakeCount = childItem.dishWaitMakeCount;
                    detailItem.dishWaitTranferCount = childItem.dishWaitTranferCount;
                    detailItem.dishCompleteCount = childItem.dishCompleteCount;
                    // A stored update time overrides the parent's finish time, as for options.
                    if (!string.IsNullOrEmpty(childItem.updateTm))
                    {
                        detailItem.dishFinishTm = childItem.updateTm;
                    }
                    if (orderSendFlag)
                    {
                        isExistUnFinish = true;//存在出单中的状态
                    }
                    //区域、类型，iskds="1"
                    KdsGoodsInfo infoi = KdsCacheData.GetKdsGoodsInfoById(detailItem.goodsId);
                    // The cached name overrides the spec goods name when present; pinyinTxt joins
                    // the short and full romanized names with "_".
                    if (!string.IsNullOrEmpty(infoi.goodsName)) detailItem.goodsName = infoi.goodsName;
                    detailItem.stallsList = infoi.stallsList;
                    detailItem.pinyinTxt = infoi.goodsNameEn + "_" + infoi.goodsNameFullEn;
                    detailItem.practiceTxt = "";
                    // Practice texts are joined with commas; with no practices practiceTxt stays
                    // empty.
                    if (detailItem.goodsPracticeList != null && detailItem.goodsPracticeList.Count > 0)
                    {
                        List<string> tempPracticeList = new List<string>();
                        for (int q = 0; q < detailItem.goodsPracticeList.Count; q++)
                        {
                            tempPracticeList.Add(detailItem.goodsPracticeList[q].practiceTxt);
                        }
                        detailItem.practiceTxt = string.Join(",", tempPracticeList);
                    }

                    //规格生成规格文本
                    detailItem.specTxt = GetTableSpecTxtByList(o.specList);
                    // Type, related goods and spec list come from the cached goods info for this
                    // line's goodsId.
                    detailItem.typeId = infoi.typeId;
                    detailItem.relateGoodsId = infoi != null ? infoi.relateGoodsId : 0;
                    detailItem.kdsSpecList = BuildKdsSpecList(o.specList, infoi.specList);
                    kds.detailList.Add(detailItem);
                }
            }
            // "0000" is cleared only after the filters and hurry flags have used it, so the
            // display receives an empty meal code.
            if (kds.mealCode == "0000")
            {
                kds.mealCode = "";
            }
            // The order is flagged as in-progress if any line or option lookup reported it.
            if (isExistUnFinish) kds._orderSendFlag = true;
            return kds;
        }

        private FinishOrderKdsData2 GetFinishOrderKdsData2ByOrderNo(long orderNo, string thirdOrderNo)
        {
            // The stored KDS progress lives in the finish order's res1 text as JSON.
            FinishOrder order = KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo(orderNo.ToString(), thirdOrderNo);
            if (order == null || string.IsNullOrEmpty(order.res1))
            {
                // With no record or empty res1, an empty progress set is returned, keyed by
                // orderNo when positive and by thirdOrderNo otherwise, so callers always get an
                // empty KdsDetail2 list to look up from.
                return new FinishOrderKdsData2() { orderNo = orderNo > 0 ? orderNo.ToString() : thirdOrderNo, KdsDetail2 = new List<FinishOrderKdsDetail2>() };
            }
            FinishOrderKdsData2 obj = Newtonsoft.Json.JsonConvert.DeserializeObject<FinishOrderKdsData2>(order.res1);
            return obj;
        }
    }
}
