/*
 * Bundles several print jobs into one message: the constructor sets action to netPrintLst, and
 * each PrintTrans in printLst pairs a printer function name with its parameters.
 */
using System.Collections.Generic;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案远程打印列表通知
    public class NetPrintLstDataReqData : ReqBase
    {

        public NetPrintLstDataReqData()
        {
            action = "netPrintLst";
        }

        /// <summary>
        /// 打印机程序函数
        /// </summary>
        public List<PrintTrans> printLst { get; set; }
    }

    /// <summary>
    /// One printLst entry; request holds the parameters as a single string, not a typed object.
    /// </summary>
    public class PrintTrans
    {

        /// <summary>
        /// 打印机函数名
        /// </summary>
        public string pName { get; set; }

        /// <summary>
        /// 打印参数
        /// </summary>
        public string request { get; set; }
    }
}
