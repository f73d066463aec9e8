using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.Models
{
    //终端登录信息
    public class LoginInfo
    {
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
        /// 终端号
        /// </summary>
        public string termId { get; set; }
    }
}
