using System;

namespace CashRegisterApp.MealClusterService.Components.TransData
{
    /// <summary>
    /// Spec chosen inside a package. Its ids and prices are Int64, while SpecInfo uses strings.
    /// </summary>
    public class OptionSpec
    {
        /// <summary>
        /// 规格名称
        /// </summary>
        public string specName { set; get; }
        /// <summary>
        /// 规格说明。例如：化小
        /// </summary>
        public string detailName { set; get; }
        /// <summary>
        /// 规格Id
        /// </summary>
        public Int64 specId { set; get; }
        /// <summary>
        /// 规格说明Id
        /// </summary>
        public Int64 specDetailId { set; get; }
        /// <summary>
        /// 规格说明
        /// </summary>
        public string specDetailDesc { get; set; }
        /// <summary>
        /// 规格说明增减价格
        /// </summary>
        public Int64 detailExtraPrice { set; get; }

        /// <summary>
        /// 规格说明加价价格
        /// </summary>
        public string isUpPackagePrice { set; get; }

        /// <summary>
        /// 如果把菜品规格加价模式修改为新模式2模型规格加价后，客户端传4给后台  后台兼容成3（老模型保持不变）  修改为特从模型之后，客户端做兼容
        /// </summary>
        public string specType { set; get; }

        /// <summary>
        /// 餐厅客户端生成的ID，修改规格时用作标识。创建订单时- 1客户端可传当前规格的下标，下单成功后，返回的 detailTempId 不为 null 则不需提示修改菜品推送失效。
        /// </summary>
        public Int64 detailTempId { get; set; }
        /// <summary>
        /// 新模型规格加价标识，1-总价 2-增量
        /// </summary>
        public string markupType { set; get; }
    }
}
