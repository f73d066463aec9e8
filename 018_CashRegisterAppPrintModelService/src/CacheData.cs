/*
 * Maps template codes to print layouts stored as JSON arrays of PrintModel in the SQLite key-value
 * table t_saas_cache, and falls back to built-in default arrays when nothing usable is stored.
 * Reads go through GetModelJSON, whose switch sends each code to a property or to
 * GetPrintModelJSON_Price. Each of those calls getItem with a fixed key or a caller-given name,
 * and when it gets empty text it serializes the matching default. SavePrintModel is the write
 * path: it serializes the caller's list, keeps it in a static field and upserts it with setItem
 * under the key the reader uses. GetModel returns the default arrays directly and consults the
 * table only for price labels.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Newtonsoft.Json;
using CashRegisterApp.Common.DataAccess;
using System.Data.SQLite;
using CashRegisterApp.Common.Entity;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class CacheData
    {
        /// <summary>
        /// Each static field holds the JSON last read or saved for one template. No getter below
        /// returns its field without first refreshing it from getItem, so the table, not the field,
        /// decides what callers get.
        /// </summary>
        private static string printModelJSON_Receipt58;
        private static string printModelJSON_Receipt80;
        private static string printModelJSON_Takeout58;
        private static string printModelJSON_Takeout80;
        /// <summary>
        /// This field is shared by every price-label name. GetPrintModelJSON_Price,
        /// GetPrintModel_Price and SavePrintModel case "3" all overwrite it with whichever name
        /// they handled last.
        /// </summary>
        private static string printModelJSON_Price;
        private static string printModelJSON_Pkg;
        private static string printModelJSON_Mark;
        private static string printModelJSON_MealReceipt58;
        private static string printModelJSON_MealReceipt80;
        private static string printModelJSON_Logout58;
        /// <summary>
        /// The _V4 fields use their own keys, separate from Logout58 and Logout80, so saving code
        /// 17 leaves code 9 unchanged and saving code 16 leaves code 8 unchanged.
        /// </summary>
        private static string printModelJSON_Logout58_V4;
        private static string printModelJSON_Logout80;
        private static string printModelJSON_Logout80_V4;
        /// <summary>
        /// Code 10 uses this field and code 15 uses MealKitchen05. The five fields after
        /// MealKitchen05 serve codes 30 to 34 in the order 07, 03, 02, 08, 01.
        /// </summary>
        private static string printModelJSON_MealKitchen;
        private static string printModelJSON_MealKitchen05;
        private static string printModelJSON_MealKitchen07;
        private static string printModelJSON_MealKitchen03;
        private static string printModelJSON_MealKitchen02;
        private static string printModelJSON_MealKitchen08;
        private static string printModelJSON_MealKitchen01;
        /// <summary>
        /// Serves code 35. Both GetModelJSON and GetModel handle that code.
        /// </summary>
        private static string printModelJSON_GoodsExpireTime;
        private static string printModelJSON_Customer80;
        private static string printModelJSON_Customer58;
        private static string printModelJSON_Deposit80;

        private static string printModelJSON_Deposit58;
        private static string printModelJSON_GoodsDetail80;
        private static string printModelJSON_GoodsDetail58;
        private static string printModelJSON_DishComplate80;
        private static string printModelJSON_DishComplate58;
        private static string printModelJSON_DrawInvoice80;
        private static string printModelJSON_DrawInvoice58;
        private static string printModelJSON_Scheduled58;
        private static string printModelJSON_Scheduled80;
        private static string printModelJSON_OpenTable58;
        private static string printModelJSON_OpenTable80;
        /// <summary>
        /// Reader for code "2". It looks up the key printModelJSON_Receipt58, and if there is no
        /// row or the value is empty it serializes printModel_Receipt58.Value. The default is not
        /// written back, so the table has no row for this key until SavePrintModel case "2" stores
        /// one.
        /// </summary>
        private static string PrintModelJSON_Receipt58
        {
            get
            {
                // getItem returns empty text when no row matches, and the check below relies on
                // that empty text.
                printModelJSON_Receipt58 = getItem("printModelJSON_Receipt58");
                // A saved empty list is stored as [], which is not empty text, so it is returned
                // here instead of the default.
                if (string.IsNullOrEmpty(printModelJSON_Receipt58))
                {
                    printModelJSON_Receipt58 = JsonConvert.SerializeObject(printModel_Receipt58.Value);
                }

                return printModelJSON_Receipt58;
            }
        }

        /// <summary>
        /// Reader for code "1", the 80 mm counterpart of the property above. It reads key
        /// printModelJSON_Receipt80 and falls back to serializing printModel_Receipt80.Value
        /// without storing it.
        /// </summary>
        private static string PrintModelJSON_Receipt80
        {
            get
            {
                printModelJSON_Receipt80 = getItem("printModelJSON_Receipt80");
                if (string.IsNullOrEmpty(printModelJSON_Receipt80))
                {
                    printModelJSON_Receipt80 = JsonConvert.SerializeObject(printModel_Receipt80.Value);
                }

                return printModelJSON_Receipt80;
            }
        }

        /// <summary>
        /// Reader for code "20". The key printModelJSON_Takeout58 is the same one SavePrintModel
        /// case "20" writes, so a saved layout replaces the printModel_Takeout58 default on the
        /// next read.
        /// </summary>
        private static string PrintModelJSON_Takeout58
        {
            get
            {
                printModelJSON_Takeout58 = getItem("printModelJSON_Takeout58");
                if (string.IsNullOrEmpty(printModelJSON_Takeout58))
                {
                    printModelJSON_Takeout58 = JsonConvert.SerializeObject(printModel_Takeout58.Value);
                }

                return printModelJSON_Takeout58;
            }
        }

        /// <summary>
        /// Reader for code "21", paired with code "20" above. It falls back to
        /// printModel_Takeout80.Value when key printModelJSON_Takeout80 is missing or empty.
        /// </summary>
        private static string PrintModelJSON_Takeout80
        {
            get
            {
                printModelJSON_Takeout80 = getItem("printModelJSON_Takeout80");
                if (string.IsNullOrEmpty(printModelJSON_Takeout80))
                {
                    printModelJSON_Takeout80 = JsonConvert.SerializeObject(printModel_Takeout80.Value);
                }

                return printModelJSON_Takeout80;
            }
        }

        /// <summary>
        /// Price labels have several named layouts, so the lookup key is the caller's mName instead
        /// of a fixed field name, and SavePrintModel case "3" writes under that same name. For
        /// example, mName "priceModel_Sys2" with no saved row gives empty text. The switch then
        /// serializes priceModel_Sys2.Value and stores it under "priceModel_Sys2", and the next
        /// call returns it straight from the table.
        /// </summary>
        public static string GetPrintModelJSON_Price(string mName)
        {
            printModelJSON_Price = getItem(mName);
            if (string.IsNullOrEmpty(printModelJSON_Price))
            {
                // Only the four system names are written back. Any other name, including the empty
                // mName that GetModelJSON passes by default, gets priceModel_Def serialized
                // without being stored, so it is rebuilt on every call until a layout is saved
                // under that name.
                switch (mName)
                {
                    case "priceModel_Sys1":
                        printModelJSON_Price =
                            JsonConvert.SerializeObject(priceModel_Sys1.Value);
                        setItem("priceModel_Sys1", printModelJSON_Price);
                        break;
                    case "priceModel_Sys2":
                        printModelJSON_Price =
                            JsonConvert.SerializeObject(priceModel_Sys2.Value);
                        setItem("priceModel_Sys2", printModelJSON_Price);
                        break;
                    case "priceModel_Sys3":
                        printModelJSON_Price =
                            JsonConvert.SerializeObject(priceModel_Sys3.Value);
                        setItem("priceModel_Sys3", printModelJSON_Price);
                        break;
                    case "priceModel_Sys4":
                        printModelJSON_Price =
                            JsonConvert.SerializeObject(priceModel_Sys4.Value);
                        setItem("priceModel_Sys4", printModelJSON_Price);
                        break;
                    default:
                        printModelJSON_Price =
                            JsonConvert.SerializeObject(priceModel_Def.Value);
                        break;
                }
            }
            return printModelJSON_Price;
        }

        /// <summary>
        /// Does the same lookup as GetPrintModelJSON_Price but returns objects. Saved JSON is
        /// deserialized into a new array. Empty text returns the default array chosen by the switch
        /// and stores nothing. It also overwrites printModelJSON_Price with whatever getItem
        /// returned, including empty text.
        /// </summary>
        public static PrintModel[] GetPrintModel_Price(string mName)
        {
            printModelJSON_Price = getItem(mName);
            if (string.IsNullOrEmpty(printModelJSON_Price))
            {
                switch (mName)
                {
                    case "priceModel_Sys1":
                        return priceModel_Sys1.Value;

                    case "priceModel_Sys2":
                        return priceModel_Sys2.Value;

                    case "priceModel_Sys3":
                        return priceModel_Sys3.Value;

                    case "priceModel_Sys4":
                        return priceModel_Sys4.Value;

                    default:
                        return priceModel_Def.Value;
                }
            }

            // A layout saved from a null list is stored as the text null, and deserializing that
            // text gives null here instead of an array.
            return JsonConvert.DeserializeObject<PrintModel[]>(printModelJSON_Price);
        }

        /// <summary>
        /// Reader for code "4". Unlike most template properties it is public, so it can be read
        /// without going through GetModelJSON. It falls back to serializing printModel_Pkg.Value.
        /// </summary>
        public static string PrintModelJSON_Pkg
        {
            get
            {
                printModelJSON_Pkg = getItem("printModelJSON_Pkg");
                if (string.IsNullOrEmpty(printModelJSON_Pkg))
                {
                    printModelJSON_Pkg = JsonConvert.SerializeObject(printModel_Pkg.Value);
                }

                return printModelJSON_Pkg;
            }
        }

        /// <summary>
        /// Reader for code "5". It is public like PrintModelJSON_Pkg and reads key
        /// printModelJSON_Mark, the key SavePrintModel case "5" writes. Without a saved value it
        /// serializes printModel_Mark.Value.
        /// </summary>
        public static string PrintModelJSON_Mark
        {
            get
            {
                printModelJSON_Mark = getItem("printModelJSON_Mark");
                if (string.IsNullOrEmpty(printModelJSON_Mark))
                {
                    printModelJSON_Mark = JsonConvert.SerializeObject(printModel_Mark.Value);
                }

                return printModelJSON_Mark;
            }
        }

        /// <summary>
        /// Reader for code "7". It reads key printModelJSON_MealReceipt58 and otherwise serializes
        /// printModel_MealReceipt58.Value on every call, because the fallback is never stored.
        /// </summary>
        private static string PrintModelJSON_MealReceipt58
        {
            get
            {
                printModelJSON_MealReceipt58 = getItem("printModelJSON_MealReceipt58");
                if (string.IsNullOrEmpty(printModelJSON_MealReceipt58))
                {
                    printModelJSON_MealReceipt58 =
                        JsonConvert.SerializeObject(printModel_MealReceipt58.Value);
                }

                return printModelJSON_MealReceipt58;
            }
        }

        /// <summary>
        /// Reader for code "6", the 80 mm pair of code "7". It falls back to
        /// printModel_MealReceipt80.Value.
        /// </summary>
        private static string PrintModelJSON_MealReceipt80
        {
            get
            {
                printModelJSON_MealReceipt80 = getItem("printModelJSON_MealReceipt80");
                if (string.IsNullOrEmpty(printModelJSON_MealReceipt80))
                {
                    printModelJSON_MealReceipt80 =
                        JsonConvert.SerializeObject(printModel_MealReceipt80.Value);
                }

                return printModelJSON_MealReceipt80;
            }
        }

        /// <summary>
        /// Reader for code "9". It uses key printModelJSON_Logout58, which is separate from the _V4
        /// key read for code "17".
        /// </summary>
        private static string PrintModelJSON_Logout58
        {
            get
            {
                printModelJSON_Logout58 = getItem("printModelJSON_Logout58");
                if (string.IsNullOrEmpty(printModelJSON_Logout58))
                {
                    printModelJSON_Logout58 = JsonConvert.SerializeObject(printModel_Logout58.Value);
                }

                return printModelJSON_Logout58;
            }
        }

        /// <summary>
        /// Reader for code "17". It has its own key and its own default, printModel_Logout58_V4, so
        /// the two 58 mm checkout layouts are saved and restored independently.
        /// </summary>
        private static string PrintModelJSON_Logout58_V4
        {
            get
            {
                printModelJSON_Logout58_V4 = getItem("printModelJSON_Logout58_V4");
                if (string.IsNullOrEmpty(printModelJSON_Logout58_V4))
                {
                    printModelJSON_Logout58_V4 = JsonConvert.SerializeObject(printModel_Logout58_V4.Value);
                }

                return printModelJSON_Logout58_V4;
            }
        }

        /// <summary>
        /// Reader for code "8". It reads key printModelJSON_Logout80 and falls back to
        /// printModel_Logout80.Value.
        /// </summary>
        private static string PrintModelJSON_Logout80
        {
            get
            {
                printModelJSON_Logout80 = getItem("printModelJSON_Logout80");
                if (string.IsNullOrEmpty(printModelJSON_Logout80))
                {
                    printModelJSON_Logout80 = JsonConvert.SerializeObject(printModel_Logout80.Value);
                }

                return printModelJSON_Logout80;
            }
        }

        /// <summary>
        /// Reader for code "16", the 80 mm _V4 layout. It falls back to
        /// printModel_Logout80_V4.Value.
        /// </summary>
        private static string PrintModelJSON_Logout80_V4
        {
            get
            {
                printModelJSON_Logout80_V4 = getItem("printModelJSON_Logout80_V4");
                if (string.IsNullOrEmpty(printModelJSON_Logout80_V4))
                {
                    printModelJSON_Logout80_V4 = JsonConvert.SerializeObject(printModel_Logout80_V4.Value);
                }

                return printModelJSON_Logout80_V4;
            }
        }

        /// <summary>
        /// Reader for code "10". It falls back to printModel_MealKitchen.Value, which is a
        /// different default from the MealKitchen05 one used by codes 15 and 30 to 34.
        /// </summary>
        public static string PrintModelJSON_MealKitchen
        {
            get
            {
                printModelJSON_MealKitchen = getItem("printModelJSON_MealKitchen");
                if (string.IsNullOrEmpty(printModelJSON_MealKitchen))
                {
                    printModelJSON_MealKitchen =
                        JsonConvert.SerializeObject(printModel_MealKitchen.Value);
                }
                return printModelJSON_MealKitchen;
            }
        }
        /// <summary>
        /// Reader for code "15". Its key printModelJSON_MealKitchen05 is written only by
        /// SavePrintModel case "15", and its default printModel_MealKitchen05 is also the unsaved
        /// fallback of the five properties that follow.
        /// </summary>
        public static string PrintModelJSON_MealKitchen05
        {
            get
            {
                printModelJSON_MealKitchen05 = getItem("printModelJSON_MealKitchen05");
                if (string.IsNullOrEmpty(printModelJSON_MealKitchen05))
                {
                    printModelJSON_MealKitchen05 =
                        JsonConvert.SerializeObject(printModel_MealKitchen05.Value);
                }
                return printModelJSON_MealKitchen05;
            }
        }
        /// <summary>
        /// Reader for code "30". It reads its own key printModelJSON_MealKitchen07, but its unsaved
        /// fallback is the MealKitchen05 default. Until code 30 is saved, it therefore returns the
        /// same JSON as an unsaved code 15.
        /// </summary>
        public static string PrintModelJSON_MealKitchen07
        {
            get
            {
                printModelJSON_MealKitchen07 = getItem("printModelJSON_MealKitchen07");
                if (string.IsNullOrEmpty(printModelJSON_MealKitchen07))
                {
                    printModelJSON_MealKitchen07 =
                        JsonConvert.SerializeObject(printModel_MealKitchen05.Value);
                }
                return printModelJSON_MealKitchen07;
            }
        }
        /// <summary>
        /// Reader for code "31". It reads key printModelJSON_MealKitchen03 and falls back to the
        /// MealKitchen05 default, as code 30 does.
        /// </summary>
        public static string PrintModelJSON_MealKitchen03
        {
            get
            {
                printModelJSON_MealKitchen03 = getItem("printModelJSON_MealKitchen03");
                if (string.IsNullOrEmpty(printModelJSON_MealKitchen03))
                {
                    printModelJSON_MealKitchen03 =
                        JsonConvert.SerializeObject(printModel_MealKitchen05.Value);
                }
                return printModelJSON_MealKitchen03;
            }
        }
        /// <summary>
        /// Reader for code "32". It reads key printModelJSON_MealKitchen02 and falls back to the
        /// MealKitchen05 default.
        /// </summary>
        public static string PrintModelJSON_MealKitchen02
        {
            get
            {
                printModelJSON_MealKitchen02 = getItem("printModelJSON_MealKitchen02");
                if (string.IsNullOrEmpty(printModelJSON_MealKitchen02))
                {
                    printModelJSON_MealKitchen02 =
                        JsonConvert.SerializeObject(printModel_MealKitchen05.Value);
                }
                return printModelJSON_MealKitchen02;
            }
        }
        /// <summary>
        /// Reader for code "33". It reads key printModelJSON_MealKitchen08 and falls back to the
        /// MealKitchen05 default.
        /// </summary>
        public static string PrintModelJSON_MealKitchen08
        {
            get
            {
                printModelJSON_MealKitchen08 = getItem("printModelJSON_MealKitchen08");
                if (string.IsNullOrEmpty(printModelJSON_MealKitchen08))
                {
                    printModelJSON_MealKitchen08 =
                        JsonConvert.SerializeObject(printModel_MealKitchen05.Value);
                }
                return printModelJSON_MealKitchen08;
            }
        }
        /// <summary>
        /// Reader for code "34". It reads key printModelJSON_MealKitchen01 and falls back to the
        /// MealKitchen05 default. A saved value under this key affects only code 34.
        /// </summary>
        public static string PrintModelJSON_MealKitchen01
        {
            get
            {
                printModelJSON_MealKitchen01 = getItem("printModelJSON_MealKitchen01");
                if (string.IsNullOrEmpty(printModelJSON_MealKitchen01))
                {
                    printModelJSON_MealKitchen01 =
                        JsonConvert.SerializeObject(printModel_MealKitchen05.Value);
                }
                return printModelJSON_MealKitchen01;
            }
        }
        /// <summary>
        /// Reader for code "35". It is public and falls back to printModel_GoodsExpireTime.Value,
        /// which is also what GetModel returns for that code.
        /// </summary>
        public static string PrintModelJSON_GoodsExpireTime
        {
            get
            {
                printModelJSON_GoodsExpireTime = getItem("printModelJSON_GoodsExpireTime");
                if (string.IsNullOrEmpty(printModelJSON_GoodsExpireTime))
                {
                    printModelJSON_GoodsExpireTime =
                        JsonConvert.SerializeObject(printModel_GoodsExpireTime.Value);
                }
                return printModelJSON_GoodsExpireTime;
            }
        }

        /// <summary>
        /// Reader for code "11". It reads key printModelJSON_Customer80 and otherwise serializes
        /// printModel_Customer80.Value.
        /// </summary>
        private static string PrintModelJSON_Customer80
        {
            get
            {
                printModelJSON_Customer80 = getItem("printModelJSON_Customer80");
                if (string.IsNullOrEmpty(printModelJSON_Customer80))
                {
                    printModelJSON_Customer80 =
                        JsonConvert.SerializeObject(printModel_Customer80.Value);
                }
                return printModelJSON_Customer80;
            }
        }

        /// <summary>
        /// Reader for code "12", the 58 mm pair of code "11". It falls back to
        /// printModel_Customer58.Value.
        /// </summary>
        private static string PrintModelJSON_Customer58
        {
            get
            {
                printModelJSON_Customer58 = getItem("printModelJSON_Customer58");
                if (string.IsNullOrEmpty(printModelJSON_Customer58))
                {
                    printModelJSON_Customer58 =
                        JsonConvert.SerializeObject(printModel_Customer58.Value);
                }
                return printModelJSON_Customer58;
            }
        }

        /// <summary>
        /// Reader for code "18". It reads key printModelJSON_Deposit80 and falls back to
        /// printModel_Deposit80.Value.
        /// </summary>
        private static string PrintModelJSON_Deposit80
        {
            get
            {
                printModelJSON_Deposit80 = getItem("printModelJSON_Deposit80");
                if (string.IsNullOrEmpty(printModelJSON_Deposit80))
                {
                    printModelJSON_Deposit80 = JsonConvert.SerializeObject(printModel_Deposit80.Value);
                }

                return printModelJSON_Deposit80;
            }
        }

        /// <summary>
        /// Reader for code "19". It reads key printModelJSON_Deposit58 and falls back to
        /// printModel_Deposit58.Value.
        /// </summary>
        private static string PrintModelJSON_Deposit58
        {
            get
            {
                printModelJSON_Deposit58 = getItem("printModelJSON_Deposit58");
                if (string.IsNullOrEmpty(printModelJSON_Deposit58))
                {
                    printModelJSON_Deposit58 = JsonConvert.SerializeObject(printModel_Deposit58.Value);
                }

                return printModelJSON_Deposit58;
            }
        }

        /// <summary>
        /// Reader for code "13". It reads key printModelJSON_GoodsDetail80 and falls back to
        /// printModel_GoodsDetail80.Value.
        /// </summary>
        private static string PrintModelJSON_GoodsDetail80
        {
            get
            {
                printModelJSON_GoodsDetail80 = getItem("printModelJSON_GoodsDetail80");
                if (string.IsNullOrEmpty(printModelJSON_GoodsDetail80))
                {
                    printModelJSON_GoodsDetail80 =
                        JsonConvert.SerializeObject(printModel_GoodsDetail80.Value);
                }
                return printModelJSON_GoodsDetail80;
            }
        }
        /// <summary>
        /// Reader for code "14", the 58 mm pair of code "13". It falls back to
        /// printModel_GoodsDetail58.Value.
        /// </summary>
        private static string PrintModelJSON_GoodsDetail58
        {
            get
            {
                printModelJSON_GoodsDetail58 = getItem("printModelJSON_GoodsDetail58");
                if (string.IsNullOrEmpty(printModelJSON_GoodsDetail58))
                {
                    printModelJSON_GoodsDetail58 =
                        JsonConvert.SerializeObject(printModel_GoodsDetail58.Value);
                }
                return printModelJSON_GoodsDetail58;
            }
        }

        /// <summary>
        /// Reader for code "23". The key keeps the DishComplate spelling, and SavePrintModel case
        /// "23" must use exactly the same text for a saved layout to be found.
        /// </summary>
        private static string PrintModelJSON_DishComplate80
        {
            get
            {
                printModelJSON_DishComplate80 = getItem("printModelJSON_DishComplate80");
                if (string.IsNullOrEmpty(printModelJSON_DishComplate80))
                {
                    printModelJSON_DishComplate80 =
                        JsonConvert.SerializeObject(printModel_DishComplate80.Value);
                }

                return printModelJSON_DishComplate80;
            }
        }

        /// <summary>
        /// Reader for code "22". It reads key printModelJSON_DishComplate58 and falls back to
        /// printModel_DishComplate58.Value.
        /// </summary>
        private static string PrintModelJSON_DishComplate58
        {
            get
            {
                printModelJSON_DishComplate58 = getItem("printModelJSON_DishComplate58");
                if (string.IsNullOrEmpty(printModelJSON_DishComplate58))
                {
                    printModelJSON_DishComplate58 =
                        JsonConvert.SerializeObject(printModel_DishComplate58.Value);
                }

                return printModelJSON_DishComplate58;
            }
        }

        /// <summary>
        /// Reader for code "25". It reads key printModelJSON_DrawInvoice80 and falls back to
        /// printModel_DrawInvoice80.Value.
        /// </summary>
        private static string PrintModelJSON_DrawInvoice80
        {
            get
            {
                printModelJSON_DrawInvoice80 = getItem("printModelJSON_DrawInvoice80");
                if (string.IsNullOrEmpty(printModelJSON_DrawInvoice80))
                {
                    printModelJSON_DrawInvoice80 =
                        JsonConvert.SerializeObject(printModel_DrawInvoice80.Value);
                }

                return printModelJSON_DrawInvoice80;
            }
        }

        /// <summary>
        /// Reader for code "24". It reads key printModelJSON_DrawInvoice58 and falls back to
        /// printModel_DrawInvoice58.Value.
        /// </summary>
        private static string PrintModelJSON_DrawInvoice58
        {
            get
            {
                printModelJSON_DrawInvoice58 = getItem("printModelJSON_DrawInvoice58");
                if (string.IsNullOrEmpty(printModelJSON_DrawInvoice58))
                {
                    printModelJSON_DrawInvoice58 =
                        JsonConvert.SerializeObject(printModel_DrawInvoice58.Value);
                }

                return printModelJSON_DrawInvoice58;
            }
        }

        /// <summary>
        /// Reader for code "26". It reads key printModelJSON_Scheduled58 and falls back to
        /// printModel_Scheduled58.Value.
        /// </summary>
        private static string PrintModelJSON_Scheduled58
        {
            get
            {
                printModelJSON_Scheduled58 = getItem("printModelJSON_Scheduled58");
                if (string.IsNullOrEmpty(printModelJSON_Scheduled58))
                {
                    printModelJSON_Scheduled58 =
                        JsonConvert.SerializeObject(printModel_Scheduled58.Value);
                }

                return printModelJSON_Scheduled58;
            }
        }

        /// <summary>
        /// Reader for code "27". It reads key printModelJSON_Scheduled80 and falls back to
        /// printModel_Scheduled80.Value.
        /// </summary>
        private static string PrintModelJSON_Scheduled80
        {
            get
            {
                printModelJSON_Scheduled80 = getItem("printModelJSON_Scheduled80");
                if (string.IsNullOrEmpty(printModelJSON_Scheduled80))
                {
                    printModelJSON_Scheduled80 =
                        JsonConvert.SerializeObject(printModel_Scheduled80.Value);
                }

                return printModelJSON_Scheduled80;
            }
        }

        /// <summary>
        /// Reader for code "28". It reads key printModelJSON_OpenTable58 and falls back to
        /// printModel_OpenTable58.Value.
        /// </summary>
        private static string PrintModelJSON_OpenTable58
        {
            get
            {
                printModelJSON_OpenTable58 = getItem("printModelJSON_OpenTable58");
                if (string.IsNullOrEmpty(printModelJSON_OpenTable58))
                {
                    printModelJSON_OpenTable58 =
                        JsonConvert.SerializeObject(printModel_OpenTable58.Value);
                }

                return printModelJSON_OpenTable58;
            }
        }

        /// <summary>
        /// Reader for code "29", the last of the paired 58/80 mm readers. It falls back to
        /// printModel_OpenTable80.Value.
        /// </summary>
        private static string PrintModelJSON_OpenTable80
        {
            get
            {
                printModelJSON_OpenTable80 = getItem("printModelJSON_OpenTable80");
                if (string.IsNullOrEmpty(printModelJSON_OpenTable80))
                {
                    printModelJSON_OpenTable80 = JsonConvert.SerializeObject(printModel_OpenTable80.Value);
                }

                return printModelJSON_OpenTable80;
            }
        }

        /// <summary>
        /// Dispatches a template code, given as a decimal string, to its JSON reader. mName matters
        /// only for code "3", where it picks the price-label layout. Every known code returns
        /// either saved JSON or a serialized default, and serialization never yields empty text.
        /// Empty text therefore comes back only from the default branch, for an unknown code such
        /// as "0" or "36".
        /// </summary>
        public static string GetModelJSON(string mType, string mName = "")
        {
            switch (mType)
            {   //小票正式打印模板 -纸张 80 MM
                case "1": return PrintModelJSON_Receipt80;
                //小票正式打印模板 -纸张 58 MM
                case "2": return PrintModelJSON_Receipt58;
                //价格标签打印模板
                case "3": return GetPrintModelJSON_Price(mName);
                //包装袋打印模板
                case "4": return PrintModelJSON_Pkg;
                //条码标签打印模板
                case "5": return PrintModelJSON_Mark;
                //外卖小票正式打印模板 -纸张 80 MM
                case "6": return PrintModelJSON_MealReceipt80;
                //外卖小票正式打印模板 -纸张 58 MM
                case "7": return PrintModelJSON_MealReceipt58;
                //结账单打印 -纸张 80 MM
                case "8": return PrintModelJSON_Logout80;
                //结账单打印 -纸张 58 MM
                case "9": return PrintModelJSON_Logout58;
                //厨房单打印
                case "10": return PrintModelJSON_MealKitchen;
                //客户单打印 -纸张 80 MM
                case "11": return PrintModelJSON_Customer80;
                //客户单打印 -纸张 58 MM
                case "12": return PrintModelJSON_Customer58;
                //商品小票售后查询详情 -纸张 80 MM
                case "13": return PrintModelJSON_GoodsDetail80;
                //商品小票售后查询详情 -纸张 58 MM
                case "14": return PrintModelJSON_GoodsDetail58;
                // Code "15" reads the MealKitchen05 key. Its default is also the unsaved fallback
                // for codes 30 to 34.
                case "15": return PrintModelJSON_MealKitchen05;
                //后付费方式结账单 -纸张 80MM
                case "16": return PrintModelJSON_Logout80_V4;
                //后付费方式结账单 -纸张 58MM
                case "17": return PrintModelJSON_Logout58_V4;
                //储值充值单打印 -80MM
                case "18": return PrintModelJSON_Deposit80;
                //储值充值单打印 -58MM
                case "19": return PrintModelJSON_Deposit58;
                //待取小票打印 -纸张 58 MM
                case "20": return PrintModelJSON_Takeout58;
                //待取小票打印 -纸张 80 MM
                case "21": return PrintModelJSON_Takeout80;
                //补菜单 -纸张 58 MM
                case "22": return PrintModelJSON_DishComplate58;
                //补菜单 -纸张 80 MM
                case "23": return PrintModelJSON_DishComplate80;
                //索要发票明细 -纸张 58 MM
                case "24": return PrintModelJSON_DrawInvoice58;
                //索要发票明细 -纸张 80 MM
                case "25": return PrintModelJSON_DrawInvoice80;
                //预约订单明细 -纸张 58 MM
                case "26": return PrintModelJSON_Scheduled58;
                //预约订单明细 -纸张 80 MM
                case "27": return PrintModelJSON_Scheduled80;
                //开台单打印 -纸张 58 MM
                case "28": return PrintModelJSON_OpenTable58;
                //开台单打印 -纸张 80 MM
                case "29": return PrintModelJSON_OpenTable80;
                //直接退款单打印
                case "30": return PrintModelJSON_MealKitchen07;
                //退菜单打印 -纸张 80 MM
                case "31": return PrintModelJSON_MealKitchen03;
                //退菜单 -纸张 58 MM
                case "32": return PrintModelJSON_MealKitchen02;
                //并台打印模板 -纸张 80 MM
                case "33": return PrintModelJSON_MealKitchen08;
                //并台打印模板 -纸张 58 MM
                case "34": return PrintModelJSON_MealKitchen01;
                //商品效期打印模板 -纸张 60 MM
                case "35": return PrintModelJSON_GoodsExpireTime;
                // Unknown codes return empty text rather than null or an exception.
                default: return "";
            }
        }

        /// <summary>
        /// Returns the built-in default arrays, not saved layouts, for every code except "3". Code
        /// "3" goes through GetPrintModel_Price, so it reflects a layout saved under mName. The
        /// codes 30 to 34 that GetModelJSON handles have no case here and reach the default branch.
        /// </summary>
        public static PrintModel[] GetModel(string mType, string mName)
        {
            switch (mType)
            {  //小票正式打印模板 -纸张 80 MM
                case "1": return printModel_Receipt80.Value;
                //小票正式打印模板 -纸张 58 MM
                case "2": return printModel_Receipt58.Value;
                //价格标签打印模板
                case "3": return GetPrintModel_Price(mName);
                //包装袋打印模板
                case "4": return printModel_Pkg.Value;
                //条码标签打印模板
                case "5": return printModel_Mark.Value;
                //外卖小票正式打印模板 -纸张 80 MM
                case "6": return printModel_MealReceipt80.Value;
                //外卖小票正式打印模板 -纸张 58 MM
                case "7": return printModel_MealReceipt58.Value;
                //结账单打印 -纸张 80 MM
                case "8": return printModel_Logout80.Value;
                //结账单打印 -纸张 58 MM
                case "9": return printModel_Logout58.Value;
                //厨房单打印
                case "10": return printModel_MealKitchen.Value;
                //客户单打印 -纸张 80 MM
                case "11": return printModel_Customer80.Value;
                //客户单打印 -纸张 58 MM
                case "12": return printModel_Customer58.Value;
                //商品小票售后查询详情 -纸张 80 MM
                case "13": return printModel_GoodsDetail80.Value;
                //商品小票售后查询详情 -纸张 58 MM
                case "14": return printModel_GoodsDetail58.Value;
                // Code "15" here returns the printModel_MealKitchen05 default, matching the
                // MealKitchen05 key that GetModelJSON uses for the same code.
                case "15": return printModel_MealKitchen05.Value;
                //后付费方式结账单 -纸张 80MM
                case "16": return printModel_Logout80_V4.Value;
                //后付费方式结账单 -纸张 58MM
                case "17": return printModel_Logout58_V4.Value;
                //储值充值单打印 -80MM
                case "18": return printModel_Deposit80.Value;
                //储值充值单打印 -58MM
                case "19": return printModel_Deposit58.Value;
                //待取小票打印 -纸张 58 MM
                case "20": return printModel_Takeout58.Value;
                //待取小票打印 -纸张 80 MM
                case "21": return printModel_Takeout80.Value;
                //补菜单 -纸张 58 MM
                case "22": return printModel_DishComplate58.Value;
                //补菜单 -纸张 80 MM
                case "23": return printModel_DishComplate80.Value;
                //索要发票明细 -纸张 58 MM
                case "24": return printModel_DrawInvoice58.Value;
                //索要发票明细 -纸张 80 MM
                case "25": return printModel_DrawInvoice80.Value;
                //预约订单明细 -纸张 58 MM
                case "26": return printModel_Scheduled58.Value;
                //预约订单明细 -纸张 80 MM
                case "27": return printModel_Scheduled80.Value;
                //开台单打印 -纸张 58 MM
                case "28": return printModel_OpenTable58.Value;
                //开台单打印 -纸张 80 MM
                case "29": return printModel_OpenTable80.Value;
                //商品效期打印模板 -纸张 60 MM
                case "35": return printModel_GoodsExpireTime.Value;
                // Codes without a case get a new empty array instead of null.
                default: return new PrintModel[] { };
            }
        }

        /// <summary>
        /// Write path for every template code. Each case serializes printModels, keeps the JSON in
        /// the template's static field and upserts it with setItem under the key its reader uses,
        /// so the next GetModelJSON call for that code returns it. It returns true for each listed
        /// code without checking setItem's result, and false only for an unknown code, in which
        /// case nothing is stored. mName and hPrint are used only by code "3".
        /// </summary>
        public static bool SavePrintModel(string mType, string mName, List<PrintModel> printModels, bool hPrint = false)
        {
            switch (mType)
            {   //小票正式打印模板 -纸张 80 MM
                case "1":
                    // An empty list becomes [] and a null list becomes the text null. Both are
                    // non-empty, so after either is saved the reader no longer falls back to the
                    // default.
                    printModelJSON_Receipt80 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Receipt80", printModelJSON_Receipt80);
                    return true;
                //小票正式打印模板 -纸张 58 MM
                case "2":
                    printModelJSON_Receipt58 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Receipt58", printModelJSON_Receipt58);
                    return true;
                //价格标签打印模板
                case "3":
                    // Price layouts are saved under the caller's mName, which is also the key the
                    // price readers look up. Two more rows record the hPrint flag and the last
                    // saved name. For example, mName "priceModel_Sys3" with hPrint true writes
                    // priceModel_Sys3 = the JSON, hPrint_priceModel_Sys3 = 1 and priceModelName =
                    // priceModel_Sys3.
                    printModelJSON_Price = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem(mName, Newtonsoft.Json.JsonConvert.SerializeObject(printModels));
                    setItem("hPrint_" + mName, hPrint ? "1" : "0");
                    setItem("priceModelName", mName);
                    return true;
                //包装袋打印模板
                case "4":
                    // The stored value is serialized a second time instead of reusing the field,
                    // but both come from the same list, so they hold the same JSON.
                    printModelJSON_Pkg = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Pkg", Newtonsoft.Json.JsonConvert.SerializeObject(printModels));
                    return true;
                //条码标签打印模板
                case "5":
                    printModelJSON_Mark = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Mark", Newtonsoft.Json.JsonConvert.SerializeObject(printModels));
                    return true;
                //外卖小票正式打印模板 -纸张 80 MM
                case "6":
                    printModelJSON_MealReceipt80 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_MealReceipt80", printModelJSON_MealReceipt80);
                    return true;
                //外卖小票正式打印模板 -纸张 58 MM
                case "7":
                    printModelJSON_MealReceipt58 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_MealReceipt58", printModelJSON_MealReceipt58);
                    return true;
                //结账单打印 -纸张 80 MM
                case "8":
                    printModelJSON_Logout80 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Logout80", printModelJSON_Logout80);
                    return true;
                //结账单打印 -纸张 58 MM
                case "9":
                    printModelJSON_Logout58 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Logout58", printModelJSON_Logout58);
                    return true;
                //厨房单打印
                case "10":
                    printModelJSON_MealKitchen = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_MealKitchen", printModelJSON_MealKitchen);
                    return true;
                //客户单打印 -纸张 80 MM
                case "11":
                    printModelJSON_Customer80 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Customer80", printModelJSON_Customer80);
                    return true;
                //客户单打印 -纸张 58 MM
                case "12":
                    printModelJSON_Customer58 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Customer58", printModelJSON_Customer58);
                    return true;
                //商品小票售后查询详情 -纸张 80 MM
                case "13":
                    printModelJSON_GoodsDetail80 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_GoodsDetail80", printModelJSON_GoodsDetail80);
                    return true;
                //商品小票售后查询详情 -纸张 58 MM
                case "14":
                    printModelJSON_GoodsDetail58 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_GoodsDetail58", printModelJSON_GoodsDetail58);
                    return true;
                // Saving code 15 changes only the MealKitchen05 key. Codes 30 to 34 fall back to
                // the built-in MealKitchen05 array, not to this saved row.
                case "15":
                    printModelJSON_MealKitchen05 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_MealKitchen05", printModelJSON_MealKitchen05);
                    return true;
                //后付费方式结账单 -纸张 80MM
                case "16":
                    // The _V4 cases write keys separate from cases "8" and "9", matching the
                    // separate readers.
                    printModelJSON_Logout80_V4 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Logout80_V4", printModelJSON_Logout80_V4);
                    return true;
                //后付费方式结账单 -纸张 58MM
                case "17":
                    printModelJSON_Logout58_V4 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Logout58_V4", printModelJSON_Logout58_V4);
                    return true;
                //储值充值单打印 -纸张 80MM
                case "18":
                    printModelJSON_Deposit80 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Deposit80", printModelJSON_Deposit80);
                    return true;
                //储值充值单打印 -纸张 58MM
                case "19":
                    printModelJSON_Deposit58 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Deposit58", printModelJSON_Deposit58);
                    return true;
                //待取小票打印 -纸张 58 MM
                case "20":
                    printModelJSON_Takeout58 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Takeout58", printModelJSON_Takeout58);
                    return true;
                //待取小票打印 -纸张 80 MM
                case "21":
                    printModelJSON_Takeout80 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Takeout80", printModelJSON_Takeout80);
                    return true;
                //补菜单 -纸张 58 MM
                case "22":
                    printModelJSON_DishComplate58 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_DishComplate58", printModelJSON_DishComplate58);
                    return true;
                //补菜单 -纸张 80 MM
                case "23":
                    printModelJSON_DishComplate80 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_DishComplate80", printModelJSON_DishComplate80);
                    return true;
                //索要发票明细 -纸张 58 MM
                case "24":
                    printModelJSON_DrawInvoice58 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_DrawInvoice58", printModelJSON_DrawInvoice58);
                    return true;
                //索要发票明细 -纸张 80 MM
                case "25":
                    printModelJSON_DrawInvoice80 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_DrawInvoice80", printModelJSON_DrawInvoice80);
                    return true;
                //预约订单明细 -纸张 58 MM
                case "26":
                    printModelJSON_Scheduled58 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Scheduled58", printModelJSON_Scheduled58);
                    return true;
                //预约订单明细 -纸张 80 MM
                case "27":
                    printModelJSON_Scheduled80 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_Scheduled80", printModelJSON_Scheduled80);
                    return true;
                //开台单打印 -纸张 58 MM
                case "28":
                    printModelJSON_OpenTable58 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_OpenTable58", printModelJSON_OpenTable58);
                    return true;
                //开台单打印 -纸张 80 MM
                case "29":
                    printModelJSON_OpenTable80 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_OpenTable80", printModelJSON_OpenTable80);
                    return true;
                //直接退款单打印 -纸张 80 MM
                case "30":
                    // Code 30 writes the MealKitchen07 key read by PrintModelJSON_MealKitchen07,
                    // so once saved it no longer returns the shared MealKitchen05 default. Cases
                    // 31 to 34 below work the same way with their own keys.
                    printModelJSON_MealKitchen07 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_MealKitchen07", printModelJSON_MealKitchen07);
                    return true;
                //退菜单 -纸张 80 MM
                case "31":
                    printModelJSON_MealKitchen03 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_MealKitchen03", printModelJSON_MealKitchen03);
                    return true;
                //退菜单 -纸张 58 MM
                case "32":
                    printModelJSON_MealKitchen02 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_MealKitchen02", printModelJSON_MealKitchen02);
                    return true;
                //并台打印模板 -纸张 80 MM
                case "33":
                    printModelJSON_MealKitchen08 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_MealKitchen08", printModelJSON_MealKitchen08);
                    return true;
                //并台打印模板 -纸张 58 MM
                case "34":
                    printModelJSON_MealKitchen01 = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_MealKitchen01", printModelJSON_MealKitchen01);
                    return true;
                //商品效期打印模板 -纸张 60 MM
                case "35":
                    printModelJSON_GoodsExpireTime = Newtonsoft.Json.JsonConvert.SerializeObject(printModels);
                    setItem("printModelJSON_GoodsExpireTime", printModelJSON_GoodsExpireTime);
                    return true;
                // An unknown code stores nothing and reports false.
                default: return false;
            }
        }

        /// <summary>
        /// Upserts one row of t_saas_cache. It looks the key up first, inserts when nothing is
        /// found and updates otherwise, so repeated saves of one key replace its value instead of
        /// adding rows. A null value is stored as empty text, which getItem hands back as empty and
        /// the template readers treat as unsaved. The result is ExecuteNonQuery's return value
        /// converted with ToString, and the callers in this class ignore it.
        /// </summary>
        public static string setItem(string key, string value)
        {
            List<SQLiteParameter> parameters = new List<SQLiteParameter> {
                                 new SQLiteParameter("@key", key),
                                 new SQLiteParameter("@value", value??"")
                             };

            // The same parameter list serves the lookup and the write that follows. The lookup
            // uses only @key.
            var k = SqliteAccess.ExecuteScalar("select k from t_saas_cache where k = @key", parameters);

            // No row is taken to come back as null, and a found key whose text is empty also
            // counts as absent and leads to an insert.
            if (k == null || string.IsNullOrEmpty(k.ToString()))
            {
                return SqliteAccess.ExecuteNonQuery("insert into t_saas_cache(k,v) values(@key,@value)", parameters).ToString();
            }
            return SqliteAccess.ExecuteNonQuery("update t_saas_cache set v=@value where k=@key", parameters).ToString();
        }

        /// <summary>
        /// Reads the value stored for one key. It returns empty text when no row matches, and also
        /// when the stored value is empty or a database null, which ToString turns into empty text.
        /// Every reader in this class treats that empty text as the signal to use its built-in
        /// default.
        /// </summary>
        public static string getItem(string key)
        {
            List<SQLiteParameter> parameters = new List<SQLiteParameter> {
                                 new SQLiteParameter("@key", key)
                             };

            var v = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = @key", parameters);
            // Only a missing row gives null here. Any other value is converted with ToString, so
            // callers always get a string and never null.
            if (v != null)
            {
                return v.ToString();
            }
            return "";
        }

    }
}
