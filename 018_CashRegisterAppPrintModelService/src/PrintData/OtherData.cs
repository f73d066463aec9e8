using System;
namespace CashRegisterApp.PrintModelService.Components.PrintData
{

    /// <summary>
    /// 预点菜打印桌台信息
    /// </summary>
    public class ReserveTable
    {
        /// <summary>
        /// 座位Id 
        /// </summary>
        public string tableId { get; set; }
        /// <summary>
        /// 座位名称
        /// </summary>
        public string tableNm { get; set; }
    }
    /// <summary>
    /// 预点商品信息
    /// </summary>
    public class PreGoods
    {
        /// <summary>
        /// 商品规格名称
        /// </summary>
        public string specGoodsName { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public double goodsNumber { get; set; }
        /// <summary>
        /// 金额 小计
        /// </summary>
        public string subtotal { get; set; }
        /// <summary>
        /// 金额 价格
        /// </summary>
        public string goodsPrice { get; set; }
        /// <summary>
        /// Holds the unit and set-meal contents shown under this pre-ordered dish. It may be null
        /// when the dish carries no extra details.
        /// </summary>
        public PreGoodsInfo goodsInfo { get; set; }

    }
    /// <summary>
    /// Extra details for a pre-ordered dish: the stock unit and, for a set meal, its list of
    /// component items.
    /// </summary>
    public class PreGoodsInfo
    {
        /// <summary>
        /// 商品单位
        /// </summary>
        public string stockZhUnit { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public Pkgdeltail[] _pkgdeltaillst { get; set; }
    }
    /// <summary>
    /// One component item inside a set meal, printed under its parent pre-ordered dish.
    /// </summary>
    public class Pkgdeltail
    {
        public string name { get; set; }
        public double goodsNumber { get; set; }
        /// <summary>
        /// This is kept separately from goodsNumber. Both values are doubles, so fractional
        /// quantities can be stored.
        /// </summary>
        public double pkgGoodsCopies { get; set; }
        /// <summary>
        /// 商品单位
        /// </summary>
        public string stockZhUnit { get; set; }
    }

}
namespace CashRegisterApp.PrintModelService.Components.PrintData
{

    /// <summary>
    /// 定时预约单 v2
    /// </summary>
    public class ScheduledOrderDataEx
    {
        /// <summary>
        /// 标题
        /// <para>定时预约单 </para>
        /// <para>Schedule Order </para>
        /// <para>预约單 </para>
        /// <para>早鳥折扣單 </para>
        /// <para>円卓予約 </para>
        /// <para>예җп№лҸаз</para>
        /// <para>ใบเริ่มต้นการจอง</para>
        /// </summary>
        public string titleDesc { get; set; }

        /// <summary>
        /// 备注
        /// <para>备注 </para>
        /// <para>Note </para>
        /// <para>备注 </para>
        /// <para>需付定金 </para>
        /// <para>備考 </para>
        /// <para>메모하 </para>
        /// <para>หมายเหตุ </para>
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// 付款方式
        /// </summary>
        public string payType { get; set; }

        /// <summary>
        /// 付款 信息
        /// </summary>
        public string payAmt { get; set; }

        /// <summary>
        /// 商店 名称
        /// </summary>
        public string shopName { get; set; }

        /// <summary>
        /// 商店 地址
        /// </summary>
        public string shopAddress { get; set; }

        /// <summary>
        /// 商店 电话
        /// </summary>
        public string shopPhone { get; set; }

        /// <summary>
        /// 消费时间
        /// </summary>
        public string mealTm { get; set; }

        /// <summary>
        /// 门店单号
        /// </summary>
        public string orderNo { get; set; }
        /// <summary>
        /// 预订单号
        /// </summary>
        public string reserveNo { get; set; }

        /// <summary>
        /// 预订单号
        /// </summary>
        public string reserveOrderNo { get; set; }

        /// <summary>
        /// 用餐人数
        /// </summary>
        public string guestsNum { get; set; }

        /// <summary>
        /// 预约桌台数
        /// </summary>
        public string reserveTablesCount { get; set; }

        /// <summary>
        /// 预约桌台名称
        /// </summary>
        public string tableNameText { get; set; }

