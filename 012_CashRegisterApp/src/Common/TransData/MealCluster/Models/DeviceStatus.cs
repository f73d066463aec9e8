/*
 * Carries the cluster terminals' IP addresses together with the main machine's IP and an update
 * time; the device-status request and response and the main-table sync response all embed it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.Models
{
    //终端及主机IP信息
    public class DeviceStatus
    {
        public DeviceStatus()
        {
            // ips starts empty rather than null, so callers can add to or iterate it at once.
            ips = new List<string>();
        }

        /// <summary>
        /// 终端IP数据集
        /// [{ip:"192.168.1.100"}，{ip:"192.168.1.101"}，{ip:"192.168.1.102"}]
        /// </summary>
        public List<string> ips { get; set; }

        /// <summary>
        /// 餐厅机IP
        /// </summary>
        public string mainip { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public string updatetm { get; set; }
    }
}
