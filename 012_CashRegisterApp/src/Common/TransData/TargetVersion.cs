/*
 * TargetVersion and TargetVersionData are plain string holders. The first carries appSn,
 * randomStr, sign, version, systemType and versionType; the second carries a version record with
 * updateType, checkCode and versionUrl.
 */
namespace CashRegisterApp.Common.TransData
{
    public class TargetVersion
    {
        public string appSn { set; get; }
        public string randomStr { set; get; }
        public string sign { set; get; }
        public string version { set; get; }
        public string systemType { set; get; }
        public string versionType { set; get; }

    }

    public class TargetVersionData
    {
        public string version { set; get; }
        public string versionName { set; get; }
        public string updateType { set; get; }
        public string remark { set; get; }
        public string checkCode { set; get; }
        public string versionUrl { get; set; }
    }
}
