/*
 * Builds kitchen slips from KDS dish operations and sends them either to local printing or to a
 * configured printer through the HTML-bound print component. Both print paths read per-device
 * printer settings cached under "kitchenPrint_" plus the device serial. They parse the device
 * type, beep count, target and paper width, and they stop when there is no usable target, unless
 * the type is "3". Order lines are matched to operation records by third-party or numeric detail
 * number, and only lines whose operation allows printing are kept. Strings returned by local
 * printing are gathered and combined into one result.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;
using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace CashRegisterAppMealService
{
    /// <summary>
    /// KDS业务服务
    /// </summary>
    public partial class KdsBusiness
    {
        /// <summary>
        /// Builds a slip for scene "01" or "02" from the order lines that appear in the request's
        /// operation list. Returns the local print result for device type "3" and an empty string
        /// in every other case, including each early exit.
        /// </summary>
        private string KDSOrderOperateSceneTypePrint(KDSDishFinishReqData req, KDSOrder order)
        {
            string ret = string.Empty;

            // A request-level canPrint of "0" blocks the whole slip before any lookup is done.
            if (req.canPrint == "0")
            {
                return ret;
            }

            if (req.operateSceneType != "01" &&
                req.operateSceneType != "02")
                return ret;

            // 检查 dishOperateList 是否存在
            if (req.dishOperateList == null || req.dishOperateList.Count == 0)
                return ret;

            // 检查 order 是否存在，以及 order.detailList 是否存在
            if (order == null || order.detailList == null)
                return ret;

            // The printer settings are a JSON object cached per device serial. With nothing cached
            // there is no printer, so nothing is printed.
            string kdsPrintType = CommCacheData.getItem("kitchenPrint_" + req.appSn);
            if (string.IsNullOrEmpty(kdsPrintType))
            {
                return ret;
            }
            JToken jt = JToken.Parse(kdsPrintType);
            string devicetype = jt["_deviceType"].ToString();
            // An empty beep count means no beeps. Any other value must parse as an integer, or
            // int.Parse throws.
            int call_times = string.IsNullOrEmpty(jt["_beepTimes"].ToString()) ? 0 : int.Parse(jt["_beepTimes"].ToString());
            // Type "1" addresses the printer by IP, and every other type addresses it by name.
            string deivce_no = devicetype == "1" ? jt["_deviceIp"].ToString() : jt["_deviceName"].ToString();
            // The paper width must always be numeric; an empty value makes int.Parse throw.
            int paper_width = int.Parse(jt["_paperWidth"].ToString());
     
            // An empty target or the placeholder "无" means no printer is set. That ends the print,
            // except for type "3", whose local path needs no target.
            if (string.IsNullOrEmpty(deivce_no) || "无".Equals(deivce_no))
            {
                if (devicetype != "3")
                {
                    return ret;
                }
            }

            // The guard above already limits the scene type to "01" or "02", so one of the two
            // titles is always chosen here.
            string title = req.operateSceneType == "01" ?
                "【配菜单】" :
                (req.operateSceneType == "02" ? "【制作单】" : "");

            if (string.IsNullOrEmpty(title))
                return ret;

            KitChenGoodsComplatePrintData printData2 = new KitChenGoodsComplatePrintData();
            printData2.title = title;

            // Only one order number is filled in: the internal number when it is positive,
            // otherwise the third-party one. The log below prints whichever one is set.
            if (order.orderNo > 0)
            {
                printData2.orderNo = order.orderNo.ToString();
            }
            else
            {
                printData2.thirdOrderNo = order.thirdOrderNo;
            }
            printData2.userMemo = order.userMemo;
            // A meal code "A12" prints as "#A12". Orders flagged isMealOrder "1" print no meal
            // code at all.
            printData2.mealCode = !string.IsNullOrEmpty(order.mealCode) ? "#" + order.mealCode : "";
            printData2.channelType = order.channelType;
            printData2.orderType = order.orderType;
            if (order.isMealOrder == "1")
            {
                printData2.mealCode = "";
            }
            printData2.tableName = order.tableTermName;
            printData2.appSn = req.appSn;

            // 打印说明采用:设备编号+打印时间
            printData2.printDesc = req.appSn + " (" + DateTime.Now.ToString("MM-dd HH:mm:ss") + ")";

            // 自取的，取单号
            if (string.IsNullOrEmpty(printData2.tableName) && !string.IsNullOrEmpty(order.termName))
            {
                // For channel types "00", "05" and "06" with no table, the terminal name takes the
                // table slot.
                if (order.channelType == "00" ||
                    order.channelType == "05" ||
                    order.channelType == "06")
                {
                    printData2.tableName = order.termName;
                }
            }

            // Indexes the operations by detail number string, so each order line can find its
            // operation in one lookup.
            Dictionary<string, DishOperateData> detailNoDatas = new Dictionary<string, DishOperateData>();

            foreach (DishOperateData dishOperate in req.dishOperateList)
            {
                if (!string.IsNullOrEmpty(dishOperate.thirdDetailNo))
                {
                    // A third-party key always overwrites an earlier entry, while a numeric key is
                    // added only if it is still free. For operation A{thirdDetailNo "T1", detailNo
                    // 5} followed by B{thirdDetailNo "", detailNo 5}, both "T1" and "5" map to A.
                    detailNoDatas[dishOperate.thirdDetailNo] = dishOperate;
                }
                if (dishOperate.detailNo > 0)
                {
                    if (!detailNoDatas.ContainsKey(dishOperate.detailNo.ToString()))
                    {
                        detailNoDatas[dishOperate.detailNo.ToString()] = dishOperate;
                    }
                }
            }

            List<KitChenGoodsComplateBeans> detailList = new List<KitChenGoodsComplateBeans>();
            for (int i = 0; i < order.detailList.Count; i++)
            {
                // 已退菜的菜品无需打印
                if (order.detailList[i].dishState == "0")
                {
                    continue;
                }
                // A package line becomes a header bean carrying the package name and prices, with
                // its matched children in pkgList. A package flag with a null or empty child list
                // falls through to the plain-line branch.
                if (order.detailList[i].isPackageGoods == "1" &&
                    order.detailList[i].packageDetailList != null && order.detailList[i].packageDetailList.Count > 0)
                {
                    KitChenGoodsComplateBeans kitChenGoodsComplateBeans = new KitChenGoodsComplateBeans();
                    kitChenGoodsComplateBeans.goodsPrice = order.detailList[i].goodsPrice;
                    kitChenGoodsComplateBeans.cashierDisPrice = order.detailList[i].cashierDisPrice;
                    kitChenGoodsComplateBeans.pkgName = order.detailList[i].goodsName;
                    kitChenGoodsComplateBeans.dishHasPackage = order.detailList[i].dishHasPackage;
                    List<KitChenGoodsComplateBeans> list = new List<KitChenGoodsComplateBeans>();
                    for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                    {
                        KDSOrderDetail packageItem = order.detailList[i].packageDetailList[j];

                        // The lookup key is the third-party detail number when present, else the
                        // numeric one. If that key misses and the numeric detail number is
                        // positive, the numeric string is tried as a fallback.
                        string detailNo = !string.IsNullOrEmpty(packageItem.thirdDetailNo) ? packageItem.thirdDetailNo : packageItem.detailNo.ToString();
                        DishOperateData dishOperateData = null;

                        if (!detailNoDatas.TryGetValue(detailNo, out dishOperateData))
                        {
                            if (packageItem.detailNo > 0)
                            {
                                detailNoDatas.TryGetValue(packageItem.detailNo.ToString(), out dishOperateData);
                            }
                        }

                        // A child is kept only when an operation matched it and that operation's
                        // canPrint is not "0". Counts use the format "0.###", so 2 prints "2", 1.5
                        // prints "1.5" and 0.12345 prints "0.123".
                        if (dishOperateData != null && dishOperateData.canPrint != "0")
                        {
                            list.Add(new KitChenGoodsComplateBeans()
                            {
                                goodsName = packageItem.goodsName,
                                complateCount = dishOperateData.currentChangeCount.ToString("0.###"),
                                remainingCount = dishOperateData.currentRemainingCount.ToString("0.###"),
                                specText = packageItem.specTxt,
                                practiceTxt = packageItem.practiceTxt,
                                dishUserMemo = packageItem.dishUserMemo,
                                detailNo = detailNo,
                                goodsUnit = packageItem.stockZhUnit,
                                goodsPrice = packageItem.goodsPrice,
                                cashierDisPrice = packageItem.cashierDisPrice
                            });
                        }
                    }
                    kitChenGoodsComplateBeans.pkgList = list.ToArray();
                    // A package whose children were all filtered out is dropped rather than
                    // printed as an empty header.
                    if (kitChenGoodsComplateBeans.pkgList.Length != 0)
                        detailList.Add(kitChenGoodsComplateBeans);
                }
                else
                {
                    // Plain lines use the same key choice, fallback and canPrint rule as package
                    // children.
                    string detailNo = !string.IsNullOrEmpty(order.detailList[i].thirdDetailNo) ? order.detailList[i].thirdDetailNo : order.detailList[i].detailNo.ToString();
                    DishOperateData dishOperateData = null;

                    if (!detailNoDatas.TryGetValue(detailNo, out dishOperateData))
                    {
                        if (order.detailList[i].detailNo > 0)
                        {
                            detailNoDatas.TryGetValue(order.detailList[i].detailNo.ToString(), out dishOperateData);
                        }
                    }

                    if (dishOperateData != null && dishOperateData.canPrint != "0")
                    {
                        detailList.Add(new KitChenGoodsComplateBeans()
                        {
                            goodsName = order.detailList[i].goodsName,
                            complateCount = dishOperateData.currentChangeCount.ToString("0.###"),
                            remainingCount = dishOperateData.currentRemainingCount.ToString("0.###"),
                            specText = order.detailList[i].specTxt,
                            practiceTxt = order.detailList[i].practiceTxt,
                            dishUserMemo = order.detailList[i].dishUserMemo,
                            detailNo = detailNo,
                            goodsUnit = order.detailList[i].stockZhUnit,
                            dishHasPackage = order.detailList[i].dishHasPackage,
                            goodsPrice = order.detailList[i].goodsPrice,
                            cashierDisPrice = order.detailList[i].cashierDisPrice
                        });
                    }
                }
            }
            printData2.detailList = detailList.ToArray();
            // If no printable line is left after filtering, nothing is printed and the result is
            // empty.
            if (printData2.detailList.Length == 0)
            {
                return ret;
            }
            string printJson2 = JsonConvert.SerializeObject(printData2);
            Log.Write(LogType.Debug, "KDSOrderOperateSceneTypePrint", "场景[" + title + "] 订单号[" + (!string.IsNullOrEmpty(printData2.orderNo) ? printData2.orderNo : printData2.thirdOrderNo) + "] 生成打印数据" );
            // Only the local path returns a value. The device path sends the serialized slip with
            // the beep count and paper width and leaves the result empty.
            if (devicetype == "3")
            {
                // 设备类型3为本地打印，需直接调用打印接口。
                ret = KdsPrint(req.appSn, order, printData2);
            }
            else
            {
                new HtmlEventBound().dishComplatePrint(deivce_no, devicetype, call_times, paper_width, printJson2, true);
            }

            return ret;
        }

        /// <summary>
        /// 场景打印
        /// </summary>
        private static string DishComplatePrintExec(string appSn, KDSOrder order, string printType, string canPrint, List<KDSOrderPrintOperateDetailNo> operateDetailNos, KitChenGoodsComplatePrintData data2)
        {
            // Prints the scene slip in data2 for an order. First, when CheckVersion1 holds, it
            // prints an extra slip from GetDishComplatePrintData. Then it prints data2, whole or
            // split per dish when printType is "01". Returns the combined local print results, or
            // an empty string when nothing was printed locally.
            string ret = string.Empty;

            // Collects the string returned by each local print, so the caller gets all of them
            // from one call.
            List<string> kdsPrintJsonList = new List<string>();

            if (data2 == null)
            {
                return ret;
            }

            // A whole-order canPrint of "0" skips both printing and the call notification.
            if (canPrint == "0" )
            {
                Log.Write(LogType.Debug, "划菜单打印", "订单号[" + (!string.IsNullOrEmpty(data2.orderNo) ? data2.orderNo : data2.thirdOrderNo) + "]，KDS通知整单不出划菜单");
                return ret;
            }
            string kdsPrintType = CommCacheData.getItem("kitchenPrint_" + appSn);
            if (string.IsNullOrEmpty(kdsPrintType))
            {
                //没有设置划菜单打印设备， 需判断是否启用叫号功能， 调用叫号通知
                if (CommCacheData.getItem("kdsCall") == "1" && data2 != null)
                {
                    KdsNotifyCall(order);
                }
                return ret;
            }
            // Parses the settings and checks the target the same way as the scene-type print
            // above, with the same exceptions for a non-numeric width or beep count.
            JToken jt = JToken.Parse(kdsPrintType);
            string devicetype = jt["_deviceType"].ToString();
            int call_times = string.IsNullOrEmpty(jt["_beepTimes"].ToString()) ? 0 : int.Parse(jt["_beepTimes"].ToString());
            string deivce_no = devicetype == "1" ? jt["_deviceIp"].ToString() : jt["_deviceName"].ToString();
            int paper_width = int.Parse(jt["_paperWidth"].ToString());

            if (string.IsNullOrEmpty(deivce_no) || "无".Equals(deivce_no))
            {
                if (devicetype != "3")
                {
                    return ret;
                }
            }
			
			// The extra slip is printed before data2 and outside the lock. A null result from
			// GetDishComplatePrintData just skips it.
			if (CheckVersion1())
			{
                KitChenGoodsComplatePrintData printData1 = GetDishComplatePrintData(appSn, order);
                if (printData1 != null)
                {
                    string printJson1 = JsonConvert.SerializeObject(printData1);
                    if (devicetype == "3")
                    {
                        // 设备类型3为本地打印，需直接调用打印接口。
                        string tempRet = KdsPrint(appSn, order, printData1);
                        if (!string.IsNullOrEmpty(tempRet))
                        {
                            kdsPrintJsonList.Add(tempRet);
                        }
                    }
                    else
                    {
                        new HtmlEventBound().dishComplatePrint(deivce_no, devicetype, call_times, paper_width, printJson1, true);
                    }
                }
			}

            // data2 was already checked for null at the top, so this block always runs.
            if (data2 != null)
            {
                // 需要确保，一次只能执行一个打印过程，否则非同步时，数据顺序打印可能会不正常
                lock (_printLocker)
                {
                    // GetPrintStrByData2 rewrites detail numbers inside data2 itself before
                    // serializing. After this call, data2 holds third-party numbers wherever the
                    // operation list mapped them.
                    string printJson2 = GetPrintStrByData2(data2, operateDetailNos);
                    // The comparison uses the rewritten but still unfiltered JSON against the
                    // single _lastPrintJsonStr shared by all calls, so only a repeat of the most
                    // recent slip is caught. Returning here also skips the call notification
                    // below.
                    if (printJson2.Equals(_lastPrintJsonStr))
                    {
                        Log.Write(LogType.Stdout, "划菜单重复打印", printJson2);
                        return BuildKdsPrintJson(kdsPrintJsonList);
                    }
                    // The JSON is recorded before filtering, so a later identical request is
                    // skipped even if this one ends up printing nothing.
                    _lastPrintJsonStr = printJson2;
                    // 判断有没有划菜数据
                    if (operateDetailNos != null)
                    {
                        // Only operations with canPrint "0" are passed on, and every line matching
                        // them is removed. A non-null but empty list removes nothing, and a null
                        // operateDetailNos skips filtering entirely.
                        IEnumerable<KDSOrderPrintOperateDetailNo> canPrintList = operateDetailNos.Where(e => e.canPrint == "0");
                        // Deserializing gives a fresh copy, so the filter's changes do not touch
                        // data2.
                        var datacanPrint = JsonConvert.DeserializeObject<KitChenGoodsComplatePrintData>(printJson2);
                        printJson2 = GetPrintStrByData2_CanPrint(datacanPrint, canPrintList.ToList());
                        // An empty result means every line was blocked or data2 had none. In that
                        // case only the results gathered so far are returned.
                        if (string.IsNullOrEmpty(printJson2))
                        {
                            Log.Write(LogType.Debug, "划菜单打印", "订单号[" + (!string.IsNullOrEmpty(data2.orderNo) ? data2.orderNo : data2.thirdOrderNo) + "]，KDS划菜可打印菜品数量为0");
                            return BuildKdsPrintJson(kdsPrintJsonList);
                        }
                    }

                    // printType "01" prints one slip per dish. A plain line becomes its own slip,
                    // and each child of a package becomes a slip holding the package header with
                    // just that one child.
                    if (printType == "01")
                    {
                        // This loop walks the filtered printJson2, so dishes blocked by canPrint
                        // "0" are left off here too.
                        foreach (KitChenGoodsComplateBeans bean in JsonConvert.DeserializeObject<KitChenGoodsComplatePrintData>(printJson2).detailList)
                        {
                            if (bean.pkgList != null && bean.pkgList.Length > 0)
                            {
                                foreach (KitChenGoodsComplateBeans bean2 in bean.pkgList)
                                {
                                    // Order-level fields are copied from data2 onto every
                                    // single-dish slip, while appSn comes from the argument.
                                    KitChenGoodsComplatePrintData data3 = new KitChenGoodsComplatePrintData()
                                    {
                                        orderNo = data2.orderNo,
                                        thirdOrderNo = data2.thirdOrderNo,
                                        userMemo = data2.userMemo,
                                        mealCode = data2.mealCode,
                                        printDesc = data2.printDesc,
                                        tableName = data2.tableName,
                                        channelType = data2.channelType,
                                        orderType = data2.orderType,
                                        appSn = appSn,
                                        detailList = new KitChenGoodsComplateBeans[] {
                                            new KitChenGoodsComplateBeans()
                                            {
                                                pkgName = bean.pkgName,
                                                goodsUnit = bean.goodsUnit,
                                                goodsPrice = bean.goodsPrice,
                                                cashierDisPrice = bean.cashierDisPrice,
                                                dishHasPackage = bean.dishHasPackage,
                                                pkgList = new KitChenGoodsComplateBeans[]{
                                                new KitChenGoodsComplateBeans()
                                                {
                                                    goodsName = bean2.goodsName,
                                                    complateCount = bean2.complateCount,
                                                    practiceTxt = bean2.practiceTxt,
                                                    remainingCount = bean2.remainingCount,
                                                    specText = bean2.specText,
                                                    dishUserMemo = bean2.dishUserMemo,
                                                    detailNo = bean2.detailNo,
                                                    goodsUnit = bean2.goodsUnit,
                                                    goodsPrice = bean2.goodsPrice,
                                                    cashierDisPrice = bean2.cashierDisPrice
                                                } }
                                            } }
                                    };
                                    string printJson = JsonConvert.SerializeObject(data3);
                                    // Each single-dish slip is printed as soon as it is built, and
                                    // local results are added in print order.
                                    if (devicetype == "3")
                                    {
                                        // 设备类型3为本地打印，需直接调用打印接口。
                                        string tempRet = KdsPrint(appSn, order, data3);
                                        if (!string.IsNullOrEmpty(tempRet))
                                        {
                                            kdsPrintJsonList.Add(tempRet);
                                        }
                                    }
                                    else
                                    {
                                        new HtmlEventBound().dishComplatePrint(deivce_no, devicetype, call_times, paper_width, printJson, true);
                                    }
                                }
                            }
                            else
                            {
                                KitChenGoodsComplatePrintData data3 = new KitChenGoodsComplatePrintData()
                                {
                                    orderNo = data2.orderNo,
                                    thirdOrderNo = data2.thirdOrderNo,
                                    userMemo = data2.userMemo,
                                    mealCode = data2.mealCode,
                                    printDesc = data2.printDesc,
                                    channelType = data2.channelType,
                                    orderType = data2.orderType,
                                    tableName = data2.tableName,
                                    appSn = appSn,
                                    detailList = new KitChenGoodsComplateBeans[] {
                                        new KitChenGoodsComplateBeans()
                                        {
                                            goodsName = bean.goodsName,
                                            complateCount = bean.complateCount,
                                            practiceTxt = bean.practiceTxt,
                                            remainingCount = bean.remainingCount,
                                            specText = bean.specText,
                                            dishUserMemo = bean.dishUserMemo,
                                            detailNo = bean.detailNo,
                                            goodsUnit = bean.goodsUnit,
                                            dishHasPackage = bean.dishHasPackage,
                                            goodsPrice = bean.goodsPrice,
                                            cashierDisPrice = bean.cashierDisPrice
                                        } }
                                };
                                string printJson = JsonConvert.SerializeObject(data3);
                                if (devicetype == "3")
                                {
                                    // 设备类型3为本地打印，需直接调用打印接口。
                                    string tempRet = KdsPrint(appSn, order, data3);
                                    if (!string.IsNullOrEmpty(tempRet))
                                    {
                                        kdsPrintJsonList.Add(tempRet);
                                    }
                                }
                                else
                                {
                                    new HtmlEventBound().dishComplatePrint(deivce_no, devicetype, call_times, paper_width, printJson, true);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (devicetype == "3")
                        {
                            // 设备类型3为本地打印，需直接调用打印接口。
                            string tempRet = KdsPrint(appSn, order, JsonConvert.DeserializeObject<KitChenGoodsComplatePrintData>(printJson2));
                            // Empty local results are not collected, so BuildKdsPrintJson only
                            // joins real results.
                            if (!string.IsNullOrEmpty(tempRet))
                            {
                                kdsPrintJsonList.Add(tempRet);
                            }
                        }
                        else
                        {
                            // The whole-order slip, local or not, is the filtered JSON.
                            new HtmlEventBound().dishComplatePrint(deivce_no, devicetype, call_times, paper_width, printJson2, true);
                        }
                    }
                }


                // The call notification follows a completed print pass and runs outside the lock.
                if (CommCacheData.getItem("kdsCall") == "1" )
                {
                    KdsNotifyCall(order);
                }
            }

            return BuildKdsPrintJson(kdsPrintJsonList);
        }

        /// <summary>
        /// Combines local print results. None gives an empty string, one is returned unchanged, and
        /// several are joined as a JSON array, so "{a}" and "{b}" give "[{a},{b}]".
        /// </summary>
        private static string BuildKdsPrintJson(List<string> printJsonList)
        {
            if (printJsonList == null || printJsonList.Count == 0)
            {
                return string.Empty;
            }

            if (printJsonList.Count == 1)
            {
                return printJsonList[0];
            }

            return "[" + string.Join(",", printJsonList) + "]";
        }

        /// <summary>
        /// Swaps each line's detail number for its third-party number where the operation list maps
        /// it, then serializes. Package children are rewritten but their header is not. data2 is
        /// changed in place, and a null or empty list leaves all numbers as they are.
        /// </summary>
        private static string GetPrintStrByData2(KitChenGoodsComplatePrintData data2, List<KDSOrderPrintOperateDetailNo> operateDetailNos)
        {
            if (operateDetailNos != null && operateDetailNos.Count > 0)
            {
                for (int k = 0; k < data2.detailList.Length; k++)
                {
                    if (data2.detailList[k].pkgList != null && data2.detailList[k].pkgList.Length > 0)
                    {
                        for (int m = 0; m < data2.detailList[k].pkgList.Length; m++)
                        {
                            data2.detailList[k].pkgList[m].detailNo =
                                    GetPrintStrByData2_CheckThirdDetailNo(operateDetailNos, data2.detailList[k].pkgList[m].detailNo);
                        }
                    }
                    else
                    {
                        data2.detailList[k].detailNo =
                            GetPrintStrByData2_CheckThirdDetailNo(operateDetailNos, data2.detailList[k].detailNo);
                    }
                }
            }

            string printJson = JsonConvert.SerializeObject(data2);
            return printJson;
        }

        /// <summary>
        /// Returns the thirdDetailNo of the first entry whose detailNo equals the given value.
        /// Entries with a detailNo of "0" or empty, and entries without a third-party number, are
        /// skipped; otherwise the value comes back unchanged. With an entry {detailNo "12",
        /// thirdDetailNo "T9"}, "12" becomes "T9" and "13" stays "13".
        /// </summary>
        private static string GetPrintStrByData2_CheckThirdDetailNo(List<KDSOrderPrintOperateDetailNo> operateDetailNos, string thirdDetailNo)
        {
            foreach (var entity in operateDetailNos)
            {
                if (entity.detailNo != "0" &&
                    !string.IsNullOrEmpty(entity.detailNo) &&
                    entity.detailNo == thirdDetailNo &&
                    !string.IsNullOrEmpty(entity.thirdDetailNo))
                {
                    return entity.thirdDetailNo;
                }
            }
            return thirdDetailNo;
        }

        /// <summary>
        /// Removes lines and package children whose detail number equals either number of any entry
        /// in the list. Returns the serialized remainder, or "" when nothing is left, and replaces
        /// data2's detail list in place when something remains.
        /// </summary>
        private static string GetPrintStrByData2_CanPrint(KitChenGoodsComplatePrintData data2, List<KDSOrderPrintOperateDetailNo> operateDetailNos)
        {
            var detailListNew = data2.detailList.ToList();
            // Both loops run from the end, so RemoveAt never shifts an element that is still to be
            // checked.
            for (int i = detailListNew.Count - 1; i > -1; i--)
            {
                if (detailListNew[i].pkgList != null && detailListNew[i].pkgList.Length > 0)
                {
                    var pkgListCheck = detailListNew[i].pkgList.ToList();
                    for (int j = pkgListCheck.Count - 1; j > -1; j--)
                    {
                        // An entry matches on its detailNo or its thirdDetailNo, because after the
                        // rewrite in GetPrintStrByData2 the number on the slip may be either one.
                        if (operateDetailNos.Find(e => (!string.IsNullOrEmpty(e.detailNo) && e.detailNo == pkgListCheck[j].detailNo) || (!string.IsNullOrEmpty(e.thirdDetailNo) && e.thirdDetailNo == pkgListCheck[j].detailNo)) != null)
                        {
                            pkgListCheck.RemoveAt(j);
                        }
                    }
                    // A package whose children were all removed is dropped as a whole; otherwise
                    // its child array is replaced by the survivors.
                    if (pkgListCheck.Count == 0)
                    {
                        detailListNew.RemoveAt(i);
                    }
                    else
                    {
                        detailListNew[i].pkgList = pkgListCheck.ToArray();
                    }
                }
                else
                {
                    if (operateDetailNos.Find(e => (!string.IsNullOrEmpty(e.detailNo) && e.detailNo == detailListNew[i].detailNo) || (!string.IsNullOrEmpty(e.thirdDetailNo) && e.thirdDetailNo == detailListNew[i].detailNo)) != null)
                    {
                        detailListNew.RemoveAt(i);
                    }
                }
            }
            // An empty string tells the caller that no printable dish is left.
            if (detailListNew.Count == 0)
            {
                return "";
            }
            data2.detailList = detailListNew.ToArray();

            return JsonConvert.SerializeObject(data2);
        }
    }
}
