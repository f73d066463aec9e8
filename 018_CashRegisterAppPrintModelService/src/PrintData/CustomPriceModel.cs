/*
 * Plain settable model for a named custom price entry with a description and integer width and
 * height.
 */
namespace CashRegisterApp.PrintModelService.Components.PrintData
{
    public class CustomPriceModel
    { 
        public string name { get; set; }
        public string desc { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }
}
