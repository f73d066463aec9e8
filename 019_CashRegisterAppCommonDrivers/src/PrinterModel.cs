/*
 * Holds one discovered network printer's address data as raw bytes and strings, plus the newIp
 * that ChangePrintIpManager sets before asking for an IP change.
 */
using System;

namespace CashRegisterApp.Common.Drivers
{
    public class PrinterModel
    {
        public string ipAddress { get; set; }
        /// <summary>
        /// MacAddress formats the first six bytes of this array as hyphen-separated hex, so it
        /// needs at least six bytes.
        /// </summary>
        public byte[] macByte { get; set; }

        /// <summary>
        /// mac地址（中间-连接）
        /// </summary>
        public string MacAddress { get { return BitConverter.ToString(macByte, 0, 6); } }
        public string macStr { get; set; }
        public byte[] maskByte { get; set; }
        public string maskStr { get; set; }
        public string model { get; set; }
        public string newIp { get; set; }
        public ChangePrintType PrintType { get; set; }
        public string gatewayStr { get; set; }
        public byte[] sn { get; set; }
        
    }
}
