/*
 * Posts table and mechanic status changes, sending each change only once per distinct state. Two
 * static lists keep the last request for each terminal id and each mechanic id. Each Add method
 * creates or updates that entry, or returns early when nothing new arrived. The request body is
 * JSON built from a DTO that holds the given statuses, Config values and the cached login read
 * through GetItem from the SQLite table t_saas_cache, and it is signed with Config.termKey. The
 * body is then posted to the action's URL with a 60000 timeout.
 */
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class RequestListManager
    {
        /// <summary>
        /// Holds one entry per termId, found by FirstOrDefault and added only when absent. Entries
        /// are never removed here, so each one keeps the last statuses and body built for that
        /// terminal.
        /// </summary>
        static List<UpdateShopTableRquestInfo> RequestInfos = new List<UpdateShopTableRquestInfo>();

        /// <summary>
        /// Holds one entry per mechanicId along with the highest versionNo accepted so far. Like
        /// RequestInfos, it is shared across all callers of this static class.
        /// </summary>
        static List<updateMechanicInfoRquestInfo> MechanicRequestInfos = new List<updateMechanicInfoRquestInfo>();

        /// <summary>
        /// 新增桌台状态更新请求
        /// </summary>
        public static void AddUpdteShopTableInfoRequest(long tableId, string termId, string tableNm,string deskStatus,string assistantStatus,string lightStatus)
        {
                // Only termId is used as the key, so a call with a different tableId for the same
                // terminal updates the existing entry instead of adding a new one.
                var info = RequestInfos.FirstOrDefault(x => x.TermId == termId);
                if (info == null)
                {
                    var content= GetContent(tableId, termId, deskStatus, assistantStatus, lightStatus);
                    RequestInfos.Add(new UpdateShopTableRquestInfo
                    {
                        CreateTime = DateTime.Now,
                        DeskStatus= deskStatus,
                        AssistantStatus= assistantStatus,
                        TableId = tableId,
                        Content = content,
                        TermId = termId,
                        lightStatus = lightStatus
                    });
                    // Looks the entry up again so info refers to the item just added, which gives
                    // the post below a non-null Content.
                    info = RequestInfos.FirstOrDefault(x => x.TermId == termId);
                    Log.Write(LogType.Normal, "同步桌台信息", $"新增请求信息 tableId={tableId},termId={termId},tableNm={tableNm},deskStatus={deskStatus},assistantStatus={assistantStatus},lightStatus={lightStatus}");
                }
                else
                {
                    // 1. 判断请求 是否是相同的 信息了
                    if (info.AssistantStatus == assistantStatus && info.DeskStatus == deskStatus && info.lightStatus == lightStatus)
                    {
                        Log.Write(LogType.Normal, "同步桌台信息", $"已存在相同请求，忽略 tableId={tableId},termId={termId},tableNm={tableNm},deskStatus={deskStatus},assistantStatus={assistantStatus},lightStatus={lightStatus}   ");
                        return;
                    }
                    // At least one of the three statuses differs, so the entry is overwritten in
                    // place and its body rebuilt, and the new state is posted. tableNm is only
                    // logged, never stored.
                    info.DeskStatus = deskStatus;
                    info.AssistantStatus = assistantStatus;
                    info.lightStatus = lightStatus;
                    info.CreateTime = DateTime.Now;
                    info.Content = GetContent(tableId, termId, deskStatus, assistantStatus, lightStatus);
                    Log.Write(LogType.Normal, "同步桌台信息", $"更新请求信息 tableId={tableId},termId={termId},tableNm={tableNm},deskStatus={deskStatus},assistantStatus={assistantStatus},lightStatus={lightStatus}");
                }

                // This is reached on both the new and the changed path. If no login is cached,
                // Content is an empty string and is posted as it stands.
                string updateShopTableInfo = "updateShopTableInfo.action";
                new Request().Post(Config.GetUrl(updateShopTableInfo) + updateShopTableInfo, info.Content, 60000, "");

        }
        /// <summary>
        /// 助教新增状态更新请求
        /// </summary>
        public static void AddUpdateMechanicInfoRequest(long mechanicId, string assistantStatus, long versionNo)
        {
                // Entries are keyed by mechanicId alone. assistantStatus plays no part in deciding
                // whether a request is new.
                var info = MechanicRequestInfos.FirstOrDefault(x => x.MechanicId == mechanicId);
                if (info == null)
                {
                    var content = GetUpdateMechanicContent(mechanicId, assistantStatus, versionNo);
                    MechanicRequestInfos.Add(new updateMechanicInfoRquestInfo
                    {
                        CreateTime = DateTime.Now,
                        AssistantStatus = assistantStatus,
                        Content = content,
                        MechanicId = mechanicId,
                        versionNo = versionNo,
                    });
                    info = MechanicRequestInfos.FirstOrDefault(x => x.MechanicId == mechanicId);
                    Log.Write(LogType.Normal, "同步助教信息", $"新增请求信息 mechanicId={mechanicId},assistantStatus={assistantStatus},versionNo={versionNo}");
                }
                else
                {
                    // Only a strictly higher version replaces the entry. With 5 stored, an
                    // incoming 5 or 4 is ignored and nothing is posted, while 6 updates the entry
                    // and posts. A first entry stored with -1 is replaced by any later version of
                    // 0 or more.
                    if (versionNo > info.versionNo)
                    {
                        info.AssistantStatus = assistantStatus;
                        info.CreateTime = DateTime.Now;
                        info.versionNo = versionNo;
                        info.Content = GetUpdateMechanicContent(mechanicId, assistantStatus, versionNo);
                        Log.Write(LogType.Normal, "同步助教信息", $"新增请求信息 mechanicId={mechanicId},assistantStatus={assistantStatus},versionNo={versionNo}");
                    } else
                    {
                        Log.Write(LogType.Normal, "同步助教信息", $"已存在相同请求，忽略 mechanicId={mechanicId},assistantStatus={assistantStatus},versionNo={versionNo}");
                        return;
                    }
                   
                }

            string updateMechanicInfoInfo = "updateMechanicInfo.action";
            new Request().Post(Config.GetUrl(updateMechanicInfoInfo) + updateMechanicInfoInfo, info.Content, 60000, "");

        }



        /// <summary>
        /// Returns an empty string when no login is cached. Otherwise it fills the DTO with the
        /// statuses, the Config channel and appSn values, and shopId, cashierId and mchntCd from
        /// the cached login when that deserializes to non-null, then serializes it.
        /// </summary>
        private static string GetContent(long tableId, string termId,string deskStatus,string assistantStatus,string lightStatus)
        {
            string item = GetItem("cache_login");
            if (string.IsNullOrEmpty(item))
            {
                return "";
            }

            UpdateShopTableInfoDto dto = new UpdateShopTableInfoDto
            {
                deskStatus = deskStatus,
                assistantStatus = assistantStatus,
                channelType = Config.channelType,
                appSn = Config.appSn,
                termId = termId,
                lightStatus = lightStatus
            };
            var t = JsonConvert.DeserializeObject<CacheLoginInfo>(item);
            if (t != null)
            {
                dto.shopId = t.shopId;
                dto.cashierId = t.cashierId;
                dto.mchntCd = t.mchntCd;
            }
            // The sign is set only after every field is filled, so SignString is read from the
            // completed dto. The sign is then serialized together with it.
            dto.sign = MacHelper.Mac(Config.termKey, dto.SignString);
            var json = JsonConvert.SerializeObject(dto);
            return json;
        }

        /// <summary>
        /// Builds the mechanic body the same way as GetContent. A versionNo of -1 becomes null in
        /// the DTO, while 7 stays 7.
        /// </summary>
        private static string GetUpdateMechanicContent(long mechanicId,string assistantStatus,long versionNo)
        {
            string item = GetItem("cache_login");
            if (string.IsNullOrEmpty(item))
            {
                return "";
            }

            UpdateMechanicInfoDto dto = new UpdateMechanicInfoDto
            {
                assistantStatus = assistantStatus,
                channelType = Config.channelType,
                appSn = Config.appSn,
            
                mechanicId = mechanicId,
                versionNo = versionNo == -1 ? default(long?) : versionNo,
            };
            var t = JsonConvert.DeserializeObject<CacheLoginInfo>(item);
            if (t != null)
            {
                dto.shopId = t.shopId;
                dto.cashierId = t.cashierId;
                dto.mchntCd = t.mchntCd;
            }
            dto.sign = MacHelper.Mac(Config.termKey, dto.SignString);
            var json = JsonConvert.SerializeObject(dto);
            return json;
        }

        /// <summary>
        /// Runs a parameterized scalar query for column v where k matches key. It returns the value
        /// as a string, or an empty string when the query yields null.
        /// </summary>
        public static string GetItem(string key)
        {

            var parameters = new List<SQLiteParameter>
            {
                new SQLiteParameter("@key", key)
            };
            object result = SqliteAccess.ExecuteScalar("select v from t_saas_cache where k = @key", parameters);
            if (result != null)
            {
                return result.ToString();
            }
            return "";
        }
    }
}
