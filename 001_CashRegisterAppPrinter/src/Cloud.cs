/*
 * Uploads a print template to the cloud service and downloads the list of stored templates, both
 * as signed JSON POST requests. Each call reads the login record from the "cache_login" cache
 * entry and makes sure Config.termKey is loaded. It fills identity fields from Config and that
 * record, then signs them with MacHelper.Mac. The reply text is checked for a network error marker
 * and then parsed into UploadPrintTemplateRsp, where only resultCode "000000" counts as success.
 * Failures come back as Chinese message strings rather than exceptions.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.PrintModelService.Components;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CashRegisterAppPrinter
{
    /// <summary>
    /// Static helpers that keep no state of their own. They depend on CacheData and the static
    /// Config fields, so a login must have stored "cache_login" before either method can succeed.
    /// </summary>
    public class Cloud
    {
        /// <summary>
        /// 上传打印模板到云端
        /// </summary>
        /// <param name="templateType"></param>
        /// <param name="templateName"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string UploadPrintTemplate(string templateType, string templateName, string content)
        {
            // An empty or missing login record stops the upload before any network call and
            // returns the re-login message.
            string strLogInfo = CacheData.getItem("cache_login");

            if(string.IsNullOrEmpty(strLogInfo))
            {
                return "上传失败，请重新登录收银机";
            }

            // Config is loaded lazily: initConfig runs only when the terminal key is empty. The
            // key is checked again afterwards because loading may still leave it empty.
            if(string.IsNullOrEmpty(Config.termKey))
            {
                Config.initConfig();
            }

            if (string.IsNullOrEmpty(Config.termKey))
            {
                return "上传失败，请重新登录收银机";
            }

            LoginCache loginInfo = JsonConvert.DeserializeObject<LoginCache>(strLogInfo);

            UploadPrintTemplateReq req = new UploadPrintTemplateReq();

            req.appSn = Config.appSn;
            req.cashierId = loginInfo.cashierId;
            req.channelType = Config.channelType;
            req.mchntCd = loginInfo.mchntCd;
            req.shopId = loginInfo.shopId;
            req.version = Config.version;

            // The signed string covers only appSn, cashierId, channelType, mchntCd and shopId, in
            // that fixed order; version and the template fields are sent unsigned. For example,
            // appSn A, cashierId 7, channelType 1, mchntCd M and shopId 3 give
            // "appSn=A&cashierId=7&channelType=1&mchntCd=M&shopId=3".
            string src = "appSn=" + Config.appSn +
                        "&cashierId=" + loginInfo.cashierId +
                        "&channelType=" + Config.channelType +
                        "&mchntCd=" + loginInfo.mchntCd +
                        "&shopId=" + loginInfo.shopId;

            // Any change to the field order or separators in src changes the resulting sign value.
            req.sign = MacHelper.Mac(Config.termKey, src);

            req.templateType = templateType;
            req.templateName = templateName;
            req.content = content;

            Request rt = new Request();
            // Null properties are left out of the JSON. showSize is an int, though, so it is still
            // sent, as 0 for uploads.
            string result = rt.Post(Config.url + "uploadPrintTemplate.action", JsonConvert.SerializeObject(req, Formatting.None,
                                        new JsonSerializerSettings
                                        {
                                            NullValueHandling = NullValueHandling.Ignore
                                        }), 8000);

            // Post returns text, and a reply containing the WebException marker is treated as a
            // network failure and never parsed as JSON.
            if (result.IndexOf("System.Net.WebException:") != -1)
            {
                return "网络错误，请稍后再试";
            }

            UploadPrintTemplateRsp rsp = JsonConvert.DeserializeObject<UploadPrintTemplateRsp>(result);

            // Any code other than "000000" hands the server's resultMsg back to the caller as the
            // message.
            if (!rsp.resultCode.Equals("000000"))
            {
                return rsp.resultMsg;
            }

            return "上传成功";
        }

        /// <summary>
        /// 从云端下载打印模板
        /// </summary>
        /// <param name="templateType"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static List<PtInfo> DownLoadPrintTemplate(string templateType, out string msg)
        {
            // Runs the same login and key checks as the upload. On these failures it returns an
            // empty list rather than null, with the reason in msg.
            string strLogInfo = CacheData.getItem("cache_login");

            if (string.IsNullOrEmpty(strLogInfo))
            {
                msg = "查询失败，请重新登录收银机";
                return new List<PtInfo>();
            }

            if (string.IsNullOrEmpty(Config.termKey))
            {
                Config.initConfig();
            }

            if (string.IsNullOrEmpty(Config.termKey))
            {
                msg = "查询失败，请重新登录收银机";
                return new List<PtInfo>();
            }

            LoginCache loginInfo = JsonConvert.DeserializeObject<LoginCache>(strLogInfo);

            // Reuses the upload request type for the query. templateName and content stay null, so
            // they are dropped from the JSON.
            UploadPrintTemplateReq req = new UploadPrintTemplateReq();

            req.appSn = Config.appSn;
            req.cashierId = loginInfo.cashierId;
            req.channelType = Config.channelType;
            req.mchntCd = loginInfo.mchntCd;
            req.shopId = loginInfo.shopId;
            req.version = Config.version;

            string src = "appSn=" + Config.appSn +
                        "&cashierId=" + loginInfo.cashierId +
                        "&channelType=" + Config.channelType +
                        "&mchntCd=" + loginInfo.mchntCd +
                        "&shopId=" + loginInfo.shopId;

            req.sign = MacHelper.Mac(Config.termKey, src);

            // Sets the per-page count to 10; the request type has no page index field.
            req.showSize = 10;
            req.templateType = templateType;

            Request rt = new Request();
            string result = rt.Post(Config.url + "getPrintTemplateList.action", JsonConvert.SerializeObject(req, Formatting.None,
                                        new JsonSerializerSettings
                                        {
                                            NullValueHandling = NullValueHandling.Ignore
                                        }), 
                                        8000);

            if (result.IndexOf("System.Net.WebException:") != -1)
            {
                msg = "网络错误，请稍后再试";
                return new List<PtInfo>();
            }

            UploadPrintTemplateRsp rsp = JsonConvert.DeserializeObject<UploadPrintTemplateRsp>(result);

            // msg first takes the server's resultMsg, so a failure code carries the server's own
            // text back to the caller.
            msg = rsp.resultMsg;

            if (!rsp.resultCode.Equals("000000"))
            {
                return new List<PtInfo>();
            }

            // On success msg is cleared to an empty string, so callers can treat a non-empty msg
            // as failure. data is returned as parsed from the reply.
            msg = "";
            return rsp.data;
        }
    }

    #region 参数模型
    //登录缓存
    public class LoginCache
    {
        /// <summary>
        /// Deserialized from the cached login JSON; only these three fields are read, and other
        /// JSON properties are ignored.
        /// </summary>
        public string cashierId { get; set; }
        //商户编号
        public string mchntCd { get; set; }
        //店铺编号
        public string shopId { get; set; }
    }

    /// <summary>
    /// 请求 uploadPrintTemplate
    /// </summary>
    public class UploadPrintTemplateReq
    {
        /// <summary>
        /// 终端应用编号
        /// </summary>
        public string appSn { get; set; }
        /// <summary>
        /// 收银员编号
        /// </summary>
        public string cashierId { get; set; }
        /// <summary>
        /// 应用版本号
        /// </summary>
        public string version { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        /// Filled from Config.channelType and included in the signed string.
        /// </summary>
        public string channelType { get; set; }

        /// <summary>
        /// 商户编号
        /// </summary>
        public string mchntCd { get; set; }
        /// <summary>
        /// 店铺编号
        /// </summary>
        public string shopId { get; set; }

        /// <summary>
        /// 每页展示的数量
        /// </summary>
        public int showSize { get; set; }
        /// <summary>
        /// 模板类型
        /// </summary>
        public string templateType { get; set; }
        /// <summary>
        /// 模板名称
        /// </summary>
        public string templateName { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public string content { get; set; }
    }

    /// <summary>
    /// Shared reply shape for both endpoints; only the download reads data.
    /// </summary>
    public class UploadPrintTemplateRsp
    {
        public string resultCode { get; set; }

        public string resultMsg { get; set; }

        public List<PtInfo> data { get; set; }
    }
    #endregion

    /// <summary>
    /// One stored template as returned in the download list, with createTime kept as the server's
    /// string.
    /// </summary>
    public class PtInfo
    {
        /// <summary>
        /// 模板类型
        /// </summary>
        public string templateType { get; set; }
        /// <summary>
        /// 模板名称
        /// </summary>
        public string templateName { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createTime { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public string content { get; set; }
    }
}
