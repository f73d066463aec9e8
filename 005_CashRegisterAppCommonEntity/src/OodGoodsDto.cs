using System.Collections.Generic;

namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 线上点餐商品的信息
    /// </summary>
    public class OodGoodsDto
    {
        /// <summary>
        /// 点餐上购买的商品信息
        /// </summary>
        public List<goodsItem> goods { get; set; }

        /// <summary>
        /// 实际支付金额
        /// </summary>
        public string payAmt { get; set; }

        /// <summary>
        /// 点餐上购买的商品总价，可能实际支付金额还有优惠
        /// </summary>
        public string totalAmt { get; set; }

    }

    /// <summary>
    /// 点餐的一条购物信息
    /// </summary>
    public class goodsItem
    {
        /// <summary>
        /// 商品的名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 购买的数量
        /// </summary>
        public string number { get; set; }

        /// <summary>
        /// 购买这个物料花的钱
        /// </summary>
        public string amt { get; set; }
    }
}
