/*
 * Records which kitchen-display dishes are finished by keeping a JSON detail list on a
 * FinishOrder, and turns spec tokens into display text or KDSSpecItem lists. Each update method
 * picks detail lines and package children from the KDSOrder according to its request and builds
 * FinishOrderKdsDetail entries from them. It then merges these into the list deserialized from
 * finishOrder.detailCxt, matching on detail number, and saves the reserialized list through
 * KdsCacheData. Entries are keyed either by thirdDetailNo or by the string form of detailNo, so
 * the same key rules must hold in every method that writes detailCxt. The whole-order path also
 * sets orderState, calls CompleteOrder and may send a KdsNotify, while
 * UpdateFinishStateToFinishOrder2 stores the result of UpdateKdsData2 in res1 instead.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.HtmlEventBound.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using Fleck;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;

using CashRegisterAppMealService.MainFormUC;
using CashRegisterAppMealService.Common;

namespace CashRegisterAppMealService
{
    public partial class KdsBusiness
    {
        /// <summary>
        /// 获取规格条目
        /// </summary>
        /// <param name="specList"></param>
        /// <returns></returns>
        private string GetSpecTxtByList(List<JToken> specList)
        {
            // Builds one display string from spec tokens. Each non-empty specDetailDesc is counted
            // into one group: markupType "02" goes to 做法, otherwise specType "02" goes to 加料,
            // otherwise 属性. A token with both codes "02" therefore counts only as 做法. Groups are
            // joined with ';' in the order 属性, 加料, 做法, their items with ',', and repeats get xN.
            // Example: specs [辣, 辣] plus add-on [蛋] give "属性:辣x2;加料:蛋".
            if (specList.Count == 0)
            {
                return "";
            }
            // Three separate counters keyed by description, so the same text can be counted in
            // more than one group.
            Dictionary<string, int> speccountDic = new Dictionary<string, int>();
            Dictionary<string, int> addcountDic = new Dictionary<string, int>();
            Dictionary<string, int> markupcountDic = new Dictionary<string, int>();

            foreach (var item in specList)
            {
                var spec = this.GetValueFromJToken(item, "specDetailDesc", "");
                if (string.IsNullOrEmpty(spec))
                {
                    // Tokens without a description are dropped entirely; they are neither counted
                    // nor shown.
                    continue;
                }
                if (this.GetValueFromJToken(item, "markupType", "00") == "02")
                {
                    if (!markupcountDic.ContainsKey(spec))
                    {
                        markupcountDic.Add(spec, 0);
                    }
                    markupcountDic[spec]++;
                }
                else if (this.GetValueFromJToken(item, "specType", "00") == "02")
                {
                    if (!addcountDic.ContainsKey(spec))
                    {
                        addcountDic.Add(spec, 0);
                    }
                    addcountDic[spec]++;
                }
                else
                {
                    if (!speccountDic.ContainsKey(spec))
                    {
                        speccountDic.Add(spec, 0);
                    }
                    speccountDic[spec]++;
                }
            }

            // A group is emitted only when it has entries, and a count of 1 prints the bare
            // description with no suffix.
            List<string> strList = new List<string>();
            var speccountlist = speccountDic.Keys.ToList();
            if (speccountlist.Count > 0)
            {
                List<string> strspecList = new List<string>();
                foreach (var item in speccountlist)
                {
                    strspecList.Add(item + (speccountDic[item] > 1 ? ("x" + speccountDic[item]) : ""));
                }
                strList.Add("属性:" + string.Join(",", strspecList));
            }
            var addcountlist = addcountDic.Keys.ToList();
            if (addcountlist.Count > 0)
            {
                List<string> straddList = new List<string>();
                foreach (var item in addcountlist)
                {
                    straddList.Add(item + (addcountDic[item] > 1 ? ("x" + addcountDic[item]) : ""));
                }
                strList.Add("加料:" + string.Join(",", straddList));
            }
            var markupcountlist = markupcountDic.Keys.ToList();
            if (markupcountlist.Count > 0)
            {
                List<string> strmarkupList = new List<string>();
                foreach (var item in markupcountlist)
                {
                    strmarkupList.Add(item + (markupcountDic[item] > 1 ? ("x" + markupcountDic[item]) : ""));
                }
                strList.Add("做法:" + string.Join(",", strmarkupList));
            }

            // If every token had a blank description, all groups are empty and the result is an
            // empty string.
            return string.Join(";",strList);
        }

        /// <summary>
        /// Produces one KDSSpecItem per distinct specDetailDesc. Its count is the number of tokens
        /// sharing that description within the category of the first such token. A null or empty
        /// input returns an empty list, never null.
        /// </summary>
        private List<KDSSpecItem> BuildKdsSpecListByJToken(List<JToken> specList)
        {
            List<KDSSpecItem> list = new List<KDSSpecItem>();
            if (specList == null || specList.Count == 0)
            {
                return list;
            }
            #region 统计归类
            Dictionary<string, int> speccountDic = new Dictionary<string, int>();
            Dictionary<string, int> addcountDic = new Dictionary<string, int>();
            Dictionary<string, int> markupcountDic = new Dictionary<string, int>();
            // tempList keeps only the first token seen for each description across all categories;
            // its order sets the order of the returned items.
            List<JToken> tempList = new List<JToken>();
            foreach (var item in specList)
            {
                var specDetailDesc = this.GetValueFromJToken(item, "specDetailDesc", "");
                if (string.IsNullOrEmpty(specDetailDesc))
                {
                    continue;
                }
                // Matching here is by description alone, so a description used both as a spec and
                // as a 做法 keeps only its first token and that token's type codes.
                if (!tempList.Exists(s => this.GetValueFromJToken(s, "specDetailDesc", "") == specDetailDesc))
                {
                    tempList.Add(item);
                }
                if (this.GetValueFromJToken(item, "markupType", "00") == "02")
                {
                    if (!markupcountDic.ContainsKey(specDetailDesc))
                    {
                        markupcountDic.Add(specDetailDesc, 0);
                    }
                    markupcountDic[specDetailDesc]++;
                }
                else if (this.GetValueFromJToken(item, "specType", "00") == "02")
                {
                    if (!addcountDic.ContainsKey(specDetailDesc))
                    {
                        addcountDic.Add(specDetailDesc, 0);
                    }
                    addcountDic[specDetailDesc]++;
                }
                else
                {
                    if (!speccountDic.ContainsKey(specDetailDesc))
                    {
                        speccountDic.Add(specDetailDesc, 0);
                    }
                    speccountDic[specDetailDesc]++;
                }
            }
            #endregion
            // The category is derived again from the kept token with the same precedence as the
            // counting loop, so the lookup finds that token's own group. Example: tokens 辣(spec),
            // 辣(spec), 蛋(specType "02") give 辣 with count 2 and 蛋 with count 1.
            foreach (var item in tempList)
            {
                var specDetailDesc = this.GetValueFromJToken(item, "specDetailDesc", "");
                int count = 1;
                var markupType = this.GetValueFromJToken(item, "markupType", "00");
                var specType = this.GetValueFromJToken(item, "specType", "00");
                if (markupType == "02" && markupcountDic.ContainsKey(specDetailDesc))
                {
                    count = markupcountDic[specDetailDesc];
                }
                else if (specType == "02" && addcountDic.ContainsKey(specDetailDesc))
                {
                    count = addcountDic[specDetailDesc];
                }
                else if (speccountDic.ContainsKey(specDetailDesc))
                {
                    count = speccountDic[specDetailDesc];   
                }

                long detailtempId = 0;
                // A missing or non-numeric detailTempId leaves detailtempId at 0, because TryParse
                // writes 0 on failure.
                long.TryParse(this.GetValueFromJToken(item, "detailTempId", "0"), out detailtempId);
                list.Add(new KDSSpecItem { detailTempId = detailtempId, specDetailDesc = specDetailDesc ?? "", specType = specType ?? "", markupType = markupType ?? "", count = count });
            }
            return list;
        }

        /// <summary>
        /// 将完成数量更新到KDS搜索表中
        /// </summary>
        /// <param name="order"></param>
        /// <param name="finishOrder"></param>
        /// <param name="kdsArr"></param>
        /// <param name="req"></param>
        private void UpdateFinishStateToFinishOrder(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, KDSDishFinishReqData req)
        {
            // Marks the dishes named in req.finishThirdDetailList or req.finishDetailList as
            // finished. These defaults are replaced entirely when detailCxt holds JSON, so orderNo
            // then comes from the stored data.
            FinishOrderKdsData kdsData = new FinishOrderKdsData();
            kdsData.orderNo = finishOrder.orderNo;
            kdsData.KdsDetail = new List<FinishOrderKdsDetail>();
            if (!string.IsNullOrEmpty(finishOrder.detailCxt))
            {
                
                kdsData = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
            }
            List<FinishOrderKdsDetail> lastFinishDetailList = new List<FinishOrderKdsDetail>();
            // A line with a thirdDetailNo is checked only against finishThirdDetailList, and a
            // line without one only against finishDetailList by its positive detailNo. A match
            // finishes the line and, for package lines, all of its children, then moves to the
            // next line.
            for (int i = 0; i < order.detailList.Count; i++)
            {
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo))
                {
                    if (req.finishThirdDetailList.Contains(order.detailList[i].thirdDetailNo))
                    {
                        FinishOrderKdsDetail detailitem = new FinishOrderKdsDetail();
                        detailitem.detailNo = order.detailList[i].thirdDetailNo;
                        // completeCount is written as "0" for each finished entry, and the merge
                        // below copies that over any stored count.
                        detailitem.completeCount = "0";
                        detailitem.dishHasFinish = "1";
                        detailitem.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        lastFinishDetailList.Add(detailitem);
                        // A finished package line finishes every child. A child is keyed by its
                        // thirdDetailNo when that is non-empty, else by its detailNo when
                        // positive, else by its thirdDetailNo as is.
                        if (order.detailList[i].isPackageGoods == "1")
                        {
                            for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                            {
                                FinishOrderKdsDetail detailitemchild = new FinishOrderKdsDetail();

                                string detailno = order.detailList[i].packageDetailList[j].detailNo > 0 
                                    ? order.detailList[i].packageDetailList[j].detailNo.ToString()
                                    : order.detailList[i].packageDetailList[j].thirdDetailNo;
                                if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[j].thirdDetailNo))
                                {
                                    detailno = order.detailList[i].packageDetailList[j].thirdDetailNo;
                                }
                                detailitemchild.detailNo = detailno;
                                detailitemchild.dishHasFinish = "1";
                                detailitemchild.completeCount = "0";
                                detailitemchild.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                lastFinishDetailList.Add(detailitemchild);
                            }
                        }
                        continue;
                    }
                }
                else if (order.detailList[i].detailNo > 0
                    && req.finishDetailList.Contains(order.detailList[i].detailNo))
                {
                    FinishOrderKdsDetail detailitem = new FinishOrderKdsDetail();
                    detailitem.detailNo = order.detailList[i].detailNo.ToString();
                    detailitem.completeCount = "0";
                    detailitem.dishHasFinish = "1";
                    detailitem.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    lastFinishDetailList.Add(detailitem);
                    if (order.detailList[i].isPackageGoods == "1")
                    {
                        for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                        {
                            FinishOrderKdsDetail detailitemchild = new FinishOrderKdsDetail();
                            // Children in this branch are keyed by detailNo.ToString() without
                            // consulting their thirdDetailNo.
                            detailitemchild.detailNo = order.detailList[i].packageDetailList[j].detailNo.ToString();
                            detailitemchild.dishHasFinish = "1";
                            detailitemchild.completeCount = "0";
                            detailitemchild.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            lastFinishDetailList.Add(detailitemchild);
                        }
                    }
                    continue;
                }
                // Reached when a line was not matched, including a line whose thirdDetailNo is not
                // in the finish list. Only package lines go on to have each child checked on its
                // own, so single items of a set meal can be finished without their parent.
                if (order.detailList[i].isPackageGoods != "1")
                {
                    continue;
                }
                for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                {
                    // The two child checks are independent, so a child found in both lists yields
                    // two entries, one per key.
                    if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[j].thirdDetailNo)
                        && req.finishThirdDetailList.Contains(order.detailList[i].packageDetailList[j].thirdDetailNo))
                    {
                        FinishOrderKdsDetail detailitemchild = new FinishOrderKdsDetail();
                        detailitemchild.detailNo = order.detailList[i].packageDetailList[j].thirdDetailNo; 
                        detailitemchild.dishHasFinish = "1";
                        detailitemchild.completeCount = "0";
                        detailitemchild.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        lastFinishDetailList.Add(detailitemchild);
                    }
                    if (order.detailList[i].packageDetailList[j].detailNo > 0
                        && req.finishDetailList.Contains(order.detailList[i].packageDetailList[j].detailNo))
                    {
                        FinishOrderKdsDetail detailitemchild = new FinishOrderKdsDetail();
                        detailitemchild.detailNo = order.detailList[i].packageDetailList[j].detailNo.ToString();
                        detailitemchild.dishHasFinish = "1";
                        detailitemchild.completeCount = "0";
                        detailitemchild.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        lastFinishDetailList.Add(detailitemchild);
                    }
                }

            }
            // Merge step: a new entry matches a stored one by detailNo, or by shortNo when that is
            // positive. A match is updated in place; an entry with no match is appended. Stored
            // entries for other dishes are left as they are.
            for (int i = 0; i < lastFinishDetailList.Count; i++)
            {
                bool isExists = false;
                for (int j = 0; j < kdsData.KdsDetail.Count; j++)
                {
                    if (kdsData.KdsDetail[j].detailNo == lastFinishDetailList[i].detailNo
                        || (kdsData.KdsDetail[j].detailNo == lastFinishDetailList[i].shortNo.ToString() && lastFinishDetailList[i].shortNo > 0))
                    {
                        if (!string.IsNullOrEmpty(lastFinishDetailList[i].completeCount))
                        {
                            kdsData.KdsDetail[j].completeCount = lastFinishDetailList[i].completeCount;
                        }
                        // The first finish time is kept: it is replaced only if the stored entry
                        // was not finished or has no time. Example: stored 101 finished at 12:00
                        // and finished again at 12:05 keeps 12:00.
                        if (kdsData.KdsDetail[j].dishHasFinish != "1" || string.IsNullOrEmpty(kdsData.KdsDetail[j].dishFinishTm))
                        {
                            kdsData.KdsDetail[j].dishFinishTm = lastFinishDetailList[i].dishFinishTm;
                        }
                        if (!string.IsNullOrEmpty(lastFinishDetailList[i].dishHasFinish))
                        {
                            kdsData.KdsDetail[j].dishHasFinish = lastFinishDetailList[i].dishHasFinish;
                        }
                        isExists = true;
                        break;
                    }
                }
                if (!isExists)
                {
                    kdsData.KdsDetail.Add(lastFinishDetailList[i]);
                }
            }
            // The whole list is reserialized into detailCxt before saving, so every earlier entry
            // is written back along with the new ones.
            finishOrder.detailCxt = JsonConvert.SerializeObject(kdsData);
            KdsCacheData.SetFinishOrderDetailCxt(finishOrder);
        }
        /// <summary>
        /// 将完成数量更新到KDS搜索表中
        /// </summary>
        /// <param name="order"></param>
        /// <param name="finishOrder"></param>
        /// <param name="kdsArr"></param>
        /// <param name="req"></param>
        private void UpdateFinishStateToFinishOrder2(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, KDSDishFinishReqData req)
        {
            
            // UpdateKdsData2 builds the data from req.dishOperateList. The serialized result goes
            // into res1 and is saved through SetFinishOrderRes1, not SetFinishOrderDetailCxt.
            FinishOrderKdsData2 kdsData = this.UpdateKdsData2(order, finishOrder, req.dishOperateList);
            finishOrder.res1 = JsonConvert.SerializeObject(kdsData);
            KdsCacheData.SetFinishOrderRes1(finishOrder);
        }

        /// <summary>
        /// 将完成数量更新到KDS搜索表中
        /// </summary>
        /// <param name="order"></param>
        /// <param name="finishOrder"></param>
        /// <param name="kdsArr"></param>
        /// <param name="req"></param>
        private void UpdateFinishStateToFinishOrderEx(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, KDSOrderReqData req)
        {
            // Finishes the whole order: unlike the partial path, every keyed line is finished with
            // all its package children, whatever the request contains.
            FinishOrderKdsData kdsData = new FinishOrderKdsData();
            kdsData.orderNo = finishOrder.orderNo;
            kdsData.KdsDetail = new List<FinishOrderKdsDetail>();
            if (!string.IsNullOrEmpty(finishOrder.detailCxt))
            {

                kdsData = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
            }
            List<FinishOrderKdsDetail> lastFinishDetailList = new List<FinishOrderKdsDetail>();
            for (int i = 0; i < order.detailList.Count; i++)
            {
                // Lines with neither a thirdDetailNo nor a positive detailNo are skipped together
                // with their children.
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo))
                {
                    FinishOrderKdsDetail detailitem = new FinishOrderKdsDetail();
                    detailitem.detailNo = order.detailList[i].thirdDetailNo;
                    detailitem.completeCount = "0";
                    detailitem.dishHasFinish = "1";
                    detailitem.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    lastFinishDetailList.Add(detailitem);
                    if (order.detailList[i].isPackageGoods == "1")
                    {
                        for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                        {
                            FinishOrderKdsDetail detailitemchild = new FinishOrderKdsDetail();

                            // As in the partial-finish path, a child with a thirdDetailNo is
                            // keyed by it; otherwise by its positive detailNo.
                            string detailno = order.detailList[i].packageDetailList[j].detailNo > 0
                                ? order.detailList[i].packageDetailList[j].detailNo.ToString()
                                : order.detailList[i].packageDetailList[j].thirdDetailNo;
                            if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[j].thirdDetailNo))
                            {
                                detailno = order.detailList[i].packageDetailList[j].thirdDetailNo;
                            }

                            detailitemchild.detailNo = detailno;
                            detailitemchild.dishHasFinish = "1";
                            detailitemchild.completeCount = "0";
                            detailitemchild.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            lastFinishDetailList.Add(detailitemchild);
                        }
                    }
                }
                else if (order.detailList[i].detailNo > 0)
                {
                    FinishOrderKdsDetail detailitem = new FinishOrderKdsDetail();
                    detailitem.detailNo = order.detailList[i].detailNo.ToString();
                    detailitem.completeCount = "0";
                    detailitem.dishHasFinish = "1";
                    detailitem.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    lastFinishDetailList.Add(detailitem);
                    if (order.detailList[i].isPackageGoods == "1")
                    {
                        for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                        {
                            FinishOrderKdsDetail detailitemchild = new FinishOrderKdsDetail();
                            // Children of a line keyed by detailNo are keyed by their own detailNo
                            // as a string.
                            detailitemchild.detailNo = order.detailList[i].packageDetailList[j].detailNo.ToString();
                            detailitemchild.dishHasFinish = "1";
                            detailitemchild.completeCount = "0";
                            detailitemchild.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            lastFinishDetailList.Add(detailitemchild);
                        }
                    }
                }
            }
            // This merge matches by detailNo only and overwrites completeCount and dishHasFinish
            // unconditionally; an earlier finish time is still kept.
            for (int i = 0; i < lastFinishDetailList.Count; i++)
            {
                bool isExists = false;
                for (int j = 0; j < kdsData.KdsDetail.Count; j++)
                {
                    if (kdsData.KdsDetail[j].detailNo == lastFinishDetailList[i].detailNo)
                    {
                        kdsData.KdsDetail[j].completeCount = lastFinishDetailList[i].completeCount;
                        if (kdsData.KdsDetail[j].dishHasFinish != "1" || string.IsNullOrEmpty(kdsData.KdsDetail[j].dishFinishTm))
                        {
                            kdsData.KdsDetail[j].dishFinishTm = lastFinishDetailList[i].dishFinishTm;
                        }
                        kdsData.KdsDetail[j].dishHasFinish = lastFinishDetailList[i].dishHasFinish;
                        isExists = true;
                        break;
                    }
                }
                if (!isExists)
                {
                    kdsData.KdsDetail.Add(lastFinishDetailList[i]);
                }
            }
            
            finishOrder.detailCxt = JsonConvert.SerializeObject(kdsData);
            // orderState "05" is set on the object before it is saved, and CompleteOrder runs only
            // after the save, using the original request.
            finishOrder.orderState = "05";
            KdsCacheData.SetFinishOrderDetailCxt(finishOrder);
            CompleteOrder(req);
            // The notification with both order numbers and the meal code is sent only when the
            // cached kdsCall setting is exactly "1".
            if (CommCacheData.getItem("kdsCall") == "1")
            {
                KdsNotify(new KDSNotifyReqData()
                {
                    orderNo = req.orderNo,
                    thirdOrderNo = req.thirdOrderNo,
                    mealcode = order.mealCode,
                });
            }
        }

        /// <summary>
        /// 将完成数量更新到KDS搜索表中
        /// </summary>
        /// <param name="order"></param>
        /// <param name="finishOrder"></param>
        /// <param name="kdsArr"></param>
        /// <param name="req"></param>
        private void ChangeCompleteNumToFinishOrder(KDSOrder order, FinishOrder finishOrder, string[] kdsArr, KDSCompleteNumReqData req)
        {
            // Records a partial completion count for one dish, chosen by req.thridDetailNo or
            // req.detailNo. The dish counts as finished when completeCount is at least
            // req.goodsNm, both parsed as float. Example: "2" against "3" gives "0", and "3"
            // against "3" gives "1". If either value is empty, the flag stays "0".
            FinishOrderKdsData kdsData = new FinishOrderKdsData();
            kdsData.orderNo = finishOrder.orderNo;
            kdsData.KdsDetail = new List<FinishOrderKdsDetail>();
            if (!string.IsNullOrEmpty(finishOrder.detailCxt))
            {
                kdsData = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
            }
            List<FinishOrderKdsDetail> lastFinishDetailList = new List<FinishOrderKdsDetail>();
            for (int i = 0; i < order.detailList.Count; i++)
            {
                // A top-level match ends the search at the first matching line. A line whose
                // thirdDetailNo differs is still tried by detailNo, because the second check is
                // not an else.
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo)
                    && req.thridDetailNo == order.detailList[i].thirdDetailNo)
                {
                    FinishOrderKdsDetail detailitem = new FinishOrderKdsDetail();
                    detailitem.detailNo = order.detailList[i].thirdDetailNo;
                    detailitem.completeCount = req.completeCount;
                    detailitem.dishHasFinish = "0";
                    // float.Parse throws a FormatException when either value is not numeric in the
                    // current culture.
                    if (!string.IsNullOrEmpty(req.completeCount) && !string.IsNullOrEmpty(req.goodsNm) && float.Parse(req.completeCount) >= float.Parse(req.goodsNm))
                    {
                        detailitem.dishHasFinish = "1";
                    }
                    lastFinishDetailList.Add(detailitem);
                    break;
                }
                if (order.detailList[i].detailNo > 0
                    && req.detailNo == order.detailList[i].detailNo)
                {
                    FinishOrderKdsDetail detailitem = new FinishOrderKdsDetail();
                    detailitem.detailNo = order.detailList[i].detailNo.ToString();
                    detailitem.completeCount = req.completeCount;
                    detailitem.dishHasFinish = "0";
                    if (!string.IsNullOrEmpty(req.completeCount) && !string.IsNullOrEmpty(req.goodsNm) && float.Parse(req.completeCount) >= float.Parse(req.goodsNm))
                    {
                        detailitem.dishHasFinish = "1";
                    }
                    lastFinishDetailList.Add(detailitem);
                    break;
                }
                // For an unmatched package line each child is checked, and these matches do not
                // break, so later lines are still searched.
                if (order.detailList[i].isPackageGoods != "1")
                {
                    continue;
                }
                for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                {
                    if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[j].thirdDetailNo)
                        && req.thridDetailNo == order.detailList[i].packageDetailList[j].thirdDetailNo)
                    {
                        FinishOrderKdsDetail detailitemchild = new FinishOrderKdsDetail();
                        detailitemchild.detailNo = order.detailList[i].packageDetailList[j].thirdDetailNo;
                        detailitemchild.completeCount = req.completeCount;
                        detailitemchild.dishHasFinish = "0";
                        if (!string.IsNullOrEmpty(req.completeCount) && !string.IsNullOrEmpty(req.goodsNm) && float.Parse(req.completeCount) >= float.Parse(req.goodsNm))
                        {
                            detailitemchild.dishHasFinish = "1";
                        }
                        lastFinishDetailList.Add(detailitemchild);
                    }
                    if (order.detailList[i].packageDetailList[j].detailNo > 0
                        && req.detailNo == order.detailList[i].packageDetailList[j].detailNo)
                    {
                        FinishOrderKdsDetail detailitemchild = new FinishOrderKdsDetail();
                        detailitemchild.detailNo = order.detailList[i].packageDetailList[j].detailNo.ToString();
                        detailitemchild.completeCount = req.completeCount;
                        detailitemchild.dishHasFinish = "0";
                        if (!string.IsNullOrEmpty(req.completeCount) && !string.IsNullOrEmpty(req.goodsNm) && float.Parse(req.completeCount) >= float.Parse(req.goodsNm))
                        {
                            detailitemchild.dishHasFinish = "1";
                        }
                        lastFinishDetailList.Add(detailitemchild);
                    }
                }

            }
            // Stored entries take the new count and flag even when the count is lower, so reducing
            // it can turn a finished "1" back to "0". The finish time is not touched here.
            for (int i = 0; i < lastFinishDetailList.Count; i++)
            {
                bool isExists = false;
                for (int j = 0; j < kdsData.KdsDetail.Count; j++)
                {
                    if (kdsData.KdsDetail[j].detailNo == lastFinishDetailList[i].detailNo)
                    {
                        kdsData.KdsDetail[j].completeCount = lastFinishDetailList[i].completeCount;
                        kdsData.KdsDetail[j].dishHasFinish = lastFinishDetailList[i].dishHasFinish;
                        isExists = true;
                        break;
                    }
                }
                if (!isExists)
                {
                    kdsData.KdsDetail.Add(lastFinishDetailList[i]);
                }
            }
            // Only detailCxt is reserialized and saved; orderState is left as it was.
            finishOrder.detailCxt = JsonConvert.SerializeObject(kdsData);
            KdsCacheData.SetFinishOrderDetailCxt(finishOrder);
        }
    }
}
