namespace CashRegisterAppPrinter
{
    /// <summary>
    /// Template type codes, as CacheData.GetModelJSON, GetModel and SavePrintModel map them.
    /// </summary>
    public class PrintTemplatType
    {
        public const string TYPE_Receipt80 = "1";
        public const string TYPE_Receipt58 = "2";
        public const string TYPE_PriceModel = "3";
        public const string TYPE_PkgGoodsPrint = "4";
        public const string TYPE_MarkPrint = "5";
        public const string TYPE_MealReceipt80 = "6";
        public const string TYPE_MealReceipt58 = "7";
        public const string TYPE_Logout80 = "8";
        public const string TYPE_Logout58 = "9";
        public const string TYPE_MealKitchen = "10";
        public const string TYPE_Customer80 = "11";
        public const string TYPE_Customer58 = "12";
        public const string TYPE_GoodsDetail80 = "13";
        public const string TYPE_GoodsDetail58 = "14";
        public const string TYPE_MealKitchen05 = "15";
        public const string TYPE_Logout80_V4 = "16";
        public const string TYPE_Logout58_V4 = "17";
        public const string TYPE_Deposit80 = "18";
        public const string TYPE_Deposit58 = "19";
        public const string TYPE_Takeout58 = "20";
        public const string TYPE_Takeout80 = "21";
        public const string TYPE_DishComplate58 = "22";
        public const string TYPE_DishComplate80 = "23";
        public const string TYPE_DrawInvoice58 = "24";
        public const string TYPE_DrawInvoice80 = "25";
        public const string TYPE_Scheduled58 = "26";
        public const string TYPE_Scheduled80 = "27";
    }

    /// <summary>
    /// PrintModel.ImageType values the editor tells apart: User (0) is a picture file the user
    /// picks (Context holds its path, "\pts\..." relative to the current directory).
    /// </summary>
    public class PrintModelImageType
    {
        public const int User = 0;
    }
}
