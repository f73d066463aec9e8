/*
 * SaasConfig holds the string fields a caller fills, including sign, certificateCode and
 * verifyCode. SaasConfigData holds keys and URLs plus a two-level tree: a list of ConfigGroup,
 * each with its own list of ConfigDetail.
 */
using System.Collections.Generic;

namespace CashRegisterApp.Common.TransData
{
    public class SaasConfig
    {
        public string appSn { set; get; }
        public string cashierId { set; get; }
        public string pwd { set; get; }
        public string channelType { set; get; }
        public string version { set; get; }
        public string systemType { set; get; }
        public string appType { set; get; }
        public string configEnv { set; get; }
        public string getOemType { set; get; }
        public string language { set; get; }
        public string sign { set; get; }

        public string certificateCode { set; get; }
        public string verifyCode { set; get; }
    }

    /// <summary>
    /// Shares macKey, deccaPayUrl and offlinePayUrl with TermKeyData and adds configGroupList; the
    /// lists are null until assigned, so readers check before iterating.
    /// </summary>
    public class SaasConfigData
    {
        public string macKey { set; get; }
        public string deccaPayUrl { set; get; }
        public string offlinePayUrl { set; get; }

        public List<ConfigGroup> configGroupList { set; get; }
    }

    public class ConfigGroup
    {
        public string configType { set; get; }
        public List<ConfigDetail> configDetailList { set; get; }
    }

    public class ConfigDetail
    {
        /// <summary>
        /// remark1 to remark3 carry no typed meaning of their own; how they are read depends on
        /// detailType and on the code that consumes the detail.
        /// </summary>
        public string detailType { set; get; }
        public string remark1 { set; get; }
        public string remark2 { set; get; }
        public string remark3 { set; get; }
    }

}
