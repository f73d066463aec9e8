using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.KDS
{
    //出餐器绑定必要信息
    public class KdsBinding
    {
        /// <summary>
        /// 终端序列号
        /// </summary>
        public string appSn { get; set; }

        /// <summary>
        /// 收银员ID
        /// </summary>
        public string cashierId { get; set; }

        /// <summary>
        /// 商户编号
        /// </summary>
        public string mchntCd { get; set; }

        /// <summary>
        /// 门店编号
        /// </summary>
        public string shopId { get; set; }

        /// <summary>
        /// 0--IOS, 2--Android
        /// </summary>
        public string channelType { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public string version { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        /// 系统类型(ANDROID.IOS)
        /// </summary>
        public string systemType { get; set; }

        /// <summary>
        /// 应用类型(KIT.DCB)
        /// </summary>
        public string appType { get; set; }

        /// <summary>
        /// 绑定终端号 PAD
        /// </summary>
        public string kdsSn { get; set; }

        /// <summary>
        /// 绑定终端IP PAD IP
        /// </summary>
        public string ipAddrees { get; set; }

        /// <summary>
        /// 绑定终端连接状态
        /// </summary>
        public string connectState { get; set; }

        /// <summary>
        /// 出餐器类型
        /// </summary>
        public string kdsType { get; set; }

        /// <summary>
        /// 绑定门店
        /// </summary>
        public bool bindToShop { get; set; }

        /// <summary>
        /// 绑定商户
        /// </summary>
        public bool bindToMer { get; set; }

        /// <summary>
        /// bindToShop=false bindToMer=false--取消绑定
        /// bindToShop=true bindToMer=false--绑定门店
        /// bindToShop=true bindToMer=true 绑定商户
        /// 订单编号
        /// </summary>
        public string orderNo { get; set; }
    }
}
