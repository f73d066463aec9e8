/*
 * Keeps a process-wide, thread-safe map from a dish's thirdDetailNo to its five KDS progress
 * counts. SetCache records the counts of the order details that a batch of dish operations
 * touched. GetCache later copies the stored counts back onto matching details of an order. Package
 * dishes are handled through their sub-items.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using CashRegisterApp.Common.TransData.KDS.Models;
using CashRegisterApp.Common.TransData.KDS.ReqAndRspDatas;

namespace CashRegisterAppMealService
{
    class KdsUpdateCache
    {
        /// <summary>
        /// Static, so the entries are shared by every call and thread in the process.
        /// </summary>
        static ConcurrentDictionary<string, KDSOrderDetail> cacheList = new ConcurrentDictionary<string, KDSOrderDetail>();

        public static void SetCache(KDSOrder order, List<DishOperateData> dishOperateDatas)
        {
            // An order with no details caches nothing.
            if (order.detailList == null || order.detailList.Count == 0)
            {
                return;
            }

            for (int i = 0; i < order.detailList.Count; i++)
            {
                // The parent's thirdDetailNo must be present even when only its sub-items get
                // cached.
                if (!string.IsNullOrEmpty(order.detailList[i].thirdDetailNo))
                {
                    // A package with sub-items caches each sub-item under its own number and not
                    // the parent; without sub-items the detail is cached under its own number.
                    if (order.detailList[i].packageDetailList != null && order.detailList[i].packageDetailList.Count > 0)
                    {
                        for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                        {
                            SetDetailCache(order.detailList[i].packageDetailList[j].thirdDetailNo, order.detailList[i].packageDetailList[j],dishOperateDatas);
                        }
                    }
                    else
                    {
                        SetDetailCache(order.detailList[i].thirdDetailNo, order.detailList[i],dishOperateDatas);
                    }

                }
            }

        }


        public static void GetCache(KDSOrder order)
        {
            // Details are left untouched when the order has no list.
            if (order.detailList == null)
            {
                return;
            }

            for (int i = 0; i < order.detailList.Count; i++)
            {
                // This branch depends on the isPackageGoods flag, not on whether sub-items exist.
                // A flagged package restores only its sub-items, and restores nothing when its
                // list is null.
                if (order.detailList[i].isPackageGoods == "1")
                {
                    if (order.detailList[i].packageDetailList != null)
                    {
                        for (int j = 0; j < order.detailList[i].packageDetailList.Count; j++)
                        {

                            GetDetailCache(order.detailList[i].packageDetailList[j].thirdDetailNo, order.detailList[i].packageDetailList[j]);

                        }
                    }
                }
                else
                {
                    GetDetailCache(order.detailList[i].thirdDetailNo, order.detailList[i]);
                }

            }
        }


        static void SetDetailCache(string thirdDetailNo, KDSOrderDetail detail,List<DishOperateData> dishOperateDatas)
        {
            // Empty or "0" numbers are never used as keys.
            if (string.IsNullOrEmpty(thirdDetailNo) || "0" == thirdDetailNo)
            {
                return;
            }

            if (dishOperateDatas == null || dishOperateDatas.Count == 0)
            {
                return ;
            }

            // Only details named in the operation batch are cached; if the batch names only "A", a
            // detail "B" is skipped.
            if (dishOperateDatas.Find(e => !string.IsNullOrEmpty(e.thirdDetailNo) && e.thirdDetailNo== thirdDetailNo)==null)
            {
                return;
            }

            // A new key gets a fresh copy of the five counts, so the cache never holds the
            // caller's object. An existing key has its stored object overwritten field by field.
            cacheList.AddOrUpdate(thirdDetailNo, new KDSOrderDetail()
            {
                dishStartCount = detail.dishStartCount,
                dishWaitMakeCount= detail.dishWaitMakeCount,
                dishWaitTranferCount= detail.dishWaitTranferCount,
                dishPeiCount = detail.dishPeiCount,
                dishCompleteCount = detail.dishCompleteCount
            }, (key, existing) =>
            {
                existing.dishStartCount =  detail.dishStartCount;
                existing.dishWaitMakeCount =  detail.dishWaitMakeCount;
                existing.dishWaitTranferCount =  detail.dishWaitTranferCount;
                existing.dishPeiCount =  detail.dishPeiCount;
                existing.dishCompleteCount =  detail.dishCompleteCount;

                return existing;
            });

        }

        static void GetDetailCache(string thirdDetailNo, KDSOrderDetail detail)
        {
            if (string.IsNullOrEmpty(thirdDetailNo) || "0" == thirdDetailNo)
            {
                return;
            }
            // Details with no cached entry keep their own counts.
            if (cacheList.ContainsKey(thirdDetailNo))
            {
                detail.dishStartCount = cacheList[thirdDetailNo].dishStartCount;
                detail.dishWaitMakeCount = cacheList[thirdDetailNo].dishWaitMakeCount;
                detail.dishWaitTranferCount = cacheList[thirdDetailNo].dishWaitTranferCount;
                detail.dishPeiCount = cacheList[thirdDetailNo].dishPeiCount;
                detail.dishCompleteCount = cacheList[thirdDetailNo].dishCompleteCount;
            }

        }
      
    }
}
