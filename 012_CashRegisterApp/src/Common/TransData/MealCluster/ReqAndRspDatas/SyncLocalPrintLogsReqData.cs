/*
 * Uploads local print history; the constructor sets action to syncPrintLogs, and ptsFlag, appSn
 * and data travel as plain strings.
 */
namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案上传本地打印历史记录
    public class SyncLocalPrintLogsReqData : ReqBase
    {
        public SyncLocalPrintLogsReqData()
        {
            action = "syncPrintLogs";
        }
        
        /// <summary>
        /// 本地保存的凯蒂打印数据
        /// </summary>
        public string ptsFlag { get; set; }

        public string appSn { get; set; }

        public string data { get; set; }
    }
}
