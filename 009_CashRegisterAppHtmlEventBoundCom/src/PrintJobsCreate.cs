/*
 * Picks the template used for kitchen slips and offers a shortcut for building kitchen print jobs.
 * GetPrintModel reads a cached cut-slip setting, maps notice types 30 to 34 to fixed kitchen
 * templates, and otherwise looks up a local template by cut type. Any missing setting, unlisted
 * type or absent record falls back to the default meal-kitchen template.
 */
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.PrintModelService.Components;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public partial class PrintJobsCreate
    {
        public List<PrintJob> kitchenPrint(string pName, string netPrint, int beepTimes, string printType, int width_p, string dataStr)
        {
            return this.mealKitchenPrint(pName, netPrint, beepTimes, printType, width_p, dataStr, "");
        }

        public string GetPrintModel(string printNoticeType, string cutType)
        {
            string str = CacheData.getItem("cutSlipTemplate");
            if (string.IsNullOrEmpty(str))
            {
                return CacheData.PrintModelJSON_MealKitchen;
            }
            CutSlipTemplateDto dto = JsonConvert.DeserializeObject<CutSlipTemplateDto>(str);
            // An empty notice type skips the fixed mapping and goes straight to the cut-type
            // lookup.
            if (!string.IsNullOrEmpty(printNoticeType))
            {
                // A notice type not in typeList returns the default, except "00". "00" and any
                // listed type outside 30 to 34 fall through to the cut-type lookup.
                if (!dto.typeList.Contains(printNoticeType) && (printNoticeType != "00"))
                {
                    return CacheData.PrintModelJSON_MealKitchen;
                }
                if (printNoticeType == "30")
                {
                    return CacheData.PrintModelJSON_MealKitchen07;
                }
                if (printNoticeType == "31")
                {
                    return CacheData.PrintModelJSON_MealKitchen03;
                }
                if (printNoticeType == "32")
                {
                    return CacheData.PrintModelJSON_MealKitchen02;
                }
                if (printNoticeType == "33")
                {
                    return CacheData.PrintModelJSON_MealKitchen08;
                }
                if (printNoticeType == "34")
                {
                    return CacheData.PrintModelJSON_MealKitchen01;
                }
            }
            // Only a cut type listed in the setting is looked up as a local template.
            if (dto.list.Any<string>() && dto.list.Contains(cutType))
            {
                LocalPrintTemplate kit = LocalPrintTemplate.GetKit(cutType);
                if (kit == null)
                {
                    return CacheData.PrintModelJSON_MealKitchen;
                }
                return kit.content;
            }
            return CacheData.PrintModelJSON_MealKitchen;
        }
    }
}
