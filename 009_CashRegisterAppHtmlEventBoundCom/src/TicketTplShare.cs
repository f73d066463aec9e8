/*
 * Shares receipt print templates through the cloud and runs a timed settlement job. For saving,
 * TicketTplShare writes the chosen local templates as a JSON array into ticketTpl.json, zips it,
 * uploads the zip, optionally deletes an older cloud record, and then registers the template under
 * the returned cloud address. Downloading fetches a zip into one fixed working folder and extracts
 * ticketTpl.json there, so ApplyTicketTpl and TryApplyMchntDefaultTpl only work after a download
 * has left that file in place. The public template methods return JSON text with resultCode
 * "000000" on success, or "999999" from Fail. OctopusTimerSettleService keeps a duration in
 * minutes in a common cache and drives a repeating System.Threading.Timer that calls the
 * settlement driver, restarting the countdown whenever the setting is saved or a payment succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.PrintModelService.Components;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 云端模板分享（保存 / 下载 / 套用）
    /// 交互的 JSON 明细文件名固定为 ticketTpl.json，
    /// 上云时先打成 zip，通过 uploadTicketTplZip.action 上传并返回云端地址。
    /// 套用时必须从压缩包解压出 ticketTpl.json 才能写入本地。
    /// </summary>
    public class TicketTplShare
    {
        /// <summary>
        /// The limit is 2 * 1024 * 1024 = 2,097,152 bytes and is checked against the finished zip,
        /// not the JSON inside it.
        /// </summary>
        const long MaxZipSize = 2 * 1024 * 1024;

        /// <summary>
        /// 保存模板到云端
        /// 入参：{templateIds:[template表主键], tplName, industryType, shopId, coverRowId, setAsDefault, saveMode(agent|mchnt), account, secCode}
        /// industryType 映射云端行业：1-零售→01,2-餐饮→02,4-物业酒店→03,5-教育→04,9-O2O→05,10-会所健身→06,11/6-超市餐饮→07,其他→01
        /// </summary>
        public static string SaveTicketTplToCloud(string paramStr)
        {
            // The millisecond timestamp gives each call its own folder; the zip path is that
            // folder path plus ".zip", so the archive sits beside the folder and holds only
            // ticketTpl.json.
            string tempDir = System.IO.Path.GetTempPath();
            string name = "ticketTpl_";
            var zipTempPath = System.IO.Path.Combine(tempDir, name + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            string jsonFilePath = zipTempPath + ".zip";
            try
            {
                // A null input or a null or empty id list fails before anything touches the disk.
                SaveTicketTplInput input = JsonConvert.DeserializeObject<SaveTicketTplInput>(paramStr);
                if (input == null || input.templateIds == null || !input.templateIds.Any())
                    return Fail(RenriTecConfig.zh("请选择要保存的模板"));
                if (string.IsNullOrWhiteSpace(input.tplName))
                    return Fail(RenriTecConfig.zh("模板名称不能为空"));
                // Trimming comes before the length check, so surrounding spaces do not count
                // toward the 30-character limit.
                input.tplName = input.tplName.Trim();
                if (input.tplName.Length > 30)
                    return Fail(RenriTecConfig.zh("模板名称不能超过30个字符"));

                // The login cache supplies the merchant, shop and cashier ids that every cloud
                // request and its signature need.
                LoginCache login = LocalPrintTemplate.GetLoginInfo();
                if (login == null)
                    return Fail(RenriTecConfig.zh("登录信息已失效，请重新登录收银机"));

                // 只收集前端传入模板的明细（不整表导出）
                var exportList = new List<LocalPrintTemplate>();
                // templateIds 是 template 表主键（id）
                foreach (string keyId in input.templateIds.Distinct())
                {
                    LocalPrintTemplate tpl = LocalPrintTemplate.Get(keyId);
                    if (tpl != null) exportList.Add(tpl);
                }
                if (!exportList.Any())
                    return Fail(RenriTecConfig.zh("未查询到所选模板的详细信息"));

                // 写入临时目录 → ticketTpl.json → 打包为 zip
                Directory.CreateDirectory(zipTempPath);
                string jsonPath = Path.Combine(zipTempPath, "ticketTpl.json");
                // The templates are written as a JSON array of template objects, which is the
                // shape the download and apply methods read back.
                File.WriteAllText(jsonPath, JsonConvert.SerializeObject(exportList), Encoding.UTF8);
                ZipFile.CreateFromDirectory(zipTempPath, jsonFilePath);
                // The size is checked after zipping; an oversized archive returns a failure, and
                // the finally block still removes both temp items.
                if (new FileInfo(jsonFilePath).Length > MaxZipSize)
                    return Fail(RenriTecConfig.zh("模板压缩包不能超过2MB"));

                string tplUrl;
                // The steps run in a set order: upload, then delete the record being replaced,
                // then save. This means an old record is only removed once a new cloud address
                // exists.
                string err = UploadZip(login, jsonFilePath, out tplUrl);
                if (!string.IsNullOrEmpty(err)) return Fail(err);

                if (!string.IsNullOrEmpty(input.coverRowId))
                {
                    err = DelCloudTpl(login, input, input.coverRowId);
                    if (!string.IsNullOrEmpty(err)) return Fail(err);
                }

                // SaveCloudTpl already returns the final JSON text, including the new rowId.
                return SaveCloudTpl(login, input, tplUrl);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "SaveTicketTplToCloud", ex.Message + ex.StackTrace);
                // Any exception, including a paramStr that does not parse, becomes a failure JSON
                // carrying the exception message.
                return Fail(RenriTecConfig.zh("保存云端模板异常：") + ex.Message);
            }
            finally
            {
                try
                {
                    // Cleanup runs on every return path, including early failures; its own errors
                    // are swallowed so they cannot replace the result.
                    if (Directory.Exists(zipTempPath)) Directory.Delete(zipTempPath, true);
                    if (File.Exists(jsonFilePath)) File.Delete(jsonFilePath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns an empty string on success and an error text otherwise; tplUrl is set only when
        /// the response carries a non-empty data field.
        /// </summary>
        static string UploadZip(LoginCache login, string zipPath, out string tplUrl)
        {
            tplUrl = "";
            var req = new Dictionary<string, object>
            {
                { "mchntCd", login.mchntCd },{ "shopId", login.shopId }, { "cashierId", login.cashierId },
                { "appSn", Config.appSn }, { "channelType", Config.channelType },
                { "sign", MacHelper.Mac(Config.termKey, BuildSignParams(login)) }
            };
            string res = new Request().UploadRequest(req, Config.url + "uploadTicketTplZip.action", zipPath);
            string data;
            // CheckRsp handles an empty response, network errors, unparseable JSON and non-success
            // codes in one place.
            string err = CheckRsp(res, RenriTecConfig.zh("上传模板压缩包失败"), out data);
            if (!string.IsNullOrEmpty(err)) return err;
            tplUrl = data;
            if (string.IsNullOrEmpty(tplUrl))
                return RenriTecConfig.zh("上传模板压缩包失败：未获取到云端地址");
            return "";
        }

        static string DelCloudTpl(LoginCache login, SaveTicketTplInput input, string rowId)
        {
            // Only the exact value "agent" selects provider mode; anything else, null included,
            // uses the merchant endpoint.
            bool isAgent = input.saveMode == "agent";
            JObject req = BuildBaseReq(login);
            req["rowId"] = rowId;
            if (isAgent) { req["account"] = input.account; req["secCode"] = input.secCode; }
            string url = isAgent ? "delProviderTicketTpl.action" : "delMchntTicketTpl.action";
            string res = new Request().Post(Config.url + url, req.ToString(Formatting.None), 15000, "");
            Log.Write(LogType.Message, url, res);
            string data;
            return CheckRsp(res, RenriTecConfig.zh("删除旧云端模板失败"), out data);
        }

        static string SaveCloudTpl(LoginCache login, SaveTicketTplInput input, string tplUrl)
        {
            // In agent mode the account credentials are sent and setAsDefault is ignored; only
            // merchant mode can set markDefault.
            bool isAgent = input.saveMode == "agent";
            JObject req = BuildBaseReq(login);
            req["tplName"] = input.tplName;
            req["industryType"] = MapIndustryType(input.industryType);
            req["tplUrl"] = tplUrl;
            if (isAgent)
            {
                req["account"] = input.account;
                req["secCode"] = input.secCode;
            }
            else if (input.setAsDefault)
            {
                req["markDefault"] = "1";
            }
            string url = isAgent ? "saveProviderTicketTpl.action" : "saveMchntTicketTpl.action";
            string res = new Request().Post(Config.url + url, req.ToString(Formatting.None), 15000, "");
            Log.Write(LogType.Message, url, res);
            string data;
            string err = CheckRsp(res, RenriTecConfig.zh("保存云端模板失败"), out data);
            if (!string.IsNullOrEmpty(err)) return Fail(err);
            // rowId is the response's data field as text, or empty if the response had no data
            // field.
            return JsonConvert.SerializeObject(new { resultCode = "000000", resultMsg = RenriTecConfig.zh("成功"), rowId = data });
        }

        static JObject BuildBaseReq(LoginCache login)
        {
            // The signature covers only the five identity fields; business fields such as rowId or
            // tplName are added after this method and are not signed.
            return new JObject
            {
                ["mchntCd"] = login.mchntCd, ["shopId"] = login.shopId, ["cashierId"] = login.cashierId,
                ["appSn"] = Config.appSn, ["channelType"] = Config.channelType,
                ["appType"] = "Casher", ["systemType"] = "WINDOWS",
                ["sign"] = MacHelper.Mac(Config.termKey, BuildSignParams(login))
            };
        }

        static string BuildSignParams(LoginCache login)
        {
            // The fields are joined in a fixed alphabetical order, for example
            // "appSn=A&cashierId=C&channelType=T&mchntCd=M&shopId=S". Reordering them changes the
            // MAC.
            return "appSn=" + Config.appSn + "&cashierId=" + login.cashierId
                 + "&channelType=" + Config.channelType + "&mchntCd=" + login.mchntCd + "&shopId=" + login.shopId;
        }

        static string CheckRsp(string res, string defaultMsg, out string data)
        {
            // Returns "" on success, with data set to the response's data field; otherwise it
            // returns a message and data stays empty.
            data = "";
            if (string.IsNullOrEmpty(res))
                return defaultMsg + RenriTecConfig.zh("：无响应");
            // A response text that contains these exception type names is reported as a generic
            // network error instead of the default message.
            if (res.IndexOf("System.Net.WebException:") != -1
                || res.IndexOf("System.Net.Sockets.SocketException:") != -1)
                return RenriTecConfig.zh("网络错误，请稍后再试");
            JObject obj;
            try { obj = JsonConvert.DeserializeObject<JObject>(res); } catch { return defaultMsg; }
            if (obj == null) return defaultMsg;
            // A non-success code returns the server's resultMsg, or the default message if the
            // server sent none.
            if (!"000000".Equals(obj.Value<string>("resultCode")))
                return obj.Value<string>("resultMsg") ?? defaultMsg;
            // A string value yields its raw text, while an object yields its JSON text, which
            // TryApplyMchntDefaultTpl parses again.
            data = obj["data"] == null ? "" : obj["data"].ToString();
            return "";
        }

        // 行业类型 → 云端 industryType
        // 1-零售(无服务费) 2-餐饮(有服务费) 4-物业酒店 5-教育 9-O2O 10-会所健身 11-超市餐饮 6-超市餐饮
        static string MapIndustryType(string busiModel)
        {
            // Example: "11" and "6" both map to "07", while null or an unlisted code such as "3"
            // falls back to "01", the same as retail.
            switch (busiModel)
            {
                case "1": return "01";
                case "2": return "02";
                case "4": return "03";
                case "5": return "04";
                case "9": return "05";
                case "10": return "06";
                case "11":
                case "6": return "07";
                default: return "01";
            }
        }

        static string Fail(string msg)
        {
            // All failures share this shape, so callers test only resultCode.
            return JsonConvert.SerializeObject(new { resultCode = "999999", resultMsg = msg });
        }

        // ===== 下载 / 预览 / 套用 =====
        // 固定解压到 App 目录下的 temp\ticketTpl
        static string WorkDir
        {
            // The path is resolved under the application base directory on every access and is
            // shared by the download and apply methods, so a new download replaces the files of
            // the previous one.
            get { return System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "temp", "ticketTpl"); }
        }
        /// <summary>
        /// The name must match the entry SaveTicketTplToCloud puts at the root of the zip.
        /// </summary>
        static string WorkJsonPath { get { return System.IO.Path.Combine(WorkDir, "ticketTpl.json"); } }

        /// <summary>
        /// 下载云端模板 zip（内含名为 ticketTpl.json 的明细）到本地，
        /// 并解压出 json 供预览 / 套用使用。
        /// 入参：url（云端模板下载地址）
        /// 返回：{resultCode,resultMsg,list:[template json]}
        /// </summary>
        public static string DownloadTicketTpl(string url)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                    return Fail(RenriTecConfig.zh("模板云端地址不能为空"));

                // 固定目录；先删除再重建确保干净
                if (Directory.Exists(WorkDir)) Directory.Delete(WorkDir, true);
                // Recreating the folder removes leftovers from earlier downloads; in .NET
                // Framework ExtractToDirectory also throws if an extracted file already exists.
                Directory.CreateDirectory(WorkDir);
                var zipPath = Path.Combine(WorkDir, "ticketTpl.zip");

                // This setting is process-wide and limits later connections in the whole
                // application to TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                using (var wc = new WebClient())
                {
                    // The download blocks until it finishes; network or HTTP errors throw and end
                    // in the catch below.
                    wc.DownloadFile(url, zipPath);
                }

                // 解压 → WorkDir\ticketTpl.json
                ZipFile.ExtractToDirectory(zipPath, WorkDir);
                // Only the extracted content stays in the working folder for the later apply step.
                File.Delete(zipPath);

                // This case means the archive had no ticketTpl.json at its root.
                if (!File.Exists(WorkJsonPath))
                    return Fail(RenriTecConfig.zh("模板压缩包中未找到模板详情文件"));

                // The file must parse as a JSON array; an empty array is reported as having no
                // template data.
                var arr = JsonConvert.DeserializeObject<JArray>(File.ReadAllText(WorkJsonPath, Encoding.UTF8));
                if (arr == null || !arr.Any())
                    return Fail(RenriTecConfig.zh("模板压缩包中无模板数据"));

                // The array is returned as it is, so the page sees every stored field, including
                // templateId and id for the later selection.
                return JsonConvert.SerializeObject(new { resultCode = "000000", resultMsg = RenriTecConfig.zh("成功"), list = arr });
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "DownloadTicketTpl", ex.Message + ex.StackTrace);
                return Fail(RenriTecConfig.zh("下载云端模板失败：") + ex.Message);
            }
        }

        /// <summary>
        /// 登录后静默套用商户端默认云端模板（商户绑定登录场景）。
        /// 调用云端接口 getMchntDefaultTicketTpl.action 获取商户默认模板。
        /// 只有当服务端明确返回非空 url 时才下载套用，否则静默降级（返回 false，不影响登录流程）。
        /// </summary>
        public static bool TryApplyMchntDefaultTpl()
        {
            try
            {
                LoginCache login = LocalPrintTemplate.GetLoginInfo();
                // Without a login the method returns quietly, so login never fails because of this
                // step.
                if (login == null) return false;

                JObject req = BuildBaseReq(login);
                string url = "getMchntDefaultTicketTpl.action";
                string res = new Request().Post(Config.url + url, req.ToString(Formatting.None), 15000, "");
                Log.Write(LogType.Message, url, res);
                string data;
                // The response is already logged above, so error texts from CheckRsp are dropped
                // here.
                if (!string.IsNullOrEmpty(CheckRsp(res, RenriTecConfig.zh("拉取商户默认模板失败"), out data))) return false;
                if (string.IsNullOrWhiteSpace(data)) return false; // 无默认模板，走手动分享流程

                // data is expected to be JSON object text carrying url, tplName and rowId.
                JObject info; try { info = JsonConvert.DeserializeObject<JObject>(data); } catch { info = null; }
                if (info == null) return false;
                string cloudUrl = info.Value<string>("url");
                string tplName = info.Value<string>("tplName");
                if (string.IsNullOrWhiteSpace(cloudUrl)) return false;

                // 下载（落到固定工作目录）→ 直接读取解压出来的 json
                string down = DownloadTicketTpl(cloudUrl);
                JObject dobj; try { dobj = JsonConvert.DeserializeObject<JObject>(down); } catch { dobj = null; }
                if (dobj == null || !"000000".Equals(dobj.Value<string>("resultCode"))) return false;
                if (!File.Exists(WorkJsonPath)) return false;

                var list = JsonConvert.DeserializeObject<List<LocalPrintTemplate>>(File.ReadAllText(WorkJsonPath, Encoding.UTF8));
                if (list == null || !list.Any()) return false;

                // Each record contributes templateId, or id when templateId is empty; for example
                // {templateId:"", id:"7"} yields "7". Since ApplyTicketTpl matches either field,
                // every record in the file is selected.
                var idList = list.Select(x => string.IsNullOrEmpty(x.templateId) ? x.id : x.templateId)
                                 .Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
                if (!idList.Any()) return false;

                // The server's tplName becomes the shopName of the imported records.
                string applyRes = ApplyTicketTpl(JsonConvert.SerializeObject(idList), tplName);
                JObject aobj; try { aobj = JsonConvert.DeserializeObject<JObject>(applyRes); } catch { aobj = null; }
                if (aobj == null || !"000000".Equals(aobj.Value<string>("resultCode")))
                {
                    Log.Write(LogType.Message, "TryApplyMchntDefaultTpl", applyRes);
                    return false;
                }
                Log.Write(LogType.Debug, "TryApplyMchntDefaultTpl", "商户默认模板套用成功：" + tplName + "，rowId=" + info.Value<string>("rowId"));
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "TryApplyMchntDefaultTpl", ex.Message + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 套用云端模板到当前门店（添加为 source=1 的本地模板并设为当前使用）
        /// 入参：ids（要保存的模板 id 数组，来自 DownloadTicketTpl 返回的模板列表）、tplName（保存名称）
        /// 返回：{resultCode,resultMsg,count} 成功写入本地的模板个数
        /// </summary>
        public static string ApplyTicketTpl(string idsJson, string tplName)
        {
            try
            {
                // idsJson must be a JSON array of strings; null or empty fails before the working
                // file is read.
                var ids = JsonConvert.DeserializeObject<List<string>>(idsJson);
                if (ids == null || !ids.Any())
                    return Fail(RenriTecConfig.zh("请选择要导入的模板"));
                if (!File.Exists(WorkJsonPath))
                    return Fail(RenriTecConfig.zh("云端模板数据已失效，请重新下载"));

                // 从压缩包解压出来的 ticketTpl.json 还原出 download 阶段保存的模板明细
                var allList = JsonConvert.DeserializeObject<List<LocalPrintTemplate>>(File.ReadAllText(WorkJsonPath, Encoding.UTF8));
                if (allList == null || !allList.Any())
                    return Fail(RenriTecConfig.zh("云端模板数据已失效，请重新下载"));
                // A record is chosen when either its templateId or its id appears in the list.
                var chosen = allList.Where(x => ids.Contains(x.templateId) || ids.Contains(x.id)).ToList();
                if (!chosen.Any())
                    return Fail(RenriTecConfig.zh("未找到所选模板"));

                int count = 0;
                foreach (var tpl in chosen)
                {
                    // A new local record is created rather than updating the source; source "1"
                    // marks it as imported, and the returned value is its new local key.
                    string id = LocalPrintTemplate.Add(new LocalPrintTemplate
                    {
                        templateName = tpl.templateName,
                        templateType = tpl.templateType,
                        content = tpl.content,
                        extraContent = tpl.extraContent,
                        zh = tpl.zh,
                        printType = tpl.printType,
                        source = "1",
                        shopName = tplName
                    });
                    // The cache holds one current template per template type, so if two chosen
                    // records share a type, the last one wins.
                    CacheData.setItem("currentTp_" + tpl.templateType, id);
                    PrintTemplateManager.UseTemplate(tpl.templateType, tpl.extraContent, tpl.content);
                    count++;
                }
                // The change notice is sent once after all records are added.
                LocalPrintTemplate.TemplateFileChange();
                // count is the number of records added; if an exception occurs midway, the records
                // added before it remain and a failure is returned.
                return JsonConvert.SerializeObject(new { resultCode = "000000", resultMsg = RenriTecConfig.zh("成功"), count = count });
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "ApplyTicketTpl", ex.Message + ex.StackTrace);
                return Fail(RenriTecConfig.zh("导入云端模板失败：") + ex.Message);
            }
        }
    }

    /// <summary>
    /// 八达通定时结算服务
    /// 功能：按设置的时长定时执行结算，支付成功后重新计算时间
    /// </summary>
    public class OctopusTimerSettleService
    {
        /// <summary>
        /// _timer is replaced only inside _lock, and _duration is in minutes, where 0 or less means
        /// no timer.
        /// </summary>
        private static System.Threading.Timer _timer = null;
        private static readonly object _lock = new object();
        private static int _duration = 0;
        private static bool _isRunning = false;
        private const string CACHE_KEY = "timerSettleSetting";

        /// <summary>
        /// 服务初始化，从缓存加载设置
        /// </summary>
        public static void Initialize()
        {
            try
            {
                // The timer starts only when the cached duration is positive.
                LoadSetting();
                if (_duration > 0)
                {
                    StartTimer();
                }
                Log.Write(LogType.MuchInfo, "八达通定时结算", $"服务初始化完成，时长：{_duration}分钟");
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "八达通定时结算", $"初始化异常：{ex.Message}");
            }
        }

        /// <summary>
        /// 从缓存加载设置
        /// </summary>
        private static void LoadSetting()
        {
            try
            {
                // An empty cache or an unparseable value leaves _duration as it was.
                string cache = CommCacheData.getItem(CACHE_KEY);
                if (!string.IsNullOrEmpty(cache))
                {
                    var setting = JsonConvert.DeserializeObject<TimerSettleSetting>(cache);
                    if (setting != null)
                    {
                        _duration = setting.duration;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "八达通定时结算", $"加载设置异常：{ex.Message}");
            }
        }

        /// <summary>
        /// 保存设置到缓存
        /// </summary>
        public static void SaveSetting(int duration)
        {
            try
            {
                // The cache is written before the timer restarts, so saving the same duration
                // again simply restarts the countdown.
                _duration = duration;
                var setting = new TimerSettleSetting
                {
                    duration = _duration
                };
                string json = JsonConvert.SerializeObject(setting);
                CommCacheData.setItem(CACHE_KEY, json);

                Log.Write(LogType.MuchInfo, "八达通定时结算", $"保存设置，时长：{duration}分钟");

                // 重启定时器
                if (_duration > 0)
                {
                    // StartTimer disposes any existing timer first, so each save begins a full new
                    // interval.
                    StartTimer();
                }
                else
                {
                    StopTimer();
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "八达通定时结算", $"保存设置异常：{ex.Message}");
            }
        }

        /// <summary>
        /// 获取当前设置
        /// </summary>
        public static TimerSettleSetting GetSetting()
        {
            // The value is reloaded from the cache, and a fresh object is returned, so callers
            // cannot change the stored setting.
            LoadSetting();
            return new TimerSettleSetting
            {
                duration = _duration
            };
        }

        /// <summary>
        /// 八达通支付成功时调用，重置定时器
        /// </summary>
        public static void NotifyPaySuccess()
        {
            try
            {
                // Saving the same duration again restarts the countdown, so the next settlement
                // happens one full interval after the payment, for example 30 minutes after it
                // when the duration is 30.
                LoadSetting();
                if (_duration > 0)
                {
                    // 重置定时器（重新计算时间）
                    SaveSetting(_duration);
                    Log.Write(LogType.MuchInfo, "八达通定时结算", $"支付成功通知，重置定时器，时长：{_duration}分钟");
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "八达通定时结算", $"支付成功通知异常：{ex.Message}");
            }
        }

        /// <summary>
        /// 启动定时器
        /// </summary>
        private static void StartTimer()
        {
            lock (_lock)
            {
                // StopTimer takes the same lock again; C# locks are re-entrant on the same thread,
                // so the nested call does not block.
                StopTimer();

                if (_duration <= 0)
                    return;

                // Example: 30 minutes gives 30 * 60 * 1000 = 1,800,000 ms; durations above 35,791
                // minutes exceed the int range.
                int intervalMs = _duration * 60 * 1000;
                // The first call comes one interval after start and then repeats at the same
                // interval.
                _timer = new System.Threading.Timer(TimerCallback, null, intervalMs, intervalMs);
                _isRunning = true;

                Log.Write(LogType.MuchInfo, "八达通定时结算", $"定时器启动，间隔：{_duration}分钟");
            }
        }

        /// <summary>
        /// 停止定时器
        /// </summary>
        private static void StopTimer()
        {
            lock (_lock)
            {
                if (_timer != null)
                {
                    // Dispose stops future callbacks; _isRunning is cleared only when a timer
                    // actually existed.
                    _timer.Dispose();
                    _timer = null;
                    _isRunning = false;
                    Log.Write(LogType.MuchInfo, "八达通定时结算", "定时器停止");
                }
            }
        }

        /// <summary>
        /// 定时器回调 - 执行结算
        /// </summary>
        private static void TimerCallback(object state)
        {
            // The callback runs on a thread-pool thread, so exceptions are logged here instead of
            // reaching that thread.
            try
            {
                Log.Write(LogType.MuchInfo, "八达通定时结算", "定时器触发，开始执行结算");
                ExecuteSettle();
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "八达通定时结算", $"定时器回调异常：{ex.Message}");
            }
        }

        /// <summary>
        /// 执行八达通结算
        /// </summary>
        private static void ExecuteSettle()
        {
            try
            {
                var result = CashRegisterApp.Common.Drivers.OctopusPay.Settle();

                // Only a result code of 200 counts as success; any other code is logged with the
                // driver's message.
                if (result.Code == 200)
                {
                    Log.Write(LogType.MuchInfo, "八达通定时结算", "定时结算成功");
                }
                else
                {
                    Log.Write(LogType.MuchInfo, "八达通定时结算", $"定时结算失败：{result.Message}");
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.Error, "八达通定时结算", $"执行结算异常：{ex.Message}");
            }
        }

        /// <summary>
        /// 获取运行状态
        /// </summary>
        public static bool IsRunning()
        {
            // The flag is read without taking _lock.
            return _isRunning;
        }

        /// <summary>
        /// 服务关闭时停止定时器
        /// </summary>
        public static void Shutdown()
        {
            // Stopping the timer lets no further settlement start; the stored duration stays in
            // the cache for the next Initialize.
            StopTimer();
            Log.Write(LogType.MuchInfo, "八达通定时结算", "服务已停止");
        }

        /// <summary>
        /// 定时结算设置实体
        /// </summary>
        public class TimerSettleSetting
        {
            /// <summary>
            /// 时长（分钟）
            /// </summary>
            public int duration { get; set; }
        }
    }
}
