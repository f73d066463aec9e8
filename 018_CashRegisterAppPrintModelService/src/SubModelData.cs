/*
 * Holds one string key and string value; either may be null.
 */
namespace CashRegisterApp.PrintModelService.Components
{
    public class SubModelData
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
