using System;
using System.Threading;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;

namespace CashRegisterAppMealService
{
    /// <summary>
    /// 主副机自动组网（方案A）：启动时按云端shopAppSn判定本机为主机/副机并自动建立主副机连接。
    /// - shopAppSn == 本机AppSn -> 主机：通过广播应答接纳副机并回写mainip，保持主副机数据原样
    /// - shopAppSn != 本机AppSn -> 副机：关闭可能已启动的KDS服务，启动寻主广播模块找主机IP
    /// 依赖现有主副机通讯机制（devices.ips / mainip）。
    /// </summary>
    public class MealDeviceAutoLink
    {
        /// <summary>
        /// Poll interval in milliseconds (10 s), shared by the login-wait loop and the main-host
        /// search loop; both sleep this long before or after each attempt.
        /// </summary>
        private const int FIND_MAIN_INTERVAL = 10000;
        /// <summary>
        /// Marker that OnBroadcastRequest returns for find-main-host requests it declines, so the
        /// caller can tell them apart from null, which it returns for other broadcast types.
        /// </summary>
        private const string SuppressReply = "__SUPPRESS_REPLY__";
        private static readonly object _initLock = new object();
        /// <summary>
        /// Set before any checks run, so an Init that returns early or throws is never retried in
        /// this process.
        /// </summary>
        private static bool _inited = false;
        /// <summary>
        /// Guarded by _initLock so that at most one search thread starts, even though TryDecideRole
        /// can run from both Init and the wait thread.
        /// </summary>
        private static bool _findMainStarted = false;

        /// <summary>角色已确认为副机</summary>
        public static bool decided_sub_flag = false;

