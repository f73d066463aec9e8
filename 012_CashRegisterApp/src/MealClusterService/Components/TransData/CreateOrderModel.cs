/*
 * Inherits the BaseParams fields and adds order-level strings, the CreateOrderDetail lines in
 * detailList and shouldDeleteList, merged tables and commission records. needZipRspData starts as
 * an empty string; every other member added here starts null.
 */
using System.Collections.Generic;

namespace CashRegisterApp.MealClusterService.Components.TransData

{
    public class CreateOrderModel : BaseParams
	{
		public string isMergeSrcOrder { set; get; }
		public string userMemo { set; get; }
		public string tableRemarks { set; get; }
		public string guestsCount { set; get; }
		public string tableState { set; get; }
		public string unionTable { set; get; }
		public string unionTableName { set; get; }
		/// <summary>
		/// A flat string array here, whereas UnionInfo.unionTableList is a List of UnionTable
		/// objects with id and name; converting between them needs a mapping step.
		/// </summary>
		public string[] unionTableList { set; get; }
		public string thirdOrderNo { set; get; }
		public string parentOrderNo { set; get; }
		public string orderNo { set; get; }
		public string orderModel { set; get; }
		public string orderState { set; get; }
		public string cashierDisAmt { set; get; }
		public string tableEvmemexId { set; get; }
		public string tableTermName { set; get; }
		public string orderType { set; get; }
		public string srcTableEvmemexId { set; get; }
		public string cancelReason { set; get; }
		public string orderCancelType { set; get; }
		public string mealCode { set; get; }
		public string mealSerNo { set; get; }

		public CreateOrderDetail[] detailList { set; get; }
		public CreateOrderDetail[] shouldDeleteList { set; get; }
		public MergeTable[] mergeTableList { set; get; }
		public string openCashierId { set; get; }
		public string cashPledgeOrderNo { set; get; }
		public string reserveNo { set; get; }
		public string seatingNo { set; get; }

		public string settleUseOriTable { set; get; }

		public List<commissionCalcItem> commissionCalcList { set; get; }

		public string cloudPrintVer { set; get; }

		public string needZipRspData { set; get; } = string.Empty;
	}
}
