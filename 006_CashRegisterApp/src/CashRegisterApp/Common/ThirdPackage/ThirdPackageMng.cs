/*
 * Manages downloadable SDK feature packages and the AI backends they hold. A package arrives as
 * JSON describing an SdkInfo, and the combination of deviceType and deviceProducer selects one of
 * three backends: ElsaRen, AceKGAi or FoodAiHelper. DownLoadPackage hands work to a thread-pool
 * worker that downloads the zip, checks its MD5, extracts it and records state "2" in sdk.ini.
 * ActivateDevice then fetches an activation code, caches it in the SQLite t_saas_cache table and
 * calls InitSdk, which records state "3" on success. The recognition, sample, camera and close
 * calls then dispatch on the same combination, and progress is shared through per-section "state"
 * and "stateMsg" keys plus an in-memory install flag guarded by s_locker.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.ThirdPackage.AceKG;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace CashRegisterApp.Common.ThirdPackage
{
    /// <summary>
    /// All members are static, so the install flags and the sdk.ini file are shared by every caller
    /// in the process, including the background download threads.
    /// </summary>
    public class ThirdPackageMng
    {
        /// <summary>
        /// 安装目录
        /// </summary>
        static string SDKDIR = AppDomain.CurrentDomain.BaseDirectory + "\\sdk";
        /// <summary>
        /// Maps a section name from GetSection to whether a download worker for that section is
        /// running. Entries are added lazily as false and are only touched under s_locker. The map
        /// lives in memory only, so after a restart every section reads as not installing.
        /// </summary>
        private static Dictionary<string, bool> DirInstallState = new Dictionary<string, bool>();
        /// <summary>
        /// Serializes all access to DirInstallState, because the download worker runs on a
        /// thread-pool thread while callers query it from elsewhere.
        /// </summary>
        private static object s_locker = new object();
        /// <summary>
        /// 下载功能包
        /// </summary>
        public static void DownLoadPackage(string data)
        {
            // Created first so that both the ini file and the zip download have a directory, even
            // on a first run.
            if (!Directory.Exists(SDKDIR))
            {
                Directory.CreateDirectory(SDKDIR);
            }
            // A JSON null literal yields no SdkInfo, and the request is then ignored.
            SdkInfo sdk = Newtonsoft.Json.JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return;
            }
            // Only device type "60" gets the AI folder prepared here; PackageZipExtract later
            // copies that type's packages beneath it.
            if ("60".Equals(sdk.deviceType) && !Directory.Exists(SDKDIR + "\\AI"))
            {
                Directory.CreateDirectory(SDKDIR + "\\AI");
            }
            IniHelper iniHelper = new IniHelper(SDKDIR + "\\sdk.ini");
            // The section includes the version, so a new version of the same package starts with
            // an empty state and is downloaded again.
            string section = GetSection(sdk);
            string state = iniHelper.ReadIniFile(section, "state");
            if (string.IsNullOrWhiteSpace(state))
            {
                state = "0";
            }
            // An empty state counts as "0"; a stored "2" (extracted) or "3" (initialized) means
            // this version is already handled, so nothing is downloaded.
            if (state != "0")
            {
                return;
            }
            StartDownLoadPackage(sdk);
        }
        /// <summary>
        /// 获取下载状态
        /// </summary>
        /// <param name="data">sdk信息</param>
        /// <param name="msg">true:获取最后一次异常日志，false:获取下载状态</param>
        /// <returns></returns>
        public static string GetPackageState(string data, bool msg)
        {
            SdkInfo sdk = Newtonsoft.Json.JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return "";
            }
            IniHelper iniHelper = new IniHelper(SDKDIR + "\\sdk.ini");
            string section = GetSection(sdk);
            // With msg set, stateMsg is returned as stored. It can be empty, because InitSdk
            // clears it before each attempt.
            if (msg)
            {
                return iniHelper.ReadIniFile(section, "stateMsg");
            }
            string state = iniHelper.ReadIniFile(section, "state");
            if (string.IsNullOrWhiteSpace(state))
            {
                state = "0";
            }
            // "1" is never written to sdk.ini. It is reported only while the stored state is still
            // "0" and the in-memory flag shows a worker running, so callers see 0 idle, 1
            // downloading, 2 extracted and 3 initialized.
            if (state == "0" && PackageInstalling(sdk))
            {
                state = "1";
            }
            return state;
        }
        /// <summary>
        /// 激活SdkInfo
        /// </summary>
        /// <returns></returns>
        public static string ActivateDevice(string data)
        {
            SdkInfo sdk = Newtonsoft.Json.JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return "功能包参数错误";
            }
            // Activation needs both the cached login and the terminal key; without either, the
            // caller is told to log in again.
            string cacheLogin = GetItem("cache_login");
            if (string.IsNullOrEmpty(cacheLogin))
            {
                return "账号已退出，请重新登录";
            }
            if (string.IsNullOrEmpty(Config.termKey))
            {
                return "账号已退出，请重新登录";
            }
            if (string.IsNullOrEmpty(sdk.deviceType))
            {
                return "功能包信息错误";
            }
            LoginInfo loginInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<LoginInfo>(cacheLogin);
            ActivateParams parm = new ActivateParams
            {
                appSn = Config.appSn,
                cashierId = loginInfo.cashierId,
                channelType = Config.channelType,
                mchntCd = loginInfo.mchntCd,
                shopId = loginInfo.shopId
            };
            // The fields are joined in alphabetical order as name=value pairs and MACed with
            // termKey. For example, appSn=A&cashierId=B&channelType=C&mchntCd=D&shopId=E is
            // signed. The fields set after the sign are not part of the signed text.
            string topack = "appSn=" + parm.appSn + "&cashierId=" + parm.cashierId + "&channelType=" + parm.channelType + "&mchntCd=" + parm.mchntCd + "&shopId=" + parm.shopId;
            parm.sign = MacHelper.Mac(Config.termKey, topack);
            parm.companyType = sdk.deviceProducer;
            parm.systemType = "WINDOWS";
            parm.appType = "Casher";
            parm.version = Config.version;
            string cgiName = "getActivationCode.action";
            string result = new Request().Post(Config.GetUrl(cgiName) + cgiName, Newtonsoft.Json.JsonConvert.SerializeObject(parm), 10000, "");
            // A network failure shows up as exception type names in the returned text. That text
            // is mapped to a retry-later message before any JSON parsing is tried.
            if (result.IndexOf("System.Net.WebException:") != -1 || result.IndexOf("System.Net.Sockets.SocketException") != -1)
            {
                return "网络错误，请稍后再试";
            }
            ActivateResult ar = Newtonsoft.Json.JsonConvert.DeserializeObject<ActivateResult>(result);
            // Any result code other than "000000", or a reply without data, returns the server
            // message, and nothing is cached.
            if (!ar.resultCode.Equals("000000") || ar.data == null)
            {
                return ar.resultMsg;
            }
            // The activation data is stored under a key without the version, so later package
            // versions of the same producer reuse it. InitSdk reads it back from this key.
            SetItem(GetActCodeSection(sdk), Newtonsoft.Json.JsonConvert.SerializeObject(ar.data));
            SetItem("aiActiveKey", ar.data.cdKey);
            string msg = "";
            // An InitSdk exception is logged and also written to stateMsg, so the status lookup
            // below reports it instead of a success.
            try
            {
                msg = InitSdk(data);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.SaasStart, "ActivateDevice", "InitSdk异常:" + ex.Message);
                IniHelper iniHelper = new IniHelper(SDKDIR + "\\sdk.ini");
                iniHelper.WriteIniFile(GetSection(sdk), "stateMsg", "激活异常:" + ex.Message);
                msg = "激活异常:" + ex.Message;
            }
            // Results are ranked in this order: state "3" means success; otherwise a non-empty
            // stateMsg is returned; otherwise InitSdk's own message is returned unless it is the
            // completion text. The 60_60 path always returns the completion text, so it reports
            // success here unless its device-active callback has stored a message.
            string state = GetPackageState(data, false);
            if (state == "3")
            {
                return "操作成功";
            }
            string stateMsg = GetPackageState(data, true);
            if (!string.IsNullOrEmpty(stateMsg))
            {
                return stateMsg;
            }
            if (!string.IsNullOrEmpty(msg) && msg != "sdk初始化完成")
            {
                return msg;
            }
            return "操作成功";
        }
        /// <summary>
        /// 初始化sdk
        /// </summary>
        public static string InitSdk(string data)
        {
            Log.Write(LogType.SaasStart, "InitSdk", data);
            SdkInfo sdk = Newtonsoft.Json.JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return "sdk未初始化完成";
            }
            // The activation code must already be cached by ActivateDevice; without it no backend
            // is started.
            string actCode = GetItem(GetActCodeSection(sdk));
            if (string.IsNullOrEmpty(actCode))
            {
                Log.Write(LogType.SaasStart, "功能包启动", "激活码不存在，功能包信息[" + GetSection(sdk) + "]");
                return "激活码不存在";
            }
            string cacheLogin = GetItem("cache_login");
            if (string.IsNullOrEmpty(cacheLogin))
            {
                return "登录信息过期";
            }
            IniHelper iniHelper = new IniHelper(SDKDIR + "\\sdk.ini");
            // A message left by an earlier attempt is cleared first, so GetPackageState(data,
            // true) reflects only this run.
            iniHelper.WriteIniFile(GetSection(sdk), "stateMsg", "");
            LoginInfo loginInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<LoginInfo>(cacheLogin);
            ActivateResultData acr = Newtonsoft.Json.JsonConvert.DeserializeObject<ActivateResultData>(actCode);

            // The key is deviceType, an underscore, then deviceProducer; for example type "60"
            // with producer "61" gives "60_61". A combination not matched below starts nothing and
            // still returns the completion text.
            if (sdk.deviceType + "_" + sdk.deviceProducer == "60_60")
            {
                // The ElsaRen key info is filled from the cached activation reply, and the shop
                // name from the login when one is present.
                ElsaRen.keyInfo.vendorCode = acr.socialCode;
                ElsaRen.keyInfo.vendorKey = acr.socialKey;
                ElsaRen.keyInfo.cdKey = acr.cdKey;
                ElsaRen.keyInfo.shopName = loginInfo == null ? "" : loginInfo.shopName;
                // Removing each handler before adding it keeps a single subscription, even though
                // InitSdk runs again from AiCameraSet and ActivateDevice.
                ElsaRen.OnGetGoodsTable -= Common_OnGetGoodsTable;
                ElsaRen.OnGetGoodsTable += Common_OnGetGoodsTable;
                ElsaRen.OnDeviceActive -= Common_OnDeviceActive;
                ElsaRen.OnDeviceActive += Common_OnDeviceActive;
                ElsaRen.SdkRun(data);
                // State "3" is written here only if SdkRun reports success at once; otherwise
                // Common_OnDeviceActive can set it later from the device result.
                if (ElsaRen.sdkInitSuccess)
                {
                    iniHelper.WriteIniFile(GetSection(sdk), "state", "3");
                }
            }
            else if (sdk.deviceType + "_" + sdk.deviceProducer == "60_61")
            {
                // The previous state decides whether the remote activation call is needed; it is
                // read before SdkRun.
                string state = iniHelper.ReadIniFile(GetSection(sdk), "state");
                Log.Write(LogType.SaasStart, "InitSdk", "当前状态state=" + state);
                if (AceKGAi.SdkRun(data))
                {
                    // Remote activation runs only while the state is not yet "3". An empty reply
                    // means success, and an exception is turned into a message so that it takes
                    // the failure branch.
                    if (state != "3")
                    {
                        AceHttpHelper help = new AceHttpHelper();
                        string res = "";
                        try
                        {
                            res = help.Activate(acr.cdKey, AppConfig.Config.appSn);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(LogType.SaasStart, "InitSdk", "激活异常:" + ex.Message);
                            res = "激活异常:" + ex.Message;
                        }
                        Log.Write(LogType.SaasStart, "InitSdk", "激活结果res=" + res);
                        if (res == "")
                        {
                            AceKGAi.sdkInitSuccess = true;
                            AceKGAi.sdkRunning = true;
                            iniHelper.WriteIniFile(GetSection(sdk), "state", "3");
                        }
                        else
                        {
                            AceKGAi.sdkInitSuccess = false;
                            iniHelper.WriteIniFile(GetSection(sdk), "stateMsg", res);
                        }

                    }
                    else if (state == "3")
                    {
                        AceKGAi.sdkInitSuccess = true;
                        AceKGAi.sdkRunning = true;
                    }
                }
            }
            else if (sdk.deviceType + "_" + sdk.deviceProducer == "60_63")
            {
                // An empty return from Init means success. This is the only branch that returns a
                // failure text directly to the caller.
                string res = FoodAiHelper.Init(false);
                if (string.IsNullOrEmpty(res))
                {
                    FoodAiHelper.sdkInitSuccess = true;
                    iniHelper.WriteIniFile(GetSection(sdk), "state", "3");
                    return "sdk初始化完成";
                }
                else
                {
                    iniHelper.WriteIniFile(GetSection(sdk), "stateMsg", res);
                    return res;
                }
            }
            return "sdk初始化完成";
        }

        /// <summary>
        /// Callback raised by ElsaRen after SdkRun. Only the two success texts mark the section "3"
        /// and clear stateMsg; any other text is stored as stateMsg for GetPackageState(data,
        /// true).
        /// </summary>
        private static void Common_OnDeviceActive(string data, string resultMsg)
        {
            SdkInfo sdk = Newtonsoft.Json.JsonConvert.DeserializeObject<SdkInfo>(data);
            IniHelper iniHelper = new IniHelper(SDKDIR + "\\sdk.ini");
            if ("设备信息获取成功".Equals(resultMsg) || "设备激活成功".Equals(resultMsg))
            {
                iniHelper.WriteIniFile(GetSection(sdk), "state", "3");
                iniHelper.WriteIniFile(GetSection(sdk), "stateMsg", "");
                return;
            }
            iniHelper.WriteIniFile(GetSection(sdk), "stateMsg", resultMsg);
        }

        /// <summary>
        /// 识别
        /// </summary>
        /// <returns></returns>
        public static string AiMatching(string data, int globalWeight)
        {
            // Returns a JSON reply. A null SdkInfo and any type other than 60_60 or 60_61 give the
            // same ErrUnknown reply, so 60_63 has no recognition path here.
            SdkInfo sdk = Newtonsoft.Json.JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return new EvdaRen.ElsaRenSDK.Model.AiMatchingReply()
                {
                    Status = new EvdaRen.ElsaRenSDK.Model.PublicReply()
                    {
                        Code = EvdaRen.ElsaRenSDK.Model.ReplyCodeType.ErrUnknown,
                        Msg = "功能包参数错误"
                    }
                }.ToJson();
            }
            switch (sdk.deviceType + "_" + sdk.deviceProducer)
            {
                case "60_60":
                    // globalWeight is passed on only to the ElsaRen backend.
                    return ElsaRen.AiMatching(globalWeight);
                case "60_61":
                    return AceKGAi.AiMatching();
            }
            return new EvdaRen.ElsaRenSDK.Model.AiMatchingReply()
            {
                Status = new EvdaRen.ElsaRenSDK.Model.PublicReply()
                {
                    Code = EvdaRen.ElsaRenSDK.Model.ReplyCodeType.ErrUnknown,
                    Msg = "功能包参数错误"
                }
            }.ToJson();
        }
        /// <summary>
        /// 添加样本
        /// </summary>
        public static void AiMark(string data, string aiMarkParams)
        {
            SdkInfo sdk = Newtonsoft.Json.JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return;
            }
            string type = sdk.deviceType + "_" + sdk.deviceProducer;
            // Combinations other than 60_60 and 60_61 are ignored without any reply.
            switch (type)
            {
                case "60_60":
                    ElsaRen.AiMark(aiMarkParams);
                    break;
                case "60_61":
                    AceKGAi.AiMark(aiMarkParams);
                    break;
            }
        }
        /// <summary>
        /// SaasPlu信息同步到sqlpu表
        /// </summary>
        public static void AiPluSync(string data)
        {
            SdkInfo sdk = Newtonsoft.Json.JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return;
            }
            string type = sdk.deviceType + "_" + sdk.deviceProducer;
            // Only the ElsaRen backend takes part in the goods sync.
            if (type == "60_60")
            {
                ElsaRen.PluSync();
            }
        }
        /// <summary>
        /// 设置摄像头
        /// </summary>
        public static string AiCameraSet(string data)
        {
            SdkInfo sdk = Newtonsoft.Json.JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return "功能包参数错误";
            }
            string type = sdk.deviceType + "_" + sdk.deviceProducer;
            switch (type)
            {
                case "60_60":
                    // When the backend is not ready, InitSdk is started and a please-wait message
                    // is returned, so the caller is expected to retry. ElsaRen is tested through
                    // sdkRunning, while AceKGAi is tested through sdkInitSuccess.
                    if (!ElsaRen.sdkRunning)
                    {
                        InitSdk(data);
                        return "正在启动AI服务，请稍等一会再试";
                    }
                    return ElsaRen.AiCameraSet();
                case "60_61":
                    if (!AceKGAi.sdkInitSuccess)
                    {
                        InitSdk(data);
                        return "正在启动AI服务，请稍等一会再试";
                    }
                    return AceKGAi.AiCameraSet();
                case "60_63":
                    // The food backend is not restarted from here. It returns an empty string once
                    // it is ready.
                    if (!FoodAiHelper.sdkInitSuccess)
                    {
                        return "正在启动AI服务，请稍等一会再试";
                    }
                    return "";
            }
            return "暂不支持的功能包";
        }
        /// <summary>
        /// 关闭sdk
        /// </summary>
        public static void CloseSdkRun(SdkInfo sdk)
        {
            // sdk must be non-null here. The download worker calls this just before extraction
            // writes into the backend's folder.
            string type = sdk.deviceType + "_" + sdk.deviceProducer;
            switch (type)
            {
                case "60_60":
                    ElsaRen.Close();
                    break;
                case "60_61":
                    AceKGAi.Close();
                    break;
                case "60_63":
                    FoodAiHelper.Close();
                    break;
            }
        }
        /// <summary>
        /// 同步AI文件
        /// </summary>
        public static string SyncAiFile(string ip)
        {
            try
            {
                //1.连接终端AI服务，下载AI文件包
                string url = "http://" + ip + ":16868/getAiFile";
                string packagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "CyraTro", "matchingNew.zip");
                // Any zip from an earlier sync is removed before downloading.
                if (File.Exists(packagePath))
                {
                    File.Delete(packagePath);
                }
                DownLoadHelper.DownLoadFile(url, packagePath);
                //2.拷贝文件到AI样本目录
                string tempPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "CyraTro", "matchingNew");
                string matchingPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "CyraTro", "matching");
                // The temporary folder is cleared because ZipFile.ExtractToDirectory throws when a
                // file it writes already exists.
                if (System.IO.Directory.Exists(tempPath))
                {
                    System.IO.Directory.Delete(tempPath, true);
                }
                ZipFile.ExtractToDirectory(packagePath, tempPath);
                // The new files are merged into the matching folder; any exception in the steps
                // above gives the generic failure message.
                FileHelper.CopyFolder(tempPath, matchingPath);
                return "同步成功";
            }
            catch (Exception ex)
            {
                Log.Write(LogType.AppErr, "同步AI文件", ex.Message + ex.InnerException);
                return "同步失败，请检查网络后重试";
            }
        }

        /// <summary>
        /// Given to ElsaRen through OnGetGoodsTable; it returns every row of t_saas_goods as the
        /// first table of the result set.
        /// </summary>
        private static DataTable Common_OnGetGoodsTable()
        {
            return SqliteAccess.ExecuteDataSet("select * from t_saas_goods").Tables[0];
        }

        /// <summary>
        /// 开启线程下载文件
        /// </summary>
        private static void StartDownLoadPackage(SdkInfo sdk)
        {
            // A running worker for the same section makes this a no-op. The flag itself is set
            // only inside the worker, by PackageInstallStart.
            if (PackageInstalling(sdk))
            {
                return;
            }
            // The SdkInfo is passed as the work item state and cast back inside the worker.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                SdkInfo packageInfo = obj as SdkInfo;
                PackageInstallStart(packageInfo);
                try
                {
                    // A zip already on disk with a matching MD5 is reused without downloading. A
                    // mismatched zip is deleted by PackageZipCheck before the download.
                    bool checkCodeSuccess = PackageZipCheck(packageInfo);
                    if (!checkCodeSuccess)
                    {
                        string packagePath = SDKDIR + "\\" + GetSection(packageInfo) + ".zip";
                        // The file is saved under the section name, so each version has its own
                        // zip, and it is checked again after the download.
                        DownLoadHelper.DownLoadFile(packageInfo.versionUrl, packagePath);
                        checkCodeSuccess = PackageZipCheck(packageInfo);
                    }
                    // When the checksum still fails, the state stays "0", so a later
                    // DownLoadPackage starts over.
                    if (checkCodeSuccess)
                    {
                        CloseSdkRun(packageInfo);
                        if (PackageZipExtract(packageInfo))
                        {
                            IniHelper iniHelper = new IniHelper(SDKDIR + "\\sdk.ini");
                            // State "2" is recorded only after a successful extraction; InitSdk
                            // later moves it to "3".
                            iniHelper.WriteIniFile(GetSection(packageInfo), "state", "2");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(LogType.AppErr, "功能包下载", ex.Message);
                }
                // The flag is cleared after both success and failure, so GetPackageState stops
                // reporting "1" and a new download can be queued.
                PackageInstallEnd(packageInfo);
            }, sdk);
        }

        /// <summary>
        /// 获取sdk缓存里的version版本容器名
        /// </summary>
        /// <param name="sdk"></param>
        /// <returns></returns>
        private static string GetSection(SdkInfo sdk)
        {
            // For example, deviceType "60", deviceProducer "61" and version "1.2" give
            // "t_60_p_61_1.2". The result is used as the sdk.ini section, the zip name, the
            // temporary folder name and the DirInstallState key.
            return "t_" + sdk.deviceType + "_p_" + sdk.deviceProducer + "_" + sdk.version;
        }
        private static string GetActCodeSection(SdkInfo sdk)
        {
            // This key has no version, so one activation code serves every version from the same
            // type and producer.
            return "t_" + sdk.deviceType + "_p_" + sdk.deviceProducer + "_actcode";
        }
        private static bool PackageInstalling(SdkInfo sdk)
        {
            string section = GetSection(sdk);
            lock (s_locker)
            {
                // Sections not seen before are added as not installing, so the indexer below never
                // misses.
                if (!DirInstallState.ContainsKey(section))
                {
                    DirInstallState.Add(section, false);
                }
                return DirInstallState[section];
            }
        }
        private static void PackageInstallStart(SdkInfo sdk)
        {
            string section = GetSection(sdk);
            lock (s_locker)
            {
                if (!DirInstallState.ContainsKey(section))
                {
                    DirInstallState.Add(section, false);
                }
                DirInstallState[section] = true;
            }
        }
        private static void PackageInstallEnd(SdkInfo sdk)
        {
            string section = GetSection(sdk);
            lock (s_locker)
            {
                if (!DirInstallState.ContainsKey(section))
                {
                    DirInstallState.Add(section, false);
                }
                DirInstallState[section] = false;
            }
        }

        /// <summary>
        /// A missing zip returns false without logging. A zip whose hash is missing or unequal to
        /// checkCode is logged and deleted, so the next attempt downloads it again.
        /// </summary>
        private static bool PackageZipCheck(SdkInfo sdk)
        {
            string packagePath = SDKDIR + "\\" + GetSection(sdk) + ".zip";
            if (File.Exists(packagePath))
            {
                string md5 = GetMD5HashFromFile(packagePath);
                // The hash is lowercase hex and Equals compares by case, so checkCode must also be
                // lowercase to match.
                if (string.IsNullOrEmpty(md5) || !md5.Equals(sdk.checkCode))
                {
                    Log.Write(LogType.AppErr, "功能包下载", string.Format("文件已存在，校验失败！md5=[{0}],checkCode=[{1}]", md5, sdk.checkCode));
                    File.Delete(packagePath);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        private static bool PackageZipExtract(SdkInfo sdk)
        {
            string packagePath = SDKDIR + "\\" + GetSection(sdk) + ".zip";
            // The extraction goes into a temporary folder named after the section. It is cleared
            // first because ExtractToDirectory throws on existing files.
            string packageTemp = SDKDIR + "\\" + GetSection(sdk);
            if (Directory.Exists(packageTemp))
            {
                Directory.Delete(packageTemp, true);
            }
            try
            {
                ZipFile.ExtractToDirectory(packagePath, packageTemp);
            }
            catch (Exception ex)
            {
                Log.Write(LogType.AppErr, "功能包安装", "解压失败：" + ex.Message);
                // A failed extraction returns false, so the worker does not record state "2".
                return false;
            }
            string deviceTypePath = "";
            string type = sdk.deviceType + "_" + sdk.deviceProducer;
            switch (type)
            {
                case "60_60":
                    deviceTypePath = "\\AI\\CyraTro";
                    break;
                case "60_61":
                    deviceTypePath = "\\AI\\YuanMang";
                    break;
                case "60_63":
                    deviceTypePath = "\\AI\\YuanMangFood";
                    break;
                // Combinations not listed are copied under an Unknown folder rather than rejected.
                default:
                    deviceTypePath = "\\Unknown";
                    break;
            }
            // The temporary folder is removed after the copy, but the zip is kept so a later
            // PackageZipCheck can reuse it.
            CopyDirectory(packageTemp, SDKDIR + deviceTypePath);
            Directory.Delete(packageTemp, true);
            return true;

        }


        /// <summary>
        /// Merges srcPath into destPath recursively. Same-name files are overwritten, and files
        /// found only in the destination are left in place.
        /// </summary>
        private static void CopyDirectory(string srcPath, string destPath)
        {
            if (!Directory.Exists(destPath))//判断目标目录是否存在如果不存在则新建之
            {
                Directory.CreateDirectory(destPath);
            }
            DirectoryInfo dir = new DirectoryInfo(srcPath);//指定文件夹面的文件和文件信息
            FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //获取目录下（不包含子目录）的文件和子目录
            foreach (FileSystemInfo fsinfo in fileinfo)
            {
                if (fsinfo is DirectoryInfo)     //判断是否为文件夹
                {
                    if (!Directory.Exists(destPath + "\\" + fsinfo.Name))
                    {
                        Directory.CreateDirectory(destPath + "\\" + fsinfo.Name);//目标目录下不存在此文件夹即创建子文件夹
                    }
                    CopyDirectory(fsinfo.FullName, destPath + "\\" + fsinfo.Name);//递归调用复制子文件夹
                }
                else
                {
                    File.Copy(fsinfo.FullName, destPath + "\\" + fsinfo.Name, true);      //不是文件夹即复制文件，true表示可以覆盖同名文件
                }
            }
        }


        /// <summary>
        /// MD5 yields 16 bytes, which become 32 lowercase hex characters through "x2". Any failure
        /// returns null, and PackageZipCheck treats that as a mismatch.
        /// </summary>
        private static string GetMD5HashFromFile(string fileName)
        {
            try
            {
                FileStream file = new FileStream(fileName, System.IO.FileMode.Open);
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// 设置缓存
        /// </summary>
        private static string SetItem(string key, string value)
        {
            string sql = string.Empty;
            string querySql = string.Empty;

            // Single quotes are doubled so the text fits inside the quoted SQL literals; for
            // example a'b becomes a''b.
            string k = key.Replace("'", "''");
            // A null value is stored as an empty string.
            string v = (value ?? "").Replace("'", "''");

            querySql = "select k from t_saas_cache where k = '" + k + "'";
            object q = SqliteAccess.ExecuteScalar(querySql);
            // The statement is an insert when the key is absent or holds an empty value, and an
            // update otherwise.
            if (q == null || string.IsNullOrEmpty(q.ToString()))
            {
                sql = "insert into t_saas_cache(k,v) values('" + k + "','" + v + "')";
            }
            else
            {
                sql = "update t_saas_cache set v='" + v + "' where k='" + k + "'";
            }

            // The number of affected rows is returned as text.
            string result = SqliteAccess.ExecuteNonQuery(sql).ToString();

            return result;
        }
        /// <summary>
        /// 获取缓存
        /// </summary>
        private static string GetItem(string key)
        {
            string sql = string.Empty;

            string k = key.Replace("'", "''");

            sql = "select v from t_saas_cache where k = '" + k + "'";
            object q = SqliteAccess.ExecuteScalar(sql);

            // A missing key and a stored empty value both come back as an empty string, and
            // callers test for this with IsNullOrEmpty.
            if (q != null)
            {
                return q.ToString();
            }

            return "";
        }
    }
}
