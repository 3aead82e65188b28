/*
 * Supports cost item work from several angles: event data for DBE cost changes, column caption,
 * enumeration and choice lookups, cached column-name sets, and a batch rebuild of assembly
 * employments. UpdateAssemblyEmployments is the main path. It groups the employments it is given
 * by assembly and then by cost item, checks each pair with VerifyEmployability, and rebuilds the
 * employable ones. Afterwards it re-adds input controls to the new resource employments and
 * reports circular utilization-dependent pairs. Factory flags such as
 * mAdjustAssemblyMemberQuantities and mIgnoreUpdateDefaultSetup are switched for the duration of
 * the work and restored in finally blocks. The remaining nested types are small carriers and
 * comparers used by the factory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
	public partial class CostItemFactory : BusinessObjectFactory, IBareBonesFactory, IDirtyManager, IQuoteableFactory
	{
		#region DBE Events

		/// <summary>
		/// Event data listing, per DBE type, the new cost for one job; a handler reads the combined
		/// flags first, then the cost for each type.
		/// </summary>
		public class DBETotalCostChangedEventArgs : EventArgs
		{
			private Job mJob;
			/// <summary>
			/// Keyed by the exact MinorityTypes value passed to AddCost, so a combined flag value
			/// is a separate key from its single flags.
			/// </summary>
			private Dictionary<MinorityTypes, double> mChangedCosts = new Dictionary<MinorityTypes, double>();

			public DBETotalCostChangedEventArgs(Job job)
			{
				mJob = job;
			}

			public Job Job
			{
				get { return mJob; }
			}

			public void AddCost(MinorityTypes dbeType, double cost)
			{
				// Overwrites any earlier cost for the same type, so the last AddCost call for a
				// type wins.
				mChangedCosts[dbeType] = cost;
			}

			public MinorityTypes ChangedMinorityTypes
			{
				get
				{
					// Starts from no flags so that an event with no costs added reports 0; adding
					// costs for types A and B yields A | B.
					MinorityTypes minorityTypes = 0;
					foreach (MinorityTypes minorityType in mChangedCosts.Keys)
					{
						minorityTypes |= minorityType;
					}
					return minorityTypes;
				}
			}

			public double GetChangedCost(MinorityTypes minorityType)
			{
				// A type never added gives 0.0 rather than throwing; lookup is by exact key, so
				// asking for A | B returns 0.0 unless that combined value itself was added.
				if (!mChangedCosts.ContainsKey(minorityType))
				{
					return 0.0;
				}
				return mChangedCosts[minorityType];
			}
		}

		#endregion

		#region Overrides

		public override string GetCaption(Job job, string baseColumnName, int index)
		{
			// The category columns only get custom captions when the job has cost categories;
			// otherwise, and for any other column name, the base caption applies.
			if (CostCategoryManager.NumberOfCostCategories > 0)
			{
				switch (baseColumnName)
				{
				case "TopLevelCategoryUnitCost":
					// The index selects which top-level category's caption is inserted into the
					// format string, so each indexed column copy shows its own category name.
					return string.Format(UIContent.CostItemColumnCaptionCostCategoryUnitCost, GetTopLevelCostCategoryCaption(index));
				case "TopLevelCategoryTotalCost":
					return string.Format(UIContent.CostItemColumnCaptionCostCategoryTotalCost, GetTopLevelCostCategoryCaption(index));
				case "TopLevelCategoryUnitCostBilling":
					return string.Format(UIContent.CostItemColumnCaptionCostCategoryUnitRevenue, GetTopLevelCostCategoryCaption(index));
				case "TopLevelCategoryTotalCostBilling":
					return string.Format(UIContent.CostItemColumnCaptionCostCategoryTotalRevenue, GetTopLevelCostCategoryCaption(index));
				case "TopLevelCategoryAdjustmentAmount":
					return string.Format(UIContent.CostItemColumnCaptionCostCategoryAdjustmentAmount, GetTopLevelCostCategoryCaption(index));
				case "TopLevelCategoryAdjustmentPercent":
					return string.Format(UIContent.CostItemColumnCaptionCostCategoryAdjustmentPercent, GetTopLevelCostCategoryCaption(index));
				case "TopLevelCategoryAdjustmentAmountBilling":
					return string.Format(UIContent.CostItemColumnCaptionCostCategoryAdjustmentAmountBilling, GetTopLevelCostCategoryCaption(index));
				case "TopLevelCategoryAdjustmentPercentBilling":
					return string.Format(UIContent.CostItemColumnCaptionCostCategoryAdjustmentPercentBilling, GetTopLevelCostCategoryCaption(index));
				}
			}
			return base.GetCaption(job, baseColumnName, index);
		}

		public override Type GetEnumeration(string columnName)
		{
			// Maps the columns that store enum values to the enum type used to show and parse
			// them; unmatched names fall through to the base factory.
			if (columnName == "AwardeeDBEType")
			{
				return typeof(MinorityTypes);
			}
			if (columnName == "PredefinedID")
			{
				return typeof(CostItem.PredefinedItemIds);
			}
			if (columnName == "CostItemType")
			{
				return typeof(CostItem.CostItemTypes);
			}
			if (columnName == "ProductionDriver")
			{
				return typeof(CostItem.ProductionDrivers);
			}
			if (columnName == "AllowAsBuiltChoiceId")
			{
				return typeof(CostItem.AllowAsBuiltChoices);
			}
			if (columnName == "SubjectCostTypeId")
			{
				return typeof(CostItem.SubjectCostTypes);
			}
			return base.GetEnumeration(columnName);
		}

		protected override object[] GetPredefinedValuesInternal(string columnName)
		{
			// The benchmark axis choices come from BenchmarkSettingsHelper, while the other three
			// lists come from properties of this factory.
			if (columnName == "BenchmarkXAxisField")
			{
				return BenchmarkSettingsHelper.GetXAxisFields();
			}
			if (columnName == "BenchmarkYAxisField")
			{
				return BenchmarkSettingsHelper.GetYAxisFields();
			}
			if (columnName == "AllowAsBuiltChoice")
			{
				return PredefinedAllowAsBuiltChoices;
			}
			if (columnName == "AllocationProportionField")
			{
				return PredefinedAllocationProportionFields;
			}
			if (columnName == "SubjectCostType")
			{
				return SubjectCostTypeChoices;
			}
			return base.GetPredefinedValuesInternal(columnName);
		}

		#endregion

		#region Properties

		private string[] PredefinedAllocationProportionFields
		{
			get
			{
				if (mPredefinedAllocationProportionFields == null)
				{
					// Built once and cached: float columns that have a summary format, without the
					// original and current budget columns, sorted by cleaned caption and returned
					// by column name. A later change to ColumnInfos is not reflected.
					mPredefinedAllocationProportionFields = (mInstance.ColumnInfos.Where(x => x.Type == SqlDbType.Float && !string.IsNullOrEmpty(x.SummaryFormat) && !IsOriginalBudgetColumn(x.mColumnName) && !IsCurrentBudgetColumn(x.mColumnName)).OrderBy(x => x.CleanCaption).Select(x => x.mColumnName).ToArray());
				}
				return mPredefinedAllocationProportionFields;
			}
		}

		/// <summary>
		/// Only the four count and quantity fields listed here are reported as not rolled up; any
		/// other name, including an unknown one, returns true.
		/// </summary>
		internal bool IsAllocationProportionFieldRolledUp(string allocationProportionField)
		{
			if (mNonRollupAllocationProportionFields == null)
			{
				// The set is built lazily on first call and then reused.
				mNonRollupAllocationProportionFields = new HashSet<string>(new[] { "ManCount", "EquipCount", "SecondaryQuantity", "TakeOffQuantity" });
			}
			return !mNonRollupAllocationProportionFields.Contains(allocationProportionField);
		}

		#endregion

		#region Update Assemblies Employments

		/// <summary>
		/// Rebuilds each given employment within one batch on the employment, input control and
		/// assembly factories, and switches the member-quantity flag for the whole run. Pairs that
		/// fail the employability check are only marked as deltas, and circular
		/// utilization-dependent ones are reported to the user at the end.
		/// </summary>
		public void UpdateAssemblyEmployments(Job job, ArrayList employmentsToChange, bool adjustMemberQuantities)
		{
			#region Setup

			// The progress range is the job's total assembly count, while Step is called once per
			// distinct assembly in the input, so the bar may not reach its end before
			// WorkCompleted.
			int numRecords = ResourceAssemblyFactory.GetFactory().GetBusinessObjectsCount(job);
			ProgressBarDialog.Instance.Init(numRecords, UIContent.CostItemFactoryProgressTitleUpdatingAssemblies);

			EmploymentFactory factory = EmploymentFactory.GetFactory();
			InputControlFactory icFactory = InputControlFactory.GetFactory();

			// Saved so the finally block can restore the factory-wide flag even if an update
			// throws.
			bool originalAdjustAssemblyMemberQuantities = factory.mAdjustAssemblyMemberQuantities;
			Dictionary<CostItem, List<ResourceAssembly>> circularCiRaList = new Dictionary<CostItem, List<ResourceAssembly>>();
			// The BatchHelper is disposed only after the try/finally and the circular report, so
			// all updates and input control creation fall inside the batch.
			using (new BatchHelper(job, new BusinessObjectFactory[] { icFactory, factory, ResourceAssemblyFactory.GetFactory() }))
			{
				// Employment updates further down read this flag, which is why it is set before
				// any Update call.
				factory.mAdjustAssemblyMemberQuantities = adjustMemberQuantities;

				try
				{
					#region Grouping employmentsToChange

					// NOTE: The following code is needed because Assemblies get refreshed when CostItem.Update happens...
					//       When this happens the employment being modified here will be one that will be refreshed with get

					SortedDictionary<ResourceAssembly, SortedDictionary<CostItem, List<AssemblyEmployment>>> raciUpdates =
						new SortedDictionary<ResourceAssembly, SortedDictionary<CostItem, List<AssemblyEmployment>>>();

					// Each employment goes under its assembly and then its cost item. Both
					// dictionaries are sorted, so assemblies and cost items are processed in their
					// compare order rather than input order.
					foreach (AssemblyEmployment emp in employmentsToChange)
					{
						ResourceAssembly ra = emp.ResourceAssembly;
						CostItem ci = emp.CostItem;
						SortedDictionary<CostItem, List<AssemblyEmployment>> dict;
						if (!raciUpdates.TryGetValue(ra, out dict) || dict == null)
						{
							dict = new SortedDictionary<CostItem, List<AssemblyEmployment>>();
							raciUpdates[ra] = dict;
						}
						List<AssemblyEmployment> ciEmps;
						if (!dict.TryGetValue(ci, out ciEmps) || ciEmps == null)
						{
							ciEmps = new List<AssemblyEmployment>();
							dict[ci] = ciEmps;
						}
						// BinarySearch keeps each list sorted. An employment that compares equal
						// to one already listed gives a non-negative index and is skipped, so
						// duplicates in the input are updated once.
						int index = ciEmps.BinarySearch(emp);
						if (index < 0)
						{
							ciEmps.Insert(~index, emp);
						}
					}

					//NOTE: The code above will insert emps into sorted order

					#endregion

					var resURIDs = new List<Dictionary<Guid, List<string>>>();

					List<double> assemblyCounts = new List<double>();
					List<CostItem> changedCostItems = new List<CostItem>();

					// Avoid counting it every time below
					bool anyInputControls = icFactory.GetBusinessObjectsCount(job) > 0;

					// One progress step per assembly; every cost item grouped under it is handled
					// before the assembly's NeedsRefresh flag is cleared.
					foreach (var raEntry in raciUpdates)
					{
						ResourceAssembly ra = raEntry.Key;
						ProgressBarDialog.Instance.Step(string.Format(UIContent.CostItemFactoryProgressStepUpdatingAssemblies, ra.Code));

						var costItemEntries = raEntry.Value;
						foreach (KeyValuePair<CostItem, List<AssemblyEmployment>> costItemEntry in costItemEntries)
						{
							CostItem ci = costItemEntry.Key;
							// A copy is taken so the loops below work on a snapshot of the grouped
							// list.
							var empsToChange = costItemEntry.Value.ToList();

							if (empsToChange.Count > 0)
							{
								// changedCostItems stays sorted and holds each cost item once,
								// even if it appears under several assemblies, so its flag is set
								// once and its man count handled once at the end.
								int index = changedCostItems.BinarySearch(ci);
								if (index < 0)
								{
									changedCostItems.Insert(~index, ci);
									// Suppresses man and equipment count change handling while its
									// employments are rebuilt; the loop after all assemblies
									// clears it and runs HandleManCountChanged once.
									ci.IgnoreManEquipCountChanged = true;
								}

								// resURIDs is rebuilt per cost item so that entry i lines up with
								// empsToChange[i], and later with empsListToUpdate[i].
								resURIDs.Clear();
								assemblyCounts.Clear();
								foreach (AssemblyEmployment raEmp in empsToChange)
								{
									Dictionary<Guid, List<string>> resURIDsInfo = null;

									// When the job has input controls, each resource employment
									// under this assembly employment is looked up. The input
									// control column names found on it are recorded by resource
									// UID so they can be recreated after the rebuild.
									if (anyInputControls)
									{
										// Make a list of resource uids to look for in the local record and list of columns for input controls
										foreach (ResourceEmployment resEmp in factory.GetBusinessObjects(job, "ParentUID", raEmp.UID).OfType<ResourceEmployment>())
										{
											// The dictionary is created only when at least one
											// resource employment exists, so a null entry means
											// there is nothing to copy for that employment.
											if (resURIDsInfo == null)
											{
												resURIDsInfo = new Dictionary<Guid, List<string>>();
											}

											foreach (InputControl ic in icFactory.GetBusinessObjects(job, "BusinessObjectUID", resEmp.UID).OfType<InputControl>())
											{
												List<string> resColumnNames;
												if (!resURIDsInfo.TryGetValue(resEmp.ResourceUID, out resColumnNames) || resColumnNames == null)
												{
													resColumnNames = new List<string>();
													resURIDsInfo.Add(resEmp.ResourceUID, resColumnNames);
												}
												// Column names are kept sorted and unique, so two
												// controls on the same column for the same resource
												// give one recreated control.
												int index2 = resColumnNames.BinarySearch(ic.ColumnName);
												if (index2 < 0)
												{
													resColumnNames.Insert(~index2, ic.ColumnName);
												}
											}
										}
									}

									// Added for every employment, null or not, so the list index
									// stays aligned with empsToChange.
									resURIDs.Add(resURIDsInfo);
									assemblyCounts.Add(raEmp.Quantity.Value);
								}

								// The check covers the cost item and assembly pair as a whole, so
								// either every employment in the group is rebuilt or none is.
								bool areEmploymentsEmployable = ci.VerifyEmployability(true, ra);
								if (!areEmploymentsEmployable)
								{
									// Unemployable employments are not rebuilt; they are only
									// flagged as deltas.
									foreach (AssemblyEmployment raEmp in empsToChange)
									{
										// Only changing a flag -- don't need to use SetColumnValue
										raEmp.SetColumnValueDirect("IsDelta", true);
									}

									// Only utilization-dependent cost items are collected for the
									// circular relationship report; other failing items are just
									// flagged.
									if (ci is UtilizationDependentCostItemBase)
									{
										List<ResourceAssembly> errorRas;
										if (!circularCiRaList.TryGetValue(ci, out errorRas) || errorRas == null)
										{
											errorRas = new List<ResourceAssembly>();
											circularCiRaList[ci] = errorRas;
										}
										errorRas.Add(ra);
									}
								}
								else
								{
									// A typed array indexed by i, so resURIDs[i] can be read for
									// the same employment.
									Employment[] empsListToUpdate = empsToChange.ToList().ToArray();
									for (int i = 0; i < empsListToUpdate.Length; i++)
									{
										AssemblyEmployment raEmp = (AssemblyEmployment)empsListToUpdate[i];

										// Maintenance labor assembly employments are skipped and
										// left unchanged.
										if (areEmploymentsEmployable && !(raEmp is MaintenanceLaborAssemblyEmployment))
										{
											ArrayList createdEmployments = null;

											// Saved and restored around each Update so an
											// exception cannot leave default setup suppressed on
											// the shared factory.
											bool originalIgnoreUpdateDefaultSetup = factory.mIgnoreUpdateDefaultSetup;

											try
											{
												// Default setup is skipped during the rebuild,
												// presumably so the input control columns recreated
												// below are not replaced by defaults.
												factory.mIgnoreUpdateDefaultSetup = true;
												raEmp.Update(adjustMemberQuantities);

												// Call UpdateIsDelta on the newly created employments
												createdEmployments = new ArrayList();
												// The rebuilt employment and its member employments
												// are gathered so their delta and security fields
												// can be refreshed together.
												createdEmployments.Add(raEmp);
												createdEmployments.AddRange(raEmp.MemberEmployments);

											}
											finally
											{
												// If Update throws, createdEmployments is still
												// null, so the refresh loop below is skipped and the
												// exception propagates after the flag is restored.
												factory.mIgnoreUpdateDefaultSetup = originalIgnoreUpdateDefaultSetup;

												if (createdEmployments != null)
												{
													foreach (Employment emp in createdEmployments)
													{
														emp.UpdateIsDelta();
														emp.UpdateSecurityFields();
													}
												}
											}

											// NOTE: Newly created resource employments - Check to copy input controls
											if (createdEmployments != null & anyInputControls)
											{
												// A null entry means the old employment had no
												// resource employments with input controls, so
												// nothing is recreated.
												var dict = resURIDs[i];
												// If no resources, or no input controls (ie, null dict), don't update the new employment
												if (dict != null)
												{
													// Only rebuilt resource employments whose resource
													// UID was recorded before the rebuild receive
													// controls, one for each recorded column name.
													foreach (ResourceEmployment resEmp in createdEmployments.OfType<ResourceEmployment>())
													{
														// If only want to update specific employments, check that it is in the set
														if (dict.ContainsKey(resEmp.ResourceUID))
														{
															List<string> columnNames = dict[resEmp.ResourceUID];
															if (columnNames != null)
															{
																foreach (string columnName in columnNames)
																{
																	icFactory.CreateInputControl(job, resEmp, columnName);
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
						// Cleared after all of the assembly's cost items are handled; assemblies
						// whose cost items all failed the check are cleared too.
						ra.NeedsRefresh = false;
					}

					// Must be done afterward (to be completely sure that we caught all changes pertaining to mIgnoreManEquipCountChanged set to true);
					foreach (CostItem ci in changedCostItems)
					{
						// The flag is cleared before HandleManCountChanged so the count change is
						// processed this time, once per cost item.
						ci.IgnoreManEquipCountChanged = false;
						ci.HandleManCountChanged(false);
					}

					#endregion
				}
				finally
				{
					// Restored even when an update throws; WorkCompleted also closes the progress
					// dialog on failure.
					factory.mAdjustAssemblyMemberQuantities = originalAdjustAssemblyMemberQuantities;
					ProgressBarDialog.Instance.WorkCompleted();
				}
				#region Provide feedback of circular cost items

				// Report circular errors
				if (UIHelper.IsUserInteractionAllowed && circularCiRaList.Any())
				{
					// Builds one block per cost item: its text, then its assemblies' texts sorted
					// and indented four spaces. For example, an item with assemblies B and A gives
					// "item:\n    A\n    B". Blocks are separated by blank lines.
					string msg = string.Join("\n\n", circularCiRaList.Select(e => string.Format("{0}:\n{1}", e.Key.ToString(), string.Join("\n", e.Value.Select(a => a.ToString()).OrderBy(code => code).Select(code => string.Format("    {0}", code))))).ToArray());
					if (!string.IsNullOrEmpty(msg))
					{
						ErrorHandler.Instance.ShowError(UIContent.AssemblyUpdateDialogMessageCircularRelationships, msg);
					}
				}

				#endregion
			}
		}

		/// <summary>
		/// Fills the event's two flags from every assembly employment of the assembly in its job;
		/// with no employments both stay false.
		/// </summary>
		private void HandleIsEmployed(object sender, IsEmployedEventArgs e)
		{
			// Materialized once so both Any checks run over the same snapshot.
			AssemblyEmployment[] employments = EmploymentFactory.GetFactory().GetBusinessObjects(e.ResourceAssembly.JobAttachedTo, "ResourceAssemblyUID", e.ResourceAssembly.UID).OfType<AssemblyEmployment>().ToArray();
			e.HasMaintenanceEmployments = employments.Any(emp => emp is MaintenanceLaborAssemblyEmployment);
			e.HasNonMaintenanceEmployments = employments.Any(emp => !(emp is MaintenanceLaborAssemblyEmployment));
		}

		#endregion

		#region Helper Functions and Properties

		// Note: returns true if an existing CI needs to be used to base the copy on instead of the superior
		public bool GetBranchDecision(ArrayList costItems, bool onlyIfNotCloned)
		{
			// A null or empty list returns false without asking the user.
			if (costItems == null || costItems.Count == 0)
			{
				return false;
			}

			// A single item makes its own decision, which can differ from the list rule below.
			if (costItems.Count == 1)
			{
				return ((CostItem)costItems[0]).GetBranchDecision(onlyIfNotCloned);
			}

			// Stays true when every item is ready to branch or, with onlyIfNotCloned, already
			// cloned.
			bool useExistingBudgets = true;
			foreach (CostItem ci in costItems)
			{
				// The user is asked at most once, for the first item that is neither ready to
				// branch nor skipped as already cloned; that answer applies to the whole list.
				if (!ci.IsReadyToBranch && (!onlyIfNotCloned || !IsCostAlreadyCloned(ci)))
				{
					useExistingBudgets = BusinessObjectManager.Instance.GetConfirmationFromUser(CostItem.MakeBranchResponseCode, UIContent.ConfirmationGetBranchDecisionMultiple, ci, false, true);
					break;
				}
			}

			return useExistingBudgets;
		}

		// Note: changes made directly to the list passed in
		public bool HasBothParentAndChildCostItems(List<CostItem> costItems)
		{
			// The caller's list is sorted in place before scanning.
			if (costItems != null)
			{
				costItems.Sort();
			}

			bool hasParentAndChild = false;
			// Walks the sorted list, removing each item that FindInTree rejects and stepping x
			// back so the next item is checked at the same index. It stops at the first match, so
			// items after it are kept. For example, with [A, B, C] where only B matches, A is
			// removed and the list becomes [B, C].
			for (int x = 0; !hasParentAndChild && costItems != null && x < costItems.Count; x++)
			{
				if (costItems[x].FindInTree(costItems))
				{
					hasParentAndChild = true;
				}
				else
				{
					// Remove from the list, since it is only a single CI and not a tree of CIs
					costItems.RemoveAt(x--);
				}
			}
			return hasParentAndChild;
		}

		public string[] ScheduleDateColumnNames
		{
			get
			{
				// Returns a new array on each call, so callers can change it without touching the
				// cached set.
				return mScheduleDateColumns.ToArray();
			}
		}
		public bool IsScheduleDateColumn(string columnName)
		{
			return mScheduleDateColumns.Contains(columnName);
		}
		public string[] CurrentBudgetColumnNames
		{
			get
			{
				if (mCurrentBudgetColumns == null)
				{
					// Built lazily from the column names that start with the prefix; each getter
					// and Is method builds it if it is still null, whichever runs first.
					mCurrentBudgetColumns = new LinkedHashSet<string>(ColumnNames.Where(name => name.StartsWith("CurrentBudget")));
				}
				return mCurrentBudgetColumns.ToArray();
			}
		}
		/// <summary>
		/// PredefinedAllocationProportionFields uses this check, so it builds the set if needed.
		/// </summary>
		public bool IsCurrentBudgetColumn(string columnName)
		{
			if (mCurrentBudgetColumns == null)
			{
				mCurrentBudgetColumns = new LinkedHashSet<string>(ColumnNames.Where(name => name.StartsWith("CurrentBudget")));
			}
			return mCurrentBudgetColumns.Contains(columnName);
		}
		public string[] OriginalBudgetColumnNames
		{
			get
			{
				if (mOriginalBudgetColumns == null)
				{
					mOriginalBudgetColumns = new LinkedHashSet<string>(ColumnNames.Where(name => name.StartsWith("OriginalBudget")));
				}
				return mOriginalBudgetColumns.ToArray();
			}
		}
		public bool IsOriginalBudgetColumn(string columnName)
		{
			if (mOriginalBudgetColumns == null)
			{
				mOriginalBudgetColumns = new LinkedHashSet<string>(ColumnNames.Where(name => name.StartsWith("OriginalBudget")));
			}
			return mOriginalBudgetColumns.Contains(columnName);
		}

		/// <summary>
		/// Excludes predefined items, allocation distributions and cost item assembly employments
		/// from quoting.
		/// </summary>
		public Filter QuoteableFilter
		{
			get
			{
				if (mQuoteableFilter == null)
				{
					mQuoteableFilter = new Filter();
					mQuoteableFilter.AddCondition("PredefinedID", Condition.OperatorType.EQUAL, 0);
					mQuoteableFilter.AddCondition("IsAllocationDistribution", Condition.OperatorType.EQUAL, false);
					mQuoteableFilter.AddCondition("IsCostItemAssemblyEmployment", Condition.OperatorType.EQUAL, false);
				}
				// The cached filter is cloned so callers can add conditions without changing the
				// shared instance.
				return (Filter)mQuoteableFilter.Clone();
			}
		}

		/// <summary>
		/// Limits quote groups to those utilized by cost items; like QuoteableFilter it is built
		/// once and cloned per call.
		/// </summary>
		public Filter QuoteGroupFilter
		{
			get
			{
				if (mQuoteGroupFilter == null)
				{
					mQuoteGroupFilter = new Filter();
					mQuoteGroupFilter.AddCondition("IsUtilizedByCostItems", Condition.OperatorType.EQUAL, true);
				}
				return (Filter)mQuoteGroupFilter.Clone();
			}
		}

		/// <summary>
		/// Lets a sorted collection of cached state changes be searched with either a cached entry
		/// or a plain CostItem as the key.
		/// </summary>
		private class CachedCostItemStateChangeSortComparer : IComparer
		{
			private CachedCostItemStateChangeSortComparer()
			{
			}

			/// <summary>
			/// Single shared instance; the private constructor stops any other from being created.
			/// </summary>
			public static readonly CachedCostItemStateChangeSortComparer Instance = new CachedCostItemStateChangeSortComparer();

			/// <summary>
			/// Both sides are reduced to CostItems and compared with CostItem.CompareTo. Any other
			/// pair of types, or a comparison that throws, gives -1 after the exception is logged.
			/// </summary>
			public int Compare(object x, object y)
			{
				int result = -1;
				try
				{
					if (x is CachedCostItemStateChange && y is CachedCostItemStateChange)
					{
						result = ((CachedCostItemStateChange)x).CostItem.CompareTo(((CachedCostItemStateChange)y).CostItem);
					}
					else if (x is CachedCostItemStateChange && y is CostItem)
					{
						result = ((CachedCostItemStateChange)x).CostItem.CompareTo(y);
					}
					else if (x is CostItem && y is CachedCostItemStateChange)
					{
						result = ((CostItem)x).CompareTo(((CachedCostItemStateChange)y).CostItem);
					}
					else if (x is CostItem && y is CostItem)
					{
						result = ((CostItem)x).CompareTo(y);
					}
				}
				catch (Exception exc)
				{
					LogManager.Log(exc);
					result = -1;
				}
				return result;
			}
		}

		/// <summary>
		/// Records for one cost item a set of StateChange flags that accumulate over time.
		/// </summary>
		private class CachedCostItemStateChange : IComparable
		{
			private CostItem mCostItem;
			/// <summary>
			/// Flags are only ever added through SetStateChanged and never cleared.
			/// </summary>
			private StateChange mStateChanges;
			public CachedCostItemStateChange(CostItem costItem, StateChange changeType)
			{
				mCostItem = costItem;
				SetStateChanged(changeType);
			}
			public CostItem CostItem
			{
				get
				{
					return mCostItem;
				}
			}
			/// <summary>
			/// True only when every bit of the argument has been set. After setting A and then B,
			/// IsStateChanged(A | B) is true, while IsStateChanged(A | C) is false until C is set.
			/// </summary>
			public bool IsStateChanged(StateChange stateChangeType)
			{
				return ((mStateChanges & stateChangeType) == (stateChangeType));
			}
			public void SetStateChanged(StateChange stateChangeType)
			{
				mStateChanges |= stateChangeType;
			}

			/// <summary>
			/// Orders by cost item UID against either another cached entry or a CostItem; any other
			/// object gives -1.
			/// </summary>
			public int CompareTo(object obj)
			{
				int result = -1;
				if (obj is CachedCostItemStateChange)
				{
					result = mCostItem.UID.CompareTo(((CachedCostItemStateChange)obj).mCostItem.UID);
				}
				else if (obj is CostItem)
				{
					result = mCostItem.UID.CompareTo(((CostItem)obj).UID);
				}
				return result;
			}
		}

		#endregion

		/// <summary>
		/// Plain holder of running double totals, one field for each listed category; fields are
		/// public and written directly.
		/// </summary>
		private class DBETotalCosts
		{
			/// <summary>
			/// The attributes only silence code analysis rules about public and visible instance
			/// fields.
			/// </summary>
			[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes"), SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed."), SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Reviewed.")]
			public double mMbeTotal;
			[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes"), SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed."), SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Reviewed.")]
			public double mWbeTotal;
			[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes"), SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed."), SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Reviewed.")]
			public double mDbeTotal;
			[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes"), SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed."), SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Reviewed.")]
			public double mObe1Total;
			[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes"), SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed."), SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Reviewed.")]
			public double mObe2Total;
			[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes"), SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed."), SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Reviewed.")]
			public double mObe3Total;
			[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes"), SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed."), SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Reviewed.")]
			public double mObe4Total;
			[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes"), SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed."), SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Reviewed.")]
			public double mObe5Total;
			[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes"), SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed."), SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Reviewed.")]
			public double mObe6Total;
			[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes"), SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed."), SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Reviewed.")]
			public double mObe7Total;
		}

		#region Reproduction Classes

		// Store information about what should be kept when reproducing a CostItem
		[Serializable()]
		public class ReproductionInfo
		{
			/// <summary>
			/// Each keep flag is true when that part of the source cost item should be kept in the
			/// reproduction.
			/// </summary>
			private bool mKeepQuantity;
			private bool mKeepPayRules;
			private bool mKeepDefaultProperties;
			private bool mInProgress;

			/// <summary>
			/// Defaults to keeping nothing.
			/// </summary>
			public ReproductionInfo()
				: this(false, false, false)
			{
			}

			/// <summary>
			/// Every constructor starts a reproduction that is not yet in progress, whatever the
			/// keep flags are.
			/// </summary>
			public ReproductionInfo(bool keepQuantity, bool keepPayRules, bool keepDefaultProperties)
			{
				mKeepQuantity = keepQuantity;
				mKeepPayRules = keepPayRules;
				mKeepDefaultProperties = keepDefaultProperties;
				mInProgress = false;
			}

			/// <summary>
			/// MemberwiseClone is enough here because every field is a bool.
			/// </summary>
			public ReproductionInfo Clone()
			{
				return (ReproductionInfo)this.MemberwiseClone();
			}

			/// <summary>
			/// Sets all three keep flags but leaves IsInProgress alone.
			/// </summary>
			public void KeepAll()
			{
				mKeepQuantity = true;
				mKeepPayRules = true;
				mKeepDefaultProperties = true;
			}
			/// <summary>
			/// Unlike KeepAll, also copies the in-progress flag, so the target behaves like the
			/// source inside a recursive reproduction.
			/// </summary>
			public void SetFromOther(ReproductionInfo other)
			{
				this.mKeepQuantity = other.mKeepQuantity;
				this.mKeepPayRules = other.mKeepPayRules;
				this.mKeepDefaultProperties = other.mKeepDefaultProperties;
				this.mInProgress = other.mInProgress;
			}


			// Flag used for recursive reproductions of subcost items
			public bool IsInProgress
			{
				// Set while sub cost items are being reproduced recursively.
				get { return mInProgress; }
				set { mInProgress = value; }
			}

			public bool KeepQuantity
			{
				get { return mKeepQuantity; }
				set { mKeepQuantity = value; }
			}
			public bool KeepPayRules
			{
				get { return mKeepPayRules; }
				set { mKeepPayRules = value; }
			}
			public bool KeepDefaultProperties
			{
				get { return mKeepDefaultProperties; }
				set { mKeepDefaultProperties = value; }
			}
		}

		#endregion

		#region CreateCommand

		/// <summary>
		/// Looks up a cost item by a single key column, WbsCode or Code, chosen by isWbsCode.
		/// </summary>
		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string code, bool isWbsCode)
			{
				if (isWbsCode)
				{
					mColumnValues["WbsCode"] = code;
				}
				else
				{
					mColumnValues["Code"] = code;
				}
			}
		}

		// Used to generate an appropriate CostItem object for CreateBusinessObject
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			/// <summary>
			/// Captured at construction and used when the factory asks for a new object.
			/// </summary>
			private Job mJob;
			private string mWbsCode;
			private CostItem.CostItemTypes mCostItemType;

			/// <summary>
			/// With no type given, a plain cost item is created.
			/// </summary>
			public CreateCommand(Job job, string wbsCode)
				: this(job, wbsCode, CostItem.CostItemTypes.CostItem)
			{
			}
			public CreateCommand(Job job, string wbsCode, CostItem.CostItemTypes costItemType)
			{
				mJob = job;
				mWbsCode = wbsCode;
				mCostItemType = costItemType;
			}

			/// <summary>
			/// The factory passed in must be a CostItemFactory; the casts throw
			/// InvalidCastException otherwise.
			/// </summary>
			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// Each dependent cost item type gets its own subclass.
				switch (mCostItemType)
				{
					case CostItem.CostItemTypes.DependentDirectCost:
						return new DirectCostDependentCostItem(mJob, mWbsCode, (CostItemFactory)factory);

					case CostItem.CostItemTypes.DependentIndirectCost:
						return new IndirectCostDependentCostItem(mJob, mWbsCode, (CostItemFactory)factory);

					case CostItem.CostItemTypes.DependentManHours:
						return new ManHoursDependentCostItem(mJob, mWbsCode, (CostItemFactory)factory);

					case CostItem.CostItemTypes.DependentEquipHours:
						return new EquipHoursDependentCostItem(mJob, mWbsCode, (CostItemFactory)factory);

					case CostItem.CostItemTypes.DependentResourceUtilization:
						return new ResourceUtilizationDependentCostItem(mJob, mWbsCode, (CostItemFactory)factory);

					case CostItem.CostItemTypes.DependentAssemblyUtilization:
						return new AssemblyUtilizationDependentCostItem(mJob, mWbsCode, (CostItemFactory)factory);

					// CostItemTypes.CostItem, and any type without a case above, produces a plain
					// CostItem.
					default:
						return new CostItem(mJob, mWbsCode, (CostItemFactory)factory);
				}
			}
		}

		#endregion

		#region Merge CostItem

		[Serializable()]
		public partial class MergeCostItemInfo
		{
			/// <summary>
			/// The cost item the merge applies to; the other properties choose what it keeps or
			/// takes from the merge.
			/// </summary>
			public Guid CostItemUID { get; set; }
			public bool KeepSuperiorQty { get; set; }
			public bool KeepSuperiorUM { get; set; }

			public bool MergeAwardees { get; set; }

			public bool UseTotalDuration { get; set; }
			public bool AppendNotes { get; set; }

			public bool CopyProduction { get; set; }
			public string ProductionDriverName { get; set; }
			public int ProductionDriver { get; set; }
			public int NonDurationProductionDriver { get; set; }
		}

		#endregion
	}
}
