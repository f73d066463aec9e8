/*
 * Three string settings for meal codes: shopSetInfoMealCodePre, mealCodeStart and mealCodeEnd.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public class ShopSetInfo
    {
        public string shopSetInfoMealCodePre { get; set; }

        public string mealCodeStart { get; set; }

        public string mealCodeEnd { get; set; }
    }
}
