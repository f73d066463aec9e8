/*
 * Per-table quantity for a line: the table ids and name with goodsNumber, all strings, held in
 * unionDetailList.
 */
namespace CashRegisterApp.MealClusterService.Components.TransData
{
    /// <summary>
    /// 不同桌标合并机构
    /// </summary>
    public class UnionDetail
    {
        public string tableEvmemexId { get; set; }
        public string tableTermName { get; set; }
        public string goodsNumber { get; set; }
    }
}
