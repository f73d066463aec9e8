/*
 * Posts a message to a URL as a single form field and returns the response body as text.
 * PostMessage URL-encodes the message into reqData=..., writes it as UTF-8 and reads the reply as
 * UTF-8. A failure inside the send-and-read block returns the exception text instead of throwing.
 * The static CookieContainer is shared by every instance, so cookies set by one response are sent
 * on later calls to the same host.
 */
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace CashRegisterApp.Common.NetWork
{
    /// <summary>
    /// Http通讯客户端，提供HTTP和HTTPS两种方式访问远程机器
    /// </summary>
    public class HttpClient
    {
        /// <summary>
        /// Cookie
        /// </summary>
        private static CookieContainer _Cookie;

        /// <summary>
        /// 默认UserAgent
        /// </summary>
        private const string DefaultUserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";

        /// <summary>
        /// 证书校验，仅接受无错误的证书
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        private bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a certificate only when the platform reports no chain, name or availability
            // error.
            return errors == SslPolicyErrors.None;
        }   

        /// <summary>
        /// HTTP和HTTPS协议通讯客户端
        /// </summary>
        /// <param name="url">访问地址URL</param>
        /// <param name="message">发送数据</param>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        public string PostMessage(string url, string message, int timeout)
        {
            Log.Write(LogType.Debug, "request", "[" + message + "]");
            
                if (string.IsNullOrEmpty(url))  
                {
                    // Errors before the try block below, such as this null or empty URL, escape as
                    // exceptions; only failures inside the try become the returned text.
                    throw new System.ArgumentNullException("url");
                }
                HttpWebRequest request = null;
                if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    // ServicePointManager's callback is global, so setting it here applies to
                    // every later HTTPS request in the application, not only this one.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                    request = WebRequest.Create(url) as HttpWebRequest;
                    request.ProtocolVersion = HttpVersion.Version10;
                }
                else
                {
                    request = WebRequest.Create(url) as HttpWebRequest;
                }
                request.ServicePoint.ConnectionLimit = int.MaxValue;
                // timeout is in milliseconds and bounds both the wait for a response and each
                // stream read or write.
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                request.Proxy = null;
                // With KeepAlive off and the Abort in finally, each call uses its own connection.
                request.KeepAlive = false;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                ServicePointManager.DefaultConnectionLimit = 512;
                request.UserAgent = DefaultUserAgent;
                if (_Cookie == null)
                {
                    _Cookie = new CookieContainer();
                }

                request.CookieContainer = _Cookie;
                StringBuilder buffer = new StringBuilder();
                // For example, the message a=1&b=2 is sent as reqData=a%3d1%26b%3d2.
                buffer.AppendFormat("{0}={1}", "reqData", HttpUtility.UrlEncode(message));
                WebResponse response = null;
                StreamReader reader = null;
                String responseMessage = string.Empty;
                try
                {
                    byte[] postData = Encoding.UTF8.GetBytes(buffer.ToString());
                    using (Stream outStream = request.GetRequestStream())
                    {
                        outStream.Write(postData, 0, postData.Length);
                    }
                    response = request.GetResponse();
                    reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    responseMessage = reader.ReadToEnd();
                }
                catch (Exception ex)
                {
                    // Timeouts, HTTP error statuses and connection failures all come back as
                    // ex.ToString(), so callers see exception text where a body was expected.
                    responseMessage = ex.ToString();
                }
                finally
                {
                    if (response != null)
                    {
                        response.Close();
                    }
                    if (reader != null)
                    {
                        reader.Close();
                    }

                    if (request != null)
                    {
                        // Abort releases the connection even when no response was read.
                        request.Abort();
                        request = null;
                    }
                }
                Log.Write(LogType.Debug, "response", "[" + responseMessage + "]");
                
                return responseMessage;
            
        }
    }
}
