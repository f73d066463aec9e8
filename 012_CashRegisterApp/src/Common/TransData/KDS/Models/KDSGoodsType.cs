using System.Runtime.Serialization;

namespace CashRegisterApp.Common.TransData.KDS.Models
{
    /// <summary>
    /// 商品类型 
    /// ECR 商品类型信息 ----》KDS商品类型
    /// </summary>
    [DataContract]
    public class KDSGoodsType
    {
        // 类型编号
        [DataMember]
        public long typeId { get; set; }
        // 类型名称
        [DataMember]
        public string typeName { get; set; }
        // 上架排序
        [DataMember]
        public long sort { get; set; }
        //  是否存在菜品
        [DataMember]
        public bool hasProduct { get; set; }
        // 商品类型状态，有效值： N正常, P暂停。默认值：N
        [DataMember]
        public string tState { get; set; }
        // 保留字段1
        [DataMember]
        public string reserve1 { get; set; }
        // 父类型编号，没有为0
        [DataMember]
        public long pid { get; set; }
        // 调动码
        [DataMember]
        public string actonCode { get; set; }
    }
}