        /// <summary>启动自动组网（重复调用安全）</summary>
        public static void Init()
        {
            lock (_initLock)
            {
                if (_inited) return;
                _inited = true;
                try
                {
                    string vt = CommCacheData.getItem("versionType");
                    // Auto-linking continues only when versionType is empty or "0".
                    if (!string.IsNullOrEmpty(vt) && vt != "0") return;
                    string mealModel = CommCacheData.getItem("mealModel");
                    // Only mealModel "1" takes part; any other value, including empty, leaves the
                    // existing main/sub setup untouched.
                    if (mealModel != "1") return;

                    // The responder starts before the role is known, but OnBroadcastRequest
                    // answers only after default_main_flag becomes true.
                    BroadcastResponder.Instance.OnRequest = OnBroadcastRequest;
                    BroadcastResponder.Instance.Start();

                    // Taken before the role decision: if mainip or devices is already stored, the
                    // login-wait thread below is skipped.
                    bool hasLinkCache = !string.IsNullOrEmpty(MealCacheData.GetItem("mainip")) || !string.IsNullOrEmpty(MealCacheData.GetItem("devices"));
                    if (TryDecideRole())
                    {
                        return;
                    }
                    // Login data is not ready yet, so both decision flags are reset to false until
                    // a role is actually chosen.
                    MealActionClient.subMachineDecided = false;
                    MealActionClient.defaultMainDecided = false;
                    if (!hasLinkCache)
                    {
                        // The waiting thread starts only when no earlier link data exists.
                        // Otherwise Init ends without a role decision and the stored setup is
                        // kept.
                        Thread t = new Thread(WaitLoginAndDecide);
                        t.IsBackground = true;
                        t.Name = "MealAutoLinkWaitLogin";
                        t.Start();
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only logged; because _inited is already true, Init will not run
                    // again.
                    Log.Write(LogType.MealError, "主副机自动组网", "Init异常: " + ex.Message);
                }
            }
        }

        /// <summary>登录完成后决定角色；登录信息未就绪返回false</summary>
        private static bool TryDecideRole()
        {
            string cacheLogin = CommCacheData.getItem("cache_login");
            // No cached login yet; the caller treats false as "try again later".
            if (string.IsNullOrEmpty(cacheLogin)) return false;
            CacheLoginInfo login;
            try { login = JsonConvert.DeserializeObject<CacheLoginInfo>(cacheLogin); } catch (Exception ex)
            {
                Log.Write(LogType.MealError, "主副机自动组网", "cache_login解析异常: " + ex.Message);
                return false;
            }
            if (login == null) return false;

            // Only an exact, non-empty match makes this machine the main host. For example,
            // shopAppSn "A1" with appSn "A1" gives main; "A2" or an empty value falls through to
            // the sub role.
            if (!string.IsNullOrEmpty(login.shopAppSn) && login.shopAppSn == Config.appSn)
            {
                DeviceMng.default_main_flag = true;
                MealActionClient.defaultMainDecided = true;
                Log.Write(LogType.MealInfo, "主副机自动组网", string.Format("云端shopAppSn={0}与本机终端一致，本机为默认主机（保持主副机数据原样）", login.shopAppSn));
                return true;
            }
            // From this point on, this machine is a sub machine.
            decided_sub_flag = true;
            MealActionClient.subMachineDecided = true;
            Log.Write(LogType.MealInfo, "主副机自动组网", string.Format("云端shopAppSn={0}非本机终端{1}，本机为副机，启动广播寻主", login.shopAppSn, Config.appSn));

            // 副机禁止承担KDS服务（若已启动先关闭）
            try
            {
                // A sub machine must not keep running the KDS host. A failure while stopping it is
                // logged and does not block the search for the main host.
                if (KdsService.IsStarted)
                {
                    KdsService.StopHost();
                    Log.Write(LogType.MealInfo, "主副机自动组网", "副机角色确认，已关闭KDS服务");
                }
            }
            catch (Exception ex) { Log.Write(LogType.MealError, "主副机自动组网", "关闭KDS服务异常: " + ex.Message); }

            // If shopId is null, StartFindMainHost replaces it with "" before passing it to the
            // thread.
            StartFindMainHost(login.shopId);
            // Returns true for both roles once the login parses, which ends the wait loop.
            return true;
        }

        /// <summary>
        /// Checks every 10 s, with the first check after one full interval. It exits only when link
        /// data appears or a role is decided; exceptions are logged and the loop keeps going.
        /// </summary>
        private static void WaitLoginAndDecide()
        {
            while (true)
            {
                Thread.Sleep(FIND_MAIN_INTERVAL);
                try
                {
                    // Either key is enough to abandon auto-linking here, unlike the search loop,
                    // which needs both.
                    if (!string.IsNullOrEmpty(MealCacheData.GetItem("mainip")) || !string.IsNullOrEmpty(MealCacheData.GetItem("devices")))
                    {
                        Log.Write(LogType.MealInfo, "主副机自动组网", "等待登录期间已出现主副机设置，跳过自动组网");
                        break;
                    }
                    if (TryDecideRole()) break;
                }
                catch (Exception ex) { Log.Write(LogType.MealError, "主副机自动组网", "WaitLoginAndDecide异常: " + ex.Message); }
            }
        }

        private static void StartFindMainHost(string shopId)
        {
            // The check and set happen under the lock. When the caller is Init, which already
            // holds the same lock, C# lock re-entry on the same thread lets this proceed without
            // deadlock.
            lock (_initLock)
            {
                if (_findMainStarted) return;
                _findMainStarted = true;
            }
            Thread t = new Thread(FindMainHostLoop);
            t.IsBackground = true;
            t.Name = "MealAutoLinkFindMain";
            // The thread receives the shop id as its object parameter.
            t.Start(shopId ?? "");
        }

        private static void FindMainHostLoop(object shopIdObj)
        {
            string shopId = shopIdObj as string ?? "";
            BroadcastHelper helper = new BroadcastHelper();
            while (true)
            {
                try
                {
                    // 本机已确认为默认主机或主副机数据已建立则停止寻主
                    if (DeviceMng.default_main_flag || !string.IsNullOrEmpty(MealCacheData.GetItem("mainip")) && !string.IsNullOrEmpty(MealCacheData.GetItem("devices")))
                    {
                        Log.Write(LogType.MealInfo, "主副机自动组网", "主副机数据已建立，停止寻主广播");
                        break;
                    }
                    Log.Write(LogType.MealInfo, "主副机自动组网", "副机发送寻主广播 shopId=" + shopId);
                    // Sends a payload such as "shopId=88". On the host side this is read by
                    // ParseShopId.
                    var msgList = helper.SendBroadcasMsg(BroadcasType.AutoFindMainHost, "shopId=" + shopId);
                    if (msgList != null && msgList.Count > 0)
                    {
                        foreach (var msg in msgList)
                        {
                            // Takes the ip of the first reply that has the matching type and a
                            // non-empty ip.
                            if (msg.BroadcasType == BroadcasType.AutoFindMainHost && !string.IsNullOrEmpty(msg.ip))
                            {
                                string mainIp = msg.ip;
                                Log.Write(LogType.MealInfo, "主副机自动组网", string.Format("收到主机应答，主机IP={0}", mainIp));
                                MealCacheData.SetItem("mainip", mainIp);
                                // Exits only the foreach. The outer loop still sleeps and then
                                // checks the stop condition again.
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex) { Log.Write(LogType.MealError, "主副机自动组网", "FindMainHostLoop异常: " + ex.Message); }
                // Runs after every attempt, whether it succeeded, got no reply or failed.
                Thread.Sleep(FIND_MAIN_INTERVAL);
            }
        }

        /// <summary>主机广播应答回调（非寻主广播返回null，不应答时返回抑制标记）</summary>
        private static string OnBroadcastRequest(BroadcasType type, string remoteIp, string payload)
        {
            // Other broadcast types get null rather than the suppress marker.
            if (type != BroadcasType.AutoFindMainHost) return null;

            try
            {
                // 仅主机响应寻主广播
                if (!DeviceMng.default_main_flag) return SuppressReply;

                // shopId校验
                string reqShopId = ParseShopId(payload);
                // Re-read from cache_login on every request, so a host that is not logged in yet
                // will start matching once login data appears.
                string myShopId = GetMyShopId();
                if (string.IsNullOrEmpty(myShopId))
                {
                    Log.Write(LogType.MealInfo, "主副机自动组网", string.Format("寻主广播匹配失败：本机未登录，忽略 remote={0} payload={1}", remoteIp, payload));
                    return SuppressReply;
                }
                // Exact string comparison, so an empty or missing shopId in the payload never
                // matches a real shop id.
                if (reqShopId != myShopId)
                {
                    Log.Write(LogType.MealInfo, "主副机自动组网", string.Format("寻主广播匹配失败：shopId不一致，忽略 remote={0} 副机shopId={1} 本机shopId={2}", remoteIp, reqShopId, myShopId));
                    return SuppressReply;
                }

                // 已接纳副机IP直接应答主机IP
                if (DeviceMng.devices.ips.Contains(remoteIp))
                {
                    EnsureHostIpInDevices(remoteIp);
                    return "mainip=" + DeviceMng.devices.mainip;
                }

                // 主机IP首次确定：mainip为空时才选址，已确定则为幂等
                if (string.IsNullOrEmpty(DeviceMng.devices.mainip))
                {
                    string mainIp = ChooseLocalIp(remoteIp);
                    if (string.IsNullOrEmpty(mainIp))
                    {
                        Log.Write(LogType.MealInfo, "主副机自动组网", string.Format("寻主广播匹配失败：未获取到本机可用IP，忽略 remote={0}", remoteIp));
                        // With no usable local IPv4 the request is declined and the sub machine
                        // keeps retrying.
                        return SuppressReply;
                    }
                    DeviceMng.devices.mainip = mainIp;
                    if (!DeviceMng.devices.ips.Contains(mainIp)) DeviceMng.devices.ips.Add(mainIp);
                    // These changes go only to DeviceMng.devices; this branch writes no cache
                    // itself.
                    DeviceMng.devices.updatetm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff");
                }
                // 接纳副机
                DeviceMng.AddDevice(remoteIp, "");
                Log.Write(LogType.MealInfo, "主副机自动组网", string.Format("寻主广播匹配成功：已登记副机 remote={0} shopId={1} 主机IP={2}", remoteIp, reqShopId, DeviceMng.devices.mainip));
                // 返回本机IP作为响应
                return "mainip=" + DeviceMng.devices.mainip;
            }
            catch (Exception ex) { Log.Write(LogType.MealError, "主副机自动组网", "OnBroadcastRequest异常: " + ex.Message); return SuppressReply; }
        }

        /// <summary>保证mainip在devices.ips内</summary>
        private static void EnsureHostIpInDevices(string remoteIp)
        {
            // Acts only when mainip is set but missing from ips. It then adds it, writes devices
            // to the cache as JSON and refreshes the local IP.
            if (!string.IsNullOrEmpty(DeviceMng.devices.mainip) && !DeviceMng.devices.ips.Contains(DeviceMng.devices.mainip))
            {
                DeviceMng.devices.ips.Add(DeviceMng.devices.mainip);
                DeviceMng.devices.updatetm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff");
                MealCacheData.SetItem("devices", JsonConvert.SerializeObject(DeviceMng.devices));
                DeviceMng.RefreshLocalIp();
                Log.Write(LogType.MealInfo, "主副机自动组网", string.Format("补充主机IP到devices.ips: {0}", DeviceMng.devices.mainip));
            }
        }

        /// <summary>
        /// Reads '&amp;'-separated key=value pairs and returns the value of the first key that is
        /// exactly "shopId". For example, "a=1&amp;shopId=88" gives "88". Returns "" when the key
        /// is absent or the payload is empty.
        /// </summary>
        private static string ParseShopId(string payload)
        {
            if (string.IsNullOrEmpty(payload)) return "";
            string[] kvs = payload.Split('&');
            for (int i = 0; i < kvs.Length; i++)
            {
                int idx = kvs[i].IndexOf('=');
                // idx > 0 skips pairs that have no key, such as "=88".
                if (idx > 0 && kvs[i].Substring(0, idx) == "shopId")
                {
                    return kvs[i].Substring(idx + 1);
                }
            }
            return "";
        }

        /// <summary>
        /// Any missing, null or unparsable login yields "", which OnBroadcastRequest treats as not
        /// logged in.
        /// </summary>
        private static string GetMyShopId()
        {
            try
            {
                string cacheLogin = CommCacheData.getItem("cache_login");
                if (string.IsNullOrEmpty(cacheLogin)) return "";
                CacheLoginInfo login = JsonConvert.DeserializeObject<CacheLoginInfo>(cacheLogin);
                return login != null ? login.shopId ?? "" : "";
            }
            catch { return ""; }
        }

        /// <summary>在本机所有可用IPv4中选择与副机同网段的地址</summary>
        private static string ChooseLocalIp(string remoteIp)
        {
            System.Collections.Generic.List<string> ips = CashRegisterApp.Common.NetWork.BroadcastHelper.GetAllLocalIPv4();
            // An empty result makes OnBroadcastRequest decline the request.
            if (ips == null || ips.Count == 0) return "";
            // 优先匹配与副机IP同前三段的本机IP
            string prefix = "";
            int lastDot = (remoteIp ?? "").LastIndexOf('.');
            if (lastDot > 0) prefix = remoteIp.Substring(0, lastDot + 1);
            for (int i = 0; i < ips.Count; i++)
            {
                if (!string.IsNullOrEmpty(prefix) && ips[i].StartsWith(prefix)) return ips[i];
            }
            return ips[0];
        }
    }
}
