/*
 * Represents one scale's cost row for a resource as a business object: per-cost-category unit
 * costs plus amount, bool and Guid determinants, each held in an indexer whose ValueChanged
 * handler forwards changes to the owning Resource. The Resource is looked up from ResourceUID and
 * cached, and most other columns are read-only values read from it, some under a scale suffix.
 * Unit-cost changes are summarized across cost categories. While an edit is open, summarizing is
 * only flagged in mNeedToSummarize, and EndEditEx performs it later, then pushes the scale-1 cost
 * back to the resource. Snapshot restore sets a flag that the four handlers check so that restored
 * values are not forwarded.
 */
using System;
using System.Data;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UnitConversionServices;
using System.Collections;

namespace TalvoNix.ResourceServices
{
	#region Resource Cost class

	/// <summary>
	/// ResourceCost class.
	/// </summary>
	[Serializable]
	public class ResourceCost : BusinessObject
	{
		#region Data member declaration

		/// <summary>
		/// Cached result of looking up ResourceUID. The Resource getter refreshes it, and the
		/// ResourceUID setter clears it.
		/// </summary>
		private Resource					mResource;
		/// <summary>
		/// Scratch array reused by SummarizeCosts. It holds the raw unit costs of the categories
		/// the resource contributes to before CostCategoryManager.Summarize runs.
		/// </summary>
		private double[]					mCosts;
		/// <summary>
		/// Scratch array that receives Summarize's output. Its entries are compared with mCosts to
		/// decide which unit costs must be written back.
		/// </summary>
		private double[]					mSummarizedCosts;

		internal DoubleIndexer				mUnitCostIndexer;
		private DoubleIndexer				mDeterminantAmountIndexer;
		private BoolIndexer					mDeterminantBoolIndexer;
		private GuidIndexer					mDeterminantGuidIndexer;

		/// <summary>
		/// Set when a summary was requested while an edit was open or no resource was available.
		/// EndEditEx consumes it with a forced SummarizeCosts and then clears it.
		/// </summary>
		private bool						mNeedToSummarize = false;

		/// <summary>
		/// While true, all four indexer ValueChanged handlers return at once. RestoreSnapshotEx
		/// sets it so restored values are not forwarded to the resource or resummarized.
		/// </summary>
		private bool						mIgnoreIndexerChangedEvents = false;

		#endregion

		#region Constructors

		/// <summary>
		/// Default no-arg constructor - used by CreateInstance() method using reflection
		/// </summary>
		protected internal ResourceCost()
		{
			// Only this constructor calls Init directly in this class. It builds the indexers and
			// wires their ValueChanged handlers.
			Init();
		}

		/// <summary>
		/// Dispose of resources.
		/// </summary>
		protected override void Dispose()
		{
			// Nothing unmanaged - call the base object
			mResource = null;
			mCosts = null;
			mSummarizedCosts = null;

			// The indexers are disposed without a null check, so Init must have run on this
			// instance before Dispose is called.
			mUnitCostIndexer.Dispose();
			mUnitCostIndexer = null;
			mDeterminantAmountIndexer.Dispose();
			mDeterminantAmountIndexer = null;
			mDeterminantBoolIndexer.Dispose();
			mDeterminantBoolIndexer = null;
			mDeterminantGuidIndexer.Dispose();
			mDeterminantGuidIndexer = null;

			base.Dispose();
		}

		/// <summary>
		/// Constructor - used to construct via business object factory
		/// </summary>
		protected internal ResourceCost(Job job, ResourceCostFactory factory) : base(job, factory)
		{
		}

		/// <summary>
		/// Construct a new Resource Cost that can be overridden using cost category definitions
		/// </summary>
		protected internal ResourceCost(Job job, Resource resource, int scale, ResourceCostFactory factory) : base(job, factory)
		{
			// Setting Resource and Scale inside one BeginEdit/EndEdit pair makes them a single
			// edit.
			BeginEdit();
			{
				Resource = resource;
				Scale = scale;

				// Initialize tax standard for taxed resources
				TaxedResource taxedResource = Resource as TaxedResource;
				if (taxedResource != null)
				{
					taxedResource.IsTaxStandard = true;
				}
			}
			EndEdit();
		}

