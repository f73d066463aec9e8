/*
 * Models a table's full state. TableDetailModel holds the table identity, order numbers, a
 * StatusInfo, TableOrder lines, lines to delete, payments, merged tables and commission records.
 * StatusInfo nests UnionInfo, whose unionTableList names the joined tables as UnionTable entries.
 * TableOrder is the fullest line type: it carries CreateOrderDetail's fields under partly
 * different names, plus raw flags, package lists and both the full timing records and their ids.
 * Most members start null; only a few TableOrder strings have defaults.
 */
using System;
using System.Collections.Generic;

namespace CashRegisterApp.MealClusterService.Components.TransData
{
    /// <summary>
    /// This class and StatusInfo each carry guestsCount and orderNo, and no code here links them,
    /// so an update must set both to keep them equal.
    /// </summary>
    public class TableDetailModel
    {
        ///<summary>
        ///桌号，台位ID
        ///</summary>
        public string tableId { set; get; }
        public string tableNm { set; get; }
        public string guestsCount { set; get; }
        public string mealCode { set; get; }
        public string thirdOrderNo { set; get; }
        public string orderNo { set; get; }
        /// <summary>
        /// A separate field from orderNo and thirdOrderNo; nothing here fills one from another.
        /// </summary>
        public string _offLineOrderNo { set; get; }
        public string parentOrderNo { set; get; }
        public string cancelReason { set; get; }
        public string orderlstRemark { set; get; }
        public string openCashierId { set; get; }

        ///<summary>
        ///台位状态信息
        ///</summary>
        public StatusInfo statusInfo { set; get; }
        ///<summary>
        ///订单详细
        ///</summary>
        public TableOrder[] orderlist { set; get; }
        /// <summary>
        /// Uses the CreateOrderDetail type rather than TableOrder, so the array can go straight
        /// into CreateOrderModel.shouldDeleteList.
        /// </summary>
        public CreateOrderDetail[] shouldDeleteList { set; get; }
        public string cashPledgeOrderNo { set; get; }
        public string cashPledgePaySsn { set; get; }
        public OrderPayInfo[] orderPayList { set; get; }
        /// <summary>
        /// The same MergeTable type as CreateOrderModel.mergeTableList.
        /// </summary>
        public MergeTable[] mergeTableList { set; get; }

        /// <summary>
        /// 周边模式
        /// </summary>
        public bool barModel { set; get; }

        /// <summary>
        /// 预约编号，如果是预约点餐则生成一个单号
        /// </summary>
        public string reserveNo { set; get; }

        /// <summary>
        /// 订单退单类型1-部分退单2-整单退单
        /// </summary>
        public string orderCancelType { get; set; }

        /// <summary>
        /// 提成信息，json 字符串，和明细绑定
        /// 菜品ID_功能权限ID_员工ID_关联员工ID
        /// </summary>
        public List<commissionCalcItem> commissionCalcList { get; set; }

    }

    /// <summary>
    /// orderAmt is a string, and openTm and openTmEx are separate strings with no conversion
    /// between them here.
    /// </summary>
    public class StatusInfo
    {
        public string seatStatus { set; get; }
        public string orderAmt { set; get; }
        public string guestsCount { set; get; }
        public string openTm { set; get; }
        public string openTmEx { set; get; }
        public string orderModel { set; get; }
        public string orderNo { set; get; }
        public UnionInfo unionInfo { set; get; }

        /// <summary>
        /// 取号序号
        /// </summary>
        public string seatingNo { set; get; }

        /// <summary>
        /// 台位预约-定金说明
        /// </summary>
        public string depositRemarks { set; get; }
        public string holdOrderFromTableId { set; get; }
    }

