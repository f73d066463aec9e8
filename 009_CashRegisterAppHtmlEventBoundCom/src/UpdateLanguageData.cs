/*
 * Defines translated-text payloads. GoodsLangInfoRes and GoodsLangSpecInfoRes wrap, with
 * resultCode and resultMsg, per-language lists of goods text and of spec text. LanguageInfoModel
 * ties an id, a type and a relateId to a list of key/value pairs.
 */
using System.Collections.Generic;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class GoodsLangInfoRes
    {
        public List<GoodsLangInfo> data { get; set; }
        public string resultCode { get; set; }
        public string resultMsg { get; set; }
    }

    public class GoodsLangInfo
    {
        public long id { get; set; }

        public long goodsId { get; set; }

        public string lang { get; set; }

        public string goodsName { get; set; }
        public string specName { get; set; }

        public string goodsDesc { get; set; }

        public string stockUnit { get; set; }

    }

    public class GoodsLangSpecInfoRes
    {
        public List<GoodsLangSpecInfo> data { get; set; }
        public string resultCode { get; set; }
        public string resultMsg { get; set; }
    }

    /// <summary>
    /// Each entry pairs a spec template and a detail template with their translated names in one
    /// lang.
    /// </summary>
    public class GoodsLangSpecInfo
    {
        public long id { get; set; }

        public long specTempId { get; set; }

        public long detailTempId { get; set; }

        public string lang { get; set; }

        public string specName { get; set; }
        public string detailName { get; set; }       

    }

    public class LanguageInfoModel
    {
        public long id { get; set; }
        public int type { get; set; }
        public long relateId { get; set; }
        /// <summary>
        /// langMap is a list rather than a dictionary, so a key can repeat and a lookup must scan
        /// every entry.
        /// </summary>
        public List<LangInfo> langMap { get; set; }
    }

    public class LangInfo
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
