/*
 * Packs the application's logs folder into a zip and uploads it to the server, tagged with the
 * cached login's identity. Exec runs three steps in order: copy goods.zip into logs so it is
 * included, zip logs into upload\zalrovia_logs.zip, then post that file. Each step catches and
 * logs its own exceptions instead of throwing. The upload is skipped when the zip is missing or no
 * login is cached.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.HtmlMqttNotify.Components.TransData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

namespace CashRegisterApp.HtmlMqttNotify.Components
{
    class UploadLogs
    {
        public static void Exec()
        {
            // Runs before zipping so the copied goods.zip lands inside logs and is packed with it.
            CopyGoodsZip();
            string dir = AppDomain.CurrentDomain.BaseDirectory + "\\upload";
            if (!Directory.Exists(dir))
            {
                // The zip is written to this separate upload folder, not into logs, so the archive
                // is never packed into itself.
                Directory.CreateDirectory(dir);
            }
            string zipFile = dir + "\\zalrovia_logs.zip";
            CreateZip(zipFile);
            Upload(zipFile);
        }

        private static void CopyGoodsZip()
        {
            try
            {
                // The old copy is deleted first, so if the source is missing the logs folder ends
                // up with no goods.zip rather than a stale one.
                string targetZipFile = AppDomain.CurrentDomain.BaseDirectory + "\\logs\\goods.zip";
                if (File.Exists(targetZipFile))
                {
                    File.Delete(targetZipFile);
                }
                string sourceDir = AppDomain.CurrentDomain.BaseDirectory + "\\zipfile";
                if (!Directory.Exists(sourceDir))
                    return;
                string sourceZipFile = sourceDir + "\\goods.zip";
                if (!File.Exists(sourceZipFile))
                    return;
                File.Copy(sourceZipFile, targetZipFile, true);
            }
            catch (Exception except)
            {
                Log.Write(LogType.Error, "CopyGoodsZip", except.ToString());
            }
        }

        private static void CreateZip(string zipFile)
        {
            try
            {
                // An existing archive must be removed, because CreateFromDirectory throws when the
                // target file already exists.
                if (File.Exists(zipFile))
                {
                    File.Delete(zipFile);
                }
                string currDir = AppDomain.CurrentDomain.BaseDirectory + "\\logs";
                // Passing false for the last argument stores entries relative to logs, without a
                // top-level logs folder in the archive.
                ZipFile.CreateFromDirectory(currDir, zipFile, CompressionLevel.Optimal, false);
            }
            catch (Exception except)
            {
                Log.Write(LogType.Error, "CreateZip", except.ToString());
            }
        }

        private static void Upload(string zipFile)
        {
            if (!File.Exists(zipFile))
            {
                return;
            }
            // An empty result means no cached login row, which is treated as logged out.
            string loginStr = getItem("cache_login");
            if (string.IsNullOrEmpty(loginStr))
            {
                Log.Write(LogType.Error, "UploadLogs", "用户已注销登录");
                return;
            }
            LoginInfo loginInfo = JsonConvert.DeserializeObject<LoginInfo>(loginStr);
            Dictionary<string, string> upMap = new Dictionary<string, string>();
            upMap.Add("mchntCd", loginInfo.mchntCd);
            // The serial number comes from Config, not from the login record's appSn.
            upMap.Add("tmSerialNo", Config.appSn);
            upMap.Add("shopId", loginInfo.shopId);
            upMap.Add("cashierId", loginInfo.cashierId);
            upMap.Add("appVersion", Config.version);
            upMap.Add("systemType", "WINDOWS");
            upMap.Add("appType", "Casher");
            upMap.Add("ticket", loginInfo.ticket);
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    NameValueCollection nvc = new NameValueCollection();
                    List<string> keys = upMap.Keys.ToList();
                    for (int i = 0; i < keys.Count; i++)
                    {
                        // The parameters travel in the query string; UploadFile sends the zip
                        // itself as the request body with POST.
                        nvc.Add(keys[i], upMap[keys[i]]);
                    }
                    client.QueryString = nvc;
                    client.UploadFile(Config.spHtUrl + "/file/uploadCashierLogFile.action", zipFile);
                }
                Log.Write(LogType.Info, "UploadLogs", "日志已上传");
            }
            catch (Exception except)
            {
                Log.Write(LogType.Error, "UploadLogs", except.Message);
            }
        }

        private static string getItem(string key)
        {
            // Single quotes in the key are doubled so the literal stays valid; for example, a'b
            // becomes 'a''b'. A missing row yields null, which maps to "".
            object value = SqliteAccess.ExecuteScalar(@"select v from t_saas_cache where k = '" + (key ?? "").Replace("'", "''") + "'");
            if (value != null)
                return value.ToString();
            else
                return "";
        }
    }
}
