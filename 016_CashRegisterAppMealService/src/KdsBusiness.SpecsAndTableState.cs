/*
 * Turns dish spec lists into display text and KDS spec items, and applies KDS finish, served-count
 * and sync updates to a table's cached order JSON. Every spec routine sorts each entry the same
 * way: markupType "02" is a 做法, otherwise specType "02" is a 加料, and anything else is a 属性.
 * Repeats of one description are counted rather than listed twice. The SpecInfo overloads handle
 * ordinary dishes, the OptionSpec overloads handle package items, and both use
 * FindRelateDetailTempId to look up related ids in the dish's GoodsSpecInfo list. The table
 * routines parse TableDetail.detailJson, edit entries of its "orderlist" array and their
 * "_pkgdeltaillst" children in place, and serialize the result back into detailJson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CashRegisterApp.HtmlEventBound.Components;
using CashRegisterApp.MealClusterService.Components.TransData;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.Common.TransData.KDS.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CashRegisterApp.Common.LogManager;

namespace CashRegisterAppMealService
{
    /// <summary>
    /// 厨显模块业务处理类
    /// </summary>
    public partial class KdsBusiness
    {
        /// <summary>
        /// 根据规格列表，获取规格描述
        /// </summary>
        /// <param name="specList"></param>
        /// <returns></returns>
        private string GetTableSpecTxtByList(SpecInfo[] specList)
        {
            // A null or empty list gives an empty string. Entries whose specDetailDesc is null or
            // empty are skipped, so a list of only such entries also gives "".
            if (specList == null || specList.Length == 0)
            {
                return "";
            }

            // Each dictionary maps a description to how many times it appears in its category. The
            // key order, not the input order, sets the order of the text segments.
            Dictionary<string, int> attrDic = new Dictionary<string, int>();
            Dictionary<string, int> packageDic = new Dictionary<string, int>();
            Dictionary<string, int> markupDic = new Dictionary<string, int>();
            foreach (SpecInfo spec in specList)
            {
                string specDetailDesc = spec.specDetailDesc;
                if (string.IsNullOrEmpty(specDetailDesc))
                {
                    continue;
                }

                // markupType is tested before specType, so an entry that has both set to "02" is
                // counted only as a 做法.
                if (spec.markupType == "02")
                {
                    //做法
                    if (!markupDic.ContainsKey(specDetailDesc))
                    {
                        markupDic.Add(specDetailDesc, 0);
                    }
                    markupDic[specDetailDesc]++;
                }
                else if (spec.specType == "02")
                {
                    //加料
                    if (!packageDic.ContainsKey(specDetailDesc))
                    {
                        packageDic.Add(specDetailDesc, 0);
                    }
                    packageDic[specDetailDesc]++;
                }
                else
                {
                    if (!attrDic.ContainsKey(specDetailDesc))
                    {
                        attrDic.Add(specDetailDesc, 0);
                    }
                    attrDic[specDetailDesc]++;
                }
            }

            List<string> specTextList = new List<string>();
            //属性文本
            List<string> attrList = attrDic.Keys.ToList();
            if (attrList.Count > 0)
            {
                List<string> attrContents = new List<string>();
                foreach (string attr in attrList)
                {
                    // A count above 1 gets a suffix. For example, two "辣" attribute entries and
                    // one "芝士" add-on entry produce "属性:辣x2;加料:芝士".
                    attrContents.Add(attr + (attrDic[attr] > 1 ? "x" + attrDic[attr] : ""));
                }

                specTextList.Add("属性:" + string.Join(",", attrContents));
            }
            //加料文本
            List<string> packageList = packageDic.Keys.ToList();
            if (packageList.Count > 0)
            {
                List<string> packageContents = new List<string>();
                foreach (string package in packageList)
                {
                    packageContents.Add(package + (packageDic[package] > 1 ? "x" + packageDic[package] : ""));
                }

                specTextList.Add("加料:" + string.Join(",", packageContents));
            }
            //做法文本
            List<string> markupList = markupDic.Keys.ToList();
            if (markupList.Count > 0)
            {
                List<string> markupContents = new List<string>();
                foreach (string markup in markupList)
                {
                    markupContents.Add(markup + (markupDic[markup] > 1 ? "x" + markupDic[markup] : ""));
                }

                specTextList.Add("做法:" + string.Join(",", markupContents));
            }

            // Segments are always in the order 属性, 加料, 做法, joined with ";". A category with no
            // entries adds no segment and no empty separator.
            return string.Join(";", specTextList);
        }

        /// <summary>
        /// 套餐用
        /// 根据规格列表，获取规格描述
        /// </summary>
        /// <param name="specList"></param>
        /// <returns></returns>
        private string GetTableSpecTxtByList(OptionSpec[] specList, GoodsSpecInfo[] goodsSpecList)
        {
            // This is the package-item variant. It counts and formats in the same way as the
            // SpecInfo overload, but it may first fill in missing spec data from the dish's own
            // spec list.
            if (specList == null || specList.Length == 0)
            {
                return "";
            }

            //规格中没有规格描述时，使用菜品的规格补偿
            if (string.IsNullOrEmpty(specList[0].specDetailDesc) && goodsSpecList != null && goodsSpecList.Length > 0)
            {
                // The fill-in runs only when the first entry has no specDetailDesc. It then
                // matches every entry by specName and then by detailName against detailDesc, and
                // writes the ids, description and types into the caller's array. Callers therefore
                // see the changed entries after the call.
                for (int i = 0; i < specList.Length; i++)
                {
                    foreach (GoodsSpecInfo item in goodsSpecList)
                    {
                        if (specList[i].specName == item.specName)
                        {
                            foreach (GoodsSpecDetail subItem in item.goodsSpecList)
                            {
                                if (specList[i].detailName == subItem.detailDesc)
                                {
                                    specList[i].specId = item.specId;
                                    specList[i].specDetailId = subItem.specDetailId;
                                    specList[i].specDetailDesc = subItem.detailDesc;
                                    specList[i].specType = item.specType;
                                    specList[i].markupType = item.markupType;
                                    break;
                                }
                            }
                            // Only the first GoodsSpecInfo with a matching specName is searched.
                            // If none of its details match, the entry stays empty and is later
                            // skipped by the counting loop.
                            break;
                        }
                    }
                }
            }

            Dictionary<string, int> attrDic = new Dictionary<string, int>();
            Dictionary<string, int> packageDic = new Dictionary<string, int>();
            Dictionary<string, int> markupDic = new Dictionary<string, int>();
            foreach (OptionSpec spec in specList)
            {
                string specDetailDesc = spec.specDetailDesc;
                if (string.IsNullOrEmpty(specDetailDesc))
                {
                    continue;
                }
                if (spec.markupType == "02")
                {
                    //做法
                    if (!markupDic.ContainsKey(specDetailDesc))
                    {
                        markupDic.Add(specDetailDesc, 0);
                    }
                    markupDic[specDetailDesc]++;
                }
                else if (spec.specType == "02")
                {
                    //加料
                    if (!packageDic.ContainsKey(specDetailDesc))
                    {
                        packageDic.Add(specDetailDesc, 0);
                    }
                    packageDic[specDetailDesc]++;
                }
                else
                {
                    //属性
                    if (!attrDic.ContainsKey(specDetailDesc))
                    {
                        attrDic.Add(specDetailDesc, 0);
                    }
                    attrDic[specDetailDesc]++;
                }
            }
            List<string> specTextList = new List<string>();
            //属性文本
            List<string> attrList = attrDic.Keys.ToList();
            if (attrList.Count > 0)
            {
                List<string> attrContents = new List<string>();
                foreach (string attr in attrList)
                {
                    attrContents.Add(attr + (attrDic[attr] > 1 ? "x" + attrDic[attr] : ""));
                }

                specTextList.Add("属性:" + string.Join(",", attrContents));
            }
            //加料文本
            List<string> packageList = packageDic.Keys.ToList();
            if (packageList.Count > 0)
            {
                List<string> packageContents = new List<string>();
                foreach (string package in packageList)
                {
                    packageContents.Add(package + (packageDic[package] > 1 ? "x" + packageDic[package] : ""));
                }

                specTextList.Add("加料:" + string.Join(",", packageContents));
            }
            //做法文本
            List<string> markupList = markupDic.Keys.ToList();
            if (markupList.Count > 0)
            {
                List<string> markupContents = new List<string>();
                foreach (string markup in markupList)
                {
                    markupContents.Add(markup + (markupDic[markup] > 1 ? "x" + markupDic[markup] : ""));
                }

                specTextList.Add("做法:" + string.Join(",", markupContents));
            }

            return string.Join(";", specTextList);
        }

        /// <summary>
        /// 将餐道规格信息列表构建为KDS小票规格数据模型列表
        /// </summary>
        /// <param name="specList"></param>
        /// <param name="goodsSpecList"></param>
        /// <returns></returns>
        private List<KDSSpecItem> BuildKdsSpecList(SpecInfo[] specList, GoodsSpecInfo[] goodsSpecList)
        {
            // Returns one KDSSpecItem for each distinct description, carrying the repeat count and
            // the related temp id. A null or empty input gives an empty list, never null.
            List<KDSSpecItem> list = new List<KDSSpecItem>();
            if (specList == null || specList.Length == 0)
            {
                return list;
            }

            Dictionary<string, int> propDic = new Dictionary<string, int>();
            Dictionary<string, int> packDic = new Dictionary<string, int>();
            Dictionary<string, int> tasteDic = new Dictionary<string, int>();
            List<SpecInfo> tempSpecList = new List<SpecInfo>();
            foreach (SpecInfo spec in specList)
            {
                string detailDesc = spec.specDetailDesc;
                if (string.IsNullOrEmpty(detailDesc))
                {
                    continue;
                }
                // Only the first spec seen for a description is kept for output, while the
                // dictionaries below still count every repeat. Three identical "加蛋" add-ons
                // therefore become one item with count 3.
                if (!tempSpecList.Exists(s => s.specDetailDesc == detailDesc))
                {
                    tempSpecList.Add(spec);
                }

                //根据规格类型统计各个标签出现的次数
                if (spec.markupType == "02")
                {
                    //做法
                    if (!tasteDic.ContainsKey(detailDesc))
                    {
                        tasteDic.Add(detailDesc, 0);
                    }
                    tasteDic[detailDesc]++;
                }
                else if (spec.specType == "02")
                {
                    //加料
                    if (!packDic.ContainsKey(detailDesc))
                    {
                        packDic.Add(detailDesc, 0);
                    }
                    packDic[detailDesc]++;
                }
                else
                {
                    //属性
                    if (!propDic.ContainsKey(detailDesc))
                    {
                        propDic.Add(detailDesc, 0);
                    }
                    propDic[detailDesc]++;
                }
            }

            foreach (SpecInfo spec in tempSpecList)
            {
                string detailDesc = spec.specDetailDesc;
                int count = 1;
                // The count is looked up in the category of the kept (first) spec. If the same
                // description also appears under another category, that other tally is not
                // reflected in the item.
                if (spec.markupType == "02" && tasteDic.ContainsKey(detailDesc))
                {
                    count = tasteDic[detailDesc];
                }
                else if (spec.specType == "02" && packDic.ContainsKey(detailDesc))
                {
                    count = packDic[detailDesc];
                }
                else if (propDic.ContainsKey(detailDesc))
                {
                    count = propDic[detailDesc];
                }

                long detailTempId = 0;
                // If detailTempId is missing or not numeric, TryParse leaves 0.
                // FindRelateDetailTempId then returns 0 for that item.
                long.TryParse(spec.detailTempId, out detailTempId);
                long relateDetailTempId = this.FindRelateDetailTempId(detailTempId, goodsSpecList);

                list.Add(new KDSSpecItem
                {
                    detailTempId = detailTempId,
                    specDetailDesc = detailDesc ?? "",
                    specType = spec.specType ?? "",
                    markupType = spec.markupType ?? "",
                    count = count,
                    relateDetailTempId = relateDetailTempId
                });
            }

            return list;
        }

        /// <summary>
        /// 构建餐道套餐规格到小票规格明细
        /// </summary>
        /// <param name="specList"></param>
        /// <param name="goodsSpecList"></param>
        /// <returns></returns>
        private List<KDSSpecItem> BuildKdsPkgSpecList(OptionSpec[] specList, GoodsSpecInfo[] goodsSpecList)
        {
            // This is the package counterpart of BuildKdsSpecList. It uses the same dedupe and
            // counting, but detailTempId is already numeric and may be looked up by name when it
            // is 0.
            List<KDSSpecItem> list = new List<KDSSpecItem>();
            if (specList == null || specList.Length == 0)
            {
                return list;
            }

            Dictionary<string, int> propDic = new Dictionary<string, int>();
            Dictionary<string, int> packDic = new Dictionary<string, int>();
            Dictionary<string, int> tasteDic = new Dictionary<string, int>();
            List<OptionSpec> tempSpecList = new List<OptionSpec>();
            foreach (OptionSpec spec in specList)
            {
                string detailDesc = spec.specDetailDesc;
                if (string.IsNullOrEmpty(detailDesc))
                {
                    continue;
                }
                if (!tempSpecList.Exists(s => s.specDetailDesc == detailDesc))
                {
                    tempSpecList.Add(spec);
                }

                //根据规格类型统计各个标签出现的次数
                if (spec.markupType == "02")
                {
                    //做法
                    if (!tasteDic.ContainsKey(detailDesc))
                    {
                        tasteDic.Add(detailDesc, 0);
                    }
                    tasteDic[detailDesc]++;
                }
                else if (spec.specType == "02")
                {
                    //加料
                    if (!packDic.ContainsKey(detailDesc))
                    {
                        packDic.Add(detailDesc, 0);
                    }
                    packDic[detailDesc]++;
                }
                else
                {
                    //属性
                    if (!propDic.ContainsKey(detailDesc))
                    {
                        propDic.Add(detailDesc, 0);
                    }
                    propDic[detailDesc]++;
                }
            }

            foreach (OptionSpec spec in tempSpecList)
            {
                string detailDesc = spec.specDetailDesc;

                int count = 1;
                if (spec.markupType == "02" && tasteDic.ContainsKey(detailDesc))
                {
                    count = tasteDic[detailDesc];
                }
                else if (spec.specType == "02" && packDic.ContainsKey(detailDesc))
                {
                    count = packDic[detailDesc];
                }
                else if (propDic.ContainsKey(detailDesc))
                {
                    count = propDic[detailDesc];
                }

                long detailTempId = spec.detailTempId;
                long relateDetailTempId = 0;

                // A nonzero temp id only needs its related id resolved. A zero id falls back to
                // matching specName and detailName in the dish's spec list, which can supply both
                // ids at once.
                if (detailTempId != 0)
                {
                    relateDetailTempId = this.FindRelateDetailTempId(detailTempId, goodsSpecList);
                }
                else if (goodsSpecList != null && goodsSpecList.Length > 0 && !string.IsNullOrEmpty(spec.specName))
                {
                    //根据规格名称和规格值找到临时编号和点击编号
                    foreach (GoodsSpecInfo goodsSpec in goodsSpecList)
                    {
                        if (goodsSpec != null && goodsSpec.specName == spec.specName && goodsSpec.goodsSpecList != null)
                        {
                            foreach (GoodsSpecDetail subSpec in goodsSpec.goodsSpecList)
                            {
                                if (spec.detailName == subSpec.detailDesc)
                                {
                                    detailTempId = subSpec.detailTempId;
                                    relateDetailTempId = subSpec.relateDetailTempId;
                                    break;
                                }
                            }
                            // The search stops at the first GoodsSpecInfo with the same specName.
                            // If no detail matched there, both ids stay 0.
                            break;
                        }
                    }
                }

                list.Add(new KDSSpecItem
                {
                    detailTempId = detailTempId,
                    specDetailDesc = detailDesc ?? "",
                    specType = spec.specType ?? "",
                    markupType = spec.markupType ?? "",
                    count = count,
                    relateDetailTempId = relateDetailTempId
                });
            }

            return list;
        }

        /// <summary>
        /// 从规格中获取关联菜品规格的临时编号
        /// </summary>
        /// <param name="detailTempId"></param>
        /// <param name="goodsSpecList"></param>
        /// <returns></returns>
        private long FindRelateDetailTempId(long detailTempId, GoodsSpecInfo[] goodsSpecList)
        {
            // Returns 0 when there is nothing to search or the id is 0. This keeps an unset id
            // from matching a detail whose detailTempId is also 0.
            if (goodsSpecList == null || goodsSpecList.Length == 0 || detailTempId == 0)
            {
                return 0;
            }

            // Groups and their details are scanned in order, and the first detail whose
            // detailTempId equals the argument supplies the result. Null groups or null detail
            // lists are skipped.
            foreach (GoodsSpecInfo goodsSpec in goodsSpecList)
            {
                if (goodsSpec != null && goodsSpec.goodsSpecList != null)
                {
                    foreach (GoodsSpecDetail item in goodsSpec.goodsSpecList)
                    {
                        if (detailTempId == item.detailTempId)
                        {
                            return item.relateDetailTempId;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// 更新KDS小票关联的牌台明细完成状态
        /// </summary>
        /// <param name="req"></param>
        private TableDetail UpdateFinishStateToTable(KDSDishFinishReqData req)
        {
            // The table is fetched from MealCacheData by req.tableEvmemexId. Dishes listed in
            // finishThirdDetailList are marked finished, and refund marks are cleared on dishes
            // named in dishOperateList.
            TableDetail t = MealCacheData.GetTableDetail(req.tableEvmemexId);
            bool isNeedSaveDetailJson = false;

            // These thirdDetailNo values come from the operated dishes. A dish whose number
            // appears here gets its sendThirdDetailNo cleared, even when it is not in the finish
            // list.
            List<string> upDetailNoList = new List<string>();
            if (req.dishOperateList != null && req.dishOperateList.Count > 0)
            {
                for (int i = 0; i < req.dishOperateList.Count; i++)
                {
                    upDetailNoList.Add(req.dishOperateList[i].thirdDetailNo);
                }
            }

            JToken objOrderInfo = JObject.Parse(t.detailJson);
            // ToList copies references to the same JTokens. Setting properties on these items
            // therefore changes objOrderInfo, which is what gets serialized back.
            List<JToken> objDishLst = objOrderInfo.Value<JToken>("orderlist").ToList();
            // Nothing is changed unless the cached order's thirdOrderNo equals the request's. On a
            // mismatch the method ends with null.
            if (objOrderInfo.Value<string>("thirdOrderNo").Equals(req.thirdOrderNo) )
            {
                for (int i = 0; i < objDishLst.Count; i++)
                {
                    if (req.finishThirdDetailList.Contains(objDishLst[i]["thirdDetailNo"].ToString()))
                    {
                        // A new finish time is stamped only when the dish is flagged unfinished or
                        // has no time yet. A dish already finished with a time keeps its original
                        // dishFinishTm when finished again.
                        if ((objDishLst[i]["_goodsok"] != null && !objDishLst[i]["_goodsok"].Value<bool>()) || objDishLst[i]["dishFinishTm"] == null)
                        {
                            objDishLst[i]["dishFinishTm"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        objDishLst[i]["_goodsok"] = true;
                        isNeedSaveDetailJson = true;
                        objDishLst[i]["completeCount"] = 0;
                        // For a package dish (isPackageGoods "1"), finishing the parent also
                        // finishes every child item under the same timestamp rule.
                        if (objDishLst[i]["isPackageGoods"] != null && objDishLst[i]["isPackageGoods"].ToString() == "1" && objDishLst[i]["_pkgdeltaillst"] != null)
                        {
                            //变更该菜品下所有的子菜品状态
                            List<JToken> detailList = objDishLst[i]["_pkgdeltaillst"].ToList();
                            for (int k = 0; k < detailList.Count; k++)
                            {
                                if ((detailList[k]["_goodsok"] != null && !detailList[k]["_goodsok"].Value<bool>()) || detailList[k]["dishFinishTm"] == null)
                                {
                                    detailList[k]["dishFinishTm"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                }

                                detailList[k]["_goodsok"] = true;
                                detailList[k]["completeCount"] = 0;
                            }
                        }
                    }
                    else
                    {
                        //判断划菜是否设置退菜状态
                        if (upDetailNoList.Contains(objDishLst[i]["thirdDetailNo"].ToString()) && objDishLst[i]["sendThirdDetailNo"] != null
                            && !string.IsNullOrEmpty(objDishLst[i]["sendThirdDetailNo"].ToString()))
                        {
                            //在划菜包含该菜品的情况下，取消退菜标记
                            objDishLst[i]["sendThirdDetailNo"] = "";
                            isNeedSaveDetailJson = true;
                        }
                        //处理套餐项目
                        if (objDishLst[i]["_pkgdeltaillst"] != null)
                        {
                            // Even when the parent is not in the finish list, each child is
                            // checked on its own. A child can be finished individually and can
                            // have its refund mark cleared.
                            List<JToken> detailList = objDishLst[i]["_pkgdeltaillst"].ToList();
                            for (int k = 0; k < detailList.Count; k++)
                            {
                                if (req.finishThirdDetailList.Contains(detailList[k]["thirdDetailNo"].ToString()))
                                {
                                    if ((detailList[k]["_goodsok"] != null && !detailList[k]["_goodsok"].Value<bool>()) || detailList[k]["dishFinishTm"] == null)
                                    {
                                        detailList[k]["dishFinishTm"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                    }

                                    detailList[k]["_goodsok"] = true;
                                    detailList[k]["completeCount"] = 0;
                                    isNeedSaveDetailJson = true;
                                }
                                //判断划菜是否设置退菜状态
                                if (upDetailNoList.Contains(detailList[k]["thirdDetailNo"].ToString()) && detailList[k]["sendThirdDetailNo"] != null
                                    && !string.IsNullOrEmpty(detailList[k]["sendThirdDetailNo"].ToString()))
                                {
                                    detailList[k]["sendThirdDetailNo"] = "";
                                    isNeedSaveDetailJson = true;
                                }
                            }
                        }
                    }
                }
            }

            // The JSON is written back and t is returned only when a dish was finished or a refund
            // mark was cleared. In every other case the method returns null and t.detailJson is not reassigned.
            if (isNeedSaveDetailJson)
            {
                t.detailJson = JsonConvert.SerializeObject(objOrderInfo);
                return t;
            }

            return null;
        }

        /// <summary>
        /// 根据划菜订单记录里的详情描述去修改牌台明细里的完成状态
        /// </summary>
        /// <param name="finishOrder"></param>
        /// <param name="t"></param>
        private void UpdateFinishStateToTableByOrder(FinishOrder finishOrder, TableDetail t)
        {
            try
            { 
                // An empty detailCxt leaves a default object with no details. An empty detail list
                // then ends the method before the table JSON is parsed or changed.
                FinishOrderKdsData kds = new FinishOrderKdsData() { orderNo = finishOrder.orderNo, KdsDetail = new List<FinishOrderKdsDetail>() };
                if (!string.IsNullOrEmpty(finishOrder.detailCxt))
                {
                    kds = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
                }
                if (kds.KdsDetail.Count == 0)
                {
                    return;
                };

                //获取牌台订单数据
                JToken objOrderInfo = JObject.Parse(t.detailJson);
                List<JToken> objDishLst = objOrderInfo.Value<JToken>("orderlist").ToList();
                bool isNeedSaveKds = false;

                //循环处理划菜数据中的完成状态
                for (int i = 0; i < kds.KdsDetail.Count; i++)
                {
                    FinishOrderKdsDetail goods = kds.KdsDetail[i];
                    for (int j = 0; j < objDishLst.Count; j++)
                    {
                        // A finish record matches a dish by either thirdDetailNo or detailNo. The
                        // loop does not stop at the first match, so one record updates every dish
                        // that matches.
                        bool isUpdate = goods.detailNo == objDishLst[j]["detailNo"].ToString();
                        if (goods.detailNo == objDishLst[j]["thirdDetailNo"].ToString() || isUpdate)
                        {
                            // Unlike UpdateFinishStateToTable, the finished flag is copied from
                            // the record. A record with dishHasFinish other than "1" therefore
                            // sets _goodsok to false.
                            objDishLst[j]["_goodsok"] = goods.dishHasFinish == "1";
                            // A completeCount that ParseIntDef cannot read is stored as 0.
                            objDishLst[j]["completeCount"] = ParseIntDef(goods.completeCount, 0);
                            if (goods.dishHasFinish == "1")
                            {
                                objDishLst[j]["dishFinishTm"] = goods.dishFinishTm;
                                //处理套餐内所有子菜品
                                if (objDishLst[j]["isPackageGoods"] != null && objDishLst[j]["isPackageGoods"].ToString() == "1" && objDishLst[j]["_pkgdeltaillst"] != null)
                                {
                                    List<JToken> detailList = objDishLst[j]["_pkgdeltaillst"].ToList();
                                    for (int k = 0; k < detailList.Count; k++)
                                    {
                                        detailList[k]["_goodsok"] = true;
                                        detailList[k]["completeCount"] = 0;
                                        detailList[k]["dishFinishTm"] = goods.dishFinishTm;
                                    }
                                }
                            }

                            //「划菜数据」里的「流水号」需要与「牌台数据」的「订单编号」同步，数据库中查询垫底的判断依据是 = 订单编号，只有菜号才会<>
                            if (isUpdate && !string.IsNullOrEmpty(objDishLst[j]["thirdDetailNo"].ToString()))
                            {
                                // When the match came through detailNo, the record's detailNo is
                                // replaced by the dish's thirdDetailNo, and the changed record is
                                // saved below. An empty thirdDetailNo leaves the record as it is.
                                kds.KdsDetail[i].detailNo = objDishLst[j]["thirdDetailNo"].ToString();
                                isNeedSaveKds = true;
                            }
                        }
                        else if (objDishLst[j]["_pkgdeltaillst"] != null)
                        {
                            // Package children are searched only for dishes whose own numbers did
                            // not match this record.
                            List<JToken> detailList = objDishLst[j]["_pkgdeltaillst"].ToList();
                            for (int k = 0; k < detailList.Count; k++)
                            {
                                bool isCorrection = goods.detailNo == detailList[k]["detailNo"].ToString();
                                if (goods.detailNo == detailList[k]["thirdDetailNo"].ToString() || isCorrection)
                                {
                                    detailList[k]["_goodsok"] = goods.dishHasFinish == "1";
                                    detailList[k]["completeCount"] = ParseIntDef(goods.completeCount, 0);
                                    if (goods.dishHasFinish == "1")
                                    {
                                        detailList[k]["dishFinishTm"] = goods.dishFinishTm;
                                    }

                                    //订单详情编号需要与轮训机正确的对应，不然数据库会查询不到数据
                                    if (isCorrection && !string.IsNullOrEmpty(detailList[k]["thirdDetailNo"].ToString()))
                                    {
                                        //询数据库中的订单详情编号，可能会出现牌台划菜数据池中的订单详情编号不同步的情况，发生这种情况，需要在划菜的时候把数据轮训机数据池中的订单详情编号更新
                                        kds.KdsDetail[i].detailNo = detailList[k]["thirdDetailNo"].ToString();
                                        isNeedSaveKds = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Once the details are processed, the table JSON is always written back, whether
                // or not any dish matched. The finish record itself is saved only when one of its
                // detail numbers was rewritten.
                t.detailJson = JsonConvert.SerializeObject(objOrderInfo);
                if (isNeedSaveKds)
                {
                    finishOrder.detailCxt = JsonConvert.SerializeObject(kds);
                    KdsCacheData.SetFinishOrderDetailCxt(finishOrder);
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged with its message. If it happens before the JSON is
                // written back, t.detailJson keeps its previous value.
                Log.Write(CashRegisterApp.Common.LogManager.LogType.Error, "反结账后KDS划菜数据同步", ex.Message);
            }
        }

        /// <summary>
        /// 更新牌台细单里的划菜数量
        /// </summary>
        /// <param name="req"></param>
        /// <param name="t"></param>
        private void ChangeCompleteNumToTable(KDSCompleteNumReqData req, TableDetail t)
        {
            // Sets the served count of the dish or package child whose thirdDetailNo equals
            // req.thridDetailNo. The order's thirdOrderNo must match the request's for anything to
            // change.
            JToken objOrderInfo = JObject.Parse(t.detailJson);
            List<JToken> objDishLst = objOrderInfo.Value<JToken>("orderlist").ToList();
            if (objOrderInfo.Value<string>("thirdOrderNo").Equals(req.thirdOrderNo))
            {
                for (int i = 0; i < objDishLst.Count; i++)
                {
                    if (req.thridDetailNo == (objDishLst[i]["thirdDetailNo"].ToString()))
                    {
                        // The count is stored as the request's string, not as a number. An empty
                        // completeCount is written but never marks the dish served.
                        objDishLst[i]["completeCount"] = req.completeCount;
                        // The comparison uses req.goodsNm, not a quantity read from the dish. For
                        // example, completeCount "2" with goodsNm "2" marks the dish served and
                        // stamps dishServedTm, while "1.5" against "2" only stores the count.
                        if (!string.IsNullOrEmpty(req.completeCount) && !string.IsNullOrEmpty(req.goodsNm) && float.Parse(req.completeCount) >= float.Parse(req.goodsNm))
                        {
                            objDishLst[i]["_goodsok"] = true;
                            objDishLst[i]["dishServedTm"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        // A top-level match ends the whole search. Later dishes are not examined.
                        break;
                    }
                    else
                    {
                        if (objDishLst[i]["_pkgdeltaillst"] != null)
                        {
                            List<JToken> detailList = objDishLst[i]["_pkgdeltaillst"].ToList();
                            for (int k = 0; k < detailList.Count; k++)
                            {
                                if (req.thridDetailNo == (detailList[k]["thirdDetailNo"].ToString()))
                                {
                                    detailList[k]["completeCount"] = req.completeCount;
                                    if (!string.IsNullOrEmpty(req.completeCount) && !string.IsNullOrEmpty(req.goodsNm) && float.Parse(req.completeCount) >= float.Parse(req.goodsNm))
                                    {
                                        detailList[k]["_goodsok"] = true;
                                        detailList[k]["dishServedTm"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    // This break only leaves the child loop, so the outer loop
                                    // still goes on to the remaining dishes.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // The JSON is serialized back unconditionally, even when the order number or detail
            // number matched nothing.
            t.detailJson = JsonConvert.SerializeObject(objOrderInfo);
        }
    }
}
