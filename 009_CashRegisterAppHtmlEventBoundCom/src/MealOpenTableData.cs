/*
 * MealOpenTableData is a plain data holder for a table-opening record, with shop, table, cashier,
 * time, guest, deposit, contact, order and print fields. It has no behaviour of its own and is
 * filled and read by other code.
 */
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.NetWork;
using CashRegisterApp.Common.Tools;
using CefSharp;
using CefSharp.WinForms;
using CashRegisterApp.PrintModelService.Components;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace CashRegisterApp.HtmlEventBound.Components
{
    /// <summary>
    /// 开台数据
    /// </summary>
	public class MealOpenTableData
	{
		public string shopName { set; get; }
		public string tableNm { set; get; }
		public string tableArea { set; get; }
		public string cashierId { set; get; }
		public string openTm { set; get; }
		public string openTmEx { set; get; }
		public string guestsCount { set; get; }
		public string deposit { set; get; }
		public string depositType { set; get; }
		public string depositRemarks { set; get; }
		/// <summary>
		/// This is the only numeric property; guestsCount and deposit are kept as strings.
		/// </summary>
		public int diningTime { set; get; }
		public string userName { set; get; }
		public string phone { set; get; }
		public string orderNo { set; get; }
		public string printTm { set; get; }
		public string rePrint { set; get; }
	}
}
