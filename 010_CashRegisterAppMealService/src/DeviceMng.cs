/*
 * Keeps track of which device on the local network is the main register, and keeps the device list
 * the same across the main and secondary machines. All state is static: the `devices` list (ips,
 * mainip, updatetm), the derived `local_ip` and `self_main_flag`, the `syncips` acknowledgements,
 * and per-ip retry bookkeeping. Each change to `devices` is written to the "devices" and "mainip"
 * cache items and then followed by `RefreshLocalIp`, so the derived flags match the list.
 * `NotifyOthers` pushes the list to peers, and peers answer through `ExecNotifyOthers`.
 * `SyncMainTableData` pulls table data, logs and detail numbers from the main, which answers
 * through `ExecSyncMainTableData`. A "0001" result carries the other side's list, and the receiver
 * adopts it.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.TransData.MealCluster.Models;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace CashRegisterAppMealService
{
    public class DeviceMng
    {
        /// <summary>
        /// 是否自身是主设备
        /// </summary>
        public static bool self_main_flag = false;
        /// <summary>
        /// 是否默认主机（云端shopAppSn与本机一致，由主副机自动组网判定）
        /// </summary>
        public static bool default_main_flag = false;
        /// <summary>
        /// 本机IP
        /// </summary>
        public static string local_ip = "";

        /// <summary>
        /// Set by `SyncMainTableData`: true only after the main answered "0000". No main, an
        /// unreachable main, or a "0001" reply sets it false. The exception path leaves it
        /// unchanged.
        /// </summary>
        public static bool main_online = false;
        /// <summary>
        /// The same port is used to build both the notify URL and the sync URL for remote devices,
        /// so every peer is expected to listen on this device's port. Assigning it also saves the
        /// value under "httpport".
        /// </summary>
        public static int http_port
        {
            get{return _http_port;}
            set {
                _http_port = value;
                MealCacheData.SetItem("httpport",_http_port.ToString());
            }
        }
        /// <summary>
        /// 设备状态数据
        /// </summary>
        public static DeviceStatus devices = new DeviceStatus();
        /// <summary>
        /// IPs that acknowledged the current list with "0000". `NotifyOthers` skips these, and the
        /// set is cleared when this machine becomes main or when a peer's newer list is adopted, so
        /// everyone is notified again.
        /// </summary>
        public static List<string> syncips = new List<string>();

        // 通知副机失败计数: key=ip, value=连续失败次数
        // 退避节奏按 10s -> 30s -> 60s 推进, 上限 60s; 一旦副机正常响应立即清零
        private static readonly Dictionary<string, int> _notifyFailCounts = new Dictionary<string, int>();
        /// <summary>
        /// Written on every notify attempt, whether it succeeds or fails. It is only read when the
        /// fail count is above zero, so an attempt time has been recorded before it is used.
        /// </summary>
        private static readonly Dictionary<string, DateTime> _notifyLastAttempt = new Dictionary<string, DateTime>();
        /// <summary>
        /// Indexed by min(failCount-1, 2). The third step is the ceiling for any higher count.
        /// </summary>
        private static readonly int[] _notifyBackoffSeconds = new int[] { 10, 30, 60 };

        //MealService当前网站端口
        private static int _http_port = 9528;
        /// <summary>
        /// 从数据库读取数据
        /// </summary>
        public static void ReadFromDB()
        {
            // A missing or empty cache item yields a fresh `DeviceStatus` instead of
            // deserializing.
            string connjson = MealCacheData.GetItem("devices");
            if (string.IsNullOrEmpty(connjson))
            {
                devices = new DeviceStatus();
            }
            else
            {
                devices = JsonConvert.DeserializeObject<DeviceStatus>(connjson);
            }
        }
        /// <summary>
        /// 刷新本机IP地址
        /// </summary>
        public static void RefreshLocalIp()
        {
            local_ip = "";

            // Prefers the recorded main ip when it is both in the list and bound to this machine.
            // Otherwise the first listed ip found on this machine wins, in list order. Example:
            // ips [A, B], mainip B, both local → B; mainip empty → A.
            if (!string.IsNullOrEmpty(devices.mainip) && devices.ips.Contains(devices.mainip) && CheckLocalIp(devices.mainip))
            {
                local_ip = devices.mainip;
            }
            else
            {
                foreach (var ip in devices.ips)
                {
                    if (CheckLocalIp(ip))
                    {
                        local_ip = ip;
                        break;
                    }
                }
            }
            // True only when this machine's ip was found, a main is set, and the two strings are
            // equal.
            self_main_flag = false;
            if (!string.IsNullOrEmpty(local_ip)&&!string.IsNullOrEmpty(devices.mainip))
            {
                self_main_flag = local_ip == devices.mainip;
            }
            //记录下主副机关系信息
            string sql_main_ip = MealCacheData.GetItem("mainip");
            string sql_dec = MealCacheData.GetItem("devices");

            Log.Write(LogType.INFO, "设备信息", $"本机IP={local_ip},是否主机={self_main_flag},组网主机IP={devices.mainip},数据库主机IP={sql_main_ip},主副机数据={!string.IsNullOrEmpty(sql_dec)}");
            // Blanks the stored "devices" item when this machine is not main, neither memory nor
            // cache names a main, a stored list exists, and the in-memory list has at most one ip.
            // The in-memory `devices` is left as is.
            if (!self_main_flag && string.IsNullOrEmpty(devices.mainip) && string.IsNullOrEmpty(sql_main_ip) && !string.IsNullOrEmpty(sql_dec) && devices.ips != null && devices.ips.Count <= 1)
            {
                MealCacheData.SetItem("devices", "");
                Log.Write(LogType.INFO, "设备信息", "主副机数据错误，已修正数据");
            }
        }

        /// <summary>
        /// 增加一个设备,optIp加在某IP的后面
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="optIp"></param>
        public static void AddDevice(string ip,string optIp)
        {
            // An empty `optIp` appends the new ip. Otherwise the ip is inserted right after the
            // first match of `optIp`. If `optIp` is not in the list, nothing is inserted, but the
            // list is still saved. No check stops the same ip from appearing twice.
            if(string.IsNullOrEmpty(optIp))
            {
                devices.ips.Add(ip);
            } else
            {
                for(int i = 0; i < devices.ips.Count; i++)
                {
                    if (devices.ips[i] == optIp)
                    {
                        devices.ips.Insert(i + 1, ip);
                        break;
                    }
                }
            }
            MealCacheData.SetItem("devices", JsonConvert.SerializeObject(devices));
            MealCacheData.SetItem("mainip", devices.mainip);
            // The new ip may be this machine's, so `local_ip` and `self_main_flag` are recomputed.
            RefreshLocalIp();
        }
        /// <summary>
        /// 删除一个设备
        /// </summary>
        /// <param name="ip"></param>
        public static void DelDevice(string ip)
        {
            // `Remove` deletes only the first occurrence of a repeated ip.
            if (devices.ips.Contains(ip))
            {
                devices.ips.Remove(ip);
            }
            //如果是主机，则清空
            if (ip == devices.mainip)
            {
                devices.mainip = "";
            }
            // The list is saved first. When the last ip is gone, the saved item is overwritten
            // with "" so that `ReadFromDB` later starts from a fresh `DeviceStatus`.
            MealCacheData.SetItem("devices", JsonConvert.SerializeObject(devices));
            if (devices.ips.Count == 0)
            {
                MealCacheData.SetItem("devices", "");
            }
            MealCacheData.SetItem("mainip", devices.mainip);
            RefreshLocalIp();
        }
        /// <summary>
        /// 将本机设置为主设备
        /// </summary>
        public static void ShowDevice()
        {
            // Does nothing unless this machine's ip is known and present in the list.
            if (string.IsNullOrEmpty(local_ip) || !devices.ips.Contains(local_ip)) { return; }
            devices.mainip = local_ip;
            // This timestamp decides conflicts in `ExecNotifyOthers` through plain string
            // comparison. The fixed-width, most-significant-first format makes lexical order
            // follow time order.
            devices.updatetm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff");
            MealCacheData.SetItem("devices", JsonConvert.SerializeObject(devices));
            MealCacheData.SetItem("mainip",devices.mainip);

            //刷新自己
            RefreshLocalIp();

            // Emptying `syncips` makes the next `NotifyOthers` send the new main to every device.
            syncips.Clear();
            // 主机权还回来时清空副机失败退避状态, 让所有副机重新接受探测
            lock (_notifyFailCounts)
            {
                _notifyFailCounts.Clear();
            }

            //当前点击的操作人，得先找一下
            string login_cache = CommCacheData.getItem("cache_login");
            string cashierId="";
            if (!string.IsNullOrEmpty(login_cache))
            {
                LoginInfo loginf = JsonConvert.DeserializeObject<LoginInfo>(login_cache);
                if (loginf != null) { cashierId = loginf.cashierId; }
            }
            MealCacheData.AddLog(new OptRecord()
            {
                cashierId = cashierId,
                tableId = "-2",
                title = "系统设置",
                cxt = $"["+local_ip+"]被设置为主机"
            });

            // Reloads table details from the local store now that this machine holds the main
            // role.
            MealCacheData.InitTableDetailsFromDB();
        }
        /// <summary>
        /// 通知副机更新组网信息
        /// </summary>
        public static void NotifyOthers()
        {
            // Loops over every listed ip, including this machine's own ip if it is listed.
            for (int i = 0; i < devices.ips.Count; i++)//已经同步了数据的不通知
            {
                if (!syncips.Contains(devices.ips[i]))
                {
                    // 获取该副机当前的失败计数, 决定本次是否允许探测
                    // 副机IP不会无限增长(局域网内执行副机数量有限), 不存在字典无限膨胀
                    int failCount;
                    lock (_notifyFailCounts)
                    {
                        _notifyFailCounts.TryGetValue(devices.ips[i], out failCount);
                    }

                    // Example: failCount 2 gives waitSec 30. A last attempt 12 seconds ago is
                    // skipped; one 31 seconds ago is retried.
                    if (failCount > 0)
                    {
                        // 退避中: 本次失败次数 N 对应等待 _notifyBackoffSeconds[min(N-1, 2)]
                        // 即 失败1次->10s, 失败2次->30s, 失败>=3次->60s(上限)
                        int waitSec = _notifyBackoffSeconds[Math.Min(failCount - 1, _notifyBackoffSeconds.Length - 1)];
                        DateTime lastAttempt;
                        lock (_notifyLastAttempt)
                        {
                            _notifyLastAttempt.TryGetValue(devices.ips[i], out lastAttempt);
                        }
                        if ((DateTime.Now - lastAttempt).TotalSeconds < waitSec)
                        {
                            continue; // 还在退避窗口内, 跳过本次探测
                        }
                    }

                    DeviceStatusNotifyReqData devstatreq = new DeviceStatusNotifyReqData();
                    devstatreq.devices = devices;
                    //发出主从信息
                    string reqjson = JsonConvert.SerializeObject(devstatreq);
                    string toip = devices.ips[i];
                    // Uses a 3000 ms timeout. An unreachable peer is recognized only by the
                    // "System.Net.WebException:" marker in the returned string, so any other reply
                    // is parsed as JSON.
                    string json = HttpClientHelper.PostMessage("http://" + toip + ":" + http_port.ToString() + "/Foundation/SendMessage/", reqjson, 3000);

                    // 无论成功失败都记录本次尝试时间, 用于下一轮退避判断
                    lock (_notifyLastAttempt)
                    {
                        _notifyLastAttempt[toip] = DateTime.Now;
                    }

                    if (json.IndexOf("System.Net.WebException:") < 0)
                    {
                        // 副机响应正常, 清除失败计数, 下次变更仍会探测到它
                        lock (_notifyFailCounts)
                        {
                            _notifyFailCounts.Remove(toip);
                        }

                        // "0000" marks the peer as synced. Any code other than "0000" or "0001"
                        // leaves it unsynced, so it is retried on the next call.
                        DeviceStatusNotifyRspData rspdata = JsonConvert.DeserializeObject<DeviceStatusNotifyRspData>(json);
                        if (rspdata.resultCode == "0000")
                        {
                            syncips.Add(devices.ips[i]);
                        } else if (rspdata.resultCode == "0001")
                        {
                            //已经不是合法主机，被副机指定为主机了
                            devices = rspdata.devices;
                            MealCacheData.SetItem("devices", JsonConvert.SerializeObject(devices));
                            MealCacheData.SetItem("mainip", devices.mainip);
                            RefreshLocalIp();
                            syncips.Clear();
                            return;
                        }
                    }
                    else
                    {
                        // 副机不可达(WebException), 累加失败计数, 拉长下一轮重新探测的间隔
                        // 避免超时被反复触发: 10s -> 30s -> 60s 三档退避, 副机上线后自动恢复
                        bool wasFirstFailure = false;
                        // The increment happens under the lock, so reading and writing the count
                        // form one step. Only the transition from zero failures is logged, which
                        // keeps an offline peer from producing a log line per attempt.
                        lock (_notifyFailCounts)
                        {
                            _notifyFailCounts.TryGetValue(toip, out failCount);
                            _notifyFailCounts[toip] = failCount + 1;
                            wasFirstFailure = (failCount == 0);
                        }
                        if (wasFirstFailure)
                        {
                            Log.Write(LogType.INFO, "设备信息", "通知副机[" + toip + "]失败，进入退避重试(最长60秒/次)，副机上线后自动恢复");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 通知其它设备的命令
        /// </summary>
        public static string ExecNotifyOthers(string request)
        {
            // The reply is a default-constructed response unless this device rejects the incoming
            // list below.
            DeviceStatusNotifyReqData con= JsonConvert.DeserializeObject<DeviceStatusNotifyReqData>(request);
            DeviceStatusNotifyRspData rspdata = new DeviceStatusNotifyRspData();

            // A device with no main or no timestamp has nothing to defend, so it takes the
            // incoming list unconditionally.
            if (string.IsNullOrEmpty(devices.mainip) || string.IsNullOrEmpty(devices.updatetm))
            {
                devices = con.devices;
                MealCacheData.SetItem("devices", JsonConvert.SerializeObject(devices));
                MealCacheData.SetItem("mainip", devices.mainip);

                RefreshLocalIp();
                return JsonConvert.SerializeObject(rspdata);
            }else
            {
                //判断一下时间
                //主机数据较旧，被指定为非主机，主机须更新下设备信息
                if (string.Compare(devices.updatetm,DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) < 0&&string.Compare(devices.updatetm, con.devices.updatetm)>0)
                {
                    rspdata.resultCode = "0001";
                    rspdata.resultMsg = "主机设置时间早于目标设备";
                    rspdata.devices = devices;
                }
                else
                {
                    devices = con.devices;
                    MealCacheData.SetItem("devices", JsonConvert.SerializeObject(devices));
                    MealCacheData.SetItem("mainip", devices.mainip);
                    RefreshLocalIp();
                }
            }

            return JsonConvert.SerializeObject(rspdata);
        }



        /// <summary>
        /// 同步主机数据(副机检查主机在线通过本函数进行)
        /// </summary>
        /// <returns></returns>
        public static bool SyncMainTableData()
        {
            try
            {
                // Without a known main there is nothing to contact, so the device is treated as
                // offline.
                if (string.IsNullOrEmpty(devices.mainip))
                {
                    main_online = false;
                    return false;
                }
                string logtime = MealCacheData.GetLastLogTime();
                if (string.IsNullOrEmpty(logtime))
                {
                    // With no local logs yet, a fixed early time is sent so the main returns its
                    // full log history.
                    logtime = "2020-01-01";
                }
                //账目统一以账目详单号来进行增量更新
                string detailNotime = MealCacheData.GetLastDetailNoTime();
                
                SyncMainTableDataReqData reqdata = new SyncMainTableDataReqData();
                reqdata.logTime = logtime;
                reqdata.detailnoTime = detailNotime;
                string reqstr = JsonConvert.SerializeObject(reqdata);
                string json = HttpClientHelper.PostMessage("http://" + devices.mainip + ":" + http_port.ToString() + "/Foundation/SendMessage/", reqstr, 3000);

                if (json.IndexOf("System.Net.WebException:") < 0)
                {
                    SyncMainTableDataRspData rspdata = JsonConvert.DeserializeObject<SyncMainTableDataRspData>(json);
                    if (rspdata.resultCode == "0000")
                    {
                        main_online = true;
                        // The main's table JSON replaces the local copy wholesale before the cache
                        // is rebuilt. Logs and detail numbers are appended, and null lists are
                        // skipped by `?.`.
                        MealCacheData.TableJsonData = rspdata.jsondata;
                        MealCacheData.RefreshCacheData();
                        rspdata.logs?.ForEach(MealCacheData.AddLog);
                        rspdata.detailNos?.ForEach(MealCacheData.AddDetailNo);
                    }
                    else if (rspdata.resultCode == "0001")
                    {
                        // The contacted device says it is not main, so its list is adopted and the
                        // main is treated as offline.
                        devices = rspdata.devices;
                        MealCacheData.SetItem("devices", JsonConvert.SerializeObject(devices));
                        MealCacheData.SetItem("mainip", devices.mainip);
                        RefreshLocalIp();
                        main_online = false;
                    }
                }
                else
                {
                    main_online = false;
                }

                return main_online;
            }catch(Exception e)
            {
                // Any failure, such as unparsable JSON, is logged and reported as false without
                // touching `main_online`.
                Log.Write(LogType.ERROR, "副机检验主机是在线", "同步主机数据异常："+e.Message);
                return false;
            }
        }
        /// <summary>
        /// 执行中转过来的查询数据命令
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string ExecSyncMainTableData(string request)
        {
            SyncMainTableDataRspData rspmain = new SyncMainTableDataRspData();
            // A device that is not main replies "0001" with its own list, and the caller adopts it
            // in `SyncMainTableData`.
            if (!self_main_flag)
            {
                rspmain.resultCode = "0001";
                rspmain.resultMsg = "主机设置时间早于目标设备";
                rspmain.devices = devices;
                return JsonConvert.SerializeObject(rspmain);
            }
            rspmain.jsondata = MealCacheData.TableJsonData;
            SyncMainTableDataReqData reqdata = JsonConvert.DeserializeObject<SyncMainTableDataReqData>(request);
            //查询日志
            if (!string.IsNullOrEmpty(reqdata.logTime))
            {
                // Logs are queried only when the caller sent a log time; the caller always sends
                // one.
                rspmain.logs = MealCacheData.SyncQueryLog(reqdata.logTime);
            }
            //查询账目
            if (!string.IsNullOrEmpty(reqdata.detailnoTime))
            {
                // Detail numbers are queried only when the caller has a last detail-number time.
                rspmain.detailNos = MealCacheData.SyncQueryDetailNos(reqdata.detailnoTime);
            }
            return JsonConvert.SerializeObject(rspmain);
        }
        /// <summary>
        /// 副机检查促销表。本程序的数据库中没有促销表（商品促销类型由页面通过 setGoodsPromotionTypes
        /// 直接写入商品缓存），主机也不下发促销数据，因此这里没有可检查的内容。
        /// </summary>
        public static void CheckPromotionFromDB()
        {
        }
        /// <summary>
        /// 检验IP是否为本机IP
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static bool CheckLocalIp(string ip)
        {
            // An empty ip returns false without a DNS lookup.
            if(string.IsNullOrEmpty(ip)) { return false; }
            // Resolves this host's name and compares each address's string form exactly, so the
            // spelling of an IPv6 address must match. A lookup runs on every call, including once
            // per listed ip in `RefreshLocalIp`.
            return Dns.GetHostEntry(Dns.GetHostName())
                .AddressList.Where(k => k.ToString().Equals(ip))
                .ToArray().Length != 0;
        }
    }
}
