/*
 * Builds a one-time pricing summary for a job. The constructor first walks every leaf cost item
 * and every awarded, quoteable resource. It adds their costs into private totals split by cost
 * source (detail, quote, plug), by direct versus indirect, and by markup, and it also collects
 * hours, the schedule span and per-company vendor records. CalcPublicMembers then combines those
 * private totals with the job's target price, current price, participation goals and
 * factory-supplied minority totals to fill the public percent and display-currency fields. Retotal
 * must run before CalcPublicMembers, because the second reads only the state the first leaves
 * behind. ProcessVendors finishes the two VendorInfo dictionaries in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// Every result is computed once, in the constructor. Nothing here recalculates afterwards, so
	/// reflecting a changed job takes a new instance.
	/// </summary>
	public class PBSInfo
	{

		/// <summary>
		/// Quoted cost items are grouped by QuotedCompanyName, with a null name becoming the empty
		/// key. All items quoted by one company share one record, whose Amount adds up their costs.
		/// The record's contact and currency details come from the first item seen with that name.
		/// </summary>
		private Dictionary<string, VendorInfo> mSubsByCompanyName = new Dictionary<string, VendorInfo>();
		/// <summary>
		/// The same grouping applied to awarded resources instead of cost items. It is kept apart
		/// so that subcontractor and vendor totals and currencies are worked out separately.
		/// </summary>
		private Dictionary<string, VendorInfo> mVendorsByCompanyName = new Dictionary<string, VendorInfo>();

		/// <summary>
		/// The quote code assumes that any cost item that has a quote underneath it is a subcontractor.
		/// Therefore, this is the descriptive data about that subcontractor.
		/// </summary>
		public class VendorInfo
		{
			public string CompanyName;
			public string Phone;
			public string Contact;
			/// <summary>
			/// Summed in base amounts during totaling. ProcessVendors then overwrites it in place
			/// with the display-currency value when a job display currency exists.
			/// </summary>
			public double Amount;
			/// <summary>
			/// Both currencies stay null unless the awarded quote is found. ProcessVendors later
			/// fills a missing DisplayCurrency with the job's display currency.
			/// </summary>
			public ICurrency AsEnteredCurrency;
			public ICurrency DisplayCurrency;
			/// <summary>
			/// Share of the target price as a percent, set by ProcessVendors from the Amount before
			/// it is converted.
			/// </summary>
			public double Percent;
			public string StreetAddress;
			public string City;
			public string State;
			public string Zip;
			public string Country;
			public string Licensor;
			public string LicenseNumber;
			public string BondCompany;
			public string InsuranceCompany;
			/// <summary>
			/// Certification numbers copied from the seller contact. They all stay null when no
			/// seller contact is found.
			/// </summary>
			public string DBE;
			public string MBE;
			public string WBE;
			public string OBE1;
			public string OBE2;
			public string OBE3;
			public string OBE4;
			public string OBE5;
			public string OBE6;
			public string OBE7;
		}

		/// <summary>
		/// Every cost routed to the quote bucket, markup included. This differs from
		/// mQuoteTotalCost, which covers only direct plus indirect quote cost.
		/// </summary>
		private double mQuoteTangibleTotalCost;
		/// <summary>
		/// Awarded resource quotes, each QuotedTotal times its UtilizationCount, summed over all
		/// resources.
		/// </summary>
		private double mVendorTangibleTotalCost;
		private double mQuoteTotalCost;
		private double mQuoteDirectCost;
		private double mQuoteIndirectCost;
		private double mQuoteMarkup;
		/// <summary>
		/// Holds the Subcontract Bond category of quoted items and the quoted bonds of awarded
		/// resources together, so SubcontractorBond includes both.
		/// </summary>
		private double mQuoteBondCost;
		/// <summary>
		/// These participation totals are read from the cost item factory at the end of Retotal,
		/// not built up inside its loop.
		/// </summary>
		private double mDBEtotal;
		private double mWBEtotal;
		private double mMBEtotal;
		private double mOBE1total;
		private double mOBE2total;
		private double mOBE3total;
		private double mOBE4total;
		private double mOBE5total;
		private double mOBE6total;
		private double mOBE7total;
		private double mPlugDirectCost;
		private double mPlugIndirectCost;
		private double mPlugMarkup;
		private double mPlugTotalCost;

		private double mDetailDirectCost;
		private double mDetailIndirectCost;
		private double mDetailMarkup;
		private double mDetailTotalCost;
		private double mManHours;
		private double mEquipHours;
		private double mShifts;
		private double mHours;
		private double mDays;
		/// <summary>
		/// Span from the earliest start to the latest finish. It starts at one tick, so
		/// TotalScheduleDays reads 0 when no item has usable dates.
		/// </summary>
		private TimeSpan mTotalDays;

		/// <summary>
		/// Category totals taken from every non-markup leaf item. CalcPublicMembers uses them as
		/// the bases of the markup ratios.
		/// </summary>
		private double mTotalMarkupAllLabor;
		private double mTotalDirectLabor;
		private double mTotalIndirectLabor;
		private double mTotalOwnedEquip;
		private double mTotalRentedEquip;
		private double mTotalOwnership;
		private double mTotalOperation;
		private double mTotalMaterials;
		private double mTotalSubcontract;
		private double mTotalSupplies;

		/// <summary>
		/// Markup as a percent of each cost base. A value is 0 whenever its base is 0.
		/// </summary>
		public double MarkupAllCosts;
		public double MarkupAllLabor;
		public double MarkupAllLaborDirect;
		public double MarkupAllLaborIndirect;
		public double MarkupAllEquipment;
		public double MarkupAllEquipmentOperating;
		public double MarkupAllEquipmentOwnership;
		public double MarkupAllMaterial;
		public double MarkupAllSupplies;
		public double MarkupAllSubcontract;

		/// <summary>
		/// Markup divided by man-hours or equipment hours, converted to display currency.
		/// </summary>
		public double MarkupPerManHour;
		public double MarkupPerEquipmentHour;

		public double TargetPrice;
		public double CurrentPrice;
		public double Difference;

		/// <summary>
		/// Goal percents copied straight from the job.
		/// </summary>
		public double GoalDBEPercent;
		public double GoalWBEPercent;
		public double GoalMBEPercent;
		public double GoalOBE1Percent;
		public double GoalOBE2Percent;
		public double GoalOBE3Percent;
		public double GoalOBE4Percent;
		public double GoalOBE5Percent;
		public double GoalOBE6Percent;
		public double GoalOBE7Percent;

		/// <summary>
		/// Each goal percent applied to the target price, converted to display currency.
		/// </summary>
		public double GoalDBEAmount;
		public double GoalWBEAmount;
		public double GoalMBEAmount;
		public double GoalOBE1Amount;
		public double GoalOBE2Amount;
		public double GoalOBE3Amount;
		public double GoalOBE4Amount;
		public double GoalOBE5Amount;
		public double GoalOBE6Amount;
		public double GoalOBE7Amount;
		public double GoalTotalAmount;
		public double GoalTotalPercent;

		/// <summary>
		/// Actual participation as a percent of the target price.
		/// </summary>
		public double CurrentDBEPercent;
		public double CurrentWBEPercent;
		public double CurrentMBEPercent;
		public double CurrentOBE1Percent;
		public double CurrentOBE2Percent;
		public double CurrentOBE3Percent;
		public double CurrentOBE4Percent;
		public double CurrentOBE5Percent;
		public double CurrentOBE6Percent;
		public double CurrentOBE7Percent;

		public double CurrentDBEAmount;
		public double CurrentWBEAmount;
		public double CurrentMBEAmount;
		public double CurrentOBE1Amount;
		public double CurrentOBE2Amount;
		public double CurrentOBE3Amount;
		public double CurrentOBE4Amount;
		public double CurrentOBE5Amount;
		public double CurrentOBE6Amount;
		public double CurrentOBE7Amount;
		public double CurrentTotalAmount;
		public double CurrentTotalPercent;

		/// <summary>
		/// Actual participation minus the goal amount. A positive value means the job is above its
		/// goal.
		/// </summary>
		public double VarianceDBEAmount;
		public double VarianceWBEAmount;
		public double VarianceMBEAmount;
		public double VarianceOBE1Amount;
		public double VarianceOBE2Amount;
		public double VarianceOBE3Amount;
		public double VarianceOBE4Amount;
		public double VarianceOBE5Amount;
		public double VarianceOBE6Amount;
		public double VarianceOBE7Amount;
		public double VarianceDBEPercent;
		public double VarianceWBEPercent;
		public double VarianceMBEPercent;
		public double VarianceOBE1Percent;
		public double VarianceOBE2Percent;
		public double VarianceOBE3Percent;
		public double VarianceOBE4Percent;
		public double VarianceOBE5Percent;
		public double VarianceOBE6Percent;
		public double VarianceOBE7Percent;
		public double VarianceTotalAmount;
		public double VarianceTotalPercent;

		/// <summary>
		/// Non-markup cost summed across detail, plug and quote, with exclusions already spread in.
		/// </summary>
		public double TotalTotalAmount;
		public double TotalTotalDirectCostAmount;
		public double TotalTotalIndirectCostAmount;

		public double DetailTotalAmount;
		public double DetailTotalDirectCostAmount;
		public double DetailTotalIndirectCostAmount;
		public double DetailPercentOfTotalCosts;
		public double DetailPercentOfDirectCosts;
		public double DetailPercentOfIndirectCosts;

		public double PlugTotalAmount;
		public double PlugTotalDirectCostAmount;
		public double PlugTotalIndirectCostAmount;
		public double PlugPercentOfTotalCosts;
		public double PlugPercentOfDirectCosts;
		public double PlugPercentOfIndirectCosts;

		public double QuoteTotalAmount;
		public double QuoteTotalDirectCostAmount;
		public double QuoteTotalIndirectCostAmount;
		public double QuotePercentOfTotalCosts;
		public double QuotePercentOfDirectCosts;
		public double QuotePercentOfIndirectCosts;

		/// <summary>
		/// Hours and days count only detail-sourced items. TotalScheduleDays comes from the date
		/// span instead.
		/// </summary>
		public double TotalDays;
		public double TotalEquipmentHours;
		public double TotalManHours;
		public double TotalShiftHours;
		public double TotalScheduleDays;

		public int NumberOfSubcontractors
		{
			get { return mSubsByCompanyName.Count; }
		}

		/// <summary>
		/// Returns a new list on each call, so adding to or removing from it leaves the dictionary
		/// unchanged. The VendorInfo objects themselves are shared.
		/// </summary>
		public List<VendorInfo> Subcontractors
		{
			get { return new List<VendorInfo>(mSubsByCompanyName.Values); }
		}

		/// <summary>
		/// Set after ProcessVendors runs. The amount and the bond are converted with
		/// SubcontractorCurrency, not with the job display currency.
		/// </summary>
		public double SubcontractorTotalAmount;
		public double SubcontractorPercent;
		public double SubcontractorBond;
		public ICurrency SubcontractorCurrency;

		public double NumberOfVendors
		{
			get { return mVendorsByCompanyName.Count; }
		}

		public List<VendorInfo> Vendors
		{
			get { return new List<VendorInfo>(mVendorsByCompanyName.Values); }
		}

		public double VendorTotalAmount;
		public double VendorPercent;
		public ICurrency VendorCurrency;

		/// <summary>
		/// Null when the caller opts out of display currency. Every display conversion in
		/// CalcPublicMembers passes this value.
		/// </summary>
		private ICurrency mDisplayCurrency;

		/// <summary>
		/// Defaults to converting results into the job's display currency.
		/// </summary>
		public PBSInfo(Job job) : this(job, true)
		{
		}

		public PBSInfo(Job job, bool useDisplayCurrency)
		{
			if (useDisplayCurrency)
			{
				mDisplayCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(job, true);
			}
			else
			{
				mDisplayCurrency = null;
			}

			// Order matters: CalcPublicMembers reads only the private totals and dictionaries that
			// Retotal fills.
			Retotal(job);
			CalcPublicMembers(job);
		}

		private void Retotal(Job job)
		{
			using (new WaitCursor())
			{
				// The MarkupCostItems need the database to calculate their cost,
				// so it should be sorted to maintain a consistent calculation.
				ArrayList costItems = CostItemFactory.GetFactory().GetBusinessObjects(job);
				// Sorting also fixes which item first supplies each company's VendorInfo details.
				costItems.Sort();

				mQuoteTangibleTotalCost = 0;
				mVendorTangibleTotalCost = 0;
				mQuoteTotalCost = 0;
				mQuoteDirectCost = 0;
				mQuoteIndirectCost = 0;
				mQuoteMarkup = 0;
				mQuoteBondCost = 0;

				mPlugDirectCost = 0;
				mPlugIndirectCost = 0;
				mPlugMarkup = 0;
				mPlugTotalCost = 0;

				mDetailDirectCost = 0;
				mDetailIndirectCost = 0;
				mDetailMarkup = 0;
				mDetailTotalCost = 0;
				mManHours = 0;
				mEquipHours = 0;
				mShifts = 0;
				mHours = 0;
				mDays = 0;

				mDBEtotal = 0;
				mWBEtotal = 0;
				mMBEtotal = 0;
				mOBE1total = 0;
				mOBE2total = 0;
				mOBE3total = 0;
				mOBE4total = 0;
				mOBE5total = 0;
				mOBE6total = 0;
				mOBE7total = 0;

				mTotalMarkupAllLabor = 0;
				mTotalDirectLabor = 0;
				mTotalIndirectLabor = 0;
				mTotalOwnedEquip = 0;
				mTotalRentedEquip = 0;
				mTotalOwnership = 0;
				mTotalOperation = 0;
				mTotalMaterials = 0;
				mTotalSupplies = 0;
				mTotalSubcontract = 0;

				// This code runs BEFORE Markup Pass1 is calced, so we have to intuit
				// whether we should use the DefaultPayCost or the TotalCost
				var useDefaultPayCost = true;

				// Starting at the extremes lets the first dated item set both bounds.
				var minStart = DateTime.MaxValue;
				var maxEnd = DateTime.MinValue;
				// Items whose start or finish equals this sentinel are left out of the schedule
				// span.
				var dateTime1582 = new DateTime(1582, 10, 12);
				mTotalDays = new TimeSpan(1);
				// Items with the two special PredefinedID values wait here. After the loop they
				// are spread over the cost sources, once each source's total is known.
				var exclusions = new List<CostItem>();

				var costSourceDetail = CostSourceFactory.GetFactory().GetDetailCostSource(job);
				var costSourceQuote = CostSourceFactory.GetFactory().GetQuoteCostSource(job);
				var costSourcePlug = CostSourceFactory.GetFactory().GetPlugCostSource(job);

				// Passed to CreateVendorInfo to look up each awarded quote and its currencies.
				var quoteFactory = BusinessObjectManager.Instance.GetFactory("Quotes");

				foreach (CostItem ci in costItems)
				{
					// Only leaves count, so a cost is never counted twice through its parent.
					// Markup items count even when they are not CBS items.
					if (ci.IsLeaf && (ci.IsCBSItem || ci is MarkupCostItem))
					{
						// Filter out summaries--only include leaf nodes.
						var isDirectCost = ci.CostSegment.IsDirectCost;
						// Bonds should be marked up, bid cost should go in markup pass2
						var isMarkup = ci is MarkupCostItem || (job.IsBusinessOverheadMarkup && ci.CostSegment.IsBusinessOverhead);
						var isAllocated = false;

						//////////////// Aggregate General Info ////////////////

						// Aggregate cost item hour and day information.
						if (ci.CostSource.IsDetail)
						{
							mManHours += ci.ManHoursSummary;
							mEquipHours += ci.EquipHoursSummary;
							mShifts += ci.ShiftsSummary;
							mHours += ci.HoursSummary;
							mDays += ci.DaysSummary;
						}

						// Both dates must be real for an item to widen the span.
						if (ci.EarlyStart != dateTime1582 && ci.EarlyFinish != dateTime1582)
						{
							if (ci.EarlyStart < minStart)
							{
								minStart = ci.EarlyStart;
							}

							if (ci.EarlyFinish > maxEnd)
							{
								maxEnd = ci.EarlyFinish;
							}
						}

						// Aggregate cost item costs
						if (ci is DependentCostItem dependent)
						{
							// ResourceCalculateMethod == RecalcRequiredLabor
							// We can't use the PayCost of dependent cost items and
							// must substitute the PayCost of it's dependee cost item.

							double detailCost = dependent.GetPayCost(0, costSourceDetail);
							// A dependent item adds to all three sources at once, using its pay
							// cost for each source. It never reaches the vendor records or the
							// exclusions.
							if (isMarkup)
							{
								mDetailMarkup += detailCost;
							}
							else
							{
								if (isDirectCost)
								{
									mDetailDirectCost += detailCost;
								}
								else
								{
									mDetailIndirectCost += detailCost;
								}
							}

							double quoteCost = dependent.GetPayCost(0, costSourceQuote);
							if (isMarkup)
							{
								mQuoteMarkup += quoteCost;
							}
							else
							{
								if (isDirectCost)
								{
									mQuoteDirectCost += quoteCost;
								}
								else
								{
									mQuoteIndirectCost += quoteCost;
								}
							}

							double plugCost = dependent.GetPayCost(0, costSourcePlug);
							if (isMarkup)
							{
								mPlugMarkup += plugCost;
							}
							else
							{
								if (isDirectCost)
								{
									mPlugDirectCost += plugCost;
								}
								else
								{
									mPlugIndirectCost += plugCost;
								}
							}
						}
						else if (ci.PredefinedID == 12)
						{
							exclusions.Add(ci);
						}
						else if (ci.PredefinedID == 11)
						{
							exclusions.Add(ci);
						}
						else
						{
							var cost = useDefaultPayCost ? ci.PayCost : ci.TotalCost;

							// An allocation whose distribution source is quoted is marked so that
							// it is counted with quotes.
							if (ci.IsAllocationDistribution && ci.DistributionSourceCostItem.CostSource.IsQuote)
							{
								isAllocated = true;
							}

							// Plug items allocated from a quoted item skip the plug totals and
							// fall through to the later branches.
							if (ci.CostSource.IsPlug && !isAllocated)
							{
								if (isMarkup)
								{
									mPlugMarkup += cost;
								}
								else
								{
									if (isDirectCost)
									{
										mPlugDirectCost += cost;
									}
									else
									{
										mPlugIndirectCost += cost;
									}
								}
							}
							else if (ci.CostSource.IsDetail)
							{
								if (isMarkup)
								{
									mDetailMarkup += cost;
								}
								else
								{
									if (isDirectCost)
									{
										mDetailDirectCost += cost;
									}
									else
									{
										mDetailIndirectCost += cost;
									}
								}
							}
							else if (ci.CostSource.IsQuote | isAllocated)
							{
								// Reached by quote-sourced items and by allocated items not taken
								// by the detail branch. The tangible total includes markup, while
								// the direct, indirect and markup parts below are kept separately.
								mQuoteTangibleTotalCost += cost;

								if (isMarkup)
								{
									mQuoteMarkup += cost;
								}
								else
								{
									if (isDirectCost)
									{
										mQuoteDirectCost += cost;
									}
									else
									{
										mQuoteIndirectCost += cost;
									}
								}

								// The bond portion is also added on its own, so it appears both in
								// cost and in SubcontractorBond.
								mQuoteBondCost += ci.GetPayCost(CostCategoryManager.GetCostCategoryIndex("Subcontract Bond"));

								// Collect vendor level statistics if a quote has been awarded right on the cost item.
								var descendant = isAllocated ? ci.DistributionSourceCostItem : ci;
								// For allocations, the company and its details come from the
								// distribution source item, which carries the quote.
								var companyName = descendant.QuotedCompanyName ?? string.Empty;

								// Example: two items quoted by the same company for 4,000 and
								// 6,000 share one record whose Amount ends at 10,000.
								if (!mSubsByCompanyName.ContainsKey(companyName))
								{
									mSubsByCompanyName[companyName] = CreateVendorInfo(job, descendant, quoteFactory);
								}

								mSubsByCompanyName[companyName].Amount += cost;
							}
						}

						// Category totals skip markup items. The labor split uses the same
						// direct-cost test as the cost buckets.
						if (!isMarkup)
						{
							// Aggregate Labor and Equipment Information
							var labor = ci.GetPayCost(CostCategoryManager.GetCostCategoryIndex("Labor"));

							if (isDirectCost)
							{
								mTotalDirectLabor += labor;
							}
							else
							{
								mTotalIndirectLabor += labor;
							}

							mTotalOwnedEquip += ci.GetPayCost(CostCategoryManager.GetCostCategoryIndex("Owned Equipment"));
							mTotalRentedEquip += ci.GetPayCost(CostCategoryManager.GetCostCategoryIndex("Rented Equipment"));
							mTotalOwnership += ci.GetPayCost(CostCategoryManager.GetCostCategoryIndex("OE Ownership")) + ci.GetPayCost(CostCategoryManager.GetCostCategoryIndex("RE Rental"));
							mTotalOperation += ci.GetPayCost(CostCategoryManager.GetCostCategoryIndex("OE Operation")) + ci.GetPayCost(CostCategoryManager.GetCostCategoryIndex("RE Operation"));
							mTotalMaterials += ci.GetPayCost(CostCategoryManager.GetCostCategoryIndex("Materials"));
							mTotalSupplies += ci.GetPayCost(CostCategoryManager.GetCostCategoryIndex("Supplies"));
							mTotalSubcontract += ci.GetPayCost(CostCategoryManager.GetCostCategoryIndex("Subcontract"));
						}
					}
				}

				// Source totals are formed first without markup, which stays in its own
				// accumulators.
				mTotalMarkupAllLabor = mTotalDirectLabor + mTotalIndirectLabor;
				mDetailTotalCost = mDetailDirectCost + mDetailIndirectCost;
				mPlugTotalCost = mPlugDirectCost + mPlugIndirectCost;
				mQuoteTotalCost = mQuoteDirectCost + mQuoteIndirectCost;

				if (exclusions.Count > 0)
				{
					// We need to allocate the exclusions to the different cost sources.
					var totalTotalDetail = mDetailTotalCost + mDetailMarkup;
					var totalTotalQuote = mQuoteTotalCost + mQuoteMarkup;
					var totalTotalPlug = mPlugTotalCost + mPlugMarkup;
					var totals = totalTotalDetail + totalTotalQuote + totalTotalPlug;

					// When every source total is zero, exclusions add nothing to any bucket.
					if (totals != 0)
					{
						// Example: detail 60,000, quote 30,000 and plug 10,000 give portions 0.6,
						// 0.3 and 0.1. A direct exclusion with a PayCost of 5,000 then adds 3,000,
						// 1,500 and 500.
						var detailPortion = totalTotalDetail / totals;
						var quotePortion = totalTotalQuote / totals;
						var plugPortion = totalTotalPlug / totals;

						foreach (CostItem ci in exclusions)
						{
							// A direct exclusion goes to the direct totals. An indirect one goes
							// to the indirect totals when it is job overhead or when business
							// overhead is not treated as markup. Any other exclusion adds nothing
							// here.
							if (ci.CostSegment.IsDirectCost)
							{
								mDetailDirectCost += ci.PayCost * detailPortion;
								mQuoteDirectCost += ci.PayCost * quotePortion;
								mPlugDirectCost += ci.PayCost * plugPortion;
							}
							else if (ci.CostSegment.IsJobOverhead || !job.IsBusinessOverheadMarkup)
							{
								// If it's business overhead, it's a markup
								mDetailIndirectCost += ci.PayCost * detailPortion;
								mQuoteIndirectCost += ci.PayCost * quotePortion;
								mPlugIndirectCost += ci.PayCost * plugPortion;
							}
						}

						// Sums are rebuilt because their direct and indirect parts changed.
						mDetailTotalCost = mDetailDirectCost + mDetailIndirectCost;
						mPlugTotalCost = mPlugDirectCost + mPlugIndirectCost;
						mQuoteTotalCost = mQuoteDirectCost + mQuoteIndirectCost;
					}
				}

				// Lastly, handle the lowly resources.
				var resFac = (BusinessObjectFactory)ResourceFactory.GetFactory();
				foreach (Resource r in resFac.GetBusinessObjects(job))
				{
					// Only resources that are quoteable and have an award count, and only they
					// feed the vendor records.
					if (r.IsQuoteable && r.IsAwarded)
					{
						// Example: a QuotedTotal of 500 with a UtilizationCount of 3 adds 1,500.
						var cost = r.QuotedTotal * r.UtilizationCount;

						mVendorTangibleTotalCost += cost;
						// Resource bonds go into the same bond total as subcontract bonds.
						mQuoteBondCost += r.QuotedBond * r.UtilizationCount;

						// Collect vendor level statistics if a quote has been awarded on the resource.
						var companyName = r.QuotedCompanyName ?? string.Empty;

						// Keyed the same way as subcontractors, with a null name becoming the
						// empty key.
						if (!mVendorsByCompanyName.ContainsKey(companyName))
						{
							mVendorsByCompanyName[companyName] = CreateVendorInfo(job, r, quoteFactory);
						}

						mVendorsByCompanyName[companyName].Amount += cost;
					}
				}

				// Calculate minority aggregates.
				mMBEtotal = CostItemFactory.GetFactory().GetDBETotalCost(job, MinorityTypes.MBE, false);
				mWBEtotal = CostItemFactory.GetFactory().GetDBETotalCost(job, MinorityTypes.WBE, false);
				mDBEtotal = CostItemFactory.GetFactory().GetDBETotalCost(job, MinorityTypes.DBE, false);
				mOBE1total = CostItemFactory.GetFactory().GetDBETotalCost(job, MinorityTypes.OBE1, false);
				mOBE2total = CostItemFactory.GetFactory().GetDBETotalCost(job, MinorityTypes.OBE2, false);
				mOBE3total = CostItemFactory.GetFactory().GetDBETotalCost(job, MinorityTypes.OBE3, false);
				mOBE4total = CostItemFactory.GetFactory().GetDBETotalCost(job, MinorityTypes.OBE4, false);
				mOBE5total = CostItemFactory.GetFactory().GetDBETotalCost(job, MinorityTypes.OBE5, false);
				mOBE6total = CostItemFactory.GetFactory().GetDBETotalCost(job, MinorityTypes.OBE6, false);
				mOBE7total = CostItemFactory.GetFactory().GetDBETotalCost(job, MinorityTypes.OBE7, false);

				// The span is set only when at least one item had both dates and the latest finish
				// falls after the earliest start. Otherwise the one-tick default remains.
				if (minStart != DateTime.MaxValue && maxEnd != DateTime.MinValue && minStart < maxEnd)
				{
					mTotalDays = maxEnd.Subtract(minStart);
				}
			}
		}

		/// <summary>
		/// Builds a record from the quoteable's own quote fields. It then adds currencies from the
		/// awarded quote and address and certification data from the seller contact. Any lookup
		/// that fails leaves its fields null.
		/// </summary>
		private VendorInfo CreateVendorInfo(Job job, IQuoteable quoteable, BusinessObjectFactory quoteFactory)
		{
			var vi = new VendorInfo();

			vi.CompanyName = quoteable.QuotedCompanyName;
			vi.Phone = quoteable.QuotedBusinessPhoneNumber;
			vi.Contact = quoteable.QuotedContactName;

			// An empty AwardeeUID skips the quote lookup, leaving both currencies null for
			// ProcessVendors to handle.
			if (quoteable.AwardeeUID != Guid.Empty)
			{
				var bo = quoteFactory.GetBusinessObject(job, quoteable.AwardeeUID);
				if (bo != null)
				{
					vi.AsEnteredCurrency = bo.Currency;
					vi.DisplayCurrency = bo.DisplayedCurrency;
				}
			}

			var contact = GetSeller(job, quoteable);
			if (contact != null)
			{
				vi.StreetAddress = contact.BusinessAddressStreet;
				vi.City = contact.BusinessAddressCity;
				vi.State = contact.BusinessAddressState;
				vi.Zip = contact.BusinessAddressPostalCode;
				vi.Country = contact.BusinessAddressCountry;
				vi.Licensor = contact.Licensor;
				vi.LicenseNumber = contact.LicenseID;
				vi.BondCompany = contact.BondCompany;
				vi.InsuranceCompany = contact.InsuranceCompany;
				vi.DBE = contact.DBENumber;
				vi.MBE = contact.MBENumber;
				vi.WBE = contact.WBENumber;
				vi.OBE1 = contact.OtherCertification1Number;
				vi.OBE2 = contact.OtherCertification2Number;
				vi.OBE3 = contact.OtherCertification3Number;
				vi.OBE4 = contact.OtherCertification4Number;
				vi.OBE5 = contact.OtherCertification5Number;
				vi.OBE6 = contact.OtherCertification6Number;
				vi.OBE7 = contact.OtherCertification7Number;
			}

			return vi;
		}

		/// <summary>
		/// This method allows us to peek behind the curtain for data that the IQuoteable interface doesn't allow us to get to.
		/// </summary>
		private Contact GetSeller(Job job, IQuoteable quoteable)
		{
			// Find the contact UID of the seller (it can't be reached via the IQuoteable interface).
			Contact contact = null;

			// Only an awarded quoteable can have a seller. Otherwise null is returned.
			if (quoteable.IsAwarded)
			{
				BusinessObject awardee = BusinessObjectManager.Instance.GetFactory("Quotes").GetBusinessObject(job, quoteable.AwardeeUID);

				if (awardee != null)
				{
					// Reads the raw ContactUID column of the awarded quote. An empty guid means no
					// contact is linked, and null is returned.
					Guid contactGuid = awardee.GetColumnGuid("ContactUID");
					Guid emptyGuid = Guid.Empty;

					if (!emptyGuid.Equals(contactGuid))
					{
						contact = ContactFactory.GetFactory().GetContact(job, contactGuid);
					}
				}
			}

			return contact;
		}

		/// <summary>
		/// Derives every public field from the private totals, the markup and target-price PBS
		/// items and the job's goals. Amounts go through the display currency, while percents are
		/// ratios of base amounts, so they do not depend on currency.
		/// </summary>
		private void CalcPublicMembers(Job job)
		{
			PBSItem markupPBSItem = PBSItemFactory.GetFactory().GetPBSItem(job, PBSItemFactory.PredefinedID.Markup);
			PBSItem targetPricePBSItem = PBSItemFactory.GetFactory().GetPBSItem(job, PBSItemFactory.PredefinedID.TargetPrice);
			double totalMarkup = markupPBSItem.TotalCost;
			double targetPrice = targetPricePBSItem.TotalCost;
			// headQuarters holds the job's current price from the pay item factory. Difference is
			// the target price minus this value.
			double headQuarters = PayItemFactory.GetFactory().GetCurrentPrice(job);

			// The base is the target price less markup. Example: markup 10,000 on a target of
			// 110,000 gives 100 × 10,000 / 100,000 = 10.
			MarkupAllCosts = SafeDiv(100 * totalMarkup, targetPrice - totalMarkup);
			MarkupAllLabor = SafeDiv(100 * totalMarkup, mTotalMarkupAllLabor);
			MarkupAllLaborDirect = SafeDiv(100 * totalMarkup, mTotalDirectLabor);
			MarkupAllLaborIndirect = SafeDiv(100 * totalMarkup, mTotalIndirectLabor);
			MarkupAllEquipment = SafeDiv(100 * totalMarkup, mTotalOwnedEquip + mTotalRentedEquip);
			MarkupAllEquipmentOperating = SafeDiv(100 * totalMarkup, mTotalOperation);
			MarkupAllEquipmentOwnership = SafeDiv(100 * totalMarkup, mTotalOwnership);
			MarkupAllMaterial = SafeDiv(100 * totalMarkup, mTotalMaterials);
			MarkupAllSupplies = SafeDiv(100 * totalMarkup, mTotalSupplies);
			MarkupAllSubcontract = SafeDiv(100 * totalMarkup, mTotalSubcontract);
			// Dividing happens before conversion, so the rate is converted as an amount.
			MarkupPerManHour = CurrencyValue.GetDisplayValue(SafeDiv(totalMarkup, mManHours), mDisplayCurrency);
			MarkupPerEquipmentHour = CurrencyValue.GetDisplayValue(SafeDiv(totalMarkup, mEquipHours), mDisplayCurrency);
			TargetPrice = CurrencyValue.GetDisplayValue(targetPrice, mDisplayCurrency);
			CurrentPrice = CurrencyValue.GetDisplayValue(headQuarters, mDisplayCurrency);
			Difference = CurrencyValue.GetDisplayValue(targetPrice - headQuarters, mDisplayCurrency);
			GoalDBEPercent = job.DBE;
			GoalWBEPercent = job.WBE;
			GoalMBEPercent = job.MBE;
			GoalOBE1Percent = job.OBE1;
			GoalOBE2Percent = job.OBE2;
			GoalOBE3Percent = job.OBE3;
			GoalOBE4Percent = job.OBE4;
			GoalOBE5Percent = job.OBE5;
			GoalOBE6Percent = job.OBE6;
			GoalOBE7Percent = job.OBE7;
			// Example: a DBE goal of 12 on a target price of 500,000 gives 60,000.
			GoalDBEAmount = CurrencyValue.GetDisplayValue(job.DBE * targetPrice / 100, mDisplayCurrency);
			GoalWBEAmount = CurrencyValue.GetDisplayValue(job.WBE * targetPrice / 100, mDisplayCurrency);
			GoalMBEAmount = CurrencyValue.GetDisplayValue(job.MBE * targetPrice / 100, mDisplayCurrency); ;
			GoalOBE1Amount = CurrencyValue.GetDisplayValue(job.OBE1 * targetPrice / 100, mDisplayCurrency);
			GoalOBE2Amount = CurrencyValue.GetDisplayValue(job.OBE2 * targetPrice / 100, mDisplayCurrency);
			GoalOBE3Amount = CurrencyValue.GetDisplayValue(job.OBE3 * targetPrice / 100, mDisplayCurrency);
			GoalOBE4Amount = CurrencyValue.GetDisplayValue(job.OBE4 * targetPrice / 100, mDisplayCurrency);
			GoalOBE5Amount = CurrencyValue.GetDisplayValue(job.OBE5 * targetPrice / 100, mDisplayCurrency);
			GoalOBE6Amount = CurrencyValue.GetDisplayValue(job.OBE6 * targetPrice / 100, mDisplayCurrency);
			GoalOBE7Amount = CurrencyValue.GetDisplayValue(job.OBE7 * targetPrice / 100, mDisplayCurrency);

			// Goal percents are added as plain numbers. The total amount is that sum applied to
			// the target price.
			var totalGoalPercent = (job.DBE + job.WBE + job.MBE + job.OBE1 + job.OBE2 + job.OBE3 + job.OBE4 + job.OBE5 + job.OBE6 + job.OBE7);
			var totalGoalAmount = (totalGoalPercent * targetPrice / 100);

			GoalTotalAmount = CurrencyValue.GetDisplayValue(totalGoalAmount, mDisplayCurrency);
			GoalTotalPercent = totalGoalPercent;

			// Each actual total over the target price. Every one is 0 when the target price is 0.
			CurrentDBEPercent = SafeDiv(100 * mDBEtotal, targetPrice);
			CurrentWBEPercent = SafeDiv(100 * mWBEtotal, targetPrice);
			CurrentMBEPercent = SafeDiv(100 * mMBEtotal, targetPrice);
			CurrentOBE1Percent = SafeDiv(100 * mOBE1total, targetPrice);
			CurrentOBE2Percent = SafeDiv(100 * mOBE2total, targetPrice);
			CurrentOBE3Percent = SafeDiv(100 * mOBE3total, targetPrice);
			CurrentOBE4Percent = SafeDiv(100 * mOBE4total, targetPrice);
			CurrentOBE5Percent = SafeDiv(100 * mOBE5total, targetPrice);
			CurrentOBE6Percent = SafeDiv(100 * mOBE6total, targetPrice);
			CurrentOBE7Percent = SafeDiv(100 * mOBE7total, targetPrice);
			CurrentDBEAmount = CurrencyValue.GetDisplayValue(mDBEtotal, mDisplayCurrency);
			CurrentWBEAmount = CurrencyValue.GetDisplayValue(mWBEtotal, mDisplayCurrency);
			CurrentMBEAmount = CurrencyValue.GetDisplayValue(mMBEtotal, mDisplayCurrency);
			CurrentOBE1Amount = CurrencyValue.GetDisplayValue(mOBE1total, mDisplayCurrency);
			CurrentOBE2Amount = CurrencyValue.GetDisplayValue(mOBE2total, mDisplayCurrency);
			CurrentOBE3Amount = CurrencyValue.GetDisplayValue(mOBE3total, mDisplayCurrency);
			CurrentOBE4Amount = CurrencyValue.GetDisplayValue(mOBE4total, mDisplayCurrency);
			CurrentOBE5Amount = CurrencyValue.GetDisplayValue(mOBE5total, mDisplayCurrency);
			CurrentOBE6Amount = CurrencyValue.GetDisplayValue(mOBE6total, mDisplayCurrency);
			CurrentOBE7Amount = CurrencyValue.GetDisplayValue(mOBE7total, mDisplayCurrency);

			// Calc the totals to be IAW with the reports.
			var totalCurrentMinorityParticipationAmount = (mDBEtotal +
				mWBEtotal +
				mMBEtotal +
				mOBE1total +
				mOBE2total +
				mOBE3total +
				mOBE4total +
				mOBE5total +
				mOBE6total +
				mOBE7total);
			// Same sum as the separate amounts, converted once.
			CurrentTotalAmount = CurrencyValue.GetDisplayValue(totalCurrentMinorityParticipationAmount, mDisplayCurrency);
			CurrentTotalPercent = SafeDiv(100 * totalCurrentMinorityParticipationAmount, targetPrice);

			// Example: target 1,000,000 with a DBE goal of 10 means a goal of 100,000. A DBE total
			// of 120,000 gives a variance of 20,000, which is 2 percent.
			double varD = mDBEtotal - (targetPrice * job.DBE / 100);
			double varW = mWBEtotal - (targetPrice * job.WBE / 100);
			double varM = mMBEtotal - (targetPrice * job.MBE / 100);
			double varO1 = mOBE1total - (targetPrice * job.OBE1 / 100);
			double varO2 = mOBE2total - (targetPrice * job.OBE2 / 100);
			double varO3 = mOBE3total - (targetPrice * job.OBE3 / 100);
			double varO4 = mOBE4total - (targetPrice * job.OBE4 / 100);
			double varO5 = mOBE5total - (targetPrice * job.OBE5 / 100);
			double varO6 = mOBE6total - (targetPrice * job.OBE6 / 100);
			double varO7 = mOBE7total - (targetPrice * job.OBE7 / 100);

			double varDP = SafeDiv(100 * varD, targetPrice);
			double varWP = SafeDiv(100 * varW, targetPrice);
			double varMP = SafeDiv(100 * varM, targetPrice);
			double varO1P = SafeDiv(100 * varO1, targetPrice);
			double varO2P = SafeDiv(100 * varO2, targetPrice);
			double varO3P = SafeDiv(100 * varO3, targetPrice);
			double varO4P = SafeDiv(100 * varO4, targetPrice);
			double varO5P = SafeDiv(100 * varO5, targetPrice);
			double varO6P = SafeDiv(100 * varO6, targetPrice);
			double varO7P = SafeDiv(100 * varO7, targetPrice);

			VarianceDBEAmount = CurrencyValue.GetDisplayValue(varD, mDisplayCurrency);
			VarianceWBEAmount = CurrencyValue.GetDisplayValue(varW, mDisplayCurrency);
			VarianceMBEAmount = CurrencyValue.GetDisplayValue(varM, mDisplayCurrency);
			VarianceOBE1Amount = CurrencyValue.GetDisplayValue(varO1, mDisplayCurrency);
			VarianceOBE2Amount = CurrencyValue.GetDisplayValue(varO2, mDisplayCurrency);
			VarianceOBE3Amount = CurrencyValue.GetDisplayValue(varO3, mDisplayCurrency);
			VarianceOBE4Amount = CurrencyValue.GetDisplayValue(varO4, mDisplayCurrency);
			VarianceOBE5Amount = CurrencyValue.GetDisplayValue(varO5, mDisplayCurrency);
			VarianceOBE6Amount = CurrencyValue.GetDisplayValue(varO6, mDisplayCurrency);
			VarianceOBE7Amount = CurrencyValue.GetDisplayValue(varO7, mDisplayCurrency);
			VarianceDBEPercent = varDP;
			VarianceWBEPercent = varWP;
			VarianceMBEPercent = varMP;
			VarianceOBE1Percent = varO1P;
			VarianceOBE2Percent = varO2P;
			VarianceOBE3Percent = varO3P;
			VarianceOBE4Percent = varO4P;
			VarianceOBE5Percent = varO5P;
			VarianceOBE6Percent = varO6P;
			VarianceOBE7Percent = varO7P;
			VarianceTotalAmount = CurrencyValue.GetDisplayValue(totalCurrentMinorityParticipationAmount - totalGoalAmount, mDisplayCurrency);
			VarianceTotalPercent = SafeDiv(100 * (totalCurrentMinorityParticipationAmount - totalGoalAmount), targetPrice);

			// These sums exclude markup but include the spread exclusions.
			var totalTotalAmount = mDetailTotalCost + mPlugTotalCost + mQuoteTotalCost;
			var totalTotalDirectCostAmount = mDetailDirectCost + mPlugDirectCost + mQuoteDirectCost;
			var totalTotalIndirectCostAmount = mDetailIndirectCost + mPlugIndirectCost + mQuoteIndirectCost;

			TotalTotalAmount = CurrencyValue.GetDisplayValue(totalTotalAmount, mDisplayCurrency);
			TotalTotalDirectCostAmount = CurrencyValue.GetDisplayValue(totalTotalDirectCostAmount, mDisplayCurrency); ;
			TotalTotalIndirectCostAmount = CurrencyValue.GetDisplayValue(totalTotalIndirectCostAmount, mDisplayCurrency); ;

			DetailTotalAmount = CurrencyValue.GetDisplayValue(mDetailTotalCost, mDisplayCurrency);
			DetailTotalDirectCostAmount = CurrencyValue.GetDisplayValue(mDetailDirectCost, mDisplayCurrency); ;
			DetailTotalIndirectCostAmount = CurrencyValue.GetDisplayValue(mDetailIndirectCost, mDisplayCurrency); ;
			// The percent of total costs uses target price less markup as its base. The three
			// source percents therefore add to 100 only when that base equals the summed source
			// totals.
			DetailPercentOfTotalCosts = SafeDiv(100 * mDetailTotalCost, targetPrice - totalMarkup);
			// Direct and indirect percents use the summed source totals as base, so each trio adds
			// to 100 unless its base is 0.
			DetailPercentOfDirectCosts = SafeDiv(100 * mDetailDirectCost, totalTotalDirectCostAmount);
			DetailPercentOfIndirectCosts = SafeDiv(100 * mDetailIndirectCost, totalTotalIndirectCostAmount);

			PlugTotalAmount = CurrencyValue.GetDisplayValue(mPlugTotalCost, mDisplayCurrency);
			PlugTotalDirectCostAmount = CurrencyValue.GetDisplayValue(mPlugDirectCost, mDisplayCurrency); ;
			PlugTotalIndirectCostAmount = CurrencyValue.GetDisplayValue(mPlugIndirectCost, mDisplayCurrency); ;
			PlugPercentOfTotalCosts = SafeDiv(100 * mPlugTotalCost, targetPrice - totalMarkup);
			PlugPercentOfDirectCosts = SafeDiv(100 * mPlugDirectCost, totalTotalDirectCostAmount);
			PlugPercentOfIndirectCosts = SafeDiv(100 * mPlugIndirectCost, totalTotalIndirectCostAmount);

			QuoteTotalAmount = CurrencyValue.GetDisplayValue(mQuoteTotalCost, mDisplayCurrency);
			QuoteTotalDirectCostAmount = CurrencyValue.GetDisplayValue(mQuoteDirectCost, mDisplayCurrency); ;
			QuoteTotalIndirectCostAmount = CurrencyValue.GetDisplayValue(mQuoteIndirectCost, mDisplayCurrency); ;
			QuotePercentOfTotalCosts = SafeDiv(100 * mQuoteTotalCost, targetPrice - totalMarkup);
			QuotePercentOfDirectCosts = SafeDiv(100 * mQuoteDirectCost, totalTotalDirectCostAmount);
			QuotePercentOfIndirectCosts = SafeDiv(100 * mQuoteIndirectCost, totalTotalIndirectCostAmount);

			// TotalShiftHours takes the summed HoursSummary. TotalDays is the summed DaysSummary,
			// not the schedule span.
			TotalDays = mDays;
			TotalEquipmentHours = mEquipHours;
			TotalManHours = mManHours;
			TotalShiftHours = mHours;
			// Days drops the fractional part of the span. With the one-tick default it is 0.
			TotalScheduleDays = mTotalDays.Days;

			// Clean up subs.
			SubcontractorCurrency = ProcessVendors(mSubsByCompanyName.Values, targetPrice, mDisplayCurrency);
			// The percent uses the base total before conversion, while the amount and the bond are
			// converted with whichever currency ProcessVendors chose.
			SubcontractorPercent = SafeDiv(100 * mQuoteTangibleTotalCost, targetPrice);
			SubcontractorTotalAmount = CurrencyValue.GetDisplayValue(mQuoteTangibleTotalCost, SubcontractorCurrency);
			SubcontractorBond = CurrencyValue.GetDisplayValue(mQuoteBondCost, SubcontractorCurrency);

			// Clean up vendors.
			VendorCurrency = ProcessVendors(mVendorsByCompanyName.Values, targetPrice, mDisplayCurrency);
			// Vendor amounts convert with VendorCurrency, which can differ from
			// SubcontractorCurrency.
			VendorTotalAmount = CurrencyValue.GetDisplayValue(mVendorTangibleTotalCost, VendorCurrency);
			VendorPercent = SafeDiv(100 * mVendorTangibleTotalCost, targetPrice);
		}

		/// <summary>
		/// Finishes each record in place and picks the currency for the group's totals. That is the
		/// one display currency shared by every record, or the job display currency when the
		/// records differ, when the collection is empty or when none has a currency.
		/// </summary>
		private ICurrency ProcessVendors(ICollection<VendorInfo> vendors, double targetPrice, ICurrency jobDisplayCurrency)
		{
			ICurrency singleCurrency = null;
			var isSingleCurrency = true;

			foreach (VendorInfo vi in vendors)
			{
				// The percent is taken before Amount is converted, so both sides of the division
				// are base amounts.
				vi.Percent = SafeDiv(100 * vi.Amount, targetPrice);

				// With no job display currency, records keep their base amounts and their null
				// currencies, and the method returns null.
				if (jobDisplayCurrency != null)
				{
					if (vi.DisplayCurrency == null)
					{
						vi.DisplayCurrency = jobDisplayCurrency;
					}

					// The first record's currency is the reference, and any later one that differs
					// marks the group as mixed.
					if (singleCurrency == null)
					{
						singleCurrency = vi.DisplayCurrency;
					}
					else if (isSingleCurrency && vi.DisplayCurrency != singleCurrency)
					{
						isSingleCurrency = false;
					}

					// Amount is overwritten with its converted value, so this method must run only
					// once per record.
					vi.Amount = CurrencyValue.GetDisplayValue(vi.Amount, vi.DisplayCurrency);
				}
			}

			// If there are different currencies, use the job display currency otherwise use the single currency.
			if (singleCurrency == null || (!isSingleCurrency))
			{
				singleCurrency = jobDisplayCurrency;
			}

			return singleCurrency;
		}

		/// <summary>
		/// Returns 0 instead of dividing by zero, so every ratio here reads 0 when its base is 0.
		/// For example, SafeDiv(50, 0) is 0 and SafeDiv(50, 200) is 0.25.
		/// </summary>
		internal double SafeDiv(double top, double bottom)
		{
			return bottom != 0 ? top / bottom : 0;
		}
	}
}
