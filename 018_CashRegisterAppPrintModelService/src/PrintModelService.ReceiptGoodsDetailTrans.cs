/*
 * Turns a receipt's goods rows into printable detail lines, using show flags read from the
 * "detailList" print model. ReceiptGoodsDetailTrans reads those flags and takes one of three
 * paths: a flat list, a list grouped by goods type through ReceiptGoodsDetailTransGroup, or a list
 * grouped by basket, optionally with type groups inside each basket. Before either grouped path
 * runs, ReceiptGoodsDetailCreatePkgDetail folds package child rows (pkgFlag "1") into the row
 * before them. Every printed row passes through ReceiptGoodsDetailAddGoodsCheckSpecText, which
 * lays out the name, spec and remark and asks GetPkgPrice for a package extra price. The incoming
 * GoodPrintInfo objects are modified in place, for example their mainGoodsName.
 */
using CashRegisterApp.Common.AppConfig;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CashRegisterApp.PrintModelService.Components
{
	public partial class PrintModelService
	{
		/// <summary>
		/// Returns the formatted lines and reports the layout flags the caller needs through the
		/// out parameters. Flags not needed outside are kept as locals: showGoodsBasket,
		/// showGoodsType, showGoodsTypePrice, showGoodsIdx, showGiftTag and gifGoodsSort.
		/// </summary>
		private List<CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail> ReceiptGoodsDetailTrans(List<CashRegisterApp.PrintModelService.Components.PrintData.GoodPrintInfo> details, List<PrintModel> printModels, string orderType, out bool stockZhUnit, out bool goodsNameALine, out bool goodsSpecTypeALine, out bool showGoodsRemark, out bool specSmTypeALine, out bool specSmTypePrice, out bool showDishCashierName, out bool specTextShow, out bool showLine, out bool showSubName, out bool pkgShowExPrice, out bool showPackTag, out bool showPriceUnit)
		{
			bool showGoodsBasket = false;
			bool showGoodsType = false;
			bool showGoodsTypePrice = false;
			bool showGoodsIdx = false;
			bool showGiftTag = false;
			// Defaults apply when no "detailList" model or sub model sets a flag. showPackTag and
			// showSubName default to true and every other flag defaults to false.
			showPackTag = true;
			showPriceUnit = false;
			bool gifGoodsSort = false;
			pkgShowExPrice = false;
			stockZhUnit = false;
			goodsNameALine = false;
			goodsSpecTypeALine = false;
			specSmTypeALine = false;
			showGoodsRemark = false;
			specSmTypePrice = false;
			showDishCashierName = false;
			specTextShow = false;
			showLine = false;
			showSubName = true;
			using (IEnumerator<PrintModel> enumerator = printModels.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PrintModel current = enumerator.Current;
					// Only the first model whose Id is "detailList" is read. The break after the
					// sub model loop ends the scan, so any later "detailList" model is ignored.
					if (!(current.Id == "detailList"))
					{
						continue;
					}
					// A "detailList" model with no sub models ends the scan and leaves every flag
					// at its default.
					if (current.SubModels == null || current.SubModels.Count <= 0)
					{
						break;
					}
					// Each sub model is checked against every known Id. If an Id appears twice,
					// the later sub model's Show value wins.
					for (int i = 0; i < current.SubModels.Count; i++)
					{
						if (current.SubModels[i].Id == "detailList.goodsBasket")
						{
							showGoodsBasket = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.goodsType")
						{
							showGoodsType = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.goodsTypePrice")
						{
							showGoodsTypePrice = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.specText")
						{
							specTextShow = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.specTypeText")
						{
							goodsSpecTypeALine = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.specSmTypeALine")
						{
							specSmTypeALine = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.goodsIdx")
						{
							showGoodsIdx = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.stockZhUnit")
						{
							stockZhUnit = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.goodsNameALine")
						{
							goodsNameALine = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.showGoodsRemark")
						{
							showGoodsRemark = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.specSmTypePrice")
						{
							specSmTypePrice = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.showGiftTag")
						{
							showGiftTag = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.showPackTag")
						{
							showPackTag = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.showPriceUnit")
						{
							showPriceUnit = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.showDishCashierName")
						{
							showDishCashierName = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.showLine")
						{
							showLine = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.showSubName")
						{
							showSubName = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.gifGoodsSort")
						{
							gifGoodsSort = current.SubModels[i].Show;
						}
						if (current.SubModels[i].Id == "detailList.pkgShowExPrice")
						{
							pkgShowExPrice = current.SubModels[i].Show;
						}
					}
					break;
				}
			}
			// Printing the small spec type price requires the small spec type on its own line, so
			// the price flag forces the line flag on.
			if (specSmTypePrice && !specSmTypeALine)
			{
				specSmTypeALine = true;
			}
			// Grouping by type is kept only if at least one row has type info whose tId is not
			// "-1". Otherwise every row would fall outside any type group, so the flat or basket
			// path is used.
			if (showGoodsType)
			{
				showGoodsType = (from o in details
				where o.typeInfo != null && !(o.typeInfo.tId == "-1")
				select o).Count<CashRegisterApp.PrintModelService.Components.PrintData.GoodPrintInfo>() > 0;
			}
			// Basket grouping depends only on the first row. If the list is empty, or the first
			// row's goodsBasket is empty or "-1", basket grouping is switched off for every row.
			if (details.Count == 0 || string.IsNullOrEmpty(details[0].goodsBasket) || details[0].goodsBasket == "-1")
			{
				showGoodsBasket = false;
			}
			List<CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail> goodsDetails = new List<CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail>();
			// Flat path, used with neither basket nor type grouping. Rows are printed in input
			// order, and package child rows are not folded, so each child prints as its own line.
			if (!showGoodsBasket && !showGoodsType)
			{
				for (int j = 0; j < details.Count; j++)
				{
					CashRegisterApp.PrintModelService.Components.PrintData.GoodPrintInfo detail = details[j];
					// Any gift prefix already on the name is removed first, so the prefix appears
					// at most once even if the same objects are formatted again.
					detail.mainGoodsName = detail.mainGoodsName.Replace(RenriTecConfig.zh("(赠)"), "");
					// A row counts as a gift here when its cashier discount price is "0", its
					// original price is not "0", and it is not an extra price row. Example:
					// original "12", discounted "0" gets the prefix, but original "0", discounted
					// "0" does not.
					if (showGiftTag && detail.cashierDisPrice == "0" && detail.originalPrice != "0" && !detail.ExtraPrice)
					{
						detail.mainGoodsName = RenriTecConfig.zh("(赠)") + detail.mainGoodsName;
					}
					// The three spec flags are ORed together, so any one of them switches on the
					// separate spec line layout.
					goodsDetails.AddRange(this.ReceiptGoodsDetailAddGoodsCheckSpecText(new CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail()
					{
						goodsBasket = "",
						goodsType = "",
						mainGoodsName = detail.mainGoodsName,
						subGoodsName = detail.subGoodsName,
						goodsRemark = detail.goodsRemark,
						cashierDisPrice = detail.cashierDisPrice,
						goodsMemberDisAmt = detail.goodsMemberDisAmt,
						goodsNumber = detail.goodsNumber,
						originalPrice = detail.originalPrice,
						goodsPrice = detail.goodsPrice,
						goodsPayAmt = detail.goodsPayAmt,
						stockZhUnit = detail.stockZhUnit,
						goodsExtraDesc = detail.goodsExtraDesc,
						mainGoodsExtraDesc = detail.mainGoodsExtraDesc,
						subGoodsExtraDesc = detail.subGoodsExtraDesc,
						goodsExtraDescEx = detail.goodsExtraDescEx,
						mainGoodsExtraDescEx = detail.mainGoodsExtraDescEx,
						subGoodsExtraDescEx = detail.subGoodsExtraDescEx,
						goodsExtraDisPrice = detail.goodsExtraDisPrice,
						_goodsExtraDisPrice = detail._goodsExtraDisPrice,
						specText = detail.specText,
						goodsSpecList = detail.goodsSpecList,
						idxFlag = ("1" != detail.pkgFlag ? true : false) & showGoodsIdx,
						goodsPracticeList = detail.goodsPracticeList,
						priceAndCashierDis = string.Concat(detail.unitPrice, "/", detail.cashierDisUnitPrice),
						unitPrice = detail.unitPrice,
						cashierDisUnitPrice = detail.cashierDisUnitPrice,
						barCode = detail.barCode,
						pkgFlag = (detail.pkgFlag == "1" ? true : false),
						dishHasPackage = detail.dishHasPackage,
						dishCashierName = detail.dishCashierName
					}, specTextShow | goodsSpecTypeALine | specSmTypeALine, showGoodsRemark, pkgShowExPrice));
				}
				// Ordering by a bool puts false before true. OrderBy keeps equal items in their
				// original order, so gift rows move to the end without changing order among
				// themselves.
				if (gifGoodsSort)
				{
                    goodsDetails = (from d in goodsDetails
                                    orderby d.cashierDisPrice == "0" && d.originalPrice != "0"
                                    select d).ToList();
				}
				return goodsDetails;
			}
			// From here on, package child rows travel inside their parent's pkgDetailList instead
			// of as separate rows.
			details = this.ReceiptGoodsDetailCreatePkgDetail(details, pkgShowExPrice);
			if (!showGoodsBasket)
			{
				// Type grouping without baskets hands the whole folded list to
				// ReceiptGoodsDetailTransGroup.
				return this.ReceiptGoodsDetailTransGroup(details, orderType, specTextShow | goodsSpecTypeALine | specSmTypeALine, showGoodsIdx, showGoodsTypePrice, showGoodsRemark, gifGoodsSort, pkgShowExPrice);
			}
			// GroupBy yields baskets in the order each key first appears in details. Rows within a
			// basket keep their input order.
			foreach (IGrouping<string, CashRegisterApp.PrintModelService.Components.PrintData.GoodPrintInfo> basketGroup in 
				from o in details
				group o by o.goodsBasket)
			{
				List<CashRegisterApp.PrintModelService.Components.PrintData.GoodPrintInfo> typedInfos = new List<CashRegisterApp.PrintModelService.Components.PrintData.GoodPrintInfo>();
				List<CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail> basketDetails = new List<CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail>();
				foreach (CashRegisterApp.PrintModelService.Components.PrintData.GoodPrintInfo goodPrintInfo in basketGroup)
				{
					goodPrintInfo.mainGoodsName = goodPrintInfo.mainGoodsName.Replace(RenriTecConfig.zh("(赠)"), "");
					// In the basket path, the gift prefix depends only on cashierDisPrice being
					// "0".
					if (showGiftTag && goodPrintInfo.cashierDisPrice == "0")
					{
						goodPrintInfo.mainGoodsName = RenriTecConfig.zh("(赠)") + goodPrintInfo.mainGoodsName;
					}
					// With type grouping on, the basket's rows are only collected here. They are
					// formatted together after the loop so that type headers and subtotals are
					// worked out per basket.
					if (showGoodsType)
					{
						typedInfos.Add(goodPrintInfo);
					}
					else
					{
						basketDetails.AddRange(this.ReceiptGoodsDetailAddGoodsCheckSpecText(new CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail()
						{
							goodsBasket = "",
							goodsType = "",
							mainGoodsName = goodPrintInfo.mainGoodsName,
							subGoodsName = goodPrintInfo.subGoodsName,
							cashierDisPrice = goodPrintInfo.cashierDisPrice,
							goodsMemberDisAmt = goodPrintInfo.goodsMemberDisAmt,
							goodsNumber = goodPrintInfo.goodsNumber,
							originalPrice = goodPrintInfo.originalPrice,
							goodsPrice = goodPrintInfo.goodsPrice,
							goodsPayAmt = goodPrintInfo.goodsPayAmt,
							stockZhUnit = goodPrintInfo.stockZhUnit,
							goodsExtraDesc = goodPrintInfo.goodsExtraDesc,
							goodsExtraDescEx = goodPrintInfo.goodsExtraDescEx,
							subGoodsExtraDescEx = goodPrintInfo.subGoodsExtraDescEx,
							subGoodsExtraDesc = goodPrintInfo.subGoodsExtraDesc,
							mainGoodsExtraDescEx = goodPrintInfo.mainGoodsExtraDescEx,
							mainGoodsExtraDesc = goodPrintInfo.mainGoodsExtraDesc,
							goodsName = goodPrintInfo.goodsName,
							goodsExtraDisPrice = goodPrintInfo.goodsExtraDisPrice,
							_goodsExtraDisPrice = goodPrintInfo._goodsExtraDisPrice,
							goodsRemark = goodPrintInfo.goodsRemark,
							specText = goodPrintInfo.specText,
							goodsSpecList = goodPrintInfo.goodsSpecList,
							idxFlag = ("1" != goodPrintInfo.pkgFlag ? true : false) & showGoodsIdx,
							goodsPracticeList = goodPrintInfo.goodsPracticeList,
							priceAndCashierDis = string.Concat(goodPrintInfo.unitPrice, "/", goodPrintInfo.cashierDisUnitPrice),
							cashierDisUnitPrice = goodPrintInfo.cashierDisUnitPrice,
							unitPrice = goodPrintInfo.unitPrice,
							barCode = goodPrintInfo.barCode,
							pkgFlag = (goodPrintInfo.pkgFlag == "1" ? true : false),
							dishHasPackage = goodPrintInfo.dishHasPackage,
							dishCashierName = goodPrintInfo.dishCashierName
						}, specTextShow | goodsSpecTypeALine | specSmTypeALine, showGoodsRemark, pkgShowExPrice));
						// Package children are added straight after their parent line. They
						// already carry pkgFlag true and their pkgExPrice from
						// ReceiptGoodsDetailCreatePkgDetail.
						if (goodPrintInfo.pkgDetailList != null && goodPrintInfo.pkgDetailList.Count > 0)
						{
							basketDetails.AddRange(goodPrintInfo.pkgDetailList);
						}
					}
				}
				if (showGoodsType)
				{
					// The type-grouped result replaces basketDetails, which was left empty in this
					// case because every row went to typedInfos.
					basketDetails = this.ReceiptGoodsDetailTransGroup(typedInfos, orderType, specTextShow, showGoodsIdx, showGoodsTypePrice, showGoodsRemark, gifGoodsSort, pkgShowExPrice);
				}
				// The basket label goes only on the basket's first line. An empty key or "0" gets
				// the default basket label. Any other key gets the key followed by the basket
				// suffix, for example key "3" gives "3" plus the suffix.
				basketDetails[0].goodsBasket = (string.IsNullOrEmpty(basketGroup.Key) || basketGroup.Key == "0" ? RenriTecConfig.zh("默认篮子") : string.Concat(basketGroup.Key, RenriTecConfig.zh("号篮子")));
				goodsDetails.AddRange(basketDetails);
			}
			return goodsDetails;
		}

		/// <summary>
		/// Attaches each row whose pkgFlag is "1" to the most recent row without that flag, and
		/// returns only the rows without it. Example: [P, c1, c2, Q] becomes [P with c1 and c2 in
		/// pkgDetailList, Q]. The parent's existing pkgDetailList is kept and added to, and the
		/// parent object itself is modified.
		/// </summary>
		private List<CashRegisterApp.PrintModelService.Components.PrintData.GoodPrintInfo> ReceiptGoodsDetailCreatePkgDetail(List<CashRegisterApp.PrintModelService.Components.PrintData.GoodPrintInfo> details, bool pkgShowExPrice)
		{
			List<CashRegisterApp.PrintModelService.Components.PrintData.GoodPrintInfo> newList = new List<CashRegisterApp.PrintModelService.Components.PrintData.GoodPrintInfo>();
			for (int i = 0; i < details.Count; i++)
			{
				if ("1" == details[i].pkgFlag)
				{
					// newList[newList.Count - 1] is the last parent row added so far. A package
					// row therefore needs a non-package row somewhere before it in details.
					if (newList[newList.Count - 1].pkgDetailList == null)
					{
						newList[newList.Count - 1].pkgDetailList = new List<CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail>();
					}
					// Only the name, price, quantity and spec fields are copied, so child lines
					// carry no discount, remark or type data.
					CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail gDetail = new CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail()
					{
						mainGoodsName = details[i].mainGoodsName,
						subGoodsName = details[i].subGoodsName,
						goodsPrice = details[i].goodsPrice,
						goodsNumber = details[i].goodsNumber,
						specText = details[i].specText,
						goodsSpecList = details[i].goodsSpecList,
						pkgFlag = true
					};
					// The extra price is worked out here because pkgFlag is already true on
					// gDetail. GetPkgPrice returns an empty string for any row without that flag.
					gDetail.pkgExPrice = GetPkgPrice(gDetail, pkgShowExPrice);
					newList[newList.Count - 1].pkgDetailList.Add(gDetail);
				}
				else
				{
					newList.Add(details[i]);
				}
			}
			return newList;
		}

		/// <summary>
		/// Sorts rows by type (unless takeout order rules apply), can move gift rows to the end,
		/// and emits one line per row. The first line of each main type carries the type header.
		/// Once a type's rows are done, a subtotal of their goodsPrice can be appended to that
		/// type's header line.
		/// </summary>
		private List<CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail> ReceiptGoodsDetailTransGroup(List<CashRegisterApp.PrintModelService.Components.PrintData.GoodPrintInfo> details, string orderType, bool specTextFlag, bool goodsIdxFlag, bool goodsTypePriceShow, bool showGoodsRemark, bool gifGoodsSort, bool pkgShowExPrice)
		{
			List<CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail> goodsDetails = new List<CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail>();
			// Both settings come from CacheData on every call. kitChenPrintByOrder set to "1"
			// turns off the goodsSn and goodsId tie-break for rows of the same type.
			bool kitChenPrintByOrder = CacheData.getItem("kitChenPrintByOrder") == "1";
			string takeoutSortList = CacheData.getItem("takeoutSortList");
			// Takeout orders (orderType "02") that have a takeoutSortList value keep their
			// incoming order. Every other case is sorted.
			if (!(orderType == "02") || string.IsNullOrEmpty(takeoutSortList))
			{
				details.Sort((PrintData.GoodPrintInfo a, PrintData.GoodPrintInfo b) =>
				{
					// Rows without type info sort after rows that have it.
					if (a.typeInfo == null)
					{
						return 1;
					}
					if (b.typeInfo == null)
					{
						return -1;
					}
					// The sort order comes from sId and then tId. An empty or negative id becomes
					// int.MaxValue and sorts last. A non-empty id that fails to parse becomes 0
					// through TryParse and sorts first. All ids are non-negative by the time they
					// are subtracted, so the difference cannot overflow. Example: sId "3" against
					// empty gives 3 - 2147483647, which is negative, so the row with "3" comes
					// first.
					int aSortId = -1;
					if (!string.IsNullOrEmpty(a.typeInfo.sId))
					{
						int.TryParse(a.typeInfo.sId, out aSortId);
					}
					if (aSortId < 0)
					{
						aSortId = 2147483647;
					}
					int bSortId = -1;
					if (!string.IsNullOrEmpty(b.typeInfo.sId))
					{
						int.TryParse(b.typeInfo.sId, out bSortId);
					}
					if (bSortId < 0)
					{
						bSortId = 2147483647;
					}
					if (aSortId == bSortId)
					{
						int aTypeId = -1;
						if (!string.IsNullOrEmpty(a.typeInfo.tId))
						{
							int.TryParse(a.typeInfo.tId, out aTypeId);
						}
						if (aTypeId < 0)
						{
							aTypeId = 2147483647;
						}
						int bTypeId = -1;
						if (!string.IsNullOrEmpty(b.typeInfo.tId))
						{
							int.TryParse(b.typeInfo.tId, out bTypeId);
						}
						if (bTypeId < 0)
						{
							bTypeId = 2147483647;
						}
						// Within one type, goodsSn (parsed as a float, null treated as "0")
						// decides first, then the goodsId difference. With kitChenPrintByOrder on,
						// rows of the same type compare as equal, and List.Sort decides their
						// relative order.
						if (aTypeId == bTypeId && !kitChenPrintByOrder)
						{
							float aSn = 0f;
							float.TryParse(a.goodsSn ?? "0", out aSn);
							float bSn = 0f;
							float.TryParse(b.goodsSn ?? "0", out bSn);
							int snCompare = aSn.CompareTo(bSn);
							if (snCompare != 0)
							{
								return snCompare;
							}
							int aGoodsId = 0;
							int.TryParse(a.goodsId ?? "0", out aGoodsId);
							int bGoodsId = 0;
							int.TryParse(b.goodsId ?? "0", out bGoodsId);
							return aGoodsId - bGoodsId;
						}
						return aTypeId - bTypeId;
					}
					return aSortId - bSortId;
				});
			}
			// Same gift rule as the flat path: a cashier discount price of "0" with a non-"0"
			// original price moves the row after all other rows, keeping order within each part.
			if (gifGoodsSort)
			{
				details = (from d in details
                           orderby d.cashierDisPrice == "0" && d.originalPrice != "0"
                           select d).ToList();
			}
			// mainTName tracks the type currently being printed. It starts from the first row, so
			// details must not be empty here.
			string mainTName = (details[0].typeInfo != null ? details[0].typeInfo.mainTName : "");
			// typeSubtotal adds up goodsPrice for the current type only. Package child lines added
			// from pkgDetailList are not counted.
			float typeSubtotal = 0f;
			for (int i = 0; i < details.Count; i++)
			{
				string typeName = "";
				string subTypeName = "";
				float goodsPrice = NumberConver.GetFloat(details[i].goodsPrice);
				// A new header starts at the first row, or whenever a row with type info has a
				// different mainTName from the previous header. Rows without type info never start
				// a header and are added to the running subtotal.
				if (details[i].typeInfo != null && (i == 0 || details[i].typeInfo.mainTName != mainTName))
				{
					// Before opening the new type, the previous type's subtotal is written. The
					// code walks back to the nearest line with a goodsType or goodsSubType,
					// skipping lines that have neither. Example: X rows priced 5 and 3, then a Y
					// row, gives the X header a subtotal of 8 and resets typeSubtotal to the Y
					// row's price.
					if (i > 0 && i < details.Count)
					{
						int j = goodsDetails.Count - 1;
						while (j > -1)
						{
							// goodsType is checked before goodsSubType, so a header with both gets
							// the subtotal label on goodsType. goodsSubType only receives the
							// amount when goodsType is empty.
							if (!string.IsNullOrEmpty(goodsDetails[j].goodsType))
							{
								if (goodsTypePriceShow)
								{
									CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail typeHeader = goodsDetails[j];
									typeHeader.goodsType = string.Concat(typeHeader.goodsType, RenriTecConfig.zh(" 小计:"), NumberConver.GetFormatString(Math.Round((double)typeSubtotal, 2)));
									break;
								}
								else
								{
									break;
								}
							}
							else if (string.IsNullOrEmpty(goodsDetails[j].goodsSubType))
							{
								j--;
							}
							else
							{
								if (goodsTypePriceShow)
								{
									CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail subTypeHeader = goodsDetails[j];
									subTypeHeader.goodsSubType = string.Concat(subTypeHeader.goodsSubType, "  ", NumberConver.GetFormatString(Math.Round((double)typeSubtotal, 2)));
									break;
								}
								else
								{
									break;
								}
							}
						}
					}
					typeName = details[i].typeInfo.mainTName;
					subTypeName = details[i].typeInfo.subTName;
					mainTName = details[i].typeInfo.mainTName;
					// The new type's subtotal starts from this row's price, not from zero.
					typeSubtotal = goodsPrice;
				}
				else
				{
					typeSubtotal += goodsPrice;
				}
				goodsDetails.AddRange(this.ReceiptGoodsDetailAddGoodsCheckSpecText(new CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail()
				{
					goodsType = typeName,
					goodsSubType = subTypeName,
					mainGoodsName = details[i].mainGoodsName,
					subGoodsName = details[i].subGoodsName,
					cashierDisPrice = details[i].cashierDisPrice,
					goodsMemberDisAmt = details[i].goodsMemberDisAmt,
					goodsNumber = details[i].goodsNumber,
					originalPrice = details[i].originalPrice,
					goodsPrice = details[i].goodsPrice,
					goodsPayAmt = details[i].goodsPayAmt,
					stockZhUnit = details[i].stockZhUnit,
					goodsExtraDesc = details[i].goodsExtraDesc,
					goodsExtraDescEx = details[i].goodsExtraDescEx,
					goodsExtraDisPrice = details[i].goodsExtraDisPrice,
					_goodsExtraDisPrice = details[i]._goodsExtraDisPrice,
					goodsRemark = details[i].goodsRemark,
					specText = details[i].specText,
					goodsSpecList = details[i].goodsSpecList,
					idxFlag = ("1" != details[i].pkgFlag ? true : false) & goodsIdxFlag,
					pkgFlag = (details[i].pkgFlag == "1" ? true : false),
					goodsPracticeList = details[i].goodsPracticeList,
					unitPrice = details[i].unitPrice
				}, specTextFlag, showGoodsRemark, pkgShowExPrice));
				// Package children follow their parent line directly. They have no goodsType, so
				// the backward walk above skips over them.
				if (details[i].pkgDetailList != null && details[i].pkgDetailList.Count > 0)
				{
					goodsDetails.AddRange(details[i].pkgDetailList);
				}
				// After the last row, the final type's subtotal is written to the nearest line
				// with a goodsType. This final step never writes to a goodsSubType.
				if (i == details.Count - 1)
				{
					for (int k = goodsDetails.Count - 1; k > -1; k--)
					{
						if (!string.IsNullOrEmpty(goodsDetails[k].goodsType))
						{
							if (goodsTypePriceShow)
							{
								CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail lastTypeHeader = goodsDetails[k];
								lastTypeHeader.goodsType = string.Concat(lastTypeHeader.goodsType, RenriTecConfig.zh(" 小计:"), NumberConver.GetFormatString(Math.Round((double)typeSubtotal, 2)));
								break;
							}
							else
							{
								break;
							}
						}
					}
				}
			}
			return goodsDetails;
		}

		/// <summary>
		/// Builds a new GoodsDetail from detail and always returns a list holding exactly that one
		/// line. specTextFlag picks between a separate spec and remark layout and an inline layout.
		/// Both layouts compute pkgExPrice from the incoming detail.
		/// </summary>
		private List<CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail> ReceiptGoodsDetailAddGoodsCheckSpecText(CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail detail, bool specTextFlag, bool showGoodsRemark, bool pkgShowExPrice)
		{
			List<CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail> gDetails = new List<CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail>();
			if (specTextFlag)
			{
				string mainGoodsName = detail.mainGoodsName;
				if (!string.IsNullOrEmpty(detail.specText))
				{
					// In the separate spec layout, the spec text is removed from the name because
					// it is printed on its own line.
					mainGoodsName = mainGoodsName.Replace(detail.specText, "");
				}
				// The prefix for spec and remark lines gets extra leading space when the name
				// starts with an ideographic space followed by "*". Otherwise the prefix is "-".
				string spacePrex = mainGoodsName.StartsWith("\u3000*") ? "\u3000 -" : "-";
				// When remarks are shown, the remark becomes an extra entry in goodsSpecList and
				// detail.goodsRemark is cleared. The goodsRemark expression below then yields "",
				// so the remark prints once, as a spec entry. Note that the detail's own
				// goodsSpecList is modified, and it must not be null in this case.
				if (showGoodsRemark && !string.IsNullOrEmpty(detail.goodsRemark))
				{
					detail.goodsSpecList.Add(new CashRegisterApp.PrintModelService.Components.PrintData.goodsSpec()
					{
						specName = RenriTecConfig.zh("-备注："),
						specDesc = detail.goodsRemark
					});
					detail.goodsRemark = "";
				}
                gDetails.Add(new CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail()
                {
                    goodsBasket = detail.goodsBasket,
                    goodsType = detail.goodsType,
                    goodsSubType = detail.goodsSubType,
                    mainGoodsName = mainGoodsName,
                    subGoodsName = detail.subGoodsName,
                    cashierDisPrice = detail.cashierDisPrice,
                    goodsMemberDisAmt = detail.goodsMemberDisAmt,
                    goodsNumber = detail.goodsNumber,
                    originalPrice = detail.originalPrice,
                    goodsPrice = detail.goodsPrice,
                    goodsPayAmt = detail.goodsPayAmt,
                    stockZhUnit = detail.stockZhUnit,
                    goodsExtraDesc = detail.goodsExtraDesc,
                    goodsExtraDescEx = detail.goodsExtraDescEx,
                    goodsExtraDisPrice = detail.goodsExtraDisPrice,
                    _goodsExtraDisPrice = detail._goodsExtraDisPrice,
                    specText = !string.IsNullOrEmpty(detail.specText) ? spacePrex + detail.specText : "",
                    goodsSpecList = detail.goodsSpecList,
                    goodsRemark = !string.IsNullOrEmpty(detail.goodsRemark) ? spacePrex + RenriTecConfig.zh("[备注：") + detail.goodsRemark + "]" : "",
                    idxFlag = detail.idxFlag,
                    goodsPracticeList = detail.goodsPracticeList,
                    priceAndCashierDis = detail.priceAndCashierDis,
                    unitPrice = detail.unitPrice,
                    cashierDisUnitPrice = detail.cashierDisUnitPrice,
                    barCode = detail.barCode,
                    pkgFlag = detail.pkgFlag,
                    dishHasPackage = detail.dishHasPackage,
                    dishCashierName = detail.dishCashierName,
                    mainGoodsExtraDesc = detail.mainGoodsExtraDesc,
                    mainGoodsExtraDescEx = detail.mainGoodsExtraDescEx,
                    subGoodsExtraDesc = detail.subGoodsExtraDesc,
                    subGoodsExtraDescEx = detail.subGoodsExtraDescEx,
                    pkgExPrice = GetPkgPrice(detail, pkgShowExPrice)
                });
			}
			else
			{
				string goodsName = detail.mainGoodsName;
				// In the inline layout, a shown remark is appended to the name in 【】 brackets,
				// while goodsRemark is still copied unchanged below.
				if (showGoodsRemark && !string.IsNullOrEmpty(detail.goodsRemark))
				{
					goodsName = detail.mainGoodsName + "【" + detail.goodsRemark + "】";
				}
                gDetails.Add(new CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail()
                {
                    goodsBasket = detail.goodsBasket,
                    goodsType = detail.goodsType,
                    goodsSubType = detail.goodsSubType,
                    mainGoodsName = goodsName,
                    subGoodsName = detail.subGoodsName,
                    cashierDisPrice = detail.cashierDisPrice,
                    goodsMemberDisAmt = detail.goodsMemberDisAmt,
                    goodsNumber = detail.goodsNumber,
                    originalPrice = detail.originalPrice,
                    goodsPrice = detail.goodsPrice,
                    goodsPayAmt = detail.goodsPayAmt,
                    stockZhUnit = detail.stockZhUnit,
                    goodsExtraDesc = detail.goodsExtraDesc,
                    goodsExtraDescEx = detail.goodsExtraDescEx,
                    goodsExtraDisPrice = detail.goodsExtraDisPrice,
                    _goodsExtraDisPrice = detail._goodsExtraDisPrice,
                    idxFlag = detail.idxFlag,
                    goodsPracticeList = detail.goodsPracticeList,
                    priceAndCashierDis = detail.priceAndCashierDis,
                    unitPrice = detail.unitPrice,
                    cashierDisUnitPrice = detail.cashierDisUnitPrice,
                    barCode = detail.barCode,
                    pkgFlag = detail.pkgFlag,
                    goodsSpecList = detail.goodsSpecList,
                    dishHasPackage = detail.dishHasPackage,
                    dishCashierName = detail.dishCashierName,
                    subGoodsExtraDescEx = detail.subGoodsExtraDescEx,
                    subGoodsExtraDesc = detail.subGoodsExtraDesc,
                    mainGoodsExtraDescEx = detail.mainGoodsExtraDescEx,
                    mainGoodsExtraDesc = detail.mainGoodsExtraDesc,
                    goodsRemark = detail.goodsRemark,
                    specText = detail.specText,
                    pkgExPrice = GetPkgPrice(detail, pkgShowExPrice)
                });
			}
			return gDetails;
		}

		/// <summary>
		/// Returns an empty string unless the line is a package child and package extra prices are
		/// shown. Otherwise it adds up detailExtraPrice over every spec in goodsSpecList, parsed
		/// with the invariant culture, where a value that fails to parse counts as 0.
		/// </summary>
		private string GetPkgPrice(CashRegisterApp.PrintModelService.Components.PrintData.GoodsDetail detail, bool pkgShowExPrice)
		{
			string str;
			if (!detail.pkgFlag)
			{
				return "";
			}
			if (!pkgShowExPrice)
			{
				return "";
			}
			double totalExTraPrice = 0;
            foreach (var item in detail.goodsSpecList)
			{
                foreach (var spec in item.specList)
				{
                    double detailPrice;
                    double.TryParse(spec.detailExtraPrice, NumberStyles.Float, CultureInfo.InvariantCulture, out detailPrice);
                    totalExTraPrice += detailPrice;
				}
			}
			// A zero total yields an empty string. Any other total is rounded to 2 places and
			// formatted between " +" and the currency suffix. Example: extras "1.5" and "2" give a
			// total of 3.5 placed between them.
			if (totalExTraPrice != 0)
			{
                str = " +" + NumberConver.GetFormatString(Math.Round(totalExTraPrice, 2)) + RenriTecConfig.zh("￥");
			}
			else
			{
				str = "";
			}
			return str;
		}

		/// <summary>
		/// Returns null or empty input unchanged. Otherwise it reformats the price through
		/// NumberConver.GetFormatString.
		/// </summary>
		private static string TrimPriceTailZero(string price)
		{
			if (string.IsNullOrEmpty(price))
			{
				return price;
			}
			decimal value = NumberConver.GetDecimal(price);
			// If the value is zero but the text holds characters other than '0', '.', ',' or
			// spaces, the original text is returned. Text such as "0.00" trims to "" and is
			// reformatted, while text that does not read as zero digits is kept as given.
			if (value == new decimal(0) && price.Trim().Trim(new char[] { '0', '.', ',', ' ' }) != "")
			{
				return price;
			}
			return NumberConver.GetFormatString(value);
		}
	}
}
