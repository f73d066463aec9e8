/*
 * Builds a KDSOrder from a FinishOrder record by combining three JSON payloads: orderCxt is the
 * full order, detailCxt supplies older per-detail progress (FinishOrderKdsData), and res1 supplies
 * per-detail state counts (FinishOrderKdsData2). Header fields are copied first, each with a
 * fallback. Each detail line is then turned into a KDSOrderDetail: its package children are
 * filtered against kdsArr, and the parent and children are both enriched from KdsCacheData.
 * GetSpecTxtByList and BuildKdsSpecListByJToken sort spec tokens into the same three buckets, one
 * producing display text and the other producing structured items. The mealCode clean-up and the
 * dishCrtTm reset run only after every detail has been built, because the loop still reads the raw
 * mealCode.
 */
using CashRegisterApp.Common.TransData.KDS.Models;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using CashRegisterApp.Common.LogManager;
using System;
using Newtonsoft.Json;
using System.Linq;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.HtmlEventBound.Components;







namespace CashRegisterAppMealService
{
    public partial class KdsBusiness
    {
        /// <summary>
        /// 将已完成订单构建成KDS格式订单数据
        /// </summary>
        /// <param name="finishOrder"></param>
        /// <returns></returns>
        private KDSOrder GetKDSOrderByFinishOrder(FinishOrder finishOrder, String[] kdsArr)
        {
            // 1.订单对象
            KDSOrder kdsOrder = new KDSOrder();
            // 2.订单额外信息json，反序列化成象，取出明细完成数等信息
            FinishOrderKdsData detailData = null; //明细加工数据--旧版本数据
            // detailData stays null when detailCxt is null or empty; it is still passed to
            // GetValueFromKdsDetailData for every detail and package child.
            if (!string.IsNullOrEmpty(finishOrder.detailCxt))
            {
                detailData = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
            }

            // A second, independent progress source with its own optional JSON payload in res1; it
            // feeds the start, wait, completion counts and updateTm of each detail.
            FinishOrderKdsData2 detailData2 = null;//明细加工数据--按明细状态表更新
            if (!string.IsNullOrEmpty(finishOrder.res1))
            {
                detailData2 = JsonConvert.DeserializeObject<FinishOrderKdsData2>(finishOrder.res1);
            }

            // 3.取出完整订单json，反序列化成象，取出额外格式化字段，备餐时间等
            JToken token = JToken.Parse(finishOrder.orderCxt);
            // The third argument of GetValueFromJToken is the fallback. For every timestamp here
            // it is the build time in "yyyy-MM-dd HH:mm:ss", so a missing time shows the moment
            // this method ran.
            kdsOrder.crtTm = GetValueFromJToken(token, "crtTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")); // --订单建立时间
            kdsOrder.thirdOrderNo = GetValueFromJToken(token, "thirdOrderNo", ""); // ---第三方订单号
            // When the orderNo text is exactly 8 characters the field is set to 0; otherwise the
            // text is converted to a long. For example, "12345678" gives 0 and "123456789" gives
            // 123456789. Text that is not numeric makes Convert.ToInt64 throw.
            kdsOrder.orderNo = GetValueFromJToken(token, "orderNo", "0").Length == 8 ? 0 : Convert.ToInt64(GetValueFromJToken(token, "orderNo", "0")); // --订单号
            kdsOrder.channelType = GetValueFromJToken(token, "channelType", ""); // ---渠道类型
            kdsOrder.tmEvmemexId = GetValueFromJToken(token, "tmEvmemexId", ""); // ---推码机Id
            kdsOrder.tableTermName = GetValueFromJToken(token, "tableTermName", ""); // ---餐桌名
            kdsOrder.tableEvmemexId = GetValueFromJToken(token, "tableEvmemexId", ""); // ---餐桌Id
            kdsOrder.termName = GetValueFromJToken(token, "termName", ""); // ---终端名
            // orderAmt is read as an integer in cents and shown with two decimals, e.g. 1250
            // becomes "12.50". The "0" default makes Convert.ToInt32 return 0, so a missing
            // amount shows "0.00".
            kdsOrder.orderAmt = (Convert.ToInt32(GetValueFromJToken(token, "orderAmt", "0")) / 100.00f).ToString("0.00"); // ---订单金额
            kdsOrder.orderType = GetValueFromJToken(token, "orderType", ""); // ---外卖/内用
            // payAmt stays in cents as a long; an absent value converts from the "0" default to
            // 0.
            kdsOrder.payAmt = Convert.ToInt64(GetValueFromJToken(token, "payAmt", "0")); // -----实付金额
            // With no guestsCount, the "1" fallback gives one guest. A non-numeric value throws
            // here and aborts the whole build.
            kdsOrder.guestsCount = Convert.ToInt32(GetValueFromJToken(token, "guestsCount", "1")); // -----就餐人数
            kdsOrder.outUserId = GetValueFromJToken(token, "outUserId", ""); // -----第三方流水号
            kdsOrder.userMemo = GetValueFromJToken(token, "userMemo", ""); // -----备注
            kdsOrder.mealCode = GetValueFromJToken(token, "mealCode", ""); // -----取餐号
            // The raw mealTm and deliverTm are kept with an empty fallback, so later code can tell
            // an absent value apart from the defaulted mealTm set below.
            kdsOrder._mealTm = GetValueFromJToken(token, "mealTm", ""); // -----取餐时间
            kdsOrder._deliverTm = GetValueFromJToken(token, "deliverTm", ""); // -----要求配送时间


