using CashRegisterApp.Common.AppConfig;
using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// Sales summary printed at shift end; totals are strings as they arrive, not parsed numbers.
    /// </summary>
    public class SaleInfoPrintData
    {
        public string shopName { get; set; }

        public string cashierId { get; set; }

        public string loginTimeStr { get; set; }

        public string logoutTimeStr { get; set; }

        public string totalNumber { get; set; }

        public string totalSaleAmt { get; set; }

        public string totalOriginalPrice { get; set; }

        public string channelName { get; set; }

        public string statisticsType { get; set; }

        public string groupType { get; set; }

        public SaleGoodsInfoTypes[] types { get; set; }

        public string tips { get; set; }

        public string extraFeeIncludeIncomeTotalAmt { get; set; }

        public string extraFeeExcludeIncomeTotalAmt { get; set; }

        public string extraFeeTotalAmt { get; set; }

        /// <summary>
        /// Builds the printed fee block fresh on each read: header row with section total, indented
        /// items, blank spacer row, for each non-empty section, then the grand total.
        /// </summary>
        public List<ExtraFeeIncludeIncomeItem> extraFeeList
        {
            get
            {
                List<ExtraFeeIncludeIncomeItem> tempExtraFeeList = new List<ExtraFeeIncludeIncomeItem>();

                if (extraFeeIncludeIncomeList.Count > 0)
                {
                    foreach (var item in extraFeeIncludeIncomeList)
                    {
                        item.name = $"  {item.name}";
                    }
                    tempExtraFeeList.AddRange(extraFeeIncludeIncomeList);

                    // Section header goes in front of its items, so it is inserted at index 0
                    // after the items are added.
                    tempExtraFeeList.Insert(0, new ExtraFeeIncludeIncomeItem
                    {
                        amt = extraFeeIncludeIncomeTotalAmt,
                        name = RenriTecConfig.zh("附加费(计实收)")
                    });

                    // Spacer row with a blank name separates this section from the next.
                    tempExtraFeeList.Add(new ExtraFeeIncludeIncomeItem
                    {
                        amt = "0",
                        name = " "
                    });
                }
                if (extraFeeExcludeIncomeList.Count > 0)
                {
                    foreach (var item in extraFeeExcludeIncomeList)
                    {
                        item.name = $"  {item.name}";
                    }
                    // Remembers where this section begins so its header lands after the
                    // included-income block rather than at the top.
                    int excludeStart = tempExtraFeeList.Count;
                    tempExtraFeeList.AddRange(extraFeeExcludeIncomeList);

                    tempExtraFeeList.Insert(excludeStart, new ExtraFeeIncludeIncomeItem
                    {
                        amt = extraFeeExcludeIncomeTotalAmt,
                        name = RenriTecConfig.zh("附加费(不计实收)")
                    });

                    tempExtraFeeList.Add(new ExtraFeeIncludeIncomeItem
                    {
                        amt = "0",
                        name = " "
                    });
                }

                // Grand total is printed only when at least one section exists and a total was
                // supplied; both lists empty gives an empty list.
                if (tempExtraFeeList.Count > 0 && !string.IsNullOrEmpty(extraFeeTotalAmt))
                {
                    tempExtraFeeList.Add(new ExtraFeeIncludeIncomeItem { name = RenriTecConfig.zh("附加费合计"), amt = extraFeeTotalAmt });
                }
                return tempExtraFeeList;
            }
        }

        /// <summary>
        /// Starts empty rather than null, so the Count checks above never meet a null list unless a
        /// caller assigns one.
        /// </summary>
        public List<ExtraFeeIncludeIncomeItem> extraFeeIncludeIncomeList { get; set; } = new List<ExtraFeeIncludeIncomeItem>();

        public List<ExtraFeeIncludeIncomeItem> extraFeeExcludeIncomeList { get; set; } = new List<ExtraFeeIncludeIncomeItem>();


        public string backGoodsNumber { get; set; }

        public string backGoodsPrice { get; set; }

        public string freeGoodsNumber { get; set; }

        public string freeGoodsPrice { get; set; }

        public List<BackGoodsInfo> backGoodsList { get; set; } = new List<BackGoodsInfo>();

        public List<FreeGoodsInfo> freeGoodsList { get; set; } = new List<FreeGoodsInfo>();

    }

    /// <summary>
    /// Shared row shape for both fee sections and the header, spacer and total rows.
    /// </summary>
#if false // ExtraFeeIncludeIncomeItem is built from LogoutPrintData.cs
    public class ExtraFeeIncludeIncomeItem
    {
        public string amt { get; set; }

        public string name { get; set; }
    }
#endif

    public class SaleGoodsInfoTypes
    {
        public string typeName { get; set; }

        public string totalCount { get; set; }

        public string totalAmt { get; set; }

        public SaleGoodsInfo[] goodsDataList { get; set; }
    }

    public class SaleGoodsInfo
    {
        public string goodsName { get; set; }

        public string goodsNumber { get; set; }

        public string totalGoodsPrice { get; set; }
    }

    public class BackGoodsInfo
    {
        public string goodsName { get; set; }

        public string backGoodsNumber { get; set; }

        public string backGoodsPrice { get; set; }
    }

    public class FreeGoodsInfo
    {
        public string goodsName { get; set; }

        public string freeGoodsNumber { get; set; }

        public string freeGoodsPrice { get; set; }
    }
}
