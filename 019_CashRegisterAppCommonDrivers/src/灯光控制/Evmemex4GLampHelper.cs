/*
 * Sends lamp on/off and voice commands to remote devices by posting JSON to a device-property
 * endpoint, with every post going through PostWithRetry. One SetLampStatus overload switches
 * numbered lines on a single device through LampExec, which builds one property key per line. The
 * other overload switches whole devices, optionally with an audio prompt, through LampExec1.
 * TableReminder posts a voice prompt to one device and picks the power state from the prompt text.
 * The replies are not returned to callers, and the SetLampStatus overloads log exceptions as
 * warnings and swallow them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.Entity.Device;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CashRegisterApp.Common.Drivers.灯光控制
{
    public class Evmemex4GLampHelper
    {
        /// <summary>
        /// The loop counts from 1 to RetryCount, so 3 means at most three posts with two sleeps
        /// between them.
        /// </summary>
        private const int RetryCount = 3;

        #region =============== 重试请求 ============

        /// <summary>
        /// Tries up to three times with 500 ms between tries; returns an empty string when every
        /// attempt fails, so callers cannot tell failure from an empty reply.
        /// </summary>
        private static string PostWithRetry(string url, string postData, string lampHeader)
        {
            Request request = new Request();

            for (int i = 1; i <= RetryCount; i++)
            {
                string result = request.Post(url, postData, 60000, lampHeader);

                // On success the raw reply text is returned; a failed attempt only logs its
                // attempt number, url and reply before retrying.
                if (IsPostSuccess(result))
                {
                    return result;
                }

                Log.Write(LogType.warn, "PostWithRetry", string.Format("第{0}次调用失败：[{1}]{2}", i, url, result));

                // 最后一次不 sleep
                if (i < RetryCount)
                {
                    System.Threading.Thread.Sleep(500);
                }
            }

            return "";
        }

        /// <summary>
        /// A reply counts only when it starts with "{" after leading whitespace and contains
        /// neither "System." nor "Exception"; for example, a JSON body that mentions "Exception" in
        /// any field is treated as a failure and retried.
        /// </summary>
        private static bool IsPostSuccess(string result)
        {
            if (string.IsNullOrWhiteSpace(result)) return false;

            // 必须以 { 开头，且不含 .NET 异常特征
            return result.TrimStart().StartsWith("{")
                   && !result.Contains("System.")
                   && !result.Contains("Exception");
        }
        #endregion
        /// <summary>
        /// With all true, channel is ignored and each configured entry's Line is switched on the
        /// device lampName, in list order; otherwise only channel is switched.
        /// </summary>
        public static void SetLampStatus(int channel, int openState, bool all, string lampName, List<TableLampInfo> tableLampConfig)
        {
            try
            {
                if (all)
                {
                    // 灯光
                    for (var i = 0; i <tableLampConfig.Count; i++)
                    {
                        var model = tableLampConfig[i];
                        LampExec(openState, lampName, model.Line);
                        // Commands for each line go out 666 ms apart; an exception on one line
                        // stops the rest, as the catch wraps the loop.
                        System.Threading.Thread.Sleep(666);
                    }
                }
                else
                {
                    LampExec(openState, lampName, channel);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.warn, "SetLampStatus",
                      ex.Message);
            }
           
        }

        private static void LampExec(int openState, string lampName, int i)
        {
            // 桌台收银版产品没有播放功能
            var jparams = new JObject()
        {
            {  $"sw{ i:00}a", openState}
        };
            // O网V2.0
            var jobject = new JObject() {
            {"device_name",lampName },
            {"product_id","YOUR_SWITCH_PRODUCT_ID" },
        };
            jobject.Add("params", jparams);
            // The reply is discarded, so when all attempts fail nothing reaches the caller beyond
            // the per-attempt warnings.
            PostWithRetry("https://iot-api.heclouds.com/thingmodel/set-device-property",
                        JsonConvert.SerializeObject(jobject),
                        "version=2022-05-01&res=products%2FYOUR_SWITCH_PRODUCT_ID&et=1891667432&method=md5&sign=YOUR_SWITCH_SIGN"
                        );
        }

        /// <summary>
        /// 设置多线路的灯光状态
        /// </summary>
        /// <param name="openState">设置值：0：关闭，1：开启，3：异常 </param>
        /// <param name="all">线路是否全开/全关</param>
        /// <param name="lampName"></param>
        /// <param name="voice"></param>
        /// <param name="tableLampConfig"></param>
        public static void SetLampStatus(int openState, bool all, string lampName, string voice, List<TableLampInfo> tableLampConfig)
        {
            try
            {
                if (all)
                {
                    // 灯光
                    foreach (var model in tableLampConfig.Where(x => !string.IsNullOrEmpty(x.deviceName)))
                    {
                        LampExec1(openState, model.deviceName, voice);
                    }
                }
                else
                {
                    LampExec1(openState, lampName, voice);
                }
            }
            catch (Exception ex)
            {
                Log.Write(LogType.warn, "SetLampStatus",
                      ex.Message);
            }
        }

        private static void LampExec1(int openState, string lampName, string audio)
        {
            // VoiceSwitch is 1 only when audio is non-empty, so a null or empty voice sends just
            // the power state with the voice switch off.
            var data = new Light4GInput()
            {
                device_name = lampName,
                product_id = "YOUR_VOICE_PRODUCT_ID",
                @params = new LightSetting()
                {
                    audio = audio,
                    powerstate = openState,
                    VoiceSwitch = string.IsNullOrEmpty(audio) ? 0 : 1
                }
            };
            PostWithRetry("https://iot-api.heclouds.com/thingmodel/set-device-property",
                        JsonConvert.SerializeObject(data),
                        "version=2022-05-01&res=products%2FYOUR_VOICE_PRODUCT_ID&et=2041903543&method=md5&sign=YOUR_VOICE_SIGN"
                        );
        }

        /// <summary>
        /// Unlike the SetLampStatus overloads, this method has no try/catch, so any exception from
        /// building or posting the request propagates to the caller.
        /// </summary>
        internal static void TableReminder(string deviceName, string voice)
        {
            int Set = 1;
            // This exact prompt switches power off while still playing the voice; every other
            // prompt switches power on.
            if (voice == "您的计时已到期")
            {
                Log.Write(LogType.warn, "TableReminder", "您的计时已到期");
                Set = 0;
            } 
            var data = new Light4GInput()
            {
                device_name = deviceName,
                product_id = "YOUR_VOICE_PRODUCT_ID",
                @params = new LightSetting()
                {
                    audio = voice,
                    powerstate = Set,
                    VoiceSwitch = 1
                }
            };
            PostWithRetry("https://iot-api.heclouds.com/thingmodel/set-device-property",
                        JsonConvert.SerializeObject(data),
                        "version=2022-05-01&res=products%2FYOUR_VOICE_PRODUCT_ID&et=2041903543&method=md5&sign=YOUR_VOICE_SIGN"
                        );
        }
    }
}
