using System.Collections.Generic;

namespace CashRegisterApp.Common.TransData.KDS.Models
{
    /// <summary>
    /// Finished-dish report for one order. It has no DataContract attribute, so a contract
    /// serializer would pick up every public property by name; renaming a property changes the wire
    /// field.
    /// </summary>
    public class FinishOrderKdsData
    {
        /// <summary>
        /// 订单流水
        /// </summary>
        public string orderNo { get; set; }

        /// <summary>
        /// 出品菜品数据
        /// </summary>
        public List<FinishOrderKdsDetail> KdsDetail { get; set; }
    }

    /// <summary>
    /// One finished dish line, keyed by detailNo. The counts and times are strings here, unlike the
    /// doubles in FinishOrderKdsDetail2, so callers have to parse them.
    /// </summary>
    public class FinishOrderKdsDetail
    {
        /// <summary>
        /// 订单详情编号
        /// </summary>
        public string detailNo { get; set; }
        /// <summary>
        /// 完成数量
        /// </summary>
        public string completeCount { get; set; }
        /// <summary>
        /// 完成
        /// </summary>
        public string dishHasFinish { get; set; }
        /// <summary>
        /// 完成时间
        /// </summary>
        public string dishFinishTm { get; set; }
        /// <summary>
        /// 已打印启动份数
        /// </summary>
        public string printedCount { get; set; }
        /// <summary>
        /// 商品短编码
        /// </summary>
        public long shortNo { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string goodsUnit { get; set; }
        /// <summary>
        /// 加急
        /// </summary>
        public string dishHurriedTm { get; set; }
        /// <summary>
        /// 服务
        /// </summary>
        public string dishServedTm { get; set; }
        /// <summary>
        /// 传菜
        /// </summary>
        public string dishTransferTm { get; set; }
    }
}
