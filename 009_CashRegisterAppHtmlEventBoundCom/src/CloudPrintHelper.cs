/*
 * Builds cloud print jobs and the JSON used to queue them. The item factories each create one
 * CloudPrintJobItem, and dataType tells the printer how to read its data: 0 for text, 3 for an
 * image URL, 4 for a base64 image, 5 for a barcode and 6 for a QR code. BuildReceiptJob wraps a
 * caller-built item list through BuildJob. BuildJob adds paper width, printer identity, the app
 * serial, the logged-in terminal and a Unix-seconds timestamp. Label commands enter as
 * GZIP-compressed base64 image items. ToJson and FromJson always serialize a JSON array, even for
 * one job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.LogManager;
using Newtonsoft.Json;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 云打印构造工具辅助类：
    /// 1. 将旧版 LabelCmd 标签指令转换为 CloudPrintJob.dataType=4 的 GZIP base64 云打印图片单
    /// 2. 小票云打印单及打印项构造
    /// 3. 云打印队列 JSON 序列化/反序列化
    /// </summary>
    public class CloudPrintHelper
    {
        /// <summary>
        /// [方法名称]标签 LabelCmd 转云打印图片单 BuildLabelJob
        /// [功能描述]将 LabelCmd 原本的字节指令(CmdBytes)压缩为 GZIP base64，构造成 CloudPrintJobItem(dataType=4) 图片项
        /// </summary>
        /// <param name="labelCmd">现有标签指令对象(已 GetCmdBytes 生成字节)</param>
        /// <returns>CloudPrintJobItem(dataType=4)，入参为空返回 null</returns>
        public static CloudPrintJobItem BuildLabelJob(LabelCmd labelCmd)
        {
            // This reads the CmdBytes property directly and does not call GetCmdBytes. A LabelCmd
            // that only built text commands keeps CmdBytes null unless the caller assigns it, so
            // the method returns null for it. ApplyWholeBitmap and ApplyBitmap both fill the
            // bytes.
            if (labelCmd == null || labelCmd.CmdBytes == null)
            {
                return null;
            }
            // The item carries the same gzip-then-base64 string that LabelCmdToBase64 returns,
            // tagged as dataType 4 with no alignment or font scaling.
            string label = GzipBase64(labelCmd.CmdBytes);
            return new CloudPrintJobItem() { dataType = 4, data = label, align = 0, fontSize = 0 };
        }

        /// <summary>
        /// [方法名称]标签转换为压缩后base64字节
        /// [功能描述]将 LabelCmd 的字节指令 GZIP 压缩后转为 base64
        /// </summary>
        /// <param name="labelCmd">标签指令对象</param>
        /// <returns>base64 字符串，入参为空返回空串</returns>
        public static string LabelCmdToBase64(LabelCmd labelCmd)
        {
            // This returns an empty string instead of null, so callers can concatenate the result
            // or test its length without a null check.
            if (labelCmd == null || labelCmd.CmdBytes == null)
            {
                return "";
            }

            return GzipBase64(labelCmd.CmdBytes);
        }

        /// <summary>
        /// [方法名称]构造小票云打印单（列表项由调用方拼装）BuildReceiptJob
        /// [功能描述]将拼装好的打印项构造成小票云打印单
        /// </summary>
        /// <param name="items">拼装好的打印项列表</param>
        /// <param name="device">云打印机设备信息(可为 null，决定纸宽等)</param>
        /// <param name="uuid">本次云打印任务唯一标识</param>
        /// <param name="printCount">打印份数</param>
        /// <returns>构造好的云打印单，入参为空返回 null</returns>
        public static CloudPrintJob BuildReceiptJob(List<CloudPrintJobItem> items, CloundDeviceDto device, String uuid, int printCount = 1)
        {
            // A null or empty item list produces no job at all, so callers must check for null
            // before serializing or queueing.
            if (items == null || items.Count == 0)
            {
                return null;
            }

            // Receipts use ticket type "0". BuildJob always sets printCount to 1, so the requested
            // count is applied afterwards and overwrites it.
            CloudPrintJob job = BuildJob(items, device, uuid, "0");
            job.printCount = printCount;
            return job;
        }

        /// <summary>
        /// 构造文本行
        /// </summary>
        public static CloudPrintJobItem TextLine(String text, int align = 0, int fontSize = 0)
        {
            // Align 0 is the default here and 1 is what TextCenter uses. fontSize is passed
            // through unchanged for the printer to interpret.
            return new CloudPrintJobItem() { data = text, align = align, fontSize = fontSize, dataType = 0 };
        }

        /// <summary>
        /// 构造居中文本
        /// </summary>
        public static CloudPrintJobItem TextCenter(String text, int fontSize = 0)
        {
            return new CloudPrintJobItem() { data = text, align = 1, fontSize = fontSize, dataType = 0 };
        }

        /// <summary>
        /// 构造条码项(打印端自绘)
        /// </summary>
        public static CloudPrintJobItem Barcode(String content, int align = 1)
        {
            // Only the barcode content travels in the job, and the printer side renders the bars.
            // Alignment defaults to 1, the same value TextCenter uses.
            return new CloudPrintJobItem() { data = content, align = align, fontSize = 0, dataType = 5 };
        }

        /// <summary>
        /// 构造二维码项(打印端自绘)
        /// </summary>
        public static CloudPrintJobItem QrCode(String content, int align = 1)
        {
            return new CloudPrintJobItem() { data = content, align = align, fontSize = 0, dataType = 6 };
        }

        /// <summary>
        /// 构造图像 URL 项(dataType=3)
        /// </summary>
        public static CloudPrintJobItem ImageUrl(String url, int align = 0)
        {
            // The URL is sent as given, and the printer side must fetch the image itself.
            return new CloudPrintJobItem() { data = url, align = align, fontSize = 0, dataType = 3 };
        }

        /// <summary>
        /// 构造图像 base64 项(dataType=4)
        /// </summary>
        public static CloudPrintJobItem ImageBase64(String base64Data, int align = 0)
        {
            return new CloudPrintJobItem() { data = base64Data, align = align, fontSize = 0, dataType = 4 };
        }

        /// <summary>
        /// 构造分割线
        /// </summary>
        public static CloudPrintJobItem Separator(String lineStr = "------------------------------")
        {
            // The default separator is 30 hyphens sent as an ordinary text line, so its printed
            // width depends on the printer font and paper.
            return new CloudPrintJobItem() { data = lineStr, align = 0, fontSize = 0, dataType = 0 };
        }

        #region JSON 工具方法

        /// <summary>
        /// [方法名称]序列化云打印任务 ToJson
        /// [功能描述]将 CloudPrintJob 序列化为 JSON 数组
        /// </summary>
        public static String ToJson(CloudPrintJob job)
        {
            // A null job gives an empty string, while the list overload gives "[]" for no jobs.
            // Consumers that expect an array must allow for this difference.
            if (job == null)
            {
                return "";
            }
            //以单元素 JSON 数组的形式序列化
            return JsonConvert.SerializeObject(new List<CloudPrintJob>() { job }, Formatting.None);
        }

        /// <summary>
        /// [方法名称]序列化云打印队列 ToJson(List)
        /// [功能描述]将 List<CloudPrintJob> 序列化为 JSON
        /// </summary>
        public static String ToJson(List<CloudPrintJob> jobs)
        {
            if (jobs == null || jobs.Count == 0)
            {
                return "[]";
            }
            // Formatting.None writes compact JSON on one line, which suits storing the queue as a
            // single cached value.
            return JsonConvert.SerializeObject(jobs, Formatting.None);
        }

        /// <summary>
        /// [方法名称]反序列化云打印队列 FromJson
        /// [功能描述]将 JSON 反序列化为 List<CloudPrintJob>
        /// </summary>
        public static List<CloudPrintJob> FromJson(String json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return new List<CloudPrintJob>();
            }
            // Malformed JSON makes Newtonsoft throw, and the exception reaches the caller. The
            // JSON literal null deserializes to null and is replaced with an empty list.
            return JsonConvert.DeserializeObject<List<CloudPrintJob>>(json) ?? new List<CloudPrintJob>();
        }

        #endregion

        #region 私有辅助

        /// <summary>
        /// [方法名称]构造云打印单基类 BuildJob
        /// [功能描述]统一注入 appSnList、printTime、ticketType、ticketWidth、终端号及打印机信息等字段
        /// </summary>
        private static CloudPrintJob BuildJob(List<CloudPrintJobItem> items, CloundDeviceDto device, String uuid, String ticketType)
        {
            // The width defaults to 58 when no device is supplied. That device also decides
            // whether any printer identity is sent.
            int ticketWidth = 58;
            List<String> appTermList = new List<string>();
            List<printTermId> printTermIdStrs = new List<printTermId>();
            if (device != null)
            {
                // When tmReserve1 is "0" the device's receipt paper width is used, and any other
                // value, including null, selects its label paper width.
                ticketWidth = device.tmReserve1 == "0" ? device.paperWidth : device.paperLabelWidth;
                // At most one printer entry is added, built from the device serial number and
                // producer.
                printTermIdStrs.Add(new printTermId { printAppSn = device.tmSerialNo, companyType = device.tmProducer });
            }

            //取当前登录的终端号
            String loginTermId = "";
            // The login cache is a JSON string. If it is missing, empty or unparsable, the job is
            // still built, just without a terminal id.
            String cacheLoginStr = CommCacheData.getItem("cache_login");
            if (!string.IsNullOrEmpty(cacheLoginStr))
            {
                try
                {
                    // Any deserialization error is swallowed by the empty catch below, leaving
                    // loginTermId as an empty string.
                    CacheLoginInfo loginInfo = JsonConvert.DeserializeObject<CacheLoginInfo>(cacheLoginStr);
                    if (loginInfo != null)
                    {
                        loginTermId = loginInfo.termId;
                    }
                }
                catch
                {
                    //忽略缓存解析异常，按未传处理
                }
            }
            // appTerimList stays empty when no terminal id was recovered. An empty termId inside a
            // valid login entry is treated the same way.
            if (!string.IsNullOrEmpty(loginTermId))
            {
                appTermList.Add(loginTermId);
            }

            // printTime is whole seconds since the Unix epoch in UTC, written as a string. For
            // example, a job built 1,000,000 seconds after 1970-01-01 UTC gets "1000000".
            CloudPrintJob job = new CloudPrintJob()
            {
                appSnList = new List<String>() { CashRegisterApp.Common.AppConfig.Config.appSn },
                list = items,
                printCount = 1,
                printTime = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(),
                ticketType = ticketType,
                ticketWidth = ticketWidth,
                appTerimList = appTermList,
                printTermIds = printTermIdStrs,
            };
            // A null uuid is replaced by a fresh GUID, so every job carries an identifier. An
            // empty string is kept as it is.
            job.uuid = uuid ?? Guid.NewGuid().ToString();
            job.lineStr = "-------------";
            job.lineStr = job.GetLineStr();
            return job;
        }

        /// <summary>
        /// GZIP 压缩字节后转 base64
        /// </summary>
        private static String GzipBase64(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The GZipStream must be disposed before ToArray is called, because disposal
                // writes the final compressed block and the gzip trailer. Without it the output
                // would be truncated.
                using (GZipStream gzip = new GZipStream(ms, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }
                // The GZipStream closes the MemoryStream when it is disposed, but
                // MemoryStream.ToArray still works on a closed stream.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        #endregion
    }
}
