/*
 * Controls the recognition process started from the CyraTro folder through one static AiHttp
 * instance. It starts the process, initializes and activates the device, syncs the product list,
 * runs recognition and marking, opens the camera area window, and shuts down. The first SdkRun
 * starts the process on a background task guarded by sdkStarting; later calls, once sdkRunning is
 * true, retry Init if it failed and resync products. Init and GetDeviceInfo fall back to
 * DeviceActivate on failure, and the activation message reaches callers through OnDeviceActive.
 * Each public method catches its own exceptions and reports through the log or a returned string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CashRegisterApp.Common.ThirdPackage.AceKG;
using CashRegisterApp.Common.ThirdPackage.YuanMangFood;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvdaRen.ElsaRenSDK;
using EvdaRen.ElsaRenSDK.Model;

namespace CashRegisterApp.Common.ThirdPackage
{
    /// <summary>
    /// Static wrapper around the CyraTro recognition process. All state is static, so every caller
    /// shares one SDK instance and one set of flags.
    /// </summary>
    public class ElsaRen
    {
        public delegate void DeviceActiveHandler(string data, string resultMsg);

        public delegate DataTable GetGoodsTableHandler();

        private static readonly AiLogger log = new AiLogger();
        /// <summary>
        /// Shared AiHttp instance: Run starts the process, and AiClient carries every later
        /// request.
        /// </summary>
        private static readonly AiHttp sdk = new AiHttp(null);

        public static KeyInfo keyInfo = new KeyInfo();

        /// <summary>
        /// sdkRunning is set true only after a successful Run in the start task, whether or not
        /// Init then succeeded; Close clears both flags.
        /// </summary>
        public static bool sdkRunning = false;
        public static bool sdkInitSuccess = false;
        /// <summary>
        /// Holds 0 when no start is in progress and 1 while the start task runs; it is set and
        /// cleared atomically with Interlocked.
        /// </summary>
        private static int sdkStarting = 0;

        public static event GetGoodsTableHandler OnGetGoodsTable;
        public static event DeviceActiveHandler OnDeviceActive;

        /// <summary>
        /// Callers get no result. Failures are only logged, and activation outcomes arrive through
        /// OnDeviceActive with data passed back unchanged.
        /// </summary>
        public static void SdkRun(string data)
        {
            if (sdkRunning)
            {
                try
                {
                    // On a running process, Init is retried on each call until it succeeds, and
                    // PluSync runs on every call either way.
                    if (!sdkInitSuccess)
                    {
                        var result = "";
                        sdkInitSuccess = Init(ref result);
                        // result stays empty unless Init attempted activation, so the event fires
                        // only with an activation outcome.
                        if (!string.IsNullOrEmpty(result)) OnDeviceActive?.Invoke(data, result);
                    }

                    PluSync();
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                }
            }
            else
            {
                // If another start is already in progress, this call returns immediately.
                // Otherwise the flag is claimed before the task is queued, and the finally block
                // releases it.
                if (Interlocked.CompareExchange(ref sdkStarting, 1, 0) != 0) return;
                Task.Factory.StartNew(delegate
                {
                    try
                    {
                        // The key checks run inside the task, so a bad key only logs and releases
                        // the start flag, and a later call may try again.
                        if (string.IsNullOrEmpty(keyInfo.vendorCode))
                        {
                            log.Error("厂商标识不能为空");
                            return;
                        }

                        // The vendor key must be present and exactly 32 characters long.
                        if (string.IsNullOrEmpty(keyInfo.vendorKey) || keyInfo.vendorKey.Length != 32)
                        {
                            log.Error("厂商密钥不能为空");
                            return;
                        }

                        log.Info("AI识别进程启动中···");
                        // GetPluData is passed as a delegate rather than as its result.
                        var reply = sdk.Run(keyInfo.vendorCode, keyInfo.vendorKey, GetPluData, "./sdk/AI/CyraTro");
                        if (reply == null)
                        {
                            log.Error("Run返回空结果");
                            return;
                        }

                        if (reply.Code != ReplyCodeType.Success)
                        {
                            log.Error(reply.Msg);
                            return;
                        }

                        // A one-second pause after a successful Run, before the first Init
                        // request.
                        Thread.Sleep(1000);
                        log.Info("AI识别进程启动成功");
                        var result = "";
                        sdkInitSuccess = Init(ref result);
                        if (!string.IsNullOrEmpty(result)) OnDeviceActive?.Invoke(data, result);
                        // Marked running even if Init failed, so the next SdkRun takes the first
                        // branch and retries Init instead of starting another process.
                        sdkRunning = true;
                        // GetDeviceInfo may itself trigger activation when the device query fails.
                        GetDeviceInfo(ref result);
                        PluSync();
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.Message);
                    }
                    finally
                    {
                        Interlocked.Exchange(ref sdkStarting, 0);
                    }
                });
            }
        }

        /// <summary>
        /// globalWeight is forwarded as the current weight and is always flagged stable; MaxNum of
        /// 5 and forced matching are fixed.
        /// </summary>
        public static string AiMatching(int globalWeight)
        {
            AiMatchingReply aiMatchingReply = null;
            try
            {
                log.Info("-------------------- AI识别开始 --------------------");
                var paramData = new AiMatchingRequest
                {
                    MaxNum = 5,
                    MatchType = MatchingType.Forcibly,
                    Weight = globalWeight,
                    Stable = WeightStatusType.Stable
                };
                log.Info($"识别参数：{paramData}");
                aiMatchingReply = sdk.AiClient.AiMatching(paramData);
                // A missing reply or status becomes an ErrUnknown reply, so callers always receive
                // JSON with a Status.
                if (aiMatchingReply == null || aiMatchingReply.Status == null)
                {
                    log.Error("AiMatching返回空结果");
                    aiMatchingReply = new AiMatchingReply
                        {Status = new PublicReply {Code = ReplyCodeType.ErrUnknown, Msg = "AiMatching返回空结果"}};
                    return aiMatchingReply.ToJson();
                }

                // A non-success status is logged and still returned to the caller unchanged.
                if (aiMatchingReply.Status.Code != ReplyCodeType.Success)
                {
                    log.Error("识别异常：" + aiMatchingReply.Status.Msg);
                }
                else
                {
                    log.Info("识别成功：" + aiMatchingReply.Status.Msg);
                    log.Info($"识别请求入参：{aiMatchingReply.AiMatchingRequest}");
                    log.Info("识别ID：" + aiMatchingReply.IdentifyID);
                    log.Info($"重试机制：第{aiMatchingReply.MatchIndex}次");
                    log.Info($"识别结果：{aiMatchingReply.PluList.Count}个");
                    var index = 0;
                    foreach (var item in aiMatchingReply.PluList)
                    {
                        // Logs each candidate numbered from 1, with its code and name.
                        index++;
                        log.Info($"{index}、 {item.Code} | {item.Name}");
                    }
                }

                return aiMatchingReply.ToJson();
            }
            catch (Exception ex)
            {
                // Exceptions are turned into an ErrUnknown reply carrying the exception message.
                log.Fatal(ex.Message);
                aiMatchingReply = new AiMatchingReply
                    {Status = new PublicReply {Code = ReplyCodeType.ErrUnknown, Msg = ex.Message}};
                return aiMatchingReply.ToJson();
            }
            finally
            {
                log.Info("-------------------- AI识别结束 --------------------");
            }
        }

        public static void AiMark(string aiMarkParams)
        {
            try
            {
                log.Info("-------------------- AI标记开始 --------------------");
                // aiMarkParams is JSON for an AiMarkRequest, and the SDK's reply is only logged.
                var paramData = JsonConvert.DeserializeObject<AiMarkRequest>(aiMarkParams);
                log.Info($"标记参数：{paramData}");
                var reply = sdk.AiClient.AiMark(paramData);
                if (reply == null)
                {
                    log.Error("AiMark返回空结果");
                    return;
                }

                if (reply.Code != ReplyCodeType.Success)
                {
                    // A missing message is logged as empty text.
                    log.Error(reply.Msg ?? "");
                    return;
                }

                log.Info(reply.Msg ?? "");
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message);
            }
            finally
            {
                log.Info("-------------------- AI标记结束 --------------------");
            }
        }

        public static void Close()
        {
            try
            {
                // Exit errors are logged, and the flags below are cleared regardless, so the next
                // SdkRun takes the start branch.
                sdk.Exit();
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message);
            }

            sdkRunning = false;
            sdkInitSuccess = false;
        }

        /// <summary>
        /// Builds the product list handed to Run and PluSync. A missing subscriber or an empty
        /// table yields an empty list rather than null.
        /// </summary>
        public static PluSyncRequest GetPluData()
        {
            var request = new PluSyncRequest
            {
                IsDemo = false,
                PluList = new List<PluStatusInfo>()
            };


            if (OnGetGoodsTable != null)
            {
                // With several subscribers, only the last one's table is used.
                var goodTable = OnGetGoodsTable();
                if (goodTable != null && goodTable.Rows.Count > 0)
                {
                    for (var i = 0; i < goodTable.Rows.Count; i++)
                    {
                        // Each row's "v" column must hold a JSON object. goodsId and goodsName are
                        // read from it, and a missing key gives null.
                        var goods = JObject.Parse(goodTable.Rows[i]["v"].ToString());
                        var goodsid = goods.Value<string>("goodsId");
                        var goodsname = goods.Value<string>("goodsName");
                        // Names longer than 42 characters are cut, so a 50-character name keeps
                        // its first 42.
                        if (!string.IsNullOrEmpty(goodsname) && goodsname.Length > 42)
                        {
                            goodsname = goodsname.Substring(0, 42);
                        }

                        // Every product is sent as unlocked and on sale.
                        request.PluList.Add(new PluStatusInfo
                       
                        {
                            Plu = new PluInfo {Code = goodsid, Name = goodsname},
                            IsLock = false,
                            IsSale = true,
                        });
                    }
                }
            }

            return request;
        }

        /// <summary>
        /// Returns true only for a Success reply, and writes result only when activation is
        /// attempted.
        /// </summary>
        private static bool Init(ref string result)
        {
            try
            {
                log.Info("AI服务初始化中···");
                // Exceptions from the client are caught below and end in false, with result
                // untouched.
                var reply = sdk.AiClient.Init();
                if (reply == null)
                {
                    log.Error("Init返回空结果");
                    return false;
                }

                if (reply.Code != ReplyCodeType.Success)
                {
                    log.Error(reply.Msg);
                    // Activation is attempted only when the failure message equals this exact
                    // text; any other failure leaves result untouched.
                    if ("设备未激活".Equals(reply.Msg)) DeviceActivate(ref result);
                    return false;
                }

                log.Info("AI服务初始化成功");
                return true;
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Always writes result: a success text, the failure or exception message, or, after a
        /// failed query, the activation outcome that replaces it.
        /// </summary>
        private static void GetDeviceInfo(ref string result)
        {
            try
            {
                log.Info("设备信息获取中···");
                var reply = sdk.AiClient.GetDeviceInfo();
                if (reply == null || reply.Status == null)
                {
                    log.Error("GetDeviceInfo返回空结果");
                    result = "GetDeviceInfo返回空结果";
                    return;
                }


                if (reply.Status.Code != ReplyCodeType.Success)
                {
                    log.Error(reply.Status.Msg);
                    result = reply.Status.Msg;
                    // DeviceActivate overwrites result with the activation outcome.
                    DeviceActivate(ref result);
                    return;
                }

                log.Debug(reply.ToString());
                log.Info("设备信息获取成功");
                result = "设备信息获取成功";
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message);
                result = ex.Message;
            }
        }

        /// <summary>
        /// Also callable directly to resync products; failures are only logged.
        /// </summary>
        public static void PluSync()
        {
            try
            {
                log.Info("商品数据同步中···");
                // Rebuilds the list from OnGetGoodsTable on every sync.
                var request = GetPluData();
                log.Info("商品数据共" + request.PluList.Count() + "条");
                var reply = sdk.AiClient.PluSync(request);
                if (reply == null)
                {
                    log.Error("PluSync返回空结果");
                    return;
                }

                if (reply.Code != ReplyCodeType.Success)
                {
                    log.Error(reply.Msg);
                    return;
                }

                log.Info("商品数据同步成功");
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message);
            }
        }

        /// <summary>
        /// Returns an empty string on success and a message for the caller otherwise.
        /// </summary>
        public static string AiCameraSet()
        {
            try
            {
                log.Info("识别区域配置窗口打开中···");
                // A null reply maps to a fixed failure text, and a failed reply returns the SDK
                // message.
                var reply = sdk.AiClient.ShowCameraAreaView();
                if (reply == null)
                {
                    log.Error("ShowCameraAreaView返回空结果");
                    return "识别区域配置窗口打开失败";
                }

                if (reply.Code != ReplyCodeType.Success)
                {
                    log.Error(reply.Msg);
                    return reply.Msg;
                }

                log.Info("识别区域配置窗口打开成功");
                return "";
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// Activates with keyInfo.cdKey and keyInfo.shopName, always sending contact and phone
        /// empty. result always ends up holding a success text, the SDK message or the exception
        /// message.
        /// </summary>
        private static void DeviceActivate(ref string result)
        {
            try
            {
                log.Info("设备激活中···");
                var reply = sdk.AiClient.Activate(new ActivateRequest
                {
                    ActivateInfo = new ActivateInfo()
                    {
                        CdKey = keyInfo.cdKey,
                        ShopInfo = new ShopBaseInfo
                        {
                            Name = keyInfo.shopName,
                            Contact = "",
                            Phone = ""
                        }
                    }
                });
                if (reply == null)
                {
                    log.Error("Activate返回空结果");
                    result = "Activate返回空结果";
                    return;
                }

                if (reply.Code != ReplyCodeType.Success)
                {
                    log.Error(reply.Msg);
                    result = reply.Msg;
                    return;
                }

                log.Info("设备激活成功");
                result = "设备激活成功";
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message);
                result = ex.Message;
            }
        }
    }

    /// <summary>
    /// Key settings read by ElsaRen; every field stays null until set.
    /// </summary>
    public class KeyInfo
    {
        public string vendorCode { get; set; }
        /// <summary>
        /// ElsaRen.SdkRun accepts only a value of exactly 32 characters.
        /// </summary>
        public string vendorKey { get; set; }
        /// <summary>
        /// Sent as the activation key by DeviceActivate.
        /// </summary>
        public string cdKey { get; set; }
        public string shopName { get; set; }
    }
}
