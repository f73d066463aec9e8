/*
 * Tracks one KDS unit's online state: its serial number, IP address, last update time, online flag
 * and whether pending dispatch requests should be resent to it.
 */
using System;

namespace CashRegisterAppMealService
{
    public class KdsOnLine
    {
        public string kdsSn { get; set; }

        public DateTime updateTm { get; set; }

        public string ip { get; set; }

        public bool onLine { get; set; }

        /// <summary>
        /// 在线后，是否需要向他发大送厨打信息。大送厨掉线时，就被置为false；
        /// 如果主程序是掉电启动，不知道哪些大送厨需要发送未完成的送厨请求，
        /// 但是只要大送厨一启动，就把syncFlag置为true，以后再发送
        /// </summary>
        public bool syncFlag { get; set; }
    }
}
