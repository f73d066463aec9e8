/*
 * Resolves each name to a .wav path under the app's sound\goods folder. When the file is missing,
 * it asks the cloud getTextAudio.action for an audio URL and downloads it there. GetGoodsNameWav
 * does this for one name and returns the path even if the download failed. The table methods take
 * comma-separated names, report which have no file and try to fill them. Download errors are
 * logged, never thrown.
 */
using System;
using System.IO;
using System.Linq;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 商品名称、桌台名称语音下载。
    /// 语音文件保存在 sound\goods\名称.wav，SoundPlay 在语言目录找不到文件时到这里找。
    /// 文字转语音由云端 getTextAudio.action 返回语音文件地址；未登录时不下载。
    /// </summary>
    public class AudioDownLoad
    {
        /// <summary>
        /// 商品名称语音文件路径，本地没有时先下载
        /// </summary>
        public static string GetGoodsNameWav(string goodsName)
        {
            string file = GetWavFile(goodsName);
            if (!File.Exists(file))
            {
                DownLoadWav(goodsName, file);
            }
            return file;
        }

        /// <summary>
        /// 没有语音文件的桌台名称
        /// </summary>
        /// <param name="tableNames">桌台名称，逗号分隔</param>
        /// <returns>没有语音文件的桌台名称，逗号分隔</returns>
        public static string GetTableWavNone(string tableNames)
        {
            if (string.IsNullOrEmpty(tableNames))
            {
                return "";
            }
            // Empty entries are dropped; for example "A,,B" with only A's file present returns
            // "B".
            return string.Join(",", tableNames.Split(',').Where(x => !string.IsNullOrEmpty(x) && !File.Exists(GetWavFile(x))));
        }

        /// <summary>
        /// 下载没有语音文件的桌台名称语音
        /// </summary>
        /// <param name="tableNames">桌台名称，逗号分隔</param>
        /// <returns>仍没有语音文件的桌台名称，逗号分隔</returns>
        public static string LoadTablesWav(string tableNames)
        {
            string none = GetTableWavNone(tableNames);
            foreach (string name in none.Split(',').Where(x => !string.IsNullOrEmpty(x)))
            {
                DownLoadWav(name, GetWavFile(name));
            }
            // Only the previously missing names are checked again, so the result lists those whose
            // download failed, and "" means all are present.
            return GetTableWavNone(none);
        }

        private static string GetWavFile(string name)
        {
            // The name passes through SoundPlay.ReplaceSoundFileName first, so lookups and
            // downloads use the same transformed file name.
            return AppDomain.CurrentDomain.BaseDirectory + "sound\\goods\\" + SoundPlay.ReplaceSoundFileName(name) + ".wav";
        }

        private static void DownLoadWav(string text, string file)
        {
            try
            {
                LoginCache login = LocalPrintTemplate.GetLoginInfo();
                if (login == null)
                {
                    return;
                }
                // The sign is a MAC with the terminal key over appSn, cashierId, channelType,
                // mchntCd and shopId in that fixed order; text and the other fields are not
                // signed.
                JObject req = new JObject
                {
                    ["mchntCd"] = login.mchntCd, ["shopId"] = login.shopId, ["cashierId"] = login.cashierId,
                    ["appSn"] = Config.appSn, ["channelType"] = Config.channelType,
                    ["appType"] = "Casher", ["systemType"] = "WINDOWS",
                    ["text"] = text,
                    ["sign"] = MacHelper.Mac(Config.termKey, "appSn=" + Config.appSn + "&cashierId=" + login.cashierId
                        + "&channelType=" + Config.channelType + "&mchntCd=" + login.mchntCd + "&shopId=" + login.shopId)
                };
                string res = new Request().Post(Config.url + "getTextAudio.action", req.ToString(Formatting.None), 15000, "");
                JObject obj = JsonConvert.DeserializeObject<JObject>(res);
                string url = obj?.Value<string>("data");
                // A null reply, a resultCode other than "000000" or an empty data URL is logged
                // with the raw response, and no file is written.
                if (!"000000".Equals(obj?.Value<string>("resultCode")) || string.IsNullOrEmpty(url))
                {
                    Log.Write(LogType.Error, "语音下载", text + " " + res);
                    return;
                }
                // The folder is created on first use; CreateDirectory does nothing if it already
                // exists.
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "sound\\goods");
                DownLoadHelper.DownLoadFile(url, file);
            }
            catch (Exception e)
            {
                Log.Write(LogType.Error, "语音下载", text + " " + e.Message);
            }
        }
    }
}
