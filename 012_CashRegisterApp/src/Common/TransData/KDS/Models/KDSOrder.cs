/*
 * Holds an order header for the kitchen display: identifiers, table and channel, amounts, guest
 * count, memos, timestamps, state, and detailList with one KDSOrderDetail per order line. Most
 * times and codes are strings, while orderNo, payAmt and updateTime are numbers, so callers have
 * to convert formats themselves. A new instance starts with orderCancelReason empty and printCount
 * at 1; every other member keeps its type default until it is set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CashRegisterApp.MealClusterService.Components.TransData;

namespace CashRegisterApp.Common.TransData.KDS.Models
{
    /// <summary>
    /// Only members marked DataMember belong to the contract. _orderSendFlag has no such mark, so
    /// DataContractSerializer neither writes nor reads it: after a round trip it is false whatever
    /// it was before, and the receiving side has to set it again. That serializer also does not run
    /// property initializers, so a payload that omits printCount leaves it at 0 rather than 1.
    /// </summary>
    [DataContract]
    public class KDSOrder
    {
        // 创建时间
        [DataMember]
        public String crtTm { get; set; }
        // 订单三方编号
        [DataMember]
        public String thirdOrderNo { get; set; }
        // 订单编号
        [DataMember]
        public Int64 orderNo { get; set; }
        // 订单渠道（线上点餐、	server、苹果、安卓）
        [DataMember]
        public String channelType { get; set; }
        // 餐台编号
        [DataMember]
        public String tmEvmemexId { get; set; }
        // 餐台名称
        [DataMember]
        public String tableTermName { get; set; }
        // 餐桌编号
        [DataMember]
        public String tableEvmemexId { get; set; }
        // 餐台名称
        [DataMember]
        public String termName { get; set; }
        // 应收金额	结账时订单最终应收（原始应收-优惠后应收=当前应收）
        [DataMember]
        public String orderAmt { get; set; }
        // 订单类型（0:堂食、1:外卖（外卖订单终端编号为空））
        [DataMember]
        public String orderType { get; set; }
        // 支付金额
        [DataMember]
        public Int64 payAmt { get; set; }
        // 客座人数
        [DataMember]
        public Int32 guestsCount { get; set; }
        // 用餐备注
        [DataMember]
        public String userMemo { get; set; }
        // 取餐码
        [DataMember]
        public String mealCode { get; set; }
        // 取餐时间
        [DataMember]
        public String mealTm { get; set; }
        // 取餐时间
        [DataMember]
        public String _mealTm { get; set; }
        // 发货时间
        [DataMember]
        public String _deliverTm { get; set; }
        // 订单支付时间
        [DataMember]
        public string payTm { get; set; }
        // 订单完成时间
        [DataMember]
        public string finshTm { get; set; }
        // 当前记录最后修改时间
        [DataMember]
        public String recUpdTm { get; set; }
        // 订单状态（校验用）
        [DataMember]
        public String orderState { get; set; }
        // 是团餐订单 0 否 1 是
        [DataMember]
        public String isMealOrder { get; set; }
        // 订单取消类型
        [DataMember]
        public String orderCancelType { get; set; }
        // 订单取消原因
        [DataMember]
        public String orderCancelReason { get; set; } = "";
        // 订单详情
        [DataMember]
        public List<KDSOrderDetail> detailList { get; set; }
        // 最近保存时间
        [DataMember]
        public long updateTime { get; set; }

        /// <summary>
        /// 点餐员编码
        /// </summary>
        [DataMember]
        public String outUserId { get; set; }

        /// <summary>
        /// 预点单
        /// </summary>
        [DataMember]
        public Boolean bookOrder { get; set; }

        // 预点单的情况下才由后台修改此值
        public bool _orderSendFlag { get; set; }
        // 该订单已经出品小票始终没有收到小票打印反馈的打印次数
        [DataMember]
        public int printCount { get; set; } = 1;
        // 打印机打印小票内容（JSON格式）
        [DataMember]
        public String printJson { get; set; }
    }
}
