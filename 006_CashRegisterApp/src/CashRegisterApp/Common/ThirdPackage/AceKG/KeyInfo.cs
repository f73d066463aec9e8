/*
 * Groups four settable string properties into a plain data holder with no logic or validation, so
 * each one stays null until assigned.
 */
using Newtonsoft.Json;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.AppConfig;
using System.Net.Http;

namespace CashRegisterApp.Common.ThirdPackage.AceKG
{
    public class KeyInfo
    {
        public string vendorCode { get; set; }
        public string vendorKey { get; set; }
        public string cdKey { get; set; }
        public string shopName { get; set; }
    }
}
