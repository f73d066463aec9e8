/*
 * Saves temporary data for a bill: the constructor sets action to tempData, and data wraps a
 * TempDataInfo pairing thirdOrderNo with dataStr.
 */
namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //临时数据保存接口
    public class TempDataReqData : ReqBase
    {
        public TempDataReqData()
        {
            action = "tempData";
        }


        /// <summary>
        /// 请求数据
        /// </summary>
        public TempDataInfo data { get; set; }

    }

    /// <summary>
    /// Both fields are plain strings, so dataStr's content is opaque to this type.
    /// </summary>
    public class TempDataInfo
    {
        /// <summary>
        /// 账单序号
        /// </summary>
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 临时参数
        /// </summary>
        public string dataStr { get; set; }

    }

}
