/*
 * Builds the data for a kitchen "dishes completed" slip from a KDS order, and keeps the in-memory
 * list of KDS devices that report in. GetDishComplatePrintData works out finished quantities from
 * the order's own detail fields. It stores a printed count per detail as JSON in the cached
 * record's detailCxt, so each later slip shows only what was finished since the last one.
 * GetDishComplatePrintData2 instead compares the cached completion snapshot in res1 with the
 * snapshot saved at the last print in res2, then copies res1 over res2. The
 * GetValueFromKdsDetailData helpers find a detail's stored entry by key, and the second variant
 * can build counts from another cached record when given a send detail number. SaveKdsOnLineList,
 * CheckKdsBindingAction and GetIpAddressBySN share the kdsList field, which is rebuilt from the
 * cached "kdsPrintCfg" device list.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CashRegisterAppMealService
{
    public partial class KdsBusiness
    {
        /// <summary>
        /// 有完成菜品时的打印数据
        /// </summary>
        /// <param name="appSn"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        private static KitChenGoodsComplatePrintData GetDishComplatePrintData(string appSn, KDSOrder order)
        {
            KitChenGoodsComplatePrintData result = new KitChenGoodsComplatePrintData();
            // Only one order number is filled on the slip: the positive platform number, or
            // otherwise the third-party number.
            if (order.orderNo > 0)
            {
                result.orderNo = order.orderNo.ToString();
            }
            else
            {
                result.thirdOrderNo = order.thirdOrderNo;
            }
            result.userMemo = order.userMemo;
            result.channelType = order.channelType;
            result.orderType = order.orderType;
            // A meal code "12" prints as "#12", an empty one prints as nothing, and meal orders
            // (isMealOrder "1") never show a code.
            result.mealCode = string.IsNullOrEmpty(order.mealCode) ? "" : "#" + order.mealCode;
            if(order.isMealOrder == "1")
            {
                result.mealCode = "";
            }
            result.tableName = order.tableTermName;
            // Gives text such as the device serial followed by the current time in "MM-dd
            // HH:mm:ss" form, in brackets.
            result.printDesc = appSn + " (" + DateTime.Now.ToString("MM-dd HH:mm:ss") + ")";
            // The terminal name stands in for the table name only when no table name was sent and
            // the channel is "00", "05" or "06".
            if(string.IsNullOrEmpty(result.tableName) && !string.IsNullOrEmpty(order.termName))
            {
                if(order.channelType == "00" || order.channelType=="05" || order.channelType=="06")
                {
                    result.tableName = order.termName;
                }
            }
            // Gathers every detail whose printed count changes in this call; these entries are
            // merged into kdsData just before the cache is written.
            List<FinishOrderKdsDetail> syncData = new List<FinishOrderKdsDetail>();//该数据需要保存到 缓存中
            FinishOrderKdsData kdsData = null;
            // The cached record is looked up by both the platform and the third-party order
            // number, because either one may be the key.
            FinishOrder finishData = KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo(order.orderNo.ToString(), order.thirdOrderNo);
            // An absent record or an empty detailCxt means nothing has been printed for this order
            // yet, so counting starts from an empty detail list.
            if (finishData == null || string.IsNullOrEmpty(finishData.detailCxt))
            {
                if (finishData == null)
                {
                    finishData = new FinishOrder()
                    {
                        detailCxt = "",
                        orderCxt = "",
                        orderNo = result.orderNo,
                        orderState = order.orderState,
                        orderTm = order.payTm,
                        src = "2",
                        ver = "1"
                    };
                }
                // The new or still-empty record is passed to SaveSyncOrders before any detail is
                // counted, so this happens even when the slip comes out empty.
                KdsCacheData.SaveSyncOrders(new List<FinishOrder> { finishData });
                //绘制完成菜品小票时，第一次打印，清空数据，不获取缓存中数据，然后更新缓存，后续打印用缓存中数据
                kdsData = new FinishOrderKdsData()
                {
                    orderNo = string.IsNullOrEmpty(order.thirdOrderNo) ? order.orderNo.ToString() : order.thirdOrderNo,
                    KdsDetail = new List<FinishOrderKdsDetail>()
                };
            }
            else
            {
                // Later calls resume from the stored entries, each holding a detail key and the
                // total quantity already printed for it.
                kdsData = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishData.detailCxt);
            }

            List<KitChenGoodsComplateBeans> items = new List<KitChenGoodsComplateBeans>();
            // Each top-level line is either a package, whose finished children print under the
            // package name, or a plain dish; lines with dishState "0" are left out.
            for (int n = 0; n < order.detailList.Count; n++)
            {
                //退菜的菜品不打印
                if (order.detailList[n].dishState == "0")
                {
                    continue;
                }
                KitChenGoodsComplateBeans bean = new KitChenGoodsComplateBeans();
                // A line counts as a package only if it is flagged "1" and has at least one child;
                // a flagged package with no children falls through to the plain-dish branch.
                if (order.detailList[n].isPackageGoods == "1" && order.detailList[n].packageDetailList != null && order.detailList[n].packageDetailList.Count > 0)
                {
                    // When the whole package is marked finished, every child is treated as fully
                    // made, whatever its own counters say.
                    bool hasFinish = order.detailList[n].dishHasFinish == "1";
                    bean.pkgName = order.detailList[n].goodsName;
                    bean.goodsPrice = order.detailList[n].goodsPrice;
                    List<KitChenGoodsComplateBeans> pkgItems = new List<KitChenGoodsComplateBeans>();
                    for (int p = 0; p < order.detailList[n].packageDetailList.Count; p++)
                    {
                        KDSOrderDetail pkgDetail = order.detailList[n].packageDetailList[p];
                        // A child is listed if it or its package is finished, or if it has a
                        // positive quantity with at least one portion already made; the quantity
                        // is parsed only when it is not empty.
                        if (hasFinish || pkgDetail.dishHasFinish == "1" || (!string.IsNullOrEmpty(pkgDetail.goodsNumber) && float.Parse(pkgDetail.goodsNumber) > 0 && pkgDetail.alreadyMakedCount > 0))
                        {
                            KitChenGoodsComplateBeans pkgBean = new KitChenGoodsComplateBeans();
                            pkgBean.goodsName = pkgDetail.goodsName;
                            pkgBean.goodsPrice = pkgDetail.goodsPrice;
                            // Finished children report their full quantity with nothing left; the
                            // others report the made count and the difference.
                            if (hasFinish || pkgDetail.dishHasFinish == "1")
                            {
                                pkgBean.complateCount = pkgDetail.goodsNumber;
                                pkgBean.remainingCount = "0";
                            }
                            else
                            {
                                pkgBean.complateCount = pkgDetail.alreadyMakedCount.ToString();
                                // Remaining is quantity minus made, clamped at zero: quantity 3
                                // with 2 made gives 1, and quantity 2 with 3 made gives 0 rather
                                // than -1.
                                double leftNum = double.Parse(pkgDetail.goodsNumber) - pkgDetail.alreadyMakedCount;
                                if (leftNum < 0)
                                {
                                    leftNum = 0;
                                }
                                pkgBean.remainingCount = leftNum.ToString();
                            }
                            
                            //根据之前的记录，计算具体这次出菜数量
                            KDSOrderDetail orderDetail = order.detailList[n].packageDetailList[p];
                            // The stored entry is keyed by the third-party detail number when
                            // there is one, otherwise by the platform detail number, and the same
                            // key is written back below.
                            FinishOrderKdsDetail syncDetail = GetValueFromKdsDetailData(kdsData, string.IsNullOrEmpty(orderDetail.thirdDetailNo) ? orderDetail.detailNo.ToString() : orderDetail.thirdDetailNo);
                            // Only the increase since the last slip is printed: with 2 made and 1
                            // already printed, the child shows 1 now and its stored total becomes
                            // 2.
                            float printedCount = string.IsNullOrEmpty(syncDetail.printedCount) ? 0 : float.Parse(syncDetail.printedCount);
                            if(printedCount > 0)
                            {
                                pkgBean.complateCount = (float.Parse(pkgBean.complateCount) - printedCount).ToString();
                            }
                            // A child with nothing new since the last print is dropped and its
                            // stored entry is left as it was.
                            if(float.Parse(pkgBean.complateCount) > 0)
                            {
                                pkgItems.Add(pkgBean);
                                // A fresh detail gets its key here, so the lookup in
                                // GetValueFromKdsDetailData matches it on the next print.
                                syncDetail.printedCount = (float.Parse(pkgBean.complateCount) + printedCount).ToString();
                                if (string.IsNullOrEmpty(syncDetail.detailNo))
                                {
                                    syncDetail.detailNo = string.IsNullOrEmpty(orderDetail.thirdDetailNo) ? orderDetail.detailNo.ToString() : orderDetail.thirdDetailNo;
                                }
                                // The lookup may return the very object held in kdsData.KdsDetail,
                                // so that change is already in place; new entries only reach
                                // kdsData through the merge below.
                                syncData.Add(syncDetail);
                            }
                        }


                    }


                    // The package header is added only if at least one child has a new quantity,
                    // so a package never prints with an empty child list.
                    bean.pkgList = pkgItems.ToArray<KitChenGoodsComplateBeans>();
                    if (bean.pkgList.Length != 0)
                    {
                        items.Add(bean);
                    }
                }
                else if (order.detailList[n].dishHasFinish == "1" || (!string.IsNullOrEmpty(order.detailList[n].goodsNumber) && float.Parse(order.detailList[n].goodsNumber) > 0 && order.detailList[n].alreadyMakedCount > 0))
                {
                    // Plain dishes follow the same rules as package children: the full quantity
                    // when finished, otherwise the made count with the remainder clamped at zero.
                    bean.goodsName = order.detailList[n].goodsName;
                    bean.goodsPrice = order.detailList[n].goodsPrice;
                    if (order.detailList[n].dishHasFinish == "1")
                    {
                        bean.complateCount = order.detailList[n].goodsNumber;
                        bean.remainingCount = "0";
                    }
                    else
                    {
                        bean.complateCount = order.detailList[n].alreadyMakedCount.ToString();
                        double leftNum = double.Parse(order.detailList[n].goodsNumber) - order.detailList[n].alreadyMakedCount;
                        if (leftNum < 0)
                        {
                            leftNum = 0;
                        }
                        bean.remainingCount = leftNum.ToString();
                    }

                    //根据之前的记录，计算具体这次出菜数量
                    KDSOrderDetail orderDetail = order.detailList[n];
                    // The same key rule as for package children applies, so one detail keeps one
                    // stored entry across calls.
                    FinishOrderKdsDetail syncDetail = GetValueFromKdsDetailData(kdsData, string.IsNullOrEmpty(orderDetail.thirdDetailNo) ? orderDetail.detailNo.ToString() : orderDetail.thirdDetailNo);
                    float printedCount = string.IsNullOrEmpty(syncDetail.printedCount) ? 0 : float.Parse(syncDetail.printedCount);
                    if (printedCount > 0)
                    {
                        bean.complateCount = (float.Parse(bean.complateCount) - printedCount).ToString();
                    }
                    // For example, 3 finished with 3 already printed gives 0, so the dish is
                    // skipped; 4 finished gives 1, and the stored total rises to 4.
                    if (float.Parse(bean.complateCount) > 0)
                    {
                        items.Add(bean);
                        syncDetail.printedCount = (float.Parse(bean.complateCount) + printedCount).ToString();
                        if (string.IsNullOrEmpty(syncDetail.detailNo))
                        {
                            syncDetail.detailNo = string.IsNullOrEmpty(orderDetail.thirdDetailNo) ? orderDetail.detailNo.ToString() : orderDetail.thirdDetailNo;
                        }
                        syncData.Add(syncDetail);
                    }


                }
            }
            result.detailList = items.ToArray<KitChenGoodsComplateBeans>();
            // When nothing new was finished the method returns null before detailCxt is written,
            // so no printed count changes.
            if (result.detailList.Length == 0)
            {
                return null;
            }

            // Counts are shortened to at most three decimals with no trailing zeros: "2.50"
            // becomes "2.5" and "3" stays "3".
            for (int i = 0; i < result.detailList.Length; i++)
            {
                //2018年11月1日17:16:53  去掉多余的小数点
                if (result.detailList[i].pkgList != null)
                {
                    for (int j = 0; j < result.detailList[i].pkgList.Length; j++)
                    {
                        if (!string.IsNullOrEmpty(result.detailList[i].pkgList[j].complateCount))
                        {
                            result.detailList[i].pkgList[j].complateCount = float.Parse(result.detailList[i].pkgList[j].complateCount).ToString("0.###");
                        }
                        if (!string.IsNullOrEmpty(result.detailList[i].pkgList[j].remainingCount))
                        {
                            result.detailList[i].pkgList[j].remainingCount = float.Parse(result.detailList[i].pkgList[j].remainingCount).ToString("0.###");
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(result.detailList[i].complateCount))
                    {
                        result.detailList[i].complateCount = float.Parse(result.detailList[i].complateCount).ToString("0.###");
                    }
                    if (!string.IsNullOrEmpty(result.detailList[i].remainingCount))
                    {
                        result.detailList[i].remainingCount = float.Parse(result.detailList[i].remainingCount).ToString("0.###");
                    }
                }
            }

            //更新缓存
            for (int i = 0; i < syncData.Count; i++)
            {
                // Merges by detail key: a stored entry with the same key gets the new printed
                // total, and an unknown key is appended, so each key appears only once.
                bool hasProcessed = false;
                for (int j = 0; j < kdsData.KdsDetail.Count; j++)
                {
                    if (kdsData.KdsDetail[j].detailNo == syncData[i].detailNo)
                    {
                        kdsData.KdsDetail[j].printedCount = syncData[i].printedCount;
                        hasProcessed = true;
                        break;
                    }
                }
                if(!hasProcessed)
                {
                    kdsData.KdsDetail.Add(syncData[i]);
                }
            }
            // The whole per-order printed state goes back into detailCxt, and the next call
            // compares against it.
            finishData.detailCxt = JsonConvert.SerializeObject(kdsData);
            KdsCacheData.SetFinishOrderDetailCxt(finishData);

            return result;
        }


        /// <summary>
        /// 有完成菜品时的打印数据2
        /// </summary>
        /// <param name="appSn"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        private static KitChenGoodsComplatePrintData GetDishComplatePrintData2(string appSn, KDSOrder order)
        {
            KitChenGoodsComplatePrintData result = new KitChenGoodsComplatePrintData();
            // The header is filled the same way as in GetDishComplatePrintData: one order number,
            // the meal code rule and the terminal-name fallback for channels "00", "05" and "06".
            if (order.orderNo > 0)
            {
                result.orderNo = order.orderNo.ToString();
            }
            else
            {
                result.thirdOrderNo = order.thirdOrderNo;
            }
            result.userMemo = order.userMemo;
            result.mealCode = string.IsNullOrEmpty(order.mealCode) ? "" : "#" + order.mealCode;
            if (order.isMealOrder == "1")
            {
                result.mealCode = "";
            }
            result.tableName = order.tableTermName;
            result.channelType = order.channelType;
            result.orderType = order.orderType;
            result.printDesc = appSn + " (" + DateTime.Now.ToString("MM-dd HH:mm:ss") + ")";
            if (string.IsNullOrEmpty(result.tableName) && !string.IsNullOrEmpty(order.termName))
            {
                if (order.channelType == "00" || order.channelType == "05" || order.channelType == "06")
                {
                    result.tableName = order.termName;
                }
            }
            // This variant creates no record of its own; with no cached record or an empty res1
            // completion snapshot there is nothing to print, and it returns null.
            FinishOrder finishData = KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo(order.orderNo.ToString(), order.thirdOrderNo);
            if (finishData == null || string.IsNullOrEmpty(finishData.res1))
            {
                return null;
            }
            // res1 holds the latest completion counts per detail, and res2 holds the counts as
            // they were at the last print.
            FinishOrderKdsData2 kdsData = JsonConvert.DeserializeObject<FinishOrderKdsData2>(finishData.res1);
            // Before the first print res2 is empty, so an empty snapshot stands in and every
            // completed portion counts as new.
            FinishOrderKdsData2 printedData = new FinishOrderKdsData2()
            {
                orderNo = kdsData.orderNo,
                KdsDetail2 = new List<FinishOrderKdsDetail2>()
            };
            if(!string.IsNullOrEmpty(finishData.res2))
            {
                printedData = JsonConvert.DeserializeObject<FinishOrderKdsData2>(finishData.res2);
            } 

            List<KitChenGoodsComplateBeans> items = new List<KitChenGoodsComplateBeans>();
            for (int n = 0; n < order.detailList.Count; n++)
            {
                //退菜的菜品不打印
                if (order.detailList[n].dishState == "0")
                {
                    continue;
                }
                KitChenGoodsComplateBeans bean = new KitChenGoodsComplateBeans();
                if (order.detailList[n].isPackageGoods == "1" && order.detailList[n].packageDetailList != null && order.detailList[n].packageDetailList.Count > 0)
                {
                    bean.pkgName = order.detailList[n].goodsName;
                    List<KitChenGoodsComplateBeans> pkgItems = new List<KitChenGoodsComplateBeans>();
                    for (int p = 0; p < order.detailList[n].packageDetailList.Count; p++)
                    {
                        KDSOrderDetail pkgDetail = order.detailList[n].packageDetailList[p];
                        //已完成数据
                        FinishOrderKdsDetail2 finishDetail = GetValueFromKdsDetailData2(kdsData, string.IsNullOrEmpty(pkgDetail.thirdDetailNo) ? pkgDetail.detailNo.ToString() : pkgDetail.thirdDetailNo, "", 0);
                        FinishOrderKdsDetail2 printedDetail = GetValueFromKdsDetailData2(printedData, string.IsNullOrEmpty(pkgDetail.thirdDetailNo) ? pkgDetail.detailNo.ToString() : pkgDetail.thirdDetailNo, "", 0);
                        // Only a rise in the completed count is printed: 3 completed now against 1
                        // at the last print shows 2.
                        if (finishDetail.dishCompleteCount > printedDetail.dishCompleteCount)
                        {
                            KitChenGoodsComplateBeans pkgBean = new KitChenGoodsComplateBeans();
                            pkgBean.goodsName = pkgDetail.goodsName;
                            pkgBean.complateCount = (finishDetail.dishCompleteCount - printedDetail.dishCompleteCount).ToString();
                            // Remaining is the ordered quantity minus everything completed so far,
                            // without a floor: quantity 5 with 3 completed gives 2.
                            pkgBean.remainingCount = (double.Parse(pkgDetail.goodsNumber) - finishDetail.dishCompleteCount).ToString();
                            pkgBean.specText = pkgDetail.specTxt;
                            pkgBean.practiceTxt = pkgDetail.practiceTxt;
                            pkgBean.dishUserMemo = pkgDetail.dishUserMemo;
                            pkgItems.Add(pkgBean);
                        }
                    }


                    bean.pkgList = pkgItems.ToArray<KitChenGoodsComplateBeans>();
                    if (bean.pkgList.Length != 0)
                    {
                        items.Add(bean);
                    }
                }
                else 
                {
                    // Plain dishes use the same snapshot comparison and key rule as package
                    // children.
                    FinishOrderKdsDetail2 finishDetail = GetValueFromKdsDetailData2(kdsData, string.IsNullOrEmpty(order.detailList[n].thirdDetailNo) ? order.detailList[n].detailNo.ToString() : order.detailList[n].thirdDetailNo, "", 0);
                    FinishOrderKdsDetail2 printedDetail = GetValueFromKdsDetailData2(printedData, string.IsNullOrEmpty(order.detailList[n].thirdDetailNo) ? order.detailList[n].detailNo.ToString() : order.detailList[n].thirdDetailNo, "", 0);
                    if (finishDetail.dishCompleteCount > printedDetail.dishCompleteCount)
                    {
                        bean.goodsName = order.detailList[n].goodsName;
                        bean.complateCount = (finishDetail.dishCompleteCount - printedDetail.dishCompleteCount).ToString();
                        bean.remainingCount = (double.Parse(order.detailList[n].goodsNumber) - finishDetail.dishCompleteCount).ToString();
                        bean.specText = order.detailList[n].specTxt;
                        bean.practiceTxt = order.detailList[n].practiceTxt;
                        bean.dishUserMemo = order.detailList[n].dishUserMemo;
                        items.Add(bean);
                    }
                }

            }
            result.detailList = items.ToArray<KitChenGoodsComplateBeans>();
            //打印完毕，缓存中的数据 == 最近一次数据
            finishData.res2 = finishData.res1;  //保存最近一次数据
            KdsCacheData.SetFinishOrderRes2(finishData);
            // The null return comes after the cache write, unlike in GetDishComplatePrintData, so
            // an empty result still marks the snapshot as printed.
            if (result.detailList.Length == 0)
            {
                return null;
            }

            // Counts are trimmed to at most three decimals, for example "1.500" becomes "1.5".
            for (int i = 0; i < result.detailList.Length; i++)
            {
                //2018年11月1日17:16:53  去掉多余的小数点
                if (result.detailList[i].pkgList != null)
                {
                    for (int j = 0; j < result.detailList[i].pkgList.Length; j++)
                    {
                        if (!string.IsNullOrEmpty(result.detailList[i].pkgList[j].complateCount))
                        {
                            result.detailList[i].pkgList[j].complateCount = float.Parse(result.detailList[i].pkgList[j].complateCount).ToString("0.###");
                        }
                        if (!string.IsNullOrEmpty(result.detailList[i].pkgList[j].remainingCount))
                        {
                            result.detailList[i].pkgList[j].remainingCount = float.Parse(result.detailList[i].pkgList[j].remainingCount).ToString("0.###");
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(result.detailList[i].complateCount))
                    {
                        result.detailList[i].complateCount = float.Parse(result.detailList[i].complateCount).ToString("0.###");
                    }
                    if (!string.IsNullOrEmpty(result.detailList[i].remainingCount))
                    {
                        result.detailList[i].remainingCount = float.Parse(result.detailList[i].remainingCount).ToString("0.###");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 获取字段
        /// </summary>
        /// <param name="jToken"></param>
        /// <param name="key"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        private string GetValueFromJToken(JToken jToken, string key, string def = "")
        {
            // Returns the default when the token is null, when the key is missing, or when the
            // value's text is empty; otherwise it returns the value's string form.
            if (jToken == null || jToken[key] == null)
            {
                return def;
            }
            string val = jToken[key].ToString();
            if (string.IsNullOrEmpty(val))
            {
                return def;
            }
            return val;
        }

        /// <summary>
        /// 获取指定明细在存储中的数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="detailNo"></param>
        private static FinishOrderKdsDetail GetValueFromKdsDetailData(FinishOrderKdsData data, string detailNo)
        {
            // Returns a blank entry when there is nothing stored or no key matches, so callers
            // read an empty printedCount as 0 and an empty detailNo as a new entry. At the shown
            // call sites the key is never null, because it comes from a non-empty third-party
            // number or from ToString.
            if (data == null || data.KdsDetail == null || data.KdsDetail.Count == 0)
            {
                return new FinishOrderKdsDetail();
            }
            for(int i=0;i< data.KdsDetail.Count; i++)
            {
                if(detailNo.Equals(data.KdsDetail[i].detailNo))
                {
                    return data.KdsDetail[i];
                }
            }
            return new FinishOrderKdsDetail();
        }

        /// <summary>
        /// 获取指定明细在存储中的数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="detailNo"></param>
        /// <param name="sendThirdDetailNo"></param>
        /// <param name="goodsNumber"></param>
        private static FinishOrderKdsDetail2 GetValueFromKdsDetailData2(FinishOrderKdsData2 data, string detailNo, string sendThirdDetailNo, double goodsNumber)
        {
            // Calls the full overload and discards its needSave flag, for callers that only read
            // counts.
            bool needSave = false;
            return  GetValueFromKdsDetailData2(data, detailNo, sendThirdDetailNo, goodsNumber, out needSave);
        }

        /// <summary>
        /// 获取指定明细在存储中的数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="detailNo"></param>
        /// <param name="sendThirdDetailNo"></param>
        /// <param name="goodsNumber"></param>
        /// <param name="needSave">外部是否需要保存当前出菜单</param>
        private static FinishOrderKdsDetail2 GetValueFromKdsDetailData2(FinishOrderKdsData2 data, string detailNo, string sendThirdDetailNo, double goodsNumber, out bool needSave)
        {
            // needSave is set to true only when the counts were derived from another cached record
            // through the send detail number, so the caller can store that derived entry.
            needSave = false;
            if (data == null || data.KdsDetail2 == null || data.KdsDetail2.Count == 0)
            {
                if (!string.IsNullOrEmpty(sendThirdDetailNo))
                {
                    FinishOrderKdsDetail2 trans =  GetValueFromKdsDetailData2ByTrans(sendThirdDetailNo, goodsNumber, detailNo);
                    needSave = true;
                    return trans;
                }
                return new FinishOrderKdsDetail2();
            }
            // Returns the first entry whose detailNo or shortNo text equals the key; both matches
            // return the same kind of result.
            for (int i = 0; i < data.KdsDetail2.Count; i++)
            {
                //优先使用 订单明细 + 明细编码
                if (detailNo.Equals(data.KdsDetail2[i].detailNo))
                {
                    return data.KdsDetail2[i];
                }
                else if (detailNo.Equals(data.KdsDetail2[i].shortNo.ToString()))
                {
                    return data.KdsDetail2[i];
                }
            }
            // With no match, a non-empty send number falls back to deriving counts; otherwise the
            // result is a blank entry with zero counts.
            if (!string.IsNullOrEmpty(sendThirdDetailNo))
            {
                FinishOrderKdsDetail2 trans = GetValueFromKdsDetailData2ByTrans(sendThirdDetailNo, goodsNumber, detailNo);
                needSave = true;
                return trans;
            }
            return new FinishOrderKdsDetail2();
        }

        /// <summary>
        /// 模拟出菜
        /// </summary>
        /// <param name="detailNo"></param>
        /// <param name="sendThirdDetailNo"></param>
        /// <param name="goodsNumber"></param>
        /// <returns></returns>
        private static FinishOrderKdsDetail2 GetValueFromKdsDetailData2ByTrans(string sendThirdDetailNo, double goodsNumber, string detailNo)
        {
            // Reads the res1 snapshot of the cached record found for the send detail number;
            // without one, a blank entry with zero counts is returned.
            string sendTransStr = KdsCacheData.GetFinishOrderRes1LikeSendThirdDetailNo(sendThirdDetailNo);
            if (string.IsNullOrEmpty(sendTransStr))
            {
                return new FinishOrderKdsDetail2();
            }
            FinishOrderKdsData2 kdsTransData = JsonConvert.DeserializeObject<FinishOrderKdsData2>(sendTransStr);
            // The lookup uses the send number as the key and an empty send number, so it cannot
            // fall back into this method again.
            FinishOrderKdsDetail2 sendTransDetail = GetValueFromKdsDetailData2(kdsTransData, sendThirdDetailNo, "", 0);
            // total adds up the five stage counts of the source entry: start, pei, wait-make,
            // wait-transfer and complete.
            double total = 0;
            total += sendTransDetail.dishStartCount;
            total += sendTransDetail.dishPeiCount;
            total += sendTransDetail.dishWaitMakeCount;
            total += sendTransDetail.dishWaitTranferCount;
            total += sendTransDetail.dishCompleteCount;
            // When the stage counts add up to exactly the ordered quantity, they are copied
            // unchanged under this order's own detail number.
            if (total == goodsNumber)
            {
                return new FinishOrderKdsDetail2()
                {
                    detailNo = detailNo,           //按实际订单明细的编码记录
                    dishStartCount = sendTransDetail.dishStartCount,
                    dishPeiCount = sendTransDetail.dishPeiCount,
                    dishWaitMakeCount = sendTransDetail.dishWaitMakeCount,
                    dishWaitTranferCount = sendTransDetail.dishWaitTranferCount,
                    dishCompleteCount = sendTransDetail.dishCompleteCount,
                    updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };
            }
            //直接出餐菜单不够时，应当退出计算
            if (total - sendTransDetail.dishCompleteCount >= goodsNumber)
            {
                return new FinishOrderKdsDetail2();
            }



            //最优解： 直接走 需求功能 规则中的： 出现半成品转正式菜，同时，有待配菜情况
            //存在数据不正确的情况：直接出菜+ 待配菜的数据不对


            double completeNeedSet = goodsNumber - (total - sendTransDetail.dishCompleteCount);
            double needHandle = goodsNumber - completeNeedSet;

            double dishPeiCount = 0;
            double dishWaitMakeCount = 0;
            double dishWaitTranferCount = 0;


            // needHandle is filled first from wait-transfer, then from wait-make, and anything
            // left goes to pei; the start count is not kept separately and ends up in pei.
            if (needHandle > 0 && sendTransDetail.dishWaitTranferCount > 0)
            {
                if (needHandle <= sendTransDetail.dishWaitTranferCount)
                {
                    dishWaitTranferCount = needHandle;
                    needHandle = 0;
                }
                else
                {
                    dishWaitTranferCount = sendTransDetail.dishWaitTranferCount;
                    needHandle -= sendTransDetail.dishWaitTranferCount;
                }
            }
            if (needHandle > 0 && sendTransDetail.dishWaitMakeCount > 0)
            {
                if (needHandle <= sendTransDetail.dishWaitMakeCount)
                {
                    dishWaitMakeCount = needHandle;
                    needHandle = 0;
                }
                else
                {
                    dishWaitMakeCount = sendTransDetail.dishWaitMakeCount;
                    needHandle -= sendTransDetail.dishWaitMakeCount;
                }
            }

            if (needHandle > 0)
            {
                dishPeiCount = needHandle;
            }
            // Example: quantity 5 with start 1, wait-make 1, wait-transfer 1 and complete 4 gives
            // total 7, complete 2 and needHandle 3, split as wait-transfer 1, wait-make 1 and pei
            // 1, which adds up to 5.
            return new FinishOrderKdsDetail2()
            {
                detailNo = detailNo,           //按实际订单明细的编码记录
                dishStartCount = 0,
                dishPeiCount = dishPeiCount,
                dishWaitMakeCount = dishWaitMakeCount,
                dishWaitTranferCount = dishWaitTranferCount,
                dishCompleteCount = completeNeedSet,
                updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
        }

        /// <summary>
        /// 获取明细ID
        /// </summary>
        /// <param name="order"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        private string GetThirdDetailDefNo(KDSOrder order, int idx)
        {
            // Returns an empty string for a null order; otherwise the order number is followed by
            // the index padded to three digits.
            if (order == null)
            {
                return "";
            }
            // For example, order 123 with index 7 gives "123007"; PadLeft never shortens, so index
            // 1234 gives "1231234".
            return (string.IsNullOrEmpty(order.thirdOrderNo) ? order.orderNo.ToString() : order.thirdOrderNo) + idx.ToString().PadLeft(3, '0');
        }

        /// <summary>
        /// 乘法运算
        /// </summary>
        /// <param name="arg1"></param>
        /// <param name="arg2"></param>
        /// <returns></returns>
        private string Multiply(string arg1, string arg2, string arg3 = "")
        {
            // Computes arg1 × arg2 + arg3, where an empty arg3 counts as 0, rounds to two decimals
            // and then removes trailing zeros.
            float amount1 = float.Parse(arg1);
            float amount2 = float.Parse(arg2);
            float amount3 = float.Parse(string.IsNullOrEmpty(arg3) ? "0" : arg3);
            string price = (amount1 * amount2 + amount3).ToString("F2");
            // For example, "2" × "3" + "1" gives "7.00", which returns as "7".
            if (price.EndsWith(".00"))
            {
                return price.Substring(0, price.Length - 3);
            }
            // For example, "2.5" × "3" gives "7.50", which becomes "7.5"; the last check removes a
            // dot that could be left at the end.
            if (price.IndexOf('.') > 0)
            {
                while (price.EndsWith("0"))
                {
                    price = price.Substring(0, price.Length - 1);
                }
                //2016年4月9日17:23:23  避免出现整数运算时的回车
                if (price.EndsWith("."))
                {
                    price = price.Substring(0, price.Length - 1);
                }
            }
            return price;
        }

        /// <summary>
        /// 将分转化为元
        /// </summary>
        /// <param name="fen"></param>
        /// <returns></returns>
        private static string FenToYuan(string fen)
        {
            // Divides a cent amount by 100 and always shows two decimals, for example "1234" gives
            // "12.34" and "5" gives "0.05".
            return (float.Parse(fen) / 100).ToString("0.00");
        }




        /// <summary>
        /// Returns the parsed value, or def for null, empty or non-numeric text, for example "12"
        /// gives 12 and "abc" gives def.
        /// </summary>
        private static int ParseIntDef(string s, int def)
        {
            int res = def;
            if (!int.TryParse(s, out res))
            {
                return def;
            }
            return res;
        }



        /// <summary>
        /// 获取打印机IP
        /// </summary>
        /// <param name="appSn"></param>
        /// <returns></returns>
        private string GetIpAddressBySN(string appSn)
        {
            // Finds the first device in kdsList with this serial and returns its last reported IP,
            // or an empty string if the device is unknown.
            KdsOnLine kds = kdsList.Find(o => o.kdsSn == appSn);
            if (kds != null)
            {
                return kds.ip;
            }
            return "";
        }

        /// <summary>
        /// 保存吃小屏幕在线列表
        /// </summary>
        /// <param name="kdsSn"></param>
        /// <param name="ip"></param>
        public void SaveKdsOnLineList(string kdsSn, string ip)
        {
            // An unknown serial causes kdsList to be replaced by the configured devices from
            // "kdsPrintCfg", so the IP and update time held for the earlier entries are dropped.
            if (kdsList.Where(e => e.kdsSn == kdsSn).Count() == 0)
            {
                string content = CommCacheData.getItem("kdsPrintCfg");
                if (!string.IsNullOrEmpty(content))
                {
                    List<KdsDevice> kdsDev = JsonConvert.DeserializeObject<List<KdsDevice>>(content);
                    kdsList = new List<KdsOnLine>();
                    foreach (KdsDevice model in kdsDev)
                    {
                        kdsList.Add(new KdsOnLine()
                        {
                            kdsSn = model.tmSerialNo
                        });
                    }
                }
            }

            // Every entry with this serial gets the new IP and time; a device that is neither
            // listed nor configured is appended as a new entry.
            bool isMate = false;
            for (int i = 0; i < kdsList.Count; i++)
            {
                if (kdsList[i].kdsSn == kdsSn)
                {
                    isMate = true;
                    kdsList[i].updateTm = DateTime.Now;
                    kdsList[i].ip = ip;
                }
            }
            if (!isMate)
            {
                kdsList.Add(new KdsOnLine()
                {
                    kdsSn = kdsSn,
                    ip = ip,
                    updateTm = DateTime.Now
                });
            }
        }


        /// <summary>
        /// 执行绑定操作
        /// </summary>
        /// <param name="kdsSn"></param>
        /// <param name="ip"></param>
        public void CheckKdsBindingAction(string kdsSn, string ip)
        {
            // The configured list is reloaded with syncFlag set unless the device is already
            // listed as synced, so configured devices count as already bound.
            if (kdsList.Where(e => e.kdsSn == kdsSn && e.syncFlag).Count() == 0)
            {
                string content = CommCacheData.getItem("kdsPrintCfg");
                if (!string.IsNullOrEmpty(content))
                {
                    List<KdsDevice> kdsDev = JsonConvert.DeserializeObject<List<KdsDevice>>(content);
                    kdsList = new List<KdsOnLine>();
                    foreach (KdsDevice model in kdsDev)
                    {
                        kdsList.Add(new KdsOnLine()
                        {
                            kdsSn = model.tmSerialNo,
                            syncFlag = true
                        });
                    }
                }
            }

            // Records the device's IP and time, and stops here for a synced device; any other
            // device goes on to the binding request.
            for (int i = 0; i < kdsList.Count; i++)
            {
                if (kdsList[i].kdsSn == kdsSn)
                {
                    kdsList[i].updateTm = DateTime.Now;
                    kdsList[i].ip = ip;
                    if (kdsList[i].syncFlag)
                    {
                        return;
                    }
                }
            }

            // Without cached login data no request can be built, so nothing is sent.
            string loginInfoStr = CommCacheData.getItem("cache_login");
            if(string.IsNullOrEmpty(loginInfoStr))
            {
                return;
            }
            LoginInfo loginInfo = JsonConvert.DeserializeObject<LoginInfo>(loginInfoStr);
            KdsBinding bind = new KdsBinding()
            {
                appSn = Config.appSn,
                cashierId = loginInfo.cashierId,
                channelType = Config.channelType,
                mchntCd = loginInfo.mchntCd,
                shopId = loginInfo.shopId,
                version = Config.version
            };
            // The signature covers only these five fields, in this fixed order, and is made with
            // the terminal key; the fields set after it are not part of the signed text.
            string preSignStr = "appSn=" + bind.appSn + "&cashierId=" + bind.cashierId + "&channelType=" + bind.channelType + "&mchntCd=" + bind.mchntCd + "&shopId=" + bind.shopId;
            bind.sign = MacHelper.Mac(Config.termKey, preSignStr);
            bind.kdsSn = kdsSn;
            bind.bindToMer = true;
            bind.bindToShop = true;
            bind.ipAddrees = ip;
            bind.version = Config.version;
            bind.systemType = "WINDOWS";
            bind.appType = "Casher";
            Request req = new Request();
            // The body leaves out properties that are null, and the response is not read, so the
            // device stays unsynced and every later call for it sends the request again.
            req.Post(Config.url + "checkKdsBinding.action", JsonConvert.SerializeObject(bind, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            }), 8000, "");
        }
    }
}
