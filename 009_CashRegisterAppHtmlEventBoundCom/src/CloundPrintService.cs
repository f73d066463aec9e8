/*
 * Sends receipts to the cloud in two ways: SaveOrderTicket stores a just-printed checkout receipt,
 * and the Print overloads send a job to a cloud printer. Both build a CloudPrintJob with
 * CloudPrintHelper.BuildReceiptJob and then go through Post. Post fills in terminal and login
 * fields, signs them with the terminal key and posts JSON with a 15 s timeout. SaveOrderTicket
 * posts on a thread-pool thread and Print on the caller's thread; both skip sending without a
 * login and only log replies and errors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.Drivers;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using Newtonsoft.Json;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 云打印服务：
    /// 1. 结账单打印后，将小票内容保存到云端（saveOrderTicket.action）
    /// 2. 云打印机打印（cloudPrint.action，content 为云打印单 JSON 的 base64）
    /// 未登录时不请求；请求失败只记日志。
    /// </summary>
    public class CloundPrintService
    {
        /// <summary>
        /// 保存结账单小票到云端
        /// </summary>
        /// <param name="job">已打印的结账单任务</param>
        /// <param name="width">小票宽度，单位mm</param>
        /// <param name="dataStr">结账单数据（ReceiptPrintData JSON）</param>
        public static void SaveOrderTicket(PrintJob job, int width, string dataStr)
        {
            // A null job or a missing login returns quietly, without the log entry Send writes.
            if (job == null)
            {
                return;
            }
            LoginCache login = LocalPrintTemplate.GetLoginInfo();
            if (login == null)
            {
                return;
            }
            try
            {
                // The content is taken before queueing, so the printed job is not read from two threads.
                CloudPrintJob ticket = CloudPrintHelper.BuildReceiptJob(job.GetPrintContent(true), null, job.JobId);
                if (ticket == null)
                {
                    return;
                }
                ticket.ticketWidth = width;
                // Only the order numbers are taken from dataStr; if it parses to null, both stay
                // null.
                ReceiptPrintData data = JsonConvert.DeserializeObject<ReceiptPrintData>(dataStr);
                SaveOrderTicketInput input = new SaveOrderTicketInput
                {
                    orderNo = data?.orderNo,
                    thirdOrderNo = data?.thirdOrderNo,
                    receiptTicket = ticket
                };
                // The worker uses the login captured above, and it catches its own exceptions
                // because the outer try has already returned.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        Post("saveOrderTicket.action", input, login);
                    }
                    catch (Exception e)
                    {
                        Log.Write(LogType.Error, "保存云小票", e.Message);
                    }
                });
            }
            catch (Exception e)
            {
                Log.Write(LogType.Error, "保存云小票", e.Message);
            }
        }

        /// <summary>
        /// 云打印机打印拼装好的打印项
        /// </summary>
        public static void Print(List<CloudPrintJobItem> items, CloundDeviceDto device, string uuid)
        {
            // This overload has no try block, so exceptions from building the job reach the
            // caller; Send then skips a null job.
            Send(CloudPrintHelper.BuildReceiptJob(items, device, uuid));
        }

        /// <summary>
        /// 云打印机打印（页面调用）
        /// </summary>
        /// <param name="deviceJson">云打印机（CloundDeviceDto JSON）</param>
        /// <param name="dataStr">打印项（List&lt;CloudPrintJobItem&gt; JSON）</param>
        /// <param name="type">小票类型 ticketType</param>
        public static void Print(string deviceJson, string dataStr, string type)
        {
            try
            {
                // An empty deviceJson passes a null device to the builder.
                CloundDeviceDto device = string.IsNullOrEmpty(deviceJson) ? null : JsonConvert.DeserializeObject<CloundDeviceDto>(deviceJson);
                List<CloudPrintJobItem> items = JsonConvert.DeserializeObject<List<CloudPrintJobItem>>(dataStr);
                CloudPrintJob job = CloudPrintHelper.BuildReceiptJob(items, device, null);
                if (job != null && !string.IsNullOrEmpty(type))
                {
                    // A non-empty type overrides the job's ticketType; otherwise the builder's
                    // value stays.
                    job.ticketType = type;
                }
                Send(job);
            }
            catch (Exception e)
            {
                Log.Write(LogType.Error, "云打印", e.Message);
            }
        }

        private static void Send(CloudPrintJob job)
        {
            if (job == null)
            {
                return;
            }
            LoginCache login = LocalPrintTemplate.GetLoginInfo();
            if (login == null)
            {
                Log.Write(LogType.Error, "云打印", "未登录，不发送");
                return;
            }
            try
            {
                // The job is serialized with CloudPrintHelper.ToJson and sent as base64 of its
                // UTF-8 bytes, together with the job's uuid.
                CloudPrintRequestInput input = new CloudPrintRequestInput
                {
                    content = Convert.ToBase64String(Encoding.UTF8.GetBytes(CloudPrintHelper.ToJson(job))),
                    uuid = job.uuid
                };
                Post("cloudPrint.action", input, login);
            }
            catch (Exception e)
            {
                Log.Write(LogType.Error, "云打印", e.Message);
            }
        }

        /// <summary>
        /// 补全登录信息并签名后发送，结果只记日志
        /// </summary>
        private static void Post(string action, BaseRequestInput input, LoginCache login)
        {
            // Overwrites any values the caller put in these fields with the current config and
            // login.
            input.appSn = Config.appSn;
            input.channelType = Config.channelType;
            input.cashierId = login.cashierId;
            input.mchntCd = login.mchntCd;
            input.shopId = login.shopId;
            // Signed last, over the fields just set.
            input.sign = MacHelper.Mac(Config.termKey, input.SignString);
            // Request.Post returns exception text instead of throwing on HTTP failure, so a failed
            // call shows up only in this Message log entry.
            string res = new Request().Post(Config.url + action, JsonConvert.SerializeObject(input), 15000, "");
            Log.Write(LogType.Message, action, res);
        }
    }
}
