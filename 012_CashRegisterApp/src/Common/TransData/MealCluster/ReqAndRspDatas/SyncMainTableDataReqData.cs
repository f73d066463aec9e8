/*
 * Sends the latest operation-log and order-detail timestamps; the constructor sets action to
 * syncMainTableData, and the response returns devices, logs and detail numbers.
 */
namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //上传分店编号已经要同步的服务器最近时间点请求
    public class SyncMainTableDataReqData : ReqBase
    {
        public SyncMainTableDataReqData()
        {
            action = "syncMainTableData";
        }
        
        /// <summary>
        /// 操作记录最近时间点
        /// </summary>
        public string logTime { get; set; }

        /// <summary>
        /// 点单数据最近时间点
        /// </summary>
        public string detailnoTime { get; set; }
    }
}
