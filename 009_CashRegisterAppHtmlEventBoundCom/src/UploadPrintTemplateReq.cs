/*
 * Request and response shapes for the print-template cloud calls, serialized with Json.NET.
 * UploadPrintTemplateReq carries the signed identity fields that GetBasePar fills, plus per-call
 * fields such as templateId, templateIdList and queryType; the callers' serializer settings drop
 * properties left null from the body. UploadPrintTemplateRsp carries a result code, a message and
 * a list of PtInfo, which ForceUpdate turns into local rows, while UploadPrintTemplateRes has the
 * same code and message with string data.
 */
using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class UploadPrintTemplateReq
    {
        public string appSn { get; set; }
        public string cashierId { get; set; }
        public string channelType { get; set; }
        public string mchntCd { get; set; }
        public string shopId { get; set; }
        public string shopName { get; set; }
        public string version { get; set; }
        /// <summary>
        /// MAC that GetBasePar computes over appSn, cashierId, channelType, mchntCd and shopId; no
        /// other field is part of it.
        /// </summary>
        public string sign { get; set; }
        public string templateType { get; set; }
        public string templateName { get; set; }
        public string content { get; set; }
        /// <summary>
        /// Being an int, this is serialized even with null values ignored, and it goes out as 0
        /// when unset.
        /// </summary>
        public int showSize { get; set; }

        public string templateId { get; set; }
        public List<string> templateIdList { get; set; }
        public List<string> idList { get; set; }

        /// <summary>
        /// 离线同步模式 ： 1自动更新，2 手动更新（默认为1）
        /// </summary>
        public string syncModel { get; set; }
        /// <summary>
        /// 1 按模板ID查询 ，2 按模板类型查询
        /// </summary>
        public string queryType { get; set; }
        /// <summary>
        /// 额外信息(用于缓存价签模板的名称信息)
        /// </summary>
        public string extraContent { get; set; }

        public string noticeSwitch { get; set; }
        public string forceUpdate { get; set; }

        /// <summary>
        /// 模糊查询 名称
        /// </summary>
        public string queryContent { get; set; }
        public List<string> sourceList
        {
            set;
            get;
        }
        /// <summary>
        /// 系统类型
        /// 枚举值：WINDOWS
        /// </summary>
        public string systemType { get; set; } = "WINDOWS";
        /// <summary>
        /// Like systemType, this has a non-null default, so it is sent in each request body unless
        /// a caller sets it to null.
        /// </summary>
        public string appType { get; set; } = "Casher";
    }

    /// <summary>
    /// 打印模板返回值
    /// </summary>
    public class UploadPrintTemplateRsp
    {
        /// <summary>
        /// CloudTemplate treats 000000 as success and passes resultMsg back otherwise.
        /// </summary>
        public string resultCode { get; set; }
        public string resultMsg { get; set; }
        /// <summary>
        /// GetPrintTemplate uses only the first entry of this list.
        /// </summary>
        public List<PtInfo> data { get; set; }
    }
    /// <summary>
    /// 打印模板返回值
    /// </summary>
    public class UploadPrintTemplateRes
    {
        public string resultCode { get; set; }
        public string resultMsg { get; set; }
        public string data { get; set; }
    }

    public class PtInfo
    {
        public string templateType { get; set; }
        public string templateName { get; set; }
        public string createTime { get; set; }
        public string content { get; set; }
        public string _id { get; set; }
        /// <summary>
        /// 服务器返回的模板ID
        /// </summary>
        public string templateId { get; set; }
        /// <summary>
        /// 强制同步标志 ： 1 不强制（默认） ，2 强制更新
        /// </summary>
        public string forceUpdate { get; set; }
        /// <summary>
        /// 自定义模板或价签模板的来源
        /// </summary>
        public string source { get; set; }
        public string extraContent { get; set; }
        public string shopName { get; set; }
        public string shopId { get; set; }
        public string zh { get; set; }
        public string printType { get; set; }
    }

    public class AddPrintTemplate
    {
        public string templateType { get; set; }
        public string syncModel { get; set; }
        public string noticeSwitch { get; set; }
        public string templateName { get; set; }
        public string extraContent { get; set; }
        public string content { get; set; }
        public string forceUpdate { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public string zh { get; set; }
        public string printType { get; set; }
    }
}
