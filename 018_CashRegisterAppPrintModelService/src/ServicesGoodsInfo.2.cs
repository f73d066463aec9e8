/*
 * Holds a DetailDurationData and a DetailServeData together as two settable properties, with no
 * logic.
 */
using CashRegisterApp.PrintModelService.Components.PrintData;

namespace CashRegisterApp.PrintModelService.Components
{
    public class ServicesGoodsInfo
    {
        public DetailDurationData detailDurationData { get; set; }
        public DetailServeData detailServeData { get; set; }
    }
}
