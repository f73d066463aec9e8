using CashRegisterApp.Common.TransData.MealCluster.Models;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //上传分店编号已经要同步的服务器最近时间点响应
    public class SyncMainTableDataRspData : RspBase
    {
        /// <summary>
        /// 当前主机及终端
        /// </summary>
        public DeviceStatus devices { get; set; }

        /// <summary>
        /// 需要新增的mj_data_json数据 check====json===check的数据包 check字段前后端对比后跳过写入接口
        /// </summary>
        public string jsondata { get; set; }

        /// <summary>
        /// 需要新增的操作记录数据集
        /// </summary>
        public List<OptRecord> logs { get; set; }

        /// <summary>
        /// 需要同步的detailNo
        /// </summary>
        public List<ThirdDetailNoInfo> detailNos { get; set; }
    }
}
