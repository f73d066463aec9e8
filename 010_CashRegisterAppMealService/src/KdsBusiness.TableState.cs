/*
 * Helpers for the KDS business code that turn spec lists into KDS spec items and apply kitchen
 * display events to a table's stored order. The table methods parse TableDetail.detailJson and
 * find entries in its orderlist array and their _pkgdeltaillst sub-items by thirdDetailNo or
 * detailNo. They change fields such as _goodsok, completeCount, dishFinishTm, sendThirdDetailNo or
 * goodsNumber, then serialize the whole object back into detailJson, without saving the
 * TableDetail themselves. The quantity change also rewrites orderAmt in statusJson and adds an
 * operation log through MealCacheData. Per-dish finish state is also kept as JSON in a
 * FinishOrder's detailCxt through KdsCacheData: SaveFinishOrderDetailForKDSOrder merges an
 * incoming KDS order into it, and UpdateFinishStateToTableByOrder copies it back onto a table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.TransData.KDS;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.MealClusterService.Components.TransData;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.DataAccess.MealCluster;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.TransData.MealCluster;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CashRegisterAppMealService
{
    /// <summary>
    /// KDS业务实现
    /// </summary>
    public partial class KdsBusiness
    {
        #region 辅助方法
        /// <summary>
        /// 将规格列表转换为套餐子菜规格列表
        /// </summary>
        /// <param name="specList">原始规格列表</param>
        /// <returns>转换后的套餐子菜规格列表</returns>
        private List<KDSSpecItem> BuildKdsPkgSpecList(OptionSpec[] specList, GoodsSpecInfo[] goodsSpecList)
        {
            // Collapses the specs into one entry per distinct specDetailDesc with a count, keeping
            // first-seen order; e.g. specs [A, A, B] in one category yield A with count 2 and B
            // with count 1. Each entry also gets detailTempId and relateDetailTempId resolved
            // against goodsSpecList.
            var kdsSpecList = new List<KDSSpecItem>();

            // Null or empty input returns the empty list, never null.
            if (specList == null || specList.Length == 0)
            {
                return kdsSpecList;
            }

            // 统计各类型规格的数量
            var norcalDict = new Dictionary<string, int>();
            // Counts are kept per category: markupType "02" goes to leasingDict, otherwise
            // specType "02" goes to otherDict, and everything else to norcalDict, so one
            // description seen under different categories is tallied separately.
            var otherDict = new Dictionary<string, int>();
            var leasingDict = new Dictionary<string, int>();

            // 用于去重，记录已处理的规格描述
            var processedDescs = new List<OptionSpec>();

            foreach (var spec in specList)
            {
                var specDesc = spec.specDetailDesc;
                // Specs without a description are skipped entirely: they are neither counted nor
                // emitted.
                if (string.IsNullOrEmpty(specDesc))
                {
                    continue;
                }

                // 去重
                if (!processedDescs.Exists(s => s.specDetailDesc == specDesc))
                {
                    // Only the first spec seen for a description is kept; its specType,
                    // markupType, names and detailTempId are what the output uses, and later
                    // duplicates only add to the count.
                    processedDescs.Add(spec);
                }

                // 统计数量
                if (spec.markupType == "02")
                {
                    if (!leasingDict.ContainsKey(specDesc))
                    {
                        leasingDict.Add(specDesc, 0);
                    }
                    leasingDict[specDesc]++;
                }
                else
                {
                    if (spec.specType == "02")
                    {
                        if (!otherDict.ContainsKey(specDesc))
                        {
                            otherDict.Add(specDesc, 0);
                        }
                        otherDict[specDesc]++;
                    }
                    else
                    {
                        if (!norcalDict.ContainsKey(specDesc))
                        {
                            norcalDict.Add(specDesc, 0);
                        }
                        norcalDict[specDesc]++;
                    }

                }

               
            }

            // 生成最终结果列表
            foreach (var spec in processedDescs)
            {
                string desc = spec.specDetailDesc;
                // The count comes from the dictionary of the category the kept spec falls into,
                // checked in the same precedence as the counting loop; duplicates that landed in
                // another category's dictionary do not add to it.
                int count = 1;

                // 获取统计数量
                if (spec.markupType == "02" && leasingDict.ContainsKey(desc))
                {
                    count = leasingDict[desc];
                }
                else if ((spec.specType == "02") && otherDict.ContainsKey(desc))
                {
                    count = otherDict[desc];
                }
                else if (norcalDict.ContainsKey(desc))
                {
                    count = norcalDict[desc];
                }

                long detailTempId = spec.detailTempId;
                long relateDetailTempId = 0;

                // With a detailTempId present, the related id is looked up by that id across all
                // spec groups.
                if (detailTempId != 0)
                {
                   relateDetailTempId=FindRelateDetailTempId(detailTempId, goodsSpecList);
                }
                else if (goodsSpecList != null && goodsSpecList.Length > 0 && !string.IsNullOrEmpty(spec.specName))
                {
                    //octopus没有下发detailTempId的情况的处理逻辑
                    foreach (GoodsSpecInfo info in goodsSpecList)
                    {
                        // Without an id, the spec is matched by specName to a group, then by
                        // detailName against detailDesc to recover both ids.
                        if (info == null || spec.specName != info.specName || info.goodsSpecList == null)
                        {
                            continue;
                        }
                        foreach (GoodsSpecDetail detail in info.goodsSpecList)
                        {
                            if (spec.detailName == detail.detailDesc)
                            {
                                detailTempId = detail.detailTempId;
                                relateDetailTempId = detail.relateDetailTempId;
                                break;
                            }
                        }
                        // This break stops after the first group whose specName matches, even when
                        // none of its details matched, which leaves both ids at zero.
                        break;
                    }
                }
                // Null strings become empty strings so the KDS item never carries null in these
                // fields.
                kdsSpecList.Add(new KDSSpecItem
                {
                    detailTempId = detailTempId,
                    specDetailDesc = desc ?? "",
                    specType = spec.specType ?? "",
                    markupType = spec.markupType ?? "",
                    count = count,
                    relateDetailTempId = relateDetailTempId
                });
            }

            return kdsSpecList;
        }



        /// <summary>
        /// 查找规格信息中的关联细目临时编号
        /// </summary>
        /// <param name="detailTempId">细分临时编号</param>
        /// <param name="goodsSpecList">商品规格列表</param>
        private long FindRelateDetailTempId(long detailTempId, GoodsSpecInfo[] goodsSpecList)
        {
            // Returns 0 for a missing list or a zero id, and also when nothing matches; the first
            // detail with an equal detailTempId in group order wins.
            if (goodsSpecList == null || goodsSpecList.Length == 0 || detailTempId == 0)
            {
                return 0;
            }
            foreach (GoodsSpecInfo info in goodsSpecList)
            {
                if (info == null || info.goodsSpecList == null)
                {
                    continue;
                }
                foreach (GoodsSpecDetail detail in info.goodsSpecList)
                {
                    if (detailTempId == detail.detailTempId)
                    {
                        return detail.relateDetailTempId;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// 更新Table中的划菜数据
        /// </summary>
        private void UpdateFinishStateToTable(KDSDishFinishReqData req, TableDetail t)
        {
            // thirdDetailNo values of the operated dishes, used below to clear sendThirdDetailNo
            // on items this request does not finish.
            List<string> SendThirdDetailList = new List<string>();

            if (req.dishOperateList != null && req.dishOperateList.Count > 0)
            {
                for (int j = 0; j < req.dishOperateList.Count; j++)
                {
                    SendThirdDetailList.Add(req.dishOperateList[j].thirdDetailNo);
                }
            }

            // orderList holds the same JToken instances as jobject, so writes to its elements
            // change jobject, which is serialized back into detailJson at the end.
            var jobject = JObject.Parse(t.detailJson);
            var orderList = jobject.Value<JToken>("orderlist").ToList();

            // Only a table whose stored thirdOrderNo equals the request's is changed; otherwise
            // detailJson is written back with the same content.
            if (jobject.Value<string>("thirdOrderNo").Equals(req.thirdOrderNo))
            {
                for (int i = 0; i < orderList.Count; i++)
                {

                    // Items named in finishThirdDetailList are finished; all others only get their
                    // send marker and their sub-items checked.
                    if (req.finishThirdDetailList.Contains(orderList[i]["thirdDetailNo"].ToString()))
                    {
                        #region 已完成菜处理
                        //设置成已完成
                        //清空已计算本次完成数量
                        //Kds设置
                        if ((orderList[i]["_goodsok"] != null && orderList[i]["_goodsok"].Value<bool>() == false) || orderList[i]["dishFinishTm"] == null)
                        {
                            orderList[i]["dishFinishTm"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        orderList[i]["_goodsok"] = true;
                        orderList[i]["completeCount"] = 0;

                        // Finishing a package (isPackageGoods "1") finishes every sub-item in
                        // _pkgdeltaillst by the same rules.
                        if (orderList[i]["isPackageGoods"] != null && orderList[i]["isPackageGoods"].ToString() == "1" && orderList[i]["_pkgdeltaillst"] != null)
                        {
                            //修改为完成
                            var detailList = orderList[i]["_pkgdeltaillst"].ToList();
                            for (int j = 0; j < detailList.Count; j++)
                            {
                                // && binds tighter than ||, so this is the same test as for the
                                // parent: explicitly unfinished, or no finish time.
                                if (detailList[j]["_goodsok"] != null && detailList[j]["_goodsok"].Value<bool>() == false || detailList[j]["dishFinishTm"] == null)
                                {
                                    detailList[j]["dishFinishTm"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                detailList[j]["_goodsok"] = true;
                                detailList[j]["completeCount"] = 0;
                            }
                        }
                        #endregion 
                    }
                    else
                    {
                        #region 未完成菜处理

                        //标记为 未完成变为完成
                        if (SendThirdDetailList.Contains(orderList[i]["thirdDetailNo"].ToString()) && orderList[i]["sendThirdDetailNo"] != null && !string.IsNullOrEmpty(orderList[i]["sendThirdDetailNo"].ToString()))
                        {
                            // sendThirdDetailNo is cleared only for operated dishes that already
                            // carry a non-empty value.
                            orderList[i]["sendThirdDetailNo"] = "";
                        }

                        // Sub-items are checked one by one here, so parts of a package can be
                        // finished while the package item itself is not marked finished by this
                        // branch.
                        if (orderList[i]["_pkgdeltaillst"] != null)
                        {
                            var detailList = orderList[i]["_pkgdeltaillst"].ToList();
                            for (int j = 0; j < detailList.Count; j++)
                            {
                                //Kds设置
                                if (req.finishThirdDetailList.Contains(detailList[j]["thirdDetailNo"].ToString()))
                                {
                                    //修改为完成
                                    if (detailList[j]["_goodsok"] != null && detailList[j]["_goodsok"].Value<bool>() == false || detailList[j]["dishFinishTm"] == null)
                                    {
                                        detailList[j]["dishFinishTm"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    detailList[j]["_goodsok"] = true;
                                    detailList[j]["completeCount"] = 0;
                                }

                                //标记为 未完成变为完成
                                if (SendThirdDetailList.Contains(detailList[j]["thirdDetailNo"].ToString()) && detailList[j]["sendThirdDetailNo"] != null && !string.IsNullOrEmpty(detailList[j]["sendThirdDetailNo"].ToString()))
                                {
                                    detailList[j]["sendThirdDetailNo"] = "";
                                }
                            }
                        }
                        #endregion 
                    }
                }
            }
            t.detailJson = JsonConvert.SerializeObject(jobject);
        }

        /// <summary>
        /// Copies the dish finish state saved in a FinishOrder's detailCxt onto the table's order
        /// items. Each saved entry is matched to an item by thirdDetailNo or by its short detailNo,
        /// and sub-items in _pkgdeltaillst are searched only for items that did not match
        /// themselves. Any exception is caught and only its message is logged; one thrown before
        /// the reserialization leaves detailJson as it was.
        /// </summary>
        private void UpdateFinishStateToTableByOrder(FinishOrder finishOrder,TableDetail t)
        {
            try
            {
                var finishOrderKData = new FinishOrderKdsData()
                {
                    orderNo = finishOrder.orderNo,
                    KdsDetail = new List<FinishOrderKdsDetail>()
                };

                if (!string.IsNullOrEmpty(finishOrder.detailCxt))
                {
                    // A non-empty detailCxt replaces the default, so an empty one leads to the
                    // early return below.
                    finishOrderKData = JsonConvert.DeserializeObject<FinishOrderKdsData>(finishOrder.detailCxt);
                }

                // No saved entries means nothing to copy, so the table JSON is neither parsed nor
                // rewritten.
                if (finishOrderKData.KdsDetail.Count == 0)
                {
                    return;
                }

                var jobject = JObject.Parse(t.detailJson);
                var orderList = jobject.Value<JToken>("orderlist").ToList();

                //升级期间出现的不完整数据需要回写到外卖订单
                bool needUpdateFinishOrder = false;

                for (int i = 0; i < finishOrderKData.KdsDetail.Count; i++)
                {
                    var fDetail = finishOrderKData.KdsDetail[i];
                    for (int j = 0; j < orderList.Count; j++)
                    {
                        // isShortNo marks a match through detailNo rather than thirdDetailNo; such
                        // saved entries are later rewritten to the thirdDetailNo.
                        var isShortNo = fDetail.detailNo == orderList[j]["detailNo"].ToString();
                        if (fDetail.detailNo == orderList[j]["thirdDetailNo"].ToString() || isShortNo)
                        {
                            // Both finished and unfinished states are copied: _goodsok follows
                            // dishHasFinish "1" and completeCount is parsed with ParseIntDef,
                            // while dishFinishTm is only written for finished dishes.
                            orderList[j]["_goodsok"] = fDetail.dishHasFinish == "1";
                            orderList[j]["completeCount"] = ParseIntDef(fDetail.completeCount);
                            if (fDetail.dishHasFinish == "1")
                            {
                                orderList[j]["dishFinishTm"] = fDetail.dishFinishTm;
                                // A finished package also marks all its sub-items finished with
                                // the parent's finish time.
                                if (orderList[j]["isPackageGoods"] != null && orderList[j]["isPackageGoods"].ToString() == "1" && orderList[j]["_pkgdeltaillst"] != null)
                                {
                                    //修改为完成
                                    var detailList = orderList[j]["_pkgdeltaillst"].ToList();
                                    for (int k = 0; k < detailList.Count; k++)
                                    {
                                        detailList[k]["_goodsok"] = true;
                                        detailList[k]["completeCount"] = 0;
                                        detailList[k]["dishFinishTm"] = fDetail.dishFinishTm;
                                    }
                                }
                            }
                            if (isShortNo)
                            {
                                // Example: a saved entry with detailNo "5" matching an item whose
                                // detailNo is 5 and thirdDetailNo is "T5" is changed to "T5", and
                                // the flag makes the record be saved.
                                if (!string.IsNullOrEmpty(orderList[j]["thirdDetailNo"].ToString()))
                                {
                                    //修改成有第三方no的detailNo
                                    finishOrderKData.KdsDetail[i].detailNo = orderList[j]["thirdDetailNo"].ToString();
                                    needUpdateFinishOrder = true;
                                }
                            }
                        }
                        else if (orderList[j]["_pkgdeltaillst"] != null)
                        {
                            // Sub-items get the same copy of state and number rewrite, with no
                            // further cascade.
                            var pkgDetailList = orderList[j]["_pkgdeltaillst"].ToList();

                            for (int k = 0; k < pkgDetailList.Count; k++)
                            {
                                var pkgIsShortNo = fDetail.detailNo == pkgDetailList[k]["detailNo"].ToString();
                                if (fDetail.detailNo == pkgDetailList[k]["thirdDetailNo"].ToString() || pkgIsShortNo)
                                {
                                    pkgDetailList[k]["_goodsok"] = fDetail.dishHasFinish == "1";
                                    pkgDetailList[k]["completeCount"] = ParseIntDef(fDetail.completeCount);
                                    if (fDetail.dishHasFinish == "1")
                                    {
                                        pkgDetailList[k]["dishFinishTm"] = fDetail.dishFinishTm;
                                    }

                                    if (pkgIsShortNo)
                                    {
                                        if (!string.IsNullOrEmpty(pkgDetailList[k]["thirdDetailNo"].ToString()))
                                        {
                                            //修改成有第三方no的detailNo
                                            finishOrderKData.KdsDetail[i].detailNo = pkgDetailList[k]["thirdDetailNo"].ToString();
                                            needUpdateFinishOrder = true;
                                        }
                                    }
                                }
                                
                            }
                        }
                    }
                }

                // The table is updated first, and the FinishOrder record is saved only when some
                // short number was rewritten.
                t.detailJson = JsonConvert.SerializeObject(jobject);
                //反结账后会清空detailCxt后 //需回写划菜详情到FinishOrder 只处理一次
                if (needUpdateFinishOrder)
                {
                    finishOrder.detailCxt = JsonConvert.SerializeObject(finishOrderKData);
                    // Persists the rewritten detailCxt, so a later sync matches these entries by
                    // thirdDetailNo directly.
                    KdsCacheData.SetFinishOrderDetailCxt(finishOrder);
                }
                
            }
            catch (Exception ex)
            {
                Log.Write(LogType.KDS, "反结账后KDS划菜数据同步", ex.Message);
            }
        }

        /// <summary>
        /// 修改完成数量
        /// </summary>
        private void ChangeCompleteNumToTable(KDSCompleteNumReqData req, TableDetail t)
        {
            // Only applied when thirdOrderNo matches; the request's completeCount string is stored
            // on the item as it is.
            var jobject = JObject.Parse(t.detailJson);
            var orderList = jobject.Value<JToken>("orderlist").ToList();
            if (jobject.Value<string>("thirdOrderNo").Equals(req.thirdOrderNo))
            {
                for (int i = 0; i < orderList.Count; i++)
                {
                    if (req.thridDetailNo == orderList[i]["thirdDetailNo"].ToString())
                    {
                        orderList[i]["completeCount"] = req.completeCount;
                        // Reaching the ordered quantity marks the dish finished, e.g.
                        // completeCount "3" with goodsNm "3" or "2"; a lower count never resets
                        // _goodsok to false.
                        if (!string.IsNullOrEmpty(req.completeCount) && !string.IsNullOrEmpty(req.goodsNm) && float.Parse(req.completeCount) >= float.Parse(req.goodsNm))
                        {
                            orderList[i]["_goodsok"] = true;
                        }
                        // A top-level match ends the whole search.
                        break;
                    }
                    else
                    {
                        if (orderList[i]["_pkgdeltaillst"] != null)
                        {
                            var detailList = orderList[i]["_pkgdeltaillst"].ToList();
                            for (int j = 0; j < detailList.Count; j++)
                            {
                                if (req.thridDetailNo == detailList[j]["thirdDetailNo"].ToString())
                                {
                                    detailList[j]["completeCount"] = req.completeCount;
                                    if (!string.IsNullOrEmpty(req.completeCount) && !string.IsNullOrEmpty(req.goodsNm) && float.Parse(req.completeCount) >= float.Parse(req.goodsNm))
                                    {
                                        detailList[j]["_goodsok"] = true;
                                    }
                                    // This break leaves only the sub-item loop; the outer loop
                                    // goes on scanning later items.
                                    break;
                                }

                            }

                        }
                    }
                }
            }
            t.detailJson = JsonConvert.SerializeObject(jobject);
        }

        /// <summary>
        /// Changes an item's goodsNumber, adjusts the table's orderAmt by the price difference in
        /// fen, then writes an operation log. Nothing is written back when the item is not found,
        /// is rejected, or both identifiers are empty.
        /// </summary>
        private void KDSChangeDishCountToTable(KDSChangeDishCountReqData req, TableDetail t)
        {
            var jobject = JObject.Parse(t.detailJson);
            var orderList = jobject.Value<JToken>("orderlist").ToList();

            string goodsName = "";
            string goodsNumberOld = "";
            int goodsPrice = 0;
            bool isFind = false;

            if (jobject.Value<string>("thirdOrderNo").Equals(req.thirdOrderNo))
            {
                for (int i = 0; i < orderList.Count; i++)
                {
                    // An item matches by a non-empty thirdDetailNo or by a positive detailNo
                    // compared as text; the first match wins.
                    bool condition1 = !string.IsNullOrEmpty(req.thirdDetailNo) && orderList[i]["thirdDetailNo"] != null && orderList[i]["thirdDetailNo"].ToString() == req.thirdDetailNo;
                    bool condition2 = req.detailNo > 0 && orderList[i]["detailNo"] != null && orderList[i]["detailNo"].ToString() == req.detailNo.ToString();
                    if (condition1 || condition2)
                    {
                        isFind = true;
                        // Items with a non-zero calcModel are rejected: the method logs and
                        // returns before anything is changed or written back.
                        if (orderList[i]["calcModel"] != null && orderList[i]["calcModel"].ToString() != "0")
                        {
                            Log.Write(LogType.KDS, "KDS修改菜品数量", "不支持修改预包装商品的数量！");
                            return;
                        }

                        goodsNumberOld = orderList[i]["goodsNumber"].ToString();
                        orderList[i]["goodsNumber"] = req.goodsCount.ToString();
                        goodsName = orderList[i]["specGoodsName"].ToString();
                        // Unit price in fen: for discounted items cashierDisPrice is multiplied by
                        // 100 via Multiply, otherwise goodsPrice is taken as already in fen.
                        if (orderList[i]["isGoodsDiscount"] != null && Convert.ToBoolean(orderList[i]["isGoodsDiscount"]))
                        {
                            goodsPrice = int.Parse(Multiply(orderList[i]["cashierDisPrice"].ToString(), "100", "")); //单位为分
                        }
                        else
                        {
                            goodsPrice = Convert.ToInt32(orderList[i]["goodsPrice"]); //单位为分
                        }
                        break;
                    }
                }
            }

            // These checks run after the scan; with both identifiers empty no item can match, so
            // this message takes precedence over the not-found one. A thirdOrderNo mismatch also
            // ends as not found.
            if (string.IsNullOrEmpty(req.thirdDetailNo) && req.detailNo == 0)
            {
                throw new Exception("商品详情编号不能为空");
            }
            if (!isFind)
            {
                throw new Exception("未找到对应的商品");
            }

            // Delta in fen = (new count − old count) × unit price; e.g. old 2, new 3, price 1500
            // gives 1500, and reducing to 1 gives −1500.
            var price = Convert.ToInt32(double.Parse(Multiply((req.goodsCount - double.Parse(goodsNumberOld)).ToString(), goodsPrice.ToString(), ""))); //单位为分
            t.detailJson = JsonConvert.SerializeObject(jobject);

            var jstatus = JObject.Parse(t.statusJson);
            // orderAmt is turned into fen, the delta added, and the sum converted back with
            // FenToYuan; e.g. 45 becomes 4500 fen, plus 1500 gives 6000 fen before conversion.
            jstatus["orderAmt"] = FenToYuan((int.Parse(Multiply(jstatus["orderAmt"].ToString(), "100", "")) + price).ToString()); //修改消费金额
            t.statusJson = JsonConvert.SerializeObject(jstatus);

            //日志
            try
            {
                // A failure while logging is only written to the KDS log; the quantity and amount
                // changes above stay in place.
                var log = new OptRecord();
                log.cashierId = "(KDS)" + req.appSn;
                log.orderNo = req.orderNo;
                log.tableId = req.tableEvmemexId;
                log.title = "修改数量";
                log.cxt = "菜品{" + goodsName + "，原数量(" + goodsNumberOld + ")，新数量(" + req.goodsCount.ToString() + ")}";
                MealCacheData.AddLog(log);
            }
            catch (Exception e)
            {
                Log.Write(LogType.KDS, "KDS修改商品数量日志", e.Message);
            }
        }

        /// <summary>
        /// 划菜撤销修改已划菜数
        /// </summary>
        private void CancelKDSDishStatusToTable(CancelKDSDishReqData req, TableDetail t)
        {
            // Undoes finishing: listed items and sub-items get _goodsok false and completeCount 0,
            // while dishFinishTm is left in place.
            var jobject = JObject.Parse(t.detailJson);
            var orderList = jobject.Value<JToken>("orderlist").ToList();
            if (jobject.Value<string>("thirdOrderNo").Equals(req.thirdOrderNo))
            {
                for (int i = 0; i < orderList.Count; i++)
                {
                    if (req.thirdDetailList.Contains(orderList[i]["thirdDetailNo"].ToString()))
                    {
                        orderList[i]["_goodsok"] = false;
                        orderList[i]["completeCount"] = 0;
                    }
                    // Sub-items are checked for every item, whether or not the parent was listed,
                    // so a single package part can be reset.
                    if (orderList[i]["_pkgdeltaillst"] != null)
                    {
                        var detailList = orderList[i]["_pkgdeltaillst"].ToList();
                        for (int j = 0; j < detailList.Count; j++)
                        {
                            if (req.thirdDetailList.Contains(detailList[j]["thirdDetailNo"].ToString()))
                            {
                                detailList[j]["_goodsok"] = false;
                                detailList[j]["completeCount"] = 0;
                            }
                        }
                    }
                }
            }
            t.detailJson = JsonConvert.SerializeObject(jobject);
        }

        /// <summary>
        /// 保存Kds下发订单之前执行的菜品划菜状态
        /// </summary>
        private void SaveFinishOrderDetailForKDSOrder(KDSOrder order)
        {
            //从KDS收银机下发
            var finishDetails = new List<FinishOrderKdsDetail>();
            // Merges the finish states of an incoming KDS order into the FinishOrder record keyed
            // by thirdOrderNo, or by orderNo when that is empty, creating the record when none
            // exists.
            var finishOrderKData = new FinishOrderKdsData()
            {
                orderNo = !string.IsNullOrEmpty(order.thirdOrderNo) ? order.thirdOrderNo : order.orderNo.ToString(),
                KdsDetail = new List<FinishOrderKdsDetail>(),
               
            };
            //所有菜品的已划菜数保存
            var finisOrder = KdsCacheData.GetFinishOrderWithNoneOrderCxtByNo(order.orderNo.ToString(), order.thirdOrderNo);
            // An existing detailCxt replaces the empty default, so earlier entries are kept and
            // merged into.
            if (finisOrder != null && !string.IsNullOrEmpty(finisOrder.detailCxt))
            {
                finishOrderKData = JsonConvert.DeserializeObject<FinishOrderKdsData>(finisOrder.detailCxt);
            }

            for (int i = 0; i < order.detailList.Count; i++)
            {
                // Items with a thirdDetailNo are keyed by it and also carry their detailNo as
                // shortNo; items with only a positive detailNo are keyed by that number; items
                // with neither are skipped.
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo))
                {

                    var finishDetail = new FinishOrderKdsDetail();
                    finishDetail.shortNo = order.detailList[i].detailNo;
                    finishDetail.detailNo = order.detailList[i].thirdDetailNo;
                    finishDetail.completeCount = order.detailList[i].alreadyMakedCount.ToString();
                    finishDetail.dishHasFinish = order.detailList[i].dishHasFinish;
                    // Every collected entry is stamped with the current time; the merge below
                    // decides whether that time is kept.
                    finishDetail.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    finishDetails.Add(finishDetail);

                    if (order.detailList[i].isPackageGoods == "1")
                    {
                        //套餐明细信息
                        for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                        {
                            var finishPkgDetail = new FinishOrderKdsDetail();
                            // A package sub-item's key ends up as its thirdDetailNo when present,
                            // else its detailNo as text when positive.
                            var detailNo = order.detailList[i].packageDetailList[j].detailNo > 0 ? order.detailList[i].packageDetailList[j].detailNo.ToString() : order.detailList[i].packageDetailList[j].thirdDetailNo;
                            if (!string.IsNullOrEmpty(order.detailList[i].packageDetailList[j].thirdDetailNo))
                            {
                                detailNo = order.detailList[i].packageDetailList[j].thirdDetailNo;
                            }

                            finishPkgDetail.detailNo = detailNo;
                            finishPkgDetail.shortNo = order.detailList[i].packageDetailList[j].detailNo;
                            finishPkgDetail.dishHasFinish = order.detailList[i].packageDetailList[j].dishHasFinish;
                            finishPkgDetail.completeCount = order.detailList[i].packageDetailList[j].alreadyMakedCount.ToString();
                            finishPkgDetail.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            finishDetails.Add(finishPkgDetail);
                        }
                    }
                }
                else if (order.detailList[i].detailNo > 0)
                {
                    var finishDetail = new FinishOrderKdsDetail();
                    finishDetail.detailNo = order.detailList[i].detailNo.ToString();
                    finishDetail.completeCount = order.detailList[i].alreadyMakedCount.ToString();
                    finishDetail.dishHasFinish = order.detailList[i].dishHasFinish;
                    finishDetail.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    finishDetails.Add(finishDetail);

                    if (order.detailList[i].isPackageGoods == "1")
                    {
                        //套餐明细信息
                        for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                        {
                            var finishPkgDetail = new FinishOrderKdsDetail();
                            finishPkgDetail.detailNo = order.detailList[i].packageDetailList[j].detailNo.ToString();
                            finishPkgDetail.dishHasFinish = order.detailList[i].packageDetailList[j].dishHasFinish;
                            finishPkgDetail.completeCount = order.detailList[i].packageDetailList[j].alreadyMakedCount.ToString();
                            finishPkgDetail.dishFinishTm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            finishDetails.Add(finishPkgDetail);
                        }
                    }
                }
            }


            // An existing entry matches by detailNo or by the new entry's shortNo; its count and
            // state are overwritten, and its finish time only when it was unfinished or had none,
            // so a first finish time survives repeated pushes. Unmatched entries are appended.
            for (int i = 0; i < finishDetails.Count; i++)
            {
                bool has = false;
                for (int j = 0; j < finishOrderKData.KdsDetail.Count; j++)
                {
                    if (finishOrderKData.KdsDetail[j].detailNo == finishDetails[i].detailNo || finishOrderKData.KdsDetail[j].detailNo == finishDetails[i].shortNo.ToString())
                    {
                        finishOrderKData.KdsDetail[j].completeCount = finishDetails[i].completeCount;
                        if (finishOrderKData.KdsDetail[j].dishHasFinish != "1" || string.IsNullOrEmpty(finishOrderKData.KdsDetail[j].dishFinishTm))
                        {
                            finishOrderKData.KdsDetail[j].dishFinishTm = finishDetails[i].dishFinishTm;
                        }
                        finishOrderKData.KdsDetail[j].dishHasFinish = finishDetails[i].dishHasFinish;
                        has = true;
                        break;
                    }
                }
                if (!has)
                {
                    finishOrderKData.KdsDetail.Add(finishDetails[i]);
                }
            }

            // A new record is first saved through SaveSyncOrders with an empty detailCxt, then
            // given the merged data by SetFinishOrderDetailCxt below.
            if (finisOrder == null)
            {
                finisOrder = new FinishOrder()
                {
                    res1 = "",
                    detailCxt = "",
                    orderCxt = "",
                    orderNo = !string.IsNullOrEmpty(order.thirdOrderNo) ? order.thirdOrderNo : order.orderNo.ToString(),
                    orderState = order.orderState,
                    orderTm = order.payTm,
                    src = "2",
                    ver = "1"
                };
                KdsCacheData.SaveSyncOrders(new List<FinishOrder>() { finisOrder });
            }

            finisOrder.detailCxt = JsonConvert.SerializeObject(finishOrderKData);
            KdsCacheData.SetFinishOrderDetailCxt(finisOrder);
        }
        #endregion
    }
}
