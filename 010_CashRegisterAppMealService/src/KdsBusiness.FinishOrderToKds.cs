/*
 * Converts kitchen display (KDS) orders to and from the cached FinishOrder records.
 * SaveFinishOrderDetailForKDSOrder2 takes a KDSOrder's per-dish progress counts, merges them into
 * the JSON held in the record's res1 field, and creates the record if none exists yet.
 * GetKDSOrderByFinishOrder works the other way. It rebuilds a KDSOrder from the record's orderCxt
 * JSON and then overlays two kinds of cached state: the finish state from detailCxt and the
 * progress counts from res1. Both methods key a dish row by its thirdDetailNo when one is present,
 * and otherwise by its numeric detailNo as text. Rows written by the first method can therefore be
 * found by the second.
 */
using CashRegisterApp.Common.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.ServiceModel.Web;

using System.Security.Cryptography;

using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData;
using System.ServiceModel;
using CashRegisterApp.Common.NetWork.Client;
using System.Data;
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json.Linq;
using CashRegisterApp.Common.TransData.MealService;
using System.Collections.Concurrent;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.MealClusterService.Components.TransData;

namespace CashRegisterAppMealService
{
    public partial class KdsBusiness
    {
        /// <summary>
        /// 同步订单 到KDS 缓存数据
        /// </summary>
        /// <param name="order"></param>
        private void SaveFinishOrderDetailForKDSOrder2(KDSOrder order)
        {
            // Flat list of progress rows, one per top-level dish plus one per package child, built
            // before anything is merged into the cached data.
            List<FinishOrderKdsDetail2> DetailsSync = new List<FinishOrderKdsDetail2>();
            // Default used when nothing is cached: an empty row list keyed by thirdOrderNo, or by
            // orderNo as text when thirdOrderNo is empty. The new-record branch below builds the
            // record key the same way.
            FinishOrderKdsData2 kdsData2 = new FinishOrderKdsData2() { orderNo = !string.IsNullOrEmpty(order.thirdOrderNo) ? order.thirdOrderNo : order.orderNo.ToString(), KdsDetail2 = new List<FinishOrderKdsDetail2>() };
            // Both order numbers are passed, so a record stored under either number can be found.
            // A null result means no record exists yet, and one is created near the end of this
            // method.
            var kdsData = KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo(order.orderNo.ToString(), order.thirdOrderNo);
            // When cached rows exist they replace the empty default. The merge below then updates
            // those rows in place instead of duplicating them.
            if (kdsData != null && !string.IsNullOrEmpty(kdsData.res1))
            {
                kdsData2 = JsonConvert.DeserializeObject<FinishOrderKdsData2>(kdsData.res1);
            }
            // A dish with no thirdDetailNo and a detailNo of 0 or less matches neither branch. It
            // is skipped along with its package children, so it never reaches res1.
            for (int i = 0; i < order.detailList.Count; i++)
            {
                // Third-party dish: the row key is thirdDetailNo and shortNo keeps the local
                // detailNo. A row cached earlier under the local number can then still be matched
                // and renamed in the merge.
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo))
                {
                    FinishOrderKdsDetail2 data = new FinishOrderKdsDetail2();
                    data.shortNo = order.detailList[i].detailNo;
                    data.detailNo = order.detailList[i].thirdDetailNo;
                    data.dishStartCount = order.detailList[i].dishStartCount;
                    data.dishPeiCount = order.detailList[i].dishPeiCount;
                    data.dishWaitMakeCount = order.detailList[i].dishWaitMakeCount;
                    data.dishWaitTranferCount = order.detailList[i].dishWaitTranferCount;
                    data.dishCompleteCount = order.detailList[i].dishCompleteCount;
                    data.updateTm = order.detailList[i].dishFinishTm;
                    DetailsSync.Add(data);
                    // Package children are added to the same flat list as their parent. In res1
                    // they become sibling rows with no link back to the parent.
                    if (order.detailList[i].isPackageGoods == "1")
                    {
                        for (int o = 0; o < order.detailList[i].packageDetailList.Count; o++)
                        {
                            FinishOrderKdsDetail2 pdata = new FinishOrderKdsDetail2();
                            // The child key is thirdDetailNo whenever it is non-empty, otherwise
                            // the positive detailNo as text. For example, detailNo 17 with an
                            // empty thirdDetailNo gives "17", while detailNo 17 with thirdDetailNo
                            // "A9" gives "A9".
                            string no = order.detailList[i].packageDetailList[o].detailNo > 0 ? order.detailList[i].packageDetailList[o].detailNo.ToString() : order.detailList[i].packageDetailList[o].thirdDetailNo;
                            if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[o].thirdDetailNo))
                                no = order.detailList[i].packageDetailList[o].thirdDetailNo;
                            pdata.detailNo = no;
                            pdata.shortNo = order.detailList[i].packageDetailList[o].detailNo;
                            pdata.dishStartCount = order.detailList[i].packageDetailList[o].dishStartCount;
                            pdata.dishPeiCount = order.detailList[i].packageDetailList[o].dishPeiCount;
                            pdata.dishWaitMakeCount = order.detailList[i].packageDetailList[o].dishWaitMakeCount;
                            pdata.dishWaitTranferCount = order.detailList[i].packageDetailList[o].dishWaitTranferCount;
                            pdata.dishCompleteCount = order.detailList[i].packageDetailList[o].dishCompleteCount;
                            pdata.updateTm = order.detailList[i].packageDetailList[o].dishFinishTm;
                            DetailsSync.Add(pdata);
                        }
                    }

                }
                else if (order.detailList[i].detailNo > 0)
                {
                    FinishOrderKdsDetail2 data = new FinishOrderKdsDetail2();
                    data.detailNo = order.detailList[i].detailNo.ToString();
                    data.dishStartCount = order.detailList[i].dishStartCount;
                    data.dishPeiCount = order.detailList[i].dishPeiCount;
                    data.dishWaitMakeCount = order.detailList[i].dishWaitMakeCount;
                    data.dishWaitTranferCount = order.detailList[i].dishWaitTranferCount;
                    data.dishCompleteCount = order.detailList[i].dishCompleteCount;
                    data.updateTm = order.detailList[i].dishFinishTm;
                    DetailsSync.Add(data);
                    if (order.detailList[i].isPackageGoods == "1")
                    {
                        for (int o = 0; o < order.detailList[i].packageDetailList.Count; o++)
                        {
                            FinishOrderKdsDetail2 pdata = new FinishOrderKdsDetail2();
                            // Inside a local-only dish the child key is always its own detailNo as
                            // text, even when the child has a thirdDetailNo.
                            pdata.detailNo = order.detailList[i].packageDetailList[o].detailNo.ToString();
                            pdata.shortNo = order.detailList[i].packageDetailList[o].detailNo;
                            pdata.dishStartCount = order.detailList[i].packageDetailList[o].dishStartCount;
                            pdata.dishPeiCount = order.detailList[i].packageDetailList[o].dishPeiCount;
                            pdata.dishWaitMakeCount = order.detailList[i].packageDetailList[o].dishWaitMakeCount;
                            pdata.dishWaitTranferCount = order.detailList[i].packageDetailList[o].dishWaitTranferCount;
                            pdata.dishCompleteCount = order.detailList[i].packageDetailList[o].dishCompleteCount;
                            pdata.updateTm = order.detailList[i].packageDetailList[o].dishFinishTm;
                            DetailsSync.Add(pdata);
                        }
                    }
                }

            }
            // Merge step. Each synced row overwrites the first cached row whose detailNo equals
            // either its key or its shortNo as text. Rows with no match are appended, so nothing
            // is ever removed from res1.
            for (int i = 0; i < DetailsSync.Count; i++)
            {
                bool isHave = false;
                for (int o = 0; o < kdsData2.KdsDetail2.Count; o++)
                {
                    // f is true when the cached row is still stored under the local number that
                    // this row carries in shortNo.
                    bool f = kdsData2.KdsDetail2[o].detailNo == DetailsSync[i].shortNo.ToString();
                    if (kdsData2.KdsDetail2[o].detailNo == DetailsSync[i].detailNo || f)
                    {
                        // A row matched through shortNo is renamed to the current key, usually the
                        // third-party number. From then on it matches directly.
                        // GetKDSOrderByFinishOrder also uses this renaming to recover
                        // thirdDetailNo for package children.
                        if (f)
                            kdsData2.KdsDetail2[o].detailNo = DetailsSync[i].detailNo;
                        // Only the five counts and updateTm are overwritten. Any other fields
                        // already in the cached row keep their values.
                        kdsData2.KdsDetail2[o].dishStartCount = DetailsSync[i].dishStartCount;
                        kdsData2.KdsDetail2[o].dishPeiCount = DetailsSync[i].dishPeiCount;
                        kdsData2.KdsDetail2[o].dishWaitMakeCount = DetailsSync[i].dishWaitMakeCount;
                        kdsData2.KdsDetail2[o].dishWaitTranferCount = DetailsSync[i].dishWaitTranferCount;
                        kdsData2.KdsDetail2[o].dishCompleteCount = DetailsSync[i].dishCompleteCount;
                        kdsData2.KdsDetail2[o].updateTm = DetailsSync[i].updateTm;
                        isHave = true;
                        break;
                    }
                }
                // Rows matched by neither number are appended as is, including their shortNo.
                if (!isHave)
                {
                    kdsData2.KdsDetail2.Add(DetailsSync[i]);
                }

            }

            // With no cached record, a new one is made with empty orderCxt, detailCxt and res1,
            // and with orderTm taken from payTm. The src and ver values are fixed literals in this
            // code.
            if (kdsData == null)
            {
                kdsData = new FinishOrder
                {
                    res1 = ""
                    ,
                    detailCxt = ""
                    ,
                    orderCxt = ""
                    ,
                    orderNo = !string.IsNullOrEmpty(order.thirdOrderNo) ? order.thirdOrderNo : order.orderNo.ToString()
                    ,
                    orderState = order.orderState
                    ,
                    orderTm = order.payTm
                    , 
                    src = "2"
                    , 
                    ver = "1"
                };
                // The new record is saved first with an empty res1. The merged JSON is then
                // written through SetFinishOrderRes1, the same call that updates an existing
                // record.
                KdsCacheData.SaveSyncOrders(new List<FinishOrder>() { kdsData });
            }

            // res1 always holds the entire merged row list, not just the rows that changed in this
            // call.
            kdsData.res1 = JsonConvert.SerializeObject(kdsData2);

            KdsCacheData.SetFinishOrderRes1(kdsData);
        }

        /// <summary>
        /// JSON 转KDS 订单
        /// </summary>
        /// <param name="finishOrder"></param>
        /// <param name="kdsArr">Kds 可做的ID 组 </param>
        /// <returns></returns>
        private KDSOrder GetKDSOrderByFinishOrder(FinishOrder finishOrder, string[] kdsArr)
        {
            // The result is filled in three stages: header fields from orderCxt, dish rows from
            // orderCxt, then cached state from detailCxt, res1 and the goods cache.
            KDSOrder kdsOrder = new KDSOrder();
            //  把DetailCxt 数据转换成List<KdsDetail> 
            FinishOrderKdsData kdsData = null;
            // detailCxt may be empty, and kdsData then stays null. It is still passed to
            // GetValueFromKdsDetailData for every dish.
            if (!string.IsNullOrEmpty(finishOrder.detailCxt))
            {
                kdsData = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
            }
            // 从 Res1 中取得订单菜品完成状态
            FinishOrderKdsData2 kdsData2 = null;
            // res1 holds the progress rows written by SaveFinishOrderDetailForKDSOrder2. It may be
            // empty, and kdsData2 then stays null when passed to GetValueFromKdsDetailData2.
            if (!string.IsNullOrEmpty(finishOrder.res1))
            {
                kdsData2 = JsonConvert.DeserializeObject<FinishOrderKdsData2>(finishOrder.res1);
            }

            // Unlike detailCxt and res1, orderCxt has no empty check, so it must hold valid JSON
            // or parsing throws.
            JToken jsonOrderObject = JToken.Parse(finishOrder.orderCxt);
            // Timestamp fields that are missing default to the current local time in "yyyy-MM-dd
            // HH:mm:ss" form.
            kdsOrder.crtTm = GetValueFromJToken(jsonOrderObject, "crtTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            kdsOrder.thirdOrderNo = GetValueFromJToken(jsonOrderObject, "thirdOrderNo", "");
            // An orderNo string exactly 8 characters long becomes 0, and any other length is
            // converted to a long. For example, "12345678" gives 0, "123456789" gives 123456789,
            // and a missing field gives "0", which also gives 0. A non-numeric value of another
            // length throws.
            kdsOrder.orderNo = GetValueFromJToken(jsonOrderObject, "orderNo", "0").Length == 8 ? 0 : Convert.ToInt64(GetValueFromJToken(jsonOrderObject, "orderNo", "0"));
            kdsOrder.channelType = GetValueFromJToken(jsonOrderObject, "channelType", "");
            kdsOrder.tmEvmemexId = GetValueFromJToken(jsonOrderObject, "tmEvmemexId", "");
            kdsOrder.tableTermName = GetValueFromJToken(jsonOrderObject, "tableTermName", "");
            kdsOrder.tableEvmemexId = GetValueFromJToken(jsonOrderObject, "tableEvmemexId", "");
            kdsOrder.termName = GetValueFromJToken(jsonOrderObject, "termName", "");
            // orderAmt is stored in cents, so 1250 becomes "12.50". The "0" default gives 0 when
            // the field is missing, and the same applies to payAmt below.
            kdsOrder.orderAmt = (Convert.ToInt32(GetValueFromJToken(jsonOrderObject, "orderAmt", "0")) / 100f).ToString("0.00");
            kdsOrder.orderType = GetValueFromJToken(jsonOrderObject, "orderType", "");
            // payAmt keeps the raw integer as it arrives, unlike orderAmt, which is divided by 100
            // and formatted as text.
            kdsOrder.payAmt = Convert.ToInt64(GetValueFromJToken(jsonOrderObject, "payAmt", "0"));
            // A missing guestsCount counts as one guest.
            kdsOrder.guestsCount = Convert.ToInt32(GetValueFromJToken(jsonOrderObject, "guestsCount", "1"));
            kdsOrder.outUserId = GetValueFromJToken(jsonOrderObject, "outUserId", "");
            kdsOrder.userMemo = GetValueFromJToken(jsonOrderObject, "userMemo", ""); // 订单备注
            kdsOrder.mealCode = GetValueFromJToken(jsonOrderObject, "mealCode", "");
            // _mealTm and _deliverTm keep the raw value or "", so the delivery check below can
            // tell a missing value from one that is present. mealTm itself defaults to the current
            // time.
            kdsOrder._mealTm = GetValueFromJToken(jsonOrderObject, "mealTm", "");
            kdsOrder._deliverTm = GetValueFromJToken(jsonOrderObject, "deliverTm", "");
            kdsOrder.mealTm = GetValueFromJToken(jsonOrderObject, "mealTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            kdsOrder.payTm = GetValueFromJToken(jsonOrderObject, "payTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            kdsOrder.finshTm = GetValueFromJToken(jsonOrderObject, "finshTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            kdsOrder.recUpdTm = GetValueFromJToken(jsonOrderObject, "recUpdTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // Missing orderState defaults to "05" and missing isMealOrder defaults to "0".
            kdsOrder.orderState = GetValueFromJToken(jsonOrderObject, "orderState", "05");
            kdsOrder.isMealOrder = GetValueFromJToken(jsonOrderObject, "isMealOrder", "0");
            // bookOrder is true only when thirdIsBaskets is "2" or "3". A missing field counts as
            // "0", which gives false.
            kdsOrder.bookOrder = new string[] { "2", "3" }.Contains(GetValueFromJToken(jsonOrderObject, "thirdIsBaskets", "0"));
            kdsOrder.detailList = new List<KDSOrderDetail>();

            // Example of the swap below: payTm 12:00 and deliverTm 12:45 make mealTm the raw
            // deliverTm string, because 12:30 is earlier than 12:45. With deliverTm 12:20 mealTm
            // is unchanged. If either time fails to parse, nothing changes.
            if (!string.IsNullOrEmpty(kdsOrder._deliverTm))
            {
                System.DateTime deliverTm = new DateTime();
                if (DateTime.TryParse(kdsOrder._deliverTm, out deliverTm))
                {
                    System.DateTime payTm = new DateTime();
                    if (DateTime.TryParse(kdsOrder.payTm, out payTm))
                    {
                        if (payTm.AddMinutes(30) < deliverTm) // 如果下单时间 + 30 分钟小于配送时间。 说明这个单子并不是赶时间的单子。 就不用管等餐码了。 显示长延期的号码。
                        {
                            kdsOrder.mealTm = kdsOrder._deliverTm;
                        }
                    }
                }
            }

            // detailList must exist in orderCxt. This line reads it with no null check.
            List<JToken> detailListObjects = jsonOrderObject.Value<JToken>("detailList").ToList();



            for (int n = 0; n < detailListObjects.Count; n++)
            {
                JToken detailJsonItem = detailListObjects[n];
                // A dish is left out completely when its goodsName is in UnKdsGoodsName or its
                // detailType is in UnKdsDetailType.
                if (!UnKdsGoodsName.Contains(GetValueFromJToken(detailJsonItem, "goodsName", ""))
                    &&
                    !UnKdsDetailType.Contains(GetValueFromJToken(detailJsonItem, "detailType", "")))
                {
                    KDSOrderDetail kdsItem = new KDSOrderDetail();
                    kdsItem.addDishChannel = GetValueFromJToken(detailJsonItem, "addDishChannel", "01");
                    // detailNo and goodsId are parsed with long.Parse, so a non-numeric value
                    // throws and aborts the whole conversion.
                    kdsItem.detailNo = long.Parse(GetValueFromJToken(detailJsonItem, "detailNo", "0"));
                    kdsItem.goodsId = long.Parse(GetValueFromJToken(detailJsonItem, "goodsId", "0"));
                    kdsItem.goodsNumber = GetValueFromJToken(detailJsonItem, "goodsNumber", "1");
                    kdsItem.dishCancelReason = "";
                    kdsItem.dishCashierMemo = GetValueFromJToken(detailJsonItem, "dishCashierMemo", "");
                    kdsItem.dishUserMemo = GetValueFromJToken(detailJsonItem, "dishUserMemo", "");
                    kdsItem.goodsName = GetValueFromJToken(detailJsonItem, "goodsName", "");
                    kdsItem.goodsUnit = GetValueFromJToken(detailJsonItem, "goodsUnit", ""); // 重量单位
                    kdsItem.stockZhUnit = GetValueFromJToken(detailJsonItem, "stockZhUnit", ""); // 中文单位
                    kdsItem.dishCrtTm = GetValueFromJToken(detailJsonItem, "dishCrtTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    kdsItem.thirdDetailNo = GetValueFromJToken(detailJsonItem, "thirdDetailNo", "");
                    // The lookup key is thirdDetailNo when present, otherwise detailNo as text.
                    // This matches how SaveFinishOrderDetailForKDSOrder2 keys its rows. The result
                    // is used without a null check.
                    FinishOrderKdsDetail item = GetValueFromKdsDetailData(kdsData, (string.IsNullOrEmpty(kdsItem.thirdDetailNo) ? kdsItem.detailNo.ToString() : kdsItem.thirdDetailNo));
                    kdsItem.dishHasHurried = GetValueFromJToken(detailJsonItem, "dishHasHurried", "");
                    kdsItem.detailCallTm = GetValueFromJToken(detailJsonItem, "detailCallTm", ""); //  催餐时间..
                    // An empty completeCount in the cached finish data counts as 0 dishes already
                    // made.
                    kdsItem.alreadyMakedCount = string.IsNullOrEmpty(item.completeCount) ? 0 : Convert.ToDouble(item.completeCount);
                    // 美团外卖催单
                    if (kdsOrder.mealCode == "0000")
                    {
                        kdsItem.dishHasHurried = "3";
                    }
                    // The cached finish flag wins. Only when it is empty does the dish fall back
                    // to dishHasFinish from orderCxt, and then to "0".
                    kdsItem.dishHasFinish = string.IsNullOrEmpty(item.dishHasFinish) ? GetValueFromJToken(detailJsonItem, "dishHasFinish", "0") : item.dishHasFinish;

                    // With no cached finish time, the creation time is used as the finish time.
                    kdsItem.dishFinishTm = string.IsNullOrEmpty(item.dishFinishTm) ? kdsItem.dishCrtTm : item.dishFinishTm;
                    // A dishState of "0" marks a cancelled dish, and only then is its cancel
                    // reason copied. Package children later inherit this state.
                    kdsItem.dishState = GetValueFromJToken(detailJsonItem, "dishState", "1");
                    if (kdsItem.dishState == "0")
                    {
                        kdsItem.dishCancelReason = GetValueFromJToken(detailJsonItem, "dishCancelReason", "");
                    }
                    // dishUpdTm keeps the finish time as it stands here. A later override of
                    // dishFinishTm from res1 updateTm does not change it.
                    kdsItem.dishUpdTm = kdsItem.dishFinishTm;
                    kdsItem.isPackageGoods = GetValueFromJToken(detailJsonItem, "isPackageGoods", "0");
                    kdsItem.isWeighGoods = GetValueFromJToken(detailJsonItem, "isWeighGoods", "0");
                    kdsItem.detailPayDate = ""; // 更新时间
                    kdsItem.detailMemo = ""; // 订单备注
                    kdsItem.packageDetailList = new List<KDSOrderDetail>();
                    kdsItem.specList = new List<string>();
                    kdsItem.specTxt = ""; // 属性
                    // specList collects each spec's specDetailDesc. specTxt and kdsSpecList are
                    // built from the same spec tokens by the shared helpers.
                    JToken specListObject = detailJsonItem.Value<JToken>("specList");
                    if (specListObject != null)
                    {

                        List<JToken> specObjects = specListObject.ToList();
                        if (specObjects != null)
                        {
                            foreach (JToken specItem in specObjects)
                            {
                                kdsItem.specList.Add(GetValueFromJToken(specItem, "specDetailDesc", ""));

                            }
                            kdsItem.specTxt = GetSpecTxtByList(specObjects);
                            kdsItem.kdsSpecList = BuildKdsSpecListByJToken(specObjects);
                        }
                    }

                    // Children are built and filtered before the parent is finished. Whether any
                    // child survives the filter decides below whether the parent is kept at all.
                    JToken packageDetailListObject = detailJsonItem.Value<JToken>("packageDetailList");
                    if (packageDetailListObject != null)
                    {

                        List<JToken> packageDetailObjectList = packageDetailListObject.ToList();
                        if (packageDetailObjectList != null)
                        {
                            foreach (JToken packageItem in packageDetailObjectList)
                            {
                                KDSOrderDetail pkdsItem = new KDSOrderDetail();
                                pkdsItem.addDishChannel = "01";
                                // Children always get channel "01" and never get a hurried flag.
                                // Only the parent reflects a hurried order.
                                pkdsItem.detailNo = long.Parse(GetValueFromJToken(packageItem, "detailNo", "0"));
                                pkdsItem.thirdDetailNo = GetValueFromJToken(packageItem, "thirdDetailNo", "");
                                pkdsItem.goodsId = long.Parse(GetValueFromJToken(packageItem, "goodsId", "0"));
                                var goodsNumber = GetValueFromJToken(packageItem, "goodsNumber", "1");
                                pkdsItem.goodsNumber = goodsNumber;
                                // pkgGoodsCopies multiplies the per-copy quantity, and the product
                                // is formatted with three decimals. For example, goodsNumber "2"
                                // with copies "1.5" gives "3.000".
                                var pkgCopies = GetValueFromJToken(packageItem, "pkgGoodsCopies", "");
                                if (!string.IsNullOrEmpty(pkgCopies))
                                {
                                    pkdsItem.goodsNumber = string.Format("{0:N3}", Convert.ToDecimal((Convert.ToDouble(goodsNumber) * Convert.ToDouble(pkgCopies)).ToString()));
                                }
                                pkdsItem.dishCancelReason = GetValueFromJToken(packageItem, "dishCancelReason", "");
                                pkdsItem.dishCashierMemo = GetValueFromJToken(packageItem, "dishCashierMemo", "");
                                pkdsItem.dishUserMemo = GetValueFromJToken(packageItem, "dishUserMemo", "");
                                pkdsItem.goodsName = GetValueFromJToken(packageItem, "goodsName", "");
                                pkdsItem.goodsUnit = GetValueFromJToken(packageItem, "goodsUnit", ""); // 重量单位
                                pkdsItem.stockZhUnit = GetValueFromJToken(packageItem, "stockZhUnit", ""); // 中文单位
                                pkdsItem.dishCrtTm = GetValueFromJToken(packageItem, "dishCrtTm", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                pkdsItem.dishHasHurried = "0";
                                // Same keying rule as the parent. The child's cached finish state
                                // is looked up by its own key.
                                FinishOrderKdsDetail pitem = GetValueFromKdsDetailData(kdsData, (string.IsNullOrEmpty(pkdsItem.thirdDetailNo) ? pkdsItem.detailNo.ToString() : pkdsItem.thirdDetailNo));
                                pkdsItem.alreadyMakedCount = string.IsNullOrEmpty(pitem.completeCount) ? 0 : Convert.ToDouble(pitem.completeCount);
                                // 美团外卖催单
                                if (kdsOrder.mealCode == "0000")
                                {
                                    pkdsItem.dishHasFinish = "3";
                                }
                                // The child's finish flag comes only from the cached detailCxt
                                // data, defaulting to "0". Unlike the parent, it never falls back
                                // to orderCxt.
                                pkdsItem.dishHasFinish = string.IsNullOrEmpty(pitem.dishHasFinish) ? "0" : pitem.dishHasFinish;
                                pkdsItem.dishFinishTm = string.IsNullOrEmpty(pitem.dishFinishTm) ? pkdsItem.dishCrtTm : pitem.dishFinishTm;
                                // Children take the parent's dishState, so cancelling the parent
                                // also shows its children as cancelled.
                                pkdsItem.dishState = kdsItem.dishState;
                                if (pkdsItem.dishState == "0")
                                {
                                    pkdsItem.dishCancelReason = pkdsItem.dishCancelReason;
                                }
                                pkdsItem.dishUpdTm = pkdsItem.dishFinishTm;
                                pkdsItem.isPackageGoods = "0";
                                pkdsItem.isWeighGoods = GetValueFromJToken(packageItem, "isWeighGoods", "0");
                                pkdsItem.detailPayDate = ""; // 更新时间
                                pkdsItem.detailMemo = ""; // 订单备注

                                // A child is kept when kdsArr is empty, when kdsArr lists its
                                // goodsId, or when it is not finished. Only finished children of
                                // goods outside kdsArr are dropped. Top-level dishes are never
                                // filtered by kdsArr.
                                if (kdsArr.Length == 0 || kdsArr.Contains(GetValueFromJToken(packageItem, "goodsId", "0")) || pkdsItem.dishHasFinish != "1")
                                {
                                    var kdsData2Item = GetValueFromKdsDetailData2(kdsData2, (string.IsNullOrEmpty(pkdsItem.thirdDetailNo) ? pkdsItem.detailNo.ToString() : pkdsItem.thirdDetailNo));
                                    // A positive cached start count wins. Otherwise the start
                                    // count is the quantity, so a child with goodsNumber "3.000"
                                    // and no cached row starts at 3.
                                    pkdsItem.dishStartCount = kdsData2Item.dishStartCount > 0 ? kdsData2Item.dishStartCount : double.Parse(pkdsItem.goodsNumber);
                                    pkdsItem.dishPeiCount = kdsData2Item.dishPeiCount;
                                    pkdsItem.dishWaitMakeCount = kdsData2Item.dishWaitMakeCount;
                                    pkdsItem.dishWaitTranferCount = kdsData2Item.dishWaitTranferCount;
                                    pkdsItem.dishCompleteCount = kdsData2Item.dishCompleteCount;
                                    if (!string.IsNullOrEmpty(kdsData2Item.updateTm))
                                    {
                                        pkdsItem.dishFinishTm = kdsData2Item.updateTm;
                                    }
                                    // If the cached row's detailNo differs from its shortNo, the
                                    // row was renamed to a third-party number during an earlier
                                    // save. That number is restored here as thirdDetailNo for a
                                    // child that arrived without one.
                                    if (string.IsNullOrEmpty(pkdsItem.thirdDetailNo) && kdsData2Item.detailNo != kdsData2Item.shortNo.ToString())
                                    {
                                        pkdsItem.thirdDetailNo = kdsData2Item.detailNo;
                                    }

                                    // Goods cache data overrides the name when non-empty and
                                    // supplies stallsList and pinyinTxt. It fills stockZhUnit only
                                    // when orderCxt gave none.
                                    KdsGoodsInfo kdsGoodsInfo = KdsCacheData.GetKdsGoodsInfoById(pkdsItem.goodsId);
                                    if (!string.IsNullOrEmpty(kdsGoodsInfo.goodsName))
                                    {
                                        pkdsItem.goodsName = kdsGoodsInfo.goodsName;
                                    }
                                    pkdsItem.stallsList = kdsGoodsInfo.stallsList; // 出品档口ID
                                    pkdsItem.pinyinTxt = kdsGoodsInfo.goodsNameEn + "_" + kdsGoodsInfo.goodsNameFullEn; // 拼音动作
                                    if (string.IsNullOrEmpty(pkdsItem.stockZhUnit))
                                    {
                                        pkdsItem.stockZhUnit = kdsGoodsInfo.stockZhUnit;
                                    }
                                    pkdsItem.practiceTxt = ""; // 做法
                                    if (pkdsItem.goodsPracticeList != null && pkdsItem.goodsPracticeList.Count > 0)
                                    {
                                        List<string> practiceStrList = new List<string>();
                                        for (int p = 0; p < pkdsItem.goodsPracticeList.Count; p++)
                                        {
                                            practiceStrList.Add(pkdsItem.goodsPracticeList[p].practiceTxt);
                                        }
                                        pkdsItem.practiceTxt = string.Join(",", practiceStrList);
                                    }
                                    pkdsItem.specTxt = ""; // 规格
                                    // Child spec text is built from pkgSpecList, not from specList
                                    // as for the parent.
                                    var packageSpecListObject = packageItem.Value<JToken>("pkgSpecList");
                                    if (packageSpecListObject != null)
                                    {
                                        List<JToken> specObjects = packageSpecListObject.ToList();
                                        if (specObjects != null)
                                        {
                                            pkdsItem.specTxt = GetSpecTxtByList(specObjects);
                                            pkdsItem.kdsPkgSpecList = BuildKdsSpecListByJToken(specObjects);
                                        }
                                    }
                                    pkdsItem.relateGoodsId = kdsGoodsInfo != null ? kdsGoodsInfo.relateGoodsId : 0; // 关联菜果ID
                                    // Fallback when no spec text was built: "/ " is removed, the
                                    // text is trimmed, spaces become commas, and the label is
                                    // prefixed. For example, "Large / Hot" becomes "Large,Hot".
                                    if (string.IsNullOrEmpty(pkdsItem.specTxt))
                                    {
                                        var specDescList = GetValueFromJToken(packageItem, "specDescList", "");
                                        if (!string.IsNullOrEmpty(specDescList))
                                        {
                                            specDescList = specDescList.Replace("/ ", "").Trim();
                                            if (!string.IsNullOrEmpty(specDescList))
                                            {
                                                specDescList = specDescList.Replace(" ", ",");
                                            }
                                            if (!string.IsNullOrEmpty(specDescList))
                                            {
                                                pkdsItem.specTxt = "属性:" + specDescList;
                                            }
                                        }
                                    }
                                    // Only children that passed the kdsArr filter reach the
                                    // parent's list.
                                    kdsItem.packageDetailList.Add(pkdsItem);
                                }

                            }
                            // A package dish whose children were all filtered out is left out of
                            // the order. This continue skips to the next dish. It only runs when
                            // packageDetailList was present in the JSON.
                            if (kdsItem.isPackageGoods == "1" && kdsItem.packageDetailList.Count == 0)
                            {
                                continue;
                            }
                            // 子菜果全部完成设置父菜果为完成状态
                            if (kdsItem.isPackageGoods == "1" && kdsItem.packageDetailList.Count > 0)
                            {
                                // When every kept child has dishHasFinish "1", the parent is
                                // marked finished as well, whatever its own cached flag said.
                                if (kdsItem.packageDetailList.Where(e => e.dishHasFinish != "1").Count() == 0)
                                {
                                    kdsItem.dishHasFinish = "1";
                                }
                            }
                        }
                    }


                    // Practice parsing errors are only logged at DEBUG level. The dish is still
                    // added, keeping any practices parsed before the failure.
                    try
                    {
                        if (detailJsonItem["goodsPracticeList"] != null)
                        {
                            kdsItem.goodsPracticeList = new List<CashRegisterApp.MealClusterService.Components.TransData.GoodsPractice>();
                            List<JToken> practiceObjects = detailJsonItem.Value<JToken>("goodsPracticeList").ToList();
                            foreach (JToken item2 in practiceObjects)
                            {
                                kdsItem.goodsPracticeList.Add(item2.ToObject<CashRegisterApp.MealClusterService.Components.TransData.GoodsPractice>());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(LogType.DEBUG, "goodsPracticeList", ex.Message);
                    }

                    // The parent's res1 counts are applied the same way as for children. For the
                    // parent, however, thirdDetailNo is never restored from the cached row.
                    var kdsData2Detail = GetValueFromKdsDetailData2(kdsData2, (string.IsNullOrEmpty(kdsItem.thirdDetailNo) ? kdsItem.detailNo.ToString() : kdsItem.thirdDetailNo));
                    // double.Parse on goodsNumber throws when the quantity is not numeric and no
                    // positive cached start count exists.
                    kdsItem.dishStartCount = kdsData2Detail.dishStartCount > 0 ? kdsData2Detail.dishStartCount : double.Parse(kdsItem.goodsNumber);
                    kdsItem.dishPeiCount = kdsData2Detail.dishPeiCount;
                    kdsItem.dishWaitMakeCount = kdsData2Detail.dishWaitMakeCount;
                    kdsItem.dishWaitTranferCount = kdsData2Detail.dishWaitTranferCount;
                    kdsItem.dishCompleteCount = kdsData2Detail.dishCompleteCount;
                    if (!string.IsNullOrEmpty(kdsData2Detail.updateTm))
                    {
                        kdsItem.dishFinishTm = kdsData2Detail.updateTm;
                    }
                    // Same goods cache enrichment as for children: name override, stalls, pinyin
                    // text and a fallback Chinese unit.
                    KdsGoodsInfo kdsInfo = KdsCacheData.GetKdsGoodsInfoById(kdsItem.goodsId);
                    if (!string.IsNullOrEmpty(kdsInfo.goodsName))
                    {
                        kdsItem.goodsName = kdsInfo.goodsName;
                    }
                    kdsItem.stallsList = kdsInfo.stallsList;
                    kdsItem.pinyinTxt = kdsInfo.goodsNameEn + "_" + kdsInfo.goodsNameFullEn;
                    kdsItem.relateGoodsId = kdsInfo != null ? kdsInfo.relateGoodsId : 0;
                    kdsItem.practiceTxt = "";
                    if (string.IsNullOrEmpty(kdsItem.stockZhUnit))
                    {
                        kdsItem.stockZhUnit = kdsInfo.stockZhUnit;
                    }
                    // practiceTxt joins each practice's text with commas, for example "less
                    // salt,no onion". It stays empty when no practices were parsed.
                    if (kdsItem.goodsPracticeList != null && kdsItem.goodsPracticeList.Count > 0)
                    {
                        List<string> practiceStrList = new List<string>();
                        for (int p = 0; p < kdsItem.goodsPracticeList.Count; p++)
                        {
                            practiceStrList.Add(kdsItem.goodsPracticeList[p].practiceTxt);
                        }
                        kdsItem.practiceTxt = string.Join(",", practiceStrList);
                    }
                    // Only dishes that pass the name and type filter, and the empty-package check,
                    // are added to the order.
                    kdsOrder.detailList.Add(kdsItem);
                }
            }

            // "0000" is cleared only after every dish has been flagged as hurried, so the order
            // does not keep that meal code while its dishes keep the flag.
            if (kdsOrder.mealCode == "0000")
            {
                kdsOrder.mealCode = "";
            }

            // Nothing is written back to the cache. The result is a new KDSOrder built from the
            // record and the cached goods data.
            return kdsOrder;
        }
    }
}
