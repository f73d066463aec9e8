/*
 * Describes one order line, used in CreateOrderModel.detailList and shouldDeleteList and in
 * TableDetailModel.shouldDeleteList. Most values, including quantities and prices, are strings, so
 * callers must parse them. A line nests specs, package options, union details and practices as
 * arrays, timing, serve and billing records as objects, an OrderDetailStandardReq and a
 * commissionCalcItem list; all of these stay null until assigned.
 */
using System.Collections.Generic;

namespace CashRegisterApp.MealClusterService.Components.TransData
{
    public class CreateOrderDetail
    {
        public string detailNo { get; set; }
        public string orderNo { get; set; }
        public string srcOrderNo { get; set; }
        public string thirdDetailNo { get; set; }
        public string goodsId { get; set; }
        /// <summary>
        /// goodsNumber and goodsPrice are strings, so arithmetic on them needs parsing, with empty
        /// or null values handled first.
        /// </summary>
        public string goodsNumber { get; set; }
        public bool isGoodsDiscount { get; set; }
        public string goodsPrice { get; set; }
        public string cashierDiscount { get; set; }
        public string goodsCashierDiscount { get; set; }
        public string cashierDisPrice { get; set; }
        public string goodsExtraPrice { get; set; }
        public string goodsExtraDisPrice { get; set; }
        public string dishUserMemo { get; set; }
        public string dishCashierMemo { get; set; }
        public string dishCancelReason { get; set; }
        public string calcModel { get; set; }
        public string dishCashierId { get; set; }
        public string prePackageedAmt { get; set; }
        public string goodsName { get; set; }
        public string dishState { get; set; }
        public string dishHasHurried { get; set; }
        public string dishHasFinish { get; set; }
        public string goodsPromotionWay { get; set; }
        public string promotionId { get; set; }
        public string goodsDisName { get; set; }
        public string isFixedPriceGoods { get; set; }
        public string goodsUnit { get; set; }
        public string goodsEmployeeCommission { get; set; }
        public string customPackage { get; set; }
        /// <summary>
        /// These arrays default to null, unlike OrderDetail.specList, which starts as an empty
        /// array; check for null before iterating.
        /// </summary>
        public SpecInfo[] specList { get; set; }
        public PkgOptionGoods[] pkgOptionGoodsList { get; set; }
        public UnionDetail[] unionDetailList { get; set; }
        public GoodsPractice[] goodsPracticeList { get; set; }
        public string isDishConfirm { get; set; }
        public string detailModel { get; set; }
        public string dishPayState { get; set; }
        public string detailType { get; set; }
        public string printSerialNo { get; set; }
        public int detailVersion { get; set; }
        public bool onlyUpdateThirdDetailNo { get; set; }
        /// <summary>
        /// These hold the full OrderDetailDuration, OrderDetailServeData and
        /// OrderDetailServeBilling records, while OrderDetail uses the id-only DetailDurationData,
        /// DetailServeData and ServiceFeeBilling under the same names.
        /// </summary>
        public OrderDetailDuration detailDurationData { get; set; }
        public OrderDetailServeData detailServeData { get; set; }
        public OrderDetailServeBilling serviceFeeBilling { get; set; }
        public string sendThirdDetailNo { get; set; }
        public string dishHasPackage { get; set; }
        public string dishHurriedTm { get; set; }
        public string dishServedTm { get; set; }

        public string dishTransferTm { get; set; }

        public OrderDetailStandardReq detailStandardData { get; set; }
        public List<commissionCalcItem> commissionCalcList { get; set; }

        public string detailMemo { set; get; }

        /// <summary>
        /// Starts null here but "0" in TableOrder, so mapping code should not assume that default
        /// carries over.
        /// </summary>
        public string cancelMinCostFlag { set; get; }

        /// <summary>
        /// Both start as "" rather than null when never set; TableOrder has the same pair with the
        /// same defaults.
        /// </summary>
        public string feeDiscountType { set; get; } = "";
        public string feeDiscountAmt { set; get; } = "";

        public string supCusHideSpec { get; set; }
    }

    /// <summary>
    /// 标准化菜品格式
    /// </summary>
    public class OrderDetailStandardReq
    {
        /// <summary>
        /// goodsId is a long here but a string on CreateOrderDetail, so copying between them needs
        /// a parse.
        /// </summary>
        public long goodsId { set; get; }
        public string mealStdName { set; get; }
        public string mealStdId { get; set; }
        public long standardGoodsPrice { get; set; }
        public string goodsName { set; get; }
    }

    /// <summary>
    /// The ids are longs and read as 0 when unset; only thirdDetailNo is a string, and it ties the
    /// record to a line.
    /// </summary>
    public class commissionCalcItem
    {
        /// <summary>
        /// 提成策略ID
        /// </summary>
        public long strategyId { set; get; }

        /// <summary>
        /// 功能权限子键码
        /// </summary>
        public long funcId { set; get; }

        /// <summary>
        /// 员工ID
        /// </summary>
        public long employeeId { set; get; }

        /// <summary>
        /// 关联员工ID
        /// </summary>
        public long refEmployeeId { set; get; }

        /// <summary>
        /// 菜品明细单号
        /// </summary>
        public string thirdDetailNo { set; get; }
    }
}
