/*
 * GoodsPractice groups the position, practice and taste selections for a line, with a text form
 * and two Int64 totals. Each class is a DataContract with every property marked DataMember, so
 * DataContractSerializer includes all of them; a new property without DataMember would be left
 * out. Taste, PracticeInfo and PositionInfo share one shape apart from their detail id and name
 * fields.
 */
using System;
using System.Runtime.Serialization;

namespace CashRegisterApp.MealClusterService.Components.TransData
{
	[DataContractAttribute]
	public class GoodsPractice
	{
		[DataMember]
		public PositionInfo[] positionList { set; get; }
		[DataMember]
		public PracticeInfo[] practiceInfoList { set; get; }
		[DataMember]
		public Taste[] tasteList { set; get; }
		[DataMember]
		public string practiceTxt { set; get; }
		[DataMember]
		public string pracName { set; get; }
		/// <summary>
		/// The totals are plain stored values, not computed from the lists, so code that edits the
		/// selections must update them as well.
		/// </summary>
		[DataMember]
		public Int64 totalAddPrice { set; get; }
		[DataMember]
		public Int64 totalDisPrice { set; get; }
	}

	/// <summary>
	/// 添加口味要求
	/// </summary>
	[DataContractAttribute]
	public class Taste
	{
		/// <summary>
		/// addPrice is Int64 like the GoodsPractice totals, while SpecInfo.detailExtraPrice is a
		/// string.
		/// </summary>
		[DataMember]
		public Int64 addPrice { set; get; }
		[DataMember]
		public Int64 groupId { set; get; }
		[DataMember]
		public string groupName { set; get; }
		[DataMember]
		public Int64 tasteDetailId { set; get; }
		[DataMember]
		public string tasteName { set; get; }
		[DataMember]
		public string practiceMemo { set; get; }
		[DataMember]
		public string markupType { set; get; }
	}

	/// <summary>
	/// 添加做法要求
	/// </summary>
	[DataContractAttribute]
	public class PracticeInfo
	{
		[DataMember]
		public Int64 addPrice { set; get; }
		[DataMember]
		public Int64 groupId { set; get; }
		[DataMember]
		public string groupName { set; get; }
		[DataMember]
		public Int64 practiceDetailId { set; get; }
		[DataMember]
		public string practiceName { set; get; }
		[DataMember]
		public string practiceMemo { set; get; }
		[DataMember]
		public string markupType { set; get; }
	}

	/// <summary>
	/// 添加位置要求
	/// </summary>
	[DataContractAttribute]
	public class PositionInfo
	{
		[DataMember]
		public Int64 addPrice { set; get; }
		[DataMember]
		public Int64 groupId { set; get; }
		[DataMember]
		public string groupName { set; get; }
		[DataMember]
		public Int64 positionDetailId { set; get; }
		[DataMember]
		public string positionName { set; get; }
		[DataMember]
		public string practiceMemo { set; get; }
		[DataMember]
		public string markupType { set; get; }
	}
}
