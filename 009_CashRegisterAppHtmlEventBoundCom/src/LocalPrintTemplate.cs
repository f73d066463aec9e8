/*
 * Stores print templates in the local SQLite table t_saas_print_template and links them to
 * templates kept on a cloud service. LocalPrintTemplate is both the row shape and a set of static
 * helpers. Inserts fill in missing ids and timestamps, lookups match an id against either
 * templateId or relateTemplateId, and deletes refuse the template currently chosen for its type.
 * The in-use template for each type is kept in the key-value cache under currentTp_ plus the type,
 * and the price-tag helpers keep priceModelList and priceModelName in that cache in step with the
 * table. CloudTemplate builds signed requests from the cached login and Config, posts them, and
 * turns the service's result code into a template or a message string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.FileWatchEvent;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.PrintModelService.Components;
using CashRegisterApp.PrintModelService.Components.PrintData;
using Newtonsoft.Json;
using IniHelper = CashRegisterApp.Common.Tools.IniHelper;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 本地打印模板表
    /// </summary>
    public class LocalPrintTemplate
    {
        public string id { get; set; }
        public string templateName { get; set; }
        /// <summary>
        /// 打印类型
        /// </summary>
        public string templateType { get; set; }
        /// <summary>
        /// 打印内容
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createTime { get; set; }
        /// <summary>
        /// 模板ID
        /// </summary>
        public string templateId { get; set; }
        /// <summary>
        /// Cloud template id this row is linked to; Get and DeleteTemplate match an id against this
        /// column as well as templateId, so a local row can be reached by either id.
        /// </summary>
        public string relateTemplateId { get; set; } = "";
        /// <summary>
        /// Written from the sync mode passed to UpdateTemplate, or copied from the cloud PtInfo
        /// when ForceUpdate inserts a row.
        /// </summary>
        public string source { get; set; }
        public string shopName { get; set; }
        public string shopId { get; set; }
        /// <summary>
        /// 额外信息 目前 价签模板保存模板名称
        /// </summary>
        public string extraContent { get; set; } = "";
        public string zh { get; set; } = "";
        /// <summary>
        /// GetList filters on this column through its cutType argument, and GetKit selects by it
        /// alone.
        /// </summary>
        public string printType { get; set; } = "";

        /// <summary>
        /// 新增数据
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public static string Add(LocalPrintTemplate template)
        {
            // Defaults are applied in place on the caller's object, so the caller sees them: a
            // template with no id gets a new GUID, and its templateId then equals that GUID.
            if (string.IsNullOrEmpty(template.id)) { template.id = Guid.NewGuid().ToString(); }
            if (string.IsNullOrEmpty(template.templateId)) { template.templateId = template.id; }
            // This zero-padded, year-first text sorts in time order, which GetList's order by
            // createTime desc relies on for rows written this way.
            if (string.IsNullOrEmpty(template.createTime)) { template.createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); }
            string sql = "INSERT INTO  t_saas_print_template (id, templateName, templateType, createTime, content, templateId, relateTemplateId, source, shopName, shopId,extraContent,zh,printType) VALUES (@id,  @templateName,@templateType,@createTime,@content,@templateId,@relateTemplateId,@source,@shopName,@shopId,@extraContent,@zh,@printType)";
            List<SQLiteParameter> p = new List<SQLiteParameter>
            {
                new SQLiteParameter("@id",template.id)
                ,new SQLiteParameter("@templateName",template.templateName)
                ,new SQLiteParameter("@templateType",template.templateType)
                ,new SQLiteParameter("@createTime",template.createTime)
                ,new SQLiteParameter("@content",template.content)
                ,new SQLiteParameter("@templateId",template.templateId)
                ,new SQLiteParameter("@relateTemplateId",template.relateTemplateId)
                ,new SQLiteParameter("@source",template.source)
                ,new SQLiteParameter("@shopName",template.shopName)
                ,new SQLiteParameter("@shopId",template.shopId)
                ,new SQLiteParameter("@extraContent",template.extraContent)
                ,new SQLiteParameter("@zh",template.zh)
                ,new SQLiteParameter("@printType",template.printType)
            };
            // Values travel as parameters here, unlike the helpers below that build SQL text with
            // EscapeSql.
            SqliteAccess.ExecuteNonQuery(sql, p);
            // Returns the row id, not templateId; the two differ only when the caller supplied its
            // own templateId.
            return template.id;
        }

        /// <summary>
        /// 批量新增
        /// </summary>
        /// <param name="templates"></param>
        /// <returns></returns>
        public static bool AddList(List<LocalPrintTemplate> templates)
        {
            List<string> strs = new List<string>();
            List<SQLiteParameter> p = new List<SQLiteParameter>();
            // The row index is appended to every parameter name so all rows can share one
            // parameter list; the third template uses @id2, @templateName2 and so on.
            int i = 0;
            foreach (LocalPrintTemplate template in templates)
            {
                if (string.IsNullOrEmpty(template.id)) { template.id = Guid.NewGuid().ToString(); }
                if (string.IsNullOrEmpty(template.templateId)) { template.templateId = template.id; }
                if (string.IsNullOrEmpty(template.createTime)) { template.createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); }
                // All thirteen placeholders in one statement receive the same index i.
                var str = string.Format("INSERT INTO  t_saas_print_template (id, templateName, templateType, createTime, content, templateId, relateTemplateId, source, shopName, shopId,extraContent,zh,printType) VALUES (@id{0},  @templateName{1},@templateType{2},@createTime{3},@content{4},@templateId{5},@relateTemplateId{6},@source{7},@shopName{8},@shopId{9},@extraContent{10},@zh{11},@printType{12})", i, i, i, i, i, i, i, i, i, i, i, i, i);
                strs.Add(str);

                p.Add(new SQLiteParameter(string.Format("@id{0}", i), template.id));
                p.Add(new SQLiteParameter(string.Format("@templateName{0}", i), template.templateName));
                p.Add(new SQLiteParameter(string.Format("@templateType{0}", i), template.templateType));
                p.Add(new SQLiteParameter(string.Format("@createTime{0}", i), template.createTime));
                p.Add(new SQLiteParameter(string.Format("@content{0}", i), template.content));
                p.Add(new SQLiteParameter(string.Format("@templateId{0}", i), template.templateId));
                p.Add(new SQLiteParameter(string.Format("@relateTemplateId{0}", i), template.relateTemplateId));
                p.Add(new SQLiteParameter(string.Format("@source{0}", i), template.source));
                p.Add(new SQLiteParameter(string.Format("@shopName{0}", i), template.shopName));
                p.Add(new SQLiteParameter(string.Format("@shopId{0}", i), template.shopId));
                p.Add(new SQLiteParameter(string.Format("@extraContent{0}", i), template.extraContent));
                p.Add(new SQLiteParameter(string.Format("@zh{0}", i), template.zh));
                p.Add(new SQLiteParameter(string.Format("@printType{0}", i), template.printType));
                i++;
            }

            // All INSERT statements are joined with semicolons and sent in a single
            // ExecuteNonQuery call together with the combined parameter list.
            SqliteAccess.ExecuteNonQuery(string.Join(";", strs), p);
            // True comes back whenever the call above returns without throwing; the affected-row
            // count is not examined.
            return true;
        }

        /// <summary>
        /// 查询模板
        /// </summary>
        /// <param name="type">模板类型</param>
        /// <param name="cutType">纸张类型</param>
        /// <returns></returns>
        public static string GetList(string type, string cutType)
        {
            List<LocalPrintTemplate> list = new List<LocalPrintTemplate>();
            // Values are embedded as quoted literals after EscapeSql doubles any single quote, and
            // the newest rows come first.
            string sql = "select * from t_saas_print_template where templateType='" + EscapeSql(type) + "' and printType='" + EscapeSql(cutType) + "' order by createTime desc";
            //没有纸张类型时 同时查询纸张类型为空的模板
            if (string.IsNullOrEmpty(cutType))
            {
                // A null or empty cutType becomes printType='' after concatenation, so this branch
                // matches rows whose printType is empty or NULL.
                sql = "select * from t_saas_print_template where templateType='" + EscapeSql(type) + "' and (printType='" + EscapeSql(cutType) + "' or printType is null) order by createTime desc";
            }
            // Only the first table of the result set is read.
            DataTable dt = SqliteAccess.ExecuteDataSet(sql).Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                // No match yields an empty string, not an empty JSON array; GetInUseList instead
                // returns [] when it finds nothing.
                return "";
            }
            foreach (DataRow dr in dt.Rows)
            {
                // Every column except zh is copied, so zh keeps its default empty string in the
                // serialized list.
                LocalPrintTemplate template = new LocalPrintTemplate
                {
                    content = dr["content"].ToString(),
                    createTime = dr["createTime"].ToString(),
                    extraContent = dr["extraContent"].ToString(),
                    id = dr["id"].ToString(),
                    relateTemplateId = dr["relateTemplateId"].ToString(),
                    shopId = dr["shopId"].ToString(),
                    shopName = dr["shopName"].ToString(),
                    source = dr["source"].ToString(),
                    templateId = dr["templateId"].ToString(),
                    templateName = dr["templateName"].ToString(),
                    templateType = dr["templateType"].ToString(),
                    printType = dr["printType"].ToString(),
                };
                list.Add(template);
            }
            // Json.NET default settings are used, so the JSON property names equal this class's
            // member names.
            return JsonConvert.SerializeObject(list);
        }

        /// <summary>
        /// Finds a template by local templateId or by linked cloud relateTemplateId; if several
        /// rows match, the first row SQLite returns is used, and null means none matched.
        /// </summary>
        public static LocalPrintTemplate Get(string id)
        {
            string sql = "select * from t_saas_print_template where templateId='" + EscapeSql(id) + "' or relateTemplateId ='" + EscapeSql(id) + "'";
            DataTable dt = SqliteAccess.ExecuteDataSet(sql).Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return new LocalPrintTemplate
            {
                content = dt.Rows[0]["content"].ToString(),
                createTime = dt.Rows[0]["createTime"].ToString(),
                extraContent = dt.Rows[0]["extraContent"].ToString(),
                id = dt.Rows[0]["id"].ToString(),
                relateTemplateId = dt.Rows[0]["relateTemplateId"].ToString(),
                shopId = dt.Rows[0]["shopId"].ToString(),
                shopName = dt.Rows[0]["shopName"].ToString(),
                source = dt.Rows[0]["source"].ToString(),
                templateId = dt.Rows[0]["templateId"].ToString(),
                templateName = dt.Rows[0]["templateName"].ToString(),
                templateType = dt.Rows[0]["templateType"].ToString(),
                printType = dt.Rows[0]["printType"].ToString(),
                zh = dt.Rows[0]["zh"].ToString()
            };
        }

        /// <summary>
        /// Returns the first row whose printType equals the argument, or null when none does;
        /// templateType plays no part in the match.
        /// </summary>
        public static LocalPrintTemplate GetKit(string type)
        {
            string sql = $"select * from t_saas_print_template where printType = '{EscapeSql(type)}'";
            DataTable dt = SqliteAccess.ExecuteDataSet(sql).Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return new LocalPrintTemplate
            {
                content = dt.Rows[0]["content"].ToString(),
                createTime = dt.Rows[0]["createTime"].ToString(),
                extraContent = dt.Rows[0]["extraContent"].ToString(),
                id = dt.Rows[0]["id"].ToString(),
                relateTemplateId = dt.Rows[0]["relateTemplateId"].ToString(),
                shopId = dt.Rows[0]["shopId"].ToString(),
                shopName = dt.Rows[0]["shopName"].ToString(),
                source = dt.Rows[0]["source"].ToString(),
                templateId = dt.Rows[0]["templateId"].ToString(),
                templateName = dt.Rows[0]["templateName"].ToString(),
                templateType = dt.Rows[0]["templateType"].ToString(),
                printType = dt.Rows[0]["printType"].ToString(),
                zh = dt.Rows[0]["zh"].ToString(),
            };
        }

        /// <summary>
        /// Builds the JSON list of templates in use: each cache row whose key starts with
        /// currentTp_ holds a template id, and Get resolves that id to a row.
        /// </summary>
        public static string GetInUseList()
        {
            List<InUseTemplateDto> dto = new List<InUseTemplateDto>();
            try
            {

                string sql = "select k,v from t_saas_cache where k like 'currentTp_%'";
                DataTable dt = SqliteAccess.ExecuteDataSet(sql).Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    return JsonConvert.SerializeObject(dto);
                }
                foreach (DataRow dr in dt.Rows)
                {
                    string v = dr["v"].ToString();
                    if (string.IsNullOrEmpty(v))
                    {
                        // Cache entries with an empty value are skipped, and ids that Get no
                        // longer resolves are dropped without notice below.
                        continue;
                    }
                    var t = Get(v);
                    if (t != null)
                    {
                        // The DTO's id is the row's templateId, the id that UpdateContent and
                        // DeleteTemplate expect.
                        dto.Add(new InUseTemplateDto
                        {
                            name = t.templateName,
                            type = t.templateType,
                            createTime = t.createTime,
                            source = t.source,
                            content = t.content,
                            id = t.templateId,
                            shopName = t.shopName
                        });
                    }
                }

                // Ordering is by type as text, so a type "10" sorts before "3".
                dto = dto.OrderBy(x => x.type).ToList();
            }
            catch (Exception e)
            {
                // The error is logged and the entries collected so far are still serialized; they
                // stay unsorted if the failure came before the sort.
                Log.Write(LogType.ERROR, "GetInUseList", e.Message + e.StackTrace);
            }

            return JsonConvert.SerializeObject(dto);
        }

        public static bool Has(string templateName, string templateType)
        {
            // True when at least one row has exactly this name and type.
            return Convert.ToInt32(SqliteAccess.ExecuteScalar("select count(1) from t_saas_print_template where templateName = '" + EscapeSql(templateName) + "' And templateType = '" + EscapeSql(templateType) + "'")) > 0;
        }

        public static bool HasAny()
        {
            try
            {
                // Any database error is logged and reported as false, the same answer as an empty
                // table.
                return Convert.ToInt32(SqliteAccess.ExecuteScalar("select count(1) from t_saas_print_template")) > 0;
            }
            catch (Exception e)
            {
                Log.Write(LogType.ERROR, "LocalPrintTemplate.HasAny", e.Message + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 修改模板
        /// </summary>
        /// <returns></returns>
        public static bool UpdateContent(string id, string content)
        {
            List<SQLiteParameter> p = new List<SQLiteParameter>
            {
                 new SQLiteParameter("@content",content)
                ,new SQLiteParameter("@templateId",id)
            };
            // Matches only templateId, unlike Get and DeleteTemplate, which also match
            // relateTemplateId; returns true when at least one row changed.
            return SqliteAccess.ExecuteNonQuery("UPDATE t_saas_print_template SET content  = @content WHERE templateId = @templateId", p) > 0;
        }

        #region 本地方法
        /// <summary>
        /// Returns null unless both the cache_login entry and Config.termKey are present;
        /// Config.initConfig is tried once to load termKey before giving up.
        /// </summary>
        public static LoginCache GetLoginInfo()
        {
            var loginCache = CacheData.getItem("cache_login");
            if (string.IsNullOrEmpty(loginCache))
            {
                return null;
            }
            if (string.IsNullOrEmpty(Config.termKey))
            {
                Config.initConfig();
            }
            if (string.IsNullOrEmpty(Config.termKey))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<LoginCache>(loginCache);
        }

        /// <summary>
        /// Deletes a template together with any row linked to it through relateTemplateId.
        /// </summary>
        internal static void DeleteTemplate(string id)
        {
            var template = Get(id);
            if (template == null)
            {
                return;
            }
            // The template chosen for each type is cached under currentTp_ plus the type, for
            // example currentTp_3; if this template is that choice, the method returns without
            // deleting anything.
            var now = CacheData.getItem("currentTp_" + template.templateType);
            if (template.templateId == now)
            {
                return;
            }
            //价签模板 删除时删除该项
            if (template.templateType == "3")
            {
                List<CustomPriceModel> modeles = new List<CustomPriceModel>();
                string list = CacheData.getItem("priceModelList");
                if (!string.IsNullOrWhiteSpace(list))
                {
                    modeles = JsonConvert.DeserializeObject<List<CustomPriceModel>>(list);
                    // Price models are matched by name against the template's extraContent, where
                    // price-tag rows keep their model name.
                    modeles.RemoveAll(x => x.name == template.extraContent);
                    // The cached list is written back only when it existed and was not blank.
                    CacheData.setItem("priceModelList", JsonConvert.SerializeObject(modeles));
                }
            }

            // The id argument is used rather than template.templateId, so a call made with a cloud
            // id removes the rows linked to it as well as any row whose templateId equals it.
            SqliteAccess.ExecuteNonQuery("DELETE FROM  t_saas_print_template  WHERE templateId = '" + EscapeSql(id) + "' Or relateTemplateId ='" + EscapeSql(id) + "'");
        }

        /// <summary>
        /// Links the local row identified by templateId to a cloud id by storing the sync mode in
        /// source, the cloud id in relateTemplateId, and the new name.
        /// </summary>
        internal static void UpdateTemplate(string coludTemplateId, string templateId, string syncModel, string templateName)
        {
            SqliteAccess.ExecuteNonQuery("UPDATE t_saas_print_template SET source  = '" + EscapeSql(syncModel) + "',relateTemplateId  = '" + EscapeSql(coludTemplateId) + "' ,templateName='" + EscapeSql(templateName) + "' WHERE templateId = '" + EscapeSql(templateId) + "'");
        }

        /// <summary>
        /// Makes sure a cloud template exists locally and returns the local templateId to use for
        /// it.
        /// </summary>
        internal static string ForceUpdate(PtInfo template)
        {
            string r = string.Empty;
            // Get matches the cloud id against both templateId and relateTemplateId, so a row from
            // an earlier import or an earlier link is found.
            var t = Get(template.templateId);
            if (t == null)
            {
                // A new row takes the cloud id as both templateId and relateTemplateId, so later
                // lookups by that id find it either way.
                Add(new LocalPrintTemplate
                {
                    templateId = template.templateId,
                    content = template.content,
                    createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    extraContent = template.extraContent,
                    relateTemplateId = template.templateId,
                    shopId = template.shopId,
                    shopName = template.shopName,
                    source = template.source,
                    templateType = template.templateType,
                    templateName = template.templateName,
                    zh = template.zh,
                    printType = template.printType
                });
                r = template.templateId;
            }
            else
            {
                // For an existing row only source, relateTemplateId and templateName are
                // rewritten, and the stored content is left as it is.
                UpdateTemplate(template.templateId, t.templateId, template.source, template.templateName);
                // Returns the existing local templateId, which can differ from the cloud id when
                // the row was linked rather than imported.
                r = t.templateId;
            }
            return r;
        }

        /// <summary>
        /// Records a print change notice by writing a serialized FileWatchInfo to the data key of
        /// the info section in changefile.dat, in the application base directory.
        /// </summary>
        public static void TemplateFileChange()
        {
            IniHelper iniFile = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + @"\changefile.dat");
            FileWatchInfo info = new FileWatchInfo();
            info.Type = FileWatchNoticeType.Print;
            iniFile.WriteIniFile("info", "data", JsonConvert.SerializeObject(info));
        }

        /// <summary>
        /// Makes the first row whose extraContent equals the given model name the in-use price-tag
        /// template (cache key currentTp_3); with no match the cache is left unchanged.
        /// </summary>
        internal static void UsePriceModel(string extraContent)
        {
            var sql = "select templateId from t_saas_print_template where extraContent = '" + EscapeSql(extraContent) + "' ";
            var templateId = SqliteAccess.ExecuteScalar(sql);
            if (templateId != null)
            {
                string id = templateId.ToString();
                CacheData.setItem("currentTp_3", id);
            }

        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal, e.g. it's
        /// becomes it''s; null stays null, and string concatenation turns that into the empty
        /// literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        #endregion

        /// <summary>
        /// Swaps the extraContent markers priceModel_Sys3 and priceModel_Sys4 between their two
        /// rows.
        /// </summary>
        internal static void FixPriceTag()
        {
            try
            {
                // Both template ids are read before either UPDATE runs; reading after the first
                // UPDATE would find the row that was just relabelled.
                string sys4 = SqliteAccess.ExecuteScalar("select templateId from t_saas_print_template where extraContent = 'priceModel_Sys4' ")?.ToString();
                string sys3 = SqliteAccess.ExecuteScalar("select templateId from t_saas_print_template where extraContent = 'priceModel_Sys3' ")?.ToString();
                // Both statements are passed together as a list in one ExecuteNonQuery call.
                SqliteAccess.ExecuteNonQuery(new List<string> {
                "UPDATE t_saas_print_template SET extraContent  = 'priceModel_Sys3'  WHERE templateId = '" + EscapeSql(sys4) + "'" ,
                "UPDATE t_saas_print_template SET extraContent  = 'priceModel_Sys4'  WHERE templateId = '" + EscapeSql(sys3) + "'"
                });
            }
            catch
            {
                // Any failure is swallowed after a SYSTEM log entry is written, so callers see no
                // error.
                CashRegisterApp.Common.LogManager.Log.Write(LogType.SYSTEM, "初始化价签模板", "初始化价签模板");
            }
        }

        /// <summary>
        /// Fills the cached priceModelName once, from the in-use price-tag template or from a
        /// default.
        /// </summary>
        internal static void UsePriceTag()
        {
            string now = CacheData.getItem("priceModelName");
            if (!string.IsNullOrEmpty(now))
            {
                //不为空 则说明已经给本地打印机设置过价签模板
                return;
            }
            // When a price-tag template is in use, its extraContent becomes the model name; if
            // that row is gone nothing is written, so a later call tries again.
            string nowTemplateId = CacheData.getItem("currentTp_3");
            if (!string.IsNullOrEmpty(nowTemplateId))
            {
                var modelName = SqliteAccess.ExecuteScalar("select extraContent from t_saas_print_template where templateId = '" + EscapeSql(nowTemplateId) + "'");
                if (modelName != null)
                {
                    CacheData.setItem("priceModelName", modelName.ToString());
                }
            }
            else
            {
                // With no price-tag template in use, the model name falls back to priceModel_Sys1.
                CacheData.setItem("priceModelName", "priceModel_Sys1");
            }
        }
    }
    /// <summary>
    /// 备份模板
    /// </summary>
    public class CloudTemplate
    {

        /// <summary>
        /// Fetches one cloud template by id; on a login, network or service failure it returns null
        /// with msg set, and on success it returns the first data item with msg empty.
        /// </summary>
        public static PtInfo GetPrintTemplate(string templateId, out string msg)
        {
            msg = "";
            // GetBasePar reports a missing login or termKey through msg, and a non-empty msg ends
            // the call before any request is sent.
            UploadPrintTemplateReq uploadPrintTemplateReq = GetBasePar(out msg);
            if (!string.IsNullOrEmpty(msg))
            {
                return null;
            }

            uploadPrintTemplateReq.templateId = templateId;
            uploadPrintTemplateReq.queryType = "1";
            // Null request properties are left out of the JSON body, and 8000 is passed through to
            // Request.Post unchanged.
            var str = new Request().Post(Config.url + "getPrintTemplateList.action", JsonConvert.SerializeObject(uploadPrintTemplateReq, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            }), 8000, "");
            CashRegisterApp.Common.LogManager.Log.Write(LogType.NORMAL, "getPrintTemplateList", str);
            // A network failure is recognised by this exception text appearing in the returned
            // string, not by a thrown exception.
            if (str.IndexOf("System.Net.WebException:") != -1)
            {
                msg = "网络错误，请稍后再试".zh();
                return null;
            }
            UploadPrintTemplateRsp templateRsp = JsonConvert.DeserializeObject<UploadPrintTemplateRsp>(str);
            // msg takes the service's message first, so on a non-success code that text goes back
            // to the caller.
            msg = templateRsp.resultMsg;
            // Only the result code 000000 counts as success.
            if (!templateRsp.resultCode.Equals("000000"))
            {
                return null;
            }
            msg = "";
            // An empty data list yields null with an empty msg.
            return templateRsp.data.FirstOrDefault();
        }

        /// <summary>
        /// Asks the service to bind the given template ids; every path returns a message string,
        /// including the success text, so callers tell outcomes apart by its content.
        /// </summary>
        public static string BindPrintTemplate(List<string> templateIdList)
        {
            string msg = string.Empty;
            UploadPrintTemplateReq uploadPrintTemplateReq = GetBasePar(out msg);
            if (!string.IsNullOrEmpty(msg))
            {
                return msg;
            }
            uploadPrintTemplateReq.templateIdList = templateIdList;
            var str = new Request().Post(Config.url + "bindPrintTemplate.action", JsonConvert.SerializeObject(uploadPrintTemplateReq, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            }), 8000, "");
            if (str.IndexOf("System.Net.WebException:") != -1)
            {
                return "网络错误，请稍后再试".zh();
            }
            UploadPrintTemplateRsp templateRsp = JsonConvert.DeserializeObject<UploadPrintTemplateRsp>(str);
            if (!templateRsp.resultCode.Equals("000000"))
            {
                return templateRsp.resultMsg;
            }
            return "启用成功".zh();
        }

        #region 本地方法

        /// <summary>
        /// Builds and signs the identity part shared by both cloud requests, from the cached login
        /// and Config; returns null with msg set when no login is cached or termKey cannot be
        /// loaded.
        /// </summary>
        private static UploadPrintTemplateReq GetBasePar(out string msg)
        {
            msg = "";
            string cacheLogin = CacheData.getItem("cache_login");
            if (string.IsNullOrEmpty(cacheLogin))
            {
                msg = "启用模板失败，请重新登录收银机".zh();
                return null;
            }
            if (string.IsNullOrEmpty(Config.termKey))
            {
                Config.initConfig();
            }
            if (string.IsNullOrEmpty(Config.termKey))
            {
                msg = "启用模板失败，请重新登录收银机".zh();
                return null;
            }
            LoginCache loginCache = JsonConvert.DeserializeObject<LoginCache>(cacheLogin);
            UploadPrintTemplateReq uploadPrintTemplateReq = new UploadPrintTemplateReq
            {
                appSn = Config.appSn,
                cashierId = loginCache.cashierId,
                channelType = Config.channelType,
                mchntCd = loginCache.mchntCd,
                shopId = loginCache.shopId,
                shopName = loginCache.shopName,
                version = Config.version
            };
            // The signed text joins five fields in a fixed order, e.g.
            // appSn=A&cashierId=B&channelType=C&mchntCd=D&shopId=E; shopName and version are sent
            // but not signed, and changing the order or the fields changes the signature.
            string str = "appSn=" + Config.appSn + "&cashierId=" + loginCache.cashierId + "&channelType=" + Config.channelType + "&mchntCd=" + loginCache.mchntCd + "&shopId=" + loginCache.shopId;
            // MacHelper.Mac derives the sign from this text using the terminal key.
            uploadPrintTemplateReq.sign = MacHelper.Mac(Config.termKey, str);
            return uploadPrintTemplateReq;
        }



        #endregion

    }
}
