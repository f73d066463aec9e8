/*
 * Device-status request; the constructor fixes action to deviceStatusNotify, and devices carries
 * the sender's DeviceStatus.
 */
using CashRegisterApp.Common.TransData.MealCluster.Models;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案设备状态获取与通知接口请求
    public class DeviceStatusNotifyReqData : ReqBase
    {
        public DeviceStatusNotifyReqData()
        {
            action = "deviceStatusNotify";
        }
        //当前操作终端信息、主机信息
        public DeviceStatus devices { get; set; }
    }
}
