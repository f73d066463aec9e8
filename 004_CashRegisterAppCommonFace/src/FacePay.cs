/*
 * Drives the face-payment SDK through one static session that every caller in the process shares.
 * _Init starts the SDK once. _RefreshAuthinfo trades the SDK's raw data for an authinfo credential
 * from the backend and caches it. _GetAuthCode asks the SDK for a face code, and _UpdatePayResult
 * reports the payment outcome. Every SDK request goes through CallWxpayFaceEx, which
 * re-initializes and retries once when the SDK answers "Need Init First". That in turn goes
 * through CallWxpayFace, which stamps version and time and parses the JSON reply. Callers must set
 * the request properties before refreshing authinfo.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CashRegisterApp.Common.TransData;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;

namespace CashRegisterApp.Common.Face
{
    class FacePay
    {
        /// <summary>
        /// Stays true until an initialize call succeeds. CallWxpayFaceEx sets it back to true when
        /// the SDK asks for initialization again.
        /// </summary>
        private static bool _need_init = true;  // Init SDK
        /// <summary>
        /// Holds the last credential response. _GetAuthCode and _UpdatePayResult read appid and the
        /// merchant and channel ids from it, so a successful _RefreshAuthinfo must come first.
        /// </summary>
        private static WxAuthInfo wxAuthInfo = null;
        private static String _authinfo = null;
        /// <summary>
        /// Local time after which the cached authinfo counts as stale.
        /// </summary>
        private static DateTime _authinfo_expire;
        private static bool _need_refresh_authinfo = false;

        // params - request
        public static bool isDelay { get; set; }
        /// <summary>
        /// Sent to the SDK as out_trade_no only when isDelay is false.
        /// </summary>
        public static String orderNo { get; set; }
        public static Int32 totalFee { get; set; }
        public static String shopId { get; set; }
        public static String appSn { get; set; }
        public static String cashierId { get; set; }
        public static String channelType { get; set; }
        public static String mchntCd { get; set; }
        public static String tmEvmemexId { get; set; }
        /// <summary>
        /// -1 means no screen has been chosen yet; WxpayFace.GetFaceCode then reads the index from
        /// configuration.
        /// </summary>
        public static Int32 screenIndex { get; set; } = -1;

        /// <summary>
        /// Returns true without calling the SDK when already initialized, unless force is set. Only
        /// a SUCCESS return_code clears _need_init, so after a failure the next call tries again.
        /// </summary>
        public static bool _Init(bool force = false)
        {
            if (_need_init == false && force == false) return true;
            var jresp = CallWxpayFace(JObject.FromObject(new {
                resource = "initWxpayface"
            }));
            if (jresp == null || (String)jresp["return_code"] != "SUCCESS")
            {
                _WriteLog("Init Fail: " + (jresp == null ? "null" : jresp.ToString()));
                return false;
            }
            _WriteLog("Init Success");
            _need_init = false;
            return true;
        }

        /// <summary>
        /// Reuses the cached authinfo while all of these hold: a credential response exists, the
        /// value is non-empty, it has not expired, and no refresh is flagged. Otherwise it fetches
        /// raw data from the SDK, exchanges it with the backend, and stores the new value and
        /// expiry.
        /// </summary>
        public static bool _RefreshAuthinfo()
        {
            if (wxAuthInfo != null && string.IsNullOrEmpty(_authinfo) == false && 
                DateTime.Now < _authinfo_expire &&
                _need_refresh_authinfo == false)
                return true;

            var jresp = CallWxpayFaceEx(JObject.FromObject(new {
                resource = "getWxpayfaceRawdata"
            }));
            if(jresp == null || (String)jresp["return_code"] != "SUCCESS")
            {
                _WriteLog("Get Rawdata Fail: " + (jresp == null ? "null" : jresp.ToString()));
                return false;
            }
            var rawdata = (String)jresp["rawdata"];
            _WriteLog("Get Rawdata Success");
            // Blocks on the asynchronous exchange. A null Item1 covers both a backend rejection
            // and an exception.
            var r = _GetAuthInfo(rawdata).Result;
            if (String.IsNullOrEmpty(r.Item1))
            {
                _WriteLog("Get Authinfo Fail");
                return false;
            }
            _WriteLog("Get AuthInfo Success");
            _authinfo = r.Item1;
            // Expires 300 seconds early: expires_in 7200 keeps the value for 6900 seconds. A
            // lifetime under 300 gives a past expiry, so the next call fetches again.
            _authinfo_expire = DateTime.Now.AddSeconds(r.Item2 - 300);
            _need_refresh_authinfo = false;
            return true;
        }

        /// <summary>
        /// Returns (authinfo, expires_in) or (null, -1). wxAuthInfo is replaced only when a
        /// response arrives, and exceptions are logged rather than thrown.
        /// </summary>
        private static async Task<Tuple<String, int>> _GetAuthInfo(String rawdata)
        {
            try
            {
                var w = await GetWxAuthInfoAction(rawdata);
                if (w == null)
                    return Tuple.Create<String, int>(null, -1);

                wxAuthInfo = w;
                return Tuple.Create<String, int>(w.authinfo, w.expires_in);
            } catch(Exception ex)
            {
                _WriteLog("GetAuthinfo Exception: " + ex.ToString());
                return Tuple.Create<String, int>(null, -1);
            }
        }
        private static async Task<WxAuthInfo> GetWxAuthInfoAction(string rawdata)
        {
            await Task.Delay(1);
            var req = new WxAuthInfoParams
            {
                appSn = appSn,
                cashierId = cashierId,
                channelType = channelType,
                mchntCd = mchntCd,
                shopId = shopId,
                tmEvmemexId = tmEvmemexId,
                rawdata = rawdata,
                systemType = "WINDOWS",
                appType = "Casher"
            };
            // The MAC covers only these five fields, in this fixed order, as key=value pairs
            // joined by &. rawdata and the remaining fields are not part of it.
            var toSign = "appSn=" + req.appSn
                       + "&cashierId=" + req.cashierId
                       + "&channelType=" + req.channelType
                       + "&mchntCd=" + req.mchntCd
                       + "&shopId=" + req.shopId;
            req.sign = MacHelper.Mac(Config.termKey, toSign);
            string result = new Common.NetWork.Request().Post(Config.url + "getWxAuthinfo.action",
                JsonConvert.SerializeObject(req), 10000, "");
            // This text in the reply marks a network failure, which is caught before JSON parsing.
            if (result.IndexOf("System.Net.WebException:") != -1) { return null; }
            var tresp = JsonConvert.DeserializeObject<TransDataResult>(result);
            // Success needs resultCode "000000" and a non-empty data payload. That payload is then
            // parsed again as the credential.
            if (false == tresp.resultCode.Equals("000000")
                || null == tresp.data
                || String.IsNullOrEmpty(tresp.data.ToString()))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<WxAuthInfo>(tresp.data.ToString());
        }

        /// <summary>
        /// Needs wxAuthInfo and _authinfo from a prior refresh. Returns three nulls when the SDK
        /// call fails.
        /// </summary>
        public static Tuple<String /*faceCode*/, String /*openid*/, String /*sub_openid*/> _GetAuthCode()
        {
            var jreq = JObject.FromObject(new
            {
                resource = "getWxpayfaceCode",
                appid = wxAuthInfo.appid,
                shop_id = shopId,
                sub_channel_id = wxAuthInfo.subChannelId,
                face_authtype = "FACEPAY",
                authinfo = _authinfo,
                pay_channel = "1",
                face_screen_index = screenIndex,
                total_fee = totalFee,
                device_info = "1",
                face_auth = "0",
                data_source = "1",
            });
            // Deferred mode identifies the merchant by mch_id and sub_mch_id; otherwise the order
            // number goes as out_trade_no.
            if (isDelay)
            {
                jreq["mch_id"] = wxAuthInfo.mchntId;
                jreq["sub_mch_id"] = wxAuthInfo.subMchntId;
                jreq["face_authtype"] = "FACEPAY";
            }
            else
                jreq["out_trade_no"] = orderNo;
            var jresp = CallWxpayFaceEx(jreq);
            if (jresp == null || (String)jresp["return_code"] != "SUCCESS")
            {
                _WriteLog("Get AuthCode Fail: " + (jresp == null ? "null" : jresp.ToString()));
                return Tuple.Create<String, String, String>(null, null, null);
            }
            _WriteLog("Get AuthCode Success: " + jresp.ToString());
            return Tuple.Create<String, String, String>((String)jresp["face_code"],
                    (String)jresp["openid"], (String)jresp["sub_openid"]);
        }

        /// <summary>
        /// On a "Need Init First" reply, it marks the SDK uninitialized, runs _Init and resends the
        /// same request once. If initialization fails, the first reply is returned.
        /// </summary>
        private static JObject CallWxpayFaceEx(JObject jreq)
        {
            var ret = CallWxpayFace(jreq);
            if (ret != null && (String)ret["return_msg"] == "Need Init First")
            {
                _need_init = true;
                if (_Init(false) == false)
                    return ret;
                return CallWxpayFace(jreq);
            }
            return ret;
        }

        private static JObject CallWxpayFace(JObject jreq)
        {
            JToken v;
            // Fills version and now only when absent, writing into jreq itself, so a retried
            // request keeps the timestamp of its first send.
            if (jreq.TryGetValue("version", out v) == false)
                jreq["version"] = "1";
            if (jreq.TryGetValue("now", out v) == false)
                jreq["now"] = _GetTimeStamp();

            String retstr = "";
            int ret = WxpayFaceSDK.CallWxpayFaceService(jreq.ToString(), ref retstr);
            _WriteLog("CallWxpayFaceService ret: " + ret);
            // A nonzero SDK return code and a reply that is not valid JSON both produce null.
            if (ret != 0) return null;
            JObject jresp;
            try
            {
                jresp = JObject.Parse(retstr);
            } 
            catch(JsonReaderException ex)
            {
                _WriteLog("CallWxpayFaceService resp parse fail: " + ex.ToString());
                return null;
            }
            return jresp;
        }

        /// <summary>
        /// Reports SUCCESS or ERROR for the cached authinfo. Merchant ids are added only in
        /// deferred mode.
        /// </summary>
        public static bool _UpdatePayResult(bool success)
        {
            var jreq = JObject.FromObject(new
            {
                resource = "updateWxpayfacePayResult",
                appid = wxAuthInfo.appid,
                sub_channel_id = wxAuthInfo.subChannelId,
                shop_id = shopId,
                authinfo = _authinfo,
                pay_result = success ? "SUCCESS" : "ERROR",
            });
            if (isDelay)
            {
                jreq["mch_id"] = wxAuthInfo.mchntId;
                jreq["sub_mch_id"] = wxAuthInfo.subMchntId;
            }
            var jresp = CallWxpayFaceEx(jreq);
            if (jresp == null || (String)jresp["return_code"] != "SUCCESS")
            {
                _WriteLog("Update PayResult Fail: " + (jresp == null ? "null" : jresp.ToString()));
                return false;
            }
            _WriteLog("Update PayResult Success: " + jresp.ToString());
            return true;
        }

        /// <summary>
        /// Whole seconds since the Unix epoch in UTC, with the fraction truncated: 100.9 seconds
        /// gives 100.
        /// </summary>
        private static long _GetTimeStamp()
        {
            return (Int64)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        private static void _WriteLog(String log)
        {
            Log.Write(LogType.微信脸, "WxFace", log);
        }
    }
}
