/*
 * Builds kitchen "dish completed" print data for a KDS order so that each print shows only what
 * was completed since the previous print, and writes the printed amounts back to the order's
 * finish record in KdsCacheData. GetDishComplatePrintData keeps a running printed count per detail
 * in detailCxt. GetDishComplatePrintData2 compares the current completion snapshot in res1 with
 * the last printed snapshot in res2, then copies res1 over res2. The detail lookups match entries
 * by detail number or short number, and one overload can rebuild counts from another cached record
 * found by sendThirdDetailNo. The remaining members are numeric string helpers and a list of
 * online KDS devices kept by serial number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.HtmlEventBound.Components;

namespace CashRegisterAppMealService
{

    public partial class KdsBusiness
    {
        #region 获取菜品已完成信息
        /// <summary>
        /// Returns null when no dish has a new completed amount. Otherwise it returns the increment
        /// per dish and stores the new printed totals in detailCxt, so calling it twice without new
        /// completions yields null the second time. It also saves a new finish record when none
        /// exists.
        /// </summary>
        private static KitChenGoodsComplatePrintData GetDishComplatePrintData(string appSn, KDSOrder order)
        {
            KitChenGoodsComplatePrintData data = new KitChenGoodsComplatePrintData();
            // Only one of the two numbers is filled: the local number when it is positive,
            // otherwise the third-party number.
            if (order.orderNo > 0)
            {
                data.orderNo = order.orderNo.ToString();
            }
            else
            {
                data.thirdOrderNo = order.thirdOrderNo;
            }

            data.userMemo = order.userMemo;
            // A meal code "12" becomes "#12"; an empty code stays empty.
            data.mealCode = (!string.IsNullOrEmpty(order.mealCode)) ? "#" + order.mealCode : "";
            data.channelType = order.channelType;
            data.orderType = order.orderType;

            // The isMealOrder flag overrides the meal code, so such orders never print one even
            // when mealCode is set.
            if (order.isMealOrder == "1")
            {
                data.mealCode = "";
            }
            data.tableName = order.tableTermName;
            data.appSn = appSn;
            // The description is the device serial followed by the current month-day and time in
            // parentheses.
            data.printDesc = appSn + " (" + DateTime.Now.ToString("MM-dd HH:mm:ss") + ")";
            // termName is used as a fallback only when tableTermName is empty and the channel type
            // is "00", "05" or "06"; for other channels the table name stays empty.
            if (string.IsNullOrEmpty(data.tableName))
            {
                if (!string.IsNullOrEmpty(order.termName))
                {
                    if (order.channelType == "00"
                        || order.channelType == "05"
                        || order.channelType == "06")
                    {
                        data.tableName = order.termName;
                    }
                }
            }

            // Holds every detail entry whose printed count grows in this call; they are merged
            // into printedData before it is saved.
            List<FinishOrderKdsDetail> printedList = new List<FinishOrderKdsDetail>();
            FinishOrderKdsData printedData = null; //已完成的份数KDS对象   
            // The lookup passes both numbers, so orders identified only by a third-party number
            // are found as well.
            FinishOrder finishOrder = KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo(order.orderNo.ToString(), order.thirdOrderNo);
            // A missing record, or one with no printed data yet, means nothing has been printed,
            // so every completed amount counts as new. A missing record is created with src "2"
            // and ver "1". An existing record with an empty detailCxt is saved again as it is.
            if (finishOrder == null || string.IsNullOrEmpty(finishOrder.detailCxt))
            {
                if (finishOrder == null)
                {
                    finishOrder = new FinishOrder()
                    {
                        detailCxt = "",
                        orderCxt = "",
                        orderNo = data.orderNo,
                        orderState = order.orderState,
                        orderTm = order.payTm,
                        src = "2",
                        ver = "1"
                    };
                }

                KdsCacheData.SaveSyncOrders(new List<FinishOrder>() { finishOrder });
                // The key prefers the third-party order number and falls back to the local number.
                printedData = new FinishOrderKdsData()
                {
                    orderNo = (!string.IsNullOrEmpty(order.thirdOrderNo)) ? order.thirdOrderNo : order.orderNo.ToString(),
                    KdsDetail = new List<FinishOrderKdsDetail>()
                };
            }
            else
            {
                //获取已完成份数数据
                printedData = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
            }

            //保存已经完成的份数信息
            List<KitChenGoodsComplateBeans> detailList = new List<KitChenGoodsComplateBeans>();
            // Items with dishState "0" are skipped and never printed.
            for (int i = 0; i < order.detailList.Count; i++)
            {
                if (order.detailList[i].dishState == "0")
                {
                    continue;
                }

                KitChenGoodsComplateBeans bean = new KitChenGoodsComplateBeans();
                // The package branch needs the flag and at least one sub-item. A package with an
                // empty or null sub-list is handled as a single dish below.
                if ((order.detailList[i].isPackageGoods == "1") && (order.detailList[i].packageDetailList != null) && (order.detailList[i].packageDetailList.Count > 0))
                {
                    //套菜
                    bool isFinishGoods = (order.detailList[i].dishHasFinish == "1");

                    // The package header carries only name, unit, package flag and prices; the
                    // counts live on the sub-item beans in pkgList.
                    bean.pkgName = order.detailList[i].goodsName;
                    bean.goodsUnit = order.detailList[i].stockZhUnit;
                    bean.dishHasPackage = order.detailList[i].dishHasPackage;
                    bean.goodsPrice = order.detailList[i].goodsPrice;
                    bean.cashierDisPrice = order.detailList[i].cashierDisPrice;

                    List<KitChenGoodsComplateBeans> comList = new List<KitChenGoodsComplateBeans>();
                    for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                    {
                        KDSOrderDetail d = order.detailList[i].packageDetailList[j];

                        // A sub-item is dropped when neither it nor its package is finished and it
                        // has no positive quantity or nothing made yet. A goodsNumber that is not
                        // empty and not numeric makes float.Parse throw here.
                        if ((!isFinishGoods)
                            && (d.dishHasFinish != "1")//标识是否全部完成(包括沽清 退货等状态)
                            && ((string.IsNullOrEmpty(d.goodsNumber) || float.Parse(d.goodsNumber) <= 0 || d.alreadyMakedCount <= 0
                            ))
                        )
                        {
                            //不显示
                            continue;
                        }

                        KitChenGoodsComplateBeans comBean = new KitChenGoodsComplateBeans();
                        comBean.goodsName = d.goodsName;
                        // Finished items report their full quantity with nothing remaining.
                        // Otherwise the made count is reported and the remainder is clamped at
                        // zero. Example: goodsNumber "3" with 1 made gives complete "1" and
                        // remaining "2"; with 4 made the remaining is "0".
                        if (isFinishGoods || d.dishHasFinish == "1")
                        {
                            //已完成
                            comBean.complateCount = d.goodsNumber;
                            comBean.remainingCount = "0";
                        }
                        else
                        {
                            comBean.complateCount = d.alreadyMakedCount.ToString();
                            double remainNum = double.Parse(d.goodsNumber) - d.alreadyMakedCount;
                            if (remainNum < 0)
                            {
                                remainNum = 0;
                            }
                            comBean.remainingCount = remainNum.ToString();
                        }

                        KDSOrderDetail detail = order.detailList[i].packageDetailList[j];
                        // A new entry gets its detailNo here, as in the normal branch, so the next
                        // call finds this item's earlier prints.
                        FinishOrderKdsDetail printDetail = GetValueFromKdsDetailData(printedData, ((!string.IsNullOrEmpty(detail.thirdDetailNo)) ? detail.thirdDetailNo : detail.detailNo.ToString()));
                        printDetail.detailNo = ((!string.IsNullOrEmpty(detail.thirdDetailNo)) ? detail.thirdDetailNo : detail.detailNo.ToString());
                        printDetail.goodsUnit = detail.stockZhUnit;
                        // The earlier printed amount is taken away so that only the new part
                        // prints. Example: 3 complete with 1 already printed prints 2 and stores
                        // 3. When everything is already printed the result is 0, so the sub-item
                        // is skipped and its stored count stays the same.
                        float printedCount = string.IsNullOrEmpty(printDetail.printedCount) ? 0 : float.Parse(printDetail.printedCount);
                        if (printedCount > 0)
                        {
                            comBean.complateCount = (float.Parse(comBean.complateCount) - printedCount).ToString();
                        }
                        if (float.Parse(comBean.complateCount) > 0)
                        {
                            comList.Add(comBean);
                            printDetail.printedCount = (float.Parse(comBean.complateCount) + printedCount).ToString();
                            printedList.Add(printDetail);
                        }
                    }
                    // The package is printed only when at least one of its sub-items has a new
                    // amount.
                    bean.pkgList = comList.ToArray();
                    if (bean.pkgList.Length > 0)
                    {
                        detailList.Add(bean);
                    }
                }
                else
                {

                    // A single dish qualifies when it is finished, or when it has a positive
                    // quantity and at least one unit made; otherwise nothing is printed for it.
                    if ((order.detailList[i].dishHasFinish == "1")//标识是否全部完成(包括沽清 退货等状态)
                        || !(string.IsNullOrEmpty(order.detailList[i].goodsNumber)
                        || float.Parse(order.detailList[i].goodsNumber) <= 0
                        || order.detailList[i].alreadyMakedCount <= 0)
                        )
                    {
                        //已完成
                        bean.goodsName = order.detailList[i].goodsName;
                        bean.dishHasPackage = order.detailList[i].dishHasPackage;
                        bean.goodsPrice = order.detailList[i].goodsPrice;
                        bean.cashierDisPrice = order.detailList[i].cashierDisPrice;
                        // The counts follow the same rule as package sub-items: full quantity for
                        // finished dishes, otherwise the made count with the remainder clamped at
                        // zero.
                        if (order.detailList[i].dishHasFinish == "1")//标识是否全部完成(包括沽清 退货等状态)
                        {
                            bean.complateCount = order.detailList[i].goodsNumber;
                            bean.remainingCount = "0";
                        }
                        else
                        {
                            bean.complateCount = order.detailList[i].alreadyMakedCount.ToString();
                            double remainNum = double.Parse(order.detailList[i].goodsNumber) - order.detailList[i].alreadyMakedCount;
                            if (remainNum < 0)
                            {
                                remainNum = 0;
                            }
                            bean.remainingCount = remainNum.ToString();
                        }



                        KDSOrderDetail detail = order.detailList[i];
                        bean.goodsUnit = detail.stockZhUnit;
                        // The same lookup as for sub-items, keyed by thirdDetailNo when present
                        // and otherwise by detailNo.
                        FinishOrderKdsDetail printDetail = GetValueFromKdsDetailData(printedData, ((!string.IsNullOrEmpty(detail.thirdDetailNo)) ? detail.thirdDetailNo : detail.detailNo.ToString()));
                        float printedCount = string.IsNullOrEmpty(printDetail.printedCount) ? 0 : float.Parse(printDetail.printedCount);
                        if (printedCount > 0)
                        {
                            bean.complateCount = (float.Parse(bean.complateCount) - printedCount).ToString();
                        }
                        // Only a positive increment is printed and recorded. The new total is the
                        // increment plus the old printed count, which equals the complete count
                        // before the subtraction.
                        if (float.Parse(bean.complateCount) > 0)
                        {
                            detailList.Add(bean);
                            printDetail.printedCount = (float.Parse(bean.complateCount) + printedCount).ToString();
                            if (string.IsNullOrEmpty(printDetail.detailNo))
                            {
                                printDetail.detailNo = ((!string.IsNullOrEmpty(detail.thirdDetailNo)) ? detail.thirdDetailNo : detail.detailNo.ToString());
                            }
                            printedList.Add(printDetail);
                        }
                    }
                }
            }
            // When this returns null no printed count has changed, so skipping the detailCxt write
            // loses nothing.
            data.detailList = detailList.ToArray();
            if (data.detailList.Length == 0)
            {
                return null;
            }
            //数字计数化
            for (int i = 0; i < data.detailList.Length; i++)
            {
                // Only package beans have pkgList assigned; single dishes leave it null and are
                // formatted on the bean itself.
                if (data.detailList[i].pkgList != null)
                {
                    for (int j = 0; j < data.detailList[i].pkgList.Length; j++)
                    {
                        if (!string.IsNullOrEmpty(data.detailList[i].pkgList[j].complateCount))
                        {
                            data.detailList[i].pkgList[j].complateCount = float.Parse(data.detailList[i].pkgList[j].complateCount).ToString("0.###");
                        }
                        if (!string.IsNullOrEmpty(data.detailList[i].pkgList[j].remainingCount))
                        {
                            data.detailList[i].pkgList[j].remainingCount = float.Parse(data.detailList[i].pkgList[j].remainingCount).ToString("0.###");
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(data.detailList[i].complateCount))
                    {
                        data.detailList[i].complateCount = float.Parse(data.detailList[i].complateCount).ToString("0.###");
                    }
                    if (!string.IsNullOrEmpty(data.detailList[i].remainingCount))
                    {
                        data.detailList[i].remainingCount = float.Parse(data.detailList[i].remainingCount).ToString("0.###");
                    }
                }
            }

            //保存
            for (int i = 0; i < printedList.Count; i++)
            {
                bool isFind = false;
                for (int j = 0; j < printedData.KdsDetail.Count; j++)
                {
                    if (printedData.KdsDetail[j].detailNo == printedList[i].detailNo)
                    {
                        printedData.KdsDetail[j].printedCount = printedList[i].printedCount;
                        isFind = true;
                        break;
                    }
                }
                if (!isFind)
                {
                    printedData.KdsDetail.Add(printedList[i]);
                }
            }

            // The printed counts survive only through this write; the record saved earlier at
            // creation still has an empty detailCxt.
            finishOrder.detailCxt = JsonConvert.SerializeObject(printedData);
            KdsCacheData.SetFinishOrderDetailCxt(finishOrder);

            return data;
        }


        #endregion

        #region 获取菜品已完成信息
        /// <summary>
        /// Prints the difference between the current completed count in res1 and the previously
        /// printed count in res2, then advances res2 to res1. With needSet false the cache is not
        /// written, but res2 on the in-memory record is still replaced. Returns null when the
        /// record or res1 is missing, or when no dish has a higher completed count than before.
        /// </summary>
        private static KitChenGoodsComplatePrintData GetDishComplatePrintData2(string appSn, KDSOrder order, bool needSet = true)
        {
            KitChenGoodsComplatePrintData data = new KitChenGoodsComplatePrintData();
            if (order.orderNo > 0)
            {
                data.orderNo = order.orderNo.ToString();
            }
            else
            {
                data.thirdOrderNo = order.thirdOrderNo;
            }
            data.userMemo = order.userMemo;
            data.mealCode = (!string.IsNullOrEmpty(order.mealCode)) ? "#" + order.mealCode : "";
            data.channelType = order.channelType;
            data.orderType = order.orderType;
            if (order.isMealOrder == "1")
            {
                data.mealCode = "";
            }
            data.tableName = order.tableTermName;
            data.appSn = appSn;
            data.printDesc = appSn + " (" + DateTime.Now.ToString("MM-dd HH:mm:ss") + ")";
            if (string.IsNullOrEmpty(data.tableName))
            {
                if (!string.IsNullOrEmpty(order.termName))
                {
                    if (order.channelType == "00"
                        || order.channelType == "05"
                        || order.channelType == "06")
                    {
                        data.tableName = order.termName;
                    }
                }
            }
            //读取res1==划菜数据
            FinishOrder finishOrder = KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo(order.orderNo.ToString(), order.thirdOrderNo);
            // A missing record returns null silently; a record without res1 is also logged as an
            // error.
            if (finishOrder == null || string.IsNullOrEmpty(finishOrder.res1))
            {
                if (finishOrder != null)
                {
                    Log.Write(LogType.Error, "GetDishComplatePrintData2", "KDS执行打印异常，未找到划菜数据res1");
                }
                return null;//此订单在KDS上找不到有效划菜数据
            }
            //得到本次划菜数据
            FinishOrderKdsData2 drawBackData2 = JsonConvert.DeserializeObject<FinishOrderKdsData2>(finishOrder.res1);
            // Without res2 the previous snapshot is empty, so each entry found in res1 counts as
            // completed from zero.
            FinishOrderKdsData2 printedData2 = new FinishOrderKdsData2()
            {
                orderNo = drawBackData2.orderNo,
                KdsDetail2 = new List<FinishOrderKdsDetail2>()
            };
            if (!string.IsNullOrEmpty(finishOrder.res2))
            {
                //获取已完成份数数据2
                printedData2 = JsonConvert.DeserializeObject<FinishOrderKdsData2>(finishOrder.res2);
            }
            List<KitChenGoodsComplateBeans> detailList = new List<KitChenGoodsComplateBeans>();
            for (int i = 0; i < order.detailList.Count; i++)
            {
                // Items with dishState "0" are skipped, as in the first method.
                if (order.detailList[i].dishState == "0") continue;

                KitChenGoodsComplateBeans bean = new KitChenGoodsComplateBeans();
                bean.goodsPrice = order.detailList[i].goodsPrice;
                bean.cashierDisPrice = order.detailList[i].cashierDisPrice;
                if ((order.detailList[i].isPackageGoods == "1") && (order.detailList[i].packageDetailList != null) && (order.detailList[i].packageDetailList.Count > 0))//套菜
                {
                    bean.pkgName = order.detailList[i].goodsName;
                    bean.dishHasPackage = order.detailList[i].dishHasPackage;
                    List<KitChenGoodsComplateBeans> comList = new List<KitChenGoodsComplateBeans>();
                    for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                    {
                        KDSOrderDetail d = order.detailList[i].packageDetailList[j];
                        // Both lookups pass an empty sendThirdDetailNo, so the cross-record
                        // fallback never runs here; a detail missing from a snapshot reads as a
                        // new entry with zero counts.
                        FinishOrderKdsDetail2 d1 = GetValueFromKdsDetailData2(drawBackData2, ((!string.IsNullOrEmpty(d.thirdDetailNo)) ? d.thirdDetailNo : d.detailNo.ToString()), d.detailNo.ToString(), "", 0);//本次划菜数据
                        FinishOrderKdsDetail2 d2 = GetValueFromKdsDetailData2(printedData2, ((!string.IsNullOrEmpty(d.thirdDetailNo)) ? d.thirdDetailNo : d.detailNo.ToString()), d.detailNo.ToString(), "", 0);//上次已划菜数据
                        //如果 本次划菜数据 大于 已划菜数据  则本次划菜数据需要打印
                        if (d1.dishCompleteCount > d2.dishCompleteCount)
                        {
                            KitChenGoodsComplateBeans comBean = new KitChenGoodsComplateBeans();
                            comBean.goodsName = d.goodsName;
                            comBean.complateCount = (d1.dishCompleteCount - d2.dishCompleteCount).ToString();
                            comBean.remainingCount = (double.Parse(d.goodsNumber) - d1.dishCompleteCount).ToString();
                            comBean.specText = d.specTxt;
                            comBean.practiceTxt = d.practiceTxt;
                            comBean.dishUserMemo = d.dishUserMemo;
                            comBean.detailNo = ((!string.IsNullOrEmpty(d.thirdDetailNo)) ? d.thirdDetailNo : d.detailNo.ToString());

                            comBean.goodsUnit = d.stockZhUnit;
                            comList.Add(comBean);
                        }
                    }
                    // Unlike the first method, the package header gets no unit; detailNo, spec,
                    // practice and memo are set on each sub-item bean.
                    bean.goodsPrice = order.detailList[i].goodsPrice;
                    bean.cashierDisPrice = order.detailList[i].cashierDisPrice;
                    bean.pkgList = comList.ToArray();
                    if (bean.pkgList.Length > 0)
                    {
                        detailList.Add(bean);
                    }
                }
                else
                {
                    // Single dishes use the same two lookups and the same rule: print only when
                    // the completed count went up since the last snapshot.
                    FinishOrderKdsDetail2 d1 = GetValueFromKdsDetailData2(drawBackData2, ((!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo)) ? order.detailList[i].thirdDetailNo : order.detailList[i].detailNo.ToString()), order.detailList[i].detailNo.ToString(), "", 0);//本次划菜数据
                    FinishOrderKdsDetail2 d2 = GetValueFromKdsDetailData2(printedData2, ((!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo)) ? order.detailList[i].thirdDetailNo : order.detailList[i].detailNo.ToString()), order.detailList[i].detailNo.ToString(), "", 0);//上次已划菜数据
                    //如果 本次划菜数据 大于 已划菜数据  则本次划菜数据需要打印
                    if (d1.dishCompleteCount > d2.dishCompleteCount)
                    {
                        bean.goodsName = order.detailList[i].goodsName;
                        bean.complateCount = (d1.dishCompleteCount - d2.dishCompleteCount).ToString();
                        bean.remainingCount = (double.Parse(order.detailList[i].goodsNumber) - d1.dishCompleteCount).ToString();
                        bean.specText = order.detailList[i].specTxt;
                        bean.practiceTxt = order.detailList[i].practiceTxt;
                        bean.dishUserMemo = order.detailList[i].dishUserMemo;
                        bean.goodsUnit = order.detailList[i].stockZhUnit;
                        bean.detailNo = ((!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo)) ? order.detailList[i].thirdDetailNo : order.detailList[i].detailNo.ToString());
                        bean.dishHasPackage = order.detailList[i].dishHasPackage;
                        bean.goodsPrice = order.detailList[i].goodsPrice;
                        bean.cashierDisPrice = order.detailList[i].cashierDisPrice;
                        detailList.Add(bean);
                    }
                }
            }
            //直接赋值，以免后面没有保存，导致下次又打印
            data.detailList = detailList.ToArray();

            // res2 is advanced before the empty check, so a call with nothing new still moves the
            // snapshot forward and the same counts are not compared again.
            finishOrder.res2 = finishOrder.res1;
            //保存划菜数据
            if (needSet)
            {
                KdsCacheData.SetFinishOrderRes2(finishOrder);
            }

            // The null return comes after the snapshot is saved, so the cache is updated even when
            // nothing prints.
            if (data.detailList.Length == 0)
            {
                return null;
            }
            //数字计数化
            for (int i = 0; i < data.detailList.Length; i++)
            {
                if (data.detailList[i].pkgList != null)
                {
                    for (int j = 0; j < data.detailList[i].pkgList.Length; j++)
                    {
                        if (!string.IsNullOrEmpty(data.detailList[i].pkgList[j].complateCount))
                        {
                            data.detailList[i].pkgList[j].complateCount = float.Parse(data.detailList[i].pkgList[j].complateCount).ToString("0.###");
                        }
                        if (!string.IsNullOrEmpty(data.detailList[i].pkgList[j].remainingCount))
                        {
                            data.detailList[i].pkgList[j].remainingCount = float.Parse(data.detailList[i].pkgList[j].remainingCount).ToString("0.###");
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(data.detailList[i].complateCount))
                    {
                        data.detailList[i].complateCount = float.Parse(data.detailList[i].complateCount).ToString("0.###");
                    }
                    if (!string.IsNullOrEmpty(data.detailList[i].remainingCount))
                    {
                        data.detailList[i].remainingCount = float.Parse(data.detailList[i].remainingCount).ToString("0.###");
                    }
                }
            }
            return data;
        }
        #endregion
        /// <summary>
        /// Returns the default for a null token, a missing key, or a value whose string form is
        /// empty. Any other value is returned as its ToString text.
        /// </summary>
        private string GetValueFromJToken(JToken jToken, string key, string def = "")
        {
            if ((jToken == null) || (jToken[key] == null))
            {
                return def;
            }
            else
            {
                string v = jToken[key].ToString();
                if (string.IsNullOrEmpty(v))
                {
                    return def;
                }
                else
                {
                    return v;
                }
            }
        }
        /// <summary>
        /// Exact match on detailNo, with the first match winning. A miss returns a new entry that
        /// is not in data.KdsDetail, so the caller has to add it to the list to keep it.
        /// </summary>
        private static FinishOrderKdsDetail GetValueFromKdsDetailData(FinishOrderKdsData data, string detailNo)
        {
            if ((data == null) || (data.KdsDetail == null) || (data.KdsDetail.Count == 0))
            {
                return new FinishOrderKdsDetail();
            }
            else
            {
                for (int i = 0; i < data.KdsDetail.Count; i++)
                {
                    if (detailNo.Equals(data.KdsDetail[i].detailNo))
                    {
                        return data.KdsDetail[i];
                    }
                }
                return new FinishOrderKdsDetail();
            }
        }
        /// <summary>
        /// Convenience overload that ignores whether the returned entry was rebuilt.
        /// </summary>
        private static FinishOrderKdsDetail2 GetValueFromKdsDetailData2(FinishOrderKdsData2 data, string detailNo, string shortNo, string sendThirdDetailNo, double goodsNumber)
        {
            bool needSave = false;
            return GetValueFromKdsDetailData2(data, detailNo, shortNo, sendThirdDetailNo, goodsNumber, out needSave);
        }
        /// <summary>
        /// Match order per entry: detailNo against the entry's detailNo, then detailNo against the
        /// entry's shortNo as text, then shortNo against a positive entry shortNo; the first
        /// matching entry in the list wins. Example: detailNo "T100" with shortNo "7" matches an
        /// entry that has shortNo 7 even if its detailNo differs. needSave is true only when the
        /// entry was rebuilt from another record.
        /// </summary>
        private static FinishOrderKdsDetail2 GetValueFromKdsDetailData2(FinishOrderKdsData2 data, string detailNo, string shortNo, string sendThirdDetailNo, double goodsNumber, out bool needSave)
        {
            needSave = false;
            if ((data == null) || (data.KdsDetail2 == null) || (data.KdsDetail2.Count == 0))
            {
                // An empty snapshot can still produce counts through the cross-record fallback,
                // but only when sendThirdDetailNo is given.
                if (!string.IsNullOrEmpty(sendThirdDetailNo))
                {

                    FinishOrderKdsDetail2 transRes = GetValueFromKdsDetailData2ByTrans(sendThirdDetailNo, goodsNumber, detailNo, shortNo);
                    needSave = true;
                    return transRes;
                }
                else
                {
                    return new FinishOrderKdsDetail2();
                }
            }
            else
            {
                for (int i = 0; i < data.KdsDetail2.Count; i++)
                {
                    if (detailNo.Equals(data.KdsDetail2[i].detailNo))
                    {
                        return data.KdsDetail2[i];
                    }
                    else if (detailNo.Equals(data.KdsDetail2[i].shortNo.ToString()))
                    {
                        return data.KdsDetail2[i];
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(shortNo) && data.KdsDetail2[i].shortNo > 0)
                        {
                            if (shortNo.Equals(data.KdsDetail2[i].shortNo.ToString()))
                            {
                                return data.KdsDetail2[i];
                            }
                        }
                    }
                }
                // Nothing matched, so the entry is rebuilt from the record found by
                // sendThirdDetailNo; without that number the result is an entry with zero counts.
                if (!string.IsNullOrEmpty(sendThirdDetailNo))
                {
                    FinishOrderKdsDetail2 transRes = GetValueFromKdsDetailData2ByTrans(sendThirdDetailNo, goodsNumber, detailNo, shortNo);
                    needSave = true;
                    return transRes;
                }
                else
                {
                    return new FinishOrderKdsDetail2();
                }
            }
        }
        private static FinishOrderKdsDetail2 GetValueFromKdsDetailData2ByTrans(string sendThirdDetailNo, double goodsNumber, string detailNo, string shortNo)
        {
            // Reads res1 of another cached finish record matched by sendThirdDetailNo; without one
            // the result is an entry with zero counts.
            string drawBackData1 = KdsCacheData.GetFinishOrderRes1LikeSendThirdDetailNo(sendThirdDetailNo);
            if (string.IsNullOrEmpty(drawBackData1))
            {
                return new FinishOrderKdsDetail2();
            }
            else
            {
                // The recursive call passes an empty sendThirdDetailNo, so this fallback cannot
                // chain to a further record.
                FinishOrderKdsDetail2 d = GetValueFromKdsDetailData2(JsonConvert.DeserializeObject<FinishOrderKdsData2>(drawBackData1), sendThirdDetailNo, shortNo, "", 0);
                //对比商品数量
                double count = 0;
                // The total covers all five states of the source entry: started, pei, wait-make,
                // wait-transfer and complete.
                count += d.dishStartCount;
                count += d.dishPeiCount;
                count += d.dishWaitMakeCount;
                count += d.dishWaitTranferCount;
                count += d.dishCompleteCount;
                // When the source total equals the ordered quantity, the counts are copied
                // unchanged under the new detailNo.
                if (count == goodsNumber)
                {
                    return new FinishOrderKdsDetail2()
                    {
                        detailNo = detailNo,
                        dishStartCount = d.dishStartCount,
                        dishPeiCount = d.dishPeiCount,
                        dishWaitMakeCount = d.dishWaitMakeCount,
                        dishWaitTranferCount = d.dishWaitTranferCount,
                        dishCompleteCount = d.dishCompleteCount,
                        updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    };
                }
                else if ((count - d.dishCompleteCount) >= goodsNumber)
                {
                    //已划菜则无需补填
                    return new FinishOrderKdsDetail2();
                }
                else
                {
                    //进行补填；
                    double completeCount = goodsNumber - (count - d.dishCompleteCount);

                    // overPlus equals the source's unfinished total (count minus complete). It is
                    // placed first into wait-transfer, then wait-make, then pei, each capped by
                    // the source value; the started count is always reset to 0. The five counts of
                    // the result always add up to goodsNumber.
                    double overPlus = goodsNumber - completeCount;

                    double dishPeiCount = 0;
                    double dishWaitMakeCount = 0;
                    double dishWaitTranferCount = 0;
                    // Example: goodsNumber 5 and source counts started 1, pei 1, wait-make 1,
                    // wait-transfer 0, complete 4. Then count 7 and unfinished 3; complete becomes
                    // 2 and overPlus 3. Wait-transfer takes 0 and wait-make takes 1, leaving 2 for
                    // pei, so the result is pei 2, wait-make 1, complete 2.
                    if ((overPlus > 0) && (d.dishWaitTranferCount > 0))
                    {
                        if (overPlus <= d.dishWaitTranferCount)
                        {
                            dishWaitTranferCount = overPlus;
                            overPlus = 0;
                        }
                        else
                        {
                            dishWaitTranferCount = d.dishWaitTranferCount;
                            overPlus -= d.dishWaitTranferCount;
                        }
                    }
                    if ((overPlus > 0) && (d.dishWaitMakeCount > 0))
                    {
                        if (overPlus <= d.dishWaitMakeCount)
                        {
                            dishWaitMakeCount = overPlus;
                            overPlus = 0;
                        }
                        else
                        {
                            dishWaitMakeCount = d.dishWaitMakeCount;
                            overPlus -= d.dishWaitMakeCount;
                        }
                    }
                    // Whatever is left after the two capped steps goes to pei, including units
                    // that were counted as started in the source.
                    if (overPlus > 0)
                    {
                        dishPeiCount = overPlus;
                    }
                    return new FinishOrderKdsDetail2()
                    {
                        detailNo = detailNo,
                        dishStartCount = 0,
                        dishPeiCount = dishPeiCount,
                        dishWaitMakeCount = dishWaitMakeCount,
                        dishWaitTranferCount = dishWaitTranferCount,
                        dishCompleteCount = completeCount,
                        updateTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    };
                }
            }
        }
        /// <summary>
        /// 划分订单号(菜品补全)
        /// </summary>
        /// <param name="order"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        private string GetThirdDetailDefNo(KDSOrder order,int idx)
        {
            if (order == null)
            {
                return "";
            }
            // Example: thirdOrderNo "W88" with idx 5 gives "W88005". The order number falls back
            // to the local number, and an index of four or more digits is kept whole, e.g. 1234
            // gives "W881234".
            return (!string.IsNullOrEmpty(order.thirdOrderNo) ? order.thirdOrderNo: order.orderNo.ToString()) + idx.ToString().PadLeft(3, '0');
        }
        /// <summary>
        /// Computes arg1 * arg2 + arg3, rounds to two decimals, then removes trailing zeros and a
        /// bare point. Example: "1.5","3" gives "4.50" then "4.5"; "2","3","1" gives "7.00" then
        /// "7". An empty arg3 counts as 0, and a non-numeric arg1 or arg2 throws.
        /// </summary>
        private string Multiply(string arg1, string arg2, string arg3 = "")
        {
            float aa1 = float.Parse(arg1);
            float aa2 = float.Parse(arg2);
            float aa3 = float.Parse(string.IsNullOrEmpty(arg3) ? "0" : arg3);
            string val = (aa1 * aa2 + aa3).ToString("F2");
            if (val.EndsWith(".00"))
            {
                return val.Substring(0, val.Length - 3);
            }
            else if (val.IndexOf('.') > 0)
            {
                while (val.EndsWith("0"))
                {
                    val = val.Substring(0, val.Length - 1);
                }
                if (val.EndsWith("."))
                {
                    val = val.Substring(0, val.Length - 1);
                }
            }
            return val;
        }
        /// <summary>
        /// Example: "1234" gives "12.34". A non-numeric input throws, since float.Parse is not
        /// guarded.
        /// </summary>
        private static string FenToYuan(string fen)
        {
            float v = float.Parse(fen);
            return (v / 100).ToString("0.00");
        }
        /// <summary>
        /// int.TryParse sets v to 0 when it fails, so the explicit return of def is what keeps the
        /// default.
        /// </summary>
        private static int ParseIntDef(string s, int def)
        {
            int v = def;
            if (!int.TryParse(s, out v))
            {
                return def;
            }
            return v;
        }

        /// <summary>
        /// The value is fixed to two decimals and the point removed, e.g. "12.3" becomes "12.30"
        /// and then 1230, and "-1.5" becomes -150. Any conversion failure, including a result
        /// outside the int range, returns "0".
        /// </summary>
        private static string YuanToFen(string arg1)
        {
            try
            {
                decimal arg10 = Convert.ToDecimal(arg1);
                int ret = Convert.ToInt32(arg10.ToString("F2").Replace(".", ""));
                return ret.ToString();
            }
            catch
            {
                return "0";
            }
        }
        /// <summary>
        /// Rounds to a whole number string, e.g. "12.6" gives "13"; a failed conversion returns
        /// "0".
        /// </summary>
        private static string Fen(string arg1)
        {
            try
            {
                decimal arg10 = Convert.ToDecimal(arg1);
                return arg10.ToString("F0");
            }
            catch
            {
                return "0";
            }
        }
        /// <summary>
        /// Returns an empty string when no online entry has this serial; the first match is used.
        /// </summary>
        private string GetIpAddressBySN(string appSn)
        {
            KdsOnLine kds = kdsList.Find(o => { return o.kdsSn == appSn; });
            if (kds == null)
            {
                return "";
            }
            return kds.ip;
        }
        /// <summary>
        /// 缓存KDS在线信息(除了待启用的kds)
        /// </summary>
        /// <param name="kdsSn"></param>
        /// <param name="ip"></param>
        public void SaveKdsOnLineList(string kdsSn, string ip)
        {
            if (kdsList.Where(e => { return e.kdsSn == kdsSn; }).Count() == 0)
            {
                string kdsPrintJson = CommCacheData.getItem("kdsPrintCfg");
                if (!string.IsNullOrEmpty(kdsPrintJson))
                {
                    List<KdsDevice> kds = JsonConvert.DeserializeObject<List<KdsDevice>>(kdsPrintJson);
                    kdsList = new List<KdsOnLine>();
                    foreach (KdsDevice item in kds)
                    {
                        kdsList.Add(new KdsOnLine() { kdsSn = item.tmSerialNo });
                    }
                }
            }

            // Every entry with this serial is updated, not only the first one.
            bool isFind = false;
            for (int i = 0; i < kdsList.Count; i++)
            {
                if (kdsList[i].kdsSn == kdsSn)
                {
                    isFind = true;
                    kdsList[i].updateTm = DateTime.Now;
                    kdsList[i].ip = ip;
                }
            }
            if (!isFind)
            {
                kdsList.Add(new KdsOnLine() { kdsSn = kdsSn, ip = ip, updateTm = DateTime.Now });
            }
        }
    }
}
