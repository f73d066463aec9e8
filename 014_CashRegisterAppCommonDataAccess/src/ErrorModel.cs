/*
 * Wraps a settable list of PrinterLog entries in one object.
 */
using System.Collections.Generic;

namespace CashRegisterApp.Common.DataAccess
{
    public class ErrorModel
    {
        /// <summary>
        /// Starts null until assigned, since nothing initializes it here.
        /// </summary>
        public List<PrinterLog> ErrorList { get; set; }
    }
}