        /// <summary>
        /// 预约单描述
        /// </summary>
        public string preOrderDesc { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public string goodsNumbers { get; set; }

        /// <summary>
        /// 下单时间
        /// </summary>
        public string createTime { get; set; }

        /// <summary>
        /// 接单时间
        /// </summary>
        public string reserveTime { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string address { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string contactName { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string phone { get; set; }

        /// <summary>
        /// 经办员
        /// </summary>
        public string cashierId { get; set; }

        /// <summary>
        /// 接单员 列表
        /// </summary>
        public string reserveUsr { get; set; }

        /// <summary>
        /// 预约明细
        /// </summary>
        public string detailList { get; set; }

        /// <summary>
        /// 打印时间
        /// </summary>
        public string printTm { get; set; }

        /// <summary>
        /// 合计
        /// </summary>
        public string totalPrice { get; set; }

        /// <summary>
        /// 商品总价
        /// </summary>
        public string goodsAmt { get; set; }
    }
}
namespace CashRegisterApp.PrintModelService.Components.PrintData
{

    /// <summary>
    /// 计时计费同行信息
    /// </summary>
    public class TimeFeeInfo
    {
        /// <summary>
        /// 计时计费
        /// </summary>
        public DetailDurationData detailDurationData { get; set; }
        /// <summary>
        /// 按菜计费
        /// </summary>
        public DetailServeData detailServeData { get; set; }
        /// <summary>
        /// 经办人
        /// </summary>
        public string dishCashierName { get; set; }
        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal goodsNumber { get; set; }
    }
    /// <summary>
    /// Timed billing figures for one session. Minute counts and amounts are whole Int64 values, so
    /// no fractional minutes or fractional amounts are stored here.
    /// </summary>
    public class DetailDurationData
    {
        /// <summary>
        /// 暂停分钟 
        /// </summary>
        public Int64 pauseMins { get; set; }

        /// <summary>
        /// 规则名称
        /// </summary>
        public string ruleName { get; set; }
        /// <summary>
        /// 开始时间 
        /// </summary>
        public string beginTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string endTime { get; set; }
        /// <summary>
        /// 总耗时
        /// </summary>
        public Int64 totalMins { get; set; }
        /// <summary>
        /// 实际消费时长
        /// </summary>
        public Int64 actualMins { get; set; }

        /// <summary>
        /// 超过的时间
        /// </summary>
        public Int64 overMins { get; set; }

        /// <summary>
        /// 时间金额 
        /// </summary>
        public Int64 totalAmt { get; set; }
        /// <summary>
        /// 超时费
        /// </summary>
        public Int64 overAmt { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public Int64 cashierDisAmt { get; set; }

        /// <summary>
        /// 计费方式
        /// </summary>
        public string chargeType { get; set; }

        /// <summary>
        /// 时长消费处理
        /// </summary>
        public string durationConsumption { get; set; }

        //最低消费方式
        public string MinimumConsumption
        {
            // Derived from durationConsumption by taking the text after the first underscore, up
            // to any next underscore. For "X_Y" it returns "Y"; for "X_Y_Z" it returns "Y", so
            // anything after a second underscore is dropped. The getter never returns null: a
            // missing or unsplittable value yields an empty string for the printout.
            get
            {
                // A null or empty durationConsumption gives "" so that callers can print the
                // result without a null check.
                if (string.IsNullOrEmpty(durationConsumption)) { return ""; }

                // With no underscore there is no second segment, so the result is "" rather than
                // the whole text.
                if (durationConsumption.IndexOf("_") == -1) { return ""; }

                // Split keeps empty entries, so "X_" gives { "X", "" } and the result is "", and
                // "_Y" gives { "", "Y" } and the result is "Y".
                string[] arr = durationConsumption.Split('_');

                // The length check guards the index below, so arr[1] is read only when a second
                // segment exists.
                if (arr.Length <= 1) { return ""; }

                // Only the second segment is used. The first segment and any later ones are not
                // exposed by this class.
                return arr[1];
            }
        }
    }
    /// <summary>
    /// Per-dish service billing. It is held alongside DetailDurationData in TimeFeeInfo, and either
    /// one may be set.
    /// </summary>
    public class DetailServeData
    {
        /// <summary>
        /// 实际消费时长
        /// </summary>
        public Int64 actualMins { get; set; }
        /// <summary>
        /// 服务费金额
        /// </summary>
        public Int64 serviceAmt { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public Int64 cashierDisAmt { get; set; }
    }
}
