/*
 * Sends HTTP requests with HttpWebRequest and returns the response body decoded as UTF-8, or the
 * exception text after logging it, so callers get a string either way. Every public method reduces
 * to the private byte[] Send. JSON, form and GET calls first turn their string body into UTF-8
 * bytes, while UploadRequest builds a multipart body in memory. The class also holds the static
 * list of supported UI languages and the keys of those flagged cssLang.
 */
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.TransData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace CashRegisterApp.Common.NetWork
{
    /// <summary>
    /// 云端接口请求；失败时不抛异常，返回异常文本（调用方据此查找 "System.Net.WebException:"）
    /// </summary>
    public class Request
    {
        /// <summary>
        /// 程序支持的语言
        /// </summary>
        public static IEnumerable<LangConfigItem> langConfigItems = new List<LangConfigItem>()
        {
            new LangConfigItem() { k = "zh", langId = "zh", langKey = "zh", v = "简体中文" },
            new LangConfigItem() { k = "cht", langId = "cht", langKey = "cht", v = "繁體中文" },
            new LangConfigItem() { k = "en", langId = "en", langKey = "en", v = "English", cssLang = true },
            new LangConfigItem() { k = "id", langId = "id", langKey = "id", v = "Bahasa Indonesia", cssLang = true },
        };

        /// <summary>
        /// 使用 zh_en.css 样式的语言
        /// </summary>
        public static List<string> cssLangList = langConfigItems.Where(x => x.cssLang).Select(x => x.k).ToList();

        /// <summary>
        /// POST JSON 报文
        /// </summary>
        /// <param name="header">Authorization 头，空则不发送</param>
        public string Post(string url, string message, int timeout, string header = "")
        {
            return Send(url, "POST", "application/json;charset=UTF-8", message, timeout, header);
        }

        public Task<string> PostAsync(string url, string message, int timeout)
        {
            return Task.Run(() => Post(url, message, timeout));
        }

        /// <summary>
        /// POST 表单（已编码的 a=b&amp;c=d）
        /// </summary>
        public string PostFormData(string url, string formData, int timeout)
        {
            return Send(url, "POST", "application/x-www-form-urlencoded", formData, timeout, "");
        }

        public string Get(string url, int timeout)
        {
            // The cast selects the byte[] overload; a bare null would be ambiguous between the two
            // Send overloads.
            return Send(url, "GET", null, (byte[])null, timeout, "");
        }

        /// <summary>
        /// multipart/form-data 上传文件，参数作为表单字段
        /// </summary>
        public string UploadRequest(Dictionary<string, object> fields, string url, string filePath)
        {
            // The boundary comes from the current tick count in hex, so each upload gets a
            // different one.
            string boundary = "----" + DateTime.Now.Ticks.ToString("x");
            using (MemoryStream body = new MemoryStream())
            {
                Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
                foreach (var item in fields)
                {
                    // Each field becomes its own part; a null value is written as an empty string
                    // by the concatenation.
                    write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + item.Key + "\"\r\n\r\n" + item.Value + "\r\n");
                }
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(filePath) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                try
                {
                    byte[] file = File.ReadAllBytes(filePath);
                    body.Write(file, 0, file.Length);
                }
                catch (Exception ex)
                {
                    // If the file cannot be read, its exception text is returned and no request is
                    // sent.
                    return ex.ToString();
                }
                write("\r\n--" + boundary + "--\r\n");
                // The closing delimiter carries the trailing dashes; uploads use a fixed 60 s
                // timeout.
                return Send(url, "POST", "multipart/form-data; boundary=" + boundary, body.ToArray(), 60000, "");
            }
        }

        /// <summary>
        /// 按时区转换返回报文；无转换规则时原样返回
        /// </summary>
        public string TimeZoneTransRspData(string url, string rspData)
        {
            // Returns rspData unchanged; url is not used.
            return rspData;
        }

        internal string Send(string url, string method, string contentType, string message, int timeout, string header)
        {
            // A null message stays null, so the request goes out without a body or Content-Type.
            return Send(url, method, contentType, message == null ? null : Encoding.UTF8.GetBytes(message), timeout, header);
        }

        private string Send(string url, string method, string contentType, byte[] data, int timeout, string header)
        {
            string responseMessage;
            HttpWebRequest request = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Timeout = timeout;
                // Both the wait for a response and each stream read or write are limited by the
                // same millisecond value.
                request.ReadWriteTimeout = timeout;
                // A null proxy connects directly and skips proxy discovery.
                request.Proxy = null;
                // Each request uses its own connection instead of reusing a pooled one.
                request.KeepAlive = false;
                if (!string.IsNullOrEmpty(header))
                {
                    request.Headers[HttpRequestHeader.Authorization] = header;
                }
                if (data != null)
                {
                    request.ContentType = contentType;
                    using (Stream outStream = request.GetRequestStream())
                    {
                        outStream.Write(data, 0, data.Length);
                    }
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    responseMessage = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including non-2xx statuses that GetResponse throws as WebException,
                // is logged under NetWork and returned as text.
                responseMessage = ex.ToString();
                Log.Write(LogType.NetWork, url, responseMessage);
            }
            finally
            {
                // Abort also runs after success, releasing the request whether or not the response
                // was read.
                request?.Abort();
            }
            return responseMessage;
        }
    }
}
