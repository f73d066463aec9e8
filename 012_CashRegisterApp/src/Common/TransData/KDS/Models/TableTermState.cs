/*
 * Snapshot of one dining table as serializable data: its ids, area and parent table, seating mode
 * and seats, open time, current order, state code, and reservation flag and date.
 */
using System;
using System.Runtime.Serialization;


namespace CashRegisterApp.Common.TransData.KDS.Models
{
    /// <summary>
    /// Codes such as tableState stay strings so that leading zeros survive: "010" remains "010",
    /// where a number would become 10. orderNo and tableSn are the only Int64 members.
    /// </summary>
    [DataContract]
    public class TableTermState
    {
        // 区域编码
        [DataMember]
        public String areaId { get; set; }
        // 父餐桌编号
        [DataMember]
        public string parentTermId { get; set; }
        // 当前座位号，对于团餐模式，表示已用座位号
        [DataMember]
        public string curSeatNum { get; set; }
        // 餐桌使用模式 N:普通，G:团餐
        [DataMember]
        public string eatingModel { get; set; }
        // 开台时间
        [DataMember]
        public string openTm { get; set; }
        /// 正在使用的订单
        [DataMember]
        public Int64 orderNo { get; set; }
        // 餐桌名称
        [DataMember]
        public string tableNm { get; set; }
        // 餐桌编号：一般定位都使用该编号来操作，其他编号只作为客户用户楼层定位，例如楼层1，001
        [DataMember]
        public Int64 tableSn { get; set; }
        /// 	餐桌状态：
        /// 010	空闲
        /// 020	就餐中
        /// 022	部分就餐
        /// 030	结账中
        /// 121	外卖
        [DataMember]
        public string tableState { get; set; }
        // 终端编号
        [DataMember]
        public string termId { get; set; }
        // 该订单在三方平台的订单号
        [DataMember]
        public string thirdOrderNo { get; set; }
        // hasReserve 是否占用1,有占用，0 没有占用
        [DataMember]
        public string hasReserve { get; set; }
        // 保留时间 yyyy-MM-dd
        [DataMember]
        public string reserveTime { get; set; }
    }
}
