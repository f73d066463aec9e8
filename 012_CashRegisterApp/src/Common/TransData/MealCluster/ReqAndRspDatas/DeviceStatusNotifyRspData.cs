using CashRegisterApp.Common.TransData.MealCluster.Models;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案设备状态获取与通知接口响应
    public class DeviceStatusNotifyRspData : RspBase
    {
        /// <summary>
        /// 终端IP数据集
        /// [{ip:"192.168.1.100"}，{ip:"192.168.1.101"}，{ip:"192.168.1.102"}]
        /// </summary>
        public DeviceStatus devices { get; set; }
    }
}
