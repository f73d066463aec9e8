using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案数据校验更新
    public class CheckTableSyncRspData : RspBase
    {
        /// <summary>
        /// 台桌ID、台桌编号的UID
        /// </summary>
        public string checkSign { get; set; }
    }
}