    /// <summary>
    /// Unlike PkgOptionGoods, this class stores _goodsok, _goodswait, _wakeup and _goodsurge as
    /// plain properties with no derived dishHasFinish or dishHasHurried, so whatever code maps it
    /// must produce those codes. Some names differ from CreateOrderDetail: fixedPriceGoods against
    /// isFixedPriceGoods, and detailPayState against dishPayState.
    /// </summary>
    public class TableOrder
    {
        public string thirdOrderNo { set; get; }
        public string thirdDetailNo { set; get; }
        public string orderNo { set; get; }
        public string detailNo { set; get; }
        public string goodsId { set; get; }
        public string customName { set; get; }
        public string goodsPrice { set; get; }
        public string goodsNumber { set; get; }
        public string completeCount { set; get; }
        public bool isGoodsDiscount { set; get; }
        public string cashierDiscount { set; get; }
        public string cashierDisPrice { set; get; }
        public string goodsExtraPrice { set; get; }
        public string goodsExtraDisPrice { set; get; }
        public string dishState { set; get; }
        public Boolean _goodsok { set; get; }
        public string dishFinishTm { set; get; }
        public Boolean _goodswait { set; get; }
        public Boolean _wakeup { set; get; }
        public Int32 _goodsurge { set; get; }
        public string _remarks { set; get; }
        public string calcModel { set; get; }
        public string dishCashierId { set; get; }
        public string prePackageedAmt { set; get; }
        public string goodsPromotionWay { set; get; }
        public string promotionId { set; get; }
        public string goodsDisName { set; get; }
        public string fixedPriceGoods { set; get; }
        public string goodsUnit { set; get; }
        public string detailPayState { set; get; }
        public string _printState { set; get; }
        public string isDishConfirm { set; get; }
        public string dishCancelReason { set; get; }
        public string goodsEmployeeCommission { set; get; }
        public SpecInfo[] specList { set; get; }
        public PkgOptionGoods[] pkgOptionGoodsList { set; get; }
        /// <summary>
        /// Uses the same PkgOptionGoods type as pkgOptionGoodsList; the two arrays are independent,
        /// and neither is derived from the other.
        /// </summary>
        public PkgOptionGoods[] _pkgdeltaillst { set; get; }
        public UnionDetail[] unionDetailList { set; get; }
        public GoodsPractice[] goodsPracticeList { set; get; }
        public string dishCrtTm { set; get; }
        public string goodsName { set; get; }
        public string stockZhUnit { set; get; }
        public string isPackageGoods { set; get; }
        public string customPackage { set; get; }
        public bool isWeighGoods { set; get; }
        public string specGoodsName { set; get; }
        public string detailPayDate { set; get; }
        public string detailMemo { set; get; }
        public string detailModel { set; get; }
        public string detailType { set; get; }
        /// <summary>
        /// A string array here, but a single string on PkgOptionGoods.
        /// </summary>
        public string[] tmSerialNo { set; get; }
        /// <summary>
        /// 菜品服务呼叫的时间
        /// </summary>
        public string detailCallTm { set; get; } = "";
        /// <summary>
        /// 菜品退菜的时间
        /// </summary>
        public string dishRefundTm { set; get; } = "";

        public string sendThirdDetailNo { get; set; }
        /// <summary>
        /// The full timing, serve and billing records are held alongside their ids in
        /// detailDurationId, detailServeId and serviceFeeBillingId. Nothing keeps each id field
        /// equal to its record's id, so code that changes one must update the other.
        /// </summary>
        public OrderDetailDuration detailDurationData { get; set; }
        public OrderDetailServeData detailServeData { get; set; }
        public OrderDetailServeBilling serviceFeeBilling { get; set; }
        /// <summary>
        /// These ids are longs defaulting to 0, which cannot be told apart from a real id of 0;
        /// TimeFeeIdInfo carries the same three ids keyed by thirdDetailNo.
        /// </summary>
        public long detailDurationId { set; get; }
        public long detailServeId { set; get; }
        public long serviceFeeBillingId { set; get; }
        public string dishHasPackage { get; set; }
        public string dishHurriedTm { get; set; }
        public string dishServedTm { get; set; }
        public string dishTransferTm { get; set; }
        public OrderDetailStandardReq detailStandardData { set; get; }
        public List<commissionCalcItem> commissionCalcList { set; get; }

        /// <summary>
        /// 附加费明细级折扣类型，1-折扣百分比 2-折扣金额
        /// </summary>
        public string feeDiscountType { set; get; } = "";

        /// <summary>
        /// 附加费明细级折让金额
        /// </summary>
        public string feeDiscountAmt { set; get; } = "";

        public string cancelMinCostFlag { set; get;} = "0";
    }

    public class UnionInfo
    {
        //拆台后的桌标为主台桌标
        public string unionTable { get; set; }
        //"桌标1 桌标2"
        public string unionTableName { get; set; }
        /// <summary>
        /// A list of UnionTable objects, while unionTableName holds the names in one string;
        /// nothing here keeps the two in step.
        /// </summary>
        public List<UnionTable> unionTableList { get; set; }
    }

    /// <summary>
    /// One joined table: tableId and tableNm, both strings.
    /// </summary>
    public class UnionTable
    {
        public string tableId { set; get; }
        public string tableNm { set; get; }
    }
}
