/*
 * Settable data holders with no logic, pairing a language description with a list of two-string
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace CashRegisterApp.Common.AppConfig
{
    public class Zhv
    {
        public String k { get; set; }
        public String v { get; set; }
    }
    public class ZhConfig
    {
        public String langDesc { get; set; }

        /// <summary>
        /// No initializer, so this stays null until assigned.
        /// </summary>
        public List<Zhv> zhvs { get; set; }
    }
}
