/*
 * Holds the cash register client's process-wide configuration as static state and picks service
 * addresses for the current environment. The static constructor runs initConfig, which reads
 * saas_cfg.ini, saas_bak.dat and skin.ini. It settles the device serial, checking a backup serial
 * locally or over the network, and then loads the cached address set from saas_url.dat. Initialize
 * loads that set again and also asks the server for the terminal key. GetSaasConfig downloads a
 * fresh address set, saves it and then requests the key. Every URL getter reads the shared URL
 * object together with the IsRelease, UATFlag, backAddress, UsingESaas and UsingEv flags on each
 * access, so changing a flag changes later requests at once.
 */
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.TransData;
using System;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CashRegisterApp.Common.AppConfig
{
    /// <summary>
    /// All members are static, so every caller in the process shares one set of flags, addresses
    /// and keys, and the static constructor fills them before first use.
    /// </summary>
    public class Config
    {
        public static bool NfcPay { get; set; } = false;
        /// <summary>
        /// Fixed gateway roots used only by GetBaseUrl for version checks, backup-serial checks and
        /// the SaaS config download. They are not part of the downloadable address set.
        /// </summary>
        private const string BASE_URL = "https://saas.payservice.example/";
        private const string BASE_URL_TEST = "https://saastest.payservice.example/";
        private const string BASE_E_URL = "https://esaas.payservice.example/";
        private const string BASE_UAT_URL = "https://saasuat.payservice.example/";
        private const string BASE_URL_BACK = "https://csaas.posbackup.example/";

        private const string BASE_URL_Ev = "https://saas-yn.payservice.example/";

        /// <summary>
        /// Address set for each environment. It starts empty, initSaasUrls replaces it from
        /// saas_url.dat, and GetSaasConfig edits it in place before saving it back.
        /// </summary>
        private static ConstURL URL = new ConstURL();
        /// <summary>
        /// Set by initConfig from the "release" key. Only the value "0" selects test, so a missing
        /// key means release.
        /// </summary>
        public static bool IsRelease = true;//环境变量，true 正式环境

        /// <summary>
        /// Read from saas_cfg.ini and written back there by SetBaseUrlBack. In release, UAT takes
        /// precedence over it.
        /// </summary>
        public static bool backAddress = false;//是否使用备份地址
        
        public static string MqttToc = "evmemex-scte@";

        #region < 初始化 >

        /// <summary>
        /// 只读log配置
        /// </summary>
        public static bool logStatus { get; private set; }

        /// <summary>
        /// Read from saas_bak.dat rather than saas_cfg.ini.
        /// </summary>
        public static bool DisableSyncOrder { get; set; }

        /// <summary>
        /// 设备序列号
        /// </summary>
        public static string appSn { get; private set; }

        /// <summary>
        /// Mac密钥
        /// </summary>
        public static string termKey { get; private set; }

        /// <summary>
        /// 统一得代码支付地址
        /// </summary>
        public static string deccaPayUrl { get; private set; }

        /// <summary>
        /// 离线支付地址
        /// </summary>
        public static string offlinePayUrl { get; private set; }

        #endregion

        #region <企推Url地址>

        public static string spLoginUrl
        {
            get
            {
                if (!IsRelease)
                {
                    return URL.SP_LOGIN_URL_TEST +"/login";
                }
                else
                {
                    return URL.SP_LOGIN_URL + "/login";
                }
            }
        }

        /// <summary>
        /// The test and release values are the same after GetSaasConfig, which copies the release
        /// value into the test field.
        /// </summary>
        public static string spHtUrl
        {
            get
            {
                if (!IsRelease)
                {
                    return URL.SP_HT_URL_TEST;
                }
                else
                {
                    return URL.SP_HT_URL;
                }
            }
        }
        /// <summary>
        /// Unlike the two addresses above, the CRM address is stored with a trailing slash by
        /// PaddingUrlEnd.
        /// </summary>
        public static string crmUrl
        {
            get
            {
                if (!IsRelease)
                {
                    return URL.CRM_URL_TEST;
                }
                else
                {

                    return URL.CRM_URL;
                }
            }
        }

        /// <summary>
        /// H5链接
        /// </summary>
        public static string h5Url
        {
            // Comes from detail type "10" of the downloaded config. CheckSaasConfig treats an
            // empty release value as a sign that configuration is needed.
            get
            {
                if (!IsRelease)
                {
                    return URL.H5_URL_TEST;
                }
                else
                {
                    return URL.H5_URL;
                }
            }
        }

        #endregion

        #region < 配置项 >

        /// <summary>
        /// 软件版本
        /// </summary>
        public static string version { get; private set; }
        /// <summary>
        /// 软件版本编译日期
        /// </summary>
        public static string versionTm { get; private set; }
        /// <summary>
        /// 渠道类型
        /// </summary>
        public static string channelType { get; private set; }

        #endregion

        #region < 变量 >

        /// <summary>
        /// 软件窗口宽度
        /// </summary>
        public static int SrceenWidth { get; set; }

        /// <summary>
        /// 软件窗口高度
        /// </summary>
        public static int SrceenHeight { get; set; }
        /// <summary>
        /// 软件左边位置
        /// </summary>
        public static int ScreenLeft { get; set; }
        /// <summary>
        /// 软件顶部位置
        /// </summary>
        public static int ScreenTop { get; set; }


        #endregion

        #region < Saas系统Urls >

        /// <summary>
        /// Main SaaS address. It is recomputed on every read through GetSaasUrl, so it follows the
        /// current environment flags.
        /// </summary>
        public static string url
        {
            get { return GetSaasUrl(); }
        }

        /// <summary>
        /// Returns the raw release address from the set, ignoring the test, UAT, backup and ESaas
        /// flags.
        /// </summary>
        public static string SaasUrl
        {
            get { return URL.SAAS_URL; }
        }

        public static string BackSaasUrl
        {
            get { return URL.SAAS_URL_BACK; }
        }
        public static string ESaasUrl
        {
            get { return URL.SAAS_E_URL; }
        }

        /// <summary>
        /// Sync service address, chosen by GetScteUrl. There is no backup-address branch for it.
        /// </summary>
        public static string ScteUrl
        {
            get { return GetScteUrl(); }
        }

        #endregion
        
        /// <summary>
        /// Only stored here. Nothing in this class reads it.
        /// </summary>
        public static bool DisabledTestNetWork { get; set; }

        /// <summary>
        /// 使用esaas服务商环境
        /// </summary>
        public static bool UsingESaas { get; set; }

        /// <summary>
        /// 使用EV定制
        /// </summary>
        public static bool UsingEv { get; set; }
        
        /// <summary>
        /// APP审核版本的收银必须为UAT版本
        /// </summary>
        public static bool UATFlag { get; set; }

        /// <summary>
        /// MqttUrl地址
        /// </summary>
        public static string MqttHost
        {
            // The broker host depends on the environment and, through the helpers, on the
            // configured version.
            get
            {
                if (!Config.IsRelease)
                {
                    return Config.getTestMqttUrl();
                }
                else
                {
                    return Config.getMqttUrl();
                }
            }
        }

        /// <summary>
        /// MqttUrl端口
        /// </summary>
        public static int MqttPort
        {
            // Same version split as MqttHost, so host and port always come from the same pair.
            get
            {
                if (!Config.IsRelease)
                {
                    return Config.getTestMqttPort();
                }
                else 
                {
                    return Config.getMqttPort();
                }
            }
        }

        /// <summary>
        /// Mqtt用户名
        /// </summary>
        public static string MqttUserName
        {
            // Release uses a fixed user name. Test chooses one by version.
            get
            {
                if (!Config.IsRelease)
                {
                    return Config.getTestMqttUser();
                }
                else
                {

                    return "fadmin";
                }
            }
        }

        /// <summary>
        /// MqttPassWord
        /// </summary>
        public static string MqttPassWord
        {
            get
            {
                if (!Config.IsRelease)
                {
                    return Config.getTestMqttPassword();
                }
                else
                {
                    return "<mqtt-password>";
                }
            }
        }

        /// <summary>
        /// 根据环境获取Saas地址
        /// </summary>
        private static string GetSaasUrl()
        {
            // Priority in release is UAT first, then the backup address, then ESaas, then the
            // default. With both UATFlag and backAddress set, the UAT address wins.
            if (!IsRelease)
            {
                return URL.SAAS_URL_TEST;
            }
            else
            {
                if (UATFlag) return URL.SAAS_UAT_URL;
                if (backAddress) return URL.SAAS_URL_BACK;
                return UsingESaas ? URL.SAAS_E_URL : URL.SAAS_URL;
            }
        }

        /// <summary>
        /// Actions listed here are sent by GetUrl to the goods host, not the main SaaS host.
        /// Matching is exact and case-sensitive on the action name.
        /// </summary>
        private static List<string> goodsActions = new List<string> {
            "getUpdateGoods.action",
            "getGoodsInfoList.action",
            "getGoodsInfoListByPage.action",
            "getGoodsInfoListByZip.action",
            "getGoodsExpireList.action",
            "getGoodsSpecList.action",
            "cashierShiftInfo.action",
            "goodsStatis.action",
            "getHourStatisData.action",
            "cashierLogout.action",
            "queryWaitReplyList.action",
            "updateReplyState.action"
        };

        /// <summary>
        /// Same priority as GetSaasUrl, except that the final choice uses the goods hosts. Test,
        /// UAT and backup share the main address.
        /// </summary>
        private static string GetSaasGoodsUrl()
        {
            if (!IsRelease)
            {
                return URL.SAAS_URL_TEST;
            }
            else
            {
                if (UATFlag) return URL.SAAS_UAT_URL;
                if (backAddress) return URL.SAAS_URL_BACK;
                return UsingESaas ? URL.SAAS_E_URL_GOODS : URL.SAAS_URL_GOODS;
            }
        }

        /// <summary>
        /// Only UAT and ESaas are checked in release. The backup flag does not affect the sync
        /// address.
        /// </summary>
        private static string GetScteUrl()
        {
            if (!IsRelease)
            {
                return URL.SCTE_URL_TEST;
            }
            else
            {
                if (UATFlag) return URL.SCTE_UAT_URL;
                return UsingESaas ? Config.URL.SCTE_E_URL : Config.URL.SCTE_URL;
            }
        }

        private static string getMqttUrl()
        {
            // This is a string comparison, not a numeric one. For example, version "2.9.1" sorts
            // before "3.0.0", so the older broker host is returned. Version is never null here
            // because initConfig defaults it to "1.0.0".
            if ("3.0.0".CompareTo(version) > 0)
            {
                return "deccapay-mqtt.payservice.example";
            }
            else
            {
                return "saasmqtt.payservice.example";
            }
        }

        private static int getMqttPort()
        {
            if ("3.0.0".CompareTo(version) > 0)
            {
                return 12345;
            }
            else
            {
                return 12346;
            }
        }

        private static string getTestMqttUrl()
        {
            if ("3.0.0".CompareTo(version) > 0)
            {
                return "mqtt-test.paytest.example";
            }
            else
            {
                return "192.168.6.46";
            }
        }

        private static int getTestMqttPort()
        {
            if ("3.0.0".CompareTo(version) > 0)
            {
                return 12345;
            }
            else
            {
                return 1883;
            }
        }

        private static string getTestMqttUser()
        {
            if ("3.0.0".CompareTo(version) > 0)
            {
                return "admin";
            }
            else
            {
                return "fadmin";
            }
        }

        private static string getTestMqttPassword()
        {
            if ("3.0.0".CompareTo(version) > 0)
            {
                return "<test-mqtt-password>";
            }
            else
            {
                return "<mqtt-password>";
            }
        }

        /// <summary>
        /// Starts at class load, so the five-minute window in CheckCreateOrderTime is open right
        /// after startup even before UpdateCreateOrderTime is called.
        /// </summary>
        private static DateTime _createTime = DateTime.Now;

        /// <summary>
        /// Runs once on first access to any member. All file reads and serial lookups in
        /// initConfig, including the WMI retry sleeps, happen before that access completes.
        /// </summary>
        static Config()
        {
            initConfig();
        }

        /// <summary>
        /// Loads the address file and then requests the terminal key. Any exception inside,
        /// including ones thrown by initTermKey, is swallowed by initSaasUrls, so this never
        /// reports failure.
        /// </summary>
        public static void Initialize() => initSaasUrls(true);
        public static string zh(string v) => RenriTecConfig.zh(v);
        /// <summary>
        /// Reads settings in a fixed order. The serial must be settled before the backup signature
        /// is refreshed and before initSaasUrls, because later key requests sign with appSn.
        /// </summary>
        public static void initConfig()
        {
            IniHelper ini = new IniHelper($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_cfg.ini");
            //读取是否是release环境
            IsRelease = ini.ReadIniFile("saas", "release") != "0";
            backAddress = ini.ReadIniFile("saas", "backAddress") == "1";
            UATFlag = ini.ReadIniFile("saas", "release") == "2";
            NfcPay = ini.ReadIniFile("saas", "nfcpay") == "1";
            //读取版本号
            version = ini.ReadIniFile("saas", "version");
            // A blank version falls back to "1.0.0", which sorts below "3.0.0" in the MQTT
            // helpers.
            if (string.IsNullOrWhiteSpace(version))
            {
                version = "1.0.0";
            }
            versionTm = ini.ReadIniFile("saas", "versionTm");
            //读取渠道
            channelType = ini.ReadIniFile("saas", "channelType");
            if (string.IsNullOrWhiteSpace(channelType))
            {
                channelType = "01";
            }

            //获取设备序列号
            try
            {
                appSn = ComputerHelper.GetAppSn();
            }
            catch (Exception exp)
            {
                Log.Write(LogType.Error, "Config初始化", $"获取设备序列号失败：{exp}");
                // "NONE" is the marker for an unknown serial that the checks below and initTermKey
                // test for.
                appSn = "NONE";
            }
            //WMI服务启动较慢，取值大概率为空，循环若干次尝试等到WMI服务启动完成
            appSn = ComputerHelper.GetAppSn();
            // Runs at most five retries, and only while the serial is still "NONE" and WMI reports
            // not ready. Each retry waits 2 seconds, so the worst case adds 10 seconds to startup.
            for (int i = 0; i < 5 && "NONE".Equals(appSn) && !ComputerHelper.IsWmiReady(); i++)
            {
                Thread.Sleep(2000);//wmi服务启动可能较慢，失败后续进行休眠后重试
                appSn = ComputerHelper.GetAppSn();
            }
            //读取备用文件
            IniHelper backIni = new IniHelper($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_bak.dat");
            string backSn = backIni.ReadIniFile("saas", "appSn");
            // The signature stored with the backup serial lets it be checked locally without a
            // network call.
            string bakSign = backIni.ReadIniFile("saas", "bakSign");

            //序列化号取值失败
            if ("NONE".Equals(appSn) || !string.IsNullOrWhiteSpace(backSn) && !backSn.Equals(appSn))
            {
                try
                {
                    //先本地校验备用序列号
                    bool pass = BakSnSignCheck(backSn, bakSign);
                    // The network check only runs when the local signature check fails. If it
                    // passes, BakSnWebCheck also rewrites the signature so the next start passes
                    // locally.
                    if (!pass)
                    {
                        //本地校验未通过重新请求进件系统后校验备用序列号
                        pass = BakSnWebCheck(backSn);
                    }
                    //校验通过使用备用序列号
                    if (pass)
                    {
                        // Replaces the live serial only when one of the checks passes. Otherwise
                        // the live value, possibly "NONE", is kept.
                        appSn = backSn;
                    }
                }
                catch (Exception exp)
                {
                    Log.Write(LogType.Error, "Config初始化", $"备用序号校验失败：{exp}");
                }
            }
            // Keeps bakSign in step with the serial now in use, so the local check passes for it
            // on later starts.
            if (!"NONE".Equals(appSn) && !BakSnSignCheck(appSn,bakSign)) {
                SetBakSign(appSn);
            }
            //保存设备序列号到saas_bak.dat
            if (!"NONE".Equals(appSn))
            {
                // Saves the chosen serial as the backup for the next start. "NONE" is never
                // written, so a good stored value is not overwritten.
                backIni.WriteIniFile("saas", "appSn", appSn);
            }
            //读取log配置
            logStatus = ini.ReadIniFile("saas", "log") == "1";
            //禁止重复同步标志
            DisableSyncOrder = backIni.ReadIniFile("saas", "DisableSyncOrder") == "1";
            //获取密钥
            termKey = ini.ReadIniFile("saas", "termKey");
            //ESaas环境
            UsingESaas = backIni.ReadIniFile("saas", "UsingESaas") == "1";
            //统一得代码支付地址
            deccaPayUrl = ini.ReadIniFile("saas", "deccaPayUrl");
            //离线支付地址
            offlinePayUrl = ini.ReadIniFile("saas", "offlinePayUrl");
            //Ev定制
            IniHelper iniSkin = new IniHelper($@"{AppDomain.CurrentDomain.BaseDirectory}\skin\skin.ini");
            // The Ev flag comes from the skin file, not from the SaaS settings files.
            UsingEv = iniSkin.ReadIniFile("config", "configEv") == "1";

            try
            {
                // The result is discarded. A failure is only logged and does not stop
                // initialization.
                RenriTecConfig.getRmbString("");
            }
            catch (Exception e)
            {
                Log.Write(LogType.Error, "Config初始化", $"加载货币符号失败：{e}");
            }
            // Loads the cached address set without contacting the server. The key request is left
            // to Initialize.
            initSaasUrls(false);
        }


        /// <summary>
        /// 备份序列号网络校验
        /// </summary>
        /// <param name="bakSn">备用序列号</param>
        /// <returns>校验是否通过</returns>
        private static bool BakSnWebCheck(string bakSn)
        {
            // Reuses the version-check request shape with the backup serial so the server can say
            // whether that serial is registered.
            TargetVersion req = new TargetVersion();
            req.version = version;
            req.systemType = "WINDOWS";
            req.appSn = bakSn;
            req.randomStr = DateTime.Now.Ticks.ToString();
            req.sign = NativeSec.TermSign(req.appSn, req.randomStr);
            Request reqObj = new Request();
            string rspStr = reqObj.Post($"{GetBaseUrl()}getTargetVersion.action", JsonConvert.SerializeObject(req), 15000, "");
            // A network failure shows up as exception text inside the returned string. In that
            // case the backup serial is rejected.
            if (rspStr.IndexOf("System.Net.WebException:") != -1)
            {
                return false;
            }
            TransDataResult rspObj = JsonConvert.DeserializeObject<TransDataResult>(rspStr);
            // The serial is rejected only when the server message contains "未入网". Any other
            // message, including an error code, counts as a pass and stores a fresh signature.
            bool bakSnCheckFlag = rspObj.resultMsg.IndexOf("未入网") > -1;
            if (!bakSnCheckFlag)
            {
                SetBakSign(bakSn);
            }
            return !bakSnCheckFlag;
        }

        /// <summary>
        /// 根据合成序列号校验签名
        /// </summary>
        public static bool BakSnSignCheck(string bakSn, string bakSign)
        {
            // A blank stored signature always fails, so a fresh install falls through to the
            // network check.
            if (string.IsNullOrWhiteSpace(bakSign))
            {
                return false;
            }
            string chkBakSign = NativeSec.BakSign(bakSn);
            return bakSign.Equals(chkBakSign);
        }

        /// <summary>
        /// 根据合成序列号号生成签名
        /// </summary>
        private static void SetBakSign(string bakSn)
        {
            // Writes to saas_bak.dat, the same file initConfig reads bakSign from.
            string bakSign = NativeSec.BakSign(bakSn);
            IniHelper backIni = new IniHelper($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_bak.dat");
            backIni.WriteIniFile("saas", "bakSign", bakSign);

        }




        /// <summary>
        /// Requests the MAC key for the current serial and stores it with the two pay URLs in
        /// saas_cfg.ini. It throws when the serial is missing, when no key exists and the server is
        /// unreachable, or when the server returns a non-success code.
        /// </summary>
        private static void initTermKey()
        {
            if (string.IsNullOrEmpty(appSn) || "NONE".Equals(appSn))
            {
                throw new Exception("生成设备序列号失败");
            }

            IniHelper ini = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini");
            // Loads the cached key first so that a network failure below can fall back to it.
            termKey = ini.ReadIniFile("saas", "termKey");

            TermKey req = new TermKey();
            req.version = version;
            req.systemType = "WINDOWS";
            req.appSn = appSn;
            req.randomStr = DateTime.Now.Ticks.ToString();
            req.sign = NativeSec.TermSign(req.appSn, req.randomStr);
            
            // With this flag set, the request also asks the server to register the terminal.
            req.autoSaveTerm = true;
            
            Request reqObj = new Request();
            // Uses the environment-dependent SaaS address with a 5 second timeout, unlike the
            // version calls, which go to the fixed gateway.
            string rspStr = reqObj.Post(url + "getTermKey.action", JsonConvert.SerializeObject(req), 5000, "");//5秒超时
            if (rspStr.IndexOf("System.Net.WebException:") != -1)
            {
                // Offline with no cached key is fatal. With a cached key, the cached pay URLs are
                // reloaded and startup continues.
                if (string.IsNullOrWhiteSpace(termKey))
                {
                    throw new Exception("连接服务器失败，请检查网络！");
                }
                else
                {
                    deccaPayUrl = ini.ReadIniFile("saas", "deccaPayUrl");
                    offlinePayUrl = ini.ReadIniFile("saas", "offlinePayUrl");
                }
            }
            else
            {
                TransDataResult rspObj = JsonConvert.DeserializeObject<TransDataResult>(rspStr);

                // Any code other than "000000" becomes an exception carrying the server message,
                // which GetSaasConfig turns into a KEYERROR reply.
                if (!rspObj.resultCode.Equals("000000"))
                {
                    throw new Exception(rspObj.resultMsg);
                }

                TermKeyData data = JsonConvert.DeserializeObject<TermKeyData>(rspObj.data.ToString());

                termKey = data.macKey;
                deccaPayUrl = data.deccaPayUrl;
                offlinePayUrl = data.offlinePayUrl;

                // Saves the serial with the key, so the stored key is tied to the serial that
                // requested it.
                ini.WriteIniFile("saas", "appSn", appSn);
                ini.WriteIniFile("saas", "termKey", termKey);

                ini.WriteIniFile("saas", "deccaPayUrl", deccaPayUrl);

                ini.WriteIniFile("saas", "offlinePayUrl", offlinePayUrl);
            }
        }



        #region < 多环境切换 >

        /// <summary>
        /// Url获取
        /// </summary>
        private static void initSaasUrls(bool initKey)
        {
            // Any failure is swallowed, including a missing file, bad Base64 or JSON, or an
            // exception from initTermKey. The current URL set then stays in place.
            try
            {
                string text = File.ReadAllText($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_url.dat", Encoding.UTF8);
                if (!string.IsNullOrEmpty(text))
                {
                    // The file holds Base64 of JSON encoded with the system default code page.
                    // saveSaasUrls writes it the same way, and the two must match.
                    text = Encoding.Default.GetString(Convert.FromBase64String(text));
                    ConstURL urls = JsonConvert.DeserializeObject<ConstURL>(text);
                    if (urls != null)
                    {
                        URL = urls;
                        // The key is requested only after a valid address set has been loaded,
                        // since initTermKey posts to the address chosen from URL.
                        if (initKey)
                        {
                            initTermKey();
                        }
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Writes the current set in the format initSaasUrls reads. Any error is ignored, so the
        /// set may live only in memory until the next successful save.
        /// </summary>
        private static void saveSaasUrls()
        {
            try
            {
                string text = JsonConvert.SerializeObject(URL);
                text = Convert.ToBase64String(Encoding.Default.GetBytes(text));
                File.Delete($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_url.dat");
                File.WriteAllText($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_url.dat", text, Encoding.UTF8);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Picks a fixed gateway in this order: test, UAT, backup, ESaas, Ev, default. Ev is used
        /// only when none of the earlier release flags is set.
        /// </summary>
        public static string GetBaseUrl()
        {
            if (!IsRelease)
            {
                return BASE_URL_TEST;
            }
            else
            {
                if (UATFlag) return BASE_UAT_URL;
                if (backAddress) return BASE_URL_BACK;
                if (UsingESaas) return BASE_E_URL;
                if (UsingEv) return BASE_URL_Ev;
                return BASE_URL;
            }
        }

        /// <summary>
        /// Sends listed goods actions to the goods host and all other actions to the main host. For
        /// example, "getGoodsSpecList.action" goes to the goods host.
        /// </summary>
        public static string GetUrl(string url)
        {
            return goodsActions.Contains(url) ? GetSaasGoodsUrl() : GetSaasUrl();
        }

        #endregion

        #region < Ext Url >

        /// <summary>
        /// 切换ESaas
        /// </summary>
        public static void SetESaasStatus(bool enable)
        {
            // Saved to saas_bak.dat, where initConfig reads it on the next start. GetSaasUrl,
            // GetScteUrl and GetBaseUrl follow the new value at once.
            UsingESaas = enable;
            IniHelper ini = new IniHelper($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_bak.dat");
            ini.WriteIniFile("saas", "UsingESaas", UsingESaas ? "1" : "0");
        }

        /// <summary>
        /// 获取esaas状态
        /// </summary>
        public static bool GetESaasStatus()
        {
            return UsingESaas;
        }
        /// <summary>
        /// 切换备用地址网关
        /// </summary>
        public static void SetBaseUrlBack(bool backEnable)
        {
            // Saved to saas_cfg.ini, the file initConfig reads backAddress from.
            backAddress = backEnable;
            IniHelper ini = new IniHelper($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_cfg.ini");
            ini.WriteIniFile("saas", "backAddress", backEnable ? "1" : "0");
        }

        /// <summary>
        /// 获取网关状态
        /// </summary>
        public static bool getBaseUrlBackState()
        {
            return backAddress;
        }

        public static bool getReleaseState()
        {
            return IsRelease;
        }
        #endregion

        /// <summary>
        /// 获取客户端安装状态
        /// </summary>
        public static bool getInstallStatus()
        {
            return new IniHelper($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_cfg.ini").ReadIniFile("saas", "install") == "1";
        }

        /// <summary>
        /// 设置安装状态
        /// </summary>
        public static void setInstallStatus(bool status)
        {
            // Resetting the install state also clears the stored and in-memory key and deletes the
            // cached address set. After this, Initialize finds no address file and CheckSaasConfig
            // returns true at login.
            new IniHelper($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_cfg.ini").WriteIniFile("saas", "install", status ? "1" : "0");
            new IniHelper($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_cfg.ini").WriteIniFile("saas", "termKey", "");
            termKey = "";
            File.Delete($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_url.dat");
        }

        /// <summary>
        /// 版本检查
        /// </summary>
        public static TargetVersionData checkVersion()
        {
            // Returns null when there is nothing to offer: a network error, a non-success code, or
            // empty data. Otherwise it returns the target version unless the user skipped that
            // version.
            TargetVersion req = new TargetVersion();
            req.version = version;
            req.systemType = "WINDOWS";
            req.appSn = appSn;
            req.randomStr = DateTime.Now.Ticks.ToString();
            req.sign = NativeSec.TermSign(req.appSn, req.randomStr);

            // The skin's versionType, when present, tells the server which build line to check.
            string configEnv = RenriTecConfig.getSkinConfig("versionType");
            if (!string.IsNullOrEmpty(configEnv))
            {
                req.versionType = configEnv;
            }

            Request reqObj = new Request();
            string rspStr = reqObj.Post($"{GetBaseUrl()}getTargetVersion.action", JsonConvert.SerializeObject(req), 5000, "");

            if (rspStr.IndexOf("System.Net.WebException:") != -1)
            {
                return null;
            }

            TransDataResult rspObj = JsonConvert.DeserializeObject<TransDataResult>(rspStr);

            if (!rspObj.resultCode.Equals("000000") ||
                rspObj.data == null || string.IsNullOrEmpty(rspObj.data.ToString()))
            {
                return null;
            }

            TargetVersionData data = JsonConvert.DeserializeObject<TargetVersionData>(rspObj.data.ToString());

            // Update type "02" is returned even when the user skipped this version, so it bypasses
            // jumpVersion.
            if ("02".Equals(data.updateType))
            {
                return data;
            }

            IniHelper ini = new IniHelper($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_bak.dat");
            string jumpVersion = ini.ReadIniFile("saas", "jumpVersion");
            // Exact string match against the version saved by jumpVersion.
            if (jumpVersion == data.version)
            {
                return null;
            }
            else
            {
                return data;
            }
        }

        /// <summary>
        /// 保存最新更新版本
        /// </summary>
        public static void setUpdateVersion(TargetVersionData data)
        {
            IniHelper ini = new IniHelper($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_bak.dat");
            // Stored under the "update" section, separate from the "saas" keys used elsewhere.
            ini.WriteIniFile("update", "version", data.version);
            ini.WriteIniFile("update", "versionUrl", data.versionUrl);
            ini.WriteIniFile("update", "checkCode", data.checkCode);
        }

        /// <summary>
        /// The stored value is compared with the server's version in checkVersion to suppress that
        /// one offer.
        /// </summary>
        public static void jumpVersion(string version)
        {
            IniHelper ini = new IniHelper($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_bak.dat");
            ini.WriteIniFile("saas", "jumpVersion", version);
        }

        /// <summary>
        /// 获取最新版本
        /// </summary>
        public static string getLastVersion()
        {
            // Returns the raw server JSON. On a network error it returns a result with code
            // "FFFFFF", so callers always get something to parse.
            TargetVersion req = new TargetVersion();
            req.version = version;
            req.systemType = "WINDOWS";
            req.appSn = appSn;
            req.randomStr = DateTime.Now.Ticks.ToString();
            req.sign = NativeSec.TermSign(req.appSn, req.randomStr);

            string configEnv = RenriTecConfig.getSkinConfig("versionType");
            if (!string.IsNullOrEmpty(configEnv))
            {
                req.versionType = configEnv;
            }

            Request reqObj = new Request();
            string rspStr = reqObj.Post(GetBaseUrl() + "getLastVersion.action", JsonConvert.SerializeObject(req), 8000, "");

            if (rspStr.IndexOf("System.Net.WebException:") != -1)
            {
                return JsonConvert.SerializeObject(new TransDataResult() { resultCode = "FFFFFF", resultMsg = "网络错误，请稍后再试" });
            }
            return rspStr;
        }

        /// <summary>
        /// 获取历史更新记录
        /// </summary>
        public static string getHisVersion()
        {
            TargetVersion req = new TargetVersion();
            req.version = version;
            req.systemType = "WINDOWS";
            req.appSn = appSn;
            req.randomStr = DateTime.Now.Ticks.ToString();
            req.sign = NativeSec.TermSign(req.appSn, req.randomStr);
            string configEnv = RenriTecConfig.getSkinConfig("versionType");
            if (!string.IsNullOrEmpty(configEnv))
            {
                req.versionType = configEnv;
            }
            Request reqObj = new Request();
            // Same request and error handling as getLastVersion, posted to the history action.
            string rspStr = reqObj.Post(GetBaseUrl() + "getHisVersion.action", JsonConvert.SerializeObject(req), 8000, "");

            if (rspStr.IndexOf("System.Net.WebException:") != -1)
            {
                return JsonConvert.SerializeObject(new TransDataResult() { resultCode = "FFFFFF", resultMsg = "网络错误，请稍后再试" });
            }
            return rspStr;
        }

        /// <summary>
        /// 获取收银附属包
        /// </summary>
        public static string getSdkPackages(string deviceType)
        {
            // Posts to the environment SaaS address rather than the fixed gateway. deviceType is
            // not a field of the request type, so it is added through a JObject.
            TargetVersion req = new TargetVersion();
            req.version = version;
            req.systemType = "WINDOWS";
            req.appSn = appSn;
            req.randomStr = DateTime.Now.Ticks.ToString();
            req.sign = NativeSec.TermSign(req.appSn, req.randomStr);

            JObject jObject = JObject.Parse(JsonConvert.SerializeObject(req));
            jObject["deviceType"] = deviceType;
            
            Request reqObj = new Request();
            string rspStr = reqObj.Post(url + "getCashierAttached.action", JsonConvert.SerializeObject(jObject), 8000, "");

            if (rspStr.IndexOf("System.Net.WebException:") != -1)
            {
                return JsonConvert.SerializeObject(new TransDataResult() { resultCode = "FFFFFF", resultMsg = "网络错误，请稍后再试" });
            }
            return rspStr;
        }

        /// <summary>
        /// 判断是否需要进行配置
        /// </summary>
        public static bool CheckSaasConfig(string url)
        {
            // Only the login-parameter action can trigger configuration. Every other action
            // returns false at once.
            if (!"cashierLoginParam.action".Equals(url))
            {
                return false;
            }
            if (string.IsNullOrEmpty(termKey))
            {
                return true;
            }
            if (string.IsNullOrEmpty(deccaPayUrl))
            {
                return true;
            }
            if (string.IsNullOrEmpty(offlinePayUrl))
            {
                return true;
            }
            // Returns true when the saved address set belongs to a different serial than the
            // current one, for example after a serial change. It also returns true when the set
            // was never saved.
            if (string.IsNullOrEmpty(URL.APP_SN) || !appSn.Equals(URL.APP_SN))
            {
                return true;
            }
            if (string.IsNullOrEmpty(URL.H5_URL))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取SaasConfig
        /// </summary>
        public static string GetSaasConfig(string jsonStr)
        {
            // The incoming JSON supplies the serial, cashier, channel and password. The signature
            // covers those four in fixed key order.
            SaasConfig req = JsonConvert.DeserializeObject<SaasConfig>(jsonStr);

            req.sign = NativeSec.SaltSign($"appSn={req.appSn}&cashierId={req.cashierId}&channelType={req.channelType}&pwd={req.pwd}");
            
            string configEnv = RenriTecConfig.getSkinConfig("versionType");
            req.configEnv = configEnv;
            // A blank versionType is sent as OEM type "00".
            req.getOemType = string.IsNullOrEmpty(configEnv) ? "00" : configEnv;

            //语言
            string language = RenriTecConfig.getSkinConfig("language");
            req.language = language;
            
            Request reqObj = new Request();
            string rspStr = reqObj.Post(GetBaseUrl() + "getSaasConfig.action", JsonConvert.SerializeObject(req), 10000, "");

            if (rspStr.IndexOf("System.Net.WebException:") != -1)
            {
                // Network and server errors are passed back as received, before anything local is
                // changed.
                return rspStr;
            }

            TransDataResult rspObj = JsonConvert.DeserializeObject<TransDataResult>(rspStr);

            if (!rspObj.resultCode.Equals("000000"))
            {
                return rspStr;
            }

            SaasConfigData data = JsonConvert.DeserializeObject<SaasConfigData>(rspObj.data.ToString());

            IniHelper ini = new IniHelper(AppDomain.CurrentDomain.BaseDirectory + "\\saas_cfg.ini");

            // The old key is cleared in memory and on disk before the new one is requested, so a
            // failed key request leaves no stale key.
            termKey = "";
            deccaPayUrl = data.deccaPayUrl;
            offlinePayUrl = data.offlinePayUrl;

            ini.WriteIniFile("saas", "appSn", appSn);
            ini.WriteIniFile("saas", "termKey", termKey);
            ini.WriteIniFile("saas", "deccaPayUrl", deccaPayUrl);
            ini.WriteIniFile("saas", "offlinePayUrl", offlinePayUrl);

            // Only the first group with configType "01" is applied. The break after the key
            // request skips any further "01" groups.
            for (int j = 0; j < data.configGroupList.Count; j++)
            {
                if (!"01".Equals(data.configGroupList[j].configType)) continue;
                for (int k = 0; k < data.configGroupList[j].configDetailList.Count; k++)
                {
                    if ("01".Equals(data.configGroupList[j].configDetailList[k].detailType))
                    {
                        // Detail type "01" fills the main, backup and ESaas addresses. Test and
                        // UAT copy the main one, and a blank ESaas also falls back to it.
                        URL.SAAS_URL = PaddingUrlEnd(data.configGroupList[j].configDetailList[k].remark1);
                        URL.SAAS_URL_BACK = PaddingUrlEnd(data.configGroupList[j].configDetailList[k].remark2);
                        URL.SAAS_E_URL = PaddingUrlEnd(data.configGroupList[j].configDetailList[k].remark3);
                        URL.SAAS_UAT_URL = URL.SAAS_URL;
                        URL.SAAS_URL_TEST = URL.SAAS_URL;

                        if (string.IsNullOrEmpty(URL.SAAS_E_URL))
                        {
                            URL.SAAS_E_URL = URL.SAAS_URL;
                        }
                    }
                    //域名接口地址
                    if ("02".Equals(data.configGroupList[j].configDetailList[k].detailType))
                    {
                        // Detail type "02" fills the goods hosts used by GetSaasGoodsUrl. A blank
                        // ESaas value falls back to the main goods host.
                        URL.SAAS_URL_GOODS = PaddingUrlEnd(data.configGroupList[j].configDetailList[k].remark1);

                        URL.SAAS_E_URL_GOODS = PaddingUrlEnd(data.configGroupList[j].configDetailList[k].remark3);

                        if (string.IsNullOrEmpty(URL.SAAS_E_URL_GOODS))
                        {
                            URL.SAAS_E_URL_GOODS = URL.SAAS_URL_GOODS;
                        }
                    }
                    //同步服务地址
                    if ("03".Equals(data.configGroupList[j].configDetailList[k].detailType))
                    {
                        // Detail type "03" fills the sync addresses the same way: test and UAT
                        // copy the main one, and a blank ESaas falls back to it.
                        URL.SCTE_URL = PaddingUrlEnd(data.configGroupList[j].configDetailList[k].remark1);
                        URL.SCTE_UAT_URL = URL.SCTE_URL;
                        URL.SCTE_URL_TEST = URL.SCTE_URL;

                        URL.SCTE_E_URL = PaddingUrlEnd(data.configGroupList[j].configDetailList[k].remark3);
                        if (string.IsNullOrEmpty(URL.SCTE_E_URL))
                        {
                            URL.SCTE_E_URL = URL.SCTE_URL;
                        }
                    }
                    //企推登录
                    if ("05".Equals(data.configGroupList[j].configDetailList[k].detailType))
                    {
                        // The login and marketing bases have their trailing slashes removed,
                        // because spLoginUrl appends "/login" itself.
                        URL.SP_LOGIN_URL = RemoveUrlEnd(data.configGroupList[j].configDetailList[k].remark1);
                        URL.SP_LOGIN_URL_TEST = URL.SP_LOGIN_URL;
                    }
                    //企推营销
                    if ("06".Equals(data.configGroupList[j].configDetailList[k].detailType))
                    {
                        URL.SP_HT_URL = RemoveUrlEnd(data.configGroupList[j].configDetailList[k].remark1);
                        URL.SP_HT_URL_TEST = URL.SP_HT_URL;
                    }
                    //会员地址
                    if ("07".Equals(data.configGroupList[j].configDetailList[k].detailType))
                    {
                        URL.CRM_URL = PaddingUrlEnd(data.configGroupList[j].configDetailList[k].remark1);
                        URL.CRM_URL_TEST = URL.CRM_URL;
                    }
                    //H5地址
                    if ("10".Equals(data.configGroupList[j].configDetailList[k].detailType))
                    {
                        URL.H5_URL = PaddingUrlEnd(data.configGroupList[j].configDetailList[k].remark1);
                        URL.H5_URL_TEST = URL.H5_URL;
                    }
                }

                // Marks the saved set with the serial that fetched it, which CheckSaasConfig
                // compares at login.
                URL.APP_SN = appSn;
                saveSaasUrls();

                try
                {
                    //切换地址等待生效
                    Thread.Sleep(2000);
                    // Must run after URL has been updated, because initTermKey posts to the
                    // address built from it.
                    initTermKey();
                }
                catch (Exception exp)
                {
                    // A key failure is reported with code "KEYERROR", but the new addresses stay
                    // saved.
                    return JsonConvert.SerializeObject(new RspBase { resultCode = "KEYERROR", resultMsg = exp.Message });
                }
                break;
            }

            // "WINSUCCESS" is also returned when no "01" group is present, in which case nothing
            // beyond the pay URLs changed.
            return JsonConvert.SerializeObject(new RspBase() { resultCode = "WINSUCCESS" });
        }

        private static string PaddingUrlEnd(string url)
        {
            // Null or empty input yields an empty string, which callers check for ESaas fallbacks.
            if (string.IsNullOrEmpty(url))
            {
                return "";
            }

            if (url.EndsWith("/"))
            {
                url = url.TrimEnd(new char[] { '/' });
            }
            return url + "/";
        }

        private static string RemoveUrlEnd(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return "";
            }

            if (url.EndsWith("/"))
            {
                url = url.TrimEnd(new char[] { '/' });
            }
            return url;
        }

        /// <summary>
        /// 更新订单生成时间
        /// </summary>
        public static void UpdateCreateOrderTime()
        {
            _createTime = DateTime.Now;
        }

        /// <summary>
        /// 判断订单是否在5分钟内
        /// </summary>
        public static bool CheckCreateOrderTime()
        {
            // Strictly greater than, so after an update at time t this is true until just before t
            // plus five minutes.
            return _createTime.AddMinutes(5) > DateTime.Now;
        }

        /// <summary>
        /// 测试是否开启了事件
        /// </summary>
        public static bool CheckCefScanEvent()
        {
            IniHelper ini = new IniHelper($@"{AppDomain.CurrentDomain.BaseDirectory}\saas_bak.dat");
            // Read from the file on every call, so a change made while running takes effect at
            // once.
            return ini.ReadIniFile("saas", "scanEvent") == "1";
        }

    }
}
