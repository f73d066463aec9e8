/*
 * Describes a table lamp on a device; Line turns the text port value into an int for callers.
 */
using System;

namespace CashRegisterApp.Common.Entity.Device
{
    /// <summary>
    /// 设备桌台灯信息
    /// </summary>
    public class TableLampInfo
    {
        /// <summary>
        /// 设备Id
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 桌台灯使用端口(范围1-72)
        /// </summary>
        public string lineValue { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string deviceName { get; set; }

        /// <summary>
        /// 桌台名称
        /// </summary>
        public string tableNm { get; set; }

        /// <summary>
        /// Yields 0 for a null or empty lineValue and also 0 when parsing fails, so "12" gives 12
        /// but "A1" gives 0, and 0 means no usable port.
        /// </summary>
        public int Line
        {
            get
            {
                if (String.IsNullOrEmpty(lineValue))
                {
                    return 0;
                }
                else
                {
                    int num = 0;
                    int.TryParse(lineValue, out num);
                    return num;
                }
            }
        }
    }
}
