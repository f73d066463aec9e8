/*
 * Uploads local operation records; the constructor sets action to syncPrintActs, and data carries
 * them as one string.
 */
namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案上传本地操作流水记录
    public class SyncLocalPrintActsReqData : ReqBase
    {
        public SyncLocalPrintActsReqData()
        {
            action = "syncPrintActs";
        }
        
        public string data { get; set; }
    }
}
