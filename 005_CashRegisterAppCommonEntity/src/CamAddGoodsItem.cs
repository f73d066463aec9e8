namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// CommandQueryAddGoods 中的GoodsList json 数组单项
    /// </summary>
    public class CamAddGoodsItem
    {
        /// <summary>
        /// 物料名称
        /// </summary>
        public string goodsName { get; set; }

        /// <summary>
        /// 读取到的物料数量
        /// </summary>
        public int copies { get; set; } = 0;

        /// <summary>
        /// 物料Id
        /// </summary>
        public long goodsId { get; set; }
    }
}