		// Used by the factory.  DO NOT REMOVE!
		/// <summary>
		/// Construct an instance of from column values - used by the data access object
		/// </summary>
		protected internal ResourceCost(Job job, object[] columnValues, ResourceCostFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// Overridden - allows a shallow copy (source = target)
		/// </summary>
		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
		{
			// The base clone is cast back to ResourceCost. A null result passes through the cast,
			// but an object of any other type would throw InvalidCastException.
			return (ResourceCost) base.CloneTo(job, isMove, out cloned, parentColumnName, newParent);
		}

		/// <summary>
		/// Override this so that Resource can provide a ResourceRecordDialogController as a replacement for the normal one
		/// </summary>
		public override Type GetRecordDialogControllerType()
		{
			return typeof(ResourceRecordDialogController);
		}

		/// <summary>
		/// Override this to provide constructor arguments for the controller
		/// </summary>
		public override object[] GetRecordDialogControllerArguments()
		{
			// Without a resource there are no controller arguments. Otherwise the resource's own
			// arguments are reused, consistent with the ResourceRecordDialogController type
			// returned above.
			if (Resource == null)
			{
				return null;
			}

			return Resource.GetRecordDialogControllerArguments();
		}

		/// <summary>
		/// Initializes any indexers, etc.
		/// </summary>
		protected override void Init()
		{
			// The slot count passed here is the same as NumberOfIndices on the UnitCost column
			// attribute. The column-name prefix is also the one tested by GetDisplayColumnValueEx
			// and IsColumnReadOnly.
			mUnitCostIndexer = new DoubleIndexer(this, "_UnitCost@", 103, true);
			{
				mUnitCostIndexer.ValueChanged += new IndexedValueChangedEventHandler(HandleUnitCostChanged);
			}

			// The determinant indexers follow the same pattern as UnitCost. Each slot count
			// matches the NumberOfIndices of the corresponding column attribute.
			mDeterminantAmountIndexer = new DoubleIndexer(this, "_DeterminantAmount@", 32, true);
			{
				mDeterminantAmountIndexer.ValueChanged += new IndexedValueChangedEventHandler(HandleDeterminantAmountChanged);
			}

			mDeterminantBoolIndexer = new BoolIndexer(this, "_DeterminantBool@", 62);
			{
				mDeterminantBoolIndexer.ValueChanged += new IndexedValueChangedEventHandler(HandleDeterminantBoolChanged);
			}

			mDeterminantGuidIndexer = new GuidIndexer(this, "_DeterminantGuid@", 3);
			{
				mDeterminantGuidIndexer.ValueChanged += new IndexedValueChangedEventHandler(HandleDeterminantGuidChanged);
			}
		}

		/// <summary>
		/// Set the default values for all columns.  This can be done by setting all column values directly.
		/// </summary>
		protected override void SetDefaultValues()
		{
			try
			{
				BeginEdit();
				{
					// Each cost category's unit cost is zeroed by name ("_UnitCost@0",
					// "_UnitCost@1", …) with direct writes before the base defaults are applied.
					// For example, three categories give three columns set to 0.0.
					for (int i = 0; i < CostCategoryManager.NumberOfCostCategories; ++i)
					{
						SetColumnValueDirect("_UnitCost@" + i.ToString(), 0.0);
					}
					base.SetDefaultValues();
				}
				EndEdit();
			}
			catch(Exception ex)
			{
				// The exception is logged and then rethrown unchanged, so callers still see the
				// failure.
				LogManager.Log(ex);
				throw;
			}
		}

		#endregion

		#region Comparison method

		/// <summary>
		/// Implements IComparable interface
		/// </summary>
		public override int CompareTo(object obj)
		{
			// Any object that is not a ResourceCost, including null, compares as less (-1).
			int ret = -1;

			ResourceCost rateOther = obj as ResourceCost;

			if (rateOther != null)
			{
				// Rows are ordered by ResourceUID first and by Scale only when the UIDs are equal.
				// For example, two rows for the same resource with scales 1 and 3 sort by scale.
				ret = ResourceUID.CompareTo(rateOther.ResourceUID);
				if (ret == 0)
				{
					ret = Scale.CompareTo(rateOther.Scale);
				}
			}

			return ret;
		}
	
		/// <summary>
		/// Used when copying a rate to return a like rate in the target job.  
		/// Note that Living Schema and Merges are the same process.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject newParent)
		{
			ResourceCost likeRate = null;

			// The factory can switch this lookup off, and then no like instance is returned.
			if (((ResourceCostFactory) mFactory).GetLikeInstanceEnabled)
			{
				// The new parent's UID is used to find a resource in the parent's attached job.
				// When it is found, the factory supplies that resource's cost row at this row's
				// Scale, for the target job.
				Resource resource = ResourceFactory.GetFactory().GetResource(newParent.JobAttachedTo, newParent.UID);
				if (resource != null)
				{
					likeRate = ((ResourceCostFactory) mFactory).GetResourceCost(job, resource, Scale);
				}
			}

			return likeRate;
		}

		#endregion

		#region Override Methods

		/// <summary>
		/// Overridden - ResourceCosts cannot be displayed in a RecordDialog independently
		/// </summary>
		public override Type GetRecordDialogType()
		{
			return null;
		}

		/// <summary>
		/// Overridden - used to indicate whether the object can be deleted
		/// </summary>
		public override bool CanBeDeleted
		{
			get { return false; }
		}

		/// <summary>
		/// Overridden - used to get a human readable name for the object.
		/// </summary>
		public override string ToString()
		{
			if (Resource == null)
			{
				return "Resource Rate ''";
			}

			// The scale is shown only when the resource has a number of scales other than one. For
			// example, Scale 2 of a resource with three scales yields the resource's text followed
			// by "Scale 2".
			return $"{Resource}{(Resource.NumberOfScales == 1 ? string.Empty : $"Scale {Scale}")}";
		}

		/// <summary>
		/// Overridden - used by the business object factories to fill list views, record dialogs, etc.
		/// </summary>
		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			// The hiding of unsupported columns below is skipped while filter values are being
			// sought. That way filter lookups still see the raw values.
			if (!IsSeekingFilterValue)
			{
				// Only equipment and materials have a waste percent so far, so don't continue if resource is not a type that has them.
				if (columnName == "WastePercent" && Resource != null && !Resource.CanHaveWaste)
				{
					return null;
				}
				// Only equipment and materials have productivity factors so far, so don't continue if resource is not a type that has one.
				if (columnName == "ProductivityFactor" && Resource != null && !Resource.CanHaveProductivityFactor)
				{
					return null;
				}
			}

			// Indexed unit-cost columns are routed through GetDisplayedUnitCostValue, using the
			// slot from the column info's mIndex rather than parsing the name.
			if (columnName.StartsWith("_UnitCost@"))
			{
				return GetDisplayedUnitCostValue(UnitCost[info.mIndex]);
			}

			return base.GetDisplayColumnValueEx(info, columnName);
		}

