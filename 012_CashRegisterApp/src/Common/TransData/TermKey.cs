/*
 * TermKey has the same appSn, randomStr, sign, version and systemType set as TargetVersion, plus
 * autoSaveTerm starting false; TermKeyData holds macKey and two URLs.
 */
namespace CashRegisterApp.Common.TransData
{
    public class TermKey
    {
        public string appSn { set; get; }
        public string randomStr { set; get; }
        public string sign { set; get; }
        public string version { set; get; }
        public string systemType { set; get; }
        public bool autoSaveTerm { get; set; } = false;
    }

    public class TermKeyData
    {
        public string macKey { set; get; }
        public string deccaPayUrl { set; get; }
        public string offlinePayUrl { set; get; }
    }
}
