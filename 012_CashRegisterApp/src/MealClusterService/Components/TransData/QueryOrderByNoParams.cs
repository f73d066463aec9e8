/*
 * QueryOrderByNoParams inherits BaseParams and adds thirdOrderNo, orderNo and an empty-string
 * needZipRspData. QueryOrderModel holds the order header with its OrderDetail lines and
 * OrderPayInfo payments. Each OrderDetail nests SpecInfo, PackageDetail, id-only duration, serve
 * and billing references, and an OrderDetailStandardReq. Several strings start as "" and the two
 * detail arrays start empty, so reads on a new object do not meet null there.
 */
namespace CashRegisterApp.MealClusterService.Components.TransData
{
    public class QueryOrderByNoParams : BaseParams
    {
        public string thirdOrderNo { set; get; }
        public string orderNo { set; get; }
        public string needZipRspData { set; get; } = string.Empty;
    }

    public class QueryOrderModel
    {
        /// <summary>
        /// thirdOrderNo, tableEvmemexId and tableTermName start as "", while orderNo, orderState,
        /// orderModel and mealSerNo start null; emptiness checks must cover both.
        /// </summary>
        public string thirdOrderNo { set; get; } = "";
        public string orderNo { set; get; }
        public string orderState { set; get; }
        public string orderModel { set; get; }
        public string tableEvmemexId { set; get; } = "";
        public string tableTermName { set; get; } = "";
        public string mealSerNo { set; get; }
        /// <summary>
        /// detailList and orderPayList start null, unlike OrderDetail's own arrays.
        /// </summary>
        public OrderDetail[] detailList { set; get; }
        public OrderPayInfo[] orderPayList { set; get; }
    }

    public class OrderDetail
    {
        public string detailNo { get; set; }
        public string orderNo { get; set; }
        public string thirdDetailNo { set; get; } = "";
        public string goodsId { get; set; }
        public string goodsNumber { get; set; }
        public string goodsCashierDiscount { get; set; }
        public string cashierDisPrice { get; set; }
        public string goodsExtraDisPrice { get; set; }
        public string dishState { get; set; }
        /// <summary>
        /// Both default to "0", the same code PkgOptionGoods derives when none of its flags is set.
        /// </summary>
        public string dishHasHurried { set; get; } = "0";
        public string dishHasFinish { set; get; } = "0";
        public string isDishConfirm { get; set; }
        public string dishUserMemo { get; set; }
        public string isFixedPriceGoods { get; set; }
        public string detailModel { get; set; }
        public string dishPayState { get; set; }
        public string detailType { get; set; }
        public int detailVersion { get; set; }
        public DetailDurationData detailDurationData { get; set; }
        public DetailServeData detailServeData { get; set; }
        public ServiceFeeBilling serviceFeeBilling { get; set; }
        public string dishHasPackage { get; set; }
        /// <summary>
        /// Empty arrays by default, so iterating a new OrderDetail does nothing instead of
        /// throwing; assigning null still makes them null.
        /// </summary>
        public SpecInfo[] specList { set; get; } = new SpecInfo[0];
        public PackageDetail[] packageDetailList { set; get; } = new PackageDetail[0];
        public OrderDetailStandardReq detailStandardData { set; get; }

        public string feeDiscountType { set; get; } = "";
        public string feeDiscountAmt { set; get; } = "";
    }

    public class SpecInfo
    {
        /// <summary>
        /// Every spec field is a string here, while OptionSpec holds specId, specDetailId,
        /// detailExtraPrice and detailTempId as Int64; converting between them needs parsing.
        /// </summary>
        public string specId { set; get; }
        public string specDetailId { set; get; }
        public string specName { set; get; }
        public string specType { set; get; }
        public string specDetailDesc { set; get; }
        public string detailExtraPrice { set; get; }

        /// <summary>
        /// 餐厅客户端生成的ID，修改规格时用作标识。创建订单时- 1客户端可传当前规格的下标，下单成功后，返回的 detailTempId 不为 null 则不需提示修改菜品推送失效。
        /// </summary>
        public string detailTempId { set; get; }

        /// <summary>
        /// 新模型规格加价标识，1-总价 2-增量
        /// </summary>
        public string markupType { set; get; }
    }

    public class PackageDetail
    {
        public string goodsId { set; get; }
        public string goodsName { set; get; }
        public string goodsNumber { set; get; }
        /// <summary>
        /// A single string, not a list.
        /// </summary>
        public string specDescList { set; get; }
        public string thirdDetailNo { set; get; }
        public string dishHasFinish { set; get; }
    }

    public class OrderPayInfo
    {
        public string paySsn { set; get; }
    }
}
