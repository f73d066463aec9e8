/*
 * Thin wrapper over Request.Send for LAN calls to the host or KDS. PostMessage sends text/plain,
 * PostAsync sends JSON and Get sends no body. Each Async method runs the synchronous call on a
 * thread-pool task, so its result is likewise the response body or exception text.
 */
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
            // The empty header makes Request send no Authorization header; timeout is in
            // milliseconds.
            return new Request().Send(url, method, contentType, message, timeout, "");
        }
    }
}
