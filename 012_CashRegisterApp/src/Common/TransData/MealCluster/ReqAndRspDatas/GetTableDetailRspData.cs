using CashRegisterApp.Common.TransData.MealCluster.Models;
using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案获取台桌状态明细响应
    public class GetTableDetailRspData : RspBase
    {
        /// <summary>
        /// 状态对象集
        /// </summary>
        public TableDetail data { get; set; }

        /// <summary>
        /// 离线终端临时缓存，复杂业务使用
        /// </summary>
        public string tempcxt { get; set; } = "";

        //打印信息字符串（用于重复打印使用）
        public string printcxt { get; set; }


        /// <summary>
        /// 台桌ID（合台时使用）
        /// </summary>
        public string unionTableId { get; set; }

        /// <summary>
        /// 当前索引台桌（合台时使用）
        /// </summary>
        public int curUnionIdx { get; set; }
    }
}
