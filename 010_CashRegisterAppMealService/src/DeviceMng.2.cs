/*
 * Tracks this register's place in a group of networked devices: a list of member IPs, the main
 * device's IP and an update time, all held in the static devices object. That state is persisted
 * as JSON through MealCacheData under "devices" and "mainip". Every method that changes it writes
 * both keys and then calls RefreshLocalIp, which works out local_ip and self_main_flag again. The
 * main device pushes its state to peers with NotifyOthers, and each peer answers through
 * ExecNotifyOthers. Secondary devices pull table data, logs and detail numbers with
 * SyncMainTableData, which the main device answers through ExecSyncMainTableData.
 */
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas;
using CashRegisterApp.HtmlEventBound.Components;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace CashRegisterAppMealService
{
    /// <summary>
    /// All members are static, so every caller in the process shares one copy of the group state,
    /// the sync list and the port.
    /// </summary>
    public class DeviceMng
    {
        //当前设备的IP
        public static string local_ip = "";
        //设备是主设备
        public static bool self_main_flag = false;
        //主机是在线的
        public static bool main_online = false;
        /// <summary>
        /// The setter stores the new port under "httpport" every time it is set, but the getter
        /// only returns the field and never reads that key back. The port is used to build the URL
        /// for every peer request.
        /// </summary>
        public static int http_port
        {
            get
            {
                return _http_port;
            }
            set
            {
                _http_port = value;
                MealCacheData.SetItem("httpport", _http_port.ToString());
            }
        }
        /// <summary>
        /// The port stays 9528 until something assigns http_port.
        /// </summary>
        private static int _http_port = 9528;


        //设备组网状态
        public static CashRegisterApp.Common.TransData.MealCluster.Models.DeviceStatus devices = new CashRegisterApp.Common.TransData.MealCluster.Models.DeviceStatus();

        /// <summary>
        /// A missing or empty stored value gives a fresh DeviceStatus; otherwise the stored JSON is
        /// deserialized. This does not call RefreshLocalIp, so local_ip and self_main_flag keep
        /// their old values until it is called.
        /// </summary>
        public static void ReadFromDB()
        {
            var deviceJson = MealCacheData.GetItem("devices");
            if (string.IsNullOrEmpty(deviceJson))
            {
                devices = new CashRegisterApp.Common.TransData.MealCluster.Models.DeviceStatus();
            }
            else
            {
                devices = JsonConvert.DeserializeObject<CashRegisterApp.Common.TransData.MealCluster.Models.DeviceStatus>(deviceJson);
            }
        }
        public static void RefreshLocalIp()
        {
            // Cleared first so that a host owning none of the listed IPs ends with an empty
            // local_ip.
            local_ip = "";
            if (!string.IsNullOrEmpty(devices.mainip) && devices.ips.Contains(devices.mainip) && CheckLocalIp(devices.mainip))
            {
                local_ip = devices.mainip;

            }
            else
            {
                foreach (var item in devices.ips)
                {
                    if (CheckLocalIp(item))
                    {
                        local_ip = item;
                        break;
                    }
                }
            }
            // The flag is only true when both IPs are known and equal.
            self_main_flag = false;
            if (!string.IsNullOrEmpty(local_ip) && !string.IsNullOrEmpty(devices.mainip))
            {
                self_main_flag = (local_ip == devices.mainip);
            }
            var mainip = MealCacheData.GetItem("mainip");
            var dl = MealCacheData.GetItem("devices");
            Log.Write(LogType.Normal, "设备信息", string.Format("本机IP={0},是否主机={1},组网主机IP={2},数据库主机IP={3},主副机数据={4}", local_ip, self_main_flag, devices.mainip,mainip,!string.IsNullOrEmpty(dl)));
            // Applies when this device is not the main, no main IP is known in memory or in the
            // cache, stored group data exists, and the list holds at most one IP. In that case the
            // stored "devices" string is blanked. The in-memory object is left as it is.
            if (!self_main_flag && string.IsNullOrEmpty(devices.mainip) && string.IsNullOrEmpty(mainip) && !string.IsNullOrEmpty(dl) && devices.ips != null && devices.ips.Count <= 1)
            {
                MealCacheData.SetItem("devices", "");
                Log.Write(LogType.Normal, "设备信息", "主副机数据错误，已修正数据");
            }
        }
        /// <summary>
        /// With an empty optIp the new IP is appended. Otherwise it goes directly after optIp, and
        /// if optIp is not in the list nothing is inserted. The state is saved in both cases.
        /// Duplicates are not checked.
        /// </summary>
        public static void AddDevice(string ip, string optIp)
        {
            if(string.IsNullOrEmpty(optIp))
            {
                devices.ips.Add(ip);
            }
            else
            {
                for(int i=0;i<devices.ips.Count;i++)
                {
                    if(devices.ips[i]==optIp)
                    {
                        devices.ips.Insert(i + 1, ip);
                        break;
                    }
                }
            }

            MealCacheData.SetItem("devices",JsonConvert.SerializeObject(devices));
            MealCacheData.SetItem("mainip",devices.mainip);

            RefreshLocalIp();
        }
        /// <summary>
        /// Removes the first occurrence of ip, and clears mainip when the removed IP was the main.
        /// </summary>
        public static void DelDevice(string ip)
        {
            if(devices.ips.Contains(ip))
            {
                devices.ips.Remove(ip);
            }

            if(ip==devices.mainip)
            {
                devices.mainip = "";
            }
            MealCacheData.SetItem("devices", JsonConvert.SerializeObject(devices));
            // Once the list is empty the stored value is blanked, so a later ReadFromDB starts
            // from a fresh DeviceStatus.
            if (devices.ips.Count == 0)
            {
                MealCacheData.SetItem("devices", "");
            }
            MealCacheData.SetItem("mainip", devices.mainip);
            RefreshLocalIp();
        }
        /// <summary>
        /// Makes this device the main, but only when its own IP is in the group list; otherwise
        /// nothing changes.
        /// </summary>
        public static void ShowDevice()
        {
            if(string.IsNullOrEmpty(local_ip)||!devices.ips.Contains(local_ip))
            {
                return;
            }

            devices.mainip = local_ip;
            // The millisecond timestamp is what ExecNotifyOthers later compares as a string to
            // decide which state is newer.
            devices.updatetm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff");
            MealCacheData.SetItem("devices", JsonConvert.SerializeObject(devices));
            MealCacheData.SetItem("mainip", devices.mainip);
            RefreshLocalIp();

            // Emptying syncips makes the next NotifyOthers push the new state to every listed
            // device again.
            syncips.Clear();

            // The cashier id comes from the cached login and stays empty when there is none. The
            // log entry uses tableId "-2".
            var loginJson = CommCacheData.getItem("cache_login");
            string cashierId = "";
            if(!string.IsNullOrEmpty(loginJson))
            {
                var objLogin=JsonConvert.DeserializeObject<CashRegisterApp.Common.TransData.MealCluster.Models.LoginInfo>(loginJson);
                if(objLogin!=null)
                {
                    cashierId = objLogin.cashierId;
                }
            }
            MealCacheData.AddLog(new CashRegisterApp.Common.TransData.MealCluster.Models.OptRecord() { cashierId = cashierId, tableId = "-2", title = "系统设置", cxt = "[" + local_ip + "]被设置为主机" });


            MealCacheData.InitTableDetailsFromDB();
        }

        //主机主动通知到其它设备，执行协同动作
        public static void NotifyOthers()
        {
            // The list includes this device's own IP, so it is posted to as well. Peers already in
            // syncips are skipped.
            for (int i = 0; i < devices.ips.Count; i++)
            {
                if (syncips.Contains(devices.ips[i]))
                {
                    continue;
                }
                DeviceStatusNotifyReqData request = new DeviceStatusNotifyReqData();
                request.devices = devices;
                string requestJson = JsonConvert.SerializeObject(request);
                var ret = HttpClientHelper.PostMessage("http://" + devices.ips[i] + ":" + http_port.ToString() + "/Foundation/SendMessage/", requestJson, 3000);
                // An unreachable peer, reported by WebException text in the response, is skipped
                // without being added to syncips, so the next call retries it.
                if (ret.IndexOf("System.Net.WebException:") >= 0)
                {
                    continue;
                }
                var objRet = JsonConvert.DeserializeObject<DeviceStatusNotifyRspData>(ret);
                // "0000" marks the peer as synced. "0001" means the peer returned its own state:
                // this device adopts it, resets syncips and stops, so the next call starts over.
                if (objRet.resultCode == "0000")
                {
                    syncips.Add(devices.ips[i]);
                }
                else if (objRet.resultCode == "0001")
                {
                    //目标设备上的配置是更新的，则更新主机上的配置，并重新通知
                    devices = objRet.devices;
                    MealCacheData.SetItem("devices", JsonConvert.SerializeObject(devices));
                    MealCacheData.SetItem("mainip", devices.mainip);
                    RefreshLocalIp();
                    syncips.Clear();
                    break;
                }
            }
        }

        //副机响应主机的通知动作
        public static string ExecNotifyOthers(string request)
        {
            // Adopts the sender's state when this device has no main IP or no update time.
            DeviceStatusNotifyReqData objRequest = JsonConvert.DeserializeObject<DeviceStatusNotifyReqData>(request);
            var rspData = new DeviceStatusNotifyRspData();

            //目标设备上的信息为空,则强制设置
            if (string.IsNullOrEmpty(DeviceMng.devices.mainip) || string.IsNullOrEmpty(DeviceMng.devices.updatetm))
            {
                DeviceMng.devices = objRequest.devices;
                MealCacheData.SetItem("devices", JsonConvert.SerializeObject(DeviceMng.devices));
                MealCacheData.SetItem("mainip", DeviceMng.devices.mainip);
                RefreshLocalIp();

            }
            else if (DeviceMng.devices.updatetm.CompareTo(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) < 0 && DeviceMng.devices.updatetm.CompareTo(objRequest.devices.updatetm)> 0)
            {
                //主机上的时间被修改为历史时间时，通知主机的数据给主机
                rspData.resultCode = "0001";
                rspData.resultMsg = "主机设置时间早于目标设备";
                rspData.devices = DeviceMng.devices;
            }
            else
            {
                // In every other case the sender's state replaces the local one.
                DeviceMng.devices = objRequest.devices;
                MealCacheData.SetItem("devices", JsonConvert.SerializeObject(DeviceMng.devices));
                MealCacheData.SetItem("mainip", DeviceMng.devices.mainip);
                RefreshLocalIp();
            }

            return JsonConvert.SerializeObject(rspData);
        }

        //副机向主机同步餐厅数据
        public static bool SyncMainTableData()
        {
            try
            {
                // With no main IP known, the main is treated as offline and no request is made.
                if (string.IsNullOrEmpty(devices.mainip))
                {
                    main_online = false;
                    return false;
                }
                string logTime = MealCacheData.GetLastLogTime();
                if(string.IsNullOrEmpty(logTime))
                {
                    // With no local log, logs are requested from this fixed starting point.
                    logTime = "2020-01-01";
                }
                string detailnoTime = MealCacheData.GetLastDetailNoTime();
                SyncMainTableDataReqData request = new SyncMainTableDataReqData();
                request.logTime = logTime;
                request.detailnoTime = detailnoTime;
                string requestJson = JsonConvert.SerializeObject(request);
                var ret = HttpClientHelper.PostMessage("http://" + devices.mainip + ":" + http_port.ToString() + "/Foundation/SendMessage/", requestJson, 3000);
                if (ret.IndexOf("System.Net.WebException:") >= 0)
                {
                    main_online = false;
                    return main_online;
                }
                var objRet = JsonConvert.DeserializeObject<SyncMainTableDataRspData>(ret);
                // On "0000" the table JSON is replaced and the cache is refreshed, then the
                // returned logs and detail numbers are appended. A null list is skipped.
                if (objRet.resultCode == "0000")
                {
                    main_online = true;
                    MealCacheData.TableJsonData = objRet.jsondata;
                    MealCacheData.RefreshCacheData();
                    objRet.logs?.ForEach(MealCacheData.AddLog);
                    objRet.detailNos?.ForEach(MealCacheData.AddDetailNo);
                }
                else if (objRet.resultCode == "0001")
                {
                    // On "0001" the replying device is not the main, so its group state is adopted
                    // here and the main is counted as offline.
                    devices = objRet.devices;
                    MealCacheData.SetItem("devices", JsonConvert.SerializeObject(devices));
                    MealCacheData.SetItem("mainip", devices.mainip);
                    RefreshLocalIp();
                    main_online = false;
                    return false;
                }
                // Any other result code returns main_online as it was before the call.
                return main_online;
            }
            catch(Exception ex)
            {
                // Any exception, including bad response JSON, returns false and leaves main_online
                // unchanged.
                Log.Write(LogType.Error, "副机检验主机是在线", "同步主机数据异常：" + ex.Message);
                return false;
            }

        }

        //主机向副机同步桌位缓存
        public static List<string> syncips = new List<string>();

        //主机响应副机的餐厅数据同步动作
        public static string ExecSyncMainTableData(string request)
        {
            SyncMainTableDataRspData rspData = new SyncMainTableDataRspData();
            // A device that is not the main replies "0001" with its own group state, which
            // SyncMainTableData on the caller then adopts.
            if(!self_main_flag)
            {
                rspData.resultCode = "0001";
                rspData.resultMsg = "主机设置时间早于目标设备";
                rspData.devices = DeviceMng.devices;
            }
            else
            {
                rspData.jsondata = MealCacheData.TableJsonData;
                var objReq = JsonConvert.DeserializeObject<SyncMainTableDataReqData>(request);
                // An empty logTime or detailnoTime leaves the matching list null in the reply.
                if (!string.IsNullOrEmpty(objReq.logTime))
                {
                    rspData.logs=MealCacheData.SyncQueryLog(objReq.logTime);
                }
                if(!string.IsNullOrEmpty(objReq.detailnoTime))
                {
                    rspData.detailNos = MealCacheData.SyncQueryDetailNos(objReq.detailnoTime);
                }

            }

            return JsonConvert.SerializeObject(rspData);
        }

        /// <summary>
        /// 检查指定IP是否为本机IP
        /// </summary>
        public static bool CheckLocalIp(string ip)
        {
            // Resolves this host's addresses through DNS on every call and compares each one's
            // string form to ip exactly. An empty ip returns false.
            if (string.IsNullOrEmpty(ip))
            {
                return false;
            }
            var host_ips = Dns.GetHostEntry(Dns.GetHostName());
            var lips = host_ips.AddressList.Where(k => k.ToString().Equals(ip)).ToArray();
            if (lips.Length > 0)
            {
                return true;
            }
            return false;
        }
    }
}
