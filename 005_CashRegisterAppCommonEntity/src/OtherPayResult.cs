/*
 * Result wrapper for other payments; Code starts at 200 unless it is set.
 */
namespace CashRegisterApp.Common.Entity
{
    public class OtherPayResult
    {
        public int Code { get; set; } = 200;

        public string Message { get; set; }

        public object Data { get; set; }

    }
}