		public override BusinessObject DefaultUnitOfMeasureProvider
		{
			get
			{
				// This row has no unit of measure or currency of its own; both come from its
				// resource.
				return Resource;
			}
		}

		public override BusinessObject DefaultCurrencyProvider
		{
			get
			{
				return Resource;
			}
		}

		[DatabaseColumn("ChargeRate", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("ChargeRate", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity ChargeRate
		{
			get
			{
				// The resource holds one column per scale, selected by appending Scale. For
				// example, Scale 2 reads "ChargeRate2". Resource must be non-null here, because it
				// is dereferenced without a check.
				return Resource.GetColumnUnitQuantity("ChargeRate" + Scale);
			}
			set
			{
				// Writes go through the resource factory's column info for the scale-suffixed
				// name, so the value is stored on the Resource and not on this row.
				ResourceFactory.GetFactory().GetColumnInfo("ChargeRate" + Scale).SetPropertyOnBusinessObject(Resource, value);
			}
		}

		[DatabaseColumn("BillingRate", SqlDbType.Float, 8, IsDatabaseColumn = false, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BillingRate", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity BillingRate
		{
			get
			{
				// Same scale-suffix mapping as ChargeRate. Scale 1 reads and writes the resource's
				// "BillingRate1" column.
				return Resource.GetColumnUnitQuantity("BillingRate" + Scale);
			}
			set
			{
				ResourceFactory.GetFactory().GetColumnInfo("BillingRate" + Scale).SetPropertyOnBusinessObject(Resource, value);
			}
		}

		[DatabaseColumn("BillingRateMarkup", SqlDbType.Float, 8, IsDatabaseColumn = false, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BillingRateMarkup", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity BillingRateMarkup
		{
			get
			{
				// Same scale-suffix mapping as ChargeRate. For example, Scale 3 maps to
				// "BillingRateMarkup3".
				return Resource.GetColumnUnitQuantity("BillingRateMarkup" + Scale);
			}
			set
			{
				ResourceFactory.GetFactory().GetColumnInfo("BillingRateMarkup" + Scale).SetPropertyOnBusinessObject(Resource, value);
			}
		}

		[DatabaseColumn("BillingRateMarkupPercent", SqlDbType.Float, 8, IsDatabaseColumn = false, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Three)]
		public double BillingRateMarkupPercent
		{
			get
			{
				// Uses the same suffix rule as the other rate columns, so Scale 2 reads
				// "BillingRateMarkupPercent2" as a plain double.
				return Resource.GetColumnDouble($"BillingRateMarkupPercent{Scale}");
			}
			set
			{
				ResourceFactory.GetFactory().GetColumnInfo($"BillingRateMarkupPercent{Scale}").SetPropertyOnBusinessObject(Resource, value);
			}
		}

		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsNullAllowed = false, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsCurrencyColumn = true)]
		public override Guid CurrencyUID
		{
			get
			{
				// The currency is always the resource's currency. Resource must be non-null.
				return Resource.CurrencyUID;
			}
			set
			{
				// Nothing to do
			}
		}

		public override BusinessObject GetUnitOfMeasureProvider(string columnName)
		{
			// Fuel consumption is measured in the fuel cost's unit only for equipment resources
			// that have a fuel cost. Every other column, and equipment without fuel, uses the
			// resource's unit.
			if (columnName == "FuelConsumption" && Resource is IEquipmentResource && Resource.FuelCost != null)
			{
				return Resource.FuelCost;
			}
			else
			{
				return DefaultUnitOfMeasureProvider;
			}
		}

		/// <summary>
		/// Descendants should call this method when update fields that are related for security tracking purposes.
		/// </summary>
		public override void UpdateSecurityFields(string userName, DateTime time)
		{
			// Security tracking is recorded on the resource, not on this row, and nothing is
			// recorded when there is no resource.
			if (Resource != null)
			{
				Resource.UpdateSecurityFields(userName, time);
			}
		}

		[DatabaseColumn("ResourceTypeString", SqlDbType.NVarChar, 60, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "", HumanReadableIndex = 0, IsReadOnly = true, IsDatabaseColumn = false)]
		public string ResourceTypeString
		{
			get
			{
				// The description-style getters below all return null when the resource, or the
				// related object they read from, is missing.
				string resourceType = null;

				if (Resource != null)
				{
					resourceType = Resource.ReadableName;
				}

				return resourceType;
			}
		}

		[DatabaseColumn("ResourceFileString", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "ResourceFileUID", HumanReadableIndex = .6f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string ResourceFileString
		{
			get
			{
				string resourceFileString = null;
				if (Resource != null && Resource.ResourceFile != null)
				{
					resourceFileString = Resource.ResourceFile.Description;
				}
				return resourceFileString;
			}
		}

		[DatabaseColumn("ResourceDescription", SqlDbType.NVarChar, 1000, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "Description", HumanReadableIndex = .7f, IsReadOnly = true, IsDatabaseColumn = false, UseMemoEditor = false)]
		public string ResourceDescription
		{
			get
			{
				string resourceDescription = null;
				if (Resource != null)
				{
					resourceDescription = Resource.Description;
				}
				return resourceDescription;
			}
		}

		[DatabaseColumn("OrganizationalCategoryString", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "OrganizationalCategoryUID", HumanReadableIndex = .71f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string OrganizationalCategoryString
		{
			get
			{
				string orgString = null;
				if (Resource != null && Resource.OrganizationalCategory != null)
				{
					orgString = Resource.OrganizationalCategory.Description;
				}
				return orgString;
			}
		}

		[DatabaseColumn("GeographicAreaString", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "GeographicAreaUID", HumanReadableIndex = .72f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string GeographicAreaString
		{
			get
			{
				string geoAreaString = null;
				if (Resource != null && Resource.GeographicArea != null)
				{
					geoAreaString = Resource.GeographicArea.Description;
				}
				return geoAreaString;
			}
		}

		[DatabaseColumn("WageZoneString", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "WageZoneUID", HumanReadableIndex = .73f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string WageZoneString
		{
			get
			{
				string wageZoneString = null;
				if (Resource != null && Resource.WageZone != null)
				{
					wageZoneString = Resource.WageZone.Description;
				}
				return wageZoneString;
			}
		}

		[DatabaseColumn("QuoteGroupString", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "QuoteGroupUID", HumanReadableIndex = .731f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string QuoteGroupString
		{
			get
			{
				string quoteGroupString = null;
				if (Resource != null && Resource.QuoteGroup != null)
				{
					quoteGroupString = Resource.QuoteGroup.Description;
				}
				return quoteGroupString;
			}
		}

		[DatabaseColumn("QuotedCompanyName", SqlDbType.NVarChar, 550, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "QuotedCompanyName", HumanReadableIndex = .732f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string QuotedCompanyName
		{
			get
			{
				if (Resource != null)
				{
					return Resource.QuotedCompanyName;
				}
				return null;
			}
		}

		[DatabaseColumn("AccountCodeString", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "AccountUID", HumanReadableIndex = .7391f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string AccountCodeString
		{
			get
			{
				// The null-conditional chain yields null when either the resource or its account
				// is absent.
				return Resource?.Account?.Code;
			}
		}

		[DatabaseColumn("CostDriverString", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "CostDriverUID", HumanReadableIndex = .7392f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string CostDriverString
		{
			get
			{
				return Resource?.CostDriver?.Description;
			}
		}

		[DatabaseColumn("CostCurveString", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "CostCurveUID", HumanReadableIndex = .7393f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string CostCurveString
		{
			get
			{
				return Resource?.CostCurve?.Description;
			}
		}

		[DatabaseColumn("Tag1String", SqlDbType.NVarChar, 260, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "Tag1UID", HumanReadableIndex = .74f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string Tag1String
		{
			get
			{
				return Resource?.Tag1?.Code;
			}
		}

		[DatabaseColumn("Tag2String", SqlDbType.NVarChar, 260, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "Tag2UID", HumanReadableIndex = .75f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string Tag2String
		{
			get
			{
				return Resource?.Tag2?.Code;
			}
		}

		[DatabaseColumn("Tag3String", SqlDbType.NVarChar, 260, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "Tag3UID", HumanReadableIndex = .76f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string Tag3String
		{
			get
			{
				return Resource?.Tag3?.Code;
			}
		}

		[DatabaseColumn("FuelType", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "FuelCostUID", HumanReadableIndex = .77f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string FuelType
		{
			get
			{
				// The type test is false for a null Resource, so non-equipment and missing
				// resources both yield null. Equipment with no fuel cost shows
				// UIContent.LookupResourceFuelPlugged instead.
				if (Resource is IEquipmentResource)
				{
					return Resource.FuelCost?.Type ?? UIContent.LookupResourceFuelPlugged;
				}
				return null;
			}
		}

		[DatabaseColumn("FuelConsumption", SqlDbType.Float, 8, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "FuelConsumption", HumanReadableIndex = .78f, IsReadOnly = true, IsDatabaseColumn = false)]
		[ViewDependentColumn("FuelConsumption", ViewDependency.UnitOfMeasure)]
		public Quantity FuelConsumption
		{
			get
			{
				// Consumption is only exposed for equipment resources. Other resource types get
				// null, not a zero quantity.
				if (Resource != null && Resource is IEquipmentResource)
				{
					return Resource.FuelConsumption;
				}
				return null;
			}
		}

		[DatabaseColumn("FuelTypeUnitOfMeasureName", SqlDbType.NVarChar, 110, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "FuelTypeUnitOfMeasureName", HumanReadableIndex = .79f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string FuelTypeUnitOfMeasureName
		{
			get
			{
				return Resource?.FuelTypeUnitOfMeasureName;
			}
		}

		[DatabaseColumn("FuelAccountCodeString", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "FuelAccountUID", HumanReadableIndex = .7901f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string FuelAccountCodeString
		{
			get
			{
				return Resource?.GetColumnValueText("FuelAccountUID");
			}
		}

		[DatabaseColumn("UtilizationCount", SqlDbType.Float, 8, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UtilizationCount", HumanReadableIndex = .7905f, IsReadOnly = true, IsDatabaseColumn = false)]
		[ViewDependentColumn("UtilizationCount", ViewDependency.UnitOfMeasure)]
		public Quantity UtilizationCount
		{
			get
			{
				return Resource?.UtilizationCount;
			}
		}

		[DatabaseColumn("UtilizedDays", SqlDbType.Float, 8, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UtilizedDays", HumanReadableIndex = .791f, IsReadOnly = true, IsDatabaseColumn = false)]
		public double UtilizedDays
		{
			get
			{
				// The four utilization-period columns report 0 for a missing or non-equipment
				// resource.
				if (Resource != null && Resource is IEquipmentResource)
				{
					return Resource.UtilizedDays;
				}
				return 0;
			}
		}

		[DatabaseColumn("UtilizedWeeks", SqlDbType.Float, 8, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UtilizedWeeks", HumanReadableIndex = .792f, IsReadOnly = true, IsDatabaseColumn = false)]
		public double UtilizedWeeks
		{
			get
			{
				if (Resource != null && Resource is IEquipmentResource)
				{
					return Resource.UtilizedWeeks;
				}
				return 0;
			}
		}

		[DatabaseColumn("UtilizedMonths", SqlDbType.Float, 8, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UtilizedMonths", HumanReadableIndex = .793f, IsReadOnly = true, IsDatabaseColumn = false)]
		public double UtilizedMonths
		{
			get
			{
				if (Resource != null && Resource is IEquipmentResource)
				{
					return Resource.UtilizedMonths;
				}
				return 0;
			}
		}

		[DatabaseColumn("UtilizedYears", SqlDbType.Float, 8, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UtilizedYears", HumanReadableIndex = .794f, IsReadOnly = true, IsDatabaseColumn = false)]
		public double UtilizedYears
		{
			get
			{
				if (Resource != null && Resource is IEquipmentResource)
				{
					return Resource.UtilizedYears;
				}
				return 0;
			}
		}


		[DatabaseColumn("UnitOfMeasureString", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UnitOfMeasureUID", HumanReadableIndex = 1000, IsReadOnly = true, IsDatabaseColumn = false)]
		public string UnitOfMeasureString
		{
			get
			{
				return Resource?.UnitOfMeasure?.Name;
			}
		}

		[DatabaseColumn("DefaultQuantity", SqlDbType.Float, 8, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "DefaultQuantity", HumanReadableIndex = 1000.1f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Two)]
		public double DefaultQuantity
		{
			get
			{
				// Without a resource the default quantity shows as 0. With one, the quantity's
				// DisplayValue is returned.
				return Resource?.DefaultQuantity.DisplayValue ?? 0;
			}
		}

		[DatabaseColumn("WastePercent", SqlDbType.Float, 8, HumanReadableIndex = 1000.12f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Three)]
		public double WastePercent
		{
			get
			{
				// The fallbacks differ by column: a missing resource shows a waste percent of 0
				// but a productivity factor of 1.
				return Resource?.WastePercent ?? 0;
			}
		}

		[DatabaseColumn("ProductivityFactor", SqlDbType.Float, 8, HumanReadableIndex = 1000.13f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Two)]
		public double ProductivityFactor
		{
			get
			{
				// A factor of 1 is the fallback when no resource is present.
				return Resource?.ProductivityFactor ?? 1;
			}
		}

		[DatabaseColumn("CurrencyString", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "CurrencyUID", HumanReadableIndex = 1000.15f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string CurrencyString
		{
			get
			{
				return Resource?.DisplayedCurrency?.Name;
			}
		}

		[DatabaseColumn("MinorityGoalAllowance", SqlDbType.Float, 8, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "MinorityGoalAllowance", HumanReadableIndex = 1000.21f, IsReadOnly = true, IsDatabaseColumn = false)]
		public double MinorityGoalAllowance
		{
			get
			{
				return Resource?.MinorityGoalAllowance ?? 0;
			}
		}

		[DatabaseColumn("IsTaxStandard", SqlDbType.Bit, 1, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "IsTaxStandard", HumanReadableIndex = 1000.3f, IsReadOnly = true, IsDatabaseColumn = false)]
		public virtual bool IsTaxStandard
		{
			get
			{
				// False when there is no resource.
				return Resource != null && Resource.IsTaxStandard;
			}
		}

		[DatabaseColumn("SalesTaxRate", SqlDbType.Float, 8, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "SalesTaxRate", HumanReadableIndex = 1000.4f, IsReadOnly = true, IsDatabaseColumn = false)]
		public virtual double SalesTaxRate
		{
			get
			{
				return Resource?.SalesTaxRate ?? 0;
			}
		}
		#endregion

		#region Text Values

		[DatabaseColumn("UserField1", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UserField1", HumanReadableIndex = .801f, IsReadOnly = true, IsDatabaseColumn = false, IsHyperlinkingAllowed = true)]
		public string UserField1
		{
			get
			{
				return Resource?.UserField1;
			}
		}

		[DatabaseColumn("UserField2", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UserField2", HumanReadableIndex = .802f, IsReadOnly = true, IsDatabaseColumn = false, IsHyperlinkingAllowed = true)]
		public string UserField2
		{
			get
			{
				return Resource?.UserField2;
			}
		}

		[DatabaseColumn("UserField3", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UserField3", HumanReadableIndex = .803f, IsReadOnly = true, IsDatabaseColumn = false, IsHyperlinkingAllowed = true)]
		public string UserField3
		{
			get
			{
				return Resource?.UserField3;
			}
		}

		[DatabaseColumn("UserField4", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UserField4", HumanReadableIndex = .804f, IsReadOnly = true, IsDatabaseColumn = false, IsHyperlinkingAllowed = true)]
		public string UserField4
		{
			get
			{
				return Resource?.UserField4;
			}
		}

		[DatabaseColumn("UserField5", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UserField5", HumanReadableIndex = .805f, IsReadOnly = true, IsDatabaseColumn = false, IsHyperlinkingAllowed = true)]
		public string UserField5
		{
			get
			{
				return Resource?.UserField5;
			}
		}

		[DatabaseColumn("UserField6", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UserField6", HumanReadableIndex = .806f, IsReadOnly = true, IsDatabaseColumn = false, IsHyperlinkingAllowed = true)]
		public string UserField6
		{
			get
			{
				return Resource?.UserField6;
			}
		}

		[DatabaseColumn("UserField7", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UserField7", HumanReadableIndex = .807f, IsReadOnly = true, IsDatabaseColumn = false, IsHyperlinkingAllowed = true)]
		public string UserField7
		{
			get
			{
				return Resource?.UserField7;
			}
		}

		[DatabaseColumn("UserField8", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UserField8", HumanReadableIndex = .808f, IsReadOnly = true, IsDatabaseColumn = false, IsHyperlinkingAllowed = true)]
		public string UserField8
		{
			get
			{
				return Resource?.UserField8;
			}
		}

		[DatabaseColumn("UserField9", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UserField9", HumanReadableIndex = .809f, IsReadOnly = true, IsDatabaseColumn = false, IsHyperlinkingAllowed = true)]
		public string UserField9
		{
			get
			{
				return Resource?.UserField9;
			}
		}

		[DatabaseColumn("UserField10", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "UserField10", HumanReadableIndex = .81f, IsReadOnly = true, IsDatabaseColumn = false, IsHyperlinkingAllowed = true)]
		public string UserField10
		{
			get
			{
				return Resource?.UserField10;
			}
		}

		[DatabaseColumn("Notes", SqlDbType.NVarChar, 4000, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "Notes", HumanReadableIndex = .811f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string Notes
		{
			get
			{
				return Resource?.Notes;
			}
		}

		[DatabaseColumn("SourceJobCode", SqlDbType.NVarChar, 200, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", HumanReadableIndex = .812f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string SourceJobCode
		{
			get
			{
				return Resource?.SourceJobCode;
			}
		}

		[DatabaseColumn("SourceSystemName", SqlDbType.NVarChar, 200, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", HumanReadableIndex = .813f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string SourceSystemName
		{
			get
			{
				return Resource?.SourceSystemName;
			}
		}

		[DatabaseColumn("LastChanged", SqlDbType.DateTime, 8, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "LastChanged", HumanReadableIndex = .814f, IsReadOnly = true, IsDatabaseColumn = false)]
		public DateTime LastChanged
		{
			get
			{
				// A missing resource yields DataAccessManager.EmptyDateTime rather than a null
				// value.
				return Resource?.LastChanged ?? DataAccessManager.EmptyDateTime;
			}
		}

		[DatabaseColumn("LastChangedBy", SqlDbType.NVarChar, 50, CaptionFactoryName = "TalvoNix.ResourceServices.ResourceFactory", CaptionColumnName = "LastChangedBy", HumanReadableIndex = .815f, IsReadOnly = true, IsDatabaseColumn = false)]
		public string LastChangedBy
		{
			get
			{
				return Resource?.LastChangedBy;
			}
		}

		#endregion

		#region Properties

		[DatabaseColumn("WageScale", SqlDbType.Int, 4, HumanReadableIndex = .5f, IsReadOnly = true)]
		public int Scale
		{
			get
			{
				// Scale is stored in the "WageScale" column. It selects the resource's
				// scale-suffixed rate columns, EndEditEx treats scale 1 specially, and
				// IsColumnReadOnly treats scales above 1 specially.
				return GetColumnInt("WageScale");
			}
			set
			{
				SetColumnValueDirect("WageScale", value);
			}
		}

		[DatabaseColumn("Flags", SqlDbType.Int, 4)]
		public int Flags
		{
			get
			{
				return GetColumnInt("Flags");
			}
			set
			{
				SetColumnValueDirect("Flags", value);
			}
		}

		[DatabaseColumn("DateBegin", SqlDbType.DateTime, 8)]
		public DateTime DateBegin
		{
			get
			{
				return GetColumnDateTime("DateBegin");
			}
			set
			{
				SetColumnValueDirect("DateBegin", value);
			}
		}

		[DatabaseColumn("DateEnd", SqlDbType.DateTime, 8)]
		public DateTime DateEnd
		{
			get
			{
				return GetColumnDateTime("DateEnd");
			}
			set
			{
				SetColumnValueDirect("DateEnd", value);
			}
		}

		[DatabaseColumn("ResourceUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = .3f, IsReadOnly = true, FactoryName = "TalvoNix.ResourceServices.ResourceFactory", IsDisplayField = true, IsMainRelation = true)]
		public Guid ResourceUID
		{
			get
			{
				return GetColumnGuid("ResourceUID");
			}
			set
			{
				SetColumnValueDirect("ResourceUID", value);
				// Clearing the cache ensures the next read of Resource looks the resource up again
				// for the new UID.
				mResource = null;
			}
		}

		/// <summary>
		/// Resource
		/// </summary>
		public Resource Resource
		{
			get
			{
				// A deleted row skips the lookup and returns whatever is cached, possibly null.
				if (!IsDeleted)
				{
					Guid uid = ResourceUID;

					// The cache is refreshed when it is empty but a UID is set, or when it holds a
					// resource whose UID no longer matches. An empty UID with an empty cache
					// returns null without a lookup.
					if ((mResource == null && uid != Guid.Empty) ||
						(mResource != null && !mResource.UID.Equals(uid)))
					{
						mResource = ResourceFactory.GetFactory().GetResource(mJob, uid);
					}
				}

				return mResource;
			}
			set
			{
				// Assigning null stores Guid.Empty, and the ResourceUID setter also clears the
				// cache.
				if (value == null)
				{
					ResourceUID = Guid.Empty;
				}
				else
				{
					ResourceUID = value.UID;
				}
			}
		}

		/// <summary>
		/// Reading this returns the live indexer. Writes through it raise ValueChanged, which
		/// HandleUnitCostChanged handles.
		/// </summary>
		[DatabaseColumn("_UnitCost@", SqlDbType.Float, 8, NumberOfIndices = 103, HumanReadableIndex = 1, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("_UnitCost@", ViewDependency.UnitOfMeasure | ViewDependency.Currency, NumberOfIndices = 103, IsUnitValue = true)]
		public DoubleIndexer UnitCost
		{
			get
			{
				return mUnitCostIndexer;
			}
		}

		private void HandleUnitCostChanged(object sender, IndexedValueChangedEventArgs e)
		{
			if (!mIgnoreIndexerChangedEvents)
			{
				// The resource is read once before either branch. The lookup happens even if no
				// edit is opened.
				Resource resource = Resource;
				// Without an open edit, this handler opens one, so the cascade and the summary it
				// requests are committed together by the EndEdit below.
				if (!IsEditInProgress)
				{
					BeginEdit();
					{
						// The cost category is found by the changed slot number. For example, a
						// change to UnitCost[5] looks up category 5.
						CostCategory costCat = CostCategoryManager.GetCostCategory(e.Index);

						// When the category has an Other category, its descendants are zeroed and
						// the new value is copied into the Other category's slot as a direct
						// write.
						if (costCat.Other != null)
						{
							ClearChildCosts(costCat);
							UnitCost[costCat.Other.Index, true] = (double) e.NewValue;
						}

						if (resource != null)
						{
							// The resource is told the scale, the slot and the new value after the
							// cascade above has run.
							resource.HandleUnitCostChanged(Scale, e.Index, (double) e.NewValue);
						}
                        // Because an edit is open here, this call only sets mNeedToSummarize. The
                        // actual summary runs later in EndEditEx.
                        SummarizeCosts();
					}
					EndEdit();
				}
				else 
				{
					// Inside an existing edit, the cascade to Other is not performed. Nothing
					// happens here when there is no resource.
					if (resource != null)
					{
						// This call also only sets mNeedToSummarize, because an edit is in
						// progress. In this branch it runs before the resource is notified.
						SummarizeCosts();
						resource.HandleUnitCostChanged(Scale, e.Index, (double) e.NewValue);
					}
				}
			}
		}

		private void ClearChildCosts(CostCategory parent)
		{
			ClearChildCosts(parent, false);
		}

		protected internal void ClearChildCosts(CostCategory parent, bool direct)
		{
			// Zeroes every descendant depth-first. For example, a parent with child A, which has
			// child A1, sets A and then A1 to 0. A category with no children changes nothing.
			foreach (CostCategory child in parent.Children)
			{
				UnitCost[child.Index, direct] = 0;
				ClearChildCosts(child);
			}
		}

		public override void EndEditEx()
		{
			// All of the end-of-edit work below, including the call to the base, happens only on
			// the business-object thread.
			if (BusinessObjectFactory.IsBusinessObjectThread)
			{
				Resource resource = Resource;
				if (resource != null)
				{
					// The resource is notified before any pending summary runs, so it sees the
					// costs as they were edited.
					resource.HandleCostEdited(Scale);
				}

				// A summary deferred while the edit was open is forced now, so the
				// IsEditInProgress check in SummarizeCosts does not defer it again.
				if (mNeedToSummarize)
				{
					SummarizeCosts(true);
					mNeedToSummarize = false;
				}
				// The pending summary above runs before the base end-edit. The resource updates
				// below come after it.
				base.EndEditEx();

				if (resource != null)
				{
					// Only the first scale feeds the resource's own unit cost, and only for
					// resources that are not awarded. Slot 0 of UnitCost is converted to a
					// rate-type view-dependent value.
					if (Scale == 1 && !resource.IsAwarded)
					{
						resource.UnitCost = (UnitQuantity) resource.CreateViewDependentValue("UnitCost", UnitCost[0], ViewDependentValueType.Rate);
					}

					// Billing information is refreshed for every scale whenever a resource is
					// present.
					resource.RefreshBillingInfo();
				}
			}
		}

		protected internal void SummarizeCosts()
		{
			SummarizeCosts(false);
		}

		protected internal void SummarizeCosts(bool force)
		{
			Resource resource = Resource;

			// A summary is deferred, by setting the flag, when an unforced call arrives during an
			// edit or when there is no resource. When there is no resource it stays pending until
			// a later forced call finds one.
			if ((IsEditInProgress && !force) || resource == null)
			{
				mNeedToSummarize = true;
			}
			else
			{
				// Only the categories this resource contributes to take part in the summary. All
				// other slots of the scratch arrays are left as CostCategoryManager initialized
				// them.
				ArrayList applicableCostCats = resource.GetCostCategoriesContributedTo();

				// Both scratch arrays are passed by ref, so they can be reused between calls
				// instead of being allocated on every summary.
				CostCategoryManager.InitializeCostsArray(ref mCosts);
				CostCategoryManager.InitializeCostsArray(ref mSummarizedCosts);

				foreach (CostCategory costCat in applicableCostCats)
				{
					mCosts[costCat.Index] = UnitCost[costCat.Index];
				}

				// The summarized values land in mSummarizedCosts, and mCosts keeps the inputs for
				// the comparison that follows.
				CostCategoryManager.Summarize(mCosts, mSummarizedCosts);

				foreach (CostCategory costCat in applicableCostCats)
				{
					// Only values that changed are written back, using the direct flag. For
					// example, if mCosts[4] is 10 and mSummarizedCosts[4] is 12, UnitCost[4]
					// becomes 12; an entry that stays 10 is not rewritten.
					if (mCosts[costCat.Index] != mSummarizedCosts[costCat.Index])
					{
						UnitCost[costCat.Index, true] = mSummarizedCosts[costCat.Index];
					}
				}
			}
		}

		#region Determinants

		[DatabaseColumn("_DeterminantAmount@", SqlDbType.Float, 8, NumberOfIndices = 32)]
		public DoubleIndexer DeterminantAmount
		{
			get
			{
				return mDeterminantAmountIndexer;
			}
		}

		private void HandleDeterminantAmountChanged(object sender, IndexedValueChangedEventArgs e)
		{
			if (!mIgnoreIndexerChangedEvents)
			{
				Resource resource = Resource;

				if (resource != null)
				{
					// Each determinant change is forwarded to the resource inside its own
					// BeginEdit/EndEdit pair. Nothing happens when there is no resource.
					BeginEdit();
					resource.HandleAmountDeterminantChanged(Scale, e.Index, (double) e.NewValue);
					EndEdit();
				}
			}
		}

		[DatabaseColumn("_DeterminantBool@", SqlDbType.Bit, 1, NumberOfIndices = 62)]
		public BoolIndexer DeterminantBool
		{
			get
			{
				return mDeterminantBoolIndexer;
			}
		}

		private void HandleDeterminantBoolChanged(object sender, IndexedValueChangedEventArgs e)
		{
			if (!mIgnoreIndexerChangedEvents)
			{
				Resource resource = Resource;

				if (resource != null)
				{
					BeginEdit();
					// NewValue is cast to bool. That matches the BoolIndexer this handler is
					// attached to.
					resource.HandleBoolDeterminantChanged(Scale, e.Index, (bool) e.NewValue);
					EndEdit();
				}
			}
		}

		[DatabaseColumn("_DeterminantGuid@", SqlDbType.UniqueIdentifier, 16, NumberOfIndices = 3)]
		public GuidIndexer DeterminantGuid
		{
			get
			{
				return mDeterminantGuidIndexer;
			}
		}

		private void HandleDeterminantGuidChanged(object sender, IndexedValueChangedEventArgs e)
		{
			if (!mIgnoreIndexerChangedEvents)
			{
				Resource resource = Resource;

				if (resource != null)
				{
					BeginEdit();
					// NewValue is cast to Guid. That matches the GuidIndexer this handler is
					// attached to.
					resource.HandleGuidDeterminantChanged(Scale, e.Index, (Guid) e.NewValue);
					EndEdit();
				}
			}
		}

		#endregion

		#endregion

		#region Versioning

		public override bool UseSnapshots
		{
			get
			{
				// Returns true, which opts this business object in to snapshots.
				return true;
			}
		}

		protected override void RestoreSnapshotEx(Guid snapshotId)
		{
			// Indexer handlers are suppressed while the base restores the snapshot. Otherwise each
			// restored value would be forwarded to the resource and trigger a summary.
			mIgnoreIndexerChangedEvents = true;
			{
				base.RestoreSnapshotEx(snapshotId);
			}
			mIgnoreIndexerChangedEvents = false;
		}

		#endregion

		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			// Slot 0 of the unit cost is always read-only here.
			if (columnName == "_UnitCost@0")
			{
				return true;
			}
			else if (columnName.StartsWith("_UnitCost@"))
			{
				Resource resource = Resource;

				if (resource != null)
				{
					// The index is parsed from the text after the ten-character "_UnitCost@"
					// prefix. For example, "_UnitCost@12" gives 12.
					int index = int.Parse(columnName.Substring(10));

					// A slot is read-only in three cases: the resource does not contribute to that
					// category, it is the base cost of a factored labor scale above 1, or it is a
					// period-type-aware category of equipment with non-hourly periods enabled.
					// BinarySearch needs mCostCatIndicesContributedTo to be sorted, and a negative
					// result means the index is absent.
					if (resource.mCostCatIndicesContributedTo.BinarySearch(index) < 0)
					{
						return true;
					}
					else if (Scale > 1 && resource is LaborResource && index == LaborResource.BaseCostIndex && resource.IsUsingWageScaleFactors)
					{
						// Factored labor wage scales have their costs calculated.
						return true;
					}
					else if (resource is IEquipmentResource && resource.IsNonHourlyPeriodEnabled && resource.IsPeriodTypeAwareCategory(CostCategoryManager.GetCostCategory(index)))
					{
						return true;
					}
				}
			}

			// Non-unit-cost columns, unit-cost slots when there is no resource, and slots that
			// pass the checks above all use the base rule.
			return base.IsColumnReadOnly(columnName, inputSource);
		}
	}

	#endregion
}
