/*
 * Plain data holder grouping ptsId, modelStr and appSn as strings, with no behavior of its own.
 */
using System.Data.SQLite;

namespace CashRegisterApp.Common.DataAccess
{
    public class PTSModelInfo
    {
        public string ptsId { get; set; }

        public string modelStr { get; set; }

        public string appSn { get; set; }
    }
}
