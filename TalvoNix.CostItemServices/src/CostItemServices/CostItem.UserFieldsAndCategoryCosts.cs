/*
 * Holds the column-backed fields of a cost item: user tag GUIDs, user-defined text, flags,
 * top-level category costs and adjustments, phase codes and man-hour factors. Most properties read
 * and write a column store by name through the GetColumn* and SetColumnValueDirect helpers. Their
 * DatabaseColumn attributes carry the storage type, size, formatting and display ordering.
 * Category accessors turn a top-level position into a column name through the mTopLevel*Names
 * arrays, or into a category index through CostCategoryManager.TopLevelCategoryIndices, and then
 * mark costs dirty. Automatic phase numbering keeps its next-available counter in the PhaseCode of
 * the job's root cost item, so PhaseCode, AssignAutoPhaseCode and GetSafeAutoPhaseCode all read
 * and move that one shared value.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices {
	public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem {


		#region Constructor(s) and Initialization

		/// <summary>
		/// Each user tag column stores a Guid that the factory named in FactoryName resolves. The
		/// setter passes the value through ConvertGuid before writing, so reads and writes do not
		/// handle the Guid identically. Tags 12 to 25 all follow this same get/set pattern.
		/// </summary>
		[DatabaseColumn("UserTag12UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.12f,
			IsDisplayedInLookUpEdit = false)]
		public Guid UserTag12UID {
			get { return GetColumnGuid( "UserTag12UID" ); }
			set { SetColumnValueDirect( "UserTag12UID", ConvertGuid( value ) ); }
		}

		[DatabaseColumn("UserTag13UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.13f,
			IsDisplayedInLookUpEdit = false)]
		public Guid UserTag13UID {
			get { return GetColumnGuid( "UserTag13UID" ); }
			set { SetColumnValueDirect( "UserTag13UID", ConvertGuid( value ) ); }
		}

		[DatabaseColumn("UserTag14UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.14f,
			IsDisplayedInLookUpEdit = false)]
		public Guid UserTag14UID {
			get { return GetColumnGuid( "UserTag14UID" ); }
			set { SetColumnValueDirect( "UserTag14UID", ConvertGuid( value ) ); }
		}

		[ DatabaseColumn("UserTag15UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.15f,
			IsDisplayedInLookUpEdit = false )]
		public Guid UserTag15UID {
			get { return GetColumnGuid( "UserTag15UID" ); }
			set { SetColumnValueDirect( "UserTag15UID", ConvertGuid( value ) ); }
		}

		[ DatabaseColumn("UserTag16UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.16f,
			IsDisplayedInLookUpEdit = false )]
		public Guid UserTag16UID {
			get { return GetColumnGuid( "UserTag16UID" ); }
			set { SetColumnValueDirect( "UserTag16UID", ConvertGuid( value ) ); }
		}

		[ DatabaseColumn("UserTag17UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.17f,
			IsDisplayedInLookUpEdit = false )]
		public Guid UserTag17UID {
			get { return GetColumnGuid( "UserTag17UID" ); }
			set { SetColumnValueDirect( "UserTag17UID", ConvertGuid( value ) ); }
		}

		[ DatabaseColumn("UserTag18UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.18f,
			IsDisplayedInLookUpEdit = false )]
		public Guid UserTag18UID {
			get { return GetColumnGuid( "UserTag18UID" ); }
			set { SetColumnValueDirect( "UserTag18UID", ConvertGuid( value ) ); }
		}

		[ DatabaseColumn("UserTag19UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.19f,
			IsDisplayedInLookUpEdit = false )]
		public Guid UserTag19UID {
			get { return GetColumnGuid( "UserTag19UID" ); }
			set { SetColumnValueDirect( "UserTag19UID", ConvertGuid( value ) ); }
		}

		[DatabaseColumn("UserTag20UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.20f,
			IsDisplayedInLookUpEdit = false)]
		public Guid UserTag20UID {
			get { return GetColumnGuid("UserTag20UID"); }
			set { SetColumnValueDirect("UserTag20UID", ConvertGuid(value)); }
		}

		/// <summary>
		/// Tags 21 to 25 take HumanReadableIndex 36.201 to 36.205 rather than 36.21 to 36.25. The
		/// numbers still rise after 36.20 for tag 20, and all stay below the 36.21 used by
		/// UserDefined1.
		/// </summary>
		[DatabaseColumn("UserTag21UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.201f,
			IsDisplayedInLookUpEdit = false)]
		public Guid UserTag21UID {
			get { return GetColumnGuid("UserTag21UID"); }
			set { SetColumnValueDirect("UserTag21UID", ConvertGuid(value)); }
		}

		[DatabaseColumn("UserTag22UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.202f,
			IsDisplayedInLookUpEdit = false)]
		public Guid UserTag22UID {
			get { return GetColumnGuid("UserTag22UID"); }
			set { SetColumnValueDirect("UserTag22UID", ConvertGuid(value)); }
		}

		[DatabaseColumn("UserTag23UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.203f,
			IsDisplayedInLookUpEdit = false)]
		public Guid UserTag23UID {
			get { return GetColumnGuid("UserTag23UID"); }
			set { SetColumnValueDirect("UserTag23UID", ConvertGuid(value)); }
		}

		[DatabaseColumn("UserTag24UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.204f,
			IsDisplayedInLookUpEdit = false)]
		public Guid UserTag24UID {
			get { return GetColumnGuid("UserTag24UID"); }
			set { SetColumnValueDirect("UserTag24UID", ConvertGuid(value)); }
		}

		[DatabaseColumn("UserTag25UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			HumanReadableIndex = 36.205f,
			IsDisplayedInLookUpEdit = false)]
		public Guid UserTag25UID {
			get { return GetColumnGuid("UserTag25UID"); }
			set { SetColumnValueDirect("UserTag25UID", ConvertGuid(value)); }
		}

		/// <summary>
		/// User-defined text columns hold up to 250 characters and allow hyperlinks. They follow
		/// the tag columns in HumanReadableIndex: 36.21 to 36.29 for fields 1 to 9, then 36.291 to
		/// 36.296 for fields 10 to 15, so 36.291 stays below 36.30.
		/// </summary>
		[ DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.21f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false)]
		public string UserDefined1 {
			get { return GetColumnString("UserDefined1"); }
			set { SetColumnValueDirect("UserDefined1", value); }
		}

		[ DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250, 
			HumanReadableIndex = 36.22f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false)]
		public string UserDefined2 {
			get { return GetColumnString("UserDefined2"); }
			set {
				SetColumnValueDirect("UserDefined2", value);
			}
		}

		[ DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.23f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false)]
		public string UserDefined3 {
			get { return GetColumnString("UserDefined3"); }
			set { SetColumnValueDirect("UserDefined3", value); }
		}

		[ DatabaseColumn("UserDefined4", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.24f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false)]
		public string UserDefined4 {
			get { return GetColumnString("UserDefined4"); }
			set { SetColumnValueDirect( "UserDefined4", value ); }
		}

		[ DatabaseColumn("UserDefined5", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.25f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false)]
		public string UserDefined5 {
			get { return GetColumnString("UserDefined5"); }
			set { SetColumnValueDirect("UserDefined5", value); }
		}

		[ DatabaseColumn("UserDefined6", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.26f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false)]
		public string UserDefined6 {
			get { return GetColumnString("UserDefined6"); }
			set { SetColumnValueDirect("UserDefined6", value); }
		}

		[ DatabaseColumn("UserDefined7", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.27f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false)]
		public string UserDefined7 {
			get { return GetColumnString("UserDefined7"); }
			set { SetColumnValueDirect("UserDefined7", value); }
		}

		[ DatabaseColumn("UserDefined8", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.28f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false)]
		public string UserDefined8 {
			get { return GetColumnString("UserDefined8"); }
			set { SetColumnValueDirect("UserDefined8", value); }
		}

		[ DatabaseColumn("UserDefined9", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.29f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false)]
		public string UserDefined9 {
			get { return GetColumnString("UserDefined9"); }
			set { SetColumnValueDirect("UserDefined9", value); }
		}

		[ DatabaseColumn("UserDefined10", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.291f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false)]
		public string UserDefined10 {
			get { return GetColumnString("UserDefined10"); }
			set { SetColumnValueDirect( "UserDefined10", value ); }
		}

		[ DatabaseColumn( "UserDefined11", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.292f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false )]
		public string UserDefined11 {
			get { return GetColumnString( "UserDefined11" ); }
			set { SetColumnValueDirect("UserDefined11", value); }
		}

		[ DatabaseColumn( "UserDefined12", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.293f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false )]
		public string UserDefined12 {
			get { return GetColumnString("UserDefined12"); }
			set { SetColumnValueDirect("UserDefined12", value); }
		}

		[ DatabaseColumn( "UserDefined13", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.294f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false )]
		public string UserDefined13 {
			get { return GetColumnString("UserDefined13"); }
			set { SetColumnValueDirect("UserDefined13", value); }
		}

		[ DatabaseColumn( "UserDefined14", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.295f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false )]
		public string UserDefined14 {
			get { return GetColumnString("UserDefined14"); }
			set { SetColumnValueDirect("UserDefined14", value); }
		}

		[ DatabaseColumn( "UserDefined15", SqlDbType.NVarChar, 250,
			HumanReadableIndex = 36.296f,
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false )]
		public string UserDefined15 {
			get { return GetColumnString("UserDefined15"); }
			set { SetColumnValueDirect("UserDefined15", value); }
		}

		/// <summary>
		/// Stored as a fraction and shown as a percent with three decimals.
		/// </summary>
		[DatabaseColumn("MinorityGoalAllowance", SqlDbType.Float, 8,
			HumanReadableIndex = 40,
			DecimalPrecision = DecimalPrecision.Three,
			FieldFormat = FieldFormat.Percent,
			IsDisplayedInLookUpEdit = false)]
		public double MinorityGoalAllowance {
			get { return GetColumnDouble("MinorityGoalAllowance"); }
			set {
				// Clamps the input into the range 0 to ValidateMaxRevenuePercent before storing.
				// For example, -0.05 is stored as 0.0, and anything above the maximum is stored as
				// the maximum itself.
				if( value < 0 ) {
					value = 0.0;
				}
				else if( value > ValidateMaxRevenuePercent  )  {
					value = ValidateMaxRevenuePercent;
				}
				// DBE costs are marked dirty only when SetColumnValueDirect returns true. When the
				// write returns false, no DBE recalculation flag is raised.
				if (SetColumnValueDirect ("MinorityGoalAllowance", value )) {
					SetDBECostsDirty ();
				}
			}
		}

		[DatabaseColumn("UseFilter", SqlDbType.Bit, 1)]
		public virtual bool UseFilter {
			get { return GetColumnBool( "UseFilter" ); }
			set { SetColumnValueDirect("UseFilter", value); }
		}

		/// <summary>
		/// The getter always returns true, whatever the setter stored. The column is flagged as a
		/// placeholder that needs a view context, so callers reading Include through this property
		/// never see false.
		/// </summary>
		[DatabaseColumn("Include", SqlDbType.Bit, 1, IsPlaceholder = true, IsViewContextRequired = true)]
		public virtual bool Include {
			get { return true; }
			set { SetColumnValueDirect("Include", value); }
		}

		[DatabaseColumn("UsesPayCost", SqlDbType.Bit, 1)]
		public virtual bool UsesPayCost {
			get { return GetColumnBool("UsesPayCost"); }
			set { SetColumnValueDirect("UsesPayCost", value); }
		}

		[DatabaseColumn("UsesLayeredTable", SqlDbType.Bit, 1)]
		public bool UsesLayeredTable {
			get { return GetColumnBool("UsesLayeredTable"); }
			set { SetColumnValueDirect("UsesLayeredTable", value); }
		}

		[DatabaseColumn("CostItemType", SqlDbType.Int, 4, IsEnumeration = true)]
		public virtual int CostItemType {
			get { return GetColumnInt("CostItemType"); }
			set { SetColumnValueDirect("CostItemType", value); }
		}

		[DatabaseColumn("PredefinedID", SqlDbType.Int, 4, IsEnumeration = true)]
		public virtual int PredefinedID {
			// Reads through the cached column index mPredefinedIDColumnIndex but writes by column
			// name, so that index must keep pointing at the PredefinedID column.
			get { return GetColumnInt(mPredefinedIDColumnIndex); }
			set { SetColumnValueDirect("PredefinedID", value); }
		}

		/// <summary>
		/// A positive PredefinedID is not enough on its own. Assembly components, assembly
		/// employment previews and merge previews that carry an ID still report false.
		/// </summary>
		public bool IsPredefined {
			get { return PredefinedID > 0 && !IsCostItemAssemblyComponent && !IsCostItemAssemblyEmploymentPreview && !IsMergePreview; }
		}

		public bool IsPredefinedOnTop {
			// A null WbsCode makes the ?. expression null, and comparing it with true gives false.
			// For example, "0.3" gives true, while "0" (no dot) and "10.1" give false.
			get { return IsPredefined && WbsCode?.StartsWith( "0." ) == true; }
		}

		/// <summary>
		/// When CreatedPredefinedItemId has no value, this returns the enum's default (zero) value.
		/// </summary>
		public virtual PredefinedItemIds PredefinedItemId { get { return CreatedPredefinedItemId.GetValueOrDefault(); } }

		[DatabaseColumn("IsPBSItem", SqlDbType.Bit, 1)]
		public virtual bool IsPBSItem {
			get { return GetColumnBool("IsPBSItem"); }
			set { SetColumnValueDirect("IsPBSItem", value); }
		}

		[DatabaseColumn("IsCBSItem", SqlDbType.Bit, 1)]
		public virtual bool IsCBSItem {
			// Like PredefinedID, this reads by the cached index mIsCbsItemIndex and writes by
			// name.
			get { return GetColumnBool( mIsCbsItemIndex ); }
			set { SetColumnValueDirect( "IsCBSItem", value ); }
		}

		#endregion


		#region Properties and Methods

		#region Category Properties and Methods

		/// <summary>
		/// A computed, read-only column with 103 indices. The index goes straight to GetTotalCost
		/// with no mapping, unlike the top-level accessors below.
		/// </summary>
		[DatabaseColumn("_CategoryTotalCost@", SqlDbType.Float, 8,
			IsDatabaseColumn = false,
			IsReadOnly = true,
			NumberOfIndices = 103)]
		public double GetCategoryTotalCost(int index) {
			return GetTotalCost( index );
		}

		/// <summary>
		/// Same indexing as GetCategoryTotalCost, but the value comes from GetPayCost.
		/// </summary>
		[DatabaseColumn("_CategoryTotalPayCost@", SqlDbType.Float, 8,
			IsDatabaseColumn = false,
			IsReadOnly = true,
			NumberOfIndices = 103)]
		public double GetCategoryTotalPayCost(int index) {
			return GetPayCost( index );
		}

		#region Top Level Categories

		/// <summary>
		/// The index is a top-level position from 0 to 9 (NumberOfIndices = 10), used to pick a
		/// column name from mTopLevelUnitCostNames. An index outside that array's bounds throws.
		/// </summary>
		[DatabaseColumn("_TopLevelCategoryUnitCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = 10, HumanReadableIndex = 55,  FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_TopLevelCategoryUnitCost@", ViewDependency.Unit, NumberOfIndices = 10, IsUnitValue = true)]
		public double GetTopLevelCategoryUnitCost( int index ) {
			return GetColumnDouble(mTopLevelUnitCostNames[index]);
		}

		/// <summary>
		/// Unit and total writes share SetTopLevelCategoryCost. This one stores the value as given.
		/// </summary>
		public void SetTopLevelCategoryUnitCost(int index, double value) {
			SetTopLevelCategoryCost(index, value, isTotalCost: false);
		}

		[DatabaseColumn("_TopLevelCategoryTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = 10, HumanReadableIndex = 60, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_TopLevelCategoryTotalCost@", ViewDependency.Both, NumberOfIndices = 10)]
		public double GetTopLevelCategoryTotalCost(int index) {
			return GetColumnDouble(mTopLevelTotalCostNames[index]);
		}

		public void SetTopLevelCategoryTotalCost(int index, double value) {
			SetTopLevelCategoryCost(index, value, isTotalCost: true);
		}

		/// <summary>
		/// Writes only when the cost source is a plug. With no cost source, or a non-plug source,
		/// the call does nothing and nothing is marked dirty.
		/// </summary>
		private void SetTopLevelCategoryCost(int index, double value, bool isTotalCost) {
			if (CostSource != null && CostSource.IsPlug) {
				// Turns the top-level position into the full category index that SetPluggedValue
				// expects.
				int vSourceIndex = CostCategoryManager.TopLevelCategoryIndices[index];
				// The plugged write and the dirty flag run inside one BatchHelper scope that
				// covers both this item's factory and the plug factory. The scope ends after
				// SetCostsDirty.
				using (new BatchHelper(mJob, mFactory, CostItemPlugFactory.GetFactory())) {

					double vValue = value;
					if (isTotalCost) {
						// Plugged values are kept per unit, so a total is divided by the take-off
						// quantity first. For example, a total of 1200 over a quantity of 40 gives
						// 30 before GetGoodValue. A quantity of 0 gives an infinite or NaN
						// quotient, which is then passed to GetGoodValue.
						vValue = GetGoodValue(value / TakeOffQuantity.StoredValue);
					}

					SetPluggedValue(vSourceIndex, vValue, false);
					SetCostsDirty();
				}
			}
		}

		/// <summary>
		/// Adjustment slot 0 is used for the item-wide total. The getter reads the
		/// TotalAdjustmentAmount column, while the setter goes through SetAdjustmentAmount. Editing
		/// is gated by CanEditAdjustmentAmounts.
		/// </summary>
		[DatabaseColumn("TotalAdjustmentAmount", SqlDbType.Float, 8, IsDatabaseColumn = false, EnablingProperty = "CanEditAdjustmentAmounts", HumanReadableIndex = 61, IsVisibleByDefault = false, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("TotalAdjustmentAmount", ViewDependency.Both)]
		public double TotalAdjustmentAmount {
			get { return GetColumnDouble("TotalAdjustmentAmount"); }
			set {
				// The adjustment is written first and the cost is marked dirty immediately
				// afterwards. That order means any recalculation sees the new amount.
				SetAdjustmentAmount(0, value);
				SetImmediateCostDirty();
			}
		}

		[DatabaseColumn("TotalAdjustmentPercent", SqlDbType.Float, 8, IsDatabaseColumn = false, EnablingProperty = "CanEditAdjustmentRates", HumanReadableIndex = 62, IsVisibleByDefault = false, DecimalPrecision = DecimalPrecision.Three, IsDisplayedInLookUpEdit = false)]
		public double TotalAdjustmentPercent {
			// Uses the same slot 0 as TotalAdjustmentAmount, but for the rate. Editing is gated by
			// CanEditAdjustmentRates.
			get { return GetColumnDouble("TotalAdjustmentPercent"); }
			set {
				SetAdjustmentRate(0, value);
				SetImmediateCostDirty();
			}
		}

		[DatabaseColumn("_TopLevelCategoryAdjustmentAmount@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = 10, EnablingProperty = "CanEditAdjustmentAmounts", HumanReadableIndex = 63, IsVisibleByDefault = false, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_TopLevelCategoryAdjustmentAmount@", ViewDependency.Both, NumberOfIndices = 10)]
		public double GetTopLevelCategoryAdjustmentAmount(int index) {
			// Reads by top-level position through mTopLevelAdjustmentAmountsNames. The matching
			// setter instead maps the position to a category index.
			return GetColumnDouble(mTopLevelAdjustmentAmountsNames[index]);
		}

		public void SetTopLevelCategoryAdjustmentAmount(int index, double value) {
			// For example, top-level position 2 writes the adjustment for category
			// TopLevelCategoryIndices[2], not for category 2.
			SetAdjustmentAmount(CostCategoryManager.TopLevelCategoryIndices[index], value);
			SetImmediateCostDirty();

		}

		[DatabaseColumn("_TopLevelCategoryAdjustmentPercent@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = 10, EnablingProperty = "CanEditAdjustmentRates", HumanReadableIndex = 64, IsVisibleByDefault = false, DecimalPrecision = DecimalPrecision.Three, IsDisplayedInLookUpEdit = false)]
		public double GetTopLevelCategoryAdjustmentPercent(int index) {
			// Reads the rate column for the top-level position from mTopLevelAdjustmentRatesNames.
			return GetColumnDouble(mTopLevelAdjustmentRatesNames[index]);
		}

		public void SetTopLevelCategoryAdjustmentPercent(int index, double value) {
			// Maps the position the same way as the amount setter, then marks the cost dirty
			// immediately.
			SetAdjustmentRate(CostCategoryManager.TopLevelCategoryIndices[index], value);
			SetImmediateCostDirty();
		}

		#endregion

		#region Labor/Equipment

		/// <summary>
		/// A plain stored column. Nothing in this setter marks costs dirty.
		/// </summary>
		[DatabaseColumn("LaborEquipmentTotalCost", SqlDbType.Float, 8)]
		public double LaborEquipmentTotalCost {
			get { return GetColumnDouble("LaborEquipmentTotalCost"); }
			set { SetColumnValueDirect("LaborEquipmentTotalCost", value); }
		}

		#endregion

		#endregion


		#region Misc

		/// <summary>
		/// Marked IsReadOnly for display, but the setter still writes the column unconditionally.
		/// </summary>
		[DatabaseColumn("DataSource", SqlDbType.NVarChar, 200, IsReadOnly = true, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 1000 )]
		public string DataSource {
			get { return GetColumnString("DataSource"); }
			set { SetColumnValueDirect("DataSource", value); }
		}

		[DatabaseColumn("ReferenceNumber", SqlDbType.NVarChar, 100, IsReadOnly = true, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 1001 )]
		public string ReferenceNumber {
			get { return GetColumnString("ReferenceNumber"); }
			set { SetColumnValueDirect("ReferenceNumber", value); }
		}

		#endregion


		#region Phase Code

		/// <summary>
		/// Phase codes are unique but nullable, up to 50 characters. Numeric codes take part in the
		/// automatic numbering kept on the root item.
		/// </summary>
		[DatabaseColumn("PhaseCode", SqlDbType.NVarChar, 50,
			IsUnique = true,
			IsNullAllowed = true,
			HumanReadableIndex = 100)]
		public string PhaseCode {
			get { return GetColumnString("PhaseCode"); }
			set {
				int vPhaseCodeInt;
				// Only numeric values on items whose WbsCode is not "0" are checked against the
				// root's counter. Non-numeric codes such as "A-10" are stored without touching the
				// root.
				if( WbsCode != "0" && Int32.TryParse(value,out vPhaseCodeInt)) {
					CostItem vRootItem = CostItemFactory.GetFactory().GetRootCostItem(mJob);
					// If the new code equals the root's counter, the counter moves to the next
					// safe code after it. For example, with the root at "105", setting "105" calls
					// GetSafeAutoPhaseCode(106). If 106 is free, the root becomes "106" and this
					// item keeps "105".
					if( vRootItem.PhaseCode == value ) {
						vPhaseCodeInt = GetSafeAutoPhaseCode(vPhaseCodeInt + 1);
						// Assigning through the property re-enters this setter on the root item.
						// For a root whose WbsCode is "0", the guard above stops any further bump.
						vRootItem.PhaseCode = vPhaseCodeInt.ToString ();
					}
				}

				// The value is stored after any root bump, whether or not the bump ran.
				SetColumnValueDirect("PhaseCode", value);
			}
		}

		/// <summary>
		/// Gives a CBS item the next free numeric phase code and moves the root's counter past it.
		/// It runs only when the job auto-generates codes and the item is connected, is a CBS item
		/// and has no code yet.
		/// </summary>
		internal void AssignAutoPhaseCode() {
			if( !mJob.IsPhaseCodeAutoGenerated ) {
				return;
			}
				
			if( !String.IsNullOrEmpty(PhaseCode) || IsDisconnected || !IsCBSItem) {
				return;
			}

			// Starts from the job's starting number. The root's code replaces it only when it is
			// numeric and larger. For example, a start of 100 with the root at "140" begins the
			// search at 140.
			int vNextAvailable = mJob.PhaseCodeStartingNumber;

			CostItem vNextItem = CostItemFactory.GetFactory().GetRootCostItem(mJob);
			int vRootPhaseCode;
			if(Int32.TryParse(vNextItem.PhaseCode, out vRootPhaseCode) && vRootPhaseCode > vNextAvailable ) {
				vNextAvailable = vRootPhaseCode;
			}

			// The first safe code at or above the start goes to this item. The counter then
			// becomes the next safe code after it. For example, if 140 is free and 141 is taken by
			// a normal item, the item gets 140 and the root gets 142 (when 142 is free).
			int vGoodValue = GetSafeAutoPhaseCode(vNextAvailable);
			vNextAvailable = vGoodValue + 1;

			vNextAvailable = GetSafeAutoPhaseCode(vNextAvailable);

			// Both codes are written with SetColumnValueDirect rather than through the PhaseCode
			// property, so the setter's root-bump logic does not run here. The root is updated
			// before this item.
			vNextItem.SetColumnValueDirect("PhaseCode", vNextAvailable.ToString());
			SetColumnValueDirect("PhaseCode", vGoodValue.ToString());
		}

		/// <summary>
		/// Scans upward from nextAvailable and returns the first code that either matches no object
		/// or whose first match is a job item. Only the first match is checked. The loop has no
		/// upper bound and stops only when such a code is found.
		/// </summary>
		internal int GetSafeAutoPhaseCode(int nextAvailable) {
			for(;;) {
				ArrayList vFoundItems = mFactory.GetBusinessObjects(mJob, "PhaseCode", nextAvailable.ToString());

				// A code held by a job item counts as available. This lets the search accept the
				// value the root already holds as its counter.
				if( vFoundItems.Count == 0 || ((CostItem)(vFoundItems[0])).IsJobItem ) {
					return nextAvailable;
				}
				else {
					nextAvailable++;
				}
			}
		}

		/// <summary>
		/// Factors are shown with two decimals. All ten setters go through SetManHourFactor with
		/// their column name, not through SetColumnValueDirect.
		/// </summary>
		[ DatabaseColumn("ManHourFactor1", SqlDbType.Float, 8,
			DecimalPrecision =  DecimalPrecision.Two)]
		public double ManHourFactor1 {
			get { return GetColumnDouble("ManHourFactor1"); }
			set { SetManHourFactor("ManHourFactor1", value); }
		}

		[ DatabaseColumn("ManHourFactor2", SqlDbType.Float, 8,
			DecimalPrecision =  DecimalPrecision.Two)]
		public double ManHourFactor2 {
			get { return GetColumnDouble("ManHourFactor2"); }
			set { SetManHourFactor("ManHourFactor2", value); }
		}

		[ DatabaseColumn("ManHourFactor3", SqlDbType.Float, 8,
			DecimalPrecision =  DecimalPrecision.Two)]
		public double ManHourFactor3 {
			get { return GetColumnDouble("ManHourFactor3"); }
			set { SetManHourFactor("ManHourFactor3", value); }
		}

		[ DatabaseColumn("ManHourFactor4", SqlDbType.Float, 8,
			DecimalPrecision =  DecimalPrecision.Two)]
		public double ManHourFactor4 {
			get { return GetColumnDouble("ManHourFactor4"); }
			set { SetManHourFactor("ManHourFactor4", value); }
		}

		[ DatabaseColumn("ManHourFactor5", SqlDbType.Float, 8,
			DecimalPrecision =  DecimalPrecision.Two)]
		public double ManHourFactor5 {
			get { return GetColumnDouble("ManHourFactor5"); }
			set { SetManHourFactor("ManHourFactor5", value); }
		}

		[ DatabaseColumn("ManHourFactor6", SqlDbType.Float, 8,
			DecimalPrecision =  DecimalPrecision.Two)]
		public double ManHourFactor6 {
			get { return GetColumnDouble("ManHourFactor6"); }
			set { SetManHourFactor("ManHourFactor6", value); }
		}

		[ DatabaseColumn("ManHourFactor7", SqlDbType.Float, 8,
			DecimalPrecision =  DecimalPrecision.Two)]
		public double ManHourFactor7 {
			get { return GetColumnDouble("ManHourFactor7"); }
			set { SetManHourFactor("ManHourFactor7", value); }
		}

		[ DatabaseColumn("ManHourFactor8", SqlDbType.Float, 8,
			DecimalPrecision =  DecimalPrecision.Two)]
		public double ManHourFactor8 {
			get { return GetColumnDouble("ManHourFactor8"); }
			set { SetManHourFactor("ManHourFactor8", value); }
		}

		[ DatabaseColumn("ManHourFactor9", SqlDbType.Float, 8,
			DecimalPrecision =  DecimalPrecision.Two)]
		public double ManHourFactor9 {
			get { return GetColumnDouble("ManHourFactor9"); }
			set { SetManHourFactor("ManHourFactor9", value); }
		}

		[ DatabaseColumn("ManHourFactor10", SqlDbType.Float, 8,
			DecimalPrecision =  DecimalPrecision.Two)]
		public double ManHourFactor10 {
			get { return GetColumnDouble("ManHourFactor10"); }
			set { SetManHourFactor("ManHourFactor10", value); }
		}
	#endregion

		#endregion


	}
}
