/*
 * Response to the print-log upload: data lists ThirdOrderNoInfo pairs of bill and order numbers,
 * and ptsIds lists strings naming printed entries to delete.
 */
using CashRegisterApp.Common.TransData.MealCluster.Models;
using System.Collections.Generic;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案上传本地打印历史记录响应
    public class SyncLocalPrintLogsRspData : RspBase
    {
        public List<ThirdOrderNoInfo> data { get; set; }

        /// <summary>
        /// 删除已经打印的打印信息串 signFlag + '|' + 0打印信息串ID + '|' + 1打印信息串ID + ...
        /// signFlag,打印信息串ID
        /// </summary>
        public List<string> ptsIds { get; set; }
    }
}
