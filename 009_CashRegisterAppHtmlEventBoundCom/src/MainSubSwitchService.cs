/*
 * Registers this machine's appSn with the server for the logged-in shop, without blocking the
 * caller. UpdateShopAppSnAsync queues UpdateShopAppSnWithRetry on the thread pool, and that method
 * calls UpdateShopAppSn up to five times, doubling the pause between attempts. UpdateShopAppSn
 * reads the shared cache_login JSON, signs and posts an updateShopAppSn.action request, and reads
 * the response code. On success it writes the new shopAppSn back into cache_login. Each outcome is
 * only logged; nothing is returned to the caller.
 */
using System;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class MainSubSwitchService
    {
        //开机上送本机 appSn：最大重试次数与退避起始间隔
        private const int MAX_RETRY = 5;
        private const int BASE_INTERVAL = 3000;

        /// <summary>
        /// 开机异步上送本机 appSn，失败时按指数退避重试。
        /// </summary>
        public static void UpdateShopAppSnAsync()
        {
            // Returns at once and the caller gets no result; exceptions are caught per attempt
            // inside the worker.
            System.Threading.ThreadPool.QueueUserWorkItem((obj) =>
            {
                UpdateShopAppSnWithRetry();
            });
        }

        private static void UpdateShopAppSnWithRetry()
        {
            int interval = BASE_INTERVAL;
            for (int i = 1; i <= MAX_RETRY; i++)
            {
                string msg = "";
                try
                {
                    // A false return covers a missing login, missing shopId/mchntCd, a network
                    // error and a server rejection; all of them are retried alike.
                    if (UpdateShopAppSn(out msg))
                    {
                        CashRegisterApp.Common.LogManager.Log.Write(CashRegisterApp.Common.LogManager.LogType.Info,
                            "主副机切换", string.Format("updateShopAppSn成功（第{0}次）：{1}", i, msg));
                        return;
                    }
                    CashRegisterApp.Common.LogManager.Log.Write(CashRegisterApp.Common.LogManager.LogType.Info,
                        "主副机切换", string.Format("updateShopAppSn失败（第{0}/{1}次）：{2}", i, MAX_RETRY, msg));
                }
                catch (Exception ex)
                {
                    CashRegisterApp.Common.LogManager.Log.Write(CashRegisterApp.Common.LogManager.LogType.Error,
                        "主副机切换", string.Format("updateShopAppSn异常（第{0}/{1}次）：{2}", i, MAX_RETRY, ex.Message));
                }
                if (i < MAX_RETRY)
                {
                    System.Threading.Thread.Sleep(interval);
                    // No pause follows the fifth attempt, so the waits are 3000, 6000, 12000 and
                    // 24000 ms, 45 s in all.
                    interval *= 2;
                }
            }
            CashRegisterApp.Common.LogManager.Log.Write(CashRegisterApp.Common.LogManager.LogType.Info,
                "主副机切换", "updateShopAppSn连续" + MAX_RETRY + "次失败，停止重试");
        }

        /// <summary>
        /// 向服务端更新门店机器码,返回true则开机注册门店机器码
        /// </summary>
        /// <returns></returns>
        private static bool UpdateShopAppSn(out string msg)
        {
            msg = "";
            string cacheLogin = CommCacheData.getItem("cache_login");
            if (string.IsNullOrEmpty(cacheLogin))
            {
                msg = RenriTecConfig.zh("未登录，cache_login为空");
                return false;
            }

            // cache_login 缺少 shopId/mchntCd 时无法组装合法入参
            CacheLoginInfo cacheLoginInfo = JsonConvert.DeserializeObject<CacheLoginInfo>(cacheLogin);
            if (cacheLoginInfo == null || string.IsNullOrEmpty(cacheLoginInfo.shopId) || string.IsNullOrEmpty(cacheLoginInfo.mchntCd))
            {
                msg = "cache_login缺少shopId/mchntCd";
                return false;
            }

            // Fields are joined as key=value pairs with '&' in alphabetical key order and signed
            // with Config.termKey; changing the order or any value changes the mac sent below.
            string macOrignStr = "appSn=" + Config.appSn + "&cashierId=" + cacheLoginInfo.cashierId + "&channelType="
                                 + Config.channelType + "&mchntCd=" + cacheLoginInfo.mchntCd + "&shopId=" + cacheLoginInfo.shopId;

            UpdateShopAppSnMessage message = new UpdateShopAppSnMessage()
            {
                newAppSn = Config.appSn,
                defaultTermId = cacheLoginInfo.termId,
                serverIp = GetLocalIp()
            };
            String messageStr = JsonConvert.SerializeObject(message);

            var req = new
            {
                newAppSn = Config.appSn,
                cashierId = cacheLoginInfo.cashierId,
                channelType = Config.channelType,
                mchntCd = cacheLoginInfo.mchntCd,
                shopId = cacheLoginInfo.shopId,
                mac = MacHelper.Mac(Config.termKey, macOrignStr),
                gridId = cacheLoginInfo.termId,
                hardWareFlag = "WINDOWS",
                appVer = Config.version,
                resultMsg = msg
            };

            string curResult = new Request().Post(Config.url + "updateShopAppSn.action",
                                                  JsonConvert.SerializeObject(req), 8000, "");

            // A reply containing the WebException text is treated as a network failure, not as a
            // server answer.
            if (curResult.IndexOf("System.Net.WebException:") != -1)
            {
                msg = RenriTecConfig.zh("网络错误");
                return false;
            }

            string resultCode = "";
            string resultMsg = "";

            // Parse throws on a non-JSON body, and the retry loop's catch counts that as a failed
            // attempt.
            JObject jo = Newtonsoft.Json.Linq.JObject.Parse(curResult);
            JToken value;
            if (jo.TryGetValue("resultCode", out value))
            {
                resultCode = value.ToString();
            }
            // code and msg are read only when resultCode or resultMsg is missing or empty, so both
            // reply shapes are accepted.
            if (string.IsNullOrEmpty(resultCode) && jo.TryGetValue("code", out value))
            {
                resultCode = value.ToString();
            }

            if (jo.TryGetValue("resultMsg", out value))
            {
                resultMsg = value.ToString();
            }
            if (string.IsNullOrEmpty(resultMsg) && jo.TryGetValue("msg", out value))
            {
                resultMsg = value.ToString();
            }
            msg = resultCode + " " + resultMsg;
            // Both '000000' and '0000' mean success; any other code, including an empty one, fails
            // with msg set to 'code message'.
            if (resultCode != "000000" && resultCode != "0000")
            {
                return false;
            }

            // 更新成功后同步刷新本地 cache_login.shopAppSn，其余字段不变
            try
            {
                // The raw cache_login text is reparsed so that fields CacheLoginInfo does not map
                // are kept; a failure here is only logged and still returns true.
                JObject cacheLogoutInfo = Newtonsoft.Json.Linq.JObject.Parse(cacheLogin);
                cacheLogoutInfo["shopAppSn"] = Config.appSn;
                CommCacheData.setItem("cache_login", cacheLogoutInfo.ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                CashRegisterApp.Common.LogManager.Log.Write(CashRegisterApp.Common.LogManager.LogType.Error,
                    "主副机切换", "更新本地cache_login.shopAppSn异常: " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// 获取本机的主机IP地址
        /// </summary>
        /// <returns></returns>
        private static string GetLocalIp()
        {
            try
            {
                System.Net.IPAddress[] address = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList;
                return address.Length > 0 ? address[0].ToString() : "127.0.0.1";
            }
            catch (Exception ex)
            {
                CashRegisterApp.Common.LogManager.Log.Write(CashRegisterApp.Common.LogManager.LogType.Exception, "Exception",
                                                            ex.Message);
                return "";
            }
        }

    }
}
