using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace CashRegisterApp.Common.NetWork
{
    /// <summary>
    /// 局域网内主机/KDS 通讯；失败时返回异常文本
    /// </summary>
    public static class HttpClientHelper
    {
        /// <summary>
        /// POST 原始 UTF-8 文本（/Foundation/SendMessage/）
        /// </summary>
        public static string PostMessage(string url, string message, int timeout)
        {
            return Send(url, "POST", "text/plain", message, timeout);
        }

        public static Task<string> PostMessageAsync(string url, string message, int timeout)
        {
            return Task.Run(() => PostMessage(url, message, timeout));
        }

        /// <summary>
        /// POST JSON（KDS 接口）
        /// </summary>
        public static Task<string> PostAsync(string url, string json, int timeout)
        {
            return Task.Run(() => Send(url, "POST", "application/json", json, timeout));
        }

        public static string Get(string url, int timeout)
        {
            return Send(url, "GET", null, null, timeout);
        }

        public static Task<string> GetAsync(string url, int timeout)
        {
            return Task.Run(() => Get(url, timeout));
        }

        private static string Send(string url, string method, string contentType, string message, int timeout)
        {
            HttpWebRequest request = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                request.Proxy = null;
                request.KeepAlive = false;
                if (message != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(message);
                    request.ContentType = contentType;
                    using (Stream outStream = request.GetRequestStream())
                    {
                        outStream.Write(data, 0, data.Length);
                    }
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
            finally
            {
                request?.Abort();
            }
        }
    }
}
