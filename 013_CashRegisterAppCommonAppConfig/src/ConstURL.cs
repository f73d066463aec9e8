/*
 * Holds the base addresses of the remote services as settable instance properties with default
 * values. The properties are grouped by the app type that uses them (SP or SAAS), with a separate
 * test or UAT variant for most entries. Because the defaults come from property initializers, each
 * new instance starts with these values, and a caller can overwrite any of them.
 */
namespace CashRegisterApp.Common.AppConfig
{
    public class ConstURL
    {
        /// <summary>
        /// Has no initializer, so it stays null until something assigns it.
        /// </summary>
        public string APP_SN { get; set; }

        #region //AppType=AppType.SP 使用常量

        /// <summary>
        /// SP group: a login address and a second address, each paired with a test counterpart.
        /// None of these defaults end with a slash.
        /// </summary>
        public string SP_LOGIN_URL { get; set; } = "https://sp.paygateway.example";

        public string SP_LOGIN_URL_TEST { get; set; } = "https://sp-test.paygateway.example";

        public string SP_HT_URL { get; set; } = "http://sp-ht.paygateway.example";

        public string SP_HT_URL_TEST { get; set; } = "https://spht-test.paygateway.example";
        #endregion

        #region //AppType=AppType.SAAS 使用常量


        /// <summary>
        /// SAAS group: unlike the SP values, the non-empty defaults here end with a trailing slash.
        /// </summary>
        public string SAAS_URL { get; set; } = "https://saas.paygateway.example/";

        public string SAAS_URL_BACK { get; set; } = "https://saas.paygateway.example/";

        public string SAAS_URL_GOODS { get; set; } = "https://saasgs.paygateway.example/";

        public string SAAS_URL_TEST { get; set; } = "https://saastest.paygateway.example/";

        public string SAAS_E_URL { get; set; } = "https://esaas.paygateway.example/";

        public string SAAS_E_URL_GOODS { get; set; } = "https://esaasgs.paygateway.example/";

        public string SAAS_UAT_URL { get; set; } = "https://saasuat.paygateway.example/";

        public string SCTE_URL { get; set; } = " https://scte.paygateway.example/";

        public string SCTE_URL_TEST { get; set; } = "https://scantoeattest.paygateway.example/";

        public string SCTE_E_URL { get; set; } = "https://scte.paygateway.example/";

        public string SCTE_UAT_URL { get; set; } = "https://scteuat.paygateway.example/";

        /// <summary>
        /// The CRM pair follows the same live/test pattern as the SP entries above.
        /// </summary>
        public string CRM_URL { get; set; } = "https://cloudcrm.paygateway.example/";

        public string CRM_URL_TEST { get; set; } = "https://cloudcrmtest.paygateway.example/";

        public string H5_URL { get; set; } = "";

        public string H5_URL_TEST { get; set; } = "";

        #endregion
    }
}
