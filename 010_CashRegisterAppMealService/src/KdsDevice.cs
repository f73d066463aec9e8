/*
 * Holds one terminal serial number for a KDS device record.
 */
namespace CashRegisterAppMealService
{
    public class KdsDevice
    {
        /// <summary>
        /// 终端序列号
        /// </summary>
        public string tmSerialNo { get; set; }
    }
}
