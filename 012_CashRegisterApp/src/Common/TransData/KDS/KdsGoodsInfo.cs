using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CashRegisterApp.Common.TransData.KDS
{
    /// <summary>
    /// Kds商品信息
    /// </summary>
    [DataContract]
    public class KdsGoodsInfo
    {
        /// <summary>
        /// 商品类目ID
        /// </summary>
        [DataMember]
        public string typeId { get; set; }

        /// <summary>
        /// 商品ID
        /// </summary>
        [DataMember]
        public long goodsId { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [DataMember]
        public string goodsName { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        [DataMember]
        public double goodsCount { get; set; }

        /// <summary>
        /// 套餐单次数量（套餐）
        /// </summary>
        [DataMember]
        public long saleCopiesLimit { get; set; }

        /// <summary>
        /// 商品顺序（套餐）
        /// </summary>
        [DataMember]
        public int goodsSn { get; set; }

        /// <summary>
        /// 商品名称全拼（用于语音播报）
        /// </summary>
        [DataMember]
        public string goodsNameFullEn { get; set; }

        /// <summary>
        /// 商品英文名称
        /// </summary>
        [DataMember]
        public string goodsNameEn { get; set; }

        /// <summary>
        /// 是否完成
        /// (Y完成N未完成P部分完成)
        /// </summary>
        [DataMember]
        public string confSpecGoods { get; set; }

        /// <summary>
        /// 是否套餐
        /// (N否Y是P无需出单商品)
        /// </summary>
        [DataMember]
        public string isPackageGoods { get; set; }

        /// <summary>
        /// 基本计量单位（中文）
        /// </summary>
        [DataMember]
        public string stockZhUnit { get; set; }

        /// <summary>
        /// 是否可估清(Y可估清, N不可估清)
        /// </summary>
        [DataMember]
        public string isSellOut { get; set; }

        /// <summary>
        /// 是否称重
        /// </summary>
        [DataMember]
        public bool isWeighGoods { get; set; }

        /// <summary>
        /// 是否称重 Y----称重，N----不称重
        /// （问题说明：该标记撇用---来源于商品表的无用字段）
        /// </summary>
        [DataMember]
        public string weighGoods { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        [DataMember]
        public GoodsSpecInfo[] specList { get; set; }

        /// <summary>
        /// 绑定关联商品ID
        /// </summary>
        [DataMember]
        public long relateGoodsId { get; set; }

        /// <summary>
        /// 菜品出货档口
        /// </summary>
        [DataMember]
        public List<string> stallsList { get; set; } = new List<string>();
    }

    /// <summary>
    /// 商品规格信息
    /// </summary>
    [DataContract]
    public class GoodsSpecInfo
    {
        /// <summary>
        /// 名称
        /// </summary>
        [DataMember]
        public string specName { get; set; }

        /// <summary>
        /// 规格项ID
        /// </summary>
        [DataMember]
        public long specId { get; set; }

        /// <summary>
        /// 规格类型
        /// </summary>
        [DataMember]
        public string specType { get; set; }

        /// <summary>
        /// 规格加价方式
        /// </summary>
        [DataMember]
        public string markupType { get; set; }

        /// <summary>
        /// 商品规格明细List
        /// </summary>
        [DataMember]
        public GoodsSpecDetail[] goodsSpecList { get; set; }
    }

    /// <summary>
    /// 商品规格详情
    /// </summary>
    [DataContract]
    public class GoodsSpecDetail
    {
        /// <summary>
        /// 规格说明
        /// </summary>
        [DataMember]
        public string detailDesc { get; set; }

        /// <summary>
        /// 名称ID
        /// </summary>
        [DataMember]
        public long specDetailId { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [DataMember]
        public string specType { get; set; }

        /// <summary>
        /// 具体规格标识
        /// </summary>
        [DataMember]
        public long detailTempId { get; set; }

        /// <summary>
        /// 标签关联组合规格标识
        /// </summary>
        [DataMember]
        public long relateDetailTempId { get; set; }
    }
}
