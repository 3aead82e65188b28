/*
 * Adds the as-built permission logic and the benchmark comparison columns to CostItem. As-built
 * choices are set on an item and passed down its children through a per-choice map, and the
 * "parent" checks walk the Parent chain upward. Benchmark job filters and axis fields are found by
 * walking from an item up through its ancestors to the nearest override, falling back to the job's
 * setting. Changing a filter override notifies the whole subtree, because descendants inherit it.
 * The statistics columns read a lazily loaded Benchmark and return zero or empty values when there
 * is none; the variance and deviation columns compare this item's own rates with the benchmark
 * average.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.CostItemServices.BenchmarkServices;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.DataFoundationServices;

namespace TalvoNix.CostItemServices
{
	public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
	{
		/// <summary>
		/// Sets this item's as-built choice and, if asked, the choice of the whole subtree. With
		/// useMap false the choice is stored as given. With useMap true the item is changed only
		/// when both map lookups succeed; if either finds nothing, the item and its by-user flag
		/// stay as they were.
		/// </summary>
		private void SetAllowAsBuiltChoiceInternal(AllowAsBuiltChoices choice, bool useMap, bool setChildren, bool isByUser)
		{
			if (useMap)
			{
				Dictionary<AllowAsBuiltChoices, AllowAsBuiltChoices> map;
				AllowAsBuiltChoices availableChoice;
				// This is a two-level lookup. The outer key is the requested choice and the inner
				// key is the item's current choice; the inner value is what this item will take. A
				// null inner map counts as no entry.
				if (mAllowAsBuiltChoicesMap.TryGetValue(choice, out map) && map != null && map.TryGetValue((AllowAsBuiltChoices)AllowAsBuiltChoiceId, out availableChoice))
				{
					AllowAsBuiltChoiceId = (int)availableChoice;
					IsAllowAsBuiltChoiceByUser = isByUser;
				}
			}
			else
			{
				AllowAsBuiltChoiceId = (int)choice;
				IsAllowAsBuiltChoiceByUser = isByUser;
			}

			if (setChildren)
			{
				// Children always go through the map, recurse further and are marked as not set by
				// the user. They receive the originally requested choice, not the value this item
				// ended up with, and the recursion runs even if this item's own lookup failed.
				foreach (CostItem child in Children)
				{
					child.SetAllowAsBuiltChoiceInternal(choice, true, true, false);
				}
			}
		}

		/// <summary>
		/// Tells whether an allowed setting meets a required one: equal values match, a required
		/// None is met by anything, and an allowed All meets anything. For example, allowed Costs
		/// against required Quantities gives false, while allowed All against required Costs gives
		/// true.
		/// </summary>
		public static bool IsValid(AllowAsBuiltChoices allowed, AllowAsBuiltChoices required)
		{
			if (allowed == required)
			{
				return true;
			}
			if (required == AllowAsBuiltChoices.None)
			{
				return true;
			}
			if (allowed == AllowAsBuiltChoices.All)
			{
				return true;
			}
			return false;
		}

		public bool IsAllowedAsBuiltCosts
		{
			get { return ((AllowAsBuiltChoices)AllowAsBuiltChoiceId == AllowAsBuiltChoices.All || (AllowAsBuiltChoices)AllowAsBuiltChoiceId == AllowAsBuiltChoices.Costs); }
		}

		public bool IsAllowedAsBuiltProgress
		{
			get { return ((AllowAsBuiltChoices)AllowAsBuiltChoiceId == AllowAsBuiltChoices.All || (AllowAsBuiltChoices)AllowAsBuiltChoiceId == AllowAsBuiltChoices.Quantities); }
		}

		/// <summary>
		/// True when this item does not allow as-built costs itself but some ancestor does. The
		/// walk follows Parent upward until it reaches null, so a root item without the permission
		/// gives false.
		/// </summary>
		public bool IsAllowedAsBuiltCostsParent
		{
			get
			{
				if (IsAllowedAsBuiltCosts)
				{
					return false;
				}
				var parent = (CostItem)Parent;
				while (parent != null)
				{
					if (parent.IsAllowedAsBuiltCosts)
					{
						return true;
					}
					parent = (CostItem)parent.Parent;
				}
				return false;
			}
		}

		/// <summary>
		/// Uses the same upward walk as the costs version, but tests the progress permission (All
		/// or Quantities) instead.
		/// </summary>
		public bool IsAllowedAsBuiltProgressParent
		{
			get
			{
				if (IsAllowedAsBuiltProgress)
				{
					return false;
				}
				var parent = (CostItem)Parent;
				while (parent != null)
				{
					if (parent.IsAllowedAsBuiltProgress)
					{
						return true;
					}
					parent = (CostItem)parent.Parent;
				}
				return false;
			}
		}

		/// <summary>
		/// General form of the two ancestor checks. It returns false if the predicate holds for
		/// this item, and otherwise true as soon as the predicate holds for any ancestor.
		/// </summary>
		private bool IsAllowedAsBuiltParent(Func<CostItem, bool> predicate)
		{
			if (predicate(this))
			{
				return false;
			}
			var parent = (CostItem)Parent;
			while (parent != null)
			{
				if (predicate(parent))
				{
					return true;
				}
				parent = (CostItem)parent.Parent;
			}
			return false;
		}

		#region Secondary Measurement functions
		[DatabaseColumn("SecondaryMeasurementTypeName", SqlDbType.NVarChar, 100, IsDatabaseColumn = false, IsReadOnly = true)]
		public string SecondaryMeasurementTypeName
		{
			// Resolves the secondary unit through the unit factory on every read. It returns null
			// when no secondary unit is set or when the factory finds no unit for this job.
			get
			{
				string measurementTypeName = null;
				Guid uomUID = SecondaryUnitOfMeasureUID;
				if (uomUID != Guid.Empty)
				{
					UnitOfMeasure unit = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, uomUID);
					if (unit != null)
					{
						measurementTypeName = unit.MeasurementType.Name;
					}
				}
				return measurementTypeName;
			}
		}
		#endregion

		#region Benchmark Functions
		[DatabaseColumn("BenchmarkLastUpdated", SqlDbType.DateTime, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 80.990f)]
		public DateTime BenchmarkLastUpdated
		{
			// Falls back to DataAccessManager.EmptyDateTime when no benchmark could be loaded for
			// this item.
			get { return ShowBenchmark ? Benchmark.LastUpdated : DataAccessManager.EmptyDateTime; }
		}
		[DatabaseColumn("IsBenchmarkAllDataPoints", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsBenchmarkIncludeAllDataPoints
		{
			// Holds no value of its own and only negates IsBenchmarkAssignedDataPoints in both
			// directions, so the two flags can never disagree.
			get { return !IsBenchmarkAssignedDataPoints; }
			set { IsBenchmarkAssignedDataPoints = !value; }
		}
		[DatabaseColumn("IsBenchmarkAssignedDataPoints", SqlDbType.Bit, 1)]
		public bool IsBenchmarkAssignedDataPoints
		{
			get { return GetColumnBool("IsBenchmarkAssignedDataPoints"); }
			set
			{
				// The derived column is announced only when SetColumnValueDirect reports a change.
				// The getter already reflects the new value, so the old value is its negation:
				// setting this to true reports IsBenchmarkAllDataPoints going from true to false.
				if (SetColumnValueDirect("IsBenchmarkAssignedDataPoints", value))
				{
					OnBusinessObjectUpdated("IsBenchmarkAllDataPoints", !IsBenchmarkIncludeAllDataPoints, IsBenchmarkIncludeAllDataPoints);
				}
			}
		}

		/// <summary>
		/// Gives the filter this item would get from its ancestors alone, ignoring its own
		/// override, because the search starts at Parent.
		/// </summary>
		public Filter BenchmarkJobFilterInheritedAsEstimated { get { return GetBenchmarkJobFilterAsEstimated((CostItem)Parent); } }
		[DatabaseColumn("BenchmarkJobFilterInheritedAsEstimatedText", SqlDbType.NVarChar, 4000, IsDatabaseColumn = false)]
		public string BenchmarkJobFilterInheritedAsEstimatedText
		{
			get
			{
				// The null-conditional gives a null caption provider when the job returns no
				// as-estimated data source, and that null is passed on to the filter text
				// formatting.
				var captionProvider = mJob.GetBenchmarkDataSourceAsEstimated()?.GetJobColumnCaptionProvider();
				return GetJobFilterText(BenchmarkJobFilterInheritedAsEstimated, captionProvider, UIContent.BenchmarkFilterTextAllJobs);
			}
		}
		[DatabaseColumn("BenchmarkJobFilterOverrideAsEstimated", SqlDbType.Image, Int32.MaxValue)]
		public Filter BenchmarkJobFilterOverrideAsEstimated
		{
			get
			{
				// The override is kept as a serialized image, and ConstructFromImage rebuilds a
				// Filter from it on every read.
				return Filter.ConstructFromImage(GetColumnImage("BenchmarkJobFilterOverrideAsEstimated"));
			}
			set
			{
				// A null value stores null and clears the override; otherwise the filter's image
				// is stored. Descendants that have no override of their own inherit this one, so
				// after a change the whole subtree is notified, not only this item.
				if (SetColumnValueDirect("BenchmarkJobFilterOverrideAsEstimated", value == null ? null : value.GetImage()))
				{
					OnBusinessObjectUpdated("BenchmarkJobFilterOverrideAsEstimatedText", BenchmarkJobFilterOverrideAsEstimatedText);
					RecurseOnBusinessObjectUpdated("BenchmarkJobFilterOverrideAsEstimated");
				}
			}
		}
		[DatabaseColumn("BenchmarkJobFilterOverrideAsEstimatedText", SqlDbType.NVarChar, 4000, IsDatabaseColumn = false)]
		public string BenchmarkJobFilterOverrideAsEstimatedText
		{
			get
			{
				var captionProvider = mJob.GetBenchmarkDataSourceAsEstimated()?.GetJobColumnCaptionProvider();
				return GetJobFilterText(BenchmarkJobFilterOverrideAsEstimated, captionProvider, UIContent.BenchmarkFilterTextNoOverride);
			}
		}
		[DatabaseColumn("BenchmarkItemFilterAsEstimatedText", SqlDbType.NVarChar, 4000, IsDatabaseColumn = false)]
		public string BenchmarkItemFilterAsEstimatedText { get { return GetItemFilterText(BenchmarkItemFilterAsEstimated, ""); } }
		/// <summary>
		/// Built from the job's as-estimated item filter, with each condition filled in from this
		/// item's own column values.
		/// </summary>
		public Filter BenchmarkItemFilterAsEstimated { get { return GetBenchmarkItemFilter(mJob.BenchmarkAsEstimatedCostItemFilter); } }
		public Filter BenchmarkJobFilterAsEstimated { get { return GetBenchmarkJobFilterAsEstimated(this); } }
		/// <summary>
		/// Walks from costItem up through its ancestors and returns the first non-null override.
		/// The loop body is empty: each step reads the current item's override and then moves to
		/// its parent, stopping once a filter is found or the chain ends. Example: an item without
		/// an override, a parent with override P and a grandparent with override G gives P. If
		/// nothing is found, the job-wide as-estimated filter is returned.
		/// </summary>
		private Filter GetBenchmarkJobFilterAsEstimated(CostItem costItem)
		{
			Filter filter = null;
			for (; filter == null && costItem != null; filter = costItem.BenchmarkJobFilterOverrideAsEstimated, costItem = (CostItem)costItem.Parent) { }
			if (filter == null)
			{
				filter = mJob.BenchmarkAsEstimatedJobFilter;
			}
			return filter;
		}

		public Filter BenchmarkJobFilterInheritedAsBuilt { get { return GetBenchmarkJobFilterAsBuilt((CostItem)Parent); } }
		[DatabaseColumn("BenchmarkJobFilterInheritedAsBuiltText", SqlDbType.NVarChar, 4000, IsDatabaseColumn = false)]
		public string BenchmarkJobFilterInheritedAsBuiltText
		{
			get
			{
				var captionProvider = mJob.GetBenchmarkDataSourceAsBuilt()?.GetJobColumnCaptionProvider();
				return GetJobFilterText(BenchmarkJobFilterInheritedAsBuilt, captionProvider, UIContent.BenchmarkFilterTextAllJobs);
			}
		}
		[DatabaseColumn("BenchmarkJobFilterOverrideAsBuiltText", SqlDbType.NVarChar, 4000, IsDatabaseColumn = false)]
		public string BenchmarkJobFilterOverrideAsBuiltText
		{
			get
			{
				var captionProvider = mJob.GetBenchmarkDataSourceAsBuilt()?.GetJobColumnCaptionProvider();
				return GetJobFilterText(BenchmarkJobFilterOverrideAsBuilt, captionProvider, UIContent.BenchmarkFilterTextNoOverride);
			}
		}
		[DatabaseColumn("BenchmarkJobFilterOverrideAsBuilt", SqlDbType.Image, Int32.MaxValue)]
		public Filter BenchmarkJobFilterOverrideAsBuilt
		{
			get
			{
				return Filter.ConstructFromImage(GetColumnImage("BenchmarkJobFilterOverrideAsBuilt"));
			}
			set
			{
				if (SetColumnValueDirect("BenchmarkJobFilterOverrideAsBuilt", value == null ? null : value.GetImage()))
				{
					OnBusinessObjectUpdated("BenchmarkJobFilterOverrideAsBuiltText", BenchmarkJobFilterOverrideAsBuiltText);
					RecurseOnBusinessObjectUpdated("BenchmarkJobFilterOverrideAsBuilt");
				}
			}
		}
		[DatabaseColumn("BenchmarkItemFilterAsBuiltText", SqlDbType.NVarChar, 4000, IsDatabaseColumn = false)]
		public string BenchmarkItemFilterAsBuiltText { get { return GetItemFilterText(BenchmarkItemFilterAsBuilt, ""); } }
		public Filter BenchmarkItemFilterAsBuilt { get { return GetBenchmarkItemFilter(mJob.BenchmarkAsBuiltCostItemFilter); } }
		public Filter BenchmarkJobFilterAsBuilt { get { return GetBenchmarkJobFilterAsBuilt(this); } }
		/// <summary>
		/// Uses the same nearest-override walk as the as-estimated version, but reads the as-built
		/// override column and falls back to the job's as-built job filter.
		/// </summary>
		private Filter GetBenchmarkJobFilterAsBuilt(CostItem costItem)
		{
			Filter filter = null;
			for (; filter == null && costItem != null; filter = costItem.BenchmarkJobFilterOverrideAsBuilt, costItem = (CostItem)costItem.Parent) { }
			if (filter == null)
			{
				filter = mJob.BenchmarkAsBuiltJobFilter;
			}
			return filter;
		}

		/// <summary>
		/// Returns nullText when no filter applies. Callers pass a caption meaning all jobs for
		/// inherited text, or no override for override text.
		/// </summary>
		private string GetJobFilterText(Filter filter, ICaptionProvider captionProvider, string nullText)
		{
			if (filter != null)
			{
				return filter.ToString(captionProvider, true);
			}
			return nullText;
		}

		/// <summary>
		/// Any exception from formatting is logged and its message is returned as the text. A
		/// filter that cannot be rendered therefore shows an error string instead of throwing to
		/// the caller.
		/// </summary>
		private string GetItemFilterText(Filter filter, string nullText)
		{
			try
			{
				return filter == null ? nullText : filter.ToString(CostItemFactory.GetFactory(), true);
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
				return ex.Message;
			}
		}

		/// <summary>
		/// Works on the result of Clone rather than the passed filter object. It sets each
		/// condition's value from this item: the raw column value when the column has no factory,
		/// and the display text otherwise. The result selects items whose values match this one on
		/// the filtered fields. Returns null when the job has no filter.
		/// </summary>
		private Filter GetBenchmarkItemFilter(Filter afilter)
		{
			if (afilter != null)
			{
				afilter = (Filter)afilter.Clone();
				foreach (Condition aCondition in afilter.Conditions)
				{
					if (CostItemFactory.GetFactory().GetColumnInfo(aCondition.FieldName).Factory == null)
					{
						aCondition.FilterValue = GetColumnValue(aCondition.FieldName);
					}
					else
					{
						aCondition.FilterValue = GetColumnValueText(aCondition.FieldName);
					}
				}
			}
			return afilter;
		}

		/// <summary>
		/// Raises an update for columnName on this item and then on every descendant, depth first,
		/// with each parent before its children. The old and new values passed are both the current
		/// value, and the extra true argument goes to every call.
		/// </summary>
		internal void RecurseOnBusinessObjectUpdated(string columnName)
		{
			object columnValue = GetColumnValue(columnName);
			OnBusinessObjectUpdated(columnName, columnValue, columnValue, true);
			foreach (CostItem child in Children)
			{
				child.RecurseOnBusinessObjectUpdated(columnName);
			}
		}

		[DatabaseColumn("BenchmarkXAxisFieldOverride", SqlDbType.NVarChar, 100)]
		public string BenchmarkXAxisFieldOverride
		{
			get { return GetColumnString("BenchmarkXAxisFieldOverride"); }
			set
			{
				// The effective X axis field may come from this override, so its change is
				// announced under the BenchmarkXAxisField column.
				if (SetColumnValueDirect("BenchmarkXAxisFieldOverride", value))
				{
					OnBusinessObjectUpdated("BenchmarkXAxisField", BenchmarkXAxisField);
				}
			}
		}
		[DatabaseColumn("BenchmarkYAxisFieldOverride", SqlDbType.NVarChar, 100)]
		public string BenchmarkYAxisFieldOverride
		{
			get { return GetColumnString("BenchmarkYAxisFieldOverride"); }
			set
			{
				if (SetColumnValueDirect("BenchmarkYAxisFieldOverride", value))
				{
					OnBusinessObjectUpdated("BenchmarkYAxisField", BenchmarkYAxisField);
				}
			}
		}

		[DatabaseColumn("BenchmarkXAxisField", SqlDbType.NVarChar, 100, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true)]
		public string BenchmarkXAxisField
		{
			// Reads the nearest override up the tree, or the job default if there is none. Setting
			// the property writes this item's own override.
			get { return GetBenchmarkAxisField("BenchmarkXAxisFieldOverride", mJob.BenchmarkXAxisField); }
			set { BenchmarkXAxisFieldOverride = value; }
		}
		[DatabaseColumn("BenchmarkYAxisField", SqlDbType.NVarChar, 100, IsDatabaseColumn = false, UsePredefinedValues = true, IsLocalized = true)]
		public string BenchmarkYAxisField
		{
			get { return GetBenchmarkAxisField("BenchmarkYAxisFieldOverride", mJob.BenchmarkYAxisField); }
			set { BenchmarkYAxisFieldOverride = value; }
		}
		/// <summary>
		/// Returns the first non-null value of columnName on this item or its ancestors, nearest
		/// first, and otherwise defaultValue. A child's override therefore hides its parent's, and
		/// setting it back to null exposes the parent's again.
		/// </summary>
		private string GetBenchmarkAxisField(string columnName, string defaultValue)
		{
			string returnValue = null;
			for (CostItem costItem = this; returnValue == null && costItem != null; costItem = (CostItem)costItem.Parent)
			{
				returnValue = costItem.GetColumnString(columnName);
			}
			return returnValue ?? defaultValue;
		}

		[DatabaseColumn("BenchmarkManHoursPerUnitLow", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two, HumanReadableIndex = 80.000f, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BenchmarkManHoursPerUnitLow", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
		public UnitQuantity BenchmarkManHoursPerUnitLow
		{
			// Returns the zero quantity object when no benchmark exists, so the column shows zero
			// instead of reading through a null Benchmark.
			get { return ShowBenchmark ? Benchmark.ManHoursPerUnitLow : ZeroUnitQuantityObject; }
		}
		[DatabaseColumn("BenchmarkManHoursPerUnitHigh", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two, HumanReadableIndex = 80.010f, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BenchmarkManHoursPerUnitHigh", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
		public UnitQuantity BenchmarkManHoursPerUnitHigh
		{
			get { return ShowBenchmark ? Benchmark.ManHoursPerUnitHigh : ZeroUnitQuantityObject; }
		}
		[DatabaseColumn("BenchmarkManHoursPerUnitAverage", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two, HumanReadableIndex = 80.020f, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BenchmarkManHoursPerUnitAverage", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
		public UnitQuantity BenchmarkManHoursPerUnitAverage
		{
			get { return ShowBenchmark ? Benchmark.ManHoursPerUnitAverage : ZeroUnitQuantityObject; }
		}
		[DatabaseColumn("BenchmarkManHoursPerUnitVariance", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Quantity, HumanReadableIndex = 80.030f, IsDisplayedInLookUpEdit = false)]
		public double BenchmarkManHoursPerUnitVariance
		{
			// Compares this item's own man-hours per unit with the benchmark average.
			get { return GetBenchmarkVariance(ManHoursPerUM.Value, BenchmarkManHoursPerUnitAverage.Value); }
		}
		[DatabaseColumn("BenchmarkManHoursPerUnitStdDev", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Factor, HumanReadableIndex = 80.031f, IsDisplayedInLookUpEdit = false)]
		public double BenchmarkManHoursPerUnitStdDev
		{
			// The benchmark's standard deviation is read only when a benchmark exists. Otherwise 0
			// is passed, which makes the result zero.
			get { return GetBenchmarkStdDev(ManHoursPerUM.Value, BenchmarkManHoursPerUnitAverage.Value, ShowBenchmark ? Benchmark.ManHoursPerUnitStdDev.Value : 0.0); }
		}
		[DatabaseColumn("BenchmarkUnitsPerManHourLow", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two, HumanReadableIndex = 80.040f, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BenchmarkUnitsPerManHourLow", ViewDependency.UnitOfMeasure)]
		public Quantity BenchmarkUnitsPerManHourLow
		{
			get { return ShowBenchmark ? Benchmark.UnitsPerManHourLow : ZeroQuantityObject; }
		}
		[DatabaseColumn("BenchmarkUnitsPerManHourHigh", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two, HumanReadableIndex = 80.050f, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BenchmarkUnitsPerManHourHigh", ViewDependency.UnitOfMeasure)]
		public Quantity BenchmarkUnitsPerManHourHigh
		{
			get { return ShowBenchmark ? Benchmark.UnitsPerManHourHigh : ZeroQuantityObject; }
		}
		[DatabaseColumn("BenchmarkUnitsPerManHourAverage", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two, HumanReadableIndex = 80.060f, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BenchmarkUnitsPerManHourAverage", ViewDependency.UnitOfMeasure)]
		public Quantity BenchmarkUnitsPerManHourAverage
		{
			get { return ShowBenchmark ? Benchmark.UnitsPerManHourAverage : ZeroQuantityObject; }
		}
		[DatabaseColumn("BenchmarkUnitsPerManHourVariance", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Quantity, HumanReadableIndex = 80.070f, IsDisplayedInLookUpEdit = false)]
		public double BenchmarkUnitsPerManHourVariance
		{
			// Compares this item's own units per man-hour with the benchmark average.
			get { return GetBenchmarkVariance(UMPerManHour.Value, BenchmarkUnitsPerManHourAverage.Value); }
		}
		[DatabaseColumn("BenchmarkUnitsPerManHourStdDev", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Factor, HumanReadableIndex = 80.071f, IsDisplayedInLookUpEdit = false)]
		public double BenchmarkUnitsPerManHourStdDev
		{
			// Passes 0 as the standard deviation when there is no benchmark, which gives zero.
			get { return GetBenchmarkStdDev(UMPerManHour.Value, BenchmarkUnitsPerManHourAverage.Value, ShowBenchmark ? Benchmark.UnitsPerManHourStdDev.Value : 0.0); }
		}
		[DatabaseColumn("BenchmarkUnitCostLow", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, FieldFormat = FieldFormat.Currency, HumanReadableIndex = 80.080f, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BenchmarkUnitCostLow", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity BenchmarkUnitCostLow
		{
			get { return ShowBenchmark ? Benchmark.UnitCostLow : ZeroUnitQuantityObject; }
		}
		[DatabaseColumn("BenchmarkUnitCostHigh", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, FieldFormat = FieldFormat.Currency, HumanReadableIndex = 80.090f, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BenchmarkUnitCostHigh", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity BenchmarkUnitCostHigh
		{
			get { return ShowBenchmark ? Benchmark.UnitCostHigh : ZeroUnitQuantityObject; }
		}
		[DatabaseColumn("BenchmarkUnitCostAverage", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, FieldFormat = FieldFormat.Currency, HumanReadableIndex = 80.100f, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BenchmarkUnitCostAverage", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity BenchmarkUnitCostAverage
		{
			get { return ShowBenchmark ? Benchmark.UnitCostAverage : ZeroUnitQuantityObject; }
		}
		[DatabaseColumn("BenchmarkUnitCostVariance", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Quantity, HumanReadableIndex = 80.110f, IsDisplayedInLookUpEdit = false)]
		public double BenchmarkUnitCostVariance
		{
			// Compares this item's own unit cost with the benchmark average.
			get { return GetBenchmarkVariance(UnitCost.Value, BenchmarkUnitCostAverage.Value); }
		}
		[DatabaseColumn("BenchmarkUnitCostStdDev", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Factor, HumanReadableIndex = 80.111f, IsDisplayedInLookUpEdit = false)]
		public double BenchmarkUnitCostStdDev
		{
			get { return GetBenchmarkStdDev(UnitCost.Value, BenchmarkUnitCostAverage.Value, ShowBenchmark ? Benchmark.UnitCostStdDev.Value : 0.0); }
		}
		[DatabaseColumn("BenchmarkNumberOfDataPoints", SqlDbType.Int, 4, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 80.120f, IsDisplayedInLookUpEdit = false)]
		public int BenchmarkNumberOfDataPoints
		{
			// Gives zero when no benchmark exists.
			get { return ShowBenchmark ? Benchmark.NumberOfDataPoints : 0; }
		}

		/// <summary>
		/// Returns the relative difference of value from average, scaled by
		/// ValidateMaxRevenuePercent. Example: value 12 and average 10 give (12 − 10) / 10 = 0.2,
		/// multiplied by that factor. A zero average, or no benchmark, returns 0 so there is no
		/// division by zero. Results smaller in magnitude than 1e-8 are reported as 0.
		/// </summary>
		private double GetBenchmarkVariance(double value, double average)
		{
			if (average == 0 || !ShowBenchmark)
			{
				return 0;
			}
			double variance = ((value - average) / average) * ValidateMaxRevenuePercent;
			//dont show a significantly small variance
			return (Math.Abs(variance) < 1e-08) ? 0 : variance;
		}
		/// <summary>
		/// Gives how many standard deviations value lies from average; the result is never
		/// negative. Example: value 14, average 10 and stdDev 2 give 2. Because the magnitude
		/// divided by 10 is compared with 1e-8, any stdDev whose magnitude is below 1e-7 returns 0.
		/// </summary>
		private double GetBenchmarkStdDev(double value, double average, double stdDev)
		{
			//If stdDev is equal to or less than the comparison tolerance, this means that the calculated average value is the same for all.
			//in that case we will have division by zero.  dont divide by zero.
			if (Math.Abs(stdDev) / 10.0 < 1e-08)
			{
				return 0;
			}
			return Math.Abs(value - average) / stdDev;
		}

		public string MeasurementTypeName
		{
			get { return UnitOfMeasure.MeasurementType.Name; }
		}

		public string[] SpecificDataPointKeys
		{
			get
			{
				// Queries the data point assignments on every read, selecting those whose
				// BenchmarkedObjectUID equals this item's UID. Keys come back in the order the
				// factory yields them, and an item with no assignments gives an empty array.
				var assignmentsList = CostItemDataPointAssignmentFactory.GetFactory().GetBusinessObjects(
					mJob,
					"BenchmarkedObjectUID",
					UID);

				var dataPointKeys = new List<string>();
				foreach (BenchmarkDataPointAssignment assignment in assignmentsList)
				{
					dataPointKeys.Add(assignment.DataPointKey);
				}
				return dataPointKeys.ToArray();
			}
		}

		Guid IBenchmarkObjectSettings.BenchmarkedObjectUID
		{
			get { return UID; }
		}
		public Benchmark Benchmark
		{
			get
			{
				// The benchmark is loaded on first use and cached in mBenchmark. If the factory
				// returns null, nothing is cached, so the lookup is repeated on every later read.
				if (mBenchmark == null)
				{
					mBenchmark = CostItemBenchmarkFactory.GetFactory().GetBenchmark(mJob, this);
				}
				return mBenchmark;
			}
		}
		public bool ShowBenchmark
		{
			// Reading this property triggers the benchmark load, so every statistics column that
			// checks it may cause a factory call.
			get { return Benchmark != null; }
		}
		bool IBenchmarkedObject.CanBenchmark
		{
			// Benchmarking needs all three conditions: WbsCode other than "0", IsCBSItem true, and
			// a CostItemType equal to CostItemTypes.CostItem.
			get { return WbsCode != "0" && IsCBSItem && CostItemType == (int)CostItemTypes.CostItem; }
		}
		string IBenchmarkedObject.BenchmarkXAxisField
		{
			get { return BenchmarkXAxisField; }
		}
		string IBenchmarkedObject.BenchmarkYAxisField
		{
			get { return BenchmarkYAxisField; }
		}
		double IBenchmarkedObject.ManHours
		{
			get { return ManHoursSummary; }
		}
		double IBenchmarkedObject.PrimaryQuantity
		{
			// The interface receives the StoredValue of the take-off quantity, and below that of
			// the secondary quantity.
			get { return TakeOffQuantity.StoredValue; }
		}
		double IBenchmarkedObject.SecondaryQuantity
		{
			get { return SecondaryQuantity.StoredValue; }
		}
		double IBenchmarkedObject.TotalCost
		{
			get { return TotalCost; }
		}
		#endregion

		/// <summary>
		/// During a batch operation the recalculation is put off by recording an Allocated state
		/// change with the factory. Outside a batch, CalculateIsAllocated runs at once.
		/// </summary>
		internal void SetIsAllocatedDirty()
		{
			if (mFactory.IsBatchOperationInProgress(mJob))
			{
				((CostItemFactory)mFactory).CacheStateChange(this, CostItemFactory.StateChange.Allocated);
			}
			else
			{
				CalculateIsAllocated();
			}
		}
	}
}
