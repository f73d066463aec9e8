/*
 * Stores print content for reprinting: the constructor sets action to setPrintCxt, and
 * PrintCxtData pairs a thirdOrderNo key with the print string.
 */
namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案添加打印信息（用于重复打印）
    public class SetPrintCxtReqData : ReqBase
    {
        public SetPrintCxtReqData()
        {
            action = "setPrintCxt";
        }

        /// <summary>
        /// Not created by the constructor; stays null until assigned.
        /// </summary>
        public PrintCxtData printcxtData { get; set; }
    }

    public class PrintCxtData
    {
        /// <summary>
        /// 桌台打印座号信息
        /// </summary>
        public string thirdOrderNo { get; set; }

        /// <summary>
        /// 打印信息字符串（用于重复打印使用）
        /// </summary>
        public string printcxt { get; set; }
    }
}
