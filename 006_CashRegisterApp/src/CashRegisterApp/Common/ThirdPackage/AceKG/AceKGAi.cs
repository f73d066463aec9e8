/*
 * Drives a separately launched local recognition server through AceHttpHelper and exposes static
 * entry points named like ElsaRen's, returning the same reply and request models. SdkRun starts
 * the bundled server executable, waits a fixed five seconds and posts the init request. AiMatching
 * turns the server's auto-detect reply into an AiMatchingReply JSON string, and AiMark sends the
 * chosen product back as feedback for that session. Close kills the server processes by name and
 * clears the static flags, while GetPluData builds a product list from the table supplied by the
 * OnGetGoodsTable subscriber.
 */
using CashRegisterApp.Common.Entity.FoodAi;
using CashRegisterApp.Common.ThirdPackage.YuanMangFood;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EvdaRen.ElsaRenSDK;
using EvdaRen.ElsaRenSDK.Model;

namespace CashRegisterApp.Common.ThirdPackage.AceKG
{
    /// <summary>
    /// Same surface as ElsaRen, but backed by a local server process reached over HTTP on port
    /// 3000.
    /// </summary>
    public class AceKGAi
    {
        public delegate void DeviceActiveHandler(string data, string resultMsg);

        public delegate DataTable GetGoodsTableHandler();

        private static readonly EvdaRen.ElsaRenSDK.AiLogger log = new EvdaRen.ElsaRenSDK.AiLogger();
        private static readonly EvdaRen.ElsaRenSDK.AiHttp sdk = new EvdaRen.ElsaRenSDK.AiHttp(null);

        /// <summary>
        /// Static settings object of this namespace's KeyInfo type, kept apart from
        /// ElsaRen.keyInfo.
        /// </summary>
        public static KeyInfo keyInfo = new KeyInfo();

        /// <summary>
        /// Static flags shared by all callers; Close resets both to false.
        /// </summary>
        public static bool sdkRunning = false;
        public static bool sdkInitSuccess = false;

        public static event GetGoodsTableHandler OnGetGoodsTable;
        public static event DeviceActiveHandler OnDeviceActive;

