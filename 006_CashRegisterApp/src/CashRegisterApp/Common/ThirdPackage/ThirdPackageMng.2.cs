/*
 * Manages optional AI add-on packages kept under an sdk folder beside the application. It
 * downloads a zip for each package, checks the zip's MD5, unpacks it into a shared AI directory,
 * requests an activation code, and starts, queries or shuts down the matching engine. Each public
 * entry point takes the package description as JSON, deserialises it to SdkInfo and builds a
 * section name from deviceType, deviceProducer and version. That name keys both the sdk.ini record
 * (state, stateMsg) and the in-memory install flags, which are guarded by s_locker. Activation
 * codes and login data are read and written in the t_saas_cache table through GetItem and SetItem,
 * and engine calls are dispatched on the deviceType_deviceProducer string.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.ThirdPackage.AceKG;
using CashRegisterApp.Common.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using EvdaRen.ElsaRenSDK.Model;

namespace CashRegisterApp.Common.ThirdPackage
{
    /// <summary>
    /// 第三方功能包管理类
    /// </summary>
    public class ThirdPackageMng
    {
        /// <summary>
        /// SDK目录
        /// </summary>
        static string SDKDIR = AppDomain.CurrentDomain.BaseDirectory + "\\sdk";

        /// <summary>
        /// 安装状态字典
        /// </summary>
        static Dictionary<string, bool> DirInstallState = new Dictionary<string, bool>();

        /// <summary>
        /// 线程锁
        /// </summary>
        static readonly object s_locker = new object();

        /// <summary>
        /// 下载第三方包
        /// </summary>
        /// <param name="data"></param>
        public static void DownLoadPackage(string data)
        {
            // The sdk root is created first so that the ini file and the zip downloads written
            // below have a folder to land in.
            if (!Directory.Exists(SDKDIR))
            {
                Directory.CreateDirectory(SDKDIR);
            }
            // A null result, for example from the JSON text null, ends the call quietly; malformed
            // JSON throws from JsonConvert and is not caught here.
            SdkInfo sdk = JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return;
            }
            // Packages of deviceType 60 are unpacked into subfolders of the common AI folder by
            // PackageZipExtract, so that folder is prepared here.
            if ("60".Equals(sdk.deviceType))
            {
                //统一AI目录
                if (!Directory.Exists(SDKDIR + "\\AI"))
                {
                    Directory.CreateDirectory(SDKDIR + "\\AI");
                }
            }
            IniHelper ini = new IniHelper(SDKDIR + "\\sdk.ini");
            //包标识
            string tag = GetSection(sdk);
            //0-未开始 1-下载或安装中 2-安装完成 3-激活完成
            string state = ini.ReadIniFile(tag, "state");
            // A missing state counts as 0, meaning not started.
            if (string.IsNullOrWhiteSpace(state))
            {
                state = "0";
            }
            // Only state 0 goes on to download. A package already at 2 or 3 for the same version
            // is left alone, while a new version gets a new section and starts again from 0.
            if (state != "0")
            {
                return;
            }
            // Returns at once; the download and install run on a thread-pool worker.
            StartDownLoadPackage(sdk);
        }

        /// <summary>
        /// 获取功能包安装状态
        /// </summary>
        /// <param name="data">功能包参数</param>
        /// <param name="msg">0-安装状态 1-状态消息</param>
        public static string GetPackageState(string data, bool msg)
        {
            SdkInfo sdk = JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return "";
            }
            IniHelper ini = new IniHelper(SDKDIR + "\\sdk.ini");
            //包标识
            string tag = GetSection(sdk);
            if (msg)
            {
                // With msg set, the last stored status message for this package version is
                // returned instead of the state code.
                return ini.ReadIniFile(tag, "stateMsg");
            }
            else 
            {
                string state = ini.ReadIniFile(tag, "state");
                if (string.IsNullOrWhiteSpace(state))
                {
                    state = "0";
                }
                // The installing flag lives only in memory, so ini state 0 while a worker is
                // running is reported as 1. After the worker ends, the value read back is 2 if
                // extraction succeeded, otherwise 0 again.
                if ("0".Equals(state) && PackageInstalling(sdk))
                {
                    state = "1";
                }
                return state;
            }
        }

        /// <summary>
        /// 激活设备
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ActivateDevice(string data)
        {
            SdkInfo sdk = JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return "功能包参数错误";
            }
            // Both the cached login and Config.termKey must be present; if either is missing, the
            // user is told to log in again.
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
            LoginInfo loginInfo = JsonConvert.DeserializeObject<LoginInfo>(cacheLogin);
            ActivateParams param = new ActivateParams();
            param.appSn = Config.appSn;
            param.cashierId = loginInfo.cashierId;
            param.channelType = Config.channelType;
            param.mchntCd = loginInfo.mchntCd;
            param.shopId = loginInfo.shopId;
            // The signed text joins appSn, cashierId, channelType, mchntCd and shopId as key=value
            // pairs with & in that fixed order. companyType, systemType, appType and version are
            // set after signing and are not part of the signed text.
            string preSign = "appSn=" + param.appSn + "&cashierId=" + param.cashierId
                + "&channelType=" + param.channelType + "&mchntCd=" + param.mchntCd
                + "&shopId=" + param.shopId + "";
            param.sign = MacHelper.Mac(Config.termKey, preSign);
            param.companyType = sdk.deviceProducer;
            param.systemType = "WINDOWS";
            param.appType = "Casher";
            param.version = Config.version;
            string api = "getActivationCode.action";
            // The server address comes from Config.GetUrl for this action name, and the signed
            // parameters are posted as JSON.
            string json = new Request().Post(Config.GetUrl(api) + api, JsonConvert.SerializeObject(param), 10000, "");
            // A reply containing the WebException or SocketException type name is treated as a
            // network failure before any JSON parsing.
            if (json.IndexOf("System.Net.WebException:") != -1 || json.IndexOf("System.Net.Sockets.SocketException") != -1)
            {
                return "网络错误，请稍后再试";
            }
            ActivateResult res = JsonConvert.DeserializeObject<ActivateResult>(json);
            // Any result code other than "000000", or a reply without data, returns the server's
            // resultMsg unchanged.
            if (!res.resultCode.Equals("000000") || res.data == null)
            {
                return res.resultMsg;
            }
            // The activation data is stored under a key without the version, so the same code
            // serves later versions of the package. The cdKey alone is also kept under
            // aiActiveKey, and the engine is then started from the same JSON.
            SetItem(GetActCodeSection(sdk), JsonConvert.SerializeObject(res.data));
            SetItem("aiActiveKey", res.data.cdKey);
            //启动sdk
            InitSdk(data);
            return "操作成功";
        }

        /// <summary>
        /// 初始化sdk
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string InitSdk(string data)
        {
            LogManager.Log.Write(LogType.debug_float, "InitSdk", data);
            SdkInfo sdk = JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return "sdk未初始化完成";
            }
            // Starting needs the activation data saved by ActivateDevice; without it, nothing is
            // written to sdk.ini.
            string actCode = GetItem(GetActCodeSection(sdk));
            if (string.IsNullOrEmpty(actCode))
            {
                LogManager.Log.Write(LogType.debug_float, "功能包启动", "激活码不存在，功能包信息[" + GetSection(sdk) + "]");
                return "激活码不存在";
            }
            string cacheLogin = GetItem("cache_login");
            if (string.IsNullOrEmpty(cacheLogin))
            {
                return "登录信息过期";
            }
            IniHelper ini = new IniHelper(SDKDIR + "\\sdk.ini");
            //清空消息
            ini.WriteIniFile(GetSection(sdk), "stateMsg", "");
            LoginInfo loginInfo = JsonConvert.DeserializeObject<LoginInfo>(cacheLogin);
            ActivateResultData actInfo = JsonConvert.DeserializeObject<ActivateResultData>(actCode);
            switch (sdk.deviceType + "_" + sdk.deviceProducer)
            {
                //EvdaRen
                case "60_60":
                    // Codes from the activation data are copied into ElsaRen.keyInfo before
                    // SdkRun; shopName falls back to empty when the login JSON deserialises to
                    // null.
                    ElsaRen.keyInfo.vendorCode = actInfo.socialCode;
                    ElsaRen.keyInfo.vendorKey = actInfo.socialKey;
                    ElsaRen.keyInfo.cdKey = actInfo.cdKey;
                    ElsaRen.keyInfo.shopName = loginInfo == null ? "" : loginInfo.shopName;
                    // Each handler is removed before it is added, so repeated InitSdk calls leave
                    // exactly one subscription; removing a handler that was never added has no
                    // effect on a C# event.
                    ElsaRen.OnGetGoodsTable -= new ElsaRen.GetGoodsTableHandler(Common_OnGetGoodsTable);
                    ElsaRen.OnGetGoodsTable += new ElsaRen.GetGoodsTableHandler(Common_OnGetGoodsTable);
                    ElsaRen.OnDeviceActive -= new ElsaRen.DeviceActiveHandler(Common_OnDeviceActive);
                    ElsaRen.OnDeviceActive += new ElsaRen.DeviceActiveHandler(Common_OnDeviceActive);
                    ElsaRen.SdkRun(data);
                    // State 3 is written here only if SdkRun has already reported success;
                    // otherwise Common_OnDeviceActive may set it later when the activation
                    // callback arrives.
                    if (ElsaRen.sdkInitSuccess == true)
                    {
                        ini.WriteIniFile(GetSection(sdk), "state", "3");
                    }
                    break;
                //正芒
                case "60_61":
                    // The state is read before SdkRun so that the branch below can tell whether
                    // online activation has already been done for this version.
                    string curState = ini.ReadIniFile(GetSection(sdk), "state");
                    LogManager.Log.Write(LogType.debug_float, "InitSdk", "当前状态state=" + curState);
                    // Only a true return from SdkRun leads on to activation or to setting the
                    // flags; with false, nothing further happens here.
                    bool isError = AceKGAi.SdkRun(data);
                    if (isError) 
                    {
                        // Before state 3, the cdKey and appSn are sent through AceHttpHelper. An
                        // empty reply counts as success and marks the engine started and the
                        // package activated; any other reply leaves sdkInitSuccess false.
                        if (curState != "3")
                        {
                            AceHttpHelper http = new AceHttpHelper();
                            string res = http.Activate(actInfo.cdKey, Config.appSn);
                            LogManager.Log.Write(LogType.debug_float, "InitSdk", "激活结果res=" + res);
                            if (res == "")
                            {
                                AceKGAi.sdkInitSuccess = true;
                                AceKGAi.sdkRunning = true;
                                ini.WriteIniFile(GetSection(sdk), "state", "3");
                            }
                            else 
                            {
                                AceKGAi.sdkInitSuccess = false;
                            }
                        }
                        else 
                        {
                            // Already activated: the network call is skipped and only the
                            // in-memory flags are set.
                            if (curState == "3")
                            {
                                AceKGAi.sdkInitSuccess = true;
                                AceKGAi.sdkRunning = true;
                            }
                        }
                    }
                    break;
                //天波功能包
                case "60_63":
                    // An empty string from FoodAiHelper.Init means success; any other text is both
                    // stored as stateMsg and returned. This case returns directly, unlike the
                    // others.
                    string initRes = FoodAiHelper.Init(false);
                    if (string.IsNullOrEmpty(initRes))
                    {
                        FoodAiHelper.sdkInitSuccess = true;
                        ini.WriteIniFile(GetSection(sdk), "state", "3");
                        return "sdk初始化完成";
                    }
                    else 
                    {
                        ini.WriteIniFile(GetSection(sdk), "stateMsg", initRes);
                        return initRes;
                    }
            }
            // Reached for 60_60, 60_61 and unknown combinations whatever the outcome, so callers
            // learn the real result through GetPackageState.
            return "sdk初始化完成";
        }

        /// <summary>
        /// 功能包激活事件
        /// </summary>
        /// <param name="data"></param>
        /// <param name="resultMsg"></param>
        private static void Common_OnDeviceActive(string data, string resultMsg)
        {
            // Raised by ElsaRen with the package JSON. Exactly two messages count as success: they
            // set state 3 and clear the message. Any other text is stored as stateMsg and leaves
            // state as it was.
            SdkInfo sdk = JsonConvert.DeserializeObject<SdkInfo>(data);
            IniHelper ini = new IniHelper(SDKDIR + "\\sdk.ini");
            if ("设备信息获取成功".Equals(resultMsg) || "设备激活成功".Equals(resultMsg))
            {
                ini.WriteIniFile(GetSection(sdk), "state", "3");
                ini.WriteIniFile(GetSection(sdk), "stateMsg", "");
            }
            else
            {
                ini.WriteIniFile(GetSection(sdk), "stateMsg", resultMsg);
            }
        }

        /// <summary>
        /// Ai识物
        /// </summary>
        /// <param name="data">功能包参数</param>
        /// <param name="globalWeight">全局称重</param>
        public static string AiMatching(string data, int globalWeight)
        {
            // Returns a JSON reply in every case. Null input and unsupported combinations,
            // including 60_63, give the same ErrUnknown reply, and only the 60_60 engine receives
            // globalWeight.
            SdkInfo sdk = JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return new AiMatchingReply()
                {
                    Status = new PublicReply()
                    {
                        Code = ReplyCodeType.ErrUnknown,
                        Msg = "功能包参数错误"
                    }
                }.ToJson();
            }
            switch (sdk.deviceType + "_" + sdk.deviceProducer)
            {
                //EvdaRen
                case "60_60":
                    return ElsaRen.AiMatching(globalWeight);
                //正芒
                case "60_61":
                    return AceKGAi.AiMatching();
                default:
                    return new AiMatchingReply()
                        {
                            Status = new PublicReply()
                            {
                                Code = ReplyCodeType.ErrUnknown,
                                Msg = "功能包参数错误"
                            }
                        }.ToJson();
            }
        }

        /// <summary>
        /// Passes marking parameters to the 60_60 or 60_61 engine; null input or any other
        /// combination does nothing.
        /// </summary>
        public static void AiMark(string data, string aiMarkParams)
        {
            SdkInfo sdk = JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return;
            }
            switch (sdk.deviceType + "_" + sdk.deviceProducer)
            {
                //EvdaRen
                case "60_60":
                    ElsaRen.AiMark(aiMarkParams);
                    break;
                //正芒
                case "60_61":
                    AceKGAi.AiMark(aiMarkParams);
                    break;
            }
        }

        /// <summary>
        /// Ai同步商品
        /// </summary>
        /// <param name="data"></param>
        public static void AiPluSync(string data)
        {
            // Goods sync exists only for 60_60; other combinations are ignored without a reply.
            SdkInfo sdk = JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return;
            }
            switch (sdk.deviceType + "_" + sdk.deviceProducer)
            {
                //EvdaRen
                case "60_60":
                    ElsaRen.PluSync();
                    break;
            }
        }

        /// <summary>
        /// 获取感应引擎摄像头信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string AiCameraSet(string data)
        {
            // When the engine is not ready, InitSdk is run inline and the caller is asked to
            // retry. 60_60 tests sdkRunning while 60_61 tests sdkInitSuccess, and 60_63 never
            // starts itself here and returns an empty string once ready.
            SdkInfo sdk = JsonConvert.DeserializeObject<SdkInfo>(data);
            if (sdk == null)
            {
                return "功能包参数错误";
            }
            switch (sdk.deviceType + "_" + sdk.deviceProducer)
            {
                //EvdaRen
                case "60_60":
                    if (!ElsaRen.sdkRunning)
                    {
                        InitSdk(data);
                        return "正在启动AI服务，请稍等一会再试";
                    }
                    return ElsaRen.AiCameraSet();
                //正芒
                case "60_61":
                    if (!AceKGAi.sdkInitSuccess)
                    {
                        InitSdk(data);
                        return "正在启动AI服务，请稍等一会再试";
                    }
                    return AceKGAi.AiCameraSet();
                case "60_63":
                    if (!FoodAiHelper.sdkInitSuccess)
                    {
                        return "正在启动AI服务，请稍等一会再试";
                    }
                    return "";
                default:
                    return "暂不支持的功能包";
            }
        }

        /// <summary>
        /// 关闭功能包
        /// </summary>
        /// <param name="sdk"></param>
        public static void CloseSdkRun(SdkInfo sdk)
        {
            // StartDownLoadPackage calls this before extraction, so the running engine of the same
            // kind is stopped before its folder is overwritten. sdk must not be null.
            switch (sdk.deviceType + "_" + sdk.deviceProducer)
            {
                //EvdaRen
                case "60_60":
                    ElsaRen.Close();
                    break;
                //正芒
                case "60_61":
                    AceKGAi.Close();
                    break;
                case "60_63":
                    FoodAiHelper.Close();
                    break;
            }
        }

        /// <summary>
        /// 同步AI原生文件
        /// </summary>
        /// <returns></returns>
        public static string SyncAiFile(string ip)
        {
            try
            {
                // The AI files are fetched as a zip over HTTP from port 16868 on the given host.
                string url = "http://" + ip + ":16868/getAiFile";
                string zipPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "CyraTro", "matchingNew.zip");
                // Any earlier zip is deleted first so that a failed download cannot leave an old
                // archive to be unpacked.
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
                DownLoadHelper.DownLoadFile(url, zipPath);
                string targetPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "CyraTro", "matchingNew");
                string oldPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "CyraTro", "matching");
                // ZipFile.ExtractToDirectory fails if a destination file already exists, so the
                // staging folder is cleared before extracting.
                if (Directory.Exists(targetPath))
                {
                    Directory.Delete(targetPath, true);
                }
                ZipFile.ExtractToDirectory(zipPath, targetPath);
                // The freshly unpacked files are copied from matchingNew into the matching folder.
                FileHelper.CopyFolder(targetPath, oldPath);
                return "同步成功";
            }
            catch (Exception e)
            {
                // Any download, extract or copy error is logged and reported as a single failure
                // message.
                LogManager.Log.Write(LogType.error_exit, "同步AI文件", e.Message + e.InnerException);
                return "同步失败，请检查网络后重试";
            }
        }

        /// <summary>
        /// 获取商品列表
        /// </summary>
        /// <returns></returns>
        private static DataTable Common_OnGetGoodsTable()
        {
            // Supplies ElsaRen with every row of t_saas_goods when it raises OnGetGoodsTable;
            // Tables[0] is the only result set of that query.
            return SqliteAccess.ExecuteDataSet("select * from t_saas_goods").Tables[0];
        }

        /// <summary>
        /// 异步下载
        /// </summary>
        /// <param name="sdk"></param>
        private static void StartDownLoadPackage(SdkInfo sdk)
        {
            // 安装锁，串行化执行安装逻辑
            if (PackageInstalling(sdk))
            {
                // Returns when the in-memory flag for this section is already set.
                return;
            }
            // The SdkInfo travels to the worker as the state object and is cast back there.
            ThreadPool.QueueUserWorkItem(obj => {
                SdkInfo info = obj as SdkInfo;
                // The flag is set inside the worker; from here, GetPackageState reports 1 while
                // ini state is still 0.
                PackageInstallStart(info);
                try
                {
                    // A zip already on disk whose MD5 matches checkCode is reused without
                    // downloading. A mismatched zip has already been deleted by PackageZipCheck,
                    // so it is fetched from versionUrl to the same path and checked again.
                    bool check = PackageZipCheck(info);
                    if (!check)
                    {
                        // 不存在或文件校验失败，执行下载
                        string zipFile = SDKDIR + "\\" + GetSection(info) + ".zip";
                        DownLoadHelper.DownLoadFile(info.versionUrl, zipFile);
                        check = PackageZipCheck(info);
                    }
                    // If the second check also fails, ini state stays 0, and a later
                    // DownLoadPackage call tries again.
                    if (check)
                    {
                        // 关闭SDK
                        CloseSdkRun(info);
                        if (PackageZipExtract(info))
                        {
                            IniHelper ini = new IniHelper(SDKDIR + "\\sdk.ini");
                            // State 2 is recorded only after extraction and the copy into the AI
                            // folder finish.
                            ini.WriteIniFile(GetSection(info), "state", "2");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Log.Write(LogType.error_exit, "功能包下载", ex.Message);
                }
                // Placed outside the try so that the flag is cleared after success, after failure
                // and after a logged exception.
                PackageInstallEnd(info);
            }, sdk);
        }

        /// <summary>
        /// 获取包目录名
        /// </summary>
        /// <param name="sdk"></param>
        /// <returns></returns>
        private static string GetSection(SdkInfo sdk)
        {
            // Example: deviceType "60", deviceProducer "61", version "1.0.2" gives
            // "t_60_p_61_1.0.2". The same name serves as the ini section, the install-flag key,
            // the zip file name and the extract folder name.
            return "t_" + sdk.deviceType + "_p_" + sdk.deviceProducer + "_" + sdk.version;
        }

        /// <summary>
        /// 获取激活码key
        /// </summary>
        /// <param name="sdk"></param>
        /// <returns></returns>
        private static string GetActCodeSection(SdkInfo sdk)
        {
            // The version is left out, so "60" and "61" give "t_60_p_61_actcode" for every
            // version.
            return "t_" + sdk.deviceType + "_p_" + sdk.deviceProducer + "_actcode";
        }

        /// <summary>
        /// 包是否正在安装
        /// </summary>
        /// <param name="sdk"></param>
        private static bool PackageInstalling(SdkInfo sdk)
        {
            string tag = GetSection(sdk);
            lock (s_locker)
            {
                // A section never seen before is added as false, so the first query answers not
                // installing. All dictionary access is under s_locker because worker threads and
                // callers share it.
                if (!DirInstallState.ContainsKey(tag))
                {
                    DirInstallState.Add(tag, false);
                }
                return DirInstallState[tag];
            }
        }

        /// <summary>
        /// 包开始安装
        /// </summary>
        /// <param name="sdk"></param>
        private static void PackageInstallStart(SdkInfo sdk)
        {
            string tag = GetSection(sdk);
            lock (s_locker)
            {
                if (!DirInstallState.ContainsKey(tag))
                {
                    DirInstallState.Add(tag, false);
                }
                DirInstallState[tag] = true;
            }
        }

        /// <summary>
        /// 包结束安装
        /// </summary>
        /// <param name="sdk"></param>
        private static void PackageInstallEnd(SdkInfo sdk)
        {
            string tag = GetSection(sdk);
            lock (s_locker)
            {
                if (!DirInstallState.ContainsKey(tag))
                {
                    DirInstallState.Add(tag, false);
                }
                DirInstallState[tag] = false;
            }
        }

        /// <summary>
        /// 下载文件校验
        /// </summary>
        /// <param name="sdk"></param>
        /// <returns></returns>
        private static bool PackageZipCheck(SdkInfo sdk)
        {
            string zipFile = SDKDIR + "\\" + GetSection(sdk) + ".zip";
            if (File.Exists(zipFile))
            {
                // The lowercase hex MD5 is compared case-sensitively with checkCode. A read error
                // gives null and is treated like a mismatch: the zip is logged and deleted and
                // false is returned. A missing zip returns false without a log.
                string md5 = GetMD5HashFromFile(zipFile);
                if (string.IsNullOrEmpty(md5) || !md5.Equals(sdk.checkCode))
                {
                    LogManager.Log.Write(LogType.error_exit, "功能包下载",
                        string.Format("文件已存在，校验失败！md5=[{0}],checkCode=[{1}]", md5, sdk.checkCode));
                    File.Delete(zipFile);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 功能包解压安装
        /// </summary>
        /// <param name="sdk"></param>
        /// <returns>执行是否成功</returns>
        private static bool PackageZipExtract(SdkInfo sdk)
        {
            string zipFile = SDKDIR + "\\" + GetSection(sdk) + ".zip";
            string extractPath = SDKDIR + "\\" + GetSection(sdk);
            // A leftover extract folder is removed because ExtractToDirectory fails on existing
            // files.
            if (Directory.Exists(extractPath))
            {
                Directory.Delete(extractPath, true);
            }
            try
            {
                ZipFile.ExtractToDirectory(zipFile, extractPath);
            }
            catch (Exception ex) 
            {
                // Extraction failure returns false, so StartDownLoadPackage leaves ini state at 0.
                LogManager.Log.Write(LogType.error_exit, "功能包安装", "解压失败：" + ex.Message);
                return false;
            }
            string aiPath = "";
            // Each known combination has its own folder under AI; any other combination is copied
            // to an Unknown folder under sdk.
            switch (sdk.deviceType + "_" + sdk.deviceProducer)
            {
                //EvdaRen
                case "60_60":
                    aiPath = "\\AI\\CyraTro";
                    break;
                //正芒
                case "60_61":
                    aiPath = "\\AI\\YuanMang";
                    break;
                //天波
                case "60_63":
                    aiPath = "\\AI\\YuanMangFood";
                    break;
                default:
                    aiPath = "\\Unknown";
                    break;
            }
            // Copying overwrites files of the same name but keeps extra files already in the
            // destination. The temporary folder is then removed, while the zip stays for
            // PackageZipCheck to reuse.
            CopyDirectory(extractPath, SDKDIR + aiPath);
            Directory.Delete(extractPath, true);
            return true;
        }

        /// <summary>
        /// 文件拷贝，覆盖
        /// </summary>
        /// <param name="srcPath"></param>
        /// <param name="destPath"></param>
        private static void CopyDirectory(string srcPath, string destPath)
        {
            // Recursive: each subfolder is created under destPath and copied in turn, and files
            // overwrite any existing copy.
            if (!Directory.Exists(destPath))
            {
                Directory.CreateDirectory(destPath);
            }
            DirectoryInfo info = new DirectoryInfo(srcPath);
            FileSystemInfo[] files = info.GetFileSystemInfos();
            foreach (FileSystemInfo file in files)
            {
                if (file is DirectoryInfo)
                {
                    if (!Directory.Exists(destPath + "\\" + file.Name))
                    {
                        Directory.CreateDirectory(destPath + "\\" + file.Name);
                    }
                    CopyDirectory(file.FullName, destPath + "\\" + file.Name);
                }
                else
                {
                    File.Copy(file.FullName, destPath + "\\" + file.Name, true);
                }
            }
        }

        /// <summary>
        /// 获取文件MD5
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static string GetMD5HashFromFile(string fileName)
        {
            try
            {
                // FileMode.Open needs the file to exist; any error in opening or hashing is caught
                // and returns null.
                FileStream file = new FileStream(fileName, FileMode.Open);
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    // Each byte becomes two lowercase hex digits, so the 16-byte MD5 gives a
                    // 32-character string.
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
        /// Upserts a key/value pair in t_saas_cache. Single quotes are doubled for the SQL literal,
        /// so a key a'b is written as 'a''b'. A null value is stored as empty, and a row whose k
        /// reads back empty counts as missing and is inserted. Returns the affected-row count as
        /// text.
        /// </summary>
        private static string SetItem(string key, string value)
        {
            string ik = key.Replace("'", "''");
            string iv = (value ?? "").Replace("'", "''"); ;
            object obj = SqliteAccess.ExecuteScalar("select k from t_saas_cache where k = '" + ik + "'");
            if (obj == null || string.IsNullOrEmpty(obj.ToString()))
            {
                return SqliteAccess.ExecuteNonQuery("insert into t_saas_cache(k,v) values('" + ik + "','" + iv + "')").ToString();
            }
            else
            {
                return SqliteAccess.ExecuteNonQuery("update t_saas_cache set v='" + iv + "' where k='" + ik + "'").ToString();
            }
        }

        private static string GetItem(string key)
        {
            string ik = key.Replace("'", "''");
            // Returns the stored v as text, or an empty string when no row matches.
            object obj = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = '" + ik + "'");
            if (obj != null)
            {
                return obj.ToString();
            }
            return "";
        }
    }
}
