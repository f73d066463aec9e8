/*
 * Two data-contract records for the kitchen display side: CallMealRecord holds an order's number,
 * content, states and creation time under a numeric id, and FinishOrder describes one completed
 * order; WinFinishOrderReqData sends FinishOrder objects as its finishOrders list.
 */
using System.Runtime.Serialization;

namespace CashRegisterApp.Common.TransData.KDS.Models
{
    /// <summary>
    /// 叫号记录实体
    /// </summary>
    [DataContract]
    public class CallMealRecord
    {
        [DataMember]
        public long id { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        [DataMember]
        public string orderNo { get; set; }
        /// <summary>
        /// 订单内容
        /// </summary>
        [DataMember]
        public string orderCxt { get; set; }
        /// <summary>
        /// 订单状态
        /// </summary>
        [DataMember]
        public string orderState { get; set; }
        /// <summary>
        /// 出餐状态
        /// </summary>
        [DataMember]
        public string mealstate { get; set; }
        [DataMember]
        public int count { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [DataMember]
        public string crtm { get; set; }
    }

    /// <summary>
    /// 单个订单完成类
    /// </summary>
    [DataContract]
    public class FinishOrder
    {
        /// <summary>
        /// Order number, content and state are shared with CallMealRecord and, unlike the last four
        /// properties, are part of the contract.
        /// </summary>
        [DataMember]
        public string orderNo { get; set; }
        [DataMember]
        public string orderCxt { get; set; }
        [DataMember]
        public string orderState { get; set; }

        /// <summary>
        /// 订单来源
        /// </summary>
        [DataMember]
        public string src { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        [DataMember]
        public string ver { get; set; }

        /// <summary>
        /// 订单时间
        /// </summary>
        [DataMember]
        public string orderTm { get; set; }

        /// <summary>
        /// detailCxt, res1, res2 and synced carry no DataMember attribute, so a
        /// DataContractSerializer leaves them out of the serialized form.
        /// </summary>
        public string detailCxt { get; set; }
        public string res1 { get; set; }
        public string res2 { get; set; }
        public string synced { get; set; }
    }
}