        public static bool SdkRun(string data)
        {
            try
            {
                // Startup runs only while sdkInitSuccess is false; otherwise the method falls
                // through and returns false without starting anything.
                if (!sdkInitSuccess)
                {
                    // The executable is looked up under the application base directory, not under
                    // the working directory.
                    var AIPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", "AI", "YuanMang", "wmdigit-aceKG-server.exe");
                    if (File.Exists(AIPath))
                    {
                        log.Info("AI服务启动中···");
                        // Process.Start does not wait for the server to listen. The fixed
                        // five-second sleep gives the server time before the init request, and it
                        // blocks the caller for that long.
                        Process.Start(AIPath);
                        Thread.Sleep(5000);
                        AceHttpHelper helper = new AceHttpHelper();
                        log.Info($"开始初始化");
                        // The init response is not examined: true is returned once the process has
                        // started and the request has been sent, whatever the request returned.
                        helper.Post("http://localhost:3000/api/ace-kg/init", "");
                        log.Info("AI服务启动成功");
                        return true;
                    }
                    else
                    {
                        log.Error("AI服务启动程序不存在：" + AIPath);
                        return false;
                    }
                }

            
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed Process.Start, is only logged and leads to
                // false.
                log.Error(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Takes no weight argument, unlike ElsaRen.AiMatching. It always returns a JSON string,
        /// with ErrUnknown status for an empty reply or an exception.
        /// </summary>
        public static string AiMatching()
        {
            AiMatchingReply aiMatchingReply = null;
            try
            {
                log.Info("-------------------- AI识别开始 --------------------");

                AceHttpHelper helper = new AceHttpHelper();
                var data = helper.AutoDetect();
                // Null covers a timeout, an HTTP failure and a nonzero envelope code alike.
                if(data == null)
                {
                    log.Error("AiMatching返回空结果");
                    aiMatchingReply = new AiMatchingReply
                    { Status = new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = "AiMatching返回空结果" } };
                    return aiMatchingReply.ToJson();
                }
                log.Info($"识别成功：sessionId【{data.sessionId}】productcode【{data.productcode}】");
                var pluList = new List<PluInfo>();
                if (!string.IsNullOrEmpty(data.productcode))
                {
                    // Splits the comma-separated codes and drops empty pieces. For productcode
                    // "B12,,A3" the list becomes A3 then B12 after the sort below, and each
                    // PluInfo carries only Code, with no name.
                    foreach (var p in data.productcode.Split(','))
                    {
                        if (!string.IsNullOrEmpty(p))
                        {
                            pluList.Add(new PluInfo() { Code = p });
                        }
                    }
                }
                pluList = pluList.OrderBy(p => p.Code).ToList();
                // The session id becomes IdentifyID, which AiMark later passes back to the server
                // as sessionId.
                aiMatchingReply = new AiMatchingReply
                {
                    IdentifyID = data.sessionId,
                    Status = new PublicReply { Code = ReplyCodeType.Success, Msg = "识别成功" },
                    PluList = pluList
                };
                return aiMatchingReply.ToJson();
            }
            catch (Exception ex)
            {
                // The exception message becomes the reply message, so the caller still receives
                // parseable JSON.
                log.Fatal(ex.Message);
                aiMatchingReply = new AiMatchingReply
                { Status = new PublicReply { Code = ReplyCodeType.ErrUnknown, Msg = ex.Message } };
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
                // Deserializes the caller's JSON into the same AiMarkRequest model ElsaRen uses;
                // IdentifyID, Plu.Code and Plu.Name are read from it.
                var paramData = JsonConvert.DeserializeObject<AiMarkRequest>(aiMarkParams);
                log.Info($"标记参数：{paramData}");
                AceHttpHelper helper = new AceHttpHelper(); 
                // Outcomes reach the caller only through the log, because nothing is returned.
                helper.SetFeedBack(paramData.IdentifyID,paramData.Plu.Code,paramData.Plu.Name);                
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
                // Kills every running process with the server's name and waits for each to exit;
                // an exception stops the loop for any remaining processes.
                foreach (var process in Process.GetProcessesByName("wmdigit-aceKG-server"))
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message);
            }

            // The flags are cleared even when killing failed, so the next SdkRun attempts a fresh
            // start.
            sdkRunning = false;
            sdkInitSuccess = false;
        }

        /// <summary>
        /// Same list as ElsaRen.GetPluData, except names are not truncated. A row whose "v" is not
        /// valid JSON throws.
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
                // For a multicast event, only the last subscriber's table is used.
                var goodTable = OnGetGoodsTable();
                if (goodTable != null && goodTable.Rows.Count > 0)
                {
                    for (int i = 0; i < goodTable.Rows.Count; i++)
                    {
                        // Each row's "v" column holds a JSON object. Only goodsId and goodsName
                        // are read, and a missing key gives null.
                        var goods = JObject.Parse(goodTable.Rows[i]["v"].ToString());
                        var goodsid = goods.Value<string>("goodsId");
                        var goodsname = goods.Value<string>("goodsName");
                        request.PluList.Add(new PluStatusInfo
                        {
                            Plu = new PluInfo { Code = goodsid, Name = goodsname },
                            IsLock = false,
                            IsSale = true,
                        });
                    }
                }
            }

            return request;
        }


        public static string AiCameraSet()
        {
            try
            {
                AceHttpHelper helper = new AceHttpHelper();
                // Returns an empty string once Get returns. Get reports failures through its log
                // and a null result rather than by throwing.
                helper.Get("http://localhost:3000/api/ace-kg/openSettings");
                return "";
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message);
                return ex.Message;
            }
        }


    }

    /// <summary>
    /// Has the same four string fields as the KeyInfo next to ElsaRen but is a distinct type in
    /// this namespace; every field is null until set.
    /// </summary>
    public class KeyInfo
    {
        public string vendorCode { get; set; }
        public string vendorKey { get; set; }
        public string cdKey { get; set; }
        public string shopName { get; set; }
    }
}
