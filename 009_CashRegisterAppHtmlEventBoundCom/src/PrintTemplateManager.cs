/*
 * Keeps the local store of print templates seeded for every template type code, using the pts
 * folders on disk, model JSON held in CacheData and, for price tags, the cached cloud model list.
 * GetInitialDirectory, GetInitFileName and GetInitName turn type and print-type codes into folder
 * paths and template names. Init drives the seeding: country-specific file import, a one-time
 * price-tag fix, then either the merchant default or the default, plain-folder and price-tag
 * seeding. Every insert is keyed by template name plus type through LocalPrintTemplate.Has, so
 * repeated runs add only names not yet stored. The chosen template per type is kept in the cache
 * key currentTp_ followed by the type code.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    using CefSharp;
    using CashRegisterApp.Common.AppConfig;
    using CashRegisterApp.Common.DataAccess;
    using CashRegisterApp.Common.Entity;
    using CashRegisterApp.Common.LogManager;
    using CashRegisterApp.Common.Tools;
    using CashRegisterApp.Common.TransData;
    using CashRegisterApp.PrintModelService.Components;
    using CashRegisterApp.PrintModelService.Components.PrintData;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    /// <summary>
    /// pts 模板管理 供IPOS使用
    /// UI HTML
    /// </summary>
    public class PrintTemplateManager
    {
        /// <summary>
        /// Type codes the init loops walk. Codes 16 and 17 are absent, so their switch cases are
        /// reached only by direct calls. InitLocalTemplate and InitDefaultTemplate skip "3", which
        /// InitPriceTagTemplate handles, while InitPreviewData uses every code listed.
        /// </summary>
        public static List<string> typeList { get; set; } = new List<string>() {
            "1", "2", "3", "4", "5", "6", "7", "8", "9", "10",
            "11", "12", "13", "14", "15", "18", "19", "20", "21", "22",
            "23", "24", "25", "26", "27", "28", "29", "30", "31", "32",
            "33", "34", "35"
        };

        /// <summary>
        /// Print-type codes for type "10"; InitCutPrintTemplate creates one template per code,
        /// named through GetInitName.
        /// </summary>
        public static List<string> printTypeList { get; set; } = new List<string>()
        {
            "00","01","02","03","04"
        };

        /// <summary>
        /// Shape of each entry in pts\preview.json: one content string that serves every type code
        /// listed in its type array.
        /// </summary>
        class PreviewData
        {
            public List<string> type { get; set; }

            public string content { get; set; }
        }

        /// <summary>
        /// Maps a type code to the absolute folder of its shipped .pt files, optionally under a
        /// country and language subfolder.
        /// </summary>
        public static string GetInitialDirectory(string tempType, string country = "", string langId = "")
        {
            string dir;
            string suffix = "";
            // langId counts only when a country is given; a language with an empty country leaves
            // the suffix empty.
            if (!string.IsNullOrEmpty(country))
            {
                suffix = @"\_" + country;
                if(!string.IsNullOrEmpty(langId))
                {
                    suffix += "_" + langId;
                }
            }

            // Codes 10 and 30 to 34 share the kitchen folder, 16 and 17 reuse the logout folders
            // of 8 and 9, and any unlisted code falls back to the labels folder used by 5.
            switch (tempType)
            {
                case "1":
                    dir = "pts"+ suffix + @"\receipt\defaults\80";
                    break;
                case "2":
                    dir = "pts" + suffix + @"\receipt\defaults\58";
                    break;
                case "3":
                    dir = "pts" + suffix + @"\price\defaults";
                    break;
                case "4":
                    dir = "pts" + suffix + @"\prepackaged\defaults";
                    break;
                case "5":
                    dir = "pts" + suffix + @"\labels\defaults";
                    break;
                case "6":
                    dir = "pts" + suffix + @"\prereceipt\defaults\80";
                    break;
                case "7":
                    dir = "pts" + suffix + @"\prereceipt\defaults\58";
                    break;
                case "8":
                    dir = "pts" + suffix + @"\logout\defaults\80";
                    break;
                case "9":
                    dir = "pts" + suffix + @"\logout\defaults\58";
                    break;
                case "10":
                    dir = "pts" + suffix + @"\kitchen\defaults";
                    break;
                case "11":
                    dir = "pts" + suffix + @"\guest\defaults\80";
                    break;
                case "12":
                    dir = "pts" + suffix + @"\guest\defaults\58";
                    break;
                case "13":
                    dir = "pts" + suffix + @"\meal\defaults\80";
                    break;
                case "14":
                    dir = "pts" + suffix + @"\meal\defaults\58";
                    break;
                case "15":
                    dir = "pts" + suffix + @"\kitchen1\defaults";
                    break;
                case "16":
                    dir = "pts" + suffix + @"\logout\defaults\80";
                    break;
                case "17":
                    dir = "pts" + suffix + @"\logout\defaults\58";
                    break;
                case "18":
                    dir = "pts" + suffix + @"\deposit\defaults\80";
                    break;
                case "19":
                    dir = "pts" + suffix + @"\deposit\defaults\58";
                    break;
                case "20":
                    dir = "pts" + suffix + @"\takeout\defaults\58";
                    break;
                case "21":
                    dir = "pts" + suffix + @"\takeout\defaults\80";
                    break;
                case "22":
                    dir = "pts" + suffix + @"\dishComplate\defaults\58";
                    break;
                case "23":
                    dir = "pts" + suffix + @"\dishComplate\defaults\80";
                    break;
                case "24":
                    dir = "pts" + suffix + @"\DrawInvoice\defaults\58";
                    break;
                case "25":
                    dir = "pts" + suffix + @"\DrawInvoice\defaults\80";
                    break;
                case "26":
                    dir = "pts" + suffix + @"\Reserve\defaults\58";
                    break;
                case "27":
                    dir = "pts" + suffix + @"\Reserve\defaults\80";
                    break;
                case "28":
                    dir = "pts" + suffix + @"\OpenTable\defaults\58";
                    break;
                case "29":
                    dir = "pts" + suffix + @"\OpenTable\defaults\80";
                    break;
                case "30":
                    dir = "pts" + suffix + @"\kitchen\defaults";
                    break;
                case "31":
                    dir = "pts" + suffix + @"\kitchen\defaults";
                    break;
                case "32":
                    dir = "pts" + suffix + @"\kitchen\defaults";
                    break;
                case "33":
                    dir = "pts" + suffix + @"\kitchen\defaults";
                    break;
                case "34":
                    dir = "pts" + suffix + @"\kitchen\defaults";
                    break;
                case "35":
                    dir = "pts" + suffix + @"\goodsExpire\defaults"; //商品效期标签模板
                    break;
                default:
                    dir = "pts" + suffix + @"\labels\defaults";
                    break;
            }
            // Example: type "1", country "C", langId "L" gives BaseDirectory +
            // \pts\_C_L\receipt\defaults\80; with no country it gives BaseDirectory +
            // \pts\receipt\defaults\80.
            return System.AppDomain.CurrentDomain.BaseDirectory + @"\" + dir;
        }

        /// <summary>
        /// Gives the base template name for a type, passed through RenriTecConfig.zh.
        /// InitDefaultTemplate prefixes it to build the default template's name, which is also its
        /// duplicate key.
        /// </summary>
        public static string GetInitFileName(string tempType)
        {
            string fileName = "";
            switch (tempType)
            {
                case "1":
                    fileName = RenriTecConfig.zh("80小票模板");
                    break;
                case "2":
                    fileName = RenriTecConfig.zh("58小票模板");
                    break;
                case "3":
                    fileName = RenriTecConfig.zh("价签模板");
                    break;
                case "4":
                    fileName = RenriTecConfig.zh("预包装模板");
                    break;
                case "5":
                    fileName = RenriTecConfig.zh("标签模板");
                    break;
                case "6":
                    fileName = RenriTecConfig.zh("80预结单模板");
                    break;
                case "7":
                    fileName = RenriTecConfig.zh("58预结单模板");
                    break;
                case "8":
                    fileName = RenriTecConfig.zh("80交班单模板");
                    break;
                case "9":
                    fileName = RenriTecConfig.zh("58交班单模板");
                    break;
                case "10":
                    fileName = RenriTecConfig.zh("后厨单模板");
                    break;
                case "11":
                    fileName = RenriTecConfig.zh("80客单模板");
                    break;
                case "12":
                    fileName = RenriTecConfig.zh("58客单模板");
                    break;
                case "13":
                    fileName = RenriTecConfig.zh("80点菜整单模板");
                    break;
                case "14":
                    fileName = RenriTecConfig.zh("58点菜整单模板");
                    break;
                case "15":
                    fileName = RenriTecConfig.zh("换台单模板");
                    break;
                case "16":
                    fileName = RenriTecConfig.zh("80交班单模板");
                    break;
                case "17":
                    fileName = RenriTecConfig.zh("58交班单模板");
                    break;
                case "18":
                    fileName = RenriTecConfig.zh("80押金单模板");
                    break;
                case "19":
                    fileName = RenriTecConfig.zh("58押金单模板");
                    break;
                case "20":
                    fileName = RenriTecConfig.zh("58外卖单模板");
                    break;
                case "21":
                    fileName = RenriTecConfig.zh("80外卖单模板");
                    break;
                case "22":
                    fileName = RenriTecConfig.zh("58划菜单模板");
                    break;
                case "23":
                    fileName = RenriTecConfig.zh("80划菜单模板");
                    break;
                case "24":
                    fileName = RenriTecConfig.zh("58开票单模板");
                    break;
                case "25":
                    fileName = RenriTecConfig.zh("80开票单模板");
                    break;
                case "26":
                    fileName = RenriTecConfig.zh("58预订单模板");
                    break;
                case "27":
                    fileName = RenriTecConfig.zh("80预订单模板");
                    break;
                case "28":
                    fileName = RenriTecConfig.zh("58开台单模板");
                    break;
                case "29":
                    fileName = RenriTecConfig.zh("80开台单模板");
                    break;
                case "30":
                    fileName = RenriTecConfig.zh("起菜单");
                    break;
                case "31":
                    fileName = RenriTecConfig.zh("转菜单");
                    break;
                case "32":
                    fileName = RenriTecConfig.zh("退菜单");
                    break;
                case "33":
                    fileName = RenriTecConfig.zh("赠菜单");
                    break;
                case "34":
                    fileName = RenriTecConfig.zh("催菜单");
                    break;
                case "35":
                    fileName = RenriTecConfig.zh("效期标签模板");
                    break;
                // Unknown codes share one generic name, so they would collide on the same default
                // template name.
                default:
                    fileName = RenriTecConfig.zh("打印模板");
                    break;
            }


            return fileName;
        }

        /// <summary>
        /// Names the template for a type-10 print-type code; an unknown code gets the same name as
        /// "00".
        /// </summary>
        public static string GetInitName(string printType)
        {
            switch (printType)
            {
                case "00":
                    return RenriTecConfig.zh("一单一切");
                case "01":
                    return RenriTecConfig.zh("一菜一切");
                case "02":
                    return RenriTecConfig.zh("一组一切");
                case "03":
                    return RenriTecConfig.zh("一份一切");
                case "04":
                    return RenriTecConfig.zh("一做法一切");
                default:
                    return RenriTecConfig.zh("一单一切");
            }
        }

        /// <summary>
        /// content must be a JSON array of PrintModel; a parse error is thrown to the caller before
        /// anything is saved.
        /// </summary>
        public static void UseTemplate(string type, string mName, string content)
        {
            var list = JsonConvert.DeserializeObject<List<PrintModel>>(content);
            CacheData.SavePrintModel(type, mName, list, false);
        }
        /// <summary>
        /// Entry point for seeding. The order matters: country files first, the price-tag fix once,
        /// then the merchant default or the full seeding, and the completion flag last.
        /// </summary>
        public static void Init()
        {
            // Country-specific files go in first, so a later import from the plain folders skips
            // any name already taken.
            InitLocalTemplate(true);
            var initPriceTag = CacheData.getItem("initPriceTag");
            var initTempldate = CacheData.getItem("initTempldate");



            // Runs only while neither flag is "1"; after the first complete Init, or once
            // initPriceTag is set, this fix is not repeated.
            if (initPriceTag != "1" && initTempldate != "1")
            {
                LocalPrintTemplate.FixPriceTag();
                LocalPrintTemplate.UsePriceTag();
                CacheData.setItem("initPriceTag", "1");
            }


            // TryApplyMchntDefaultTpl is tried only when the store is empty; if it succeeds, the
            // default, plain-folder and price-tag seeding are skipped for this call.
            if (!LocalPrintTemplate.HasAny() && TicketTplShare.TryApplyMchntDefaultTpl())
            {
                CacheData.setItem("initTempldate", "1");
                return;
            }

            InitDefaultTemplate();//一键恢复默认模板
            InitLocalTemplate(false);//iPos导入_sys默认模板
            InitPriceTagTemplate();
            // Nothing in Init reads initTempldate before seeding, so every call repeats the
            // seeding and relies on the Has checks to avoid re-adding names.
            CacheData.setItem("initTempldate", "1");
        }


        /// <summary>
        /// Ensures type-3 price-tag templates exist: the four built-in models plus cached cloud
        /// models, and any .pt files found in the price folder. It also makes sure priceModelName
        /// is set and points currentTp_3 at the template for that model.
        /// </summary>
        private static void InitPriceTagTemplate()
        {
            var login = LocalPrintTemplate.GetLoginInfo();
            if (login == null)
            {
                return;
            }
            //默认模板
            var sysDefPriceTypes = new List<TemplateDto>()
            {
                new TemplateDto(){templateName=RenriTecConfig.zh("默认模板1（宽95mm*高38mm）"),h_width="95*38",extraContent="priceModel_Sys1"}
                ,new TemplateDto(){templateName=RenriTecConfig.zh("默认模板2（宽70mm*高38mm）"),h_width="70*38",extraContent="priceModel_Sys2"}
                ,new TemplateDto(){templateName=RenriTecConfig.zh("默认模板3（宽95mm*高38mm）"),h_width="95*38",extraContent="priceModel_Sys4"}
                , new TemplateDto(){templateName=RenriTecConfig.zh("医药商品价签（宽50mm*高30mm）"),h_width="50*30",extraContent="priceModel_Sys3"}
            };


            //云端价签模板,提供本地预存使用
            var priceModelList = CacheData.getItem("priceModelList");
            // Starts empty; when priceModelList is cached, it is replaced by the parsed list. Each
            // cloud model joins the candidates with desc as name, name as extraContent, and size
            // such as width 60, height 40 giving "60*40".
            var priceModels = new List<CustomPriceModel>();
            if (!string.IsNullOrEmpty(priceModelList))
            {
                priceModels = JsonConvert.DeserializeObject<List<CustomPriceModel>>(priceModelList);
                foreach (var item in priceModels)
                {
                    sysDefPriceTypes.Add(new TemplateDto()
                    {
                        templateName = item.desc,
                        extraContent = item.name,
                        h_width = item.width + "*" + item.height
                    });
                }
            }

            // Shared by both insert passes; it is cleared after the file pass so the final AddList
            // holds only model entries.
            var addList = new List<LocalPrintTemplate>();
            //防止误删除价签模板，重新添加
            var fileDir = GetInitialDirectory("3");
            // The folder comes from GetInitialDirectory("3") without country, i.e. BaseDirectory +
            // \pts\price\defaults.
            if (Directory.Exists(fileDir))
            {
                // EndsWith here is case-sensitive, so a file ending in ".PT" is not picked up.
                var models = Directory.GetFiles(fileDir)
                       .Where(x => x.EndsWith(".pt"));

                foreach (var pt in models)
                {
                    var name = Path.GetFileNameWithoutExtension(pt);
                    if (!LocalPrintTemplate.Has(name, "3"))
                    {
                        var text = File.ReadAllText(pt);
                        // Each imported file gets a new model key such as "priceModel_User"
                        // followed by the first five characters of a new GUID.
                        var extra = "priceModel_User" + Guid.NewGuid().ToString().Substring(0, 5);
                        addList.Add(new LocalPrintTemplate()
                        {
                            source = "1",
                            templateName = name,
                            templateType = "3",
                            content = text,
                            id = Guid.NewGuid().ToString(),
                            extraContent = extra,
                            shopName = login.shopName,
                            shopId = login.shopId
                        });

                        // Imported files are recorded as 95 by 38 models named after the file plus
                        // a size suffix. On later runs they return from priceModelList and join
                        // the candidates under that desc name.
                        priceModels.Add(new CustomPriceModel()
                        {
                            name = extra,
                            width = 95,
                            height = 38,
                            desc = name + RenriTecConfig.zh("（宽95mm*高38mm）")
                        });
                    }
                }

                // Saves the new templates and rewrites priceModelList as the cached models plus
                // the newly imported ones, only when a file was added.
                if (addList.Count > 0)
                {
                    LocalPrintTemplate.AddList(addList);
                    addList.Clear();

                    var js = JsonConvert.SerializeObject(priceModels);
                    CacheData.setItem("priceModelList", js);
                }
            }

            // priceModelName holds the extraContent key of the selected price model; an empty
            // value selects "priceModel_Sys1".
            var curUse = CacheData.getItem("priceModelName");

            //使用默认模板
            if (string.IsNullOrEmpty(curUse))
            {
                curUse = "priceModel_Sys1";
                CacheData.setItem("priceModelName", "priceModel_Sys1");
            } else
            {
                // If the current type-3 template already matches the chosen model, the method
                // returns early and skips seeding the built-in price tags. Otherwise currentTp_3
                // moves to the template row of the chosen model.
                var currentTp_3 = CacheData.getItem("currentTp_3");
                // If currentTp_3 is empty or names no stored template, no switch happens and
                // seeding continues.
                if (!string.IsNullOrEmpty(currentTp_3))
                {
                    var model = LocalPrintTemplate.Get(currentTp_3);
                    if(model!=null)
                    {
                        if(model.extraContent == curUse)
                        {
                            return;
                        } else
                        {
                            // Seeding below still runs after the switch.
                            LocalPrintTemplate.UsePriceModel(curUse);
                        }
                    }
                }
            }
            // A candidate is inserted only if no type-3 template has its name. Its content comes
            // from the cache key named by its extraContent, or else from
            // CacheData.GetPrintModelJSON_Price.
            foreach (var item in sysDefPriceTypes)
            {
                if (!LocalPrintTemplate.Has(item.templateName, "3"))
                {
                    var js = CacheData.getItem(item.extraContent);
                    if (string.IsNullOrEmpty(js))
                    {
                        js = CacheData.GetPrintModelJSON_Price(item.extraContent);
                    }
                    var id = Guid.NewGuid().ToString();
                    addList.Add(new LocalPrintTemplate()
                    {
                        source = "1",
                        templateName = item.templateName,
                        templateType = "3",
                        content = js,
                        id = id,
                        extraContent = item.extraContent,
                        shopName = login.shopName,
                        shopId = login.shopId
                    });

                    // Only a template created in this pass can become currentTp_3 here; an already
                    // stored template for the chosen model leaves currentTp_3 unchanged.
                    if (curUse == item.extraContent)
                    {
                        CacheData.setItem("currentTp_3", id);
                    }
                }
            }
            if (addList.Count > 0)
            {
                LocalPrintTemplate.AddList(addList);
            }
        }

        /// <summary>
        /// Imports shipped .pt files for every type except "3". With isRenriTec set, this runs only on
        /// MxIpos devices and uses the country-specific folders. Otherwise it reads the plain pts
        /// folders.
        /// </summary>
        public static void  InitLocalTemplate(bool isRenriTec)
        {
            // Every seeding method stops here without login info, because shop id and name come
            // from it.
            var login = LocalPrintTemplate.GetLoginInfo();
            if (login == null)
            {
                return;
            }

            string country = string.Empty;
            // Read in both modes, but used only when a country is set; in plain mode both lookups
            // below resolve to the same folder.
            string langId = RenriTecConfig.getLangId();
            if (isRenriTec)
            {
                if (!RenriTecConfig.IsMxIpos())
                {
                    return;
                }
                else if(RenriTecConfig.IsMxIpos())
                {
                    // The login's country selects the pts\_<country> folders.
                    country = login.country;
                }
            }
            var addList = new List<LocalPrintTemplate>();
            foreach (var type in typeList)
            {
                // Price tags (type "3") are seeded by InitPriceTagTemplate instead.
                if (type != "3")
                {
                    // An error for one type is logged at INFO and the loop goes on; entries
                    // already gathered, including earlier ones for this type, are still saved.
                    try
                    {
                        // The language-specific folder is read before the country-only one.
                        AddLocalTemplate(GetInitialDirectory(type, country, langId), type, addList, login);
                        AddLocalTemplate(GetInitialDirectory(type, country), type, addList, login);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(LogType.INFO, "InitLocalTemplate", ex.Message);
                    }
                }
            }

            // All types are saved in a single AddList call.
            if (addList.Count > 0)
            {
                LocalPrintTemplate.AddList(addList);
            }
        }

        /// <summary>
        /// Appends, without saving, one template per .pt file whose name is not stored yet for the
        /// type; a missing folder adds nothing. No id or extraContent is set here, unlike the
        /// price-tag path.
        /// </summary>
        private static void AddLocalTemplate(string path,string type,List<LocalPrintTemplate> addList, LoginCache loginInfo)
        {
            if (!System.IO.Directory.Exists(path))
            {
                return;
            }
            var models = System.IO.Directory.GetFiles(path)
                   .Where(x => x.EndsWith(".pt"));

            foreach (var pt in models)
            {
                // The file name without extension becomes both the template name and the duplicate
                // key.
                var name = System.IO.Path.GetFileNameWithoutExtension(pt);
                if (!LocalPrintTemplate.Has(name,type))
                {
                    var text = System.IO.File.ReadAllText(pt);
                    addList.Add(new LocalPrintTemplate()
                    {
                        content = text,
                        templateType = type,
                        templateName = name,
                        source = "1",
                        shopId = loginInfo.shopId,
                        shopName = loginInfo.shopName
                    });
                }
            }
        }

        /// <summary>
        /// For each type except "3": seeds the type-10 print-type variants, then adds a default
        /// template whose content comes from CacheData.GetModelJSON, unless its name is already
        /// stored. Then it saves everything and binds the new default ids through
        /// CloudTemplate.BindPrintTemplate.
        /// </summary>
        private static void InitDefaultTemplate()
        {
            // Collects the ids of new default templates for cloud binding.
            List<string> list = new List<string>();
            var addList = new List<LocalPrintTemplate>();
            LoginCache loginInfo = LocalPrintTemplate.GetLoginInfo();
            if (loginInfo == null)
            {
                return;
            }
            foreach (var type in typeList)
            {
                if (type == "3") { continue; }
                try
                {
                    // Runs before the Has check below, so type-10 variants are seeded even when
                    // the default already exists.
                    InitCutPrintTemplate(type, loginInfo);

                    var tpName = GetInitFileName(type);
                    // Example: type "1" yields zh("默认") + zh("80小票模板"), and that full name is what
                    // Has checks.
                    var name = RenriTecConfig.zh("默认") + tpName;
                    if (LocalPrintTemplate.Has(name, type))
                    {
                        continue;
                    }

                    var jsContent = CacheData.GetModelJSON(type);
                    var newId = Guid.NewGuid().ToString();
                    addList.Add(new LocalPrintTemplate()
                    {
                        content = jsContent, source = "1", templateName = name, templateType = type
                        , shopId = loginInfo.shopId, shopName = loginInfo.shopName, id = newId
                    });
                    list.Add(newId);
                    // Only an empty currentTp_ key is filled, so a template the user already chose
                    // is kept.
                    var currentTp = CacheData.getItem("currentTp_" + type);
                    if (string.IsNullOrEmpty(currentTp))
                    {
                        CacheData.setItem("currentTp_" + type, newId);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.INFO, "InitDefaultTemplate", ex.Message);
                }
            }

            if (addList.Count > 0)
            {
                LocalPrintTemplate.AddList(addList);
                if (list.Count > 0)
                {
                    // Only the new default ids are bound; the type-10 variants from
                    // InitCutPrintTemplate are not in the list.
                    CloudTemplate.BindPrintTemplate(list);
                }
            }
        }

        /// <summary>
        /// Acts only for type "10". It adds one template per print-type code, each with the type-10
        /// model JSON and its printType. It saves them right away, apart from the caller's list,
        /// and sets no current template.
        /// </summary>
        private static void InitCutPrintTemplate(string type, LoginCache loginInfo)
        {
            if (type == "10")
            {
                var addList = new List<LocalPrintTemplate>();
                foreach (var printType in printTypeList)
                {
                    var name = GetInitName(printType);
                    if (!LocalPrintTemplate.Has(name, type))
                    {
                        var jsContent = CacheData.GetModelJSON(type);
                        var newId = Guid.NewGuid().ToString();
                        addList.Add(new LocalPrintTemplate()
                        {
                            content = jsContent,
                            source = "1",
                            templateName = name,
                            templateType = type,
                            shopId = loginInfo.shopId,
                            shopName = loginInfo.shopName,
                            id = newId,
                            printType = printType
                        });
                    }
                }
                LocalPrintTemplate.AddList(addList);
            }

        }

        /// <summary>
        /// Fills the cache key preview_ followed by each type code from pts\preview.json. A missing
        /// file throws from File.ReadAllText, and a JSON null leaves list null, so nothing is set.
        /// </summary>
        internal static void InitPreviewData()
        {
            var jsonPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pts","preview.json");
            var js = System.IO.File.ReadAllText(jsonPath);
            var list = JsonConvert.DeserializeObject<List<PreviewData>>(js);
            foreach (var type in typeList)
            {
                // If several entries list the same code, the first one wins; a code with no entry
                // keeps its previous cached preview.
                var data = list?.FirstOrDefault(x => x.type != null && x.type.Contains(type));
                if (data != null)
                {
                    CacheData.setItem("preview_" + type, data.content);
                }
            }
        }
    }
}
