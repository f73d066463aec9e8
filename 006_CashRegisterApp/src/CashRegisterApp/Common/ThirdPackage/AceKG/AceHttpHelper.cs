/*
 * Wraps blocking HTTP calls to a local recognition server and maps its JSON replies into small
 * result types. Get and Post share one static client, return the response body only for a success
 * status, and return null for any other status or any thrown exception, logging each case.
 * AutoDetect, SetFeedBack and Activate build their JSON with Newtonsoft.Json, send it through
 * Post, and read the reply as an AceHttpResponse envelope whose code field decides success.
 * Exceptions raised by blocking on tasks are unwrapped by BuildExceptionDetail before they are
 * logged.
 */
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using System.Net.Http;
using EvdaRen.ElsaRenSDK;
using EvdaRen.ElsaRenSDK.Model;

namespace CashRegisterApp.Common.ThirdPackage.AceKG
{
    public class AceHttpHelper
    {
        private static readonly EvdaRen.ElsaRenSDK.AiLogger log = new EvdaRen.ElsaRenSDK.AiLogger();
        /// <summary>
        /// One client is shared by every AceHttpHelper instance in the process. Its 1-second
        /// timeout covers the whole exchange, so a slower server shows up as a cancellation
        /// exception, which Get and Post catch and turn into null.
        /// </summary>
        private static HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(1) }; //超时时间1秒

        // 第一个 get 请求
        public string Get(string url)
        {
            try
            {
                // Blocks the calling thread on the task, so failures arrive wrapped in an
                // AggregateException, which BuildExceptionDetail unwraps.
                HttpResponseMessage response = httpClient.GetAsync(url).Result;
                if (response.IsSuccessStatusCode)
                {
                    var result = response.Content.ReadAsStringAsync().Result;
                    log.Info("AceHttpHelper Get Response:" + result);
                    return result;
                }
                else
                {
                    log.Error("AceHttpHelper Get Failed:" + response.StatusCode.ToString());
                    // A failed status and an exception both give null, so callers cannot tell an
                    // HTTP error from a timeout; only the log keeps the difference.
                    return null;
                }
            }
            catch (Exception ex)
            {
                log.Error("AceHttpHelper Get Error:" + BuildExceptionDetail(ex));
                return null;
            }
        }

        // 其他的 post 请求
        public string Post(string url, string json)
        {
            try
            {
                // The body is sent as UTF-8 with a JSON content type even when json is an empty
                // string, as AutoDetect sends it.
                StringContent content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = httpClient.PostAsync(url, content).Result;
                if (response.IsSuccessStatusCode)
                {
                    var result = response.Content.ReadAsStringAsync().Result;
                    log.Info("AceHttpHelper Post Response:" + result);
                    return result;
                }
                else
                {
                    log.Error("AceHttpHelper Post Failed:" + response.StatusCode.ToString());
                    return null;
                }
            }
            catch (Exception ex)
            {
                log.Error("AceHttpHelper Post Error:" + BuildExceptionDetail(ex));
                return null;
            }
        }

        /// <summary>
        /// 构建异常详细信息，包含原始异常类型和消息
        /// </summary>
        private static string BuildExceptionDetail(Exception ex)
        {
            // An empty string keeps the log concatenation in the callers working.
            if (ex == null) return string.Empty;

            Exception inner = ex;
            // Walks down nested AggregateException layers until it reaches a non-aggregate
            // exception or an aggregate with no inner exception. For an aggregate wrapping a
            // TaskCanceledException, the report starts with the TaskCanceledException full type
            // name.
            while (inner is AggregateException agg && agg.InnerException != null)
            {
                inner = agg.InnerException;
            }

            var sb = new StringBuilder();
            sb.Append(inner.GetType().FullName).Append(" - ").Append(inner.Message);
            // Only one further inner level is appended, and it uses the short type name.
            if (inner.InnerException != null)
            {
                sb.Append(" | Inner: ")
                  .Append(inner.InnerException.GetType().Name)
                  .Append(" - ")
                  .Append(inner.InnerException.Message);
            }
            sb.Append(" | StackTrace: ").Append(inner.StackTrace);
            return sb.ToString();
        }

        public AutoDetectResult AutoDetect()
        {
            var result = Post("http://localhost:3000/api/ace-kg/autoDetect", "");
            // A null body from Post skips deserialization, and the reply counts only when
            // IsSuccess holds.
            AceHttpResponse<AutoDetectResult> data = result == null ? null : JsonConvert.DeserializeObject<AceHttpResponse<AutoDetectResult>>(result);
            if (data != null && data.IsSuccess)
            {
                // This can still be null if the reply carried no data field.
                return data.data;
            }
            return null;
        }

        public bool SetFeedBack(string sessionId, string goodsId, string goodsName)
        {
            // The goods id goes into code and the name into productName. hit is always true, so
            // every call reports a confirmed match for the session.
            var setData = new SetFeedBackInput() { sessionId = sessionId, code = goodsId, productName = goodsName, hit = true };
            var input = JsonConvert.SerializeObject(setData);
            var result = Post("http://localhost:3000/api/ace-kg/setFeedBack", input);
            // The reply data is ignored; only the envelope code matters.
            AceHttpResponse<object> data = result == null ? null : JsonConvert.DeserializeObject<AceHttpResponse<object>>(result);
            if (data != null && data.IsSuccess)
            {
                return true;
            }
            return false;
        }

        internal string Activate(string cdKey, string appSn)
        {
            // cdKey travels as snNo and appSn as posCode, while tenant keeps its default.
            var setData = new ActivateInput() { snNo = cdKey, posCode = appSn};
            var input = JsonConvert.SerializeObject(setData);
            var result = Post("http://localhost:3000/api/ace-kg/initPos", input);
            var data = JsonConvert.DeserializeObject<AceHttpResponse<string>>(result);
            if (data.IsSuccess)
            {
                // An empty string means success; otherwise the server's message is returned to the
                // caller.
                return "";
            }
            return data.message;
        }
    }

    /// <summary>
    /// Envelope shared by every reply from the local server, with the payload typed per endpoint.
    /// </summary>
    public class AceHttpResponse<T>
    {
        public int code { get; set; }
        public string message { get; set; }
        public T data { get; set; }
        public bool IsSuccess
        {
            get
            {
                // Zero means success here, unlike ReplyCodeType, where Success is 1. A reply that
                // omits code also deserializes to 0 and counts as success.
                if (this.code == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }



    public class AutoDetectResult
    {
        /// <summary>
        /// 多个商品用逗号分割
        /// </summary>
        public string productcode  { get; set; }
        /// <summary>
        /// Returned to callers as the identification id and sent back unchanged by SetFeedBack.
        /// </summary>
        public string sessionId { get; set; }
    }

    public class SetFeedBackInput
    {
        public string code { get; set; }
        public string sessionId { get; set; }
        public string productName { get; set; }
        public bool hit { get; set; }
    }

    public class ActivateInput
    {
        public string snNo { get; set; }
        public string posCode { get; set; }
        /// <summary>
        /// Fixed default tenant value, serialized with every activation request unless it is
        /// overwritten.
        /// </summary>
        public string tenant { get; set; }= "fyrj";
    }
}
