/*
 * Groups a duration detail and a serve detail for one service goods item, with no logic of its
 * own.
 */
using CashRegisterApp.PrintModelService.Components.PrintData;

namespace CashRegisterApp.PrintModelService.Components
{
    /// <summary>
    /// 服务商品详细数据
    /// </summary>
    public class ServicesGoodsInfo {
        public DetailDurationData detailDurationData { set; get; }
        public DetailServeData detailServeData { set; get; }

    }
}
