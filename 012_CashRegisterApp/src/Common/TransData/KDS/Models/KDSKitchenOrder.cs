/*
 * Pairs a goods id and name with a json string in one data contract; nothing here parses the json.
 */
using System;
using System.Runtime.Serialization;

namespace CashRegisterApp.Common.TransData.KDS.Models
{
    [DataContract]
    public class KDSKitchenOrder
    {
        [DataMember]
        public long goodsId { get; set; }
        [DataMember]
        public String goodsName { get; set; }
        [DataMember]
        public string json { get; set; }
    }
}
