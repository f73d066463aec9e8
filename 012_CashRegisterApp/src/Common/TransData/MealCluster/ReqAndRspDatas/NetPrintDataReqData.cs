namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    //餐饮解决方案远程打印通知
    public class NetPrintDataReqData : ReqBase
    {
        public NetPrintDataReqData()
        {
            // This action string selects remote printing on the receiver; renaming it breaks
            // dispatch.
            action = "netPrint";
        }

        /// <summary>
        /// 打印机程序函数
        /// </summary>
        public string printFn { get; set; }

        /// <summary>
        /// 打印机名称
        /// </summary>
        public string pName { get; set; }

        /// <summary>
        /// 打印通知
        /// </summary>
        public string netPrint { get; set; }

        /// <summary>
        /// 打印机类型
        /// </summary>
        public string printType { get; set; }

        /// <summary>
        /// 蜂鸣次数
        /// </summary>
        public int beepTimes { get; set; }

        /// <summary>
        /// 打印机宽度参数
        /// </summary>
        public int width_p { get; set; }

        /// <summary>
        /// 打印数据
        /// </summary>
        public string dataStr { get; set; }

        /// <summary>
        /// 打印份数
        /// </summary>
        public int printCounts { get; set; }
    }
}