            // mealTm falls back to the current time, unlike _mealTm. It may be replaced by the
            // delivery time in the adjustment that follows.
            kdsOrder.mealTm = GetValueFromJToken(token, "mealTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")); // -----备餐时间----
            kdsOrder.payTm = GetValueFromJToken(token, "payTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")); // -----支付时间-
            kdsOrder.finshTm = GetValueFromJToken(token, "finshTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")); // -----订单完成/退款时间-
            kdsOrder.recUpdTm = GetValueFromJToken(token, "recUpdTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")); // -----订单更新时间
            // With no orderState the value is "05". Only the values "00" and "99" cause
            // orderCancelReason to be read below; otherwise the reason keeps whatever KDSOrder
            // holds by default.
            kdsOrder.orderState = GetValueFromJToken(token, "orderState", "05"); // -----订单状态
            kdsOrder.isMealOrder = GetValueFromJToken(token, "isMealOrder", "0"); // -----是否备餐单（0:否 1是）
            kdsOrder.orderCancelType = GetValueFromJToken(token, "orderCancelType", "0"); // ----订单取消方式
            if (kdsOrder.orderState == "00" || kdsOrder.orderState == "99")
            {
                kdsOrder.orderCancelReason = GetValueFromJToken(token, "orderCancelReason", "");// ----订单取消原因
            }
            // The list is created before the detail loop because the loop appends to it and the
            // later dishCrtTm reset iterates over it.
            kdsOrder.detailList = new List<KDSOrderDetail>();

            //解决 预计配送时间大于实际支付时间
            if (!string.IsNullOrEmpty(kdsOrder._deliverTm))
            {
                // Both times must parse with DateTime.TryParse; if either fails, mealTm is left
                // unchanged.
                DateTime _deliverTmDate = new DateTime();
                if (DateTime.TryParse(kdsOrder._deliverTm, out _deliverTmDate))
                {
                    DateTime payTmDate = new DateTime();
                    if (DateTime.TryParse(kdsOrder.payTm, out payTmDate))
                    {
                        // mealTm becomes the delivery time only when delivery is more than 30
                        // minutes after payment. With payTm 12:00, a deliverTm of 12:45 passes
                        // (12:30 < 12:45); a deliverTm of 12:20 or 12:30 leaves mealTm alone.
                        if (payTmDate.AddMinutes(30) < _deliverTmDate)
                        {
                            kdsOrder.mealTm = kdsOrder._deliverTm;
                        }
                    }
                }
            }
            // 4.根据明细构建KDSOrder对象对应的明细List
            List<JToken> tokens = token.Value<JToken>("detailList").ToList();
            for (var i = 0; i < tokens.Count; i++)
            {
                var item = tokens[i];
                // Lines whose goodsName is in UnKdsGoodsName are dropped before any object is
                // built. The next check drops lines whose detailType is in UnKdsDetailType.
                if (UnKdsGoodsName.Contains(GetValueFromJToken(item, "goodsName", "")))
                {
                    continue;
                }
                if (UnKdsDetailType.Contains(GetValueFromJToken(item, "detailType", "")))
                {
                    continue;
                }

                KDSOrderDetail orderDetail = new KDSOrderDetail();
                orderDetail.addDishChannel = GetValueFromJToken(item, "addDishChannel", "01"); //--------操作渠道
                // detailNo, goodsId and the two prices are parsed with long.Parse, so a
                // non-numeric value in any of them throws and aborts the whole order.
                orderDetail.detailNo = long.Parse(GetValueFromJToken(item, "detailNo", "0")); //--------明细序列
                orderDetail.goodsId = long.Parse(GetValueFromJToken(item, "goodsId", "0")); //--------商品ID
                orderDetail.goodsNumber = GetValueFromJToken(item, "goodsNumber", "1"); //--------商品数量
                orderDetail.dishCancelReason = ""; //--------退菜原因
                orderDetail.goodsPrice = long.Parse(GetValueFromJToken(item, "goodsPrice", "0")); //--------唯一价
                orderDetail.cashierDisPrice = long.Parse(GetValueFromJToken(item, "cashierDisPrice", "0")); //--------优惠金额
                orderDetail.dishCashierMemo = GetValueFromJToken(item, "dishCashierMemo", ""); //--------备注
                orderDetail.dishUserMemo = GetValueFromJToken(item, "dishUserMemo", ""); //--------备注
                orderDetail.goodsName = GetValueFromJToken(item, "goodsName", ""); //--------商品名字
                orderDetail.goodsUnit = GetValueFromJToken(item, "goodsUnit", ""); //--------商品唯一单位
                orderDetail.stockZhUnit = GetValueFromJToken(item, "stockZhUnit", "");//--------商品数量单位
                orderDetail.dishCrtTm = GetValueFromJToken(item, "dishCrtTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));//--------菜品加工时间-
                orderDetail.thirdDetailNo = GetValueFromJToken(item, "thirdDetailNo", ""); //--------第三方明细号-

                // The key used to match progress data is thirdDetailNo when present, else the
                // detailNo as text. For example, an empty thirdDetailNo with detailNo 5 gives "5".
                string specDetailNo = string.IsNullOrEmpty(orderDetail.thirdDetailNo) ? "" + orderDetail.detailNo : orderDetail.thirdDetailNo;
                FinishOrderKdsDetail detailItemData = GetValueFromKdsDetailData(detailData, specDetailNo);
                orderDetail.dishHasHurried = GetValueFromJToken(item, "dishHasHurried", ""); // -----催菜标识-
                // alreadyMakedCount comes only from the older progress data; an empty
                // completeCount yields 0.
                orderDetail.alreadyMakedCount = string.IsNullOrEmpty(detailItemData.completeCount) ? 0 : Convert.ToDouble(detailItemData.completeCount); // -----菜品已制作完成数量-

                // For an order whose mealCode is "0000", every detail gets dishHasHurried "3",
                // replacing the value just read from the JSON. This must run before the mealCode
                // is cleared after the loop.
                if (kdsOrder.mealCode == "0000")
                {
                    orderDetail.dishHasHurried = "3";
                }
                orderDetail.detailCallTm = GetValueFromJToken(item, "detailCallTm", ""); // -----呼叫时间-
                orderDetail.dishRefundTm = GetValueFromJToken(item, "dishRefundTm", ""); // -----退菜时间-
                // A non-empty dishHasFinish from the older progress data wins; otherwise the order
                // JSON value is used, with "0" as the fallback.
                orderDetail.dishHasFinish = string.IsNullOrEmpty(detailItemData.dishHasFinish) ? GetValueFromJToken(item, "dishHasFinish", "0") : detailItemData.dishHasFinish; // -----菜品是否完成-
                // The finish time falls back to dishCrtTm when progress data has none. It may be
                // overwritten again by updateTm further down.
                orderDetail.dishFinishTm = string.IsNullOrEmpty(detailItemData.dishFinishTm) ? orderDetail.dishCrtTm : detailItemData.dishFinishTm; // -----菜品完成时间-
                orderDetail.dishState = GetValueFromJToken(item, "dishState", "1"); // -----明细状态-
                if (orderDetail.dishState == "0")
                {
                    orderDetail.dishCancelReason = GetValueFromJToken(item, "dishCancelReason", ""); // -----退菜原因
                }
                // dishUpdTm copies the finish time at this point, so a later updateTm override of
                // dishFinishTm does not reach dishUpdTm.
                orderDetail.dishUpdTm = orderDetail.dishFinishTm; // -----明细更新时间-
                orderDetail.isPackageGoods = GetValueFromJToken(item, "isPackageGoods", "0");// -----是否套餐--------
                orderDetail.isWeighGoods = GetValueFromJToken(item, "isWeighGoods", "0");// -----是否称重商品--------
                orderDetail.detailPayDate = "";
                orderDetail.detailMemo = "";
                orderDetail.printSerialNo = GetValueFromJToken(item, "printSerialNo", ""); // -----后台打印单号-

                // These collections are always initialised, so consumers see empty lists rather
                // than null even when the JSON has no specs or package children.
                orderDetail.packageDetailList = new List<KDSOrderDetail>();
                orderDetail.specList = new List<string>();
                orderDetail.specTxt = "";
                orderDetail.dishTransferTm = GetValueFromJToken(item, "dishTransferTm", "");
                orderDetail.dishHurriedTm = GetValueFromJToken(item, "dishHurriedTm", "");
                orderDetail.dishServedTm = GetValueFromJToken(item, "dishServedTm", "");
                orderDetail.dishHasPackage = GetValueFromJToken(item, "dishHasPackage", "");

                // specTokenLis keeps the raw spec tokens for later. They are turned into
                // kdsSpecList only after the goods cache lookup, which supplies the GoodsSpecInfo
                // array BuildKdsSpecListByJToken needs.
                var specListToken = item.Value<JToken>("specList");
                List<JToken> specTokenLis = null;
                //一般商品
                if (specListToken != null)
                {
                    List<JToken> goodsSpecList = specListToken.ToList();
                    if (goodsSpecList != null)
                    {
                        specTokenLis = goodsSpecList;
                        foreach (var g in goodsSpecList)
                        {
                            // specList gets every specDetailDesc in JSON order, duplicates and
                            // empty strings included. specTxt, built next, groups and counts them
                            // instead.
                            orderDetail.specList.Add(GetValueFromJToken(g, "specDetailDesc", ""));
                        }

                        orderDetail.specTxt = GetSpecTxtByList(goodsSpecList);
                    }
                }
                //套餐商品
                var goodsPackageCookList = item.Value<JToken>("packageDetailList");
                if (goodsPackageCookList != null)
                {
                    List<JToken> goodsPackageCookDetailList = goodsPackageCookList.ToList();
                    if (goodsPackageCookDetailList != null)
                    {
                        foreach (var fgoodsDetail in goodsPackageCookDetailList)
                        {
                            KDSOrderDetail gPackageItem = new KDSOrderDetail();
                            gPackageItem.addDishChannel = "01"; //--------操作渠道
                            // As with the parent, a non-numeric detailNo or goodsId in a child
                            // makes long.Parse throw.
                            gPackageItem.detailNo = long.Parse(GetValueFromJToken(fgoodsDetail, "detailNo", "0")); //--------明细序列
                            gPackageItem.thirdDetailNo = GetValueFromJToken(fgoodsDetail, "thirdDetailNo", ""); //第三方流水号
                            gPackageItem.goodsId = long.Parse(GetValueFromJToken(fgoodsDetail, "goodsId", "0"));//-------商品ID
                            string goodsNumber = GetValueFromJToken(fgoodsDetail, "goodsNumber", "1");
                            gPackageItem.goodsNumber = goodsNumber;
                            gPackageItem.dishCancelReason = GetValueFromJToken(fgoodsDetail, "dishCancelReason", ""); // ----退菜原因-
                            gPackageItem.dishCashierMemo = GetValueFromJToken(fgoodsDetail, "dishCashierMemo", ""); //--------备注
                            gPackageItem.dishUserMemo = GetValueFromJToken(fgoodsDetail, "dishUserMemo", "");//--------备注
                            gPackageItem.packageDishMemo = GetValueFromJToken(fgoodsDetail, "packageDishMemo", ""); // -----套餐菜备注-
                            gPackageItem.goodsName = GetValueFromJToken(fgoodsDetail, "goodsName", "");//--------商品名字
                            gPackageItem.goodsUnit = GetValueFromJToken(fgoodsDetail, "goodsUnit", ""); //--------商品唯一单位
                            gPackageItem.stockZhUnit = GetValueFromJToken(fgoodsDetail, "stockZhUnit", ""); //--------商品数量单位
                            gPackageItem.dishCrtTm = GetValueFromJToken(fgoodsDetail, "dishCrtTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")); //--------菜品加工时间-
                            // A child starts as "0" rather than reading dishHasHurried from its
                            // JSON; only the "0000" mealCode case below changes it.
                            gPackageItem.dishHasHurried = "0"; // -----催菜标识-


                            // A child's progress key follows the same rule as the parent's:
                            // thirdDetailNo if present, else detailNo as text.
                            string detailNo = string.IsNullOrEmpty(gPackageItem.thirdDetailNo) ? "" + gPackageItem.detailNo : gPackageItem.thirdDetailNo;
                            FinishOrderKdsDetail packageItemData = GetValueFromKdsDetailData(detailData, detailNo);
                            gPackageItem.alreadyMakedCount = string.IsNullOrEmpty(packageItemData.completeCount) ? 0 : Convert.ToDouble(packageItemData.completeCount); // -----菜品已制作完成数量-

                            if (kdsOrder.mealCode == "0000")
                            {
                                gPackageItem.dishHasHurried = "3";
                            }
                            // Children inherit the parent's refund time and, below, the parent's
                            // dishState, so a refunded parent marks all of its children the same
                            // way.
                            gPackageItem.dishRefundTm = orderDetail.dishRefundTm; // -----退菜时间-
                            gPackageItem.dishHurriedTm = GetValueFromJToken(fgoodsDetail, "dishHurriedTm", ""); // -----催菜时间-
                            gPackageItem.dishServedTm = GetValueFromJToken(fgoodsDetail, "dishServedTm", ""); // -----传菜时间-
                            gPackageItem.dishTransferTm = GetValueFromJToken(fgoodsDetail, "dishTransferTm", ""); // -----出品时间-
                            // Unlike the parent, a child's dishHasFinish does not fall back to its
                            // own JSON. Without progress data it is "0".
                            gPackageItem.dishHasFinish = string.IsNullOrEmpty(packageItemData.dishHasFinish) ? "0" : packageItemData.dishHasFinish; // -----菜品是否完成-
                            gPackageItem.dishFinishTm = string.IsNullOrEmpty(packageItemData.dishFinishTm) ? gPackageItem.dishCrtTm : packageItemData.dishFinishTm; // -----菜品完成时间-
                            gPackageItem.dishState = orderDetail.dishState; // -----菜明细状态明细状态-
                            if (gPackageItem.dishState == "0")
                            {
                                gPackageItem.dishCancelReason = gPackageItem.dishCancelReason; // -----退菜原因
                            }
                            gPackageItem.dishUpdTm = gPackageItem.dishFinishTm; // -----明细更新时间-
                            gPackageItem.isPackageGoods = "0"; // -----是否套餐--------
                            gPackageItem.isWeighGoods = GetValueFromJToken(fgoodsDetail, "isWeighGoods", "0");// -----是否称重商品--------
                            gPackageItem.detailPayDate = "";
                            gPackageItem.detailMemo = "";

                            // 判断Kds是否有部门
                            if (kdsArr.Length == 0 || kdsArr.Contains(GetValueFromJToken(fgoodsDetail, "goodsId", "0")) || gPackageItem.dishHasFinish != "1")
                            {
                                FinishOrderKdsDetail2 gPackageItemDetailAdd = GetValueFromKdsDetailData2(detailData2,
                                 string.IsNullOrEmpty(gPackageItem.thirdDetailNo) ? "" + gPackageItem.detailNo : gPackageItem.thirdDetailNo, "" + gPackageItem.detailNo,
                                 "", 0);

                                //重新计算已开始数量
                                gPackageItem.dishStartCount = gPackageItemDetailAdd.dishStartCount > 0 ? gPackageItemDetailAdd.dishStartCount : double.Parse(gPackageItem.goodsNumber);
                                gPackageItem.dishPeiCount = gPackageItemDetailAdd.dishPeiCount;
                                gPackageItem.dishWaitMakeCount = gPackageItemDetailAdd.dishWaitMakeCount;
                                gPackageItem.dishWaitTranferCount = gPackageItemDetailAdd.dishWaitTranferCount;
                                gPackageItem.dishCompleteCount = gPackageItemDetailAdd.dishCompleteCount;

                                // A non-empty updateTm from the state data replaces the finish
                                // time computed from the older progress data.
                                if (!string.IsNullOrEmpty(gPackageItemDetailAdd.updateTm))
                                    gPackageItem.dishFinishTm = gPackageItemDetailAdd.updateTm;


                                // Only when the child has no thirdDetailNo, and the record's
                                // detailNo text differs from its shortNo, is the record's detailNo
                                // adopted as the child's thirdDetailNo.
                                if (string.IsNullOrEmpty(gPackageItem.thirdDetailNo))
                                    if (gPackageItemDetailAdd.detailNo != gPackageItemDetailAdd.shortNo.ToString())
                                        gPackageItem.thirdDetailNo = gPackageItemDetailAdd.detailNo;

                                // The cached goods info overrides the name only when its goodsName
                                // is non-empty. It always supplies stallsList, typeId and
                                // pinyinTxt, which is goodsNameEn and goodsNameFullEn joined by
                                // "_".
                                KdsGoodsInfo tkdsGoodsInfo = KdsCacheData.GetKdsGoodsInfoById(gPackageItem.goodsId);

                                if (!string.IsNullOrEmpty(tkdsGoodsInfo.goodsName))
                                {
                                    gPackageItem.goodsName = tkdsGoodsInfo.goodsName;
                                }
                                gPackageItem.stallsList = tkdsGoodsInfo.stallsList;
                                gPackageItem.pinyinTxt = tkdsGoodsInfo.goodsNameEn + "_" + tkdsGoodsInfo.goodsNameFullEn;

                                // The cached unit fills stockZhUnit only when the order JSON left
                                // it empty; a unit from the order wins.
                                if (string.IsNullOrEmpty(gPackageItem.stockZhUnit))
                                {
                                    gPackageItem.stockZhUnit = tkdsGoodsInfo.stockZhUnit;
                                }

                                gPackageItem.practiceTxt = ""; ;
                                // practiceTxt is the practiceTxt of each practice joined with
                                // commas, and stays "" when the list is null or empty.
                                if (gPackageItem.goodsPracticeList != null && gPackageItem.goodsPracticeList.Count > 0)
                                {
                                    List<string> pracTxts = new List<string>();
                                    for (int m = 0; m < gPackageItem.goodsPracticeList.Count; m++)
                                    {
                                        pracTxts.Add(gPackageItem.goodsPracticeList[m].practiceTxt);
                                    }
                                    gPackageItem.practiceTxt = string.Join(",", pracTxts);
                                }

                                gPackageItem.specTxt = "";
                                // Package children read their specs from pkgSpecList, not
                                // specList. Without it, specTxt and kdsPkgSpecList are not built
                                // from tokens.
                                var resPackageSpecListToken = fgoodsDetail.Value<JToken>("pkgSpecList");
                                if (resPackageSpecListToken != null)
                                {
                                    List<JToken> goodsSpecList = resPackageSpecListToken.ToList();
                                    if (goodsSpecList != null)
                                    {
                                        gPackageItem.specTxt = GetSpecTxtByList(goodsSpecList);
                                        gPackageItem.kdsPkgSpecList = BuildKdsSpecListByJToken(goodsSpecList, tkdsGoodsInfo.specList);
                                    }
                                }

                                gPackageItem.relateGoodsId = tkdsGoodsInfo != null ? tkdsGoodsInfo.relateGoodsId : 0;


                                // When no spec text came from pkgSpecList, the text falls back to
                                // specDescList: "/ " is removed, the result is trimmed, and spaces
                                // become commas. For example, "微辣 / 少冰" becomes "微辣 少冰" and then
                                // "属性:微辣,少冰".
                                if (string.IsNullOrEmpty(gPackageItem.specTxt))
                                {
                                    var dd = GetValueFromJToken(fgoodsDetail, "specDescList", "");
                                    if (!string.IsNullOrEmpty(dd))
                                    {
                                        dd = dd.Replace("/ ", "");
                                        dd = dd.Trim();
                                        if (!string.IsNullOrEmpty(dd))
                                        {
                                            dd = dd.Replace(" ", ",");
                                        }
                                        if (!string.IsNullOrEmpty(dd))
                                        {
                                            gPackageItem.specTxt = "属性:" + dd;
                                        }
                                    }
                                }

                                gPackageItem.typeId = tkdsGoodsInfo.typeId;
                                // Only children that passed the kdsArr check are added, so the
                                // parent's packageDetailList can be shorter than packageDetailList
                                // in the JSON.
                                orderDetail.packageDetailList.Add(gPackageItem);
                            }
                        }

                        //套餐不是念单，又没有菜则忽略 因为在kds不显示
                        if (orderDetail.isPackageGoods == "1" && orderDetail.packageDetailList.Count == 0)
                        {
                            continue;
                        }
                        //已配置kds部门情况下,没有完成菜数量计算是否完成
                        if (orderDetail.isPackageGoods == "1" && orderDetail.packageDetailList.Count > 0)
                        {
                            // A package parent is marked finished when every kept child has
                            // dishHasFinish "1". Children dropped by the kdsArr filter take no
                            // part in this check.
                            if (orderDetail.packageDetailList.Where(e => e.dishHasFinish != "1").Count() == 0)
                            {
                                orderDetail.dishHasFinish = "1";
                            }
                        }
                    }
                }



                #region -----菜品做法---------
                // A failure while converting any practice entry is logged and the detail is still
                // built. Entries converted before the failure stay in goodsPracticeList.
                try
                {
                    if (item["goodsPracticeList"] != null)
                    {
                        orderDetail.goodsPracticeList = new List<CashRegisterApp.MealClusterService.Components.TransData.GoodsPractice>();
                        var itemList = item.Value<JToken>("goodsPracticeList").ToList();
                        foreach (var itemPrac in itemList)
                        {
                            orderDetail.goodsPracticeList.Add(itemPrac.ToObject<CashRegisterApp.MealClusterService.Components.TransData.GoodsPractice>());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.ERROR, "goodsPracticeList", ex.Message);
                }
                #endregion 

                // -----MyData--------
                FinishOrderKdsDetail2 detailItemData2 = GetValueFromKdsDetailData2(detailData2,
              string.IsNullOrEmpty(orderDetail.thirdDetailNo) ? "" + orderDetail.detailNo : orderDetail.thirdDetailNo, "" + orderDetail.detailNo,
              "", 0);


                //重新计算已开始数量
                orderDetail.dishStartCount = detailItemData2.dishStartCount > 0 ? detailItemData2.dishStartCount : double.Parse(orderDetail.goodsNumber);
                orderDetail.dishPeiCount = detailItemData2.dishPeiCount;
                orderDetail.dishWaitMakeCount = detailItemData2.dishWaitMakeCount;
                orderDetail.dishWaitTranferCount = detailItemData2.dishWaitTranferCount;
                orderDetail.dishCompleteCount = detailItemData2.dishCompleteCount;


                // If updateTm is present it replaces dishFinishTm. dishUpdTm was already copied
                // above and keeps the earlier value.
                if (!string.IsNullOrEmpty(detailItemData2.updateTm))
                    orderDetail.dishFinishTm = detailItemData2.updateTm;


                // This lookup enriches the top-level line the same way each kept child was
                // enriched: name, stalls, pinyin, unit, typeId and related goods id.
                KdsGoodsInfo kdsGoodsInfo = KdsCacheData.GetKdsGoodsInfoById(orderDetail.goodsId);

                if (!string.IsNullOrEmpty(kdsGoodsInfo.goodsName))
                {
                    orderDetail.goodsName = kdsGoodsInfo.goodsName;
                }
                orderDetail.stallsList = kdsGoodsInfo.stallsList;
                orderDetail.pinyinTxt = kdsGoodsInfo.goodsNameEn + "_" + kdsGoodsInfo.goodsNameFullEn;
                orderDetail.practiceTxt = "";

                if (string.IsNullOrEmpty(orderDetail.stockZhUnit))
                {
                    orderDetail.stockZhUnit = kdsGoodsInfo.stockZhUnit;
                }
                // Practice text is rebuilt from the list filled in the try block above:
                // comma-joined, or "" when there are none.
                if (orderDetail.goodsPracticeList != null && orderDetail.goodsPracticeList.Count > 0)
                {
                    List<string> pracTxts = new List<string>();
                    for (int m = 0; m < orderDetail.goodsPracticeList.Count; m++)
                    {
                        pracTxts.Add(orderDetail.goodsPracticeList[m].practiceTxt);
                    }
                    orderDetail.practiceTxt = string.Join(",", pracTxts);
                }
                orderDetail.typeId = kdsGoodsInfo.typeId;
                orderDetail.relateGoodsId = kdsGoodsInfo != null ? kdsGoodsInfo.relateGoodsId : 0;

                // kdsSpecList is built only when the detail had a specList token. Details without
                // one keep whatever KDSOrderDetail holds by default.
                if (specTokenLis != null)
                {
                    orderDetail.kdsSpecList = BuildKdsSpecListByJToken(specTokenLis, kdsGoodsInfo.specList);
                }

                kdsOrder.detailList.Add(orderDetail);
            }

            // The "0000" mealCode is cleared only after every detail and child has used it to set
            // dishHasHurried "3", so the output carries an empty meal code.
            if (kdsOrder.mealCode == "0000")
            {
                kdsOrder.mealCode = "";
            }
            //预约单付款之后把菜单的时间重置为支付时间
            if (kdsOrder.channelType == "00" && kdsOrder.isMealOrder == "1" && "00" != GetValueFromJToken(token, "orderModel", "00") && GetValueFromJToken(token, "multiPayOrder", "") != "01" && !string.IsNullOrEmpty(GetValueFromJToken(token, "payType", "")))
            {
                for (int i = 0; i < kdsOrder.detailList.Count; i++)
                {
                    kdsOrder.detailList[i].dishCrtTm = kdsOrder.payTm;
                    if (kdsOrder.detailList[i].packageDetailList != null)
                    {
                        for (int j = 0; j < kdsOrder.detailList[i].packageDetailList.Count; j++)
                        {
                            kdsOrder.detailList[i].packageDetailList[j].dishCrtTm = kdsOrder.payTm;
                        }
                    }


                }
            }
            return kdsOrder;
        }
        /// <summary>
        /// 将规格列表格式化为一长串字符串
        /// </summary>
        /// <param name="specList"></param>
        /// <returns></returns>
        private string GetSpecTxtByList(List<JToken> specList)
        {
            // An empty list returns "" directly. Callers pass lists built with ToList, so the
            // method is not called with null.
            if (specList.Count == 0)
            {
                return "";
            }
            // Specs go into three buckets counted by description. markupType "02" is checked
            // first, so a token with both markupType "02" and specType "02" counts as 做法, not 加料.
            Dictionary<string, int> dicSpec = new Dictionary<string, int>();
            Dictionary<string, int> dicSpecCharge = new Dictionary<string, int>();
            Dictionary<string, int> dicSpecWay = new Dictionary<string, int>();
            foreach (var item in specList)
            {
                var specKey = GetValueFromJToken(item, "specDetailDesc", "");
                // Tokens with an empty specDetailDesc are ignored and do not appear in the text.
                if (!string.IsNullOrEmpty(specKey))
                {
                    if (GetValueFromJToken(item, "markupType", "00") == "02")
                    { //only 做法
                        if (!dicSpecWay.ContainsKey(specKey))
                        {
                            dicSpecWay.Add(specKey, 0);
                        }
                        dicSpecWay[specKey]++;

                    }
                    else if (GetValueFromJToken(item, "specType", "00") == "02")
                    {  //计费配料
                        if (!dicSpecCharge.ContainsKey(specKey))
                        {
                            dicSpecCharge.Add(specKey, 0);
                        }
                        dicSpecCharge[specKey]++;
                    }
                    else
                    {
                        if (!dicSpec.ContainsKey(specKey))
                        {
                            dicSpec.Add(specKey, 0);
                        }
                        dicSpec[specKey]++;
                    }
                }
            }

            // Each non-empty bucket becomes one labelled row, in the order 属性, 加料, 做法, and rows
            // are joined with ";". A description seen more than once gets "xN". For example, two
            // 辣, one charged 加蛋 and one 少冰 with markupType "02" give "属性:辣x2;加料:加蛋;做法:少冰".
            List<string> specRowArr = new List<string>();

            var dicSpecKeyList = dicSpec.Keys.ToList();
            if (dicSpecKeyList.Count > 0)
            {
                List<string> SpecArr = new List<string>();
                foreach (var item in dicSpecKeyList)
                {
                    SpecArr.Add(item + (dicSpec[item] > 1 ? "x" + dicSpec[item] : ""));
                }
                specRowArr.Add("属性:" + string.Join(",", SpecArr));
            }
            var dicSpecChargeKeyList = dicSpecCharge.Keys.ToList();
            if (dicSpecChargeKeyList.Count > 0)
            {
                List<string> SpecArr = new List<string>();
                foreach (var item in dicSpecChargeKeyList)
                {
                    SpecArr.Add(item + (dicSpecCharge[item] > 1 ? "x" + dicSpecCharge[item] : ""));

                }
                specRowArr.Add("加料:" + string.Join(",", SpecArr));
            }

            var dicSpecWayKeyList = dicSpecWay.Keys.ToList();
            if (dicSpecWayKeyList.Count > 0)
            {
                List<string> SpecArr = new List<string>();
                foreach (var item in dicSpecWayKeyList)
                {
                    SpecArr.Add(item + (dicSpecWay[item] > 1 ? "x" + dicSpecWay[item] : ""));

                }
                specRowArr.Add("做法:" + string.Join(",", SpecArr));
            }
            return string.Join(";", specRowArr);
        }
        /// <summary>
        /// Produces one KDSSpecItem per distinct specDetailDesc, using the same three-bucket
        /// counting as GetSpecTxtByList. Each item is linked through FindRelateDetailTempId to the
        /// cached GoodsSpecInfo array. Null or empty input returns an empty list.
        /// </summary>
        private List<KDSSpecItem> BuildKdsSpecListByJToken(List<JToken> specList, GoodsSpecInfo[] goodsSpecList)
        {
            var res = new List<KDSSpecItem>();
            if (specList == null || specList.Count == 0)
                return res;

            Dictionary<string, int> dicSpec = new Dictionary<string, int>();
            Dictionary<string, int> dicSpecCharge = new Dictionary<string, int>();
            Dictionary<string, int> dicSpecWay = new Dictionary<string, int>();
      
            // Deduplication keeps only the first token for each description, so that token's
            // markupType, specType and detailTempId represent all repeats.
            var specDic = new List<JToken>();//去重相同规格

            foreach (var item in specList)
            {
                var specKey = GetValueFromJToken(item, "specDetailDesc", "");
                if (!string.IsNullOrEmpty(specKey))
                {
                    // Exists re-reads specDetailDesc from each kept token, so this check costs one
                    // scan of specDic per input token.
                    if (!specDic.Exists(e => GetValueFromJToken(e, "specDetailDesc", "") == specKey))
                    {
                        specDic.Add(item);
                    }

                    if (GetValueFromJToken(item, "markupType", "00") == "02")
                    { //only 做法
                        if (!dicSpecWay.ContainsKey(specKey))
                        {
                            dicSpecWay.Add(specKey, 0);
                        }
                        dicSpecWay[specKey]++;

                    }
                    else if (GetValueFromJToken(item, "specType", "00") == "02")
                    {  //计费配料
                        if (!dicSpecCharge.ContainsKey(specKey))
                        {
                            dicSpecCharge.Add(specKey, 0);
                        }
                        dicSpecCharge[specKey]++;
                    }
                    else
                    {
                        if (!dicSpec.ContainsKey(specKey))
                        {
                            dicSpec.Add(specKey, 0);
                        }
                        dicSpec[specKey]++;
                    }
                }
            }

            // Each kept token takes its count from the bucket matching its own types. For example,
            // two tokens "辣" with default types give one item with count 2. Count stays 1 only if
            // no bucket matches.
            foreach (var item in specDic)
            {
                var specKey = GetValueFromJToken(item, "specDetailDesc", "");
                int count = 1;
                var markupType = GetValueFromJToken(item, "markupType", "00");
                var specType = GetValueFromJToken(item, "specType", "00");
                if (markupType == "02" && dicSpecWay.ContainsKey(specKey))
                {
                    count = dicSpecWay[specKey];
                }
                else if (specType == "02" && dicSpecCharge.ContainsKey(specKey))
                {
                    count = dicSpecCharge[specKey];
                }
                else if (dicSpec.ContainsKey(specKey))
                {
                    count = dicSpec[specKey];
                }
                // A detailTempId that is missing or non-numeric leaves 0, because TryParse writes
                // 0 on failure. That value is still passed to FindRelateDetailTempId.
                long detailTempId = 0;
                long.TryParse(GetValueFromJToken(item, "detailTempId", "0"), out detailTempId);
                var relateDetailTempId = FindRelateDetailTempId(detailTempId, goodsSpecList);
                // The ?? fallbacks guarantee non-null strings in the item, whatever
                // GetValueFromJToken returns for these keys.
                res.Add(new KDSSpecItem()
                {
                    detailTempId = detailTempId,
                    specDetailDesc = specKey ?? "",
                    specType = specType ?? "",
                    markupType = markupType ?? "",
                    count = count,
                    relateDetailTempId = relateDetailTempId
                });
            }

            return res;
        }
    }
}
