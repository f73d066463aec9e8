/*
 * Describes one line of a kitchen order: goods identity and price, quantity, memos, state and
 * timestamps, progress counters, specs and practices. KDSOrderDetail refers to itself through
 * packageDetailList, so a package line can hold its component lines, and each of those can hold
 * further lists. KDSSpecItem is one spec entry on a line and sits in kdsSpecList or
 * kdsPkgSpecList. Some string members have explicit defaults on new instances: dishRefundTm,
 * detailCallTm and printSerialNo start empty, and isTempGoods starts at "0".
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CashRegisterApp.MealClusterService.Components.TransData;

namespace CashRegisterApp.Common.TransData.KDS.Models
{
    /// <summary>
    /// KDS订单详情
    /// </summary>
    [DataContract]
    public class KDSOrderDetail
    {
        /// <summary>
        /// Stores a PkgOptionGoods value from the meal-cluster transfer namespace. This class only
        /// holds and serializes it and reads nothing from it.
        /// </summary>
        [DataMember]
        public PkgOptionGoods _pkgdeltaillst { get; set; }
        // 加菜渠道
        [DataMember]
        public string addDishChannel { get; set; }
        // 菜品详情编号
        [DataMember]
        public Int64 detailNo { get; set; }
        // 商品编号
        [DataMember]
        public Int64 goodsId { get; set; }
        // 商品单价（时价商品为总价折算，其他商品 需大于0
        [DataMember]
        public Int64 goodsPrice { get; set; }
        // 收银员改后的单价（为空则使用商品原始单价
        [DataMember]
        public Int64 cashierDisPrice { get; set; }
        // 商品数量*100
        [DataMember]
        public String goodsNumber { get; set; }
        // 退菜原因
        [DataMember]
        public String dishCancelReason { get; set; }
        // 收银台备注
        [DataMember]
        public String dishCashierMemo { get; set; }
        // 自助点餐备注
        [DataMember]
        public String dishUserMemo { get; set; }
        // 套餐备注
        [DataMember]
        public String packageDishMemo { get; set; }
        // 商品名称
        [DataMember]
        public String goodsName { get; set; }
        // 商品单位
        [DataMember]
        public String goodsUnit { get; set; }
        // 箱规  （不一定为标准单位，为标准单位时则为重量称重， 非标准单位则为个数称重）
        [DataMember]
        public string stockZhUnit { get; set; }
        // 新建时间
        [DataMember]
        public String dishCrtTm { get; set; }
        // 菜品是否完成
        [DataMember]
        public String dishHasFinish { get; set; }
        // 菜品是否加急
        [DataMember]
        public String dishHasHurried { get; set; }
        // 菜品状态（MENU:点单:REFUND：退菜）
        [DataMember]
        public String dishState { get; set; }
        // 修改时间
        [DataMember]
        public String dishUpdTm { get; set; }
        // 完成时间
        [DataMember]
        public String dishFinishTm { get; set; }
        // 是否是套餐：0 否
        [DataMember]
        public String isPackageGoods { get; set; }
        // 是否是称重商品：0 否
        [DataMember]
        public String isWeighGoods { get; set; }
        // 三方订单的详情编号
        [DataMember]
        public String thirdDetailNo { get; set; }
        // 详情付款时间
        [DataMember]
        public String detailPayDate { get; set; }
        // 订单备注
        [DataMember]
        public String detailMemo { get; set; }
        // 空表示普通菜品。不空则表示该详情是套餐中的菜品，并且记录套餐主客户单详情的编号。
        [DataMember]
        public List<KDSOrderDetail> packageDetailList { get; set; }
        // 已制作完成的数量
        [DataMember]
        public Double alreadyMakedCount { get; set; }

        /// <summary>
        /// This counter and the four below it use the same names and double type as in
        /// FinishOrderKdsDetail2, so values can move between the two types without conversion, and
        /// fractions are allowed. goodsNumber works differently: by its note it is a string holding
        /// quantity times 100. For example, "250" means 2.5 units, so it has to be divided by 100
        /// to read as units.
        /// </summary>
        [DataMember]
        public double dishStartCount { get; set; }

        // 配菜数量
        [DataMember]
        public double dishPeiCount { get; set; }

        // 等待制作数量
        [DataMember]
        public double dishWaitMakeCount { get; set; }

        // 等待传菜数量
        [DataMember]
        public double dishWaitTranferCount { get; set; }

        // 完成数量
        [DataMember]
        public double dishCompleteCount { get; set; }

        /// <summary>
        /// 商品类型编码汤料理准备
        /// </summary>
        [DataMember]
        public string typeId { get; set; }

        /// <summary>
        /// 规格信息所属档口
        /// </summary>
        [DataMember]
        public List<String> stallsList { get; set; }
        // 拼音信息
        [DataMember]
        public String pinyinTxt { get; set; }
        // 加工方式
        [DataMember]
        public String practiceTxt { get; set; }
        // 规格名称
        [DataMember]
        public String specTxt { get; set; }
        // 菜品规格 
        [DataMember]
        public List<string> specList { get; set; }
        // 加工方式列表
        [DataMember]
        public List<GoodsPractice> goodsPracticeList { get; set; }
        // 加急的时间
        [DataMember]
        public String dishHurriedTm { get; set; }
        // 服务的时间
        [DataMember]
        public String dishServedTm { get; set; }
        // 传递的时间
        [DataMember]
        public String dishTransferTm { get; set; }
        // 退菜时间
        [DataMember]
        public String dishRefundTm { get; set; } = "";
        // 商品分批时间
        [DataMember]
        public String detailCallTm { get; set; } = "";
        // 是否临时商品 0:否;1:是
        [DataMember]
        public String isTempGoods { get; set; } = "0";
        // 是否有套餐1是，0 否
        [DataMember]
        public string dishHasPackage { get; set; }
        // 打印流水
        [DataMember]
        public string printSerialNo { get; set; } = "";
        /// <summary>
        /// Defaults to null rather than an empty list, so a line without specs has no list at all,
        /// and readers must check for null before iterating. Each new KDSSpecItem starts with count
        /// 1 and both ids at 0.
        /// </summary>
        [DataMember]
        public List<KDSSpecItem> kdsSpecList { get; set; } = null;
        /// <summary>
        /// Has the same item type and null default as kdsSpecList but is kept as a separate list;
        /// nothing in this class moves entries between the two.
        /// </summary>
        [DataMember]
        public List<KDSSpecItem> kdsPkgSpecList { get; set; } = null;

        // 点配料委托菜品关联的家常菜品编号
        [DataMember]
        public long relateGoodsId { get; set; }
    }

    /// <summary>
    /// 订单中的商品的规格信息
    /// </summary>
    [DataContract]
    public class KDSSpecItem
    {
        // 规格信息的编号
        [DataMember]
        public long detailTempId { get; set; } = 0L;
        // 规格的数量
        [DataMember]
        public int count { get; set; } = 1;
        // 规格详情
        [DataMember]
        public String specDetailDesc { get; set; }
        // 规格类型
        [DataMember]
        public String specType { get; set; }
        // markupType
        [DataMember]
        public String markupType { get; set; }
        // 关联bom_clipping_materials 编号
        [DataMember]
        public long relateDetailTempId { get; set; } = 0L;
    }
}
