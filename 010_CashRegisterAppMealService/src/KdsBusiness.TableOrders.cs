/*
 * Turns a table's order lines into a KDSOrder for the kitchen display. GetKDSOrderByTorderList
 * fills the order-level fields and filters the lines by goods name, third-party order and pay or
 * print state. It then maps each line, and each selected package sub-item, into KDSOrderDetail
 * entries. Progress counts come from cached KDS finish data, which GetFinishOrderKdsData2ByOrderNo
 * reads once per order; names, stalls and spec data come from KdsCacheData goods info. The spec
 * helpers group chosen specs into normal, add-on and method categories with repeat counts, as
 * display text or as KDSSpecItem entries.
 */
using CashRegisterAppMealService;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.MealClusterService.Components.TransData;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace CashRegisterAppMealService
{
    public partial class KdsBusiness
    {
        /// <summary>
        /// kdsArr filters package sub-items: when it is empty, every sub-item is kept; otherwise a
        /// sub-item is kept if its id is listed or it is not yet finished. Top-level lines are not
        /// filtered by kdsArr.
        /// </summary>
        private KDSOrder GetKDSOrderByTorderList(TableDetailModel table,string[] kdsArr)
        {
            //支持自动备餐菜品单
            //餐盒费菜品不推送
            bool isBarModelTable = false;

            // Bar-model tables forward only paid lines (see the detailPayState filter below). A
            // mealCode of "0000" later switches this back off.
            if (table.barModel)
            {
                isBarModelTable = true;
            }
            KDSOrder order = new KDSOrder();
            // The KDS creation time is chosen in order: the table's openTmEx, then the first order
            // line's dishCrtTm, then the current time. The same value is reused below for pay,
            // finish and update times.
            string tmpCrtTm = table.statusInfo.openTmEx;
            if(table.orderlist!=null && table.orderlist.Length > 0)
            {
                tmpCrtTm = table.orderlist[0].dishCrtTm;
            }            
            if (string.IsNullOrEmpty(tmpCrtTm))
            {
                tmpCrtTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            //餐台开台时间 用作KDS订单的创建时间
            order.crtTm = tmpCrtTm;
            order.thirdOrderNo = table.thirdOrderNo;
            // An empty orderNo becomes 0. A non-numeric orderNo makes Convert.ToInt64 throw, so
            // the whole conversion fails.
            order.orderNo = string.IsNullOrEmpty(table.orderNo) ? 0 : Convert.ToInt64(table.orderNo);
            order.channelType = "01";
            order.tmEvmemexId = "0";
            order.tableTermName = table.tableNm;
            //KDS渠道id
            order.tableEvmemexId = table.tableId;
            order.termName = "";
            order.orderAmt = table.statusInfo.orderAmt;
            order.orderType = "03";
            order.payAmt = 0;
            order.guestsCount = Convert.ToInt32(table.statusInfo.guestsCount);
            order.userMemo = table.orderlstRemark;
            order.mealCode = string.IsNullOrEmpty(table.mealCode) ? "" : table.mealCode;
            // mealCode "0000" disables bar-model filtering. Together with the condition before the
            // print-state filter, this means a "0000" table sends every line that passes the first
            // name and third-party-order filter.
            if (order.mealCode == "0000")
            {
                isBarModelTable = false;
            }
            order.mealTm = order.crtTm;
            order.payTm = tmpCrtTm;
            order.finshTm = tmpCrtTm;
            order.recUpdTm = tmpCrtTm;
            order.orderState = "88";
            order.isMealOrder = "1";
            order.detailList = new List<KDSOrderDetail>();
            // Drops lines whose goodsName or specGoodsName is in UnKdsGoodsName. It also drops
            // lines tagged with a different thirdOrderNo than the table's; lines with no
            // thirdOrderNo are kept. A null orderlist is treated as empty.
            List<TableOrder> torderList = (table.orderlist ?? new TableOrder[0]).Where(e => !UnKdsGoodsName.Contains(e.goodsName) && !UnKdsGoodsName.Contains(e.specGoodsName)&&(string.IsNullOrEmpty(e.thirdOrderNo) || e.thirdOrderNo==table.thirdOrderNo)).ToList();
            // For bar-model tables, only lines with detailPayState "1" survive.
            if (isBarModelTable)
            {
                torderList = torderList.Where(e => "1".Equals(e.detailPayState)).ToList();
            }
            //没有点餐顺序时，应该让KDS立即接单
            if (!isBarModelTable && order.mealCode != "0000")
            {
                torderList = torderList.Where(e => "1".Equals(e._printState)).ToList();
            }           
            //获取制作状态，烹饪出来的值 为了解决重启后还原制作状态
            FinishOrderKdsData2 cooketingFinishOrder = GetFinishOrderKdsData2ByOrderNo(order.orderNo, order.thirdOrderNo);
            // isSend accumulates across all lines and sub-items. detailIsSended is overwritten by
            // every GetValueFromKdsDetailData2 call, so it only reflects the most recent lookup.
            bool isSend = false;
            bool detailIsSended = false;
            foreach (TableOrder tmp in torderList)
            {
                // Lines whose detailType is in UnKdsDetailType are skipped before any detail is
                // built.
                if (UnKdsDetailType.Contains(tmp.detailType))
                {
                    continue;
                }
                KDSOrderDetail kdsOrderDetail = new KDSOrderDetail();
                kdsOrderDetail.addDishChannel = "01";
                // An empty detailNo becomes 0; a non-numeric detailNo makes long.Parse throw.
                kdsOrderDetail.detailNo = string.IsNullOrEmpty(tmp.detailNo) ? 0 : long.Parse(tmp.detailNo);
                kdsOrderDetail.goodsId = Convert.ToInt64(tmp.goodsId);
                kdsOrderDetail.goodsNumber = tmp.goodsNumber;
                kdsOrderDetail.dishCancelReason = "";
                kdsOrderDetail.dishCashierMemo = string.IsNullOrEmpty(tmp._remarks) ? "" : tmp._remarks;
                kdsOrderDetail.dishUserMemo = string.IsNullOrEmpty(tmp._remarks) ? "" : tmp._remarks;

                //取出的菜名如果是套餐商品 对菜名进行处理
                kdsOrderDetail.goodsName = tmp.specGoodsName;
                // For package goods, the name is cut at the first " (". For example, "Set A
                // (Beef)" becomes "Set A". A name that starts with " (" is left whole, because
                // IndexOf returns 0, which is not greater than 0.
                if (tmp.isPackageGoods == "1" && kdsOrderDetail.goodsName.IndexOf(" (") > 0)
                {
                    kdsOrderDetail.goodsName = kdsOrderDetail.goodsName.Substring(0, kdsOrderDetail.goodsName.IndexOf(" ("));
                }

                kdsOrderDetail.detailPayDate = string.IsNullOrEmpty(tmp.detailPayDate) ? "" : tmp.detailPayDate;
                // The line memo is forwarded only when detailPayDate is "05"; otherwise it is
                // blank.
                kdsOrderDetail.detailMemo = (kdsOrderDetail.detailPayDate == "05" && !string.IsNullOrEmpty(tmp.detailMemo)) ? tmp.detailMemo : "";
                kdsOrderDetail.goodsUnit = tmp.goodsUnit;
                kdsOrderDetail.stockZhUnit = tmp.stockZhUnit;
                kdsOrderDetail.dishCrtTm = tmp.dishCrtTm;
                if (string.IsNullOrEmpty(kdsOrderDetail.dishCrtTm))
                {
                    kdsOrderDetail.dishCrtTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }
                kdsOrderDetail.dishHasHurried = "0";
                kdsOrderDetail.alreadyMakedCount = string.IsNullOrEmpty(tmp.completeCount) ? 0 : Convert.ToDouble(tmp.completeCount);

                //无等可以推荐菜在KDS标记为VIP 
                if (table.mealCode == "0000")
                {
                    kdsOrderDetail.dishHasHurried = "3";
                }
                //餐台与桌台情况下 不修改叫等状态
                if (tmp._goodswait)
                {
                    kdsOrderDetail.dishHasHurried = "2";
                }
                if (tmp._wakeup)
                {
                    kdsOrderDetail.dishHasHurried = "4";
                }
                kdsOrderDetail.detailCallTm = tmp.detailCallTm;
                //加急优先级最高
                if (tmp._goodsurge > 0)
                {
                    kdsOrderDetail.dishHasHurried = "1";
                }
                kdsOrderDetail.dishHasFinish = tmp._goodsok ? "1" : "0";
                // Without a finish time, the dish's creation time is used; later, cached KDS
                // progress may replace it with updateTm.
                kdsOrderDetail.dishFinishTm = string.IsNullOrEmpty(tmp.dishFinishTm) ? kdsOrderDetail.dishCrtTm : tmp.dishFinishTm;
                kdsOrderDetail.dishState = string.IsNullOrEmpty(tmp.dishState) ? "1" : tmp.dishState;

                // A dishState of "0" copies the line remarks into the cancel reason; other states
                // leave it blank.
                if (kdsOrderDetail.dishState == "0")
                {
                    kdsOrderDetail.dishCancelReason = string.IsNullOrEmpty(tmp._remarks) ? "" : tmp._remarks;
                }
                // dishUpdTm uses the finish time when present, otherwise the current time.
                kdsOrderDetail.dishUpdTm = tmp.dishFinishTm;
                if (string.IsNullOrEmpty(kdsOrderDetail.dishUpdTm))
                {
                    kdsOrderDetail.dishUpdTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }
                kdsOrderDetail.isPackageGoods = tmp.isPackageGoods;
                kdsOrderDetail.isWeighGoods = tmp.isWeighGoods ? "1" : "0";
                kdsOrderDetail.thirdDetailNo = tmp.thirdDetailNo;
                kdsOrderDetail.packageDetailList = new List<KDSOrderDetail>();

                kdsOrderDetail.specList = new List<string>();
                if (tmp.goodsPracticeList != null)
                {
                    kdsOrderDetail.goodsPracticeList = tmp.goodsPracticeList.ToList();
                }
                if (tmp.specList != null)
                {
                    foreach (SpecInfo specDetailDesc in tmp.specList)
                    {
                        kdsOrderDetail.specList.Add(specDetailDesc.specDetailDesc);
                    }
                }

                // Package lines are expanded into packageDetailList entries, one for each sub-item
                // that passes the kdsArr/finished test.
                if (tmp._pkgdeltaillst != null)
                {
                    for (int ii = 0; ii < tmp._pkgdeltaillst.Length; ii++)
                    {
                        PkgOptionGoods pckOption =  tmp._pkgdeltaillst[ii];
                        // Sub-item kept when no filter list is given, when its id is in kdsArr, or
                        // when it is not finished.
                        if (kdsArr.Length == 0 || kdsArr.Contains(pckOption.id) || !pckOption._goodsok)
                        {
                            KDSOrderDetail packageDetail = new KDSOrderDetail();
                            packageDetail.addDishChannel = "01";
                            packageDetail.detailNo = (string.IsNullOrEmpty(pckOption.detailNo) ? 0 : long.Parse(pckOption.detailNo));
                            packageDetail.goodsId = Convert.ToInt64(pckOption.id);
                            packageDetail.goodsNumber = pckOption.goodsNumber;
                            // The per-copy quantity is multiplied by pkgGoodsCopies and formatted
                            // with three decimals. Example: goodsNumber "1" and copies "2" give
                            // "2.000".
                            if (pckOption.pkgGoodsCopies != null)
                            {
                                packageDetail.goodsNumber = string.Format("{0:N3}", Convert.ToDecimal((Convert.ToDouble(pckOption.goodsNumber) * Convert.ToDouble(pckOption.pkgGoodsCopies)).ToString()));
                            }
                            // The sub-item quantity is then scaled by the parent line's quantity.
                            // Example: "2.000" times parent "3" gives "6".
                            packageDetail.goodsNumber = (Convert.ToDouble(tmp.goodsNumber) * Convert.ToDouble(packageDetail.goodsNumber)).ToString();
                            packageDetail.dishCancelReason = "";
                            packageDetail.dishCashierMemo = string.IsNullOrEmpty(pckOption._remarks) ? "" : pckOption._remarks;
                            packageDetail.dishUserMemo = string.IsNullOrEmpty(pckOption._remarks) ? "" : pckOption._remarks;
                            packageDetail.goodsName = pckOption.name;
                            packageDetail.goodsUnit = pckOption.goodsUnit;
                            packageDetail.stockZhUnit = pckOption.stockZhUnit;
                            packageDetail.dishCrtTm = pckOption.dishCrtTm;
                            if (string.IsNullOrEmpty(packageDetail.dishCrtTm))
                            {
                                packageDetail.dishCrtTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            packageDetail.dishHasHurried = "0";
                            packageDetail.alreadyMakedCount = string.IsNullOrEmpty(pckOption.completeCount) ? 0 : Convert.ToDouble(pckOption.completeCount);
                            //无等可以推荐菜在KDS标记为VIP 
                            if (table.mealCode == "0000")
                            {
                                packageDetail.dishHasHurried = "3";
                            }
                            //餐台与桌台情况下 不修改叫等状态
                            if (pckOption._goodswait)
                            {
                                packageDetail.dishHasHurried = "2";
                            }
                            // Unlike the top-level line, _wakeup is tested after _goodsurge here,
                            // so a woken sub-item shows "4" even when urged.
                            if (pckOption._goodsurge > 0)
                            {
                                packageDetail.dishHasHurried = "1";
                            }
                            if (pckOption._wakeup)
                            {
                                packageDetail.dishHasHurried = "4";
                            }

                            packageDetail.detailCallTm = pckOption.detailCallTm;

                            packageDetail.dishHasFinish = pckOption._goodsok ? "1" : "0";
                            // A sub-item without its own finish time inherits the parent detail's
                            // finish time.
                            packageDetail.dishFinishTm = !string.IsNullOrEmpty(pckOption.dishFinishTm) ? pckOption.dishFinishTm : kdsOrderDetail.dishFinishTm;
                            packageDetail.dishState = string.IsNullOrEmpty(pckOption.dishState) ? "1" : pckOption.dishState;

                            if (packageDetail.dishState == "0")
                            {
                                kdsOrderDetail.dishCancelReason = string.IsNullOrEmpty(pckOption._remarks) ? "" : pckOption._remarks;
                            }
                            packageDetail.dishUpdTm = pckOption.dishFinishTm;
                            if (string.IsNullOrEmpty(packageDetail.dishUpdTm))
                            {
                                packageDetail.dishUpdTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            packageDetail.isPackageGoods = "0";
                            packageDetail.isWeighGoods = "0";
                            packageDetail.thirdDetailNo = pckOption.thirdDetailNo;
                            packageDetail.detailPayDate = "";
                            packageDetail.detailMemo = "";

                            // printSerialNo is set only when the sub-item carries a tmSerialNo;
                            // otherwise it is left at its default.
                            if (!string.IsNullOrEmpty(pckOption.tmSerialNo))
                            {
                                packageDetail.printSerialNo = pckOption.tmSerialNo;
                            }
                            //从KDS订单获取 菜品的进度条数据 如果找不到 直接用总菜量填充 排除初始化和厨管屏获取不到KDS订单的问题
                            FinishOrderKdsDetail2 dishStatusInfo = GetValueFromKdsDetailData2(cooketingFinishOrder, !string.IsNullOrEmpty(packageDetail.thirdDetailNo) ? packageDetail.thirdDetailNo : packageDetail.detailNo.ToString(),pckOption.sendThirdDetailNo, double.Parse(packageDetail.goodsNumber), out detailIsSended);
                            packageDetail.dishStartCount = dishStatusInfo.dishStartCount > 0 ?  dishStatusInfo.dishStartCount : double.Parse(packageDetail.goodsNumber);
                            packageDetail.dishPeiCount = dishStatusInfo.dishPeiCount;
                            packageDetail.dishWaitMakeCount = dishStatusInfo.dishWaitMakeCount;
                            packageDetail.dishWaitTranferCount = dishStatusInfo.dishWaitTranferCount;
                            packageDetail.dishCompleteCount = dishStatusInfo.dishCompleteCount;

                            if (!string.IsNullOrEmpty(dishStatusInfo.updateTm))
                            {
                                packageDetail.dishFinishTm = dishStatusInfo.updateTm;
                            }
                            if (detailIsSended)
                            {
                                isSend = true;
                            }

                            // KdsCacheData goods info overrides the display name only when it has
                            // a non-empty name. Stalls, pinyin text ("short_full") and unit always
                            // come from it.
                            KdsGoodsInfo kdsGoodsInfo = KdsCacheData.GetKdsGoodsInfoById(packageDetail.goodsId);
                            if (!string.IsNullOrEmpty(kdsGoodsInfo.goodsName))
                            {
                                packageDetail.goodsName = kdsGoodsInfo.goodsName;
                            }
                            packageDetail.stallsList = kdsGoodsInfo.stallsList;
                            packageDetail.pinyinTxt = kdsGoodsInfo.goodsNameEn + "_" + kdsGoodsInfo.goodsNameFullEn;

                            packageDetail.practiceTxt = "";
                            if (packageDetail.goodsPracticeList != null && packageDetail.goodsPracticeList.Count > 0)
                            {
                                List<string> tmpSpecTxt = new List<string>();
                                for (int mm = 0; mm < packageDetail.goodsPracticeList.Count; mm++)
                                {
                                    tmpSpecTxt.Add(packageDetail.goodsPracticeList[mm].practiceTxt);
                                }
                                packageDetail.practiceTxt = string.Join(",", tmpSpecTxt);
                            }
                            // Sub-items are paired with pkgOptionGoodsList by the same index ii.
                            // When that list is missing or shorter, specTxt is empty and no
                            // package spec list is built. The text call may fill empty spec fields
                            // in place before BuildKdsPkgSpecList reads the same array.
                            packageDetail.specTxt = (tmp.pkgOptionGoodsList != null && ii < tmp.pkgOptionGoodsList.Length) ? GetTableSpecTxtByList(tmp.pkgOptionGoodsList[ii].optionSpecList, kdsGoodsInfo.specList) : "";
                            //赋值规格计量单位名称
                            packageDetail.stockZhUnit = kdsGoodsInfo.stockZhUnit;
                            //填充制作配件区分规格数据
                            if (tmp.pkgOptionGoodsList != null && ii < tmp.pkgOptionGoodsList.Length)
                            {
                                packageDetail.kdsPkgSpecList = BuildKdsPkgSpecList(tmp.pkgOptionGoodsList[ii].optionSpecList, kdsGoodsInfo.specList);
                            }
                            //赋值关联商品ID
                            packageDetail.relateGoodsId = kdsGoodsInfo != null ? kdsGoodsInfo.relateGoodsId : 0;
                            kdsOrderDetail.packageDetailList.Add(packageDetail);
                        }
                    }
                    // A package with no sub-item left after filtering is not sent at all; continue
                    // skips adding the parent detail.
                    if (kdsOrderDetail.packageDetailList.Count == 0)
                    {
                        continue;
                    }
                }

                //从KDS订单获取 菜品的进度条数据 如果找不到 直接用总菜量填充 排除初始化和厨管屏获取不到KDS订单的问题
                FinishOrderKdsDetail2 dishStatusInfoByOrder = GetValueFromKdsDetailData2(cooketingFinishOrder, !string.IsNullOrEmpty(kdsOrderDetail.thirdDetailNo) ? kdsOrderDetail.thirdDetailNo : kdsOrderDetail.detailNo.ToString(), tmp.isPackageGoods == "1" ? "" : tmp.sendThirdDetailNo, double.Parse(tmp.goodsNumber), out detailIsSended);
                kdsOrderDetail.dishStartCount = dishStatusInfoByOrder.dishStartCount >0 ? dishStatusInfoByOrder.dishStartCount : double.Parse(kdsOrderDetail.goodsNumber);
                kdsOrderDetail.dishPeiCount = dishStatusInfoByOrder.dishPeiCount;
                kdsOrderDetail.dishWaitMakeCount = dishStatusInfoByOrder.dishWaitMakeCount;
                kdsOrderDetail.dishWaitTranferCount = dishStatusInfoByOrder.dishWaitTranferCount;
                kdsOrderDetail.dishCompleteCount = dishStatusInfoByOrder.dishCompleteCount;

                if (!string.IsNullOrEmpty(dishStatusInfoByOrder.updateTm))
                {
                    kdsOrderDetail.dishFinishTm = dishStatusInfoByOrder.updateTm;
                }
                if (detailIsSended)
                {
                    isSend = true;
                }

                // Same goods-info overrides as for sub-items, keyed by the line's goodsId.
                KdsGoodsInfo goodsInfo = KdsCacheData.GetKdsGoodsInfoById(kdsOrderDetail.goodsId);
                if (!string.IsNullOrEmpty(goodsInfo.goodsName))
                {
                    kdsOrderDetail.goodsName = goodsInfo.goodsName;
                }
                kdsOrderDetail.stallsList = goodsInfo.stallsList;
                kdsOrderDetail.pinyinTxt = goodsInfo.goodsNameEn + "_" + goodsInfo.goodsNameFullEn;
                //填充关联商品ID
                kdsOrderDetail.relateGoodsId = goodsInfo != null ? goodsInfo.relateGoodsId : 0;

                kdsOrderDetail.practiceTxt = "";
                if (kdsOrderDetail.goodsPracticeList!=null && kdsOrderDetail.goodsPracticeList.Count > 0)
                {                    
                    List<string> tmpPracticeTxt = new List<string>();
                    for (int m = 0; m < kdsOrderDetail.goodsPracticeList.Count; m++)
                    {
                        tmpPracticeTxt.Add(kdsOrderDetail.goodsPracticeList[m].practiceTxt);
                    }
                    kdsOrderDetail.practiceTxt = string.Join(",", tmpPracticeTxt);
                }
                // Text form of the line's specs, grouped by category with repeat counts, for
                // example "属性:大x2;加料:加蛋".
                kdsOrderDetail.specTxt = GetTableSpecTxtByList(tmp.specList);

                //填充所有规格的KDS格式列表（含关联商品匹配）
                kdsOrderDetail.kdsSpecList = BuildKdsSpecList(tmp.specList, goodsInfo.specList);
                order.detailList.Add(kdsOrderDetail);
            }
            // The "0000" marker is used only inside this method. It is cleared so the KDS order
            // carries an empty meal code.
            if (order.mealCode == "0000")
            {
                order.mealCode = "";
            }
            // Set when any lookup for a line or sub-item reported it as already sent.
            if (isSend)
            {
                order._orderSendFlag = true;
            }
            return order;
        }
        /// <summary>
        /// 从KDS订单数据中获取订单数据信息
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        private FinishOrderKdsData2 GetFinishOrderKdsData2ByOrderNo(long orderNo,string thirdOrderNo)
        {
            // The cached KDS order's res1 holds the serialized progress data. A missing order or
            // an empty res1 yields an empty record, keyed by orderNo when positive, otherwise by
            // thirdOrderNo.
            FinishOrder kdsOrder = KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo(orderNo.ToString(),thirdOrderNo);
            if (kdsOrder == null || string.IsNullOrEmpty(kdsOrder.res1))
            {
                return new FinishOrderKdsData2() { orderNo = (orderNo > 0 ? orderNo.ToString() : thirdOrderNo), KdsDetail2 = new List<FinishOrderKdsDetail2>() };
            }
            else
            {
                return JsonConvert.DeserializeObject<FinishOrderKdsData2>(kdsOrder.res1);
            }
        }
        /// <summary>
        /// 根据规格列表生成规格描述
        /// </summary>
        /// <param name="specList"></param>
        /// <returns></returns>
        private string GetTableSpecTxtByList(SpecInfo[] specList)
        {
            // Specs are counted per description in three buckets. A markupType of "02" (method) is
            // checked before a specType of "02" (add-on), so a spec marked both counts as a
            // method. Specs with an empty description are ignored.
            if(specList==null || specList.Length == 0)
            {
                return "";
            }
            Dictionary<string, int> normalSpecTxtInfo = new Dictionary<string, int>();
            Dictionary<string, int> addOnSpecTxtInfo = new Dictionary<string, int>();
            Dictionary<string, int> makeMethodTxtInfo = new Dictionary<string, int>();
            foreach (SpecInfo specGoods in specList)
            {
                string specDetailDesc = specGoods.specDetailDesc;
                if (!string.IsNullOrEmpty(specDetailDesc))
                {
                    //做法
                    if (specGoods.markupType == "02")
                    {
                        if (!makeMethodTxtInfo.ContainsKey(specDetailDesc))
                        {
                            makeMethodTxtInfo.Add(specDetailDesc, 0);
                        }
                        makeMethodTxtInfo[specDetailDesc]++;
                    }
                    //加料
                    else if (specGoods.specType == "02")
                    {
                        if (!addOnSpecTxtInfo.ContainsKey(specDetailDesc))
                        {
                            addOnSpecTxtInfo.Add(specDetailDesc, 0);
                        }
                        addOnSpecTxtInfo[specDetailDesc]++;
                    }
                    //普通规格
                    else
                    {
                        if (!normalSpecTxtInfo.ContainsKey(specDetailDesc))
                        {
                            normalSpecTxtInfo.Add(specDetailDesc, 0);
                        }
                        normalSpecTxtInfo[specDetailDesc]++;
                    }
                }                                                       
            }
            // The output lists categories in the fixed order normal, add-on, method, separated by
            // ";", and omits empty categories. A count suffix appears only above 1. Example: [大,
            // 大, 辣 (markup 02), 加蛋 (spec 02)] gives "属性:大x2;加料:加蛋;做法:辣". All-empty descriptions
            // give "".
            List<string> returnTxt = new List<string>();
            //普通规格菜品
            List<string> normalKeys = normalSpecTxtInfo.Keys.ToList();
            if (normalKeys.Count > 0)
            {               
                List<string> tmpTxt = new List<string>();
                foreach (string key in normalKeys)
                {
                    tmpTxt.Add(key + (normalSpecTxtInfo[key] > 1 ? "x" + normalSpecTxtInfo[key] : ""));
                }
                returnTxt.Add("属性:" + string.Join(",", tmpTxt));
            }
            //加料菜品
            List<string> addOns = addOnSpecTxtInfo.Keys.ToList();
            if (addOns.Count > 0)
            {               
                List<string> tmpTxt = new List<string>();
                foreach (string key in addOns)
                {
                    tmpTxt.Add(key + (addOnSpecTxtInfo[key] > 1 ? "x" + addOnSpecTxtInfo[key] : ""));
                }
                returnTxt.Add("加料:" + string.Join(",", tmpTxt));
            }
            //做法菜品
            List<string> makeMethods = makeMethodTxtInfo.Keys.ToList();
            if (makeMethods.Count > 0)
            {                
                List<string> tmpTxt = new List<string>();
                foreach (string key in makeMethods)
                {
                    tmpTxt.Add(key + (makeMethodTxtInfo[key] > 1 ? "x" + makeMethodTxtInfo[key] : ""));
                }
                returnTxt.Add("做法:" + string.Join(",", tmpTxt));
            }
            return string.Join(";", returnTxt);
        }
        /// <summary>
        /// 根据规格列表生成规格描述
        /// </summary>
        /// <param name="specList"></param>
        /// <returns></returns>
        private string GetTableSpecTxtByList(OptionSpec[] specList, GoodsSpecInfo[] goodsSpecList)
        {
            // An empty or null option list yields "" before any lookup against the goods spec
            // catalogue.
            if (specList == null || specList.Length == 0)
            {
                return "";
            }
            // Runs only when the first option has no description; it then fills every option from
            // the catalogue. An option is matched by specName, then by detailName against
            // detailDesc. Its ids, description, specType and markupType are written back into the
            // caller's array elements.
            if (string.IsNullOrEmpty(specList[0].specDetailDesc) && goodsSpecList != null && goodsSpecList.Length > 0)
            {
                for (int m = 0; m < specList.Length; m++)
                {
                    foreach (GoodsSpecInfo goodsSpecInfo in goodsSpecList)
                    {
                        if (specList[m].specName == goodsSpecInfo.specName)
                        {
                            foreach (GoodsSpecDetail goodsSpecDetailInfo in goodsSpecInfo.goodsSpecList)
                            {
                                if (specList[m].detailName == goodsSpecDetailInfo.detailDesc)
                                {
                                    specList[m].specId = goodsSpecInfo.specId;
                                    specList[m].specDetailId = goodsSpecDetailInfo.specDetailId;
                                    specList[m].specDetailDesc = goodsSpecDetailInfo.detailDesc;
                                    specList[m].specType = goodsSpecInfo.specType;
                                    specList[m].markupType = goodsSpecInfo.markupType;
                                    break;
                                }
                            }
                            // Stops at the first spec group whose name matches, even if none of
                            // its details matched, so the option stays without a description and
                            // is ignored below.
                            break;
                        }
                    }
                }

            }
            // From here on, counting and formatting follow the same rules as the SpecInfo
            // overload: method before add-on before normal, with an "x" count suffix only above 1.
            Dictionary<string, int> normalSpecTxtInfo = new Dictionary<string, int>();
            Dictionary<string, int> addOnSpecTxtInfo = new Dictionary<string, int>();
            Dictionary<string, int> makeMethodTxtInfo = new Dictionary<string, int>();
            foreach (OptionSpec specGoods in specList)
            {
                string specDetailDesc = specGoods.specDetailDesc;
                if (!string.IsNullOrEmpty(specDetailDesc))
                {
                    //做法
                    if (specGoods.markupType == "02")
                    {
                        if (!makeMethodTxtInfo.ContainsKey(specDetailDesc))
                        {
                            makeMethodTxtInfo.Add(specDetailDesc, 0);
                        }
                        makeMethodTxtInfo[specDetailDesc]++;                        
                    }
                    //加料
                    else if (specGoods.specType == "02")
                    {
                        if (!addOnSpecTxtInfo.ContainsKey(specDetailDesc))
                        {
                            addOnSpecTxtInfo.Add(specDetailDesc, 0);
                        }
                        addOnSpecTxtInfo[specDetailDesc]++;                         
                    }
                    //普通规格
                    else
                    {
                        if (!normalSpecTxtInfo.ContainsKey(specDetailDesc))
                        {
                            normalSpecTxtInfo.Add(specDetailDesc, 0);
                        }
                        normalSpecTxtInfo[specDetailDesc]++;                        
                    }
                }              
            }
            List<string> returnTxt = new List<string>();
            //普通规格菜品
            List<string> normalKeys = normalSpecTxtInfo.Keys.ToList();
            if (normalKeys.Count > 0)
            {               
                List<string> tmpTxt = new List<string>();
                foreach (string key in normalKeys)
                {
                    tmpTxt.Add(key + (normalSpecTxtInfo[key] > 1 ? "x" + normalSpecTxtInfo[key] : ""));
                }
                returnTxt.Add("属性:" + string.Join(",", tmpTxt));
            }
            //加料菜品
            List<string> addOns = addOnSpecTxtInfo.Keys.ToList();
            if (addOns.Count > 0)
            {               
                List<string> tmpTxt = new List<string>();
                foreach (string key in addOns)
                {
                    tmpTxt.Add(key + (addOnSpecTxtInfo[key] > 1 ? "x" + addOnSpecTxtInfo[key] : ""));
                }
                returnTxt.Add("加料:" + string.Join(",", tmpTxt));
            }
            //做法菜品
            List<string> makeMethods = makeMethodTxtInfo.Keys.ToList();
            if (makeMethods.Count > 0)
            {                
                List<string> tmpTxt = new List<string>();
                foreach (string key in makeMethods)
                {
                    tmpTxt.Add(key + (makeMethodTxtInfo[key] > 1 ? "x" + makeMethodTxtInfo[key] : ""));
                }
                returnTxt.Add("做法:" + string.Join(",", tmpTxt));
            }
            return string.Join(";", returnTxt);
        }
        /// <summary>
        /// 构建KDS菜品规格查询列表
        /// </summary>
        /// <param name="specList">菜品实际选择的规格列表</param>
        /// <param name="goodsSpecList">商品的规格匹配信息列表</param>
        /// <returns>KDS规格项列表</returns>
        private List<KDSSpecItem> BuildKdsSpecList(SpecInfo[] specList, CashRegisterApp.Common.TransData.KDS.GoodsSpecInfo[] goodsSpecList)
        {
            // Always returns a list, never null; it is empty for null or empty input.
            List<KDSSpecItem> kdsList = new List<KDSSpecItem>();
            if (specList == null || specList.Length == 0)
            {
                return kdsList;
            }

            // 先按规格描述统计次数用于判断做法还是加料
            Dictionary<string, int> normalSpecTxtInfo = new Dictionary<string, int>();
            Dictionary<string, int> addOnSpecTxtInfo = new Dictionary<string, int>();
            Dictionary<string, int> makeMethodTxtInfo = new Dictionary<string, int>();
            // 存储规格信息用于构建KDS列表
            List<SpecInfo> specInfoList = new List<SpecInfo>();

            // The first SpecInfo seen for each description is kept as the representative, and all
            // occurrences are counted in their category buckets.
            foreach (SpecInfo specGoods in specList)
            {
                string specDetailDesc = specGoods.specDetailDesc;
                if (!string.IsNullOrEmpty(specDetailDesc))
                {
                    // 避免重复添加
                    if (!specInfoList.Exists(s => s.specDetailDesc == specDetailDesc))
                    {
                        specInfoList.Add(specGoods);
                    }

                    if (specGoods.markupType == "02")
                    {
                        if (!makeMethodTxtInfo.ContainsKey(specDetailDesc))
                        {
                            makeMethodTxtInfo.Add(specDetailDesc, 0);
                        }
                        makeMethodTxtInfo[specDetailDesc]++;
                    }
                    else if (specGoods.specType == "02")
                    {
                        if (!addOnSpecTxtInfo.ContainsKey(specDetailDesc))
                        {
                            addOnSpecTxtInfo.Add(specDetailDesc, 0);
                        }
                        addOnSpecTxtInfo[specDetailDesc]++;
                    }
                    else
                    {
                        if (!normalSpecTxtInfo.ContainsKey(specDetailDesc))
                        {
                            normalSpecTxtInfo.Add(specDetailDesc, 0);
                        }
                        normalSpecTxtInfo[specDetailDesc]++;
                    }
                }
            }

            // 为每个规格构建KDS项
            foreach (SpecInfo specInfo in specInfoList)
            {
                string desc = specInfo.specDetailDesc;
                // 判断类型和数量
                int count = 1;
                // The count comes from the bucket matching the representative's own category,
                // tested in the same method, add-on, normal order. For example, two "大" normal
                // specs give count 2. The count stays 1 when that bucket lacks the description.
                if (specInfo.markupType == "02" && makeMethodTxtInfo.ContainsKey(desc))
                {
                    count = makeMethodTxtInfo[desc];
                }
                else if (specInfo.specType == "02" && addOnSpecTxtInfo.ContainsKey(desc))
                {
                    count = addOnSpecTxtInfo[desc];
                }
                else if (normalSpecTxtInfo.ContainsKey(desc))
                {
                    count = normalSpecTxtInfo[desc];
                }

                long dtId = 0;
                // A missing or non-numeric detailTempId leaves dtId at 0, which is then passed on
                // to FindRelateDetailTempId as is.
                long.TryParse(specInfo.detailTempId, out dtId);

                long relateDtId = FindRelateDetailTempId(dtId, goodsSpecList);

                // Null type or description fields become empty strings, so each KDSSpecItem
                // carries non-null text.
                kdsList.Add(new KDSSpecItem
                {
                    detailTempId = dtId,
                    specDetailDesc = desc ?? "",
                    specType = specInfo.specType ?? "",
                    markupType = specInfo.markupType ?? "",
                    count = count,
                    relateDetailTempId = relateDtId
                });
            }

            return kdsList;
        }
    }
}
