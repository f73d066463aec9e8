/*
 * Plain data holder for one goods expiry label: every field is a preformatted string except the
 * integer print index.
 */
using CashRegisterApp.PrintModelService.Components.PrintData;

namespace CashRegisterApp.PrintModelService.Components
{
    public class GoodsExpireTimePrintData {
        public string goodsName { get; set; }
        public string storeConditions { get; set; }
        /// <summary>
        /// 打印时间
        /// </summary>
        public string printTime { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public string expirationTime { get; set; }
        /// <summary>
        /// 有效天数
        /// </summary>
        public string validity { get; set; }
        /// <summary>
        /// Defaults to 0 when never assigned, since the class itself sets no value.
        /// </summary>
        public int printIdx { get; set; }
        public string storageLocation { get; set; }
        public string storageRequire { get; set; }
    }
}
