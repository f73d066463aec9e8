namespace CashRegisterApp.Common.ThirdPackage
{
    /// <summary>
    /// sdk信息
    /// </summary>
    public class SdkInfo
    {
        /// <summary>
        /// 版本名称
        /// </summary>
        public string versionName { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string deviceType { get; set; }
        /// <summary>
        /// 设备厂家
        /// </summary>
        public string deviceProducer { get; set; }
        /// <summary>
        /// 版本号
        /// </summary>
        public string version { get; set; }
        /// <summary>
        /// 版本下载地址
        /// </summary>
        public string versionUrl { get; set; }
        /// <summary>
        /// 版本文件CRC编码
        /// </summary>
        public string checkCode { get; set; }
    }

    /// <summary>
    /// 登录信息
    /// </summary>
    public class LoginInfo
    {
        /// <summary>
        /// 登录员工编号 
        /// </summary>
        public string cashierId { get; set; }

        /// <summary>
        /// 集团编号
        /// </summary>
        public string mchntCd { get; set; }

        /// <summary>
        /// 门店编号
        /// </summary>
        public string shopId { get; set; }

        /// <summary>
        /// 款台号
        /// </summary>
        public string termId { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string shopName { get; set; }
        /// <summary>
        /// app唯一的sn
        /// </summary>
        public string appSn { get; set; }
    }



}
